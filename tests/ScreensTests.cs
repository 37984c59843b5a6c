using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using I2.Loc;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ScreensTests
{
	// A dialog's content as its prefab holds it: the part with blank fields, its texts localized.
	static T Content<T>(string path, Action<T> scene = null) where T : MonoBehaviour
	{
		GameObject go = new GameObject(path, typeof(RectTransform));
		go.SetActive(false);
		T part = go.AddComponent<T>();
		if (scene != null) scene(part);
		MainGuiTests.Fill(part);
		Localized(go);
		Resources.Register(path, go);
		return part;
	}

	static void Localized(GameObject go)
	{
		foreach (Text text in go.GetComponentsInChildren<Text>(true)) { text.gameObject.AddComponent<Localize>(); text.gameObject.AddComponent<LocalizationParamsManager>(); }
		foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true))
			foreach (FieldInfo field in mb.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
				if (field.FieldType == typeof(ButtonStyle)) field.SetValue(mb, new ButtonStyle());
	}

	// A button with its label.
	static Button Press(string name, Transform parent, params Type[] parts)
	{
		Button button = MainGuiTests.Child(name, parent, typeof(Button)).GetComponent<Button>();
		foreach (Type part in parts) button.gameObject.AddComponent(part);
		MainGuiTests.Child(name + "Label", button.transform, typeof(Text), typeof(Localize));
		return button;
	}

	// A player past the tutorial and its guides at stage 1; then the MainGUI scene's controller starts with what it uses of its scene.
	// The type choice as its prefab holds it: a button per type, with its selection image and pulse.
	static ChooseTypeDialog ChooseType()
	{
		List<string> types = ConfigManager.instance.GetAllCombatantTypes().Select(t => t.Identifier).ToList();
		return Content<ChooseTypeDialog>("Dialogs/chooseTypeDialog", d =>
		{
			MainGuiTests.Set(d, "combatantTypes", types);
			MainGuiTests.Set(d, "typeButtons", types.Select(t => { GameObject b = MainGuiTests.Child(t, d.transform, typeof(Button), typeof(Animator)); MainGuiTests.Child("Selected", b.transform, typeof(Image)); return b.GetComponent<Button>(); }).ToList());
		});
	}

	[Fact]
	public void PrestigeFromItsDialogRunsTheSequenceBackToStageOneWithTheBonus()
	{
		GameController gc = MainGuiTests.InGame();
		InventoryManager.instance.ChangeInventory("fake_stages", 101, false);
		Content<PrestigeDialog>("Dialogs/prestigeDialog", d => MainGuiTests.Set(d, "prestigeButton", Press("Prestige", d.transform, typeof(StandardButton)).GetComponent<StandardButton>()));
		ChooseType();
		MainGuiTests.Fill(gc.postPrestigeDialog);
		Localized(gc.postPrestigeDialog.gameObject);
		gc.postPrestigeDialog.gameObject.AddComponent<CanvasGroup>();
		double bonus = PerkManager.instance.PerkPointsForPrestige(PlayerManager.instance.GetStagesCompleted());
		gc.prestigeDialog.LoadAndShow();
		Game.Wait(0.5f);
		gc.prestigeDialog.gameObject.GetComponent<PrestigeDialog>().Present(false);
		Assert.Equal("PRESTIGE 1", MainGuiTests.Field<Localize>(gc.prestigeDialog.gameObject.GetComponentInParent<GenericDialog>(), "title").GetComponent<Text>().text);
		gc.prestigeDialog.gameObject.GetComponent<PrestigeDialog>().GetComponentInChildren<StandardButton>().GetComponent<Button>().onClick.Invoke();
		Game.Wait(5);
		Assert.Equal(1, OpponentManager.instance.Stage);
		gc.chooseTypeDialog.gameObject.GetComponent<ChooseTypeDialog>().PlayButtonClicked();
		Game.Wait(5);
		Assert.False(CombatManager.instance.CombatPaused);
		Assert.Equal(1, PlayerManager.instance.NumPrestiges());
		Assert.Equal(bonus, InventoryManager.instance.InventoryOfItem("perk_point"));
	}

	// A row of tab buttons as the scene holds them, each with its panel and label.
	static List<Button> Tabs<T>(Transform row, int count) where T : TabButton
	{
		return Enumerable.Range(0, count).Select(i =>
		{
			Button button = Press("Tab" + i, row, typeof(Image));
			button.GetComponentInChildren<Text>(true).gameObject.AddComponent<Shadow>();
			button.gameObject.SetActive(false);
			MainGuiTests.Set(button.gameObject.AddComponent<T>(), "_panel", MainGuiTests.Child("Panel" + i, row.parent));
			MainGuiTests.Fill(button.GetComponent<T>());
			button.gameObject.SetActive(true);
			return button;
		}).ToList();
	}

	[Fact]
	public void PressingATabButtonShowsItsPanelAndHidesTheOthers()
	{
		Game.Start();
		GameObject menu = MainGuiTests.Child("BottomMenu", GameController.instance.hudCanvas.transform);
		menu.SetActive(false);
		List<Button> tabs = Tabs<BottomMenuButton>(menu.transform, 4);
		BottomMenu bottom = menu.AddComponent<BottomMenu>();
		menu.SetActive(true);
		List<Button> inner = Tabs<WrestlerTabButton>(MainGuiTests.Child("Buttons", MainGuiTests.Child("WrestlerTab", menu.transform.parent).transform).transform, 2);
		Game.Wait(0.1f);
		tabs[0].onClick.Invoke();
		Game.Wait(0.5f);
		Assert.Equal(BottomMenu.Tab.Player, bottom.ActiveTab());
		tabs[3].onClick.Invoke();
		Game.Wait(0.5f);
		Assert.Equal(BottomMenu.Tab.Shop, bottom.ActiveTab());
		Assert.Equal(new[] { false, false, false, true }, tabs.Select(t => t.GetComponent<BottomMenuButton>().IsPanelActive()));
		tabs[3].onClick.Invoke();
		Game.Wait(0.5f);
		Assert.Equal(BottomMenu.Tab.None, bottom.ActiveTab());
		Assert.Equal(new[] { true, false }, inner.Select(t => t.GetComponent<WrestlerTabButton>().IsPanelActive()));
		inner[1].onClick.Invoke();
		Game.Wait(0.1f);
		Assert.Equal(new[] { false, true }, inner.Select(t => t.GetComponent<WrestlerTabButton>().IsPanelActive()));
	}

	// A prize panel or leaderboard cell as the event dialog holds them: its labels localized, a prize's reward label with its icon and amount.
	static T Part<T>(Transform parent) where T : MonoBehaviour
	{
		GameObject go = MainGuiTests.Child(typeof(T).Name, parent);
		T part = go.AddComponent<T>();
		GameObject reward = MainGuiTests.Child("Reward", go.transform, typeof(Image));
		MainGuiTests.Child("Amount", reward.transform, typeof(Text));
		if (part is PrizePanel) MainGuiTests.Set(part, "rewardLabels", new List<GameObject> { reward });
		MainGuiTests.Fill(part);
		Localized(go);
		return part;
	}

	[Fact]
	public void CollectingAFinishedEventGrantsItsRewardsAndHandsThemToTheNextLootRoll()
	{
		GameController gc = MainGuiTests.InGame();
		gc.revealCardDialog = null;
		LiveEvent liveEvent = LiveEventsManager.instance.MostRelevantEvent();
		LiveEventsManager.instance.JoinLiveEvent(liveEvent, null, r => { });
		Game.Wait(0.5f);
		GenericDialog generic = MainGuiTests.Dialog("LiveEvent");
		LiveEventDialog dialog = generic.gameObject.AddComponent<LiveEventDialog>();
		List<Button> tabs = Tabs<WrestlerTabButton>(MainGuiTests.Child("Tabs", generic.transform).transform, 2);
		MainGuiTests.Set(dialog, "prizeButton", tabs[0].GetComponent<WrestlerTabButton>());
		MainGuiTests.Set(dialog, "leaderboardButton", tabs[1].GetComponent<WrestlerTabButton>());
		MainGuiTests.Set(dialog, "collectPrizePanel", Part<PrizePanel>(generic.transform));
		MainGuiTests.Set(dialog, "prizePanelPrefab", Part<PrizePanel>(null));
		MainGuiTests.Set(dialog, "leaderboardCell", Part<LeaderboardCell>(generic.transform));
		MainGuiTests.Set(dialog, "leaderboardCellPrefab", Part<LeaderboardCell>(null));
		MainGuiTests.Fill(dialog);
		foreach (ScrollRect scroll in generic.GetComponentsInChildren<ScrollRect>(true)) scroll.content = MainGuiTests.Child("Content", scroll.transform).GetComponent<RectTransform>();
		Localized(generic.gameObject);
		double coins = InventoryManager.instance.CurrentCoins(), gold = InventoryManager.instance.InventoryOfItem("gold");
		BackendManager.timeCheatDiffMinutes = liveEvent.config.duration / 60 + 1;
		try
		{
			dialog.SetLiveEvent(liveEvent);
			Game.Wait(0.5f);
			dialog.CollectButtonClicked();
		}
		finally { BackendManager.timeCheatDiffMinutes = 0; }
		Assert.True(liveEvent.ClaimedReward());
		Assert.Equal(coins + 1000, InventoryManager.instance.CurrentCoins());
		Assert.Equal(gold + 10, InventoryManager.instance.InventoryOfItem("gold"));
		Assert.Equal("gold:10 coin:1000", string.Join(" ", GameManager.instance.AdditionalGrantsForNextLootRoll.Select(g => g.Currency + ":" + g.Amount)));
		InventoryManager.instance.ChangeInventory("loot_drop-standard_pack", 1, false);
		Assert.Null(GameManager.instance.AdditionalGrantsForNextLootRoll);
	}

	[Fact]
	public void TheProfileEditRefusesBadNamesAndSetsNameMoveAndTypeIntoThePublicInfo()
	{
		GameController gc = MainGuiTests.InGame();
		Content<EditSuperstarDialog>("Dialogs/editSuperStarDialog", d =>
		{
			MainGuiTests.Set(d, "attireImages", new List<Sprite>());
			MainGuiTests.Child("Name", d.transform, typeof(Text), typeof(InputField), typeof(PlayerName));
			MainGuiTests.Child("Move", d.transform, typeof(Text), typeof(InputField), typeof(SignatureMoveName));
		});
		ChooseType();
		gc.ShowEditSuperstarDialog();
		Game.Wait(0.5f);
		PlayerName name = gc.editSuperStarDialog.gameObject.GetComponentInChildren<PlayerName>();
		string first = PlayerManager.instance.Player.Name;
		name.ChangeName("Bitch");
		name.ChangeName("");
		Assert.Equal(first, PlayerManager.instance.Player.Name);
		Assert.Equal(first, name.GetComponent<InputField>().text);
		name.ChangeName("Stone Cold");
		gc.editSuperStarDialog.gameObject.GetComponentInChildren<SignatureMoveName>().ChangeName("Stunner");
		gc.chooseTypeDialog.LoadAndShow();
		Game.Wait(0.5f);
		ChooseTypeDialog choose = gc.chooseTypeDialog.gameObject.GetComponent<ChooseTypeDialog>();
		string type = ConfigManager.instance.GetAllCombatantTypes().Select(t => t.Identifier).First(t => t != PlayerManager.instance.Player.CombatantTypeId);
		choose.GetComponentsInChildren<Button>().First(b => b.name == type).onClick.Invoke();
		choose.PlayButtonClicked();
		Game.Wait(0.5f);
		Assert.Equal(new[] { "Stone Cold", "Stunner", type }, new[] { "name", "signature_move", "combatant_type" }.Select(k => BackendManager.instance.publicInfo[k]));
		Assert.Equal(type, PlayerManager.instance.Player.CombatantTypeId);
	}

	[Fact]
	public void RestoringPurchasesFromTheSettingsUnpaidRestoresNothing()
	{
		Game.Start();
		Game.Wait(1);
		GameObject go = new GameObject("SettingsDialog", typeof(RectTransform));
		go.SetActive(false);
		SettingsDialog settings = go.AddComponent<SettingsDialog>();
		System.IO.TextWriter old = Console.Out, log = new System.IO.StringWriter();
		Console.SetOut(log);
		try { settings.RestorePurchasesPressed(); Game.Wait(1); } finally { Console.SetOut(old); }
		Assert.False(IAPManager.instance.IsInitialized());
		Assert.Contains("RestorePurchases FAIL. Not initialized.", log.ToString());
		Assert.All(InventoryManager.instance.nonconsumablePackageList, p => Assert.True(InventoryManager.instance.NonconsumablePackageIsUnowned(p)));
	}
}
