/*
 * Objectives guide step that points the player at the achievements button on the HUD canvas.
 * Construct holds off while the current opponent is a boss or any dialog is showing. Otherwise it
 * pauses teammates, opponent and combat, and adds a spotlight, a flipped tap arrow and a message.
 * Validate moves on once a GoalsDialog component is registered with the guide. Teardown removes
 * the overlays, undoes the arrow flip and clears all three pause flags.
 */
using UnityEngine;
using IdleEngine.Guides;
using IdleEngine.Models;
using I2.Loc;

namespace GuideSteps.Objectives {
    public class ExplainObjectives : ObjectivesGuideStep {

        public ExplainObjectives () {}

        public override bool Construct () {
            // Returning false leaves the step unconstructed, with nothing added or paused.
            if ( Singleton<IdleEngine.Modules.OpponentManager>.instance.CurrentOpponent.IsBoss ||
                SceneSingleton<DialogManager>.instance.IsAnyDialogShowing()
            )
                return false;

            Singleton<IdleEngine.Modules.CombatManager>.instance.TeammatesPaused = Singleton<IdleEngine.Modules.CombatManager>.instance.OpponentPaused = Singleton<IdleEngine.Modules.CombatManager>.instance.CombatPaused = true;
            Canvas canvas = Singleton<GameController>.instance.hudCanvas;
            var topHUDButtons = Singleton<GuideManager>.instance.ComponentForKey("TopHUDButtons") as GameObject;
            var achievementsButton = Singleton<GuideManager>.instance.ComponentForKey("AchievementsButton") as GameObject;
            var spotlight = Singleton<GuideManager>.instance.AddSpotlight( canvas.gameObject, achievementsButton, null );
            // The cast to RectTransform yields null if the group's transform is a plain Transform.
            spotlight.SetSecondaryTarget(topHUDButtons.transform as RectTransform);

            TapArrow tapArrow = Singleton<GuideManager>.instance.AddTapArrow( canvas.gameObject, achievementsButton.gameObject, new Vector3(0f, -30f, 0f) );
            // The negative Y scale flips the arrow vertically, and all axes shrink to 85%;
            // Teardown restores the scale.
            tapArrow.transform.localScale = new Vector3(0.85f, -0.85f, 0.85f);
            CharacterDialog characterDialog = Singleton<GuideManager>.instance.AddCharacterDialog( true, canvas.gameObject, new Vector3(0f, 30f, 0f) );
            characterDialog.CharacterImage.sprite = characterDialog.possibleSprites[(int)CharacterDialog.WrestlerToSpeak.PLAYER];
            characterDialog.HeaderText.GetComponent<Localize>().SetTerm("Guide/Tutorial/Header/JohnCena");
            characterDialog.TypewriterMessageText( LocalizationManager.GetTermTranslation("Guide/Objectives/Message/OpenObjectives") );
            characterDialog.ContinueText.enabled = false;

            ValidateCurrentStep();
            return true;
        }

        public override bool Teardown () {
            Singleton<GuideManager>.instance.RemoveSpotlight();
            Singleton<GuideManager>.instance.RemoveCharacterDialog();

            // The flip is undone before removal, and only when an arrow still exists, since Arrow
            // can be null here.
            if ( Singleton<GuideManager>.instance.Arrow != null ) Singleton<GuideManager>.instance.Arrow.transform.localScale = Vector3.one;

            Singleton<GuideManager>.instance.RemoveTapArrow();
            Singleton<IdleEngine.Modules.CombatManager>.instance.TeammatesPaused = Singleton<IdleEngine.Modules.CombatManager>.instance.OpponentPaused = Singleton<IdleEngine.Modules.CombatManager>.instance.CombatPaused = false;
            return true;
        }

        public override bool Validate () {
            // Any GoalsDialog registered under this key is enough to advance; its state is not
            // inspected.
            if ( Singleton<GuideManager>.instance.ComponentForKey("GoalsDialog") != null ) {
                ShowNextStep();
                return true;
            }
            return false;
        }
    }
}
