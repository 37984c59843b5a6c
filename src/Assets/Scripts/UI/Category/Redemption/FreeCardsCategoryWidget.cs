/*
 * Keeps the free card panels and the countdown timer in step with the recharging pack unlock
 * times. Awake gathers the child panels sorted by cardIndex, and UpdateRedemptionTimes hands the
 * i-th unlock time to the i-th panel. That refresh runs on Start, on every re-enable after Start,
 * and whenever the free pack item is opened.
 */
using UnityEngine;
using System.Collections.Generic;
using IdleEngine.Modules;
using System;

public class FreeCardsCategoryWidget : MonoBehaviour
{
  private const string FREE_PACK_ITEM_ID = "item-free_pack";
	private FreeCardsTimer cardsTimer;
	private List<FreeCardPanel> cardPanels;
	private List<DateTime> _lastRedemptions;
  private bool _started = false;

	private void Awake() {
		
		cardsTimer = GetComponentInChildren<FreeCardsTimer>();
		cardPanels = new List<FreeCardPanel> (GetComponentsInChildren<FreeCardPanel>());
		// Sorting makes the list index line up with the index into the unlock time list.
		cardPanels.Sort((FreeCardPanel x, FreeCardPanel y) => {
			return x.cardIndex.CompareTo(y.cardIndex);
		});
    
    Singleton<GuideManager>.instance.SetComponentForKey("FreeCardSection", this, true);

    // Subscribed for the object's whole lifetime and removed in OnDestroy; events that arrive
    // while inactive are dropped by the check in UpdateRedemptionTimes.
    Singleton<RechargingCardManager>.instance.OnRechargablePackOpened += OnPackOpened;
	}

	private void OnDestroy() {

		Singleton<RechargingCardManager>.instance.OnRechargablePackOpened -= OnPackOpened;
	}

	private void OnPackOpened(string itemID) {
    if (itemID == FREE_PACK_ITEM_ID) {
      UpdateRedemptionTimes();
    }
	}
	
	private void Start() {
		UpdateRedemptionTimes();
    _started = true;
	}
	
	private void OnEnable() {
    // The first enable comes before Start, which does its own refresh, so only later enables
    // refresh here.
    if (_started) {
      UpdateRedemptionTimes();
    }
  }

  public void UpdateRedemptionTimes() {
    // Skipped while inactive; OnEnable catches up when the widget is shown again.
    if (!isActiveAndEnabled) { 
      return; 
    }

    double interval = Singleton<ConfigManager>.instance.FreePackRechargeInterval;
    List<DateTime> unlocks = Singleton<RechargingCardManager>.instance.UnlockTimes();
    cardsTimer.SetNextTimes(unlocks);

    // Recharging card count always changes with other pack updates, so that's the reliable invalidation point.
    Singleton<RechargingCardManager>.instance.UpdatePackCount();

    // unlocks needs at least as many entries as there are panels, one per panel in cardIndex
    // order.
    for (int i = 0; i < cardPanels.Count; i++) {
      FreeCardPanel panel = cardPanels[i];
      panel.SetNextUnlock(unlocks[i]);
    }
  }
}
