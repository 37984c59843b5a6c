/*
 * Guide step that spotlights the second bottom-menu button, points a tap arrow at it and shows a
 * character message with its continue prompt hidden. It advances once that button's panel is
 * active. Because Construct validates at once, a panel that is already open skips the step.
 */
using UnityEngine;
using IdleEngine.Utils;
using IdleEngine.Modules;

namespace GuideSteps.HireFinal
{
	public class MuchStronger : HireFinalStep
	{
		public MuchStronger()
		{
		}

		public override bool Construct ()
		{
			var canvas = Singleton<GameController>.instance.dialogCanvas;

			// Index 1 depends on the bottom menu's child order. Validate looks the button up again
			// the same way rather than storing it.
			var teamTab = SceneSingleton<BottomMenu>.instance.GetComponentsInChildren<BottomMenuButton>()[1];

			Singleton<GuideManager>.instance.AddSpotlight(canvas.gameObject, teamTab.gameObject, null);

			Singleton<GuideManager>.instance.AddTapArrow(canvas.gameObject, teamTab.gameObject, new Vector3(0, 30, 0));

			var characterDialog = Singleton<GuideManager>.instance.AddCharacterDialog(true, canvas.gameObject, new Vector3(0, 0, 0));
			characterDialog.HeaderText.GetComponent<I2.Loc.Localize>().SetTerm("Guide/Tutorial/Header/JohnCena");
			characterDialog.TypewriterMessageTerm("Guide/HireFinal/Message/MuchStronger");
			characterDialog.ContinueText.enabled = false;
			ValidateCurrentStep();
			return true;
		}

		public override bool Teardown ()
		{
			Singleton<GuideManager>.instance.RemoveSpotlight();
			Singleton<GuideManager>.instance.RemoveTapArrow();
			Singleton<GuideManager>.instance.RemoveCharacterDialog();
			return true;
		}

		public override bool Validate ()
		{
			var teamTab = SceneSingleton<BottomMenu>.instance.GetComponentsInChildren<BottomMenuButton>()[1];
			if (teamTab.IsPanelActive())
			{
				ShowNextStep(1);
				return true;
			}

			return false;
		}
	}
}
