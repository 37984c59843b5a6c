/*
 * Models the player's own fighter. Damage, health, crit and level cost are computed on demand from
 * ConfigManager settings, scaled by BoostManager constants looked up under the "player" identifier
 * and the combatant type. SetLevel stores the level and caches three level thresholds that Damage,
 * TotalHealth and LevelUpgradeCost read. Until SetLevel runs, each cache holds the default pair
 * (0, 0), so Damage and TotalHealth return 0. Special and knockout cooldowns are timers the caller
 * advances with UpdateTimeSinceUsedSpecial and UpdateTimeSinceKnockedOut; each clears its flag
 * once the boosted cooldown has passed. Level-ups, special use and passive skills are handed to
 * manager singletons.
 */
namespace IdleEngine.Models {
    using IdleEngine.Modules;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    public class Player : IAlliedCombatant {
        /// <summary>
        /// Passed as the target identifier in every BoostManager lookup below and returned as
        /// Identifier, so player boosts are stored under this key.
        /// </summary>
        public const string PlayerBoostIdentifier = "player";
        /// <summary>
        /// Names of the boost constants the player's stat methods query; the values come from
        /// BoostManager, not from this class.
        /// </summary>
        public const string PlayerDamageConstant = "player_damage";
        public const string PlayerHealthConstant = "player_health";
        public const string GlobalDamageConstant = "global_damage";
        public const string PlayerLevelCostConstant = "player_level_cost";
        public const string PlayerCritChanceConstant = "player_crit_chance";
        public const string PlayerCritDamageConstant = "player_crit_damage";
        public const string PlayerSpecialDamageConstant = "player_special_damage";
        public const string PlayerSpecialStrengthConstant = "player_special_strength";
        public const string PlayerSpecialDurationConstant = "player_special_duration";
        public const string PlayerSpecialCooldownConstant = "player_special_cooldown";
        public const string PlayerKnockoutCooldownConstant = "player_knockout_cooldown";

        /// <summary>
        /// Each cached pair holds, as read by LevelUpgradeCost, the threshold Value that applies up
        /// to the level in Key. Once a level passes Key, a fresh pair is fetched.
        /// </summary>
        private KeyValuePair<int, double> cachedLevelCostThreshold;
        private KeyValuePair<int, double> cachedDamageThreshold;
        private KeyValuePair<int, double> cachedHealthThreshold;

        public string Name { get; set; }
        public string SignatureMoveName { get; set; }
        public string SpriteName {
            get {
                // The sprite follows whatever skin attire is selected, so it changes without
                // touching this object.
                return Singleton<AttireManager>.instance.GetSelectedAttire(Attire.Category.Skin).spriteId;
            }
        }
        public bool IsFemale {
            get {
                // Case-insensitive substring test, so any sprite id containing "female" in any
                // casing counts.
                return this.SpriteName.ToLower().Contains("female");
            }
        }
        public string CombatantTypeId { get; set; }
        public int Level { get; protected set; }
        public double SustainedDamage { get; set; }
        public int Grade {
            get {
                return 0; // Player doesn't have grades
            }
        }
        public int Fragments {
            get {
                return 0; // Player doesn't have fragments
            }
        }
        public int MinimumGrade {
            get {
                return 0; // Player doesn't have minimum grades
            }
        }
        public bool IsUnlocked() {
            return true;
        }
        public string Identifier {
            get {
                return PlayerBoostIdentifier;
            }
        }
        public bool HasUsedSpecial { get; protected set; } = false;
        public double TimeSinceUsedSpecial { get; protected set; } = 0;
        public bool KnockedOut { get; protected set; } = false;
        public double TimeSinceKnockedOut { get; protected set; } = 0;
        /// <summary>
        /// Sums the cost of each step from the current Level up to but not including the target
        /// level, so a target at or below Level gives 0. Each term is rounded before the boost
        /// multiplier is applied, so the sum can be fractional. Example without boosts: base 10,
        /// threshold 1, exp 2, Level 3, target 5 gives round(10·8)=80 plus round(10·16)=160, total
        /// 240.
        /// </summary>
        public double LevelUpgradeCost(int level, bool applyBoosts = true, bool applyFinite = true) {
            double sum = 0;
            var levelCostThresholdVar = this.cachedLevelCostThreshold;
            for (int i = this.Level; i < level; i++) {
                // The cached threshold covers levels up to its Key; past that, the threshold for
                // this step's level is fetched and kept for the following steps.
                if (i > levelCostThresholdVar.Key) {
                    levelCostThresholdVar = Singleton<ConfigManager>.instance.CurrentPlayerLevelCostThreshold(i);
                }

                sum += Math.Round(Singleton<ConfigManager>.instance.PlayerLevelCostBase * levelCostThresholdVar.Value * Math.Pow(Singleton<ConfigManager>.instance.PlayerLevelCostExp, i))
                    * (applyBoosts ? this.GetConstant(Player.PlayerLevelCostConstant, applyFinite, 1) : 1);
            }
            return sum;
        }
        /// <summary>
        /// Cost of exactly one more level.
        /// </summary>
        public double LevelUpgradeCost(bool applyBoosts, bool applyFinite) {
            return this.LevelUpgradeCost(this.Level + 1, applyBoosts, applyFinite);
        }
        public double LevelUpgradeCost() {
            return this.LevelUpgradeCost(true, true);
        }
        public void LevelUp() {
            Singleton<PlayerManager>.instance.LevelUpPlayer();
        }
        /// <summary>
        /// The threshold is the one SetLevel cached for the current Level. The boosts are additive
        /// inside one multiplier, with the teammate damage boost weighted by
        /// PlayerTeammateBoostDamage. Example: player 0.5, teammate 0.2 at weight 0.5, global 0.1
        /// gives ×1.7. Only the final value is rounded.
        /// </summary>
        public double Damage(int level, bool applyBoosts = true, bool applyFinite = true) {
            double damage = this.UniversalFunction(Singleton<ConfigManager>.instance.PlayerDamageBase, Singleton<ConfigManager>.instance.PlayerDamageExp, cachedDamageThreshold.Value, level);
            if (applyBoosts) {
                double playerBoost = Singleton<BoostManager>.instance.GetConstantValue(Player.PlayerDamageConstant, 0, this.CombatantTypeId, Player.PlayerBoostIdentifier, applyFinite);
                double teammateBoost = Singleton<BoostManager>.instance.GetConstantValue(Teammate.TeammateDamageConstant, 0, this.CombatantTypeId, Player.PlayerBoostIdentifier, applyFinite);
                double globalBoost = Singleton<BoostManager>.instance.GetConstantValue(Player.GlobalDamageConstant, 0, this.CombatantTypeId, Player.PlayerBoostIdentifier, applyFinite);
                damage *= (1.0 + playerBoost + (teammateBoost * Singleton<ConfigManager>.instance.PlayerTeammateBoostDamage) + globalBoost);
            }
            return Math.Round(damage);
        }
        public double Damage(bool applyBoosts = true, bool applyFinite = true) {
            return this.Damage(this.Level, applyBoosts, applyFinite);
        }
        /// <summary>
        /// Survival game types scale health by PlayerSurvivalHealthMult. Unlike Damage, the result
        /// is not rounded.
        /// </summary>
        public double TotalHealth(int level, bool applyBoosts = true, bool applyFinite = true) {
            var survivalMult = 1.0;
            if (Singleton<CombatManager>.instance.InSurvivalGameType(false)) {
                survivalMult = Singleton<ConfigManager>.instance.PlayerSurvivalHealthMult;
            }
            return this.UniversalFunction(Singleton<ConfigManager>.instance.PlayerHealthBase, Singleton<ConfigManager>.instance.PlayerHealthExp, cachedHealthThreshold.Value, level)
                * (applyBoosts ? this.GetConstant(Player.PlayerHealthConstant, applyFinite, 1) : 1) * survivalMult;
        }
        public double TotalHealth(bool applyBoosts = true, bool applyFinite = true) {
            return this.TotalHealth(this.Level, applyBoosts, applyFinite);
        }
        /// <summary>
        /// A baseValue of 1 turns the boost sum into a multiplier (1 + boost); a baseValue of 0
        /// returns the bare bonus for additive stats such as crit chance.
        /// </summary>
        private double GetConstant(string constant, bool applyFinite = true, double baseValue = 1) {
            return baseValue + Singleton<BoostManager>.instance.GetConstantValue(constant, 0, this.CombatantTypeId, Player.PlayerBoostIdentifier, applyFinite);
        }
        public double CritChance(bool applyBoosts = true, bool applyFinite = true) {
            // The teammate crit boost is weighted by PlayerTeammateBoostCritChance. It is computed
            // even when applyBoosts is false but is then left out of the sum.
            double teammateCritBoost = Singleton<BoostManager>.instance.GetConstantValue(Teammate.TeammateCritChanceConstant, 0, this.CombatantTypeId, Player.PlayerBoostIdentifier, applyFinite) * Singleton<ConfigManager>.instance.PlayerTeammateBoostCritChance;
            return Singleton<ConfigManager>.instance.PlayerCritChance
                + (applyBoosts ? this.GetConstant(Player.PlayerCritChanceConstant, applyFinite, 0) + teammateCritBoost : 0);
        }
        public double CritDamage(bool applyBoosts = true, bool applyFinite = true) {
            double teammateCritBoost = Singleton<BoostManager>.instance.GetConstantValue(Teammate.TeammateCritDamageConstant, 0, this.CombatantTypeId, Player.PlayerBoostIdentifier, applyFinite) * Singleton<ConfigManager>.instance.PlayerTeammateBoostCritDamage;
            // The multiplier is 1 + own crit damage boost + weighted teammate boost. Example: base
            // 2, own 0.5, weighted teammate 0.25 gives 3.5.
            return Singleton<ConfigManager>.instance.PlayerCritDamage
                * (applyBoosts ? this.GetConstant(Player.PlayerCritDamageConstant, applyFinite, 1) + teammateCritBoost : 1);
        }
        public double Cooldown(bool applyBoosts = true, bool applyFinite = true) {
            // A fixed config value; both flags are accepted for the shared signature but not used.
            return Singleton<ConfigManager>.instance.PlayerExpectedAttackCooldown;
        }
        public bool SetAttacking() {
            // Returns whether this attack crits. UnityEngine.Random.value lies in [0, 1], so a
            // crit chance above 1 always crits and 0 never does. Unlike Teammate, no attack timer
            // is started here.
            return UnityEngine.Random.value < this.CritChance(true, true);
        }
        /// <summary>
        /// Starts the special cooldown from zero.
        /// </summary>
        public void SetUsingSpecial() {
            this.HasUsedSpecial = true;
            this.TimeSinceUsedSpecial = 0;
        }
        /// <summary>
        /// Advances the special timer by delta and returns the remaining cooldown, which may be
        /// negative on the tick that ends it. Example: cooldown 10, elapsed 9.5, delta 1 returns
        /// -0.5 and clears HasUsedSpecial. When no special is running it returns 0 and the timer
        /// stays unchanged.
        /// </summary>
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
            // The cooldown is recomputed with current boosts on every call, so a boost that
            // changes mid-cooldown shifts the remaining time at once.
            return this.SpecialCooldown(true, true) - this.TimeSinceUsedSpecial;
        }
        public void UseSpecial() {
            Singleton<CombatManager>.instance.UsePlayerSpecial();
        }
        public double SpecialDamageModifier(bool applyBoosts = true, bool applyFinite = true) {
            // Special-move stats come from the combatant type selected by CombatantTypeId, not
            // from fields of the player.
            return this.GetCombatantType().PlayerSpecialDamageModifier(applyBoosts, applyFinite);
        }
        public double SpecialCooldown(bool applyBoosts = true, bool applyFinite = true) {
            return this.GetCombatantType().PlayerSpecialCooldown(applyBoosts, applyFinite);
        }
        public double SpecialStrength(bool applyBoosts = true, bool applyFinite = true) {
            return this.GetCombatantType().PlayerSpecialStrength(applyBoosts, applyFinite);
        }
        public double SpecialDuration(bool applyBoosts = true, bool applyFinite = true) {
            return this.GetCombatantType().PlayerSpecialDuration(applyBoosts, applyFinite);
        }
        /// <summary>
        /// The grade term is built from the configured assumed grade: when it equals
        /// PlayerGradeDivider, the square root is 1 and gradeTerm is 1. The level is the full
        /// exponent. Example: base 10, threshold 1, exp 1.1, gradeTerm 1, level 2 gives 12.1.
        /// </summary>
        private double UniversalFunction(double baseTerm, double expTerm, double threshold, int level) {
            // We don't want to let the assumed grade be below 1 otherwise player stats start to go down as they level up...
            double gradeTerm = 1.0 + (Math.Sqrt(Singleton<ConfigManager>.instance.PlayerAssumedGrade / Singleton<ConfigManager>.instance.PlayerGradeDivider) - 1.0) * Singleton<ConfigManager>.instance.PlayerGradeMultiplier;
            return baseTerm * threshold * Math.Pow(expTerm * gradeTerm, level);
        }
        public double GetCurrentLiveEventCharacterBoost() {
            // The player gets no live event boost; these return 1 so combat code can treat the
            // player and teammates alike.
            return 1;
        }
        public double GetSpecificLiveEventCharacterBoost(string eventId) {
            return 1;
        }
        /// <summary>
        /// This is the only place in this class that changes Level, and it refreshes all three
        /// cached thresholds that the stat methods read. Call it whenever the level changes, or the
        /// stats keep using the old thresholds.
        /// </summary>
        public void SetLevel(int level) {
            this.Level = level;
            this.cachedLevelCostThreshold = Singleton<ConfigManager>.instance.CurrentPlayerLevelCostThreshold(level);
            this.cachedDamageThreshold = Singleton<ConfigManager>.instance.CurrentPlayerDamageThreshold(level);
            this.cachedHealthThreshold = Singleton<ConfigManager>.instance.CurrentPlayerHealthThreshold(level);
        }
        /// <summary>
        /// Sets the special timer and flag directly with no range checks.
        /// </summary>
        public void SetTimeSinceSpecialUsed(double timeSinceUsedSpecial, bool hasUsedSpecial = true) {
            this.HasUsedSpecial = hasUsedSpecial;
            this.TimeSinceUsedSpecial = timeSinceUsedSpecial;
        }
        public CombatantType GetCombatantType() {
            return Singleton<ConfigManager>.instance.GetCombatentTypeById(this.CombatantTypeId);
        }
        public PassiveSkill NextPassiveSkill() {
            return Singleton<PassiveSkillManager>.instance.NextPassiveSkillForPlayer();
        }
        public PassiveSkill MostRecentPassiveSkill() {
            return Singleton<PassiveSkillManager>.instance.MostRecentPassiveSkillForPlayer();
        }
        /// <summary>
        /// Clears the player's passive skills, returns to level 1 and clears special, knockout and
        /// damage state. The elapsed-time counters are left as they are because SetUsingSpecial and
        /// SetKnockedOut zero them when their flags are next set.
        /// </summary>
        public void Reset() {
            Singleton<PassiveSkillManager>.instance.SetPassiveSkillsFor(Player.PlayerBoostIdentifier, false, -1);

            this.SetLevel(1);
            this.HasUsedSpecial = false;
            this.KnockedOut = false;
            this.SustainedDamage = 0;
        }
        public string GetSignatureMoveTickerText() {
            return this.GetCombatantType().Description(this, null);
        }
        public string GetNameTerm() {
            // Gives "Config/Teammates/Name/player", the same prefix Teammate uses, so the player's
            // name sits among the teammates' name terms.
            return "Config/Teammates/Name/" + this.Identifier;
        }
        public void SetKnockedOut() {
            // Repeated calls while already knocked out do not restart the timer.
            if (!this.KnockedOut) {
                this.KnockedOut = true;
                this.TimeSinceKnockedOut = 0;
            }
        }
        public bool IsKnockedOut() {
            return this.KnockedOut;
        }
        /// <summary>
        /// Advances the knockout timer and revives once the boosted cooldown has elapsed; the
        /// return value works like UpdateTimeSinceUsedSpecial's.
        /// </summary>
        public double UpdateTimeSinceKnockedOut(double delta) {
            double remaining = 0;
            if (this.KnockedOut) {
                this.TimeSinceKnockedOut += delta;
                remaining = this.KnockoutCooldownRemaining();
                if (remaining <= 0) {
                    this.Revive();
                }
            }
            return remaining;
        }
        public double KnockoutCooldownRemaining() {
            if (!this.KnockedOut) {
                return 0;
            }
            return this.KnockoutCooldown(true, true) - this.TimeSinceKnockedOut;
        }
        public void Revive() {
            // Reviving also clears SustainedDamage, so the player comes back at full health.
            this.SustainedDamage = 0;
            this.KnockedOut = false;
        }
        public double KnockoutCooldown(bool applyBoosts = true, bool applyFinite = true) {
            // Config cooldown times (1 + knockout cooldown boost) when boosts apply.
            return Singleton<ConfigManager>.instance.PlayerKnockoutCooldown
                * (applyBoosts ? this.GetConstant(Player.PlayerKnockoutCooldownConstant, applyFinite, 1) : 1);
        }
    }
}
