/*
 * Builds a rich-text stats sheet for the assigned combatant each time the dialog is enabled, then
 * scrolls it to the top. Sections for basic stats, signature move, passive skills and perks are
 * appended to one StringBuilder. Each line comes from a localized format whose placeholder tokens
 * are filled in and then turned into color tags by Colorize. Every stat is read twice, once with
 * default arguments and once with (false, false), and the gap between the two is shown as the
 * boost. A Teammate is put into a speculative state before any reading and restored after its
 * perks are printed.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using IdleEngine.Models;
using IdleEngine.Helpers;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;

public class DetailedStatsDialog : MonoBehaviour 
{
    #region Exposed To Inspector

    [SerializeField]
    Text statsText;

    #endregion

    #region Properties

    /// <summary>
    /// This must be set before the object is enabled, because OnEnable reads it immediately.
    /// </summary>
    public IAlliedCombatant Combatant { get; set; }

    #endregion

    #region Member Variables

    /// <summary>
    /// The builder is rebuilt on every enable, so text from an earlier combatant does not carry
    /// over.
    /// </summary>
    private StringBuilder sb;

    #endregion

    #region Constants

    /// <summary>
    /// These are placeholder tokens expected inside the localized format strings; PrintStat and
    /// PrintSkills replace them.
    /// </summary>
    private const string StatName = "{[STAT_NAME]}";
    private const string StatValue = "{[STAT_VALUE]}";
    private const string BoostedStatValue = "{[BOOSTED_STAT_VALUE]}";
    private const string Newline = "{[BR]}";

    /// <summary>
    /// These are localization term keys resolved through LocalizationManager.
    /// </summary>
    private const string BasicStatsHeader = "Dialogs/DetailedStats/Headers/BasicStats";
    private const string BasicStatsFormat = "Dialogs/DetailedStats/Formats/BasicStats";

    private const string Power = "Dialogs/DetailedStats/Stats/Power";
    private const string Damage = "Dialogs/DetailedStats/Stats/Damage";
    private const string AttackSpeed = "Dialogs/DetailedStats/Stats/Cooldown";
    private const string CritChance = "Dialogs/DetailedStats/Stats/CritChance";
    private const string CritDamage = "Dialogs/DetailedStats/Stats/CritDamage";
    private const string Health = "Dialogs/DetailedStats/Stats/Health";

    private const string SigMoveHeader = "Dialogs/DetailedStats/Headers/SigMove";
    private const string SigMoveFormat = "Dialogs/DetailedStats/Formats/SigMove";
    private const string DamageMultiplier = "Dialogs/DetailedStats/Stats/DamageMultiplier";
    private const string SigMoveStrength = "Dialogs/DetailedStats/Stats/SignatureStrength";
    private const string SigMoveDuration = "Dialogs/DetailedStats/Stats/SignatureDuration";
    private const string SigMoveCooldown = "Dialogs/DetailedStats/Stats/SignatureCooldown";

    private const string PerksHeader = "Dialogs/DetailedStats/Headers/Perks/";
    private const string PerksFormat = "Dialogs/DetailedStats/Formats/Perks";

    private const string Name = "{[NAME]}";
    private const string Description = "{[DESCRIPTION]}";

    private const string PassiveHeader = "Dialogs/DetailedStats/Headers/PassiveSkills";
    private const string PassiveFormat = "Dialogs/DetailedStats/Formats/PassiveSkills";
    private const string Level = "{[LEVEL]}";

    private const string EventBoostStatDisplay = "Dialogs/DetailedStats/Stats/EventBoostStatDisplay";

    #endregion

    #region Lifecycle Methods

    void OnEnable()
    {
        List<Teammate> mutatedAllies = null;
        // The grade is captured before ApplySpeculative so that UnApplySpeculative can restore it
        // later.
        int originalGrade = Combatant.Grade;

        if (Combatant is Teammate)
        {
            // Applies a level of at least 1 and a grade of at least MinimumGrade while keeping the
            // fragments. The returned allies are handed back to UnApplySpeculative at the end of
            // the Teammate branch, so every stat below is read in this applied state.
            mutatedAllies = Combatant.ApplySpeculative(Mathf.Max(1, Combatant.Level), Mathf.Max(Combatant.MinimumGrade, originalGrade), Combatant.Fragments);
        }

        sb = new StringBuilder();
        
        // Basic Stats
        sb.AppendLine(LocalizationManager.GetTermTranslation(BasicStatsHeader));

        string basicStatsFormat = LocalizationManager.GetTermTranslation(BasicStatsFormat);

        double eventBoost = Combatant.GetCurrentLiveEventCharacterBoost();
        // The event line appears only when the live event boost is above 1.
        if (eventBoost > 1)
        {
            string eventStatDisplay = LocalizationManager.GetTermTranslation(EventBoostStatDisplay).Replace(StatValue, eventBoost.ToString());
            sb.AppendLine(Colorize(eventStatDisplay));
        }

        // Each call passes the boosted value and the value with both flags false. Crit chance and
        // crit damage pass formatValue false, so they render as percentages.
        PrintStat(basicStatsFormat, Power, Combatant.CalculatePower(Combatant.Level, Combatant.Grade, Combatant.Fragments), Combatant.CalculatePower(Combatant.Level, Combatant.Grade, Combatant.Fragments, false, false));
        PrintStat(basicStatsFormat, Damage, Combatant.Damage(), Combatant.Damage(false, false));
        PrintStat(basicStatsFormat, AttackSpeed, Combatant.Cooldown(), Combatant.Cooldown(false, false));
        PrintStat(basicStatsFormat, CritChance, Combatant.CritChance(), Combatant.CritChance(false, false), false);
        PrintStat(basicStatsFormat, CritDamage, Combatant.CritDamage(), Combatant.CritDamage(false, false), false);
        
        // Health is listed only for teammates.
        if (Combatant is Teammate)
        {
            PrintStat(basicStatsFormat, Health, Combatant.TotalHealth(), Combatant.TotalHealth(false, false));
        }
        
        // Sig Move
        sb.AppendLine();
        sb.AppendLine(LocalizationManager.GetTermTranslation(SigMoveHeader));

        string sigMoveFormat = LocalizationManager.GetTermTranslation(SigMoveFormat);
        // The damage multiplier is also a ratio, so it is printed as a percentage.
        PrintStat(sigMoveFormat, DamageMultiplier, Combatant.SpecialDamageModifier(), Combatant.SpecialDamageModifier(false, false), false);
        PrintStat(sigMoveFormat, SigMoveStrength, Combatant.SpecialStrength(), Combatant.SpecialStrength(false, false));
        PrintStat(sigMoveFormat, SigMoveDuration, Combatant.SpecialDuration(), Combatant.SpecialDuration(false, false));
        PrintStat(sigMoveFormat, SigMoveCooldown, Combatant.SpecialCooldown(), Combatant.SpecialCooldown(false, false));

        // Passive skills go between the signature move and the perks.
        PrintSkills();

        // Player is checked first; a combatant that is neither a Player nor a Teammate gets no
        // perks listed.
        if (Combatant is Player)
        {
            PrintPerks(Perk.PerkCategory.Player);
            PrintPerks(Perk.PerkCategory.CombatantType, Combatant.GetCombatantType().Identifier);
            PrintPerks(Perk.PerkCategory.AllTeammates);
        }
        else if (Combatant is Teammate)
        {
            PrintPerks(Perk.PerkCategory.CombatantType, Combatant.GetCombatantType().Identifier);
            // Lists this teammate's own perks. The following call lists the unscoped teammate
            // perks under the GlobalPerks header, excluding this teammate's category id so that
            // nothing prints twice.
            PrintPerks(Perk.PerkCategory.Teammate, Combatant.Identifier);

            // show only global perks
            PrintPerks(Perk.PerkCategory.Teammate, null, true, Combatant.Identifier, "GlobalPerks");

            // after we are done with this, make sure we unapply this
            Combatant.UnApplySpeculative(mutatedAllies, Combatant.Level, originalGrade, Combatant.Fragments);
        }

        statsText.text = (sb.ToString());
        // A normalized position of 1 is the top of the scroll view, so the sheet opens at its
        // first line.
        this.GetComponentInChildren<ScrollRect>().verticalNormalizedPosition = 1f;
    }

    /// <summary>
    /// Formats one stat line. With formatValue true, boosted 1500 and unboosted 1200 give a
    /// difference of 300, which is at least 1 and goes through FormatValueString; a difference
    /// between 0 and 1 falls to the "N" format instead. With formatValue false, boosted 0.25 and
    /// unboosted 0.2 render as a whole-number percentage, 25, with a difference of +5. A zero
    /// difference leaves the boosted placeholder empty.
    /// </summary>
    void PrintStat(string format, string statTerm, double boosted, double unboosted, bool formatValue = true)
    {
        double difference = boosted - unboosted;

        string boostedValue = formatValue ? StringFormatter.FormatValueString(boosted) : boosted.ToString("P0", StringFormatter.GetCultureInfo());
        string boostedDifferenceValue = string.Empty;

        if (formatValue && difference >= 1)
        {
            boostedDifferenceValue = string.Format("+{0}", StringFormatter.FormatValueString(difference));
        }
        else if (difference > 0)
        {
            boostedDifferenceValue = string.Format("+{0}", difference.ToString(formatValue ? "N" : "P0", StringFormatter.GetCultureInfo()));
        }
        else if (difference < 0)
        {
            // A negative gap is negated and given an explicit minus sign.
            boostedDifferenceValue = string.Format("-{0}", (-1 * difference).ToString(formatValue ? "N" : "P0", StringFormatter.GetCultureInfo()));
        }

        // Color tokens in the format are left in place here until Colorize turns them into
        // rich-text tags.
        string output = format.Replace(StatName, LocalizationManager.GetTermTranslation(statTerm))
                              .Replace(StatValue, boostedValue)
                              .Replace(BoostedStatValue, boostedDifferenceValue);

        sb.AppendLine(Colorize(output));
    }

    /// <summary>
    /// Replaces every color token from ColorReplacements with its Unity rich-text tag. The keys do
    /// not contain one another, so the iteration order does not change the result.
    /// </summary>
    string Colorize(string s)
    {
        // Do our replacements
        foreach (var kvp in ColorReplacements)
        {
            s = s.Replace(kvp.Key, kvp.Value);
        }

        return s;
    }

    /// <summary>
    /// Appends the unlocked perks of one category, optionally narrowed by catId. When
    /// onlyGlobalScope is set, perks with a scope identifier are skipped, and perks whose
    /// CategoryId equals categoryIdExclude are always skipped. The header is written once, just
    /// before the first perk that passes, so a category with no qualifying perks adds nothing.
    /// </summary>
    void PrintPerks(Perk.PerkCategory cat, string catId = null, bool onlyGlobalScope = false, string categoryIdExclude = null, string headerOverride = null)
    {
        bool printHeader = true;

        List<Perk> perks = PerkManager.instance.GetPerksByCategory(cat,catId);
        
        for (int i = 0; i < perks.Count; ++i)
        {
            Perk perk = perks[i];

            if (perk.IsUnlocked())
            {
                if (onlyGlobalScope && !string.IsNullOrEmpty(perk.GetCurrentBoost().ScopeIdentifier))
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(categoryIdExclude) && perk.CategoryId == categoryIdExclude)
                {
                    continue;
                }

                if (printHeader)
                {
                    string header = LocalizationManager.GetTermTranslation("Config/Perks/Categories/" + cat.ToString());

                    // headerOverride swaps the term, but the TYPE or TEAMMATE token in it is still
                    // filled in afterwards.
                    if (!string.IsNullOrEmpty(headerOverride))
                    {
                        header = LocalizationManager.GetTermTranslation("Config/Perks/Categories/" + headerOverride);
                    }

                    if (cat == Perk.PerkCategory.CombatantType)
                    {
                        // This requires catId to name a combatant type that ConfigManager knows.
                        header = header.Replace("{[TYPE]}", LocalizationManager.GetTermTranslation(ConfigManager.instance.GetCombatentTypeById(catId).GetNameTerm()));
                    }
                    else if (cat == Perk.PerkCategory.Teammate)
                    {
                        // The Teammate header always names the dialog's own combatant, even in the
                        // GlobalPerks listing.
                        header = header.Replace("{[TEAMMATE]}", LocalizationManager.GetTermTranslation(Combatant.GetNameTerm()));
                    }
                    
                    sb.AppendLine();
                    sb.AppendLine(header.ToUpper());

                    printHeader = false;
                }
                
                sb.AppendLine(Colorize("{[UNLOCKED_SKILL_COLOR]}" + perk.Description() + "{[END_COLOR]}"));
            }
        }
    }
    
    /// <summary>
    /// Lists every passive skill for the combatant together with its required level, wrapping owned
    /// skills in the unlocked color. The header is written only when at least one skill exists.
    /// </summary>
    void PrintSkills()
    {
        bool printHeader = true;

        IList<PassiveSkill> skills = PassiveSkillManager.instance.GetAllSkillsForTeammate(Combatant);

        for (int i = 0; i < skills.Count; ++i)
        {
            PassiveSkill skill = skills[i];

            if (printHeader)
            {
                sb.AppendLine();
                sb.AppendLine(LocalizationManager.GetTermTranslation(PassiveHeader));

                printHeader = false;
            }

            string output = LocalizationManager.GetTermTranslation(PassiveFormat);
            string desc;
            if (skill.Owned)
            {
                desc = string.Format("{0}{1}{2}", "{[UNLOCKED_SKILL_COLOR]}", skill.Description(), "{[END_COLOR]}");
            }
            else
            {
                desc = skill.Description();
            }
            
            output = output.Replace(Level, skill.LevelRequired.ToString(StringFormatter.GetCultureInfo()))
                           .Replace(Description, desc);

            sb.AppendLine(Colorize(output));
        }
    }

    #endregion

    #region Constant Dictionaries

    /// <summary>
    /// Maps tokens to Unity rich-text color tags; END_COLOR closes whichever color was opened.
    /// </summary>
    private static readonly Dictionary<string, string> ColorReplacements = new Dictionary<string, string>
    {
        { "{[STAT_NAME_COLOR]}", "<color=#4786D0FF>" },
        { "{[BOOSTED_STAT_COLOR]}", "<color=#77D300FF>" },
        { "{[UNLOCKED_SKILL_COLOR]}", "<color=#77D300FF>" },
        { "{[END_COLOR]}", "</color>" }
    };
    #endregion
}
