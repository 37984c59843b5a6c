/*
 * Asks the player for an app rating at configured stage thresholds, checking on each opponent
 * knockout. A knockout only counts when no guide, dialog, card reveal or circuit animation is
 * showing. The current stage is then compared with the threshold at the index given by how many
 * times the player has been prompted, a count kept as an achievement record. Once the thresholds
 * run out, or the player opens the store page or emails feedback, a persistent record unhooks the
 * handler now and keeps Start from subscribing again.
 */
using System.Collections.Generic;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using System;

namespace IdleEngine.Modules
{
public class RatingsPromptManager : SceneSingleton<RatingsPromptManager> {
	const string TIMES_PROMPTED_KEY = "times_prompted_for_ratings";
	const string NEVER_PROMPT_AGAIN_KEY = "squelch_ratings_prompt";

	[SerializeField] AsyncDialog _ratingsDialog;

    /// <summary>
    /// Lets other code pause prompting without unsubscribing.
    /// </summary>
    public bool ShouldListen = true;

	private void Start() {
		if (AchievementManager.instance.GetRecord(NEVER_PROMPT_AGAIN_KEY) == 0) {
			OpponentManager.instance.OnOpponentKnockedOut += this.OnOpponentKnockedOut;
		}
	}

	public void OnOpponentKnockedOut(Opponent opponent, double reward) {
        if (!ShouldListen)
        {
            return;
        }

		if (GameController.instance.CircuitCompletedAnimationShowing)
		{
			return;
		}

		// Make sure nothing else is going on or this will get tacked on
		if (!DialogManager.HasInstance() ||
			!GuideManager.instance.HasGuideFinished() || GuideManager.instance.ActiveGuide != null ||
			GameController.instance.revealCardDialog.isActiveAndEnabled ||
			DialogManager.instance.IsAnyDialogShowingOrQueued() ||
			GuideManager.instance.GetActiveCharacterDialog() != null) {
			return;
		}

		List<int> stages = ConfigManager.instance.RatingsPromptStages;
		int numTimesPrompted = (int)AchievementManager.instance.GetRecord(TIMES_PROMPTED_KEY);
		// For example, with stages [10, 30, 60]: after no prompts, stage 11 passes threshold 10
		// and the count becomes 1. The next prompt needs a stage above 30. After the third prompt
		// the count equals 3 and prompting stops.
		if (numTimesPrompted >= stages.Count) {
			NeverPromptAgain();
			return;
		}

		int nextPromptStage = stages [numTimesPrompted];
		// Strictly greater, so reaching the threshold stage itself does not trigger the prompt.
		if (OpponentManager.instance.Stage > nextPromptStage) {
			_ratingsDialog.LoadAndShow();

			AchievementManager.instance.SetRecord(TIMES_PROMPTED_KEY, ++numTimesPrompted);
			if (numTimesPrompted >= stages.Count) {
				NeverPromptAgain();
			}
		}
	}

	private void NeverPromptAgain() {
		AchievementManager.instance.SetRecord(NEVER_PROMPT_AGAIN_KEY, 1);
		OpponentManager.instance.OnOpponentKnockedOut -= this.OnOpponentKnockedOut;
	}

	public void SendToSystemRating() {
        Application.OpenURL("market://details?id=com.example.tapgame");
		NeverPromptAgain();
	}

	public void EmailSupportFeedback() {
		EmailSupport("Tap Mania Feedback");
		NeverPromptAgain();
	}

	private string EscapeURL(string url) {
		return WWW.EscapeURL(url).Replace("+", "%20");
	}

	public void EmailSupport(string subject) {
		string email = "support@helpdesk.example";
		subject = EscapeURL(subject);

		// The body carries the version, local time, player and unique IDs, device and OS, followed
		// by blank lines for the player's feedback.
		string message = EscapeURL(
			"Tap Mania" +
			" Version: " + BackendManager.instance.GetVersion() +
			"\r\nDate: " + DateTime.Now +
			"\r\nPlayer ID: " + BackendManager.instance.playfabID +
			"\r\nUnique ID: " + BackendManager.UniqueId() +
			"\r\nDevice: " + SystemInfo.deviceModel +
			"\r\nOS: " + SystemInfo.operatingSystem +
			"\r\n\r\nPlease add feedback below:\r\n\r\n\r\n\r\n");

		Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + message);
	}
}
}
