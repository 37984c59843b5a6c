/*
 * Models one teammate. The per-character base stats passed to the constructor stay fixed, while
 * Level, Grade, Fragments, sustained damage and timers form its changing state. Damage and health
 * grow exponentially through UniversalFunction, whose exponent adds level, grade and a fraction
 * for fragments collected toward the next grade. Cached level thresholds from SetLevel,
 * BoostManager constants keyed by Identifier and combatant type, and live-event boosts then scale
 * them. Attack, special and knockout cooldowns are timers the caller ticks with the Update
 * methods. Grade 0 means locked: Unlock or Upgrade lifts it to MinimumGrade by spending fragments.
 * Affinities, circuits, level-ups and specials are coordinated through manager singletons.
 */
namespace IdleEngine.Models {
    using System;
    using System.Collections.Generic;
    using IdleEngine.Modules;
    using UnityEngine;

    public class Teammate : IAlliedCombatant {
        /// <summary>
        /// Boost constant names queried from BoostManager for this teammate's Identifier and
        /// combatant type.
        /// </summary>
        public const string TeammateLevelCostConstant = "teammate_level_cost";
        /// <summary>
        /// TeammateDamageConstant, TeammateCritChanceConstant and TeammateCritDamageConstant are
        /// also read by Player, scaled by its teammate-boost weights.
        /// </summary>
        public const string TeammateDamageConstant = "teammate_damage";
        public const string TeammateHealthConstant = "teammate_health";
        public const string TeammateCoolDownConstant = "teammate_cooldown";
        public const string TeammateCritChanceConstant = "teammate_crit_chance";
        public const string TeammateCritDamageConstant = "teammate_crit_damage";
        public const string TeammateSpecialDamageModifierConstant = "teammate_special_damage_modifier";
        public const string TeammateSpecialStrengthConstant = "teammate_special_strength";
        public const string TeammateSpecialDurationConstant = "teammate_special_duration";
        public const string TeammateSpecialCooldownConstant = "teammate_special_cooldown";
        public const string TeammateKnockoutCooldownConstant = "teammate_knockout_cooldown";
        public const string TeammateDefenseConstant = "teammate_defense";
        /// <summary>
        /// Sentinel passed to SetState as timeSinceUsedSpecial to mean no special cooldown is
        /// running; it is compared by exact equality.
        /// </summary>
        public const double HASNT_USED_SPECIAL = -1.0;
        private const string NAME_TERM_PREFIX = "Config/Teammates/Name/";

        /// <summary>
        /// Per-character base values set once by the constructor; the stat methods scale these.
        /// </summary>
        private double levelCostBase;
        private double levelCostExp;
        private double damageBase;
        private double damageExp;
        private double healthBase;
        private double healthExp;
        private double cooldown;
        private double critChance;
        private double critDamage;
        private double specialDamageModifier;
        private double specialStrength;
        private double specialDuration;
        private double specialCooldown;
        /// <summary>
        /// hasAttacked marks a running attack cooldown, and timeSinceAttack counts time within it.
        /// </summary>
        private bool hasAttacked;
        private bool isKnockedOut;
        private double timeSinceAttack;
        private double timeSinceKnockedOut;

        private KeyValuePair<int, double> cachedLevelCostThreshold;
        private KeyValuePair<int, double> cachedDamageThreshold;
        private KeyValuePair<int, double> cachedHealthThreshold;

        /// <summary>
        /// Copies the character configuration and starts with no affinities. Grade, Level and
        /// Fragments start at 0, so the teammate is locked, and the threshold caches hold (0, 0)
        /// until SetLevel or SetState runs.
        /// </summary>
        public Teammate(string identifier, string name, string voice, string signatureMoveName, string skeletonName,
                        string skeletonSkin, Vector3 skeletonScale, string signatureMoveAnimation, string combatantTypeId,
                        int minumumGrade, double levelCostBase, double levelCostExp, double damageBase, double damageExp,
                        double healthBase, double healthExp, double cooldown, double critChance, double critDamage,
                        double specialDamageModifier, double specialStrength, double specialDuration, double specialCooldown,
                        bool flippable, bool canBeRival, string minCircuit, string circuitAvailabiltyLoc) {
            this.Identifier = identifier;
            this.Name = name;
            this.SignatureMoveName = signatureMoveName;
            this.SkeletonName = skeletonName;
            this.SkeletonSkin = skeletonSkin;
            this.SkeletonScale = skeletonScale;
            // An exact, case-sensitive match; a null voice throws here.
            this.IsFemale = voice.Equals("female");
            this.SignatureMoveAnimation = signatureMoveAnimation;
            this.MinimumGrade = minumumGrade;
            this.CombatantTypeId = combatantTypeId;
            this.levelCostBase = levelCostBase;
            this.levelCostExp = levelCostExp;
            this.damageBase = damageBase;
            this.damageExp = damageExp;
            this.healthBase = healthBase;
            this.healthExp = healthExp;
            this.cooldown = cooldown;
            this.critChance = critChance;
            this.critDamage = critDamage;
            this.specialDamageModifier = specialDamageModifier;
            this.specialStrength = specialStrength;
            this.specialDuration = specialDuration;
            this.specialCooldown = specialCooldown;
            this.Flippable = flippable;
            this.CanBeRival = canBeRival;
            this.MinCircuit = minCircuit;
            this.CircuitAvailabiltyLoc = circuitAvailabiltyLoc;
            this.Affinities = new Dictionary<string, Affinity>();
        }
        public string Name { get; protected set; }
        public string SignatureMoveName { get; protected set; }
        public string SkeletonName { get; protected set; }
        public bool IsFemale { get; protected set; }
        public bool Flippable { get; protected set; }
        public bool CanBeRival { get; protected set; }
        public string SkeletonSkin { get; protected set; }
        public Vector3 SkeletonScale { get; protected set; }
        public string SignatureMoveAnimation { get; protected set; }
        public string SpriteName {
            get {
                // Card art sprite ids are derived from the identifier, e.g. "card_art-" followed
                // by it.
                return string.Format("card_art-{0}", this.Identifier);
            }
        }
        public string Identifier { get; protected set; }
        public string CombatantTypeId { get; protected set; }
        public int MinimumGrade { get; protected set; }
        public Dictionary<string, Affinity> Affinities { get; protected set; }
        public int Grade { get; protected set; }
        public int Level { get; protected set; }
        public int Fragments { get; protected set; }
        public double SustainedDamage { get; set; }
        public double TimeSinceUsedSpecial { get; protected set; }
        public bool HasUsedSpecial { get; protected set; }
        public string MinCircuit { get; protected set; }
        public string CircuitAvailabiltyLoc { get; protected set; }

        /// <summary>
        /// Updates only level, grade and fragments, leaving combat state and timers alone.
        /// </summary>
        public void SetTempState(int level, int grade, int fragments) {
            this.SetLevel(level);
            this.Fragments = fragments;
            this.Grade = grade;
        }
        /// <summary>
        /// Restores full state. The attack timer starts at a random point in [0, cooldown] using
        /// the unboosted cooldown, so teammates restored together do not attack in lockstep.
        /// </summary>
        public void SetState(int level, int grade, int fragments, double sustainedDamage, double timeSinceUsedSpecial) {
            this.SetLevel(level);
            this.Fragments = fragments;
            this.Grade = grade;
            this.SustainedDamage = sustainedDamage;
            this.hasAttacked = true;
            this.timeSinceAttack = UnityEngine.Random.value * this.cooldown;
            // HASNT_USED_SPECIAL leaves no special cooldown running; any other value resumes one
            // with that much time already elapsed.
            if (timeSinceUsedSpecial == Teammate.HASNT_USED_SPECIAL) {
                this.HasUsedSpecial = false;
                this.TimeSinceUsedSpecial = 0;
            } else {
                this.HasUsedSpecial = true;
                this.TimeSinceUsedSpecial = timeSinceUsedSpecial;
            }
        }
        /// <summary>
        /// In survival game types, damage and knockout carry over through a reset. level=true also
        /// drops back to level 1 and clears the special. full=true zeroes grade and fragments,
        /// which makes IsUnlocked false.
        /// </summary>
        public void Reset(bool level = true, bool full = false) {
            if (!Singleton<CombatManager>.instance.InSurvivalGameType(false)) {
                this.SustainedDamage = 0;
                this.isKnockedOut = false;
            }
            this.hasAttacked = false;
            if (level) {
                this.SetLevel(1);
                this.HasUsedSpecial = false;
                this.TimeSinceUsedSpecial = 0;
            }
            if (full) {
                this.Grade = 0;
                this.Fragments = 0;
            }
        }

        /// <summary>
        /// Counts from the current Level, so it is the cost to bring this teammate up to level:
        /// level costs plus passive skill costs, times TeammateSwapDiscount.
        /// </summary>
        public double HireCost(int level) {
            return (this.LevelUpgradeCost(level) + Singleton<PassiveSkillManager>.instance.TotalCostUpToLevel(this, level)) * Singleton<ConfigManager>.instance.TeammateSwapDiscount;
        }
        /// <summary>
        /// Same stepwise sum as the player's, but using the teammate's own base and exponent and
        /// the shared teammate threshold table. Terms are not rounded. Example without boosts: base
        /// 5, threshold 2, exp 1.5, Level 2, target 4 gives 5·2·2.25 + 5·2·3.375 = 56.25.
        /// </summary>
        public double LevelUpgradeCost(int level, bool applyBoosts = true, bool applyFinite = true) {
            double sum = 0;
            var levelCostThresholdVar = this.cachedLevelCostThreshold;
            for (int i = this.Level; i < level; i++) {
                // A new threshold pair is fetched only when this step's level passes the Key of
                // the pair in use.
                if (i > levelCostThresholdVar.Key) {
                    levelCostThresholdVar = Singleton<ConfigManager>.instance.CurrentLevelCostThreshold(i);
                }

                sum += this.levelCostBase * levelCostThresholdVar.Value * Math.Pow(this.levelCostExp, i)
                    * (applyBoosts ? this.GetConstant(Teammate.TeammateLevelCostConstant, applyFinite, 1) : 1);
            }
            return sum;
        }
        public double LevelUpgradeCost(bool applyBoosts, bool applyFinite) {
            return this.LevelUpgradeCost(this.Level + 1, applyBoosts, applyFinite);
        }
        public double LevelUpgradeCost() {
            return this.LevelUpgradeCost(true, true);
        }
        public void LevelUp() {
            Singleton<TeammateManager>.instance.LevelUpTeammate(this);
        }
        public double Damage(int level, bool applyBoosts = true, bool applyFinite = true) {
            // Uses the threshold cached for the current Level together with the current grade and
            // fragments.
            double damage = this.UniversalFunction(this.damageBase, this.damageExp, cachedDamageThreshold.Value, level, this.Grade, this.Fragments);
            if (applyBoosts) {
                // The live event boost multiplies separately, while the teammate and global damage
                // boosts add inside one multiplier. Example: 100 base, event 1.5, teammate 0.2,
                // global 0.1 gives 100·1.5·1.3 = 195.
                damage *= this.GetCurrentLiveEventCharacterBoost();
                damage *= 1.0 + Singleton<BoostManager>.instance.GetConstantValue(Teammate.TeammateDamageConstant, 0, this.CombatantTypeId, this.Identifier, applyFinite)
                    + Singleton<BoostManager>.instance.GetConstantValue(Player.GlobalDamageConstant, 0, this.CombatantTypeId, this.Identifier, applyFinite);
            }
            return Math.Round(damage);
        }
        public double Damage(bool applyBoosts = true, bool applyFinite = true) {
            return this.Damage(this.Level, applyBoosts, applyFinite);
        }
		/// <summary>
		/// Damage divided by the boosted cooldown. Example: 195 damage over a 1.5 cooldown gives
		/// 130. A cooldown of 0 yields Infinity or NaN under double arithmetic.
		/// </summary>
		public double DamagePerSec(bool applyBoosts = true, bool applyFinite = true) {
			double damage = this.Damage(applyBoosts, applyFinite);
			double attackSpeed = this.Cooldown(applyBoosts, applyFinite);
			double result = damage / attackSpeed;
			return result;
		}
        /// <summary>
        /// Scaled by the live event boost and (1 + health boost); unlike Damage, the result is not
        /// rounded.
        /// </summary>
        public double TotalHealth(int level, bool applyBoosts = true, bool applyFinite = true) {
            double health = this.UniversalFunction(this.healthBase, this.healthExp, cachedHealthThreshold.Value, level, this.Grade, this.Fragments);
            if (applyBoosts) {
                health *= this.GetCurrentLiveEventCharacterBoost();
                health *= this.GetConstant(Teammate.TeammateHealthConstant, applyFinite, 1);
            }
            return health;
        }
        public double TotalHealth(bool applyBoosts = true, bool applyFinite = true) {
            return this.TotalHealth(this.Level, applyBoosts, applyFinite);
        }
        /// <summary>
        /// Multiplicative stats use a baseValue of 1, so the boost acts as (1 + boost). Crit chance
        /// and special strength use 0, so the boost is added to the base value.
        /// </summary>
        public double Cooldown(bool applyBoosts = true, bool applyFinite = true) {
            return this.cooldown * (applyBoosts ? this.GetConstant(Teammate.TeammateCoolDownConstant, applyFinite, 1) : 1);
        }
        public double CritChance(bool applyBoosts = true, bool applyFinite = true) {
            return this.critChance + (applyBoosts ? this.GetConstant(Teammate.TeammateCritChanceConstant, applyFinite, 0) : 0);
        }
        public double CritDamage(bool applyBoosts = true, bool applyFinite = true) {
            return this.critDamage * (applyBoosts ? this.GetConstant(Teammate.TeammateCritDamageConstant, applyFinite, 1) : 1);
        }
        public double SpecialDamageModifier(bool applyBoosts = true, bool applyFinite = true) {
            return this.specialDamageModifier * (applyBoosts ? this.GetConstant(Teammate.TeammateSpecialDamageModifierConstant, applyFinite, 1) : 1);
        }
        public double SpecialStrength(bool applyBoosts = true, bool applyFinite = true) {
            return this.specialStrength + (applyBoosts ? this.GetConstant(Teammate.TeammateSpecialStrengthConstant, applyFinite, 0) : 0);
        }
        public double SpecialDuration(bool applyBoosts = true, bool applyFinite = true) {
            return this.specialDuration * (applyBoosts ? this.GetConstant(Teammate.TeammateSpecialDurationConstant, applyFinite, 1) : 1);
        }
        public double SpecialCooldown(bool applyBoosts = true, bool applyFinite = true) {
            return this.specialCooldown * (applyBoosts ? this.GetConstant(Teammate.TeammateSpecialCooldownConstant, applyFinite, 1) : 1);
        }
        /// <summary>
        /// Boosts are looked up by this teammate's Identifier and combatant type, so each teammate
        /// can carry its own bonuses.
        /// </summary>
        private double GetConstant(string constant, bool applyFinite = true, double baseValue = 1) {
            return baseValue + Singleton<BoostManager>.instance.GetConstantValue(constant, 0, this.CombatantTypeId, this.Identifier, applyFinite);
        }
        /// <summary>
        /// Shortcut that evaluates the curve at the current level, grade and fragments.
        /// </summary>
        private double UniversalFunction(double baseTerm, double expTerm, double threshold) {
            return this.UniversalFunction(baseTerm, expTerm, threshold, this.Level, this.Grade, this.Fragments);
        }
        /// <summary>
        /// The exponent is level + grade - 1 + fragmentTerm, where fragmentTerm is the share of
        /// fragments collected toward the next grade. Example: level 10, grade 2, 15 of 30
        /// fragments gives exponent 11.5. At grade 0 the square root is 0, so gradeTerm is 1 -
        /// TeammateGradeMultiplier.
        /// </summary>
        private double UniversalFunction(double baseTerm, double expTerm, double threshold, int level, int grade, int fragments) {
            double gradeTerm = 1.0 + (Math.Sqrt(grade / Singleton<ConfigManager>.instance.TeammateGradeDivider) - 1.0) * Singleton<ConfigManager>.instance.TeammateGradeMultiplier;
            double fragmentTerm = (fragments / Singleton<ConfigManager>.instance.GetFragmentCostForGrade(grade + 1));
            // Below the maximum grade, fragment progress is capped at one full grade; at the
            // maximum grade it is left uncapped, so surplus fragments keep raising the stat.
            if (grade < Singleton<ConfigManager>.instance.MaxGrade()) {
                fragmentTerm = Math.Min(1, fragmentTerm);
            }

            return baseTerm * threshold * Math.Pow(expTerm * gradeTerm, level + grade - 1 + fragmentTerm);
        }
        /// <summary>
        /// A major boost wins over a minor one; a null or empty id, or a character in neither list,
        /// gives 1. An unknown id also logs a warning.
        /// </summary>
        public double GetSpecificLiveEventCharacterBoost(string eventId) {
            if (!string.IsNullOrEmpty(eventId)) {
                LiveEventConfig liveEventConfig;
                if (Singleton<LiveEventsManager>.instance.eventConfigs.TryGetValue(eventId, out liveEventConfig)) {
                    if (liveEventConfig.DoesCharacterHaveMajorEventBoost(Identifier)) {
                        return liveEventConfig.GetMajorEventBoost();
                    } else if (liveEventConfig.DoesCharacterHaveMinorEventBoost(Identifier)) {
                        return liveEventConfig.GetMinorEventBoost();
                    }
                } else {
                    EditorLog.LogWarning("Unable to find specific event with the eventID: " + eventId);
                }
            }

            return 1;
        }
        /// <summary>
        /// Returns the boost only when an active event is found and is currently running; otherwise
        /// 1.0.
        /// </summary>
        public double GetCurrentLiveEventCharacterBoost() {
            var activeEvent = Singleton<LiveEventsManager>.instance.FindActiveEvent();
            if (Singleton<LiveEventsManager>.instance.InEventAndEventCurrentlyActive(activeEvent)) {
                return GetSpecificLiveEventCharacterBoost(activeEvent.config.identifier);
            }

            return 1.0;
        }
        public void SetLevel(int level) {
            // Level is kept at 1 or more, e.g. SetLevel(0) stores 1. The three cached thresholds
            // used by the stat methods are refreshed here.
            this.Level = Math.Max(1, level);
            this.cachedLevelCostThreshold = Singleton<ConfigManager>.instance.CurrentLevelCostThreshold(level);
            this.cachedDamageThreshold = Singleton<ConfigManager>.instance.CurrentDamageThreshold(level);
            this.cachedHealthThreshold = Singleton<ConfigManager>.instance.CurrentHealthThreshold(level);
        }
        public void AddFragments(int amount) {
            // Adds the amount as given; a negative amount takes fragments away.
            this.Fragments += amount;
        }
        /// <summary>
        /// A locked teammate needs the cost of MinimumGrade to unlock; otherwise it needs the cost
        /// of the grade after the current one. Example: Grade 4 uses the cost for grade 5. The cast
        /// to int truncates any fraction.
        /// </summary>
        public int FragmentsForNextGrade() {
            int grade;
            if (this.Grade == 0) {
                grade = this.MinimumGrade;
            } else {
                grade = this.Grade + 1;
            }
            return (int)Singleton<ConfigManager>.instance.GetFragmentCostForGrade(grade);
        }
        /// <summary>
        /// Grades 0 and 1 both report the cost for grade 1; higher grades report the cost for Grade
        /// - 1.
        /// </summary>
        public int FragmentsForPreviousGrade() {
            int grade = 0;
            if (this.Grade <= 1) {
                grade = 1;
            } else {
                grade = this.Grade - 1;
            }
            return (int)Singleton<ConfigManager>.instance.GetFragmentCostForGrade(grade);
        }
        public void Unlock(int level = 1) {
            // Unlocks at MinimumGrade, keeping current fragments, with no damage and no special
            // cooldown running.
            this.SetState(level, MinimumGrade, Fragments, 0, HASNT_USED_SPECIAL);
        }
        public bool IsUnlocked() {
            // Grade 0 is the locked state.
            return this.Grade > 0;
        }
        public void Upgrade() {
            // The cost is read before the grade changes, so it is the price of the grade being
            // bought. A locked teammate then jumps straight to MinimumGrade.
            this.Fragments -= this.FragmentsForNextGrade();
            if (this.IsUnlocked()) {
                this.Grade += 1;
            } else {
                this.Grade = this.MinimumGrade;
            }
        }

        /// <summary>
        /// Starts the attack cooldown from zero and returns whether this attack crits, using the
        /// same [0, 1] roll as Player.
        /// </summary>
        public bool SetAttacking() {
            this.hasAttacked = true;
            this.timeSinceAttack = 0;
            return UnityEngine.Random.value < this.CritChance(true, true);
        }
        /// <summary>
        /// Advances the attack timer and clears hasAttacked once the boosted cooldown has elapsed.
        /// The returned remainder may be negative on the final tick, and is 0 when no attack
        /// cooldown is running.
        /// </summary>
        public double UpdateTimeSinceAttack(double delta) {
            double remaining = 0;
            if (this.hasAttacked) {
                this.timeSinceAttack += delta;
                remaining = this.CooldownRemaining();
                if (remaining <= 0) {
                    this.hasAttacked = false;
                }
            }
            return remaining;
        }
        /// <summary>
        /// Recomputes the boosted cooldown on each call.
        /// </summary>
        public double CooldownRemaining() {
            if (!this.hasAttacked) {
                return 0;
            }
            return this.Cooldown(true, true) - this.timeSinceAttack;
        }
        /// <summary>
        /// Starts the special cooldown from zero; UpdateTimeSinceUsedSpecial and
        /// SpecialCooldownRemaining then work as in Player.
        /// </summary>
        public void SetUsingSpecial() {
            this.HasUsedSpecial = true;
            this.TimeSinceUsedSpecial = 0;
        }
        public double UpdateTimeSinceUsedSpecial(double delta) {
            double remaining = 0;
            if (this.HasUsedSpecial) {
                this.TimeSinceUsedSpecial += delta;
                remaining = this.SpecialCooldownRemaining();
                if (remaining <= 0) {
                    this.HasUsedSpecial = false;
                }
            }
            return remaining;
        }
        public double SpecialCooldownRemaining() {
            if (!this.HasUsedSpecial) {
                return 0;
            }
            return this.SpecialCooldown(true, true) - this.TimeSinceUsedSpecial;
        }
        public void UseSpecial() {
            // The combat manager carries out the special for this teammate.
            Singleton<CombatManager>.instance.UseTeammateSpecial(this);
        }
        public void SetKnockedOut() {
            // Repeated calls while already knocked out do not restart the timer.
            if (!this.isKnockedOut) {
                this.isKnockedOut = true;
                this.timeSinceKnockedOut = 0;
            }
        }
        public bool IsKnockedOut() {
            return this.isKnockedOut;
        }
        public double UpdateTimeSinceKnockedOut(double delta) {
            double remaining = 0;
            if (this.isKnockedOut) {
                this.timeSinceKnockedOut += delta;
                // Keeps elapsed knockout time from dropping below zero if a negative delta is
                // passed.
                if (this.timeSinceKnockedOut < 0) {
                    this.timeSinceKnockedOut = 0;
                }
                remaining = this.KnockoutCooldownRemaining();
                if (remaining <= 0) {
                    this.Revive();
                }
            }
            return remaining;
        }
        public double KnockoutCooldownRemaining() {
            if (!this.isKnockedOut) {
                return 0;
            }
            return this.KnockoutCooldown(true, true) - this.timeSinceKnockedOut;
        }
        /// <summary>
        /// Reviving clears SustainedDamage, so the teammate returns at full health.
        /// </summary>
        public void Revive() {
            this.SustainedDamage = 0;
            this.isKnockedOut = false;
        }
        public double KnockoutCooldown(bool applyBoosts = true, bool applyFinite = true) {
            // Config cooldown times (1 + this teammate's knockout cooldown boost) when boosts
            // apply.
            return Singleton<ConfigManager>.instance.TeammateKnockoutCooldown
                * (applyBoosts ? this.GetConstant(Teammate.TeammateKnockoutCooldownConstant, applyFinite, 1) : 1);
        }
        public CombatantType GetCombatantType() {
            return Singleton<ConfigManager>.instance.GetCombatentTypeById(this.CombatantTypeId);
        }
        public PassiveSkill NextPassiveSkill() {
            return Singleton<PassiveSkillManager>.instance.NextPassiveSkillForTeammate(this);
        }
        public PassiveSkill MostRecentPassiveSkill() {
            return Singleton<PassiveSkillManager>.instance.MostRecentPassiveSkillForTeammate(this);
        }
        public void AddAffinity(Affinity affinity) {
            // Keyed by the source teammate's identifier, so a second affinity from the same source
            // replaces the first.
            this.Affinities[affinity.SourceTeammate.Identifier] = affinity;
        }
        /// <summary>
        /// Returns null when there is no affinity from that teammate.
        /// </summary>
        public Affinity GetAffinityForTeammate(string identifier) {
            Affinity affinity = null;
            this.Affinities.TryGetValue(identifier, out affinity);
            return affinity;
        }
        public string GetSignatureMoveTickerText() {
            return this.GetCombatantType().Description(this, null);
        }
        public string GetNameTerm() {
            return Teammate.NAME_TERM_PREFIX + this.Identifier;
        }
        public bool AvailableInPlayersCurrentCircuit() {
            // With circuits disabled, every teammate is available; otherwise its MinCircuit must
            // have been reached.
            return !CircuitsManager.CIRCUITS_ENABLED || Singleton<CircuitsManager>.instance.CircuitReached(MinCircuit);
        }
        public bool CircuitsParticipant() {
            // A null or empty MinCircuit marks a teammate that takes no part in circuits.
            return !string.IsNullOrEmpty(MinCircuit);
        }
    }
}
