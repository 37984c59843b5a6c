/*
 * Step that has the player level up a perk in the open superstar detail dialog. It fetches the
 * dialog from GuideManager, scrolls the perk collection into view and spotlights the first perk
 * panel's level-up button with a smaller tap arrow. It also tops up perk points so the upgrade is
 * affordable. The perk's level at construction is recorded, and the step completes as soon as the
 * level rises above it.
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
    public class UpgradePerk : PerkUpgradeTeammateGuideStep
    {
        /// <summary>
        /// Perk and level captured in Construct; Validate compares against them, so it relies on
        /// Construct having reached that point.
        /// </summary>
        private Perk _perk;
        private int _perkLevel;
        /// <summary>
        /// Factor applied to the tap arrow in Construct and divided back out in Teardown.
        /// </summary>
        private const float _arrowScale = 0.85f;

        #region public functions

		public override bool Construct()
		{
            Canvas dialogCanvas = Singleton<GameController>.instance.dialogCanvas;
            var superstarDetailDialog = Singleton<GuideManager>.instance.ComponentForKey("SuperstarDetailDialog") as SuperstarDetailDialog;
            if (superstarDetailDialog == null)
            {
                Singleton<PerkGuideUpgradeTeammate>.instance.GuideFinish(false);
                return false;
            }
            var teammate = superstarDetailDialog.Teammate;
            if (teammate == null)
            {
                Singleton<PerkGuideUpgradeTeammate>.instance.GuideFinish(false);
                return false;
            }

            var perkCollection = superstarDetailDialog.GetComponentInChildren<PerkCollection>();
            if (perkCollection == null) return false;

            ScrollRect collectionScroll = perkCollection.GetComponentInParent<ScrollRect>();
            // Returns false while the collection's local y is within 0.01 of zero, so the scroll
            // below is only computed from a non-zero offset.
            if (Mathf.Abs(perkCollection.transform.localPosition.y) < 0.01f) return false;
            // Moves the scroll content by half the collection's offset with the sign flipped. For
            // example, a collection at y -400 puts the content at y 200.
            float yAdjustment = perkCollection.transform.localPosition.y * -0.5f;
            collectionScroll.content.localPosition = new Vector3(0f, yAdjustment);
            
            PerkPanel panel = perkCollection.GetComponentInChildren<PerkPanel>();

		    if(panel == null) return false;
            _perk = panel.Perk;
            _perkLevel = _perk.Level;

		    var spotlight = Singleton<GuideManager>.instance.AddSpotlight(dialogCanvas.gameObject, panel.levelUpButton.gameObject, null);
            spotlight.SetSecondaryTarget(panel.transform as RectTransform);

            // The arrow is parented to the panel rather than to the dialog canvas.
            Singleton<GuideManager>.instance.AddTapArrow(panel.gameObject, panel.levelUpButton.gameObject, new Vector3(0f, 30f, 0f));
            Singleton<GuideManager>.instance.Arrow.transform.localScale *= _arrowScale;

            var characterDialog = Singleton<GuideManager>.instance.AddCharacterDialog(true, dialogCanvas.gameObject, new Vector3(0f, -350f, 0f));

		    characterDialog.CharacterImage.sprite = characterDialog.possibleSprites[1];
            characterDialog.HeaderText.GetComponent<Localize>().SetTerm("Guide/Tutorial/Header/JohnCena", null);
		    characterDialog.TypewriterMessageText(LocalizationManager.GetTermTranslation("Guide/PerkUpgradeTeammate/Message/TapPerk"));
            characterDialog.ContinueText.enabled = false;

            var perkPointInventory = Singleton<InventoryManager>.instance.InventoryOfItem("perk_point", false);
		    if (perkPointInventory < _perk.LevelUpgradeCost())
		    {
		        var perkPointsNeeded = _perk.LevelUpgradeCost() - perkPointInventory;
		        // Adds exactly the shortfall, rounded up. For example, a cost of 3 with 1 point
		        // held adds 2, and the panel is then refreshed to show the new balance.
		        Singleton<InventoryManager>.instance.ChangeInventory("perk_point", Mathf.Ceil((float)perkPointsNeeded), false);
		        panel.RefreshUI();
		    }
            ValidateCurrentStep();
			return true;
		}

	    public override bool Teardown()
	    {
	        Singleton<GuideManager>.instance.RemoveSpotlight();
	        if (Singleton<GuideManager>.instance.Arrow != null)
	        {
	            // Undoes Construct's shrink before removal: 1 × 0.85 × (1/0.85) gives back 1. The
	            // null check skips this when no arrow exists.
	            Singleton<GuideManager>.instance.Arrow.transform.localScale *= 1/_arrowScale;
	        }
            Singleton<GuideManager>.instance.RemoveTapArrow();
	        Singleton<GuideManager>.instance.RemoveCharacterDialog();

	        return true;
	    }

	    public override bool Validate()
        {
            if (_perk.Level > _perkLevel)
            {
                ShowNextStep();
                return true;
            }
            return false;
        }

        #endregion

    }
}
