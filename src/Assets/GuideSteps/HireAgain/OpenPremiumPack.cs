/*
 * This step builds no overlay. It waits for the card reveal dialog to leave the hierarchy, then
 * also hides the purchase pack dialog so both are closed before the HireAgain guide advances.
 */
using UnityEngine;

namespace GuideSteps.HireAgain {
    public class OpenPremiumPack : HireAgainStep {
        public OpenPremiumPack() {
        }

        public override bool Construct() {
            ValidateCurrentStep();
            return true;
        }

        public override bool Validate() {

            GameObject revealDialog = Singleton<GameController>.instance.revealCardDialog.gameObject;
            // The null check keeps Validate false if the reveal dialog's object has been
            // destroyed.
            if (revealDialog != null && !revealDialog.activeInHierarchy) {
                //Close the purchase pack dialog as well.
                Singleton<GameController>.instance.purchasePackDialog.GetComponent<GenericDialog>().SetDialogVisible(false);

                ShowNextStep();
                return true;
            }
            return false;
        }

        public override bool Teardown() {
            return true;
        }
    }
}
