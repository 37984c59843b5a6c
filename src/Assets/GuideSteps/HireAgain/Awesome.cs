/*
 * Guide step that spotlights the second bottom-menu button, points a tap arrow at it and shows a
 * character dialog with the continue text hidden. Validate advances once that button's panel is
 * active. Teardown removes the spotlight, the arrow and the dialog.
 */
using UnityEngine;

namespace GuideSteps.HireAgain {
    public class Awesome : HireAgainStep {
        public Awesome() {
        }

        public override bool Construct() {
            Canvas dialogCanvas = Singleton<GameController>.instance.dialogCanvas;

            // Highlight "Ally" button
            BottomMenuButton button = SceneSingleton<BottomMenu>.instance.GetComponentsInChildren<BottomMenuButton>()[1]; //The ally panel button

            Singleton<GuideManager>.instance.AddSpotlight(dialogCanvas.gameObject, button.gameObject);
            Singleton<GuideManager>.instance.AddTapArrow(dialogCanvas.gameObject, button.gameObject, new Vector3(0f, 30f, 0f));

            // Show the tutorial dialog without a continue button
            CharacterDialog dialog = Singleton<GuideManager>.instance.AddCharacterDialog(true, dialogCanvas.gameObject, new Vector3(0, 0, 0));
            dialog.HeaderText.GetComponent<I2.Loc.Localize>().SetTerm("Guide/Tutorial/Header/JohnCena");
            // Only the message term differs from the Hire guide's LetsHire step; the overlay setup
            // and the advance check are the same.
            dialog.TypewriterMessageTerm("Guide/HireAgain/Message/Awesome");
            dialog.ContinueText.enabled = false;

            ValidateCurrentStep();
            return true;
        }

        public override bool Validate() {
            // Uses the same index 1 as Construct. Changing one without the other would spotlight
            // one button while waiting on another.
            BottomMenuButton button = SceneSingleton<BottomMenu>.instance.GetComponentsInChildren<BottomMenuButton>()[1]; //The ally panel button
            if (button.IsPanelActive(false)) {
                ShowNextStep();
                return true;
            }
            return false;
        }

        public override bool Teardown() {
            Singleton<GuideManager>.instance.RemoveSpotlight();
            Singleton<GuideManager>.instance.RemoveTapArrow();
            Singleton<GuideManager>.instance.RemoveCharacterDialog();

            return true;
        }
    }
}
