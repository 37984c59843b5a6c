/*
 * Models a tiered achievement whose subclasses supply the measured amount through GetAmount.
 * claimedLevel picks the next threshold, the current and next multipliers and the cumulative
 * bonuses, while attainedLevel tracks tiers reached but not necessarily claimed; every index is
 * clamped so levels past the list reuse the last tier. Descriptions come from a localized term
 * chosen by plural form, with {[AMOUNT]} replaced by a formatted threshold.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using IdleEngine.Modules;
using IdleEngine.Helpers;

namespace IdleEngine.Models
{
    public abstract class Achievement
    {
        const string DESCRIPTION_TERM_PREFIX = "Config/Achievements/Description/";

        public string achievementType;
        public string googleId;
        public string appleId;

        public Achievement(string identifier, double hardCurrencyReward, List<double> thresholds, List<double> multipliers,
            string spriteName, string achievementType, string googleId, string appleId)
        {
            this.identifier = identifier;
            this.hardCurrencyReward = hardCurrencyReward;
            this.thresholds = thresholds;
            this.multipliers = multipliers;
            this.spriteName = spriteName;
            this.achievementType = achievementType;
            this.googleId = googleId;
            this.appleId = appleId;
        }

        public string identifier { get; protected set; }
        public int attainedLevel { get; set; }
        public int claimedLevel { get; set; }
        public List<double> thresholds { get; protected set; }
        public List<double> multipliers { get; protected set; }
        public double hardCurrencyReward { get; protected set; }
        public string spriteName { get; protected set; }

        /// <summary>
        /// Compares against the claimed-level threshold; once every tier is claimed the clamp keeps
        /// it on the last threshold, so this stays true while the amount holds.
        /// </summary>
        public bool IsAchieved()
        {
            return GetAmount() >= NextThreshold();
        }

        public bool HasAttainedNextLevel()
        {
            double amount = GetAmount();
            double attainedThreshold = AttainedThreshold();
            // The attainedLevel check stops reporting a new level once all tiers are attained,
            // since the clamped threshold would otherwise match forever.
            return amount >= attainedThreshold && attainedLevel < thresholds.Count;
        }

        public bool IsMaxed()
        {
            // True only when claimedLevel equals the tier count exactly.
            return claimedLevel == thresholds.Count;
        }

        public double Progress()
        {
            // Not capped at 1: an amount of 150 against a threshold of 100 gives 1.5.
            return GetAmount() / NextThreshold();
        }

        public abstract double GetAmount();

        /// <summary>
        /// Returns null on any platform other than Android and iPhone.
        /// </summary>
        public string GetPlatformId()
        {
            if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
            {
                return googleId;
            }
            else if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
            {
                return appleId;
            }
            return null;
        }

        public double AttainedThreshold()
        {
            // With thresholds [10, 100, 1000] and attainedLevel 3 the index clamps to 2, giving
            // 1000.
            return thresholds[System.Math.Min(thresholds.Count - 1, attainedLevel)];
        }

        public double NextThreshold()
        {
            return thresholds[System.Math.Min(thresholds.Count - 1, claimedLevel)];
        }

        public double CurrentMultiplier()
        {
            // Levels 0 and 1 both read multipliers[0] and level 2 reads multipliers[1]; unlike the
            // others this index has no upper clamp.
            return multipliers[System.Math.Max(0, claimedLevel - 1)];
        }

        public double NextMultiplier()
        {
            return multipliers[System.Math.Min(multipliers.Count - 1, claimedLevel)];
        }

        public double CurrentCumulativeBonus()
        {
            double result = 0;
            // Sums multipliers[0] through multipliers[claimedLevel - 1]: with [0.1, 0.2, 0.3] and
            // claimedLevel 2 the result is 0.3 (up to floating-point rounding), and claimedLevel 0
            // gives a bound of -1 and a result of 0.
            int maxIterations = System.Math.Min(claimedLevel - 1, multipliers.Count - 1);
            for (int i = 0; i <= maxIterations; ++i)
            {
                result += multipliers[i];
            }
            return result;
        }

        public double NextCumulativeBonus()
        {
            double result = 0;
            // Includes one more tier than the current bonus, so the same example gives 0.6, capped
            // at the sum of the whole list.
            int maxIterations = System.Math.Min(claimedLevel, multipliers.Count - 1);
            for (int i = 0; i <= maxIterations; ++i)
            {
                result += multipliers[i];
            }
            return result;
        }

        public string GetDescriptionTerm()
        {
            // The plural form is chosen from the next threshold.
            return StringFormatter.GetTermForPlural(DESCRIPTION_TERM_PREFIX + identifier, NextThreshold());
        }

        /// <summary>
        /// A caller may pass an already translated string; otherwise the term is looked up here.
        /// </summary>
        public string Description(string trans = null)
        {
            if (trans == null)
            {
                trans = LocalizationManager.GetTermTranslation(GetDescriptionTerm());
            }
            return trans.Replace("{[AMOUNT]}", StringFormatter.FormatValueString(NextThreshold()));
        }

        /// <summary>
        /// Uses the same term as Description, whose plural form follows the next threshold, but
        /// fills in the attained threshold.
        /// </summary>
        public string AttainedDescription(string trans = null)
        {
            if (trans == null)
            {
                trans = LocalizationManager.GetTermTranslation(GetDescriptionTerm());
            }
            return trans.Replace("{[AMOUNT]}", StringFormatter.FormatValueString(AttainedThreshold()));
        }
    }
}
