/*
 * Tutorial step that freezes combat and points the player at their signature-move button,
 * advancing once the move has been used. Construct fixes which HUD elements show, disables all
 * tabs and the corner buttons, hires the cesaro teammate if the team is empty, then adds a
 * spotlight, a tap arrow and a dialog over the dialog canvas. Teardown removes those three
 * overlays and re-enables the corner buttons, but leaves both pause flags set. Validate treats any
 * remaining special cooldown as proof that the move fired.
 */
using UnityEngine;
using IdleEngine;
using IdleEngine.Models;
using IdleEngine.Guides;
using IdleEngine.Modules;
using I2.Loc;
using UnityEngine.UI;

namespace GuideSteps.Tutorial
{
	public class DoSignature : TutorialStep
	{
		public DoSignature ()
		{
		
		}

		public override bool Construct ()
		{
			SetTutorialVisibility (TutorialElement.Hp | TutorialElement.Stage | TutorialElement.Cash | TutorialElement.Match | TutorialElement.PlayerCard | TutorialElement.TeammateCard1 | TutorialElement.CornerButtons | TutorialElement.BossTimer | TutorialElement.PlayerSigMove | TutorialElement.CornerButtonBackground);
			SetTabsEnabled (Tab.None);
			SetCornerButtonsEnabled (false);

			// Hire Cesaro
			if (CombatManager.instance.GetTeammates().Count == 0) {
				Teammate teammate = TeammateManager.instance.TeammateForIdentifier("cesaro");
				if (teammate != null) {
					CombatManager.instance.HireTeammate (teammate);
				}
			}

			// Both sides stay frozen while the player reads and taps; Teardown does not clear
			// these flags.
			CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = true;

			// Spotlight
			Canvas dialogCanvas = GameController.instance.dialogCanvas;
			PlayerPanel playerPanel = (PlayerPanel)GuideManager.instance.ComponentForKey ("PlayerCard");
			AlliedCombatantSpecialButton sigMove = playerPanel.GetComponentInChildren<AlliedCombatantSpecialButton> ();
			// The spotlight uses a mask texture shaped for the signature-move button, so the
			// cut-out matches that button rather than the whole player card.
			GuideManager.instance.AddSpotlight (dialogCanvas.gameObject, sigMove.gameObject, SpriteManager.instance.GetSprite("button-sig_move-mask").texture);

			// Hand Finger
			GuideManager.instance.AddTapArrow(dialogCanvas.gameObject, sigMove.gameObject, new Vector3(0, 50, 0));

			// Character Dialog
			CharacterDialog dialog = GuideManager.instance.AddCharacterDialog (true, dialogCanvas.gameObject, new Vector3 (0, 150, 0));
			dialog.HeaderText.GetComponent<Localize> ().SetTerm ("Guide/Tutorial/Header/JohnCena");
			dialog.TypewriterMessageTerm ("Guide/Tutorial/Message/DoSignature");
			// The continue prompt is hidden because this step advances on the move being used, not
			// on a tap of the dialog.
			dialog.ContinueText.enabled = false;

			ValidateCurrentStep ();
			return true;
		}

		public override bool Teardown()
		{
			SetCornerButtonsEnabled (true);
			GuideManager.instance.RemoveTapArrow ();
			GuideManager.instance.RemoveSpotlight ();
			GuideManager.instance.RemoveCharacterDialog ();

			return true;
		}

		public override bool Validate ()
		{
			// A cooldown above zero counts as "move used"; zero or below keeps the step waiting
			// and returns false.
			if (PlayerManager.instance.Player.SpecialCooldownRemaining() > 0) {
				ShowNextStep ();
				return true;
			}
			return false;
		}
	}
}
