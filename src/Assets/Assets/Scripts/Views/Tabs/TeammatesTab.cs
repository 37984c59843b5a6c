/*
 * Coordinates the teammates tab: selection across the card collections, the support deck and the
 * power comparison label, plus a hire mode that pairs a deck slot with a collection card. Either
 * side can be chosen first, through SetSlotForSwap or SetCardForSwap. Once both are set, BeginSwap
 * shows the hire panel, and Swap hires the card into the slot before CancelSwap resets every part
 * of the mode. Leaving the tab or clicking its background clears the selection and cancels hire
 * mode.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using IdleEngine.Modules;

public class TeammatesTab : SceneSingleton<TeammatesTab>, IPointerClickHandler {
	SupportDeckPanel supportDeckPanel;
	public HirePanel hirePanel;
	TeamPowerCompareLabel teamPowerCompareLabel;
	public CardCollectionContainer[] cardCollectionContainers {get; private set;}
	[SerializeField] Image previewPanel;

	// Hire-mode variables
	TeammatePanel slotPanel;
	ReusablePrefabContainer cardPanelContainer;
	/// <summary>
	/// The card side counts as chosen only while a container with a live prefab instance is held;
	/// otherwise this returns null.
	/// </summary>
	TeammatePanel GetCardPanel() {
		if (cardPanelContainer == null || cardPanelContainer.prefabInstance == null) return null;
		return cardPanelContainer.prefabInstance.GetComponent<TeammatePanel>();
	}

	protected override void Awake () {
		base.Awake();
		GuideManager.instance.SetComponentForKey("TeammatesTab", this);

		supportDeckPanel = GetComponentInChildren<SupportDeckPanel>(true);
		hirePanel = GetComponentInChildren<HirePanel>(true);
		cardCollectionContainers = GetComponentsInChildren<CardCollectionContainer>(true);
		teamPowerCompareLabel = GetComponentInChildren<TeamPowerCompareLabel>(true);
		teamPowerCompareLabel.UpdateState(null, null);
		previewPanel.gameObject.SetActive(false);

		// Event listeners
		SceneSingleton<BottomMenu>.instance.OnTabChanged += OnTabChanged;
		CombatManager.instance.OnTeammateKnockedOut += OnTeammateKnockedOut;
		CombatManager.instance.OnTeammateRevived += OnTeammateRevived;
	}
	public void TeammateSelected(TeammatePanel teammate) {
		for (int i = 0; i < cardCollectionContainers.Length; i++) {
			CardCollectionContainer container = cardCollectionContainers[i];
			container.TeammateSelected(teammate);
		}
		// Only a card from the hired area is passed on to the support deck and the power label;
		// any other selection passes null.
		TeammatePanel currentCard = teammate != null && teammate.location == AlliedCombatantPanel.Location.TeammatesTabHired ? teammate : null;
		GetComponentInChildren<SupportDeckPanel>().TeammateSelected(currentCard);
		teamPowerCompareLabel.UpdateState(currentCard, GetCardPanel());
	}

	public void OnTeammateKnockedOut(IdleEngine.Models.IAlliedCombatant tmt) {
		// Losing the slot being swapped into ends hire mode without reselecting it. Otherwise the
		// deck is told of the knockout only while a card is chosen.
		if (slotPanel != null && slotPanel.teammate == tmt) {
			TeammateSelected(null);
			CancelSwap(false, false);
		} else if (GetCardPanel() != null) {
			supportDeckPanel.OnTeammateKnockedOut(tmt);
		}
	}
	public void OnTeammateRevived(IdleEngine.Models.IAlliedCombatant tmt) {
		if (GetCardPanel() != null) {
			supportDeckPanel.OnTeammateRevived(tmt);
		}
	}

	public void SetCardForSwap(ReusablePrefabContainer cardPanelContainer) {
		this.cardPanelContainer = cardPanelContainer;
		// Card chosen first: the deck is asked to pick a slot, or, if a slot is already held, the
		// swap starts.
		if (slotPanel == null) supportDeckPanel.SelectSlotForHireMode();
		else BeginSwap();
		teamPowerCompareLabel.UpdateState(slotPanel, GetCardPanel());
	}
	public void SetSlotForSwap(TeammatePanel slotPanel) {
		this.slotPanel = slotPanel;
		// Slot chosen first: owned collections switch to hire mode for this slot, and the preview
		// shows the slot's minimum level.
		if (GetCardPanel() == null) {
			SetCollectionViewHireMode(true);
			SetPreviewPanel(slotPanel);
		}
		else BeginSwap();
		teamPowerCompareLabel.UpdateState(slotPanel, GetCardPanel());
	}

	private void SetPreviewPanel(TeammatePanel slotPanel) {
		if (slotPanel != null) {
			previewPanel.gameObject.SetActive(true);
			int level = CombatManager.instance.MinLevelForSlot(slotPanel.slot);
			string formatLevel = IdleEngine.Helpers.StringFormatter.FormatValueString(level);
			// The {[LEVEL]} placeholder is replaced by hand, then the text is wrapped in cyan and
			// set as LEVEL_TEXT.
			string fullDescription = I2.Loc.LocalizationManager.GetTermTranslation("Panels/Superstars/PwrPreviewLevel").Replace("{[LEVEL]}", formatLevel);
			previewPanel.GetComponentInChildren<I2.Loc.LocalizationParamsManager>().SetParameterValue("LEVEL_TEXT", string.Format("<color=#00FCFF>{0}</color>", fullDescription));
		} else {
			previewPanel.gameObject.SetActive(false);
		}
	}

	public void Swap () {
		// Hires only when both sides are swappable. Success is passed to CancelSwap either way, so
		// the slot is not reselected.
		if (GetCardPanel().IsSwappable() && slotPanel.IsSwappable()) {
			CombatManager.instance.HireTeammate(GetCardPanel().teammate as IdleEngine.Models.Teammate, slotPanel.slot);
		}
		CancelSwap(true);
	}
	/// <summary>
	/// Expects both sides to be set, since GetCardPanel's result is used without a null check.
	/// </summary>
	public void BeginSwap () {
		hirePanel.UpdateState(slotPanel, GetCardPanel());
		supportDeckPanel.ToggleSlotsForHireMode(slotPanel);
		TeammateSelected(null);

		// Hide back button for returning to idle, add custom one for returning to Teammates tab normally
		BackButtonManager.instance.PopAction(GetCardPanel().DeselectAndExitSwap);
		SetCollectionViewEnabled(false);
		SetPreviewPanel(null);
		
		BackButtonManager.instance.PushAction(CancelSwap);
	}

	public void CancelSwap () { CancelSwap(false); }
	public void CancelSwap (bool success, bool reselect = true) {
		TeammatePanel slotToReselect = null;
		// The slot is captured before the fields are cleared, and only if the hire panel is
		// showing, the swap did not succeed and reselect is on. It is selected again after the
		// reset.
		if (hirePanel.gameObject.activeInHierarchy && !success && reselect) {
			slotToReselect = slotPanel;
		}
		slotPanel = null;
		cardPanelContainer = null;
		// Removes the back action pushed in BeginSwap.
		BackButtonManager.instance.PopAction(CancelSwap);

		hirePanel.UpdateState(null, null);
		teamPowerCompareLabel.UpdateState(null, null);
		supportDeckPanel.EndSelectSlotForHireMode();
		SetCollectionViewHireMode(false);
		SetCollectionViewEnabled(true);
		SetPreviewPanel(null);


		if (slotToReselect != null) {
			slotToReselect.Selected();
			slotToReselect.SlotSelected();
		}
	}

	/// <summary>
	/// Hidden sections keep their place in the layout but turn invisible and stop taking input; the
	/// first child ScrollRect is toggled as well.
	/// </summary>
	void SetCollectionViewEnabled (bool enabled) {
		CardCollectionSection[] sections = GetComponentsInChildren<CardCollectionSection>(true);
		for (int i = 0; i < sections.Length; i++) {
			var group = sections[i].GetComponent<CanvasGroup>();
			group.alpha = enabled ? 1 : 0;
			group.interactable = enabled;
			group.blocksRaycasts = enabled;
		}
		GetComponentInChildren<ScrollRect>().enabled = enabled;
	}

	void SetCollectionViewHireMode (bool enabled) {
		for (int i = 0; i < cardCollectionContainers.Length; i++) {
			CardCollectionContainer container = cardCollectionContainers[i];
			// Only owned sections take part in hire mode.
			if (container.ownedSection) {
				if (enabled) container.SelectCardForHireMode(slotPanel);
				else container.EndSelectCardForHireMode();
			}
		}
	}

	/// <summary>
	/// A click that reaches the tab itself clears the selection and cancels any swap.
	/// </summary>
	public void OnPointerClick (PointerEventData data) {
		TeammateSelected(null);
		CancelSwap();
	}

	public void OnTabChanged (BottomMenu.Tab tab) {
		if (tab != BottomMenu.Tab.Teammates) {
			TeammateSelected(null);
			CancelSwap();
		}
	}
}
