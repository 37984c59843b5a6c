/*
 * Guide step that sets up a free basic pack and leads the player to it. It grants one pack if none
 * is held, rigs the next loot to yield the wrestler in FREE_WRESTLER_ID, then refreshes and
 * scrolls to the pack's button and highlights it. Validate advances once the purchase pack dialog
 * opens. TapTeammate in this namespace later looks for the same identifier.
 */
using IdleEngine.Models;
using UnityEngine;

namespace GuideSteps.HireAgain {
    public class TapPremiumPack : HireAgainStep {
        public const string FREE_WRESTLER_ID = "bayley";
        public const string FREE_PACK_ITEM_ID = "card_pack.basic";

        public TapPremiumPack() {
        }

        public override bool Construct() {
            // Add a free premium pack to their inventory
            double deficit = 1 - Singleton<InventoryManager>.instance.InventoryOfItem(InventoryManager.GRANTED_PACK_PREFIX + FREE_PACK_ITEM_ID);
            if (deficit > 0) {
                Singleton<InventoryManager>.instance.ChangeInventory(InventoryManager.GRANTED_PACK_PREFIX + FREE_PACK_ITEM_ID, deficit, false);
            }

            // Rig the pack so that it yields the free wrestler
            if (Singleton<LootTableManager>.instance.RiggedLootCount() == 0) {
                Singleton<LootTableManager>.instance.RigOneLoot(new Loot(LootType.Wrestler, FREE_WRESTLER_ID, 1, 0, 0));
            }

            Canvas dialogCanvas = Singleton<GameController>.instance.dialogCanvas;

            // Place arrow on CardPackButton
            CardPackButton cardPackButton = (CardPackButton) Singleton<GuideManager>.instance.ComponentForKey("CardPackButton-card_pack.basic");
            cardPackButton.UpdatePack();

            ShopPanel shopPanel = (ShopPanel) Singleton<GuideManager>.instance.ComponentForKey("FreeCardShopPanel");
            shopPanel.ScrollTo((RectTransform) cardPackButton.transform.parent);

            Singleton<GuideManager>.instance.AddTapArrow(dialogCanvas.gameObject, cardPackButton.transform.parent.gameObject, new Vector3(0f, 60f, 0f));

            // Spotlight
            UnityEngine.UI.Button purchaseButton = cardPackButton.GetComponent<UnityEngine.UI.Button>();
            OverlayWithCutout overlay = Singleton<GuideManager>.instance.AddSpotlight(dialogCanvas.gameObject, purchaseButton.transform.gameObject);
            overlay.SetSecondaryTarget(cardPackButton.transform.parent as RectTransform);

            ValidateCurrentStep();
            return true;
        }

        public override bool Validate() {
            if (Singleton<GameController>.instance.purchasePackDialog.gameObject.activeInHierarchy) {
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
