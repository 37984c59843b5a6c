/*
 * Guide step that spotlights the card of the wrestler rigged by TapPremiumPack in the first
 * collection section, with a tap arrow on its panel. It advances once the teammates tab's hire
 * panel is active.
 */
using IdleEngine.Modules;
using UnityEngine;

namespace GuideSteps.HireAgain {
    public class TapTeammate : HireAgainStep {
        public TapTeammate() {
        }

        public override bool Construct() {
            Canvas dialogCanvas = Singleton<GameController>.instance.dialogCanvas;

            TeammatesTab tab = (TeammatesTab) Singleton<GuideManager>.instance.ComponentForKey("TeammatesTab");

            CardCollectionSection[] sections = tab.GetComponentsInChildren<CardCollectionSection>();
            TeammatePanel[] teammatePanels = sections[0].GetComponentsInChildren<TeammatePanel>();
            // Falls back to the first panel, so if nothing matches, the spotlight still lands on a
            // card instead of leaving panel unset.
            TeammatePanel panel = teammatePanels[0];

            for (int i = 0; i < teammatePanels.Length; i++) {
                // Stops at the first card whose identifier equals TapPremiumPack.FREE_WRESTLER_ID.
                // The two steps must agree on that id.
                if (teammatePanels[i].teammate.Identifier == TapPremiumPack.FREE_WRESTLER_ID) {
                    panel = teammatePanels[i];
                    break;
                }
            }
                    
            AlliedCombatantImage combatant = panel.GetComponentInChildren<AlliedCombatantImage>();
            // The cutout surrounds the combatant image using the card-mask texture, while the
            // arrow targets the whole panel.
            Singleton<GuideManager>.instance.AddSpotlight(dialogCanvas.gameObject, combatant.gameObject, Singleton<SpriteManager>.instance.GetSprite("card-mask").texture);

            Singleton<GuideManager>.instance.AddTapArrow(dialogCanvas.gameObject, panel.gameObject, new Vector3(0f, 30f, 0f));

            ValidateCurrentStep();
            return true;
        }

        public override bool Validate() {
            TeammatesTab tab = (TeammatesTab) Singleton<GuideManager>.instance.ComponentForKey("TeammatesTab");
            if (tab.hirePanel.gameObject.activeInHierarchy) {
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
