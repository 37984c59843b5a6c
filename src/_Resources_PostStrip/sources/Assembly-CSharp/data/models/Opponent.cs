/*
 * Represents one enemy in combat: a fixed identity and appearance from construction, plus
 * per-fight values installed by Setup. Attack pacing is a simple timer. Setup or SetAttacking
 * marks the opponent as having attacked, and UpdateTimeSinceAttack adds elapsed time each tick
 * until the boosted cooldown has passed, then clears the mark. Damage and cooldown are scaled at
 * read time by BoostManager constants scoped to this opponent's combatant type, so boost changes
 * apply without calling Setup again. Setup zeroes the SustainedDamage running totals.
 */
using UnityEngine;
using System;
using IdleEngine.Configs;
using IdleEngine.Helpers;
using IdleEngine.Modules;

namespace IdleEngine.Models
{
    public class Opponent
    {
        public const string OpponentBoostIdentifier = "opponent";

        public const string OpponentDamageConstant = "opponent_damage";
        public const string OpponentCoolDownConstant = "opponent_cooldown";
        public const string OpponentStunConstant = "opponent_stun";

        private const string OPPONENT_NAME_TERM_PREFIX = "Config/Opponents/Name/";
        private const string BOSS_NAME_TERM_PREFIX = "Config/Teammates/Name/";

        public enum OpponentType
        {
            Jobber,
            Miniboss,
            Boss,
            SpecialBoss,
            NONE
        }

        public enum Flip
        {
            Random,
            Always,
            Never
        }

        /// <summary>
        /// Raw values from Setup; Damage() and Cooldown() apply boosts on top of them.
        /// </summary>
        private double damage;
        private double cooldown;

        /// <summary>
        /// While hasAttacked is true the cooldown timer runs. While it is false, CooldownRemaining
        /// reports 0.
        /// </summary>
        private bool hasAttacked = false;
        private double timeSinceAttack;

        public string Identifier { get; protected set; }
        public string Name { get; protected set; }
        public OpponentType OppType { get; protected set; }
        public string CombatantTypeId { get; protected set; }
        public double TotalHealth { get; protected set; }
        public string SkeletonName { get; protected set; }
        public string SkeletonSkin { get; protected set; }
		public bool IsFemale { get; protected set; }

		public int Progression { get; protected set; }

        public double SustainedDamage { get; set; }
        public double SustainedDamagePlayer { get; set; }
        public double SustainedDamagePlayerSpecial { get; set; }
        public double SustainedDamageTeammates { get; set; }
        public double SustainedDamageTeammatesSpecial { get; set; }

        public Flip flip { get; protected set; }

        public Opponent(string identifier, string name, string voice, string combatantTypeId, string skeletonName, string skeletonSkin, OpponentType oppType,
            int progression,
            Flip flip)
        {
            Identifier = identifier;
            Name = name;
            CombatantTypeId = combatantTypeId;
            SkeletonName = skeletonName;
            SkeletonSkin = skeletonSkin;
            // Only the exact, case-sensitive string "female" sets IsFemale.
            IsFemale = voice.Equals("female");
            OppType = oppType;
            this.Progression = progression;
            this.flip = flip;
        }

        /// <summary>
        /// Because this sets hasAttacked to true, a freshly set-up opponent waits a full cooldown
        /// before it may attack.
        /// </summary>
        public void Setup(double totalHealth, double damage = 0d, double cooldown = 0d)
        {
            timeSinceAttack = 0;
            TotalHealth = totalHealth;
            this.damage = damage;
            this.cooldown = cooldown;
            this.SustainedDamage = 0d;
            this.SustainedDamagePlayer = 0d;
            this.SustainedDamagePlayerSpecial = 0d;
            this.SustainedDamageTeammates = 0d;
            this.SustainedDamageTeammatesSpecial = 0d;
            hasAttacked = true;
        }

        public void SetAttacking()
        {
            hasAttacked = true;
            timeSinceAttack = 0;
        }

        /**
         * Updates the current time since the opponent last attacked. 
         * This funtion does _not_ reset the timer.
         * 
         * @returns: The time until the opponent may attack again.
         */
        public double UpdateTimeSinceAttack(double delta)
        {
            double cooldownRemaining = 0.0;

            if (hasAttacked)
            {
                timeSinceAttack += delta;
                cooldownRemaining = CooldownRemaining();
                // On the tick the cooldown ends, the returned value can be negative. For example,
                // cooldown 3, elapsed 2.9 and delta 0.2 returns -0.1 and clears the flag.
                if (cooldownRemaining <= 0d)
                {
                    hasAttacked = false;
                }
            }

            return cooldownRemaining;
        }

        public double CooldownRemaining()
        {
            if (!hasAttacked)
            {
                return 0d;
            }

            // Uses the boosted cooldown, so a boost change during the wait shortens or lengthens
            // the time that remains.
            return Cooldown() - timeSinceAttack;
        }

        /// <summary>
        /// The multiplier is 1 plus the boost constant. A cooldown of 2 with a constant of 0.5
        /// gives 3; with applyBoosts false it returns the raw 2.
        /// </summary>
        public double Cooldown(bool applyBoosts=true, bool applyFinite=true)
        {
            return cooldown * (applyBoosts ? GetConstant(OpponentCoolDownConstant, applyFinite): 1);
        }

        public double Damage(bool applyBoosts=true, bool applyFinite=true)
        {
            return damage * (applyBoosts ? GetConstant(OpponentDamageConstant, applyFinite): 1);
        }

        /// <summary>
        /// The boost lookup is scoped by CombatantTypeId and "opponent" and defaults to 0, so with
        /// no boosts the multiplier is exactly baseValue.
        /// </summary>
        private double GetConstant(string constant, bool applyFinite=true, double baseValue=1d)
        {
            return baseValue + BoostManager.instance.GetConstantValue(constant, 0, CombatantTypeId, OpponentBoostIdentifier, applyFinite);
        }

        public bool IsStunned()
        {
            // Reads the stun constant with no combatant-type scope, so it affects every opponent
            // alike.
            return BoostManager.instance.GetConstantValue(OpponentStunConstant) > 0;
        }

        public bool IsBoss {
            get {
                // Every type except Jobber counts as a boss, NONE included.
                return OppType != OpponentType.Jobber;
            }
        }

        public CombatantType GetCombatantType()
        {
            return ConfigManager.instance.GetCombatentTypeById(CombatantTypeId);
        }

        public string GetNameTerm()
        {
            // Only Boss names come from the teammate name terms; Miniboss and SpecialBoss use the
            // opponent prefix.
            if (OppType == OpponentType.Boss)
            {
                return BOSS_NAME_TERM_PREFIX + Identifier;
            }

            return OPPONENT_NAME_TERM_PREFIX + Identifier;
        }
    }
}
