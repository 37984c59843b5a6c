/*
 * Runs the live-events part of the guide through two steps that share the LiveEventStep base.
 * JoinLiveEvent runs only while the live events dialog is active. It pauses teammates and
 * opponent, spotlights the join button with a tap arrow and a message, and moves on once the
 * prestige dialog is up or the timed canvas icon has no current event. PrestigeToJoin runs only
 * while the prestige dialog is loaded and active, covers the canvas with a blocker and a message,
 * and moves on when the blocker is clicked. Each Construct ends by calling ValidateCurrentStep on
 * the guide, and each Teardown removes what Construct added and clears both pause flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using IdleEngine.Guides;
using IdleEngine.Models;
using I2.Loc;

namespace GuideSteps.LiveEvents {
    public class JoinLiveEvent : LiveEventStep {

        public JoinLiveEvent () {}

        public override bool Construct () {
            // When the live events dialog is not active there is nothing to point at, so the step
            // skips itself by advancing one step and still reports success.
            if (!Singleton<GameController>.instance.liveEventsDialog.gameObject.activeInHierarchy) {
                ShowNextStep ();
                return true;
            }

            // Chained assignment sets both pause flags to true; Teardown sets the same two back to
            // false, so the pair must stay matched if either side changes.
            Singleton<IdleEngine.Modules.CombatManager>.instance.TeammatesPaused = Singleton<IdleEngine.Modules.CombatManager>.instance.OpponentPaused = true;
            Canvas canvas = Singleton<GameController>.instance.dialogCanvas;

            // The registry returns a plain object, so this hard cast throws if something other
            // than a Button is stored under the key.
            UnityEngine.UI.Button joinButton = (UnityEngine.UI.Button)Singleton<GuideManager>.instance.ComponentForKey("JoinLiveEventButton");
            Singleton<GuideManager>.instance.AddSpotlight(canvas.gameObject, joinButton.gameObject, null);
            Singleton<GuideManager>.instance.AddTapArrow(canvas.gameObject, joinButton.gameObject, new Vector3(0f, 50f, 0f));

            CharacterDialog characterDialog = Singleton<GuideManager>.instance.AddCharacterDialog( true, canvas.gameObject, new Vector3(0f, 250f, 0f) );
            characterDialog.ContinueText.enabled = false;
            // The enum value is cast to an index into possibleSprites, so the enum order and the
            // sprite array order must agree.
            characterDialog.CharacterImage.sprite = characterDialog.possibleSprites[(int)CharacterDialog.WrestlerToSpeak.PLAYER];
            characterDialog.HeaderText.GetComponent<Localize>().SetTerm("Guide/Tutorial/Header/JohnCena");
            characterDialog.TypewriterMessageTerm("Guide/LiveEvents/Message/JoinLiveEvent");

            ValidateCurrentStep();
            return true;
        }

        public override bool Teardown () {
            Singleton<GuideManager>.instance.RemoveSpotlight();
            Singleton<GuideManager>.instance.RemoveTapArrow();
            Singleton<GuideManager>.instance.RemoveCharacterDialog();
            Singleton<IdleEngine.Modules.CombatManager>.instance.TeammatesPaused = Singleton<IdleEngine.Modules.CombatManager>.instance.OpponentPaused = false;
            return true;
        }

        /// <summary>
        /// Advances when the prestige dialog is loaded and active, or when the timed canvas icon is
        /// missing or has no current event; otherwise returns false and the step stays. isLoaded is
        /// tested first, so the active check only runs on a loaded dialog.
        /// </summary>
        public override bool Validate () {
            TimedCanvasButton timedCanvasButton = (TimedCanvasButton)Singleton<GuideManager>.instance.ComponentForKey("TimedCanvasIcon");

            if ( (Singleton<GameController>.instance.prestigeDialog.isLoaded && Singleton<GameController>.instance.prestigeDialog.gameObject.activeInHierarchy) ||
                timedCanvasButton == null || timedCanvasButton.currentEvent == null ) {
                ShowNextStep();
                return true;
            }
            return false;
        }
    }

    public class PrestigeToJoin : LiveEventStep {

        public PrestigeToJoin () {}

        public override bool Construct () {
            // Skips ahead unless the prestige dialog is both loaded and active, which is one of
            // the conditions under which JoinLiveEvent moves on.
            if (!Singleton<GameController>.instance.prestigeDialog.isLoaded ||
                !Singleton<GameController>.instance.prestigeDialog.gameObject.activeInHierarchy) {
                ShowNextStep();
                return true;
            }

            Singleton<IdleEngine.Modules.CombatManager>.instance.TeammatesPaused = Singleton<IdleEngine.Modules.CombatManager>.instance.OpponentPaused = true;
            Canvas canvas = Singleton<GameController>.instance.dialogCanvas;

            // The blocker covers the dialog canvas, and its HasBeenClicked flag is what Validate
            // waits for.
            Singleton<GuideManager>.instance.AddBlocker(canvas.gameObject);
            CharacterDialog characterDialog = Singleton<GuideManager>.instance.AddCharacterDialog( true, canvas.gameObject, new Vector3(0f, 0f, 0f) );
            characterDialog.CharacterImage.sprite = characterDialog.possibleSprites[(int)CharacterDialog.WrestlerToSpeak.PLAYER];
            characterDialog.HeaderText.GetComponent<Localize>().SetTerm("Guide/Tutorial/Header/JohnCena");
            characterDialog.TypewriterMessageTerm("Guide/LiveEvents/Message/PrestigeToJoin");

            ValidateCurrentStep();
            return true;
        }

        public override bool Teardown () {
            Singleton<GuideManager>.instance.RemoveBlocker();
            Singleton<GuideManager>.instance.RemoveCharacterDialog();
            Singleton<IdleEngine.Modules.CombatManager>.instance.TeammatesPaused = Singleton<IdleEngine.Modules.CombatManager>.instance.OpponentPaused = false;
            return true;
        }

        public override bool Validate () {
            if ( Singleton<GuideManager>.instance.Blocker.HasBeenClicked ) {
                ShowNextStep();
                return true;
            }
            return false;
        }
    }

    public class LiveEventStep : GuideStep {

        #region Constants

        protected const string TUTORIAL_SECONDS_CLICKING = "tutorial_seconds_clicking";
        protected const string TUTORIAL_SECONDS_NOT_CLICKING = "tutorial_seconds_not_clicking";

        #endregion

        #region Enums

        /// <summary>
        /// Bit i selects the i-th Button found under the bottom menu in SetTabsEnabled, so Shop = 8
        /// = 1 &lt;&lt; 3 enables the fourth button; All = ~0 sets every bit.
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
        /// Bit i maps to index i of hideableTutorialUIElements in SetTutorialVisibility; for
        /// example PlayerCard = 16 = 1 &lt;&lt; 4 controls element 4.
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

        /// <summary>
        /// Navigation goes to the LiveEventsGuide singleton, with offsets defaulting to one step
        /// back or forward.
        /// </summary>
        protected void ValidateCurrentStep () { Singleton<LiveEventsGuide>.instance.ValidateCurrentStep(); }
        protected void ShowPreviousStep(int offset = -1) { Singleton<LiveEventsGuide>.instance.ShowPreviousStep(offset); }
        protected void ShowNextStep (int offset = 1) { Singleton<LiveEventsGuide>.instance.ShowNextStep(offset); }

        protected object ComponentForKey(string key) { return Singleton<GuideManager>.instance.ComponentForKey(key); }
        protected void RemoveComponentForKey(string key) { Singleton<GuideManager>.instance.RemoveComponentForKey(key); }

        /// <summary>
        /// Walks the hideable elements by index. An element whose bit is set gets alpha 1 and is
        /// interactable; every other element gets alpha 0 and is not. For Hp | Cash = 5, elements 0
        /// and 2 are shown and the rest are hidden; None hides all of them.
        /// </summary>
        protected void SetTutorialVisibility (TutorialElement enabledElements) {
            List<CanvasGroup> elements = Singleton<GameController>.instance.hideableTutorialUIElements;
            for (int i = 0; i < elements.Count; i++) {
                var enabled = (enabledElements & (TutorialElement)(1 << i)) != 0;
                var element = elements[i];
                element.alpha = enabled ? 1 : 0;
                element.interactable = enabled;
            }
        }

        /// <summary>
        /// Sets each bottom menu button interactable from the matching bit, in the order
        /// GetComponentsInChildren returns them; buttons are only enabled or disabled, never
        /// hidden.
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
