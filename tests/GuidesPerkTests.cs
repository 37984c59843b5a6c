using System;
using System.Linq;
using IdleEngine.Modules;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class GuidesPerkTests
{
	static GameObject Panel(string name)
	{
		GameObject panel = MainGuiTests.Child(name, GameController.instance.dialogCanvas.transform);
		panel.SetActive(false);
		return panel;
	}

	// A perk collection making its perk panels from their prefab; with no parent, a prefab itself.
	static PerkCollection Perks(Transform parent)
	{
		GuidesTests.Prefab<PerkPanel>("PerkPanel", p => GuidesTests.Localized(MainGuiTests.Field<Component>(p, "lockedText")));
		PerkCollection perks = GuidesTests.Part<PerkCollection>(parent, "PerkCollection", true, c => {
			MainGuiTests.Set(c, "perkPanelPrefab", Resources.Load<GameObject>("Prefabs/PerkPanel").GetComponent<PerkPanel>());
			GuidesTests.Localized(MainGuiTests.Field<Component>(c, "headerText"));
		});
		if (parent == null) { Resources.Register("Prefabs/PerkCollection", perks.gameObject); perks.gameObject.SetActive(true); }
		return perks;
	}

	// Plays the guide's step at as the player does, and sees the guide move on.
	static void Step(dynamic guide, int at, Action play)
	{
		Assert.Equal(at, guide.CurrentStepIndex());
		play();
		Game.Wait(1.5f);
		Assert.True(guide.CurrentStepIndex() > at, "step " + at + " did not move on");
	}

	[Fact]
	public void PerkGuideCollectsFreePerkPointsAndTakesTheSuperstarPath_WhoseGuideLevelsTheDamagePerkTwice()
	{
		GameController gc = GuidesTests.Begin(null, typeof(PerkGuide), typeof(PerkGuideUpgradeSuperstar));
		// The shop tab: its free perk points item and perk point counter.
		GameObject shopTab = Panel("ShopTab"), wrestlerTab = Panel("WrestlerTab");
		ShopPanel shop = GuidesTests.Part<ShopPanel>(shopTab.transform);
		GuidesTests.Part<PerkPointContainer>(shop.transform, null, false, c => { GuidesTests.Part<Image>(c.transform); GuidesTests.Part<Image>(c.transform); });
		BoostItemPanel free = GuidesTests.Part<BoostItemPanel>(GuidesTests.Part<RectTransform>(shop.transform, "FreePerkPointsItem"), null, true, b => b.boostItemType = BoostItemPanel.BoostItemType.PerkPointsFree);
		MainGuiTests.Field<Button>(free, "buyButton").onClick.AddListener(free.BuyButtonClicked);
		// The wrestler tab's inner tabs, perks second; its perks panel scrolls the perk collections.
		Transform row = MainGuiTests.Child("Buttons", wrestlerTab.transform).transform;
		WrestlerTabButton[] inner = new[] { "Prestige", "Perks" }.Select(tab => GuidesTests.Part<WrestlerTabButton>(row, tab + "Tab", false, t => {
			t.gameObject.AddComponent<Button>(); t.gameObject.AddComponent<Image>();
			MainGuiTests.Child("Label", t.transform, typeof(Text), typeof(Shadow));
			MainGuiTests.Set(t, "_panel", MainGuiTests.Child(tab + "Panel", wrestlerTab.transform));
		})).ToArray();
		GameObject perksPanel = MainGuiTests.Field<GameObject>(inner[1], "_panel");
		inner[1].gameObject.AddComponent<GuideComponentRegister>().RegistryKey = "SuperstarTabPerksTabButton";
		perksPanel.AddComponent<GuideComponentRegister>().RegistryKey = "SuperstarTabPerksPanel";
		GuidesTests.Part<PerksScroll>(perksPanel.transform, null, true, s => {
			MainGuiTests.Set(s, "perkCollectionPrefab", Perks(null));
			GuidesTests.Localized(MainGuiTests.Field<Component>(s, "levelCapText"));
			GuidesTests.Part<ScrollRect>(s.transform, null, true, r => r.content = GuidesTests.Part<RectTransform>(r.transform, "Content", true, c => c.gameObject.AddComponent<GuideComponentRegister>().RegistryKey = "SuperstarTabPerkPanelScroll"));
		});
		Button[] tabs = GuidesTests.Tabs(wrestlerTab, null, null, shopTab);
		// The path dialog, shown in the generic dialog.
		GuidesTests.SceneDialog(gc);
		MainGuiTests.Set(gc.PerkGuideChoosePathDialog = new AsyncDialog(), "_resourcePath", "Prefabs/PerkGuideChoosePath");
		GuidesTests.Prefab<PerkGuideChoosePathUI>("PerkGuideChoosePath", u => {
			MainGuiTests.Set(u, "ParamsToReplaceBR", new I2.Loc.LocalizationParamsManager[0]);
			MainGuiTests.Set(u, "characterDialog", GuidesTests.Part<CharacterDialog>(u.transform, null, true, Host.Speaker));
		});
		// A boss past the perk tutorial's stage starts the guide.
		GuideManager.instance.SetComponentForKey("CircuitsListButton", GuidesTests.Part<RectTransform>(gc.hudCanvas.transform, "CircuitsListButton").gameObject);
		Singleton<OpponentManager>.instance.WarpToStage(28);
		GuidesTests.FinishCircuit();
		GuidesTests.KnockoutsUntilAGuideStarts();
		Assert.Equal("PerkGuide", GuideManager.instance.ActiveGuide);
		PerkGuide perk = PerkGuide.instance;
		Step(perk, 0, () => GuidesTests.Tap(tabs[(int)BottomMenu.Tab.Shop]));
		Step(perk, 1, () => GuidesTests.Tap(MainGuiTests.Field<Button>(GuideManager.instance.ComponentForKey("FreePerkPoints"), "buyButton")));
		Step(perk, 2, () => gc.PerkGuideChoosePathDialog.gameObject.GetComponent<PerkGuideChoosePathUI>().SuperstarSelected()); // as its Superstar button does
		Assert.True(perk.HasGuideFinished());
		Assert.Equal(PerkManager.PERK_GUIDE_PATH_SELECTION.Superstar, PerkManager.instance.PerkGuidePathSelection);
		GuidesTests.KnockoutsUntilAGuideStarts();
		Assert.Equal("PerkGuideUpgradeSuperstar", GuideManager.instance.ActiveGuide);
		PerkGuideUpgradeSuperstar superstar = PerkGuideUpgradeSuperstar.instance;
		Step(superstar, 0, () => GuidesTests.Tap(tabs[(int)BottomMenu.Tab.Player]));
		Step(superstar, 1, () => GuidesTests.Tap(((GameObject)GuideManager.instance.ComponentForKey("SuperstarTabPerksTabButton")).GetComponent<Button>()));
		PerkPanel damage = ((GameObject)GuideManager.instance.ComponentForKey("SuperstarTabPerkPanelScroll")).GetComponentInChildren<PerkPanel>();
		damage.levelUpButton.onClick.AddListener(damage.LevelUpPressed);
		Step(superstar, 2, () => GuidesTests.Tap(damage.levelUpButton));
		Step(superstar, 3, () => GuidesTests.Tap(damage.levelUpButton));
		Step(superstar, 4, GuidesTests.TapTheBlocker);
		Assert.True(superstar.HasGuideFinished());
		Assert.Equal(3, PerkManager.instance.PerkForIdentifier("Player-0").Level);
	}

	[Fact]
	public void OnTheTeammatePathItsGuideOpensKofisDetailsAndLevelsHisPerkTwice()
	{
		GameController gc = GuidesTests.Begin(null, typeof(PerkGuideUpgradeTeammate));
		IdleEngine.Models.Teammate kofi = Singleton<TeammateManager>.instance.TeammateForIdentifier("kofi_kingston");
		Singleton<TeammateManager>.instance.UnlockTeammate(kofi); // as his card from a pack does
		Singleton<CombatManager>.instance.HireTeammate(kofi, 0);
		GuidesTests.SceneDialog(gc);
		// The teammates tab: the support deck with Kofi's card in the first slot, its glow holding the info button; the card collection, hire panel and preview.
		GameObject teammatesTab = Panel("TeammatesTab");
		GuidesTests.Part<ScrollRect>(teammatesTab.transform, null, true, r => GuidesTests.Part<CardCollectionContainer>(r.content = GuidesTests.Part<RectTransform>(r.transform)).gameObject.SetActive(false));
		GuidesTests.Part<HirePanel>(teammatesTab.transform);
		GuidesTests.Part<TeamPowerCompareLabel>(teammatesTab.transform, null, true, l => l.gameObject.AddComponent<Text>());
		TeammatePanel card = GuidesTests.Part<TeammatePanel>(GuidesTests.Part<SupportDeckPanel>(teammatesTab.transform).transform, "TeammateSlot1", false, p => {
			MainGuiTests.Set(p, "_location", AlliedCombatantPanel.Location.TeammatesTabHired);
			foreach (Type t in new[] { typeof(TeammateSelectButton), typeof(TeammateHireButton), typeof(TeammateSelectForSwapButton) }) MainGuiTests.Child(t.Name, p.transform, typeof(Button), t);
			TeammateSelectedGlow glow = GuidesTests.Part<TeammateSelectedGlow>(p.transform, null, true, g => {
				MainGuiTests.Child("Use", g.transform, typeof(Button), typeof(UseTeammateButton)).SetActive(false);
				GuidesTests.Part<InfoButton>(MainGuiTests.Child("Buttons", g.transform, typeof(VerticalLayoutGroup)).transform, null, true, b => {
					b.gameObject.AddComponent<Button>().onClick.AddListener(b.OnClick);
					MainGuiTests.Set(b.gameObject.AddComponent<StandardButton>(), "style", new ButtonStyle());
					foreach (string style in new[] { "_infoStyle", "_upgradeStyle" }) MainGuiTests.Set(b, style, new ButtonStyle());
					MainGuiTests.Child("Label", b.transform, typeof(Text), typeof(I2.Loc.Localize));
					MainGuiTests.Child("Sheen", b.transform, typeof(Image), typeof(Mask), typeof(ImageSheen));
				});
			});
			glow.gameObject.SetActive(false);
			MainGuiTests.Set(p, "_glow", glow);
		});
		TeammatesTab tab = teammatesTab.AddComponent<TeammatesTab>();
		Host.FillBlanks(tab, teammatesTab.transform);
		GuidesTests.Localized(MainGuiTests.Field<Image>(tab, "previewPanel").gameObject.AddComponent<Text>());
		Button[] tabs = GuidesTests.Tabs(null, teammatesTab);
		// The superstar detail dialog: its perk collection down its scroll.
		MainGuiTests.Set(gc.superstarDetailDialog = new AsyncDialog(), "_resourcePath", "Prefabs/SuperstarDetail");
		GuidesTests.Prefab<SuperstarDetailDialog>("SuperstarDetail", d => {
			MainGuiTests.Set(d, "_teammatePanels", new TeammatePanel[0]);
			GuidesTests.Localized(MainGuiTests.Field<Component>(d, "levelCapText"));
			SwipeableScrollRect scroll = GuidesTests.Part<SwipeableScrollRect>(d.transform, null, true, r => r.content = GuidesTests.Part<RectTransform>(r.transform));
			MainGuiTests.Set(d, "_scrollRect", scroll);
			MainGuiTests.Set(d, "_perkCollection", Perks(scroll.content));
			d.GetComponentInChildren<PerkCollection>(true).transform.localPosition = new Vector3(0, -400); // below the card, as the layout puts it
		});
		Singleton<PerkManager>.instance.SetPerkGuidePathSelection(PerkManager.PERK_GUIDE_PATH_SELECTION.Teammate); // as the path dialog's Teammates button does
		GuidesTests.KnockoutsUntilAGuideStarts();
		Assert.Equal("PerkGuideUpgradeTeammate", GuideManager.instance.ActiveGuide);
		PerkGuideUpgradeTeammate guide = PerkGuideUpgradeTeammate.instance;
		Step(guide, 0, () => GuidesTests.Tap(tabs[(int)BottomMenu.Tab.Teammates]));
		Step(guide, 1, () => ExecuteEvents.Execute(card.GetComponentInChildren<TeammateSelectButton>().gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler));
		Step(guide, 2, () => GuidesTests.Tap(card.selectedGlow.GetComponentInChildren<Button>()));
		PerkPanel perk = ((SuperstarDetailDialog)GuideManager.instance.ComponentForKey("SuperstarDetailDialog")).GetComponentInChildren<PerkPanel>();
		perk.levelUpButton.onClick.AddListener(perk.LevelUpPressed);
		Step(guide, 3, () => GuidesTests.Tap(perk.levelUpButton));
		Step(guide, 4, () => GuidesTests.Tap(perk.levelUpButton));
		Step(guide, 5, GuidesTests.TapTheBlocker);
		Assert.True(guide.HasGuideFinished());
		Assert.Equal(3, PerkManager.instance.PerkForIdentifier("Teammate-kofi_kingston-0").Level);
	}

	[Fact]
	public void AfterAPrestigeWithBothPerkPathsPlayedThePostPerkGuideHasItsWord()
	{
		GameController gc = GuidesTests.Begin(null, typeof(PostPerkGuide));
		Singleton<InventoryManager>.instance.ChangeInventory("fake_stages", 101, false);
		GuidesTests.PrestigeScene(gc);
		gc.Prestige();
		Game.Wait(10);
		Assert.True(Singleton<PlayerManager>.instance.HasPrestiged());
		GuidesTests.KnockoutsUntilAGuideStarts();
		Assert.Equal("PostPerkGuide", GuideManager.instance.ActiveGuide);
		Step(PostPerkGuide.instance, 0, GuidesTests.TapTheBlocker);
		Assert.True(PostPerkGuide.instance.HasGuideFinished());
		Assert.Null(GuideManager.instance.ActiveGuide);
	}
}
