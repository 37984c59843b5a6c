/*
 * A tutorial step that points the player at the FightBossButton. It waits until no dialog is
 * showing or queued, the card reveal is hidden, no circuit animation is up or prepped, and the
 * button is present and active. It then pauses combat, spotlights the button's child Button, and
 * adds a flipped tap arrow and a coach message. Validate advances once the button is gone or a
 * boss-only boss fight is running, and Teardown removes the UI and unpauses combat.
 */
using I2.Loc;
using IdleEngine;
using IdleEngine.Guides;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

namespace GuideSteps.BossOnly {
	public class BossOnlyB : BossOnlyStep {
		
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

			//If no boss button, don't show the step
			var component = (FightBossButton)GuideManager.instance.ComponentForKey( "FightBossButton" );
			if (component == null) {
				return false;
			}
			if (component.gameObject.activeInHierarchy == false) {
				return false;
			}
		
			
			CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = CombatManager.instance.CombatPaused = true;
			
			Canvas canvas = GameController.instance.hudCanvas;

			// GetComponentInChildren also searches the button's own object, so the spotlight lands
			// on the first Button found there or below it.
			Button highlightButton = component.gameObject.GetComponentInChildren<Button>();

			GuideManager.instance.AddSpotlight(canvas.gameObject, highlightButton.gameObject);
			
			var arrow = GuideManager.instance.AddTapArrow(canvas.gameObject, component.gameObject, new Vector3(0f, -30f, 0f));
			// A negative y scale flips the arrow vertically, and the -30 y offset places it below
			// the button.
			arrow.transform.localScale = new Vector3( 0.85f, -0.85f, 0.85f );
			
			CharacterDialog dialog = GuideManager.instance.AddCharacterDialog(true, canvas.gameObject);

			dialog.HeaderText.GetComponent<Localize>().SetTerm("Guide/Tutorial/Header/CoachRiley");
			dialog.TypewriterMessageTerm("Guide/Tutorial/Message/BossOnlyB");

			ValidateCurrentStep();
			
			return true;
		}
		
		public override bool Teardown()
		{
			GuideManager.instance.RemoveSpotlight();
			GuideManager.instance.RemoveCharacterDialog();
			
			// Undoes the flip from Construct before the arrow is removed. The null check covers an
			// arrow that is already gone.
			if (GuideManager.instance.Arrow != null) {
				GuideManager.instance.Arrow.transform.localScale = Vector3.one;
			}
			GuideManager.instance.RemoveTapArrow();

			CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = CombatManager.instance.CombatPaused = false;
			return true;
		}
		
		public override bool Validate()
		{
			//If no boss button, complete the step
			var component = (FightBossButton)GuideManager.instance.ComponentForKey( "FightBossButton" );
			// Completes when the button is missing or inactive, or when BossOnlyActive is true and
			// the current opponent is a boss.
			if (component == null || component.gameObject.activeInHierarchy == false || (CombatManager.instance.BossOnlyActive() && OpponentManager.instance.CurrentOpponent.IsBoss)) {
				ShowNextStep();
				return true;
			}

			return false;
		}
	}
}
