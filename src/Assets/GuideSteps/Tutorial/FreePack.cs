/*
 * Announces the free pack in a character dialog over a click blocker. The HUD is shown without
 * teammate cards, and the tabs and corner buttons are locked. This step hires nobody and leaves
 * the combat pause as it is. It advances one step once the blocker is clicked, and Teardown
 * re-enables the corner buttons and removes the blocker and dialog.
 */
using IdleEngine.Constants;
using IdleEngine.Modules;
using IdleEngine.Models;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace GuideSteps.Tutorial {
	public class FreePack : TutorialStep {

		public FreePack () {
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
			
			Canvas dialogCanvas = GameController.instance.dialogCanvas;
			
			GuideManager.instance.AddBlocker (dialogCanvas.gameObject);
			
			CharacterDialog cd = GuideManager.instance.AddCharacterDialog (true, dialogCanvas.gameObject, new Vector3 (0.0f, 0.0f, 0.0f));
			// Index 1 needs possibleSprites to have at least two entries.
			cd.CharacterImage.sprite = cd.possibleSprites [1];
			cd.HeaderText.GetComponent<Localize> ().SetTerm ("Guide/Tutorial/Header/JohnCena");
			cd.TypewriterMessageTerm ("Guide/Tutorial/Message/FreePack");
			
			// This immediate check fails unless the new blocker already counts as clicked.
			ValidateCurrentStep ();
			return true;
			
		}

		public override bool Teardown () {
			
			SetCornerButtonsEnabled (true);
			GuideManager.instance.RemoveBlocker ();
			GuideManager.instance.RemoveCharacterDialog ();
			
			return true;
			
		}
	
		public override bool Validate () {
		
			if (GuideManager.instance.Blocker.HasBeenClicked) {
			
				ShowNextStep (1);
			
				return true;
				
			}
			
			return false;
			
		}
	
	}
	
}
