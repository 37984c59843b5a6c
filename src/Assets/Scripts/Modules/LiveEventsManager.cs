/*
 * Tracks timed leaderboard events for the player. It builds them from a CSV of configs plus a
 * backend schedule, restores joined-event state from save data, and joins events and reports
 * scores through PlayFab cloud script calls. An event's key is its config identifier plus its
 * scheduled start, and that same key ties together the liveEvents dictionary, the saved dictionary
 * and the server's group data. Achievement record updates become event scores through two records
 * per metric: one for the current run and one for the best run. The once-a-minute reporting
 * coroutine starts either from Initialize, once login and manifests are ready and some event is
 * joined, or from a successful join.
 */
using IdleEngine.Models;
using System.Collections.Generic;
using System.Collections;
using System;
using IdleEngine.Helpers;
using UnityEngine;

namespace IdleEngine.Modules
{
    /// <summary>
    /// Singleton manager that also passes itself to the Scheduler in ProcessLiveEvents;
    /// CustomBaseDate and CanBeScheduled are the hooks it supplies there.
    /// </summary>
    public class LiveEventsManager : Singleton<LiveEventsManager>, ISchedulable
    {
        /// <summary>
        /// Seconds between score reports; because the coroutine checks once per second, a report
        /// goes out at most about once a minute.
        /// </summary>
        const double minRefreshDelay = 60.0D;
        public const int numDisplayTop = 3;
        public const int numDisplayNeighbors = 1;

        public delegate void BackendCallback<T>(T obj);
        /// <summary>
        /// Raised with true after schedule processing, save loading, score changes, collection,
        /// joining and successful reports.
        /// </summary>
        public BackendCallback<bool> OnLiveEventsUpdated;
        public System.Action<LiveEvent> OnJoinLiveEvent;
        public delegate Dictionary<string, string> CreateRandomPlayer();
        public CreateRandomPlayer RandomPlayerCreator;

        /// <summary>
        /// Keyed by config identifier and rebuilt from the CSV on every ProcessLiveEvents call; a
        /// duplicate identifier keeps the last row read.
        /// </summary>
        public Dictionary<string, IdleEngine.Models.LiveEventConfig> eventConfigs = new Dictionary<string, IdleEngine.Models.LiveEventConfig>();
        /// <summary>
        /// Keyed by dated identifier (config identifier, underscore, start time); entries survive
        /// reloads and are updated in place.
        /// </summary>
        public Dictionary<string, IdleEngine.Models.LiveEvent> liveEvents = new Dictionary<string, LiveEvent>();

        /// <summary>
        /// Last saved event dictionary, keyed like liveEvents; it is kept so it can be applied once
        /// the schedule has loaded.
        /// </summary>
        public IDictionary<string, object> playerEventData = null;
        /// <summary>
        /// Cache for GetSortedEvents; ProcessLiveEvents sets it to null so the next call re-sorts.
        /// </summary>
        public List<LiveEvent> sortedEvents;

        /// <summary>
        /// MinValue lets the coroutine's first check pass immediately unless JoinLiveEvent has set
        /// this to the current time first.
        /// </summary>
        private DateTime lastRefresh = DateTime.MinValue;
        /// <summary>
        /// Once set, it prevents Initialize and JoinLiveEvent from starting a second coroutine.
        /// </summary>
        Coroutine refreshRoutine;
        /// <summary>
        /// Set true only when a schedule yields at least one event; nothing here sets it back to
        /// false.
        /// </summary>
        public bool liveEventsLoaded;
        /// <summary>
        /// Becomes true after the first successful report, or right away from Initialize when no
        /// loaded event has been joined.
        /// </summary>
        public bool initialized;
        /// <summary>
        /// Set by Initialize even when it exits early, so a later ProcessLiveEvents can call
        /// Initialize again once login and manifests are ready.
        /// </summary>
        bool gameLoaded;

        protected override void Awake()
        {
            base.Awake ();
            // Record changes feed event scores, and a prestige with reset clears the current-run
            // records.
            AchievementManager achievementManager = Singleton<AchievementManager>.instance;
            achievementManager.OnRecordUpdated += RecordUpdated;         
            PlayerManager pManager = Singleton<PlayerManager>.instance;
            pManager.OnPrestige += PlayerPrestiged;
        }

        void Start()
        {
            // Credits purchases to the spend totals of whatever FindActiveEvent returns.
            Singleton<InventoryManager>.instance.OnPackagePurchased += OnPackagePurchased;
        }

        public bool LiveEventsUnlocked()
        {
            // Events count as unlocked exactly when PlayerManager reports a prestige.
            return Singleton<PlayerManager>.instance.HasPrestiged();
        }

        // returns a list of live events sorted by end time
        // if live events are not loaded, returns an empty list
        public List<LiveEvent> GetSortedEvents()
        {
            if (!liveEventsLoaded)
            {
                return new List<LiveEvent>();
            }
            // An empty cache is treated like a missing one, so a loaded but empty event set is
            // rebuilt on every call. Callers get the shared cached list, not a copy.
            if (sortedEvents == null || sortedEvents.Count == 0)
            {
                sortedEvents = new List<LiveEvent>(liveEvents.Values);
                sortedEvents.Sort (
                  delegate(LiveEvent x, LiveEvent y)
                  {
                      return x.end.CompareTo(y.end);
                  }
              );
            }
            return sortedEvents;
        }

        public void OnPackagePurchased(Package package, int count)
        {   
            LiveEvent activeEvent = this.FindActiveEvent();
            if (activeEvent == null)
            {
                return;
            }
            // Real-money packages add their revenue once, whatever the count. Gold packages add
            // cost times count, so 3 packs at 50 gold add 150. Packages in other currencies change
            // nothing.
            if (package.Revenue > 0)
            {
                // mtx
                activeEvent.iapSpent += package.Revenue;
            }
            else if (package.CostCurrency == "gold")
            {
                activeEvent.premiumCurrencySpent += package.CostAmount * count;
            }
        }

        // Returns the first joined event whose reward is not yet claimed.
        // Otherwise, returns the last active event found, or null if there is none.
        public LiveEvent FindActiveEvent()
        {
            LiveEvent activeEvent = null;
            // Iterates a snapshot of the keys in dictionary order. For example, with an active
            // unjoined event A and a joined, unclaimed event B, the result is B even if B has
            // already ended, because only the claim is checked, not the time left.
            List<string> keys = new List<string>(Singleton<LiveEventsManager>.instance.liveEvents.Keys);
            for (int i = 0; i < keys.Count; i++)
            {
                string key = keys[i];
                LiveEvent le = Singleton<LiveEventsManager>.instance.liveEvents[key];
                if (le.HasJoined() && !le.ClaimedReward())
                {
                    activeEvent = le;
                    break;
                }
                else if (le.IsActive())
                {
                    activeEvent = le;
                }
            }

            return activeEvent;
        }

        public bool InEventAndEventCurrentlyActive(LiveEvent liveEvent)
        {
            // Null-safe; requires both a join and positive time left.
            return liveEvent != null && liveEvent.HasJoined() && liveEvent.TimeLeft() > 0.0D;
        }

        public bool PlayerCurrentlyInAnActiveEvent()
        {
            // If FindActiveEvent picks a joined event that has ended but is unclaimed, this
            // returns false.
            LiveEvent activeEvent = Singleton<LiveEventsManager>.instance.FindActiveEvent();
            bool retVal = InEventAndEventCurrentlyActive(activeEvent);
            return retVal;
        }


        // This computes the liveEvent most relevant to the player.
        public LiveEvent MostRelevantEvent()
        {
            List<LiveEvent> events = GetSortedEvents();
            if (!liveEventsLoaded || events.Count == 0)
            {
                return null;
            }
                
            LiveEvent relevantEvent = null;
            DateTime now = Singleton<BackendManager>.instance.GetTime(true, true, false);
            // Events arrive in ascending end order and the first match wins. So an active unjoined
            // event ending tomorrow is returned ahead of a joined event ending next week, and a
            // joined event that has already ended can win over both.
            for (int i = 0; i < events.Count; i++)
            {
                LiveEvent le = events[i];
                // If this is already an existing event, it should always be the most relevant, go with this
                if (le.HasJoined())
                {
                    relevantEvent = le;
                    break;
                }
                // Otherwise if the event is already active, the player should see it
                if (le.IsActive() && !le.HasJoined())
                {
                    relevantEvent = le;
                    break;
                }
                // If the event is in the future, prepare for it now
                if (le.end.CompareTo(now) > 0)
                {
                    relevantEvent = le;
                    break;
                }
            }
            return relevantEvent;
        }

        void RecordUpdated(string record, double delta)
        {
            List<LiveEvent> allEvents = new List<LiveEvent>(liveEvents.Values);
            for (int i = 0; i < allEvents.Count; i++)
            {
                var le = allEvents[i];
                // Only events that are joined and still running, and whose metric name equals the
                // updated record, take the delta. Listeners are notified once per matching event.
                if (le.config.metric.Equals(record) && this.InEventAndEventCurrentlyActive(le)) 
                {
                    // The score stored is the best run total since joining, not the raw delta.
                    le.UpdatePlayerScore(UpdateMetricForLiveEvent(le, delta));
                    if (OnLiveEventsUpdated != null)
                    {
                        OnLiveEventsUpdated(true);
                    }
                }
            }
        }

        public void PlayerPrestiged(bool reset)
        {
            // A prestige without reset leaves event state and records alone.
            if (!reset)
            {
                return;
            }
            List<LiveEvent> allEvents = new List<LiveEvent>(liveEvents.Values);
            for (int i = 0; i < allEvents.Count; i++)
            {
                LiveEvent le = allEvents[i];
                // Every event's lost flag is cleared, joined or not, so a new run can compete
                // again.
                le.lostEvent = false;
                if (this.InEventAndEventCurrentlyActive(le))
                {
                    // Passing false clears only the run record; the best score survives the
                    // prestige.
                    ClearMetricsForLiveEvent(le, false);
                }
            }
            
            
            // In survival mode a reset revives every unlocked, knocked-out teammate and then the
            // player.
            CombatManager combatManager = Singleton<CombatManager>.instance;
            if (combatManager.InSurvivalGameType(false))
            {
                // This handles the revive logic: any knocked out teammates will revive,
                // and the player will revive if knocked out.
                List<IdleEngine.Models.Teammate> teammates = Singleton<TeammateManager>.instance.GetAllTeammates();
                for (int i = 0; i < teammates.Count; ++i)
                {
                    var teammate = teammates[i];
                    if ( teammate.IsUnlocked() && teammate.IsKnockedOut())
                    {
                        Singleton<CombatManager>.instance.ReviveTeammate(teammate);
                    }
                }

                if (Singleton<PlayerManager>.instance.Player.IsKnockedOut())
                {
                    Singleton<CombatManager>.instance.ReviveTeammate(Singleton<PlayerManager>.instance.Player);
                }
            }
        }

        double UpdateMetricForLiveEvent(LiveEvent liveEvent, double delta)
        {
            // A temporary metric is used to track the current run's value
            double currentRecord = Singleton<AchievementManager>.instance.UpdateRecord("_le_temp_" + liveEvent.config.metric, delta);
            // Example: run record 40 plus delta 10 gives 50, and against a best of 45 the best
            // becomes 50 and is returned. A run total of 30 would return 45 unchanged.
            double highScore = Singleton<AchievementManager>.instance.GetRecord("_live_event_" + liveEvent.config.metric);
            EditorLog.Log("RecordUpdated: CV: " + currentRecord + " HS: " + highScore + " + " + delta);
            if (currentRecord > highScore)
            {
                return Singleton<AchievementManager>.instance.SetRecord("_live_event_" + liveEvent.config.metric, currentRecord);
            }
            else
            {
                return highScore;
            }
        }

        double GetLatestMetricForLiveEvent(LiveEvent liveEvent)
        {
            // Used by ReportScores to re-send the best score when the event has no leaderboard
            // entry yet.
            return Singleton<AchievementManager>.instance.GetRecord("_live_event_" + liveEvent.config.metric);
        }

        /// <summary>
        /// Records are keyed by metric, not by event, so events sharing a metric share these
        /// records. Joining clears both; prestige clears only the run record.
        /// </summary>
        void ClearMetricsForLiveEvent(LiveEvent liveEvent, bool highScore = true)
        {
            Singleton<AchievementManager>.instance.ClearRecord("_le_temp_" + liveEvent.config.metric);
            if (highScore)
            {
                Singleton<AchievementManager>.instance.ClearRecord("_live_event_" + liveEvent.config.metric);
            }
        }

        IEnumerator RefreshCoRoutine()
        {
            while (true)
            {
                // lastRefresh is updated before the report is sent, so a failed report also waits
                // a full interval before retrying.
                if (System.DateTime.UtcNow.Subtract(lastRefresh).TotalSeconds >= minRefreshDelay)
                {
                    lastRefresh = System.DateTime.UtcNow;
                    // Only a successful report marks the manager initialized; a failure leaves the
                    // flag as it was.
                    ReportScores((bool result) =>
                                 {
                        if (result)
                        {
                            initialized = true;
                        }
                    }
                                 );
                }

                yield return new WaitForSeconds(1.0f);
            }
        }

        private void LoadLiveEventsFromCSV()
        {
            eventConfigs = new Dictionary<string, IdleEngine.Models.LiveEventConfig>();
            // Each CSV row's string values are copied into an object dictionary, which is the form
            // LiveEventConfig's constructor takes.
            CSVLoader.ReadCSVFromFile("live_events", delegate(Dictionary<string, string> lineDict)
            {
                var dict = new Dictionary<string, object>();
                List<string> keys = new List<string>(lineDict.Keys);
                for (int i = 0; i < keys.Count; i++)
                {
                    dict[keys[i]] = lineDict[keys[i]];
                }
                var config = new LiveEventConfig(dict);
                eventConfigs[config.identifier] = config;
            });
        }

        public void ProcessLiveEvents(bool processPlayerData = true)
        {
            LoadLiveEventsFromCSV();

            // The schedule JSON comes from the backend's latest config version and must contain a
            // "schedule" object.
            string scheduleJson = Singleton<BackendManager>.instance.GetLatestVersionOfConfigFile("live_events_schedule", false);
            PlayFab.Json.JsonObject blob = PlayFab.Json.PlayFabSimpleJson.DeserializeObject(scheduleJson) as PlayFab.Json.JsonObject;
            Scheduler scheduler = new Scheduler(this, blob["schedule"] as PlayFab.Json.JsonObject);

            var allSchedules = scheduler.Schedule();
            scheduler.PrintSchedule();

            // An empty schedule leaves liveEventsLoaded as it was, so previously loaded events
            // stay usable.
            if (allSchedules.Count > 0)
            {
                liveEventsLoaded = true;
            }

            for (int i = 0; i < allSchedules.Count; i++)
            {
                var schedule = allSchedules[i];

                // The "O" round-trip format makes the key unique per start, so one config
                // scheduled twice becomes two distinct events.
                var datedIdentifier = string.Format("{0}_{1}", schedule.identifier, schedule.start.ToString("O"));
                // The indexer throws KeyNotFoundException if the schedule names an identifier
                // missing from the CSV.
                var config = eventConfigs[schedule.identifier];

                LiveEvent liveEvent;
                // Existing events are reused so their join state, group and leaderboard survive a
                // reload; only config and times are overwritten.
                if (!liveEvents.TryGetValue(datedIdentifier, out liveEvent))
                {
                    liveEvents[datedIdentifier] = liveEvent = new LiveEvent();
                    liveEvent.eventIdentifier = datedIdentifier;
                }

                liveEvent.config = config;
                liveEvent.start = schedule.start;
                liveEvent.end = schedule.end;
            }

            sortedEvents = null;

            // Saved state can be applied only after the events it refers to exist in liveEvents.
            if (processPlayerData)
            {
                ProcessPlayerData();
            }

            // gameLoaded is true only after Initialize has been called once, so this path retries
            // an Initialize that ran too early.
            if (gameLoaded &&
                Singleton<BackendManager>.instance.loggedIn &&
                Singleton<BackendManager>.instance.latestManifestsDownloaded)
            {
                Initialize();
            }
            if (OnLiveEventsUpdated != null)
            {
                OnLiveEventsUpdated(true);
            }
        }

        public void AttachSaveListeners()
        {
            SaveManager saveManager = Singleton<SaveManager>.instance;
            // Must be called for save loading and saving to reach this manager.
            saveManager.OnSaveStateLoadStarted += LoadFromSaveState;
            saveManager.OnSaveStateSaveStarted += SaveToSaveState;
        }

        public void LoadFromSaveState(ISaveState saveState)
        {
            // Stored even before events load; ProcessLiveEvents applies it later through
            // ProcessPlayerData.
            playerEventData = saveState.ValueOrDefault<IDictionary<string, object>>("live_events", null, "live_events");
            if (this.liveEventsLoaded)
            {
                ProcessPlayerData();
                if (OnLiveEventsUpdated != null)
                {
                    OnLiveEventsUpdated(true);
                }
            }
        }

        public void SaveToSaveState(ISaveState saveState)
        {
            // Writes only joined events, keyed by dated identifier, and replaces the whole
            // "live_events" value, so unjoined events are not persisted.
            Dictionary<string, object> outDict = new Dictionary<string, object>();
            List<string> keys = new List<string>(liveEvents.Keys);
            for (int i = 0; i < keys.Count; i++)
            {
                string key = keys[i];
                LiveEvent le = liveEvents[key];
                if (le.HasJoined())
                {
                    outDict[key] = le.ToSaveDict();
                }
            }
            saveState.SetValue("live_events", outDict, "live_events");
        }

        public void Initialize()
        {
            gameLoaded = true;
            // Returning here leaves initialized unchanged; ProcessLiveEvents calls this again once
            // login and manifests are ready.
            if (!Singleton<BackendManager>.instance.loggedIn ||
                !Singleton<BackendManager>.instance.latestManifestsDownloaded)
            {
                return;
            }

            // With no events, or a coroutine already running, nothing changes here.
            if (refreshRoutine == null && liveEvents.Count > 0)
            {
                List<LiveEvent> allEvents = new List<LiveEvent>(liveEvents.Values);
                for (int i = 0; i < allEvents.Count; i++)
                {
                    var ev = allEvents[i];
                    if (ev.HasJoined())
                    {
                        // The first joined event starts reporting; initialized is left for the
                        // coroutine's first successful report to set.
                        refreshRoutine = StartCoroutine(RefreshCoRoutine());
                        return;
                    }
                }
                // No joined event means nothing to report, so the manager counts as initialized
                // right away.
                initialized = true;
            }
        }

        public bool InLiveEvent()
        {
            if (liveEvents == null)
            {
                return false;
            }
            List<LiveEvent> allEvents = new List<LiveEvent>(liveEvents.Values);
            for (int j = 0; j < allEvents.Count; j++)
            {
                var ev = allEvents[j];
                // Checks only for a join, not time left or claim state.
                if (ev.HasJoined())
                {
                    return true;
                }
            }
            return false;
        }

        public void ProcessPlayerData()
        {
            if (playerEventData == null)
            {
                return;
            }
            List<string> keys = new List<string>(playerEventData.Keys);
            for (int i = 0; i < keys.Count; i++)
            {
                string key = keys[i];
                // A saved entry that is not a dictionary becomes null here and is still passed to
                // UpdateFromSaveDict.
                IDictionary<string, object> eventData = playerEventData[key] as IDictionary<string, object>;
                LiveEvent liveEvent;
                // Saved entries for events no longer scheduled are skipped but stay in
                // playerEventData.
                if (liveEvents.TryGetValue(key, out liveEvent))
                {
                    EditorLog.Log("Updating " + key + " with saved info " + PlayFab.Json.PlayFabSimpleJson.SerializeObject(eventData));
                    liveEvent.UpdateFromSaveDict(eventData);
                }
            }
        }

        public void CollectLiveEvent(LiveEvent liveEvent)
        {
            // Collection requires a joined event that has ended and has a leaderboard entry;
            // otherwise nothing happens.
            if (!liveEvent.HasJoined() || liveEvent.TimeLeft() > 0.0D || liveEvent.playerEntry == null)
            {
                return;
            }
            // The tier is read before groupId is cleared, so it reflects the final standing.
            LiveEventRewardTier rewardTier = liveEvent.GetCurrentRewardTier();
            // This method only marks the claim, tags analytics and bumps the events_collected
            // record.
            liveEvent.groupId = null;
            liveEvent.rewardClaimed = true;
            Singleton<AnalyticsManager>.instance.TagEvent("Live Event Reward Collected", new Dictionary<string, object> {
                {
                    "Event ID",
                    liveEvent.eventIdentifier
                }, {
                    "Reward Tier",
                    (rewardTier == null) ? "none" : rewardTier.name
                }, {
                    "Rank",
                    liveEvent.playerRank
                }, {
                    "Score",
                    liveEvent.playerEntry.score
                }, {
                    "HC Spent",
                    liveEvent.premiumCurrencySpent
                }, {
                    "IAP Spent",
                    liveEvent.iapSpent
                }
            });
            Singleton<AchievementManager>.instance.UpdateRecord("events_collected", 1.0D);
            if (OnLiveEventsUpdated != null)
            {
                OnLiveEventsUpdated(true);
            }
        }

        public void JoinLiveEvent(LiveEvent liveEvent, string skillPrefix, BackendCallback<bool> callback)
        {
            // An existing group counts as success: the callback gets true and no request is sent.
            if (!string.IsNullOrEmpty(liveEvent.groupId))
            {
                if (callback != null)
                {
                    callback(true);
                }
                EditorLog.Log("WARN: Trying to join event " + liveEvent.eventIdentifier + " already has group " + liveEvent.groupId);
                return;
            }
            string shardName = "production1";
            string eventPrefix = liveEvent.config.eventPrefix;
            // A skill prefix is appended with a hyphen, so prefix "p" and skill "s" send "p-s".
            if (skillPrefix != null)
            {
                eventPrefix = eventPrefix + "-" + skillPrefix;
            }
            Dictionary<string, string> __pi__Dictionary;
            __pi__Dictionary = Singleton<BackendManager>.instance.publicInfo;
            // Public info is flattened into "key=value" strings for __pi__, the same way
            // ReportScores does it.
            List<string> piKeys = new List<string>(__pi__Dictionary.Keys);
            List<string> stringPi = new List<string>();
            for (int i = 0; i < piKeys.Count; i++)
            {
                stringPi.Add(piKeys[i] + "=" + __pi__Dictionary[piKeys[i]]);
            }
            PlayFab.ClientModels.ExecuteCloudScriptRequest request = new PlayFab.ClientModels.ExecuteCloudScriptRequest {
                FunctionName = "joinLiveEvent",
                FunctionParameter = new
                {
                    le_identifier = liveEvent.eventIdentifier,
                    shard = shardName,
                    prefix = eventPrefix,
                    __pi__ = stringPi
                }
            };
            PlayFab.PlayFabClientAPI.ExecuteCloudScript(request, csResult => {
                // A true result means the call failed; the event is left untouched.
                if (Singleton<BackendManager>.instance.CheckCloudscriptError("join_live_event", csResult))
                {
                    if (callback != null)
                    {
                        callback(false);
                    }
                    return;
                }
                PlayFab.Json.JsonObject jo = csResult.FunctionResult as PlayFab.Json.JsonObject;
                object errorMsg;
                // The script can succeed at the transport level yet report an "error" field, which
                // is treated as a failed join.
                if (jo.TryGetValue("error", out errorMsg))
                {
                    EditorLog.Log("Issue joint live event: " + (string)errorMsg);
                    Singleton<AnalyticsManager>.instance.TagEvent("Live Event Join Failed", new Dictionary<string, object> {
                        {
                            "Event ID",
                            liveEvent.eventIdentifier
                        }, {
                            "Context",
                            "cloudscript_returned_error"
                        }, {
                            "Reason",
                            (string)errorMsg
                        }
                    });
                    if (callback != null)
                    {
                        callback(false);
                    }
                }
                else
                {
                    // Clearing both records makes the new event's score start from zero.
                    ClearMetricsForLiveEvent(liveEvent);
                    liveEvent.rewardClaimed = false;
                    liveEvent.groupId = (jo["groupId"] as string);
                    liveEvent.joinDate = Singleton<BackendManager>.instance.GetTime(true, false, false);
                    liveEvent.UpdateLeaderboard(jo["groupData"] as PlayFab.Json.JsonObject);
                    EditorLog.Log("Successfully joined live event: " + liveEvent.Description());
                    // Setting lastRefresh first delays the first report by a full interval, since
                    // the join response already carried the leaderboard.
                    if (this.refreshRoutine == null)
                    {
                        this.lastRefresh = System.DateTime.UtcNow;
                        this.refreshRoutine = StartCoroutine(this.RefreshCoRoutine());
                    }
                    Singleton<AnalyticsManager>.instance.TagEvent("Live Event Joined", new Dictionary<string, object> {
                        {
                            "Event ID",
                            liveEvent.eventIdentifier
                        }
                    });
                    Singleton<AchievementManager>.instance.UpdateRecord("events_joined", 1.0D);
                    // The caller's callback runs before the broadcast events fire.
                    if (callback != null)
                    {
                        callback(true);
                    }
                    if (OnLiveEventsUpdated != null)
                    {
                        OnLiveEventsUpdated(true);
                    }
                    if (OnJoinLiveEvent != null)
                    {
                        OnJoinLiveEvent(liveEvent);
                    }
                }
            }, delegate(PlayFab.PlayFabError error) {
                Singleton<AnalyticsManager>.instance.TagEvent("Live Event Join Failed", new Dictionary<string, object> {
                    {
                        "Event ID",
                        liveEvent.eventIdentifier
                    }, {
                        "Context",
                        "playfab_error_callback"
                    }, {
                        "Reason",
                        "Playfab error callback: " + error.ErrorMessage
                    }
                });
                EditorLog.Log("ERROR in joinLiveEvent:");
                EditorLog.Log(error.ErrorMessage);
                if (callback != null)
                {
                    callback(false);
                }
            }, null, null);
        }

        void ReportScores(BackendCallback<bool> callback)
        {
            Dictionary<string, object> groupsToRefresh = new Dictionary<string, object>();
            List<string> keys = new List<string>(liveEvents.Keys);
            for (int i = 0; i < keys.Count; i++)
            {
                var key = keys[i];
                LiveEvent le = liveEvents[key];
                if (le.HasJoined())
                {
                    // Only events still running, or lacking a leaderboard entry, are sent; ended
                    // events that already have an entry are left out.
                    if (le.TimeLeft() > 0.0D || le.playerEntry == null)
                    {
                        // Three request shapes: the best record for events with no entry, the
                        // current score when it is dirty, and a bare group id for a read-only
                        // refresh.
                        if (le.playerEntry == null)
                        {   // force update the score from a previous join
                            groupsToRefresh[key] = new
                            {
                                groupId = le.groupId,
                                score = (double)GetLatestMetricForLiveEvent(le)
                            };
                        }
                        else if (le.dirty)
                        {   // update the score that is different from latest update
                            groupsToRefresh[key] = new
                            {
                                groupId = le.groupId,
                                score = le.playerEntry.score
                            };
                        }
                        else
                        {   // refresh info without update
                            groupsToRefresh[key] = new
                            {
                                groupId = le.groupId
                            };
                        }
                    }
                }
            }
            // An empty set reports success without a network call, which lets the coroutine mark
            // the manager initialized.
            if (groupsToRefresh.Count == 0)
            {
                EditorLog.Log("Aborting ReportScores, nothing to refresh");
                if (callback != null)
                {
                    callback(true);
                }
                return;
            }
            Dictionary<string, string> __pi__Dictionary;
            __pi__Dictionary = Singleton<BackendManager>.instance.publicInfo;
            List<string> piKeys = new List<string>(__pi__Dictionary.Keys);
            List<string> stringPi = new List<string>();
            for (int i = 0; i < piKeys.Count; i++)
            {
                stringPi.Add(piKeys[i] + "=" + __pi__Dictionary[piKeys[i]]);
            }
            EditorLog.Log("Reporting scores: " + PlayFab.Json.PlayFabSimpleJson.SerializeObject(groupsToRefresh));
            PlayFab.ClientModels.ExecuteCloudScriptRequest request = new PlayFab.ClientModels.ExecuteCloudScriptRequest {
                FunctionName = "reportLiveEvent",
                FunctionParameter = new
                {
                    groups = groupsToRefresh,
                    __pi__ = stringPi
                }
            };
            PlayFab.PlayFabClientAPI.ExecuteCloudScript(request, csResult => {
                if (Singleton<BackendManager>.instance.CheckCloudscriptError("report_live_event", csResult))
                {
                    if (callback != null)
                    {
                        callback(false);
                    }
                    return;
                }
                EditorLog.Log("Success response from reportLiveEvent");
                // The response's groupData is keyed by dated identifier; a key absent from
                // liveEvents makes the indexer throw.
                PlayFab.Json.JsonObject jo = ((PlayFab.Json.JsonObject)csResult.FunctionResult)["groupData"] as PlayFab.Json.JsonObject;
                List<string> joKeys = new List<string>(jo.Keys);
                for (int i = 0; i < joKeys.Count; i++)
                {
                    string key = joKeys[i];
                    liveEvents[key].UpdateLeaderboard(jo[key] as PlayFab.Json.JsonObject);
                    EditorLog.Log("Updated live event: " + liveEvents[key].Description());
                }
                if (callback != null)
                {
                    callback(true);
                }
                if (OnLiveEventsUpdated != null)
                {
                    OnLiveEventsUpdated(true);
                }
            }, delegate(PlayFab.PlayFabError error) {
                EditorLog.Log("ERROR in reportLiveEvent:");
                EditorLog.Log(error.ErrorMessage);
                if (callback != null)
                {
                    callback(false);
                }
            }, null, null);
        }

        public string FormatTimeSpan(TimeSpan timeSpan)
        {
            // Hours are not wrapped at a day, so one day, 2 hours, 5 minutes and 9 seconds formats
            // as "26:05:09".
            return Math.Floor(timeSpan.TotalHours).ToString("00") + ":" + 
                timeSpan.Minutes.ToString("00") + ":" + 
                timeSpan.Seconds.ToString("00");
        }

        public DateTime CustomBaseDate(IDictionary<string, object> config, DateTime defaultDate)
        {
            // Scheduler hook that keeps the default base date unchanged.
            return defaultDate;
        }

        public bool CanBeScheduled(string identifier, DateTime start, DateTime end)
        {
            // Scheduler hook that accepts every proposed slot, so nothing is filtered here.
            return true;
        }

        /// <summary>
        /// Check To see if a survival event was lost
        /// </summary>
        internal void CheckSurvivalModeFailureMet()
        {
            CombatManager combatManager = Singleton<CombatManager>.instance;
            if (combatManager.InSurvivalGameType(false))
            {
                // The event is lost only if the player is knocked out and no unlocked teammate is
                // still standing; locked teammates are ignored.
                if (!Singleton<PlayerManager>.instance.Player.IsKnockedOut())
                {
                    return;
                }
                
                List<IdleEngine.Models.Teammate> teammates = Singleton<TeammateManager>.instance.GetAllTeammates();
                for (int i = 0; i < teammates.Count; ++i)
                {
                    var teammate = teammates[i];
                    if ( teammate.IsUnlocked() && !teammate.IsKnockedOut())
                    {
                        return;
                    }
                }
                
                this.TriggerSurvivalEventLost();
            }
        }

        private void TriggerSurvivalEventLost()
        {
            // FindActiveEvent can return an active event the player never joined, and that event
            // gets flagged too.
            LiveEvent activeEvent = Singleton<LiveEventsManager>.instance.FindActiveEvent();
            if (activeEvent != null)
            {
                activeEvent.lostEvent = true;
            }
                        
            Opponent currentOpponent = Singleton<OpponentManager>.instance.CurrentOpponent;
            // Against a boss, the opponent is also declared the winner; for other opponents only
            // the lost flag is set.
            if (currentOpponent != null && currentOpponent.IsBoss)
            {
                Singleton<OpponentManager>.instance.OpponentVictory();
            }
        }
    }
}
