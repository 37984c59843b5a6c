/*
 * Tutorial step that raises the current boss's health by a configured tutorial amount, freezes
 * combat and plays a large styled text animation, advancing once that animation completes.
 * Construct sets the HUD without the player signature move, hires the cesaro teammate if the team
 * is empty, then applies the health boost. Teardown removes the big text and re-enables the corner
 * buttons but leaves the pause flags set.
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
	public class MainEvent : TutorialStep
	{
		public MainEvent ()
		{
		
		}

		public override bool Construct ()
		{
			SetTutorialVisibility (TutorialElement.Hp | TutorialElement.Stage | TutorialElement.Cash | TutorialElement.Match | TutorialElement.PlayerCard | TutorialElement.TeammateCard1 | TutorialElement.CornerButtons | TutorialElement.BossTimer | TutorialElement.CornerButtonBackground);
			SetTabsEnabled (Tab.None);
			SetCornerButtonsEnabled (false);

			// Hire Cesaro
			if (CombatManager.instance.GetTeammates().Count == 0) {
				Teammate teammate = TeammateManager.instance.TeammateForIdentifier("cesaro");
				if (teammate != null) {
					CombatManager.instance.HireTeammate (teammate);
				}
			}

			// The boss is set up again with its current total health plus the boost. For example,
			// 1000 plus a boost of 500 gives 1500. WaitSignature later subtracts the same config
			// value when it measures progress.
			OpponentManager.instance.CurrentBoss.Setup (OpponentManager.instance.CurrentBoss.TotalHealth + ConfigManager.instance.CurrentOpponentConfig.OpponentTutorialHPBoost);

			// We have to stop time so we don't die before the Event animation plays
			CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = true;

			GuideManager.instance.AddBigText (null, "#ffd200", EpicElement.EndAnimation.None, 0, BigTextManager.EpicStyle.MainEvent);
			ValidateCurrentStep ();
			return true;
		}
			
		public override bool Teardown()
		{
			SetCornerButtonsEnabled (true);
			GuideManager.instance.RemoveBigText ();
			return true;
		}

		public override bool Validate ()
		{
			// The step waits on the animation's own completion flag, not on a timer or a tap.
			if (GuideManager.instance.BigText.hasAnimationCompleted) {
				ShowNextStep ();
				return true;
			}
			return false;
		}
	}
}
