/*
 * Base for every objective. It holds the template, the rolled loot, the story index, a difficulty
 * bucket and two clocks (backend UTC time and seconds played) for assignment, first view and
 * completion. A new objective rolls loot and stamps assignment times; a loaded one rebuilds
 * everything from the saved dictionary and falls back to current times where keys are missing.
 * Subclasses measure progress through GetCurrentAmount and GetAmount and call Complete, which
 * stamps completion once and informs ObjectiveManager. Claim then grants the loot, reports timing
 * analytics and informs the manager again.
 */
namespace IdleEngine.Models
{
    using UnityEngine;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using I2.Loc;
    using IdleEngine.Helpers;
    using IdleEngine.Modules;

    /// <summary>
    /// Represents a single goal which, when completed, grants a <see cref="Loot"/> reward.
    /// </summary>
    public abstract class Objective
    {
        /// <summary>
        /// Stored as its int value under the difficulty key. RandomDelta picks it from the third of
        /// the range a roll fell in, or NoRandomness when min equals max.
        /// </summary>
        public enum DifficultyBucket
        {
            NoRandomness = 0,
            Easy = 1,
            Medium = 2,
            Hard = 3
        }

        /// <summary>
        /// These keys share one dictionary with the template's keys and the subclass keys.
        /// Dictionary.Add throws on a duplicate, so every name must stay distinct.
        /// </summary>
        private const string LOOT_TYPE_KEY = "loot_type";
        private const string LOOT_ID_KEY = "loot_id";
        private const string LOOT_AMOUNT_KEY = "loot_amount";
        private const string STORY_INDEX_KEY = "story_index";
        private const string ASSIGNED_UTC_KEY = "assigned_utc";
        private const string FIRST_VIEWED_UTC_KEY = "first_viewed_utc";
        private const string COMPLETED_UTC_KEY = "completed_utc";
        private const string ASSIGNED_GAME_TIME_KEY = "assigned_game";
        private const string FIRST_VIEWED_GAME_TIME_KEY = "first_viewed_game";
        private const string COMPLETED_GAME_TIME_KEY = "completed_game";
        private const string DIFFICULTY_KEY = "difficulty";
        /// <summary>
        /// Read only on load. When present and true, the completion times are set to the load
        /// moment.
        /// </summary>
        private const string COMPLETED_KEY_DEPRECATED = "completed";

        /// <summary>
        /// Used for Free Objectives.
        /// </summary>
        public const int RANDOM_OBJECTIVE_STORY_INDEX = -1;

        public readonly ObjectiveTemplate template; // The description of the Objective
        public readonly Loot loot; // The reward for completing the Objective

        readonly int _storyIndex;

        /// <summary>
        /// A default DateTime or a game time of 0 means the event has not happened yet; completed,
        /// wasViewed and OnViewed test exactly those values.
        /// </summary>
        readonly DateTime _assignedUTCTime;
        DateTime _firstViewedUTCTime;
        DateTime _completedUTCTime;

        readonly double _assignedGameTime;
        double _firstViewedGameTime;
        double _completedGameTime;

        protected DifficultyBucket _difficulty;

        /// <summary>
        /// Completion is keyed on game time, so a completion stamped at zero seconds played would
        /// not register.
        /// </summary>
        public bool completed
        {
            get { return _completedGameTime > 0; }
        }

        public virtual bool showTrueReward
        {
            get { return true; }
        }

        /// <summary>
        /// Uses only the UTC stamp; the game-time stamp is set separately.
        /// </summary>
        public bool wasViewed
        {
            get
            {
                return _firstViewedUTCTime != default(DateTime);
            }
        }

        public Objective(ObjectiveTemplate template, IDictionary<string, object> saved, int storyIndex)
        {
            this.template = template;

            if (saved == null)
            {
                // A rival-shard template overwrites its own rewardAmount while rolling here.
                loot = template.RollLoot();

                _storyIndex = storyIndex;

                _assignedUTCTime = BackendManager.instance.GetTime();
                _assignedGameTime = AchievementManager.instance.GetSecondsPlayed();
            }
            else
            {
                string rewardType;
                ObjectiveManager.Deserialize(saved, LOOT_TYPE_KEY, out rewardType);

                string rewardName;
                ObjectiveManager.Deserialize(saved, LOOT_ID_KEY, out rewardName);

                int rewardAmount;
                ObjectiveManager.Deserialize(saved, LOOT_AMOUNT_KEY, out rewardAmount);

                // A missing type, missing name or zero amount leaves loot unassigned, and only a
                // warning is logged.
                if (string.IsNullOrEmpty(rewardType) || string.IsNullOrEmpty(rewardName) || rewardAmount == 0)
                {
                    EditorLog.LogWarning("Loot not saved.  This objective will have no reward");
                }
                else
                {
                    // Enum.Parse is case-sensitive and throws on a name that is not a LootType
                    // member.
                    loot = new Loot(
                        (LootType)Enum.Parse(typeof(LootType), rewardType),
                        rewardName,
                        rewardAmount);
                }

                if (!ObjectiveManager.Deserialize(saved, STORY_INDEX_KEY, out _storyIndex))
                {
                    _storyIndex = RANDOM_OBJECTIVE_STORY_INDEX;
                }

                // A missing or unparsable stamp falls back to the load moment, so assignment-based
                // analytics count from then.
                if (!DeserializeDateTime(saved, ASSIGNED_UTC_KEY, out _assignedUTCTime))
                {
                    _assignedUTCTime = BackendManager.instance.GetTime();
                }

                // A failure here leaves a default DateTime, which reads as not viewed or not
                // completed.
                DeserializeDateTime(saved, FIRST_VIEWED_UTC_KEY, out _firstViewedUTCTime);
                DeserializeDateTime(saved, COMPLETED_UTC_KEY, out _completedUTCTime);

                if (!ObjectiveManager.Deserialize(saved, ASSIGNED_GAME_TIME_KEY, out _assignedGameTime))
                {
                    _assignedGameTime = AchievementManager.instance.GetSecondsPlayed();
                }

                ObjectiveManager.Deserialize(saved, FIRST_VIEWED_GAME_TIME_KEY, out _firstViewedGameTime);
                ObjectiveManager.Deserialize(saved, COMPLETED_GAME_TIME_KEY, out _completedGameTime);

                int difficulty;
                ObjectiveManager.Deserialize(saved, DIFFICULTY_KEY, out difficulty);
                _difficulty = (DifficultyBucket)difficulty;

                bool completedDEP;
                if (ObjectiveManager.Deserialize(saved, COMPLETED_KEY_DEPRECATED, out completedDEP) && completedDEP)
                {
                    _completedUTCTime = BackendManager.instance.GetTime();
                    _completedGameTime = AchievementManager.instance.GetSecondsPlayed();
                }
            }
        }

        /// <summary>
        /// Returns false both when the key is missing and when the string cannot be parsed, and in
        /// both cases date is a default DateTime. The invariant culture matches the format Save
        /// writes.
        /// </summary>
        bool DeserializeDateTime(IDictionary<string, object> saved, string key, out DateTime date)
        {
            string dateString;
            if (!ObjectiveManager.Deserialize(saved, key, out dateString))
            {
                date = new DateTime();
                return false;
            }

            return DateTime.TryParse(dateString, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }

        /// <summary>
        /// The completed guard stops repeated event calls from restamping times or notifying
        /// ObjectiveManager twice. Overrides call this first and then unsubscribe their handlers.
        /// </summary>
        protected virtual void Complete()
        {
            if (completed)
                return;

            _completedUTCTime = BackendManager.instance.GetTime();
            _completedGameTime = AchievementManager.instance.GetSecondsPlayed();

            ObjectiveManager.instance.ObjectiveCompleted(this);
        }

        /// <summary>
        /// Each clock is stamped only on the first call; later views leave both unchanged.
        /// </summary>
        public void OnViewed()
        {
            if (_firstViewedUTCTime == default(DateTime))
                _firstViewedUTCTime = BackendManager.instance.GetTime();
            if (_firstViewedGameTime == 0)
                _firstViewedGameTime = AchievementManager.instance.GetSecondsPlayed();
        }

        /// <summary>
        /// Only logs if the objective is not yet completed. Loot with a positive quantity is passed
        /// to RigOneLoot, and then the shard_25_pack table is rolled once. Zero-quantity loot skips
        /// both steps but is still reported.
        /// </summary>
        public void Claim()
        {
            if (!completed)
            {
                EditorLog.LogError("Tried to claim an objective which has not been completed: " + GetNameTerm() + ", " + GetDescription() + ", " + GetDescriptionTerm() + ", " + GetAmount() + ", " + GetCurrentAmount());
                return;
            }

            if (loot.quantity > 0)
            {
                LootTableManager.instance.RigOneLoot(loot);
                LootTableManager.instance.RollLoot("shard_25_pack", 1, true);
            }

            // Durations are bucketed. For an objective never viewed, assigned-to-viewed is
            // negative and lands in A. The UTC viewed-to-completed span, measured from DateTime's
            // minimum, lands in J.
            AnalyticsManager.instance.TagEvent(
                "Objective Claimed", 
                new Dictionary<string, object>()
                {
                    {"Story progression index", _storyIndex},
                    {"Type", GetLocalizationIdentifier()},
                    {"Reward type", loot.type},
                    {"Real time from assigned to first viewed", AnalyticsTimeBucket((_firstViewedUTCTime - _assignedUTCTime).TotalSeconds)},
                    {"Real time from first viewed to completed", AnalyticsTimeBucket((_completedUTCTime - _firstViewedUTCTime).TotalSeconds)},
                    {"Real time from completed to collected", AnalyticsTimeBucket((BackendManager.instance.GetTime() - _completedUTCTime).TotalSeconds)},
                    {"Game time from assigned to first viewed", AnalyticsTimeBucket(_firstViewedGameTime - _assignedGameTime)},
                    {"Game time from first viewed to completed", AnalyticsTimeBucket(_completedGameTime - _firstViewedGameTime)},
                    {"Game time from completed to collected", AnalyticsTimeBucket(AchievementManager.instance.GetSecondsPlayed() - _completedGameTime)},
                    {"Difficulty", _difficulty.ToString()},
                    {"Gold Delta", loot.type == LootType.HardCurrency? loot.quantity : 0},
                });

            ObjectiveManager.instance.ObjectiveClaimed(this);
        }

        /// <summary>
        /// Each bound is an exclusive upper limit, and the letter prefix keeps the labels in order
        /// when sorted. Negative spans land in A. Example: 5000 seconds passes 3600 but not 14400,
        /// giving D: &lt;4h.
        /// </summary>
        private string AnalyticsTimeBucket(double seconds)
        {
            if (seconds < 60) // Less than 1 minute
            {
                return "A: <1m";
            }
            else if (seconds < 600) // Less than 10 minutes
            {
                return "B: <10m";
            }
            else if (seconds < 3600) // Less than 1 hour
            {
                return "C: <1h";
            }
            else if (seconds < 14400) // Less than 4 hour
            {
                return "D: <4h";
            }
            else if (seconds < 43200) // Less than 12 hour
            {
                return "E: <12h";
            }
            else if (seconds < 86400) // Less than 1 day
            {
                return "F: <1d";
            }
            else if (seconds < 172800) // Less than 2 days
            {
                return "G: <2d";
            }
            else if (seconds < 259200) // Less than 3 days
            {
                return "H: <3d";
            }
            else if (seconds < 604800) // Less than 1 week
            {
                return "I: <1w";
            }
            else
            {
                return "J: >1w";
            }
        }

        /// <summary>
        /// Starts from the template's dictionary so one flat dictionary holds both. Unset view and
        /// completion stamps are written as default values and read back as unset.
        /// </summary>
        public virtual Dictionary<string, object> Save()
        {
            var serialized = template.Save();
            serialized.Add(LOOT_TYPE_KEY, this.loot.type.ToString());
            serialized.Add(LOOT_ID_KEY, this.loot.name);
            serialized.Add(LOOT_AMOUNT_KEY, this.loot.quantity);
            serialized.Add(STORY_INDEX_KEY, _storyIndex);
            serialized.Add(ASSIGNED_UTC_KEY, _assignedUTCTime.ToString(CultureInfo.InvariantCulture));
                serialized.Add(FIRST_VIEWED_UTC_KEY, _firstViewedUTCTime.ToString(CultureInfo.InvariantCulture));
                serialized.Add(COMPLETED_UTC_KEY, _completedUTCTime.ToString(CultureInfo.InvariantCulture));
            serialized.Add(ASSIGNED_GAME_TIME_KEY, _assignedGameTime);
                serialized.Add(FIRST_VIEWED_GAME_TIME_KEY, _firstViewedGameTime);
                serialized.Add(COMPLETED_GAME_TIME_KEY, _completedGameTime);
            serialized.Add(DIFFICULTY_KEY, (int)_difficulty);
            return serialized;
        }

        /// <summary>
        /// The ratio is not clamped. An uncompleted objective past its target reports above 1, for
        /// example 150 of 100 gives 1.5. A zero target gives an infinite or NaN result from double
        /// division.
        /// </summary>
        public float Progress()
        {
            if (completed)
                return 1f;

            return (float)(GetCurrentAmount() / GetAmount());
        }

        public string GetNameTerm()
        {
            return "Config/Objectives/Name/" + GetLocalizationIdentifier();
        }

        /// <summary>
        /// The plural form is chosen from GetAmount, the target, not from the current amount.
        /// </summary>
        public string GetDescriptionTerm()
        {
            return StringFormatter.GetTermForPlural("Config/Objectives/Description/" + GetLocalizationIdentifier(), GetAmount());
        }

        public string GetDescription()
        {
            var description = LocalizationManager.GetTermTranslation(StringFormatter.GetTermForPlural("Config/Objectives/Description/" + GetLocalizationIdentifier(), GetAmount()));
            // Substitutes the amount using the current culture's default number format.
            description = description.Replace("{[AMOUNT]}", GetAmount().ToString());
            return description;
        }

        public string GetActionTerm()
        {
            return "Config/Objectives/Action/" + GetLocalizationIdentifier();
        }

        public string GetProgressTerm()
        {
            return "Config/Objectives/Progress/" + GetLocalizationIdentifier();
        }

        /// <summary>
        /// Subclasses override this to vary the term keys, for example with the item identifier or
        /// the challenger state.
        /// </summary>
        protected virtual string GetLocalizationIdentifier()
        {
            return template.type;
        }

        public virtual string GetTarget()
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns a <see ref="string"/> representing this <see ref="Objective"/>. 
        /// This string is useful only for debugging purposes as it may change at any time. Any logic that depends upon contents of this string will be broken.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Objective type {0}, template {1}", GetType().ToString(), template.ToString());
        }

        public abstract double GetCurrentAmount();
        public abstract double GetAmount();

        public virtual void NudgeTowardsAction()
        {

        }
    }
}
