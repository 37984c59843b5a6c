/*
 * A hiring tutorial step that, when no dialog is showing or queued and the card reveal is hidden,
 * pauses combat and shows a coach message over a tap blocker on the dialog canvas. Validate
 * advances after the blocker is clicked. Teardown removes the blocker and message but does not
 * clear the pause flags.
 */
using I2.Loc;
using IdleEngine;
using IdleEngine.Guides;
using IdleEngine.Modules;
using UnityEngine;

namespace GuideSteps.Hire {
	public class HireAnother : HireStep {
		
		public override bool Construct()
		{
			if(SceneSingleton<DialogManager>.instance.IsAnyDialogShowingOrQueued()) {
				return false;
			}
			
			if (GameController.instance.revealCardDialog.GetComponent<GenericDialog>().IsVisible()) {
				return false;
			}
			
			// Pauses teammates, opponent and combat in one chained assignment.
			CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = CombatManager.instance.CombatPaused = true;
			
			Canvas canvas = GameController.instance.dialogCanvas;

			GuideManager.instance.AddBlocker(canvas.gameObject);
			
			CharacterDialog dialog = GuideManager.instance.AddCharacterDialog(true, canvas.gameObject);

			dialog.HeaderText.GetComponent<Localize>().SetTerm("Guide/Tutorial/Header/CoachRiley");
			dialog.TypewriterMessageTerm("Guide/Hire/Message/HireAnother");

			// Asks HireGuide-side validation through the step base right after building the UI.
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

			// The step holds until the blocker records a click, then moves forward one step.
			if (blocker.HasBeenClicked) {
				ShowNextStep();
				return true;
			}
			return false;
		}
	}
}
