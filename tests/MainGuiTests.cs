using System;
using System.IO;
using System.Reflection;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MainGuiTests
{
	internal static void Fill(MonoBehaviour part) { Host.FillBlanks(part, part.transform); }
	internal static void Set(object owner, string field, object value) { owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(owner, value); }
	internal static T Field<T>(object owner, string name) => Host.Field<T>(owner, name);

	// A dialog of the MainGUI scene: hidden, its panel with a CanvasGroup, its title.
	internal static GenericDialog Dialog(string name)
	{
		GameObject go = Child(name, GameController.instance.dialogCanvas.transform, typeof(CanvasGroup));
		go.SetActive(false);
		GenericDialog dialog = go.AddComponent<GenericDialog>();
		Set(dialog, "dialog", Child("Panel", go.transform, typeof(CanvasGroup)));
		Set(dialog, "title", Child("Title", go.transform, typeof(Text), typeof(I2.Loc.Localize)).GetComponent<I2.Loc.Localize>());
		Fill(dialog);
		return dialog;
	}

	internal static GameObject Child(string name, Transform parent, params Type[] parts)
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent, false);
		foreach (Type part in parts) go.AddComponent(part);
		return go;
	}

	// An AsyncDialog as the scene sets it: the path of its content prefab.
	internal static AsyncDialog Async(string path, GameObject content = null)
	{
		AsyncDialog dialog = new AsyncDialog();
		Set(dialog, "_resourcePath", path);
		Resources.Register(path, content ?? new GameObject(path, typeof(RectTransform)));
		return dialog;
	}

	// The scene's popup prefab: a dialog with its label and buttons.
	internal static void PopupPrefab()
	{
		GenericPopup popup = Dialog("GenericPopup").gameObject.AddComponent<GenericPopup>();
		Fill(popup);
		GameController.instance.genericPopupPrefab = popup;
	}

	// What the popup on screen says; its OK then closes it.
	internal static string Popup()
	{
		GenericPopup popup = UnityEngine.Object.FindObjectOfType<GenericPopup>();
		string text = popup.label.text;
		popup.OkButtonClicked();
		Game.Wait(0.1f);
		return text;
	}

	// The controller's dialogs loaded on demand, each from its path.
	internal static void AsyncDialogs(GameController gc)
	{
		foreach (FieldInfo field in typeof(GameController).GetFields())
			if (field.FieldType == typeof(AsyncDialog)) field.SetValue(gc, Async("Dialogs/" + field.Name));
	}

	// A player past the tutorial and its guides at stage 1; then the MainGUI scene's controller starts with what it uses of its scene.
	internal static GameController InGame()
	{
		Game.Start();
		Host.Play("press hire");
		OpponentManager.instance.ResetProgress();
		GuidesTests.FinishGuidesBut(typeof(GuideManager));
		GameController gc = GameController.instance;
		gc.screenBlocker.gameObject.SetActive(false);
		Set(DialogManager.instance, "_emptyGenericDialog", Dialog("GenericDialog"));
		AsyncDialogs(gc);
		Child("Cash", gc.hudCanvas.transform, typeof(CashContainer));
		Fill(gc.hudCanvas.gameObject.AddComponent<BigTextManager>());
		foreach (string kind in new[] { "Gold", "Cash", "EventToken", "PerkPoint", "Shard" })
			Resources.Register("Prefabs/Currency/" + kind + "3D", new GameObject(kind, typeof(FloatingCurrency)));
		gc.enabled = true;
		Game.Wait(1);
		for (int i = 0; i < 20 && DialogManager.instance.IsAnyDialogShowing(); i++)
			if (gc.revealCardDialog.isActiveAndEnabled) { Host.Play("tap"); Game.Wait(1); } else Back();
		return gc;
	}

	// The app suspended while the game clock moves on by the given minutes, then resumed.
	static void Away(double minutes)
	{
		EngineLoop.SendApplicationPause(true);
		BackendManager.timeCheatDiffMinutes = minutes;
		try { EngineLoop.SendApplicationPause(false); Game.Wait(0.5f); } finally { BackendManager.timeCheatDiffMinutes = 0; }
	}

	static void Back() { Input.FeedKeyDown(KeyCode.Escape); Game.Wait(0.5f); }

	static string Log(Action run)
	{
		TextWriter old = Console.Out, log = new StringWriter();
		Console.SetOut(log);
		try { run(); return log.ToString(); } finally { Console.SetOut(old); }
	}

	[Fact]
	public void EnteringTheGamePresentsTheFirstDaysCashAndCountsItOnceCollected()
	{
		InGame();
		Assert.Equal(1, DailyRewardManager.instance.DaysCheckedIn());
		Assert.True(InventoryManager.instance.CurrentCoins(false) >= 500);
	}

	// The idle dialog's content as its prefab holds it: its Double ad button (its source named), the amount's text in its reward label, the note and the
	// Collect button's label localized.
	static GameObject IdleContent()
	{
		GameObject content = new GameObject("IdleCurrencyDialog", typeof(RectTransform));
		content.SetActive(false);
		RequestAdViewButton button = Child("Double", content.transform, typeof(Image), typeof(Button), typeof(RequestAdViewButton)).GetComponent<RequestAdViewButton>();
		Set(button, "source", "Idle");
		IdleCurrencyDialog idle = content.AddComponent<IdleCurrencyDialog>();
		Set(idle, "_doubleButton", button);
		Set(idle, "amountText", Child("Amount", Child("Reward", content.transform, typeof(IconLabel)).transform, typeof(Text)).GetComponent<Text>());
		Set(idle, "maxIncomeReachedObject", Child("Note", content.transform, typeof(Text), typeof(I2.Loc.Localize), typeof(I2.Loc.LocalizationParamsManager)));
		Fill(idle);
		Field<Button>(idle, "collectButton").GetComponentInChildren<Text>(true).gameObject.AddComponent<I2.Loc.Localize>();
		return content;
	}

	[Fact]
	public void ResumingAfterTimeAwayPaysIdleCashThroughTheController_AndItsWatchedDoubleAdPaysItAgain()
	{
		GameController gc = InGame();
		gc.idleCurrencyDialog = Async("Dialogs/idleCurrencyDialog", IdleContent());
		CombatManager.instance.CombatPaused = true;
		InventoryManager inventory = InventoryManager.instance;
		double coins = inventory.CurrentCoins();
		Away(35);
		double cash = inventory.CurrentCoins() - coins;
		Assert.True(cash > 0);
		Assert.True(gc.idleCurrencyDialog.isShowing);
		Game.Wait(3);
		Text amount = Field<Text>(gc.idleCurrencyDialog.gameObject.GetComponent<IdleCurrencyDialog>(), "amountText");
		Assert.Equal("+ " + inventory.FormatValueString(cash), amount.text);
		gc.idleCurrencyDialog.gameObject.GetComponentInChildren<RequestAdViewButton>().GetComponent<Button>().onClick.Invoke();
		Game.Wait(6);
		Assert.Equal(coins + 2 * cash, inventory.CurrentCoins());
		Assert.Equal("+ " + inventory.FormatValueString(2 * cash), amount.text);
	}

	[Fact]
	public void TheBackKeyClosesTheTopDialogFirst()
	{
		Game.Start();
		GenericDialog under = Dialog("Under"), top = Dialog("Top");
		under.SetDialogVisible(true);
		top.SetDialogVisible(true);
		Game.Wait(0.5f);
		Back();
		Assert.False(top.gameObject.activeSelf);
		Assert.True(under.gameObject.activeSelf);
		Back();
		Assert.False(under.gameObject.activeSelf);
	}

	[Fact]
	public void DateTimeCheatMovesTheGameClockOnApply()
	{
		Game.Start();
		DateTimeCheat cheat = new GameObject("DateTimeCheat", typeof(RectTransform)).AddComponent<DateTimeCheat>();
		Fill(cheat);
		Game.Wait(0.1f);
		BackendManager backend = BackendManager.instance;
		cheat.AddDay();
		Assert.Equal(backend.GetTime(false).AddDays(1).Day.ToString(), cheat.GetComponentInChildren<Text>().text);
		Assert.Equal(backend.GetTime(), backend.GetTime(true, false, true));
		try { cheat.Apply(); Assert.Equal(TimeSpan.FromDays(1), backend.GetTime() - backend.GetTime(true, false, true)); }
		finally { BackendManager.timeCheatDiffMinutes = 0; }
	}

	[Fact]
	public void ClearSceneDestroysTheSingletonsAndLoadsTheLoadingScene()
	{
		Game.Start();
		GameManager manager = GameManager.instance;
		new GameObject("ClearScene").AddComponent<ClearScene>();
		Game.Wait(0.1f);
		Assert.True(manager == null);
		Assert.Equal("LoadingScene", SceneManager.GetActiveScene().name);
	}

	// The ratings prompt of the MainGUI scene: its manager and the prompt's content prefab with its three states.
	static void Ratings()
	{
		GameObject content = new GameObject("RatingsPrompt", typeof(RectTransform));
		RatingsPrompt prompt = content.AddComponent<RatingsPrompt>();
		Fill(prompt);
		foreach (string state in new[] { "_areYouEnjoying", "_reviewGame", "_leaveFeedback" })
			Set(prompt, state, new RatingsPrompt.DialogState { gameObject = Child(state, content.transform) });
		GameObject go = new GameObject("RatingsPromptManager");
		go.SetActive(false);
		Set(go.AddComponent<RatingsPromptManager>(), "_ratingsDialog", Async("Dialogs/RatingsPrompt", content));
		go.SetActive(true);
	}

	[Fact]
	public void TheRatingsPromptShowsAfterAKnockoutPastItsStageAndSendsToTheStore()
	{
		InGame();
		Ratings();
		OpponentManager.instance.WarpToStage(20);
		Game.Wait(1);
		Assert.Null(UnityEngine.Object.FindObjectOfType<RatingsPrompt>());
		OpponentManager.instance.WarpToStage(22);
		Game.Wait(1);
		RatingsPrompt prompt = UnityEngine.Object.FindObjectOfType<RatingsPrompt>();
		prompt.OnYesClicked();
		Assert.Contains("Application.OpenURL: market://", Log(prompt.OnYesClicked));
		Assert.Equal(1, AchievementManager.instance.GetRecord("squelch_ratings_prompt"));
	}

	[Fact]
	public void SuspendingLosesABossFightAndALongSuspendRelaunches()
	{
		InGame();
		for (int i = 0; i < 60 && !OpponentManager.instance.CurrentOpponent.IsBoss; i++) Game.Wait(1);
		CombatManager.instance.CombatPaused = true;
		Assert.True(OpponentManager.instance.CurrentOpponent.IsBoss);
		Away(61);
		Assert.False(OpponentManager.instance.CurrentOpponent.IsBoss);
		Assert.Equal("ClearScene", SceneManager.GetActiveScene().name);
	}
}
