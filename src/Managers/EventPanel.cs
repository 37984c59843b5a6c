/*
 * Shows one live event as a card with its localized name and description, its icon, and a timer
 * line that is refreshed once per whole second of unscaled time. SetLiveEvent fills the fixed
 * parts and then calls UpdateLiveEvent. UpdateLiveEvent uses the backend clock and the event's
 * joined state to pick one of four states, then sets the timer text, its background sprite and
 * whether the button can be pressed. When an asset bundle finishes loading, the card is filled
 * again from the stored event. Pressing the button runs a chain of checks, each of which can show
 * a popup and stop; only when all pass does it open the live events dialog and close the
 * surrounding panels.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Models;
using IdleEngine.Modules;
using IdleEngine.Helpers;

public class EventPanel : MonoBehaviour
{
	[SerializeField] Text nameLabel;
	[SerializeField] Text timeDescLabel;
	[SerializeField] Text timeLabel;
	[SerializeField] Text descriptionLabel;
	[SerializeField] Image eventImage;
    [SerializeField] Image timerBackground;
    [SerializeField]Button actionButton;

    [SerializeField] Sprite timerBackgroundBlue;
    [SerializeField] Sprite timerBackgroundRed;

    /// <summary>
    /// Public so that EventsPanel can compare it by reference with the event it expects, and
    /// rebuild the list when they differ.
    /// </summary>
    public LiveEvent liveEvent;

    /// <summary>
    /// Whole-second values of Time.unscaledTime; Update refreshes only when they differ, so the
    /// timer keeps ticking even when the time scale is changed or zero.
    /// </summary>
    int lastTime;
    int newTime;

    void Start()
    {
        // Subscribed in Start and removed in OnDestroy, so a destroyed card no longer receives the
        // callback.
        BackendManager.instance.OnAssetBundleLoaded += OnAssetBundleLoaded;
    }

    void OnDestroy()
    {
        BackendManager.instance.OnAssetBundleLoaded -= OnAssetBundleLoaded;
    }

    public void OnAssetBundleLoaded(string bundle)
    {
        // The event may not be set yet when a bundle loads, and then there is nothing to refresh.
        if (liveEvent != null)
        {
            // Running SetLiveEvent again fetches the sprite again, so an icon from a bundle that
            // loaded after the card was built can still appear.
            SetLiveEvent(liveEvent);
        }
    }

    void Update()
    {

        // The cast truncates, so 12.3 and 12.9 both give 12 and the next refresh happens at 13.
        newTime = (int)Time.unscaledTime;
        if (newTime != lastTime)
        {
            UpdateLiveEvent();
            lastTime = newTime;
        }
    }

    public void SetLiveEvent(LiveEvent liveEvent)
    {
        this.liveEvent = liveEvent;

        this.nameLabel.GetComponent<I2.Loc.Localize>().SetTerm(liveEvent.config.GetNameTerm());
        this.descriptionLabel.GetComponent<I2.Loc.Localize>().SetTerm(liveEvent.config.GetDescriptionTerm());


        eventImage.sprite = SpriteManager.instance.GetSprite(liveEvent.config.cellIcon);

        // Called right away so the timer is correct before the next once-per-second tick.
        UpdateLiveEvent();
    }

    private void UpdateLiveEvent()
    {
        DateTime currentTime = BackendManager.instance.GetTime(true, true, false);
        // The first matching state wins. Not started: count down to the start. Joined with time
        // left: count down by TimeLeft. Joined with no time left: ended text, timer hidden, red
        // background, button still pressable. Not joined: pressable only while IsActive, counting
        // down to the end.
        if (this.liveEvent.start > currentTime)
        {
            actionButton.interactable = true;
            timeDescLabel.GetComponent<I2.Loc.Localize>().SetTerm("Cells/LiveEvent/StartsIn");
            timeLabel.gameObject.SetActive(true);
            // The seconds are truncated to int for the label, while the background check gets the
            // untruncated value.
            timeLabel.text = StringFormatter.TimeStringForSeconds((int)liveEvent.start.Subtract(currentTime).TotalSeconds, true);
            SetBackgroundSprite(liveEvent.start.Subtract(currentTime).TotalSeconds);
        }
        else if (liveEvent.HasJoined() && liveEvent.TimeLeft() > 0)
        {
            actionButton.interactable = true;
            timeDescLabel.GetComponent<I2.Loc.Localize>().SetTerm("Cells/LiveEvent/EndsIn");
            timeLabel.gameObject.SetActive(true);
            timeLabel.text = StringFormatter.TimeStringForSeconds((int)liveEvent.TimeLeft(), true);
            SetBackgroundSprite(liveEvent.TimeLeft());
        }
        else if (liveEvent.HasJoined())
        {
            actionButton.interactable = true;
            timeDescLabel.GetComponent<I2.Loc.Localize>().SetTerm("Dialogs/LiveEvent/EventEnded");
            timeLabel.gameObject.SetActive(false);
            timerBackground.sprite = timerBackgroundRed;
        }
        else
        {
            // For a player who has not joined, the button state also decides the text, so an event
            // that is neither future nor active shows as ended.
            actionButton.interactable = this.liveEvent.IsActive();
            if (actionButton.interactable)
            {
                timeDescLabel.GetComponent<I2.Loc.Localize>().SetTerm("Cells/LiveEvent/EndsIn");
                timeLabel.gameObject.SetActive(true);
                timeLabel.text = StringFormatter.TimeStringForSeconds((int)liveEvent.end.Subtract(currentTime).TotalSeconds, true);
                SetBackgroundSprite(liveEvent.end.Subtract(currentTime).TotalSeconds);
            }
            else
            {
                timeDescLabel.GetComponent<I2.Loc.Localize>().SetTerm("Dialogs/LiveEvent/EventEnded");
                timeLabel.gameObject.SetActive(false);
                timerBackground.sprite = timerBackgroundRed;
            }
        }
    }

    private void SetBackgroundSprite(double timeLeft)
    {
        // Blue above the configured EventAlmostOver threshold, red at or below it; with a
        // threshold of 3600, both 1800 and 3600 seconds left give red.
        if (timeLeft > ConfigManager.instance.EventAlmostOver)
        {
            timerBackground.sprite = timerBackgroundBlue;
        }
        else
        {
            timerBackground.sprite = timerBackgroundRed;
        }
    }

    public void ActionButtonPressed()
    {
		// Checks run in a fixed order, and the first one that fails shows its popup and returns:
		// manager not initialized, event not started, live events locked, required resources
		// missing.
		if (!IdleEngine.Modules.LiveEventsManager.instance.initialized)
		{
			// Confirming the offline popup relaunches the game; declining only closes it.
			GameController.instance.GetGenericPopup().ShowDialog(I2.Loc.LocalizationManager.GetTermTranslation("Dialogs/Offline/Description"), true, (bool result) =>
				{
					if (result)
					{
						GameManager.instance.Relaunch(false);
					}
				});
			return;
		} 

        var currentTime = BackendManager.instance.GetTime(true, true, false);
        if (liveEvent.start > currentTime)
        {
            // The countdown string replaces the {[AMOUNT]} placeholder in the translated text.
            GameController.instance.GetGenericPopup().ShowDialog(I2.Loc.LocalizationManager.GetTermTranslation("Dialogs/LiveEvent/HasNotStarted").Replace("{[AMOUNT]}", StringFormatter.TimeStringForSeconds((int)liveEvent.start.Subtract(currentTime).TotalSeconds, true)));
            return;
        }

        if (!LiveEventsManager.instance.LiveEventsUnlocked())
        {
            GameController.instance.GetGenericPopup().ShowDialog(I2.Loc.LocalizationManager.GetTermTranslation("Dialogs/LiveEvent/NeedToPrestige"));
            return;
        }
        if (!OpponentManager.instance.HasRequiredResourcesForEvent(liveEvent))
        {
            GameController.instance.GetGenericPopup().ShowDialog(I2.Loc.LocalizationManager.GetTermTranslation("Dialogs/LiveEvent/NeedToDownload"));
            return;
        }

        // Once the dialog has the event, the enclosing EventsPanel (if there is one) is closed
        // through its close button, and the launch carousel dialog is hidden.
        GameController.instance.liveEventsDialog.SetLiveEvent(liveEvent);

        var parentPanel = GetComponentInParent<EventsPanel>();
        if (parentPanel != null)
        {
            parentPanel.CloseButtonClicked();
        }


        var carousePanel = (GameController.instance.launchCarouselDialog.gameObject);
        if (carousePanel != null)
        {
            carousePanel.GetComponentInParent<GenericDialog>().SetDialogVisible(false);
        }
    }
}
