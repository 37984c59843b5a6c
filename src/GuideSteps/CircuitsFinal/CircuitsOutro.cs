/*
 * A final circuits step that points at the "CircuitsListButton" object. It runs only when no
 * dialog is showing or queued, the reveal is hidden, no circuit animation is up or prepped, the
 * opponent is not a boss, and combat is not already paused. It then pauses combat and adds a
 * spotlight, a flipped arrow and a coach message. It advances when the rewards listing dialog
 * opens, and Teardown removes the UI and resumes combat.
 */
using I2.Loc;
using IdleEngine;
using IdleEngine.Guides;
using IdleEngine.Modules;
using UnityEngine;

namespace GuideSteps.CircuitsFinal {
	public class CircuitsOutro : CircuitsFinalGuideStep {
		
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

			// Boss opponents skip this step.
			if (OpponentManager.instance.CurrentOpponent.IsBoss) {
				return false;
			}
			
			//If stage is paused, don't show
			if (CombatManager.instance.CombatPaused) {
				return false;
			}
			
			// This step sets the same pause flags it checks above, and its own Teardown clears
			// them again.
			CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = CombatManager.instance.CombatPaused = true;
			
			Canvas canvas = GameController.instance.hudCanvas;

			// A stored object that is not a GameObject comes back null from as.
			var button = GuideManager.instance.ComponentForKey( "CircuitsListButton" ) as GameObject;
			
			
			GuideManager.instance.AddSpotlight(canvas.gameObject, button);
			
			var arrow = GuideManager.instance.AddTapArrow(canvas.gameObject, button.gameObject, new Vector3(0f, -30f, 0f));
			// The -0.85 y scale flips the arrow vertically.
			arrow.transform.localScale = new Vector3( 0.85f, -0.85f, 0.85f );
			
			CharacterDialog dialog = GuideManager.instance.AddCharacterDialog(true, canvas.gameObject);

			dialog.HeaderText.GetComponent<Localize>().SetTerm("Guide/Tutorial/Header/CoachRiley");
			dialog.TypewriterMessageTerm("Guide/Circuits/Message/CircuitsFinished");

			ValidateCurrentStep();
			
			return true;
		}
		
		public override bool Teardown()
		{
			GuideManager.instance.RemoveSpotlight();
			GuideManager.instance.RemoveCharacterDialog();
			
			// Restores the arrow's scale to one before removal, if an arrow exists.
			if (GuideManager.instance.Arrow != null) {
				GuideManager.instance.Arrow.transform.localScale = Vector3.one;
			}
			GuideManager.instance.RemoveTapArrow();

			CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = CombatManager.instance.CombatPaused = false;
			return true;
		}
		
		public override bool Validate()
		{
			// Advances once the rewards listing dialog is active in the hierarchy.
			if (GameController.instance.CircuitsRewardsListingDialog.gameObject.activeInHierarchy) {
				ShowNextStep();
				return true;
			}

			return false;
		}
	}
}
