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
		GuidesTests.SceneDialog(gc);
		MainGuiTests.Set(gc.prestigeDialog = new AsyncDialog(), "_resourcePath", "Prefabs/PrestigeDialog");
		ButtonStyle style = new ButtonStyle();
		GuidesTests.Prefab<PrestigeDialog>("PrestigeDialog", d => {
			foreach (string f in new[] { "eventStyle", "prestigeStyle" }) MainGuiTests.Set(d, f, style);
			MainGuiTests.Set(d, "prestigeButton", GuidesTests.Part<StandardButton>(d.transform, "PrestigeNowButton", true, b => {
				MainGuiTests.Set(b, "style", style);
				b.gameObject.AddComponent<ImageSheen>();
				b.gameObject.AddComponent<GuideComponentRegister>().RegistryKey = "PrestigeDialog_PrestigeNowButton";
				new GameObject("Label", typeof(RectTransform), typeof(Text), typeof(I2.Loc.Localize)).transform.SetParent(b.transform, false);
			}));
			GuidesTests.Localized(d);
		});
		Resources.Load<GameObject>("Prefabs/PrestigeDialog").SetActive(false);
	}

	static void Step(dynamic guide, int at)
	{
		Game.Wait(1);
		Assert.Equal(at, guide.CurrentStepIndex());
	}

	[Fact]
	public void ThePrestigeGuideLeadsToAPrestige_ThenThePostPrestigeGuidePointsAtTheTeam()
	{
		GameController gc = GuidesTests.Begin(null, typeof(PrestigeGuide), typeof(PostPrestigeGuide));
		Button[] tabs = GuidesTests.Tabs();
		Transform wrestler = MainGuiTests.Field<GameObject>(tabs[0].GetComponent<BottomMenuButton>(), "_panel").transform;
		GuidesTests.Part<WrestlerTab>(wrestler, null, false, w => MainGuiTests.Set(w, "prestigeTab", GuidesTests.Part<WrestlerTabButton>(w.transform, "PrestigeTab", true, t => {
			t.gameObject.AddComponent<Button>();
			t.gameObject.AddComponent<Image>();
			new GameObject("Label", typeof(RectTransform), typeof(Text), typeof(Shadow)).transform.SetParent(t.transform, false);
			t.transform.GetChild(1).SetAsFirstSibling(); // the tab's own label comes before its panel's
			GuidesTests.Part<PrestigeButton>(MainGuiTests.Field<GameObject>(t, "_panel").transform, null, true, p => {
				p.gameObject.AddComponent<Button>();
				p.gameObject.AddComponent<ImageSheen>();
				new GameObject("Label", typeof(RectTransform), typeof(Text), typeof(I2.Loc.Localize)).transform.SetParent(p.transform, false);
			});
		})));
		PrestigeDialog(gc);
		GuidesTests.PrestigeScene(gc);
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
				GuidesTests.Dialog(d.gameObject.AddComponent<GenericDialog>());
				GuidesTests.Localized(d);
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
