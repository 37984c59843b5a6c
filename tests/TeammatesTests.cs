using System.Collections.Generic;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using Xunit;

public class TeammatesTests
{
	static TeammateManager Teammates { get { return Singleton<TeammateManager>.instance; } }
	static CombatManager Combat { get { return Singleton<CombatManager>.instance; } }
	static InventoryManager Inventory { get { return Singleton<InventoryManager>.instance; } }
	static LootTableManager Loot { get { return Singleton<LootTableManager>.instance; } }

	static Teammate Start(double coins = 0, string data = null)
	{
		Game.Start(data);
		Inventory.ChangeCoins(coins);
		return Teammates.TeammateForIdentifier("john_cena");
	}

	static Loot[] Rolled(System.Action action)
	{
		Loot[] rolled = null;
		LootTableManager.LootRolledDelegate onRolled = (loot, table) => rolled = loot;
		Loot.OnLootRolled += onRolled;
		action();
		Loot.OnLootRolled -= onRolled;
		return rolled;
	}

	static Loot[] Buy(string package, bool expected = true)
	{
		return Rolled(() => Assert.Equal(expected, Inventory.PurchasePackage(Inventory.packages[package])));
	}

	[Fact]
	public void TheStartingTeammateIsHiredIntoTheFirstSlotAtItsLevelFromConfig()
	{
		Teammate cena = Start();
		Combat.HireTeammate(cena, 0);
		Assert.Same(cena, Combat.GetTeammate(0));
		Assert.Equal(Singleton<ConfigManager>.instance.GetMinLevelForSlot(0), cena.Level);
		Assert.Equal(0, Inventory.CurrentCoins());
	}

	[Fact]
	public void AHiredTeammateLevelsUpForCash()
	{
		Teammate cena = Start(1000);
		Combat.HireTeammate(cena, 0);
		double cost = cena.LevelUpgradeCost();
		Teammates.LevelUpTeammate(cena);
		Assert.Equal(2, cena.Level);
		Assert.Equal(1000 - cost, Inventory.CurrentCoins());
	}

	[Fact]
	public void FragmentsUpgradeTheGradeAndItsStarsRaiseDamage()
	{
		Teammate cena = Start();
		double boost = Singleton<BoostManager>.instance.GetConstantValue("global_damage");
		Inventory.ChangeInventory(TeammateManager.TEAMMATE_SHARD_ITEM_PREFIX + "john_cena", 25);
		Teammates.UpgradeTeammate(cena);
		Assert.Equal(2, cena.Grade);
		Assert.Equal(5, cena.Fragments);
		Assert.Equal(1 + Singleton<ConfigManager>.instance.TeammateUnlockLevelBonus, cena.Level);
		Assert.Equal(boost + Singleton<ConfigManager>.instance.DamageBonusPerStar, Singleton<BoostManager>.instance.GetConstantValue("global_damage"), 6);
	}

	[Fact]
	public void AKnockedOutTeammateIsRevivedAtOnceOrAfterTheCooldown()
	{
		Teammate cena = Start();
		Combat.HireTeammate(cena, 0);
		IAlliedCombatant revived = null;
		Combat.OnTeammateRevived += t => revived = t;
		cena.SetKnockedOut();
		Combat.ReviveTeammate(cena);
		Assert.False(cena.IsKnockedOut());
		Assert.Same(cena, revived);
		cena.SetKnockedOut();
		Game.Wait((float)Singleton<ConfigManager>.instance.TeammateKnockoutCooldown - 1);
		Assert.True(cena.IsKnockedOut());
		Game.Wait(2);
		Assert.False(cena.IsKnockedOut());
	}

	[Fact]
	public void SwappingPutsTheCardInTheSlotAtTheSlotsLevel()
	{
		Teammate cena = Start(1e6);
		Teammate rock = Teammates.TeammateForIdentifier("the_rock");
		Teammates.UnlockTeammate(rock, true);
		Combat.HireTeammate(cena, 0);
		Teammates.LevelUpTeammate(cena, 20);
		double coins = Inventory.CurrentCoins() - rock.HireCost(20);
		Combat.HireTeammate(rock, 0);
		Assert.Equal(new List<Teammate> { rock }, Combat.GetTeammates());
		Assert.Equal(20, rock.Level);
		Assert.Equal(1, cena.Level);
		Assert.Equal(coins, Inventory.CurrentCoins());
	}

	[Fact]
	public void APackGrantsWhatItsTablesRolledATeammateFirstThenFragments()
	{
		Start(500);
		Teammate rock = Teammates.TeammateForIdentifier("the_rock");
		Loot.RigOneLoot(new Loot(LootType.Wrestler, "the_rock", 1));
		Loot.RigOneLoot(new Loot(LootType.Wrestler, "the_rock", 1));
		Loot[] rolled = Buy("standard_pack");
		Assert.Equal(0, Inventory.CurrentCoins());
		Assert.Equal(3, rolled.Length);
		Loot.GrantLoot(rolled[0]);
		Assert.True(rock.IsUnlocked());
		Assert.Equal(0, rock.Fragments);
		Loot.GrantLoot(rolled[1]);
		Assert.Equal(Loot.FragmentsForDuplicate(rock), rock.Fragments);
		Loot.GrantLoot(rolled[2]);
	}

	[Fact]
	public void TwoLootDropsGainedAtOnceRollTwoWholeCards()
	{
		Start();
		Loot[] rolled = Rolled(() => Inventory.ChangeInventory("loot_drop-standard_pack", 2));
		Assert.Equal(2, rolled.Length);
		Assert.All(rolled, loot => Assert.True(loot.IsValid(), loot.ToString()));
	}

	[Fact]
	public void AFreePackRechargesAfterItsTime()
	{
		Start();
		RechargingCardManager free = Singleton<RechargingCardManager>.instance;
		Assert.Equal(2, free.UpdatePackCount());
		Assert.True(free.OpenRechargablePack());
		Assert.True(free.OpenRechargablePack());
		Assert.False(free.OpenRechargablePack());
		BackendManager.timeCheatDiffMinutes = Singleton<ConfigManager>.instance.FreePackRechargeInterval / 60 + 1;
		double packs = free.UpdatePackCount();
		BackendManager.timeCheatDiffMinutes = 0;
		Assert.Equal(1, packs);
	}

	[Fact]
	public void ALockedTeammateUnlocksWhenShardsReachTheCostOfItsMinimumGrade()
	{
		Start();
		Teammate hhh = Teammates.TeammateForIdentifier("triple_h");
		Assert.Equal(10, Loot.FragmentsForDuplicate(hhh));
		Inventory.ChangeInventory(TeammateManager.TEAMMATE_SHARD_ITEM_PREFIX + "triple_h", 19);
		Assert.False(hhh.IsUnlocked());
		Inventory.ChangeInventory(TeammateManager.TEAMMATE_SHARD_ITEM_PREFIX + "triple_h", 1);
		Assert.Equal(2, hhh.Grade);
		Assert.Equal(0, hhh.Fragments);
	}

	[Fact]
	public void APackNeedsItsPriceInItsOwnCurrency()
	{
		Start(499);
		Assert.Null(Buy("standard_pack", false));
		Assert.Equal(499, Inventory.CurrentCoins());
		Loot[] rolled = Buy("premium_pack");
		Assert.Equal(25, Inventory.InventoryOfItem("gold"));
		List<Loot> rare = Loot.FeaturedLoot("premium_pack");
		Assert.All(rolled, l => Assert.Contains(rare, r => r.UniqueIdentifier() == l.UniqueIdentifier()));
	}

	[Fact]
	public void CurrencyFromACardStaysPendingUntilRedeemed()
	{
		Start();
		Loot.GrantLoot(new Loot(LootType.SoftCurrency, "coin", 200));
		Assert.Equal(200, Inventory.CurrentCoins());
		Assert.Equal(0, Inventory.CurrentCoins(false));
		Inventory.RedeemPendingCurrency("coin", 200);
		Game.Wait(1);
		Assert.Equal(200, Inventory.CurrentCoins(false));
	}

	[Fact]
	public void LootRolledButNotPresentedIsGrantedAtTheNextStart()
	{
		string data = Game.NewDataPath();
		Start(500, data);
		Loot.RigOneLoot(new Loot(LootType.Wrestler, "the_rock", 1));
		Buy("standard_pack");
		Game.Leave();
		Game.Start(data);
		Assert.True(Teammates.TeammateForIdentifier("the_rock").IsUnlocked());
	}
}
