using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Models;
using IdleEngine.Modules;

public class PerkCollection : MonoBehaviour {

	public Perk.PerkCategory PerkCategory { get; protected set; }
	public string PerkCategoryId { get; protected set; }

	[SerializeField] private PerkPanel perkPanelPrefab;
	[SerializeField] private Text headerText;
	[SerializeField] private GridLayoutGroup grid;

	// Add PerkPanels for all perks in the category
	public void SetPerkCategory(Perk.PerkCategory perkCategory, string categoryId = null) {
		PerkCategory = perkCategory;
		PerkCategoryId = categoryId;

		PerkPanel[] existingPerkPanels = grid.GetComponentsInChildren<PerkPanel>();
		List<Perk> perksForCategory = PerkManager.instance.GetPerksByCategory(perkCategory, categoryId);
		int panelIndex = 0, categoryIndex = 0;
		// Walks the panels and perks together: pairs are reused, extra panels are hidden, and
		// missing ones are created. Example: 3 panels and 5 perks give 3 reused and 2 new.
		while (panelIndex < existingPerkPanels.Length || categoryIndex < perksForCategory.Count) {
			if (categoryIndex >= perksForCategory.Count) {
				// If the category has no more existing perks, disable the unused perk panel
				// We will reuse it if we reopen the panel
				existingPerkPanels[panelIndex].gameObject.SetActive(false);
				panelIndex++;
			} else if (panelIndex >= existingPerkPanels.Length) {
				// If we've run out of perk panels, instance a new one
				PerkPanel perkPanel = Instantiate(perkPanelPrefab);
				// Passing false keeps the prefab's local layout so the grid can position the
				// panel.
				perkPanel.transform.SetParent(grid.transform, false);
				perkPanel.SetPerk(perksForCategory[categoryIndex]);
				categoryIndex++;
			} else {
				// Otherwise, reuse an existing panel
				existingPerkPanels[panelIndex].gameObject.SetActive(true);
				existingPerkPanels[panelIndex].SetPerk(perksForCategory[categoryIndex]);
				panelIndex++;
				categoryIndex++;
			}
		}

		// I2 LOC text
		headerText.GetComponent<I2.Loc.Localize>().SetTerm("Config/Perks/Categories/" + perkCategory.ToString());
		// CombatantType and Teammate headers need categoryId to fill their parameter. Other
		// categories use only the term built from the enum name.
		if (perkCategory == Perk.PerkCategory.CombatantType) {
			headerText.GetComponent<I2.Loc.LocalizationParamsManager>().SetParameterValue("TYPE", I2.Loc.LocalizationManager.GetTermTranslation(ConfigManager.instance.GetCombatentTypeById(categoryId).GetNameTerm()));
		} else if (perkCategory == Perk.PerkCategory.Teammate) {
			headerText.GetComponent<I2.Loc.LocalizationParamsManager>().SetParameterValue("TEAMMATE", I2.Loc.LocalizationManager.GetTermTranslation("Config/Teammates/Name/" + categoryId));
		}
	}
}
