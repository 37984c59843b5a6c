/*
 * Lets a Unity button request a video ad, track whether it was watched, and report the result.
 * Awake disables the button, and Start subscribes to AdManager availability changes before setting
 * the first state. RequestAd registers close and watched listeners with AdManager, then shows the
 * ad. AdWatched only sets a flag. AdClosed starts a short coroutine that unregisters the
 * listeners, logs analytics, invokes AdViewComplete with the flag and re-reads availability.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Collections.Generic;
using IdleEngine.Modules;

public class RequestAdViewButton : MonoBehaviour
{
    private Button _button;
    public Action<bool> AdViewComplete;
    /// <summary>
    /// Reset on each request, set by AdWatched and read only when the close coroutine finishes.
    /// </summary>
    private bool adWatched;
    /// <summary>
    /// True from RequestAd until the delayed close runs; it stops OnEnable from resetting state and
    /// availability events from re-enabling the button mid-ad.
    /// </summary>
    private bool adOpen;
    public int consecutiveAdsWatched { get; private set; }
    public bool adAvailable { get; protected set; }

    [SerializeField]
    [Tooltip("For analytics - \"Drone\", \"Spinner\", etc.")]
    private string source;
    private DateTime adStartTime;

    public Action OnAdStarted;

    [SerializeField]
    bool autoRegisterOnClick = true;

    [NonSerialized]
    public bool updateInteractabilityOnAvailabilityChanged = true;

    void Awake()
    {
        _button = GetComponent<Button>();
        // Stays non-interactable until Start queries AdManager.
        _button.interactable = false;
    }

    void Start()
    {
        if (autoRegisterOnClick)
        {
            _button.onClick.AddListener(RequestAd);
        }

        // Removed again in OnDestroy so the singleton does not call back into a destroyed button.
        AdManager.instance.availabilityChangedCallback += OnAdAvailiabilityChanged;
        RefreshAvailability();
    }

    void OnEnable()
    {
        // Skipped while an ad is open, so re-enabling the object during playback keeps the count
        // and the disabled button.
        if (!adOpen)
        {
            consecutiveAdsWatched = 0;
            RefreshAvailability();
        }
    }

    void OnDestroy()
    {
        AdManager.instance.availabilityChangedCallback -= OnAdAvailiabilityChanged;
    }

    private void OnAdAvailiabilityChanged(bool available)
    {
        adAvailable = available;

        if (updateInteractabilityOnAvailabilityChanged)
        {
            // Even if an ad becomes available, the button stays off while this button's own ad is
            // open.
            _button.interactable = available && !adOpen;
        }
    }

    public void RefreshAvailability()
    {
        // One query sets both adAvailable and interactability; unlike OnAdAvailiabilityChanged it
        // does not consider adOpen.
        _button.interactable = adAvailable = AdManager.instance.canShowVideoAd();
    }

    public void RequestAd()
    {
        // A disabled component ignores clicks, including ones wired manually when
        // autoRegisterOnClick is off.
        if (!enabled)
        {
            return;
        }

        _button.interactable = false;
        adWatched = false;
        adOpen = true;
        adStartTime = DateTime.Now;

        // Listeners exist only for the life of this request and are removed in _AdClosed, so other
        // buttons' ads do not reach this one.
        AdManager.instance.RegisterAdOpportunityListener(
            AdClosed,
            AdWatched);

        GameController.instance.ShowAd();
        if (OnAdStarted != null)
        {
            OnAdStarted();
        }

        AnalyticsManager.instance.TagEvent("Video Ad Started", new Dictionary<string, object>()
        {
            { "Source", source },
            { "Consecutive Watch Count", consecutiveAdsWatched }
        });
    }

    IEnumerator _AdClosed()
    {
        // adWatched is read only after this delay, so a watched callback arriving within 0.1 s
        // after close still counts as completed.
        yield return new WaitForSeconds(0.1f);
        adOpen = false;

        AdManager.instance.UnregisterAdOpportunityListener(
            AdClosed,
            AdWatched);

        AnalyticsManager.instance.TagEvent("Video Ad Completed", new Dictionary<string, object>()
        {
            { "Source", source },
            { "Completed", adWatched },
            { "Watched Duration", (DateTime.Now - adStartTime).TotalSeconds }
        });

        if (AdViewComplete != null)
        {
            AdViewComplete(adWatched);
        }

        // Same flag as the availability handler, so an owner that manages interactability itself
        // keeps control after the ad too.
        if (updateInteractabilityOnAvailabilityChanged)
        {
            RefreshAvailability();
        }
    }

    void AdClosed()
    {
        StartCoroutine(_AdClosed());
    }
    
    void AdWatched(string placement, string currency, int amount)
    {
        adWatched = true;
        // When the button sits inside a GenericDialog, a rewarded view turns off that dialog's
        // idle auto-close.
        var dialog = GetComponentInParent<GenericDialog>();
        if (dialog != null)
        {
            dialog.closeAfterIdle = false;
        }
    }
}
