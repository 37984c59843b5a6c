/*
 * Base class for the Jeritron guide steps, bound to the JeritronGuide singleton. Navigation calls
 * go to that guide, and component lookups go to GuideManager. Two helpers map flag masks onto HUD
 * canvas groups and bottom-menu buttons by bit position.
 */
using UnityEngine;
using IdleEngine.Guides;
using IdleEngine.Modules;
using IdleEngine.Models;
using IdleEngine.Utils;
using IdleEngine.Widgets;
using UnityEngine.UI;

namespace GuideSteps.Jeritron
{
	public class JeritronGuideStep : GuideStep
	{
		protected const string TUTORIAL_SECONDS_CLICKING = "tutorial_seconds_clicking";
		protected const string TUTORIAL_SECONDS_NOT_CLICKING = "tutorial_seconds_not_clicking";

		public JeritronGuideStep()
		{
		}

		protected void ValidateCurrentStep ()
		{
			Singleton<JeritronGuide>.instance.ValidateCurrentStep();
		}

		protected void ShowPreviousStep(int offset = -1)
		{
			Singleton<JeritronGuide>.instance.ShowPreviousStep(offset);
		}

		protected void ShowNextStep(int offset = 1)
		{
			Singleton<JeritronGuide>.instance.ShowNextStep(offset);
		}

		protected object ComponentForKey(string key) 
		{
			return Singleton<GuideManager>.instance.ComponentForKey(key);
		}

		protected void RemoveComponentForKey(string key) 
		{
			Singleton<GuideManager>.instance.RemoveComponentForKey(key);
		}

		/// <summary>
		/// Element i of hideableTutorialUIElements follows bit i of the mask. For example, Stage |
		/// Match (binary 1010) keeps items 1 and 3 visible and interactable, and sets the rest to
		/// alpha 0 and non-interactable.
		/// </summary>
		protected void SetTutorialVisibility(TutorialElement enabledElements)
		{
			var items = Singleton<GameController>.instance.hideableTutorialUIElements;
			for (int enabledElementIndex = 0; enabledElementIndex < items.Count; enabledElementIndex ++)
			{
				bool enableElement = (enabledElements & (TutorialElement) (1<<enabledElementIndex)) != 0;
				CanvasGroup item = items[enabledElementIndex];
				item.alpha = enableElement ? 1 : 0;
				item.interactable = enableElement;
			}
		}

		/// <summary>
		/// Button i under the bottom menu follows bit i. For example, Player | Events (binary 101)
		/// enables only buttons 0 and 2, and None disables every button.
		/// </summary>
		protected void SetTabsEnabled(Tab enabledTabs)
		{
			Button[] buttons = SceneSingleton<BottomMenu>.instance.GetComponentsInChildren<Button>();
			for (int button = 0; button < buttons.Length; button ++)
			{
				Button b = buttons[button];
				bool enableButton = (enabledTabs & ((Tab) (1 << button))) != 0;
				b.interactable = enableButton;
			}
		}

		[System.Flags]
		public enum Tab
		{
			None = 0,
			Player = 1<<0,
			Teammates = 1<<1,
			Events = 1<<2,
			Shop = 1<<3,
			All = -1
		}

		[System.Flags]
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
			/// <summary>
			/// -1 sets every bit, so All turns on every element in the list.
			/// </summary>
			All = -1
		}
	}
}
