using System;
using IdleEngine.Models;
using IdleEngine.Modules;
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
}
