/*
 * First step of the teammate perk-upgrade guide. Once no dialog, circuit-completed animation or
 * reveal-card dialog is in the way, it pauses all combat, points a spotlight and a tap arrow at
 * the bottom menu's team button and shows a character prompt. The step completes when the bottom
 * menu reports the Teammates tab as active. Teardown removes the overlays but leaves the pause
 * flags set.
 */
using UnityEngine;
using IdleEngine;
using IdleEngine.Helpers;
using IdleEngine.Models;
using IdleEngine.Modules;
using IdleEngine.Guides;
using UnityEngine.Serialization;
using UnityEngine.UI;
using I2.Loc;

namespace GuideSteps.PerksUpgradeTeammate
{
    public class LetsUpgradeTeammate : PerkUpgradeTeammateGuideStep
    {
        #region public functions

		public override bool Construct()
		{
		    if (SceneSingleton<DialogManager>.instance.IsAnyDialogShowingOrQueued(false)) return false;

            if (Singleton<GameController>.instance.CircuitCompletedAnimationShowing || Singleton<GameController>.instance.CircuitCompletedAnimationPreppedToShow || Singleton<GameController>.instance.revealCardDialog.GetComponent<GenericDialog>().IsVisible()) return false;
            Singleton<CombatManager>.instance.TeammatesPaused = Singleton<CombatManager>.instance.CombatPaused = Singleton<CombatManager>.instance.OpponentPaused = true;

            Canvas dialogCanvas = Singleton<GameController>.instance.dialogCanvas;
            // Drops any blocker still present so it cannot sit over the spotlighted button.
            Singleton<GuideManager>.instance.RemoveBlocker();

		    // Takes the second BottomMenuButton in child order; the step depends on that order
		    // placing the team button at index 1.
		    BottomMenuButton teamButton = SceneSingleton<BottomMenu>.instance.GetComponentsInChildren<BottomMenuButton>()[1];
            Singleton<GuideManager>.instance.AddSpotlight(dialogCanvas.gameObject, teamButton.gameObject, null);
		    Singleton<GuideManager>.instance.AddTapArrow(dialogCanvas.gameObject, teamButton.gameObject, new Vector3(0f, 30f, 0f));
		    var characterDialog = Singleton<GuideManager>.instance.AddCharacterDialog(true, dialogCanvas.gameObject, new Vector3(0f, 150f, 0f));
		    characterDialog.CharacterImage.sprite = characterDialog.possibleSprites[1];
            characterDialog.HeaderText.GetComponent<Localize>().SetTerm("Guide/Tutorial/Header/JohnCena", null);
		    characterDialog.TypewriterMessageText(LocalizationManager.GetTermTranslation("Guide/PerkUpgradeTeammate/Message/LetsUpgrade"));
            // The continue prompt is hidden because progress comes from switching tabs, not from
            // tapping the dialog.
            characterDialog.ContinueText.enabled = false;

		    ValidateCurrentStep();

			return true;
		}

	    public override bool Teardown()
	    {
	        Singleton<GuideManager>.instance.RemoveSpotlight();
	        Singleton<GuideManager>.instance.RemoveCharacterDialog();
	        Singleton<GuideManager>.instance.RemoveTapArrow();

	        return true;
	    }

        public override bool Validate()
        {
            if (SceneSingleton<BottomMenu>.instance.ActiveTab(false, false) == BottomMenu.Tab.Teammates)
            {
                ShowNextStep();
                return true;
            }
            return false;
        }

		#endregion
    }
}
