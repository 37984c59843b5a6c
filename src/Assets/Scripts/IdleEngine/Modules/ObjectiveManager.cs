/*
 * Manages the player's objectives: it reads objective templates from two CSV files, keeps a capped
 * list of active objectives, and tops up that list on a timer. LoadData must finish before save
 * state is applied, because LoadFromSaveState writes into the random-template generator that
 * LoadData creates. AttachSaveListeners wires the SaveManager load and save events and the
 * opponent knock-out event. Update rolls new objectives from the configured story/random order
 * once loading is done. A separate incentivized objective, limited by date windows and kept
 * outside the active list, and a challenger objective that tracks the nearest encounter sit beside
 * the regular ones.
 */
using IdleEngine.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace IdleEngine.Modules
{
    public class ObjectiveManager : Singleton<ObjectiveManager>, ICSVLoadingManager
    {
        /// <summary>
        /// Keys used in the save state. The "objectives" value is also passed as the CSV file name
        /// when the regular templates are loaded.
        /// </summary>
        private const string ACTIVE_OBJECTIVES_SAVE_KEY = "objectives";
        private const string NEXT_AVAILABLE_TIME_SAVE_KEY = "objective_next_available";
        private const string STORY_TEMPLATE_SAVE_KEY = "story_objective";
        private const string RANDOM_TEMPLATE_SAVE_KEY = "random_objectives";
        private const string FREE_PACKS_OBJECTIVE_SAVE_KEY = "free_packs_objective";
        private const string ACTIVE_INCENTIVIZED_SAVE_KEY = "incentivized_objective";
        private const string COMPLETED_INCENTIVES_KEY = "completed_incentives";
        private const string NEXT_DISMISSAL_AVAILABLE_KEY = "next_objective_dismiss_date";

        /// <summary>
        /// Type string that CreateObjective maps to RivalEncounterObjective. RollNewObjective
        /// builds templates with this type for rival missions.
        /// </summary>
        public const string RIVAL_ENCOUNTER_TEMPLATE_ID = "rival_encounter";

        /// <summary>
        /// An AchievementManager record key, not a save-state key. Its value picks the next entry
        /// in ConfigManager.ObjectiveOrder.
        /// </summary>
        private const string ASSIGNED_RECORD_KEY = "objectives_assigned";

        /// <summary>
        /// Index of the next story template. It keeps counting past the end of _storyTemplates once
        /// the story runs out.
        /// </summary>
        private int _nextStoryTemplate;

        /// <summary>
        /// Draws indices into _randomTemplates. It is sized from the template count and the
        /// concurrent objective count, and its last values are saved and restored.
        /// </summary>
        private RandomNoRepeatSet _randomTemplateGenerator;
        private List<ObjectiveTemplate> _randomTemplates = new List<ObjectiveTemplate>();
        private List<ObjectiveTemplate> _storyTemplates = new List<ObjectiveTemplate>();
		private List<IncentivizedObjectiveTemplate> _incentivizedTemplates = new List<IncentivizedObjectiveTemplate>();
       
        private List<Objective> _activeObjectives = new List<Objective>();
        /// <summary>
        /// Running count of free-pack objectives. It rises only when a new one is created, and it
        /// is passed into each FreePacksObjective.
        /// </summary>
        private int _freePacksObjectiveCount;

        private bool _loaded;

        public ChallengerObjective challengerObjective { get; private set; }

        /// <summary>
        /// Read-only wrapper, so callers cannot add or remove objectives except through this
        /// manager.
        /// </summary>
        public IList<Objective> activeObjectives
        {
            get
            {
                return _activeObjectives.AsReadOnly();
            }
        }
        public event Action<Objective> OnNewObjectiveCreated;
        public event Action<IList<Objective>> OnObjectivesChanged;
        public event Action<Objective> OnObjectiveCompleted;
        public event Action OnObjectiveDismissalUpdated;
        /// <summary>
        /// A value at or before the current time means a slot may be filled. default(DateTime)
        /// fills every free slot at once.
        /// </summary>
        public DateTime nextAvailableObjectiveTime { get; private set; }
        public DateTime nextAvailableDismissalDate { get; private set; }

		/// <summary>
		/// Held apart from _activeObjectives, so it never takes up a regular slot or affects the
		/// objective timer.
		/// </summary>
		private Objective _activeIncentivizedObjective;
		/// <summary>
		/// Identifiers of claimed incentives, so they are never offered again. It is only assigned
		/// in LoadFromSaveState, which therefore has to run before any validity check.
		/// </summary>
		private List<string> _completedIncentives;

        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// The generator is built after the templates load because it needs the final count of
        /// random templates.
        /// </summary>
        public IEnumerator LoadData()
        {
          yield return LoadObjectiveTemplates();
          _randomTemplateGenerator = new RandomNoRepeatSet(_randomTemplates.Count, Singleton<ConfigManager>.instance.ConcurrentObjectiveCount);
        }

        private IEnumerator LoadObjectiveTemplates()
        {
            // Disabled rows are skipped. The row's "random" flag sends the template to the random
            // pool; otherwise it joins the story list in file order, which is the story order.
            // Number columns are parsed with the invariant culture.
            yield return CSVLoader.ReadCSVFromFileRoutine(ACTIVE_OBJECTIVES_SAVE_KEY, delegate (Dictionary<string, string> lineDict) {

				bool enabled = bool.Parse(lineDict["enabled"]);
				if (!enabled)
				{
					return;
				}
				string type = lineDict["type"];
				double num = double.Parse(lineDict["min"], CultureInfo.InvariantCulture);
				double num2 = double.Parse(lineDict["max"], CultureInfo.InvariantCulture);
				string text = lineDict["identifier"];
				string rewardKind = lineDict["reward_kind"];
				string rewardIdentifier = lineDict["reward_identifier"];
				int rewardAmount = int.Parse(lineDict["reward_amount"]);

                // The "identifier" column goes into the fourth constructor argument, the slot that
                // is read back as specifier elsewhere.
                ObjectiveTemplate objectiveTemplate = new ObjectiveTemplate(type, num, num2, text, rewardKind, rewardIdentifier, rewardAmount);
                bool random = bool.Parse(lineDict["random"]);
                if (random)
                {
                    _randomTemplates.Add(objectiveTemplate);
                }
                else
                {
                    _storyTemplates.Add(objectiveTemplate);
                }
            });
			
			// Incentivized rows also carry a specifier and a unique identifier. That identifier is
			// what claims record and what saved incentives are matched on.
			yield return CSVLoader.ReadCSVFromFileRoutine("objectives_incentivized", delegate (Dictionary<string, string> lineDict)
			{
				bool enabled = bool.Parse(lineDict["enabled"]);
				if (!enabled)
				{
					return;
				}

				// MinValue and MaxValue act as "no bound" markers and are turned into null below.
				// A row whose date is present but cannot be parsed by DateTime.TryParse (current
				// culture) is dropped completely.
				DateTime startDate = DateTime.MinValue;
				DateTime endDate = DateTime.MaxValue;
				if (lineDict.ContainsKey("start_date") &&
				    !string.IsNullOrEmpty(lineDict["start_date"]) &&
				    !DateTime.TryParse(lineDict["start_date"], out startDate))
				{
					return;
				}
				if (lineDict.ContainsKey("end_date") &&
				    !string.IsNullOrEmpty(lineDict["end_date"])&& 
				    !DateTime.TryParse(lineDict["end_date"], out endDate))
				{
					return;
				}

				string type = lineDict["type"];
				double min = double.Parse(lineDict["min"], CultureInfo.InvariantCulture);
				double max = double.Parse(lineDict["max"], CultureInfo.InvariantCulture);
				string specifier = lineDict["specifier"];
				string identifier = lineDict["identifier"];
				string rewardKind = lineDict["reward_kind"];
				string rewardIdentifier = lineDict["reward_identifier"];
				int rewardAmount = int.Parse(lineDict["reward_amount"]);
				
				IncentivizedObjectiveTemplate incTemplate = new IncentivizedObjectiveTemplate(type, 
						min, max, specifier, rewardKind, rewardIdentifier, rewardAmount, identifier,
						startDate.Equals(DateTime.MinValue) ? (Nullable<DateTime>)(null):startDate,
						endDate.Equals(DateTime.MaxValue) ? (Nullable<DateTime>)(null):endDate  );
				_incentivizedTemplates.Add(incTemplate);
				
			});
		}

        /// <summary>
        /// Must be called after the three singletons exist. LoadFromSaveState runs on the late-load
        /// event.
        /// </summary>
        public void AttachSaveListeners()
        {
            Singleton<SaveManager>.instance.OnSaveStateLoadLateLoad += LoadFromSaveState;
            Singleton<SaveManager>.instance.OnSaveStateSaveStarted += SaveToSaveState;
            Singleton<OpponentManager>.instance.OnOpponentKnockedOut += OnOpponentKnockedOut;
        }

        /// <summary>
        /// Rebuilds state from a save. The challenger objective is created first. The active list
        /// is replaced only when a saved list exists, and entries that fail to load are dropped.
        /// </summary>
        public void LoadFromSaveState(ISaveState saveState)
        {
            CreateChallengerObjective();
            List<object> list = saveState.ValueOrDefault<List<object>>(ACTIVE_OBJECTIVES_SAVE_KEY);
            if (list != null)
            {
                _activeObjectives.Clear();
                for (int i = 0; i < list.Count; i++)
                {
                    IDictionary<string, object> serialized = list[i] as IDictionary<string, object>;
                    Objective objective = LoadObjective(serialized);
                    if (objective != null)
                    {
                        _activeObjectives.Add(objective);
                    }
                }
            }
            string text = saveState.ValueOrDefault<string>(NEXT_AVAILABLE_TIME_SAVE_KEY);
            if (text != null)
            {
                nextAvailableObjectiveTime = DateTime.Parse(text, CultureInfo.InvariantCulture);
                // Caps the saved time at now plus one wait period. Example: with a 30-minute wait,
                // a saved 11:00 at a current time of 10:00 becomes 10:30.
                DateTime t = Singleton<BackendManager>.instance.GetTime(true, false, false) + new TimeSpan(0, Singleton<ConfigManager>.instance.ObjectiveWaitMinutes, 0);
                if (nextAvailableObjectiveTime > t)
                {
                    nextAvailableObjectiveTime = t;
                }
            }
            _nextStoryTemplate = saveState.ValueOrDefault<int>(STORY_TEMPLATE_SAVE_KEY, 0);
            List<int> list2 = saveState.ValueOrDefault<List<int>>(RANDOM_TEMPLATE_SAVE_KEY);
            if (list2 != null)
            {
                _randomTemplateGenerator.SetLastValues(list2);
            }
            _freePacksObjectiveCount = saveState.ValueOrDefault<int>(FREE_PACKS_OBJECTIVE_SAVE_KEY, 0);

			// A saved incentive whose template no longer appears in the CSV comes back as null and
			// is dropped.
			IDictionary<string, object> incObj = saveState.ValueOrDefault<IDictionary<string, object>>(ACTIVE_INCENTIVIZED_SAVE_KEY, null);
			_activeIncentivizedObjective = incObj == null ? null : LoadIncentivizedObjective(incObj);
			_completedIncentives = saveState.ValueOrDefault<List<string>>(COMPLETED_INCENTIVES_KEY, new List<string>());

            // Stored as Unix seconds in a double. Listeners are notified so dismissal UI can
            // refresh after the load.
            nextAvailableDismissalDate = BackendManager.FromUnixTime((long)saveState.ValueOrDefault<double>(NEXT_DISMISSAL_AVAILABLE_KEY, 0));
            if (OnObjectiveDismissalUpdated != null)
            {
                OnObjectiveDismissalUpdated.Invoke();
            }
            _loaded = true;
        }

        /// <summary>
        /// Writes everything LoadFromSaveState reads back. Objectives whose Save returns null are
        /// left out of the list.
        /// </summary>
        public void SaveToSaveState(ISaveState saveState)
        {
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            for (int i = 0; i < _activeObjectives.Count; i++)
            {
                Objective objective = _activeObjectives[i];
                Dictionary<string, object> dictionary = objective.Save();
                if (dictionary != null)
                {
                    list.Add(dictionary);
                }
            }
            saveState.SetValue(ACTIVE_OBJECTIVES_SAVE_KEY, list);
            saveState.SetValue(NEXT_AVAILABLE_TIME_SAVE_KEY, nextAvailableObjectiveTime.ToString(CultureInfo.InvariantCulture));
            saveState.SetValue(STORY_TEMPLATE_SAVE_KEY, _nextStoryTemplate);
            saveState.SetValue(RANDOM_TEMPLATE_SAVE_KEY, _randomTemplateGenerator.lastValues);
            saveState.SetValue(FREE_PACKS_OBJECTIVE_SAVE_KEY, _freePacksObjectiveCount);
            saveState.SetValue(NEXT_DISMISSAL_AVAILABLE_KEY, BackendManager.ToUnixTime(nextAvailableDismissalDate));

            // The incentive key is written only while an incentive is active.
            if (_activeIncentivizedObjective != null)
            {
                saveState.SetValue(ACTIVE_INCENTIVIZED_SAVE_KEY, _activeIncentivizedObjective.Save());
            }
            saveState.SetValue(COMPLETED_INCENTIVES_KEY, _completedIncentives);
        }

        /// <summary>
        /// Waits for both this manager's save load and the rivals data, since rolling a random
        /// objective may ask RivalsManager for the current rival.
        /// </summary>
        private void Update()
        {
            if (!_loaded)
            {
                return;
            }
            if (!Singleton<RivalsManager>.instance.Loaded())
            {
                return;
            }
            // Each roll pushes nextAvailableObjectiveTime forward by one wait period. After a long
            // absence several objectives can be created in one frame, until the time passes now or
            // the slots are full.
            while (nextAvailableObjectiveTime < Singleton<BackendManager>.instance.GetTime(true, true, false) && _activeObjectives.Count < Singleton<ConfigManager>.instance.ConcurrentObjectiveCount)
            {
                RollNewObjective(true, true);
            }
        }

        /// <summary>
        /// Sends the read-only list to subscribers.
        /// </summary>
        private void ObjectivesChanged()
        {
            if (OnObjectivesChanged != null)
            {
                OnObjectivesChanged.Invoke(_activeObjectives.AsReadOnly());
            }
        }

        /// <summary>
        /// Keeps the challenger objective pointed at the lowest-stage active encounter. Opponents
        /// of type NONE are ignored.
        /// </summary>
        public void OnOpponentKnockedOut(Opponent opponent, double reward)
        {
            if (opponent.OppType == Opponent.OpponentType.NONE)
            {
                return;
            }
            Encounter nextEncounter = GetNextEncounter();
            if (nextEncounter == null)
            {
                // Cleared without raising OnObjectivesChanged.
                challengerObjective = null;
            }
            else
            {
                if (challengerObjective != null && nextEncounter != challengerObjective.encounter)
                {
                    // The nearest encounter changed, so a new challenger objective is built, which
                    // raises OnObjectivesChanged.
                    CreateChallengerObjective();
                }
                else if (challengerObjective != null && Singleton<OpponentManager>.instance.Stage == nextEncounter.CalloutStage)
                {
                    ObjectivesChanged();
                }
            }
        }

        /// <summary>
        /// Does nothing when there is no active encounter, leaving any existing challenger
        /// objective unchanged.
        /// </summary>
        private void CreateChallengerObjective()
        {
            Encounter nextEncounter = GetNextEncounter();
            if (nextEncounter == null)
            {
                return;
            }
            challengerObjective = new ChallengerObjective(nextEncounter);
            ObjectivesChanged();
        }

        /// <summary>
        /// Returns the encounter with the lowest EncounterStage; on a tie the first one listed
        /// wins. Returns null when the list is empty.
        /// </summary>
        private Encounter GetNextEncounter()
        {
            List<Encounter> activeEncounters = Singleton<OpponentManager>.instance.GetActiveEncounters();
            Encounter result = null;
            for (int i = 0; i < activeEncounters.Count; i++)
            {
                if (result == null || activeEncounters[i].EncounterStage < result.EncounterStage)
                {
                    result = activeEncounters[i];
                }
            }
            return result;
        }

        /// <summary>
        /// Completing the incentivized objective raises no event, so only regular objectives are
        /// announced.
        /// </summary>
        public void ObjectiveCompleted(Objective objective)
        {
            if (OnObjectiveCompleted != null && objective != _activeIncentivizedObjective)
            {
                OnObjectiveCompleted.Invoke(objective);
            }
        }

        /// <summary>
        /// Claiming the incentive records its identifier and frees the incentive slot. It skips the
        /// timer, the active list and the badge.
        /// </summary>
        public void ObjectiveClaimed(Objective objective)
        {
	        //Make sure to update the incentivized objective if this was that one.
	        if (ReferenceEquals(objective, _activeIncentivizedObjective))
	        {
		        _completedIncentives.Add(((IncentivizedObjectiveTemplate)objective.template).identifier);
		        _activeIncentivizedObjective = null;
		        return;
	        }

            // If the timer had already run out, it restarts a full wait from now, so the freed
            // slot is not refilled at once. A timer that is still running is left alone.
            DateTime time = Singleton<BackendManager>.instance.GetTime(true, false, false);
            if (nextAvailableObjectiveTime < time)
            {
                nextAvailableObjectiveTime = time + new TimeSpan(0, Singleton<ConfigManager>.instance.ObjectiveWaitMinutes, 0);
            }
            _activeObjectives.Remove(objective);
            ObjectivesChanged();
            // Lowers the ready-to-claim badge by one for the objective just claimed.
            Singleton<BadgeManager>.instance.AddToItemCount(BadgeManager.BadgeLocation.ChallengeButtonReadyToClaim, -1);
        }

	    /// <summary>
	    /// Adds one objective to the active list. Dismissal passes false for both flags, so a
	    /// replacement neither delays the next timed objective nor raises OnNewObjectiveCreated.
	    /// </summary>
	    private void RollNewObjective(bool addToNextMissionTime = true, bool notifyNewObjectiveCreated = true)
	    {
		    int assignedRecord = (int) Singleton<AchievementManager>.instance.GetRecord(ASSIGNED_RECORD_KEY);
            List<string> objectiveOrder = Singleton<ConfigManager>.instance.ObjectiveOrder;
            // Cycles through the configured order by the lifetime assigned count. Example: order
            // ["story","random","random"] with record 4 gives index 1, so "random".
            string text = objectiveOrder[assignedRecord % objectiveOrder.Count];
            Objective objective = null;
            switch (text)
            {
                case "story":
                    objective = GetNextStoryObjective();
                    break;
                case "random":
                    Teammate teammate = (Teammate)Singleton<RivalsManager>.instance.CheckAndGetCurrentRival();
					// A rival mission needs the random roll to succeed, the stage to be below the
					// config's max stage, and an opponent to exist for the current rival's
					// identifier.
					if (UnityEngine.Random.value <= Singleton<ConfigManager>.instance.PercentChanceForRivalMission
                            && Singleton<OpponentManager>.instance.Stage < Singleton<ConfigManager>.instance.CurrentOpponentConfig.MaxStage
                            && Singleton<OpponentManager>.instance.OpponentsById.ContainsKey(teammate.Identifier))
                    {
                        ObjectiveTemplate randomObjectiveTemplate = GetRandomObjectiveTemplate();
                        // Borrows a random template's range and reward but swaps its type so
                        // CreateObjective builds a RivalEncounterObjective. Because this is a new
                        // template, it is not found in _randomTemplates later and is never
                        // excluded from draws.
                        ObjectiveTemplate objectiveTemplate = new ObjectiveTemplate(RIVAL_ENCOUNTER_TEMPLATE_ID, randomObjectiveTemplate.min, randomObjectiveTemplate.max, randomObjectiveTemplate.specifier, randomObjectiveTemplate.rewardKind, randomObjectiveTemplate.rewardIdentifier, randomObjectiveTemplate.rewardAmount);
                        objective = CreateObjective(objectiveTemplate, null, Objective.RANDOM_OBJECTIVE_STORY_INDEX);
                    }
                    else
                    {
                        objective = GetRandomObjective();
                    }
                    break;
                default:
                    throw new Exception("Unknown objective type " + text + ", expected 'story' or 'random'");
            }
            _activeObjectives.Add(objective);
            // Adds to the current time value rather than to now, so timed rolls stay spaced one
            // wait period apart.
            if (addToNextMissionTime)
            {
                nextAvailableObjectiveTime += new TimeSpan(0, Singleton<ConfigManager>.instance.ObjectiveWaitMinutes, 0);
            }
            // Updates the assignment record by 1.0 so the next roll moves to the next entry of
            // ObjectiveOrder.
            Singleton<AchievementManager>.instance.UpdateRecord(ASSIGNED_RECORD_KEY, 1.0);
            ObjectivesChanged();
            if (OnNewObjectiveCreated != null && notifyNewObjectiveCreated)
            {
                OnNewObjectiveCreated.Invoke(objective);
            }
        }

        /// <summary>
        /// Past the end of the story, a random template's type, range and specifier are combined
        /// with the configured story-end reward. Example: with 5 story templates, index 5 gives
        /// such an objective with story index 5, and the counter moves to 6.
        /// </summary>
        private Objective GetNextStoryObjective()
        {
            ObjectiveTemplate template;
            if (_nextStoryTemplate < _storyTemplates.Count)
            {
                template = _storyTemplates[_nextStoryTemplate];
            }
            else
            {
                ObjectiveTemplate randomObjectiveTemplate = GetRandomObjectiveTemplate();
                template = new ObjectiveTemplate(randomObjectiveTemplate.type, randomObjectiveTemplate.min, randomObjectiveTemplate.max, randomObjectiveTemplate.specifier, Singleton<ConfigManager>.instance.ObjectiveStoryEndRewardKind, Singleton<ConfigManager>.instance.ObjectiveStoryEndRewardIdentifier, Singleton<ConfigManager>.instance.ObjectiveStoryEndRewardAmount);
            }
            Objective result = CreateObjective(template, null, _nextStoryTemplate);
            _nextStoryTemplate++;
            return result;
        }

        private ObjectiveTemplate GetRandomObjectiveTemplate()
        {
            // Gathers the pool indices of active objectives that use a pool template, so the
            // generator does not hand out a duplicate of one that is active.
            List<int> list = new List<int>();
            for (int i = 0; i < _activeObjectives.Count; i++)
            {
                int num = _randomTemplates.IndexOf(_activeObjectives[i].template);
                if (num != -1)
                {
                    list.Add(num);
                }
            }
            int nextValueExcluding = _randomTemplateGenerator.GetNextValueExcluding(list);
            return _randomTemplates[nextValueExcluding];
        }

        /// <summary>
        /// Builds a regular random objective, passing the random story index.
        /// </summary>
        private Objective GetRandomObjective()
        {
            ObjectiveTemplate template = GetRandomObjectiveTemplate();
            return CreateObjective(template, null, Objective.RANDOM_OBJECTIVE_STORY_INDEX);
        }

		/// <summary>
		/// Creates an in-memory version of a specific objective based off of the argued template.
		/// </summary>
		private Objective CreateObjective(ObjectiveTemplate template, IDictionary<string, object> saved = null, int storyIndex = Objective.RANDOM_OBJECTIVE_STORY_INDEX)
        {
            // Chooses the Objective subclass from the template's type string. An unknown type logs
            // an error and returns null.
            string type = template.type;
            switch (type)
            {
                case "record":
                    return new RecordObjective(template, saved, storyIndex);
                case "level_up":
                    return new LevelUpObjective(template, saved, storyIndex);
                case "collect_cash":
                    return new CollectCashObjective(template, saved, storyIndex);
                case "deal_damage":
                    return new DealDamageObjective(template, saved, storyIndex);
                case "activate_affinities":
                    return new AffinityObjective(template, saved, storyIndex);
                case "add_friend":
                    return new AddFriendsObjective(template, saved, storyIndex);
                case "collect_type":
                    return new CollectTypeObjective(template, saved, storyIndex);
                case "open_free_packs":
                    // The counter rises only for new objectives. Restoring a saved one (saved not
                    // null) reuses the current count.
                    if (saved == null)
                    {
                        _freePacksObjectiveCount++;
                    }
                    return new FreePacksObjective(template, _freePacksObjectiveCount, saved, storyIndex);
                case "inventory":
                    return new InventoryObjective(template, saved, storyIndex);
                case "perks_upgraded":
                    return new PerkObjective(template, saved, storyIndex);
				case "upgrade_wrestler":
					return new UpgradeWrestlerObjective(template, saved, storyIndex);
				case RIVAL_ENCOUNTER_TEMPLATE_ID:
                    return new RivalEncounterObjective(template, saved, storyIndex);
                default:
                    UnityEngine.Debug.LogError("Unknown objective type: " + template.type);
                    return null;
            }
        }

        /// <summary>
        /// Rebuilds the template from the saved dictionary. When that reports it is invalid, the
        /// objective is skipped with a warning.
        /// </summary>
        private Objective LoadObjective(IDictionary<string, object> serialized)
        {
            bool flag = false;
            ObjectiveTemplate objectiveTemplate = new ObjectiveTemplate(serialized, out flag);
            if (!flag)
            {
                EditorLog.LogWarning("Invalid template: " + objectiveTemplate.ToString());
                return null;
            }

            // The storyIndex argument here is always the random index.
            Objective result = CreateObjective(objectiveTemplate, serialized, Objective.RANDOM_OBJECTIVE_STORY_INDEX);
            return result;
        }

		private Objective LoadIncentivizedObjective(IDictionary<string, object> serialized)
		{
			// Finds the CSV template whose identifier matches the saved "inc_template_identifier".
			// When that key is missing or not a string, nothing matches and null is returned.
			IncentivizedObjectiveTemplate template = _incentivizedTemplates.Find((t) =>
			{
				object value;
				serialized.TryGetValue("inc_template_identifier", out value);
				string ident = value as string;
				return ident != null && t.identifier.Equals(ident);
			});

			if (template == null)
			{
				return null;
			}
			Objective result = CreateObjective(template, serialized, Objective.RANDOM_OBJECTIVE_STORY_INDEX);
			return result;
		}

        /// <summary>
        /// Moves the objective timer back by the warped seconds. Once the warp covers the time
        /// needed to fill every free slot, the timer is reset so Update fills them all.
        /// </summary>
        public void TimeWarp(float seconds)
        {
            int num = Singleton<ConfigManager>.instance.ConcurrentObjectiveCount - _activeObjectives.Count;
            if (num == 0)
            {
                return;
            }
            double totalSeconds = (nextAvailableObjectiveTime - Singleton<BackendManager>.instance.GetTime(true, false, false)).TotalSeconds;
            // Time until all free slots would be filled: the wait for the next one, plus one full
            // wait for each remaining slot. Example: 600 s left, a 30-minute wait and 3 free slots
            // give 600 + 1800*2 = 4200 s.
            double num2 = totalSeconds + (double)(Singleton<ConfigManager>.instance.ObjectiveWaitMinutes * 60 * (num - 1));
            if (seconds > num2)
            {
                nextAvailableObjectiveTime = default(DateTime);
            }
            else
            {
                // Fractions of a second are truncated by the int cast.
                nextAvailableObjectiveTime -= new TimeSpan(0, 0, (int)seconds);
            }
        }

        /// <summary>
        /// Outputs when the last free slot would be filled at the normal pace. Returns false when
        /// no slot is free.
        /// </summary>
        public bool AllSlotsFullTime(out DateTime result)
        {
            int num = Singleton<ConfigManager>.instance.ConcurrentObjectiveCount - _activeObjectives.Count;
            if (num == 0)
            {
                result = default(DateTime);
                return false;
            }
            // Example: next at 12:10, a 30-minute wait and 3 free slots give 12:10 + 60 min =
            // 13:10.
            int num2 = Singleton<ConfigManager>.instance.ObjectiveWaitMinutes * (num - 1);
            TimeSpan timeSpan = new TimeSpan(0, num2, 0);
            result = nextAvailableObjectiveTime + timeSpan;
            return true;
        }

        /// <summary>
        /// Reads one key from a saved dictionary and converts it through ConfigManager. Returns
        /// false with default(T) when the key is absent.
        /// </summary>
        public static bool Deserialize<T>(IDictionary<string, object> serialized, string key, out T result)
        {
            object obj = null;
            if (serialized.TryGetValue(key, out obj))
            {
                result = Singleton<ConfigManager>.instance.ConvertFromJSONObject<T>(obj);
                return true;
            }
            result = default(T);
            return false;
        }

        /// <summary>
        /// Set when a scan finds no valid incentive template, so later calls return null without
        /// scanning again.
        /// </summary>
        private bool noIncObjectivesAvailable;
        /// <summary>
        /// Returns the current incentive, or creates one from the first valid template in CSV
        /// order.
        /// </summary>
        public Objective GetIncentivizedObjective()
        {
	        if (_activeIncentivizedObjective != null)
	        {
				//Drop the one we have if it is no longer valid.
				var actIncTemplate = ((IncentivizedObjectiveTemplate) _activeIncentivizedObjective.template);
				// An active incentive that has expired or been claimed is dropped. This call then
				// returns null instead of searching for another template.
				if (!IncentivizedObjectiveIsValid(actIncTemplate))
				{
					_activeIncentivizedObjective = null;
				}
		        return _activeIncentivizedObjective;
	        }

			if (_incentivizedTemplates.Count == 0 || noIncObjectivesAvailable)
		    {
			    return null;
		    }

			//Otherwise, see if any of the incentives are valid.
	        for (int i = 0; i < _incentivizedTemplates.Count; i++)
	        {
				IncentivizedObjectiveTemplate incTemplate = _incentivizedTemplates[i];
				if (IncentivizedObjectiveIsValid(incTemplate))
				{
					// Created without saved data, using the default random story index.
					_activeIncentivizedObjective = CreateObjective(incTemplate);
					break;
				}
	        }

	        if (_activeIncentivizedObjective == null)
	        {
		        noIncObjectivesAvailable = true;
	        }

			return _activeIncentivizedObjective;
        }

	    /// <summary>
	    /// A template is valid when it has not been claimed and the current time lies inside its
	    /// optional start/end window; both bounds are inclusive.
	    /// </summary>
	    public bool IncentivizedObjectiveIsValid(IncentivizedObjectiveTemplate template)
	    {
		    var currentTime = Singleton<BackendManager>.instance.GetTime(true, true);

		    //See if this incentive has already completed.
		    if (_completedIncentives.Contains(template.identifier))
		    {
			    return false;
		    }

			//Check the start and end dates.
			bool inWindow = true;
			if (template.startDate != null)
			{
				// A start date later than now means the incentive has not opened yet.
				if (template.startDate.Value.ToUniversalTime().CompareTo(currentTime) > 0)
				{
					inWindow = false;
				}
			}

		    if (template.endDate != null)
		    {
			    // An end date earlier than now means the incentive has closed.
			    if (template.endDate.Value.ToUniversalTime().CompareTo(currentTime) < 0)
			    {
				    inWindow = false;
			    }
		    }
		    if (!inWindow)
		    {
			    return false;
		    }
		    return true;
	    }

		/// <summary>
		/// Asks the player to confirm; the dismissal happens only if they accept. The "{[BR]}"
		/// marker in the localized body becomes a newline.
		/// </summary>
		public void DismissObjective(Objective objective)
        {
            Singleton<GameController>.instance.GetGenericPopup().ShowDialog(I2.Loc.LocalizationManager.GetTermTranslation("Dialogs/DismissObjectives/Body").Replace("{[BR]}", Environment.NewLine), I2.Loc.LocalizationManager.GetTermTranslation("Dialogs/DismissObjectives/Header"), true, (bool okay) =>
            {
                if (okay)
                {
                    ProcessObjectiveDismissal(objective);
                }
            });

        }

        /// <summary>
        /// At most one dismissal per day is allowed. The objective is replaced at once, and the
        /// next allowed date is set to the start of the following day.
        /// </summary>
        private void ProcessObjectiveDismissal(Objective objective)
        {
            if (CanDismissObjectiveToday())
            {
				//Removed the objectives, rolled new, etc.
	            if (ReferenceEquals(objective, _activeIncentivizedObjective))
	            {
		            // Only clears the incentive reference. Its identifier is not added to the
		            // claimed list, so it can be offered again.
		            _activeIncentivizedObjective = null;
	            }

                // A completed but unclaimed objective was counted in the claim badge, so that
                // count is lowered before the objective goes.
                if (objective.completed)
                {
                    Singleton<BadgeManager>.instance.AddToItemCount(BadgeManager.BadgeLocation.ChallengeButtonReadyToClaim, -1);
                }

                _activeObjectives.Remove(objective);
                RollNewObjective(false, false);
                // The next dismissal is allowed from midnight of the following day, by the backend
                // clock's date.
                nextAvailableDismissalDate = Singleton<BackendManager>.instance.GetTime(false, false, false).Date.AddDays(1);
                // Saved straight away, so the dismissal date and the replacement persist.
                Singleton<SaveManager>.instance.Save(true);
            }
            else
            {
                EditorLog.LogError("Tried to dismiss an Objective, but already dismissed one today.");
            }
            // Raised on failure too, so UI that shows dismissal state refreshes either way.
            if (OnObjectiveDismissalUpdated != null)
            {
                OnObjectiveDismissalUpdated.Invoke();
            }
        }

        public bool CanDismissObjectiveToday()
        {
            DateTime now = Singleton<BackendManager>.instance.GetTime(false, false, false).Date;
            // Returns false while the date is still DateTime.MinValue. Otherwise dismissal is
            // allowed from the stored date onward.
            return nextAvailableDismissalDate != DateTime.MinValue && now >= nextAvailableDismissalDate;
        }

    }
}
