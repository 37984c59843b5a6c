/*
 * Models an upgradeable perk whose boost grows linearly with its level. The next level costs
 * CostBase times (Level+1) raised to CostExp. Unlock state and the level cap depend on the
 * category. Player, AllTeammates and CombatantType perks follow the player's prestige count.
 * Teammate perks follow the grade of the teammate named by CategoryId. PerkPurchaseableNow
 * combines the unlock, max-level, price and cap checks.
 */
using System;
using IdleEngine.Modules;

namespace IdleEngine.Models
{
    public class Perk
    {
        public enum PerkCategory
        {
            Player,
            AllTeammates,
            CombatantType,
            Teammate,
        }

        public Perk(string identifier, PerkCategory category, string categoryId, int unlockThreshold, int slot, int maxLevel, double costBase, 
            double costExp, string spriteName, Boost baseBoost)
        {
            Identifier = identifier;
            Category = category;
            CategoryId = categoryId;
            UnlockThreshold = unlockThreshold;
            Slot = slot;
            MaxLevel = maxLevel; 
            CostBase = costBase;
            CostExp = costExp;
            this.baseBoost = baseBoost;
            SpriteName = spriteName;
            // New perks start at level 1, which IsUnlocked does not take as proof of unlock.
            Level = 1;
        }

        public string Identifier { get; protected set; }

        public PerkCategory Category { get; protected set; }

        public string CategoryId { get; protected set; }

        public int UnlockThreshold { get; protected set; }

        public int Slot { get; protected set; }

        public int MaxLevel { get; protected set; }

        public double CostBase { get; protected set; }

        public double CostExp { get; protected set; }

        public string SpriteName { get; protected set; }

        public int Level { get; set; }

        public double LevelUpgradeCost()
        {
            // Price of the next level. With base 10 and exponent 2, level 1 costs floor(10 * 2^2)
            // = 40 and level 2 costs floor(10 * 3^2) = 90.
            return Math.Floor(CostBase * Math.Pow(Level + 1, CostExp));
        }

        public bool IsUnlocked()
        {
            /* If the perk level is greater than 1, we know it's unlocked. 
               Otherwise, check the unlock requirement for the category.*/
            if (Level > 1)
                return true;
            switch (Category)
            {
                case PerkCategory.Player:
                case PerkCategory.AllTeammates:
                case PerkCategory.CombatantType:
                    return PlayerManager.instance.NumPrestiges() >= UnlockThreshold;
                case PerkCategory.Teammate:
                    Teammate teammate = TeammateManager.instance.TeammateForIdentifier(CategoryId);
                    // A missing teammate counts as locked. Otherwise its grade must reach the
                    // grade listed for this perk's slot.
                    return teammate != null && teammate.Grade >= ConfigManager.instance.PerkSlotUnlocksByGrade[Slot];
                default:
                    return false;
            }
        }

        public int CurrentLevelCap()
        {
            switch (Category)
            {
                case PerkCategory.Player:
                case PerkCategory.AllTeammates:
                case PerkCategory.CombatantType:
                    // The cap for the three shared categories comes from the prestige count.
                    return ConfigManager.instance.GetPerkLevelCapForPrestige(PlayerManager.instance.NumPrestiges());
                case PerkCategory.Teammate:
                    Teammate teammate = TeammateManager.instance.TeammateForIdentifier(CategoryId);
                    // Indexes the per-grade cap table with the teammate's grade.
                    return ConfigManager.instance.PerkLevelCapByGrade[teammate.Grade];
                default:
                    return 0;
            }
        }

        public double CurrentBoostAmount()
        {
            return BoostAmountForLevel(Level);
        }

        private double BoostAmountForLevel(int level)
        {
            // Linear scaling: a base amount of 0.05 gives 0.15 at level 3.
            return baseBoost.Amount * level;
        }

        public Boost GetCurrentBoost()
        {
            // Builds a boost from baseBoost with its amount set for the current level.
            return new Boost(baseBoost) { Amount = CurrentBoostAmount() };
        }

        private Boost baseBoost;

        public string Description(string trans = null)
        {
            return Description(Level, trans);
        }

        /// <summary>
        /// Can describe a level other than the current one, e.g. Level + 1.
        /// </summary>
        public string Description(int level, string trans = null)
        {
            var boost = new Boost(baseBoost);
            boost.Amount = BoostAmountForLevel(level);
            return BoostManager.instance.GetBoostDescription(boost, trans);
        }

        public bool PerkPurchaseableNow(double perkPoints)
        {
            // A MaxLevel or level cap of 0 means no limit. CurrentLevelCap is evaluated twice,
            // once for each part of its condition.
            return IsUnlocked() &&
                (MaxLevel == 0 || Level < MaxLevel) &&
                (perkPoints >= LevelUpgradeCost()) &&
                (CurrentLevelCap() == 0 || Level < CurrentLevelCap());
        }

        public string CategoryAsString()
        {
            // Returns the enum member's name, or "None" for a value outside the four members.
            string retVal = "None";
            switch (Category)
            {
                case PerkCategory.Player:
                    {
                        retVal = "Player";
                        break;
                    }
                case PerkCategory.AllTeammates:
                    {
                        retVal = "AllTeammates";
                        break;
                    }
                case PerkCategory.CombatantType:
                    {
                        retVal = "CombatantType";
                        break;
                    }
                case PerkCategory.Teammate:
                    {
                        retVal = "Teammate";
                        break;
                    }
            }
            return retVal;
        }
    }
}
