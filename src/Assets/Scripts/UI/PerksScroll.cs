/*
 * Builds and maintains the perks scroll list. Start instantiates one perk collection per category
 * under the scroll content: first the player, then all teammates, then one for each combatant type
 * from config. Each enable refreshes the perk point count and the level cap text, then scrolls
 * back to the top. The perk point label stays current through the inventory change event, which is
 * subscribed in OnEnable and removed in OnDisable, so a hidden list does no work.
 */
using System.Collections.Generic;
using IdleEngine.Modules;
using IdleEngine.Models;
using IdleEngine.Helpers;
using UnityEngine;
using UnityEngine.UI;
 
public class PerksScroll : MonoBehaviour
{
	/// <summary>
	/// Cached in Awake; OnEnable and Start both use it, and Awake runs before either.
	/// </summary>
	private ScrollRect _scrollView;
	[SerializeField]
	private PerkCollection perkCollectionPrefab;
	[SerializeField]
	private Text levelCapText;
	[SerializeField]
	private Text perkPointText;
	
	void Awake()
	{
		_scrollView = GetComponentInChildren<ScrollRect>();
	}

	void OnEnable()
	{
		// get events
		InventoryManager.instance.OnInventoryChanged += OnInvChanged;
		
		// update displayed values
		OnInvChanged("perk_point", 0);
		
		// set level cap text
		int cap = ConfigManager.instance.GetPerkLevelCapForPrestige(PlayerManager.instance.NumPrestiges());
		// Example: a cap of 25 falls through to the LevelCap term and fills its CAP parameter with
		// the formatted 25 wrapped in a white color tag.
		if (cap == 0 || cap == 9999) { // level cap perk is no longer active, or disabled
			levelCapText.GetComponent<I2.Loc.Localize>().SetTerm("Panels/Wrestler/Tabs/Perks/NoLevelCap");
		} else {
			levelCapText.GetComponent<I2.Loc.Localize>().SetTerm("Panels/Wrestler/Tabs/Perks/LevelCap");
			I2.Loc.LocalizationParamsManager loc = levelCapText.GetComponent<I2.Loc.LocalizationParamsManager>();
			loc.SetParameterValue("CAP", string.Format("<color=white>{0}</color>", StringFormatter.FormatValueString(cap)), true);
		}

		// start at the top
		_scrollView.verticalNormalizedPosition = 1;
	}

	/// <summary>
	/// Only perk_point changes touch the label. It rereads the whole inventory and ignores the
	/// amount argument, which is why OnEnable can pass 0 just to force a refresh.
	/// </summary>
	void OnInvChanged(string currency, double amount)
	{
		if (currency == "perk_point") {
			perkPointText.text = StringFormatter.FormatValueString(Singleton<InventoryManager>.instance.InventoryOfItem("perk_point", true));
		}
	}

	void OnDisable()
	{
		// remove event handlers
		InventoryManager.instance.OnInventoryChanged -= OnInvChanged;
	}
	
	void Start()
	{
		// create all of the perk collections
		CreatePerkCollectionForCategory(Perk.PerkCategory.Player);
		CreatePerkCollectionForCategory(Perk.PerkCategory.AllTeammates);
		List<CombatantType> types = ConfigManager.instance.GetAllCombatantTypes();
		for (int i = 0; i < types.Count; i++) {
			CreatePerkCollectionForCategory(Perk.PerkCategory.CombatantType, types[i].Identifier);
		}
	}
	
	private void CreatePerkCollectionForCategory(Perk.PerkCategory cat, string id = null)
	{
		PerkCollection collection = Object.Instantiate(perkCollectionPrefab) as PerkCollection;
		// With worldPositionStays false, the prefab keeps its local layout under the content. Each
		// new collection is added as the last child, so the list order follows the call order in
		// Start.
		collection.transform.SetParent(_scrollView.content.transform, false);
		collection.SetPerkCategory(cat, id);
	}
}
