/*
 * Teaches tapping by showing repeating "tap to attack" text and two animated fingers, with
 * teammates and opponent paused. Validate advances once the current opponent has taken more than a
 * quarter of its total health in damage.
 */
using IdleEngine.Guides;
using IdleEngine.Modules;

namespace GuideSteps.Tutorial
{
	public class TapToAttack : TutorialStep
	{
		#region GuideStep

		public override bool Construct()
		{
			SetTutorialVisibility(TutorialElement.Hp);
			SetTabsEnabled(Tab.None);

			// Pause teammates
			CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = true;

			// Show big text
			var dialogCanvas = Singleton<GameController>.instance.dialogCanvas;
			// ScaleRepeatedly keeps the text pulsing until Teardown removes it.
			Singleton<GuideManager>.instance.AddBigTextLocalized("Guide/Tutorial/Message/TapToAttack", "#ffd200", EpicElement.EndAnimation.ScaleRepeatedly, 0, BigTextManager.EpicStyle.Default);

			var fingers = Singleton<GuideManager>.instance.AddFingers(dialogCanvas.gameObject);
			// The two fingers mirror each other at x = -100 and x = 100, y = 220. The second is
			// flipped by a negative x scale.
			fingers[0].transform.localPosition = new UnityEngine.Vector3(-100f, 220f, 0f);
			// A progress of 0.2 starts the second finger partway through its animation, so the two
			// fingers do not move in step.
			fingers[1].animationProgress = 0.2f; // Start out of sync
			fingers[1].transform.localScale = new UnityEngine.Vector3(-1f, 1f, 1f);
			fingers[1].transform.localPosition = new UnityEngine.Vector3(100f, 220f, 0f);

			ValidateCurrentStep();
			return true;
		}

		public override bool Teardown()
		{
			Singleton<GuideManager>.instance.RemoveBigText();
			Singleton<GuideManager>.instance.RemoveFingers();
			return true;
		}

		public override bool Validate()
		{
			// Wait for the current opponent to be damaged a quarter of his HP
			if (OpponentManager.instance.CurrentOpponent.SustainedDamage > OpponentManager.instance.CurrentOpponent.TotalHealth / 4d)
			{
				ShowNextStep();
				return true;
			}

			return false;
		}

		#endregion GuideStep
	}
}
