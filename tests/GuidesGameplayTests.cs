using System;
using System.IO;
using System.Linq;
using System.Reflection;
using IdleEngine.Guides;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GuidesGameplayTests
{
	// A game past its first tutorial, every guide finished but the ones played, the named tutorial switched on in the data folder's config.
	static GameController Begin(string on, params Type[] play)
	{
		string data = Game.NewDataPath();
		Directory.CreateDirectory(data);
		if (on != null) File.WriteAllText(Path.Combine(data, "config-prodstaging-5-2026-01-01T00-00-00.json"), File.ReadAllText(GuidesTests.Config()).Replace("\"" + on + "_tutorial_enabled\": false", "\"" + on + "_tutorial_enabled\": true"));
		Game.Start(data);
		GameController gc = GuidesTests.MainGui();
		gc.revealCardDialog.gameObject.SetActive(false);
		foreach (Type guide in typeof(GuideManager).Assembly.GetTypes().Where(g => g.BaseType != null && g.BaseType.IsGenericType && g.BaseType.GetGenericTypeDefinition() == typeof(GuidedGameplay<>) && !play.Contains(g)))
			guide.GetMethod("GuideFinish").Invoke(typeof(Singleton<>).MakeGenericType(guide).GetProperty("instance").GetValue(null), new object[] { false });
		return gc;
	}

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

	// The circuit-complete animation's placeholders, for GuidesTests.FinishCircuit.
	static void CircuitScene()
	{
		Host.FillBlanks(GuidesTests.CircuitAnimation(), GuidesTests.CircuitAnimation().transform);
		foreach (Text text in GuidesTests.CircuitAnimation().GetComponentsInChildren<Text>(true)) text.gameObject.AddComponent<I2.Loc.LocalizationParamsManager>();
	}

	[Fact]
	public void TeammateKnockoutGuide_TwoMessagesTappedThrough()
	{
		Begin("teammate_knockedout", typeof(TeammateKnockoutGuide));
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
		GameController gc = Begin("jeritron", typeof(JeritronGuide));
		CircuitScene();
		typeof(AsyncDialog).GetField("_resourcePath", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(gc.jeritronDialog = new AsyncDialog(), "Prefabs/JeritronDialog");
		typeof(DialogManager).GetField("_emptyGenericDialog", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(DialogManager.instance, GuidesTests.Part<GenericDialog>(gc.dialogCanvas.transform, null, true, GuidesTests.Dialog));
		DialogManager.instance.genericDialog.SetDialogVisible(false);
		Resources.Register("Prefabs/JeritronDialog", new GameObject("JeritronDialog", typeof(RectTransform)));
		JeritronIcon icon = GuidesTests.Part<JeritronIcon>(gc.hudCanvas.transform, null, true, j => {
			GuidesTests.Part<Button>(j.transform).onClick.AddListener(j.OnClick);
			((Text)typeof(JeritronIcon).GetField("timerText", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(j)).gameObject.AddComponent<I2.Loc.Localize>();
			typeof(JeritronIcon).GetField("staticSprites", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(j, new System.Collections.Generic.List<Sprite> { Sprite.Create(null, default, default) });
		});
		Singleton<OpponentManager>.instance.WarpToStage(ConfigManager.instance.JeritronTutorialStage);
		GuidesTests.FinishCircuit();
		GuideManager.instance.AttemptOtherGuides();
		Game.Wait(1);
		Assert.Equal("JeritronGuide", GuideManager.instance.ActiveGuide);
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
		GameController gc = Begin(null, typeof(CircuitsGuide), typeof(CircuitsFinalGuide));
		CircuitScene();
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
		Begin(null, typeof(PassiveSkillsGuide));
		PlayerPanel card = (PlayerPanel)GuideManager.instance.ComponentForKey("PlayerCard");
		GuidesTests.Part<AlliedCombatantLevelButton>(card.transform, null, false, b => {
			typeof(AlliedCombatantLevelButton).GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(b, card);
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
		GameController gc = Begin(null, typeof(ObjectivesGuide));
		GameObject goals = GuidesTests.Part<RectTransform>(gc.dialogCanvas.transform, "GoalsDialog", true, d => d.gameObject.AddComponent<GuideComponentRegister>().RegistryKey = "GoalsDialog").gameObject;
		goals.SetActive(false);
		Registered("TopHUDButtons", gc.hudCanvas.transform);
		Button achievements = Registered("AchievementsButton", gc.hudCanvas.transform, () => goals.SetActive(true));
		OpponentManager stages = Singleton<OpponentManager>.instance;
		stages.WarpToStage(ConfigManager.instance.ObjectivesTutorialStage);
		Game.Wait(2);
		for (int i = 0; i < 10 && GuideManager.instance.ActiveGuide == null; i++) { stages.KnockoutOpponent(0, 0); Game.Wait(1.2f); }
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
		GameController gc = Begin("boss_only", typeof(BossOnlyGuide));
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
