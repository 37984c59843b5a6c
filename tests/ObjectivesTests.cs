using System;
using System.Collections.Generic;
using System.Linq;
using IdleEngine.Models;
using IdleEngine.Modules;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using Xunit;

public class ObjectivesTests
{
	static void AttackUntil(Func<bool> done)
	{
		for (int i = 0; i < 5000 && !done(); i++)
		{
			Host.Play("press attack");
		}
		Assert.True(done());
	}

	static double Item(string id) => InventoryManager.instance.InventoryOfItem(id);

	[Fact]
	public void AttacksCompleteAnObjectiveAndAnAchievementAndClaimingPays()
	{
		string data = Game.NewDataPath();
		Game.Start(data);
		Game.Wait(1);
		Objective objective = ObjectiveManager.instance.activeObjectives[0];
		Achievement achievement = AchievementManager.instance.AchievementsForIdentifier("damage")[0];
		AttackUntil(() => objective.completed && achievement.IsAchieved());
		Assert.True(BadgeManager.instance.GetItemCount(BadgeManager.BadgeLocation.ChallengeButtonReadyToClaim) >= 2);
		double gold = Item("gold");
		Assert.Equal(5, AchievementManager.instance.ClaimAchievement(achievement));
		Assert.Equal(0, AchievementManager.instance.ClaimAchievement(achievement));
		Assert.Equal(gold + 5, Item("gold"));
		double perkPoints = Item("perk_point");
		objective.Claim();
		Assert.DoesNotContain(objective, ObjectiveManager.instance.activeObjectives);
		Game.Leave();
		Game.Start(data);
		Assert.True(Item("perk_point") >= perkPoints + 5);
	}

	[Fact]
	public void ABadgeAppearsWhenAnAchievementIsAttainedAndClearsWhenSeen()
	{
		Game.Start();
		GuideManager.instance.GuideFinish(false);
		GameObject tab = new GameObject("AchievementTabBadge");
		Badge badge = tab.AddComponent<Badge>();
		typeof(Badge).GetField("location", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(badge, BadgeManager.BadgeLocation.AchievementTab);
		Game.Wait(0.1f);
		Assert.False(tab.activeSelf);
		AttackUntil(() => tab.activeSelf);
		badge.RemoveBadge();
		Assert.False(tab.activeSelf);
		Assert.Equal(0, BadgeManager.instance.GetItemCount(BadgeManager.BadgeLocation.AchievementTab));
	}

	[Fact]
	public void TheDaysDailyRewardIsAcceptedOnceAndNotTwiceTheSameDay()
	{
		string data = Game.NewDataPath();
		Game.Start(data);
		Game.Wait(1);
		DailyRewardManager daily = DailyRewardManager.instance;
		Assert.True(daily.CanShowDailyRewards() && daily.CanAcceptReward());
		Boost accepted = null;
		daily.OnAcceptBoost += (boost, result) => accepted = result ? boost : null;
		daily.AcceptDailyReward();
		Game.Wait(1);
		Assert.Equal("coin", accepted.Constant);
		Assert.Equal(500, accepted.Amount);
		Assert.False(daily.CanAcceptReward());
		Game.Leave();
		Game.Start(data);
		Game.Wait(1);
		Assert.Equal(1, DailyRewardManager.instance.DaysCheckedIn());
		Assert.False(DailyRewardManager.instance.CanAcceptReward());
	}

	// The second day: the backend has granted one day; the MainGUI scene's controller then starts and hands out the day's reward.
	[Fact]
	public void TheSecondDaysGoldIsPresentedOnEnteringTheGameAndCounted()
	{
		Game.Start();
		Host.Play("press hire");
		PlayFabClientAPI.AddUserVirtualCurrency(new AddUserVirtualCurrencyRequest { VirtualCurrency = "DG", Amount = 1 });
		DailyRewardManager.instance.GetServerInventory();
		Game.Wait(1);
		double gold = Item("gold");
		GameController gc = GuidesTests.MainGui(() => { GuidesTests.FinishGuidesBut(typeof(GuideManager)); MainGuiTests.AsyncDialogs(GameController.instance); });
		gc.revealCardDialog.gameObject.SetActive(false);
		Game.Wait(2);
		Assert.Equal(2, DailyRewardManager.instance.DaysCheckedIn());
		Assert.True(gc.revealCardDialog.isActiveAndEnabled);
		for (int i = 0; i < 10 && gc.revealCardDialog.isActiveAndEnabled; i++)
		{
			GuidesTests.Tap(gc.revealCardDialog.GetComponentsInChildren<UnityEngine.UI.Button>().First(b => b.name == "invisibutton"));
			Game.Wait(1);
			gc.revealCardDialog.CollectButtonPressed();
			Game.Wait(1);
		}
		Assert.Equal(gold + 5, InventoryManager.instance.InventoryOfItem("gold", false));
	}

	[Fact]
	public void TheDailyCycleStartsOverOnceTheIntervalHasPassed()
	{
		Game.Start();
		PlayFabClientAPI.AddUserVirtualCurrency(new AddUserVirtualCurrencyRequest { VirtualCurrency = "DP", Amount = 29 });
		PlayFabClientAPI.AddUserVirtualCurrency(new AddUserVirtualCurrencyRequest { VirtualCurrency = "DG", Amount = 7 });
		EngineLoop.SendApplicationPause(false);
		Game.Wait(2);
		Dictionary<string, int> server = null;
		PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), result => server = result.VirtualCurrency);
		Game.Wait(0.1f);
		Assert.Equal(1, server["DP"]);
		Assert.Equal(0, server["DG"]);
		Assert.Equal(0, DailyRewardManager.instance.DaysCheckedIn());
		Assert.True(DailyRewardManager.instance.CanShowDailyRewards() && DailyRewardManager.instance.CanAcceptReward());
	}

	[Fact]
	public void AFreedObjectiveSlotRefillsOnlyAfterTheWaitAndAPackObjectiveRollsItsCardOnlyWhenClaimed()
	{
		Game.Start();
		Game.Wait(1);
		Objective objective = ObjectiveManager.instance.activeObjectives[0];
		AttackUntil(() => objective.completed);
		objective.Claim();
		Game.Wait(1);
		Assert.Single(ObjectiveManager.instance.activeObjectives);
		List<Loot> rolled = new List<Loot>();
		LootTableManager.instance.OnLootRolled += (loot, table) => rolled.AddRange(loot);
		try
		{
			BackendManager.timeCheatDiffMinutes += ConfigManager.instance.ObjectiveWaitMinutes + 1;
			Game.Wait(1);
			Assert.Equal(2, ObjectiveManager.instance.activeObjectives.Count);
		}
		finally
		{
			BackendManager.timeCheatDiffMinutes = 0;
		}
		// The refill is the next story objective, whose pack comes with stages won; the other slot's random one may be a pack that attacks can't earn.
		Objective pack = ObjectiveManager.instance.activeObjectives.Last(o => o.template.rewardKind == "pack");
		Assert.Empty(rolled);
		AttackUntil(() => pack.completed);
		pack.Claim();
		Assert.Equal(pack.loot.name, rolled.Single().name);
	}

	[Fact]
	public void ARivalMissionRolledInTheRandomSlotLeavesTheRandomObjectivesAsTheyAre()
	{
		// The content server's config makes every random roll a rival mission.
		string data = Game.NewDataPath();
		System.IO.Directory.CreateDirectory(data);
		System.IO.File.WriteAllText(System.IO.Path.Combine(data, "config-prodstaging-5-2026-01-01T00-00-00.json"), System.IO.File.ReadAllText(GuidesTests.Config()).Replace("\"percent_chance_for_rival_mission\": 0.25", "\"percent_chance_for_rival_mission\": 1"));
		Game.Start(data);
		Game.Wait(1);
		Assert.Contains(ObjectiveManager.instance.activeObjectives, o => o.template.type == ObjectiveManager.RIVAL_ENCOUNTER_TEMPLATE_ID);
		Assert.DoesNotContain(MainGuiTests.Field<List<ObjectiveTemplate>>(ObjectiveManager.instance, "_randomTemplates"), t => t.type == ObjectiveManager.RIVAL_ENCOUNTER_TEMPLATE_ID);
	}

	[Fact]
	public void AnUpgradeObjectiveCountsOnlyUpgradesMadeAfterItWasGiven()
	{
		Game.Start();
		Teammate teammate = TeammateManager.instance.TeammateForIdentifier("the_rock");
		TeammateManager.instance.UpgradeTeammate(teammate);
		TeammateManager.instance.UpgradeTeammate(teammate);
		UpgradeWrestlerObjective objective = new UpgradeWrestlerObjective(new ObjectiveTemplate("upgrade_wrestler", 1, 1, null, "HardCurrency", "gold", 5), null, -1);
		Assert.Equal(0, objective.Progress());
		TeammateManager.instance.UpgradeTeammate(teammate);
		Assert.True(objective.completed);
	}

	[Fact]
	public void RecordAndPerkObjectivesAlreadyMetWhenGivenCompleteAndStopListening()
	{
		Game.Start();
		RecordObjective record = new RecordObjective(new ObjectiveTemplate("record", 0, 0, "invites_sent", "HardCurrency", "gold", 5), null, -1);
		PerkObjective perks = new PerkObjective(new ObjectiveTemplate("perks_upgraded", 0, 0, null, "HardCurrency", "gold", 5), null, -1);
		Assert.True(record.completed && perks.completed);
		Assert.DoesNotContain(record, AchievementManager.instance.OnRecordUpdated.GetInvocationList().Select(handler => handler.Target));
		Assert.DoesNotContain(perks, PerkManager.instance.OnPerkLeveledUp?.GetInvocationList().Select(handler => handler.Target) ?? new object[0]);
	}

	[Fact]
	public void TheIncentivizedObjectiveCompletesFromItsRecordAndIsNotOfferedAgainOnceClaimed()
	{
		Game.Start();
		Objective incentive = ObjectiveManager.instance.GetIncentivizedObjective();
		int readyToClaim = BadgeManager.instance.GetItemCount(BadgeManager.BadgeLocation.ChallengeButtonReadyToClaim);
		AchievementManager.instance.UpdateRecord("invites_sent", 1);
		Assert.True(incentive.completed);
		Assert.Equal(readyToClaim, BadgeManager.instance.GetItemCount(BadgeManager.BadgeLocation.ChallengeButtonReadyToClaim));
		incentive.Claim();
		Assert.Null(ObjectiveManager.instance.GetIncentivizedObjective());
	}
}
