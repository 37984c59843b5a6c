/*
 * Base class for tutorial steps, with helpers that forward navigation and component lookup to the
 * GuideManager singleton and toggle UI by bit flags. SetTutorialVisibility and SetTabsEnabled walk
 * a UI list by index and test bit x of the given flags for entry x. The enum bit order therefore
 * has to match the order of GameController.hideableTutorialUIElements and of the Button children
 * of BottomMenu. SetCornerButtonsEnabled reaches one hideable entry directly through an index
 * derived from its enum bit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using IdleEngine;
using IdleEngine.Models;
using IdleEngine.Guides;
using IdleEngine.Modules;
using I2.Loc;
using UnityEngine.UI;

namespace GuideSteps.Tutorial
{
	public class TutorialStep : GuideStep
	{
		// UI Toggles
		[Flags]
		public enum TutorialElement
		{
			/// <summary>
			/// Bit x controls entry x of hideableTutorialUIElements, so inserting or reordering a
			/// member shifts every element after it.
			/// </summary>
			None					= 0,
			Hp						= 1 << 0,
			Stage					= 1 << 1,
			Cash					= 1 << 2,
			Match					= 1 << 3,
			PlayerCard				= 1 << 4,
			TeammateCard1			= 1 << 5,
			TeammateCard2			= 1 << 6,
			TeammateCard3			= 1 << 7,
			TeammateCard4			= 1 << 8,
			CornerButtons			= 1 << 9,
			BossTimer				= 1 << 10,
			Ticker					= 1 << 11,
			PlayerSigMove			= 1 << 12,
			Teammate1SigMove		= 1 << 13,
			CornerButtonBackground	= 1 << 14,
			All						= ~0,
		}

		[Flags]
		public enum Tab
		{
			/// <summary>
			/// Bit x controls the x-th Button found under BottomMenu, in GetComponentsInChildren
			/// order.
			/// </summary>
			None	= 0,
			Player	= 1 << 0,
			Teammates	= 1 << 1,
			Events	= 1 << 2,
			Shop	= 1 << 3,
			All		= ~0,
		}

		/// <summary>
		/// Dark grey tint that replaces the white tint on disabled corner-button images.
		/// </summary>
		private static readonly Color DISABLED_BUTTON_COLOR = new Color(0.25f, 0.25f, 0.25f, 1f);
		/// <summary>
		/// Converts the corner-button flag back to its list index: log2(1 &lt;&lt; 9) = 9, so entry
		/// 9 of the hideable list is treated as the corner buttons.
		/// </summary>
		private static readonly int CORNER_BUTTON_INDEX = Mathf.RoundToInt(Mathf.Log(Convert.ToInt32(TutorialElement.CornerButtons), 2));

		protected const string TUTORIAL_SECONDS_CLICKING = "tutorial_seconds_clicking";
		protected const string TUTORIAL_SECONDS_NOT_CLICKING = "tutorial_seconds_not_clicking";

		public TutorialStep ()
		{
			
		}

		protected void ValidateCurrentStep ()
		{
			GuideManager.instance.ValidateCurrentStep ();
		}

		protected void ShowPreviousStep (int offset = -1)
		{
			GuideManager.instance.ShowPreviousStep(offset);
		}

		protected void ShowNextStep (int offset = 1)
		{
			GuideManager.instance.ShowNextStep(offset);
		}

		protected object ComponentForKey (string key)
		{
			return GuideManager.instance.ComponentForKey (key);
		}

		protected void RemoveComponentForKey (string key)
		{
			GuideManager.instance.RemoveComponentForKey(key);
		}

		protected void SetTutorialVisibility (TutorialElement enabledElements)
		{
			// Toggle off everything else
			List<CanvasGroup> hLists = GameController.instance.hideableTutorialUIElements;
			for (int x = 0; x < hLists.Count; x++) {
				// List entries are tested against the mask by position. For example, a mask
				// containing Hp and Cash (bits 0 and 2) shows entries 0 and 2 and hides entry 1.
				bool enabled = (enabledElements & (TutorialElement)(1 << x)) != 0;
				CanvasGroup l = hLists [x];
				// Alpha 0 hides the group without deactivating its GameObject.
				l.alpha = enabled ? 1 : 0;
				l.interactable = enabled;
				// don't change the blocker raycast yet
			}
		}

		protected void SetTabsEnabled (Tab enabledTabs)
		{
			// Toggle off everything else
			Button[] tabs = SceneSingleton<BottomMenu>.instance.GetComponentsInChildren<Button>();
			for (int x = 0; x < tabs.Length; x++) {
				// With Tab.None every button becomes non-interactable; with Tab.All every button
				// stays interactable.
				bool enabled = (enabledTabs & (Tab)(1 << x)) != 0;
				tabs[x].interactable = enabled;
			}
		}

		protected void SetCornerButtonsEnabled (bool enabled)
		{
			CanvasGroup cornerButtons = GameController.instance.hideableTutorialUIElements [CORNER_BUTTON_INDEX];
			cornerButtons.interactable = enabled;
			// GetComponentsInChildren also returns an Image on the group's own object, so the
			// group's background is tinted too.
			Image[] images = cornerButtons.GetComponentsInChildren<Image> ();
			for (int x = 0; x < images.Length; x++) {
				images [x].color = enabled ? Color.white : DISABLED_BUTTON_COLOR;
			}
		}
	}
}
