/*
 * Perk guide steps that lead the player to collect free perk points in the shop. ExplainCollect
 * waits until no dialog, circuit-completed animation or reveal card dialog is in the way. It then
 * pauses combat, calls the perk manager's PrepForPerkGuide, and spotlights the fourth bottom menu
 * button until the shop tab is active. CollectPerkPoints makes sure the shop panel is open,
 * scrolls to the free perk points item and highlights its button. It advances once the perk point
 * count rises above the count recorded in Construct.
 */
using UnityEngine;
using I2.Loc;
using IdleEngine.Guides;
using IdleEngine.Models;

namespace GuideSteps.Perks {
    public class ExplainCollect : PerkGuideStep {

        public ExplainCollect () {}

        public override bool Construct () {
            // If any of these four conditions holds, Construct returns false, so nothing is paused
            // or shown.
            if ( SceneSingleton<DialogManager>.instance.IsAnyDialogShowing() || 
                Singleton<GameController>.instance.CircuitCompletedAnimationShowing || 
                Singleton<GameController>.instance.CircuitCompletedAnimationPreppedToShow || 
                Singleton<GameController>.instance.revealCardDialog.GetComponent<GenericDialog>().IsVisible() )
                return false;

            Singleton<IdleEngine.Modules.CombatManager>.instance.TeammatesPaused = Singleton<IdleEngine.Modules.CombatManager>.instance.CombatPaused = Singleton<IdleEngine.Modules.CombatManager>.instance.OpponentPaused = true;
            Singleton<IdleEngine.Modules.PerkManager>.instance.PrepForPerkGuide();
            Canvas canvas = Singleton<GameController>.instance.dialogCanvas;
            // The target is picked by position: index 3 is the fourth BottomMenuButton under the
            // bottom menu, and an array with fewer entries throws.
            var button = SceneSingleton<BottomMenu>.instance.GetComponentsInChildren<BottomMenuButton>()[3];
            Singleton<GuideManager>.instance.AddSpotlight( canvas.gameObject, button.gameObject, null );
            Singleton<GuideManager>.instance.AddTapArrow( canvas.gameObject, button.gameObject, new Vector3(0f, 30f, 0f) );
            CharacterDialog characterDialog = Singleton<GuideManager>.instance.AddCharacterDialog( true, canvas.gameObject, new Vector3(0f, 150f, 0f) );
            characterDialog.CharacterImage.sprite = characterDialog.possibleSprites[(int)CharacterDialog.WrestlerToSpeak.PLAYER];
            characterDialog.HeaderText.GetComponent<Localize>().SetTerm("Guide/Tutorial/Header/JohnCena");
            characterDialog.TypewriterMessageText( LocalizationManager.GetTermTranslation("Guide/Perk/Message/GetPerkPoints"));
            characterDialog.ContinueText.enabled = false;

            ValidateCurrentStep();
            return true;
        }

        public override bool Teardown () {
            Singleton<GuideManager>.instance.RemoveSpotlight();
            Singleton<GuideManager>.instance.RemoveCharacterDialog();
            Singleton<GuideManager>.instance.RemoveTapArrow();
            return true;
        }

        public override bool Validate () {
            // Moving on depends on the active tab being Shop, not on which button was tapped.
            if ( SceneSingleton<BottomMenu>.instance.ActiveTab(false, false) == BottomMenu.Tab.Shop ) {
                ShowNextStep();
                return true;
            }
            return false;
        }
    }
    public class CollectPerkPoints : PerkGuideStep {

        /// <summary>
        /// Perk point count taken at the end of Construct, which Validate compares later counts
        /// against.
        /// </summary>
        double _initialPerkCount;

        public CollectPerkPoints () {}

        public override bool Construct () {

            Canvas canvas = Singleton<GameController>.instance.dialogCanvas;
            var shopPanel = canvas.GetComponentInChildren<ShopPanel>();
            // If the shop tab is not active or its panel is not yet under the dialog canvas, the
            // tab is activated and Construct returns false, so the step is built only once the
            // panel exists.
            if ( SceneSingleton<BottomMenu>.instance.ActiveTab(true, true) != BottomMenu.Tab.Shop || shopPanel == null ) {
                SceneSingleton<BottomMenu>.instance.ActivateTab( BottomMenu.Tab.Shop );
                return false;
            }

            var freePerkPoints = Singleton<GuideManager>.instance.ComponentForKey("FreePerkPoints");
            // Without a registered FreePerkPoints component there is nothing to highlight, so
            // construction is put off.
            if ( freePerkPoints == null )
                return false;

            var boostItem = freePerkPoints as BoostItemPanel;
            var shop = boostItem.GetComponentInParent<ShopPanel>();
            // Scrolls to the item's parent, the same RectTransform later given to the spotlight as
            // its secondary target.
            shop.ScrollTo( boostItem.transform.parent as RectTransform );
            Singleton<GuideManager>.instance.AddTapArrow( canvas.gameObject, boostItem.transform.gameObject, new Vector3(0f, 60f, 0f) );

            var button = boostItem.GetComponentInChildren<UnityEngine.UI.Button>();
            var spotlight = Singleton<GuideManager>.instance.AddSpotlight( canvas.gameObject, button.transform.gameObject, null );
            spotlight.SetSecondaryTarget(boostItem.transform.parent.transform as RectTransform);
            
            this._initialPerkCount = Singleton<InventoryManager>.instance.InventoryOfItem("perk_point", true);
            ValidateCurrentStep();
            return true;
        }

        public override bool Teardown () {
            Singleton<GuideManager>.instance.RemoveSpotlight();
            SceneSingleton<BottomMenu>.instance.DismissTab(false);
            return true;
        }

        public override bool Validate () {
            // Removes the arrow once the count read with true exceeds the starting count, but only
            // while the arrow exists and is active; with a start of 2, a count of 3 removes it.
            if ( Singleton<InventoryManager>.instance.InventoryOfItem("perk_point", true) > this._initialPerkCount && Singleton<GuideManager>.instance.Arrow != null && Singleton<GuideManager>.instance.Arrow.isActiveAndEnabled )
                Singleton<GuideManager>.instance.RemoveTapArrow();
            // Advancing uses the count read with false, so the arrow can go before the step moves
            // on.
            if ( Singleton<InventoryManager>.instance.InventoryOfItem("perk_point", false) > this._initialPerkCount ) {
                ShowNextStep();
                return true;
            }
            return false;
        }
    }
}
