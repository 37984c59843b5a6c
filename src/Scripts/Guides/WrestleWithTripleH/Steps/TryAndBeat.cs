/*
 * Shows the opponent's challenge in a character dialog with a tap blocker, with combat paused and
 * tabs disabled. Unlike the other tutorial steps it passes TutorialElement.None, so even the HP
 * element is hidden. Validate advances once the blocker is clicked, and Teardown removes the
 * blocker and dialog.
 */
using IdleEngine.Guides;
using IdleEngine.Modules;

namespace GuideSteps.Tutorial
{
	public class TryAndBeat : TutorialStep
	{
		#region GuideStep

		public override bool Construct()
		{
			// None clears every bit, so every entry in the hideable HUD list is hidden.
			SetTutorialVisibility(TutorialElement.None);
			SetTabsEnabled(Tab.None);

			// Pause teammates
			CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = true;

			// Show the character
			var dialogCanvas = Singleton<GameController>.instance.dialogCanvas;
			Singleton<GuideManager>.instance.AddBlocker(dialogCanvas.gameObject);
			// This passes false as the first argument, like DontHaveAChance, but it also sets a
			// sprite.
			var dialog = Singleton<GuideManager>.instance.AddCharacterDialog(false, dialogCanvas.gameObject, new UnityEngine.Vector3(0, 0, 0));
			dialog.CharacterImage.sprite = dialog.possibleSprites[1]; // Triple H
			dialog.HeaderText.GetComponent<I2.Loc.Localize>().SetTerm("Guide/Tutorial/Header/TripleH");
			dialog.TypewriterMessageTerm("Guide/Tutorial/Message/TryAndBeat");

			ValidateCurrentStep();
			return true;
		}

		public override bool Teardown()
		{
			// The blocker and dialog are removed, but the pause flags set in Construct stay set.
			Singleton<GuideManager>.instance.RemoveBlocker();
			Singleton<GuideManager>.instance.RemoveCharacterDialog();
			return true;
		}

		public override bool Validate()
		{
			// Wait until the blocker is cleared
			if (Singleton<GuideManager>.instance.Blocker.HasBeenClicked)
			{
				ShowNextStep();
				return true;
			}

			return false;
		}

		#endregion GuideStep
	}
}
