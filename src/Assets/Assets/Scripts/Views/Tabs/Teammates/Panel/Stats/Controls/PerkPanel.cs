/*
 * Shows one perk: its icon, level, description, lock state and a level-up button with the cost.
 * SetPerk stores the perk, loads icons from its boost constant and fills the locked caption, then
 * calls RefreshUI and raises OnPerkSet. RefreshUI and CheckAffordability work out all display
 * state from the perk and the perk_point inventory. They rerun on enable, and on PerkManager
 * level-up and unlock events while the panel is enabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Models;
using IdleEngine.Modules;

public class PerkPanel : MonoBehaviour {

	public Perk Perk { get; protected set; }

	public event Action<Perk> OnPerkSet;

	// References
	[SerializeField] private Text levelText;
	[SerializeField] private Text descriptionText;
	[SerializeField] public Image perkImage;
	[SerializeField] private Image perkSubImage;
	[SerializeField] private Image lockedImage;
	[SerializeField] private UnityEngine.UI.Extensions.TextWithIcons lockedText;
	public Button levelUpButton;
	[SerializeField] private Text levelUpText;
	[SerializeField] private Image perkPointIcon;
	[SerializeField] private Image upgradeableBadge;

	/// <summary>
	/// RefreshUI does nothing while Perk is null, as happens on an enable before SetPerk.
	/// </summary>
	private void OnEnable() {
		RefreshUI();
		PerkManager.instance.OnPerkLeveledUp += OnPerkLeveledUp;
		PerkManager.instance.OnPerkUnlocked += OnPerkUnlocked;
	}

	private void OnDisable() {
		PerkManager.instance.OnPerkLeveledUp -= OnPerkLeveledUp;
		PerkManager.instance.OnPerkUnlocked -= OnPerkUnlocked;
	}

	public void SetPerk(Perk perk) {
		Perk = perk;

		Constant constantForBoostType = BoostManager.instance.GetConstant(Perk.GetCurrentBoost().Constant);
		if (constantForBoostType != null && !string.IsNullOrEmpty(constantForBoostType.Sprite)) {
			perkImage.sprite = BackendManager.instance.LoadAsset<Sprite>("Sprites/Perks/" + constantForBoostType.Sprite);
			perkSubImage.sprite = string.IsNullOrEmpty(constantForBoostType.SubSprite) ? null : SpriteManager.instance.GetSprite(constantForBoostType.SubSprite);
		}
		lockedText.GetComponent<I2.Loc.Localize>().SetTerm(Perk.Category == Perk.PerkCategory.Teammate ? "UI/Cells/Perk/LockedByGrade" : "UI/Cells/Perk/LockedByPrestige");
		// The lock caption shows UnlockThreshold, or, when that is 0, the grade required for the
		// perk's slot taken from PerkSlotUnlocksByGrade.
		lockedText.GetComponent<I2.Loc.LocalizationParamsManager>().SetParameterValue("AMOUNT", IdleEngine.Helpers.StringFormatter.FormatValueString(Perk.UnlockThreshold == 0 ? ConfigManager.instance.PerkSlotUnlocksByGrade[Perk.Slot] : Perk.UnlockThreshold));
		SpriteManager.instance.ReplaceTextWithIcons(lockedText);
		lockedText.imageOffset = new Vector2(0, -5);

		RefreshUI();

		if (OnPerkSet != null) {
			OnPerkSet(perk);
		}
	}

	public void RefreshUI() {
		if (Perk == null) { return; }
		levelText.gameObject.SetActive(Perk.IsUnlocked());
		levelText.text = IdleEngine.Helpers.StringFormatter.FormatValueString(Perk.Level);
		descriptionText.text = Perk.Description(null);
		descriptionText.color = Perk.IsUnlocked() ? Color.green : Color.white;

		lockedImage.gameObject.SetActive(!Perk.IsUnlocked());
		perkSubImage.enabled = Perk.IsUnlocked() && perkSubImage.sprite != null;

		CheckAffordability();

		if (!Perk.IsUnlocked()) {
			perkPointIcon.gameObject.SetActive(false);
			levelUpText.text = I2.Loc.LocalizationManager.GetTermTranslation("UI/Cells/Perk/ButtonLocked").ToUpper();
		} else if (Perk.MaxLevel > 0 && Perk.Level >= Perk.MaxLevel) {
			perkPointIcon.gameObject.SetActive(false);
			levelUpText.text = I2.Loc.LocalizationManager.GetTermTranslation("UI/Cells/Perk/MaxLevel").ToUpper();
		} else {
			perkPointIcon.gameObject.SetActive(true);
			levelUpText.text = IdleEngine.Helpers.StringFormatter.FormatValueString(Perk.LevelUpgradeCost());
		}
	}

	private void CheckAffordability() {
		// The button is enabled when the perk is unlocked, is below any MaxLevel and the
		// perk_point count covers the next cost. This holds even at the current level cap, so a
		// press there shows the cap-reached popup in LevelUpPressed.
		bool canAfford = Perk.IsUnlocked() && (Perk.MaxLevel == 0 || Perk.Level < Perk.MaxLevel) && InventoryManager.instance.InventoryOfItem("perk_point", true) >= Perk.LevelUpgradeCost();
		levelUpButton.interactable = canAfford;

		// The badge also requires the level to be below CurrentLevelCap, where 0 means no cap, and
		// it is toggled only when its state differs.
		bool canLevelUp = canAfford && (Perk.CurrentLevelCap() == 0 || Perk.Level < Perk.CurrentLevelCap());
		if (upgradeableBadge.gameObject.activeSelf != canLevelUp) {
			upgradeableBadge.gameObject.SetActive(canLevelUp);
		}
	}

	// Called from the relevant button
	public void LevelUpPressed() {
		// The cost is read before LevelUpPerk, so the analytics value reflects the price at the
		// level before the press.
		double levelUpCost = Perk.LevelUpgradeCost();
		int levelCap = Perk.CurrentLevelCap();
		if (levelCap > 0 && Perk.Level >= Perk.CurrentLevelCap()) {
			GameController.instance.GetGenericPopup().ShowDialog(I2.Loc.LocalizationManager.GetTermTranslation(Perk.Category == Perk.PerkCategory.Teammate ? "UI/Cells/Perk/PerkCapReachedTeammate" : "UI/Cells/Perk/PerkCapReached"), true);
		} else {
			PerkManager.instance.LevelUpPerk(Perk);
			RefreshUI();
		}

		AnalyticsManager.instance.TagEvent("Perk Upgraded", new Dictionary<string, object>() {
			{ "Category", Perk.CategoryAsString() },
			{ "Identifier", Perk.Identifier },
			{ "Points Spent", (int)levelUpCost },
			{ "Stat Upgraded", Perk.GetCurrentBoost() == null ? "Unknown" : Perk.GetCurrentBoost().Constant }
		});
	}

	// Event callbacks
	public void OnPerkLeveledUp(Perk perk) {
		// Runs for any perk's level-up, because spending the shared perk points elsewhere changes
		// whether this perk is affordable.
		CheckAffordability();
	}
	public void OnPerkUnlocked(Perk perk) {
		if (perk == Perk) {
			RefreshUI();
		}
	}
}
