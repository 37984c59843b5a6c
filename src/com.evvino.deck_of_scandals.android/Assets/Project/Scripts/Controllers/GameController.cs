using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TLUnityCommon;
using IdleEngine;
using IdleEngine.Helpers;
using IdleEngine.Models;
using IdleEngine.Modules;
using I2.Loc;

public class GameController : Singleton<GameController>
{
    public RevealCardDialog revealCardDialog;
    public PurchasePackDialog purchasePackDialog;
    public GenericPopup genericPopupPrefab;
    public LiveEventDialog liveEventsDialog;
    public PostPrestigeDialog postPrestigeDialog;
    public BackedPurchaseDialog backedPurchaseDialog;
    public UpgradeCardDialog upgradeCardDialog;
    public AddFriendDialog addFriendDialog;
    public WrestlerTypeOverviewContent wrestlerTypeContent;
    public DetailedStatsDialog detailedStatsDialog;

    [SerializeField]
    public GenericDialog CircuitsRewardsListingDialog;

    public AsyncDialog idleCurrencyDialog;
    public AsyncDialog dailyRewardDialog;
    public AsyncDialog launchCarouselDialog;
    public AsyncDialog prestigeDialog;
    public AsyncDialog superstarDetailDialog;
    public AsyncDialog prestigeCardDetailDialog;
    public AsyncDialog editSuperStarDialog;
    public AsyncDialog chooseTypeDialog;
    public AsyncDialog notifPromptDialog;
    public AsyncDialog jeritronDialog;

    [SerializeField]
    public AsyncDialog CircuitsOnboardDialog;
    public AsyncDialog PrestigeCompensationDialog;
    public AsyncDialog PerkGuideChoosePathDialog;

    public ClickIcon clickIconPrefab;
    public Boost acceptedDailyReward;
    public Canvas rootCanvas;
    public Canvas hudCanvas;
    public Canvas dialogCanvas;
    public Transform iconLayerCanvas;
    public Text cashLabel;
    public Text opponentHPLabel;
    public GameObject teammatePanel;
    public CurrencyToast perkPointDisplay;

    private Coroutine enteringGameRoutine;

    private CashContainer mainCashContainer;

    [SerializeField]
    private List<CanvasGroup> hideableUIElementsOnPrestige;
    public List<CanvasGroup> hideableTutorialUIElements;

    public GameObject circuitsButton;
    public GameObject challengesButton;

    [SerializeField]
    private CircuitCompleteAnimation CircuitCompleteAnimation;

    public SpriteRenderer screenBlocker;
    private DateTime? suspendTime;

    public const float PRESTIGE_FADE_OUT_UI_DURATION = 0.2f;
    public const float PRESTIGE_WAIT_DURATION = 2f;
    public const float PRESTIGE_FADE_TO_WHITE_DURATION = 1f;
    public const float PRESTIGE_WAIT_WHITE_SCREEN_DURATION = 0.5f;
    /// <summary>
    /// 0.2 + 2 + 1 + 0.5 = 3.7 s, from the start of the UI fade to the prestige-end callback. The
    /// choose-type dialog, the post-prestige dialog and the final 0.5 s fade come after this span.
    /// </summary>
    public const float PRESTIGE_TOTAL_DURATION = PRESTIGE_FADE_OUT_UI_DURATION + PRESTIGE_WAIT_DURATION + PRESTIGE_FADE_TO_WHITE_DURATION + PRESTIGE_WAIT_WHITE_SCREEN_DURATION;
    public Action OnPrestigeAnimationBegin;
    public Action OnPrestigeAnimationEnd;

    public Action OnCircuitCompleteAnimationBegin;
    public Action OnCircuitCompleteAnimationEnd;
    [HideInInspector]
    public bool CircuitCompletedAnimationShowing = false;
    [HideInInspector]
    public bool CircuitCompletedAnimationPreppedToShow = false;

    [SerializeField]
    public List<Sprite> OrderedCircuitIcons;

    public const float AD_BLOCKER_FADE_TIME = 0.2f;
    private const string SIGNATURE_MOVE_TERM_PREFIX = "Config/Teammates/SignatureMove/";

    #region Start/Setup
    void Start()
    {
        CircuitCompleteAnimation.gameObject.SetActive(false);

        BackButtonManager.instance.OnEmptyStackBackButtonPressed += OnEmptyStackBackButtonPressed;
        OpponentManager.instance.OnOpponentKnockedOut += OnOpponentKnockedOut;
        AdManager.instance.adClosedCallback += AdClosed;

        var teammates = CombatManager.instance.GetTeammates();
        // The guide counts as done once any teammate is hired, the stage is past 1, or the match
        // is 5 or later. Otherwise the guide starts from the beginning.
        if (teammates.Count > 0 || OpponentManager.instance.Stage > 1 || OpponentManager.instance.Match >= 5)
        {
            GuideManager.instance.GuideFinish(false);

            // With exactly one teammate whose identifier matches, the other named teammate is
            // unlocked at grade 1 if still at grade 0, then hired into slot 0.
            if (teammates.Count == 1)
            {
                Teammate mostRecentlyModifiedTeammate = teammates[0];
                if (mostRecentlyModifiedTeammate.Identifier.Equals("john_cena"))
                {
                    Teammate toHire = TeammateManager.instance.TeammateForIdentifier("cesaro");
                    if (toHire.Grade == 0)
                    {
                        toHire.Unlock(1);
                    }

                    CombatManager.instance.HireTeammate(toHire, 0);
                }
            }
        }
        else
        {
            GuideManager.instance.GuideStart();
        }

        // Looked up once here. DefaultFloatingCurrencyDestination reads it, so default-destination
        // currency animations need Start to have run.
        mainCashContainer = hudCanvas.GetComponentInChildren<CashContainer>();

        InventoryManager.instance.ShowBackedPurchasePrompt += ShowBackedPurchasePrompt;
        CombatManager.instance.OnPlayerUsedSpecial += PlayerUsedSpecial;
        CombatManager.instance.OnTeammateUsedSpecial += TeammateUsedSpecial;
        OpponentManager.instance.OnOpponentChanged += OpponentChanged;
        InventoryManager.instance.OnPackagePurchaseFailed += OnPackagePurchaseFailed;

        StartCoroutine(PostStart());
    }

    IEnumerator PostStart()
    {
        if (LiveEventsGuide.instance.CanGuideStart())
        {
            LiveEventsGuide.instance.GuideStart();
        }

        GuideManager.instance.AttachGuideListeners();
        
        // allow all other script's start functions to complete before attempting other guides, to make sure guide state is clean
        yield return null;

        GuideManager.instance.AttemptOtherGuides();

        // do this AFTER attempting other guides, so we don't conflict with guides, i.e. the team select guide priming the starter pack popup which will conflict if we check for a daily reward at this point
        if (GuideManager.instance.HasGuideFinished() && GuideManager.instance.ActiveGuide == null)
        {
            enteringGameRoutine = StartCoroutine(EnteredGamePopupsRoutine());
            AudioManager.instance.PlayVoiceOver("game_start");
        }

        // Waits at most 10 frames for EventSystem.current, and the next statement assumes it is
        // set by then. The drag threshold becomes max(5, ceil(dpi × 0.025)): 320 dpi gives 8 px,
        // and anything at or below 200 dpi gives 5.
        int attempts = 0;
        // wait for Event System to initialize
        while (attempts++ < 10 && EventSystem.current == null)
        {
            yield return null;
        }

        // this pixeldragthreshold allows scroll views to work independently of each other. for instance, you can scroll horizontal scroll list of battle slots in 
        // team assignment dialog without accidentally scrolling upgrades list, work this is parent of it.
        EventSystem.current.pixelDragThreshold = Mathf.Max(5,Mathf.CeilToInt(Screen.dpi * 0.025f));
        // force Circuits and Challenge cards to be initalized
        CircuitsRewardsListingDialog.GetComponent<CanvasGroup>().alpha = 0;
        // Alpha is zeroed before this show/hide pair. The dialog and its cards build their content
        // once without a visible flash.
        CircuitsRewardsListingDialog.SetDialogVisible(true, false, false);
        CircuitsRewardsListingDialog.SetDialogVisible(false);
        yield break;
    }

    void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            // Backend time at suspend. On resume it drives both the relaunch check and the idle
            // earnings credit.
            suspendTime = BackendManager.instance.GetTime();

            // Leaving the app while facing a boss at a stage above 0 resolves the fight as the
            // opponent's victory.
            if (OpponentManager.instance.CurrentOpponent != null && OpponentManager.instance.CurrentOpponent.IsBoss && OpponentManager.instance.Stage > 0)
            {
                OpponentManager.instance.OpponentVictory();
            }

            Debug.Log("APP SUSPEND");
        }
        else
        {
            Debug.Log("UNPAUSE");
            
            // Returning from a purchase flow or from an ad also lands here. While either is in
            // progress, none of the resume checks run, including the relaunch checks below.
            if (IAPManager.instance.InIAPProcess || screenBlocker.gameObject.activeSelf)
            {
                return;
            }

            // Compares backend time with the device UTC clock in either direction, because of
            // Math.Abs. A gap of ClockCheatDiff seconds or more relaunches before any idle time is
            // credited. This only applies after a recorded suspend.
            if (suspendTime != null && Math.Abs(BackendManager.instance.GetTime().Subtract(DateTime.UtcNow).TotalSeconds) >= ConfigManager.instance.ClockCheatDiff)
            {
                // if local time has been fudged at all, redirect the app and abort resume logic
                GameManager.instance.Relaunch();
                return;
            }

            // Suspend length is measured on the backend clock. Reaching RelaunchSuspendDelay
            // seconds relaunches, and the popup routine below is skipped because Relaunch takes
            // over.
            if (suspendTime != null && BackendManager.instance.GetTime().Subtract(suspendTime.Value).TotalSeconds >= ConfigManager.instance.RelaunchSuspendDelay)
            {
                // if we have been suspended for too long, redirect the app and abort resume logic
                GameManager.instance.Relaunch();
                return;
            }

            BackendManager.instance.RefreshTitleData();
            if (BackendManager.instance.UpdatedContentAvailable())
            {
                // if the server has new content avail, and we've been suspended at all time, redirect the app and abort resume logic
                GameManager.instance.Relaunch();
                return;
            }

            if (LiveEventsGuide.instance.CanGuideStart())
            {
                LiveEventsGuide.instance.GuideStart();
            }

            // enteringGameRoutine is set back to null only when the routine runs to its end. This
            // guard therefore keeps a single popup sequence running at a time.
            if (GuideManager.instance.HasGuideFinished() && GuideManager.instance.ActiveGuide == null && !screenBlocker.gameObject.activeInHierarchy && enteringGameRoutine == null)
            {
                enteringGameRoutine = StartCoroutine(EnteredGamePopupsRoutine());
            }
        }
    }

    /// <summary>
    /// Entry sequence, one step at a time, each waiting for the previous dialogs to close: version
    /// check, idle earnings, daily reward, launch carousel, notification routing, prestige
    /// compensation, circuits onboarding, memory cleanup.
    /// </summary>
    private IEnumerator EnteredGamePopupsRoutine()
    {
        if (IAPManager.instance.InIAPProcess)
        {
            yield break;
        }

        yield return BackendManager.instance.VersionCheckCoRoutine(genericPopupPrefab, true);
        BackendManager.instance.RefreshTitleData();

        bool showingCurrency = false;
        var now = BackendManager.instance.GetTime();

        // A resumed session measures from suspendTime, and a cold start measures from the save's
        // timestamp. Negative spans, from a clock moving backwards, are clamped to 0. Suspended at
        // 10:00:00 and resumed at 10:05:30 passes 330 seconds to IdleTimePassed.
        if (suspendTime != null && SaveManager.instance.LoadingFinished)
        {
            showingCurrency = true;
            double seconds = now.Subtract(suspendTime.Value).TotalSeconds;
            seconds = Math.Max(0, seconds);
            GameManager.instance.IdleTimePassed(seconds);
        }
        else if (SaveManager.instance.SaveState != null)
        {
            var lastTime = SaveManager.instance.SaveState.GetTimeStamp();

            if (lastTime != null)
            {
                double seconds = now.Subtract(lastTime.Value).TotalSeconds;
                seconds = Math.Max(0, seconds);
                GameManager.instance.IdleTimePassed(seconds);
            }

            // This is set even when the save has no timestamp, so the 0.3 s pause below still
            // happens after the idle-currency wait.
            showingCurrency = true;
        }

        while (showingCurrency && idleCurrencyDialog.isShowing)
        {
            yield return null;
        }

        if (showingCurrency)
        {
            yield return new WaitForSeconds(0.3f);
        }

        bool showDailyRewards = false;
        if (DailyRewardManager.instance.CanShowDailyRewards() && DailyRewardManager.instance.CanAcceptReward())
        {
            // Subscribed just before accepting. _DailyRewardAccepted removes the handler once the
            // dialog closes, so it fires once per accepted reward.
            DailyRewardManager.instance.OnAcceptBoost += DailyRewardAccepted;
            DailyRewardManager.instance.AcceptDailyReward();

            dailyRewardDialog.LoadAndShow(null, false);
            showDailyRewards = true;
        }

        while (showDailyRewards && (dailyRewardDialog.isShowing || revealCardDialog.isActiveAndEnabled))
        {
            yield return null;
        }

        while (Singleton<GameController>.instance.revealCardDialog.isActiveAndEnabled)
        {
            yield return null;
        }

        bool showLaunchCarousel = false;
        // The count must be strictly greater than MinLaunchesForCarousel. With a minimum of 3, the
        // carousel first appears when the count reaches 4.
        if (AchievementManager.instance.launchCount > ConfigManager.instance.MinLaunchesForCarousel && LaunchCarousel.HasContentToShow() && !launchCarouselDialog.isShowing)
        {
            launchCarouselDialog.LoadAndShow(null, false);
            showLaunchCarousel = true;
        }

        while (showLaunchCarousel && launchCarouselDialog.isShowing)
        {
            yield return null;
        }

        // if there was a notification that caused the game to be cold launched, it is possible that the ID returned by NotificationManager.GetClickedNotification() is not valid yet, because of Unity/Android/Firebase timing
        while (!NotificationManager.instance.isClickedNotificationIdValid)
        {
            yield return null;
        }
        
        NotificationManager.NotificationId? notifId = NotificationManager.instance.GetClickedNotification();
        if (notifId != null)
        {
            // Notification ids not listed here leave the current tab unchanged.
            switch (notifId.Value)
            {
                case NotificationManager.NotificationId.Spinner:
                    jeritronDialog.LoadAndShow(null, false);
                    break;
                case NotificationManager.NotificationId.StarterPack:
                case NotificationManager.NotificationId.StarterPackEnding:
                    SceneSingleton<BottomMenu>.instance.ActivateTab(BottomMenu.Tab.Shop);
                    break;
                case NotificationManager.NotificationId.LiveEventStarting:
                case NotificationManager.NotificationId.LiveEventSignupClosing:
                case NotificationManager.NotificationId.LiveEventEnding:
                case NotificationManager.NotificationId.LiveEventEnded:
                    SceneSingleton<BottomMenu>.instance.ActivateTab(BottomMenu.Tab.Events);
                    break;
                case NotificationManager.NotificationId.FreePacksAvailable:
                case NotificationManager.NotificationId.BundleAvailable:
                case NotificationManager.NotificationId.BundleExpiring:
                case NotificationManager.NotificationId.PerkPointsFull:
                    SceneSingleton<BottomMenu>.instance.ActivateTab(BottomMenu.Tab.Shop);
                    break;
            }
        }

        double prestigeCurrency = InventoryManager.instance.InventoryOfItem("prestige", true);
        if (prestigeCurrency > 0)
        {
            // HasInstance is checked first, and || short-circuits, so DialogManager.instance is
            // not touched before it exists.
            while (!SceneSingleton<DialogManager>.HasInstance() ||
                    !GuideManager.instance.HasGuideFinished() || 
                    GuideManager.instance.ActiveGuide != null || 
                    Singleton<GameController>.instance.revealCardDialog.isActiveAndEnabled ||
                    SceneSingleton<DialogManager>.instance.IsAnyDialogShowingOrQueued() ||
                    GuideManager.instance.GetActiveCharacterDialog() != null)
            {
                yield return null;
            }

            PrestigeCompensationDialog.LoadAndShow(null, true);
            yield return null;
        }

        while (!SceneSingleton<DialogManager>.HasInstance() ||
                    !GuideManager.instance.HasGuideFinished() || 
                    GuideManager.instance.ActiveGuide != null || 
                    Singleton<GameController>.instance.revealCardDialog.isActiveAndEnabled ||
                    SceneSingleton<DialogManager>.instance.IsAnyDialogShowingOrQueued() ||
                    GuideManager.instance.GetActiveCharacterDialog() != null)
        {
            yield return null;
        }

        CircuitsManager.instance.CheckForAndDisplayOnboardingUI();

        while (!SceneSingleton<DialogManager>.HasInstance() ||
            !GuideManager.instance.HasGuideFinished() || 
            GuideManager.instance.ActiveGuide != null || 
            Singleton<GameController>.instance.revealCardDialog.isActiveAndEnabled ||
            SceneSingleton<DialogManager>.instance.IsAnyDialogShowingOrQueued() ||
            GuideManager.instance.GetActiveCharacterDialog() != null)
        {
            yield return null;
        }

        yield return null;

        // try to clean up a bit of memory
        Resources.UnloadUnusedAssets();
        GC.Collect();

        // Clearing this lets OnApplicationPause start the sequence again on a later resume.
        enteringGameRoutine = null;
    }

    private void DailyRewardAccepted(Boost rewardBoost, bool result)
    {
        StartCoroutine(_DailyRewardAccepted(rewardBoost, result));
    }

    private IEnumerator _DailyRewardAccepted(Boost rewardBoost, bool result)
    {
        while (dailyRewardDialog.isShowing)
        {
            yield return null;
        }

        DailyRewardManager.instance.OnAcceptBoost -= DailyRewardAccepted;

        if (result)
        {
            CurrencyGrant grant = null;
            
            // Only these four categories become an animated currency grant. Every other category
            // goes to the loot branches below.
            switch (rewardBoost.Category)
            {
                case "coin":
                case "gold":
                case "perk_point":
                case "event_point":
                    grant = new CurrencyGrant(rewardBoost.Category, rewardBoost.Amount);
                    break;
            }

            Dictionary<string, object> criticalKeyValues = new Dictionary<string, object>
            {
                {"Day", DailyRewardManager.instance.DaysCheckedIn()}
            };
            
            if (grant != null)
            {
                BoostManager.instance.RunBoost(rewardBoost, true);
                PresentCurrencyGrants(new CurrencyGrant[] { grant });

                criticalKeyValues["Reward Type"] = rewardBoost.Constant;
                criticalKeyValues["Reward Subtype"] = "Currency";
                criticalKeyValues["Reward Amount"] = StringFormatter.FormatValueString(rewardBoost.Amount);
                // Deltas are non-zero only when Constant is "gold" or "perk_point", even though
                // the branch itself is chosen by Category.
                criticalKeyValues["Gold Delta"] = rewardBoost.Constant == "gold" ? rewardBoost.EffectiveAmount() : 0;
                criticalKeyValues["Perk Points Delta"] = rewardBoost.Constant == "perk_point" ? rewardBoost.EffectiveAmount() : 0;
            }
            else if (rewardBoost.Constant.Contains("loot_drop") && (int)Math.Round(rewardBoost.Amount) == 1)
            {
                // The loot is rolled before the boost runs, and the analytics fields describe the
                // rolled loot.
                Loot loot = LootTableManager.instance.RollAndRigOneLoot(rewardBoost.Constant);
                BoostManager.instance.RunBoost(rewardBoost, true);

                criticalKeyValues["Reward Type"] = loot.type.ToString();
                criticalKeyValues["Reward Subtype"] = loot.name;
                criticalKeyValues["Reward Amount"] = loot.quantity;
                criticalKeyValues["Gold Delta"] = loot.type == LootType.HardCurrency ? loot.quantity : 0;
                criticalKeyValues["Perk Points Delta"] = loot.type == LootType.Perk ? loot.quantity : 0;
            }
            else
            {
                BoostManager.instance.RunBoost(rewardBoost, true);

                criticalKeyValues["Reward Type"] = rewardBoost.Constant;
                criticalKeyValues["Reward Subtype"] = "Loot";
                criticalKeyValues["Reward Amount"] = StringFormatter.FormatValueString(rewardBoost.Amount);
                criticalKeyValues["Gold Delta"] = 0;
                criticalKeyValues["Perk Points Delta"] = 0;
            }

            AnalyticsManager.instance.TagEvent("Daily Reward Collected", criticalKeyValues);
        }
        else
        {
            Debug.LogWarning("Unable to grant daily reward");
        }
    }

    /// <summary>
    /// Both GameManager fields are set before OnLootRolled, which receives null loot and a null
    /// table id.
    /// </summary>
    public void PresentCurrencyGrants(CurrencyGrant[] grants)
    {
        // use this bogus image ID to trigger the special path in RevealCardDialog that displays the cash instead of a static image as we only have the one resource
        GameManager.instance.LootGrantOverrideImageID = "card_pack-free_pack";
        GameManager.instance.AdditionalGrantsForNextLootRoll = grants;
        GameManager.instance.OnLootRolled(null, null);
    }

    /// <summary>
    /// Subscribed in Prestige. It removes itself after the first presentation.
    /// </summary>
    public void PrestigeRewardLootRolled(Loot[] gainedLoot, string tableID)
    {
        // happens if we accepted a prestige reward outside of the main game view, so the reveal dialog has been destroyed
        if (revealCardDialog == null)
        {
            return;
        }

        revealCardDialog.GetComponent<GenericDialog>().SetDialogVisible(true);
        revealCardDialog.PresentLoot(gainedLoot, tableID);

        LootTableManager.instance.OnLootRolled -= PrestigeRewardLootRolled;
    }

    // this is a stop gap for until we are able to do proper in-scene dialogs because Unity is an unusable piece of garbage for scaling UI
    public void ShowEditSuperstarDialog()
    {
        AudioManager.instance.PlaySound(AudioManager.instance.menuTap);
        editSuperStarDialog.LoadAndShow(null, false);
    }
    #endregion

    #region Utility
    /// <summary>
    /// Every call instantiates a new popup under the dialog canvas, keeping its local layout
    /// because worldPositionStays is false. It is moved to the last sibling to draw above the
    /// others.
    /// </summary>
    public GenericPopup GetGenericPopup()
    {
        GenericPopup popup = (GenericPopup)Instantiate(genericPopupPrefab);
        popup.transform.SetParent(dialogCanvas.transform, false);
        popup.transform.SetAsLastSibling();

        return popup;
    }

    void SetUIElementAlpha(float alpha)
    {
        for (int i = 0; i < hideableUIElementsOnPrestige.Count; i++)
        {
            CanvasGroup element = hideableUIElementsOnPrestige[i];
            element.alpha = alpha;
            // Elements stay interactable and block raycasts only while alpha is above 0.2, the
            // PRESTIGE_FADE_OUT_UI_DURATION value. During the fade they go inert once alpha drops
            // to 0.2 or below.
            bool valid = alpha > PRESTIGE_FADE_OUT_UI_DURATION;
            element.interactable = valid;
            element.blocksRaycasts = valid;
        }
    }
    #endregion
    #region Ad and IAP Implementation Stuff
    public void ShowAd()
    {
        StartCoroutine("_ShowAd");
    }

    public void SimulateAdView()
    {
        StartCoroutine(_SimulateAdView());
    }

    /// <summary>
    /// Test path for ads. The 3-second wait uses DateTime.Now because _ShowAd has already set
    /// Time.timeScale to 0. A scaled-time wait such as WaitForSeconds would never finish while time
    /// is frozen.
    /// </summary>
    public IEnumerator _SimulateAdView()
    {
        yield return StartCoroutine("_ShowAd");

        DateTime prev = DateTime.Now;
        while (DateTime.Now.Subtract(prev).TotalSeconds < 3)
        {
            yield return null;
        }

        // The watched callback fires first, and the closed callback one frame later, matching the
        // order of a real ad.
        AdManager.instance.adWatchedCallback("ok", "ok", 1);
        yield return null;
        AdManager.instance.adClosedCallback();
    }

    public IEnumerator _ShowAd()
    {
        float duration = PRESTIGE_FADE_OUT_UI_DURATION;// time to fade overlay to black
        float elapsed = 0f;
        Color no = new Color(0, 0, 0, 0);
        Color black = new Color(0, 0, 0, 1);
        float t = 0;

        // The blocker starts transparent. Clicks are disabled and a save is made before the ad
        // starts.
        screenBlocker.color = no;
        screenBlocker.gameObject.SetActive(true);
        ClickReceiver.instance.disable = true;
        SaveManager.instance.Save(true);

        while (elapsed < duration)
        {
            t = elapsed / duration;
            screenBlocker.color = Color.Lerp(no, black, t);

            elapsed += Time.deltaTime;

            yield return null;
        }
        screenBlocker.color = black;

        // try to clean up a bit of memory, as it is possible the ad SDK will make platform-specific allocations
        Resources.UnloadUnusedAssets();
        // Freezes scaled time and turns off UI input while the ad runs. _AdClosed reverses each of
        // these steps.
        Time.timeScale = 0.0f;
        hudCanvas.GetComponent<GraphicRaycaster>().enabled = false;
        dialogCanvas.GetComponent<GraphicRaycaster>().enabled = false;
        rootCanvas.GetComponent<CanvasScaler>().enabled = false;

        // When no ad starts, the closed callback is invoked directly to undo the blocker, time
        // freeze and raycaster changes. Otherwise the ad flow invokes it when the ad closes.
        bool showingAd = AdManager.instance.showVideoAd();
        // if we just finished without going through ad callbacks...
        if (!showingAd && AdManager.instance.adClosedCallback != null)
        {
            // this will resume the game
            AdManager.instance.adClosedCallback();
        }
    }

    public void AdClosed()
    {
        StartCoroutine("_AdClosed");
    }

    public IEnumerator _AdClosed()
    {
        // try to clean up a bit of memory, we've done more expansive stuff for ads in the past
        Resources.UnloadUnusedAssets();
        hudCanvas.GetComponent<GraphicRaycaster>().enabled = true;
        dialogCanvas.GetComponent<GraphicRaycaster>().enabled = true;
        rootCanvas.GetComponent<CanvasScaler>().enabled = true;
        ClickReceiver.instance.disable = false;
        // timeScale must be back at 1 before the fade loop below. While timeScale is 0,
        // Time.deltaTime is 0, so elapsed would never reach the duration and the blocker would
        // never hide.
        Time.timeScale = 1.0f;

        // Fades only when the blocker is up. While it stays active, OnApplicationPause skips its
        // resume checks.
        if (screenBlocker.gameObject.activeSelf)
        {
            float duration = PRESTIGE_FADE_OUT_UI_DURATION;// time to fade overlay in from black
            float elapsed = 0f;
            Color no = new Color(0, 0, 0, 0);
            Color black = new Color(0, 0, 0, 1);
            float t = 0;

            while (elapsed < duration)
            {
                t = elapsed / duration;

                screenBlocker.color = Color.Lerp(black, no, t);

                elapsed += Time.deltaTime;

                yield return null;
            }

            screenBlocker.color = no;
            screenBlocker.gameObject.SetActive(false);
        }  
    }
    #endregion

    #region Circuits Animations/Grants
    public void CircuitCompleted()
    {
        StartCoroutine(CircuitCompleteRoutine());
    }

    private IEnumerator CircuitCompleteRoutine()
    {
        // PreppedToShow covers the wait before the animation. It flips to
        // CircuitCompletedAnimationShowing when the animation starts, and both flags are public
        // for other components to read.
        CircuitCompletedAnimationPreppedToShow = true;

        // so that bosses/minibosses dont mess with our animation or time
        CombatManager.instance.CombatPaused = true;
        ClickReceiver.instance.disable = true;
        SceneSingleton<IntermittentAdManager>.instance.SetEnabled(false);

        SceneSingleton<BottomMenu>.instance.DismissTab(false);
        SceneSingleton<BottomMenu>.instance.SetTabsEnabled(false);

        // so no guides try to interrupt this thing
        yield return null;

        // wait until any dialogs that need to show a card can close
        while (revealCardDialog.isActiveAndEnabled || GuideManager.instance.GetActiveCharacterDialog() != null)
        {
            yield return null;
        }

        CircuitCompleteAnimation.gameObject.SetActive(true);
        CircuitCompleteAnimation.SetUp();

        CircuitCompletedAnimationShowing = true;
        CircuitCompletedAnimationPreppedToShow = false;

        if (OnCircuitCompleteAnimationBegin != null)
        {
            OnCircuitCompleteAnimationBegin();
        }
        // Nothing in this class clears this flag. The routine waits until another component sets
        // CircuitCompletedAnimationShowing to false.
        while (CircuitCompletedAnimationShowing)
        {
            yield return null;
        }
        if (OnCircuitCompleteAnimationEnd != null)
        {
            OnCircuitCompleteAnimationEnd();
        }

        // Pending packs are opened after the animation and before the rewards listing. The wait
        // below lets their reveal dialogs finish first.
        CircuitsManager.instance.OpenPendingCardPacksForNewCircuit();
        CircuitCompleteAnimation.gameObject.SetActive(false);

        // so that window packs will correctly block displaying this dialog
        yield return null;

        while (revealCardDialog.isActiveAndEnabled || SceneSingleton<DialogManager>.instance.IsAnyDialogShowing() || GuideManager.instance.GetActiveCharacterDialog() != null)
        {
            yield return null;
        }

        // The override is set before showing, so the listing opens on the player's current
        // circuit.
        CircuitRewardsDialog.NextCircuitToDisplayOverride = CircuitsManager.instance.PlayersCurrentCircuit.Identifier;
        GameController.instance.CircuitsRewardsListingDialog.SetDialogVisible(true);

        while (revealCardDialog.isActiveAndEnabled || SceneSingleton<DialogManager>.instance.IsAnyDialogShowing() || GuideManager.instance.GetActiveCharacterDialog() != null)
        {
            yield return null;
        }

        // Combat, clicks, ads and tabs were disabled at the start of this routine. They are
        // restored only here.
        CircuitCompleteAnimation.gameObject.SetActive(false);
        CombatManager.instance.CombatPaused = false;
        ClickReceiver.instance.disable = false;
        SceneSingleton<IntermittentAdManager>.instance.SetEnabled(true);
        SceneSingleton<BottomMenu>.instance.SetTabsEnabled(true);

        // ugh stay busy waiting again until all dialogs finish
        while (revealCardDialog.isActiveAndEnabled || SceneSingleton<DialogManager>.instance.IsAnyDialogShowing() || GuideManager.instance.GetActiveCharacterDialog() != null)
        {
            yield return null;
        }

        // we need to do this a second time since we just purchased possibly a new card pack stage, which would add another environment background to our list, but in
        //  the meantime we've presumably "completed" the circuit
        EnvironmentManager.instance.SetAppropriateEnvironment();
        
        BadgeManager.instance.AddToItemCount(BadgeManager.BadgeLocation.ShopTabOffers, 1);
    }
    #endregion

    #region Prestige Animation
    /// <summary>
    /// The handler is attached before the routine starts, so prestige reward loot rolled during the
    /// animation is presented.
    /// </summary>
    public void Prestige()
    {
        LootTableManager.instance.OnLootRolled += PrestigeRewardLootRolled;
        StartCoroutine(PrestigeRoutine());
    }

    /// <summary>
    /// Pending inventory is cleared after the player prestige call.
    /// </summary>
    public void PrestigeActions()
    {
        PlayerManager.instance.Prestige(true);
        InventoryManager.instance.pendingInventoryDictionary.Clear();
    }

    /// <summary>
    /// Phases run in order: wait for open dialogs, fade the UI out, hold, fade to white, hold, run
    /// the prestige state changes under the white overlay, show type choice, show the post-prestige
    /// dialog, then fade the overlay away. Input, combat, ads and tabs stay disabled throughout and
    /// are re-enabled together at the end.
    /// </summary>
    IEnumerator PrestigeRoutine()
    {
        // wait until any dialogs that need to show a card can close (Legendary Card for instance)
        while (SceneSingleton<DialogManager>.instance.IsAnyDialogShowing())
        {
            yield return null;
        }

        if (OnPrestigeAnimationBegin != null)
        {
            OnPrestigeAnimationBegin();
        }

        CombatManager.instance.CombatPaused = true;
        ClickReceiver.instance.disable = true;
        SceneSingleton<IntermittentAdManager>.instance.SetEnabled(false);
        SceneSingleton<BottomMenu>.instance.SetTabsEnabled(false);

        // setup Prestige animation and block teammate elimination callback
        CanvasTeammateEliminatedIcon.PrestigeAnimationPlaying = true;
        EncounterManager.instance.ClearQueuedDialogs();

        // Fade UI to black
        float elapsed = 0f;
        float duration = PRESTIGE_FADE_OUT_UI_DURATION;// time to fade overlay to black
        float t = 0f;
        while (elapsed < PRESTIGE_FADE_OUT_UI_DURATION)
        {
            t = elapsed / PRESTIGE_FADE_OUT_UI_DURATION;
            // set UI Alpha to what would be inverse of this element completion (Factor: 1 mean complete, 0 means 0 progress)
            SetUIElementAlpha(1.0f- t);

            elapsed += Time.deltaTime;
            yield return null;
        }
        SetUIElementAlpha(0.0f);

        // Wait
        elapsed = 0f;
        yield return new WaitForSeconds(PRESTIGE_WAIT_DURATION);

        // Fade to White
        GameObject whiteFade = new GameObject();
        Image whiteFadeImg = whiteFade.AddComponent<Image>();
        RectTransform whiteFadeRect = whiteFade.GetComponent<RectTransform>();
        CanvasGroup whiteFadeGroup = whiteFade.AddComponent<CanvasGroup>();
        whiteFadeRect.SetParent(dialogCanvas.transform, false);
        whiteFadeRect.anchorMin = Vector2.zero;
        whiteFadeRect.anchorMax = Vector2.one;
        whiteFadeRect.offsetMin = whiteFadeRect.offsetMax = Vector2.zero;
        whiteFadeImg.color = Color.white;

        // A new CanvasGroup starts at alpha 1. The first pass sets alpha to 0/1 = 0 before the
        // first yield, so the overlay never renders at full white early.
        while (elapsed < PRESTIGE_FADE_TO_WHITE_DURATION)
        {
            float alpha = (elapsed/PRESTIGE_FADE_TO_WHITE_DURATION);
            whiteFadeGroup.alpha = alpha;

            elapsed += Time.deltaTime;
            yield return null;
        }
        // fade overlay should now be completely white
        whiteFadeGroup.alpha = 1f;

        // Wait White
        elapsed = 0f;
        yield return new WaitForSeconds(PRESTIGE_WAIT_WHITE_SCREEN_DURATION);

        // Prestige callback
        if (OnPrestigeAnimationEnd != null)
        {
            OnPrestigeAnimationEnd();
        }

        // Captured ahead of the circuit, environment and player prestige calls below, so the
        // dialog gets the count from before those calls run.
        postPrestigeDialog.cachedStagesCompleted = PlayerManager.instance.GetStagesCompleted();
        CircuitsManager.instance.OnPrestige();
        EnvironmentManager.instance.OnPrestige();
        PrestigeActions();

        whiteFadeImg.color = Color.black;
        // The overlay is reused as a 0.8-alpha black backdrop. It is placed one index after
        // BottomMenu among the dialog canvas children, so anything added later draws above it.
        whiteFadeImg.transform.SetSiblingIndex(SceneSingleton<BottomMenu>.instance.transform.GetSiblingIndex() + 1);

        float postPrestigeAlpha = 0.8f;
        whiteFadeGroup.alpha = postPrestigeAlpha;

        chooseTypeDialog.LoadAndShow(null, false);
        SetUIElementAlpha(1f);
        // Removed here as well, because PrestigeRewardLootRolled returns without unsubscribing
        // when the reveal dialog no longer exists.
        LootTableManager.instance.OnLootRolled -= PrestigeRewardLootRolled;
        while (revealCardDialog.isActiveAndEnabled || chooseTypeDialog.isShowing)
        {
            yield return null;
        }

        postPrestigeDialog.gameObject.SetActive(true);
        yield return postPrestigeDialog.PresentAnimationRoutine();

        CanvasGroup postPrestigeGroup = postPrestigeDialog.GetComponent<CanvasGroup>();

        whiteFadeGroup.alpha = postPrestigeAlpha;
        duration = 0.5f;
        elapsed = 0f;
        while (elapsed < duration)
        {
            t = elapsed / duration;
            // At t = 0.5 the overlay is at 0.4 and the post-prestige dialog at 0.5. Both reach 0
            // together.
            whiteFadeGroup.alpha = postPrestigeAlpha * (1 - t);
            postPrestigeGroup.alpha = (1 - t);

            elapsed += Time.deltaTime;

            yield return null;
        }

        GameObject.Destroy(whiteFade);
        postPrestigeDialog.gameObject.SetActive(false);
        // Alpha is reset after deactivating, so the next presentation starts fully visible.
        postPrestigeGroup.alpha = 1f;

        // prestige animation finished. remove blockage
        CanvasTeammateEliminatedIcon.PrestigeAnimationPlaying = false;
        CombatManager.instance.CombatPaused = false;
        ClickReceiver.instance.disable = false;
        SceneSingleton<IntermittentAdManager>.instance.SetEnabled(true);
        SceneSingleton<BottomMenu>.instance.SetTabsEnabled(true);

        // allow the event token dialog to do the final UI update
        liveEventsDialog.PlayerPrestigeFinished();

        // While the live events dialog is open, the teammate panel effect and the post-prestige
        // guide are not started here.
        if (!liveEventsDialog.gameObject.activeInHierarchy)
        {
            StartCoroutine(PrestigeTeammatePanelAnimation());
            // no event is automatically unpausing, so it is ok to display the guide by ourselves
            if (PostPrestigeGuide.instance.CanGuideStart())
            {
                PostPrestigeGuide.instance.GuideStart();
            }
        }

        // may or may not start returning players back on starting instance if he is currently faced with one
        EncounterManager.instance.OnPrestige();
    }

    IEnumerator PrestigeTeammatePanelAnimation()
    {
        AudioManager.instance.PlaySound(AudioManager.instance.prestigeCharge, AudioManager.NormalPriority);

        // Preparation for glowing FX and vibration animations:
        AlliedCombatantPanel[] acPanels = teammatePanel.GetComponentsInChildren<AlliedCombatantPanel>();

        // Shared by the shake iterations and the glow loop. Each frame of the 25 spawns one burst
        // per occupied panel, so 3 occupied panels produce 75 bursts.
        int numberOfSteps = 25;
        // S H A K E
        GoTweenFlow vibrateObj = new GoTweenFlow();

        // Positions are saved for every panel, including unoccupied ones, so indices match
        // acPanels for the restore at the end.
        Vector2[] origPos = new Vector2[acPanels.Count()];
        for (int i = 0; i < acPanels.Count(); ++i)
        {
            origPos[i] = (Vector2)acPanels[i].transform.localPosition;
            if (acPanels[i].state != AlliedCombatantPanel.State.Occupied)
            {
                continue;
            }
            GoTweenConfig shakeConfig = new GoTweenConfig();
            shakeConfig.shake(new Vector3(3, 5), GoShakeType.Position, 1, true);
            shakeConfig.setIterations(numberOfSteps, GoLoopType.PingPong);

            vibrateObj.insert(0f, new GoTween(acPanels[i].rectTransform, .1f, shakeConfig));
        }

        vibrateObj.play();

        AudioManager.instance.PlaySound(AudioManager.instance.prestigeCharge, AudioManager.NormalPriority);
        // G L O W I N G

        int count = 0;

        while (count < numberOfSteps)
        {
            for (int i = 0; i < acPanels.Count(); ++i)
            {
                if (acPanels[i].state != AlliedCombatantPanel.State.Occupied)
                {
                    continue;
                }

                GameObject burst = (GameObject)Instantiate(Resources.Load ("Prefabs/FX/FXCardUpgrade2"));
                burst.transform.SetParent(acPanels[i].transform);
                Rect panelBounds = acPanels[i].rectTransform.rect;
                burst.transform.localPosition = new Vector2(UnityEngine.Random.Range(panelBounds.width * -0.5f, panelBounds.width * 0.5f), UnityEngine.Random.Range(panelBounds.height * -0.5f, panelBounds.height * 0.5f));

                ParticleSystemRenderer[] renderers = burst.GetComponentsInChildren<ParticleSystemRenderer>();
                for (int rendererIndex = 0; rendererIndex < renderers.Length; ++rendererIndex)
                {
                    var renderer = renderers[rendererIndex];
                    // Particle sorting is offset by the HUD canvas order and placed on its layer,
                    // so bursts draw over that canvas. A renderer order of 2 on a HUD order of 10
                    // becomes 12.
                    renderer.sortingOrder = renderer.sortingOrder + hudCanvas.sortingOrder;
                    renderers[rendererIndex].sortingLayerID = hudCanvas.sortingLayerID;
                }
            }

            yield return null;
            ++count;
        }

        // Completing the flow ends the shake early. Positions are then written back, because
        // shaking moves localPosition.
        vibrateObj.complete();

        for (int i = 0; i < acPanels.Count(); ++i)
        {
            acPanels[i].transform.localPosition = (Vector3)origPos[i];
        }
    }
    #endregion

    #region CashAnimation

    //this function gets an overriden version of a set of variables so that we can begin with a view of cash animation settings
    public void PresentCurrencyAnimation(Vector3 startingWorldPosition, FloatingCurrency.FloatingCurrencyType type, Action callback = null, float desiredZ = 8f, float relativeStrength = 1.0f, Vector3? overrideDestination = null, List<Vector3> overrideBezierPoints = null)
    {
        // Event tokens skip the animation entirely, but the callback still runs immediately.
        // Callers that redeem currency in the callback still get paid.
        if (type == FloatingCurrency.FloatingCurrencyType.EventToken)
        {
            if (callback != null)
            {
                callback();
            }

            return;
        }

        Vector3 destination = Vector3.zero;
        if (overrideDestination != null)
        {
            destination = overrideDestination.Value;
        }
        else
        {
            destination = DefaultFloatingCurrencyDestination(type);
        }
        // Both ends of the flight use desiredZ, which defaults to 8.
        destination.z = desiredZ;

        var currencyConfig = new FloatingCurrencyConfig();
        currencyConfig.type = type;
        currencyConfig.startPosition = new Vector3(startingWorldPosition.x, startingWorldPosition.y, desiredZ);
        currencyConfig.destination = destination;
        currencyConfig.desiredZ = desiredZ;
        currencyConfig.relativeStrength = relativeStrength;
        currencyConfig.overrideBezierPoints = overrideBezierPoints;
        currencyConfig.callback = callback;
        currencyConfig.burstParent = iconLayerCanvas;
        StartCoroutine(CurrencyAnimation(currencyConfig));
    }

    //This one is the thorough way to call into the cash animation. Just populate the floating currency config with the proper parameters, the rest is taken care of
    public void PresentCurrencyAnimation(FloatingCurrencyConfig currencyConfig)
    {
        // Unlike the position-based overload, event tokens do not return early here. They still
        // animate, and the per-batch event point sound plays in CurrencyAnimation. Only gold gets
        // a sound at this point.
        if (currencyConfig.type == FloatingCurrency.FloatingCurrencyType.EventToken)
        {
            // event tokens do not have a floating currency effect
        }
        else if (currencyConfig.type == FloatingCurrency.FloatingCurrencyType.Gold)
        {
            AudioManager.instance.PlaySound(AudioManager.instance.goldEarned, AudioManager.NormalPriority);
        }

        // The destination is nullable here. When it is missing, it is resolved by currency type.
        if (currencyConfig.destination == null)
        {
            // if there is no specified destination, use the cash container for the Cash and Gold currencies, and the PerkPointDisplay for the PerkPoint currency
            currencyConfig.destination = DefaultFloatingCurrencyDestination(currencyConfig.type);
        }

        if (currencyConfig.burstParent == null)
        {
            currencyConfig.burstParent = iconLayerCanvas;//The Burst Canvas is set underneeth the dialog canvas, hence it's always visible
        }

        StartCoroutine(CurrencyAnimation(currencyConfig));
    }

    // this is the main cash animation coroutine all the other public functions call into to create currency burst effects throughout the UI
    public IEnumerator CurrencyAnimation(FloatingCurrencyConfig currencyConfig)
    {
        int batchCount = currencyConfig.batchSize;

        // Vector3 == in Unity compares approximately, so a destination equal to the perk display
        // point counts as the default. The display is only forced visible when the floaters fly to
        // it.
        if (currencyConfig.type == FloatingCurrency.FloatingCurrencyType.PerkPoint && currencyConfig.destination == DefaultFloatingCurrencyDestination(currencyConfig.type))
        {
            // currency display could be hidden if the elements are transient in nature. this will guarantee the user sees what they are getting
            perkPointDisplay.gameObject.SetActive(true);
        }

        // create all the currency we're about to gift to the player
        currencyConfig.GenerateFloatingCurrency();
        // iterate over the fresh spawned floating elements
        for (int i = 0; i < currencyConfig.currencyBurst.Count; i++)
        {
            var currFab = currencyConfig.currencyBurst[i];
            // set the starting position for the floater to the burst location, then throw it at it's destination. the main logic happens in `FloatingCurrency.Animate()`
            currFab.transform.position = currencyConfig.startPosition.GetValueOrDefault();
            currFab.Animate(currencyConfig.destination.Value);

            // play a round of sound effects every `2*batchCount`
            if (i % (batchCount * 2) == 0)
            {
                // Cash and gold get no per-batch sound here.
                if (currFab.currencyType == FloatingCurrency.FloatingCurrencyType.EventToken)
                {
                    AudioManager.instance.PlaySound(AudioManager.instance.eventPointEarned, AudioManager.NormalPriority);
                }
                else if (currFab.currencyType == FloatingCurrency.FloatingCurrencyType.Shard)
                {
                    AudioManager.instance.PlaySound(AudioManager.instance.shardTick, AudioManager.NormalPriority);
                }
                else if (currFab.currencyType == FloatingCurrency.FloatingCurrencyType.PerkPoint)
                {
                    AudioManager.instance.PlaySound(AudioManager.instance.perkPointEarned, AudioManager.NormalPriority);
                }
            }
            // for each batch size (`batchCount`) pause for a frame which will allow the floating elements to spawn into their starburst formation
            if (i % batchCount == batchCount - 1)
            {
                yield return null;
            }
        }
    }

    public Vector3 DefaultFloatingCurrencyDestination(FloatingCurrency.FloatingCurrencyType type)
    {
        Vector3 destination = Vector3.zero;
        switch (type)
        {
            case FloatingCurrency.FloatingCurrencyType.PerkPoint:
                destination = perkPointDisplay.currencyDestination;
                break;
            case FloatingCurrency.FloatingCurrencyType.Cash:
            case FloatingCurrency.FloatingCurrencyType.Gold:
            case FloatingCurrency.FloatingCurrencyType.EventToken:
            default:
                // Every type other than PerkPoint lands on the cash container. Its icon is used
                // when present, otherwise the container's own position.
                var currencyIcon = mainCashContainer.CurrencyIcon;
                if (currencyIcon == null)
                {
                    destination = mainCashContainer.transform.position;
                }
                else
                {
                    destination = currencyIcon.transform.position;
                }
                break;
        }

        return destination;
    }
    #endregion

    /// <summary>
    /// Called when emptying back button event stack, that is last thing that pressed back. Used for Android quitting stuff mostly
    /// </summary>
    public void OnEmptyStackBackButtonPressed()
    {
        EditorLog.Log("Back button hit on canvas -- Attempt to exit");
        if (Application.platform == RuntimePlatform.Android)
        {
            GenericPopup popup = GetGenericPopup();
            popup.ShowDialog(LocalizationManager.GetTermTranslation("Dialogs/ConfirmExit"),
                  true,
                  delegate(bool dialogResult)
                  {
                      if (dialogResult)
                      {
                          // moveTaskToBack(true) sends the activity to the background instead of
                          // quitting. On other platforms this back press does nothing.
                          AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
                          activity.Call<bool>("moveTaskToBack", true);
                      }
                  });
        }
    }

    /// <summary>
    /// Called for when an opponent is knocked out
    /// </summary>
    public void OnOpponentKnockedOut(Opponent opp, double reward)
    {
        var cashConfig = new FloatingCurrencyConfig();
        cashConfig.type = FloatingCurrency.FloatingCurrencyType.Cash;
        // Fixed burst origin. The strength is 0.2 in boss-only mode, 1.0 for bosses and 0.5
        // otherwise. Coins are redeemed in the callback, not here.
        cashConfig.startPosition = new Vector3(0, 4.2f);
        cashConfig.callback = () =>
        {
            InventoryManager.instance.RedeemPendingCurrency("coin", reward, true, 8);
        };
        cashConfig.desiredZ = 15;
        cashConfig.relativeStrength = CombatManager.instance.BossOnlyActive() ? 0.2f : ((opp.IsBoss) ? 1.0f : 0.5f);
        cashConfig.burstRadius = 2.6f;
        PresentCurrencyAnimation(cashConfig);

        // Post-boss guides are checked only for bosses outside boss-only mode.
        if (!CombatManager.instance.BossOnlyActive() && opp.IsBoss)
        {
            StartCoroutine(CheckPostBossGuides());
        }
    }

    private IEnumerator CheckPostBossGuides()
    {
        // delay the post boss guides for 1 second, which is just enough to allow the coin burst animation to finish before displaying a modal dialog
        yield return new WaitForSeconds(1);

        // At most one guide starts, and the perk guide takes precedence.
        if (PerkGuide.instance.CanGuideStart())
        {
            PerkGuide.instance.GuideStart();
        }
        else if (ObjectivesGuide.instance.CanGuideStart())
        {
            ObjectivesGuide.instance.GuideStart();
        }
    }

    /// <summary>
    /// Displays the purchase pack dialog
    /// </summary>
    public void ShowBackedPurchasePrompt(Package closestPackage, Package recommendedPackage, InventoryManager.BackedPurchaseCallback callback)
    {
        // A prompt arriving while the dialog is open is dropped, and its callback is not invoked
        // here.
        if (backedPurchaseDialog.gameObject.activeInHierarchy)
        {
            return;
        }

        backedPurchaseDialog.gameObject.GetComponent<GenericDialog>().SetDialogVisible(true);
        backedPurchaseDialog.ClosestPackage = closestPackage;
        backedPurchaseDialog.RecommendedPackage = recommendedPackage;
        backedPurchaseDialog.PurchaseCallback = callback;

        backedPurchaseDialog.UpdatePackages();
    }

    /// <summary>
    /// Called whenever an IAP package purchase fails
    /// </summary>
    private void OnPackagePurchaseFailed(Package package, bool userCancelled, string reason)
    {
        // A user cancellation shows nothing. One specific reason string switches to the validation
        // error text.
        if (!userCancelled)
        {
            string err = "General/PurchaseError";

            if (reason.Equals("unable_to_reach_playfab"))
            {
                err = "General/PurchaseValidationError";
            }

            GameController.instance.GetGenericPopup().ShowDialog(LocalizationManager.GetTermTranslation(err), false);
        }
    }

    public void PlayerUsedSpecial(double damage)
    {
        Player player = PlayerManager.instance.Player;
        string teamSigMoveText = LocalizationManager.GetTermTranslation(GameController.SIGNATURE_MOVE_TERM_PREFIX + player.Identifier);
        // The localized text must contain the {[MOVE_NAME]} placeholder for the upper-cased move
        // name to appear.
        teamSigMoveText = teamSigMoveText.Replace("{[MOVE_NAME]}", player.SignatureMoveName.ToUpper());

        // don't wait for the guides to finish, or slide in the team sig move, always show it
        SigMoveEpicElement epicSigMove = SceneSingleton<BigTextManager>.instance.EnqueueText(teamSigMoveText, player.GetCombatantType().Color, BigTextManager.EpicStyle.SigMove, true, true, 0.1f, EpicElement.EndAnimation.FadeOutAndSlideUp, 0) as SigMoveEpicElement;
        epicSigMove.SetSigMoveType(player.GetCombatantType());

        // The ticker line is added only after the guide has finished.
        if (GuideManager.instance.HasGuideFinished())
        {
            // if we have finished the player guide, even though it is the only teammate we've hired and the team uses the same damage as the player
            SigMoveEpicElement epicTeammateSigMove = SceneSingleton<BigTextManager>.instance.EnqueueText(player.GetSignatureMoveTickerText(), player.GetCombatantType().Color, BigTextManager.EpicStyle.SigMove, true, true, 0.1f, EpicElement.EndAnimation.FadeOutAndSlideUp, 44) as SigMoveEpicElement;
            epicTeammateSigMove.SetSigMoveType(player.GetCombatantType());
        }
    }

    private void TeammateUsedSpecial(Teammate teammate, double damage)
    {
        Color color = teammate.GetCombatantType().Color;
        string sigMoveText = LocalizationManager.GetTermTranslation(GameController.SIGNATURE_MOVE_TERM_PREFIX + teammate.Identifier).ToUpper();

        SigMoveEpicElement epicSigMove = SceneSingleton<BigTextManager>.instance.EnqueueText(sigMoveText, color, BigTextManager.EpicStyle.SigMove, true, true, 0.1f, EpicElement.EndAnimation.FadeOutAndSlideUp, 0) as SigMoveEpicElement;
        epicSigMove.SetSigMoveType(teammate.GetCombatantType());

        if (GuideManager.instance.HasGuideFinished())
        {
            SigMoveEpicElement epicTeammateSigMove = SceneSingleton<BigTextManager>.instance.EnqueueText(teammate.GetSignatureMoveTickerText(), color, BigTextManager.EpicStyle.SigMove, true, true, 0.1f, EpicElement.EndAnimation.FadeOutAndSlideUp, 44) as SigMoveEpicElement;
            epicTeammateSigMove.SetSigMoveType(teammate.GetCombatantType());
        }
    }

    private void OpponentChanged(Opponent opponent)
    {
        // In boss-only mode, the only banner is the start banner for a boss with no defeats yet.
        // All other banners are skipped.
        if (CombatManager.instance.BossOnlyActive())
        {
            if (opponent.IsBoss && CombatManager.instance.BossOnlyNumDefeated == 0)
            {
                SceneSingleton<BigTextManager>.instance.EnqueueTerm(null, opponent.GetCombatantType().Color, BigTextManager.EpicStyle.BossOnlyStart, false, false);
            }

            return;
        }

        // Regular opponents get no banner. Minibosses get one with null text, and bosses get one
        // with their name term.
        switch (opponent.OppType)
        {
            case Opponent.OpponentType.Miniboss:
                if (GuideManager.instance.HasGuideFinished())
                {
                    SceneSingleton<BigTextManager>.instance.EnqueueText(null, opponent.GetCombatantType().Color, BigTextManager.EpicStyle.MainEvent, false);
                }
                break;
            case Opponent.OpponentType.Boss:
                if (GuideManager.instance.HasGuideFinished())
                {
                    SceneSingleton<BigTextManager>.instance.EnqueueTerm(opponent.GetNameTerm(), opponent.GetCombatantType().Color, BigTextManager.EpicStyle.MainEvent, false);
                }
                break;
        }
    }
}
