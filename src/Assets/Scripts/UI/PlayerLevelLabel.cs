/*
 * Shows the player's level as text such as "Lv: 7". It refreshes at Start, on every level-up, and
 * after a prestige that reports a reset; the events are subscribed in Start and removed in
 * OnDestroy.
 */
using IdleEngine.Modules;
using IdleEngine.Models;
using UnityEngine;
using UnityEngine.UI;
 
public class PlayerLevelLabel : MonoBehaviour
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
		int level = PlayerManager.instance.Player.Level;
		string display = string.Format("Lv: {0}", level);
		if (_label != null) {
			_label.text = display;
		}
	}
	
	private void PlayerLeveledUp(IAlliedCombatant combatant)
	{
		UpdateUI();
	}
	
	/// <summary>
	/// A prestige event with reset false leaves the label unchanged.
	/// </summary>
	public void OnPrestige(bool reset)
	{
		if (reset) {
			UpdateUI();
		}
	}
}
