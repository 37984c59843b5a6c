/*
 * Guide step that highlights the "TeammateSlot3" panel through a card-shaped mask with a tap
 * arrow. It advances the HireAgain guide once that panel reports itself selected. Teardown removes
 * only the spotlight and the arrow.
 */
using IdleEngine.Modules;
using UnityEngine;

namespace GuideSteps.HireAgain {
    public class TapSlot : HireAgainStep {
        public TapSlot() {
        }

        public override bool Construct() {
            Canvas dialogCanvas = Singleton<GameController>.instance.dialogCanvas;

            TeammatePanel panel = (TeammatePanel) Singleton<GuideManager>.instance.ComponentForKey("TeammateSlot3");

            // Spotlight the hire button, or the combatant image if there is none
            TeammateHireButton hireButton = panel.GetComponentInChildren<TeammateHireButton>();
            // A hire button is spotlighted when the slot has one. Otherwise the combatant image in
            // the slot is used, so the step still works if the slot is filled. Both branches use
            // the card-mask sprite's texture as the cutout shape.
            if (hireButton != null) {
                Singleton<GuideManager>.instance.AddSpotlight(dialogCanvas.gameObject, hireButton.gameObject, Singleton<SpriteManager>.instance.GetSprite("card-mask").texture);
            } else {
                AlliedCombatantImage combatant = panel.GetComponentInChildren<AlliedCombatantImage>();
                Singleton<GuideManager>.instance.AddSpotlight(dialogCanvas.gameObject, combatant.gameObject, Singleton<SpriteManager>.instance.GetSprite("card-mask").texture);
            }

            Singleton<GuideManager>.instance.AddTapArrow(dialogCanvas.gameObject, panel.gameObject, new Vector3(0f, 30f, 0f));

            ValidateCurrentStep();
            return true;
        }

        public override bool Validate() {
            // The panel is looked up again by key on each call rather than kept from Construct.
            TeammatePanel panel = (TeammatePanel) Singleton<GuideManager>.instance.ComponentForKey("TeammateSlot3");
            if (panel.currentSelectionState) {
                ShowNextStep();
                return true;
            }
            return false;
        }

        public override bool Teardown() {
            Singleton<GuideManager>.instance.RemoveSpotlight();
            Singleton<GuideManager>.instance.RemoveTapArrow();

            return true;
        }
    }
}
