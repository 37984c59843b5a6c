/*
 * Adds no overlay and waits for the opponent manager's match counter to reach 5 before it
 * advances. Construct pauses both sides, locks the tabs and corner buttons, and hires "john_cena"
 * into slot 0 if the roster is empty. Teardown unlocks the corner buttons, resets the teammate and
 * combat managers and then clears both pause flags, which ends the paused state held through the
 * earlier steps.
 */
using IdleEngine.Constants;
using IdleEngine.Modules;
using IdleEngine.Models;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace GuideSteps.Tutorial {
	public class WaitSomeStages : TutorialStep {

		public WaitSomeStages () {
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
			
			// Validate runs at once. It passes immediately if Match is already 5 or more.
			ValidateCurrentStep ();
			return true;
			
		}

		public override bool Teardown () {
			
			SetCornerButtonsEnabled (true);
			
			// Both managers are reset before unpausing. The pause flags are assigned last, so they
			// end false whatever Reset leaves them as.
			Singleton<TeammateManager>.instance.Reset (true);
            Singleton<CombatManager>.instance.Reset ();
			
            Singleton<CombatManager>.instance.TeammatesPaused = Singleton<CombatManager>.instance.OpponentPaused = false;
			
			return true;
			
		}
	
		public override bool Validate () {
		
			// Uses >= 5, so any count of 5 or more passes, such as 7. KeepTapping instead needs an
			// exact match.
			if (IdleEngine.Modules.OpponentManager.instance.Match >= 5) {
			
				ShowNextStep (1);
			
				return true;
				
			}
			
			return false;
			
		}
	
	}
	
}
