/*
 * Drives the tutorial step that gets the player to hire a teammate into a slot. Construct picks
 * the teammate panel to hire, tops up coins so the hire is affordable, and hides one swap button.
 * It then highlights the hire button with a spotlight and tap arrow. Validate advances the guide
 * once the combat manager reports a teammate at index 3. Teardown removes the highlights, closes
 * the tab and clears all three combat pause flags.
 */
using UnityEngine;
using IdleEngine.Utils;
using IdleEngine.Modules;
using UnityEngine.UI;

namespace GuideSteps.HireFinal
{
	public class TapHire : HireFinalStep
	{
		public TapHire()
		{
		}

		public override bool Construct ()
		{
			var teammateSlot = (TeammatePanel)Singleton<GuideManager>.instance.ComponentForKey("TeammateSlot4");
			// The slot stored on the "TeammateSlot4" panel sets the level passed to HireCost
			// below.
			var minLevelForSlot = Singleton<IdleEngine.Modules.CombatManager>.instance.MinLevelForSlot(teammateSlot.slot);

			// Obtain the teammate we want to hire
			var teammatesTab = (TeammatesTab)Singleton<GuideManager>.instance.ComponentForKey("TeammatesTab");
			var sections = teammatesTab.GetComponentsInChildren<CardCollectionSection>();
			var panels = sections[0].GetComponentsInChildren<TeammatePanel>();
			// Falls back to the first panel in the first section when no panel's teammate carries
			// the free wrestler identifier.
			var firstHireable = System.Array.Find(panels, p => p.teammate.Identifier == TapPremiumPack.FREE_WRESTLER_ID) ?? panels[0]; // the wrestler TapTeammate selected

			IdleEngine.Models.Teammate teammateToHire = firstHireable.teammate as IdleEngine.Models.Teammate;
			double hireCost = teammateToHire.HireCost(minLevelForSlot);
			// Grants only the shortfall, so coins end exactly at the hire cost: a cost of 500 with
			// 320 coins gives a diff of 180, raising coins to 500. Nothing changes when the player
			// already has enough.
			double diff = hireCost - Singleton<InventoryManager>.instance.CurrentCoins();
			if (diff > 0) {
				Singleton<InventoryManager>.instance.ChangeCoins(diff, false);
			}

			var canvas = Singleton<GameController>.instance.dialogCanvas;

			// Passing true includes inactive buttons, so indices 0 and 1 stay stable whatever
			// their visibility. The first is hidden and the second is treated as the hire button.
			var buttons = teammatesTab.hirePanel.GetComponentsInChildren<SwapTeammateButton>(true);
			buttons[0].gameObject.SetActive(false);
			var hireButtonWrapper = buttons[1];

			var spotlight = Singleton<GuideManager>.instance.AddSpotlight(canvas.gameObject, hireButtonWrapper.gameObject, null);
			spotlight.SetSecondaryTarget(teammatesTab.hirePanel.transform as RectTransform);
			var horizontalLayoutGroup = hireButtonWrapper.GetComponentInParent<HorizontalLayoutGroup>();
			// The arrow targets the hire button's parent layout group, offset 30 units up, not the
			// button itself.
			Singleton<GuideManager>.instance.AddTapArrow(canvas.gameObject, horizontalLayoutGroup.gameObject, new Vector3(0,30,0)); 

			// Validating at once lets the step advance straight away if the slot is already
			// filled.
			ValidateCurrentStep();
			return true;
		}

		public override bool Teardown ()
		{
			Singleton<GuideManager>.instance.RemoveSpotlight();
			Singleton<GuideManager>.instance.RemoveTapArrow();

			// clean up team tab
			SceneSingleton<BottomMenu>.instance.DismissTab();

			Singleton<IdleEngine.Modules.CombatManager>.instance.TeammatesPaused = Singleton<IdleEngine.Modules.CombatManager>.instance.OpponentPaused = Singleton<IdleEngine.Modules.CombatManager>.instance.CombatPaused = false;
			return true;
		}

		public override bool Validate ()
		{
			if (Singleton<IdleEngine.Modules.CombatManager>.instance.GetTeammate(3) != null) // 3 == Slot of tutorial (teammateSlot)
			{
				// Skips ahead with an argument of 1 instead of the default next step used
				// elsewhere.
				ShowNextStep(1);
				return true;
			}
			return false;
		}
	}
}
