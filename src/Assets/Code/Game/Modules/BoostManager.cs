/*
 * Holds the table of named constants loaded from the "constants" CSV and the boosts attached to
 * each, and computes boosted values through them. Awake loads the table; Update advances
 * finite-duration boosts in ticks of about one second, counting only time when combat is not
 * paused and no guide dialog is shown. RunBoost sends zero-duration boosts straight to the
 * inventory and attaches timed boosts to their constant, creating an unknown constant on demand.
 * The constants list is rebuilt from the name dictionary whenever one is added, so per-tick
 * updates and clears reach it. GetBoostDescription fills a localized template with the boost's
 * amount, constant name and scope.
 */
using IdleEngine.Helpers;
using IdleEngine.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace IdleEngine.Modules
{
    public class BoostManager : Singleton<BoostManager>
    {
        private const float TickInterval = 1f;

        /// <summary>
        /// A snapshot of constantsByName's values, iterated by the per-tick and clear loops; it is
        /// rebuilt after each insertion.
        /// </summary>
        private List<Constant> constants;
        /// <summary>
        /// Unpaused time accumulated since the last tick.
        /// </summary>
        private float elapsed;
        private Dictionary<string, Constant> constantsByName = new Dictionary<string, Constant>();

        /// <summary>
        /// Created empty in Awake; only the dictionary itself is set up here.
        /// </summary>
        public Dictionary<string, Func<double>> InstantBoostMultiplierProviders { get; protected set; }

        #region MonoBehaviours
        protected override void Awake()
        {
            base.Awake();

            InstantBoostMultiplierProviders = new Dictionary<string, Func<double>>();

            LoadConstants();
        }
        private void Update()
        {

            if (GuideManager.instance.GetActiveCharacterDialog() != null)
            {
                return;
            }

            if (!CombatManager.instance.CombatPaused)
            {
                // The frame that completes a tick adds its own delta to the next interval instead:
                // with 0.3s frames the sums are 0.3, 0.6, 0.9, 1.2, then 1.2 is passed and elapsed
                // restarts at 0.3, so no frame time is lost.
                if (elapsed >= TickInterval)
                {
                    UpdateFiniteBoosts(elapsed);
                    elapsed = Time.deltaTime;
                }
                else
                {
                    elapsed += Time.deltaTime;
                }
            }
        }
        #endregion

        #region Implementation
        private void LoadConstants()
        {
            // Each CSV row becomes a Constant; a missing column throws KeyNotFoundException and a
            // non-numeric value throws FormatException, both under the invariant culture.
            CSVLoader.ReadCSVFromFile("constants", delegate (Dictionary<string, string> lineDict)
            {
                Constant newConstant = new Constant(lineDict["identifier"], lineDict["description"], double.Parse(lineDict["default_value"], CultureInfo.InvariantCulture), lineDict["display_description"]);
                // Blank optional columns leave the Constant's defaults in place.
                if (!String.IsNullOrEmpty(lineDict["min_value"]))
                {
                    newConstant.MinValue = double.Parse(lineDict["min_value"], CultureInfo.InvariantCulture);
                }
                if (!String.IsNullOrEmpty(lineDict["max_value"]))
                {
                    newConstant.MaxValue = double.Parse(lineDict["max_value"], CultureInfo.InvariantCulture);
                }
                if (!String.IsNullOrEmpty(lineDict["sprite"]))
                {
                    newConstant.Sprite = lineDict["sprite"];
                }
                if (!String.IsNullOrEmpty(lineDict["sub_sprite"]))
                {
                    newConstant.SubSprite = lineDict["sub_sprite"];
                }

                // A later row with the same identifier replaces the earlier one.
                constantsByName[newConstant.Identifier] =  newConstant;
            });
            constants = new List<Constant>(constantsByName.Values);
        }

        public double GetConstantValue(string constantId, double backup = 0, string category = null, string identifier = null, bool applyFinite = true)
        {
            var constant = GetConstant(constantId);
            // The backup is used only when the constant is unknown; a known constant always gives
            // its own current value.
            return constant != null ? constant.GetCurrentValue(category, identifier, applyFinite) : backup;
        }

        public Constant GetConstant(string constant)
        {
            Constant ret;
            // TryGetValue leaves ret null when the name is not present.
            constantsByName.TryGetValue(constant, out ret);
            return ret;
        }

        /// <returns>If this Boost already exists, returns that boost. If not, returns null.</returns>
        public Boost GetRunningBoost(string category, string identifier, string constantId)
        {
            // If this is not a finite boost, bail out.
            if (identifier == null || category == null)
            {
                return null;
            }

            Constant constant = GetConstant(constantId);

            // If the constant is not tracked, bail out.
            if (constant == null)
            {
                return null;
            }

            // Attempt to locate this finite boost.
            for (int i = 0; i < constant.Boosts.Count; i++)
            {
                Boost runningBoost = constant.Boosts[i];

                // The first boost matching both identifier and category is returned.
                if (runningBoost.Identifier == identifier && runningBoost.Category == category)
                {
                    return runningBoost;
                }
            }

            // Boost was not found.
            return null;
        }

        /// <summary>
        /// Adds the boost to tracking, and re-assigns it if it exists.
        /// If this is an instant boost, handle the boost.
        /// </summary>
        public void RunBoost(Boost boost, bool currencyGrantIsPending = true)
        {
            // Handle instant boosts.
            if (boost.Duration == 0)
            {
                // Zero-duration boosts are not tracked; the constant's id is used as the inventory
                // item and is changed by the effective amount.
                double amount = boost.EffectiveAmount();
                InventoryManager.instance.ChangeInventory(boost.Constant, amount, currencyGrantIsPending);
            }
            else
            { // Handle finite-duration boosts.
            
            // Attempt to locate this finite boost.
            Boost runningBoost = GetRunningBoost(boost.Category, boost.Identifier, boost.Constant);

                // Re-assign this boost.
                if (runningBoost != null)
                {
                    // The existing boost keeps its place and receives the new amount; the passed
                    // boost object itself is not stored.
                    runningBoost.UpdateAmount(boost.EffectiveAmount());
                }
                else
                {
                    Constant constant = GetConstant(boost.Constant);
                    if (constant == null)
                    {
                        // A constant created here has no description and a default of 0;
                        // rebuilding the list lets ticks and clears reach its boosts.
                        constant = new Constant(boost.Constant, null, 0, null);
                        constantsByName[constant.Identifier] = constant;
                        constants = new List<Constant>(constantsByName.Values);
                    }
                    // Attach this boost to the constant.
                    constant.Boosts.Add(boost);
                }
            }
        }

        /// <summary>
        /// Removes the boost.
        /// </summary>
        public void CancelBoost(Boost boost)
        {
            Constant constant = GetConstant(boost.Constant);

            // Bail if we are not tracking this boost..
            if (constant == null)
            {
                return;
            }
            // Attempt to locate this finite boost.
            Boost matchBoost = null;
            for (int i = 0; i < constant.Boosts.Count; i++)
            {
                Boost runningBoost = constant.Boosts[i];

                // Matches the same object, or one with equal non-null identifier and category; the
                // last match in the list wins and only that one is removed.
                if (runningBoost == boost || (boost.Identifier != null && runningBoost.Identifier == boost.Identifier && boost.Category != null && runningBoost.Category == boost.Category))
                {
                    matchBoost = runningBoost;
                }
            }

            if (matchBoost != null)
            {
                constant.Boosts.Remove(matchBoost);
            }
        }

        public void UpdateFiniteBoosts(float elapsed)
        {
            for (int i = 0; i < constants.Count; i++)
            {
                Constant c = constants[i];
                c.UpdateFiniteBoosts(elapsed);
            }

            elapsed = 0;
        }

        public void ClearBoosts(bool includePersistentBoosts)
        {
            for (int i = 0; i < constants.Count; i++)
            {
                Constant c = constants[i];
                c.ClearBoosts(includePersistentBoosts);
            }
        }

        public string DebugDescription()
        {
            // Left-aligned fixed-width columns separated by tabs, one header row followed by one
            // row per attached boost.
            string format = "{0,-25}\t{1,-30}\t{2,-30}\t{3,-5}\t{4,-5}\t{5,-10}\t{6,-10}\t{7,-10}";

            StringBuilder build = new StringBuilder();

            build.AppendLine(string.Format(format,
                "Category",
                "Identifier",
                "Constant",
                "Amt",
                "Elapsed",
                "Total",
                "S.Cat",
                "S.Id"));


            for (int i = 0; i < constants.Count; i++)
            {
                Constant c = constants[i];

                for (int j = 0; j < c.Boosts.Count; j++)
                {
                    Boost b = c.Boosts[j];
                    build.AppendLine(string.Format(format,
                        b.Category,
                        b.Identifier,
                        b.Constant,
                        b.Amount,
                        b.Duration > 0 ? b.TimeElapsed.ToString() : string.Empty,
                        b.Duration > 0 ? b.Duration.ToString() : string.Empty,
                        b.ScopeCategory,
                        b.ScopeIdentifier));
                }
            }

            return build.ToString();
        }

        public string GetBoostDescription(Boost boost, string trans = null)
        {
            // Without a given template, the constant's DisplayDescription selects one, falling
            // back to the unscoped template.
            if (String.IsNullOrEmpty(trans))
            {
                string descriptionTemplateTerm = "Config/Perks/DescriptionTemplates/Unscoped";
                Constant constant = Singleton<BoostManager>.instance.GetConstant(boost.Constant);
                if (constant != null && !String.IsNullOrEmpty(constant.DisplayDescription))
                {
                    descriptionTemplateTerm = "Config/Perks/DescriptionTemplates/" + constant.DisplayDescription;
                }

                trans = I2.Loc.LocalizationManager.GetTermTranslation(descriptionTemplateTerm);
            }
            // The custom format shows the fraction as a percentage: 0.25 becomes "+25%" and -0.1
            // becomes "10%", since the negative section has no sign.
            trans = trans.Replace("{[AMOUNT]}", boost.Amount.ToString("+#%;#%", StringFormatter.GetCultureInfo()));
            // An unscoped teammate_damage boost is named with the "teammate_damage_all" term
            // instead of its own.
            if (boost.Constant == "teammate_damage" && String.IsNullOrEmpty(boost.ScopeIdentifier))
            {
                trans = trans.Replace("{[CONSTANT]}", I2.Loc.LocalizationManager.GetTermTranslation("Config/Constants/Name/" + "teammate_damage_all"));
            }
            else
            {
                trans = trans.Replace("{[CONSTANT]}", I2.Loc.LocalizationManager.GetTermTranslation("Config/Constants/Name/" + boost.Constant));
            }

            // A scope identifier takes precedence over a scope category; a teammate's own name
            // term is preferred, else a generic scope term is looked up, and with neither scope
            // the "all" term is used.
            if (!String.IsNullOrEmpty(boost.ScopeIdentifier))
            {
                Teammate tm = TeammateManager.instance.TeammateForIdentifier(boost.ScopeIdentifier);

                if (tm != null)
                {
                    trans = trans.Replace("{[SCOPE]}", I2.Loc.LocalizationManager.GetTermTranslation(tm.GetNameTerm()));
                }
                else
                {
                    trans = trans.Replace("{[SCOPE]}", I2.Loc.LocalizationManager.GetTermTranslation("Config/Perks/ScopeId/" + boost.ScopeIdentifier));
                }
            }
            else if (!String.IsNullOrEmpty(boost.ScopeCategory))
            {
                CombatantType cType = ConfigManager.instance.GetCombatentTypeById(boost.ScopeCategory);

                if (cType != null)
                {
                    trans = trans.Replace("{[SCOPE]}", I2.Loc.LocalizationManager.GetTermTranslation(cType.GetNameTerm()));
                }
                else
                {
                    trans = trans.Replace("{[SCOPE]}", I2.Loc.LocalizationManager.GetTermTranslation("Config/Perks/ScopeCat/" + boost.ScopeCategory));
                }
            }
            else
            {
                trans = trans.Replace("{[SCOPE]}", I2.Loc.LocalizationManager.GetTermTranslation("Config/Perks/Scope/All"));
            }

            return trans;
        }
        #endregion
    }
}
