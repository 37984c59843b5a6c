/*
 * Base class for the final circuits tutorial steps. Navigation helpers call the CircuitsFinalGuide
 * singleton, and component lookups call GuideManager. The two mask helpers walk a list by index
 * and map index i to flag bit i, so flag order and list order must agree.
 */
using IdleEngine;
using IdleEngine.Guides;
using IdleEngine.Modules;
using UnityEngine;

namespace GuideSteps.CircuitsFinal {
	public class CircuitsFinalGuideStep : GuideStep {
		protected const string TUTORIAL_SECONDS_CLICKING = "tutorial_seconds_clicking";
		protected const string TUTORIAL_SECONDS_NOT_CLICKING = "tutorial_seconds_not_clicking";

		
		protected void ValidateCurrentStep() {
			CircuitsFinalGuide.instance.ValidateCurrentStep();
		}

		protected void ShowPreviousStep(int offset = -1) {
			CircuitsFinalGuide.instance.ShowPreviousStep( offset );
		}

		protected void ShowNextStep(int offset = 1) {
			CircuitsFinalGuide.instance.ShowNextStep( offset );
		}

		protected object ComponentForKey(string key) {
			return GuideManager.instance.ComponentForKey(key);
		}

		protected void RemoveComponentForKey(string key) {
			GuideManager.instance.RemoveComponentForKey(key);
		}
		protected void SetTutorialVisibility(TutorialElement enabledElements)
		{
			var elements = GameController.instance.hideableTutorialUIElements;

			for (int i = 0; i < elements.Count; i++)
			{
				// For example, Stage | Match (0b1010) shows entries 1 and 3 at alpha 1 and makes
				// entries 0 and 2 transparent and non-interactable.
				bool isEnabled = (enabledElements & (TutorialElement)(1 << i)) != 0;

				CanvasGroup cg = elements[i];
				// Only alpha and interactable change, so hidden entries still take up space.
				cg.alpha = isEnabled ? 1 : 0;
				cg.interactable = isEnabled;
			}
		}

		protected void SetTabsEnabled(Tab enabledTabs) {
			var buttonArray = SceneSingleton<BottomMenu>.instance.GetComponentsInChildren<UnityEngine.UI.Button>();
			for (int i = 0; i < buttonArray.Length; i++) {
				// Buttons are taken in the order GetComponentsInChildren returns them; Teammates
				// alone enables only the second button.
				bool isEnabled = (enabledTabs & (Tab)(1 << i)) != 0;
				buttonArray[i].interactable = isEnabled;
			}
		}

		[System.Flags]
		public enum Tab {
			None = 0,
			Player = 1 << 0,
			Teammates = 1 << 1,
			Events = 1 << 2,
			Shop = 1 << 3,
			/// <summary>
			/// ~None sets every bit, so All also covers buttons beyond the four named ones.
			/// </summary>
			All = ~None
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
			/// ~None sets every bit, so All also covers list entries beyond the named ones.
			/// </summary>
			All = ~None,
		}
	}
}
