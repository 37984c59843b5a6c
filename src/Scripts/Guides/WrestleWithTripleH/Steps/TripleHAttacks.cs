/*
 * Plays the opponent's attack animation and then restores its health. Construct pauses combat,
 * triggers OpponentAnimation.OnAttack and starts a coroutine on GuideManager. The coroutine waits
 * 0.6 s, zeroes the opponent's sustained damage, refreshes the HP display, waits another 0.6 s and
 * validates. Validate always advances.
 */
using IdleEngine.Guides;
using IdleEngine.Modules;
using System.Collections;
using UnityEngine;

namespace GuideSteps.Tutorial
{
	public class TripleHAttacks : TutorialStep
	{
		#region GuideStep

		public override bool Construct()
		{
			SetTutorialVisibility(TutorialElement.Hp);
			SetTabsEnabled(Tab.None);

			// Find the OpponentAnimation component
			OpponentAnimation opponentAnimation = (OpponentAnimation)Singleton<GuideManager>.instance.ComponentForKey("OpponentAnimation");
			if (opponentAnimation != null)
			{
				// Pause teammates
				CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = true;

				opponentAnimation.OnAttack(null, null); // Have the opponent fall over
				Singleton<GuideManager>.instance.StartCoroutine(DelayedHeal());
				return true;
			}

			// When OpponentAnimation is not registered, the method returns false and changes
			// nothing.
			return false;
		}

		public override bool Teardown()
		{
			return true;
		}

		public override bool Validate()
		{
			// Move to the next step right away
			ShowNextStep();
			return true;
		}

		private IEnumerator DelayedHeal()
		{
			yield return new WaitForSeconds(0.6f);
			// Zeroing SustainedDamage undoes whatever damage the tap-to-attack stage dealt.
			OpponentManager.instance.CurrentOpponent.SustainedDamage = 0d; // Instant heal

			// Refresh the OpponentHP component
			OpponentHP opponentHP = (OpponentHP)Singleton<GuideManager>.instance.ComponentForKey("OpponentHP");
			if (opponentHP != null)
			{
				// The HP display is refreshed only if it is registered. The damage reset above
				// happens either way.
				opponentHP.Refresh(0d, false);
			}

			// The second 0.6 s wait means the step ends 1.2 s after Construct.
			yield return new WaitForSeconds(0.6f);
			ValidateCurrentStep();
		}

		#endregion GuideStep
	}
}
