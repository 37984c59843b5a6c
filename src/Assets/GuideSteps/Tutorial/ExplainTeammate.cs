/*
 * Explains the newly hired teammate in a character dialog and waits for a tap on the blocker
 * before moving on. Construct shows the HUD, including the first teammate card, and locks the tabs
 * and corner buttons. If the roster is empty, it hires the OpenFreePack.FREE_WRESTLER_ID teammate
 * into slot 0, then adds the blocker and dialog on the dialog canvas. Teardown unlocks the corner
 * buttons and removes both overlays. Unlike the neighbouring steps, it doesn't touch the combat
 * pause flags.
 */
using IdleEngine.Constants;
using IdleEngine.Modules;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace GuideSteps.Tutorial {
	
	public class ExplainTeammate : TutorialStep {
	
		public ExplainTeammate () {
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
				IdleEngine.Models.Teammate teammate = Singleton<TeammateManager>.instance.TeammateForIdentifier (OpenFreePack.FREE_WRESTLER_ID);
				if (teammate != null) {
					Singleton<CombatManager>.instance.HireTeammate (teammate, 0);
				}
			}
			
			Canvas dialogCanvas = GameController.instance.dialogCanvas;
			
			GuideManager.instance.AddBlocker (dialogCanvas.gameObject);
			
			CharacterDialog cd = GuideManager.instance.AddCharacterDialog (true, dialogCanvas.gameObject, new Vector3 (0.0f, 0.0f, 0.0f));
			// Swaps the portrait to index 1 of possibleSprites, so that array must hold at least
			// two sprites.
			cd.CharacterImage.sprite = cd.possibleSprites [1];
			cd.HeaderText.GetComponent<Localize> ().SetTerm("Guide/Tutorial/Header/JohnCena");
			cd.TypewriterMessageTerm ("Guide/Tutorial/Message/ExplainTeammate");
			
			ValidateCurrentStep ();
			
			return true;
			
		}

		/// <summary>
		/// Undoes what Construct added. The blocker and dialog are removed through GuideManager,
		/// not through the local cd.
		/// </summary>
		public override bool Teardown () {
			
			SetCornerButtonsEnabled (true);
			GuideManager.instance.RemoveBlocker ();
			GuideManager.instance.RemoveCharacterDialog ();
			
			return true;
			
		}
	
		/// <summary>
		/// Advances one step once the blocker reports a click. Until then the step stays current.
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
