/*
 * Shows a character speaking to the player during the tutorial fight. Only the HP element stays
 * visible and every tab is disabled. If no teammate is present yet, the teammate with
 * CenaArrives.CENA_ID is hired first. Then teammates and opponent are paused, and a blocker and
 * character dialog go on the dialog canvas. Validate advances when the blocker is clicked, and
 * Teardown removes both overlays.
 */
using IdleEngine.Guides;
using IdleEngine.Models;
using IdleEngine.Modules;

namespace GuideSteps.Tutorial
{
	public class CenaAddresses : TutorialStep
	{
		#region GuideStep

		public override bool Construct()
		{
			SetTutorialVisibility(TutorialElement.Hp);
			SetTabsEnabled(Tab.None);

			// The hire happens only when the teammate list is empty, so the same teammate is not
			// hired a second time when CenaArrives has already added it.
			if (CombatManager.instance.GetTeammates().Count == 0)
			{
				// Equip and spawn Cena
				Teammate teammate = TeammateManager.instance.TeammateForIdentifier(CenaArrives.CENA_ID);
				if (teammate != null)
				{
					CombatManager.instance.HireTeammate(teammate, 0, true, false);
				}
			}

			// Pause teammates
			CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = true;

			// Show the character
			var dialogCanvas = Singleton<GameController>.instance.dialogCanvas;
			Singleton<GuideManager>.instance.AddBlocker(dialogCanvas.gameObject);
			var dialog = Singleton<GuideManager>.instance.AddCharacterDialog(true, dialogCanvas.gameObject, new UnityEngine.Vector3(0, 0, 0));
			dialog.CharacterImage.sprite = dialog.possibleSprites[1]; // John Cena
			dialog.HeaderText.GetComponent<I2.Loc.Localize>().SetTerm("Guide/Tutorial/Header/JohnCena");
			dialog.TypewriterMessageTerm("Guide/Tutorial/Message/CenaAddresses");

			ValidateCurrentStep();
			return true;
		}

		public override bool Teardown()
		{
			// The pause flags are left set here, as no call clears them.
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
