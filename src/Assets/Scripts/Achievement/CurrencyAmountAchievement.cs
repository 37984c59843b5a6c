/*
 * An achievement whose progress is the player's lifetime total of one inventory item, looked up by
 * the identifier held in the base class.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IdleEngine.Models
{
    public class CurrencyAmountAchievement : Achievement
	{
		/// <summary>
		/// Every argument is passed to the base constructor unchanged, and the first one becomes
		/// the inventory item that GetAmount reads.
		/// </summary>
		public CurrencyAmountAchievement(string currency, double hardCurrencyReward, List<double> thresholds, List<double> multipliers, string spriteName, string achievementType, string googleId, string appleId)
					: base(currency, hardCurrencyReward, thresholds, multipliers, spriteName, achievementType, googleId, appleId)
					{
					}

		public override double GetAmount()
		{
			return InventoryManager.instance.LifetimeInventoryOfItem(identifier);
		}

    }
}
