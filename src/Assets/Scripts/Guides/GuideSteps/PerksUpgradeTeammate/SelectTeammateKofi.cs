/*
 * Guide step that makes the player select one specific teammate card. It first forces the
 * Teammates tab open, then searches the tab's teammate panels for a hardcoded identifier. It
 * revives that teammate if knocked out and spotlights its select button with a character prompt.
 * The chosen panel is stored under the CardForPerkUpgrade key for TeammateDetails to read. The
 * step completes once the card's selected glow becomes active.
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
    public class SelectTeammateKofi : PerkUpgradeTeammateGuideStep
    {
        /// <summary>
        /// Glow under the chosen card, cached by Construct; Validate reads it, so Construct must
        /// have succeeded first.
        /// </summary>
        private TeammateSelectedGlow _glow;
        #region public functions

        public override bool Construct()
        {
            // When another tab is open, the step requests the Teammates tab and returns false, so
            // the card search below runs only while that tab is showing.
            if (SceneSingleton<BottomMenu>.instance.ActiveTab(true, false) != BottomMenu.Tab.Teammates)
            {
                SceneSingleton<BottomMenu>.instance.ActivateTab(BottomMenu.Tab.Teammates, BottomMenu.OpenContext.None);
                return false;
            }

            var teammatesTab = (TeammatesTab)Singleton<GuideManager>.instance.ComponentForKey("TeammatesTab");

            var deckPanel = teammatesTab.GetComponentInChildren<SupportDeckPanel>();
            // Without a support deck panel, the whole guide is ended with GuideFinish(false)
            // instead of only this attempt failing.
            if (deckPanel == null)
            {
                Singleton<PerkGuideUpgradeTeammate>.instance.GuideFinish(false);
                return false;
            }
            
            Canvas dialogCanvas = Singleton<GameController>.instance.dialogCanvas;

		    // Passing true includes inactive panels in the search.
		    var teammates = teammatesTab.GetComponentsInChildren<TeammatePanel>(true);
            TeammatePanel premierTeammate = null;
		    for (int i = 0; i < teammates.Length; ++i){
                Teammate teammate = teammates[i].teammate as Teammate;
		        // A panel whose teammate is not a Teammate stops the search with false, even when
		        // the wanted card would come later.
		        if(teammate == null){ return false; }
		        if (teammate != null && teammate.Identifier == "kofi_kingston")
		        {
		            premierTeammate = teammates[i];
                    if (teammate.IsKnockedOut())
                    {
                        teammate.Revive();
                    }
		            break;
		        }
		    }

            // No matching identifier among the panels ends the guide.
            if (premierTeammate == null)
            {
                Singleton<PerkGuideUpgradeTeammate>.instance.GuideFinish(false);
                return false;
            }

            // The dialog is placed low by default, and at y 200 instead when the card sits inside
            // a CardCollectionSection.
            float dialogY = -300f;
            bool collection = premierTeammate.GetComponentInParent<CardCollectionSection>() != null;
            if (collection) dialogY = 200f;

		    var characterDialog = Singleton<GuideManager>.instance.AddCharacterDialog(true, dialogCanvas.gameObject, new Vector3(0f, dialogY, 0f));

		    characterDialog.CharacterImage.sprite = characterDialog.possibleSprites[1];
            characterDialog.HeaderText.GetComponent<Localize>().SetTerm("Guide/Tutorial/Header/JohnCena", null);
		    characterDialog.TypewriterMessageText(LocalizationManager.GetTermTranslation("Guide/PerkUpgradeTeammate/Message/LetsUpgradeTapTeammate"));
            characterDialog.ContinueText.enabled = false;
            
            var teammateSelectButton = premierTeammate.GetComponentInChildren<TeammateSelectButton>();

            Singleton<GuideManager>.instance.AddSpotlight(dialogCanvas.gameObject, teammateSelectButton.gameObject, null);
		    Singleton<GuideManager>.instance.AddTapArrow(dialogCanvas.gameObject, premierTeammate.gameObject, new Vector3(0f, 160f, 0f));
            Singleton<GuideManager>.instance.SetComponentForKey("CardForPerkUpgrade", premierTeammate, true);

		    _glow = premierTeammate.GetComponentInChildren<TeammateSelectedGlow>(true);

		    ValidateCurrentStep();
            return true;
        }

        public override bool Teardown()
        {
            Singleton<GuideManager>.instance.RemoveSpotlight();
            Singleton<GuideManager>.instance.RemoveTapArrow();

            return true;
        }

        public override bool Validate()
        {
            if (_glow.isActiveAndEnabled)
            {
                ShowNextStep();
                return true;
            }
            return false;
        }

        #endregion
    }
}
