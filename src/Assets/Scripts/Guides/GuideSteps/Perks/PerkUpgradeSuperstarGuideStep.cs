/*
 * Base class for the steps of the superstar perk-upgrade guide. It forwards step navigation
 * (validate, previous, next) to the PerkGuideUpgradeSuperstar singleton and keyed component
 * lookups to the GuideManager singleton, so a derived step never calls either directly. It also
 * offers two mask helpers that switch whole groups of UI on or off. Each helper maps bit i of a
 * flags value to the i-th element of a scene collection.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using IdleEngine;
using IdleEngine.Helpers;
using IdleEngine.Models;
using IdleEngine.Modules;
using IdleEngine.Guides;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace GuideSteps.Perks
{
    public class PerkUpgradeSuperstarGuideStep : GuideStep
    {

        #region protected functions

		protected void ValidateCurrentStep()
		{
			Singleton<PerkGuideUpgradeSuperstar>.instance.ValidateCurrentStep();
		}

		protected void ShowPreviousStep(int offset = -1)
		{
			Singleton<PerkGuideUpgradeSuperstar>.instance.ShowPreviousStep(offset);
		}

		protected void ShowNextStep(int offset = 1)
		{
			Singleton<PerkGuideUpgradeSuperstar>.instance.ShowNextStep(offset);
		}

		protected object ComponentForKey(string key)
		{
			return Singleton<GuideManager>.instance.ComponentForKey(key);
		}

		protected void RemoveComponentForKey(string key)
		{
			Singleton<GuideManager>.instance.RemoveComponentForKey(key);
		}

        protected void SetTutorialVisibility(TutorialElement enabledElements)
        {
            List<CanvasGroup> hideableTutorialUIElements = Singleton<GameController>.instance.hideableTutorialUIElements;
            for (int i = 0; i < hideableTutorialUIElements.Count; i++)
            {
                // Bit i of the mask governs list entry i, so the list order must match the enum's
                // bit order. For example, Hp | Cash (binary 101) shows entries 0 and 2 and hides
                // entry 1. Hidden entries get alpha 0 and lose interactivity, but their objects
                // stay active.
                bool enabled = (enabledElements & (TutorialElement)(1 << i)) != 0;
                CanvasGroup canvasGroup = hideableTutorialUIElements[i];
                canvasGroup.alpha = enabled ? 1f : 0f;
                canvasGroup.interactable = enabled;
            }
        }

        protected void SetTabsEnabled(Tab enabledTabs)
        {
            Button[] tabs = SceneSingleton<BottomMenu>.instance.GetComponentsInChildren<Button>();
            for (int i = 0; i < tabs.Length; i++)
            {
                // Buttons are matched to bits in child order, so Teammates (bit 1) controls the
                // second Button found under the bottom menu.
                bool enabled = (enabledTabs & (Tab)(1 << i)) != 0;
                tabs[i].interactable = enabled;
            }
        }

		#endregion

        #region public functions

		#endregion

        #region EditModeEnums

	    [Flags]
	    public enum Tab
	    {
	        None = 0,
            Player = 1 << 0,
            Teammates = 1 << 1,
            Events = 1 << 2,
            Shop = 1 << 3,
            
            /// <summary>
            /// All sets every bit, so every index the helpers test reads as enabled.
            /// </summary>
            All = ~0,
	    }

	    [Flags]
	    public enum TutorialElement
	    {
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
            
	        All = ~0,
	    }

	    #endregion
    }
}
