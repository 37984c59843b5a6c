using System;
using System.Linq;
using System.Reflection;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class GuidesTests
{
	internal static T Part<T>(Transform parent, string name = null, bool blanks = true, Action<T> setup = null) where T : Component => Host.Part(parent, name, blanks, setup);

	static void Hud<T>(T panel, params Type[] children) where T : Component
	{
		typeof(T).GetField("_location", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(panel, AlliedCombatantPanel.Location.HUD);
		foreach (Type child in children) new GameObject(child.Name, typeof(RectTransform), child).transform.SetParent(panel.transform, false);
	}

	internal static void Prefab<T>(string path, Action<T> wire = null) where T : Component
	{
		T part = Part<T>(null, path);
		wire?.Invoke(part);
		Resources.Register("Prefabs/" + path, part.gameObject);
		part.gameObject.SetActive(true);
	}

	// A dialog frame as the scene holds it: its panel with a CanvasGroup, its title with its text.
	internal static void Dialog(GenericDialog dialog)
	{
		Host.FillBlanks(dialog, dialog.transform);
		((GameObject)typeof(GenericDialog).GetField("dialog", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).AddComponent<CanvasGroup>();
		Component title = MainGuiTests.Field<Component>(dialog, "title");
		if (title.GetComponent<Text>() == null) title.gameObject.AddComponent<Text>();
	}

	// The scene's generic dialog, hidden, on the dialog canvas.
	internal static void SceneDialog(GameController gc)
	{
		MainGuiTests.Set(DialogManager.instance, "_emptyGenericDialog", Part<GenericDialog>(gc.dialogCanvas.transform, null, true, Dialog));
		DialogManager.instance.genericDialog.SetDialogVisible(false);
	}

	internal static void Localized(Component part)
	{
		foreach (Text text in part.GetComponentsInChildren<Text>(true)) { text.gameObject.AddComponent<I2.Loc.Localize>(); text.gameObject.AddComponent<I2.Loc.LocalizationParamsManager>(); }
	}

	internal static void CardArt(Transform card) => Host.CardArt(card);

	// What the MainGUI scene and the FTUE prefabs give the guides, as blank placeholders, then the scene's GameController starts.
	internal static GameController MainGui(Action scene = null)
	{
		Prefab<TapFinger>("FTUE/TapFinger");
		Prefab<TapArrow>("FTUE/TapArrow");
		Prefab<OverlayWithCutout>("FTUE/SpotlightOverlay");
		GameObject sound = new GameObject("AudioManager");
		sound.SetActive(false);
		for (int i = 0; i < 8; i++) sound.AddComponent<AudioSource>();
		AudioManager audio = sound.AddComponent<AudioManager>();
		AudioClip clip = (AudioClip)typeof(AudioClip).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(string), typeof(float) }, null).Invoke(new object[] { "clip", 1f });
		foreach (FieldInfo f in typeof(AudioManager).GetFields())
			if (f.FieldType == typeof(AudioClip)) f.SetValue(audio, clip);
			else if (f.FieldType == typeof(System.Collections.Generic.List<AudioClip>)) f.SetValue(audio, new System.Collections.Generic.List<AudioClip> { clip });
		sound.SetActive(true);
		GameController gc = GameController.instance;
		Transform gui = gc.transform;
		gc.hideableTutorialUIElements = Enumerable.Range(0, 15).Select(i => Part<CanvasGroup>(gui, "Hideable" + i)).ToList();
		Dialog(SceneSingleton<DialogManager>.instance.genericDialog);
		gc.notifPromptDialog = new AsyncDialog();
		MainGuiTests.Set(gc.notifPromptDialog, "_resourcePath", "Prefabs/NotifPrompt");
		Prefab<NotificationPromptDialog>("NotifPrompt");
		Part<EventSystem>(gui);
		Part<CashContainer>(gc.hudCanvas.transform);
		SigMoveEpicElement sigMove = Part<SigMoveEpicElement>(null, "SigMove");
		sigMove.gameObject.AddComponent<UnityEngine.UI.Gradient>();
		Part<Text>(sigMove.transform);
		Resources.Register("placeholders/SigMove", sigMove.gameObject);
		sigMove.gameObject.SetActive(true);
		typeof(BigTextManager).GetField("sigMovePrefab", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Part<BigTextManager>(gui, null, false), sigMove);
		Part<PlayerPanel>(gui, "PlayerCard", true, p => Hud(p, typeof(AlliedCombatantImage), typeof(AlliedCombatantSpecialButton)));
		Part<TeammatePanel>(gui, "TeammateCard1", true, p => Hud(p, typeof(AlliedCombatantImage)));
		foreach (string mask in new[] { "card-mask", "button-sig_move-mask" })
			Resources.Register("Resources/Sprites/" + mask, Sprite.Create(null, default, default));
		Part<OpponentHP>(gui).GetComponentInChildren<Text>(true).gameObject.AddComponent<I2.Loc.LocalizationParamsManager>();
		scene?.Invoke();
		gc.enabled = true;
		EngineLoop.Frame(1f / 30f);
		return gc;
	}

	internal static void Tap(Button button)
	{
		ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		EngineLoop.Frame(1f / 30f);
	}

	// A tap on the guide's blocker once its dialog has shown (the blocker takes taps a second after it shows).
	static TapBlocker wired;
	internal static void TapTheBlocker()
	{
		Game.Wait(2);
		TapBlocker blocker = GuideManager.instance.Blocker;
		if (blocker != wired) blocker.GiantButton.onClick.AddListener(blocker.OnClick);
		wired = blocker;
		TimeSpan left = TimeSpan.FromSeconds(1.05) - (DateTime.Now - blocker.TimeAdded);
		if (left > TimeSpan.Zero) System.Threading.Thread.Sleep(left);
		Tap(blocker.GiantButton);
	}

	// Plays the first tutorial's current step as a player would, until the step named stop.
	static void PlayTutorial(string stop)
	{
		GuideManager guide = GuideManager.instance;
		for (int n = 0; n < 40 && !guide.HasGuideFinished() && guide.CurrentStep().GetType().Name != stop; n++)
		{
			int at = guide.CurrentStepIndex();
			switch (guide.CurrentStep().GetType().Name)
			{
				case "TapToAttack": case "TapToBeat": case "WaitSomeStages": case "KeepTapping": case "WaitSignature":
					for (int i = 0; i < 200 && guide.CurrentStepIndex() == at; i++) Host.Play("press attack");
					break;
				case "LevelPlayer": Host.Play("press levelup"); break;
				case "DoSignature": Host.Play("press special"); break;
				case "WaitLevelTeammates": Game.Wait((float)Singleton<PlayerManager>.instance.Player.SpecialDuration()); break;
				case "LevelTeammates": Singleton<TeammateManager>.instance.TeammateForIdentifier("cesaro").LevelUp(); break; // as the HUD card's level button does
				case "OpenFreePack":
					RevealCardDialog reveal = GameController.instance.revealCardDialog;
					for (int i = 0; i < 20 && reveal.isActiveAndEnabled; i++) { Tap(reveal.GetComponentsInChildren<Button>().First(b => b.name == "invisibutton")); Game.Wait(1); reveal.CollectButtonPressed(); Game.Wait(1); }
					break;
				case "PromptNotifs": Game.Wait(1); UnityEngine.Object.FindObjectOfType<NotificationPromptDialog>().NoPressed(); break;
				default:
					if (guide.Blocker != null && guide.Blocker.gameObject.activeInHierarchy) TapTheBlocker();
					break;
			}
			Game.Wait(1.5f);
			Assert.True(guide.CurrentStepIndex() > at, "step " + at + " did not move on");
		}
	}

	[Fact]
	public void FirstTutorialPlaysToItsEnd_ItsWrestlerIsBackAtARestart_ARestartPastStage1FinishesIt_AndTheHireGuideStarts()
	{
		string data = Game.NewDataPath(), early = Game.NewDataPath();
		Game.Start(data);
		MainGui();
		Assert.Equal("GuideManager", GuideManager.instance.ActiveGuide);
		PlayTutorial("FreePack");
		Assert.True(Singleton<PlayerManager>.instance.Player.Level > 1);
		Game.Leave();
		foreach (string file in System.IO.Directory.GetFiles(data, "*", System.IO.SearchOption.AllDirectories))
			System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file.Replace(data, early)));
		foreach (string file in System.IO.Directory.GetFiles(data, "*", System.IO.SearchOption.AllDirectories))
			System.IO.File.Copy(file, file.Replace(data, early));
		PlayTutorial(null);
		Assert.True(GuideManager.instance.HasGuideFinished());
		var cesaro = Singleton<TeammateManager>.instance.TeammateForIdentifier("cesaro");
		Assert.True(cesaro.Level > 1);
		var kept = (cesaro.Identifier, cesaro.Level, cesaro.Grade);
		double damage = cesaro.Damage();
		Game.Leave();
		Game.Start(data);
		Assert.True(GuideManager.instance.HasGuideFinished());
		cesaro = CombatManager.instance.GetTeammate(0);
		Assert.Equal(kept, (cesaro.Identifier, cesaro.Level, cesaro.Grade));
		Assert.True(cesaro.Damage() >= damage); // the circuit's packs granted at the start can only add stars and shards
		Game.Start(early);
		Assert.Equal(14, GuideManager.instance.CurrentStepIndex());
		MainGui();
		Game.Wait(0.5f);
		Assert.True(GuideManager.instance.HasGuideFinished());
		Assert.Equal("HireGuide", GuideManager.instance.ActiveGuide);
		Assert.IsType<GuideSteps.Hire.HireAnother>(HireGuide.instance.CurrentStep());
	}

	[Fact]
	public void OtherGuidesWaitForTheFirstTutorial_AFinishedGuideStaysFinished_AndTheSkipperGoes()
	{
		Game.Start();
		MainGui();
		GuideManager.instance.AttemptOtherGuides();
		Assert.Equal("GuideManager", GuideManager.instance.ActiveGuide);
		Assert.False(HireGuide.instance.GuideStart());
		GuideManager.instance.GuideFinish();
		Assert.Null(GuideManager.instance.ActiveGuide);
		Assert.False(GuideManager.instance.GuideStart());
		Assert.Equal(GuideManager.instance.CurrentStepIndex(), PlayerPrefs.GetInt("TutorialStep"));
		TutorialSkipper skipper = Part<TutorialSkipper>(GameController.instance.transform, null, false, k => k.gameObject.AddComponent<Canvas>());
		Game.Wait(0.1f);
		Assert.True(skipper == null);
	}

	internal static string Config([System.Runtime.CompilerServices.CallerFilePath] string file = "") => System.IO.Path.Combine(System.IO.Path.GetDirectoryName(file), "../src/Assets/Resources/Data/config.json");

	internal static CircuitCompleteAnimation CircuitAnimation() => (CircuitCompleteAnimation)typeof(GameController).GetField("CircuitCompleteAnimation", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(GameController.instance);

	// The circuit-complete flow as the game runs it: the animator's end event, the player's tap, the packs and the rewards list closed.
	internal static void FinishCircuit()
	{
		GameController gc = GameController.instance;
		for (int i = 0, clear = 0; i < 40 && clear < 4; i++)
		{
			Game.Wait(0.5f);
			clear = gc.CircuitCompletedAnimationPreppedToShow || gc.CircuitCompletedAnimationShowing || gc.revealCardDialog.isActiveAndEnabled || gc.CircuitsRewardsListingDialog.IsVisible() ? 0 : clear + 1;
			if (gc.CircuitCompletedAnimationShowing) { CircuitAnimation().TriggerCircuitAnimationComplete(); CircuitAnimation().OnClick(); }
			if (gc.revealCardDialog.isActiveAndEnabled) { Tap(gc.revealCardDialog.GetComponentsInChildren<Button>().First(b => b.name == "invisibutton")); Game.Wait(1); gc.revealCardDialog.CollectButtonPressed(); }
			if (gc.CircuitsRewardsListingDialog.IsVisible()) gc.CircuitsRewardsListingDialog.SetDialogVisible(false);
		}
	}

	// Every guide finished but the ones given.
	internal static void FinishGuidesBut(params Type[] playing)
	{
		foreach (Type guide in typeof(GuideManager).Assembly.GetTypes().Where(g => g.BaseType != null && g.BaseType.IsGenericType && g.BaseType.GetGenericTypeDefinition() == typeof(IdleEngine.Guides.GuidedGameplay<>) && !playing.Contains(g)))
			guide.GetMethod("GuideFinish").Invoke(typeof(Singleton<>).MakeGenericType(guide).GetProperty("instance").GetValue(null), new object[] { false });
	}

	// A game past its first tutorial in the MainGUI scene, every guide finished but the ones played, the named tutorial switched on in the data folder's config.
	internal static GameController Begin(string on, params Type[] play)
	{
		string data = Game.NewDataPath();
		System.IO.Directory.CreateDirectory(data);
		if (on != null) System.IO.File.WriteAllText(System.IO.Path.Combine(data, "config-prodstaging-5-2026-01-01T00-00-00.json"), System.IO.File.ReadAllText(Config()).Replace("\"" + on + "_tutorial_enabled\": false", "\"" + on + "_tutorial_enabled\": true"));
		return BeginIn(data, play);
	}

	// The same in the given data folder, with what the content server has sent there.
	internal static GameController BeginIn(string data, params Type[] play)
	{
		Game.Start(data);
		GameController gc = MainGui();
		gc.revealCardDialog.gameObject.SetActive(false);
		FinishGuidesBut(play);
		return gc;
	}

	// A pack button's prefab: the cell holding the button, its texts localized.
	static GameObject PackButton<T>() where T : MonoBehaviour
	{
		GameObject cell = new GameObject(typeof(T).Name + "Cell", typeof(RectTransform));
		Part<T>(cell.transform, null, true, b => { MainGuiTests.Set(b, "buyButton", b.gameObject.AddComponent<Button>()); Localized(b); });
		return cell;
	}

	// The shop of the MainGUI scene: its card pack, gold and perk point categories, each titled and listing its packs with the pack button prefabs,
	// and the pack dialog its card packs open. The card packs' presses are wired as their prefab wires them.
	internal static ShopPanel Shop(GameController gc)
	{
		ShopPanel shop = Part<ShopPanel>(gc.hudCanvas.transform, null, true, s => {
			foreach (string category in new[] { "cardPacks", "goldPackages", "perkPointPackages" })
				MainGuiTests.Set(s, category, Part<PackCategoryWidget>(s.transform, category, true, w => {
					Localized(w);
					MainGuiTests.Set(w, "packPanel", Part<PackCategoryContentPanel>(w.transform, null, false, p => {
						MainGuiTests.Set(p, "freePackButtonPrefab", PackButton<FreeCardPackButton>());
						MainGuiTests.Set(p, "packButtonPrefab", PackButton<CardPackButton>());
						MainGuiTests.Set(p, "packageButtonPrefab", PackButton<PackageButton>());
					}));
				}));
			gc.purchasePackDialog = Part<PurchasePackDialog>(gc.dialogCanvas.transform, null, false, d => {
				Dialog(d.gameObject.AddComponent<GenericDialog>());
				MainGuiTests.Set(d, "shopPanel", s);
				MainGuiTests.Set(d, "purchaseOptionsPanel", Part<PurchasePackOptionsPanel>(d.transform));
				MainGuiTests.Set(d, "possibleCardsPanel", Part<PurchasePackPossibleCardsPanel>(d.transform));
				MainGuiTests.Set(d, "packNameContainer", Part<CardPackNameContainer>(d.transform));
				MainGuiTests.Set(d, "bundlePreviewContainer", Part<BundlePreviewContainer>(d.transform));
				MainGuiTests.Fill(d);
				Localized(d);
			});
		});
		foreach (CardPackButton pack in shop.GetComponentsInChildren<CardPackButton>())
			pack.BuyButton.onClick.AddListener(() => typeof(CardPackButton).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(pack, null));
		return shop;
	}

	// The bottom menu's four tabs as the scene holds them, each opening its panel (a blank one where none is given), wired to the menu as its Start does.
	internal static Button[] Tabs(params GameObject[] panels)
	{
		BottomMenu menu = SceneSingleton<BottomMenu>.instance;
		Button[] tabs = Enumerable.Range(0, 4).Select(i => Part<BottomMenuButton>(menu.transform, "Tab" + i, true, b => {
			b.gameObject.AddComponent<Button>();
			if (i < panels.Length && panels[i] != null) MainGuiTests.Set(b, "_panel", panels[i]);
			b.OnTabClicked += menu.OnTabClicked;
		}).GetComponent<Button>()).ToArray();
		MainGuiTests.Set(menu, "tabs", menu.GetComponentsInChildren<BottomMenuButton>());
		return tabs;
	}

	internal static void KnockoutsUntilAGuideStarts()
	{
		for (int i = 0; i < 10 && GuideManager.instance.ActiveGuide == null; i++) { Singleton<OpponentManager>.instance.KnockoutOpponent(0, 0); Game.Wait(1.2f); }
	}

	// What a prestige shows after its sequence: the type choice as its prefab holds it, then the post-prestige dialog.
	internal static void PrestigeScene(GameController gc)
	{
		gc.chooseTypeDialog = new AsyncDialog();
		MainGuiTests.Set(gc.chooseTypeDialog, "_resourcePath", "Prefabs/ChooseType");
		Prefab<ChooseTypeDialog>("ChooseType", d => {
			var types = ConfigManager.instance.GetAllCombatantTypes().Select(t => t.Identifier).ToList();
			MainGuiTests.Set(d, "combatantTypes", types);
			MainGuiTests.Set(d, "typeButtons", types.Select(t => Part<Button>(d.transform, t, false, b => { b.gameObject.AddComponent<Animator>(); Part<Image>(b.transform, "Selected"); })).ToList());
		});
		Host.FillBlanks(gc.postPrestigeDialog, gc.postPrestigeDialog.transform);
		Localized(gc.postPrestigeDialog);
		gc.postPrestigeDialog.gameObject.AddComponent<CanvasGroup>();
	}
}
