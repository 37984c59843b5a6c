/*
 * Shows a character dialog about earning by tapping, behind a click blocker, while combat is
 * paused and the tabs and corner buttons are locked. If the roster is empty, "john_cena" is hired
 * into slot 0. A click on the blocker advances one step. Teardown removes the blocker and dialog,
 * but it doesn't re-enable the corner buttons that Construct disabled.
 */
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using IdleEngine.Models;

namespace GuideSteps.Tutorial {
	public class TapToEarn : TutorialStep {					
	
		public TapToEarn () {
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
			
			// Both pause flags are set true in one chained assignment.
			Singleton<CombatManager>.instance.TeammatesPaused = Singleton<CombatManager>.instance.OpponentPaused = true;
			
			Canvas dialogCanvas = GameController.instance.dialogCanvas;
			
			GuideManager.instance.AddBlocker (dialogCanvas.gameObject);
			
			// The dialog gets a y offset of -300, the same as in KeepGoing.
			CharacterDialog cd = GuideManager.instance.AddCharacterDialog (true, dialogCanvas.gameObject, new Vector3 (0.0f, -300.0f, 0.0f));
			cd.HeaderText.GetComponent<Localize> ().SetTerm ("Guide/Tutorial/Header/JohnCena");
			cd.TypewriterMessageTerm ("Guide/Tutorial/Message/TapToEarn");
			
			ValidateCurrentStep ();
			
			return true;
			
		}

		public override bool Teardown () {
			
			GuideManager.instance.RemoveBlocker ();
			GuideManager.instance.RemoveCharacterDialog ();
			
			return true;
			
		}
	
		/// <summary>
		/// Advances one step once the blocker is clicked, and otherwise returns false.
		/// </summary>
		public override bool Validate () {
		
			if (GuideManager.instance.Blocker.HasBeenClicked) {
			
				ShowNextStep (1);
			
				return true;
				
			}
			
			return false;
			
		}
		
    }
	
}
