/*
 * On enable, shows either how many prestige packs the player's prestige currency can buy or, when
 * that is zero, a default description. The text does not refresh while the label stays enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Helpers;
using IdleEngine.Modules;
using I2.Loc;
 
public class PrestigePackProgressLabel : MonoBehaviour
{
	private Text packText;

	void Awake()
	{
		packText = GetComponent<Text>();
	}

	// Update is called once per frame
	void Update()
	{
	
	}

	void OnEnable()
	{
		UpdateContent();
	}
	
	private void UpdateContent()
	{
		double prestigeAmount = InventoryManager.instance.InventoryOfItem("prestige", true);
		
		// calculate how many packs are owned, and add them to the stack!
		int numPacks = (int)(prestigeAmount / ConfigManager.instance.PrestigePackCost);
		// The int cast truncates: 2500 prestige with a pack cost of 1000 gives 2 packs, while 999
		// gives 0 and shows the description.
		if (numPacks > 0) {
			packText.GetComponent<Localize>().SetTerm("Dialogs/Prestige/UnlockedPacksV2");
			string packTextStr = LocalizationManager.GetTermTranslation("Dialogs/Prestige/XPrestigePacks");
			string packAmountStr = StringFormatter.FormatValueString(numPacks);
			string pluralStr = StringFormatter.GetTermForPlural("Dialogs/Prestige/PrestigePacks", numPacks);
			string packStr = LocalizationManager.GetTermTranslation(pluralStr);
			// The {[PACKS]} word comes from a term chosen by plural rules, so 1 and 2 packs can
			// read differently. The colored result fills the PACK_TEXT parameter of the
			// UnlockedPacksV2 term.
			string display = packTextStr.Replace("{[AMOUNT]}", packAmountStr).Replace("{[PACKS]}", packStr);
			display = string.Format("<color=#00c8ec>{0}</color>", display);
			packText.GetComponent<LocalizationParamsManager>().SetParameterValue("PACK_TEXT", display, true);
		} else {
			packText.GetComponent<Localize>().SetTerm("Panels/Wrestler/Tabs/Prestige/Description");
		}
	}
}
