using System.Linq;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GuidesGameplayTests
{
	// A scene object the guides find by the key its GuideComponentRegister gives, a button doing what the scene wires it to.
	static Button Registered(string key, Transform parent, UnityEngine.Events.UnityAction click = null)
	{
		Button button = GuidesTests.Part<Button>(parent, key, true, b => b.gameObject.AddComponent<GuideComponentRegister>().RegistryKey = key);
		if (click != null) button.onClick.AddListener(click);
		EngineLoop.Frame(1f / 30f);
		return button;
	}

	// The guide is active at step at; a tap on its blocker moves it on.
	static void TapOn(dynamic guide, int at)
	{
		Assert.Equal(guide.GetType().Name, GuideManager.instance.ActiveGuide);
		Assert.Equal(at, guide.CurrentStepIndex());
		GuidesTests.TapTheBlocker();
		Game.Wait(1.5f);
		Assert.Equal(at + 1, guide.CurrentStepIndex());
	}

	[Fact]
	public void TeammateKnockoutGuide_TwoMessagesTappedThrough()
	{
		GuidesTests.Begin("teammate_knockedout", typeof(TeammateKnockoutGuide));
		Host.Play("press hire");
		Singleton<OpponentManager>.instance.WarpToStage(5);
		Game.Wait(2);
		Singleton<TeammateManager>.instance.GetAllTeammates().First(t => t.IsUnlocked()).SetKnockedOut();
		GuideManager.instance.AttemptOtherGuides();
		Game.Wait(0.5f);
		TapOn(TeammateKnockoutGuide.instance, 0);
		TapOn(TeammateKnockoutGuide.instance, 1);
		Assert.True(TeammateKnockoutGuide.instance.HasGuideFinished());
		Assert.Null(GuideManager.instance.ActiveGuide);
		Assert.False(CombatManager.instance.CombatPaused);
	}

	[Fact]
	public void JeritronGuide_TheIconTappedOpensTheDialog()
	{
		GameController gc = GuidesTests.Begin("jeritron", typeof(JeritronGuide));
		gc.jeritronDialog = MainGuiTests.Async("Prefabs/JeritronDialog");
		GuidesTests.SceneDialog(gc);
		Singleton<OpponentManager>.instance.WarpToStage(ConfigManager.instance.JeritronTutorialStage);
		GuidesTests.FinishCircuit();
		GuideManager.instance.AttemptOtherGuides();
		Game.Wait(1);
		Assert.Equal("JeritronGuide", GuideManager.instance.ActiveGuide);
		Assert.False(CombatManager.instance.CombatPaused); // the icon isn't on the HUD yet: the step waits for it without holding combat
		JeritronIcon icon = GuidesTests.Part<JeritronIcon>(gc.hudCanvas.transform, null, true, j => {
			GuidesTests.Part<Button>(j.transform).onClick.AddListener(j.OnClick);
			MainGuiTests.Field<Text>(j, "timerText").gameObject.AddComponent<I2.Loc.Localize>();
			MainGuiTests.Set(j, "staticSprites", new System.Collections.Generic.List<Sprite> { Sprite.Create(null, default, default) });
		});
		Game.Wait(1);
		Assert.Equal(0, JeritronGuide.instance.CurrentStepIndex());
		Assert.True(CombatManager.instance.CombatPaused);
		GuidesTests.Tap(icon.GetComponentInChildren<Button>());
		Game.Wait(1);
		Assert.True(JeritronGuide.instance.HasGuideFinished());
		Assert.False(CombatManager.instance.CombatPaused);
	}

	[Fact]
	public void CircuitsGuideAndCircuitsFinalGuide_TheListButtonTappedOpensTheRewards()
	{
		GameController gc = GuidesTests.Begin(null, typeof(CircuitsGuide), typeof(CircuitsFinalGuide));
		Button list = Registered("CircuitsListButton", gc.hudCanvas.transform, () => gc.CircuitsRewardsListingDialog.SetDialogVisible(true));
		Singleton<OpponentManager>.instance.WarpToStage(5);
		Game.Wait(2);
		GuideManager.instance.AttemptOtherGuides();
		Game.Wait(0.5f);
		TapOn(CircuitsGuide.instance, 0);
		GuidesTests.Tap(list);
		Game.Wait(0.5f);
		Assert.True(CircuitsGuide.instance.HasGuideFinished());
		Assert.False(CombatManager.instance.CombatPaused);
		gc.CircuitsRewardsListingDialog.SetDialogVisible(false);
		Singleton<OpponentManager>.instance.WarpToStage(62);
		GuidesTests.FinishCircuit();
		GuideManager.instance.AttemptOtherGuides();
		Assert.Equal("CircuitsFinalGuide", GuideManager.instance.ActiveGuide);
		Assert.Equal(0, CircuitsFinalGuide.instance.CurrentStepIndex());
		GuidesTests.Tap(list);
		Game.Wait(0.5f);
		Assert.True(CircuitsFinalGuide.instance.HasGuideFinished());
		Assert.False(CombatManager.instance.CombatPaused);
	}

	[Fact]
	public void PassiveSkillsGuide_LevelUpBuyTheSkillAndTapThrough()
	{
		GuidesTests.Begin(null, typeof(PassiveSkillsGuide));
		PlayerPanel card = (PlayerPanel)GuideManager.instance.ComponentForKey("PlayerCard");
		GuidesTests.Part<AlliedCombatantLevelButton>(card.transform, null, false, b => {
			MainGuiTests.Set(b, "owner", card);
			Host.FillBlanks(b, b.transform);
		});
		Singleton<OpponentManager>.instance.WarpToStage(ConfigManager.instance.PassiveSkillTutorialStage);
		Game.Wait(2);
		GuideManager.instance.AttemptOtherGuides();
		Game.Wait(0.5f);
		PassiveSkillsGuide guide = PassiveSkillsGuide.instance;
		Assert.Equal("PassiveSkillsGuide", GuideManager.instance.ActiveGuide);
		Assert.Equal(0, guide.CurrentStepIndex());
		for (int i = 0; i < 100 && Singleton<PlayerManager>.instance.Player.Level < guide.FirstSkill().LevelRequired; i++) Host.Play("press levelup");
		Game.Wait(1);
		Assert.Equal(1, guide.CurrentStepIndex());
		GuidesTests.TapTheBlocker();
		Game.Wait(0.5f);
		Assert.Equal(1, guide.CurrentStepIndex());
		Host.Play("press levelup");
		Assert.True(guide.FirstSkill().Owned);
		Game.Wait(1.5f);
		TapOn(guide, 2);
		Assert.True(guide.HasGuideFinished());
		Assert.False(CombatManager.instance.TeammatesPaused);
	}

	[Fact]
	public void ObjectivesGuide_TheAchievementsButtonTappedOpensTheGoals()
	{
		GameController gc = GuidesTests.Begin(null, typeof(ObjectivesGuide));
		GameObject goals = GuidesTests.Part<RectTransform>(gc.dialogCanvas.transform, "GoalsDialog", true, d => d.gameObject.AddComponent<GuideComponentRegister>().RegistryKey = "GoalsDialog").gameObject;
		goals.SetActive(false);
		Registered("TopHUDButtons", gc.hudCanvas.transform);
		Button achievements = Registered("AchievementsButton", gc.hudCanvas.transform, () => goals.SetActive(true));
		Singleton<OpponentManager>.instance.WarpToStage(ConfigManager.instance.ObjectivesTutorialStage);
		Game.Wait(2);
		GuidesTests.KnockoutsUntilAGuideStarts();
		Assert.Equal("ObjectivesGuide", GuideManager.instance.ActiveGuide);
		Assert.Equal(0, ObjectivesGuide.instance.CurrentStepIndex());
		Assert.True(CombatManager.instance.CombatPaused);
		GuidesTests.Tap(achievements);
		Game.Wait(0.5f);
		Assert.True(ObjectivesGuide.instance.HasGuideFinished());
		Assert.False(CombatManager.instance.CombatPaused);
	}

	[Fact]
	public void BossOnlyGuide_AfterPrestigesTheFightBossButtonTappedStartsTheBoss()
	{
		GameController gc = GuidesTests.Begin("boss_only", typeof(BossOnlyGuide));
		FightBossButton boss = GuidesTests.Part<FightBossButton>(gc.hudCanvas.transform, null, true, b => GuidesTests.Part<I2.Loc.Localize>(b.transform));
		boss.GetComponent<Button>().onClick.AddListener(boss.OnClick);
		for (int i = 0; i < ConfigManager.instance.BossOnlyTutorialPrestigeCount; i++) gc.PrestigeActions();
		Assert.True(CombatManager.instance.BossOnlyActive());
		Game.Wait(1);
		GuideManager.instance.AttemptOtherGuides();
		Game.Wait(0.5f);
		TapOn(BossOnlyGuide.instance, 0);
		Assert.True(CombatManager.instance.CombatPaused);
		GuidesTests.Tap(boss.GetComponent<Button>());
		Game.Wait(0.5f);
		Assert.True(Singleton<OpponentManager>.instance.CurrentOpponent.IsBoss);
		Assert.True(BossOnlyGuide.instance.HasGuideFinished());
		Assert.False(CombatManager.instance.CombatPaused);
	}
}
