/*
 * Drives a development combat screen: its buttons call the combat, player, teammate, passive-skill
 * and opponent managers directly, and its text fields mirror their state. Start hides every
 * teammate cell, readies teammate state, resolves the first hire from names, subscribes to combat
 * and opponent events and fills the initial labels. Update recomputes each button's interactable
 * state every frame from coins, cooldowns and the current opponent. Event handlers and coroutines
 * refresh the HP, cash, cooldown and boss-timer text. index is the shared cursor for both the next
 * teammate cell and the next name to hire.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Models;
using IdleEngine.Modules;
using System;
using System.Collections.Generic;

public class CombatTestScene : MonoBehaviour 
{
	public Text LoadingText;
	public Text nameText;
	public Text cashText;
	public Text damageText;
	public Button attackButton;
	public Button levelUpButton;
	public Button specialButton;
	public Button hireButton;
	public Button challengeBossButton;

	public Text stageText;
	public Text opponentNameText;
	public Text opponentHPText;
	public Text opponentAttackText;
	public Text bossTimeText;

	public List<TeammateCell> teammateCells;

	/// <summary>
	/// Read with the same index as teammateCells, so every cell that can be hired needs an entry
	/// here. Each name is lowercased, with spaces turned into underscores, before lookup.
	/// </summary>
	private string[] names = new string[] {"the_rock", "triple_h", "goldberg", "brock_lesnar"};
	/// <summary>
	/// Next cell and next name to hire; starts at 0 and only rises, in HireButtonPressed.
	/// </summary>
	private int index;

	private Player player;

	/// <summary>
	/// Null until LevelUpPressed first fetches it, so before that the level button always levels up
	/// the player.
	/// </summary>
	private PassiveSkill nextPassiveSkill;
	private Teammate nextWrestler;

	private void Start() 
	{
		for (int i = 0; i < teammateCells.Count; i++) 
		{
			TeammateCell teammate = teammateCells [i];
			teammate.gameObject.SetActive (false);
		}
			
		Singleton<TeammateManager>.instance.SetState();

		player = Singleton<PlayerManager>.instance.Player;
		nextWrestler = Singleton<TeammateManager>.instance.TeammateForIdentifier (names [index].ToLower().Replace(" ","_"));

		Singleton<CombatManager>.instance.OnOpponentDamaged += OpponentDamaged;
		Singleton<OpponentManager>.instance.OnOpponentKnockedOut += OpponentKnockedOut;
		Singleton<CombatManager>.instance.OnOpponentAttack += OpponentAttack;
		Singleton<CombatManager>.instance.OnTimeToDefeatBossElapsed += BossTimeElapsed;

		nameText.text = player.Name;
		UpdateLevelUI();
		specialButton.GetComponentInChildren<Text>().text = player.SignatureMoveName;
		hireButton.GetComponentInChildren<Text>().text = string.Format("Hire Teammate - ${0}",Singleton<InventoryManager>.instance.FormatValueString(nextWrestler.HireCost(player.Level)));

		damageText.text = string.Format("Damage: {0}",Singleton<InventoryManager>.instance.FormatValueString(player.Damage()));

		opponentAttackText.text = string.Empty;
		StartCoroutine(UpdateCashCo());

		UpdateOpponentUI();
	}

	private void Update()
	{
		specialButton.interactable = player.SpecialCooldownRemaining() <= 0;
		// The index check stops hiring once every cell is filled, because nextWrestler still holds
		// the last hire at that point.
		hireButton.interactable = index < teammateCells.Count && Singleton<InventoryManager>.instance.CurrentCoins() >= nextWrestler.HireCost(player.Level);;

		// Once a passive skill's level requirement is met, the level button pays for that skill
		// instead of the next player level; UpdateLevelUI applies the same test to its caption.
		if (PassiveSkillUnlockable())
		{
			levelUpButton.interactable = Singleton<InventoryManager>.instance.CurrentCoins() >= nextPassiveSkill.Cost;
		}
		else
		{
			levelUpButton.interactable = Singleton<InventoryManager>.instance.CurrentCoins() >= player.LevelUpgradeCost();
		}

		challengeBossButton.interactable = Singleton<OpponentManager>.instance.FailLoop;

		if (Singleton<OpponentManager>.instance.CurrentOpponent.IsBoss && Singleton<OpponentManager>.instance.CurrentOpponent.IsStunned())
		{
			opponentAttackText.text = "STUNNED";
		}

		if (Singleton<OpponentManager>.instance.CurrentOpponent.IsBoss)
		{
			// Seconds are truncated and shown as hh:mm:ss; for example, 75.9 seconds becomes
			// 00:01:15.
			bossTimeText.text = new TimeSpan(0, 0, (int)Singleton<CombatManager>.instance.GetBossTimeRemaining()).ToString();
		}
		else
		{
			bossTimeText.text = string.Empty;
		}
	}

	private bool PassiveSkillUnlockable()
	{
		return nextPassiveSkill != null && player.Level >= nextPassiveSkill.LevelRequired;
	}

	private System.Collections.IEnumerator UpdateCashCo()
	{
		// One WaitForSeconds object is reused, refreshing cash five times a second for as long as
		// the coroutine runs.
		WaitForSeconds wait = new WaitForSeconds(0.2f);
		while (true)
		{
			UpdateCash();
			yield return wait;
		}
	}
		
	public void HireButtonPressed() 
	{
		// The cell and the hire both use the current index before it advances, so cell n shows
		// teammate n.
		TeammateCell teammateCell = teammateCells [index];
		Singleton<CombatManager>.instance.HireTeammate (nextWrestler,index);
		teammateCell.gameObject.SetActive (true);
		teammateCell.SetWrestler (nextWrestler);
		index++;

		// Past the last cell there is no next name to resolve, so the button is turned off
		// instead.
		if (index >= teammateCells.Count) 
		{
			hireButton.interactable = false;
		} 
		else 
		{
			//we are past the first wrestler
			nextWrestler = Singleton<TeammateManager>.instance.TeammateForIdentifier ( names [index].ToLower().Replace(" ","_") );
			hireButton.GetComponentInChildren<Text>().text = string.Format("Hire Teammate - ${0}",Singleton<InventoryManager>.instance.FormatValueString(nextWrestler.HireCost(player.Level)));
		}
		UpdateCash ();
	}

	public void AttackPressed() 
	{
		Singleton<CombatManager>.instance.PlayerAttack ();
	}

	public void LevelUpPressed() 
	{
		if (PassiveSkillUnlockable())
		{
			Singleton<PassiveSkillManager>.instance.UnlockPassiveSkill(nextPassiveSkill);
			Debug.Log(Singleton<BoostManager>.instance.DebugDescription());
		}
		else
		{
			Singleton<PlayerManager>.instance.LevelUpPlayer();
		}

		// update our states, UI, and spendings
		nextPassiveSkill = Singleton<PassiveSkillManager>.instance.NextPassiveSkillForPlayer();
		// The caption depends on nextPassiveSkill, so it must be updated after that lookup.
		UpdateLevelUI();
		UpdateCash();
		damageText.text = string.Format("Damage: {0}",Singleton<InventoryManager>.instance.FormatValueString(player.Damage()));
	}

	public void SpecialPressed() 
	{
		double damage = Singleton<CombatManager>.instance.UsePlayerSpecial();
		Debug.Log(Singleton<BoostManager>.instance.DebugDescription());
		// The button briefly shows the damage the special dealt; SpecialEnum later restores the
		// move name.
		specialButton.GetComponentInChildren<Text>().text = string.Format("+{0} DAMAGE!",Singleton<InventoryManager>.instance.FormatValueString(damage));

		StartCoroutine(SpecialEnum());
	}

	public void ChallengeBossPressed() 
	{
		Singleton<OpponentManager>.instance.ChallengeBoss();
		UpdateOpponentUI();
	}

	private System.Collections.IEnumerator SpecialEnum() 
	{
		// Keeps the damage text visible for two seconds, then counts the cooldown down every 0.2
		// s, and finally restores the move name.
		yield return new WaitForSeconds(2.0f);
		while (player.SpecialCooldownRemaining () > 0) 
		{
			specialButton.GetComponentInChildren<Text>().text = new TimeSpan(0,0,(int)player.SpecialCooldownRemaining()).ToString();
			yield return new WaitForSeconds(0.2f);
		}
		specialButton.GetComponentInChildren<Text>().text = player.SignatureMoveName;
	}
		
	private void OpponentDamaged(double damage, bool wasSpecial)
	{
		Opponent opponent = Singleton<OpponentManager>.instance.CurrentOpponent;
		// Remaining health is TotalHealth minus SustainedDamage; with 1000 total and 250
		// sustained, the values 750 and 1000 are passed to FormatValueString.
		opponentHPText.text = string.Format("HP: {0}/{1}",Singleton<InventoryManager>.instance.FormatValueString(opponent.TotalHealth - opponent.SustainedDamage), Singleton<InventoryManager>.instance.FormatValueString(opponent.TotalHealth));
	}

	private void OpponentAttack(System.Collections.Generic.List<IAlliedCombatant> someCombatants, System.Collections.Generic.List<double> someDamages)
	{
		// hardcoding idle combat to 1 opponent
		opponentAttackText.text = string.Format("ATTACK - {0} damage", someDamages[0]);
		StartCoroutine(OpponentEnum());
	}

	private System.Collections.IEnumerator OpponentEnum() 
	{
		yield return new WaitForSeconds(1f);
		// The countdown runs only for a boss that is not stunned and is still cooling down;
		// otherwise the attack text is cleared after one second.
		while (Singleton<OpponentManager>.instance.CurrentOpponent.IsBoss && !Singleton<OpponentManager>.instance.CurrentOpponent.IsStunned() && Singleton<OpponentManager>.instance.CurrentOpponent.CooldownRemaining() > 0)
		{
			opponentAttackText.text = new TimeSpan(0, 0, (int)Singleton<OpponentManager>.instance.CurrentOpponent.CooldownRemaining()).ToString();
			yield return new WaitForSeconds(0.2f);
		}

		opponentAttackText.text = string.Empty;
	}

	private void BossTimeElapsed()
	{
		this.UpdateOpponentUI();
	}

	private void OpponentKnockedOut(Opponent opponent, double reward) 
	{
		// A knockout changes the opponent and pays a reward, so both the opponent labels and the
		// cash are refreshed.
		UpdateOpponentUI();
		UpdateCash();
	}

	private void UpdateOpponentUI()
	{
		Opponent opponent = Singleton<OpponentManager>.instance.CurrentOpponent;
		// Shows the stage, the match out of the configured matches per stage, and whether the
		// current opponent is a boss.
		stageText.text = string.Format("S: {0} M:{1}/{2} Boss:{3}",Singleton<OpponentManager>.instance.Stage,Singleton<OpponentManager>.instance.Match,Singleton<ConfigManager>.instance.CurrentOpponentConfig.MatchesPerStage,opponent.IsBoss);
		opponentNameText.text = string.Format("{0} ({1})", opponent.Name, opponent.GetCombatantType().Name);
		opponentHPText.text = string.Format("HP: {0}/{1}",Singleton<InventoryManager>.instance.FormatValueString(opponent.TotalHealth - opponent.SustainedDamage), Singleton<InventoryManager>.instance.FormatValueString(opponent.TotalHealth));
	}

	private void UpdateCash() 
	{
		cashText.text = string.Format("${0}",Singleton<InventoryManager>.instance.FormatValueString(Singleton<InventoryManager>.instance.CurrentCoins()));
	}

	private void UpdateLevelUI() 
	{
		if (PassiveSkillUnlockable ())
		{
			levelUpButton.GetComponentInChildren<Text> ().text = string.Format ("Passive Skill Unlock - ${0}", Singleton<InventoryManager>.instance.FormatValueString(nextPassiveSkill.Cost));
		}
		else
		{
			levelUpButton.GetComponentInChildren<Text> ().text = string.Format ("Lvl {0} - ${1}", player.Level,Singleton<InventoryManager>.instance.FormatValueString(player.LevelUpgradeCost()));
		}
	}
}
