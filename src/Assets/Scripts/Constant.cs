using System.Collections.Generic;
using System;

namespace IdleEngine.Models
{
	/// <summary>
	/// Tunable value that boosts can raise or lower, clamped to optional bounds.
	/// </summary>
	public class Constant
	{
		public Constant(string identifier, string description, double defaultValue, string displayDescription)
		{
			Identifier = identifier;
			Description = description;
			DefaultValue = defaultValue;
			DisplayDescription = displayDescription;
		}

		/// <summary>
		/// The identifier.
		/// </summary>
		public string Identifier         {get; protected set; }

		/// <summary>
		/// The description of how this constant is used.
		/// </summary>
		public string Description         {get; protected set; }

		/// <summary>
		/// The base value of the constant.
		/// </summary>
		public double DefaultValue         {get; protected set; }


		/// <summary>
		/// The minimum value of the constant.
		/// </summary>
		public double? MinValue         {get; set; }

		/// <summary>
		/// The max value of the constant.
		/// </summary>
		public double? MaxValue         {get; set; }

		/// <summary>
		/// Name of the sprite for the constant.
		/// </summary>
		public string Sprite         {get; set; }

		/// <summary>
		/// Name of the sprite for the sub category.
		/// </summary>
		public string SubSprite         {get; set; }

		public string DisplayDescription { get; protected set; }

		/// <summary>
		/// A list of boosts that apply to this constant.
		/// </summary>
		public List<Boost> Boosts = new List<Boost>();

		/// <summary>
		/// Returns the current value of the constant, factoring in boosts.
		/// 
		/// the scopes of each boost are checked and only those that match the params are applied.
		/// </summary>
		/// <param name="scopeCategory">Scope category.</param>
		/// <param name="scopeIdentifier">Scope identifier.</param>
		/// <param name="applyFinite">If set to <c>true</c>, finite boosts (duration greater than zero) will be included.</param>
		public double GetCurrentValue(string scopeCategory = null, string scopeIdentifier = null, bool applyFinite = true)
		{
			double value = DefaultValue;
			for (int i = 0; i < Boosts.Count; i++) {
				var boost = Boosts [i];
				// A boost with an empty scope applies to every query. Otherwise the scope must
				// match exactly.
				if (string.IsNullOrEmpty (boost.ScopeCategory) || boost.ScopeCategory == scopeCategory) {
					if (string.IsNullOrEmpty (boost.ScopeIdentifier) || boost.ScopeIdentifier == scopeIdentifier) {
						// Only a negative duration counts as permanent here. A duration of 0 is
						// left out when applyFinite is false, although RemoveBoostPred never
						// expires it.
						bool boostApplies = boost.Duration < 0 || applyFinite;
						if (boostApplies)
						{
							value += boost.EffectiveAmount();
						}
					}
				}
			}

			// Clamping happens after all boosts are summed. Max is checked first.
			if (MaxValue != null && value > MaxValue) {
				return (double)MaxValue;
			}

			if (MinValue != null && value < MinValue) {
				return (double)MinValue;
			}

			return value;
		}

		/// <summary>
		/// Increments the time endlapsed on any finite boosts (with a duration more than zero), and removes the boost if it has expired.
		/// </summary>
		/// <param name="elapsed">Elapsed.</param>
		public void UpdateFiniteBoosts(float elapsed) {
			for (int i = 0; i < Boosts.Count; i++) {
				var boost = Boosts [i];
				// Boosts with duration 0 or less never age.
				if (boost.Duration > 0) {
					boost.TimeElapsed += elapsed;
				}
			}
			Boosts.RemoveAll (RemoveBoostPred);
		}

		/// <summary>
		/// Predicate used to check if boosts have run out of time.
		/// </summary>
		/// <returns><c>true</c>, if the boost is finite and has run out of time <c>false</c> otherwise.</returns>
		/// <param name="boost">Boost.</param>
		bool RemoveBoostPred(Boost boost)
		{
			if (boost.Duration <= 0) {
				// Infinite boost.
				return false;
			}
			return boost.TimeElapsed >= boost.Duration;
		}

		public void ClearBoosts(bool includePersistent)
		{
			if (includePersistent) {
				// This replaces the list. Anyone holding the old list still sees its boosts.
				Boosts = new List<Boost> ();
			} else {
				Boosts.RemoveAll (ClearBoostPred);
			}
		}

		bool ClearBoostPred(Boost boost)
		{
			// A boost is cleared only if it is flagged to clear on prestige.
			return boost.ClearOnPrestige;
		}

		public string GetNameTerm()
		{
			return "Config/Constants/Name/" + Identifier;
		}
	}
}
