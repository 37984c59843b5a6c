/*
 * Runs a pack-opening sequence that turns a list of loot entries, plus optional extra currency
 * grants, into face-down cards that are flipped one per tap, granting each item as it is revealed.
 * PresentLoot starts PresentLootRoutine, which waits on _presentingCards so that overlapping
 * requests run one after another, builds the cards and their backs, then calls ScreenTapped to
 * start the first reveal. Every tap goes through LeaveScreenTapped, which pops the next card into
 * the PresentCard coroutine; PresentCard opens the pack, slides and flips the card, and calls
 * PresentGain to grant and animate the reward. When no cards remain it shows a sorted summary grid
 * or hides the dialog. Skipping, or disabling the dialog, drains the unrevealed cards through
 * ClearRemainingCards so their loot is still granted.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using IdleEngine.Modules;
using IdleEngine.Models;
using IdleEngine.Helpers;
using Spine.Unity;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Localize = I2.Loc.Localize;
using LocalizationParamsManager = I2.Loc.LocalizationParamsManager;
using Spine;

public class RevealCardDialog : MonoBehaviour {

	/// <summary>
	/// Name of the Spine animation; it is used as the starting animation and to look up its
	/// duration in OpenPack.
	/// </summary>
	const string revealAnimName = "pack opening";
	
	[SerializeField] private SkeletonGraphic cardRevealAnim;
	[SerializeField] private Button invisibutton;
	[SerializeField] private Button adForCardButton;
	[SerializeField] private Button collectButton;
	[SerializeField] private RectTransform cardRevealArea;
	[SerializeField] private RectTransform summaryArea;
	[SerializeField] RectTransform summaryCardContainer;
	[SerializeField] private Text summaryOverviewLabel;
	[SerializeField] GameObject scrollerGradientTop;
	[SerializeField] GameObject scrollerGradientBottom;
	[SerializeField] CardBack cardBackPrefab;
	[SerializeField] GameObject revealCardFlashPrefab;
	[SerializeField] FragmentBar fragmentBar;
	[SerializeField] Text shardProgressText;
	[SerializeField] Text upgradeAvailableText;
	[SerializeField] Text newCardText;
	[SerializeField] TextWithIcons starBonusText;
	[SerializeField] Button skipButton;
	[SerializeField] Text cardsRemainingLabel;
	[SerializeField] RectTransform gainedFragmentsContainer;
	[SerializeField] Text gainedFragmentsLabel;
	[SerializeField] Text challengerDefeatedLabel;
	[SerializeField] Text rivalDefeatedLabel;

	[SerializeField] TeammatePanel wrestlerSummaryPrefabOverride;
	[SerializeField] TeammatePanel wrestlerLootPrefabOverride;

	// Reference to physical currency containers
	private GameObject _cashContainer;
	/// <summary>
	/// Gold, token and perk containers are the parents of their text components, found in Awake;
	/// PresentGain shows at most one of them per revealed currency card.
	/// </summary>
	private GameObject _goldContainer;
	private GameObject _tokenContainer;
	private GameObject _perkPointContainer;

	/// <summary>
	/// A single anchored position shared by all four containers: it is overwritten on each
	/// ActivateCurrencyContainer and used to put a container back after it is dismissed or hidden.
	/// </summary>
	private Vector2 _containerOriginalPosition;

	/// <summary>
	/// Loot entries of the current presentation, including those granted at once without a card;
	/// OnDisable and AdCompleted read index 0 for analytics.
	/// </summary>
	private Loot[] presentedLoot;
	/// <summary>
	/// Extra grants of the current presentation; they are counted with presentedLoot to decide
	/// between the summary and closing.
	/// </summary>
	private CurrencyGrant[] currencyGrants;

	// Set if after viewing this card they should be shown an ad for another.
	private bool showFreeCardWhenDone = false;

	/// <summary>
	/// Card currently face up; null before the first reveal of a presentation and after the last,
	/// which PresentCard uses to detect a fresh pack.
	/// </summary>
	private CardPanel activeCard;
	private List<CardPanel> presentedCards; // cards, in order, that haven't been shown yet.
	private List<CardPanel> summaryCards; // cards awarded
	private GenericDialog dialog;
	private RectTransform rectTransform;
	private CardPackNameContainer packNameContainer;
	private CardInfoPanel cardInfoPanel;

	/// <summary>
	/// Holds only cards built from loot entries; cards from extra currency grants have no entry,
	/// which is how PresentGain and ClearRemainingCards tell loot-backed currency from a
	/// pre-computed grant.
	/// </summary>
	private Dictionary<CardPanel, Loot> cardToLootMap;

	/// <summary>
	/// Cached once from the card back prefab and used to size every card in SetupCardPositioning.
	/// </summary>
	private Vector2 cardSize;
	/// <summary>
	/// Handle of the running reveal, so ClearRemainingCards can stop it partway through.
	/// </summary>
	private Coroutine presentCardRoutine; 

	/// <summary>
	/// One back per presented card, filled in reverse card order; each is removed and destroyed
	/// when its card flips.
	/// </summary>
	private List<CardBack> cardBacks;

	/// <summary>
	/// Set in Awake: the first card sits at the center and the rest of the stack is offset 54 units
	/// right, tilted -15 degrees and scaled to 0.85.
	/// </summary>
	private Vector2 centerCardPosition;
	private Quaternion offCenterCardRotation;
	private Vector2 offCenterCardPosition;

	// Guard to only show one card at a time.
	private bool animating = false;

	/// <summary>
	/// While true, taps are ignored so the ad button can be seen; PauseForAddButton sets it and
	/// either it or AdCompleted clears it.
	/// </summary>
	private bool pauseForAdButton = false;
	private bool adButtonClicked = false;

	/// <summary>
	/// True from the start of a presentation until its summary is dismissed or it ends with no
	/// summary; queued PresentLootRoutine calls wait on it.
	/// </summary>
	private bool _presentingCards = false;
	/// <summary>
	/// Number of PresentLootRoutine calls still waiting; the dialog hides only when this is zero,
	/// so a queued presentation reuses the open dialog.
	/// </summary>
	private int _pendingCards = 0;

	/// <summary>
	/// Set from outside before a presentation; PresentCard shows the matching label after the first
	/// revealed card and then clears these flags.
	/// </summary>
	[HideInInspector] public bool challengerDefeatedDrop;
	[HideInInspector] public bool circuitBoss;

	// track if we watched the ad
	private bool adWatched = false;
	private static System.Action<AbstractGoTween> agd;

	/// <summary>
	/// Static flag read and cleared by PresentCard after the first revealed card, so the rival
	/// label shows once.
	/// </summary>
	static public bool RivalDefeatedReward = false;


	/// <summary>
	/// Wires the tap scrim, skip and ad buttons, finds the info panel and currency containers among
	/// the children, and fixes the stack layout values used by SetupCardPositioning.
	/// </summary>
	void Awake() {
		rectTransform = this.transform as RectTransform;
		invisibutton.onClick.AddListener(ScreenTapped);
		skipButton.onClick.AddListener(SkipButtonPressed);
		adForCardButton.GetComponent<RequestAdViewButton>().AdViewComplete += AdCompleted;
		// Records a click so PauseForAddButton keeps taps blocked until the ad result arrives in
		// AdCompleted.
		adForCardButton.onClick.AddListener(() => { adButtonClicked = true; });
		cardInfoPanel = GetComponentInChildren<CardInfoPanel>();
		packNameContainer = GetComponentInChildren<CardPackNameContainer>();

		if (packNameContainer != null) {
			packNameContainer.gameObject.SetActive(false);
		}

		// Grab reference to currency containers
		_cashContainer = GetComponentInChildren<CashContainer>().gameObject;
		_goldContainer = GetComponentInChildren<HardCurrencyText>().transform.parent.gameObject;
		_tokenContainer = GetComponentInChildren<EventTokenText>().transform.parent.gameObject;
		_perkPointContainer = GetComponentInChildren<PerkPointText>().transform.parent.gameObject;

		offCenterCardRotation = Quaternion.Euler(new Vector3(0f,0f,-15f));
		offCenterCardPosition = new Vector2(54f,-2f);
		centerCardPosition = new Vector2(0f, 0f);
	}

	/// <summary>
	/// Closing while a free pack is still waiting on its ad offer is logged as an abandoned free
	/// card; any cards not yet revealed are still granted, and combat and music are restored.
	/// </summary>
	void OnDisable() {
		if (showFreeCardWhenDone) {
			// We've closed this box so count it as an abandoned free card
			Singleton<AnalyticsManager>.instance.TagEvent("Free Pack", new Dictionary<string, object>() {
				{"Watched Ad", false},
				{"Gold Delta", ((presentedLoot[0].type == LootType.HardCurrency) ? presentedLoot[0].quantity : 0).ToString()},
				{"Perk Points Delta", ((presentedLoot[0].type == LootType.Perk) ? presentedLoot[0].quantity : 0).ToString()},
				{"Free Tokens Remaining", (int) Singleton<RechargingCardManager>.instance.UpdatePackCount()},
			});		
		}

		// If the active card is still open at the time we close the dialog, clear out the remaining cards.
		if (activeCard != null) {
			// Passes false so the drained cards go to the summary list without showing it, and
			// _presentingCards is released.
			ClearRemainingCards(false);
		}

		// unpause combat
		Singleton<CombatManager>.instance.TeammatesPaused = Singleton<CombatManager>.instance.OpponentPaused = false;

		Singleton<AudioManager>.instance.PlayBackgroundClip(null, false, 0.5f);
		Singleton<AudioManager>.instance.ChangeBackgroundMusic(null);
	}

	/// <summary>
	/// Mirror of OnDisable: pauses both sides of combat and switches to the card opening music
	/// while the dialog is up.
	/// </summary>
	void OnEnable() {
		// pause combat
		Singleton<CombatManager>.instance.TeammatesPaused = Singleton<CombatManager>.instance.OpponentPaused = true;

		Singleton<AudioManager>.instance.PlayBackgroundClip(null, false, 0.5f);
		Singleton<AudioManager>.instance.ChangeBackgroundMusic(Singleton<AudioManager>.instance.cardOpeningMusic);
	}

	/// <summary>
	/// Resets the UI and reallocates the card lists; PresentLootRoutine must call it before
	/// building cards, since every list built there is replaced here.
	/// </summary>
	public void PrepareForNewCards() {
		// Show the tap-scrim
		invisibutton.gameObject.SetActive(true);
		adForCardButton.gameObject.SetActive(false);
		collectButton.gameObject.SetActive(false);

		// clear our current state
		cardInfoPanel.SetCard(null);

		// Measured only once; later presentations reuse the cached size.
		if (cardSize == Vector2.zero) {
			cardSize = cardBackPrefab.GetComponent<RectTransform>().rect.size;
		}

		// Prepare the "gift being opened" anim
		cardRevealAnim.startingAnimation = revealAnimName;
		cardRevealAnim.Skeleton.SetAttachment("light-leak-01", null);
		cardRevealAnim.Skeleton.SetAttachment("light-leak-02", null);
		cardRevealAnim.Skeleton.SetAttachment("light-leak-03", null);
		cardRevealAnim.gameObject.SetActive(true);

		gainedFragmentsContainer.gameObject.SetActive(false);
		// The info panel starts almost invisible so the flip in PresentCard can grow it to full
		// size.
		cardInfoPanel.transform.localScale = Vector3.one * 0.01f;
		cardInfoPanel.gameObject.SetActive(true);

		// All currency containers start hidden; PresentGain slides in the one that matches a
		// revealed currency card.
		_cashContainer.SetActive(false);
		_goldContainer.SetActive(false);
		_tokenContainer.SetActive(false);
		_perkPointContainer.SetActive(false);

		presentedCards = new List<CardPanel>();
		summaryCards = new List<CardPanel>();
		cardBacks = new List<CardBack>();
		cardToLootMap = new Dictionary<CardPanel, Loot>();
	}

	/// <summary>
	/// Picks the pack skeleton. The sprite name comes from the loot table unless overridden, and
	/// its "card_pack-" prefix is removed, so an override of "card_pack-gold" gives "gold". It
	/// tries "Animations/Cards/gold/gold-pack_opening_SkeletonData", then
	/// "Animations/Cards/gold/pack_opening_SkeletonData" through the backend, and falls back to the
	/// bundled premium pack resource.
	/// </summary>
	public void PrepareCardPackAnimation(string tableID, string spriteNameOverride = null) {
		string spriteName;
		if (string.IsNullOrEmpty(spriteNameOverride)) {
			spriteName = Singleton<LootTableManager>.instance.GetSpriteName(tableID);
		} else {
			spriteName = spriteNameOverride;
		}

		spriteName = spriteName.Replace("card_pack-", string.Empty);

		var data = Singleton<BackendManager>.instance.LoadAsset<SkeletonDataAsset>("Animations/Cards/" + spriteName + "/" + spriteName + "-pack_opening_SkeletonData", false, false);
		if (data == null) {
			data = Singleton<BackendManager>.instance.LoadAsset<SkeletonDataAsset>("Animations/Cards/" + spriteName + "/" + "pack_opening_SkeletonData", false, false);
			if (data == null) {
				// Load in the new "Pack opening" animation
				data = Resources.Load<SkeletonDataAsset>("Animations/Cards/premium_pack/pack_opening_SkeletonData");
			}
		}

		// Assigning new data alone does not rebuild the graphic, so it is marked dirty and
		// reinitialized with the new skeleton.
		cardRevealAnim.skeletonDataAsset = data;
		cardRevealAnim.SetAllDirty();
		cardRevealAnim.Initialize(true);
	}

	/// <summary>
	/// A null loot list is replaced by an empty array only when extra grants are given, so a
	/// grants-only presentation can still run.
	/// </summary>
	public void PresentLoot(Loot[] lootList, string tableID, string spriteNameOverride = null, CurrencyGrant[] extraGrants = null) {
		if (lootList == null && extraGrants != null) {
			lootList = new Loot[0];
		}

		StartCoroutine(PresentLootRoutine(lootList, tableID, spriteNameOverride, extraGrants));
	}

	/// <summary>
	/// Queues behind any running presentation, builds one card per loot entry and extra grant, lays
	/// out their backs and starts the first reveal.
	/// </summary>
	public IEnumerator PresentLootRoutine(Loot[] lootList, string tableID, string spriteNameOverride = null, CurrencyGrant[] extraGrants = null) {
		// Counting up before the wait lets a finishing presentation see that another is queued and
		// keep the dialog open.
		++_pendingCards;
		while(_presentingCards) {
			yield return null;
		}
		--_pendingCards;
		// Claimed before any yield, so a second waiter resumed in the same frame still sees the
		// flag set and keeps waiting.
		_presentingCards = true;

		PrepareCardPackAnimation(tableID, spriteNameOverride);

		PrepareForNewCards();

		// Reset that we HAVEN'T watched an ad -- this might end up being fragile.
		adWatched = false;
		// Only tables starting with "free_pack" but not "free_pack_ad_view" offer the ad card:
		// "free_pack_daily" gives true, "free_pack_ad_view_2" gives false.
		showFreeCardWhenDone = tableID != null && tableID.StartsWith("free_pack") && !tableID.StartsWith("free_pack_ad_view");

		// Don't award ADD CARD button until the guide is complete;
		if (!Singleton<GuideManager>.instance.HasGuideFinished() || Singleton<GuideManager>.instance.ActiveGuide != null) {
			showFreeCardWhenDone = false;
		}

		presentedLoot = lootList;
		currencyGrants = extraGrants;

		// A loot entry with no card form is granted at once and never shown; gold and perk cards
		// also send an analytics event when built.
		for (var i = 0; i < presentedLoot.Length; i++) {
			var card = Singleton<CardManager>.instance.CardForLoot(presentedLoot[i], wrestlerLootPrefabOverride);
			if (card != null) {
				presentedCards.Add(card);
				cardToLootMap[card] = presentedLoot[i];

				if (presentedLoot[i].type == LootType.HardCurrency) {
					Singleton<AnalyticsManager>.instance.TagEvent("Gold Card Opened", new Dictionary<string, object>() {
						{"Gold Delta", presentedLoot[i].quantity},
					});		
				}
				else if (presentedLoot[i].type == LootType.Perk) {
					Singleton<AnalyticsManager>.instance.TagEvent("Perk Card Opened", new Dictionary<string, object>() {
						{"Perk Points Delta", presentedLoot[i].quantity},
					});		
				}
			} else {
				// If no card, grant immediately.
				Singleton<LootTableManager>.instance.GrantLoot(presentedLoot[i], true);
			}
		}

		// Add additional currency to the set..

		if (extraGrants != null) {
			for (int i = 0; i < extraGrants.Length; ++i) {
				var grant = extraGrants[i];
				// Extra grants become currency cards with no cardToLootMap entry; they are
				// redeemed later when revealed or drained.
				presentedCards.Add(Singleton<CardManager>.instance.CardForCurrency(grant.Currency, (int)grant.Amount));
			}
		}

		// Tables listed in the skip set keep the roll order; others are sorted only when sorting
		// is enabled in config.
		if (!Singleton<ConfigManager>.instance.SkipRewardSortLootTables.Contains(tableID)) {
			if (Singleton<ConfigManager>.instance.SortLootTables) {
				presentedCards.Sort(Singleton<CardManager>.instance.CompareCards);
			}
		}

		// Skip is offered only when there is more than one card; the back button is bound to skip
		// or to tap to match.
		skipButton.transform.parent.gameObject.SetActive(presentedCards.Count > 1);
		
		if (presentedCards.Count > 1) {
			Singleton<BackButtonManager>.instance.PushAction(SkipButtonPressed);
			// Turning off autoRemove keeps the pushed action bound across presses until HideScreen
			// pops it.
			Singleton<BackButtonManager>.instance.autoRemove = false;
			SetCardsRemaining(presentedCards.Count);
		} else {
			Singleton<BackButtonManager>.instance.PushAction(ScreenTapped);
			Singleton<BackButtonManager>.instance.autoRemove = false;

		}

		// Set the pack name in the summary panel
		var summaryPackLocalizer = summaryOverviewLabel.GetComponent<LocalizationParamsManager>();
		if (summaryPackLocalizer != null) {
			summaryPackLocalizer.SetParameterValue("CARD_PACK", "Pack", true);			
		}

		// Clear our summary cards
		summaryCardContainer.DestroyAllChildren();
		summaryArea.gameObject.SetActive(false);
		summaryArea.GetComponent<CanvasGroup>().alpha = 0;

		// Instantiate our card prefabs
		SetupCardPositioning();

		// Start!
		ScreenTapped();

		Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.packOpening);
	}

	/// <summary>
	/// Used by the tap scrim and back button; it can advance cards but never dismisses the summary,
	/// which needs the collect button.
	/// </summary>
	public void ScreenTapped() {
		LeaveScreenTapped(false);
	}

	public void CollectButtonPressed() {
		LeaveScreenTapped(true);
	}

	/// <summary>
	/// Taps are ignored during any animation or the ad pause. Otherwise the next card is revealed;
	/// with none left, the summary is dismissed if allowed; and if no summary is shown,
	/// PresentCard(null) finishes the presentation.
	/// </summary>
	void LeaveScreenTapped(bool canDismissSummary) {
		if (animating || pauseForAdButton) {
			return;
		}

		adForCardButton.gameObject.SetActive(false);

		if (presentedCards.Count > 0) {
			// Pop(0) takes the card from the front, so cards reveal in list order.
			presentCardRoutine = StartCoroutine(PresentCard(presentedCards.Pop(0)));
		} else if (summaryArea.gameObject.activeInHierarchy) {
			if (canDismissSummary) {
				// Releasing the flag lets a queued PresentLootRoutine proceed; the dialog only
				// closes if nothing is waiting.
				_presentingCards = false;
				if (_pendingCards == 0) {
					HideScreen();
				}
			}
		} else {
			presentCardRoutine = StartCoroutine(PresentCard(null));
		}
	}

	private void AddSummaryCard(CardPanel card) {
		summaryCards.Add(card);
	}

	/// <summary>
	/// Wraps each card in a new back. Iterating from the last card to the first makes the first
	/// card's back the last sibling added, so it draws on top of the stack. Card panels start
	/// hidden, with their grade stars and fragment counters off.
	/// </summary>
	public void SetupCardPositioning() {
		for (int i = presentedCards.Count -1; i >= 0; --i) {
			CardPanel card = presentedCards[i];
			CardBack copiedCard = Instantiate(cardBackPrefab);

			copiedCard.SetCard(card);
			card.gameObject.SetActive(false);

			RectTransform t = card.rectTransform;
			// Centered anchors with offsets of half the card size make each rect exactly cardSize;
			// for a 200 by 300 card the offsets are (-100,-150) and (100,150).
			t.anchorMax = t.anchorMin = new Vector2(0.5f, 0.5f);

			// Now auto-size this/
			t.offsetMin = cardSize * -0.5f;
			t.offsetMax = cardSize * 0.5f;

			// Only the top card is centered; every other back takes the tilted, shrunk, off-center
			// pose that PresentCard later tweens back to center.
			if (i == 0) {
				t.anchoredPosition = centerCardPosition;
			} else {
				copiedCard.rectTransform.anchoredPosition = offCenterCardPosition;
				copiedCard.rectTransform.localRotation = offCenterCardRotation;
				copiedCard.rectTransform.localScale = Vector3.one * 0.85f;
			}

			copiedCard.transform.SetParent(cardRevealArea, false);
			card.transform.SetParent(copiedCard.transform, false);

			TeammateGradeStars tgs = card.GetComponentInChildren<TeammateGradeStars>();
			if (tgs != null) {
				tgs.gameObject.SetActive(false);
			}

			TeammateFragments fc = card.GetComponentInChildren<TeammateFragments>();
			if (fc != null) {
				fc.gameObject.SetActive(false);
			}

			card.gameObject.SetActive(false);

			cardBacks.Add(copiedCard);
			copiedCard.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Plays the pack opening once per presentation, then scales the deck of backs in.
	/// </summary>
	public IEnumerator OpenPack() {
		bool openPackBegan = false;
		// Only do a reveal if we were previously inactive
		if (cardRevealAnim.gameObject.activeInHierarchy) {
			// Freezes the skeleton on its first frame while the pack shakes.
			cardRevealAnim.timeScale = 0.0f;
			
			yield return new WaitForSeconds(.25f);
			cardRevealAnim.transform.parent.SetAsLastSibling();
			var animInfo = cardRevealAnim.SkeletonData.FindAnimation(revealAnimName);
			
			var vibrate = new GoTweenConfig();
			float vibrateDuration = 0.5f;
			// Sixteen ping-pong steps of 0.5/16 = 0.03125 s shake the pack 8 units up and down;
			// only on completion does the animation resume and openPackBegan turn true.
			int iterations = 16;
			vibrate.anchoredPosition(cardRevealAnim.rectTransform.anchoredPosition + new Vector2(0f, 8f), false);
			vibrate.setIterations(iterations, GoLoopType.PingPong);
			vibrate.onComplete((x) => {
				cardRevealAnim.timeScale = 1.0f;
				openPackBegan = true;
			});
			Go.to(cardRevealAnim.rectTransform, vibrateDuration / iterations, vibrate);
			
			// Waits for the full animation plus the shake time before hiding the pack.
			yield return new WaitForSeconds(animInfo.Duration + vibrateDuration);
			
			cardRevealAnim.gameObject.SetActive(false);
		}

		// Card backs are not shown until the shake completion has set the flag.
		while (!openPackBegan) {
			yield return null;
		}

		var startScale = 0.6f * Vector3.one;
		cardRevealArea.localScale = startScale;

		for (int i = 0; i < cardBacks.Count; ++i) {
			var cb = cardBacks[i];
			cb.gameObject.SetActive(true);
		}

		float elapsed = 0f;
		float duration = 0.15f;
		// Sine ease-out from 0.6 to 1 over 0.15 s; halfway, t becomes sin(pi/4) = 0.707, so the
		// scale is 0.6 + 0.4 * 0.707, about 0.88.
		while (elapsed < duration) {
			float t = elapsed / duration;
			t = Mathf.Sin(t * Mathf.PI * .5f);
			cardRevealArea.localScale = Vector3.Lerp(startScale, Vector3.one, t);
			elapsed += Time.deltaTime;
			yield return null;
		}
		cardRevealArea.localScale = Vector3.one;

		yield return new WaitForSeconds(0.1f);
	}

	/// <summary>
	/// Reveals one card, or finishes when card is null. It shrinks the info panel of the previous
	/// card, opens the pack on the first call, slides the old card off to the left and the new back
	/// to center, flips it with a flash, then grants it through PresentGain. The animating flag
	/// blocks taps for the whole run.
	/// </summary>
	public IEnumerator PresentCard(CardPanel card) {
		CardPanel oldCard = activeCard;
		animating = true;

		fragmentBar.gameObject.SetActive(false);
		shardProgressText.gameObject.SetActive(false);
		newCardText.gameObject.SetActive(false);
		starBonusText.gameObject.SetActive(false);
		challengerDefeatedLabel.gameObject.SetActive(false);
		rivalDefeatedLabel.gameObject.SetActive(false);
		gainedFragmentsContainer.gameObject.SetActive(false);
		upgradeAvailableText.gameObject.SetActive(false);

		float duration = 0f;
		float elapsed = 0f;
		float t = 0f;
		var tiny = Vector3.one * 0.001f;

		Singleton<AudioManager>.instance.PlayBackgroundClip(null, false, 0.5f);

		// Only after a previous card: the info panel shrinks from full size to tiny over 0.3 s
		// before new info is shown.
		if (activeCard != null) {
			duration = 0.3f;
			while (elapsed < duration) {
				t = elapsed / duration;
				cardInfoPanel.transform.localScale = Vector3.Lerp(Vector3.one, tiny, t);
				elapsed += Time.deltaTime;
				yield return null;
			}
			cardInfoPanel.transform.localScale = tiny;
		}

		bool freshPack = (oldCard == null);
		bool outOfCards = (card == null);

		if (!outOfCards) {
			cardInfoPanel.SetCard(card);
		}

		if (freshPack) {

			yield return OpenPack();

		} else if (!outOfCards) {
			// The presented card was already popped, so one is added back: with 5 cards, the
			// second reveal leaves 3 in the list and shows 4.
			SetCardsRemaining(presentedCards.Count+1);
		}


		Vector2 cardStart = Vector2.zero;
		Vector2 cardEnd = Vector2.zero;

		Vector3 cardScaleStart = Vector3.one;

		Quaternion cardRotationStart = offCenterCardRotation;

		RectTransform cardTransform = null;
		
		RectTransform oldCardTransform = null;

		if (!outOfCards) {
			activeCard = card;
			// The card is still parented under its back at this point, so the tween moves the
			// back.
			cardTransform = activeCard.transform.parent as RectTransform;
			cardStart = cardTransform.anchoredPosition;

			cardRotationStart = cardTransform.localRotation;
			cardScaleStart = cardTransform.localScale;
		}



		Vector2 oldCardStart = Vector2.zero;
		Vector2 oldCardEnd = Vector2.zero;

		if (!freshPack) {
			//Capture deltas on old and new card animations
			oldCardStart = oldCard.rectTransform.anchoredPosition;
			// The old card, already out of its back since its flip, slides to a full dialog width
			// left of center, keeping its height.
			oldCardEnd = new Vector2(-rectTransform.rect.size.x, oldCard.rectTransform.anchoredPosition.y);

			oldCardTransform = oldCard.rectTransform;

			//Kill off existing currency containers
			DismissCurrencyContainer();
		}




		elapsed = 0f;
		duration = 0.3f;
		// On the first card there is no slide: its back was placed at the center in
		// SetupCardPositioning.
		if (freshPack) {
			duration = 0f;
		}

		if (oldCardTransform != null && duration > 0f) {
			Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.cardSliding);
		}
		while (elapsed < duration) {
			t = elapsed / duration;

			if (oldCardTransform != null) {
				oldCardTransform.anchoredPosition = Vector2.Lerp(oldCardStart, oldCardEnd, t);
			}

			// The incoming back returns from its tilted, 0.85-scale stack pose to upright, full
			// size and centered.
			if (cardTransform != null && !freshPack) {
				cardTransform.anchoredPosition = Vector2.Lerp(cardStart, cardEnd, t);
				cardTransform.localRotation = Quaternion.Lerp(cardRotationStart, Quaternion.identity, t);
				cardTransform.localScale = Vector3.Lerp(cardScaleStart, Vector3.one, t);
			}

			elapsed += Time.deltaTime;

			yield return null;
		}

		if (oldCardTransform != null) {
			oldCardTransform.anchoredPosition = oldCardEnd;
			GameObject.Destroy(oldCard.gameObject);
		}

		if (cardTransform != null) {
			cardTransform.anchoredPosition = cardEnd;
			cardTransform.localRotation = Quaternion.identity;

			yield return new WaitForSeconds(0.1f);

			// Start Magic Flip Reveal --  new + "reveal" animation

			CardBack cardsBack = activeCard.GetComponentInParent<CardBack>();
			// Flip the card over - show it and pass the ownership

			activeCard.transform.SetParent(cardsBack.transform.parent, false);

			GameObject revealFlash = Instantiate(revealCardFlashPrefab);

			revealFlash.transform.SetParent(cardsBack.transform.parent);
			// An index past the end puts the flash on top of its siblings.
			revealFlash.transform.SetSiblingIndex(1000);
			(revealFlash.transform as RectTransform).anchoredPosition = card.rectTransform.anchoredPosition;

			var flashGroup = revealFlash.GetComponent<CanvasGroup>();

			elapsed = 0f;
			duration = 0.2f;
			Vector3 startFlashScale = Vector3.one * 0.7f;
			Vector3 endFlashScale = Vector3.one * 1.7f;
			revealFlash.transform.localScale = startFlashScale;

			Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.cardFlip);

			// Over 0.2 s with sine ease, the info panel grows to full size and the flash from 0.7
			// to 1.7. Past t = 0.6 the flash fades linearly, so at t = 0.8 its alpha is 0.5. The
			// yield comes first, so the first frame adds no progress.
			while (elapsed < duration) {
				yield return null;
				elapsed += Time.deltaTime;
				t = elapsed / duration;
				t = Mathf.Sin(t * Mathf.PI * .5f);

				cardInfoPanel.transform.localScale = Vector3.Lerp(tiny, Vector3.one, t);
				revealFlash.transform.localScale = Vector3.Lerp(startFlashScale, endFlashScale, t);

				if (t > 0.6f) {
					float f = (t - 0.6f) / (1.0f-0.6f);
					flashGroup.alpha = 1.0f - f; 
					// Show the card EARLY and destroy the back, not the card!
					if (card.gameObject.activeSelf == false) {
						card.gameObject.SetActive(true);
						Teammate tt = card.Model() as Teammate;
						if (tt != null) {
							Loot loot = cardToLootMap[card];
							var img = card.GetComponentInChildren<AlliedCombatantImage>();
							// Runs before PresentGain grants the loot, so Fragments is the old
							// count: a locked teammate with 10 fragments getting 5 shards while
							// needing 20 stays grey, since 15 is below 20.
							img.SetGreyScale(loot.type == LootType.Shard && tt.IsUnlocked() == false && ((tt.Fragments + loot.quantity) < tt.FragmentsForNextGrade()));						
						}
						cardBacks.Remove(cardsBack);
						Destroy(cardsBack.gameObject);
					}

				}
			}

			cardInfoPanel.transform.localScale = Vector3.one;
			Destroy(revealFlash);

			AddSheenToCard(card);
			yield return PresentGain();

			if (this.challengerDefeatedDrop) {
				if (this.circuitBoss) {
					challengerDefeatedLabel.GetComponent<Localize>().SetTerm("Dialogs/RevealCard/CircuitBossDefeated");
					// The boss term is used once, then the flag is cleared; the label is chosen
					// before the routine shows it.
					circuitBoss = false;
				} else {
					challengerDefeatedLabel.GetComponent<Localize>().SetTerm("Dialogs/RevealCard/ChallengerDefeated");
				}
				yield return new WaitForSeconds(0.2f);
				yield return ChallengerDefeatedRoutine();
				challengerDefeatedDrop = false;
			}

			if (RivalDefeatedReward) {
				yield return new WaitForSeconds(0.2f);
				yield return RivalDefeatedRoutine();
				RivalDefeatedReward = false;
			}
		}

		if (outOfCards) {
			// Counts loot entries, including those granted without a card, plus extra grants: one
			// loot entry and one grant give 2, which shows the summary.
			int numGrants = presentedLoot.Length;
			if (currencyGrants != null) {
				numGrants += currencyGrants.Length;
			}

			if (numGrants > 1) {
				ShowSummary(animated: true);
			} else {
				_presentingCards = false;
				if (_pendingCards == 0) {
					HideScreen();
				}
			}
			// Cleared so the next presentation starts as a fresh pack.
			activeCard = null;
			animating = false;
			yield break;
		}

		if (presentedCards.Count == 0) {
			var actualItems = presentedLoot.Length;
			// The ad offer follows the last card only for a single loot entry from a free pack
			// when a video ad can be shown.
			if (actualItems == 1 && showFreeCardWhenDone && Singleton<AdManager>.instance.canShowVideoAd() == true) {
				InitializeAdWatchButton();
			}
		}

		animating = false;
	}

	/// <summary>
	/// Shows the ad button with a one-time sheen setup and hides skip, then starts the short tap
	/// pause.
	/// </summary>
	void InitializeAdWatchButton() {
		// Show the "WATCH AN AD to get another card!"
		adForCardButton.gameObject.SetActive(true);
		skipButton.transform.parent.gameObject.SetActive(false);                

		var sheen = adForCardButton.GetComponent<ImageSheen>();

		if (sheen == null) {
			sheen = adForCardButton.gameObject.AddComponent<ImageSheen>();
			sheen.zRotation = -30f;
			sheen.speed = 450f;
			sheen.autoSheen = false;
		}

		sheen.PerformSheen();

		StartCoroutine(PauseForAddButton());
	}

	/// <summary>
	/// Blocks taps for up to 1.5 s or until the ad button is clicked. Without a click, taps are
	/// allowed again; after a click, pauseForAdButton stays true until AdCompleted. Either way the
	/// collect button then appears.
	/// </summary>
	IEnumerator PauseForAddButton() {

		adButtonClicked = false;
		pauseForAdButton = true;

		float elapsed = 0f;
		while (!adButtonClicked && elapsed < 1.5f) {
			yield return null;
			elapsed += Time.deltaTime;
		}

		if (!adButtonClicked) {
			pauseForAdButton = false;

		} else {
			adButtonClicked = false;
		}

		// Add the "Collect" button			
		collectButton.gameObject.SetActive(true);
	}

	/// <summary>
	/// Adds a one-shot sheen to a revealed card. Teammate art gets a new Image placed over its
	/// background with the background sprite and its mask graphic hidden. Currency panels sweep
	/// over themselves with the gold card sprite. Other panels use their first Image sprite with
	/// the mask graphic shown, and panels with no Image get a bare sheen.
	/// </summary>
	ImageSheen AddSheenToCard(CardPanel panel) {
		var sheetImageGO = panel.gameObject;
		var acbGraphic = panel.GetComponentInChildren<AlliedCombatantImage>();
		var image = panel.GetComponentInChildren<Image>();

		ImageSheen sheen = null;

		if (acbGraphic != null) {
			// Just the shield?
			var sheetGo = new GameObject(); sheetGo.AddComponent<Image>();
			var bg = acbGraphic.GetComponentInChildren<AlliedCombatantBackground>();
			sheetGo.transform.SetParent(bg.transform.parent, false);
			(sheetGo.transform as RectTransform).CloneRectTransform(bg.transform as RectTransform);

			sheetImageGO = sheetGo;
			sheen = sheetImageGO.AddComponent<ImageSheen>();
			sheen.OwnerImage.sprite = bg.GetComponent<Image>().sprite;
			sheen.OwnerMask.showMaskGraphic = false;
		} else if (panel is CurrencyPanel && image != null) {
			// NOTE:  We assume this image fits the size of the card; we could take measurements instead.
			sheen = sheetImageGO.AddComponent<ImageSheen>();
			sheen.OwnerImage.sprite = Resources.Load<Sprite>("Resources/Sprites/Cards/card-gold");
			sheen.OwnerMask.showMaskGraphic = false;
		} else if (image != null) {
			sheen = sheetImageGO.AddComponent<ImageSheen>();
			sheen.OwnerImage.sprite = image.sprite;
			sheen.OwnerMask.showMaskGraphic = true;
		} else {
			sheen = sheetImageGO.AddComponent<ImageSheen>();
		}

		sheen.autoSheen = false;
		sheen.zRotation = -30f;
		sheen.speed = 650f;
		sheen.PerformSheen();
		return sheen;
	}

	/// <summary>
	/// Grants the active card and animates the gain, adding a matching summary card. Teammate cards
	/// show either the new-card banner with the star bonus or the fragment bar filling up. Currency
	/// cards fly particles to their container and redeem on arrival.
	/// </summary>
	IEnumerator PresentGain() {
		if (activeCard == null) {
			yield break;
		}

		bool newCard = false;
		int fragments = 0;
		int currentFragments = 0;
		int fragmentDenominator = 0;
		int trueFragments = 0; // for now

		var tmt = activeCard.Model() as Teammate;
		var itemGrant = activeCard.Model() as CurrencyGrant;

		// Determine what kind of card was just presented, and
		// what the gains were.
		if (tmt != null) {
			Loot loot = cardToLootMap[activeCard];
			AddSummaryCard(Singleton<CardManager>.instance.CardForLoot(loot, wrestlerSummaryPrefabOverride));
			// Unlock state and fragment count are read before the grant so the change can be
			// measured.
			bool wasUnlocked = tmt.IsUnlocked();
			currentFragments = tmt.Fragments;
			Singleton<LootTableManager>.instance.GrantLoot(loot, true);

			// If we were not unlocked, but we are unlocked now, then
			// we've got the new teammate.
			if (wasUnlocked == false && tmt.IsUnlocked()) {
				newCard = true;
				Singleton<AudioManager>.instance.PlayVoiceOver("teammate_appearance", tmt.Identifier);
			} else {
				// Shards give their quantity; any other teammate loot counts as a duplicate
				// converted to fragments.
				fragments = (loot.type == LootType.Shard) ? loot.quantity : Singleton<LootTableManager>.instance.FragmentsForDuplicate(tmt);
				// The bar's maximum is the cost of the next goal: the minimum grade while still
				// locked, otherwise grade + 1, so a grade 2 teammate measures against grade 3.
				fragmentDenominator = (int)Singleton<ConfigManager>.instance.GetFragmentCostForGrade(!tmt.IsUnlocked() ? tmt.MinimumGrade : tmt.Grade+1);
				trueFragments = tmt.Fragments;
			}		
		} else if (itemGrant != null) {
			Loot loot;
			// A currency card from loot is granted through the loot table; an extra grant only
			// gets its summary card, and its currency is redeemed in the particle callback below.
			if (cardToLootMap.TryGetValue(activeCard,out loot)) {
				// Grant to InventoryManager
				Singleton<LootTableManager>.instance.GrantLoot(loot, true);
				AddSummaryCard(Singleton<CardManager>.instance.CardForLoot(loot, wrestlerSummaryPrefabOverride));
			} else {
				// This currency was pre-computed in 'gems' etc as a bonus.  Don't "grant" via loot really
				AddSummaryCard(Singleton<CardManager>.instance.CardForCurrency(itemGrant.Currency, (int)itemGrant.Amount));
			}

			// Is item grant, we want to shower the currency take in related to the card.


			FloatingCurrency.FloatingCurrencyType particleType = FloatingCurrency.FloatingCurrencyType.Cash;
			CurrencyContainer currContainer = null;

			// Only these four currency names pick a container; the name also sets the particle
			// type.
			if (itemGrant.Currency == "coin") {
				currContainer = _cashContainer.GetComponent<CurrencyContainer>();
				particleType = FloatingCurrency.FloatingCurrencyType.Cash;
			} else if (itemGrant.Currency == "gold") {
				currContainer = _goldContainer.GetComponent<CurrencyContainer>();
				particleType = FloatingCurrency.FloatingCurrencyType.Gold;
			} else if (itemGrant.Currency == "event_point") {
				currContainer = _tokenContainer.GetComponent<CurrencyContainer>();
				particleType = FloatingCurrency.FloatingCurrencyType.EventToken;
			} else if (itemGrant.Currency == "perk_point") {
				currContainer = _perkPointContainer.GetComponent<CurrencyContainer>();
				particleType = FloatingCurrency.FloatingCurrencyType.PerkPoint;
			}

			// The icon's center is taken in its parent's local space and turned into a world point
			// for the particles to fly to.
			var destination = currContainer.CurrencyIcon.rectTransform.GetPivotedLocalPosition(new Vector2(0.5f, 0.5f));
			destination = currContainer.CurrencyIcon.transform.parent.TransformPoint(destination);

			ActivateCurrencyContainer(currContainer.gameObject);

			// Show the particle FX shower
			bool doneAnimating = false;
			var particlePosition = activeCard.transform.position;
			FloatingCurrencyConfig config = new FloatingCurrencyConfig();
			config.startPosition = particlePosition;
			config.destination = destination;
			config.type = particleType;
			config.callback = () => {
				// The currency is redeemed when the particles land, and the coroutine waits for
				// this callback.
				Singleton<InventoryManager>.instance.RedeemPendingCurrency(itemGrant.Currency, (int)itemGrant.Amount);
				doneAnimating = true;
			};
			config.desiredZ = -0.5f;
			config.relativeStrength = 2f;
			config.burstRadius = 3f;
			config.batchSize = config.EstimatedCount();
			Singleton<GameController>.instance.PresentCurrencyAnimation(config);

			while (!doneAnimating) {
				yield return null;
			}

			// Currency cards end here; the banner and fragment steps below apply only to
			// teammates.
			yield break;
		} else {
			yield break;
		}

		if (newCard) {

			// Only grades 3 and 4 have an unlock sound.
			PlayGradeUnlockSound(activeCard.CardGrade());

			gainedFragmentsContainer.gameObject.SetActive(false);
			newCardText.gameObject.SetActive(true);
			var epicness = newCardText.GetComponent<EpicElement>();
			epicness.performSlideIn = false;
			bool epicnessDone = false;
			// The handler removes itself after firing so handlers do not pile up on the reused
			// label across cards.
			epicness.OnDoneBeingEpic += () => {
				epicnessDone = true;
				epicness.OnDoneBeingEpic = null;
			};
			epicness.BeEpic();

			while (!epicnessDone) {
				yield return null;
			}

			if (tmt != null) {
				starBonusText.gameObject.SetActive(true);
				// A new teammate adds its minimum grade in stars, which feeds the bonus animation.
				yield return AnimateStarBonus(tmt.MinimumGrade);
			}
		} else if (fragments > 0) {
			EditorLog.LogFormat("GRANTING {0} fragments: bar should go from {1} to {2} (true frags: {3})",
			                  fragments, currentFragments, currentFragments + fragments, trueFragments);

			int gainedFragments = fragments;
			gainedFragmentsLabel.text = string.Format("x{0}",fragments);
			gainedFragmentsContainer.gameObject.SetActive(true);
			fragmentBar.gameObject.SetActive(true);

			// A null teammate or an unlocked one sets the bar to its unlocked look.
			fragmentBar.SetUnlocked(tmt == null || tmt.IsUnlocked() == true);

			// Start showing the fragment container
			StartCoroutine(gainedFragmentsContainer.gameObject.FadeAlphaRoutine(0f, 1f, 0f, 0f));
			// Fragments already include the grant here, so the progress text shows only while
			// still short of the goal; reaching it shows the upgrade text later instead.
			if (tmt != null && tmt.Fragments < tmt.FragmentsForNextGrade()) {
				shardProgressText.gameObject.SetActive(true);
				if (tmt.IsUnlocked()) {
					shardProgressText.GetComponent<Localize>().SetTerm("Dialogs/RevealCard/UpgradeProgress");
				} else {
					shardProgressText.GetComponent<Localize>().SetTerm("Dialogs/RevealCard/CollectToUnlock");
				}
				shardProgressText.GetComponent<LocalizationParamsManager>().SetParameterValue("SHARDS", fragmentDenominator.ToString());				
			}

			// The bar starts at the count before the grant, and the loop below adds the gained
			// amount one by one.
			fragmentBar.SetValue(currentFragments, fragmentDenominator);

			GoTweenConfig zoom = new GoTweenConfig();
			zoom.scale(1.1f);
			zoom.loopType = GoLoopType.PingPong;
			zoom.iterations = 2;
			zoom.easeType = GoEaseType.QuadInOut;
			Go.to(gainedFragmentsContainer.transform, 0.05f, zoom);

			yield return new WaitForSeconds(0.3f);

			bool doneAnimating = false;

			// Kickoff the shard particles to counter-up the shard progress bar
			var shardIcons = new FloatingCurrencyConfig();
			shardIcons.type = FloatingCurrency.FloatingCurrencyType.Shard;
			shardIcons.startPosition = gainedFragmentsContainer.GetComponentInChildren<Image>().transform.position + (Vector3.left*0.25f);

			var shardDestination = fragmentBar.icon.rectTransform.GetPivotedLocalPosition(new Vector2(0.5f, 0.5f));
			shardDestination = fragmentBar.icon.rectTransform.parent.TransformPoint(shardDestination);


			// Particle strength grows with the amount: 50 fragments give 2 and two per batch, 10
			// give 0.4 and one per batch.
			shardIcons.relativeStrength = fragments / 25f;
			shardIcons.batchSize = shardIcons.relativeStrength > 1f ? 2 : 1;
			shardIcons.destination = shardDestination;
			shardIcons.callback = () => {
				doneAnimating = true;
			};
			shardIcons.burstRadius = 0.5f;
			shardIcons.desiredZ = -0.5f;
		
			Singleton<GameController>.instance.PresentCurrencyAnimation(shardIcons);

			yield return new WaitForSeconds(0.2f);

			// Now count down to 0 and present the animation
			for (int i = 0; i < fragments; ++i) {
				fragmentBar.ChangeValue(1);
				gainedFragments--;
				gainedFragmentsLabel.text = string.Format("x{0}",gainedFragments);
				yield return null;
			}

			StartCoroutine(gainedFragmentsContainer.gameObject.FadeAlphaRoutine(1f, 0f, 0.2f, 0f));
			if (tmt != null && tmt.Fragments >= tmt.FragmentsForNextGrade()) {
				upgradeAvailableText.gameObject.SetActive(true);
				if (upgradeAvailableText.GetComponent<EpicElement>()) {
					upgradeAvailableText.GetComponent<EpicElement>().BeEpic();
				}
			}

			yield return fragmentBar.AnimateSheen();

			// Waiting for shard particles to finish
			while (!doneAnimating) {
				yield return null;
			}
		}
	}

	/// <summary>
	/// Animates the star bonus from its old to its new value. Boosts are turned into whole
	/// percents: if the bonus for total minus new stars is 0.12 and the current one is 0.15,
	/// previousBonus is 12 and delta is 3. The steps show 12% (+3%), 13% (+2%) and so on up to 15%
	/// (+0%), holding 0.5 s on the first step, then clear the delta.
	/// </summary>
	IEnumerator AnimateStarBonus(int newStars) {
		int totalStars = Singleton<TeammateManager>.instance.GetTotalStars();
		int previousBonus = Mathf.RoundToInt((float)(Singleton<TeammateManager>.instance.GetBoostForStars(totalStars - newStars))*100f);
		int delta = Mathf.RoundToInt((float)(Singleton<TeammateManager>.instance.GetBoostForStars())*100f) - previousBonus;

		var paramsMgr = starBonusText.GetComponent<LocalizationParamsManager>();

		Singleton<SpriteManager>.instance.ReplaceTextWithIcons(starBonusText);
		starBonusText.imageOffset = new Vector2(0f,-10f);

		// Animate star bonus number up and down
		// Animate +(X%) to -(X%) off to the right
		for (int i = 0; i <= delta; ++i) {
			// The percent format multiplies by 100, so the whole percents are divided by 100
			// first: 12 becomes 0.12 and prints as 12%.
			paramsMgr.SetParameterValue("BONUS", string.Format(Singleton<InventoryManager>.instance.GetCultureInfo(),"{0:#,0%}",(previousBonus + i) / 100d));
			paramsMgr.SetParameterValue("DELTA", string.Format(Singleton<InventoryManager>.instance.GetCultureInfo(), "<color=#60ff00>({0:+#,0%})</color>", (delta - i) / 100d));
			yield return i == 0 ? new WaitForSeconds(0.5f) : null;
		}

		paramsMgr.SetParameterValue("DELTA", string.Empty);
	}

	/// <summary>
	/// Shows the rival label's effect and waits for it to finish before PresentCard moves on.
	/// </summary>
	IEnumerator RivalDefeatedRoutine() {
		rivalDefeatedLabel.gameObject.SetActive(true);
		var epicness = rivalDefeatedLabel.GetComponent<EpicElement>();
		epicness.performSlideIn = false;
		bool epicnessDone = false;
		epicness.OnDoneBeingEpic += () => {
			epicnessDone = true;
			epicness.OnDoneBeingEpic = null;
		};
		epicness.BeEpic();

		while (!epicnessDone) {
			yield return null;
		}
		EditorLog.Log("Done with rival");
	}

	/// <summary>
	/// Same as the rival routine, for the challenger label whose term PresentCard chose.
	/// </summary>
	IEnumerator ChallengerDefeatedRoutine() {
		challengerDefeatedLabel.gameObject.SetActive(true);
		var epicness = challengerDefeatedLabel.GetComponent<EpicElement>();
		epicness.performSlideIn = false;
		bool epicnessDone = false;
		epicness.OnDoneBeingEpic += () => {
			epicnessDone = true;
			epicness.OnDoneBeingEpic = null;
		};
		epicness.BeEpic();

		while (!epicnessDone) {
			yield return null;
		}
		EditorLog.Log("Done with challenger");
	}

	/// <summary>
	/// Slides a currency container into place from 1.5 widths off-screen: from the right for cash
	/// and tokens, from the left for gold and perk points. A 200-wide container starts 300 units
	/// out. Its resting position is cached for DismissCurrencyContainer and ShowSummary.
	/// </summary>
	void ActivateCurrencyContainer(GameObject currencyContainer) {	
		Vector2 animStart = Vector2.zero;
		Vector2 animEnd = Vector2.zero;

		RectTransform currContainerTransform = currencyContainer.transform as RectTransform;
		animEnd = currContainerTransform.anchoredPosition;

		// Cache container's original position for later
		_containerOriginalPosition = animEnd;

		if (currencyContainer == _cashContainer || currencyContainer == _tokenContainer) {
			animStart = animEnd + new Vector2(currContainerTransform.rect.width * 1.5f, 0f);
		} else {
			animStart = animEnd - new Vector2(currContainerTransform.rect.width * 1.5f, 0f);
		}

		var animDuration = 0.2f;

		// Stops a dismiss tween still running on the same transform so it cannot keep moving the
		// container after it is re-shown.
		Go.killAllTweensWithTarget(currContainerTransform);
		currContainerTransform.anchoredPosition = animStart;
		currencyContainer.gameObject.SetActive(true);

		var currencyConfig = new GoTweenConfig();
		currencyConfig.anchoredPosition(animEnd);
		currencyConfig.easeType = GoEaseType.QuadOut;
		currencyConfig.onComplete((x) => {
		});
		Go.to(currContainerTransform, animDuration, currencyConfig);
	}

	/// <summary>
	/// Slides the first active container, checked in a fixed order, back out the side it came in,
	/// then deactivates it and puts it back at the cached position. Called when the next card
	/// replaces the current one.
	/// </summary>
	void DismissCurrencyContainer() {
		GameObject activeContainer = null;
		RectTransform trans = null;
		Vector2 animEnd = Vector2.zero;
		if (_cashContainer.activeSelf) {
			activeContainer = _cashContainer;
			trans = activeContainer.transform as RectTransform;
			animEnd = _containerOriginalPosition + new Vector2(trans.rect.width * 1.5f, 0f);
		} else if (_goldContainer.activeSelf) {
			activeContainer = _goldContainer;
			trans = activeContainer.transform as RectTransform;
			animEnd = _containerOriginalPosition - new Vector2(trans.rect.width * 1.5f, 0f);
		} else if (_tokenContainer.activeSelf) {
			activeContainer = _tokenContainer;
			trans = activeContainer.transform as RectTransform;
			animEnd = _containerOriginalPosition + new Vector2(trans.rect.width * 1.5f, 0f);
		} else if (_perkPointContainer.activeSelf) {
			activeContainer = _perkPointContainer;
			trans = activeContainer.transform as RectTransform;
			animEnd = _containerOriginalPosition - new Vector2(trans.rect.width * 1.5f, 0f);
		}

		if (activeContainer != null) {
			var animDuration = 0.2f;
			Go.killAllTweensWithTarget(trans);
			
			var currencyConfig = new GoTweenConfig();
			currencyConfig.anchoredPosition(animEnd);
			currencyConfig.easeType = GoEaseType.QuadOut;
			currencyConfig.onComplete((x) => {
				activeContainer.gameObject.SetActive(false);
				trans.anchoredPosition = _containerOriginalPosition;
			});
			Go.to(trans, animDuration, currencyConfig);	
		}	
	}

	void PlayGradeUnlockSound(int grade) {
		if (grade == 3) {
			Singleton<AudioManager>.instance.PlayBackgroundClip(Singleton<AudioManager>.instance.cardUnlock3, false, 0.5f);
		} else if (grade == 4) {
			Singleton<AudioManager>.instance.PlayBackgroundClip(Singleton<AudioManager>.instance.cardUnlock4, false, 0.5f);
		}
	}

	void ShowSummary(bool animated = false) {
		StartCoroutine(ShowSummaryRoutine(animated));
	}

	/// <summary>
	/// Sorts the summary with the reverse comparer and moves the summary cards into the grid. It
	/// hides the reveal UI, slides the summary in from the right over 0.2 s, and hides any currency
	/// container at once. It then offers the ad button or the collect button, keeping taps blocked
	/// while it runs.
	/// </summary>
	IEnumerator ShowSummaryRoutine(bool animated) {

		// Before we show the summary, sort it!
		if (Singleton<ConfigManager>.instance.SortLootTables) {
			summaryCards.Sort(Singleton<CardManager>.instance.ReverseCompareCards);
		}

		for (int i=0; i < summaryCards.Count; ++i) {
			summaryCards[i].transform.SetParent(summaryCardContainer, false);
		}

		animating = true;

		skipButton.transform.parent.gameObject.SetActive(false);
		summaryArea.gameObject.SetActive(true);
		summaryArea.GetComponent<CanvasGroup>().alpha = 1;

		summaryArea.GetComponentInChildren<ScrollRect>().content.anchoredPosition = new Vector2(0f, 0f);

		// More than 10 cards turn on vertical scrolling and the fade gradients.
		var scrollable = summaryCards.Count > 10;
		summaryArea.GetComponentInChildren<ScrollRect>().vertical = scrollable;

		// Hide stuff
		invisibutton.gameObject.SetActive(false);
		scrollerGradientTop.SetActive(scrollable);
		scrollerGradientBottom.SetActive(scrollable);
		cardInfoPanel.gameObject.SetActive(false);
		fragmentBar.gameObject.SetActive(false);
		newCardText.gameObject.SetActive(false);
		starBonusText.gameObject.SetActive(false);
		challengerDefeatedLabel.gameObject.SetActive(false);
		rivalDefeatedLabel.gameObject.SetActive(false);
		gainedFragmentsContainer.gameObject.SetActive(false);
		shardProgressText.gameObject.SetActive(false);
		upgradeAvailableText.gameObject.SetActive(false);

		if (!animated) {
			summaryArea.anchoredPosition = Vector2.zero;
		}
		else {
			Vector2 start = new Vector2(rectTransform.rect.size.x * 1f, 0f);
			Vector2 end = Vector2.zero;
			summaryArea.anchoredPosition = start;

			float duration = 0.2f;
			float elapsed = 0f;
			while (elapsed < duration) {
				float t = elapsed / duration;
				summaryArea.anchoredPosition = Vector3.Lerp(start, end, t);
				elapsed += Time.deltaTime;
				yield return null;
			}
			summaryArea.anchoredPosition = end;
		}

		// Hide the active currency container
		if (_cashContainer.activeSelf) {
			_cashContainer.SetActive(false);
			(_cashContainer.transform as RectTransform).anchoredPosition = _containerOriginalPosition;
		} else if (_goldContainer.activeSelf) {
			_goldContainer.SetActive(false);
			(_goldContainer.transform as RectTransform).anchoredPosition = _containerOriginalPosition;
		} else if (_tokenContainer.activeSelf) {
			_tokenContainer.SetActive(false);
			(_tokenContainer.transform as RectTransform).anchoredPosition = _containerOriginalPosition;
		} else if (_perkPointContainer.activeSelf) {
			_perkPointContainer.SetActive(false);
			(_perkPointContainer.transform as RectTransform).anchoredPosition = _containerOriginalPosition;
		}

		if (showFreeCardWhenDone && Singleton<AdManager>.instance.canShowVideoAd() == true) {
			InitializeAdWatchButton();
		} else {
			collectButton.gameObject.SetActive(true);
		}

		// Show the close
		animating = false;
	}

	/// <summary>
	/// Unbinds both back button actions, which PresentLootRoutine and SkipButtonPressed pushed, and
	/// restores auto removal before hiding the dialog.
	/// </summary>
	private void HideScreen() {
		Singleton<BackButtonManager>.instance.PopAction(this.ScreenTapped);
		Singleton<BackButtonManager>.instance.PopAction(this.SkipButtonPressed);
		Singleton<BackButtonManager>.instance.autoRemove = true;
		this.gameObject.GetComponent<GenericDialog>().SetDialogVisible(false);
		presentCardRoutine = null;
	}

	/// <summary>
	/// The back button switches from skip to tap, so after skipping it advances or dismisses like a
	/// tap.
	/// </summary>
	void SkipButtonPressed() {
		skipButton.transform.parent.gameObject.SetActive(false);
		Singleton<BackButtonManager>.instance.PopAction(this.SkipButtonPressed);
		Singleton<BackButtonManager>.instance.PushAction(this.ScreenTapped);

		StartCoroutine(_SkipButtonPressed());
	}

	/// <summary>
	/// Clears the ad pause. On a watched ad the presentation ends and the current card is
	/// destroyed; one item of the ad-view pack table is added to inventory. The rolled loot is used
	/// here only to sum the gold and perk deltas sent to analytics.
	/// </summary>
	void AdCompleted(bool watched) {
		adWatched = watched;
		pauseForAdButton = false;

		if (adWatched) {
			_presentingCards = false;
			if (activeCard != null) {
				Destroy(activeCard.gameObject);
			}
			activeCard = null;

			// Since we can rig both tables we're just going to go back to the original table
			var tableId = Singleton<RechargingCardManager>.instance.GetFreePackAdViewLootId();

			var reroll = Singleton<LootTableManager>.instance.RollAndRigOneLoot(tableId);

			// Read deltas so we can track it
			var gold = ((presentedLoot[0].type == LootType.HardCurrency) ? presentedLoot[0].quantity : 0) +
				((reroll.type == LootType.HardCurrency) ? reroll.quantity : 0);
			var perkPoints = ((presentedLoot[0].type == LootType.Perk) ? presentedLoot[0].quantity : 0) +
				((reroll.type == LootType.Perk) ? reroll.quantity : 0);

			var analyticsData = new Dictionary<string, object>() {
				{"Watched Ad", true},
				{"Gold Delta", gold},
				{"Perk Points Delta", perkPoints},
				{"Free Tokens Remaining", (int) Singleton<RechargingCardManager>.instance.UpdatePackCount()},
			};

			// Grant our "AD-view reward"
			Singleton<InventoryManager>.instance.ChangeInventory(tableId, 1.0, false);

			adForCardButton.gameObject.SetActive(false);
			showFreeCardWhenDone = false;

			// Add Apps Flyer Logging
			Singleton<AppsFlyerManager>.instance.TrackEvent("af_content_view", new Dictionary<string, string>() {
				{"af_content_type", "free-pack"},		
			});

			Singleton<AnalyticsManager>.instance.TagEvent("Free Pack", analyticsData);		
		}
	}

	/// <summary>
	/// Waits for the current reveal step to finish before draining, so a card is not cleared
	/// partway through its flip.
	/// </summary>
	IEnumerator _SkipButtonPressed() {
		cardInfoPanel.gameObject.SetActive(false);

		// the rest of what we are doing disappears while animating.  need to "drain" a queue of presentedCards to the end of the list
		while (animating) {
			yield return null;
		}

		ClearRemainingCards(true);
	}

	/// <summary>
	/// Stops the reveal, then grants every unrevealed card at once. Loot cards go through the loot
	/// table and currency cards redeem their pending amount. Each card gets a summary card, and
	/// then all panels, backs and the active card are destroyed. With showSummary false it hides
	/// the reveal UI and releases _presentingCards instead of showing the summary.
	/// </summary>
	void ClearRemainingCards(bool showSummary) {

		if (presentCardRoutine != null) {
			StopCoroutine(presentCardRoutine);
			presentCardRoutine = null;
		}

		// With no cards left and none face up, as after the last reveal, nothing is changed.
		if (presentedCards.Count > 0 || activeCard != null) {
			List<CardPanel> toSetup = new List<CardPanel>(presentedCards);

			// KIND of hacky, but lets just put these in the summary card so everything is organized as we'd expect
			presentedCards.Clear();

			for (int i=0; i < toSetup.Count; ++i) {
				if (cardToLootMap.ContainsKey(toSetup[i])) {
					Loot loot = cardToLootMap[toSetup[i]];
					CardPanel card = Singleton<CardManager>.instance.CardForLoot(loot, wrestlerSummaryPrefabOverride);
					AddSummaryCard(card);

					Singleton<LootTableManager>.instance.GrantLoot(loot, true);
				}

				// A loot-backed currency card is granted above and also redeemed here; only extra
				// grants, which have no loot entry, add their summary card in this branch.
				var currencyGrant = toSetup[i].Model() as CurrencyGrant;
				if (currencyGrant != null) {
					Singleton<InventoryManager>.instance.RedeemPendingCurrency(currencyGrant.Currency, (int)currencyGrant.Amount, false);

					if (!cardToLootMap.ContainsKey(toSetup[i])) {
						AddSummaryCard(Singleton<CardManager>.instance.CardForCurrency(currencyGrant.Currency, (int)currencyGrant.Amount));
					}
				}

				if (toSetup[i] != null) {
					Destroy(toSetup[i].gameObject);
				}
			}

			for (int i = 0; i < cardBacks.Count; ++i) {
				Destroy(cardBacks[i].gameObject);
			}

			cardBacks.Clear();

			if (activeCard != null) {
				Destroy(activeCard.gameObject);
				activeCard = null;
			}

			if (showSummary) {
				ShowSummary(animated: true);
			} else {
				cardInfoPanel.gameObject.SetActive(false);
				fragmentBar.gameObject.SetActive(false);
				newCardText.gameObject.SetActive(false);
				starBonusText.gameObject.SetActive(false);
				challengerDefeatedLabel.gameObject.SetActive(false);
				rivalDefeatedLabel.gameObject.SetActive(false);
				gainedFragmentsContainer.gameObject.SetActive(false);
				shardProgressText.gameObject.SetActive(false);
				upgradeAvailableText.gameObject.SetActive(false);

				_presentingCards = false;
			}
		}
	}

	/// <summary>
	/// Writes the formatted count into the label's AMOUNT parameter.
	/// </summary>
	void SetCardsRemaining(int number) {
		cardsRemainingLabel.GetComponent<LocalizationParamsManager>().SetParameterValue("AMOUNT", StringFormatter.FormatValueString(number));
	}
}
