/*
 * Guide step that points the player at the timed event button. If the live events dialog is
 * already open, Construct ends the guide at once. Otherwise it waits until no dialog is showing,
 * the game is past stage 1 match 1, and the button is active. It then pauses teammates and
 * opponent, spotlights the button with an enlarged secondary area, flips a tap arrow and shows a
 * character message. Validate advances when the dialog opens or no current event remains.
 */
using UnityEngine;
using IdleEngine.Modules;
using IdleEngine.Utils;
using IdleEngine.Widgets;
using UnityEngine.UI;

namespace GuideSteps.LiveEvents
{
	public class LiveEventsUnlocked : LiveEventStep
	{
		public LiveEventsUnlocked()
		{
		}

		public override bool Construct()
		{
			if (Singleton<GameController>.instance.liveEventsDialog.gameObject.activeInHierarchy)
			{
				// Silently complete the guide and abort
				ShowNextStep();
				return true;
			}

			// wait for other dialogs to finish first
			if (SceneSingleton<DialogManager>.instance.IsAnyDialogShowing(true))
			{
				return false;
			}

			// Don't pop up the guide step before the tutorial is complete.
			if (Singleton<OpponentManager>.instance.Stage == 1 && Singleton<OpponentManager>.instance.Match == 1)
			{
				return false;
			}

			// The button is looked up under the key TimedCanvasButton, while Validate reads
			// TimedCanvasIcon.
			var button = (Button)Singleton<GuideManager>.instance.ComponentForKey("TimedCanvasButton");
			if (!button.gameObject.activeInHierarchy)
			{
				// no timed event for you (tutorial)
				return false;
			}

			// Pause combat for guide
			Singleton<IdleEngine.Modules.CombatManager>.instance.TeammatesPaused = Singleton<IdleEngine.Modules.CombatManager>.instance.OpponentPaused = true;

			var canvas = Singleton<GameController>.instance.dialogCanvas;

			var spotlight = Singleton<GuideManager>.instance.AddSpotlight(canvas.gameObject, button.gameObject, null);
			// The secondary area is the button's world rectangle grown by 25% around its centre.
			spotlight.SetSecondaryTarget(GetExpandedRect(button.transform as RectTransform, 1.25f));

			var tapArrow = Singleton<GuideManager>.instance.AddTapArrow(canvas.gameObject, button.gameObject, new Vector3(0,-40,0));
			tapArrow.transform.localScale = new Vector3(1, -1, 1);

			var characterDialog = Singleton<GuideManager>.instance.AddCharacterDialog(true, canvas.gameObject, new Vector3(0, -150, 0));
			characterDialog.ContinueText.enabled = false;
			characterDialog.CharacterImage.sprite = characterDialog.possibleSprites[1];
			characterDialog.HeaderText.GetComponent<I2.Loc.Localize>().SetTerm("Guide/Tutorial/Header/JohnCena");
			characterDialog.TypewriterMessageTerm("Guide/LiveEvents/Message/LiveEventsUnlocked");

			ValidateCurrentStep();
			return true;
		}

		/// <summary>
		/// The rectangle is grown from the world corners equally on each side. For a 100 by 40 box
		/// at (0,0) with factor 1.25, the extra is 25 and 10, giving x -12.5, y -5, width 125,
		/// height 50. A factor of 1 returns the plain rectangle, and a factor below 1 shrinks it.
		/// </summary>
		private Rect GetExpandedRect(RectTransform trans, float percentExpansion)
		{
			var corners = new Vector3[4];
			trans.GetWorldCorners(corners);
			var bottomLeft = corners[0];
			var topRight = corners[2];
			var width = topRight.x - bottomLeft.x;
			var height = topRight.y - bottomLeft.y;
			var expandWidth = (percentExpansion - 1) * width;
			var expandHeight = (percentExpansion - 1) * height;
			var ret = new Rect(bottomLeft.x - expandWidth/2, bottomLeft.y - expandHeight/2, width + expandWidth, height + expandHeight);

			return ret;
		}

		public override bool Teardown ()
		{
			Singleton<GuideManager>.instance.RemoveSpotlight();
			// The flipped arrow's scale is reset to one before removal.
			if (Singleton<GuideManager>.instance.Arrow != null) 
			{
				Singleton<GuideManager>.instance.Arrow.transform.localScale = Vector3.one;
			}
			Singleton<GuideManager>.instance.RemoveTapArrow();
			Singleton<GuideManager>.instance.RemoveCharacterDialog();
			// Only the two flags set in Construct are cleared. CombatPaused is not touched by this
			// step.
			Singleton<IdleEngine.Modules.CombatManager>.instance.TeammatesPaused = Singleton<IdleEngine.Modules.CombatManager>.instance.OpponentPaused = false;
			return true;
		}

		public override bool Validate ()
		{
			var button = (TimedCanvasButton)Singleton<GuideManager>.instance.ComponentForKey("TimedCanvasIcon");
			// A missing component or a null currentEvent also ends the step, so the guide does not
			// wait on an event that is gone.
			if (Singleton<GameController>.instance.liveEventsDialog.gameObject.activeInHierarchy ||
				button == null || button.currentEvent == null)
			{
				ShowNextStep();
				return true;
			}
			return false;
		}
	}
}
