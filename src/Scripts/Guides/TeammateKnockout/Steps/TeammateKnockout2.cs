/*
 * Shows the second teammate-knockout message. The guards match IntroTeammateKnockout except that
 * there is no check on CombatPaused, so this step can start while combat is already paused.
 * Construct pauses teammates, opponent and combat. It adds a HUD blocker whose tap delay comes
 * from TeammateKnockoutTutorial2Delay, plus a character dialog. Validate advances once the blocker
 * is clicked. Teardown clears all three pause flags and removes the blocker and dialog.
 */
using IdleEngine.Guides;
using IdleEngine.Modules;

namespace GuideSteps.TeammateKnockout
{
    public class TeammateKnockout2 : TeammateKnockoutGuideStep
    {
        #region GuideStep

        public override bool Construct()
        {
            // The false argument is passed to IsAnyDialogShowingOrQueued, as in
            // IntroTeammateKnockout.
            if (SceneSingleton<DialogManager>.instance.IsAnyDialogShowingOrQueued(false))
                return false;

            if (Singleton<GameController>.instance.revealCardDialog.GetComponent<GenericDialog>().IsVisible())
                return false;

            if (Singleton<GameController>.instance.CircuitCompletedAnimationShowing
            || Singleton<GameController>.instance.CircuitCompletedAnimationPreppedToShow)
                return false;

            // A boss opponent delays this step, because Construct returns false until the opponent
            // is not a boss.
            if (OpponentManager.instance.CurrentOpponent.IsBoss)
                return false;

            // Pause teammates
            CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = CombatManager.instance.CombatPaused = true;

            // Show the assistant
            var dialogCanvas = Singleton<GameController>.instance.hudCanvas;

            var tapBlocker = Singleton<GuideManager>.instance.AddBlocker(dialogCanvas.gameObject);
            // This uses the second config delay, so each knockout message can have its own wait
            // before the tap counts.
            tapBlocker.TapToContinueDelay = (float)ConfigManager.instance.TeammateKnockoutTutorial2Delay;

            var dialog = Singleton<GuideManager>.instance.AddCharacterDialog(true, dialogCanvas.gameObject, new UnityEngine.Vector3(0, 0, 0));
            dialog.HeaderText.GetComponent<I2.Loc.Localize>().SetTerm("Guide/Tutorial/Header/JohnCena");
            dialog.TypewriterMessageTerm("Guide/Tutorial/Message/TeammateKnockout2");

            ValidateCurrentStep();
            return true;
        }

        public override bool Teardown()
        {
            // Combat is resumed before the overlays are removed. This clears the three flags set
            // in Construct.
            CombatManager.instance.TeammatesPaused = CombatManager.instance.CombatPaused = CombatManager.instance.OpponentPaused = false;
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
