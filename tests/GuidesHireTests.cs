using System.Linq;
using I2.Loc;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

public class GuidesHireTests
{
	static Button[] tabs;
	static TeammatesTab team;

	// A card as the prefab holds it: its art, its hire, select and swap buttons (the hire button's press wired as the prefab wires it).
	static void Card(TeammatePanel card)
	{
		GuidesTests.CardArt(card.transform);
		TeammateHireButton hire = GuidesTests.Part<TeammateHireButton>(card.transform);
		hire.GetComponent<Button>().onClick.AddListener(hire.OnClick);
		GuidesTests.Part<TeammateSelectButton>(card.transform);
		GuidesTests.Part<TeammateSelectForSwapButton>(card.transform);
		GuidesTests.Localized(card);
	}

	// A player past the first tutorial with teammates hired from the debug scene, at stage 5.
	static void Start(int hired)
	{
		Game.Start();
		ReusablePrefabContainer.ClearStatic(); // as the game's ClearScene does: the card prefab of an earlier game is gone
		RevealCardDialog reveal = GuidesTests.MainGui().revealCardDialog;
		Transform skip = MainGuiTests.Field<Button>(reveal, "skipButton").transform;
		skip.SetParent(GuidesTests.Part<RectTransform>(reveal.transform, "SkipArea"), false); // the skip button's own area, which a one-card pack hides
		reveal.gameObject.SetActive(false);
		for (int i = 0; i < hired; i++) Host.Play("press hire");
		// Then what the hire guides point at in the MainGUI scene, as blank placeholders registered as the scene registers them: the bottom
		// menu's tabs, the shop with its pack categories and the pack dialog, and the teammates tab with its slots, its cards and its hire panel.
		GameController gc = GameController.instance;
		Transform hud = gc.hudCanvas.transform;
		ShopPanel shop = GuidesTests.Shop(gc);
		team = GuidesTests.Part<TeammatesTab>(hud, null, true, t => {
			MainGuiTests.Field<Image>(t, "previewPanel").gameObject.AddComponent<LocalizationParamsManager>();
			GuidesTests.Part<TeamPowerCompareLabel>(t.transform, null, true, l => l.gameObject.AddComponent<Text>());
			GuidesTests.Part<HirePanel>(t.transform, null, true, h => {
				foreach (string stat in new[] { "lvlLabel", "pwrLabel", "dmgLabel", "hpLabel" })
					MainGuiTests.Set(h, stat, GuidesTests.Part<SwapStat>(h.transform, stat, true, GuidesTests.Localized));
				GuidesTests.Part<TeammatePanel>(h.transform, "Card", true, Card);
				Transform row = GuidesTests.Part<HorizontalLayoutGroup>(h.transform).transform;
				for (int i = 0; i < 2; i++) GuidesTests.Part<SwapTeammateButton>(row, "Swap" + i, true, s => { GuidesTests.Part<Button>(s.transform); GuidesTests.Localized(s); });
			});
			SupportDeckPanel deck = GuidesTests.Part<SupportDeckPanel>(t.transform);
			for (int slot = 0; slot < 4; slot++)
				GuidesTests.Part<TeammatePanel>(deck.transform, "TeammateSlot" + (slot + 1), true, p => { MainGuiTests.Set(p, "_location", AlliedCombatantPanel.Location.TeammatesTabHired); MainGuiTests.Set(p, "_slot", slot); Card(p); });
			ScrollRect scroll = GuidesTests.Part<ScrollRect>(t.transform, "Collection");
			GuidesTests.Part<CardCollectionSection>(scroll.content, "Owned", true, c => {
				GuidesTests.Localized(c);
				GameObject stars = MainGuiTests.Field<GameObject>(c, "starBonusTextContainer");
				GuidesTests.Part<Button>(stars.transform);
				GuidesTests.Part<TextWithIcons>(stars.transform).gameObject.AddComponent<LocalizationParamsManager>();
				TeammatePanel prefab = GuidesTests.Part<TeammatePanel>(null, "TeammatePanelPrefab", true, Card);
				GuidesTests.Part<CardCollectionContainer>(c.transform, null, true, k => MainGuiTests.Set(k, "teammatePanelPrefab", prefab));
			});
		});
		team.hirePanel.gameObject.SetActive(false);
		EngineLoop.Frame(1f / 30f);
		gc.purchasePackDialog.gameObject.SetActive(false);
		tabs = GuidesTests.Tabs(null, team.gameObject, null, shop.gameObject);
		Singleton<OpponentManager>.instance.WarpToStage(5);
		Game.Wait(2);
		GuideManager.instance.GuideFinish();
		GuideManager.instance.AttemptOtherGuides();
		Game.Wait(0.5f);
	}

	// Plays the guide's steps as a player would, each step moving on, until the guide finishes with the wrestler hired in the slot.
	static void Play(dynamic guide, int slot, string wrestler)
	{
		Assert.Equal((string)guide.GetType().Name, GuideManager.instance.ActiveGuide);
		for (int n = 0; n < 12 && !guide.HasGuideFinished(); n++)
		{
			int at = guide.CurrentStepIndex();
			string step = guide.CurrentStep().GetType().Name;
			switch (step)
			{
				case "HireAnother": GuidesTests.TapTheBlocker(); break;
				case "AnotherFreePack": case "TryPremiumPack": case "AnotherPremiumPack": GuidesTests.Tap(tabs[3]); break;
				case "LetsHire": case "Awesome": case "MuchStronger": GuidesTests.Tap(tabs[1]); break;
				case "TapFreePack": GuidesTests.Tap(((CardPackButton)GuideManager.instance.ComponentForKey("FreeCardPanel")).BuyButton); break;
				case "TapPremiumPack": GuidesTests.Tap(((CardPackButton)GuideManager.instance.ComponentForKey("CardPackButton-card_pack.basic")).BuyButton); break;
				case "BuyPremiumPack": GuidesTests.Tap(((Component)GuideManager.instance.ComponentForKey("PurchasePackOptionsPanel")).GetComponentInChildren<Button>()); break;
				case "OpenFreePack": case "OpenPremiumPack":
					RevealCardDialog reveal = GameController.instance.revealCardDialog;
					for (int i = 0; i < 20 && reveal.isActiveAndEnabled; i++) { Button screen = reveal.GetComponentsInChildren<Button>().FirstOrDefault(b => b.name == "invisibutton"); if (screen != null) GuidesTests.Tap(screen); Game.Wait(1); reveal.CollectButtonPressed(); Game.Wait(1); }
					break;
				case "TapSlot": GuidesTests.Tap(((TeammatePanel)GuideManager.instance.ComponentForKey("TeammateSlot" + (slot + 1))).GetComponentInChildren<TeammateHireButton>().GetComponent<Button>()); break;
				case "TapTeammate":
					// the scroll view's on-screen trigger shows the cards (the stand-in has no 2D physics)
					foreach (OnScreenObserver cell in team.GetComponentsInChildren<OnScreenObserver>()) cell.EnteredScreen();
					TeammatePanel card = team.GetComponentsInChildren<TeammatePanel>().First(p => p.location == AlliedCombatantPanel.Location.HireableGrid && p.teammate.Identifier == wrestler);
					ExecuteEvents.Execute(card.GetComponentInChildren<TeammateSelectForSwapButton>().gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
					break;
				case "TapHire": GuidesTests.Tap(team.hirePanel.GetComponentsInChildren<SwapTeammateButton>()[0].GetComponentInChildren<Button>()); break;
			}
			Game.Wait(1.5f);
			Assert.True(guide.CurrentStepIndex() > at, step + " did not move on");
		}
		Assert.True(guide.HasGuideFinished());
		Assert.Equal(wrestler, CombatManager.instance.GetTeammate(slot).Identifier);
		Assert.False(CombatManager.instance.CombatPaused);
	}

	[Fact]
	public void TheHireGuideHiresItsFreePacksWrestler_AndTheHireAgainGuideThePremiumPacks()
	{
		Start(1);
		Play(HireGuide.instance, 1, GuideSteps.Hire.TapFreePack.FREE_WRESTLER_ID);
		GuideManager.instance.AttemptOtherGuides();
		Game.Wait(0.5f);
		Play(HireAgainGuide.instance, 2, GuideSteps.HireAgain.TapPremiumPack.FREE_WRESTLER_ID);
	}

	[Fact]
	public void TheHireFinalGuideHiresThePremiumPacksWrestlerInTheLastSlot()
	{
		Start(3);
		Play(HireFinalGuide.instance, 3, GuideSteps.HireFinal.TapPremiumPack.FREE_WRESTLER_ID);
	}
}
