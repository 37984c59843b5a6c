/*
 * Shows progress toward unlocking prestige as a "stages/target" text and a bar, and hides itself
 * once prestige is unlocked. It refreshes at Start, on opponent change, after a prestige, on
 * re-enable, and in the editor on fake_stages inventory changes. Handlers are kept from Start to
 * OnDestroy, so a hidden panel can come back. Separately, it toggles two sets of objects depending
 * on whether a survival game type is active.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using IdleEngine.Models;
using IdleEngine.Modules;
using IdleEngine.Helpers;

public class PrestigeProgressPanel : MonoBehaviour
{
	[SerializeField]
	private Text stageProgressText;
	[SerializeField]
	private Image progressBarImage;
	[SerializeField]
	private RectTransform progressBarTransform;
	[SerializeField]
	private GameObject[] activeInSurvival;
	[SerializeField]
	private GameObject[] inactiveInSurvival;
	
	/// <summary>
	/// Stops the refresh in the first OnEnable, which runs before Start.
	/// </summary>
	private bool started;
	/// <summary>
	/// The last survival state applied to the two arrays. It starts false, so UpdateStateUI(false)
	/// does nothing until the state actually flips, which is why Start forces one pass.
	/// </summary>
	private bool inSurvival;
	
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
		UpdateStateUI(true);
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

	private void OnPrestige(bool b)
	{
		UpdateProgress();
	}

	private void OnInventoryChanged(string currency, double amount)
	{
		if (currency == "fake_stages") {
			UpdateProgress();
		}
	}

	private void UpdateProgress()
	{
		// The survival check runs before the unlock check, so the arrays stay in sync even when
		// the panel hides itself.
		UpdateStateUI(false);
		if (PlayerManager.instance.PrestigeUnlocked()) {
			gameObject.SetActive(false);
			return;
		}
		gameObject.SetActive(true);
		
		// set text
		double stages = GetStagesCompleted();
		double target = ConfigManager.instance.PrestigeUnlockStage;
		stageProgressText.text = string.Format("{0}/{1}", stages, target);

		// set progress bar
		float percent = (float)stages / (float)target;
		// Example: 30 of 50 stages gives "30/50" and 0.6. That value is used as the bar's right
		// anchor when a RectTransform is set, and otherwise as the image fill.
		if (progressBarTransform != null) {
			progressBarTransform.anchorMax = new Vector2(percent, progressBarTransform.anchorMax.y);
		} else if (progressBarImage != null) {
			progressBarImage.fillAmount = percent;
		}
	}
	
	private void UpdateStateUI(bool force)
	{
		bool isInSurvival = CombatManager.instance.InSurvivalGameType(false);
		if (inSurvival != isInSurvival || force) {
			inSurvival = isInSurvival;
			for (int i = 0; i < activeInSurvival.Length; i++) {
				GameObject go = activeInSurvival[i];
				go.SetActive(isInSurvival);
			}
			for (int i = 0; i < inactiveInSurvival.Length; i++) {
				GameObject go = inactiveInSurvival[i];
				go.SetActive(!isInSurvival);
			}
		}
	}
	
	private double GetStagesCompleted()
	{
		// In survival the progress reads 0, so the text shows 0 over the target and the bar is
		// empty.
		if (CombatManager.instance.InSurvivalGameType(false)) {
			return 0;
		}
		
		return PlayerManager.instance.GetStagesCompleted();
	}
}
