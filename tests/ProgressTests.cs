using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using Xunit;

public class ProgressTests
{
	static PerkManager Perks { get { return Singleton<PerkManager>.instance; } }
	static CircuitsManager Circuits { get { return Singleton<CircuitsManager>.instance; } }
	static InventoryManager Inventory { get { return Singleton<InventoryManager>.instance; } }
	static PlayerManager Players { get { return Singleton<PlayerManager>.instance; } }

	static void PassTime(float seconds)
	{
		EngineLoop.Frame(seconds);
		Game.Wait(0.1f);
	}

	static void ReachStage(int stage)
	{
		Singleton<OpponentManager>.instance.WarpToStage(stage);
		Game.Wait(1);
	}

	static void Prestige()
	{
		Circuits.OnPrestige();
		Players.Prestige(true);
	}

	static double PlayerDamageBoost()
	{
		return Singleton<BoostManager>.instance.GetConstantValue("player_damage", 0, Players.Player.CombatantTypeId, Player.PlayerBoostIdentifier);
	}

	[Fact]
	public void CollectedPerkPointsLevelAPerkAndItsBoostShowsInTheDamage()
	{
		Game.Start();
		Game.Wait(2);
		Assert.True(Perks.SecondsUntilNextSpawn() > 0);
		PassTime(3600);
		int spawned = Perks.GetCachedPerkPoints();
		Assert.True(spawned >= 2);
		Perks.CollectPerkPoints();
		Assert.Equal(spawned, Inventory.InventoryOfItem("perk_point"));
		Perk power = Perks.PerkForIdentifier("Player-0");
		double damage = Players.Player.Damage();
		Perks.LevelUpPerk(power);
		Assert.Equal(2, power.Level);
		Assert.Equal(spawned - power.CostBase * 2, Inventory.InventoryOfItem("perk_point"), 3);
		Assert.Equal(0.2, PlayerDamageBoost(), 6);
		Assert.Equal("+20% Player Damage", power.Description());
		Assert.True(Players.Player.Damage() > damage);
	}

	[Fact]
	public void APrestigePastTheUnlockStageResetsTheRunWithItsBonus()
	{
		Game.Start();
		ReachStage(102);
		Assert.True(Players.PrestigeUnlocked());
		double bonus = Perks.PerkPointsForPrestige(Players.GetStagesCompleted());
		Prestige();
		Assert.Equal(1, Singleton<OpponentManager>.instance.Stage);
		Assert.Equal(1, Players.NumPrestiges());
		Assert.True(bonus > 0);
		Assert.Equal(bonus, Inventory.InventoryOfItem("perk_point"));
		Assert.Equal(2, Circuits.CircuitNumberOnPrestige);
	}

	[Fact]
	public void ReachingACircuitsEndMakesItsRewardsPendingAndOpensItsPacks_AndItsTimeIsKeptAcrossALaterStart()
	{
		string data = Game.NewDataPath();
		Game.Start(data);
		Assert.Equal("circuit_1", Circuits.PlayersCurrentCircuit.Identifier);
		int rolled = 0;
		Singleton<LootTableManager>.instance.OnLootRolled += (loot, table) => rolled += loot.Length;
		ReachStage(25);
		Assert.Equal("circuit_2", Circuits.PlayersCurrentCircuit.Identifier);
		Assert.True(Circuits.CircuitCompleted("circuit_1"));
		Assert.True(Circuits.HasPendingReward("loot_drop-premium_pack", 3));
		Circuits.OpenPendingCardPacksForNewCircuit();
		Assert.Equal(3, rolled);
		Assert.False(Circuits.HasPendingReward("loot_drop-premium_pack", 1));
		Assert.Contains(Singleton<TeammateManager>.instance.TeammateForIdentifier("john_cena"), Circuits.GetTeammatesUnlockedAtCircuit("circuit_1"));
		long completedAt = BackendManager.ToUnixTime(Circuits.LastCircuitCompletedAt);
		Game.Leave();
		try
		{
			BackendManager.timeCheatDiffMinutes = 60;
			Game.Start(data);
			Assert.Equal(completedAt, BackendManager.ToUnixTime(Circuits.LastCircuitCompletedAt));
		}
		finally
		{
			BackendManager.timeCheatDiffMinutes = 0;
		}
	}

	[Fact]
	public void TypedPlayGoesPastACircuitsEndScreenAndItsGoldIsGrantedOnce()
	{
		Game.Start();
		ReachStage(24);
		double gold = Inventory.InventoryOfItem("gold");
		for (int i = 0; i < 10 && !GameController.instance.CircuitCompletedAnimationShowing; i++)
		{
			Singleton<OpponentManager>.instance.KnockoutOpponent(0, 0);
			Game.Wait(2);
		}
		Assert.Equal("circuit_2", Circuits.PlayersCurrentCircuit.Identifier);
		Assert.Contains("GoldAmountText: 25", Host.Texts());
		for (int i = 0; i < 10 && Singleton<CombatManager>.instance.CombatPaused; i++)
		{
			Host.Play("tap");
			Game.Wait(2);
		}
		Assert.False(GameController.instance.CircuitsRewardsListingDialog.IsVisible());
		Assert.Equal(gold + 25, Inventory.InventoryOfItem("gold"));
		string shown = Host.Texts();
		Host.Play("tap");
		Assert.NotEqual(shown, Host.Texts());
	}

	[Fact]
	public void PerkLevelCapRisesWithThePrestigeCountAndItsPanelSaysSoAtTheCap()
	{
		Game.Start();
		MainGuiTests.PopupPrefab();
		Inventory.ChangeInventory("perk_point", 100000);
		Perk power = Perks.PerkForIdentifier("Player-0");
		while (power.PerkPurchaseableNow(Inventory.InventoryOfItem("perk_point")))
		{
			Perks.LevelUpPerk(power);
		}
		Assert.Equal(10, power.Level);
		PerkPanel panel = GuidesTests.Part<PerkPanel>(GameController.instance.dialogCanvas.transform, null, true, p => GuidesTests.Localized(MainGuiTests.Field<Component>(p, "lockedText")));
		panel.SetPerk(power);
		panel.LevelUpPressed();
		Assert.Equal("This perk is at its level cap. Prestige to raise the cap.", MainGuiTests.Popup());
		Assert.Equal(10, power.Level);
		ReachStage(102);
		Prestige();
		Assert.Equal(25, power.CurrentLevelCap());
		panel.LevelUpPressed();
		Assert.Equal(11, power.Level);
	}

	[Fact]
	public void PrestigeIsNotUnlockedBeforeItsStage()
	{
		Game.Start();
		ReachStage(100);
		Assert.False(Players.PrestigeUnlocked());
		Assert.Equal(0, Perks.PerkPointsForPrestige(68));
		ReachStage(101);
		Assert.True(Players.PrestigeUnlocked());
	}

	[Fact]
	public void PerkPointsStopSpawningWhenFullAndCollectAtMostWhatIsCached()
	{
		Game.Start();
		Game.Wait(2);
		PassTime(100000);
		Assert.True(Perks.IsPerkPointsFull());
		Assert.Equal(25, Perks.GetCachedPerkPoints());
		Perks.CollectPerkPoints(10);
		Assert.False(Perks.IsPerkPointsFull());
		Perks.CollectPerkPoints(100);
		Assert.Equal(0, Perks.GetCachedPerkPoints());
		Assert.Equal(25, Inventory.InventoryOfItem("perk_point"));
	}

	[Fact]
	public void PerksPathChoiceAndOwedCircuitRewardsSurviveARestart()
	{
		string data = Game.NewDataPath();
		Game.Start(data);
		Inventory.ChangeInventory("perk_point", 10);
		Perks.LevelUpPerk(Perks.PerkForIdentifier("Player-0"));
		Perks.SetPerkGuidePathSelection(PerkManager.PERK_GUIDE_PATH_SELECTION.Teammate);
		ReachStage(25);
		double gold = Inventory.InventoryOfItem("gold");
		Game.Leave();
		Game.Start(data);
		Assert.Equal(2, Perks.PerkForIdentifier("Player-0").Level);
		Assert.Equal(0.2, PlayerDamageBoost(), 6);
		Assert.Equal(PerkManager.PERK_GUIDE_PATH_SELECTION.Teammate, Perks.PerkGuidePathSelection);
		Assert.False(Circuits.HasPendingReward("gold", 1));
		Assert.True(Inventory.InventoryOfItem("gold") >= gold + 35);
	}
}
