/*
 * Guide step that waits until no dialog is shown or queued. It then pauses combat and shows a
 * character dialog behind a full-screen blocker, and tapping the blocker advances the HireAgain
 * guide.
 */
using UnityEngine;

namespace GuideSteps.HireAgain {
    public class HireAnother : HireAgainStep {
        public HireAnother() {
        }

        public override bool Construct() {
            // If a dialog is up, wait to trigger this step until the dialog is gone.
            if (SceneSingleton<DialogManager>.instance.IsAnyDialogShowingOrQueued(false)) {
                return false;
            }

            // The chained assignment sets all three pause flags to true. They stay set after
            // Teardown until TapHire.Teardown in this namespace sets them back to false.
            Singleton<IdleEngine.Modules.CombatManager>.instance.TeammatesPaused = Singleton<IdleEngine.Modules.CombatManager>.instance.OpponentPaused = Singleton<IdleEngine.Modules.CombatManager>.instance.CombatPaused = true;

            Canvas dialogCanvas = Singleton<GameController>.instance.dialogCanvas;

            Singleton<GuideManager>.instance.AddBlocker(dialogCanvas.gameObject);

            CharacterDialog dialog = Singleton<GuideManager>.instance.AddCharacterDialog(true, dialogCanvas.gameObject, new Vector3(0, 0, 0));
            dialog.HeaderText.GetComponent<I2.Loc.Localize>().SetTerm("Guide/Tutorial/Header/JohnCena");
            // Unlike the other dialog steps, the continue text stays visible, since progress here
            // comes from clicking the blocker.
            dialog.TypewriterMessageTerm("Guide/HireAgain/Message/HireAnother");

            ValidateCurrentStep();
            return true;
        }

        public override bool Validate() {
            if (Singleton<GuideManager>.instance.Blocker.HasBeenClicked) {
                ShowNextStep();
                return true;
            }
            return false;
        }

        public override bool Teardown() {
            Singleton<GuideManager>.instance.RemoveBlocker();
            Singleton<GuideManager>.instance.RemoveCharacterDialog();

            return true;
        }
    }
}
