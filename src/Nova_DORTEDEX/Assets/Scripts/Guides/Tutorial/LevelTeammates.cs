/*
 * Tutorial step that makes the player level up the cesaro teammate once, with combat frozen.
 * Construct sets the HUD, hires cesaro if the team is empty, tops up coins to exactly the level-up
 * cost, pauses both sides, and spotlights the teammate card with a tap arrow and dialog. Teardown
 * removes the overlays, re-enables the corner buttons and unpauses both sides. Validate advances
 * once cesaro's level exceeds 1.
 */
using UnityEngine;
using IdleEngine;
using IdleEngine.Models;
using IdleEngine.Guides;
using IdleEngine.Modules;
using I2.Loc;
using UnityEngine.UI;

namespace GuideSteps.Tutorial
{
	public class LevelTeammates : TutorialStep
	{
		public LevelTeammates ()
		{
		
		}

		public override bool Construct ()
		{
			SetTutorialVisibility (TutorialElement.Hp | TutorialElement.Stage | TutorialElement.Cash | TutorialElement.Match | TutorialElement.PlayerCard | TutorialElement.TeammateCard1 | TutorialElement.CornerButtons | TutorialElement.BossTimer | TutorialElement.PlayerSigMove | TutorialElement.CornerButtonBackground);
			SetTabsEnabled (Tab.None);
			SetCornerButtonsEnabled (false);

			// Hire Cesaro
			if (CombatManager.instance.GetTeammates().Count == 0) {
				Teammate teammate = TeammateManager.instance.TeammateForIdentifier("cesaro");
				if (teammate != null) {
					CombatManager.instance.HireTeammate (teammate);
				}
			}

			// Give enough money to upgrade
			double moneyNeeded = TeammateManager.instance.TeammateForIdentifier("cesaro").LevelUpgradeCost() - InventoryManager.instance.CurrentCoins();
			if (moneyNeeded > 0) {
				InventoryManager.instance.ChangeCoins(moneyNeeded);
			}

			CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = true;

			// Spotlight
			Canvas dialogCanvas = GameController.instance.dialogCanvas;
			TeammatePanel teammatePanel = (TeammatePanel)GuideManager.instance.ComponentForKey ("TeammateCard1");
			AlliedCombatantImage teammateHead = teammatePanel.GetComponentInChildren<AlliedCombatantImage> ();
			// The spotlight is cut around the teammate's head image, but the tap arrow below is
			// anchored to the whole panel.
			GuideManager.instance.AddSpotlight (dialogCanvas.gameObject, teammateHead.gameObject, SpriteManager.instance.GetSprite("card-mask").texture);

			// Hand Finger
			GuideManager.instance.AddTapArrow(dialogCanvas.gameObject, teammatePanel.gameObject, new Vector3(0, 30, 0));

			// Character Dialog
			CharacterDialog dialog = GuideManager.instance.AddCharacterDialog (true, dialogCanvas.gameObject, new Vector3 (0, 150, 0));
			dialog.HeaderText.GetComponent<Localize> ().SetTerm ("Guide/Tutorial/Header/JohnCena");
			dialog.TypewriterMessageTerm ("Guide/Tutorial/Message/LevelTeammates");
			dialog.ContinueText.enabled = false;
			
			ValidateCurrentStep ();
			return true;
		}
			
		public override bool Teardown()
		{
			SetCornerButtonsEnabled (true);
			GuideManager.instance.RemoveTapArrow ();
			GuideManager.instance.RemoveSpotlight ();
			GuideManager.instance.RemoveCharacterDialog ();

			// This step both sets and clears the pause, so combat resumes as soon as the level-up
			// is done.
			CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = false;
			return true;
		}

		public override bool Validate()
		{
			// A level above 1 means at least one upgrade has happened since the starting level.
			if (TeammateManager.instance.TeammateForIdentifier ("cesaro").Level > 1) {
				ShowNextStep ();
				return true;
			}

			return false;
		}
	}
}
