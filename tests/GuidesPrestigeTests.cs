using System.Linq;
using System.Reflection;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class GuidesPrestigeTests
{
	// The scene's dialog frame and the prestige dialog as its prefab gives it: texts, the Prestige Now button it registers for the guides.
	static void PrestigeDialog(GameController gc)
	{
		typeof(DialogManager).GetField("_emptyGenericDialog", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(DialogManager.instance, GuidesTests.Part<GenericDialog>(gc.dialogCanvas.transform, null, true, Frame));
		DialogManager.instance.genericDialog.SetDialogVisible(false);
		typeof(AsyncDialog).GetField("_resourcePath", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(gc.prestigeDialog = new AsyncDialog(), "Prefabs/PrestigeDialog");
		ButtonStyle style = new ButtonStyle();
		GuidesTests.Prefab<PrestigeDialog>("PrestigeDialog", d => {
			foreach (string f in new[] { "eventStyle", "prestigeStyle" }) typeof(PrestigeDialog).GetField(f, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(d, style);
			typeof(PrestigeDialog).GetField("prestigeButton", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(d, GuidesTests.Part<StandardButton>(d.transform, "PrestigeNowButton", true, b => {
				typeof(StandardButton).GetField("style", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(b, style);
				b.gameObject.AddComponent<ImageSheen>();
				b.gameObject.AddComponent<GuideComponentRegister>().RegistryKey = "PrestigeDialog_PrestigeNowButton";
				new GameObject("Label", typeof(RectTransform), typeof(Text), typeof(I2.Loc.Localize)).transform.SetParent(b.transform, false);
			}));
			foreach (Text text in d.GetComponentsInChildren<Text>(true)) { text.gameObject.AddComponent<I2.Loc.Localize>(); text.gameObject.AddComponent<I2.Loc.LocalizationParamsManager>(); }
		});
		Resources.Load<GameObject>("Prefabs/PrestigeDialog").SetActive(false);
	}

	static void Frame(GenericDialog dialog)
	{
		GuidesTests.Dialog(dialog);
		((Component)typeof(GenericDialog).GetField("title", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).gameObject.AddComponent<Text>();
	}

	static void Step(dynamic guide, int at)
	{
		Game.Wait(1);
		Assert.Equal(at, guide.CurrentStepIndex());
	}

	[Fact]
	public void ThePrestigeGuideLeadsToAPrestige_ThenThePostPrestigeGuidePointsAtTheTeam()
	{
		Game.Start();
		GameController gc = GuidesTests.MainGui();
		gc.revealCardDialog.gameObject.SetActive(false);
		GuideManager.instance.GuideFinish();
		foreach (dynamic done in new object[] { HireGuide.instance, HireAgainGuide.instance, HireFinalGuide.instance }) done.GuideFinish(false);
		BottomMenu menu = SceneSingleton<BottomMenu>.instance;
		Button[] tabs = Enumerable.Range(0, 4).Select(i => GuidesTests.Part<BottomMenuButton>(menu.transform, "Tab" + i, true, b => b.gameObject.AddComponent<Button>()).GetComponent<Button>()).ToArray();
		typeof(BottomMenu).GetField("tabs", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(menu, menu.GetComponentsInChildren<BottomMenuButton>());
		Transform wrestler = ((GameObject)typeof(TabButton).GetField("_panel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tabs[0].GetComponent<BottomMenuButton>())).transform;
		GuidesTests.Part<WrestlerTab>(wrestler, null, false, w => typeof(WrestlerTab).GetField("prestigeTab", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(w, GuidesTests.Part<WrestlerTabButton>(w.transform, "PrestigeTab", true, t => {
			t.gameObject.AddComponent<Button>();
			t.gameObject.AddComponent<Image>();
			new GameObject("Label", typeof(RectTransform), typeof(Text), typeof(Shadow)).transform.SetParent(t.transform, false);
			t.transform.GetChild(1).SetAsFirstSibling(); // the tab's own label comes before its panel's
			GuidesTests.Part<PrestigeButton>(((GameObject)typeof(TabButton).GetField("_panel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(t)).transform, null, true, p => {
				p.gameObject.AddComponent<Button>();
				p.gameObject.AddComponent<ImageSheen>();
				new GameObject("Label", typeof(RectTransform), typeof(Text), typeof(I2.Loc.Localize)).transform.SetParent(p.transform, false);
			});
		})));
		PrestigeDialog(gc);
		typeof(AsyncDialog).GetField("_resourcePath", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(gc.chooseTypeDialog = new AsyncDialog(), "Prefabs/ChooseType");
		GuidesTests.Prefab<ChooseTypeDialog>("ChooseType", d => {
			var types = ConfigManager.instance.GetAllCombatantTypes().Select(t => t.Identifier).ToList();
			typeof(ChooseTypeDialog).GetField("combatantTypes", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(d, types);
			typeof(ChooseTypeDialog).GetField("typeButtons", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(d, types.Select(t => GuidesTests.Part<Button>(d.transform, t, false, b => { b.gameObject.AddComponent<Animator>(); GuidesTests.Part<Image>(b.transform, "Selected"); })).ToList());
		});
		Host.FillBlanks(gc.postPrestigeDialog, gc.postPrestigeDialog.transform);
		foreach (Text text in gc.postPrestigeDialog.GetComponentsInChildren<Text>(true)) { text.gameObject.AddComponent<I2.Loc.Localize>(); text.gameObject.AddComponent<I2.Loc.LocalizationParamsManager>(); }
		gc.postPrestigeDialog.gameObject.AddComponent<CanvasGroup>();
		Singleton<InventoryManager>.instance.ChangeInventory("fake_stages", 101, false);
		GuideManager.instance.AttemptOtherGuides();
		Assert.Equal("PrestigeGuide", GuideManager.instance.ActiveGuide);
		Step(PrestigeGuide.instance, 0);
		GuidesTests.Tap(tabs[(int)BottomMenuButton.PanelType.Wrestler]);
		Step(PrestigeGuide.instance, 1);
		GuidesTests.Tap(((PrestigeButton)GuideManager.instance.ComponentForKey("PrestigeButton")).GetComponent<Button>());
		Step(PrestigeGuide.instance, 2);
		Assert.True(CombatManager.instance.OpponentPaused);
		GuidesTests.Tap(((GameObject)GuideManager.instance.ComponentForKey("PrestigeDialog_PrestigeNowButton")).GetComponent<Button>());
		Game.Wait(1);
		Assert.True(PrestigeGuide.instance.HasGuideFinished());
		for (int i = 0; i < 10 && Object.FindObjectOfType<ChooseTypeDialog>() == null; i++) Game.Wait(1);
		Object.FindObjectOfType<ChooseTypeDialog>().PlayButtonClicked();
		for (int i = 0; i < 20 && GuideManager.instance.ActiveGuide == null; i++) Game.Wait(1);
		Assert.Equal("PostPrestigeGuide", GuideManager.instance.ActiveGuide);
		Step(PostPrestigeGuide.instance, 0);
		System.Threading.Thread.Sleep(700);
		ExecuteEvents.Execute(GuideManager.instance.Spotlight.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		Game.Wait(0.5f);
		Assert.True(PostPrestigeGuide.instance.HasGuideFinished());
	}

	[Fact]
	public void TheLiveEventsGuideLeadsAPrestigedPlayerFromTheEventIconToJoinByPrestiging()
	{
		Game.Start();
		Singleton<AchievementManager>.instance.SetRecord("num_prestiges", 1);
		Singleton<OpponentManager>.instance.WarpToStage(2);
		Singleton<BackendManager>.instance.latestManifestsDownloaded = true;
		Singleton<LiveEventsManager>.instance.Initialize();
		Game.Wait(2);
		GameController gc = GuidesTests.MainGui(() => {
			GuidesTests.Part<TimedCanvasButton>(GameController.instance.hudCanvas.transform, "TimedCanvasIcon", true, b => {
				b.currentEvent = LiveEventsManager.instance.FindActiveEvent();
				foreach (Text text in b.GetComponentsInChildren<Text>(true)) text.gameObject.AddComponent<I2.Loc.Localize>();
			});
			GameController.instance.liveEventsDialog = GuidesTests.Part<LiveEventDialog>(GameController.instance.dialogCanvas.transform, null, true, d => {
				Frame(d.gameObject.AddComponent<GenericDialog>());
				foreach (Text text in d.GetComponentsInChildren<Text>(true)) { text.gameObject.AddComponent<I2.Loc.Localize>(); text.gameObject.AddComponent<I2.Loc.LocalizationParamsManager>(); }
				foreach (ScrollRect scroll in d.GetComponentsInChildren<ScrollRect>(true)) scroll.content = GuidesTests.Part<RectTransform>(scroll.transform);
			});
			GameController.instance.liveEventsDialog.gameObject.SetActive(false);
			PrestigeDialog(GameController.instance);
		});
		gc.revealCardDialog.gameObject.SetActive(false);
		Assert.Equal("LiveEventsGuide", GuideManager.instance.ActiveGuide);
		Step(LiveEventsGuide.instance, 0);
		GuidesTests.Tap((Button)GuideManager.instance.ComponentForKey("TimedCanvasButton"));
		Step(LiveEventsGuide.instance, 1);
		GuidesTests.Tap((Button)GuideManager.instance.ComponentForKey("JoinLiveEventButton"));
		Step(LiveEventsGuide.instance, 2);
		GuidesTests.TapTheBlocker();
		Game.Wait(1);
		Assert.True(LiveEventsGuide.instance.HasGuideFinished());
	}
}
