/*
 * Base class for objectives guide steps. It routes step navigation to the ObjectivesGuide
 * singleton and component lookups to GuideManager. It also turns flag masks into per-index
 * visibility of tutorial UI elements and interactability of bottom menu buttons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using IdleEngine.Guides;
using IdleEngine.Models;

namespace GuideSteps.Objectives {
    public class ObjectivesGuideStep : GuideStep {
        #region Enums

        /// <summary>
        /// Bit i enables the i-th Button under the bottom menu in SetTabsEnabled; All = ~0 enables
        /// every one.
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
        /// Bit i controls hideableTutorialUIElements[i]; for example Stage = 2 = 1 &lt;&lt; 1 is
        /// element 1.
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
        /// These go to ObjectivesGuide rather than the live-events or passive-skills guide, so a
        /// step must derive from the base of the guide that runs it.
        /// </summary>
        protected void ValidateCurrentStep () { Singleton<ObjectivesGuide>.instance.ValidateCurrentStep(); }
        protected void ShowPreviousStep(int offset = -1) { Singleton<ObjectivesGuide>.instance.ShowPreviousStep(offset); }
        protected void ShowNextStep (int offset = 1) { Singleton<ObjectivesGuide>.instance.ShowNextStep(offset); }

        protected object ComponentForKey(string key) { return Singleton<GuideManager>.instance.ComponentForKey(key); }
        protected void RemoveComponentForKey(string key) { Singleton<GuideManager>.instance.RemoveComponentForKey(key); }

        /// <summary>
        /// An element whose bit is set gets alpha 1 and is interactable; all others get alpha 0 and
        /// are not interactable. Match | PlayerCard = 24 shows elements 3 and 4 only.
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
        /// Buttons are matched to bits by the order GetComponentsInChildren returns them.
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
