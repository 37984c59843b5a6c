/*
 * Guide step that highlights the panel registered as TeammateSlot4 and advances when that panel
 * reports it is selected.
 */
using UnityEngine;
using IdleEngine.Utils;
using IdleEngine.Modules;

namespace GuideSteps.HireFinal
{
	public class TapSlot : HireFinalStep
	{
		public TapSlot()
		{
		}

		public override bool Construct ()
		{
			var canvas = Singleton<GameController>.instance.dialogCanvas;
			var teammateSlot = (TeammatePanel)Singleton<GuideManager>.instance.ComponentForKey("TeammateSlot4");

			var hireButton = teammateSlot.GetComponentInChildren<TeammateHireButton>();
			// The spotlight goes on the slot's hire button when the slot has one, and otherwise on
			// its combatant image. Both cases pass the card-mask sprite's texture.
			if (hireButton != null)
			{
				Singleton<GuideManager>.instance.AddSpotlight(canvas.gameObject, hireButton.gameObject, Singleton<SpriteManager>.instance.GetSprite("card-mask").texture);
			}
			else
			{
				var imageButton = teammateSlot.GetComponentInChildren<AlliedCombatantImage>();
				Singleton<GuideManager>.instance.AddSpotlight(canvas.gameObject, imageButton.gameObject, Singleton<SpriteManager>.instance.GetSprite("card-mask").texture);
			}
			// The arrow targets the whole slot panel, whichever child got the spotlight.
			Singleton<GuideManager>.instance.AddTapArrow(canvas.gameObject, teammateSlot.gameObject, new Vector3(0,30,0)); 
			ValidateCurrentStep();
			return true;
		}

		public override bool Teardown ()
		{
			Singleton<GuideManager>.instance.RemoveSpotlight();
			Singleton<GuideManager>.instance.RemoveTapArrow();
			return true;
		}

		public override bool Validate ()
		{
			var teammateSlot = (TeammatePanel)Singleton<GuideManager>.instance.ComponentForKey("TeammateSlot4");
			// The panel is fetched by key again on each call instead of being kept from Construct.
			if (teammateSlot.currentSelectionState)
			{
				ShowNextStep(1);
				return true;
			}
			return false;
		}
	}
}
