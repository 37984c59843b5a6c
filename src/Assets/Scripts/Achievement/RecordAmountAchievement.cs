/*
 * Achievement whose progress amount is a record value kept by the AchievementManager singleton.
 * The constructor only forwards every setting to the base class.
 */
using System.Collections.Generic;
using UnityEngine;
using IdleEngine.Modules;

namespace IdleEngine.Models
{
    public class RecordAmountAchievement : Achievement
    {
        public RecordAmountAchievement(string record, double hardCurrencyReward, List<double> thresholds,
           List<double> multipliers, string spriteName, string achievementType, string googleId, string appleId)
           : base(record, hardCurrencyReward, thresholds, multipliers, spriteName, achievementType, googleId, appleId)
        {
        }

        public override double GetAmount()
        {
            // The base class identifier doubles as the record key, so it must match the name under
            // which the record is stored.
            return Singleton<AchievementManager>.instance.GetRecord(this.identifier);
        }
    }
}
