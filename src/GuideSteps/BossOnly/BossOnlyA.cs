/*
 * A tutorial step that waits for a quiet screen, then freezes combat and shows a coach message
 * over a tap blocker. It moves on once the blocker is clicked. Construct returns false while any
 * dialog is showing or queued, the card reveal is visible, a circuit-complete animation is up or
 * prepped, combat is already paused, or the FightBossButton is missing or inactive.
 */
using I2.Loc;
using IdleEngine;
using IdleEngine.Guides;
using IdleEngine.Modules;
using UnityEngine;

namespace GuideSteps.BossOnly {
	public class BossOnlyA : BossOnlyStep {
		
		public override bool Construct()
		{
			if(SceneSingleton<DialogManager>.instance.IsAnyDialogShowingOrQueued()) {
				return false;
			}
			if (GameController.instance.revealCardDialog.GetComponent<GenericDialog>().IsVisible()) {
				return false;
			}
			
			if (GameController.instance.CircuitCompletedAnimationShowing || GameController.instance.CircuitCompletedAnimationPreppedToShow) {
				return false;
			}
			
			//If stage is paused, don't show
			if (CombatManager.instance.CombatPaused) {
				return false;
			}
			
			//If no boss button, don't show the step
			var component = (FightBossButton)GuideManager.instance.ComponentForKey("FightBossButton");
			if (component == null) {
				return false;
			}
			if (component.gameObject.activeInHierarchy == false) {
				return false;
			}
		
			
			// The chained assignment pauses teammates, opponent and combat together. Teardown here
			// leaves all three set.
			CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = CombatManager.instance.CombatPaused = true;
		
			Canvas canvas = GameController.instance.hudCanvas;

			TapBlocker blocker = GuideManager.instance.AddBlocker(canvas.gameObject);
			// The delay comes from the BossOnlyTutorialADelay config value, cast to float.
			blocker.TapToContinueDelay = (float)ConfigManager.instance.BossOnlyTutorialADelay;
			
			CharacterDialog dialog = GuideManager.instance.AddCharacterDialog(true, canvas.gameObject);

			dialog.HeaderText.GetComponent<Localize>().SetTerm("Guide/Tutorial/Header/CoachRiley");
			dialog.TypewriterMessageTerm("Guide/Tutorial/Message/BossOnlyA");

			// Asks BossOnlyGuide to validate the current step as soon as the blocker and dialog
			// exist.
			ValidateCurrentStep();
			
			return true;
		}
		
		public override bool Teardown()
		{
			GuideManager.instance.RemoveBlocker();
			GuideManager.instance.RemoveCharacterDialog();

			return true;
		}
		
		public override bool Validate()
		{
			var blocker = GuideManager.instance.Blocker;

			// Advances one step only once the blocker records a click.
			if (blocker.HasBeenClicked) {
				ShowNextStep();
				return true;
			}
			return false;
		}
	}
}
