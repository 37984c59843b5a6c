using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using IdleEngine.Models;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class EconomyTests
{
	static BoostManager Boosts { get { return Singleton<BoostManager>.instance; } }
	static InventoryManager Inventory { get { return Singleton<InventoryManager>.instance; } }

	static Boost NewBoost(string id, double amount, string constant, double duration)
	{
		return new Boost(amount, constant, duration) { Category = "test", Identifier = id };
	}

	// Past the tutorial: a teammate hired, on to stage 1.
	static void StartPastTheTutorial()
	{
		Game.Start();
		Host.Play("press hire");
		Singleton<OpponentManager>.instance.ResetProgress();
		Assert.False(Singleton<OpponentManager>.instance.CurrentOpponent.IsBoss);
	}

	// An object of the scene MainGUI, with blank placeholders for what the scene would give it.
	static T SceneObject<T>(string name, System.Action<T> wire = null) where T : MonoBehaviour
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		go.SetActive(false);
		T component = go.AddComponent<T>();
		wire?.Invoke(component);
		Host.FillBlanks(component, go.transform);
		go.SetActive(true);
		return component;
	}

	static FieldInfo Field(object target, string name)
	{
		return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
	}

	[Fact]
	public void ABoostRaisesDamageUntilItExpires()
	{
		Game.Start();
		Player player = Singleton<PlayerManager>.instance.Player;
		double damage = player.Damage();
		Boosts.RunBoost(NewBoost("potion", 1, "player_damage", 5));
		Assert.True(player.Damage() > damage);
		Game.Wait(7);
		Assert.Equal(damage, player.Damage());
	}

	[Fact]
	public void AnIntermittentAdSpawnsOnScheduleAndAWatchedAdPaysItsReward()
	{
		StartPastTheTutorial();
		GameController controller = Singleton<GameController>.instance;
		Singleton<AdManager>.instance.adClosedCallback += controller.AdClosed;
		GuideManager.instance.GuideFinish(false);
		Field(controller, "mainCashContainer").SetValue(controller, SceneObject<CashContainer>("CashContainer"));
		GameObject prefab = new GameObject("IntermittentAd", typeof(Animator));
		prefab.SetActive(false);
		new GameObject("Case", typeof(SpriteRenderer)).transform.SetParent(prefab.transform, false);
		prefab.AddComponent<IntermittentAd>();
		IntermittentAdManager ads = SceneObject<IntermittentAdManager>("IntermittentAds", m => Field(m, "_intermittentAdPrefab").SetValue(m, prefab));
		Singleton<CombatManager>.instance.TeammatesPaused = true;
		Boosts.RunBoost(NewBoost("briefcase", -0.9, "lower_briefcase_time", Boost.InfiniteDuration));
		Game.Wait(15);
		Assert.Null(ads.GetComponentInChildren<IntermittentAd>());
		Game.Wait(5);
		Assert.NotNull(ads.GetComponentInChildren<IntermittentAd>());

		IntermittentAdReward gold = ((List<IntermittentAdReward>)Field(ads, "_rewards").GetValue(ads)).Find(r => r.requiresAd && r.boost.Constant == "gold");
		IntermittentAdDialog dialog = SceneObject<IntermittentAdDialog>("IntermittentAdDialog", d =>
		{
			d.gameObject.AddComponent<CanvasGroup>();
			GameObject watch = new GameObject("Watch", typeof(RectTransform), typeof(Image), typeof(Button), typeof(RequestAdViewButton));
			Field(watch.GetComponent<RequestAdViewButton>(), "source").SetValue(watch.GetComponent<RequestAdViewButton>(), "IntermittentAd");
			watch.transform.SetParent(d.transform, false);
			GameObject label = new GameObject("Label", typeof(RectTransform), typeof(Text), typeof(I2.Loc.Localize), typeof(I2.Loc.LocalizationParamsManager));
			label.transform.SetParent(watch.transform, false);
		});
		Game.Wait(0.1f);
		dialog.Setup(gold);
		double goldBefore = Inventory.InventoryOfItem("gold");
		dialog.OnClick();
		Assert.Equal(goldBefore, Inventory.InventoryOfItem("gold"));
		dialog.GetComponentInChildren<Button>().onClick.Invoke();
		Game.Wait(1);
		Assert.True((bool)Field(dialog, "_adWatched").GetValue(dialog));
		dialog.ClaimReward();
		Assert.Equal(goldBefore + gold.boost.Amount, Inventory.InventoryOfItem("gold"));
	}

	[Fact]
	public void ASoftCurrencyPackageIsBoughtAndAnInAppOneFailsUnpaid()
	{
		Game.Start();
		Inventory.ChangeCoins(500);
		Assert.True(Inventory.PurchasePackage(Inventory.packages["standard_pack"]));
		Assert.Equal(0, Inventory.CurrentCoins());
		Assert.Equal(3, Inventory.InventoryOfItem("loot_drop-standard_pack"));

		double gold = Inventory.InventoryOfItem("gold");
		Assert.False(Inventory.PurchasePackage(Inventory.packages["gold_small"]));
		Game.Wait(1);
		Assert.Equal(gold, Inventory.InventoryOfItem("gold"));
		Assert.Contains(Inventory.packages["starter_pack"], Inventory.GetTimedPackages());
	}

	[Fact]
	public void TimedPackagesOfTheSamePriorityAreAllOffered_AndARepeatOverlappingItselfToo()
	{
		// The content server's schedule: two packages of priority 1 from every day, the starter pack on for two days (duplicates allowed by default).
		string data = Game.NewDataPath();
		Directory.CreateDirectory(data);
		File.WriteAllText(Path.Combine(data, "package_schedule-prodstaging-5-2026-01-01T00-00-00.json"), "{\"schedule\": {\"min_window_days\": 7, \"max_window_days\": 7, \"cycles\": [{\"base_date\": \"2020-01-06T00:00:00Z\", \"cycle_days\": 1, \"items\": ["
			+ "{\"identifiers\": [\"starter_pack\"], \"start_deltas\": [0], \"durations\": [172800], \"priority\": 1},"
			+ "{\"identifiers\": [\"tournament_pack\"], \"start_deltas\": [0], \"durations\": [86400], \"priority\": 1}]}]}}");
		Game.Start(data);
		Assert.Equal(new[] { "starter_pack", "starter_pack", "tournament_pack" }, Inventory.GetTimedPackages().Select(pack => pack.Identifier).OrderBy(id => id));
	}

	// The card packs, gold and perk point packages the shop lists, shown or not.
	static string[] Listed(ShopPanel shop)
	{
		return shop.GetComponentsInChildren<CardPackButton>(true).Select(b => MainGuiTests.Field<Package>(b, "pack").Identifier)
			.Concat(shop.GetComponentsInChildren<PackageButton>(true).Select(b => MainGuiTests.Field<Package>(b, "pack").Identifier)).ToArray();
	}

	[Fact]
	public void TheShopTabListsTheCurrentCircuitsCardPacksAndTheGoldAndPerkPointPackages_AStandardPackBoughtThereOpensItsReveal()
	{
		// The content server has sent a card pack of the second circuit.
		string data = Game.NewDataPath();
		Directory.CreateDirectory(data);
		File.WriteAllText(Path.Combine(data, "package-prodstaging-5-2026-01-01T00-00-00.csv"), File.ReadAllText(Path.Combine(Path.GetDirectoryName(GuidesTests.Config()), "package.csv"))
			+ "circuit_2_pack,card_pack,,,Panels/Shop/Packs/premium_pack,Panels/Shop/Packs/premium_pack/Details,card_pack-premium_pack,coin,500,3,,,,0,,,,,3,,,0,0,circuit_2,,,loot_drop-premium_pack,3,card_pack-premium_pack,,,\n");
		GameController gc = GuidesTests.BeginIn(data);
		ShopPanel shop = GuidesTests.Shop(gc);
		Button[] tabs = GuidesTests.Tabs(null, null, null, shop.gameObject);
		EngineLoop.Frame(1f / 30f);
		GuidesTests.Tap(tabs[(int)BottomMenu.Tab.Shop]);
		Assert.Superset(new HashSet<string> { "standard_pack", "premium_pack", "card_pack.free_pack", "card_pack.basic", "gold_small", "gold_large", "perk_points_small" }, new HashSet<string>(Listed(shop)));
		Assert.DoesNotContain("circuit_2_pack", Listed(shop));
		Assert.Empty(Listed(shop).Intersect(Inventory.GetTimedPackages().Select(pack => pack.Identifier)));

		Inventory.ChangeCoins(500);
		GuidesTests.Tap(((CardPackButton)GuideManager.instance.ComponentForKey("CardPackButton-standard_pack")).BuyButton);
		GuidesTests.Tap(gc.purchasePackDialog.GetComponentInChildren<PurchasePackOptionButton>().GetComponent<Button>());
		Game.Wait(1);
		Assert.True(gc.revealCardDialog.isActiveAndEnabled);
		Assert.Equal(0, Inventory.CurrentCoins());

		Singleton<OpponentManager>.instance.WarpToStage(26);
		Game.Wait(1);
		Assert.Equal("circuit_2", CircuitsManager.instance.PlayersCurrentCircuit.Identifier);
		Assert.Contains("circuit_2_pack", Listed(shop));
	}

	[Fact]
	public void AnEventPackageIsOfferedWhileItsEventRunsAndIsBoughtWithGold()
	{
		string data = Game.NewDataPath();
		Game.Start(data);
		Loot[] cards = null;
		Singleton<LootTableManager>.instance.OnLootRolled += (loot, table) => cards = loot;
		LiveEvent tournament = Singleton<LiveEventsManager>.instance.MostRelevantEvent();
		Assert.True(tournament.IsActive());
		Package pack = Assert.Single(Inventory.GetTimedPackages("event_pack"));
		Assert.Equal(tournament.config.identifier, Assert.Single(Inventory.GetTimedPackages("event_bundle")).AssociatedEventId);
		Assert.Equal(tournament.config.identifier, pack.AssociatedEventId);
		Assert.Equal(tournament.end, pack.Expiration());
		double gold = Inventory.InventoryOfItem("gold");
		Inventory.ChangeInventory("gold", pack.CostAmount);
		Assert.True(Inventory.PurchasePackage(pack));
		Assert.Equal(gold, Inventory.InventoryOfItem("gold"));
		Assert.Equal(3, Inventory.InventoryOfItem("loot_drop-event_pack"));
		Assert.Equal(3, cards.Length);
		Assert.All(cards, card => Assert.True(card.quantity > 0 && !string.IsNullOrEmpty(card.name)));
		Game.Leave();
		Game.Start(data);
	}

	[Fact]
	public void TimeAwayPaysIdleCash()
	{
		StartPastTheTutorial();
		Singleton<GameController>.instance.idleCurrencyDialog = new AsyncDialog();
		double coins = Inventory.CurrentCoins();
		Singleton<GameManager>.instance.IdleTimePassed(60);
		Assert.Equal(coins, Inventory.CurrentCoins());
		Singleton<GameManager>.instance.IdleTimePassed(3600);
		Assert.True(Inventory.CurrentCoins() > coins);
	}

	[Fact]
	public void JeritronMultipliesKnockoutCashUntilItsBoostRunsOutAndKeepsItAcrossASave()
	{
		string data = Game.NewDataPath();
		Game.Start(data);
		JeritronManager jeritron = Singleton<JeritronManager>.instance;
		OpponentManager opponents = Singleton<OpponentManager>.instance;
		double reward = opponents.RewardForKnockout();
		jeritron.ExtendJeritronBoost();
		jeritron.ExtendJeritronBoost();
		Assert.Equal(2 * 14400, jeritron.CurrentBoost.Duration);
		Assert.Equal(reward * (jeritron.GetCurrentBonus() + 1), opponents.RewardForKnockout());
		Game.Leave();

		Game.Start(data);
		jeritron = Singleton<JeritronManager>.instance;
		Game.Wait(0.1f);
		Assert.Equal(2 * 14400, jeritron.CurrentBoost.Duration, 0);
		Singleton<BoostManager>.instance.UpdateFiniteBoosts(2 * 14400);
		Assert.Null(jeritron.CurrentBoost);
		Assert.Equal(reward, Singleton<OpponentManager>.instance.RewardForKnockout());
	}

	[Fact]
	public void BoostsOfOneSourceReplaceEachOtherWhileOthersStackScopedAndCancelled()
	{
		Game.Start();
		Constant cash = Boosts.GetConstant("bonus_knockout_cash");
		Boosts.RunBoost(NewBoost("a", 0.5, "bonus_knockout_cash", 60));
		Boosts.RunBoost(NewBoost("a", 0.25, "bonus_knockout_cash", 60));
		Assert.Equal(0.25, cash.GetCurrentValue());
		Boost boss = NewBoost("b", 1, "bonus_knockout_cash", Boost.InfiniteDuration);
		boss.ScopeCategory = "boss";
		Boosts.RunBoost(boss);
		Assert.Equal(1.25, cash.GetCurrentValue("boss"));
		Assert.Equal(0.25, cash.GetCurrentValue("jobber"));
		Assert.Equal(1, cash.GetCurrentValue("boss", null, false));
		Boosts.CancelBoost(NewBoost("a", 0, "bonus_knockout_cash", 60));
		Assert.Equal(1, cash.GetCurrentValue("boss"));
		double coins = Inventory.CurrentCoins();
		Boosts.RunBoost(NewBoost("gift", 40, "coin", 0), false);
		Assert.Equal(coins + 40, Inventory.CurrentCoins());
	}

	[Fact]
	public void WithoutEnoughCurrencyNothingIsBoughtAndABackedPurchaseOffersTheClosestPack()
	{
		Game.Start();
		Assert.False(Inventory.PurchasePackage(Inventory.packages["standard_pack"]));
		Assert.Equal(0, Inventory.InventoryOfItem("loot_drop-standard_pack"));
		Package offered = null;
		bool? answer = null;
		Inventory.ShowBackedPurchasePrompt = (closest, recommended, callback) => offered = closest;
		Inventory.AttemptBackedPurchase("gold", Inventory.InventoryOfItem("gold") + 10, ok => answer = ok);
		Assert.Equal(100, offered.Yield["gold"]);
		Inventory.AttemptBackedPurchase("gold", 10000, ok => answer = ok);
		Assert.False(answer);
	}

	[Fact]
	public void NoInAppPurchaseCanStartWhileOneIsInProgressAndAnUnpaidOneSaysSoGrantsNothingAndLetsTheNextStart()
	{
		MainGuiTests.InGame();
		MainGuiTests.PopupPrefab();
		try
		{
			StandInStore.Paid = true;
			Game.Wait(11);
			Singleton<IAPManager>.instance.InitializePurchasing();
			Game.Wait(0.1f);
			Assert.True(Singleton<GameManager>.instance.CanMakeIAPPurchase());
		}
		finally
		{
			StandInStore.Paid = false;
		}
		string failed = null;
		Inventory.OnPackagePurchaseFailed += (package, cancelled, reason) => failed = package.Identifier;
		double gold = Inventory.InventoryOfItem("gold");
		Inventory.PurchasePackage(Inventory.packages["gold_small"]);
		Assert.False(Singleton<GameManager>.instance.CanMakeIAPPurchase());
		Game.Wait(0.1f);
		Assert.Equal("gold_small", failed);
		Assert.Equal("The purchase could not be completed. Please try again.", MainGuiTests.Popup());
		Assert.True(Singleton<GameManager>.instance.CanMakeIAPPurchase());
		Assert.Equal(gold, Inventory.InventoryOfItem("gold"));
	}
}
