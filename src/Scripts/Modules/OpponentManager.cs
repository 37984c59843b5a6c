/*
 * Runs the opponent progression through stages and matches. It loads opponent and encounter tables
 * from CSV, picks a boss or miniboss for each stage and jobbers for the matches before it, scales
 * their HP, damage and cooldown from the opponent config, and pays coins on knockouts. Stage,
 * Match and FailLoop are the shared state that GetNextOpponent reads after every knockout, loss,
 * warp or load to set CurrentBoss and CurrentOpponent and raise OnOpponentChanged. LoadData must
 * finish before a save state is applied, because loading looks up OpponentsById and Jobbers and
 * uses minibossRandom. Rival objectives reserve boss stages through RivalEncountersByLevel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using IdleEngine.Models;
using UnityEngine;

namespace IdleEngine.Modules
{
	/// <summary>
	/// Also implements ICSVLoadingManager, so LoadData is the entry point that fills the opponent
	/// and encounter tables before any progression call can work.
	/// </summary>
	public class OpponentManager : Singleton<OpponentManager>, ICSVLoadingManager
	{
		/// <summary>
		/// Key passed to BoostManager.GetConstantValue with the category "boss" or "jobber"; the
		/// result is added to 1 and multiplies knockout cash.
		/// </summary>
		public const string BonusKnockoutCashConstant = "bonus_knockout_cash";
		/// <summary>
		/// Boost key used twice: GetBossHP multiplies boss HP by (1 + boost), and RewardForKnockout
		/// divides the same factor back out.
		/// </summary>
		public const string BossHealthConstant = "boss_health";

		/// <summary>
		/// CSV file name for the base-game encounters read by LoadEncounters.
		/// </summary>
		const string ENCOUNTERS_FILE = "encounters";
		/// <summary>
		/// AchievementManager record for the highest base-game stage, raised in IncrementMatch and
		/// read by GetHighestStageReached.
		/// </summary>
		const string HIGHEST_STAGE = "highest_stage";
		/// <summary>
		/// Event-only counterpart of HIGHEST_STAGE; the live-event join handler in Awake sets it
		/// back to 0.
		/// </summary>
		const string HIGHEST_STAGE_EVENT = "highest_stage-event";

		/// <summary>
		/// Save keys below are all written and read in the "general" section; numbers are read back
		/// as doubles and cast to int.
		/// </summary>
		const string StageSaveKey = "stage";
		const string MatchSaveKey = "match";
		const string FailLoopSaveKey = "fail_loop";
		const string OppNameSaveKey = "opp.name";
		const string OppSustainedDamageSaveKey = "opp.dmg";
		const string BossNameSaveKey = "boss.name";

		/// <summary>
		/// Save key for NextMinimumRivalStage, so rival slot spacing survives a reload.
		/// </summary>
		const string NextMinimumRivalStageKey = "next_min_rival_stage";

		/// <summary>
		/// Stage 0 is a special stage: it gets a fixed boss and fixed boss stats, and TimeWarp pays
		/// nothing there.
		/// </summary>
		public int Stage { get; protected set; }
		/// <summary>
		/// Match runs from 1 to MatchesPerStage; the boss is served only when Match equals
		/// MatchesPerStage.
		/// </summary>
		public int Match { get; protected set; }
		/// <summary>
		/// While true, GetNextOpponent keeps serving jobbers instead of the boss; ChallengeBoss or
		/// a reset clears it.
		/// </summary>
		public bool FailLoop { get; protected set; }
		/// <summary>
		/// Set in boss-only combat after the first knockout so later knockouts jump straight to the
		/// next stage's boss.
		/// </summary>
		public bool SkipToNextBoss { get; protected set; }

		public Opponent CurrentOpponent { get; protected set; }
		/// <summary>
		/// Jobber picked ahead of time by GetNextDownloadedOpponent; GetNextOpponent promotes it to
		/// CurrentOpponent.
		/// </summary>
		public Opponent NextOpponent { get; protected set; }
		/// <summary>
		/// Boss or miniboss for the current stage; its CombatantTypeId decides which Jobbers list
		/// the jobbers come from.
		/// </summary>
		public Opponent CurrentBoss { get; protected set; }
		public Dictionary<string, Opponent> OpponentsById { get; protected set; }
		/// <summary>
		/// Jobber lists keyed by CombatantTypeId; GetNextBoss indexes this with the boss's type, so
		/// every boss type needs an entry.
		/// </summary>
		public Dictionary<string, List<Opponent>> Jobbers { get; protected set; }
		public List<Opponent> MiniBosses { get; protected set; }
		/// <summary>
		/// Sorted by ascending Progression after loading.
		/// </summary>
		public List<Opponent> Bosses { get; protected set; }
		/// <summary>
		/// Rebuilt for each new boss with the size of that boss type's jobber list.
		/// </summary>
		private RandomNoRepeat jobberRandom;
		private RandomNoRepeat minibossRandom;
		/// <summary>
		/// Public delegate field, not an event; it is invoked with the knocked-out opponent and the
		/// coins just granted.
		/// </summary>
		public Action<Opponent, double> OnOpponentKnockedOut;
		/// <summary>
		/// Lowest stage FindNextNonEncounterSlot may hand to the next rival; it is reset to 0 on
		/// prestige.
		/// </summary>
		private int NextMinimumRivalStage;
		/// <summary>
		/// Boss stages reserved by rival objectives; GetNextBoss prefers these rivals over random
		/// bosses.
		/// </summary>
		private Dictionary<int, RivalEncounterObjective> RivalEncountersByLevel = new Dictionary<int, RivalEncounterObjective>();

		public event Action OnPlayerTappedOut;
		public event Action<Opponent> OnOpponentChanged;
		public event Action<Opponent> OnOpponentVictory;

		#region ICSVLoadingManager
		/// <summary>
		/// Base-game encounters sorted by CalloutStage; set once by LoadEncounters.
		/// </summary>
		List<Encounter> baseEncounters;
		/// <summary>
		/// Skeleton names of jobbers used during the current boss cycle; cleared after a full boss
		/// (not miniboss) is knocked out.
		/// </summary>
		List<string> loadedSkeletons = new List<string>();
		/// <summary>
		/// Event encounter lists keyed by event identifier; an event whose file is empty or missing
		/// maps to an empty list.
		/// </summary>
		Dictionary<string, List<Encounter>> eventEncounters = new Dictionary<string, List<Encounter>>();

		/// <summary>
		/// Event identifiers whose encounter file has already been attempted this session, hit or
		/// miss.
		/// </summary>
		HashSet<string> eventEncountersHaveTriedLoading = new HashSet<string>();
		/// <summary>
		/// Cached result of MergeMainEventEncountersOverEventEncounters; in this class it is reset
		/// to null only by the live-event join handler in Awake.
		/// </summary>
		List<Encounter> cachedUncompletedMainEncountersMergedOverEventEncounters;

		#endregion

		/// <summary>
		/// Registers the prestige and live-event handlers early, before LoadData adds its own
		/// live-event handler.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			Singleton<PlayerManager>.instance.OnPrestige += (reset) =>
			{
				NextMinimumRivalStage = 0;
			};
			
			// Joining an event restarts the event stage record and drops the merged encounter
			// cache so the next lookup rebuilds it for the new event.
			Singleton<LiveEventsManager>.instance.OnJoinLiveEvent += (liveEvent) =>
			{
				Singleton<AchievementManager>.instance.SetRecord(HIGHEST_STAGE_EVENT, 0);
				
				EditorLog.Log("Clearing Record for " + HIGHEST_STAGE_EVENT);

				cachedUncompletedMainEncountersMergedOverEventEncounters = null;
			};
		}

		/// <summary>
		/// Opponents load before encounters, and the ResetProgress handler is added last. It runs
		/// after the Awake handler on the same event, so the cache is already cleared when
		/// ResetProgress picks new opponents.
		/// </summary>
		public IEnumerator LoadData()
		{
			yield return LoadOpponents();

			yield return LoadEncounters();

			Singleton<LiveEventsManager>.instance.OnJoinLiveEvent += (liveEvent) =>
			{
				ResetProgress();
			};
		}

		/// <summary>
		/// Must run after LoadData, since LoadFromSaveState needs the opponent tables and
		/// minibossRandom.
		/// </summary>
		public void AttachSaveListeners()
		{
			// Save & Load
			Singleton<SaveManager>.instance.OnSaveStateLoadStarted += LoadFromSaveState;
			Singleton<SaveManager>.instance.OnSaveStateSaveStarted += SaveToSaveState;
		}

		/// <summary>
		/// Puts the player into the fail loop at the boss match while the circuits or objectives
		/// guide is active, so the boss is not served mid-guide. It never clears FailLoop.
		/// </summary>
		void CheckTutorialsForFailLoop()
		{
			bool inCircuitsTutorial = Singleton<GuideManager>.instance.ActiveGuide != null && Singleton<GuideManager>.instance.ActiveGuide == Singleton<CircuitsGuide>.instance.GetType().Name && Singleton<CircuitsGuide>.instance.HasGuideStarted() && !Singleton<CircuitsGuide>.instance.HasGuideFinished();
			bool inObjectivesTutorial = Singleton<GuideManager>.instance.ActiveGuide != null && Singleton<GuideManager>.instance.ActiveGuide == Singleton<ObjectivesGuide>.instance.GetType().Name && Singleton<ObjectivesGuide>.instance.HasGuideStarted() && !Singleton<ObjectivesGuide>.instance.HasGuideFinished();

			if (Match == Singleton<ConfigManager>.instance.CurrentOpponentConfig.MatchesPerStage)
			{
				if (inCircuitsTutorial || inObjectivesTutorial)
				{
					FailLoop = true;
				}
			}
		}

		/// <summary>
		/// Restores Stage, Match, FailLoop and the rival spacing, then the saved boss and jobber. A
		/// saved opponent is reused only if it still exists and its skeleton asset is downloaded;
		/// otherwise GetNextOpponent picks a new one. Defaults are Stage 0 and Match 1.
		/// </summary>
		public void LoadFromSaveState(ISaveState saveState)
		{
			Stage = (int)saveState.ValueOrDefault<double>(StageSaveKey, 0, "general");
			Match = (int)saveState.ValueOrDefault<double>(MatchSaveKey, 1, "general");
			NextMinimumRivalStage = (int)saveState.ValueOrDefault<double>(NextMinimumRivalStageKey, 0, "general");

			// A match past 1 at stage 0 means the player has left stage 0, so the stage is moved
			// to 1.
			if (Stage == 0 && Match > 1)
			{
				Stage = 1;
			}

			double failLoop = saveState.ValueOrDefault<double>(FailLoopSaveKey, 0, "general");
			FailLoop = failLoop > 0;

			// A save at or past MaxStage is pinned to the last stage's boss match in the fail
			// loop, the same way IncrementMatch handles reaching MaxStage.
			if (Stage >= Singleton<ConfigManager>.instance.CurrentOpponentConfig.MaxStage)
			{
				Stage = Singleton<ConfigManager>.instance.CurrentOpponentConfig.MaxStage;
				FailLoop = true;
				Match = Singleton<ConfigManager>.instance.CurrentOpponentConfig.MatchesPerStage;
			}

			CheckTutorialsForFailLoop();

			Opponent opp;

			string bossName = saveState.ValueOrDefault<string>(BossNameSaveKey, null, "general");
			if (bossName != null && OpponentsById.TryGetValue(bossName, out opp) && opp != null && Singleton<BackendManager>.instance.IsAssetDownloaded(opp.SkeletonName, true))
			{
				CurrentBoss = opp;
				// The jobber picker is resized to the restored boss's type before the saved
				// jobber's index is written into it below.
				jobberRandom = new RandomNoRepeat(Jobbers[CurrentBoss.CombatantTypeId].Count);
				if (CurrentBoss.OppType == Opponent.OpponentType.Miniboss)
				{
					// Records the restored miniboss's index in the shared miniboss picker.
					minibossRandom.SetLastValue(MiniBosses.IndexOf(CurrentBoss));
				}
			}
			else
			{
				GetNextOpponent();
			}

			string oppName = saveState.ValueOrDefault<string>(OppNameSaveKey, null, "general");
			if (oppName != null && OpponentsById.TryGetValue(oppName, out opp) && opp != null && Singleton<BackendManager>.instance.IsAssetDownloaded(opp.SkeletonName, true))
			{
				CurrentOpponent = opp;
				// Stats are rebuilt from the restored Stage, and then the saved damage is put back
				// so a half-beaten jobber keeps its progress.
				CurrentOpponent.Setup(GetJobberHP(), GetJobberDamage(), GetJobberCooldown());
				CurrentOpponent.SustainedDamage = saveState.ValueOrDefault<double>(OppSustainedDamageSaveKey, 0, "general");
				jobberRandom.SetLastValue(Jobbers[CurrentOpponent.CombatantTypeId].IndexOf(CurrentOpponent));
				// Prefetches the following jobber, because this branch skips GetNextOpponent.
				GetNextDownloadedOpponent();
				OnOpponentChanged?.Invoke(CurrentOpponent);
			}
			else
			{
				GetNextOpponent();
			}
		}

		/// <summary>
		/// Writes the progression state. Only a jobber is stored as the current opponent; a boss is
		/// restored through the boss key instead.
		/// </summary>
		public void SaveToSaveState(ISaveState saveState)
		{
			saveState.SetValue(StageSaveKey, Stage, "general");
			saveState.SetValue(MatchSaveKey, Match, "general");
			// Being at the boss match is saved as fail loop too, so a reload lands before the boss
			// and the player must choose ChallengeBoss again.
			saveState.SetValue(FailLoopSaveKey, FailLoop || Match == Singleton<ConfigManager>.instance.CurrentOpponentConfig.MatchesPerStage ? 1 : 0, "general");

			if (CurrentBoss != null)
			{
				saveState.SetValue(BossNameSaveKey, CurrentBoss.Identifier, "general");
			}

			if (CurrentOpponent.OppType == Opponent.OpponentType.Jobber)
			{
				saveState.SetValue(OppNameSaveKey, CurrentOpponent.Identifier, "general");
				saveState.SetValue(OppSustainedDamageSaveKey, CurrentOpponent.SustainedDamage, "general");
			}

			saveState.SetValue(NextMinimumRivalStageKey, NextMinimumRivalStage, "general");
		}

		/// <summary>
		/// Builds every opponent from the "opponents" CSV. Type names are parsed
		/// case-insensitively, and an empty progression becomes 0. If an identifier appears twice,
		/// the later row replaces the earlier one in OpponentsById, but both stay in their type
		/// lists.
		/// </summary>
		private IEnumerator LoadOpponents()
		{
			Jobbers = new Dictionary<string, List<Opponent>>();
			MiniBosses = new List<Opponent>();
			Bosses = new List<Opponent>();
			OpponentsById = new Dictionary<string, Opponent>();

			yield return CSVLoader.ReadCSVFromFileRoutine("opponents", (lineDict) =>
			{
				Opponent o = new Opponent(lineDict["identifier"],
						lineDict["name"],
						lineDict["voice"],
						lineDict["type"],
						lineDict["skeleton"],
						lineDict["skin"],
						(Opponent.OpponentType)Enum.Parse(typeof(Opponent.OpponentType), lineDict["opp_type"], true),
						string.IsNullOrEmpty(lineDict["progression"]) ? 0 : int.Parse(lineDict["progression"]),
						(Opponent.Flip)Enum.Parse(typeof(Opponent.Flip), lineDict["flip"], true));

				if (o.OppType == Opponent.OpponentType.Boss)
				{
					Bosses.Add(o);
				}
				else if (o.OppType == Opponent.OpponentType.Miniboss)
				{
					MiniBosses.Add(o);
				}
				else if(o.OppType == Opponent.OpponentType.SpecialBoss)
				{
					// no-op
				}
				else
				{
					List<Opponent> opps;
					if (!Jobbers.TryGetValue(o.CombatantTypeId, out opps))
					{
						Jobbers[o.CombatantTypeId] = opps = new List<Opponent>();
					}

					opps.Add(o);
				}

				OpponentsById[o.Identifier] = o;
			});

			// Ascending Progression; GetRandomEligibleBoss filters this list by Stage >=
			// Progression.
			Bosses.Sort((Opponent x, Opponent y) =>
			{
				return x.Progression.CompareTo(y.Progression);
			});

			// Sized only after the CSV has been read, since the miniboss count is unknown before
			// then.
			minibossRandom = new RandomNoRepeat(MiniBosses.Count);
		}

		/// <summary>
		/// Restarts at stage 1, match 1, out of the fail loop, and picks new opponents at once.
		/// </summary>
		public void ResetProgress()
		{
			Stage = 1;
			Match = 1;
			FailLoop = false;

			GetNextOpponent();
		}

		/// <summary>
		/// Advances the match unless in the fail loop, pays RewardForKnockout for the beaten
		/// opponent, notifies listeners, and moves to the next opponent. In boss-only mode with 5
		/// matches per stage and Match 2: Match becomes 5, IncrementMatch makes it 6, so the stage
		/// goes up, Match stays 5 and CurrentBoss is cleared. GetNextOpponent then serves a new
		/// boss.
		/// </summary>
		public void KnockoutOpponent(double damage, double health)
		{
			if (!FailLoop)
			{
				if (Singleton<CombatManager>.instance.BossOnlyActive())
				{
					// If we're in Boss only mode, once you knock one out we want you to go straight to the next boss, but you need to get a full match win against each boss
					if (!SkipToNextBoss)
					{
						Match = Singleton<ConfigManager>.instance.CurrentOpponentConfig.MatchesPerStage;
						SkipToNextBoss = true;
					}
				}
				else
				{
					SkipToNextBoss = false;
				}

				IncrementMatch(SkipToNextBoss);
			}

			
			// Runs after the increment, so a knockout that brings Match to the boss match during a
			// guide turns on the fail loop.
			CheckTutorialsForFailLoop();

			// Computed the reward so that it doesn't change when the next boss is selected
			double reward = RewardForKnockout(CurrentOpponent);

			Singleton<InventoryManager>.instance.ChangeCoins(reward, true);

			OnOpponentKnockedOut?.Invoke(CurrentOpponent, reward);

			// Save the state at the moment of beating a boss to prevent data loss
			if (CurrentOpponent.IsBoss)
			{
				Singleton<SaveManager>.instance.Save(false);
			}

			// Only a full Boss ends the skeleton cycle; minibosses keep the recorded jobber
			// skeletons.
			if (CurrentOpponent.OppType == Opponent.OpponentType.Boss)
			{
				loadedSkeletons.Clear();
			}

			
			
			// Must come last, because the reward and the event above still refer to the opponent
			// that was just beaten.
			GetNextOpponent();
		}

		/// <summary>
		/// Gives shards only for Boss-type opponents, as teammate fragments for the teammate with
		/// the same identifier. A random encounter rolls an integer between
		/// RandomEncounterMinShards and RandomEncounterMaxShards inclusive, because the int
		/// Random.Range excludes its upper bound; min 3 and max 5 gives 3, 4 or 5. Otherwise
		/// ProgressionFragmentFraction is truncated to int. Nothing is granted unless grant is
		/// true.
		/// </summary>
		public int ShardsForKnockout (Opponent opp, bool randomEncounter, bool grant = false)
		{
			if (opp.OppType != Opponent.OpponentType.Boss)
			{
				return 0;
			}
			
			Teammate t = Singleton<TeammateManager>.instance.TeammateForIdentifier(opp.Identifier);
			
            int reward = (int)(randomEncounter ? UnityEngine.Random.Range(Singleton<ConfigManager>.instance.RandomEncounterMinShards, Singleton<ConfigManager>.instance.RandomEncounterMaxShards + 1) : Singleton<ConfigManager>.instance.ProgressionFragmentFraction);
			
			if (grant) {
				Singleton<TeammateManager>.instance.AddFragmentsToTeammate(t, reward);
			}
			
            return reward;
		}

		/// <summary>
		/// Cash for one knockout: config multiplier × per-teammate multiplier × (Jeritron bonus +
		/// 1) × health × (1 + cash boost). With no opponent, the current stage's jobber HP stands
		/// in. Example: multiplier 2, teammate factor 1.5, no Jeritron boost, boss TotalHealth 3000
		/// with a 0.5 health boost (so 2000), cash boost 0.1 gives 2 × 1.5 × 1 × 2000 × 1.1 = 6600.
		/// </summary>
		public double RewardForKnockout(Opponent opponent = null)
		{
			double health;

			if (opponent == null)
			{
				health = GetJobberHP();
			}
			else if (opponent.IsBoss)
			{
				// Factor out the health boost, otherwise top boosts would give exponential payouts
				health = opponent.TotalHealth / (1 + Singleton<BoostManager>.instance.GetConstantValue(BossHealthConstant, 0, opponent.CombatantTypeId, opponent.Identifier, true));
			}
			else
			{
				health = opponent.TotalHealth;
			}

			int jerkMultiplier = 1;
			// The Jeritron bonus counts only while CurrentBoost is set; otherwise the factor stays
			// 1.
			if (Singleton<JeritronManager>.instance.CurrentBoost != null)
			{
				jerkMultiplier = Singleton<JeritronManager>.instance.GetCurrentBonus() + 1;
			}

			int numTeammates = Singleton<CombatManager>.instance.GetTeammates().Count;
			// Indexed by the number of teammates in combat, so the config list needs an entry for
			// every possible count, including 0.
			double rewardMultPerTeammate = Singleton<ConfigManager>.instance.OpponentRewardMultPerTeammate[numTeammates];

			return Singleton<ConfigManager>.instance.CurrentOpponentConfig.OpponentRewardMult * rewardMultPerTeammate * jerkMultiplier * health * (1 + Singleton<BoostManager>.instance.GetConstantValue(BonusKnockoutCashConstant, 0, opponent != null && opponent.IsBoss ? "boss" : "jobber", null, true));
		}

		/// <summary>
		/// Adds one match and, when that overflows the stage, moves on a stage. With 5 matches per
		/// stage, Match 5 becomes 6, Stage goes up by one and Match wraps to 6 % 5 = 1. In skip
		/// mode it stays at 5, and the boss is cleared so a new one is chosen. Reaching MaxStage
		/// pins Match to the boss match in the fail loop.
		/// </summary>
		private void IncrementMatch(bool skipToNextBoss)
		{
			Match++;

			Singleton<AchievementManager>.instance.UpdateRecord("tournament_points", Singleton<ConfigManager>.instance.TournamentPointsPerMatch);

			if (Match == Singleton<ConfigManager>.instance.CurrentOpponentConfig.MatchesPerStage + 1)
			{
				// Stage never exceeds MaxStage, even if a knockout happens at the cap.
				Stage = Math.Min(Stage + 1, Singleton<ConfigManager>.instance.CurrentOpponentConfig.MaxStage);

				if (skipToNextBoss)
				{
					Match = Singleton<ConfigManager>.instance.CurrentOpponentConfig.MatchesPerStage;
					CurrentBoss = null;
				}
				else
				{
					Match = Match % Singleton<ConfigManager>.instance.CurrentOpponentConfig.MatchesPerStage;
				}

				if (Stage == Singleton<ConfigManager>.instance.CurrentOpponentConfig.MaxStage)
				{
					FailLoop = true;

					Match = Singleton<ConfigManager>.instance.CurrentOpponentConfig.MatchesPerStage;
				}

				Singleton<AchievementManager>.instance.UpdateRecord("num_stages_won", 1);
				Singleton<AchievementManager>.instance.UpdateRecord("tournament_points", Singleton<ConfigManager>.instance.TournamentPointsPerStage);

				if (Singleton<LiveEventsManager>.instance.PlayerCurrentlyInAnActiveEvent())
				{
					// The event record is raised only while the player is in an active event; the
					// base record below is raised every stage.
					Singleton<AchievementManager>.instance.SetRecord(HIGHEST_STAGE_EVENT, Mathf.Max((int)Singleton<AchievementManager>.instance.GetRecord(HIGHEST_STAGE_EVENT), Stage));
				}
				
				Singleton<AchievementManager>.instance.SetRecord(HIGHEST_STAGE, Mathf.Max((int)Singleton<AchievementManager>.instance.GetRecord(HIGHEST_STAGE), Stage));
			}
		}

		/// <summary>
		/// Pays an estimate for the skipped stages and then knocks out one boss so the player ends
		/// up at the target stage. From Stage 3 to target 6, the loop pays for stages 3 and 4 and
		/// stops at 5. Each pass pays the jobber reward at that stage × (MatchesPerStage + Stage ×
		/// 1.5). The delayed knockout then moves the player from 5 to 6.
		/// </summary>
		public void WarpToStage(int stage)
		{
			double money = 0;

			while (Stage < stage - 1)
			{
				money += RewardForKnockout() * (Singleton<ConfigManager>.instance.CurrentOpponentConfig.MatchesPerStage + (Stage * 1.5));
				Stage++;
			}

			FailLoop = false;
			// Setting the boss match out of the fail loop makes the next GetNextOpponent serve the
			// boss at the warped stage, with stats for that stage.
			Match = Singleton<ConfigManager>.instance.CurrentOpponentConfig.MatchesPerStage;

			Singleton<InventoryManager>.instance.ChangeCoins(money, false);

			StartCoroutine(_WarpToStage());
		}

		/// <summary>
		/// The half-second wait lets the new opponent appear before it is knocked out with its full
		/// health.
		/// </summary>
		private IEnumerator _WarpToStage()
		{
			GetNextOpponent();

			yield return new WaitForSeconds(0.5f);

			KnockoutOpponent(Singleton<OpponentManager>.instance.CurrentOpponent.TotalHealth, Singleton<OpponentManager>.instance.CurrentOpponent.TotalHealth);
		}

		/// <summary>
		/// Listeners hear about the tap-out before the victory handling replaces the opponent.
		/// </summary>
		public void PlayerTappedOut()
		{
			OnPlayerTappedOut?.Invoke();
			OpponentVictory();
		}

		/// <summary>
		/// A loss drops the player into the fail loop, so the next opponent is a jobber and the
		/// boss waits for ChallengeBoss.
		/// </summary>
		public void OpponentVictory()
		{
			FailLoop = true;
			OnOpponentVictory?.Invoke(CurrentOpponent);

			GetNextOpponent();
		}

		public void SkipTutorial()
		{
			Stage = 1;
			Match = 1;

			FailLoop = false;

			GetNextOpponent();
		}

		/// <summary>
		/// The victory runs first so OnOpponentVictory sees the opponent being left. The reset then
		/// clears the fail loop it set and returns to stage 1.
		/// </summary>
		public void ExitTutorial()
		{
			OpponentVictory();

			SkipTutorial();
		}

		/// <summary>
		/// Does nothing unless in the fail loop. When Match is already at the boss match, clearing
		/// the flag makes GetNextOpponent serve the boss.
		/// </summary>
		public void ChallengeBoss()
		{
			if (FailLoop)
			{
				// This will continue the boss challenge
				FailLoop = false;
				GetNextOpponent();
			}
		}

		/// <summary>
		/// Picks a new boss when none is set, on a stage's first match, or at MaxStage, and drops
		/// the cached encounter then. It then serves the boss on the last match (or at stage 0)
		/// outside the fail loop, and the prefetched jobber otherwise. An encounter's mods scale
		/// the boss, so HPMod 0.25 gives 1.25 × boss HP.
		/// </summary>
		private void GetNextOpponent()
		{
			if (CurrentBoss == null || Match == 1 || Stage >= Singleton<ConfigManager>.instance.CurrentOpponentConfig.MaxStage)
			{
				GetNextBoss();
				// The jobber prefetched for the old boss may be of another type, so a new one is
				// picked for the new boss's type.
				GetNextDownloadedOpponent();

				ClearCurrentEncounter();
			}

			if (!FailLoop && (Match == Singleton<ConfigManager>.instance.CurrentOpponentConfig.MatchesPerStage || Stage == 0))
			{
				// LoadCurrentEncounter may call GetNextBoss again, so CurrentBoss is read only
				// after it returns.
				Encounter e = LoadCurrentEncounter();

				CurrentOpponent = CurrentBoss;

				if (e != null)
				{
					CurrentOpponent.Setup(GetBossHP() * (1 + e.HPMod), GetBossDamage() * (1 + e.DamageMod), GetBossCooldown());
				}
				else
				{
					CurrentOpponent.Setup(GetBossHP(), GetBossDamage(), GetBossCooldown());
				}
			}
			else
			{
				// NextOpponent is null before the first prefetch, so one is fetched before it is
				// promoted.
				if (NextOpponent == null)
				{
					GetNextDownloadedOpponent();
				}

				CurrentOpponent = NextOpponent;
				CurrentOpponent.Setup(GetJobberHP(), GetJobberDamage(), GetJobberCooldown());

				GetNextDownloadedOpponent();
			}

			OnOpponentChanged?.Invoke(CurrentOpponent);
		}

		/// <summary>
		/// Sets NextOpponent to a jobber of CurrentBoss's type whose skeleton is downloaded. With
		/// the optimization on and enough skeletons recorded, it reuses a recorded skeleton name
		/// instead of rolling. Otherwise it rolls from jobberRandom and retries from the same
		/// starting value until a downloaded jobber comes up, throwing after 1000 tries.
		/// </summary>
		private void GetNextDownloadedOpponent()
		{
			if (Singleton<ConfigManager>.instance.JobberOptimizationEnabled && loadedSkeletons.Count >= Singleton<ConfigManager>.instance.CurrentOpponentConfig.MatchesPerStage)
			{
				string skeletonName = loadedSkeletons.Pop();

				// If no jobber of this type has the popped skeleton, the error is logged and the
				// random path below is used.
				List<Opponent> jobberList = Jobbers[CurrentBoss.CombatantTypeId];

				for (int i = 0; i < jobberList.Count; i++)
				{
					if (jobberList[i].SkeletonName == skeletonName)
					{
						NextOpponent = jobberList[i];
						loadedSkeletons.Add(skeletonName);

						return;
					}
				}

				EditorLog.LogError("Couldn't find jobber of type " + CurrentBoss.CombatantTypeId + " with skeleton " + skeletonName);
			}

			// Kept so each retry can reset the picker to the state before the failed roll.
			int lastValue = jobberRandom.lastValue;

			NextOpponent = Jobbers[CurrentBoss.CombatantTypeId][jobberRandom.GetNextValue()];
			int safety = 0;

			while (!Singleton<BackendManager>.instance.IsAssetDownloaded(NextOpponent.SkeletonName, true))
			{
				EditorLog.Log("*****OPP " + NextOpponent.SkeletonName + " not found");
				jobberRandom.SetLastValue(lastValue);
				NextOpponent = Jobbers[CurrentBoss.CombatantTypeId][jobberRandom.GetNextValue()];

				if (++safety > 1000)
				{
					throw new Exception("Infinite loop in opp");
				}
			}

			loadedSkeletons.AddExclusive(NextOpponent.SkeletonName);
		}

		/// <summary>
		/// On stages that are multiples of StagesPerBoss (stage 0 included), a full boss is chosen.
		/// The order of preference is the fixed stage-0 opponent, this stage's encounter, a live
		/// event roster (a rival first, then a random roster pick), and otherwise a rival or a
		/// random eligible boss. Other stages get a miniboss, filtered by the event's type list
		/// when there is one. The jobber picker is then rebuilt for the chosen type.
		/// </summary>
		private void GetNextBoss()
		{
			LiveEvent liveEvent = Singleton<LiveEventsManager>.instance.FindActiveEvent();
			bool liveEventActive = Singleton<LiveEventsManager>.instance.PlayerCurrentlyInAnActiveEvent();

			if (Stage % Singleton<ConfigManager>.instance.CurrentOpponentConfig.StagesPerBoss == 0)
			{
				Encounter e = FindEncounterForCurrentStage();
				
				if (Stage == 0)
				{
					CurrentBoss = OpponentsById["triple_h"];
				}
				else if (e != null)
				{
					CurrentBoss = OpponentsById[e.OpponentId];
				}
				else if (liveEventActive && liveEvent.config.bossRoster != null)
				{
					Opponent rivalOpponent = GetRivalOpponentForStage(Stage);
					if(rivalOpponent != null)
					{
						CurrentBoss = rivalOpponent;
					}
					else
					{
						string bossIdentifier = liveEvent.config.bossRoster.GetRandom();
						CurrentBoss = OpponentsById[bossIdentifier];
					}

					// Only in the editor does this throw; in builds the download loop below
					// replaces the boss with a random eligible one.
					if (!Singleton<BackendManager>.instance.IsAssetDownloaded(CurrentBoss.SkeletonName, true))
					{
						// IF YOU'RE IN AN EVENT AND THIS SANITY CHECK FAILS YOUR ASSET SETS ARENT SET UP FOR THE EVENT!
						
						if (Application.isEditor)
						{
							throw new System.Exception("Let player into event without checking asset downloads");
						}
					}
				}
				else 
				{
					Opponent rivalOpponent = GetRivalOpponentForStage(Stage);

					CurrentBoss = rivalOpponent != null ? rivalOpponent : GetRandomEligibleBoss();
				}

				int safety = 0;

				// A boss whose skeleton is not downloaded is swapped for random eligible bosses,
				// giving up after 1000 tries.
				while (!Singleton<BackendManager>.instance.IsAssetDownloaded(CurrentBoss.SkeletonName, true))
				{
					EditorLog.Log("*****BOSS " + CurrentBoss.SkeletonName + " not found");
					CurrentBoss = GetRandomEligibleBoss();

					if (++safety > 1000)
					{
						throw new Exception("Infinite loop in boss opp");
					}
				}
			}
			else
			{
				if (liveEventActive && liveEvent.config.opponentTypes != null)
				{
					SetBossFromTypeList(liveEvent.config.opponentTypes, MiniBosses, minibossRandom);
				}
				else
				{
					CurrentBoss = MiniBosses[minibossRandom.GetNextValue()];
					int safety = 0;

					while (!Singleton<BackendManager>.instance.IsAssetDownloaded(CurrentBoss.SkeletonName, true))
					{
						EditorLog.Log("*****MINIBOSS " + CurrentBoss.SkeletonName + " not found");
						CurrentBoss = MiniBosses[minibossRandom.GetNextValue()];

						if (++safety > 1000)
						{
							throw new Exception("Infinite loop in miniboss");
						}
					}
				}
			}

			// Needs a Jobbers entry for the boss's type; the Dictionary indexer throws if the type
			// is missing.
			jobberRandom = new RandomNoRepeat(Jobbers[CurrentBoss.CombatantTypeId].Count);
		}

		/// <summary>
		/// Returns null when no rival is registered for the stage or the rival's identifier is not
		/// in OpponentsById.
		/// </summary>
		private Opponent GetRivalOpponentForStage(int stage)
		{
			Opponent rivalOpponent = null;
			RivalEncounterObjective rivalObjective;
			if (RivalEncountersByLevel.TryGetValue(stage, out rivalObjective))
			{
				OpponentsById.TryGetValue(rivalObjective.rival.Identifier, out rivalOpponent);
			}
			return rivalOpponent;
		}

		/// <summary>
		/// True when the event has no boss roster. Otherwise every roster identifier must be a
		/// known opponent with a downloaded skeleton.
		/// </summary>
		public bool HasRequiredResourcesForEvent(LiveEvent liveEvent)
		{
			if(liveEvent.config.bossRoster != null) { 
				
				for(int i = 0; i < liveEvent.config.bossRoster.Count; ++i){
				
					string bossName = liveEvent.config.bossRoster[i];
					
					if (!Singleton<BackendManager>.instance.IsAssetDownloaded(OpponentsById[bossName].SkeletonName, true))
					{
						return false;
					}
				}
			}

			return true;
		}

		private void SetBossFromTypeList(List<string> opponentTypes, List<Opponent> bossList, RandomNoRepeat bossRandom)
		{
			// Setup typed random
			int index = (Stage - 1) % opponentTypes.Count;
			// The event's type list is cycled by stage; with types [a, b, c], stage 4 uses index
			// (4 - 1) % 3 = 0, which is type a.
			string targetType = opponentTypes[index];
			List<Opponent> chosenList = new List<Opponent>();
			for (var i = 0; i < bossList.Count; i++)
			{
				if (bossList[i].CombatantTypeId.Equals(targetType))
				{
					chosenList.Add(bossList[i]);
				}
			}

			// When the picker's size does not match the filtered list, a new picker is built for
			// this call only. The assignment replaces the parameter, not the caller's field, and
			// it is seeded with the current boss's position when that boss is in the list.
			if (bossRandom.maxValue != chosenList.Count)
			{
				bossRandom = new RandomNoRepeat(chosenList.Count);
				int lastIndex = chosenList.IndexOf(CurrentBoss);
				if(lastIndex >= 0)
				{
					bossRandom.SetLastValue(lastIndex);
				}
			}

			// Make sure the next boss is downloaded.
			CurrentBoss = chosenList[bossRandom.GetNextValue()];
			// Rerolls within the typed list until a downloaded skeleton comes up, throwing after
			// 1000 tries.
			int safety = 0;

			while (!Singleton<BackendManager>.instance.IsAssetDownloaded(CurrentBoss.SkeletonName, true))
			{
				EditorLog.Log("*****TYPED BOSS " + CurrentBoss.SkeletonName + " not found");
				CurrentBoss = chosenList[bossRandom.GetNextValue()];

				if (++safety > 1000)
				{
					throw new Exception("Infinite loop in typed boss");
				}
			}
		}

		/// <summary>
		/// Eligible bosses have a non-negative Progression no higher than Stage, are not the
		/// opponent of any active encounter, and are not the current boss. Leaving out the current
		/// boss stops the same boss from appearing twice in a row.
		/// </summary>
		private Opponent GetRandomEligibleBoss()
		{
			List<Opponent> eligibleBosses = new List<Opponent>();
			List<Encounter> activeEncounters = GetActiveEncounters();

			HashSet<string> opponentIdsWithActiveEncounters = new HashSet<string>();

			for (int i = 0; i < activeEncounters.Count; i++)
			{
				opponentIdsWithActiveEncounters.Add(activeEncounters[i].OpponentId);
			}

			for (int i = 0; i < Bosses.Count; i++)
			{
				if (Bosses[i].Progression >= 0 && Stage >= Bosses[i].Progression && !opponentIdsWithActiveEncounters.Contains(Bosses[i].Identifier) && Bosses[i] != CurrentBoss)
				{
					eligibleBosses.Add(Bosses[i]);
				}
			}

			return eligibleBosses.GetRandom();
		}

		/// <summary>
		/// Jobber HP grows by OpponentHPCoeff1 per stage up to StageInflectionPoint and by
		/// OpponentHPCoeff2 per stage after it. With base 10, coefficients 1.5 and 1.1, and an
		/// inflection of 100, stage 3 gives 10 × 1.5³ = 33.75. Stage 120 gives 10 × 1.5¹⁰⁰ × 1.1²⁰.
		/// </summary>
		private double GetJobberHP()
		{
			return Singleton<ConfigManager>.instance.CurrentOpponentConfig.OpponentBaseHP
			  * Math.Pow(Singleton<ConfigManager>.instance.CurrentOpponentConfig.OpponentHPCoeff1, Math.Min(Stage, Singleton<ConfigManager>.instance.CurrentOpponentConfig.StageInflectionPoint))
			  * Math.Pow(Singleton<ConfigManager>.instance.CurrentOpponentConfig.OpponentHPCoeff2, Math.Max(Stage - Singleton<ConfigManager>.instance.CurrentOpponentConfig.StageInflectionPoint, 0));
		}

		/// <summary>
		/// Boss HP is jobber HP × a stage modifier × (1 + health boost). The modifier list repeats:
		/// with 5 entries, stages 1 and 6 both use entry 0. Stage 0 returns a fixed value, and
		/// CurrentBoss must be set.
		/// </summary>
		private double GetBossHP()
		{
			if (Stage == 0)
			{
				// Return 500 instead of 0 to prevent divide by zero errors
				return 500;
			}

			return GetJobberHP() * Singleton<ConfigManager>.instance.CurrentOpponentConfig.OpponentBossHPMods[(Stage- 1) % Singleton<ConfigManager>.instance.CurrentOpponentConfig.OpponentBossHPMods.Count] * (1 + Singleton<BoostManager>.instance.GetConstantValue(BossHealthConstant, 0, CurrentBoss.CombatantTypeId, CurrentBoss.Identifier, true));
		}

		/// <summary>
		/// Same two-slope curve as GetJobberHP, using the damage base and coefficients.
		/// </summary>
		private double GetJobberDamage()
		{
			return Singleton<ConfigManager>.instance.CurrentOpponentConfig.OpponentBaseDamage
			  * Math.Pow(Singleton<ConfigManager>.instance.CurrentOpponentConfig.OpponentDamageCoeff1, Math.Min(Stage, Singleton<ConfigManager>.instance.CurrentOpponentConfig.StageInflectionPoint))
			  * Math.Pow(Singleton<ConfigManager>.instance.CurrentOpponentConfig.OpponentDamageCoeff2, Math.Max(Stage - Singleton<ConfigManager>.instance.CurrentOpponentConfig.StageInflectionPoint, 0));
		}

		/// <summary>
		/// Jobber damage times a modifier from a repeating list indexed by (Stage - 1); stage 0
		/// returns a fixed 1.
		/// </summary>
		private double GetBossDamage()
		{
			if (Stage == 0)
			{
				return 1;
			}

			return GetJobberDamage() * Singleton<ConfigManager>.instance.CurrentOpponentConfig.OpponentBossDamageMods[(Stage - 1) % Singleton<ConfigManager>.instance.CurrentOpponentConfig.OpponentBossDamageMods.Count];
		}

		private double GetJobberCooldown()
		{
			return Singleton<ConfigManager>.instance.CurrentOpponentConfig.OpponentCooldown;
		}

		/// <summary>
		/// Jobber cooldown times a repeating per-stage modifier; stage 0 returns a fixed 3.
		/// </summary>
		private double GetBossCooldown()
		{
			if (Stage == 0)
			{
				return 3;
			}

			return GetJobberCooldown() * Singleton<ConfigManager>.instance.CurrentOpponentConfig.OpponentBossCooldownMods[(Stage- 1) % Singleton<ConfigManager>.instance.CurrentOpponentConfig.OpponentBossCooldownMods.Count];
		}

		/// <summary>
		/// Moves to the boss match in the fail loop and swaps in a jobber, so the boss can later be
		/// started with ChallengeBoss.
		/// </summary>
		public void EnterFailLoop()
		{
			FailLoop = true;
			Match = Singleton<ConfigManager>.instance.CurrentOpponentConfig.MatchesPerStage;

			GetNextOpponent();
		}

		/// <summary>
		/// Estimates jobber knockouts over the given time and returns their cash. Example: 100 DPS
		/// over 60 s against 1000 HP is 6 wins with no remainder. A cap of 0.05 wins per second
		/// allows only 3. The remainder comes from the uncapped total. When simulate is false and
		/// no boss is being fought, Match advances but stops at the boss match in the fail loop, so
		/// idle time never beats a boss or changes the stage.
		/// </summary>
		public double TimeWarp(double seconds, bool simulate, bool includePlayerAssumption = false)
		{
			// We don't want time warping to reward money during the tutorial
			if (Stage == 0)
			{
				return 0;
			}

			double dps = Singleton<CombatManager>.instance.GetTeamDPS(true, false);

			if (includePlayerAssumption)
			{
				//Player is assumed to tap 4 times per second
				double playerDps = Singleton<PlayerManager>.instance.Player.Damage(true, true) * 4;
				// The assumed tap damage is added only when the caller asks for it.
				dps += playerDps;
			}

			double hp = GetJobberHP();

			double totalDamage = dps * seconds;
			double challengesWon = Math.Floor(totalDamage / hp);

			double challengesWonLimit = Singleton<ConfigManager>.instance.IdleMatchesWonPerSecMax * seconds;

			if (challengesWon > challengesWonLimit)
			{
				challengesWon = challengesWonLimit;
			}

			double remainder = totalDamage % hp;

			// Always priced as jobber knockouts at the current stage, even if a boss is on screen.
			double reward = RewardForKnockout() * challengesWon;

			if (!simulate)
			{
				if (CurrentOpponent == null || !CurrentOpponent.IsBoss)
				{
					Match = (int) Math.Min(Singleton<ConfigManager>.instance.CurrentOpponentConfig.MatchesPerStage, Match + challengesWon);

					if (Match >= Singleton<ConfigManager>.instance.CurrentOpponentConfig.MatchesPerStage)
					{
						FailLoop = true;
					}

					if (challengesWon > 0)
					{
						GetNextOpponent();
						// Set after GetNextOpponent so the leftover damage lands on the new
						// jobber.
						CurrentOpponent.SustainedDamage = remainder;
					}
				}
			}

			EditorLog.Log(string.Format("TIME WARP: {0} DPS * {1} s / {2} HP = {3} matches and {4} cash", dps, seconds, hp, challengesWon, reward));

			return reward;
		}

		/// <summary>
		/// Reads an event's encounter file once per session, synchronously, and stores the list
		/// sorted by CalloutStage. The event is marked as tried before reading, so a file that
		/// fails is not read again. An empty file name stores an empty list.
		/// </summary>
		private void LoadEventEncountersAsNeeded(LiveEvent liveEvent)
		{
			string filename = liveEvent.config.eventEncountersFilename;

			//Prevent trying to load multiple times in same play session (doesn't consider live event changes server side that may be edited mid-event)
			if(eventEncountersHaveTriedLoading.Contains(liveEvent.eventIdentifier)){
				return;
			}

			List<Encounter> encounters = new List<Encounter>();
			
			//Add to have attempted loading this session
			eventEncountersHaveTriedLoading.Add(liveEvent.eventIdentifier);

			if (!string.IsNullOrEmpty(filename))
			{
				CSVLoader.ReadCSVFromFile(filename, (lineDict) =>
				{
					double hpMod = 0, damageMod = 0;
					int shardRewardOverride = -1; // used for boss encounters
					string hpModStr;
					string damageModStr;
					string rewardStr;
					if (lineDict.TryGetValue("hp_mod", out hpModStr)) { hpMod = double.Parse(hpModStr, CultureInfo.InvariantCulture); }
					if (lineDict.TryGetValue("damage_mod", out damageModStr)) { damageMod = double.Parse(damageModStr, CultureInfo.InvariantCulture); }
					// The override stays -1 when the column is missing or is not an integer;
					// numbers in the mod columns use invariant culture, so "0.5" parses the same
					// in any locale.
					if (lineDict.TryGetValue("shard_reward_override", out rewardStr) && !Int32.TryParse(rewardStr, out shardRewardOverride)) { shardRewardOverride = -1; }
					Encounter e = new Encounter(lineDict["identifier"], lineDict["opponent_id"], int.Parse(lineDict["callout_stage"]), int.Parse(lineDict["encounter_stage"]),
						lineDict["callout_description"], lineDict["encounter_description"],
						lineDict["prestige_description"], lineDict["win_description"], lineDict["loss_description"], bool.Parse(lineDict["is_generic"]),
						shardRewardOverride,
						hpMod, damageMod);

					encounters.Add(e);
				});

				encounters.Sort((Encounter x, Encounter y) =>
				{
					return x.CalloutStage.CompareTo(y.CalloutStage); // re-sort in case the loaded encounters are not in order
				});
			}

			eventEncounters[liveEvent.eventIdentifier] = encounters;
		}
		/// <summary>
		/// Reads the base encounter file with the same columns and rules as the event loader.
		/// Required columns go through int.Parse and bool.Parse, which throw on bad values.
		/// </summary>
		private IEnumerator LoadEncounters()
		{
			List<Encounter> encounters = new List<Encounter>();

			yield return CSVLoader.ReadCSVFromFileRoutine(ENCOUNTERS_FILE, (lineDict) =>
			{
				double hpMod = 0, damageMod = 0;
				int shardRewardOverride = -1; // used for boss encounters
				string hpModStr;
				string damageModStr;
				string rewardStr;
				if (lineDict.TryGetValue("hp_mod", out hpModStr)) { hpMod = double.Parse(hpModStr, CultureInfo.InvariantCulture); }
				if (lineDict.TryGetValue("damage_mod", out damageModStr)) { damageMod = double.Parse(damageModStr, CultureInfo.InvariantCulture); }
				if (lineDict.TryGetValue("shard_reward_override", out rewardStr) && !Int32.TryParse(rewardStr, out shardRewardOverride)) { shardRewardOverride = -1; }
				Encounter e = new Encounter(lineDict["identifier"], lineDict["opponent_id"], int.Parse(lineDict["callout_stage"]), int.Parse(lineDict["encounter_stage"]),
					lineDict["callout_description"], lineDict["encounter_description"],
					lineDict["prestige_description"], lineDict["win_description"], lineDict["loss_description"], bool.Parse(lineDict["is_generic"]),
					shardRewardOverride,
					hpMod, damageMod);

				encounters.Add(e);
			});

			encounters.Sort((Encounter x, Encounter y) =>
			{
				return x.CalloutStage.CompareTo(y.CalloutStage); // re-sort in case the loaded encounters are not in order
			});

			baseEncounters = encounters;
		}

		/// <summary>
		/// Reads the event record while the player is in an active event (unless told to skip it)
		/// and the base record otherwise; the result is never below 1.
		/// </summary>
		public int GetHighestStageReached (bool includeCurrentEvent = true)
		{
			if (includeCurrentEvent && Singleton<LiveEventsManager>.instance.PlayerCurrentlyInAnActiveEvent())
			{
				return (int)Math.Max(1, Singleton<AchievementManager>.instance.GetRecord(HIGHEST_STAGE_EVENT));
			}
			else
			{
				return (int)Math.Max(1, Singleton<AchievementManager>.instance.GetRecord(HIGHEST_STAGE));
			}
		}

		/// <summary>
		/// An encounter is active when its callout stage is positive and the highest stage reached
		/// lies between its callout and encounter stages inclusive. For example, callout 10,
		/// encounter 15 and highest 12 makes it active.
		/// </summary>
		public List<Encounter> GetActiveEncounters()
		{
			int stage = GetHighestStageReached();

			List<Encounter> activeEncounters = new List<Encounter>();

			List<Encounter> encounters = GetAllUpcomingEventEncountersForGameplayType();

			for (int i = 0; i < encounters.Count; i++)
			{
				Encounter e = encounters[i];

				int calloutStage = e.CalloutStage;

				if (calloutStage > 0 && stage >= e.CalloutStage && stage <= e.EncounterStage)
				{
					activeEncounters.Add(e);
				}
			}

			return activeEncounters;
		}

		/// <summary>
		/// Returns the encounter whose callout falls on the current stage, but only when the player
		/// is at the frontier; a replayed stage gets no callout.
		/// </summary>
		public Encounter GetCalloutForCurrentStage()
		{
			int stage = GetHighestStageReached();
			if (stage > Stage)
			{
				return null;
			}

			List<Encounter> encounters = GetAllUpcomingEventEncountersForGameplayType();

			for (int i = 0; i < encounters.Count; i++)
			{
				if (encounters[i].CalloutStage == Stage)
				{
					return encounters[i];
				}
			}

			return null;
		}

		/// <summary>
		/// Picks the active encounter with the earliest EncounterStage; the sort only reorders the
		/// fresh list from GetActiveEncounters.
		/// </summary>
		public Encounter GetCurrentPrestigeNarrative()
		{
			List<Encounter> encounters = GetActiveEncounters();

			if (encounters.Count > 0)
			{
				encounters.Sort((Encounter x, Encounter y) =>
				{
					return x.EncounterStage.CompareTo(y.EncounterStage);
				});

				return encounters[0];
			}
			return null;
		}

		/// <summary>
		/// Chosen at the boss match and kept until GetNextOpponent picks a new boss.
		/// </summary>
		Encounter currentEncounter;
		public Encounter GetCurrentEncounter()
		{
			//Having one cached until the next stage does a better job of preventing encounters that shouldn't appear from appearing after saving/loading mid-stage
			return currentEncounter;
		}
		/// <summary>
		/// Returns the cached encounter if set. Otherwise it looks for a scheduled or repeat
		/// encounter, rerolls the boss once if the encounter is for another opponent, and caches
		/// the encounter only when the bosses then match. A match also records the stage as the
		/// last encounter stage.
		/// </summary>
		private Encounter LoadCurrentEncounter()
		{
			if(currentEncounter != null)
			{
				return currentEncounter;
			}

			Encounter e = FindCurrentOrRepeatEncounter();
			if (e != null)
			{
				if (e.OpponentId != CurrentBoss.Identifier)
				{
					// This should never happen, but just in case blow away the boss and find a new one that matches the encounter
					GetNextBoss();
				}

				if (e.OpponentId == CurrentBoss.Identifier)
				{
					currentEncounter = e;
					SetLastEncounterStage(Stage);

					return e;
				}
			}

			return null;
		}

		private void ClearCurrentEncounter()
		{
			currentEncounter = null;
		}

		/// <summary>
		/// A scheduled encounter at this stage comes first. Otherwise a repeat may be rolled, but
		/// only when enough stages have passed since the last encounter and the next scheduled one
		/// is far enough away. The chance grows by PercentChanceNextEncounter for each stage past
		/// the minimum gap.
		/// </summary>
		private Encounter FindCurrentOrRepeatEncounter()
		{
			Encounter encounter = FindEncounterForCurrentStage();
			if(encounter != null)
			{
				return encounter;
			}

			// The gaps scale with progress: a minimum of 5 and a percentage of 0.1 with a highest
			// base stage of 80 give max(5, 8) = 8 stages.
			int minStagesSinceLastEncounter = (int)Math.Max(Singleton<ConfigManager>.instance.MinStagesSinceLastEncounter, Singleton<ConfigManager>.instance.PercentMinStagesSinceLastEncounter * GetHighestStageReached(false));
			int minStagesToNextEncounter = (int)Math.Max(Singleton<ConfigManager>.instance.MinStagesUntilNextEncounter, Singleton<ConfigManager>.instance.PercentMinStagesUntilNextEncounter * GetHighestStageReached(false));

			Encounter nextEncounter = FindNextEncounter();

			int lastEncounterStage = GetLastEncounterStage();

			// With a chance per stage of 0.05, Stage 20, last encounter at 10 and a gap of 8: 0.05
			// × (20 - 10 - 8) = 0.1. At the minimum gap itself the chance is 0.
			double chanceOfEncounter = Singleton<ConfigManager>.instance.PercentChanceNextEncounter * (Stage - lastEncounterStage - minStagesSinceLastEncounter);

			if (Stage - lastEncounterStage >= minStagesSinceLastEncounter)
			{
				if (nextEncounter == null || nextEncounter.EncounterStage - Stage >= minStagesToNextEncounter)
				{
					if (UnityEngine.Random.value <= chanceOfEncounter)
					{
						// pick from the list of generic contemporary encounters and live event generic repeats
						HashSet<Encounter> repeats = new HashSet<Encounter>();

						// Base game generic encounters
						int highestBaseGameStageReached = GetHighestStageReached(false);
						// Repeat candidates are generic encounters for the current boss that lie
						// behind the base record. IsRepeat is set on the shared Encounter objects
						// themselves.
						List<Encounter> encounters = baseEncounters;
						for (int i = 0; i < encounters.Count; i++)
						{
							if (encounters[i].IsGeneric && highestBaseGameStageReached > encounters[i].EncounterStage && encounters[i].OpponentId == CurrentBoss.Identifier)
							{
								encounters[i].IsRepeat = true;
								repeats.Add(encounters[i]);
							}
						}

						//Event based encounters
						if (Singleton<LiveEventsManager>.instance.PlayerCurrentlyInAnActiveEvent())
						{
							// Event repeats are measured against the event record, and the set
							// keeps an encounter that appears in both lists only once.
							int stage = GetHighestStageReached();
							List<Encounter> eventEncounters = GetAllUpcomingEventEncountersForGameplayType();
							for (int i = 0; i < eventEncounters.Count; i++)
							{
								if (eventEncounters[i].IsGeneric && stage > eventEncounters[i].EncounterStage && eventEncounters[i].OpponentId == CurrentBoss.Identifier)
								{
									eventEncounters[i].IsRepeat = true;
									repeats.Add(eventEncounters[i]);
								}
							}
						}

						if (repeats.Count > 0)
						{
							return new List<Encounter>(repeats).GetRandom();
						}
					}
				}
			}

			return null;
		}

		//Returns either base game encounters or event ones
		//If it's event encounters, all main encounters that the player hasn't done yet are merged with the event ones, and sorted by encounter stage
		private List<Encounter> GetAllUpcomingEventEncountersForGameplayType()
		{
			// Returns the merged event list, or baseEncounters when no usable event is active.
			// Callers get the shared cached list itself, not a copy.
			LiveEvent liveEvent = Singleton<LiveEventsManager>.instance.FindActiveEvent();
			bool inLiveEvent = Singleton<LiveEventsManager>.instance.InEventAndEventCurrentlyActive(liveEvent);

			if (inLiveEvent && !string.IsNullOrEmpty(liveEvent.eventIdentifier))
			{
				//Event encounters are kept in memory
				LoadEventEncountersAsNeeded(liveEvent);

				List<Encounter> encounters;
				if (eventEncounters.TryGetValue(liveEvent.eventIdentifier, out encounters)) 
				{
					// Cache this list. It should only change between stages/sessions, and merge/sort is unnecessary otherwise
					//Not using !cachedEncountersMergedWithEventEncounters because event might start mid-match and tests should pass in both cases
					if(cachedUncompletedMainEncountersMergedOverEventEncounters == null)
					{
						cachedUncompletedMainEncountersMergedOverEventEncounters = MergeMainEventEncountersOverEventEncounters(encounters, false);
					}
					return cachedUncompletedMainEncountersMergedOverEventEncounters;
				}
			}
			else
			{
				//If not in an event or can't access event encounters, return just the base game encounters
				return baseEncounters;
			}
			// Also reached when the event has an identifier but no stored encounter list.
			return baseEncounters; //by default, return base game encounters as a fallback (helps prevent race condition between event encounters loading & event encounters being required ASAP)
		}

		/// <summary>
		/// Builds the event's encounter list. Base encounters with a negative EncounterStage are
		/// always kept. Base encounters at or past the highest base stage take the place of event
		/// encounters at the same stage. Leftover base encounters are appended, and everything is
		/// sorted by CalloutStage. Example: with highest 20, base and event encounters at stage 25
		/// keep only the base one, and an event encounter at 15 stays.
		/// </summary>
		private List<Encounter> MergeMainEventEncountersOverEventEncounters(List<Encounter> eventEncounters, bool includeAllBaseGameEncounters)
		{
			//If in Prestige-type event, go ahead and replace the encounters (since the Objectives screen will just show encounters)
			List<Encounter> mergedEncounters = new List<Encounter>();

			int highestBaseGameStageReached = (int)Math.Max(1, Singleton<AchievementManager>.instance.GetRecord(HIGHEST_STAGE));
			SortedDictionary<int, Encounter> mainEncountersNotInEventByStageNumber = new SortedDictionary<int, Encounter>();
			for(int i = 0; i< baseEncounters.Count; ++i)
			{
				Encounter oldEncounter = baseEncounters[i];
				if (oldEncounter.EncounterStage < 0)
				{
					mergedEncounters.Add(oldEncounter); //Keep ones that aren't shown on the objectives screen
				}
				else if (oldEncounter.EncounterStage >= highestBaseGameStageReached)
				{
					// Keyed by stage, so if two base encounters share a stage only the later one
					// survives.
					mainEncountersNotInEventByStageNumber[oldEncounter.EncounterStage] = oldEncounter; //Put these in and then replace with event if available
				}
			}
			for(int i = 0; i < eventEncounters.Count; ++i)
			{
				Encounter eventEncounter = eventEncounters[i];
				// The flag only relaxes the event-side check; the dictionary holds base stages at
				// or past the record either way.
				if (includeAllBaseGameEncounters || eventEncounter.EncounterStage >= highestBaseGameStageReached)
				{
					if (mainEncountersNotInEventByStageNumber.ContainsKey(eventEncounter.EncounterStage))
					{
						mergedEncounters.Add(mainEncountersNotInEventByStageNumber[eventEncounter.EncounterStage]);
						mainEncountersNotInEventByStageNumber.Remove(eventEncounter.EncounterStage);
						continue;
					}
				}
				mergedEncounters.Add(eventEncounter);
			}
			//Add back remaining main encounters
			foreach(Encounter encounter in mainEncountersNotInEventByStageNumber.Values)
			{
				mergedEncounters.Add(encounter);
			}
			//Resort
			mergedEncounters.Sort((Encounter x, Encounter y) =>
			{
				return x.CalloutStage.CompareTo(y.CalloutStage);
			});

			return mergedEncounters;
		}

		/// <summary>
		/// Returns the first encounter scheduled exactly at the current stage, but only when the
		/// stage is at or past the highest reached. With ties, the earliest callout wins because
		/// the list is sorted by callout.
		/// </summary>
		private Encounter FindEncounterForCurrentStage()
		{
			int highestAvailableStage = GetHighestStageReached();

			if (highestAvailableStage > Stage)
			{
				// If you've already played the stage then you've either already played the encounter, or opted out. This check ensures you don't get a random encounter earlier than you should
				return null;
			}

			List<Encounter> encounters = GetAllUpcomingEventEncountersForGameplayType();

			for (int i = 0; i < encounters.Count; i++)
			{
				if (encounters[i].EncounterStage == Stage)
				{
					return encounters[i];
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the encounter with the smallest EncounterStage beyond the highest stage reached,
		/// or null if none is ahead.
		/// </summary>
		private Encounter FindNextEncounter()
		{
			int highestAvailableStage = GetHighestStageReached();

			Encounter nextEncounter = null;

			List<Encounter> encounters = GetAllUpcomingEventEncountersForGameplayType();
			for (int i = 0; i < encounters.Count; i++)
			{
				int encounterStage = encounters[i].EncounterStage;

				if (encounterStage > highestAvailableStage)
				{
					if (nextEncounter == null || encounterStage < nextEncounter.EncounterStage)
					{
						nextEncounter = encounters[i];
					}
				}
			}

			return nextEncounter;
		}

		/// <summary>
		/// A stored stage at or past the current one is set back to 0 and treated as 0.
		/// </summary>
		private int GetLastEncounterStage()
		{
			int lastEncounterStage = (int) Singleton<AchievementManager>.instance.GetRecord("last_encounter_stage");

			// Reset if this is just ahead of us, as that can mean the game was reset in the mean time
			if (lastEncounterStage >= Stage)
			{
				lastEncounterStage = SetLastEncounterStage(0);
			}

			return lastEncounterStage;
		}

		/// <summary>
		/// Returns the stored record value cast to int.
		/// </summary>
		private int SetLastEncounterStage(int lastStage)
		{
			return (int)Singleton<AchievementManager>.instance.SetRecord("last_encounter_stage", lastStage);
		}

		/// <summary>
		/// Checks the encounter tables only; stages reserved by rivals are not counted.
		/// </summary>
		public bool DoesStageHaveEncounter(int stage)
		{
			List<Encounter> encounters = GetAllUpcomingEventEncountersForGameplayType();

			for (int i = 0; i < encounters.Count; i++)
			{
				if (encounters[i].EncounterStage == stage)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Finds the next boss stage after the current one that has no encounter or rival, and
		/// moves NextMinimumRivalStage past it. With 5 stages per boss, Stage 12 gives 12 + (5 - 2)
		/// = 15, and Stage 15 gives 20. The slot is then raised to the minimum rival stage and
		/// stepped by 5 past taken stages. Spacing 10 after slot 15 sets the next minimum to 25.
		/// </summary>
		private int FindNextNonEncounterSlot()
		{
			List<Encounter> encounters = GetAllUpcomingEventEncountersForGameplayType();
			HashSet<int> encounterStages = new HashSet<int>();
			for (int i = 0; i < encounters.Count; i++)
			{
				encounterStages.Add(encounters[i].EncounterStage);
			}
			foreach(int stage in RivalEncountersByLevel.Keys)
			{
				encounterStages.Add(stage);
			}

			int potentialEncounterSlot = Stage + (Singleton<ConfigManager>.instance.CurrentOpponentConfig.StagesPerBoss - (Stage % Singleton<ConfigManager>.instance.CurrentOpponentConfig.StagesPerBoss));
			int minRivalStage = Mathf.Max(NextMinimumRivalStage, Singleton<ConfigManager>.instance.MinimumBeatRivalStage);
			if (potentialEncounterSlot < minRivalStage)
			{
				// The raised value is not rounded to a boss stage, so it may fall off the
				// StagesPerBoss grid.
				potentialEncounterSlot = minRivalStage;
			}
			while (encounterStages.Contains(potentialEncounterSlot))
			{
				potentialEncounterSlot += Singleton<ConfigManager>.instance.CurrentOpponentConfig.StagesPerBoss;
			}

			NextMinimumRivalStage = potentialEncounterSlot + Singleton<ConfigManager>.instance.MinimumStagesBetweenBeatRivalObjectives;

			return potentialEncounterSlot;
		}

		/// <summary>
		/// A level of -1 means the rival has no stage yet and gets the next free slot. A level
		/// already held by another rival causes this one to be removed from every level and moved
		/// to a new slot. In both cases the rival is told its new level before being stored.
		/// </summary>
		public void CheckRegisterAndUpdateRivalEncounter(RivalEncounterObjective rival, int encounterLevel)
		{
			if (encounterLevel == -1)
			{
				encounterLevel = FindNextNonEncounterSlot();
				rival.UpdateLevel(encounterLevel);
			}
			else if (RivalEncountersByLevel.ContainsKey(encounterLevel) && RivalEncountersByLevel[encounterLevel] != rival)
			{
				DeregisterRivalEncounter(rival);
				encounterLevel = FindNextNonEncounterSlot();
				rival.UpdateLevel(encounterLevel);
			}
			RivalEncountersByLevel[encounterLevel] = rival;
		}

		/// <summary>
		/// Rebuilds the map without any level held by this rival, compared by reference, so a rival
		/// listed at several levels is removed from all of them.
		/// </summary>
		public void DeregisterRivalEncounter(RivalEncounterObjective rival)
		{
			Dictionary<int, RivalEncounterObjective> newDict = new Dictionary<int, RivalEncounterObjective>();
			foreach (KeyValuePair<int, RivalEncounterObjective> entry in RivalEncountersByLevel)
			{
				if (entry.Value != rival)
				{
					newDict[entry.Key] = entry.Value;
				}
			}
			RivalEncountersByLevel = newDict;
		}
	}
}
