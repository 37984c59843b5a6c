/*
 * Step that leads the player from the selected card to its detail view. It reads the card stored
 * under CardForPerkUpgrade by SelectTeammateKofi and spotlights the detail button inside the
 * card's selected glow. It advances once a SuperstarDetailDialog is registered under its own key.
 * Teardown deletes the card key so it does not outlive this step.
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

namespace GuideSteps.PerksUpgradeTeammate
{
    public class TeammateDetails : PerkUpgradeTeammateGuideStep
    {

        #region public functions

        public override bool Construct()
        {
            // Leaving the Teammates tab in between ends the guide rather than reopening the tab.
            if (SceneSingleton<BottomMenu>.instance.ActiveTab(true, false) != BottomMenu.Tab.Teammates)
            {
                Singleton<PerkGuideUpgradeTeammate>.instance.GuideFinish(false);
                return false;
            }

            Canvas dialogCanvas = Singleton<GameController>.instance.dialogCanvas;
            var card = Singleton<GuideManager>.instance.ComponentForKey("CardForPerkUpgrade") as TeammatePanel;
            if (card == null)
            {
                Singleton<PerkGuideUpgradeTeammate>.instance.GuideFinish(false);
                return false;
            }

            // GetComponentInChildren without true skips inactive objects, so the glow must already
            // be showing, which SelectTeammateKofi's Validate makes sure of.
            var selectedGlow = card.GetComponentInChildren<TeammateSelectedGlow>();
            var detailButton = selectedGlow.GetComponentInChildren<Button>();
            
            var spotlight = Singleton<GuideManager>.instance.AddSpotlight(dialogCanvas.gameObject, detailButton.gameObject, null);
            spotlight.SetSecondaryTarget(selectedGlow.transform as RectTransform);
		    Singleton<GuideManager>.instance.AddTapArrow(dialogCanvas.gameObject, detailButton.gameObject, new Vector3(0f, 30f, 0f));

            ValidateCurrentStep();
            return true;
        }

        /// <summary>
        /// Only this step's spotlight, arrow and stored card are removed; the character dialog
        /// added by SelectTeammateKofi is not removed here.
        /// </summary>
        public override bool Teardown()
        {
            Singleton<GuideManager>.instance.RemoveSpotlight();
            Singleton<GuideManager>.instance.RemoveTapArrow();
            Singleton<GuideManager>.instance.RemoveComponentForKey("CardForPerkUpgrade");

            return true;
        }

        public override bool Validate()
        {
            if (Singleton<GuideManager>.instance.ComponentForKey("SuperstarDetailDialog") != null)
            {
                ShowNextStep();
                return true;
            }
            return false;
        }

        #endregion
    }
}
