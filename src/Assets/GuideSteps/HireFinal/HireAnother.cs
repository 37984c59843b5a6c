/*
 * Guide step that pauses combat, covers the dialog canvas with a blocker and shows a character
 * message, then advances once the blocker has been clicked.
 */
using UnityEngine;
using IdleEngine.Utils;

namespace GuideSteps.HireFinal
{
	public class HireAnother : HireFinalStep
	{
		public HireAnother()
		{
		}

		public override bool Construct ()
		{
			// The step declines to start while any dialog is showing or queued, so the message
			// does not open over another dialog.
			if (SceneSingleton<DialogManager>.instance.IsAnyDialogShowingOrQueued())
			{
				return false;
			}
			// This step's Teardown leaves these three flags set. In this guide, TapHire's Teardown
			// is the place that sets them back to false.
			Singleton<IdleEngine.Modules.CombatManager>.instance.TeammatesPaused = Singleton<IdleEngine.Modules.CombatManager>.instance.OpponentPaused = Singleton<IdleEngine.Modules.CombatManager>.instance.CombatPaused = true;
			var canvas = Singleton<GameController>.instance.dialogCanvas;
			Singleton<GuideManager>.instance.AddBlocker(canvas.gameObject);
			var characterDialog = Singleton<GuideManager>.instance.AddCharacterDialog(true, canvas.gameObject, new Vector3(0, 0, 0));
			characterDialog.HeaderText.GetComponent<I2.Loc.Localize>().SetTerm("Guide/Tutorial/Header/JohnCena");
			characterDialog.TypewriterMessageTerm("Guide/HireFinal/Message/HireAnother");
			ValidateCurrentStep();
			return true;
		}

		public override bool Teardown ()
		{
			Singleton<GuideManager>.instance.RemoveBlocker();
			Singleton<GuideManager>.instance.RemoveCharacterDialog();
			return true;
		}

		public override bool Validate ()
		{
			if (Singleton<GuideManager>.instance.Blocker.HasBeenClicked)
			{
				ShowNextStep();
				return true;
			}
			return false;
		}
	}
}
