/*
 * Points the player at their card to level up. A spotlight on the combatant image, a tap arrow on
 * the player panel and a dialog with no continue prompt are added, while combat stays paused and
 * the tabs and corner buttons are locked. If the roster is empty, "john_cena" is hired into slot
 * 0. The step advances once the player's level goes above 1. Teardown removes the arrow, spotlight
 * and dialog and unlocks the corner buttons.
 */
using IdleEngine.Constants;
using IdleEngine.Modules;
using IdleEngine.Models;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace GuideSteps.Tutorial {
	public class LevelPlayer : TutorialStep {

		public LevelPlayer () {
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
			
			Canvas dialogCanvas = GameController.instance.dialogCanvas;
			
			// This is an explicit cast, so the component registered under "PlayerCard" must be a
			// PlayerPanel or the cast throws InvalidCastException. GetComponentInChildren also
			// checks the panel itself.
			PlayerPanel pp = (PlayerPanel)GuideManager.instance.ComponentForKey ("PlayerCard");
			AlliedCombatantImage aci = pp.GetComponentInChildren<AlliedCombatantImage> ();
			// The spotlight is fitted to the combatant image and shaped by the texture of the
			// "card-mask" sprite.
			GuideManager.instance.AddSpotlight (dialogCanvas.gameObject, aci.gameObject, SpriteManager.instance.GetSprite ("card-mask").texture);
			
			
			// The arrow targets the whole panel, with a y offset of 30.
			GuideManager.instance.AddTapArrow (dialogCanvas.gameObject, pp.gameObject, new Vector3 (0.0f, 30.0f, 0.0f));
			
			CharacterDialog cd = GuideManager.instance.AddCharacterDialog (true, dialogCanvas.gameObject, new Vector3 (0.0f, 150.0f, 0.0f));
			cd.HeaderText.GetComponent<Localize> ().SetTerm ("Guide/Tutorial/Header/JohnCena");
			cd.TypewriterMessageTerm ("Guide/Tutorial/Message/LevelPlayer");
			// The continue prompt is hidden because no blocker is added. The step ends only
			// through the level check in Validate.
			cd.ContinueText.enabled = false;
			
			ValidateCurrentStep ();
			
			return true;
			
		}

		/// <summary>
		/// No blocker was added, so only the arrow, spotlight and dialog are removed.
		/// </summary>
		public override bool Teardown () {
			
			SetCornerButtonsEnabled (true);
			GuideManager.instance.RemoveTapArrow();
			GuideManager.instance.RemoveSpotlight ();
			GuideManager.instance.RemoveCharacterDialog ();
			
			return true;
			
		}
	
		public override bool Validate () {
		
			// Passes on the first level-up, from Level 1 to 2. A player already above level 1
			// passes on the immediate check in Construct.
			if (PlayerManager.instance.Player.Level > 1) {
			
				ShowNextStep (1);
			
				return true;
				
			}
			
			return false;
			
		}
	
	}
	
}
