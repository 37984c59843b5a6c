/*
 * Holds a boost, an ad flag and an accumulated weight, and builds the boost actually granted by
 * adjusting its amount for the boost's category.
 */
using UnityEngine;
using IdleEngine.Modules;

namespace IdleEngine.Models
{
	public struct IntermittentAdReward
	{
		public bool requiresAd { get; private set; }
		public Boost boost { get; private set; }
		public float accumulatedWeight { get; private set; }

		public IntermittentAdReward(bool requiresAd, Boost boost, float accumulatedWeight)
		{
			this.requiresAd = requiresAd;
			this.boost = boost;
			this.accumulatedWeight = accumulatedWeight;
		}

		public Boost GetCurrentBoost()
		{
			// A new Boost is built from the stored one before the amount is changed.
			Boost currentReward = new Boost (boost);
			// Coin amounts are scaled by one plus a bonus constant: 100 with a bonus of 0.5 gives
			// 150. Perk-point amounts are replaced by the perk manager's result. Other categories
			// keep their stored amount.
			if (currentReward.Category == "coin") {
				// Add bonuses.
				currentReward.Amount *= 1 + BoostManager.instance.GetConstantValue ("bonus_briefcase_cash");
			} else if (currentReward.Category == "perk_point") {
				currentReward.Amount = PerkManager.instance.GetProportionOfPrestigePerkPoints (currentReward.Amount);
			}
			return currentReward;
		}
	}
}
