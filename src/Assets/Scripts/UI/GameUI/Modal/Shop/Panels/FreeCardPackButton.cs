/*
 * Variant of CardPackButton for the recharging free pack. Instead of a price it shows how many
 * free pack items the inventory holds, plus a countdown to the next unlock while that count is
 * below the configured maximum. UpdateAffordability reads the count, toggles the containers and
 * starts a coroutine that waits until the soonest future unlock and then calls UpdateAffordability
 * again. Event subscription follows enable and disable, and the base Start subscriptions are not
 * made.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;
using IdleEngine.Helpers;
using IdleEngine.Modules;
using I2.Loc;

public class FreeCardPackButton : CardPackButton, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    private const string FREE_PACK_ITEM_ID = "item-free_pack";

    [SerializeField]
	  private GameObject tokenTimerContainer;

	  [SerializeField]
	  private Text tokenTimerLabel;

    [SerializeField]
    private GameObject tokenContainer;

    [SerializeField]
    private Text tokenCount;

    [SerializeField]
    private GameObject collectAvailableContainer;

	private Coroutine updateTimerCoroutine;

	private DateTime nextUnlock;

  private int availablePacks;

    protected override void Start()
    {
        // Does not call base.Start, so this button never subscribes to the purchase, IAP or asset
        // bundle events.
        packNameContainer = GetComponentInChildren<CardPackNameContainer>(true);
    }

    protected override void OnEnable() {
      // Update the ui immediately
      Singleton<RechargingCardManager>.instance.OnRechargablePackOpened += OnPackOpened;
      UpdateAffordability();
    }

    public override void OnAssetBundleLoaded(string bundle)
    {
        UpdatePack();
    }
    
	/// <summary>
	/// Empty so the base unsubscribe, which matches the skipped base Start, does not run.
	/// </summary>
	protected override void OnDestroy() {
  }
  
  protected void OnDisable() {
    Singleton<RechargingCardManager>.instance.OnRechargablePackOpened -= OnPackOpened;
    // The wait is dropped while hidden; the next OnEnable calls UpdateAffordability, which starts
    // a fresh one.
    if (updateTimerCoroutine != null) {
      StopCoroutine(updateTimerCoroutine);
      updateTimerCoroutine = null;
    }
  }

	protected override void Update() {
		if (isDirty) {
			isDirty = false;
			
			if (isPressed && isOver && !soldOut) {
				transform.localScale = new Vector3(0.95f, 0.95f, 1);
			} else {
				transform.localScale = Vector3.one;
			}
		}

		// DateTime.MaxValue means no countdown is pending.
		if (nextUnlock != DateTime.MaxValue) {
			TimeSpan timeRemaining = nextUnlock.Subtract(Singleton<BackendManager>.instance.GetTime(true, true, false));
			// Rounds up, so 0.2 seconds remaining shows as 1 rather than 0.
			int seconds = (int)Math.Ceiling(timeRemaining.TotalSeconds);
			tokenTimerLabel.text = seconds.TimeStringForSeconds(false);
		}
	}

	public void OnFTUERefreshPack() {

		// Forces a fresh wait so new unlock times are read at once.
		UpdateAffordability(true);
	}

	private void OnPackOpened(string itemID) {
    if (itemID == FREE_PACK_ITEM_ID) {
      UpdateAffordability(true);
    }
  }

  protected override void UpdateAffordability()
  {
    UpdateAffordability(false);
  }

  protected void UpdateAffordability(bool force)
  {
    double packCount = Singleton<InventoryManager>.instance.InventoryOfItem(FREE_PACK_ITEM_ID, true);
    // Fractional counts are truncated to a whole number of packs.
    availablePacks = (int)packCount;
    if (packCount > 0)
    {
      buyButton.interactable = true;
      tokenTimerContainer.SetActive(false);
			collectAvailableContainer.SetActive(true);
      tokenContainer.SetActive(true);
      tokenCount.text = ((int)packCount).ToString();

      // At the configured maximum no further unlock is pending, so the countdown is cleared.
      if (packCount >= Singleton<ConfigManager>.instance.FreePackCount) {
        nextUnlock = DateTime.MaxValue;
        if (updateTimerCoroutine != null) {
				  StopCoroutine(updateTimerCoroutine);
        }
      }
    }
    else
    {
      buyButton.interactable = false;
      tokenTimerContainer.SetActive(true);
			collectAvailableContainer.SetActive(false);
      tokenContainer.SetActive(false);
    }

	// start the timer coroutine
    if (packCount < Singleton<ConfigManager>.instance.FreePackCount)
    {
	  // Forcing drops the running wait so unlock times are re-read now, for example after opening
	  // a pack changes the schedule.
	  if (force && updateTimerCoroutine != null) {
		StopCoroutine(updateTimerCoroutine);
		updateTimerCoroutine = null;
	  }

      // Without force, a wait that is already running keeps going.
      if (updateTimerCoroutine == null)
	    updateTimerCoroutine = StartCoroutine(WaitForNewPackAvailable());
    }
  }

  // Wait for timer to expire. Reset node and this button gets enabled.
  private IEnumerator WaitForNewPackAvailable()
  {
  // Picks the earliest unlock strictly after now; if there is none, nextUnlock stays
  // DateTime.MaxValue.
  List<DateTime> unlockTimes = Singleton<RechargingCardManager>.instance.UnlockTimes();
  DateTime now = Singleton<BackendManager>.instance.GetTime(true, true, false);
  this.nextUnlock = DateTime.MaxValue;
  for (int i = 0; i < unlockTimes.Count; i++) {
    if (unlockTimes[i] > now) {
			if (unlockTimes[i] < nextUnlock) {
				nextUnlock = unlockTimes[i];
			}
		}
  }

  // don't bother with the +1 because looping the coroutine is less wasteful than polling every second.
	float waitSeconds = (float)nextUnlock.Subtract(now).TotalSeconds;
	// If the next unlock is 90 seconds away this waits 90 seconds, and UpdateAffordability then
	// re-checks and starts another wait when still below the maximum.
	yield return new WaitForSeconds(waitSeconds);

    // Cleared before the call so UpdateAffordability can start the next wait.
    updateTimerCoroutine = null;
    UpdateAffordability();
  }

	protected override void OnClick() {
    if (updateTimerCoroutine != null) {
      // Stops the pending wait before a pack is opened, since opening changes the count and unlock
      // times.
      StopCoroutine(updateTimerCoroutine);
    }

    // Only buy if we can afford it
    if (availablePacks > 0)
    {
      Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap);
		// Opening goes through RechargingCardManager, which raises OnRechargablePackOpened and
		// reaches OnPackOpened while this button is enabled.
		Singleton<RechargingCardManager>.instance.OpenRechargablePack();
    }
    // Refreshes the count and countdown whether or not a pack was opened.
    UpdateAffordability(); // update the timer
	}
	
	/// <summary>
	/// Same price precedence as the base class: granted copy, IAP, Revenue in hundredths, then
	/// currency cost.
	/// </summary>
	protected override void UpdatePackPricing() {
		
		// Update the price/icon 

		if (Singleton<InventoryManager>.instance.InventoryOfItem(InventoryManager.GRANTED_PACK_PREFIX + pack.Identifier, true) > 0) {
			priceLabel.text = LocalizationManager.GetTermTranslation("Guide/HireAgain/FreePackButton");
			priceCurrencyIcon.gameObject.SetActive(false);
		} else if (pack.IsIAP()) {
			priceLabel.text = Singleton<IAPManager>.instance.PriceForPackage(pack);
			priceCurrencyIcon.gameObject.SetActive(false);
		} else if (pack.Revenue > 0) {
			priceLabel.text = "" + string.Format("{0:C}", ((float)pack.Revenue) / 100f);
			priceCurrencyIcon.gameObject.SetActive(false);
		} else {
			priceLabel.text = Singleton<InventoryManager>.instance.FormatValueString(pack.CostAmount);
			if (pack.CostCurrency.Equals("gold")) {
				priceCurrencyIcon.sprite = Singleton<SpriteManager>.instance.goldSprite;
			
			} else if (pack.CostCurrency.Equals("coin")) {
				priceCurrencyIcon.sprite = Singleton<SpriteManager>.instance.cashSprite;
			}
		}
	}
}
