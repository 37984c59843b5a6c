/*
 * Base class for the teammate-knockout guide's steps. It gives them short calls that move the
 * TeammateKnockoutGuide singleton forward, back or into validation, and that read or drop
 * components registered in GuideManager. The UI helpers take a flag mask and apply it by index.
 * Bit i enables canvas group i of the HUD list, or bottom-menu button i, and clears everything
 * else.
 */
using System;
using System.Collections.Generic;
using IdleEngine.Guides;
using UnityEngine.UI;
using UnityEngine;

namespace GuideSteps.TeammateKnockout
{
	public class TeammateKnockoutGuideStep : GuideStep
	{
		protected const string TUTORIAL_SECONDS_CLICKING = "tutorial_seconds_clicking";
		protected const string TUTORIAL_SECONDS_NOT_CLICKING = "tutorial_seconds_not_clicking";

		#region Guide flow

		protected void ValidateCurrentStep()
		{
			Singleton<TeammateKnockoutGuide>.instance.ValidateCurrentStep();
		}

		protected void ShowPreviousStep(int offset = -1)
		{
			Singleton<TeammateKnockoutGuide>.instance.ShowPreviousStep(offset);
		}

		/// <summary>
		/// The offset goes to TeammateKnockoutGuide unchanged, so ShowNextStep(2) passes 2 instead
		/// of the default 1.
		/// </summary>
		protected void ShowNextStep(int offset = 1)
		{
			Singleton<TeammateKnockoutGuide>.instance.ShowNextStep(offset);
		}

		#endregion Guide flow

		#region GuideManager helpers

		protected object ComponentForKey(string key)
		{
			return Singleton<GuideManager>.instance.ComponentForKey(key);
		}

		protected void RemoveComponentForKey(string key)
		{
			Singleton<GuideManager>.instance.RemoveComponentForKey(key);
		}

		#endregion GuideManager helpers

		#region UI helpers

		/// <summary>
		/// HUD element flags. Bit position equals the index into hideableTutorialUIElements, and
		/// All sets every bit.
		/// </summary>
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

		protected void SetTutorialVisibility(TutorialElement enabledElements)
		{
			// Hide/show the objects
			List<CanvasGroup> tutorialUIElements = Singleton<GameController>.instance.hideableTutorialUIElements;
			for (int i = 0; i < tutorialUIElements.Count; i++)
			{
				// A list entry whose bit is clear is made transparent and non-interactive. For
				// example, with TeammateCard1 (bit 5) only entry 5 stays visible.
				bool enabled = ((enabledElements & (TutorialElement)(1 << i)) != 0);
				CanvasGroup canvasGroup = tutorialUIElements[i];
				canvasGroup.alpha = enabled ? 1 : 0;
				canvasGroup.interactable = enabled;
			}
		}

		/// <summary>
		/// Bottom-menu tab flags. Each bit position must match the button's index among the menu's
		/// Button children.
		/// </summary>
		[Flags]
		public enum Tab
		{
			None = 0,
			Player = 1 << 0,
			Teammates = 1 << 1,
			Events = 1 << 2,
			Shop = 1 << 3,
			All = ~0,
		}

		protected void SetTabsEnabled(Tab enabledTabs)
		{
			Button[] buttons = SceneSingleton<BottomMenu>.instance.GetComponentsInChildren<Button>();
			for (int i = 0; i < buttons.Length; i++)
			{
				// With Tab.All every bit is set, so every button found becomes interactive,
				// whatever the button count.
				bool enabled = ((enabledTabs & (Tab)(1 << i)) != 0);
				buttons[i].interactable = enabled;
			}
		}

		#endregion UI helpers
	}
}
