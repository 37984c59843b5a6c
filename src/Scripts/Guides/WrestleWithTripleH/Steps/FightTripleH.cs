/*
 * Announces the opponent's name as big animated text before the tutorial fight. The name term is
 * looked up from the "triple_h" opponent. Validate waits for the text animation to complete, and
 * Teardown removes the text.
 */
using IdleEngine.Guides;
using IdleEngine.Modules;

namespace GuideSteps.Tutorial
{
	public class FightTripleH : TutorialStep
	{
		#region GuideStep

		public override bool Construct()
		{
			SetTutorialVisibility(TutorialElement.Hp);
			SetTabsEnabled(Tab.None);

			// Pause teammates
			CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = true;

			// Show big text
			string opponentNameTerm = OpponentManager.instance.OpponentsById["triple_h"].GetNameTerm();
			// The text is drawn in the main-event style in colour #ffd200, with no end animation
			// after the intro.
			Singleton<GuideManager>.instance.AddBigTextLocalized(opponentNameTerm, "#ffd200", EpicElement.EndAnimation.None, 0, BigTextManager.EpicStyle.MainEvent);

			ValidateCurrentStep();
			return true;
		}

		public override bool Teardown()
		{
			Singleton<GuideManager>.instance.RemoveBigText();
			return true;
		}

		public override bool Validate()
		{
			// Wait until the animation is complete
			if (Singleton<GuideManager>.instance.BigText.hasAnimationCompleted)
			{
				ShowNextStep();
				return true;
			}

			return false;
		}

		#endregion GuideStep
	}
}
