/*
 * Lets combat run while big text and two animated fingers prompt the player to tap. The step
 * advances once the opponent manager's match counter equals the configured matches per stage.
 * Unlike most steps, Construct clears both pause flags. Teardown removes the big text and fingers
 * and re-enables the corner buttons, but it doesn't pause combat again. No blocker is added, so
 * taps reach the game.
 */
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using IdleEngine.Models;

namespace GuideSteps.Tutorial {
	public class KeepTapping : TutorialStep {					
	
		public KeepTapping () {
		}
		
		public override bool Construct () {
			
			SetTutorialVisibility (TutorialStep.TutorialElement.Hp |
			                       TutorialStep.TutorialElement.Stage |
			                       TutorialStep.TutorialElement.Cash |
			                       TutorialStep.TutorialElement.Match |
			                       TutorialStep.TutorialElement.PlayerCard |
			                       TutorialStep.TutorialElement.TeammateCard1 |
			                       TutorialStep.TutorialElement.CornerButtons |
			                       TutorialStep.TutorialElement.CornerButtonBackground);
			
			SetTabsEnabled (Tab.None);
			
			SetCornerButtonsEnabled (false);
			
			if (Singleton<CombatManager>.instance.GetTeammates().Count == 0) {
				Teammate teammate = Singleton<TeammateManager>.instance.TeammateForIdentifier (OpenFreePack.FREE_WRESTLER_ID);
				if (teammate != null) {
					Singleton<CombatManager>.instance.HireTeammate (teammate, 0);
				}
			}
			
			// Clears both pause flags in one chained assignment, so the teammates and the opponent
			// fight while the player taps.
			Singleton<CombatManager>.instance.TeammatesPaused = Singleton<CombatManager>.instance.OpponentPaused = false;
			
			Canvas dialogCanvas = GameController.instance.dialogCanvas;
			
			// Passes ScaleRepeatedly and 64, where Stage1 passes None and 0 in the same slots.
			GuideManager.instance.AddBigTextLocalized ("Guide/Tutorial/Message/KeepTapping", "#ffd200", EpicElement.EndAnimation.ScaleRepeatedly, 64, BigTextManager.EpicStyle.Default);
			
			// AddFingers must return at least two fingers. The second is mirrored by an x scale of
			// -1 and placed at x 100, opposite the first at x -100, with both at y 220. Its
			// animationProgress is set to 0.2 so the pair don't move in step.
			TapFinger[] tf = GuideManager.instance.AddFingers (dialogCanvas.gameObject);
            tf[0].transform.localPosition = new Vector3 (-100.0f, 220.0f, 0.0f);
			tf[1].animationProgress = 0.2f;
			tf[1].transform.localScale = new Vector3 (-1.0f, 1.0f, 1.0f);
            tf[1].transform.localPosition = new Vector3 (100.0f, 220.0f, 0.0f);
			
			ValidateCurrentStep ();
			
			return true;
			
		}

		public override bool Teardown () {
			
			SetCornerButtonsEnabled (true);
			GuideManager.instance.RemoveBigText ();
			GuideManager.instance.RemoveFingers ();
			
			return true;
			
		}
	
		public override bool Validate () {
			
			// The check is exact equality. With a MatchesPerStage of 10, the step passes when
			// Match is 10 and not when it is 9.
			if (OpponentManager.instance.Match == ConfigManager.instance.CurrentOpponentConfig.MatchesPerStage) {
			
				ShowNextStep (1);
			
				return true;
				
			}
			
			return false;
			
		}
		
    }
	
}
