/*
 * Passive-skills guide steps, all routed to PassiveSkillsGuide through the PassiveSkillStep base.
 * LevelUpPlayer tops up coins, spotlights the player card and listens for level-ups until the
 * player reaches the level the first skill needs. BuySkill presses the level button, tops up coins
 * to the skill's cost and shows a message behind a blocker, then spotlights the card; it waits one
 * second after the skill is owned before advancing. PostBuySkill shows a closing message until the
 * blocker is clicked. Each step pauses teammates and opponent in Construct and clears both flags
 * in Teardown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using IdleEngine.Guides;
using IdleEngine.Models;
using IdleEngine.Modules;

namespace GuideSteps.PassiveSkills {

    public class LevelUpPlayer : PassiveSkillStep {

        public LevelUpPlayer () {}

        public override bool Construct () {
            PassiveSkill skill = Singleton<PassiveSkillsGuide>.instance.FirstSkill();

            // If the player already meets the first skill's LevelRequired, the step skips itself
            // and reports success.
            if (Singleton<PlayerManager>.instance.Player.Level >= skill.LevelRequired) {
                ShowNextStep();
                return true;
            }

            // While another dialog is up, the step returns false without pausing, paying or
            // subscribing.
            if ( SceneSingleton<DialogManager>.instance.IsAnyDialogShowing() )
                return false;

            Singleton<CombatManager>.instance.TeammatesPaused = Singleton<CombatManager>.instance.OpponentPaused = true;

            // This is the shortfall between the level-up cost for the required level and current
            // coins. With a cost of 500 and 120 coins it is 380, which is passed to ChangeCoins;
            // with 600 coins it is -100 and nothing is changed.
            double cost = Singleton<PlayerManager>.instance.Player.LevelUpgradeCost(skill.LevelRequired) - Singleton<InventoryManager>.instance.CurrentCoins();
            if ( cost > 0 )
                Singleton<InventoryManager>.instance.ChangeCoins( cost );

            // The handler stays attached until OnLevelUp sees the required level and detaches it.
            Singleton<PlayerManager>.instance.OnPlayerLeveledUp += OnLevelUp;
            Canvas canvas = Singleton<GameController>.instance.dialogCanvas;

            var playerCard = Singleton<GuideManager>.instance.ComponentForKey("PlayerCard") as PlayerPanel;
            var wrestlerImage = playerCard.GetComponentInChildren<AlliedCombatantImage>();
            // The spotlight targets the wrestler image inside the card and is given the card-mask
            // sprite's texture, while the arrow points at the whole card.
            Singleton<GuideManager>.instance.AddSpotlight( canvas.gameObject, wrestlerImage.gameObject, Singleton<SpriteManager>.instance.GetSprite("card-mask").texture );
            Singleton<GuideManager>.instance.AddTapArrow( canvas.gameObject, playerCard.gameObject, new Vector3(0f,30f,0f) );

            CharacterDialog characterDialog = Singleton<GuideManager>.instance.AddCharacterDialog( true, canvas.gameObject, new Vector3(0f, 150f, 0f) );
            characterDialog.ContinueText.enabled = false;
            characterDialog.CharacterImage.sprite = characterDialog.possibleSprites[(int)CharacterDialog.WrestlerToSpeak.PLAYER];
            characterDialog.HeaderText.GetComponent<I2.Loc.Localize>().SetTerm("Guide/Tutorial/Header/JohnCena");
            characterDialog.TypewriterMessageTerm("Guide/PassiveSkills/Message/LevelUpPlayer");

            ValidateCurrentStep();
            return true;
        }

        /// <summary>
        /// Runs on every player level-up while subscribed and ignores levels below the requirement.
        /// Once the level is reached it clears the spotlight target, sends a pointer-up with no
        /// event data to the card's level button, removes the arrow and unsubscribes; Validate then
        /// advances the step.
        /// </summary>
        public void OnLevelUp ( IAlliedCombatant combatant ) {
            var skill = Singleton<PassiveSkillsGuide>.instance.FirstSkill();
            if (Singleton<PlayerManager>.instance.Player.Level >= skill.LevelRequired) {
                Singleton<GuideManager>.instance.Spotlight.SetTarget((RectTransform)null);
                var playerCard = Singleton<GuideManager>.instance.ComponentForKey("PlayerCard") as PlayerPanel;
                playerCard.GetComponentInChildren<AlliedCombatantLevelButton>().OnPointerUp(null);
                Singleton<GuideManager>.instance.RemoveTapArrow();
                Singleton<PlayerManager>.instance.OnPlayerLeveledUp -= OnLevelUp ;
            }
        }

        public override bool Teardown () {
            Singleton<GuideManager>.instance.RemoveSpotlight();
            Singleton<GuideManager>.instance.RemoveTapArrow();
            Singleton<GuideManager>.instance.RemoveCharacterDialog();
            Singleton<IdleEngine.Modules.CombatManager>.instance.TeammatesPaused = Singleton<IdleEngine.Modules.CombatManager>.instance.OpponentPaused = false;
            return true;
        }

        public override bool Validate () {
            var skill = Singleton<PassiveSkillsGuide>.instance.FirstSkill();
            if (Singleton<PlayerManager>.instance.Player.Level >= skill.LevelRequired) {
                ShowNextStep();
                return true;
            }
            return false;
        }
    }

    public class BuySkill : PassiveSkillStep {

        /// <summary>
        /// These two flags form a three-state value read by Validate. Neither set means the skill
        /// is not yet seen as owned; waiting means the one-second delay is running; finished means
        /// the step may advance.
        /// </summary>
        private bool waitingForAnimation;
        private bool animationFinished;

        public BuySkill () {}

        public override bool Construct () {
            PassiveSkill skill = Singleton<PassiveSkillsGuide>.instance.FirstSkill();
            if (skill.Owned) {
                ShowNextStep();
                return true;
            }

            if ( SceneSingleton<DialogManager>.instance.IsAnyDialogShowing() )
                return false;

            Singleton<CombatManager>.instance.TeammatesPaused = Singleton<CombatManager>.instance.OpponentPaused = true;
            var playerCard = Singleton<GuideManager>.instance.ComponentForKey("PlayerCard") as PlayerPanel;
            // Sends a pointer-up with no event data to the player card's level button before the
            // coins are topped up.
            playerCard.GetComponentInChildren<AlliedCombatantLevelButton>().OnPointerUp(null);

            // Same top-up as in LevelUpPlayer, but against the skill's cost: a cost of 1000 with
            // 250 coins passes 750 to ChangeCoins.
            double cost = skill.Cost - Singleton<InventoryManager>.instance.CurrentCoins();
            if ( cost > 0 )
                Singleton<InventoryManager>.instance.ChangeCoins( cost );

            Canvas canvas = Singleton<GameController>.instance.dialogCanvas;
            Singleton<GuideManager>.instance.AddBlocker(canvas.gameObject);
                    
            CharacterDialog characterDialog = Singleton<GuideManager>.instance.AddCharacterDialog( true, canvas.gameObject, new Vector3(0f, 150f, 0f) );
            characterDialog.CharacterImage.sprite = characterDialog.possibleSprites[(int)CharacterDialog.WrestlerToSpeak.PLAYER];
            characterDialog.HeaderText.GetComponent<I2.Loc.Localize>().SetTerm("Guide/Tutorial/Header/JohnCena");
            characterDialog.TypewriterMessageTerm("Guide/PassiveSkills/Message/BuySkill");

            // The coroutine runs on GuideManager and continues after Construct returns, so the
            // spotlight and arrow appear only once the blocker is clicked.
            Singleton<GuideManager>.instance.StartCoroutine(WaitForTypewriter());            

            ValidateCurrentStep();
            return true;
        }

        /// <summary>
        /// Checks the blocker once per frame. After the click it removes the blocker and, if the
        /// skill was bought meanwhile, stops without adding anything. Otherwise it hides the
        /// continue text of the still-active message and spotlights the wrestler image, with an
        /// arrow on the card.
        /// </summary>
        IEnumerator WaitForTypewriter () {
            while ( !Singleton<GuideManager>.instance.Blocker.HasBeenClicked ) {
                yield return null;
            }
            Singleton<GuideManager>.instance.RemoveBlocker();
            PassiveSkill skill = Singleton<PassiveSkillsGuide>.instance.FirstSkill();
            if ( skill.Owned )
                yield break;

            Canvas canvas = Singleton<GameController>.instance.dialogCanvas;
            Singleton<GuideManager>.instance.GetActiveCharacterDialog().ContinueText.enabled = false;
            var playerCard = Singleton<GuideManager>.instance.ComponentForKey("PlayerCard") as PlayerPanel;
            var wrestlerImage = playerCard.GetComponentInChildren<AlliedCombatantImage>();
            Singleton<GuideManager>.instance.AddSpotlight( canvas.gameObject, wrestlerImage.gameObject, Singleton<SpriteManager>.instance.GetSprite("card-mask").texture );
            Singleton<GuideManager>.instance.AddTapArrow( canvas.gameObject, playerCard.gameObject, new Vector3(0f,30f,0f) );
        }

        public override bool Teardown () {
            Singleton<GuideManager>.instance.RemoveSpotlight();
            Singleton<GuideManager>.instance.RemoveTapArrow();
            Singleton<GuideManager>.instance.RemoveCharacterDialog();
            Singleton<IdleEngine.Modules.CombatManager>.instance.TeammatesPaused = Singleton<IdleEngine.Modules.CombatManager>.instance.OpponentPaused = false;
            return true;
        }

        /// <summary>
        /// Sets waitingForAnimation before the first yield. StartCoroutine runs a coroutine up to
        /// that yield immediately, so the flag is already set when Validate returns and no second
        /// coroutine is started.
        /// </summary>
        IEnumerator WaitForAnimation () {
            waitingForAnimation = true;
            Singleton<GuideManager>.instance.RemoveTapArrow();
            // animationFinished is set only after one second of scaled time, so a later Validate
            // call is the one that advances.
            yield return new WaitForSeconds(1f);
            animationFinished = true;
        }

        /// <summary>
        /// Checks run in order: finished advances, waiting holds, and otherwise owning the skill
        /// starts the delay. The step therefore never advances on the same call that first sees the
        /// skill owned.
        /// </summary>
        public override bool Validate () {
            if (animationFinished) {
                ShowNextStep();
                return true;
            }

            if (waitingForAnimation) {
                return false;
            }

            PassiveSkill skill = Singleton<PassiveSkillsGuide>.instance.FirstSkill();
            if (skill.Owned)
                Singleton<GuideManager>.instance.StartCoroutine(WaitForAnimation());

            return false;
        }
    }

    public class PostBuySkill : PassiveSkillStep {

        public PostBuySkill () {}

        /// <summary>
        /// No skip condition here: it always pauses, adds a blocker and shows the message at the
        /// canvas origin.
        /// </summary>
        public override bool Construct () {

            Singleton<IdleEngine.Modules.CombatManager>.instance.TeammatesPaused = Singleton<IdleEngine.Modules.CombatManager>.instance.OpponentPaused = true;

            Canvas canvas = Singleton<GameController>.instance.dialogCanvas;
            Singleton<GuideManager>.instance.AddBlocker(canvas.gameObject);
                    
            CharacterDialog characterDialog = Singleton<GuideManager>.instance.AddCharacterDialog( true, canvas.gameObject, new Vector3(0f, 0f, 0f) );
            characterDialog.CharacterImage.sprite = characterDialog.possibleSprites[(int)CharacterDialog.WrestlerToSpeak.PLAYER];
            characterDialog.HeaderText.GetComponent<I2.Loc.Localize>().SetTerm("Guide/Tutorial/Header/JohnCena");
            characterDialog.TypewriterMessageTerm("Guide/PassiveSkills/Message/PostBuySkill");

            ValidateCurrentStep();
            return true;
        }

        public override bool Teardown () {
            Singleton<GuideManager>.instance.RemoveBlocker();
            Singleton<GuideManager>.instance.RemoveCharacterDialog();
            Singleton<IdleEngine.Modules.CombatManager>.instance.TeammatesPaused = Singleton<IdleEngine.Modules.CombatManager>.instance.OpponentPaused = false;
            return true;
        }

        /// <summary>
        /// Advances on the first blocker click; Teardown then removes the blocker and message.
        /// </summary>
        public override bool Validate () {
            if ( Singleton<GuideManager>.instance.Blocker.HasBeenClicked ) {
                ShowNextStep();
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Base for the passive-skill steps, sending navigation to PassiveSkillsGuide and lookups to
    /// GuideManager.
    /// </summary>
    public class PassiveSkillStep : GuideStep {

        #region Constants

        protected const string TUTORIAL_SECONDS_CLICKING = "tutorial_seconds_clicking";
        protected const string TUTORIAL_SECONDS_NOT_CLICKING = "tutorial_seconds_not_clicking";

        #endregion

        #region Enums

        /// <summary>
        /// Bit i enables the i-th Button under the bottom menu in SetTabsEnabled; All = ~0 enables
        /// them all.
        /// </summary>
        [Flags]
        public enum Tab {
            None                = 0,
            Player              = 1,
            Teammates           = 2,
            Events              = 4,
            Shop                = 8,
            All                 = ~0,
        }

        /// <summary>
        /// Bit i controls hideableTutorialUIElements[i]; for example BossTimer = 1024 = 1 &lt;&lt;
        /// 10 is element 10.
        /// </summary>
        [Flags]
        public enum TutorialElement {
            None            = 0,
            Hp              = 1,
            Stage           = 2,
            Cash            = 4,
            Match           = 8,
            PlayerCard      = 16,
            TeammateCard1   = 32,
            TeammateCard2   = 64,
            TeammateCard3   = 128,
            TeammateCard4   = 256,
            CornerButtons   = 512,
            BossTimer       = 1024,
            Ticker          = 2048,
            PlayerSigMove   = 4096,
            Teammate1SigMove = 8192,
            All             = ~0,
        }

        #endregion

        protected void ValidateCurrentStep () { Singleton<PassiveSkillsGuide>.instance.ValidateCurrentStep(); }
        protected void ShowPreviousStep(int offset = -1) { Singleton<PassiveSkillsGuide>.instance.ShowPreviousStep(offset); }
        protected void ShowNextStep (int offset = 1) { Singleton<PassiveSkillsGuide>.instance.ShowNextStep(offset); }

        protected object ComponentForKey(string key) { return Singleton<GuideManager>.instance.ComponentForKey(key); }
        protected void RemoveComponentForKey(string key) { Singleton<GuideManager>.instance.RemoveComponentForKey(key); }

        /// <summary>
        /// Logs the requested mask, then shows each element whose bit is set with alpha 1 and
        /// interaction on, and hides the rest with alpha 0. Hp | Stage = 3 shows elements 0 and 1.
        /// </summary>
        protected void SetTutorialVisibility (TutorialElement enabledElements) {
            Debug.Log("Showing "+enabledElements);
            List<CanvasGroup> elements = Singleton<GameController>.instance.hideableTutorialUIElements;
            for (int i = 0; i < elements.Count; i++) {
                var enabled = (enabledElements & (TutorialElement)(1 << i)) != 0;
                var element = elements[i];
                element.alpha = enabled ? 1 : 0;
                element.interactable = enabled;
            }
        }

        /// <summary>
        /// Interactable state follows the bit for each button's position in GetComponentsInChildren
        /// order.
        /// </summary>
        protected void SetTabsEnabled (Tab enabledTabs) {
            var tabs = SceneSingleton<BottomMenu>.instance.GetComponentsInChildren<UnityEngine.UI.Button>();
            for (int i = 0; i < tabs.Length; i++) {
                bool enabled = (enabledTabs & (Tab)(1 << i)) != 0;
                var tab = tabs[i];
                tab.interactable = enabled;
            }
        }
    }
}
