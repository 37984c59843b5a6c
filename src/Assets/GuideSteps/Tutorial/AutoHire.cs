/*
 * Tutorial step that hires the teammate named by OpenFreePack.FREE_WRESTLER_ID into slot 0 while
 * both sides of combat are paused, then moves on by itself after a short delay. Construct shows
 * the HUD elements, including the first teammate card, and locks the tabs and corner buttons.
 * Teardown unlocks the corner buttons. Validate always passes, so the length of this step is set
 * only by the wait in DelayedValidation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using IdleEngine.Constants;
using IdleEngine.Modules;
using IdleEngine.Models;

namespace GuideSteps.Tutorial {
	
	public class AutoHire : TutorialStep {
	
		public AutoHire () {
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
			
			Teammate teammate = Singleton<TeammateManager>.instance.TeammateForIdentifier (OpenFreePack.FREE_WRESTLER_ID);
			// If the identifier finds no teammate, nobody is hired and no delayed validation is
			// scheduled, but Construct still returns true.
			if (teammate != null) {
				Singleton<CombatManager>.instance.TeammatesPaused = Singleton<CombatManager>.instance.OpponentPaused = true;
				Singleton<CombatManager>.instance.HireTeammate (teammate, 0);
				
				GuideManager.instance.StartCoroutine (DelayedValidation ());
			}
			
			return true;
			
		}

		public override bool Teardown () {
			
			SetCornerButtonsEnabled (true);
			
			return true;
			
		}
	
		public override bool Validate () {
		
			ShowNextStep (1);
			
			return true;
			
		}
        
		/// <summary>
		/// Runs on GuideManager.instance, which hosts the coroutine. It waits 0.6 seconds of scaled
		/// time (WaitForSeconds) before it asks for validation.
		/// </summary>
		private IEnumerator DelayedValidation() {
			
			yield return new WaitForSeconds (0.6f);
			ValidateCurrentStep ();
			
		}
	
	}
	
}
