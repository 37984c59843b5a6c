/*
 * Base for the HireAgain guide steps. Its protected helpers forward step navigation and validation
 * to the HireAgainGuide singleton, so subclasses never reference the guide directly.
 */
namespace GuideSteps.HireAgain {
    public class HireAgainStep : IdleEngine.Guides.GuideStep {
        public HireAgainStep() {
        }

        protected void ValidateCurrentStep() {
            Singleton<HireAgainGuide>.instance.ValidateCurrentStep();
        }

        protected void ShowPreviousStep(int offset = -1) {
            Singleton<HireAgainGuide>.instance.ShowPreviousStep(offset);
        }

        protected void ShowNextStep(int offset = 1) {
            Singleton<HireAgainGuide>.instance.ShowNextStep(offset);
        }
    }
}
