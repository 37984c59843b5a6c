/*
 * Guide step that readies the free pack and leads the player to open it. It resets recharge
 * timers, rigs the next loot roll to yield the wrestler in FREE_WRESTLER_ID, then scrolls the shop
 * to the pack and highlights it. Validate advances once the card reveal dialog appears.
 * TapTeammate later searches for the same identifier.
 */
using IdleEngine.Models;
using IdleEngine.DataTypes;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace GuideSteps.Hire {
    public class TapFreePack : HireStep {
        public const string FREE_WRESTLER_ID = "big_cass";
        public TapFreePack() {
        }

        public override bool Construct() {
            Singleton<RechargingCardManager>.instance.ResetUnlockTimes();
            Singleton<RechargingCardManager>.instance.UpdatePackCount();


            // Rig the pack so that it yields the free wrestler
            if (Singleton<LootTableManager>.instance.RiggedLootCount() == 0) {
                Singleton<LootTableManager>.instance.RigOneLoot(new Loot(LootType.Wrestler, FREE_WRESTLER_ID, 1, 0, 0));
            }

            Canvas dialogCanvas = Singleton<GameController>.instance.dialogCanvas;

            FreeCardPackButton freePackButton = (FreeCardPackButton) Singleton<GuideManager>.instance.ComponentForKey("FreeCardPanel");
            freePackButton.OnFTUERefreshPack();

            ShopPanel shopPanel = (ShopPanel) Singleton<GuideManager>.instance.ComponentForKey("FreeCardShopPanel");
            shopPanel.ScrollTo((RectTransform) freePackButton.transform.parent);


            // Place arrow on FreeCardPackButton
            Singleton<GuideManager>.instance.AddTapArrow(dialogCanvas.gameObject, freePackButton.transform.parent.gameObject, new Vector3(0f, 60f, 0f));

            Button purchaseButton = freePackButton.GetComponent<Button>();
            OverlayWithCutout overlay = Singleton<GuideManager>.instance.AddSpotlight(dialogCanvas.gameObject, purchaseButton.transform.gameObject);
            // The spotlight targets the Button on the pack component. The pack's parent is the
            // secondary target, the same parent used by ScrollTo and the arrow.
            overlay.SetSecondaryTarget(freePackButton.transform.parent.transform as RectTransform);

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
