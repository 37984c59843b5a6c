//------------------------------------------------------
// Handles spinner boost gameplay functions
// NOTE: The spinner boost was CLONED and reconfigured for the muscle navarro boss fight's jeritron boost.

using System;
using IdleEngine.Models;
using IdleEngine.Modules;

public class JeritronManager : Singleton<JeritronManager> 
{
	public const string BoostCategory = "jeritron";
	public const string BoostId = "jeritron";

	public Action OnBoostUpdated;
	
	Boost boost;
	/// <summary>
	/// Reading this property has side effects. An expired boost is removed from saves, cleared, and
	/// listeners are notified before null is returned.
	/// </summary>
	public Boost CurrentBoost
	{
		get
		{
			// Always make sure you aren't checking a boost that has been elapsed.
			if (boost != null && boost.TimeElapsed >= boost.Duration)
			{
				GameManager.instance.SafeRemoveSavableBoost(boost);
				boost = null;
				if (OnBoostUpdated != null)
				{
					OnBoostUpdated();
				}
			}
			return boost;
		}
		set
		{
			// For Testing only
			this.boost = value;
		}
	}

	void Start() {
		// Legacy migration runs first because it may already create the boost, which makes the
		// fallback lookup unnecessary.
		CheckLegacyBoost();
		if (this.boost == null) {
			// Fallback to the Boost attached to bonus_knockout_cash (in event this is done
			// without the JeritronManager)
			this.boost = BoostManager.instance.GetRunningBoost(BoostCategory, BoostId, "bonus_knockout_cash");

			if (this.boost != null) {
				// The remaining time becomes the whole duration and elapsed is reset. For example,
				// 300 with 120 elapsed becomes 180 and 0.
				double newDuration = this.boost.Duration - this.boost.TimeElapsed;
				if (newDuration <= 0) {
					GameManager.instance.SafeRemoveSavableBoost(this.boost);
					this.boost = null;
				}
				else {
					// Reclaim the running boost and make sure it runs to its maximum
					// proper duration
					this.boost.Duration = newDuration;
					this.boost.TimeElapsed = 0;
				}
			}
		}

		if (OnBoostUpdated != null)
		{
			OnBoostUpdated();
		}
	}

	public void CreateJeritronBoost() {
		// A new boost starts with amount 0 and lasts one JeritronInterval.
		this.boost = new Boost(0, "bonus_knockout_cash", ConfigManager.instance.JeritronInterval);
		this.boost.Category = JeritronManager.BoostCategory;
		this.boost.Identifier = JeritronManager.BoostId;
		BoostManager.instance.RunBoost(this.boost);
		GameManager.instance.SafeAddSavableBoost(this.boost);
	}

	public void ExtendJeritronBoost() {
		if (this.boost == null) {
			CreateJeritronBoost();
		}
		else {
			// Extending adds one interval to the total duration, so time already elapsed still
			// counts.
			this.boost.Duration += ConfigManager.instance.JeritronInterval;
		}

		if (OnBoostUpdated != null)
		{
			OnBoostUpdated();
		}
	}

	public int GetCurrentBonus() {
		return ConfigManager.instance.JeritronBaseMultiplier + GetNumUpgrades();
	}

	public int GetNumUpgrades() {
		// Lifetime counts of both item ids add to the bonus, one per item.
		return (int) InventoryManager.instance.LifetimeInventoryOfItem("item-jeritron_upgrade") +
				(int) InventoryManager.instance.LifetimeInventoryOfItem("item_spinner_upgrade");
	}

	public void PackagePurchased() {
		Boost boost = this.CurrentBoost;
		if (boost != null) {
			// Only the amount is zeroed. The boost and its timer stay in place.
			boost.Amount = 0;
		}

		if (OnBoostUpdated != null)
		{
			OnBoostUpdated();
		}
	}

	private void CheckLegacyBoost() {
		Boost legacySpinnerBoost = null;

		// Check if boost is using old "spinner-boost" id and if so,
		// cancel it till it expires and create an equivalent jeritron boost.
		Constant bonusKnockoutCash = BoostManager.instance.GetConstant("bonus_knockout_cash");
		if (bonusKnockoutCash != null && bonusKnockoutCash.Boosts != null) {
			for (int i = 0; i < bonusKnockoutCash.Boosts.Count; ++i) {
				Boost boost = bonusKnockoutCash.Boosts[i];
				if (boost.Identifier.StartsWith("spinner-boost")) {
					legacySpinnerBoost = bonusKnockoutCash.Boosts[i];
					break;
				}
			}

			if (legacySpinnerBoost != null) {
				BoostManager.instance.CancelBoost(legacySpinnerBoost);
				GameManager.instance.SafeRemoveSavableBoost(legacySpinnerBoost);
				// A replacement is made only when no jeritron boost exists and the legacy one
				// still has time left. It copies the legacy duration and elapsed time.
				if (this.CurrentBoost == null && legacySpinnerBoost.TimeElapsed < legacySpinnerBoost.Duration) {
					CreateJeritronBoost();
					this.boost.Duration = legacySpinnerBoost.Duration;
					this.boost.TimeElapsed = legacySpinnerBoost.TimeElapsed;
				}
			}
		}
	}
}
