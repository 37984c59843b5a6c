/*
 * Guide step that has the player hire a teammate for the third slot. Construct resolves the slot
 * and teammates tab by key, grants any coins missing for the hire, hides the first swap button and
 * spotlights the hire button with an arrow above it. Validate moves to the next step once combat
 * reports a teammate at index 2, and Teardown clears the highlights, dismisses the tab and lets
 * combat run again.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Modules;
using IdleEngine.Models;

namespace GuideSteps.HireAgain {
    public class TapHire : HireAgainStep {
        public TapHire() {
        }

        public override bool Construct() {
            TeammatePanel slotPanel = (TeammatePanel) Singleton<GuideManager>.instance.ComponentForKey("TeammateSlot3");

            // This level feeds HireCost, tying the price to the third slot.
            int winsRequired = Singleton<IdleEngine.Modules.CombatManager>.instance.MinLevelForSlot(slotPanel.slot);

            TeammatesTab tab = (TeammatesTab) Singleton<GuideManager>.instance.ComponentForKey("TeammatesTab");

            CardCollectionSection[] sections = tab.GetComponentsInChildren<CardCollectionSection>();
            TeammatePanel[] teammatePanels = sections[0].GetComponentsInChildren<TeammatePanel>();
            // Uses the first panel if none matches the premium pack's wrestler id, which needs the
            // first section to contain a panel.
            TeammatePanel panel = System.Array.Find(teammatePanels, p => p.teammate.Identifier == TapPremiumPack.FREE_WRESTLER_ID) ?? teammatePanels[0]; // the wrestler TapTeammate selected

            // Make sure we have enough coins to pay

            double cost = (panel.teammate as Teammate).HireCost(winsRequired);
            // A positive deficit is the exact amount added: cost 800 with 750 coins grants 50; a
            // negative deficit leaves coins untouched.
            double deficit = cost - Singleton<InventoryManager>.instance.CurrentCoins(true);
            if (deficit > 0) {
                Singleton<InventoryManager>.instance.ChangeCoins(deficit, false);
            }

            Canvas dialogCanvas = Singleton<GameController>.instance.dialogCanvas;

            // Passing true also collects hidden buttons; the code expects the hire button at index
            // 1.
            SwapTeammateButton[] buttons = tab.hirePanel.GetComponentsInChildren<SwapTeammateButton>(true);
            buttons[0].gameObject.SetActive(false); //Deactivate the first swap button
            SwapTeammateButton hireButton = buttons[1]; //Cache the hire button

            OverlayWithCutout overlay = Singleton<GuideManager>.instance.AddSpotlight(dialogCanvas.gameObject, hireButton.gameObject);
            overlay.SetSecondaryTarget(tab.hirePanel.transform as RectTransform);

            // Place arrow on the top button
            HorizontalLayoutGroup parent = hireButton.GetComponentInParent<HorizontalLayoutGroup>();
            Singleton<GuideManager>.instance.AddTapArrow(dialogCanvas.gameObject, parent.gameObject, new Vector3(0f, 30f, 0f));

            // Runs Validate right away, so an already filled slot skips straight ahead.
            ValidateCurrentStep();
            return true;
        }

        public override bool Validate() {
            // Index 2 is the slot this step fills; any teammate there counts as success.
            if (Singleton<IdleEngine.Modules.CombatManager>.instance.GetTeammate(2) != null) {
                ShowNextStep();
                return true;
            }
            return false;
        }

        public override bool Teardown() {
            Singleton<GuideManager>.instance.RemoveSpotlight();
            Singleton<GuideManager>.instance.RemoveTapArrow();

            SceneSingleton<BottomMenu>.instance.DismissTab(true);

            // Clears the teammate, opponent and combat pause flags in one chained assignment.
            Singleton<IdleEngine.Modules.CombatManager>.instance.TeammatesPaused = Singleton<IdleEngine.Modules.CombatManager>.instance.OpponentPaused = Singleton<IdleEngine.Modules.CombatManager>.instance.CombatPaused = false; //Make combat resume


            return true;
        }
    }

}
