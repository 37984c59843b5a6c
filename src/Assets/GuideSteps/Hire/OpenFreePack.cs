/*
 * This step builds no overlay. It only waits for the card reveal dialog to leave the hierarchy,
 * then advances the Hire guide.
 */
namespace GuideSteps.Hire {
    public class OpenFreePack : HireStep {
        public OpenFreePack() {
        }

        public override bool Construct() {
            ValidateCurrentStep();
            return true;
        }

        public override bool Validate() {
            
            if (!Singleton<GameController>.instance.revealCardDialog.gameObject.activeInHierarchy) {
                ShowNextStep();
                return true;
            }
            return false;
        }

        public override bool Teardown() {
            return true;
        }
    }
}
