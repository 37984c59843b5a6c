/*
 * Holds one combatant type read from a JSON-style dictionary: base stats, a display color, raw
 * player and teammate effect data, and damage multipliers against other types. The effect getters
 * copy the stored effect data, replace "*" placeholders with computed values, and pass the copy to
 * Boost.FromJsonDict. Player values combine base stats with BoostManager constants scoped to this
 * type's identifier, while teammate values come from the given Teammate. Attacks,
 * StrongAgainstMatchups and MatchupValue all read one matchups table keyed by target type
 * identifier, and the localization terms are built from Identifier.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using IdleEngine.Modules;

namespace IdleEngine.Models
{
    public class CombatantType
    {
		public CombatantType(IDictionary<string, object> jsonDict)
		{
			// These keys are indexed directly, so a missing key throws KeyNotFoundException. Using
			// "as string" gives null for a value that is not a string.
			Identifier = jsonDict["identifier"] as string;
			Name = jsonDict["name"] as string;
            SpecialTickerString = jsonDict["special_power_ticker_text"] as string;
			DamageBase = Convert.ToDouble(jsonDict["damage_base"]);
			StrengthBase = Convert.ToDouble (jsonDict ["strength_base"]);
			DurationBase = (double)Convert.ToDouble (jsonDict ["duration_base"]);
			CooldownBase = (double)Convert.ToDouble (jsonDict ["cooldown_base"]);
			SpecialPowerFunctionScore = (double)Convert.ToDouble (jsonDict ["special_power_function_score"]);
			playerEffect = jsonDict ["player_effect"] as IDictionary<string, object>;
			teammateEffect = jsonDict ["teammate_effect"] as IDictionary<string, object>;

			var matchupsJson = jsonDict ["matchups"] as IDictionary<string, object>;
			// Each matchup value is converted to double, and a type absent from the JSON gets no
			// entry.
			var typeNames = new List<string>(matchupsJson.Keys);
			for (int i = 0; i < typeNames.Count; i++) {
				var type = typeNames [i];
				matchups [type] = Convert.ToDouble (matchupsJson [type]);
			}

			var colorJson = jsonDict ["color"] as IDictionary<string, object>;
			// Alpha is fixed at 255. Each channel must fit in 0–255, or Convert.ToByte throws
			// OverflowException.
			Color = new Color32(Convert.ToByte(colorJson["r"]), Convert.ToByte(colorJson["g"]), Convert.ToByte(colorJson["b"]), 255);
		}

		public string Identifier         {get; protected set;}
		public string Name               {get; protected set;}
        public string SpecialTickerString       { get; protected set; }
		public Color Color               {get; protected set;}
		public double DamageBase         {get; protected set;}
		public double StrengthBase       {get; protected set;}
		public double DurationBase       {get; protected set;}
		public double CooldownBase       {get; protected set;}
		// The value by which the score of the teammate should be multiplied when the score is determined by the special power.
		public double SpecialPowerFunctionScore       {get; protected set;}

		IDictionary<string, object> playerEffect;
		IDictionary<string, object> teammateEffect;
		Dictionary<string, double> matchups = new Dictionary<string, double>();

		public string CustomPlayerEffect()
		{
			// Returns null when there is no "custom" key or its value is not a string.
			var customEffect = (object)null;
			playerEffect.TryGetValue ("custom", out customEffect);
			return customEffect as string;
		}
		public string CustomTeammateEffect()
		{
			var customEffect = (object)null;
			teammateEffect.TryGetValue ("custom", out customEffect);
			return customEffect as string;
		}

		public Boost GetPlayerEffectBoost(bool applyBoosts = true, bool applyFinite = true)
		{
			// The copy keeps placeholder replacement from changing the stored playerEffect, so "*"
			// stays in place for later calls.
			var effectData = new Dictionary<string, object>(playerEffect);
			if (playerEffect.TryGetValue ("amount", out object amountValue) && amountValue.Equals ("*")) {
				effectData ["amount"] = PlayerSpecialStrength(applyBoosts, applyFinite);
			}
			if (playerEffect.TryGetValue ("duration", out object durationValue) && durationValue.Equals ("*")) {
				effectData ["duration"] = PlayerSpecialDuration(applyBoosts, applyFinite);
			}
			return Boost.FromJsonDict (effectData);
		}

		public double PlayerSpecialStrength(bool applyBoosts = true, bool applyFinite = true)
		{
			// Strength is additive, base plus constant: StrengthBase 0.2 with a constant of 0.1
			// gives 0.3, and with applyBoosts false the result is 0.2.
			return StrengthBase + (!applyBoosts ? 0 : GetPlayerConstant ("player_special_strength", applyFinite, 0));
		}
		public double PlayerSpecialDuration(bool applyBoosts = true, bool applyFinite = true)
		{
			// Duration, damage and cooldown are multiplicative, base times (1 + constant):
			// DurationBase 10 with a constant of 0.5 gives 15.
			return DurationBase * (!applyBoosts ? 1 : GetPlayerConstant ("player_special_duration", applyFinite));
		}
		public double PlayerSpecialDamageModifier(bool applyBoosts = true, bool applyFinite = true)
		{
			return DamageBase * (!applyBoosts ? 1 : GetPlayerConstant ("player_special_damage", applyFinite));
		}
		public double PlayerSpecialCooldown(bool applyBoosts = true, bool applyFinite = true)
		{
			return CooldownBase * (!applyBoosts ? 1 : GetPlayerConstant ("player_special_cooldown", applyFinite));
		}
		double GetPlayerConstant(string constant, bool applyFinite = true, double baseValue = 1)
		{
			// The BoostManager value is looked up for category "player" and this type's
			// Identifier, then added to baseValue.
			return baseValue + BoostManager.instance.GetConstantValue (constant, 0, Identifier, "player", applyFinite);
		}

		public Boost GetTeammateEffectBoost(Teammate teammate, bool applyBoosts = true, bool applyFinite = true)
		{
			var effectData = new Dictionary<string, object>(teammateEffect);
			if (teammateEffect.TryGetValue ("amount", out object amountValue) && amountValue.Equals ("*")) {
				effectData ["amount"] = teammate.SpecialStrength(applyBoosts, applyFinite);
			}
			if (teammateEffect.TryGetValue ("duration", out object durationValue) && durationValue.Equals ("*")) {
				effectData ["duration"] = teammate.SpecialDuration(applyBoosts, applyFinite);
			}
			// A "*" scope is replaced by the teammate's identifier, which ties the boost to that
			// teammate.
			if (teammateEffect.TryGetValue ("scope_identifier", out object scopeIdValue) && scopeIdValue.Equals ("*")) {
				effectData ["scope_identifier"] = teammate.Identifier;
			}

			return Boost.FromJsonDict (effectData);
		}

		/// <summary>
		/// A target with no matchup entry takes the damage unchanged. A multiplier of 1.5 on 100
		/// gives 150, and no entry gives 100.
		/// </summary>
		public double Attacks(CombatantType target, double baseDamage)
		{
			double multiplier;
			if (matchups.TryGetValue (target.Identifier, out multiplier)) {
				return multiplier * baseDamage;
			} else {
				return baseDamage;
			}
		}

		public string GetNameTerm()
		{
			return "General/CombatantTypes/Name/" + Identifier;
		}
		public string GetShortDescriptionTerm()
		{
			return "General/CombatantTypes/ShortDesc/" + Identifier;
		}
		public string GetDescriptionTerm()
		{
			return "General/CombatantTypes/Description/" + Identifier;
		}
		public string Description(IAlliedCombatant combatant, string trans = null)
		{
			if (trans == null)
			{
				// The translation is fetched only when the caller did not pass one in.
				trans = I2.Loc.LocalizationManager.GetTermTranslation(GetDescriptionTerm());
			}
			// Strength is formatted as a percent with no decimals, so 0.25 shows as 25 percent in
			// the formatter's culture. Duration goes through FormatValueString.
			return trans.Replace("{[STRENGTH]}", combatant.SpecialStrength(applyFinite: true).ToString("P0", Helpers.StringFormatter.GetCultureInfo())).Replace("{[DURATION]}", Helpers.StringFormatter.FormatValueString(combatant.SpecialDuration(applyFinite: true)));
		}

		public List<CombatantType> StrongAgainstMatchups()
		{
			List<CombatantType> list = new List<CombatantType>();
			var typeNames = new List<string> (matchups.Keys);
			for (int i = 0; i < typeNames.Count; i++) {
				var type = typeNames [i];
				// Only multipliers strictly above 1 count as strong, so 1 is neutral.
				if (matchups [type] > 1) {
					list.Add (ConfigManager.instance.GetCombatentTypeById (type));
				}
			}
			return list;
		}

		public double MatchupValue(CombatantType matchupType)
		{
			// Unlike Attacks, a missing entry here yields 0, not 1.
			double multiplier = 0;
			matchups.TryGetValue (matchupType.Identifier, out multiplier);
			return multiplier;
		}
    }
}
