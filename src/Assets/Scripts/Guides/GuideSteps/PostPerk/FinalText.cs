/*
 * Last message of the post-perk guide. It waits until no dialog is showing or queued, no
 * circuit-completed animation is showing or prepared, and the reveal-card dialog is hidden. It
 * then pauses teammates and opponent, covers the dialog canvas with a blocker and types a centred
 * character message. Tapping the blocker moves the guide on.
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

namespace GuideSteps.PostPerk
{
    public class FinalText : PostPerkGuideStep
    {
        #region public functions

		public override bool Construct()
		{
		    if (SceneSingleton<DialogManager>.instance.IsAnyDialogShowingOrQueued(false)) return false;
            if (Singleton<GameController>.instance.CircuitCompletedAnimationShowing ||
                Singleton<GameController>.instance.CircuitCompletedAnimationPreppedToShow ||
                Singleton<GameController>.instance.revealCardDialog.GetComponent<GenericDialog>().IsVisible()) return false;
            // Only teammates and opponent are paused; CombatPaused is left alone, and Teardown
            // clears exactly these two flags.
            Singleton<CombatManager>.instance.TeammatesPaused = Singleton<CombatManager>.instance.OpponentPaused = true;

            Canvas dialogCanvas = Singleton<GameController>.instance.dialogCanvas;
		    Singleton<GuideManager>.instance.AddBlocker(dialogCanvas.gameObject);
            var characterDialog = Singleton<GuideManager>.instance.AddCharacterDialog(true, dialogCanvas.gameObject, new Vector3(0f, 0f, 0f));
            
            characterDialog.HeaderText.GetComponent<Localize>().SetTerm("Guide/Tutorial/Header/JohnCena", null);
            characterDialog.TypewriterMessageTerm("Guide/PostPerkGuide/Message/FinalText");

            ValidateCurrentStep();
			return true;
		}

        public override bool Teardown()
        {
            Singleton<CombatManager>.instance.TeammatesPaused = Singleton<CombatManager>.instance.OpponentPaused = false;
            Singleton<GuideManager>.instance.RemoveBlocker();
            Singleton<GuideManager>.instance.RemoveCharacterDialog();
            return true;
        }

        public override bool Validate()
        {
            // Any tap on the blocker counts, so the step ends after the player dismisses the
            // message.
            if (Singleton<GuideManager>.instance.Blocker.HasBeenClicked)
            {
                ShowNextStep();
                return true;
            }
            return false;
        }

        #endregion
    }
}
