/*
 * Tutorial step that restores the full UI, shows the notification prompt dialog and activates the
 * circuits and challenges buttons, advancing once that dialog is no longer showing. Construct
 * still hires the cesaro teammate if the team is empty; Teardown does nothing.
 */
using UnityEngine;
using IdleEngine;
using IdleEngine.Models;
using IdleEngine.Guides;
using IdleEngine.Modules;
using System.Linq;
using I2.Loc;
using UnityEngine.UI;

namespace GuideSteps.Tutorial
{
	public class PromptNotifs : TutorialStep
	{
		public PromptNotifs ()
		{
			
		}

		public override bool Construct ()
		{
			// All sets every bit, so every hideable element and every tab is re-enabled.
			SetTutorialVisibility (TutorialElement.All);
			SetTabsEnabled (Tab.All);

			// Hire Cesaro
			if (CombatManager.instance.GetTeammates().Count == 0) {
				Teammate teammate = TeammateManager.instance.TeammateForIdentifier("cesaro");
				if (teammate != null) {
					CombatManager.instance.HireTeammate (teammate);
				}
			}

			GameController.instance.notifPromptDialog.LoadAndShow ();
			GameController.instance.circuitsButton.SetActive(true);
			GameController.instance.challengesButton.SetActive(true);

			ValidateCurrentStep ();
			return true;
		}

		public override bool Teardown()
		{
			return true;
		}

		public override bool Validate()
		{
			// The dialog closing by any means counts as done.
			if (!GameController.instance.notifPromptDialog.isShowing) {
				ShowNextStep ();
				return true;
			}
			
			return false;
		}
	}
}
