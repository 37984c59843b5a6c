/*
 * Shows the perk path selection dialog as a guide step, and moves to the next step once
 * PerkManager records any path other than None. Nothing is shown while a circuit-completed
 * animation is showing or prepped, or while the reveal-card dialog is visible.
 */
using I2.Loc;
using IdleEngine.Modules;
using UnityEngine;

namespace GuideSteps.Perks
{
	public class ChoosePerkPath : PerkGuideStep
	{
		public override bool Construct()
		{
			if( GameController.instance.CircuitCompletedAnimationShowing || GameController.instance.CircuitCompletedAnimationPreppedToShow || GameController.instance.revealCardDialog.GetComponent<GenericDialog>().IsVisible() )
				return false;

			GameController.instance.PerkGuideChoosePathDialog.LoadAndShow();

			ValidateCurrentStep();
			return true;
		}

		public override bool Teardown()
		{
			// Clears the teammate, combat and opponent pause flags together when this step is torn
			// down.
			CombatManager.instance.TeammatesPaused  = CombatManager.instance.CombatPaused = CombatManager.instance.OpponentPaused = false;
			return true;
		}

		public override bool Validate()
		{
			if( PerkManager.instance.PerkGuidePathSelection != PerkManager.PERK_GUIDE_PATH_SELECTION.None )
			{
				ShowNextStep();
				return true;
			}
			return false;
		}
	}
}
