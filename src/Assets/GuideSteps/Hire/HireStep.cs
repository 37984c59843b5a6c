/*
 * Shared base for the Hire guide steps. Its navigation helpers forward to the HireGuide singleton
 * and its key lookups go to GuideManager, so subclasses never hold a guide reference. It also
 * offers two bit-mask helpers that map flag bits to UI elements by position, letting a step switch
 * bottom-menu buttons and tutorial HUD groups on or off in one call.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using IdleEngine.Modules;
using IdleEngine.Models;
using IdleEngine.DataTypes;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

namespace GuideSteps.Hire {
    public class HireStep : IdleEngine.Guides.GuideStep {
        protected const string TUTORIAL_SECONDS_CLICKING = "tutorial_seconds_clicking";
        protected const string TUTORIAL_SECONDS_NOT_CLICKING = "tutorial_seconds_not_clicking";

        public HireStep() {
        }

        protected void ValidateCurrentStep() {
            Singleton<HireGuide>.instance.ValidateCurrentStep();
        }

        protected void ShowPreviousStep(int offset = -1) {
            Singleton<HireGuide>.instance.ShowPreviousStep(offset);
        }

        protected void ShowNextStep(int offset = 1) {
            Singleton<HireGuide>.instance.ShowNextStep(offset);
        }

        protected object ComponentForKey(string key) {
            return Singleton<GuideManager>.instance.ComponentForKey(key);
        }

        protected void RemoveComponentForKey(string key) {
            Singleton<GuideManager>.instance.RemoveComponentForKey(key);
        }

        [Flags]
        public enum Tab {
            None = 0,
            Player = 1 << 0,
            Teammates = 1 << 1,
            Events = 1 << 2,
            Shop = 1 << 3,
            All = ~0
        }

        /// <summary>
        /// Bit i of the mask controls the i-th Button found under the bottom menu in hierarchy
        /// order, so the enum values only match buttons while that order holds. For example, Player
        /// | Shop is 0b1001, which makes buttons 0 and 3 interactable and the rest not. All sets
        /// every bit and None clears them all.
        /// </summary>
        protected void SetTabsEnabled(Tab enabledTabs) {
            Button[] buttons =  SceneSingleton<BottomMenu>.instance.GetComponentsInChildren<Button>();
            for (int i = 0; i < buttons.Length; i++) {
                bool enabled = (enabledTabs & (Tab)((1 << i))) != Tab.None;
                buttons[i].interactable = enabled;
            }
        }

        [Flags]
        public enum TutorialElement {
            None = 0,
            Hp = 1 << 0,
            Stage = 1 << 1,
            Cash = 1 << 2,
            Match = 1 << 3,
            PlayerCard = 1 << 4,
            TeammateCard1 = 1 << 5,
            TeammateCard2 = 1 << 6,
            TeammateCard3 = 1 << 7,
            TeammateCard4 = 1 << 8,
            CornerButtons = 1 << 9,
            BossTimer = 1 << 10,
            Ticker = 1 << 11,
            PlayerSigMove = 1 << 12,
            Teammate1SigMove = 1 << 13,
            All = ~0
        }

        /// <summary>
        /// Uses the same positional rule as SetTabsEnabled, over GameController's
        /// hideableTutorialUIElements. When bit i is set, group i gets alpha 1 and is made
        /// interactable; otherwise it gets alpha 0 and is made non-interactable. For example, Hp |
        /// Cash (0b101) shows groups 0 and 2.
        /// </summary>
        protected void SetTutorialVisibility(TutorialElement enabledElements) {
            List<CanvasGroup> groups = Singleton<GameController>.instance.hideableTutorialUIElements;
            for (int i = 0; i < groups.Count; i++) {
                bool enabled = (enabledElements & (TutorialElement) (1 << i)) != TutorialElement.None;
                CanvasGroup group = groups[i];
                group.alpha = (enabled ? 1 : 0);
                group.interactable = enabled;
            }
        }
    }
}
