/*
 * Loads one JSON game-configuration document, fetched through BackendManager and parsed with
 * PlayFab's SimpleJson, and exposes its values as read-only properties and lookup tables on a
 * singleton. LoadData runs LoadConfigRoutine as a coroutine. The routine reads the entries in
 * groups and yields a frame between groups, and ConfigLoaded turns true only after the last group.
 * Scalar and list entries go through EntryOrDefault, which uses a hard-coded default when a key is
 * absent and otherwise converts the JSON value with ConvertFromJSONObject. Pair arrays become
 * ordered tables, which ThresholdForLevel and the backward-scanning getters search by level,
 * prestige, value or version. CurrentOpponentConfig returns either the base opponent settings or
 * those named by an active live event, loading the latter on first use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using IdleEngine.Models;
using PlayFab.Json;
using System.Text.RegularExpressions;

namespace IdleEngine.Modules
{
	public class ConfigManager : Singleton<ConfigManager>
    {
		/// <summary>
		/// Reward amounts and separate weight lists for each star rating, read from the optional
		/// rival_objective_shard_rewards object. Each list falls back to its own default
		/// independently, so a config can override one star rating and leave the rest alone.
		/// Nothing here ties a rewards list's length to its weights list. The defaults happen to
		/// pair three with three and one with one.
		/// </summary>
		public class RivalShardRewardValues
		{
			#region Properties
			public List<int> OneStarRewards { get; protected set; }
			public List<double> OneStarWeights { get; protected set; }
			public List<int> TwoStarRewards { get; protected set; }
			public List<double> TwoStarWeights { get; protected set; }
			public List<int> ThreeStarRewards { get; protected set; }
			public List<double> ThreeStarWeights { get; protected set; }
			public List<int> FourStarRewards { get; protected set; }
			public List<double> FourStarWeights { get; protected set; }
			public List<int> FiveStarRewards { get; protected set; }
			public List<double> FiveStarWeights { get; protected set; }
			public List<int> SixStarRewards { get; protected set; }
			public List<double> SixStarWeights { get; protected set; }
			#endregion

			/// <summary>
			/// Called by LoadConfigRoutine with an empty JsonObject when the config has no rival
			/// rewards object, so every list then takes its default. A key that is present but
			/// holds something other than an array yields null rather than the default, because
			/// ConvertFromJSONObject returns default(T) for non-arrays.
			/// </summary>
			public RivalShardRewardValues(JsonObject rewardValues, ConfigManager manager)
			{
				// The default one-star table offers 1, 3 or 5 shards with equal weights. Two-star
				// uses 3, 6 or 9.
				OneStarRewards = manager.EntryOrDefault<List<int>>(rewardValues, OneStarRewardsId, new List<int> { 1, 3, 5 });
				OneStarWeights = manager.EntryOrDefault<List<double>>(rewardValues, OneStarWeightsId, new List<double> { 1.0, 1.0, 1.0 });

				TwoStarRewards = manager.EntryOrDefault<List<int>>(rewardValues, TwoStarRewardsId, new List<int> { 3, 6, 9 });
				TwoStarWeights = manager.EntryOrDefault<List<double>>(rewardValues, TwoStarWeightsId, new List<double> { 1.0, 1.0, 1.0 });

				// From three stars upward, the defaults are a single reward of 1 with weight 1.0.
				ThreeStarRewards = manager.EntryOrDefault<List<int>>(rewardValues, ThreeStarRewardsId, new List<int> { 1 });
				ThreeStarWeights = manager.EntryOrDefault<List<double>>(rewardValues, ThreeStarWeightsId, new List<double> { 1.0 });

				FourStarRewards = manager.EntryOrDefault<List<int>>(rewardValues, FourStarRewardsId, new List<int> { 1 });
				FourStarWeights = manager.EntryOrDefault<List<double>>(rewardValues, FourStarWeightsId, new List<double> { 1.0 });

				FiveStarRewards = manager.EntryOrDefault<List<int>>(rewardValues, FiveStarRewardsId, new List<int> { 1 });
				FiveStarWeights = manager.EntryOrDefault<List<double>>(rewardValues, FiveStarWeightsId, new List<double> { 1.0 });

				SixStarRewards = manager.EntryOrDefault<List<int>>(rewardValues, SixStarRewardsId, new List<int> { 1 });
				SixStarWeights = manager.EntryOrDefault<List<double>>(rewardValues, SixStarWeightsId, new List<double> { 1.0 });
			}
		}

		/// <summary>
		/// One named set of opponent scaling values. The base set comes from the opponent_stats
		/// object. A live event can name another top-level object with the same keys, and that set
		/// is cached in opponentConfigurations under its key.
		/// </summary>
		public class OpponentConfiguration
		{
			#region Properties
			public int MatchesPerStage { get; protected set; }
			public int StagesPerBoss { get; protected set; }
			public int StageInflectionPoint { get; protected set; }
			public int MaxStage { get; protected set; }
			public double TimeToDefeatBoss { get; protected set; }
			public double OpponentBaseHP { get; protected set; }
			public double OpponentHPCoeff1 { get; protected set; }
			public double OpponentHPCoeff2 { get; protected set; }
			public double OpponentBaseDamage { get; protected set; }
			public double OpponentDamageCoeff1 { get; protected set; }
			public double OpponentDamageCoeff2 { get; protected set; }
			public double OpponentCooldown { get; protected set; }
			public double OpponentRewardMult { get; protected set; }
			public double OpponentFragmentBase { get; protected set; }
			public double OpponentFragmentExp { get; protected set; }
			public List<double> OpponentBossHPMods { get; protected set; }
			public List<double> OpponentBossDamageMods { get; protected set; }
			public List<double> OpponentBossCooldownMods { get; protected set; }
			public double OpponentTutorialHPBoost { get; protected set; }
			#endregion

			/// <summary>
			/// opponentStats must not be null, because EntryOrDefault calls TryGetValue on it.
			/// Every key is optional and falls back to the literal beside it.
			/// </summary>
			public OpponentConfiguration(JsonObject opponentStats, ConfigManager manager)
			{
				MatchesPerStage = manager.EntryOrDefault<int>(opponentStats, MatchesPerStageId, 10);
				StagesPerBoss = manager.EntryOrDefault<int>(opponentStats, StagesPerBossId, 5);
				StageInflectionPoint = manager.EntryOrDefault<int>(opponentStats, StageInflectionPointId, 153);
				MaxStage = manager.EntryOrDefault<int>(opponentStats, MaxStageId, 9999);
				TimeToDefeatBoss = manager.EntryOrDefault<double>(opponentStats, TimeToDefeatBossId, 30.0);
				OpponentBaseHP = manager.EntryOrDefault<double>(opponentStats, OpponentBaseHPId, 18.5);
				OpponentHPCoeff1 = manager.EntryOrDefault<double>(opponentStats, OpponentHPCoeff1Id, 1.57);
				OpponentHPCoeff2 = manager.EntryOrDefault<double>(opponentStats, OpponentHPCoeff2Id, 1.17);
				OpponentBaseDamage = manager.EntryOrDefault<double>(opponentStats, OpponentBaseDamageId, 18.5);
				OpponentDamageCoeff1 = manager.EntryOrDefault<double>(opponentStats, OpponentDamageCoeff1Id, 1.57);
				OpponentDamageCoeff2 = manager.EntryOrDefault<double>(opponentStats, OpponentDamageCoeff2Id, 1.17);
				OpponentRewardMult = manager.EntryOrDefault<double>(opponentStats, OpponentRewardMultId, 10.0);
				OpponentCooldown = manager.EntryOrDefault<double>(opponentStats, OpponentCooldownId, 3.0);
				OpponentFragmentBase = manager.EntryOrDefault<double>(opponentStats, OpponentFragmentBaseId, 1.0);
				OpponentFragmentExp = manager.EntryOrDefault<double>(opponentStats, OpponentFragmentExpId, 0.015);
				// The boss modifier lists take whatever length the config gives. The defaults are
				// five entries for HP and damage but only one for cooldown.
				OpponentBossHPMods = manager.EntryOrDefault<List<double>>(opponentStats, OpponentBossHPModsId, new List<double> { 3.0, 5.0, 7.0, 9.0, 11.0 });
				OpponentBossDamageMods = manager.EntryOrDefault<List<double>>(opponentStats, OpponentBossDamageModsId, new List<double> { 1.0, 1.2, 1.4, 1.6, 1.8 });
				OpponentBossCooldownMods = manager.EntryOrDefault<List<double>>(opponentStats, OpponentBossCooldownModsId, new List<double> { 1.0 } );
				OpponentTutorialHPBoost = manager.EntryOrDefault<double>(opponentStats, OpponentTutorialHPBoostId, 1000.0);
			}
		}

#region Properties
		public const string PrestigeCurrency = "prestige";
		public const string PreR19PrestigeCurrency = "pre_r19_prestige";

		#region Costs
		/// <summary>
		/// These values are all assigned by LoadConfigRoutine. Until the routine reaches a given
		/// group, its properties hold their type's default (0, false or null), which is why readers
		/// should wait for ConfigLoaded.
		/// </summary>
		public double UnlockToFragmentFraction { get; protected set; }
		public double ProgressionFragmentFraction { get; protected set; }
		public double PlayerLevelCostBase { get; protected set; }
		public double PlayerLevelCostExp { get; protected set; }
		public double PlayerDamageBase { get; protected set; }
		public double PlayerDamageExp { get; protected set; }
		public double PlayerHealthBase { get; protected set; }
		public double PlayerHealthExp { get; protected set; }
		public double PlayerExpectedAttackCooldown { get; protected set; }
		public double PlayerCritChance { get; protected set; }
		public double PlayerCritDamage { get; protected set; }
		public double PlayerGradeDivider { get; protected set; }
		public double PlayerGradeMultiplier { get; protected set; }
		public double PlayerAssumedGrade { get; protected set; }
		public double PlayerKnockoutCooldown { get; protected set; }
		public double PlayerHealPercentage { get; protected set; }
		public double PlayerSurvivalHealthMult { get; protected set; }
		public double PlayerTeammateBoostDamage { get; protected set; }
		public double PlayerTeammateBoostCritDamage { get; protected set; }
		public double PlayerTeammateBoostCritChance { get; protected set; }
		/// <summary>
		/// Read from the top level of the config, not from player_stats, like most of the player
		/// and teammate values below it.
		/// </summary>
		public int BigTextManagerQueueMax { get; protected set; }
		public double TeammateKnockoutCooldown { get; protected set; }
		public double TeammateHealCooldown { get; protected set; }
		public double TeammateHealPercentage { get; protected set; }
		public double TeammateGradeDivider { get; protected set; }
		public double TeammateGradeMultiplier { get; protected set; }
		public double TeammateSwapDiscount { get; protected set; }
		public double TeammateSwapGoldCost { get; protected set; }
		public int TeammateUnlockLevelBonus { get; protected set; }
		/// <summary>
		/// Defaults to five entries. The list is stored as given, with no check on its length.
		/// </summary>
		public List<double> OpponentRewardMultPerTeammate { get; protected set; }
		public double PrestigePackCost { get; protected set; }
		public double PrestigeWithoutResettingCost { get; protected set; }
		public double PowerFormulaDamageWeight { get; protected set; }
		public double PowerFormulaSpecialWeight { get; protected set; }
		public double PowerFormulaHPWeight { get; protected set; }
        #endregion
        #region Idle Engine
        /// <summary>
        /// Idle income and daily check-in limits, all optional top-level keys with numeric
        /// defaults.
        /// </summary>
        public double IdleIncomePercent { get; protected set; }
		public double IdleIncomeMaxTime { get; protected set; }
		public double IdleIncomeMinTime { get; protected set; }
		public double IdleIncomeMultiplier { get; protected set; }
		public double IdleMatchesWonPerSecMax { get; protected set; }
		public int MaxDaysPassedForDailyReward { get; protected set; }
		public int MaxCheckinsForDailyReward { get; protected set; }
		public int DailyCheckinCurrencyRequired { get; protected set; }
		public int MinLaunchesForCarousel { get; protected set; }
        #endregion
        #region Combat Inventory
        /// <summary>
        /// StartingCards comes from a required array. The three dictionaries fall back to empty
        /// ones when their keys are missing.
        /// </summary>
        public List<string> StartingCards { get; protected set; }
		public Dictionary<string, double> InitialInventory { get; protected set; }
		public Dictionary<string, double> MaximumInventory { get; protected set; }
		public Dictionary<string, object> ItemConsumptionLogInfo { get; protected set; }
		public double FreePackRechargeInterval { get; protected set; }
		public double FreePackSize { get; protected set; }
		public int FreePackCount { get; protected set; }
		public double LimitedTimePackAlmostGone { get; protected set; }
		public int LaunchesBeforeNotifNag { get; protected set; }
		public double EventAlmostOver { get; protected set; }
		public double IntermittentAdCooldown { get; protected set; }
		public double IntermittentAdDuration { get; protected set; }
		public bool IntermittentAdsAllRequireConnection { get; protected set; }
		public double TournamentPointsPerMatch { get; protected set; }
		public double TournamentPointsPerStage { get; protected set; }
		public double LiveEventTeammateDamageBonus { get; protected set; }
		public string LiveEventBucketType { get; protected set; }
        #endregion
        #region Other
        /// <summary>
        /// Built once during loading from the configured pattern or the built-in one, and always
        /// matched with RegexOptions.IgnoreCase.
        /// </summary>
        public Regex BadWordRegex { get; protected set; }
		public string BadWordReplacement { get; protected set; }
		public Regex IllegalCharacterRegex { get; protected set; }
		public string IllegalCharacterReplacement { get; protected set; }
		public int MaxPlayerNameLength { get; protected set; }
		public int MaxPlayerSigMoveNameLength { get; protected set; }
		public string FacebookShareUrl { get; protected set; }
		public int NotificationMinHour { get; protected set; }
		public int NotificationMaxHour { get; protected set; }
		public double BaseSpinnerUpgradeCost { get; protected set; }
		public int MaxSpinnerUpgrades { get; protected set; }
		public double JeritronInterval { get; protected set; }
		public double JeritronMaxDuration { get; protected set; }
		public int JeritronBaseMultiplier { get; protected set; }
		public int JeritronMaxUpgrades { get; protected set; }
		public double MinSecondsBetweenRepeatVO { get; protected set; }
		public double MinSecondsBetweenVO { get; protected set; }
        #endregion
        #region Prestige Constants
        /// <summary>
        /// Prestige values, read as doubles even where they look like stage counts.
        /// </summary>
        public double PrestigeUnlockStage { get; protected set; }
		public double PrestigeBaseTokens { get; protected set; }
		public double PrestigeStageMultiplier { get; protected set; }
		public double PrestigeStageDivider { get; protected set; }
		public double PrestigeStarMultiplier { get; protected set; }
        #endregion
        #region ServerConfig
        /// <summary>
        /// These come from top-level keys, except the tutorial flags and stages, which are read
        /// from the nested tutorial object.
        /// </summary>
        public bool CheckinWithPlayfab { get; protected set; }
		public int MinStagesSinceLastEncounter { get; protected set; }
		public int MinStagesUntilNextEncounter { get; protected set; }
		public double PercentMinStagesSinceLastEncounter { get; protected set; }
		public double PercentMinStagesUntilNextEncounter { get; protected set; }
		public double PercentChanceNextEncounter { get; protected set; }
		public int RandomEncounterMinShards { get; protected set; }
		public int RandomEncounterMaxShards { get; protected set; }
		public double BossDifficultyTeammateDPSMultiplier { get; protected set; }
		public double BossDifficultyBossHPMultipler { get; protected set; }
		public int PrestigeTutorialStage { get; protected set; }
		public int PassiveSkillTutorialStage { get; protected set; }
		public bool PassiveSkillTutorialEnabled { get; protected set; }
		public bool LiveEventsTutorialEnabled { get; protected set; }
		public bool PrestigeTutorialEnabled { get; protected set; }
		public bool PerkTutorialEnabled { get; protected set; }
		public bool HireTutorial1Enabled { get; protected set; }
		public bool HireTutorial2Enabled { get; protected set; }
		public bool HireTutorial3Enabled { get; protected set; }
        /// <summary>
        /// Pairs of (prestige requirement, level cap), kept in config order.
        /// GetPerkLevelCapForPrestige scans them from the end, so the config must list requirements
        /// in ascending order.
        /// </summary>
        private Table<int, int> perkLevelCapByPrestige;
		public int PerkTutorialStage { get; protected set; }
		public bool ObjectivesTutorialEnabled { get; protected set; }
		public int ObjectivesTutorialStage { get; protected set; }
		public bool JeritronTutorialEnabled { get; protected set; }
		public int JeritronTutorialStage { get; protected set; }
		public bool TeammateKnockoutTutorialEnabled { get; protected set; }
		public double TeammateKnockoutTutorial1Delay { get; protected set; }
		public double TeammateKnockoutTutorial2Delay { get; protected set; }
		public bool BossOnlyTutorialEnabled { get; protected set; }
		public double BossOnlyTutorialADelay { get; protected set; }
		public int BossOnlyTutorialPrestigeCount { get; protected set; }
		public double DamageBonusPerStar { get; protected set; }
		public int RandomNameFormatCount { get; protected set; }
		public int RandomBotNameFormatCount { get; protected set; }
		public int RandomNameAdjectiveCount { get; protected set; }
		public int RandomNameNounCount { get; protected set; }
		public int RandomNameNameCount { get; protected set; }
		public int RandomSigMoveCount { get; protected set; }
        /// <summary>
        /// Maps a grade to its fragment cost. MaxGrade returns the entry count, so grades must be
        /// numbered 1 to N without gaps for GetFragmentCostForGrade to find the top grade.
        /// </summary>
        private Dictionary<int, double> gradeFragmentCosts;
		/// <summary>
		/// Null when the ratings_prompt_stages value is present but not an array.
		/// </summary>
		public List<int> RatingsPromptStages { get; protected set; }
		public List<int> PerkSlotUnlocksByGrade { get; protected set; }
		public List<int> PerkLevelCapByGrade { get; protected set; }
		public double PerkPrestigeStageMin { get; protected set; }
		public double PerkPrestigeStageDivider { get; protected set; }
		public double PerkPrestigeStageExp { get; protected set; }
		public int PerkPointSpawnTimeMin { get; protected set; }
		public int PerkPointSpawnTimeMax { get; protected set; }
		public int PerkPointSpawnAmountMin { get; protected set; }
		public int PerkPointSpawnAmountMax { get; protected set; }
		public int PerkPointCachedMax { get; protected set; }
		public int PerkPointTokenThreshold { get; protected set; }
		public double BoostItemPerkPointsCost { get; protected set; }
		public double BoostItemPerkPointsCostIncrease { get; protected set; }
		public double BoostItemTimeWarpCost { get; protected set; }
		public double BoostItemBossOnlyCost { get; protected set; }
		public double BoostItemBossOnlyAmount { get; protected set; }
		public double BoostItemComingSoonCost { get; protected set; }
		public double BoostItemSkillRefreshCost { get; protected set; }
		public double BoostItemTimeWarpAmount { get; protected set; }
		public double BoostItemPerkPointsPrestigeProportion { get; protected set; }
		public double PerkPointRewardMin { get; protected set; }
		public double BossOnlySecondsPrestige { get; protected set; }
		public double BossOnlyEndBannerSeconds { get; protected set; }
		public int EnvironmentBatchCount { get; protected set; }
		public bool JobberOptimizationEnabled { get; protected set; }
		public double RelaunchSuspendDelay { get; protected set; }
		public double ClockCheatDiff { get; protected set; }
		public int ConcurrentObjectiveCount { get; protected set; }
		public int ObjectiveWaitMinutes { get; protected set; }
		public List<string> ObjectiveOrder { get; protected set; }
		public string ObjectiveStoryEndRewardKind { get; protected set; }
		public string ObjectiveStoryEndRewardIdentifier { get; protected set; }
		public int ObjectiveStoryEndRewardAmount { get; protected set; }
		public int TimeBetweenNewRivalSecs { get; protected set; }
		public RivalShardRewardValues RivalShardRewards { get; protected set; }
		public double PercentChanceForRivalMission { get; protected set; }
		public int MinimumBeatRivalStage { get; protected set; }
		public int MinimumStagesBetweenBeatRivalObjectives { get; protected set; }
		public string IncentivizedShareUrl { get; protected set; }
		public bool UseSecondsPlayedToPickSave { get; protected set; }
		/// <summary>
		/// Empty rather than null when its key is absent. The same holds for the analytics block
		/// list below.
		/// </summary>
		public HashSet<string> SkipRewardSortLootTables { get; protected set; }
		public bool SortLootTables { get; protected set; }
		public bool AnalyticsSendToAppsFlyer { get; protected set; }
		public HashSet<string> AnalyticsAppsFlyerEventsBlackList { get; protected set; }
		public string PerkPointIAPPackageIdentifier { get; protected set; }
		/// <summary>
		/// Pairs of (version key, expiry time), kept in config order and containing only entries
		/// whose date text parsed. GetVersionExpiration returns the first key that sorts at or
		/// after the version, so keys must be listed in ascending string order.
		/// </summary>
		private Table<string, DateTime> expiredVersions;
        #endregion
        #region Leveable Content
		/// <summary>
		/// Each table holds (level, amount) pairs in config order, as built by LoadThresholds.
		/// ThresholdForLevel walks them from the front and stops at the first key above the level,
		/// so keys must ascend.
		/// </summary>
		private Table<int, double> levelCostThresholds;
		private Table<int, double> damageThresholds;
		private Table<int, double> healthThresholds;
		private Table<int, double> playerLevelCostThresholds;
		private Table<int, double> playerDamageThresholds;
		private Table<int, double> displayDamageThresholds;
		private Table<int, double> displayPlayerDamageThresholds;
		private Table<int, double> playerHealthThresholds;
        /// <summary>
        /// Pairs of (minimum value, bucket name). GetLiveEventBucketForValue scans them from the
        /// end, so minimums must ascend.
        /// </summary>
        private Table<double, string> liveEventBucketThresholds;
        #endregion

        /// <summary>
        /// Cache keyed by the top-level config key each set was read from. The opponent_stats entry
        /// is added during loading, and live-event entries are added lazily by
        /// CurrentOpponentConfig. A later LoadOpponentStats with the same key replaces the stored
        /// instance.
        /// </summary>
        public Dictionary<string, OpponentConfiguration> opponentConfigurations = new Dictionary<string, OpponentConfiguration>();

        /// <summary>
        /// Resolved again on every read. If an active event names a stats object, e.g.
        /// OpponentStatsConfig "x", the cached "x" set is returned, or it is loaded and cached
        /// first. Otherwise the base set is returned. Reading this before loading has added
        /// opponent_stats makes the final indexer throw KeyNotFoundException.
        /// </summary>
        public OpponentConfiguration CurrentOpponentConfig
		{
			get
			{
				// e.config is dereferenced only after InEventAndEventCurrentlyActive(e) returns
				// true, because && short-circuits.
				LiveEvent e = Singleton<LiveEventsManager>.instance.FindActiveEvent();
				if (Singleton<LiveEventsManager>.instance.InEventAndEventCurrentlyActive(e) &&
					!string.IsNullOrEmpty(e.config.OpponentStatsConfig))
				{
					OpponentConfiguration opponentConfig;
					if(opponentConfigurations.TryGetValue(e.config.OpponentStatsConfig, out opponentConfig))
					{
						return opponentConfig;
					}
					else
					{
						// LoadOpponentStats fetches and parses the config file again and stores
						// the result under the same key, which lets the indexer on the next line
						// find it. Later reads of this property hit the cache branch.
						Singleton<ConfigManager>.instance.LoadOpponentStats(e.config.OpponentStatsConfig);
						return opponentConfigurations[e.config.OpponentStatsConfig];
					}
				}
				else
				{
					// Used when no event is active or the event names no stats object of its own.
					return opponentConfigurations[OpponentStatsId];
				}
			}
		}

#endregion
#region Constants
		/// <summary>
		/// The JSON keys of the config. Each name ending in Id selects the entry read into the
		/// property with the same stem. Keys such as the power formula weights, the star rewards
		/// and the opponent values are looked up inside their parent object, not at the top level.
		/// Lookups match the key text exactly.
		/// </summary>
		private const string PerkPointIAPPackageIdentifierId = "perk_point_iap_package_identifier";
		private const string PlayerStatsId = "player_stats";
		private const string CombatantTypesId = "combatant_types";
		private const string OpponentStatsId = "opponent_stats";
		private const string SlotStageLevelId = "slot_stage_level";
		private const string TutorialId = "tutorial";
		/// <summary>
		/// These four special-move keys are not read by any code in this class.
		/// </summary>
		private const string PlayerSpecialDamageBase = "damage_base";
		private const string PlayerSpecialStrengthBase = "strength_base";
		private const string PlayerSpecialDurationBase = "duration_base";
		private const string PlayerSpecialCooldownBase = "cooldown_base";
		private const string UnlockToFragmentFractionId = "unlock_to_fragment_fraction";
		private const string ProgressionFragmentFractionId = "progression_fragment_fraction";
		private const string LevelCostThresholdsId = "level_cost_thresholds";
		private const string DamageThresholdsId = "damage_thresholds";
		private const string HealthThresholdsId = "health_thresholds";
		private const string PlayerLevelCostThresholdsId = "player_level_cost_thresholds";
		private const string PlayerDamageThresholdsId = "player_damage_thresholds";
		private const string PlayerHealthThresholdsId = "player_health_thresholds";
		private const string DisplayDamageThresholdsId = "display_damage_thresholds";
		private const string DisplayPlayerDamageThresholdsId = "display_player_damage_thresholds";
		private const string PlayerLevelCostBaseId = "player_level_cost_base";
		private const string PlayerLevelCostExpId = "player_level_cost_exp";
		private const string PlayerDamageBaseId = "player_damage_base";
		private const string PlayerDamageExpId = "player_damage_exp";
		private const string PlayerHealthBaseId = "player_health_base";
		private const string PlayerHealthExpId = "player_health_exp";
		private const string PlayerExpectedAttackCooldownId = "player_expected_attack_cooldown";
		private const string PlayerCritChanceId = "player_crit_chance";
		private const string PlayerCritDamageId = "player_crit_damage";
		private const string PlayerGradeDividerId = "player_grade_divider";
		private const string PlayerGradeMultiplierId = "player_grade_multiplier";
		private const string PlayerAssumedGradeId = "player_assumed_grade";
		private const string PlayerKnockoutCooldownId = "player_knockout_cooldown";
		private const string PlayerHealPercentageId = "player_heal_percentage";
		private const string PlayerSurvivalHealthMultId = "player_survival_health_mult";
		private const string PlayerTeammateBoostDamageId = "player_teammate_boost_damage";
		private const string PlayerTeammateBoostCritDamageId = "player_teammate_boost_crit_damage";
		private const string PlayerTeammateBoostCritChanceId = "player_teammate_boost_crit_chance";
		private const string BigTextManagerQueueMaxId = "big_text_manager_queue_max";
		private const string PowerFormulaId = "power_formula";
		private const string PowerFormulaDamageWeightId = "damage_weight";
		private const string PowerFormulaSpecialWeightId = "special_weight";
		private const string PowerFormulaHPWeightId = "hp_weight";
		private const string TeammateKnockoutCooldownId = "teammate_knockout_cooldown";
		private const string TeammateHealCooldownId = "teammate_heal_cooldown";
		private const string TeammateHealPercentageId = "teammate_heal_percentage";
		private const string TeammateGradeDividerId = "teammate_grade_divider";
		private const string TeammateGradeMultiplierId = "teammate_grade_multiplier";
		private const string TeammateSwapDiscountId = "teammate_swap_discount";
		private const string TeammateSwapGoldCostId = "teammate_swap_gold_cost";
		private const string TeammateUnlockLevelBonusId = "teammate_unlock_level_bonus";
		private const string GradeFragmentCostsId = "grade_fragment_costs";
		private const string OpponentRewardMultPerTeammateId = "opponent_reward_mult_per_teammate";
		private const string MatchesPerStageId = "matches_per_stage";
		private const string StagesPerBossId = "stages_per_boss";
		private const string StageInflectionPointId = "stage_inflection_point";
		private const string MaxStageId = "max_stage";
		private const string TimeToDefeatBossId = "time_to_defeat_boss";
		private const string OpponentBaseHPId = "opponent_base_hp";
		private const string OpponentHPCoeff1Id = "opponent_hp_coeff1";
		private const string OpponentHPCoeff2Id = "opponent_hp_coeff2";
		private const string OpponentBaseDamageId = "opponent_base_damage";
		private const string OpponentDamageCoeff1Id = "opponent_damage_coeff1";
		private const string OpponentDamageCoeff2Id = "opponent_damage_coeff2";
		private const string OpponentCooldownId = "opponent_cooldown";
		private const string OpponentRewardMultId = "opponent_reward_mult";
		private const string OpponentFragmentBaseId = "opponent_fragment_base";
		private const string OpponentFragmentExpId = "opponent_fragment_exp";
		private const string OpponentBossHPModsId = "opponent_boss_hp_mods";
		private const string OpponentBossDamageModsId = "opponent_boss_damage_mods";
		private const string OpponentBossCooldownModsId = "opponent_boss_cooldown_mods";
		private const string OpponentTutorialHPBoostId = "opponent_tutorial_hp_boost";
		private const string PrestigePackCostId = "prestige_pack_cost";
		private const string PrestigeWithoutResettingCostId = "prestige_without_resetting_cost";
		private const string IdleIncomePercentId = "idle_income_percent";
		private const string IdleIncomeMaxTimeId = "idle_income_max_time";
		private const string IdleIncomeMinTimeId = "idle_income_min_time";
		private const string IdleIncomeMultiplierId = "idle_income_multiplier";
		private const string IdleMatchesWonPerSecMaxId = "idle_matches_won_per_sec_max";
		private const string MaxDaysPassedForDailyRewardId = "max_days_passed_for_daily_reward";
		private const string MaxCheckinsForDailyRewardId = "max_checkins_for_daily_reward";
		private const string DailyCheckinCurrencyRequiredId = "daily_checkin_currency_required";
		private const string MinLaunchesForCarouselId = "min_launches_for_carousel";
		private const string StartingCardsId = "starting_cards";
		private const string SkipRewardSortLootTablesId = "skip_reward_sort_loot_tables";
		private const string SortLootTablesId = "sort_loot_tables";
		private const string AnalyticsSendToAppsFlyerId = "analytics_send_to_appsflyer";
		private const string AnalyticsAppsFlyerEventsBlackListId = "analytics_appsflyer_events_blackList";
		private const string InitialInventoryId = "initial_inventory";
		private const string MaximumInventoryId = "maximum_inventory";
		private const string ItemConsumptionLogInfoId = "item_consumption_log_info";
		private const string FreePackRechargeIntervalId = "free_pack_recharge_interval";
		private const string FreePackSizeId = "free_pack_size";
		private const string FreePackCountId = "free_pack_count";
		private const string LimitedTimePackAlmostGoneId = "limited_time_pack_almost_gone";
		private const string LaunchesBeforeNotifNagId = "launches_before_notif_nag";
		private const string EventAlmostOverId = "event_almost_over";
		private const string IntermittentAdCooldownId = "intermittent_ad_cooldown";
		private const string IntermittentAdDurationId = "intermittent_ad_duration";
		private const string IntermittentAdsAllRequireConnectionId = "intermittent_ads_all_require_connection";
		private const string TournamentPointsPerMatchId = "tournament_points_per_match";
		private const string TournamentPointsPerStageId = "tournament_points_per_stage";
		private const string LiveEventBucketTypeId = "live_event_bucket_type";
		private const string LiveEventBucketThresholdsId = "live_event_bucket_thresholds";
		private const string BadWordRegexId = "bad_word_regex";
		private const string BadWordReplacementId = "bad_word_replacement";
		private const string IllegalCharacterRegexId = "illegal_character_regex";
		private const string IllegalCharacterReplacementId = "illegal_character_replacement";
		private const string MaxPlayerNameLengthId = "max_player_name_length";
		private const string MaxPlayerSigMoveLengthId = "max_player_sig_move_length";
		private const string FacebookShareUrlId = "facebook_share_url";
		private const string NotificationMinHourId = "notification_min_hour";
		private const string NotificationMaxHourId = "notification_max_hour";
		private const string BaseSpinnerUpgradeCostId = "base_spinner_upgrade_cost";
		private const string MaxSpinnerUpgradesId = "max_spinner_upgrades";
		private const string JeritronIntervalId = "jeritron_interval";
		private const string JeritronMaxDurationId = "jeritron_max_duration";
		private const string JeritronBaseMultiplierId = "jeritron_base_multiplier";
		private const string JeritronMaxUpgradesId = "jeritron_max_upgrades";
		private const string MinSecondsBetweenRepeatVOId = "min_seconds_between_repeat_vo";
		private const string MinSecondsBetweenVOId = "min_seconds_between_vo";
		private const string PrestigeUnlockStageId = "prestige_unlock_stage";
		private const string PrestigeBaseTokensId = "prestige_base_tokens";
		private const string PrestigeStageMultiplierId = "prestige_stage_multiplier";
		private const string PrestigeStageDividerId = "prestige_stage_divider";
		private const string PrestigeStarMultiplierId = "prestige_star_multiplier";
		private const string CheckinWithPlayfabId = "checkin_with_playfab";
		private const string MinStagesSinceLastEncounterId = "min_stages_since_last_encounter";
		private const string MinStagesUntilNextEncounterId = "min_stages_until_next_encounter";
		private const string PercentMinStagesSinceLastEncounterId = "percent_min_stages_since_last_encounter";
		private const string PercentMinStagesUntilNextEncounterId = "percent_min_stages_until_next_encounter";
		private const string PercentChanceNextEncounterId = "percent_chance_next_encounter";
		private const string RandomEncounterMinShardsId = "random_encounter_min_shards";
		private const string RandomEncounterMaxShardsId = "random_encounter_max_shards";
		private const string BossDifficultyTeammateDPSMultiplierId = "boss_difficulty_teammate_dps_multiplier";
		private const string BossDifficultyBossHPMultiplierId = "boss_difficulty_boss_hp_multiplier";
		private const string PrestigeTutorialStageId = "prestige_tutorial_stage";
		private const string PassiveSkillTutorialStageId = "passive_skill_tutorial_stage";
		private const string PassiveSkillTutorialEnabledId = "passive_skill_tutorial_enabled";
		private const string LiveEventsTutorialEnabledId = "live_events_tutorial_enabled";
		private const string PrestigeTutorialEnabledId = "prestige_tutorial_enabled";
		private const string HireTutorial1EnabledId = "hire_tutorial1_enabled";
		private const string HireTutorial2EnabledId = "hire_tutorial2_enabled";
		private const string HireTutorial3EnabledId = "hire_tutorial3_enabled";
		private const string PerkTutorialEnabledId = "perk_tutorial_enabled_v2";
		private const string PerkTutorialStageId = "perk_tutorial_stage";
		private const string ObjectivesTutorialEnabledId = "objectives_tutorial_enabled";
		private const string ObjectivesTutorialStageId = "objectives_tutorial_stage";
		private const string JeritronTutorialEnabledId = "jeritron_tutorial_enabled";
		private const string JeritronTutorialStageId = "jeritron_tutorial_stage";
		private const string TeammateKnockoutTutorialEnabledId = "teammate_knockedout_tutorial_enabled";
		private const string TeammateKnockoutTutorial1DelayId = "teammate_knockedout_tutorial_1_delay";
		private const string TeammateKnockoutTutorial2DelayId = "teammate_knockedout_tutorial_2_delay";
		private const string BossOnlyTutorialEnabledId = "boss_only_tutorial_enabled";
		private const string BossOnlyTutorialADelayId = "boss_only_tutorial_a_delay";
		private const string BossOnlyTutorialPrestigeCountId = "boss_only_tutorial_prestige_count";
		private const string ExpiredVersionsId = "expired_versions";
		private const string DamageBonusPerStarId = "damage_bonus_per_star";
		private const string RandomNameFormatCountId = "random_name_format_count";
		private const string RandomBotNameFormatCountId = "random_bot_name_format_count";
		private const string RandomNameAdjectiveCountId = "random_name_adjective_count";
		private const string RandomNameNounCountId = "random_name_noun_count";
		private const string RandomNameNameCountId = "random_name_name_count";
		private const string RandomSigMoveCountId = "random_sig_move_count";
		private const string RatingsPromptStagesId = "ratings_prompt_stages";
		private const string PerkLevelCapByPrestigeId = "perk_level_cap_by_prestige";
		private const string PerkSlotUnlocksByGradeId = "perk_slot_unlocks_by_grade";
		private const string PerkLevelCapByGradeId = "perk_level_cap_by_grade";
		private const string PerkPrestigeStageMinId = "perk_prestige_stage_min";
		private const string PerkPrestigeStageDividerId = "perk_prestige_stage_divider";
		private const string PerkPrestigeStageExpId = "perk_prestige_stage_exp";
		private const string PerkPointSpawnTimeMinId = "perk_point_spawn_time_min";
		private const string PerkPointSpawnTimeMaxId = "perk_point_spawn_time_max";
		private const string PerkPointSpawnAmountMinId = "perk_point_spawn_amount_min";
		private const string PerkPointSpawnAmountMaxId = "perk_point_spawn_amount_max";
		private const string PerkPointCachedMaxId = "perk_point_cached_max";
		private const string PerkPointTokenThresholdId = "perk_point_token_threshold";
		private const string BoostItemPerkPointsCostId = "boost_item_perk_points_cost";
		private const string BoostItemPerkPointsCostIncreaseId = "boost_item_perk_points_cost_increase";
		private const string BoostItemTimeWarpCostId = "boost_item_time_warp_cost";
		private const string BoostItemBossOnlyCostId = "boost_item_boss_only_cost";
		private const string BoostItemBossOnlyAmountId = "boost_item_boss_only_amount";
		private const string BoostItemComingSoonCostId = "boost_item_coming_soon_cost";
		private const string BoostItemSkillRefreshCostId = "boost_item_skill_refresh_cost";
		private const string BoostItemTimeWarpAmountId = "boost_item_time_warp_amount";
		private const string BoostItemPerkPointsPrestigeProportionId = "boost_item_perk_points_prestige_proportion";
		private const string PerkPointRewardMinId = "perk_point_reward_min";
		private const string BossOnlySecondsPrestigeId = "boss_only_seconds_prestige";
		private const string BossOnlyEndBannerSecondsId = "boss_only_end_banner_seconds";
		private const string ConcurrentObjectiveCountId = "concurrent_objective_count";
		private const string ObjectiveWaitMinutesId = "objective_wait_minutes";
		private const string ObjectiveOrderId = "objective_order";
		private const string ObjectiveStoryEndRewardKindId = "objective_story_end_reward_kind";
		private const string ObjectiveStoryEndRewardIdentifierId = "objective_story_end_reward_identifier";
		private const string ObjectiveStoryEndRewardAmountId = "objective_story_end_reward_amount";
		private const string TimeBetweenNewRivalSecsId = "time_between_new_rival_secs";
		private const string PercentChanceForRivalMissionId = "percent_chance_for_rival_mission";
		private const string EnvironmentBatchCountId = "environment_batch_count";
		private const string JobberOptimizationEnabledId = "jobber_optimization_enabled";
		/// <summary>
		/// The config entry must carry exactly this key text, which is spelled differently from the
		/// property it fills. Otherwise the 3600-second default is used.
		/// </summary>
		private const string RelaunchSuspendDelayId = "relauch_suspend_delay";
		private const string ClockCheatDiffId = "clock_cheat_diff";
		private const string IncentivizedShareUrlId = "incentivized_share_url";
		private const string UseSecondsPlayedToPickSaveId = "use_seconds_played_to_pick_save";
		private const string RivalObjectiveShardRewardsId = "rival_objective_shard_rewards";
		private const string OneStarRewardsId = "one_star_rewards";
		private const string OneStarWeightsId = "one_star_weights";
		private const string TwoStarRewardsId = "two_star_rewards";
		private const string TwoStarWeightsId = "two_star_weights";
		private const string ThreeStarRewardsId = "three_star_rewards";
		private const string ThreeStarWeightsId = "three_star_weights";
		private const string FourStarRewardsId = "four_star_rewards";
		private const string FourStarWeightsId = "four_star_weights";
		private const string FiveStarRewardsId = "five_star_rewards";
		private const string FiveStarWeightsId = "five_star_weights";
		private const string SixStarRewardsId = "six_star_rewards";
		private const string SixStarWeightsId = "six_star_weights";
		private const string MinimumBeatRivalStageId = "min_beat_rival_stage";
		private const string MinStagesBeteweenBeatRivalObjectivesId = "min_stages_between_beat_rival_objectives";
		private const string PrestigePPAt100Id = "prestige_perk_points_at_100";
		private const string PrestigePPSlopeAt100Id = "prestige_perk_points_slope_at_100";
		private const string PrestigePPQuadExtraAt2000Id = "prestige_perk_points_quad_extra_at_2000";
		/// <summary>
		/// These keys start with a capital letter, unlike the rest, and they must appear in the
		/// config with that exact case.
		/// </summary>
		private const string PrestigeCompFormula_varAId = "Prestige_comp_formula_var_a";
		private const string PrestigeCompFormula_varBId = "Prestige_comp_formula_var_b";
		private const string PrestigeCompFormula_varCId = "Prestige_comp_formula_var_c";
		private const string PrestigeCompFormula_varDId = "Prestige_comp_formula_var_d";
		private const string PrestigeCompFormula_varEId = "Prestige_comp_formula_var_e";
		private const string PrestigeCompFormula_varFId = "Prestige_comp_formula_var_f";
		private const string PrestigeCompFormula_varGId = "Prestige_comp_formula_var_g";
		private const string PrestigeCompFormula_varHId = "Prestige_comp_formula_var_h";
		/// <summary>
		/// These are parallel lists filled from slot_stage_level, where index i describes slot i.
		/// LoadConfigRoutine appends to them without clearing, so a second load would add every
		/// slot again after the first set.
		/// </summary>
		private List<int> slotMinStages = new List<int> { };
		private List<int> slotMinLevels = new List<int> { };
		/// <summary>
		/// Keyed by each CombatantType's Identifier. A later entry in combatant_types with the same
		/// identifier replaces the earlier one.
		/// </summary>
		private Dictionary<string, CombatantType> combatantTypes = new Dictionary<string, CombatantType>();
#endregion

		public double PrestigePPAt100 { get; protected set; }
		public double PrestigePPSlopeAt100 { get; protected set; }
		public double PrestigePPQuadExtraAt2000 { get; protected set; }
		public double PrestigeCompFormula_varA { get; protected set; }
		public double PrestigeCompFormula_varB { get; protected set; }
		public double PrestigeCompFormula_varC { get; protected set; }
		public double PrestigeCompFormula_varD { get; protected set; }
		public double PrestigeCompFormula_varE { get; protected set; }
		public double PrestigeCompFormula_varF { get; protected set; }
		public double PrestigeCompFormula_varG { get; protected set; }
		public double PrestigeCompFormula_varH { get; protected set; }

		/// <summary>
		/// Only forwards to the Singleton base, which is expected to set up the shared instance.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
		}

		/// <summary>
		/// Meant to be run as a Unity coroutine, either started directly or yielded from another
		/// coroutine. Yielding the inner enumerator makes the caller resume only after every group
		/// of LoadConfigRoutine has finished.
		/// </summary>
		public IEnumerator LoadData()
		{
			yield return LoadConfigRoutine();
		}

		/// <summary>
		/// Fetches the latest "config" file, parses it once, and fills the properties group by
		/// group, yielding null between groups so the work spreads over several frames. Many
		/// entries have no fallback, among them grade_fragment_costs, every threshold array,
		/// player_stats, combatant_types, opponent_stats, power_formula, slot_stage_level,
		/// starting_cards, live_event_bucket_thresholds, tutorial and expired_versions. A missing
		/// or wrongly typed entry ends the routine with an exception, which leaves ConfigLoaded
		/// false.
		/// </summary>
		private IEnumerator LoadConfigRoutine()
		{ 
			string configJson = Singleton<BackendManager>.instance.GetLatestVersionOfConfigFile("config", false);
			// A top-level value that is not a JSON object becomes null here, so the first lookup
			// below throws.
			JsonObject config = PlayFabSimpleJson.DeserializeObject(configJson) as JsonObject;
			
			// Rebuilt from [grade, cost] pairs. For example, [[1,10],[2,25]] gives {1:10, 2:25},
			// and MaxGrade returns 2. A repeated grade keeps the last cost given.
			gradeFragmentCosts = new Dictionary<int, double>();
			JsonArray gradeFragmentCostArr = config[GradeFragmentCostsId] as JsonArray;
			for (int i = 0; i < gradeFragmentCostArr.Count; ++i)
			{
				JsonArray gradeFragmentCost = gradeFragmentCostArr[i] as JsonArray;
				int grade = Convert.ToInt32(gradeFragmentCost[0]);
				double cost = Convert.ToDouble(gradeFragmentCost[1]);
				gradeFragmentCosts[grade] = cost;
			}

			// Three threshold tables are loaded before the first yield. Each must be a JSON array
			// of [level, amount] arrays.
			levelCostThresholds = LoadThresholds(config[LevelCostThresholdsId] as JsonArray);
			damageThresholds = LoadThresholds(config[DamageThresholdsId] as JsonArray);
			healthThresholds = LoadThresholds(config[HealthThresholdsId] as JsonArray);
			// Values assigned before this yield are already visible to other code during the
			// following frame, even though later groups are still unset.
			yield return null;

			playerLevelCostThresholds = LoadThresholds(config[PlayerLevelCostThresholdsId] as JsonArray);
			playerDamageThresholds = LoadThresholds(config[PlayerDamageThresholdsId] as JsonArray);
			displayDamageThresholds = LoadThresholds(config[DisplayDamageThresholdsId] as JsonArray);
			displayPlayerDamageThresholds = LoadThresholds(config[DisplayPlayerDamageThresholdsId] as JsonArray);
			playerHealthThresholds = LoadThresholds(config[PlayerHealthThresholdsId] as JsonArray);
			yield return null;

			// Only the first nine player values come from the nested player_stats object. The
			// grade, knockout, heal and teammate boost values below are top-level keys.
			JsonObject playerStats = config[PlayerStatsId] as JsonObject;
			PlayerLevelCostBase = EntryOrDefault<double>(playerStats, PlayerLevelCostBaseId, 25);
			PlayerLevelCostExp = EntryOrDefault<double>(playerStats, PlayerLevelCostExpId, 1.07);
			PlayerDamageBase = EntryOrDefault<double>(playerStats, PlayerDamageBaseId, 1);
			PlayerDamageExp = EntryOrDefault<double>(playerStats, PlayerDamageExpId, 1.052);
			PlayerHealthBase = EntryOrDefault<double>(playerStats, PlayerHealthBaseId, 3000);
			PlayerHealthExp = EntryOrDefault<double>(playerStats, PlayerHealthExpId, 1.066);
			PlayerExpectedAttackCooldown = EntryOrDefault<double>(playerStats, PlayerExpectedAttackCooldownId, 0.5);
			PlayerCritChance = EntryOrDefault<double>(playerStats, PlayerCritChanceId, 0.1);
			PlayerCritDamage = EntryOrDefault<double>(playerStats, PlayerCritDamageId, 1.5);
			PlayerGradeDivider = EntryOrDefault<double>(config, PlayerGradeDividerId, 4);
			PlayerGradeMultiplier = EntryOrDefault<double>(config, PlayerGradeMultiplierId, 0.01);
			PlayerAssumedGrade = EntryOrDefault<double>(config, PlayerAssumedGradeId, 6);
			PlayerKnockoutCooldown = EntryOrDefault<double>(config, PlayerKnockoutCooldownId, 5.0);
			PlayerHealPercentage = EntryOrDefault<double>(config, PlayerHealPercentageId, 0.01);
			PlayerSurvivalHealthMult = EntryOrDefault<double>(config, PlayerSurvivalHealthMultId, 1.0);
			PlayerTeammateBoostDamage = EntryOrDefault<double>(config, PlayerTeammateBoostDamageId, 0);
			PlayerTeammateBoostCritDamage = EntryOrDefault<double>(config, PlayerTeammateBoostCritDamageId, 0);
			PlayerTeammateBoostCritChance = EntryOrDefault<double>(config, PlayerTeammateBoostCritChanceId, 0);
			BigTextManagerQueueMax = EntryOrDefault<int>(config, BigTextManagerQueueMaxId, 10);
			yield return null;

			// Each element is passed to CombatantType's constructor. Identifiers then key the
			// dictionary, and later duplicates overwrite earlier ones.
			JsonArray combatantTypesArr = config[CombatantTypesId] as JsonArray;
			for (int i = 0; i < combatantTypesArr.Count; ++i)
			{
				JsonObject combatantType = combatantTypesArr[i] as JsonObject;
				CombatantType type = new CombatantType(combatantType);
				combatantTypes[type.Identifier] = type;
			}
			yield return null;

			// Goes through LoadOpponentStats, which downloads and parses the whole config again
			// instead of reusing config. This is also the step that creates the entry
			// CurrentOpponentConfig falls back to.
			LoadOpponentStats(OpponentStatsId);
			yield return null;

			// The three weights live inside the nested power_formula object, which must exist.
			JsonObject powerFormula = config[PowerFormulaId] as JsonObject;
			PowerFormulaDamageWeight = EntryOrDefault<double>(powerFormula, PowerFormulaDamageWeightId, 1);
			PowerFormulaSpecialWeight = EntryOrDefault<double>(powerFormula, PowerFormulaSpecialWeightId, 1);
			PowerFormulaHPWeight = EntryOrDefault<double>(powerFormula, PowerFormulaHPWeightId, 1);

			// In these calls the type argument is inferred from the default literal, so 14400.0
			// makes T double, 2 makes it int and true makes it bool. Dropping the ".0" would read
			// the entry as an int, and a configured 0.5 would then become 0 through
			// Convert.ToInt32's rounding.
			FreePackRechargeInterval = EntryOrDefault(config, FreePackRechargeIntervalId, 14400.0);
			FreePackSize = EntryOrDefault(config, FreePackSizeId, 1.0);
			FreePackCount = EntryOrDefault(config, FreePackCountId, 2);
			LimitedTimePackAlmostGone = EntryOrDefault(config, LimitedTimePackAlmostGoneId, 10800.0);
			LaunchesBeforeNotifNag = EntryOrDefault(config, LaunchesBeforeNotifNagId, 3);
			EventAlmostOver = EntryOrDefault(config, EventAlmostOverId, 10800.0);
			IntermittentAdDuration = EntryOrDefault(config, IntermittentAdDurationId, 23.0);
			IntermittentAdCooldown = EntryOrDefault(config, IntermittentAdCooldownId, 180.0);
			IntermittentAdsAllRequireConnection = EntryOrDefault(config, IntermittentAdsAllRequireConnectionId, true);
            yield return null;

			PerkPointIAPPackageIdentifier = EntryOrDefault<string>(config, PerkPointIAPPackageIdentifierId, string.Empty);
			EnvironmentBatchCount = EntryOrDefault<int>(config, EnvironmentBatchCountId, 5);
			JobberOptimizationEnabled = EntryOrDefault<bool>(config, JobberOptimizationEnabledId, true);
			RelaunchSuspendDelay = EntryOrDefault<double>(config, RelaunchSuspendDelayId, 3600.0);
			ClockCheatDiff = EntryOrDefault<double>(config, ClockCheatDiffId, 3600.0);

			UnlockToFragmentFraction = EntryOrDefault<double>(config, UnlockToFragmentFractionId, 0.5);
			ProgressionFragmentFraction = EntryOrDefault<double>(config, ProgressionFragmentFractionId, 25);

			TeammateKnockoutCooldown = EntryOrDefault<double>(config, TeammateKnockoutCooldownId, 30.0);
			TeammateHealCooldown = EntryOrDefault<double>(config, TeammateHealCooldownId, 1.0);
			TeammateHealPercentage = EntryOrDefault<double>(config, TeammateHealPercentageId, 0.01);
			TeammateGradeDivider = EntryOrDefault<double>(config, TeammateGradeDividerId, 4);
			TeammateGradeMultiplier = EntryOrDefault<double>(config, TeammateGradeMultiplierId, 0.01);
			TeammateSwapDiscount = EntryOrDefault<double>(config, TeammateSwapDiscountId, 1);
			TeammateSwapGoldCost = EntryOrDefault<double>(config, TeammateSwapGoldCostId, 10);
			TeammateUnlockLevelBonus = EntryOrDefault<int>(config, TeammateUnlockLevelBonusId, 10);
			// An absent key gives a fresh default list {4, 4, 3, 2, 1}. A present non-array value
			// gives null.
			OpponentRewardMultPerTeammate = EntryOrDefault<List<double>>(config, OpponentRewardMultPerTeammateId, new List<double>{ 4, 4, 3, 2, 1 });

			// Coefficients for prestige perk-point and compensation formulas. This class only
			// stores them; it computes nothing with them.
			PrestigePPAt100 = EntryOrDefault<double>(config, PrestigePPAt100Id, 111);
			PrestigePPSlopeAt100 = EntryOrDefault<double>(config, PrestigePPSlopeAt100Id, 5);
			PrestigePPQuadExtraAt2000 = EntryOrDefault<double>(config, PrestigePPQuadExtraAt2000Id, 35000);
			PrestigeCompFormula_varA = EntryOrDefault<double>(config, PrestigeCompFormula_varAId, 59.4);
			PrestigeCompFormula_varB = EntryOrDefault<double>(config, PrestigeCompFormula_varBId, 1);
			PrestigeCompFormula_varC = EntryOrDefault<double>(config, PrestigeCompFormula_varCId, 200);
			PrestigeCompFormula_varD = EntryOrDefault<double>(config, PrestigeCompFormula_varDId, 2);
			PrestigeCompFormula_varE = EntryOrDefault<double>(config, PrestigeCompFormula_varEId, 69);
			PrestigeCompFormula_varF = EntryOrDefault<double>(config, PrestigeCompFormula_varFId, 6);
			PrestigeCompFormula_varG = EntryOrDefault<double>(config, PrestigeCompFormula_varGId, 1.8);
			PrestigeCompFormula_varH = EntryOrDefault<double>(config, PrestigeCompFormula_varHId, 2);
			// Each element is a [stage, level] pair, so slot i needs stage slotMinStages[i] and
			// level slotMinLevels[i]. For example, [[0,1],[20,5]] defines two slots.
			JsonArray slotStageLevels = config[SlotStageLevelId] as JsonArray;
			for (int i = 0; i < slotStageLevels.Count; ++i)
			{
				JsonArray perkLevelCap = slotStageLevels[i] as JsonArray;
				int stage = Convert.ToInt32(perkLevelCap[0]);
				int level = Convert.ToInt32(perkLevelCap[1]);
				slotMinStages.Add(stage);
				slotMinLevels.Add(level);
			}
			yield return null;

			PrestigePackCost = EntryOrDefault<double>(config, PrestigePackCostId, 100);
			PrestigeWithoutResettingCost = EntryOrDefault<double>(config, PrestigeWithoutResettingCostId, 500);
			IdleIncomePercent = EntryOrDefault<double>(config, IdleIncomePercentId, 0.3);
			IdleIncomeMaxTime = EntryOrDefault<double>(config, IdleIncomeMaxTimeId, 28800);
			IdleIncomeMinTime = EntryOrDefault<double>(config, IdleIncomeMinTimeId, 120);
			IdleIncomeMultiplier = EntryOrDefault<double>(config, IdleIncomeMultiplierId, 2);
			IdleMatchesWonPerSecMax = EntryOrDefault<double>(config, IdleMatchesWonPerSecMaxId, 100);
			MinLaunchesForCarousel = EntryOrDefault(config, MinLaunchesForCarouselId, 1);
			MaxDaysPassedForDailyReward = EntryOrDefault(config, MaxDaysPassedForDailyRewardId, 30);
			MaxCheckinsForDailyReward = EntryOrDefault(config, MaxCheckinsForDailyRewardId, 25);
			DailyCheckinCurrencyRequired = EntryOrDefault(config, DailyCheckinCurrencyRequiredId, 21);

			// Rebuilt on every load. An element that is not a string is added as null because of
			// the as cast.
			JsonArray startingCards = config[StartingCardsId] as JsonArray;
			StartingCards = new List<string>();
			for (int i = 0; i < startingCards.Count; ++i)
			{
				StartingCards.Add(startingCards[i] as string);
			}
			yield return null;

			// An optional set. Absent means empty, and duplicate names collapse into one entry. If
			// the key is present, its value must be an array, or the Count access throws.
			SkipRewardSortLootTables = new HashSet<string>();
			if (config.ContainsKey(SkipRewardSortLootTablesId))
			{
				JsonArray skipRewardSortLootTable = config[SkipRewardSortLootTablesId] as JsonArray;
				for (int i = 0; i < skipRewardSortLootTable.Count; ++i)
				{
					SkipRewardSortLootTables.Add(skipRewardSortLootTable[i] as string);
				}
			}
			SortLootTables = EntryOrDefault(config, SortLootTablesId, true);

            // Block list of analytics event names, optional and built the same way as the
            // loot-table set above.
            AnalyticsSendToAppsFlyer = EntryOrDefault(config, AnalyticsSendToAppsFlyerId, false);
			AnalyticsAppsFlyerEventsBlackList = new HashSet<string>();
			if (config.ContainsKey(AnalyticsAppsFlyerEventsBlackListId))
			{
				JsonArray appsFlyerEventsBlackList = config[AnalyticsAppsFlyerEventsBlackListId] as JsonArray;
				for (int i = 0; i < appsFlyerEventsBlackList.Count; ++i)
				{
					AnalyticsAppsFlyerEventsBlackList.Add(appsFlyerEventsBlackList[i] as string);
				}
			}

			// Each dictionary falls back to a new empty one. A present value must be a JSON
			// object, whose numbers are converted to double, or whose values are copied as parsed
			// for the object dictionary.
			InitialInventory = EntryOrDefault<Dictionary<string, double>>(config, InitialInventoryId, new Dictionary<string, double>());
			MaximumInventory = EntryOrDefault<Dictionary<string, double>>(config, MaximumInventoryId, new Dictionary<string, double>());
			ItemConsumptionLogInfo = EntryOrDefault<Dictionary<string, object>>(config, ItemConsumptionLogInfoId, new Dictionary<string, object>());

			TournamentPointsPerMatch = EntryOrDefault(config, TournamentPointsPerMatchId, 0.0);
			TournamentPointsPerStage = EntryOrDefault(config, TournamentPointsPerStageId, 1.0);
			LiveEventBucketType = EntryOrDefault<string>(config, LiveEventBucketTypeId, "currency-event_point");
			// Built from [minimum value, bucket name] pairs. A non-string name is stored as null.
			liveEventBucketThresholds = new Table<double, string>();
			JsonArray liveEventThresholdsData = config[LiveEventBucketThresholdsId] as JsonArray;
			for (int i = 0; i< liveEventThresholdsData.Count; ++i)
			{
				JsonArray bucketData = liveEventThresholdsData[i] as JsonArray;
				double val = Convert.ToDouble(bucketData[0]);
				string bucket = bucketData[1] as string;
				liveEventBucketThresholds.Add(new KeyValuePair<double, string>(val, bucket));
			}
			yield return null;


			// An invalid pattern from the config makes the Regex constructor throw
			// ArgumentException, which stops the load at this point.
			BadWordRegex = new Regex(EntryOrDefault<string>(config, BadWordRegexId, @"(hitler|nigger|nigga|faggot|fag|fuck|bitch|cunt|cock|pussy|nazi|shit)"), RegexOptions.IgnoreCase);
			BadWordReplacement = EntryOrDefault<string>(config, BadWordReplacementId, "MEOW");
			MaxPlayerNameLength = EntryOrDefault<int>(config, MaxPlayerNameLengthId, 20);
			MaxPlayerSigMoveNameLength = EntryOrDefault<int>(config, MaxPlayerSigMoveLengthId, 20);
			FacebookShareUrl = EntryOrDefault<string>(config, FacebookShareUrlId, "http://share.example");
			NotificationMinHour = EntryOrDefault<int>(config, NotificationMinHourId, 8);
			NotificationMaxHour = EntryOrDefault<int>(config, NotificationMaxHourId, 20);
			BaseSpinnerUpgradeCost = EntryOrDefault<double>(config, BaseSpinnerUpgradeCostId, 1000);
			MaxSpinnerUpgrades = EntryOrDefault<int>(config, MaxSpinnerUpgradesId, 1);
			JeritronInterval = EntryOrDefault<double>(config, JeritronIntervalId, 14400);
			JeritronMaxDuration = EntryOrDefault<double>(config, JeritronMaxDurationId, 86400);
			JeritronBaseMultiplier = EntryOrDefault<int>(config, JeritronBaseMultiplierId, 1);
			JeritronMaxUpgrades = EntryOrDefault<int>(config, JeritronMaxUpgradesId, 8);
			MinSecondsBetweenRepeatVO = EntryOrDefault<double>(config, MinSecondsBetweenRepeatVOId, 60);
			MinSecondsBetweenVO = EntryOrDefault<double>(config, MinSecondsBetweenVOId, 3);
			PrestigeUnlockStage = EntryOrDefault<double>(config, PrestigeUnlockStageId, 100);
			PrestigeBaseTokens = EntryOrDefault<double>(config, PrestigeBaseTokensId, 1);
			PrestigeStageMultiplier = EntryOrDefault<double>(config, PrestigeStageMultiplierId, 2);
			PrestigeStageDivider = EntryOrDefault<double>(config, PrestigeStageDividerId, 200);
			PrestigeStarMultiplier = EntryOrDefault<double>(config, PrestigeStarMultiplierId, 0.02);
			CheckinWithPlayfab = EntryOrDefault<bool>(config, CheckinWithPlayfabId, true);
			MinStagesSinceLastEncounter = EntryOrDefault<int>(config, MinStagesSinceLastEncounterId, 40);
			MinStagesUntilNextEncounter = EntryOrDefault<int>(config, MinStagesUntilNextEncounterId, 40);
			PercentMinStagesSinceLastEncounter = EntryOrDefault<double>(config, PercentMinStagesSinceLastEncounterId, 0.25);
			PercentMinStagesUntilNextEncounter = EntryOrDefault<double>(config, PercentMinStagesUntilNextEncounterId, 0.25);
			PercentChanceNextEncounter = EntryOrDefault<double>(config, PercentChanceNextEncounterId, 0.05);
			RandomEncounterMinShards = EntryOrDefault<int>(config, RandomEncounterMinShardsId, 5);
			RandomEncounterMaxShards = EntryOrDefault<int>(config, RandomEncounterMaxShardsId, 10);
			BossDifficultyTeammateDPSMultiplier = EntryOrDefault<double>(config, BossDifficultyTeammateDPSMultiplierId, 0.9);
			BossDifficultyBossHPMultipler = EntryOrDefault<double>(config, BossDifficultyBossHPMultiplierId, 1.1);
			DamageBonusPerStar = EntryOrDefault<double>(config, DamageBonusPerStarId, 0.25);
			// Read without EntryOrDefault, so there is no default for this entry. A non-array
			// value yields null through ConvertFromJSONObject.
			RatingsPromptStages = ConvertFromJSONObject<List<int>>(config[RatingsPromptStagesId]);

			IncentivizedShareUrl = EntryOrDefault<string>(config, IncentivizedShareUrlId, "https://go.onelink.me/YOUR_ONELINK_ID?pid=ai");
			// The single yield below closes a group of roughly forty assignments.
			UseSecondsPlayedToPickSave = EntryOrDefault<bool>(config, UseSecondsPlayedToPickSaveId, true);
			yield return null;

			// Filled from [prestige requirement, cap] pairs in config order, as
			// GetPerkLevelCapForPrestige expects.
			perkLevelCapByPrestige = new Table<int, int>();
			JsonArray perkLevelCapByPrestigeData = config[PerkLevelCapByPrestigeId] as JsonArray;
			for (int i = 0; i < perkLevelCapByPrestigeData.Count; ++i)
			{
				JsonArray bucketData = perkLevelCapByPrestigeData[i] as JsonArray;
				int prestigeReq = Convert.ToInt32(bucketData[0]);
				int cap = Convert.ToInt32(bucketData[1]);
				perkLevelCapByPrestige.Add(new KeyValuePair<int, int>(prestigeReq, cap));
			}

			// Both lists have no default and become null when their value is not an array.
			PerkSlotUnlocksByGrade = ConvertFromJSONObject<List<int>>(config[PerkSlotUnlocksByGradeId]);
			PerkLevelCapByGrade = ConvertFromJSONObject<List<int>>(config[PerkLevelCapByGradeId]);

			PerkPrestigeStageMin = EntryOrDefault<double>(config, PerkPrestigeStageMinId, 69);
			PerkPrestigeStageDivider = EntryOrDefault<double>(config, PerkPrestigeStageDividerId, 14);
			PerkPrestigeStageExp = EntryOrDefault<double>(config, PerkPrestigeStageExpId, 1.75);
			PerkPointSpawnTimeMin = EntryOrDefault<int>(config, PerkPointSpawnTimeMinId, 180);
			PerkPointSpawnTimeMax = EntryOrDefault<int>(config, PerkPointSpawnTimeMaxId, 1800);
			PerkPointSpawnAmountMin = EntryOrDefault<int>(config, PerkPointSpawnAmountMinId, 1);
			PerkPointSpawnAmountMax = EntryOrDefault<int>(config, PerkPointSpawnAmountMaxId, 10);
			PerkPointCachedMax = EntryOrDefault<int>(config, PerkPointCachedMaxId, 25);
			PerkPointTokenThreshold = EntryOrDefault<int>(config, PerkPointTokenThresholdId, 10);
			yield return null;

			ConcurrentObjectiveCount = EntryOrDefault<int>(config, ConcurrentObjectiveCountId, 4);
			ObjectiveWaitMinutes = EntryOrDefault<int>(config, ObjectiveWaitMinutesId, 360);
			// A non-string element in the array becomes null in the list.
			ObjectiveOrder = ConvertFromJSONObject<List<string>>(config[ObjectiveOrderId]);
			ObjectiveStoryEndRewardKind = EntryOrDefault<string>(config, ObjectiveStoryEndRewardKindId, "Shard");
			ObjectiveStoryEndRewardIdentifier = EntryOrDefault<string>(config, ObjectiveStoryEndRewardIdentifierId, "legend_hero");
			ObjectiveStoryEndRewardAmount = EntryOrDefault<int>(config, ObjectiveStoryEndRewardAmountId, 10);
			TimeBetweenNewRivalSecs = EntryOrDefault<int>(config, TimeBetweenNewRivalSecsId, 259200); //3 days
			PercentChanceForRivalMission = EntryOrDefault<double>(config, PercentChanceForRivalMissionId, 0.6666667);
			MinimumBeatRivalStage = EntryOrDefault<int>(config, MinimumBeatRivalStageId, 50);
			MinimumStagesBetweenBeatRivalObjectives = EntryOrDefault<int>(config, MinStagesBeteweenBeatRivalObjectivesId, 20);
			// An absent rival rewards object is replaced by an empty JsonObject, so every star
			// table takes its default. A present value that is not an object becomes null, and the
			// constructor then throws.
			RivalShardRewards = new RivalShardRewardValues(
				config.ContainsKey(RivalObjectiveShardRewardsId) ? config[RivalObjectiveShardRewardsId] as JsonObject : new JsonObject(),
				this);

			// The tutorial values all come from this nested object, which must exist. Each key
			// inside it is optional.
			JsonObject tutorialSettings = config[TutorialId] as JsonObject;
			PrestigeTutorialStage = EntryOrDefault<int>(tutorialSettings, PrestigeTutorialStageId, 101);
			PassiveSkillTutorialStage = EntryOrDefault<int>(tutorialSettings, PassiveSkillTutorialStageId, 5);
			PassiveSkillTutorialEnabled = EntryOrDefault<bool>(tutorialSettings, PassiveSkillTutorialEnabledId, true);
			LiveEventsTutorialEnabled = EntryOrDefault<bool>(tutorialSettings, LiveEventsTutorialEnabledId, true);
			PrestigeTutorialEnabled = EntryOrDefault<bool>(tutorialSettings, PrestigeTutorialEnabledId, true);
			PerkTutorialEnabled = EntryOrDefault<bool>(tutorialSettings, PerkTutorialEnabledId, true);
			ObjectivesTutorialEnabled = EntryOrDefault<bool>(tutorialSettings, ObjectivesTutorialEnabledId, true);
			HireTutorial1Enabled = EntryOrDefault<bool>(tutorialSettings, HireTutorial1EnabledId, true);
			HireTutorial2Enabled = EntryOrDefault<bool>(tutorialSettings, HireTutorial2EnabledId, true);
			HireTutorial3Enabled = EntryOrDefault<bool>(tutorialSettings, HireTutorial3EnabledId, true);
			PerkTutorialStage = EntryOrDefault<int>(tutorialSettings, PerkTutorialStageId, 27);
			ObjectivesTutorialStage = EntryOrDefault<int>(tutorialSettings, ObjectivesTutorialStageId, 22);
			JeritronTutorialEnabled = EntryOrDefault<bool>(tutorialSettings, JeritronTutorialEnabledId, false);
			JeritronTutorialStage = EntryOrDefault<int>(tutorialSettings, JeritronTutorialStageId, 27);
			TeammateKnockoutTutorialEnabled = EntryOrDefault<bool>(tutorialSettings, TeammateKnockoutTutorialEnabledId, false);
			TeammateKnockoutTutorial1Delay = EntryOrDefault<double>(tutorialSettings, TeammateKnockoutTutorial1DelayId, 1);
			TeammateKnockoutTutorial2Delay = EntryOrDefault<double>(tutorialSettings, TeammateKnockoutTutorial2DelayId, 1);
			BossOnlyTutorialEnabled = EntryOrDefault<bool>(tutorialSettings, BossOnlyTutorialEnabledId, false);
			BossOnlyTutorialADelay = EntryOrDefault<double>(tutorialSettings, BossOnlyTutorialADelayId, 1);
			BossOnlyTutorialPrestigeCount = EntryOrDefault<int>(tutorialSettings, BossOnlyTutorialPrestigeCountId, 5);

			yield return null;

			// Pairs whose date text fails DateTime.TryParse are dropped without notice. Parsing
			// follows the current culture's date rules.
			expiredVersions = new Table<string, DateTime>();
			JsonArray expiredVersionsData = config[ExpiredVersionsId] as JsonArray;

			for (int i = 0; i < expiredVersionsData.Count; ++i)
			{
				// Each element must be a [version key, date string] array. A non-string key is
				// stored as null.
				JsonArray expiredVersion = expiredVersionsData[i] as JsonArray;
				string id = expiredVersion[0] as string;
				DateTime datetime;
				if (DateTime.TryParse(expiredVersion[1] as string, out datetime))
				{
					expiredVersions.Add(new KeyValuePair<string, DateTime>(id, datetime));
				}
			}

			// Counts read as plain ints with small defaults. Nothing here checks them against
			// other data.
			RandomNameFormatCount = EntryOrDefault<int>(config, RandomNameFormatCountId, 1);
			RandomBotNameFormatCount = EntryOrDefault<int>(config, RandomBotNameFormatCountId, 3);
			RandomNameAdjectiveCount = EntryOrDefault<int>(config, RandomNameAdjectiveCountId, 26);
			RandomNameNounCount = EntryOrDefault<int>(config, RandomNameNounCountId, 26);
			RandomNameNameCount = EntryOrDefault<int>(config, RandomNameNameCountId, 100);
			RandomSigMoveCount = EntryOrDefault<int>(config, RandomSigMoveCountId, 2);
			yield return null;

			// Boost item costs and amounts, all optional top-level doubles.
			BoostItemPerkPointsCost = EntryOrDefault<double>(config, BoostItemPerkPointsCostId, 20);
			BoostItemPerkPointsCostIncrease = EntryOrDefault<double>(config, BoostItemPerkPointsCostIncreaseId, 0.2);
			BoostItemTimeWarpCost = EntryOrDefault<double>(config, BoostItemTimeWarpCostId, 100);
			BoostItemBossOnlyCost = EntryOrDefault<double>(config, BoostItemBossOnlyCostId, 20);
			BoostItemBossOnlyAmount = EntryOrDefault<double>(config, BoostItemBossOnlyAmountId, 30);
			BoostItemComingSoonCost = EntryOrDefault<double>(config, BoostItemComingSoonCostId, 100);
			BoostItemSkillRefreshCost = EntryOrDefault<double>(config, BoostItemSkillRefreshCostId, 100);
			BoostItemTimeWarpAmount = EntryOrDefault<double>(config, BoostItemTimeWarpAmountId, 28800);
			BoostItemPerkPointsPrestigeProportion = EntryOrDefault<double>(config, BoostItemPerkPointsPrestigeProportionId, 0.02);
			PerkPointRewardMin = EntryOrDefault<double>(config, PerkPointRewardMinId, 10);

			BossOnlySecondsPrestige = EntryOrDefault<double>(config, BossOnlySecondsPrestigeId, 30);
			BossOnlyEndBannerSeconds = EntryOrDefault<double>(config, BossOnlyEndBannerSecondsId, 2);

			// Set only after every group has run. Any exception earlier in the routine leaves it
			// false, so it signals a complete load.
			ConfigLoaded = true;
		}

		/// <summary>
		/// The parameter hides the constant of the same name, so the key passed in is what is read
		/// and what the result is stored under. The config is fetched and parsed again on each
		/// call. The named object must exist, because OpponentConfiguration calls TryGetValue on
		/// it. An existing entry is overwritten.
		/// </summary>
		public void LoadOpponentStats(string OpponentStatsId)
		{
			string configJson = Singleton<BackendManager>.instance.GetLatestVersionOfConfigFile("config", false);
			JsonObject config = PlayFabSimpleJson.DeserializeObject(configJson) as JsonObject;

			JsonObject opponentStats = config[OpponentStatsId] as JsonObject;
			OpponentConfiguration oppConfig = new OpponentConfiguration(opponentStats, this);
			opponentConfigurations[OpponentStatsId] = oppConfig;
		}

		/// <summary>
		/// Written only at the end of LoadConfigRoutine.
		/// </summary>
		public bool ConfigLoaded { get; protected set; }

		/// <summary>
		/// An absent key returns def unchanged. A present key is converted by
		/// ConvertFromJSONObject, so {"k":3} read as double gives 3.0. config must not be null. A
		/// key present with JSON null passes null into ConvertFromJSONObject, whose GetType call
		/// then throws NullReferenceException. A present value of the wrong shape for a list type
		/// returns null, not def.
		/// </summary>
		public T EntryOrDefault<T>(JsonObject config, string key, T def)
		{
			object o;
			if (!config.TryGetValue(key, out o))
			{
				o = def;
			}
			else
			{
				o = ConvertFromJSONObject<T>(o);
			}
			return (T)o;
		}

		/// <summary>
		/// Turns a parsed JSON value into T using a chain of independent checks on T. If the
		/// value's runtime type already equals T, as for strings, bools or a double read as double,
		/// it is returned directly. Numbers go through Convert, arrays become lists, and objects
		/// become dictionaries. Types without a matching branch reach the final cast, which throws
		/// InvalidCastException when the value's type differs. For example, reading a number as a
		/// string fails there.
		/// </summary>
		public T ConvertFromJSONObject<T>(object obj)
		{
			object orig = obj;

			// orig must not be null. JSON null reaches here as null and throws on GetType.
			if (typeof(T) == orig.GetType())
			{
				return (T)orig;
			}

			// Convert.ToInt32 rounds a fractional double to the nearest integer, with ties going
			// to the even number. So 2.5 becomes 2 and 3.5 becomes 4, while whole numbers parsed
			// as long convert exactly.
			if(typeof(T) == typeof(int))
			{
				orig = Convert.ToInt32(orig);
			}

			if (typeof(T) == typeof(double))
			{
				orig = Convert.ToDouble(orig);
			}

			// A non-array value returns default(T), which is null, instead of throwing. The same
			// rule holds for each list branch below.
			if (typeof(T) == typeof(List<double>))
			{
				JsonArray jsonArr = orig as JsonArray;
				if(jsonArr == null)
				{
					return default(T);
				}

				List<double> doubleList = new List<double>();
				for(int i = 0;i < jsonArr.Count; ++i)
				{
					// Every element must be convertible to double. A string like "abc" or a nested
					// object makes Convert throw.
					doubleList.Add(Convert.ToDouble(jsonArr[i]));
				}
				orig = doubleList;
			}

			if (typeof(T) == typeof(List<int>))
			{
				JsonArray jsonArr = orig as JsonArray;
				if (jsonArr == null)
				{
					return default(T);
				}

				List<int> intList = new List<int>();
				for (int i = 0; i < jsonArr.Count; ++i)
				{
					intList.Add(Convert.ToInt32(jsonArr[i]));
				}
				orig = intList;
			}

			if(typeof(T) == typeof(List<string>))
			{
				JsonArray jsonArr = orig as JsonArray;
				if (jsonArr == null)
				{
					return default(T);
				}

				List<string> stringList = new List<string>();
				for (int i = 0; i < jsonArr.Count; ++i)
				{
					// Uses an as cast, so numbers or other non-string elements become null entries
					// instead of failing.
					stringList.Add(jsonArr[i] as string);
				}
				orig = stringList;
			}

			if (typeof(T) == typeof(List<object>))
			{
				JsonArray jsonArr = orig as JsonArray;
				if (jsonArr == null)
				{
					return default(T);
				}

				List<object> objList = new List<object>();
				for (int i = 0; i < jsonArr.Count; ++i)
				{
					// Elements are kept exactly as parsed, so nested arrays and objects stay
					// JsonArray and JsonObject instances.
					objList.Add(jsonArr[i]);
				}
				orig = objList;
			}

			if(typeof(T) == typeof(Dictionary<string, double>))
			{
				// The value must implement IDictionary<string, object>. Otherwise origDict is null
				// and reading Keys throws. The keys are copied into a list first, and each value
				// is then converted to double.
				IDictionary<string, object> origDict = orig as IDictionary<string, object>;
				Dictionary<string, double> doubleDict = new Dictionary<string, double>();
				List<string> keys = new List<string>(origDict.Keys);
				for(int i = 0;i < keys.Count; ++i)
				{
					string key = keys[i];
					doubleDict[key] = Convert.ToDouble(origDict[key]);
				}
				orig = doubleDict;
			}

			if (typeof(T) == typeof(Dictionary<string, int>))
			{
				IDictionary<string, object> origDict = orig as IDictionary<string, object>;
				Dictionary<string, int> intDict = new Dictionary<string, int>();
				List<string> keys = new List<string>(origDict.Keys);
				for (int i = 0; i < keys.Count; ++i)
				{
					string key = keys[i];
					intDict[key] = Convert.ToInt32(origDict[key]);
				}
				orig = intDict;
			}

			if(typeof(T) == typeof(Dictionary<string, object>))
			{
				IDictionary<string, object> origDict = orig as IDictionary<string, object>;
				// Only the dictionary itself is new. Nested values are still the parsed JSON
				// objects and arrays. A non-dictionary value makes the constructor throw
				// ArgumentNullException.
				Dictionary<string, object> objDict = new Dictionary<string, object>(origDict);
				orig = objDict;
			}

			return (T)orig;
		}

		/// <summary>
		/// Grades above MaxGrade clamp to the top cost. With costs for grades 1 to 5, grade 7
		/// returns the grade-5 cost. Grade 0, negative grades and gaps in the numbering throw
		/// KeyNotFoundException.
		/// </summary>
		public double GetFragmentCostForGrade(int grade)
		{
			if(grade > MaxGrade())
			{
				return gradeFragmentCosts[MaxGrade()];
			}
			return gradeFragmentCosts[grade];
		}

		/// <summary>
		/// Counts the entries rather than reading the largest key. Costs keyed 0 to 3 give 4, a
		/// grade with no entry, and GetFragmentCostForGrade then throws for grades of 4 and above.
		/// </summary>
		public int MaxGrade()
		{
			return gradeFragmentCosts.Count;
		}

		/// <summary>
		/// Calling .Value never throws here, because ThresholdForLevel with next false always
		/// returns a pair. A level below the first key yields the fallback pair (0, 1).
		/// </summary>
		public KeyValuePair<int, double> CurrentLevelCostThreshold(int level)
		{
			return ThresholdForLevel(level, levelCostThresholds).Value;
		}

		/// <summary>
		/// Returns the first threshold whose level is above the given level, or null once the level
		/// has reached the last threshold.
		/// </summary>
		public KeyValuePair<int, double>? NextLevelCostThreshold(int level)
		{
			return ThresholdForLevel(level, levelCostThresholds, true);
		}

		/// <summary>
		/// The same current and next pair of lookups, applied to the damage table.
		/// </summary>
		public KeyValuePair<int, double> CurrentDamageThreshold(int level)
		{
			return ThresholdForLevel(level, damageThresholds).Value;
		}

		public KeyValuePair<int, double>? NextDamageThreshold(int level)
		{
			return ThresholdForLevel(level, damageThresholds, true);
		}

		/// <summary>
		/// The health table uses the same two lookups.
		/// </summary>
		public KeyValuePair<int, double> CurrentHealthThreshold(int level)
		{
			return ThresholdForLevel(level, healthThresholds).Value;
		}

		public KeyValuePair<int, double>? NextHealthThreshold(int level)
		{
			return ThresholdForLevel(level, healthThresholds, true);
		}

		/// <summary>
		/// Player level cost thresholds, with the same current and next semantics as the other
		/// tables.
		/// </summary>
		public KeyValuePair<int, double> CurrentPlayerLevelCostThreshold(int level)
		{
			return ThresholdForLevel(level, playerLevelCostThresholds).Value;
		}

		public KeyValuePair<int, double>? NextPlayerLevelCostThreshold(int level)
		{
			return ThresholdForLevel(level, playerLevelCostThresholds, true);
		}

		/// <summary>
		/// Player damage thresholds, looked up the same way.
		/// </summary>
		public KeyValuePair<int, double> CurrentPlayerDamageThreshold(int level)
		{
			return ThresholdForLevel(level, playerDamageThresholds).Value;
		}

		public KeyValuePair<int, double>? NextPlayerDamageThreshold(int level)
		{
			return ThresholdForLevel(level, playerDamageThresholds, true);
		}

		/// <summary>
		/// The display variants read their own tables, which are loaded separately from the damage
		/// tables used above.
		/// </summary>
		public KeyValuePair<int, double> CurrentPlayerDamageDisplayThreshold(int level)
		{
			return ThresholdForLevel(level, displayPlayerDamageThresholds).Value;
		}

		public KeyValuePair<int, double>? NextPlayerDamageDisplayThreshold(int level)
		{
			return ThresholdForLevel(level, displayPlayerDamageThresholds, true);
		}

		public KeyValuePair<int, double> CurrentDamageDisplayThreshold(int level)
		{
			return ThresholdForLevel(level, displayDamageThresholds).Value;
		}

		public KeyValuePair<int, double>? NextDamageDisplayThreshold(int level)
		{
			return ThresholdForLevel(level, displayDamageThresholds, true);
		}

		/// <summary>
		/// Player health thresholds use the same current and next lookups.
		/// </summary>
		public KeyValuePair<int, double> CurrentPlayerHealthThreshold(int level)
		{
			return ThresholdForLevel(level, playerHealthThresholds).Value;
		}

		public KeyValuePair<int, double>? NextPlayerHealthThreshold(int level)
		{
			return ThresholdForLevel(level, playerHealthThresholds, true);
		}

		/// <summary>
		/// Keeps pairs in the order given, with no sorting or duplicate check. data must be a
		/// non-null array of [level, amount] arrays, or the loop throws.
		/// </summary>
		private Table<int, double> LoadThresholds(JsonArray data)
		{
			Table<int, double> thresholds = new Table<int, double>();
			for (int i = 0; i < data.Count; ++i)
			{
				JsonArray val = data[i] as JsonArray;
				int level = Convert.ToInt32(val[0]);
				double amount = Convert.ToDouble(val[1]);
				thresholds.Add(new KeyValuePair<int, double>(level, amount));
			}
			return thresholds;
		}

		/// <summary>
		/// Walks the table from the front and stops at the first key above level. With
		/// [(1,10),(50,20),(100,40)], level 60 gives current (50,20) and next (100,40). Level 50
		/// also gives current (50,20), because reaching a key counts. Level 0 gives current (0,1)
		/// and next (1,10). Level 150 gives current (100,40) and next null. An empty table gives
		/// (0,1) or null.
		/// </summary>
		private KeyValuePair<int, double>? ThresholdForLevel(int level, Table<int, double> table, bool next = false)
		{
			// Fallback pair returned for levels below the first key and for an empty table.
			KeyValuePair<int, double>? curThreshold = new KeyValuePair<int, double>(0, 1);

			for (int i = 0; i < table.Count; ++i)
			{
				KeyValuePair<int, double> threshold = table[i];
				if (level < threshold.Key)
				{
					if (next)
					{
						return threshold;
					}
					else
					{
						return curThreshold;
					}
				}
				// Only thresholds whose key is at or below level get this far, so after the loop
				// this holds the last one reached.
				curThreshold = threshold;
			}

			return next ? (KeyValuePair<int, double>?)null : curThreshold;
		}

		/// <summary>
		/// An unknown id leaves ctype at CombatantType's default instead of throwing. A null id
		/// makes the dictionary throw ArgumentNullException.
		/// </summary>
		public CombatantType GetCombatentTypeById(string id)
		{
			CombatantType ctype;
			combatantTypes.TryGetValue(id, out ctype);
			return ctype;
		}

		/// <summary>
		/// Builds a new list on every call, so callers can change it without touching the cache.
		/// The order is the dictionary's enumeration order.
		/// </summary>
		public List<CombatantType> GetAllCombatantTypes()
		{
			return new List<CombatantType>(combatantTypes.Values);
		}

		/// <summary>
		/// slot is a zero-based index into the slot_stage_level order. An index outside 0 to
		/// NumSlots()-1 throws ArgumentOutOfRangeException.
		/// </summary>
		public int GetMinStageForSlot(int slot)
		{
			return slotMinStages[slot];
		}

		public int GetMinLevelForSlot(int slot)
		{
			return slotMinLevels[slot];
		}

		/// <summary>
		/// Counts the stage list only. The level list is filled in step with it, so the two lengths
		/// match after loading.
		/// </summary>
		public int NumSlots()
		{
			return slotMinStages.Count;
		}

		/// <summary>
		/// Versions that do not begin with "2017" get an "R" prefix. The routine then returns the
		/// expiry of the first entry whose key sorts at or after the version, and DateTime.MaxValue
		/// if none does. With keys "R18" and "R20", version "19" becomes "R19" and gets the R20
		/// date. The comparison works on strings, so "R9" sorts after "R10".
		/// </summary>
		public DateTime GetVersionExpiration(string version)
		{
			if(!version.StartsWith("2017"))
			{
				version = "R" + version;
			}

			for (int i = 0; i < expiredVersions.Count; ++i)
			{
				KeyValuePair<string, DateTime> versionExpiration = expiredVersions[i];
				// CompareTo uses the current culture's string ordering, not numeric order.
				if (version.CompareTo(versionExpiration.Key) <= 0)
				{
					return versionExpiration.Value;
				}
			}

			return DateTime.MaxValue;
		}

		/// <summary>
		/// Scans from the last entry backwards and returns the cap of the first requirement at or
		/// below prestige. With [(0,5),(3,10),(10,15)], prestige 4 gives 10 and prestige 10 gives
		/// 15. A prestige below every requirement, or an empty table, returns 0.
		/// </summary>
		public int GetPerkLevelCapForPrestige(int prestige)
		{
			for (int i = perkLevelCapByPrestige.Count - 1; i >= 0 ; --i)
			{
				KeyValuePair<int, int> entry = perkLevelCapByPrestige[i];
				if (prestige >= entry.Key) {
					return entry.Value;
				}
			}
			return 0;
		}

		/// <summary>
		/// Scans from the end and returns the bucket of the highest minimum that amount reaches.
		/// With [(0,"a"),(100,"b")], 150 gives "b" and 50 gives "a". An amount below every minimum,
		/// or an empty table, returns null.
		/// </summary>
		public string GetLiveEventBucketForValue(double amount)
		{
			for (int i = liveEventBucketThresholds.Count - 1; i >= 0; --i)
			{
				KeyValuePair<double, string> entry = liveEventBucketThresholds[i];
				if (amount >= entry.Key)
				{
					return entry.Value;
				}
			}

			return null;
		}
	}
}
