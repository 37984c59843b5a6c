/*
 * Drives one section of the teammates card grid: its header count and, for the section holding
 * owned cards, a star bonus line that opens an explanatory popup when tapped. Which section it is
 * comes only from its position among siblings. The bonus text is rebuilt on enable and whenever
 * the teammate manager reports an upgrade or an unlock.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

using I2.Loc;

using IdleEngine.Models;
using IdleEngine.Modules;

public class CardCollectionSection : MonoBehaviour
{
	[SerializeField]
	private Text headerText = null;

	[SerializeField]
	private GameObject starBonusTextContainer = null;

	private void Start()
	{
		// Tapping the bonus line first clears any teammate selection and pending swap in the
		// parent tab, so the popup does not open over a half-finished swap.
		starBonusTextContainer.GetComponentInChildren<Button> ().onClick.AddListener (() => {
			TeammatesTab teammateTab = this.GetComponentInParent<TeammatesTab> ();
			teammateTab.TeammateSelected (null);
			teammateTab.CancelSwap ();
			AudioManager.instance.PlaySound(AudioManager.instance.menuTap);
			GenericPopup popup = GameController.instance.GetGenericPopup();

			popup.ShowDialog( LocalizationManager.GetTermTranslation("Panels/Teammates/StarBonusPopupDetails"), LocalizationManager.GetTermTranslation("Panels/Teammates/StarBonusPopupHeader"), showCancel:false);
		});

		starBonusTextContainer.SetActive (IsDisplayingOwnedCards ());
	}

	private void OnEnable()
	{
		// Upgrades and unlocks share one handler, and the text is also rebuilt here because events
		// raised while this was disabled were not received.
		TeammateManager.instance.OnTeammateUpgrade += OnTeammateUpgraded;
		TeammateManager.instance.OnTeammateUnlocked += OnTeammateUpgraded;
		SetBonusText();
	}

	private void OnDisable()
	{
		TeammateManager.instance.OnTeammateUpgrade -= OnTeammateUpgraded;
		TeammateManager.instance.OnTeammateUnlocked -= OnTeammateUpgraded;
	}

	public void OnTeammateUpgraded(IAlliedCombatant combatant)
	{
		SetBonusText();
	}

	public bool IsDisplayingOwnedCards()
	{
		// The first sibling is treated as the owned section, so reordering the sections in the
		// hierarchy swaps their roles.
		return transform.GetSiblingIndex () == 0;
	}

	public void SetBonusText()
	{
		var textWithIcons = starBonusTextContainer.GetComponentInChildren<TextWithIcons> ();

		// The percent format multiplies by 100, so a boost of 0.25 shows as "+25%".
		string bonusString = TeammateManager.instance.GetBoostForStars().ToString("+#,0%", InventoryManager.instance.GetCultureInfo());
		string fullString = LocalizationManager.GetTermTranslation("Panels/Teammates/StarBonusDmg").Replace("{[BONUS]}", bonusString);

		textWithIcons.GetComponent<LocalizationParamsManager> ().SetParameterValue ("BONUS_TEXT", "<color=#00DEFFFF>" + fullString + "</color>", true);
		SpriteManager.instance.ReplaceTextWithIcons (textWithIcons);

		textWithIcons.imageOffset = new Vector2 (0, -5);
	}

	public void SetHeaderText(int numCards, int total)
	{
		// The header term follows the same sibling-index rule, so the owned section gets the
		// unlocked-cards wording.
		headerText.GetComponent<Localize> ().SetTerm (IsDisplayingOwnedCards () ? "Panels/Superstars/UnlockedCards" : "Panels/Superstars/LockedCards");
		var lpm = headerText.GetComponent<LocalizationParamsManager> ();
		lpm.SetParameterValue ("AMOUNT", InventoryManager.instance.FormatValueString (numCards));
		lpm.SetParameterValue ("TOTAL", InventoryManager.instance.FormatValueString (total));
	}
}
