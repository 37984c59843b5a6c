/*
 * A circuits tutorial step that pauses combat and spotlights the button stored under the
 * "CircuitsListButton" key. It adds a flipped tap arrow and a coach message with no continue
 * prompt. It advances when the rewards listing dialog becomes active, and Teardown removes the UI
 * and unpauses combat.
 */
using I2.Loc;
using IdleEngine;
using IdleEngine.Guides;
using IdleEngine.Modules;
using UnityEngine;

namespace GuideSteps.Circuits {
	public class CircuitsListIntro : CircuitsGuideStep {
		
		public override bool Construct()
		{
			// Only a dialog that is already showing blocks this step, unlike the showing-or-queued
			// check other steps use.
			if (SceneSingleton<DialogManager>.instance.IsAnyDialogShowing()) {
				return false;
			}

			Canvas canvas = GameController.instance.hudCanvas;
			
			CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = CombatManager.instance.CombatPaused = true;

			// The stored object is read as a GameObject; as gives null for any other type.
			var button = GuideManager.instance.ComponentForKey( "CircuitsListButton" ) as GameObject;
			
			GuideManager.instance.AddSpotlight(canvas.gameObject, button);
			
			var arrow = GuideManager.instance.AddTapArrow(canvas.gameObject, button.gameObject, new Vector3(0f, -30f, 0f));
			arrow.transform.localScale = new Vector3( 0.85f, -0.85f, 0.85f );

			CharacterDialog dialog = GuideManager.instance.AddCharacterDialog(true, canvas.gameObject, new Vector3(0f, 30f, 0f));
			
			// Switches the coach portrait to the second entry of possibleSprites, which therefore
			// needs at least two sprites.
			dialog.CharacterImage.sprite = dialog.possibleSprites[1];
			
			dialog.HeaderText.GetComponent<Localize>().SetTerm("Guide/Tutorial/Header/CoachRiley");
			// The term is translated here and passed to the dialog as plain text.
			dialog.TypewriterMessageText(LocalizationManager.GetTermTranslation("Guide/Circuits/Message/CircuitsListIntro"));

			// The continue prompt is hidden because the step advances on the listing dialog
			// opening, not on a tap.
			dialog.ContinueText.enabled = false;

			ValidateCurrentStep();
			
			return true;
		}
		
		public override bool Teardown()
		{
			GuideManager.instance.RemoveSpotlight();
			GuideManager.instance.RemoveCharacterDialog();

			// Resets the arrow's flipped scale before removal, if an arrow still exists.
			if (GuideManager.instance.Arrow != null) {
				GuideManager.instance.Arrow.transform.localScale = Vector3.one;
			}
			GuideManager.instance.RemoveTapArrow();

			CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = CombatManager.instance.CombatPaused = false;
			return true;
		}
		
		public override bool Validate()
		{
			// Advances once the rewards listing dialog is active in the hierarchy.
			if (GameController.instance.CircuitsRewardsListingDialog.gameObject.activeInHierarchy) {
				ShowNextStep();
				return true;
			}

			return false;
		}
	}
}
