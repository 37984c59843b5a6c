/*
 * A circuits tutorial step that, outside boss fights, freezes combat and shows a coach message
 * over a tap blocker on the dialog canvas. It advances once the blocker is clicked. Teardown
 * removes the blocker and message but leaves the pause flags set.
 */
using I2.Loc;
using IdleEngine;
using IdleEngine.Guides;
using IdleEngine.Modules;
using UnityEngine;

namespace GuideSteps.Circuits {
	public class CircuitsIntro : CircuitsGuideStep {
		
		public override bool Construct()
		{
			// Skips boss opponents and the match whose number equals MatchesPerStage.
			if (OpponentManager.instance.CurrentOpponent.IsBoss || OpponentManager.instance.Match == ConfigManager.instance.CurrentOpponentConfig.MatchesPerStage) {
				return false;
			}
			
			if (SceneSingleton<DialogManager>.instance.IsAnyDialogShowingOrQueued()) {
				return false;
			}
			
			// Here the reveal dialog counts as showing when its component is active and enabled.
			if (GameController.instance.revealCardDialog.isActiveAndEnabled) {
				return false;
			}
			
			CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = CombatManager.instance.CombatPaused = true;
			
			Canvas canvas = GameController.instance.dialogCanvas;

			GuideManager.instance.AddBlocker(canvas.gameObject);

			CharacterDialog dialog = GuideManager.instance.AddCharacterDialog(true, canvas.gameObject);

			dialog.HeaderText.GetComponent<Localize>().SetTerm("Guide/Tutorial/Header/CoachRiley");
			dialog.TypewriterMessageTerm("Guide/Circuits/Message/CircuitsIntro");

			// Asks CircuitsGuide to validate right after the UI is built.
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

			// The step holds until the blocker has been clicked.
			if (blocker.HasBeenClicked) {
				ShowNextStep();
				return true;
			}
			return false;
		}
	}
}
