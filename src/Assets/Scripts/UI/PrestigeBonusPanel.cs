/*
 * Shows the perk point reward a prestige would grant now, and hides itself while prestige is
 * locked. UpdateProgress runs at Start, on opponent change, after a prestige, on re-enable, and in
 * the editor when the fake_stages inventory changes. Handlers stay subscribed from Start to
 * OnDestroy, so events still arrive while the panel is hidden and can switch it back on.
 */
using IdleEngine.Helpers;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
 
public class PrestigeBonusPanel : MonoBehaviour
{
	/// <summary>
	/// Set at the end of Start so that the first OnEnable, which runs before Start, does not
	/// refresh the panel a second time.
	/// </summary>
	private bool started;

	private void Start()
	{
		OpponentManager.instance.OnOpponentChanged += OnOpponentChanged;
		PlayerManager.instance.OnPrestige += OnPrestige;

		// only needed in editor
		if (Application.isEditor) {
			InventoryManager.instance.OnInventoryChanged += OnInventoryChanged;
		}
		
		UpdateProgress();
		started = true;
	}

	private void OnDestroy()
	{
		OpponentManager.instance.OnOpponentChanged -= OnOpponentChanged;
		PlayerManager.instance.OnPrestige -= OnPrestige;
		
		// only needed in editor
		if (Application.isEditor) {
			InventoryManager.instance.OnInventoryChanged -= OnInventoryChanged;
		}
	}

	private void OnEnable()
	{
		if (started) {
			UpdateProgress();
		}
	}

	private void OnOpponentChanged(Opponent opp)
	{
		UpdateProgress();
	}

	private void OnInventoryChanged(string currency, double amount)
	{
		if (currency == "fake_stages") {
			UpdateProgress();
		}
	}

	private void OnPrestige(bool b)
	{
		UpdateProgress();
	}

	private void UpdateProgress()
	{
		// This panel is active exactly when prestige is unlocked, the opposite of
		// PrestigeProgressPanel.
		if (PlayerManager.instance.PrestigeUnlocked()) {
			gameObject.SetActive(true);
		} else {
			gameObject.SetActive(false);
			return;
		}
		
		// set text
		double reward = PerkManager.instance.PerkPointsForPrestige(PlayerManager.instance.GetStagesCompleted());
		TextWithIcons text = GetComponentInChildren<TextWithIcons>();
		// The {[BONUS]} token in the localized template is replaced with the formatted reward.
		// SpriteManager then swaps icon markup into the text, and after that the icon offset is
		// applied.
		text.text = I2.Loc.LocalizationManager.GetTermTranslation("Panels/Wrestler/Tabs/Prestige/PrestigeReward").Replace("{[BONUS]}", StringFormatter.FormatValueString(reward));
		SpriteManager.instance.ReplaceTextWithIcons(text);
		text.imageOffset = new Vector2(0, -8f);
	}
}
