/*
 * Shows the team's total power in a localized string by filling its POWER parameter. It refreshes
 * whenever teammates change, upgrade or level up, a passive skill unlocks, or a perk unlocks or
 * levels up. Handlers are added in OnEnable and removed in OnDisable, so a hidden label does no
 * work.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using IdleEngine.Modules;
using IdleEngine.Models;
using IdleEngine.Helpers;

public class TeammatesPowerLabel : MonoBehaviour 
{
	void OnEnable()
	{
		CombatManager.instance.OnTeammatesChanged += OnTeammatesChanged;
		TeammateManager.instance.OnTeammateUpgrade += OnTeammateAltered;
		TeammateManager.instance.OnTeammateLeveledUp += OnTeammateAltered;
        PassiveSkillManager.instance.OnPassiveSkillUnlocked += OnPassiveSkillUnlocked;

        PerkManager.instance.OnPerkUnlocked += OnPerk;
        PerkManager.instance.OnPerkLeveledUp += OnPerk;
		// Refreshes right away because changes made while the label was disabled were not heard.
		UpdateText();
	}

	void OnDisable()
	{
		CombatManager.instance.OnTeammatesChanged -= OnTeammatesChanged;
		TeammateManager.instance.OnTeammateUpgrade -= OnTeammateAltered;
		TeammateManager.instance.OnTeammateLeveledUp -= OnTeammateAltered;
        PassiveSkillManager.instance.OnPassiveSkillUnlocked -= OnPassiveSkillUnlocked;

        PerkManager.instance.OnPerkUnlocked -= OnPerk;
        PerkManager.instance.OnPerkLeveledUp -= OnPerk;

    }

	void UpdateText()
	{
		GetComponent<I2.Loc.LocalizationParamsManager>().SetParameterValue("POWER", 
			string.Format("<color=#AFD3FCFF>{0}</color>", 
			InventoryManager.instance.FormatValueString(CombatManager.instance.TeamPower(false, true))));
	}

	private void OnTeammatesChanged(IList<Teammate> teammates)
	{
		UpdateText();
	}

	private void OnTeammateAltered(IAlliedCombatant combatant)
	{
		UpdateText();
	}

    public void OnPerk(Perk perk)
    {
        UpdateText();
    }

    public void OnPassiveSkillUnlocked(PassiveSkill skill)
    {
        UpdateText();
    }

    /// <summary>
    /// Clears the selection and any pending swap in the parent tab, then shows the team power
    /// explanation popup with its localized body and header.
    /// </summary>
    public void ButtonClicked()
	{
		var tmtPanel = GetComponentInParent<TeammatesTab>();
        tmtPanel.TeammateSelected(null);
        tmtPanel.CancelSwap();
		

		GameController.instance.GetGenericPopup().ShowDialog(I2.Loc.LocalizationManager.GetTermTranslation("Panels/Teammates/TeamPowerPopupDetails"), 
															I2.Loc.LocalizationManager.GetTermTranslation("Panels/Teammates/TeamPowerPopupHeader"));
	}
}
