using System;
using System.IO;
using System.Linq;
using System.Reflection;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CombatTests
{
	static OpponentManager Opponents { get { return Singleton<OpponentManager>.instance; } }
	static CombatManager Combat { get { return Singleton<CombatManager>.instance; } }
	static Player Player { get { return Singleton<PlayerManager>.instance.Player; } }
	static double Coins { get { return Singleton<InventoryManager>.instance.CurrentCoins(); } }
	static double Damage { get { return Opponents.CurrentOpponent.SustainedDamage; } }

	static double PlayerHit(double damage)
	{
		return Math.Round(Player.GetCombatantType().Attacks(Opponents.CurrentOpponent.GetCombatantType(), damage));
	}

	static int KnockOut(Func<bool> until)
	{
		int knockouts = 0;
		Opponents.OnOpponentKnockedOut += (opponent, reward) => knockouts++;
		for (int i = 0; i < 1000 && !until(); i++)
		{
			Host.Play("press attack");
		}
		return knockouts;
	}

	// A part as the scene or its prefab gives it, with blank placeholders for its references.
	static T Part<T>(string prefab = null, params Type[] with) where T : MonoBehaviour
	{
		GameObject go = new GameObject(typeof(T).Name, with.Prepend(typeof(CanvasGroup)).Prepend(typeof(RectTransform)).ToArray());
		go.SetActive(false);
		T part = go.AddComponent<T>();
		Host.FillBlanks(part, go.transform);
		if (prefab != null) Resources.Register(prefab, go);
		go.SetActive(true);
		return part;
	}

	static string Shown(Component part, string text = "_text") { return part.transform.Find(text).GetComponent<Text>().text; }

	// Knocks out one-hit opponents until done, where stage 50 is beyond the player's taps.
	static void Weaken(Func<bool> done)
	{
		for (int i = 0; i < 20 && !done(); i++)
		{
			Opponents.CurrentOpponent.Setup(1, 0, 100);
			Host.Play("press attack");
			Game.Wait(0.3f);
		}
	}

	[Fact]
	public void ATapOnTheRingHitsTheOpponent()
	{
		Game.Start();
		Host.Play("tap");
		Assert.Contains(Damage, new[] { PlayerHit(Player.Damage()), PlayerHit(Player.Damage() * Player.CritDamage()) });
	}

	[Fact]
	public void TheSignatureMoveHitsHarderThenCoolsDown()
	{
		Game.Start();
		double special = PlayerHit(Player.Damage() * Player.SpecialDamageModifier());
		Assert.True(special > PlayerHit(Player.Damage() * Player.CritDamage()));
		Host.Play("press special");
		Assert.Equal(0, Damage);
		Game.Wait(1);
		Assert.Equal(special, Damage);
		Assert.True(Player.SpecialCooldownRemaining() > 0);
		Game.Wait((float)Player.SpecialCooldownRemaining() + 1);
		Assert.True(Player.SpecialCooldownRemaining() <= 0);
	}

	[Fact]
	public void AHiredTeammateDamagesTheOpponentOnItsOwn()
	{
		Game.Start();
		Host.Play("press hire");
		Game.Wait(5);
		Assert.True(Damage > 0 && Damage == Opponents.CurrentOpponent.SustainedDamageTeammates);
	}

	[Fact]
	public void TheOpponentsAttacksKnockOutTheTeam()
	{
		Game.Start();
		Host.Play("press hire");
		Teammate teammate = Combat.GetTeammate(0);
		Combat.TeammatesPaused = true;
		Opponents.CurrentOpponent.Setup(500, 1000, 1);
		int knockedOut = 0;
		Combat.OnTeammateKnockedOut += combatant => knockedOut++;
		Game.Wait(4);
		Assert.Equal(2, knockedOut);
		Assert.True(teammate.IsKnockedOut() && Player.IsKnockedOut());
		Host.Play("press attack");
		Assert.Equal(0, Damage);
	}

	[Fact]
	public void KnockoutsPayCashAndAdvanceTheMatchThenTheStage()
	{
		Game.Start();
		double reward = Opponents.RewardForKnockout(Opponents.CurrentOpponent);
		Assert.Equal(1, KnockOut(() => Opponents.Match == 2));
		Assert.Equal(reward, Coins);
		Assert.Equal(4, KnockOut(() => Opponents.Stage == 1));
		Assert.True(Opponents.Match == 1 && !Opponents.CurrentOpponent.IsBoss);
	}

	[Fact]
	public void ABossNotBeatenInTimeStartsTheFailLoopUntilChallengedAgain()
	{
		Game.Start();
		bool elapsed = false;
		Combat.OnTimeToDefeatBossElapsed += () => elapsed = true;
		Game.Wait(31);
		Assert.True(elapsed && Opponents.FailLoop);
		Assert.False(Opponents.CurrentOpponent.IsBoss);
		Host.Play("press boss");
		Assert.True(!Opponents.FailLoop && Opponents.CurrentOpponent.IsBoss && Combat.GetBossTimeRemaining() > 29);
	}

	[Fact]
	public void LevelUpsRaiseTheDamageForCashAndUnlockThePassiveSkill()
	{
		Game.Start();
		Singleton<InventoryManager>.instance.ChangeCoins(5000, false);
		Game.Wait(0.1f);
		double damage = Player.Damage();
		double cost = Player.LevelUpgradeCost();
		Host.Play("press levelup");
		Assert.Equal(2, Player.Level);
		Assert.Equal(5000 - cost, Coins);
		Assert.True(Player.Damage() > damage);
		while (Player.Level < 10)
		{
			Host.Play("press levelup");
		}
		PassiveSkill skill = Singleton<PassiveSkillManager>.instance.NextPassiveSkillForPlayer();
		damage = Player.Damage();
		Host.Play("press levelup");
		Assert.True(skill.Owned && Player.Level == 10 && Player.Damage() > damage);
	}

	[Fact]
	public void TypeMatchupsScaleDamageAndLevelThresholdsMultiplyIt()
	{
		Game.Start();
		CombatantType brawler = Singleton<ConfigManager>.instance.GetCombatentTypeById("brawler");
		Assert.Equal(150, brawler.Attacks(Singleton<ConfigManager>.instance.GetCombatentTypeById("technician"), 100));
		Assert.Equal(75, brawler.Attacks(Singleton<ConfigManager>.instance.GetCombatentTypeById("high_flyer"), 100));
		Assert.Equal(100, brawler.Attacks(brawler, 100));
		Player.SetLevel(99);
		double growth = Player.Damage(false) / Player.Damage(98, false);
		double below = Player.Damage(false);
		Player.SetLevel(100);
		Assert.Equal(2 * growth, Player.Damage(false) / below, 2);
	}

	[Fact]
	public void BossOnlyTimeChainsBossesAcrossStages()
	{
		Game.Start();
		KnockOut(() => Opponents.Stage == 1);
		Combat.AddBossOnlyTime(60);
		Assert.True(Combat.BossOnlyActive() && Opponents.FailLoop);
		Game.Wait(0.1f);
		Host.Play("press boss");
		Assert.Equal(1, KnockOut(() => Opponents.Stage == 2));
		Assert.Equal(1, Combat.BossOnlyNumDefeated);
		Assert.True(Opponents.CurrentOpponent.IsBoss);
	}

	[Fact]
	public void InASurvivalEventTheKnockedOutStayDownUntilTheEventIsLost()
	{
		string data = Game.NewDataPath();
		Game.Start(data);
		File.WriteAllText(Path.Combine(data, "live_events_schedule-prodstaging-5-2030-01-01T00-00-00"), Resources.Load<TextAsset>("Data/live_events_schedule").text.Replace("weekly_tournament", "survival_tournament"));
		Game.Start(data);
		LiveEvent survival = Singleton<LiveEventsManager>.instance.MostRelevantEvent();
		Assert.False(Combat.InSurvivalGameType(true));
		Singleton<LiveEventsManager>.instance.JoinLiveEvent(survival, null, joined => { });
		Game.Wait(0.1f);
		Assert.True(Combat.InSurvivalGameType(true));
		RestartSurvivalModeUI banner = Part<RestartSurvivalModeUI>();
		Combat.HireTeammate(Singleton<TeammateManager>.instance.TeammateForIdentifier("john_cena"), 0);
		Combat.TeammatesPaused = true;
		Opponents.CurrentOpponent.Setup(500, 1000, 1);
		Game.Wait(4);
		Assert.True(survival.lostEvent && Combat.GetTeammate(0).IsKnockedOut());
		Assert.Equal(1, banner.GetComponent<CanvasGroup>().alpha);
		Game.Wait(60);
		Assert.True(Combat.GetTeammate(0).IsKnockedOut() && Player.IsKnockedOut());
		Assert.True(banner.GetComponentInChildren<Button>().interactable);
	}

	[Fact]
	public void ARivalIsPickedOnItsScheduleAndBeatingItCompletesItsMission()
	{
		RivalEncounterObjective mission = null;
		for (int seed = 0; mission == null; seed++)
		{
			UnityEngine.Random.InitState(seed);
			Game.Start();
			Game.Wait(1);
			mission = Singleton<ObjectiveManager>.instance.activeObjectives.OfType<RivalEncounterObjective>().FirstOrDefault();
		}
		Teammate rival = (Teammate)Singleton<RivalsManager>.instance.CheckAndGetCurrentRival();
		Teammate next = Singleton<RivalsManager>.instance.NextRival();
		Assert.True(rival == mission.rival && rival.CanBeRival && next.CanBeRival && rival != next && rival.MinimumGrade >= 2);
		Assert.Equal(Singleton<ConfigManager>.instance.MinimumBeatRivalStage, mission.GetAmount());
		Opponents.WarpToStage(50);
		Game.Wait(1);
		Combat.CombatPaused = false; // as the circuit-complete animation's end would; the host's MainGUI lacks its parts
		Weaken(() => Opponents.Match == 5);
		Assert.Equal(rival.Identifier, Opponents.CurrentOpponent.Identifier);
		Weaken(() => mission.completed);
		Assert.True(mission.completed && !Singleton<ObjectiveManager>.instance.activeObjectives.Contains(mission));
		try
		{
			BackendManager.timeCheatDiffMinutes = Singleton<RivalsManager>.instance.TimeLeftForCurrentRival() / 60 + 1;
			Game.Wait(11);
			Assert.Equal(next, Singleton<RivalsManager>.instance.CheckAndGetCurrentRival());
		}
		finally
		{
			BackendManager.timeCheatDiffMinutes = 0;
		}
	}

	[Fact]
	public void AnEncounterIsCalledOutThenFoughtAtItsStageAsAStrongerBoss()
	{
		Game.Start();
		_ = Singleton<EncounterManager>.instance; // the MainGUI scene's; the host doesn't create it
		Opponents.WarpToStage(8);
		Game.Wait(2);
		Encounter goldberg = Opponents.GetActiveEncounters().Single();
		Assert.Equal(goldberg.GetText(Encounter.NarrativeType.Callout), Singleton<GuideManager>.instance.GetActiveCharacterDialog().MessageText.text);
		Singleton<GuideManager>.instance.Blocker.HasBeenClicked = true;
		Opponents.WarpToStage(goldberg.EncounterStage);
		Game.Wait(1);
		Combat.CombatPaused = false; // as the circuit-complete animation's end would
		double hp = Opponents.CurrentOpponent.TotalHealth;
		Weaken(() => Opponents.Match == 5);
		Assert.Equal(goldberg.OpponentId, Opponents.CurrentOpponent.Identifier);
		Assert.True(Combat.OpponentPaused && Opponents.CurrentOpponent.TotalHealth > hp);
		Assert.Equal(goldberg.GetText(Encounter.NarrativeType.Encounter), Singleton<GuideManager>.instance.GetActiveCharacterDialog().MessageText.text);
	}

	[Fact]
	public void TapsTurnABeatenChallengersCardAndCollectItsShards_ThenTheFightGoesOn()
	{
		Game.Start();
		Opponents.WarpToStage(8);
		Game.Wait(2);
		Encounter goldberg = Opponents.GetActiveEncounters().Single();
		Singleton<GuideManager>.instance.Blocker.HasBeenClicked = true;
		Opponents.WarpToStage(goldberg.EncounterStage);
		Game.Wait(1);
		Combat.CombatPaused = false; // as the circuit-complete animation's end would
		Weaken(() => Opponents.Match == 5);
		Host.Play("tap");
		Weaken(() => Opponents.CurrentOpponent.Identifier != goldberg.OpponentId);
		string shown = "";
		Game.Wait(1);
		for (int i = 0; i < 20 && (Singleton<GuideManager>.instance.GetActiveCharacterDialog() != null || GameController.instance.revealCardDialog.isActiveAndEnabled); i++)
		{
			Host.Play("tap");
			Game.Wait(1);
			shown += Host.Texts();
		}
		Assert.Contains("CardName: Goldberg", shown);
		Assert.True(Singleton<TeammateManager>.instance.TeammateForIdentifier(goldberg.OpponentId).Fragments > 0);
		Assert.False(Combat.OpponentPaused || Combat.TeammatesPaused);
	}

	[Fact]
	public void TheRingsDisplaysShowTheMatchAndTheBossTimeAndTapOutGivesUpTheBoss()
	{
		Game.Start();
		Singleton<GuideManager>.instance.GuideFinish(false);
		MatchBar bar = Part<MatchBar>(null, typeof(Image));
		BossTimer timer = Part<BossTimer>();
		TapOutButton tapOut = Part<TapOutButton>(null, typeof(Button));
		Game.Wait(1.1f);
		Assert.Equal("1/5", Shown(bar));
		Assert.Equal(Combat.GetBossTimeRemaining(), double.Parse(Shown(timer).Split(':').Last()), 0);
		KnockOut(() => Opponents.Stage == 1);
		Game.Wait(1);
		Assert.True(Shown(bar) == "1/5" && bar.GetComponent<Image>().fillAmount == 0.2f && !timer.gameObject.activeSelf);
		KnockOut(() => Opponents.CurrentOpponent.IsBoss);
		Game.Wait(0.5f);
		Assert.True(Shown(bar) == "5/5" && timer.gameObject.activeSelf && tapOut.gameObject.activeSelf);
		tapOut.OnClick();
		Game.Wait(0.5f);
		Assert.True(Opponents.FailLoop && !timer.gameObject.activeSelf);
	}
}
