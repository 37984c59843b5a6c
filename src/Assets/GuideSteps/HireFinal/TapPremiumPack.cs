/*
 * Guide step that prepares a free basic pack and steers the player to it. Construct tops the
 * granted pack count up to one, rigs one wrestler loot entry for FREE_WRESTLER_ID if none is
 * rigged, refreshes and scrolls to the pack button, and highlights it. The step advances when the
 * purchase pack dialog is open.
 */
using UnityEngine;
using IdleEngine.Utils;
using IdleEngine.Modules;
using UnityEngine.UI;

namespace GuideSteps.HireFinal
{
	public class TapPremiumPack : HireFinalStep
	{
		public const string FREE_WRESTLER_ID = "kofi_kingston";
		public const string FREE_PACK_ITEM_ID = "card_pack.basic";

		public TapPremiumPack()
		{
		}

		public override bool Construct ()
		{
			var grantedPacks = Singleton<InventoryManager>.instance.InventoryOfItem("granted-card_pack.basic", true);
			// With 0 granted packs the result is 1 and one pack is granted. With 1 or more, the
			// result is 0 or negative and inventory is left alone, so this never removes packs.
			var grantedAmount = 1-grantedPacks;
			if (grantedAmount > 0) {
				Singleton<InventoryManager>.instance.ChangeInventory("granted-card_pack.basic", grantedAmount, false);
			}
			// Checking the count first keeps repeated Construct calls from rigging more than one
			// loot entry.
			if (Singleton<LootTableManager>.instance.RiggedLootCount() == 0) {
				Singleton<LootTableManager>.instance.RigOneLoot(new Loot(LootType.Wrestler,FREE_WRESTLER_ID, 1,0,0));
			}

			var canvas = Singleton<GameController>.instance.dialogCanvas;
			var freePackButton = (CardPackButton)Singleton<GuideManager>.instance.ComponentForKey("CardPackButton-card_pack.basic");
			freePackButton.UpdatePack();
			var premiumCardShop = (ShopPanel)Singleton<GuideManager>.instance.ComponentForKey("FreeCardShopPanel");
			// The shop scrolls to the button's parent so that the arrow and spotlight targets are
			// on screen.
			premiumCardShop.ScrollTo((RectTransform)freePackButton.transform.parent);
			Singleton<GuideManager>.instance.AddTapArrow(canvas.gameObject, freePackButton.transform.parent.gameObject, new Vector3(0, 60, 0));
			var freePackCardButton = freePackButton.GetComponent<Button>();
			var spotlight = Singleton<GuideManager>.instance.AddSpotlight(canvas.gameObject, freePackCardButton.transform.gameObject, null);
			spotlight.SetSecondaryTarget(freePackButton.transform.parent as RectTransform);

			ValidateCurrentStep();
			return true;
		}

		public override bool Teardown ()
		{
			Singleton<GuideManager>.instance.RemoveTapArrow();
			Singleton<GuideManager>.instance.RemoveSpotlight();
			return true;
		}

		public override bool Validate ()
		{
			if (Singleton<GameController>.instance.purchasePackDialog.gameObject.activeInHierarchy)
			{
				ShowNextStep();
				return true;
			}
			return false;
		}
	}
}
