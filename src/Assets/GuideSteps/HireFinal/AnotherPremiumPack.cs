/*
 * Guide step that points the player at the fourth bottom-menu button and advances once that
 * button's panel is open. Construct places a spotlight, a tap arrow and a character message on the
 * dialog canvas, then validates at once, so a panel that is already open moves the guide on
 * straight away. Teardown removes the spotlight, arrow and message.
 */
using UnityEngine;
using IdleEngine.Utils;
using IdleEngine.Modules;

namespace GuideSteps.HireFinal
{
	public class AnotherPremiumPack : HireFinalStep
	{
		public AnotherPremiumPack()
		{
		}

		public override bool Construct ()
		{
			var canvas = Singleton<GameController>.instance.dialogCanvas;

			// The fixed index relies on the order of the bottom menu's buttons, and Validate
			// repeats the same lookup instead of keeping a reference.
			var cardPackTab = SceneSingleton<BottomMenu>.instance.GetComponentsInChildren<BottomMenuButton>()[3];

			Singleton<GuideManager>.instance.AddSpotlight(canvas.gameObject, cardPackTab.gameObject, null);

			Singleton<GuideManager>.instance.AddTapArrow(canvas.gameObject, cardPackTab.gameObject, new Vector3(0, 30, 0));

			var characterDialog = Singleton<GuideManager>.instance.AddCharacterDialog(true, canvas.gameObject, new Vector3(0, 0, 0));
			characterDialog.HeaderText.GetComponent<I2.Loc.Localize>().SetTerm("Guide/Tutorial/Header/JohnCena");
			characterDialog.TypewriterMessageTerm("Guide/HireFinal/Message/AnotherPremiumPack");
			// The continue prompt is hidden because tapping the highlighted button, not the
			// message, ends this step.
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
			var cardPackTab = SceneSingleton<BottomMenu>.instance.GetComponentsInChildren<BottomMenuButton>()[3];
			if (cardPackTab.IsPanelActive())
			{
				ShowNextStep();
				return true;
			}
			return false;
		}
	}
}
