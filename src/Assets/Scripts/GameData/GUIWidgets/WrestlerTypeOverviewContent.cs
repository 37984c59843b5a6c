/*
 * Shows a combatant type beside the type it is weaker against and the type it is stronger against,
 * with large icons, the percentage of each matchup, a localized description and a small
 * signature-move icon. SetCombatantType stores all three types and redraws; nothing is drawn until
 * a type has been set.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Modules;
using IdleEngine.Models;
using I2.Loc;

public class WrestlerTypeOverviewContent : MonoBehaviour
{
    private CombatantType combatantType;
    private CombatantType weakerVsType;
    private CombatantType strongerVsType;

    [SerializeField] private Text typeLabel;
    [SerializeField] private Image typeIcon;

    [SerializeField] private Text weakerVsLabel;
    [SerializeField] private Text weakerVsTypeLabel;
    [SerializeField] private Image weakerVsIcon;

    [SerializeField] private Text strongerVsLabel;
    [SerializeField] private Text strongerVsTypeLabel;
    [SerializeField] private Image strongerVsIcon;

    [SerializeField] private Text descriptionLabel;

    [SerializeField] private Image smallTypeIcon;

    public void SetCombatantType(CombatantType type, CombatantType weakness, CombatantType strength)
    {
        combatantType = type;
        weakerVsType = weakness;
        strongerVsType = strength;

        UpdateUI();
    }

    private void UpdateUI()
    {
        if (combatantType == null)
            return;

        // Only combatantType is null-checked; the other two types are dereferenced from here on,
        // so callers must pass both non-null.
        Debug.LogFormat("TYPE SET: {0}, Weakness: {1}, Strenght: {2}", combatantType.Identifier, weakerVsType.Identifier, strongerVsType.Identifier);
        weakerVsTypeLabel.GetComponent<CombatantTypeLabel>().SetCombatantType(weakerVsType);
        strongerVsTypeLabel.GetComponent<CombatantTypeLabel>().SetCombatantType(strongerVsType);
        typeLabel.GetComponent<CombatantTypeLabel>().SetCombatantType(combatantType);

        weakerVsIcon.sprite = SpriteManager.instance.GetSprite("icon-type-" + weakerVsType.Identifier + "-large");
        typeIcon.sprite = SpriteManager.instance.GetSprite("icon-type-" + combatantType.Identifier + "-large");
        strongerVsIcon.sprite =  SpriteManager.instance.GetSprite("icon-type-" + strongerVsType.Identifier + "-large");

        // Both percentages read MatchupValue as a multiplier minus one. The first is the weaker-vs
        // type's matchup against this type, the second this type's matchup against the stronger-vs
        // type. A value of 1.25 shows as 25% in the inventory culture.
        double weakerVsPercent = weakerVsType.MatchupValue(combatantType) - 1;
        weakerVsLabel.GetComponent<LocalizationParamsManager>().SetParameterValue("AMOUNT", weakerVsPercent.ToString("P0", InventoryManager.instance.GetCultureInfo(false)), true);

        double strongerVsPercent = combatantType.MatchupValue(strongerVsType) - 1;
        strongerVsLabel.GetComponent<LocalizationParamsManager>().SetParameterValue("AMOUNT", strongerVsPercent.ToString("P0", InventoryManager.instance.GetCultureInfo(false)), true);

        descriptionLabel.GetComponent<I2.Loc.Localize>().SetTerm("General/CombatantTypes/SimpleDescription/" + combatantType.Identifier);        

        smallTypeIcon.sprite = SpriteManager.instance.GetSprite("button-sig_move-icon-" + combatantType.Identifier);
    }
}
