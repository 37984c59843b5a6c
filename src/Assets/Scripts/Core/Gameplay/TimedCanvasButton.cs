/*
 * Drives an icon button that advertises the active live event or, if there is none, the featured
 * shop package, and hides its parts when neither exists. Update polls once per whole second of
 * unscaled time to refresh sprite, label, timer, collect sheen and button style. It deactivates
 * the whole object while the guide is unfinished. currentEvent and currentPackage record what is
 * on show, each switch clears the other, and ButtonPressed uses them to open the event dialog or
 * the shop tab.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Modules;
using IdleEngine.Models;
using UnityEngine.Events;
using IdleEngine.Helpers;
using System;
using I2.Loc;

public class TimedCanvasButton : MonoBehaviour
{
    [SerializeField]
    private Image image;
    [SerializeField]
    private Text timerText;
    [SerializeField]
    private Text labelText;
    [SerializeField]
    private Button button;

    /// <summary>
    /// Whole seconds of unscaled time. CheckContents runs only when the second changes, and since
    /// lastTime starts at 0, the first check comes once time reaches 1 second.
    /// </summary>
    int lastTime;
    int newTime;

    public LiveEvent currentEvent = null;
    public Package currentPackage = null;

    [SerializeField]
    private Sprite eventImage;

    [SerializeField]
    private Sprite eventImageGold;

    [SerializeField]
    private Sprite eventImageSurvival;

    [SerializeField]
    private Sprite eventImageSurvivalGold;

    [SerializeField]
    private Sprite packageImage;

    [SerializeField]
    private StandardButton standardButton;

    [SerializeField]
    private ButtonStyle defaultButtonStyle;

    [SerializeField]
    private ButtonStyle eventCollectButtonStyle;

    [SerializeField]
    private GameObject collectSheen;

    /// <summary>
    /// The last style applied, so that SetButtonStyle restyles the StandardButton only when the
    /// style changes.
    /// </summary>
    private ButtonStyle currentButtonStyle = null;

    private static readonly string LOC_EVENT = "UI/Canvas/TimedButton/Event";
    private static readonly string LOC_SALE = "UI/Canvas/TimedButton/Sale";
    private static readonly string LOC_COLLECT = "UI/Canvas/TimedButton/Collect";
    private static readonly string LOC_SURVIVAL = "UI/Canvas/TimedButton/SurvivalMode";

    private void Awake()
    {
        button.onClick.AddListener(ButtonPressed);
        // The icon and its button are registered with the guide under separate keys.
        GuideManager.instance.SetComponentForKey("TimedCanvasIcon", this, true);
        GuideManager.instance.SetComponentForKey("TimedCanvasButton", button, true);
    }

    private void Update()
    {
        // Once the object is deactivated, Update no longer runs, so it does not reactivate itself.
        if (!GuideManager.instance.HasGuideFinished())
        {
            gameObject.SetActive(false);
            return;
        }
        // Unscaled time keeps the countdown ticking even when the time scale is changed.
        newTime = (int)Time.unscaledTime;
        if (newTime != lastTime)
        {
            CheckContents();
            lastTime = newTime;
        }
    }

    private void SetIconEnabled(bool enabled)
    {
        image.gameObject.SetActive(enabled);
        timerText.gameObject.SetActive(enabled);
        button.gameObject.SetActive(enabled);
        labelText.gameObject.SetActive(enabled);
    }

    private void CheckContents()
    {
        ButtonStyle newButtonStyle = defaultButtonStyle;

        bool newCollectable = false;
        var activeEvent = LiveEventsManager.instance.FindActiveEvent();
        bool isLive = LiveEventsManager.instance.LiveEventsUnlocked();
        // The event branch needs an active event, live events unlocked and the reward unclaimed.
        // Otherwise the code falls through to the package.
        if (activeEvent != null && isLive && !activeEvent.ClaimedReward())
        {
            bool isSurvivalMode = activeEvent.IsSurvivalMode();
            // The label is reset to the event term on each pass, and the survival branch below may
            // override it.
            this.labelText.GetComponent<Localize>().SetTerm(LOC_EVENT);
            // Only on a change of event: clear the package, reset the sprite and show the icon
            // parts.
            if (activeEvent != currentEvent)
            {
                currentEvent = activeEvent;
                currentPackage = null;
                SetSprite(image, eventImage);
                SetIconEnabled(true);
            }

            // the event is still ongoing but ready to complete
            if (activeEvent.HasJoined() && activeEvent.TimeLeft() <= 0d && !activeEvent.rewardClaimed)
            {
                // A ready-to-collect event replaces the countdown with the uppercased collect
                // text. The label stays on the event term even in survival mode.
                timerText.text = LocalizationManager.GetTermTranslation(LOC_COLLECT).ToUpper();
                if (activeEvent.IsSurvivalMode())
                {
                    SetSprite(image, eventImageSurvivalGold);
                }
                else
                {
                    SetSprite(image, eventImageGold);
                }
                // This flags the sheen on and picks the collect style for this pass.
                newCollectable = true;
                newButtonStyle = eventCollectButtonStyle;
            }
            else if (activeEvent.HasJoined())
            {
                if (isSurvivalMode)
                {
                    SetSprite(image, eventImageSurvival);
                    // The survival label is used only while the event is joined and still running.
                    this.labelText.GetComponent<Localize>().SetTerm(LOC_SURVIVAL);
                }
                else
                {
                    SetSprite(image, eventImage);
                }
                // TimeLeft is truncated to whole seconds, so 90.7 shows as 90.
                timerText.text = StringFormatter.TimeStringForSeconds((int)activeEvent.TimeLeft());
            }
            else
            {
                // Before joining, the countdown runs to the event's end time as measured by
                // backend time.
                timerText.text = StringFormatter.TimeStringForSeconds((int)(activeEvent.end - BackendManager.instance.GetTime(true, true, false)).TotalSeconds);
                SetSprite(image, eventImage);
            }
            // The sheen is toggled only when its state differs from newCollectable.
            if (collectSheen.activeSelf != newCollectable)
            {
                collectSheen.SetActive(newCollectable);
            }
            SetButtonStyle(newButtonStyle);
            // Returning here gives the event priority, so the featured package is not considered.
            return;
        }

        Package featured = InventoryManager.instance.GetFeaturedPackage();

        if (featured != null)
        {
            // The package countdown runs to its expiration as measured by backend time.
            timerText.text = StringFormatter.TimeStringForSeconds((int)(featured.Expiration() - BackendManager.instance.GetTime(true, true, false)).TotalSeconds);
            if (featured != currentPackage)
            {
                currentPackage = featured;
                currentEvent = null;
                SetSprite(image, packageImage);
                SetIconEnabled(true);
            }

            this.labelText.GetComponent<Localize>().SetTerm(LOC_SALE);
            // newCollectable is always false on this path, so a sheen left on from a collectable
            // event is turned off.
            if (collectSheen.activeSelf != newCollectable)
            {
                collectSheen.SetActive(newCollectable);
            }
            SetButtonStyle(newButtonStyle);
            return;
        }
        if (collectSheen.activeSelf != newCollectable)
        {
            collectSheen.SetActive(newCollectable);
        }
        SetButtonStyle(newButtonStyle);
        // With neither an event nor a package, both records are cleared and the icon parts hidden.
        // The object itself stays active so polling continues.
        currentEvent = null;
        currentPackage = null;
        SetIconEnabled(false);
    }

    private void SetButtonStyle(ButtonStyle newButtonStyle)
    {
        // A null style is ignored, so an unassigned default style leaves the current one in place.
        if (newButtonStyle == null)
        {
            return;
        }
        if (currentButtonStyle == null || (currentButtonStyle != newButtonStyle))
        {
            standardButton.SetButtonStyle(newButtonStyle, true);
            currentButtonStyle = newButtonStyle;
        }
    }

    private void ButtonPressed()
    {
        // currentEvent reflects the last once-per-second check and takes priority over the
        // package.
        if (currentEvent != null)
        {
            if (!LiveEventsManager.instance.initialized)
            {
                // If live events are not initialized, an offline dialog is shown. Confirming
                // relaunches the game.
                GameController.instance.GetGenericPopup().ShowDialog(
                    LocalizationManager.GetTermTranslation("Dialogs/Offline/Description"),
                    true,
                    delegate (bool result)
                    {
                        if (result)
                        {
                            GameManager.instance.Relaunch(false);
                        }
                    });
                return;
            }
            else if (!LiveEventsManager.instance.LiveEventsUnlocked())
            {
                GameController.instance.GetGenericPopup().ShowDialog(LocalizationManager.GetTermTranslation("Dialogs/LiveEvent/NeedToPrestige"), false);
                return;
            }
            // The event dialog opens only after the initialization, unlock and resource checks all
            // pass. Each failure shows its own message instead.
            if (!OpponentManager.instance.HasRequiredResourcesForEvent(currentEvent))
            {
                GameController.instance.GetGenericPopup().ShowDialog(LocalizationManager.GetTermTranslation("Dialogs/LiveEvent/NeedToDownload"), false);
                return;
            }
            GameController.instance.liveEventsDialog.SetLiveEvent(currentEvent);
        }
        else if (currentPackage != null)
        {
            // A package press opens the shop tab. With neither an event nor a package recorded, a
            // press does nothing.
            SceneSingleton<BottomMenu>.instance.ActivateTab(BottomMenu.Tab.Shop, BottomMenu.OpenContext.None);
            return;
        }
    }

    private void SetSprite(Image image, Sprite sprite)
    {
        // The sprite is assigned only when different, so repeated checks leave an unchanged sprite
        // untouched.
        if (image.sprite != sprite)
        {
            image.sprite = sprite;
        }
    }
}
