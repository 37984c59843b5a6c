/*
 * Hires the teammate with CENA_ID and moves on after a short wait. Construct hides everything but
 * HP, disables tabs, pauses combat and hires the teammate. Then it starts a coroutine on
 * GuideManager that validates 0.6 s later. Validate advances unconditionally, so the wait is the
 * step's only gate.
 */
using System.Collections;
using IdleEngine.Guides;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;

namespace GuideSteps.Tutorial
{
	public class CenaArrives : TutorialStep
	{
		/// <summary>
		/// CenaAddresses also uses this identifier to hire the same teammate.
		/// </summary>
		public const string CENA_ID = "john_cena";

		#region GuideStep

		public override bool Construct()
		{
			SetTutorialVisibility(TutorialElement.Hp);
			SetTabsEnabled(Tab.None);

			Teammate teammate = TeammateManager.instance.TeammateForIdentifier(CENA_ID);
			if (teammate != null)
			{
				// Pause teammates
				CombatManager.instance.TeammatesPaused = CombatManager.instance.OpponentPaused = true;

				// Equip and spawn Cena
				CombatManager.instance.HireTeammate(teammate, 0, true, false);

				Singleton<GuideManager>.instance.StartCoroutine(DelayedValidation());
				return true;
			}

			// When the identifier is not found, false is returned without hiring or pausing.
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

		private IEnumerator DelayedValidation()
		{
			// The coroutine runs on GuideManager, which supplies StartCoroutine. After 0.6 s it
			// validates, and Validate then always advances.
			yield return new WaitForSeconds(0.6f);
			ValidateCurrentStep();
		}

		#endregion GuideStep
	}
}
