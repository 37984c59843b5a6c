/*
 * Makes the "john_cena" teammate use its special while combat is paused and only the HP element is
 * visible, then advances one step 1.5 seconds later. If that teammate can't be found, Construct
 * returns false and schedules nothing.
 */
using IdleEngine.Modules;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using IdleEngine.Models;

namespace GuideSteps.Tutorial {
	
	public class CenaAttacks : TutorialStep {					
	
		public CenaAttacks () {
		}
		
		public override bool Construct () {
			
			SetTutorialVisibility (TutorialStep.TutorialElement.Hp);
			
			SetTabsEnabled (Tab.None);
			
			Singleton<CombatManager>.instance.TeammatesPaused = Singleton<CombatManager>.instance.OpponentPaused = true;
			
			Teammate teammate = Singleton<TeammateManager>.instance.TeammateForIdentifier ("john_cena");
			if (teammate != null) {
				// Hires with the four-argument overload only when the roster is empty. The special
				// below is used whether or not this hire happened.
				if (Singleton<CombatManager>.instance.GetTeammates ().Count == 0) {
					Singleton<CombatManager>.instance.HireTeammate (teammate, 0, true, false);
				}
					
				Singleton<CombatManager>.instance.UseTeammateSpecial (teammate);
				
				GuideManager.instance.StartCoroutine (DelayedValidation ());
				
				return true;
				
			}

			return false;
					
		}

		public override bool Teardown () {
			
			return true;
			
		}
	
		public override bool Validate () {
		
			ShowNextStep (1);
		
			return true;
			
		}
        
		/// <summary>
		/// Waits 1.5 s of scaled time. Validate then advances without any condition.
		/// </summary>
		private IEnumerator DelayedValidation() {
			
			yield return new WaitForSeconds (1.5f);
			ValidateCurrentStep ();
			
		}
		
    }
	
}
