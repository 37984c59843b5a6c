/*
 * Runs the guide step that introduces the Jeritron feature by pointing the player at its HUD icon.
 * Construct declines, returning false with nothing changed, while a dialog is shown or queued, the
 * reveal card dialog is visible, or a circuit-completed animation is showing or prepared. It also
 * declines while a boss is the opponent, combat is already paused, or the icon is not registered.
 * Otherwise it pauses combat, adds a spotlight, a scaled arrow and a typed character message, then
 * validates. The step completes once the Jeritron dialog is showing, and Teardown removes every
 * overlay and unpauses combat.
 */
using UnityEngine;
using IdleEngine.Modules;
using IdleEngine.Widgets;
using IdleEngine.Managers;
using IdleEngine.Utils;
using I2.Loc;
using UnityEngine.UI;

namespace GuideSteps.Jeritron
{
	public class IntroJeritron : JeritronGuideStep
	{
		public IntroJeritron()
		{
		}

		public override bool Construct ()
		{
			if (SceneSingleton<DialogManager>.instance.IsAnyDialogShowingOrQueued())
			{
				return false;
			}
			if (Singleton<GameController>.instance.revealCardDialog.GetComponent<GenericDialog>().IsVisible())
			{
				return false;
			}

			if (Singleton<GameController>.instance.CircuitCompletedAnimationShowing || Singleton<GameController>.instance.CircuitCompletedAnimationPreppedToShow)
			{
				return false;
			}

			if (Singleton<IdleEngine.Modules.OpponentManager>.instance.CurrentOpponent.IsBoss)
			{
				return false;
			}

			// Teardown clears the pause flags unconditionally, so starting while combat is already
			// paused would let this step end a pause it did not set.
			if (Singleton<IdleEngine.Modules.CombatManager>.instance.CombatPaused)
			{
				return false;
			}

			var canvas = Singleton<GameController>.instance.hudCanvas;

			var jeritronIcon = (JeritronIcon)Singleton<GuideManager>.instance.ComponentForKey("JeritronIcon");
			if (jeritronIcon == null)
			{
				return false;
			}

			// Emulate the tutorial pause
			Singleton<IdleEngine.Modules.CombatManager>.instance.TeammatesPaused = Singleton<IdleEngine.Modules.CombatManager>.instance.OpponentPaused = Singleton<IdleEngine.Modules.CombatManager>.instance.CombatPaused = true;

			var button = jeritronIcon.gameObject.GetComponentInChildren<Button>();
			Singleton<GuideManager>.instance.AddSpotlight(canvas.gameObject, button.gameObject, null);
			var tapArrow = Singleton<GuideManager>.instance.AddTapArrow(canvas.gameObject, jeritronIcon.gameObject, new Vector3(0,-30,0));
			// The negative y scale flips the arrow vertically and shrinks it to 85 percent.
			// Teardown must undo this on the shared arrow.
			tapArrow.transform.localScale = new Vector3(0.85f, -0.85f, 0.85f);

			var characterDialog = Singleton<GuideManager>.instance.AddCharacterDialog(true, canvas.gameObject, new Vector3(0, 0, 0));
			// The header and message are set as localization terms and resolved by the I2 Localize
			// component, not as literal text.
			characterDialog.HeaderText.GetComponent<I2.Loc.Localize>().SetTerm("Guide/Tutorial/Header/JohnCena");
			characterDialog.TypewriterMessageTerm("Guide/Jeritron/Message/IntroJeritron");
			ValidateCurrentStep();
			return true;
		}

		public override bool Teardown ()
		{
			Singleton<GuideManager>.instance.RemoveSpotlight();
			Singleton<GuideManager>.instance.RemoveCharacterDialog();
			// The arrow's scale is restored before removal, and only when GuideManager still holds
			// one, so the flip from Construct does not persist on it.
			if (Singleton<GuideManager>.instance.Arrow != null) 
			{
				Singleton<GuideManager>.instance.Arrow.transform.localScale = Vector3.one;
			}
			Singleton<GuideManager>.instance.RemoveTapArrow();
			Singleton<IdleEngine.Modules.CombatManager>.instance.TeammatesPaused = Singleton<IdleEngine.Modules.CombatManager>.instance.OpponentPaused = Singleton<IdleEngine.Modules.CombatManager>.instance.CombatPaused = false;
			return true;
		}

		public override bool Validate ()
		{
			var jeritronDialog = Singleton<GameController>.instance.jeritronDialog;
			// The step counts as done once the dialog is on screen; it does not wait for it to
			// close.
			if (jeritronDialog.isShowing)
			{
				ShowNextStep();
				return true;
			}
			return false;
		}
	}
}
