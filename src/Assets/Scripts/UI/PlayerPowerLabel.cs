/*
 * Shows the player's power, computed by CalculatePower(true, true) and formatted by
 * StringFormatter. It refreshes at Start, on each level-up and after a prestige that reports a
 * reset, with subscriptions held from Start to OnDestroy.
 */
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Helpers;
 
public class PlayerPowerLabel : MonoBehaviour
{
	private Text _label;
	
	void Awake()
	{
		_label = GetComponent<Text>();
	}

	void Start()
	{
		UpdateUI();
		PlayerManager.instance.OnPlayerLeveledUp += PlayerLeveledUp;
		PlayerManager.instance.OnPrestige += OnPrestige;
	}
	
	void OnDestroy()
	{
		PlayerManager.instance.OnPlayerLeveledUp -= PlayerLeveledUp;
		PlayerManager.instance.OnPrestige -= OnPrestige;
	}
	
	private void UpdateUI()
	{
		// Power is recomputed on each refresh, so the label changes only on the events listened to
		// here.
		double power = PlayerManager.instance.Player.CalculatePower(true, true);
		string display = StringFormatter.FormatValueString(power);
		if (_label != null) {
			_label.text = display;
		}
	}
	
	private void PlayerLeveledUp(IAlliedCombatant combatant)
	{
		UpdateUI();
	}
	
	public void OnPrestige(bool reset)
	{
		if (reset) {
			UpdateUI();
		}
	}
}
