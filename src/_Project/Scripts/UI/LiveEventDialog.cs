/*
 * Runs the dialog for one live event. SetLiveEvent stores the event and builds its prize rows
 * through SetupUI. RefreshLiveEvent then shows one of three states: the join prompt, the info
 * panel with the leaderboard, or the collect panel once a joined event has ended. Update rewrites
 * the countdown once per whole second. Joining goes through a prestige prompt: the answer is kept
 * in waitingToJoinEvent, and PlayerPrestigeFinished only asks LiveEventsManager to join when that
 * answer was yes. CollectButtonClicked pays out the reward tier, drops the event reference and
 * hides the dialog.
 */
using I2.Loc;
using IdleEngine.Models;
using IdleEngine.Modules;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Helpers;
using System.Collections;
using UnityEngine.Purchasing;

public class LiveEventDialog : MonoBehaviour
{
    [SerializeField] Text nameText;
    [SerializeField] Text descriptionText;
    [SerializeField] Text timeDescText;
    [SerializeField] Text timeText;
    [SerializeField] Image eventImage;
    [SerializeField] Text instructionsText;
    [SerializeField] GameObject leaderboardCellContainer;
    [SerializeField] LeaderboardCell leaderboardCell;
    [SerializeField] WrestlerTabButton prizeButton;
    [SerializeField] WrestlerTabButton leaderboardButton;
    [SerializeField] ScrollRect prizeScroll;
    [SerializeField] ScrollRect leaderScroll;
    [SerializeField] GameObject joinContainer;
    [SerializeField] Button joinButton;
    [SerializeField] GameObject infoPanel;
    [SerializeField] GameObject collectPanel;
    [SerializeField] PrizePanel collectPrizePanel;
    [SerializeField] Text collectRankText;
    [SerializeField] Button collectButton;
    [SerializeField] PrizePanel prizePanelPrefab;
    [SerializeField] LeaderboardCell leaderboardCellPrefab;
    [SerializeField] Sprite youBg;
    /// <summary>
    /// The event on show. It is null until SetLiveEvent runs and is set back to null after
    /// collecting, which makes Update and RefreshLiveEvent do nothing.
    /// </summary>
    LiveEvent liveEvent;
    /// <summary>
    /// The prize row for the player's current tier, marked with youBg. It is the scroll target when
    /// the prize tab is opened.
    /// </summary>
    PrizePanel currentPrizePanel;
    LeaderboardCell currentLeaderboardCell;
    /// <summary>
    /// Holds whole seconds of unscaled time. Update only does work when the integer changes, so
    /// 12.3 and 12.9 count as the same tick and 13.0 starts a new one.
    /// </summary>
    int lastTime;
    int newTime;
    /// <summary>
    /// Holds the player's answer from PlayerPrestiged. PlayerPrestigeFinished acts only when it is
    /// true and then clears it.
    /// </summary>
    bool waitingToJoinEvent;
    /// <summary>
    /// Set after a survival-mode event is joined. The next OnDisable shows the rules popup once and
    /// clears the flag.
    /// </summary>
    bool showSurvivalRulesDialogue;

    private static string LOC_TIME_TO_JOIN = "Dialogs/LiveEvent/TimeLeftToJoin";
    private static string LOC_EVENT_ENDED = "Dialogs/LiveEvent/EventEnded";
    private static string LOC_TIME_REMAINING = "Dialogs/LiveEvent/TimeRemaining";

    /// <summary>
    /// Holds the non-loot-drop rewards of one collection. It is cleared at the start and end of
    /// CollectButtonClicked, so it is empty outside that call.
    /// </summary>
    List<CurrencyGrant> pendingGrants = new List<CurrencyGrant>();

    /// <summary>
    /// Handler for LiveEventsManager updates; the bool is ignored. While the dialog is inactive the
    /// refresh is skipped, and OnEnable refreshes instead.
    /// </summary>
    void LiveEventsUpdated(bool b)
    {
        if (gameObject.activeInHierarchy)
            RefreshLiveEvent();
    }

    void Start()
    {
        LiveEventsManager.instance.OnLiveEventsUpdated += LiveEventsUpdated;
        BackendManager.instance.OnAssetBundleLoaded += OnAssetBundleDownloaded;

        collectButton.onClick.AddListener(CollectButtonClicked);
        joinButton.onClick.AddListener(JoinButtonPressed);

        // On the prize tab, the player's pinned leaderboard cell shows only after joining, and the
        // list scrolls to the highlighted tier.
        prizeButton.OnTabClicked += () =>
        {
           leaderboardCellContainer.SetActive(liveEvent != null &&  liveEvent.HasJoined());
           if(currentPrizePanel != null)
            StartCoroutine(ScrollTo(prizeScroll, currentPrizePanel.transform as RectTransform));
        };

        // The leaderboard tab hides the pinned player cell and scrolls to the player's own row, if
        // one was found.
        leaderboardButton.OnTabClicked += () =>
        {
            leaderboardCellContainer.SetActive(false);
            if (currentLeaderboardCell != null)
                StartCoroutine(ScrollTo(leaderScroll, currentLeaderboardCell.transform as RectTransform));
        };

        // The dialog starts on the prize tab.
        prizeButton.OnClick();

        GuideManager.instance.SetComponentForKey("JoinLiveEventButton", joinButton, true);
        if (LiveEventsGuide.instance.CanGuideStart())
            LiveEventsGuide.instance.GuideStart();
    }

    /// <summary>
    /// If an event is already set, it is refreshed on every re-enable. On the first enable
    /// liveEvent is still null, so nothing is refreshed.
    /// </summary>
    void OnEnable()
    {
        if (liveEvent != null)
            RefreshLiveEvent();

        if (prizeButton.gameObject.activeInHierarchy)
            prizeButton.OnClick();
    }

    void OnDisable()
    {
        if(showSurvivalRulesDialogue)
        {
            showSurvivalRulesDialogue = false;
            GameController.instance.GetGenericPopup().ShowDialog(LocalizationManager.GetTermTranslation("Dialogs/SurvivalEvent/SurvivalExplanationBody"), LocalizationManager.GetTermTranslation("Dialogs/SurvivalEvent/SurvivalExplanationHeader"));
        }
    }

    void OnDestroy()
    {
        LiveEventsManager.instance.OnLiveEventsUpdated -= LiveEventsUpdated;
        BackendManager.instance.OnAssetBundleLoaded -= OnAssetBundleDownloaded;
    }

    private void Update()
    {
        // Truncates to whole seconds to make the one-tick-per-second check below.
        newTime = (int)Time.unscaledTime;
        if (newTime != lastTime && liveEvent != null)
        {
            if (liveEvent.HasJoined())
            {
                // A joined event that has ended refreshes once to switch to the collect panel. The
                // activeInHierarchy guard stops a refresh every second after that.
                if (liveEvent.TimeLeft() <= 0)
                {
                    if(!collectPanel.activeInHierarchy)
                        RefreshLiveEvent();

                    timeDescText.GetComponent<Localize>().SetTerm(LOC_EVENT_ENDED);
                    timeText.gameObject.SetActive(false);
                }
                else
                {
                    timeDescText.GetComponent<Localize>().SetTerm(LOC_TIME_REMAINING);
                    timeText.gameObject.SetActive(true);
                    timeText.text = StringFormatter.TimeStringForSeconds((int)liveEvent.TimeLeft());
                }
            }
            else
            {
                // Before joining, the countdown runs to liveEvent.end measured against
                // BackendManager's time. The cast truncates, so 89.7 seconds shows as 89. Once the
                // time is up, joining is disabled.
                var t = liveEvent.end.Subtract(BackendManager.instance.GetTime());
                if (t.TotalSeconds > 0)
                {
                    timeDescText.GetComponent<Localize>().SetTerm(LOC_TIME_TO_JOIN);
                    timeText.gameObject.SetActive(true);
                    timeText.text = StringFormatter.TimeStringForSeconds((int)t.TotalSeconds);
                }
                else
                {
                    timeDescText.GetComponent<Localize>().SetTerm(LOC_EVENT_ENDED);
                    timeText.gameObject.SetActive(false);
                    joinButton.interactable = false;
                }
            }
            lastTime = newTime;
        }
    }

    /// <summary>
    /// The dialog is always made visible and refreshed. The prize rows are rebuilt only when a
    /// different event instance is passed in.
    /// </summary>
    public void SetLiveEvent(LiveEvent liveEvent)
    {
        gameObject.GetComponent<GenericDialog>().SetDialogVisible(true);
        if (this.liveEvent != liveEvent)
        {
            this.liveEvent = liveEvent;
            SetupUI();
        }
        RefreshLiveEvent();
    }

    /// <summary>
    /// Sets the title, description and image, then matches the prize rows to config.rewardTiers.
    /// The loop runs to the larger of the two counts: extra rows are destroyed, missing rows are
    /// created from the prefab, and existing rows are reused. Tiers are numbered from 1. For
    /// example, 3 tiers and 5 rows update rows 0 to 2 and destroy rows 3 and 4.
    /// </summary>
    void SetupUI()
    {
        var container = GetComponentInParent<GenericDialog>();
        if (container != null)
        {
            container.SetTitleText(LocalizationManager.GetTermTranslation(liveEvent.config.GetNameTerm()));
        }
        descriptionText.GetComponent<Localize>().SetTerm(liveEvent.config.GetLongDescriptionTerm());

        eventImage.sprite = SpriteManager.instance.GetSprite (liveEvent.config.icon);

        var prizes = prizeScroll.content.GetComponentsInChildren<PrizePanel>();
        for (int i = 0; i < liveEvent.config.rewardTiers.Count || i < prizes.Length; i++)
        {
            if(i >= liveEvent.config.rewardTiers.Count)
            {
                Destroy(prizes[i].gameObject);
            }
            else if (i >= prizes.Length)
            {
                var prize = Instantiate(prizePanelPrefab);
                prize.transform.SetParent(prizeScroll.content.transform, false);
                prize.SetRewardTier(liveEvent.config.rewardTiers[i], i + 1);
            }
            else
            {
                var prize = prizes[i];
                prize.SetRewardTier(liveEvent.config.rewardTiers[i], i+1);
            }
        }
    }

    /// <summary>
    /// Any loaded bundle, whatever its name, rebuilds the prize rows and refreshes the state.
    /// </summary>
    public void OnAssetBundleDownloaded(string bundle)
    {
        SetupUI();
        RefreshLiveEvent();
    }

    /// <summary>
    /// Chooses the visible state from HasJoined and TimeLeft. Joined and ended shows the collect
    /// panel. Joined and running shows the info panel, highlights the tier and fills the
    /// leaderboard. Not joined shows the join button, enabled only before the end time.
    /// </summary>
    public void RefreshLiveEvent()
    {
        if (liveEvent == null)
            return;

        var hasJoined = liveEvent.HasJoined();
        joinContainer.SetActive(!hasJoined);
        // The pinned player cell appears only after joining and only while the prize list is
        // showing.
        leaderboardCellContainer.SetActive(hasJoined && prizeScroll.gameObject.activeInHierarchy);

       if (hasJoined)
       {
            leaderboardButton.SetInteractable(true);
            //Setup leaderboard cell 
            leaderboardCell.SetEntryData(liveEvent.playerEntry, liveEvent.playerRank);

            // May be null, for example when the player's rank fits no tier. Both branches below
            // handle that by hiding or skipping the prize panel.
            var rewardTier = liveEvent.GetCurrentRewardTier();
            if (liveEvent.TimeLeft() <= 0)
            {
                //Setup colet panel
                collectPanel.SetActive(true);
                infoPanel.SetActive(false);
                // The collect button stays hidden once the reward has been claimed. It is
                // re-enabled here because CollectButtonClicked disables it.
                collectButton.gameObject.SetActive(!liveEvent.ClaimedReward());
                collectButton.interactable = true;
                collectRankText.GetComponent<LocalizationParamsManager>().SetParameterValue("RANK", liveEvent.playerRank.ToString(InventoryManager.instance.GetCultureInfo()));
                if (rewardTier != null)
                {
                    collectPrizePanel.gameObject.SetActive(true);
                    // Passes 0 as the tier number shown on the collect panel's prize.
                    collectPrizePanel.SetRewardTier(rewardTier, 0);
                }
                else
                {
                    collectPrizePanel.gameObject.SetActive(false);
                }
            }
            else
            {
                collectPanel.SetActive(false);
                infoPanel.SetActive(true);
                if (rewardTier != null)
                {
                    // Picks the prize row at the tier's index in config. This relies on the rows
                    // being in the same order as rewardTiers, as SetupUI builds them. When the
                    // tier changes, the old row's highlight is cleared.
                    var index = liveEvent.config.rewardTiers.IndexOf(rewardTier);
                    var prize = prizeScroll.content.GetComponentsInChildren<PrizePanel>()[index];
                    prize.backgroundImage.overrideSprite = youBg;
                    if (currentPrizePanel != null && prize != currentPrizePanel)
                    {
                        currentPrizePanel.backgroundImage.overrideSprite = null;
                    }
                    currentPrizePanel = prize;
                }
                var cells = leaderScroll.content.GetComponentsInChildren<LeaderboardCell>();
                // Matches leaderboard cells to entries in the same way as the prize rows, with
                // ranks starting at 1. Destroyed cells leave cell null, so they are skipped by the
                // player check. The row whose playerId matches the PlayFab id becomes the scroll
                // target.
                for (int i = 0; i < liveEvent.leaderboard.Count || i < cells.Length; i++)
                {
                    LeaderboardCell cell = null;
                    if (i >= liveEvent.leaderboard.Count)
                    {
                        Destroy(cells[i].gameObject);
                    }
                    else if (i >= cells.Length)
                    {
                        cell = Instantiate(leaderboardCellPrefab);
                        cell.transform.SetParent(leaderScroll.content.transform, false);
                        cell.SetEntryData(liveEvent.leaderboard[i], i+1);
                    }
                    else
                    {
                        cell = cells[i];
                        cell.SetEntryData(liveEvent.leaderboard[i], i+1);
                    }
                    if(cell != null && cell.entryData.playerId == BackendManager.instance.playfabID)
                    {
                        currentLeaderboardCell = cell;
                    }
                }
            }
        }
        else
        {
            leaderboardButton.SetInteractable(false);

            collectPanel.SetActive(false);
            infoPanel.SetActive(true);

            var t = liveEvent.end.Subtract(BackendManager.instance.GetTime());
            if (t.TotalSeconds <= 0)
            {
                joinButton.interactable = false;
            }
            else
            {
                joinButton.interactable = true;
                joinButton.GetComponentInChildren<Localize>().SetTerm("Dialogs/LiveEvent/JoinEvent");
            }
        }
    }

    /// <summary>
    /// Waits one frame before reading sizes. The target is taken as pos = localPosition.y −
    /// height/2, and the normalized position as 1 + pos/contentHeight. For example, content 1000
    /// tall with a cell at y −300 and height 100 gives −350 and so 0.65.
    /// </summary>
    IEnumerator ScrollTo(ScrollRect scrollRect, RectTransform trans)
    {
        if (scrollRect == null)
            yield break;

        yield return null;

        float totalSize = scrollRect.content.rect.height;

        float pos = trans.localPosition.y - trans.rect.height / 2.0f;
        scrollRect.verticalNormalizedPosition = 1 + pos / totalSize;
    }

    /// <summary>
    /// Only works for an active event that has not been joined. The load callback hooks
    /// PlayerPrestiged to the prestige dialog and presents it. Note that another lambda is added to
    /// OnLoadComplete on each press.
    /// </summary>
    public void JoinButtonPressed()
    {
        if (liveEvent.IsActive() && !liveEvent.HasJoined())
        {
            gameObject.GetComponent<GenericDialog>().SetDialogVisible(false);

            var prestigeDialog = GameController.instance.prestigeDialog;
            prestigeDialog.OnLoadComplete += (GameObject go) =>
            {
                var p = go.GetComponent<PrestigeDialog>();
                p.OnUserResponse += PlayerPrestiged;
                p.Present(true);
            };
            prestigeDialog.LoadAndShow("Dialogs/Prestige/TitleEvents", false);
        }
    }

    /// <summary>
    /// Unsubscribes itself first and stores the answer. If the player agreed and a pending count
    /// was saved, the num_prestiges record is restored from it. Otherwise the current record is
    /// saved as pending. The key is deleted only after a successful join.
    /// </summary>
    public void PlayerPrestiged(bool prestiged)
    {
        PrestigeDialog p = null;
        if (GameController.instance.prestigeDialog.gameObject != null)
            p = GameController.instance.prestigeDialog.gameObject.GetComponent<PrestigeDialog>();
        if (p != null)
        {
            p.OnUserResponse -= PlayerPrestiged;
        }

        waitingToJoinEvent = prestiged;
        if (waitingToJoinEvent && PlayerPrefs.HasKey("num_prestiges_pending"))
        {
            AchievementManager.instance.SetRecord("num_prestiges", PlayerPrefs.GetInt("num_prestiges_pending"));
        }
        else
        {
            PlayerPrefs.SetInt("num_prestiges_pending", (int)AchievementManager.instance.GetRecord("num_prestiges"));
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Does nothing unless the player agreed to prestige. While the join request runs, the button
    /// is disabled and shows the joining text. A failure shows an error popup whose reply restores
    /// the button. A success flags the survival popup if needed, deletes the pending prestige key
    /// and refreshes.
    /// </summary>
    public void PlayerPrestigeFinished()
    {
        if (!waitingToJoinEvent)
            return;

        AudioManager.instance.PlayVoiceOver("live_event", liveEvent.config.identifier);

        waitingToJoinEvent = false;
        gameObject.GetComponent<GenericDialog>().SetDialogVisible(true);

        if (liveEvent.IsActive() && !liveEvent.HasJoined())
        {
            joinButton.interactable = false;
            joinButton.GetComponentInChildren<Localize>().SetTerm("Dialogs/LiveEvent/JoiningEvent");
            LiveEventsManager.instance.JoinLiveEvent(liveEvent, GetSkillPrefix(), (bool result) =>
            {
                if (!result)
                {
                    GameController.instance.GetGenericPopup().ShowDialog(LocalizationManager.GetTermTranslation("Dialogs/LiveEvent/JoinError"), false, (resp) =>
                    {
                        joinButton.interactable = true;
                        joinButton.GetComponentInChildren<Localize>().SetTerm("Dialogs/LiveEvent/JoinEvent");
                    });
                }
                else
                {
                    if (liveEvent.IsSurvivalMode())
                    {
                        showSurvivalRulesDialogue = true;
                    }
                    PlayerPrefs.DeleteKey("num_prestiges_pending");
                    RefreshLiveEvent();
                }
            });
        }
    }

    /// <summary>
    /// Reads the bucket type from config. A value starting with "currency-" uses the lifetime
    /// inventory of the named item. A value starting with "record-" uses that achievement record,
    /// so "record-num_prestiges" reads num_prestiges. The number is mapped to a bucket by
    /// ConfigManager. An empty type or any other prefix returns null.
    /// </summary>
    string GetSkillPrefix()
    {
        if (string.IsNullOrEmpty(ConfigManager.instance.LiveEventBucketType))
            return null;

        double value = 0;

        if (ConfigManager.instance.LiveEventBucketType.StartsWith("currency-"))
        {
            string currency = ConfigManager.instance.LiveEventBucketType.Substring ("currency-".Length);
            value = InventoryManager.instance.LifetimeInventoryOfItem (currency);
        }
        else if (ConfigManager.instance.LiveEventBucketType.StartsWith("record-"))
        {
            string achievement = ConfigManager.instance.LiveEventBucketType.Substring ("record-".Length);
            value = AchievementManager.instance.GetRecord (achievement);
        }
        else
        {
            return null;
        }

        return ConfigManager.instance.GetLiveEventBucketForValue (value);
    }

    /// <summary>
    /// Returns if the reward was already claimed. The tier is read before CollectLiveEvent is
    /// called, and that tier is what gets paid out.
    /// </summary>
    public void CollectButtonClicked()
    {
        if (liveEvent.ClaimedReward())
            return;

        collectButton.interactable = false;

        LiveEventRewardTier rewardTier = liveEvent.GetCurrentRewardTier();
        LiveEventsManager.instance.CollectLiveEvent(liveEvent);

        pendingGrants.Clear ();

        if (rewardTier != null)
        {
            // Process rewards
            List<string> keys = new List<string> (rewardTier.rewards.Keys);
            List<CurrencyGrant> lootDropGrants = new List<CurrencyGrant>();

            for (int i = 0; i < keys.Count; ++i) {
                string key = keys [i];
                double value = rewardTier.rewards[key];

                // Keys containing "loot_drop" wait for the loop below. Every other reward becomes
                // a pending grant and also runs at once as a boost.
                if (key.Contains ("loot_drop")) {
                    // We'll handle it after using the rest of the boosts (see below):
                    lootDropGrants.Add (new CurrencyGrant(key, value));
                } else {
                    CurrencyGrant g = new CurrencyGrant (key, value);
                    pendingGrants.Add (g);

                    Boost boost = new Boost(value, key, 0);
                    BoostManager.instance.RunBoost(boost, true);
                }
            }

            // Now, set up loot drop & grants, if loot drops were included:
            GameManager.instance.AdditionalGrantsForNextLootRoll = pendingGrants.ToArray();

            for (int i = 0; i < lootDropGrants.Count; ++i) {
                int multiplier = 1;
                string key = lootDropGrants [i].Currency;

                // For a key starting with "loot_drop-", the amount is multiplied by the size of
                // that loot table's list. The table name is the second '-' segment, so
                // "loot_drop-a-b" uses "a". An amount of 2 with a list count of 3 adds 6.
                if (key.StartsWith ("loot_drop-")) {
                    string lootTableName = key.Split ('-') [1];
                    multiplier = LootTableManager.instance.GetLootTableListCount (lootTableName);
                }

                InventoryManager.instance.ChangeInventory (lootDropGrants [i].Currency, 
                                                           lootDropGrants [i].Amount * multiplier, 
                                                           false);
            }
        }

        // Clearing liveEvent stops Update and RefreshLiveEvent until the next SetLiveEvent.
        pendingGrants.Clear ();
        liveEvent = null;
        gameObject.GetComponent<GenericDialog>().SetDialogVisible(false);
    }
}
