/*
 * Grants a single wrestler through the reveal-card dialog and waits for that dialog to close.
 * Construct shows the HUD without teammate cards, locks the tabs and corner buttons, makes the
 * dialog visible and hands it one Loot entry. Validate advances one step once the dialog's
 * GameObject is no longer active in the hierarchy. Teardown only unlocks the corner buttons.
 */
using IdleEngine.Constants;
using IdleEngine.Modules;
using IdleEngine.Models;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace GuideSteps.Tutorial {
	public class OpenFreePack : TutorialStep {

		/// <summary>
		/// Identifier of the teammate the pack grants. AutoHire, ExplainTeammate, KeepGoing,
		/// KeepTapping and YoureReady look up this same constant, so changing it changes whom they
		/// hire.
		/// </summary>
		public const string FREE_WRESTLER_ID = "cesaro";
		
		public OpenFreePack () {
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
			
			Loot[] loot = {
				new Loot (LootType.Wrestler, FREE_WRESTLER_ID, 0, 0.0f, 0.0f)
			};
			
			// The dialog is made visible before PresentLoot fills it.
			GameController.instance.revealCardDialog.GetComponent<GenericDialog> ().SetDialogVisible (true);
			// The source string is "free_pack_" plus the current circuit identifier, so an
			// identifier of "c1" gives "free_pack_c1".
			GameController.instance.revealCardDialog.PresentLoot (loot, "free_pack_" + CircuitsManager.instance.PlayersCurrentCircuit.Identifier, null, null);
			
			ValidateCurrentStep ();
			
			return true;
			
		}

		public override bool Teardown () {
			
			SetCornerButtonsEnabled (true);
			
			return true;
			
		}
	
		public override bool Validate () {
		
			// Passes once the reveal dialog is inactive in the hierarchy. This happens when the
			// dialog itself or any of its parents is deactivated.
			if (GameController.instance.revealCardDialog.gameObject.activeInHierarchy == false) {
			
				ShowNextStep (1);
			
				return true;
				
			}
			
			return false;
			
		}
	
	}
	
}
