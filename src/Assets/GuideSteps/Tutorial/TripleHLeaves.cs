/*
 * Calls ExitTutorial on the opponent manager, then shows a departing-character dialog behind a
 * click blocker while combat is paused. If the roster is empty, "john_cena" is hired into slot 0.
 * Tabs are locked, but the corner buttons are neither disabled nor re-enabled here. A click on the
 * blocker advances one step, and Teardown removes the blocker and dialog.
 */
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using IdleEngine.Models;

namespace GuideSteps.Tutorial {
	public class TripleHLeaves : TutorialStep {					
	
		public TripleHLeaves () {
		}
		
		public override bool Construct () {
			
			SetTutorialVisibility (TutorialStep.TutorialElement.Hp |
			                       TutorialStep.TutorialElement.Stage |
			                       TutorialStep.TutorialElement.Cash |
			                       TutorialStep.TutorialElement.Match |
			                       TutorialStep.TutorialElement.CornerButtons |
			                       TutorialStep.TutorialElement.CornerButtonBackground);
			
			SetTabsEnabled (Tab.None);
			
			if (Singleton<CombatManager>.instance.GetTeammates().Count == 0) {
				Teammate teammate = Singleton<TeammateManager>.instance.TeammateForIdentifier ("john_cena");
				if (teammate != null) {
					Singleton<CombatManager>.instance.HireTeammate (teammate, 0);
				}
			}
			
			Singleton<CombatManager>.instance.TeammatesPaused = Singleton<CombatManager>.instance.OpponentPaused = true;
			
			// Runs while combat is paused and before the dialog is shown.
			Singleton<OpponentManager>.instance.ExitTutorial ();
			
			Canvas dialogCanvas = GameController.instance.dialogCanvas;
			
			GuideManager.instance.AddBlocker (dialogCanvas.gameObject);
			
			// The first argument is false here, while every other dialog step in this folder
			// passes true.
			CharacterDialog cd = GuideManager.instance.AddCharacterDialog (false, dialogCanvas.gameObject, new Vector3 (0.0f, 0.0f, 0.0f));
			// Index 1 needs possibleSprites to hold at least two sprites.
			cd.CharacterImage.sprite = cd.possibleSprites [1];
			cd.HeaderText.GetComponent<Localize> ().SetTerm("Guide/Tutorial/Header/TripleH");
			cd.TypewriterMessageTerm ("Guide/Tutorial/Message/TripleHLeaves");
			
			ValidateCurrentStep ();
			
			return true;
			
		}

		public override bool Teardown () {
			
			GuideManager.instance.RemoveBlocker ();
			GuideManager.instance.RemoveCharacterDialog ();
			
			return true;
			
		}
	
		/// <summary>
		/// Advances once the blocker is clicked, and otherwise stays current.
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
