/*
 * Guide step inside the purchase-pack options panel. It waits until an option button exists, then
 * dims everything but that button and points an arrow at the panel. Validate advances once the
 * card reveal dialog is active.
 */
using UnityEngine;

namespace GuideSteps.HireAgain {
    public class BuyPremiumPack : HireAgainStep {
        public BuyPremiumPack() {
        }

        public override bool Construct() {
            PurchasePackOptionsPanel panel = (PurchasePackOptionsPanel) Singleton<GuideManager>.instance.ComponentForKey("PurchasePackOptionsPanel");

            // GetComponentInChildren returns the first matching child. While no such child exists,
            // Construct returns false and builds no overlay.
            PurchasePackOptionButton button = panel.GetComponentInChildren<PurchasePackOptionButton>();
            if (button == null) {
                return false;
            }

            Canvas dialogCanvas = Singleton<GameController>.instance.dialogCanvas;

            // Place arrow above the 1-card button
            Singleton<GuideManager>.instance.AddTapArrow(dialogCanvas.gameObject, panel.gameObject, new Vector3(0f, 80f, 0f));

            // Dim out everything except 1-card button
            Singleton<GuideManager>.instance.AddSpotlight(dialogCanvas.gameObject, button.gameObject);

            ValidateCurrentStep();
            return true;
        }

        public override bool Validate() {
            if (Singleton<GameController>.instance.revealCardDialog.gameObject.activeInHierarchy) {
                ShowNextStep();
                return true;
            }
            return false;
        }

        public override bool Teardown() {
            Singleton<GuideManager>.instance.RemoveTapArrow();
            Singleton<GuideManager>.instance.RemoveSpotlight();

            return true;
        }
    }
}
