/*
 * Tutorial step that lets combat run, with the HUD limited and the tabs and corner buttons
 * disabled, until the player's special has lasted longer than its duration. Construct hires the
 * cesaro teammate if the team is empty and clears both pause flags. Teardown re-enables the corner
 * buttons.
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
	public class WaitLevelTeammates : TutorialStep
	{
		public WaitLevelTeammates ()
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

			// Combat must run here or the time since the special was used cannot reach the
			// duration checked in Validate.
			CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = false;

			ValidateCurrentStep ();
			return true;
		}

		public override bool Teardown()
		{
			SetCornerButtonsEnabled (true);
			return true;
		}

		public override bool Validate ()
		{
			// Strictly greater: when the elapsed time exactly equals the duration, the step keeps
			// waiting.
			if (PlayerManager.instance.Player.TimeSinceUsedSpecial > PlayerManager.instance.Player.SpecialDuration()) {
				ShowNextStep ();
				return true;
			}
			return false;
		}
	}
}
