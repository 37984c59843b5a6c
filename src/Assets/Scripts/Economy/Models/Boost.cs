/*
 * Holds a modifier with an amount, a constant name, a duration, an optional scope and the time
 * elapsed so far. It is written to a dictionary with short keys and read back accepting either
 * short or long key names, and can also be built from a CSV row whose columns may share a prefix.
 * EffectiveAmount treats timed and infinite boosts as fixed amounts, while other boosts are scaled
 * by a provider registered in BoostManager under the boost's constant.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IdleEngine.Helpers;
using IdleEngine.Modules;

namespace IdleEngine.Models
{
    public class Boost
    {
        /// <summary>
        /// Sentinel duration: TimeRemaining reports int.MaxValue for it and EffectiveAmount treats
        /// it like a timed boost.
        /// </summary>
        public const double InfiniteDuration = -1;

        public string Category { get; set; }
        public string Identifier { get; set; }
        public double Amount { get; set; }
        public string Constant { get; set; }
        public double Duration { get; set; }
        public string ScopeCategory { get; set; }
        public string ScopeIdentifier { get; set; }
        public bool DoNotSave { get; set; }
        public bool ClearOnPrestige { get; set; }

        public double TimeElapsed { get; set; }

        public Boost(double amount, string constant, double duration)
        {
            this.Amount = amount;
            this.Constant = constant;
            this.Duration = duration;
            this.TimeElapsed = 0;
        }

        /// <summary>
        /// Copies every setting except TimeElapsed, so the copy starts with zero elapsed time.
        /// </summary>
        public Boost(Boost boost)
        {
            this.Category = boost.Category;
            this.Identifier = boost.Identifier;
            this.Amount = boost.Amount;
            this.Constant = boost.Constant;
            this.Duration = boost.Duration;
            this.ScopeCategory = boost.ScopeCategory;
            this.ScopeIdentifier = boost.ScopeIdentifier;
            this.DoNotSave = boost.DoNotSave;
            this.ClearOnPrestige = boost.ClearOnPrestige;
        }

        public void UpdateAmount(double amount)
        {
            this.Amount = amount;
        }

        public Dictionary<string, object> ToJsonDict()
        {
            // DoNotSave and ClearOnPrestige are not written, so a boost read back through
            // FromJsonDict has both false.
            return new Dictionary<string, object>() {
                { "i", Identifier },
                { "k", Category },
                { "c", Constant },
                { "a", Amount },
                { "d", Duration },
                { "si", ScopeIdentifier },
                { "sk", ScopeCategory },
                { "e", TimeElapsed },
            };
        }

        public static Boost FromJsonDict(IDictionary<string, object> dict)
        {
            var amount = 0d;
            string constant = null;
            var duration = 0d;
            object temp;
            if (dict.TryGetValue("a", out temp) || dict.TryGetValue("amount", out temp))
            {
                amount = Convert.ToDouble(temp);
            }
            if (dict.TryGetValue("c", out temp) || dict.TryGetValue("constant", out temp))
            {
                // A non-string value becomes null instead of throwing.
                constant = temp as string;
            }
            if (dict.TryGetValue("d", out temp) || dict.TryGetValue("duration", out temp))
            {
                duration = Convert.ToDouble(temp);
            }
            var boost = new Boost(amount, constant, duration);
            if (dict.TryGetValue("i", out temp) || dict.TryGetValue("identifier", out temp))
            {
                boost.Identifier = temp as string;
            }
            if (dict.TryGetValue("k", out temp) || dict.TryGetValue("category", out temp))
            {
                boost.Category = temp as string;
            }
            if (dict.TryGetValue("si", out temp) || dict.TryGetValue("scope_identifier", out temp))
            {
                boost.ScopeIdentifier = temp as string;
            }
            if (dict.TryGetValue("sk", out temp) || dict.TryGetValue("scope_category", out temp))
            {
                boost.ScopeCategory = temp as string;
            }
            if (dict.TryGetValue("e", out temp) || dict.TryGetValue("elapsed", out temp))
            {
                boost.TimeElapsed = Convert.ToDouble(temp);
            }
            return boost;
        }

        public static Boost FromCSVDict(Dictionary<string, string> dict, string prefix = "")
        {
            // Amount, constant, duration, identifier and category columns are required, and the
            // indexer throws if one is missing; invariant culture makes "1.5" parse with a dot
            // whatever the device locale.
            var boost = new Boost(Convert.ToDouble(dict[prefix + "amount"], System.Globalization.CultureInfo.InvariantCulture), dict[prefix + "constant"], Convert.ToDouble(dict[prefix + "duration"], System.Globalization.CultureInfo.InvariantCulture));
            boost.Identifier = dict[prefix + "identifier"];
            boost.Category = dict[prefix + "category"];
            // Scope columns are optional; the prefix lets one row hold several boosts, e.g. prefix
            // "boost_" reads "boost_scope_identifier".
            var key = prefix + "scope_identifier";
            if (dict.ContainsKey(key)) {
                boost.ScopeIdentifier = dict[key];
            }
            key = prefix + "scope_category";
            if (dict.ContainsKey(key)) {
                boost.ScopeCategory = dict[key];
            }
            return boost;
        }

        public double EffectiveAmount()
        {
            // A positive duration or the infinite sentinel returns the stored amount; zero or
            // other negative durations fall through to the provider lookup.
            if (Duration > 0 || Duration == Boost.InfiniteDuration)
            {
                return Amount;
            }
            System.Func<double> multiplierProvider;
            if (BoostManager.instance.InstantBoostMultiplierProviders.TryGetValue(Constant, out multiplierProvider))
            {
                // With a provider returning 120.4 and an amount of 2 this gives Math.Round(240.8)
                // = 241.
                return System.Math.Round(multiplierProvider() * Amount);
            }
            // Without a registered provider the raw amount is used.
            return Amount;
        }

        public double TimeRemaining()
        {
            // Duration 60 with 45 elapsed gives 15; the result goes negative once elapsed time
            // passes the duration.
            return Duration == Boost.InfiniteDuration ? int.MaxValue : Duration - TimeElapsed;
        }
    }
}
