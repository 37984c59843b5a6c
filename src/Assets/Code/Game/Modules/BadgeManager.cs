/*
 * Keeps a notification count for each UI badge location and a list of newly unlocked objects per
 * category, and raises events whenever either changes. Start subscribes handlers to events of
 * other managers, and each handler turns a game event into count increments through
 * AddToItemCount. Once LoadFromSaveState has set the last-check time, Update re-runs the event,
 * offer and free-token checks whenever the wall-clock minute or hour changes. AttachSaveListeners
 * must be called for the counts, new objects, last-check time and rival flag to be restored and
 * written with the save state.
 */
using IdleEngine.Helpers;
using IdleEngine.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace IdleEngine.Modules
{
    public class BadgeManager : Singleton<BadgeManager>
    {
        /// <summary>
        /// Derived from the number of BadgeLocation names, so adding an enum member grows the count
        /// array automatically.
        /// </summary>
        private readonly static int BADGE_LOCATION_COUNT = Enum.GetNames(typeof(BadgeLocation)).Length;

        /// <summary>
        /// Each member's ordinal is its index in the count array and in the saved list, so
        /// reordering or inserting members shifts which saved count is restored to which location.
        /// </summary>
        public enum BadgeLocation
        {
            PlayerTab,
            EditAvatar,
            AttireSkin,
            AttireHead,
            AttireBody,
            AttireFX,
            PrestigeTab,
            TeammateTab,
            PerksTab,
            EventsTab,
            ShopTab,
            ChallengeButton,
            AchievementTab,
            ShopTabOffers,
            ChallengeButtonReadyToClaim,
        }

        /// <summary>
        /// Save-state key for the BadgeNotifyNewRival flag.
        /// </summary>
        private const string NEW_RIVAL_NOTIFY_BADGE = "badge_new_rival_notify";

        private const string SAVE_KEY = "badges";
        private const string LAST_TIME_CHECKED_KEY = "badges_last_time_checked";

        /// <summary>
        /// One count per BadgeLocation, indexed by the enum's ordinal.
        /// </summary>
        private readonly int[] _badgeItemCounts = new int[BADGE_LOCATION_COUNT];

        /// <summary>
        /// Keyed by the NewObjectCategory name from ToString; a category with no identifiers left
        /// is removed by ClearNewObject.
        /// </summary>
        private Dictionary<string, List<string>> newObjects = new Dictionary<string, List<string>>();

        /// <summary>
        /// MinValue marks "not loaded yet"; Update does nothing until LoadFromSaveState replaces
        /// it.
        /// </summary>
        private DateTime _lastTimeChecked = DateTime.MinValue;

        /// <summary>
        /// Holds two string-labelled token totals refreshed by GetAvailableTokens and summed by
        /// CheckFree.
        /// </summary>
        private Dictionary<string, int> unclaimedTokens = new Dictionary<string, int>();

        public enum NewObjectCategory
        {
            Attire,
            Perk
        }
        public event Action<BadgeLocation, int> OnBadgeChanged;

        public event Action<NewObjectCategory, string> OnNewObjectChanged;

        /// <summary>
        /// Read and reset by Update, so setting it forces the periodic checks on the next frame
        /// even within the same minute.
        /// </summary>
        public bool ForceBadgeRefresh = false;

        // New rival data.
        public bool BadgeNotifyNewRival = false;

        #region Hooks
        private void Start()
        {
            AttireManager.instance.OnAttireUnlocked += OnAttireUnlocked;
            PerkManager.instance.OnPerkUnlocked += OnPerkUnlocked;
            PerkManager.instance.OnPerkPointSpawn += OnPerkPointSpawn;
            PerkManager.instance.OnPerkPointClaimed += OnPerkPointClaimed;
            TeammateManager.instance.OnTeammateAddedFragments += OnTeammateAddedFragments;
            AchievementManager.instance.OnAchievementAttained += OnAchievementAttained;
            InventoryManager.instance.OnInventoryChanged += OnInventoryChanged;
            ObjectiveManager.instance.OnNewObjectiveCreated += OnNewObjectiveCreated;
            ObjectiveManager.instance.OnObjectiveCompleted += OnObjectiveCompleted;
            OpponentManager.instance.OnOpponentKnockedOut += OnOpponentKnockedOut;
        }
        #endregion

        #region MonoBehaviours
        private void Update()
        {
            if (_lastTimeChecked == DateTime.MinValue)
            {
                return;
            }

            DateTime now = BackendManager.instance.GetTime();

            // The checks run when the minute or hour differs from the last check, so at most about
            // once per minute; a change from 10:05 to 10:06 triggers them, two frames within 10:05
            // do not.
            if (ForceBadgeRefresh || now.Minute != _lastTimeChecked.Minute || now.Hour != _lastTimeChecked.Hour)
            {
                ForceBadgeRefresh = false;
                RechargingCardManager.instance.UpdatePackCount();
                CheckEvents();
                CheckPackages();
                CheckFree();
                _lastTimeChecked = now;
            }
        }
        #endregion

        public void AttachSaveListeners()
        {
            // Both listeners are registered here rather than in Start, so persistence depends on
            // this being called.
            SaveManager.instance.OnSaveStateLoadStarted += LoadFromSaveState;
            SaveManager.instance.OnSaveStateSaveStarted += SaveToSaveState;
        }

        public void LoadFromSaveState(ISaveState saveState)
        {
            List<int> loadedBadgeItemCounts = saveState.ValueOrDefault<List<int>>(SAVE_KEY, null);

            if (loadedBadgeItemCounts != null)
            {
                // Bounded by both lengths: a shorter saved list leaves the remaining counts
                // unchanged, and a longer one has its extra entries ignored.
                for (int i = 0; i < loadedBadgeItemCounts.Count && i < BADGE_LOCATION_COUNT; i++)
                {
                    _badgeItemCounts[i] = loadedBadgeItemCounts[i];
                }
            }

            // Merged into the existing dictionary: loaded keys replace their lists, other keys
            // already present are kept.
            var newObjs = saveState.ValueOrDefault<Dictionary<string, object>>("new_objects", null);

            if (newObjs != null)
            {
                var dictkeys = new List<string>(newObjs.Keys);
                for (int i = 0; i < dictkeys.Count; ++i)
                {
                    var key = dictkeys[i];
                    newObjects[key] = ConfigManager.instance.ConvertFromJSONObject<List<string>>(newObjs[key]);
                }
            }
            
            string lastTimeCheckedSerialized = saveState.ValueOrDefault<string>(LAST_TIME_CHECKED_KEY, null);
            // TryParse writes the field even when it fails, so both the missing and the unparsable
            // case fall back to the current UTC time, which also starts Update.
            if (lastTimeCheckedSerialized == null || !DateTime.TryParse(lastTimeCheckedSerialized, CultureInfo.InvariantCulture, DateTimeStyles.None, out _lastTimeChecked))
            {
                _lastTimeChecked = DateTime.UtcNow;
            }

            BadgeNotifyNewRival = saveState.ValueOrDefault<bool>(NEW_RIVAL_NOTIFY_BADGE, false);

        }

        public void SaveToSaveState(ISaveState saveState)
        {
            List<int> saveBadgeItemCounts = new List<int>(_badgeItemCounts);
            saveState.SetValue(SAVE_KEY, saveBadgeItemCounts);

            // Skipped when empty; loading then finds no entry and adds nothing.
            if (newObjects.Count > 0)
            {
                saveState.SetValue("new_objects", newObjects);
            }
            
            // The invariant-culture general format keeps the date and whole seconds, which is what
            // TryParse in LoadFromSaveState reads back.
            saveState.SetValue(LAST_TIME_CHECKED_KEY, _lastTimeChecked.ToString(CultureInfo.InvariantCulture));

            saveState.SetValue(NEW_RIVAL_NOTIFY_BADGE, BadgeNotifyNewRival);

        }

        /// <summary>
        /// The event is raised even when the identifier was already recorded, so listeners are also
        /// notified for duplicates.
        /// </summary>
        public void AddNewObject(NewObjectCategory cat, string identifier)
        {
            List<string> objs;
            var catstr = cat.ToString();
            if (!newObjects.TryGetValue(catstr, out objs))
            {
                newObjects[catstr] = objs = new List<string>();
            }
            if (!objs.Contains(identifier))
            {
                objs.Add(identifier);
            }
            if (OnNewObjectChanged != null)
            {
                OnNewObjectChanged(cat, identifier);
            }
        }


        /// <summary>
        /// Does nothing, and raises no event, when the identifier is not recorded; an emptied
        /// category is dropped so the save check in SaveToSaveState sees only real content.
        /// </summary>
        public void ClearNewObject(NewObjectCategory cat, string identifier)
        {
            List<string> objs;
            var catstr = cat.ToString();
            if (newObjects.TryGetValue(catstr, out objs))
            {
                if (objs.Remove(identifier))
                {
                    if (objs.Count == 0)
                    {
                        newObjects.Remove(catstr);
                    }
                    if (OnNewObjectChanged != null)
                    {
                        OnNewObjectChanged(cat, identifier);
                    }
                }
            }
        }

        public bool IsNewObject(NewObjectCategory cat, string identifier)
        {
            List<string> objs;
            var catstr = cat.ToString();
            var res = newObjects.TryGetValue(catstr, out objs) && objs.Contains(identifier);
            return res;
        }

        #region Implementation
        public void AddToItemCount(BadgeLocation location, int itemCount)
        {
            if (location == BadgeLocation.ShopTab)
            {
                location = BadgeLocation.ShopTab;
            }

            // Counts are clamped at zero: a count of 2 plus -5 becomes 0, not -3.
            _badgeItemCounts[(int)location] += itemCount;

            if (_badgeItemCounts[(int)location] < 0)
            {
                _badgeItemCounts[(int)location] = 0;
            }

            // Raised on every call, even when clamping leaves the value unchanged.
            if (OnBadgeChanged != null)
            {
                OnBadgeChanged(location, this._badgeItemCounts[(int)location]);
            }
        }

        public void ClearItemCount(BadgeLocation location)
        {
            if (location == BadgeLocation.ShopTab)
            {
                location = BadgeLocation.ShopTab;
            }

            _badgeItemCounts[(int)location] = 0;

            if (OnBadgeChanged != null)
            {
                OnBadgeChanged(location, this._badgeItemCounts[(int)location]);
            }
        }

        /// <summary>
        /// Indexes the array by ordinal, so a cast value outside the enum range throws
        /// IndexOutOfRangeException.
        /// </summary>
        public int GetItemCount(BadgeLocation location)
        {
            return _badgeItemCounts[(int)location];
        }

        // Hook wiring.
        public void OnAttireUnlocked(Attire attire)
        {
            // Each unlock adds one to both the player tab and the avatar editor, then one to its
            // category location.
            AddNewObject(NewObjectCategory.Attire, attire.identifier);
            AddToItemCount(BadgeLocation.PlayerTab, 1);
            AddToItemCount(BadgeLocation.EditAvatar, 1);

            switch (attire.category)
            {
                case Attire.Category.Skin:
                    AddToItemCount(BadgeLocation.AttireSkin, 1);
                    break;
                case Attire.Category.Head:
                    AddToItemCount(BadgeLocation.AttireHead, 1);
                    break;
                case Attire.Category.Body:
                    AddToItemCount(BadgeLocation.AttireBody, 1);
                    break;
                case Attire.Category.FX:
                    AddToItemCount(BadgeLocation.AttireFX, 1);
                    break;
                // An unknown category is only logged; the two general badges above have already
                // been incremented.
                default:
                    Debug.LogErrorFormat("Unknown attire category {0} on attire {1}", attire.category, attire.identifier);
                    break;
            }

        }

        public void OnPerkUnlocked(Perk perk)
        {

            // Ignored while the save is loading, so perks that are restored do not count again as
            // new.
            if (!SaveManager.instance.IsLoading)
            {
                // Teammate perks are marked new but add nothing to the player or perks tab counts.
                if (perk.Category != Perk.PerkCategory.Teammate)
                {
                    AddToItemCount(BadgeLocation.PlayerTab, 1);
                    AddToItemCount(BadgeLocation.PerksTab, 1);

                }
                AddNewObject(NewObjectCategory.Perk, perk.Identifier);
            }
        }

        private void OnOpponentKnockedOut(Opponent opp, double val)
        {
            var stage = OpponentManager.instance.Stage;
            // Only the boss knock-out at the stage one past PrestigeUnlockStage counts; with
            // PrestigeUnlockStage 50 that is stage 51.
            if (opp.IsBoss && stage == ConfigManager.instance.PrestigeUnlockStage + 1)
            {
                AddToItemCount(BadgeLocation.PlayerTab, 1);
                AddToItemCount(BadgeLocation.PrestigeTab, 1);
            }
        }

        public void OnPerkPointSpawn(int amount)
        {
            // Integer division drops the remainder: with a threshold of 10, spawning 25 points
            // adds 2 tokens.
            int pointTokens = amount / ConfigManager.instance.PerkPointTokenThreshold;
            AddToItemCount(BadgeLocation.ShopTab, pointTokens);
        }

        /// <summary>
        /// Uses the same truncating division as OnPerkPointSpawn, so 25 claimed points with a
        /// threshold of 10 remove 2 tokens.
        /// </summary>
        public void OnPerkPointClaimed(int amount)
        {
            int pointTokens = amount / ConfigManager.instance.PerkPointTokenThreshold;
            AddToItemCount(BadgeLocation.ShopTab, -pointTokens);
        }

        public void OnTeammateAddedFragments(IAlliedCombatant combatant, int fragments)
        {
            // The cast throws InvalidCastException for a combatant that is not a Teammate.
            Teammate tm = (Teammate) combatant;
            // Every fragment addition made while the teammate is at or above the next-grade
            // requirement adds another badge.
            if(tm.Fragments >= tm.FragmentsForNextGrade())
            {
                AddToItemCount(BadgeLocation.TeammateTab, 1);
            }
        }

        public void OnAchievementAttained(Achievement achievement)
        {
            AddToItemCount(BadgeLocation.ChallengeButtonReadyToClaim, 1);
            AddToItemCount(BadgeLocation.AchievementTab, 1);
        }

        public void OnInventoryChanged(string id, double delta)
        {
            if (id == "item-free_pack")
            { 
                // The double delta is truncated to an int, and a negative delta lowers the shop
                // count.
                AddToItemCount(BadgeLocation.ShopTab, (int) delta);
            }
        }

        private void CheckEvents()
        {
            LiveEvent curEvent = LiveEventsManager.instance.FindActiveEvent();
            // The event's start is compared with the previous check time, so an event that had
            // already started by that check does not add again.
            if (curEvent != null && _lastTimeChecked < curEvent.start)
            {
                AddToItemCount(BadgeLocation.EventsTab, 1);
            }
        }

        /// <summary>
        /// Adds at most one offer badge per check: when the timed-package count differs between the
        /// last check time and now, or when any package from the last check is missing now.
        /// </summary>
        private void CheckPackages()
        {
            var lastPackages = InventoryManager.instance.GetTimedPackages(_lastTimeChecked);
            var curPackages = InventoryManager.instance.GetTimedPackages(BackendManager.instance.GetTime());
            if (lastPackages.Count == curPackages.Count)
            {
                for (int i = 0; i < curPackages.Count; i++)
                {
                    if (!curPackages.Contains(lastPackages[i]))
                    {
                        AddToItemCount(BadgeLocation.ShopTabOffers, 1);
                        return;
                    }
                }
            }
            else
            {
                AddToItemCount(BadgeLocation.ShopTabOffers, 1);
                return;
            }
        }

        /// <summary>
        /// Replaces the shop count with the current token total, overwriting increments made by
        /// OnPerkPointSpawn and OnInventoryChanged; the clear and the add each raise
        /// OnBadgeChanged.
        /// </summary>
        private void CheckFree()
        {
            // Called for its side effect of refreshing unclaimedTokens; the return value is not
            // needed here.
            GetAvailableTokens();
            this.ClearItemCount(BadgeLocation.ShopTab);
            
            int sum = 0;
            foreach (int val in unclaimedTokens.Values)
            {
                sum += val;
            }

            AddToItemCount(BadgeLocation.ShopTab, sum);
        }

        /// <summary>
        /// Returns the same dictionary that CheckFree sums, so a caller that changes it affects the
        /// next shop count until it is refreshed again.
        /// </summary>
        public Dictionary<string, int> GetAvailableTokens()
        {
            int freePacksAvailable = (int)InventoryManager.instance.InventoryOfItem("item-free_pack", true);
            if (!unclaimedTokens.ContainsKey("Unclaimed Free Pack Tokens"))
            {
                unclaimedTokens.Add("Unclaimed Free Pack Tokens", freePacksAvailable);
            }
            else
            {
                unclaimedTokens["Unclaimed Free Pack Tokens"] = freePacksAvailable;
            }


            // Converted to whole tokens: 37 cached points with a threshold of 10 give 3 tokens.
            int perkPointsAvailable = PerkManager.instance.GetCachedPerkPoints() / ConfigManager.instance.PerkPointTokenThreshold;
            if (!unclaimedTokens.ContainsKey("Unclaimed Perk Tokens"))
            {
                unclaimedTokens.Add("Unclaimed Perk Tokens", perkPointsAvailable);
            }
            else
            {
                unclaimedTokens["Unclaimed Perk Tokens"] = perkPointsAvailable;
            }
            return unclaimedTokens;
        }
        #endregion

        public void OnNewObjectiveCreated(Objective objective)
        {
            // Each new objective adds one to the challenge button badge.
            AddToItemCount(BadgeLocation.ChallengeButton, 1);
        }

        public void OnObjectiveCompleted(Objective objective)
        {
            // Shares the ready-to-claim badge with attained achievements.
            AddToItemCount(BadgeLocation.ChallengeButtonReadyToClaim, 1);
        }
    }
}
