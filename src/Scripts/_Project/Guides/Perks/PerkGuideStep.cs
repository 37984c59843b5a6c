/*
 * Base class for the perk guide steps. Its helpers forward step navigation to the PerkGuide
 * singleton and key lookups to GuideManager. Two flag enums map each bit to a UI position by
 * index: SetTutorialVisibility shows or hides GameController's hideable tutorial groups, and
 * SetTabsEnabled sets which bottom-menu buttons can be pressed.
 */
using I2.Loc;
using IdleEngine.Guides;
using UnityEngine;
using UnityEngine.UI;

namespace GuideSteps.Perks
{
	public class PerkGuideStep : GuideStep
	{
		[System.Flags] public enum Tab
		{
			None      = 0,
			Player    = 1 << 0,
			Teammates = 1 << 1,
			Events    = 1 << 2,
			Shop      = 1 << 3,
			/// <summary>
			/// -1 has every bit set, so every index tests as enabled.
			/// </summary>
			All       = -1
		}

		[System.Flags] public enum TutorialElement
		{
			None           = 0,
			Hp             = 1 << 0,
			Stage          = 1 << 1,
			Cash           = 1 << 2,
			Match          = 1 << 3,
			PlayerCard     = 1 << 4,
			TeammateCard1  = 1 << 5,
			TeammateCard2  = 1 << 6,
			TeammateCard3  = 1 << 7,
			TeammateCard4  = 1 << 8,
			CornerButtons  = 1 << 9,
			BossTimer      = 1 << 10,
			Ticker         = 1 << 11,
			PlayerSigMove  = 1 << 12,
			Teammate1SigMove = 1 << 13,
			All            = -1
		}

		protected void ValidateCurrentStep()
		{
			PerkGuide.instance.ValidateCurrentStep();
		}

		protected void ShowPreviousStep( int offset = -1 )
		{
			PerkGuide.instance.ShowPreviousStep( offset );
		}

		protected void ShowNextStep( int offset = 1 )
		{
			PerkGuide.instance.ShowNextStep( offset );
		}

		protected object ComponentForKey( string key )
		{
			return GuideManager.instance.ComponentForKey( key );
		}

		protected void RemoveComponentForKey( string key )
		{
			GuideManager.instance.RemoveComponentForKey( key );
		}


		protected void SetTutorialVisibility( TutorialElement enabledElements )
		{
			var hideableElements = GameController.instance.hideableTutorialUIElements;
			for( int i = 0; i < hideableElements.Count; ++i )
			{
				// Bit i of the mask controls group i. Cash (1 << 2) makes group 2 fully visible
				// and interactable, and each unset bit gives alpha 0 and no interaction.
				bool shouldEnable = ( enabledElements & (TutorialElement)( 1 << i ) ) != 0;
				var group = hideableElements[i];
				group.alpha        = shouldEnable ? 1 : 0;
				group.interactable = shouldEnable;
			}
		}

		protected void SetTabsEnabled( Tab enabledTabs )
		{
			Button[] tabButtons = SceneSingleton<BottomMenu>.instance.GetComponentsInChildren<Button>();
			for( int i = 0; i < tabButtons.Length; ++i )
			{
				// The order from GetComponentsInChildren decides the mapping. Teammates (1 << 1)
				// enables the second button found.
				bool shouldEnable = ( enabledTabs & (Tab)( 1 << i ) ) != 0;
				tabButtons[i].interactable = shouldEnable;
			}
		}

	}
}
