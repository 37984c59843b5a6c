/*
 * Shows the first teammate-knockout message while combat is paused. Construct returns false as
 * long as any dialog is showing or queued, the reveal-card dialog is visible, the
 * circuit-completed animation is showing or about to show, the current opponent is a boss, or
 * combat is already paused. Otherwise it pauses teammates, opponent and combat, and it puts a tap
 * blocker and a character dialog on the HUD canvas. Validate moves on once the blocker has been
 * clicked. Teardown removes the blocker and dialog.
 */
using IdleEngine.Guides;
using IdleEngine.Modules;

namespace GuideSteps.TeammateKnockout
{
    public class IntroTeammateKnockout : TeammateKnockoutGuideStep
    {
        #region Private variables

        private bool _readyToBeClicked;
        #endregion Private variables

        #region GuideStep

        public override bool Construct()
        {
            // Each guard returns false before any state is touched, so nothing needs undoing when
            // Construct bails out.
            if (SceneSingleton<DialogManager>.instance.IsAnyDialogShowingOrQueued(false))
                return false;

            if (Singleton<GameController>.instance.revealCardDialog.GetComponent<GenericDialog>().IsVisible())
                return false;

            if (Singleton<GameController>.instance.CircuitCompletedAnimationShowing
            || Singleton<GameController>.instance.CircuitCompletedAnimationPreppedToShow)
                return false;

            if (OpponentManager.instance.CurrentOpponent.IsBoss)
                return false;

            // This guard keeps the step from starting during a pause that something else set.
            if (CombatManager.instance.CombatPaused)
                return false;

            // Pause teammates
            CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = CombatManager.instance.CombatPaused = true;

            // Show the assistant
            var dialogCanvas = Singleton<GameController>.instance.hudCanvas;
            
            var tapBlocker = Singleton<GuideManager>.instance.AddBlocker(dialogCanvas.gameObject);
            // The delay comes from ConfigManager and is narrowed to float. It is how long the
            // blocker waits before a tap can clear it.
            tapBlocker.TapToContinueDelay = (float)ConfigManager.instance.TeammateKnockoutTutorial1Delay;

            // The dialog is parented to the HUD canvas, like the blocker above it.
            var dialog = Singleton<GuideManager>.instance.AddCharacterDialog(true, dialogCanvas.gameObject, new UnityEngine.Vector3(0, 0, 0));
            dialog.HeaderText.GetComponent<I2.Loc.Localize>().SetTerm("Guide/Tutorial/Header/JohnCena");
            dialog.TypewriterMessageTerm("Guide/Tutorial/Message/TeammateKnockout1");

            ValidateCurrentStep();
            return true;
        }

        /// <summary>
        /// The pause flags set in Construct are not cleared here. TeammateKnockout2.Teardown does
        /// clear all three.
        /// </summary>
        public override bool Teardown()
        {
            Singleton<GuideManager>.instance.RemoveBlocker();
            Singleton<GuideManager>.instance.RemoveCharacterDialog();

            return true;
        }

        public override bool Validate()
        {
            // Wait until the blocker is cleared, i.e. wait until the player has seen the message for X seconds
            if (Singleton<GuideManager>.instance.Blocker.HasBeenClicked)
            {
                ShowNextStep();
                return true;
            }

            return false;
        }

        #endregion GuideStep
    }
}
