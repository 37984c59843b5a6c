/*
 * Shows localized stage-intro big text while combat is paused and the tabs and corner buttons are
 * locked. If the roster is empty, "john_cena" is hired into slot 0. There is no blocker and no
 * dialog. The step advances by itself once the big text reports that its animation is complete.
 * Teardown removes the big text and unlocks the corner buttons.
 */
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using IdleEngine.Models;

namespace GuideSteps.Tutorial {
	public class Stage1 : TutorialStep {					
	
		public Stage1 () {
		}
		
		public override bool Construct () {
			
			SetTutorialVisibility (TutorialStep.TutorialElement.Hp |
			                       TutorialStep.TutorialElement.Stage |
			                       TutorialStep.TutorialElement.Cash |
			                       TutorialStep.TutorialElement.Match |
			                       TutorialStep.TutorialElement.PlayerCard |
			                       TutorialStep.TutorialElement.CornerButtons |
			                       TutorialStep.TutorialElement.CornerButtonBackground);
			
			SetTabsEnabled (Tab.None);
			
			SetCornerButtonsEnabled (false);
			
			if (Singleton<CombatManager>.instance.GetTeammates().Count == 0) {
				Teammate teammate = Singleton<TeammateManager>.instance.TeammateForIdentifier ("john_cena");
				if (teammate != null) {
					Singleton<CombatManager>.instance.HireTeammate (teammate, 0);
				}
			}
			
			Singleton<CombatManager>.instance.TeammatesPaused = Singleton<CombatManager>.instance.OpponentPaused = true;
			
			// Passes EndAnimation.None and 0, where the tapping steps pass ScaleRepeatedly and 64.
			GuideManager.instance.AddBigTextLocalized ("Guide/Tutorial/Message/Stage1", "#ffd200", EpicElement.EndAnimation.None, 0, BigTextManager.EpicStyle.Default);
			
			ValidateCurrentStep ();
			
			return true;
			
		}

		public override bool Teardown () {
			
			SetCornerButtonsEnabled (true);
			GuideManager.instance.RemoveBigText ();
			
			return true;
			
		}
	
		public override bool Validate () {
		
			// BigText is the text added in Construct. The step waits on its animation, and no tap
			// is needed.
			if (GuideManager.instance.BigText.hasAnimationCompleted) {
			
				ShowNextStep (1);
			
				return true;
				
			}
			
			return false;
			
		}
		
    }
	
}
