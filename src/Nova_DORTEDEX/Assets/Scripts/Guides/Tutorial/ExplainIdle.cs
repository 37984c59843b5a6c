/*
 * Tutorial step that explains idle play with a full-screen blocker and a dialog, and advances when
 * the blocker is clicked. Construct sets the HUD visibility, disables the tabs and corner buttons,
 * and hires the cesaro teammate if the team is empty. Unlike its neighbouring steps, it never
 * touches the combat pause flags. Teardown removes the blocker and dialog and re-enables the
 * corner buttons.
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
	public class ExplainIdle : TutorialStep
	{
		public ExplainIdle ()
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

			Canvas dialogCanvas = GameController.instance.dialogCanvas;

			// Blocker
			GuideManager.instance.AddBlocker(dialogCanvas.gameObject);

			// Character Dialog
			CharacterDialog dialog = GuideManager.instance.AddCharacterDialog (true, dialogCanvas.gameObject, new Vector3 (0, 0, 0));
			dialog.HeaderText.GetComponent<Localize> ().SetTerm ("Guide/Tutorial/Header/JohnCena");
			dialog.TypewriterMessageTerm ("Guide/Tutorial/Message/ExplainIdle");

			ValidateCurrentStep ();
			return true;
		}

		public override bool Teardown()
		{
			SetCornerButtonsEnabled (true);
			GuideManager.instance.RemoveBlocker ();
			GuideManager.instance.RemoveCharacterDialog ();
			return true;
		}

		public override bool Validate()
		{
			// Any click on the blocker counts, not a click on a particular control.
			if (GuideManager.instance.Blocker.HasBeenClicked) {
				ShowNextStep ();
				return true;
			}

			return false;
		}
	}
}
