/*
 * Runs one shop tile for a boost item and chooses its behaviour from boostItemType. The tile can
 * sell perk points, a time warp, a skill refresh or boss-only time for gold, or sell perk points
 * as an in-app purchase, or collect free perk points as tokens. Unity lifecycle methods subscribe
 * to manager events. Update calls ForceUpdate once per whole second of game time. ForceUpdate
 * refreshes the price through UpdateCostLabel, then sets the amount label and whether the buy
 * button can be clicked. BuyButtonClicked charges the cached advertisedCost, applies the effect,
 * starts a floating-currency animation that credits the reward when it finishes, and sets a short
 * cooldown.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Purchasing;

using IdleEngine.Models;
using IdleEngine.Helpers;
using IdleEngine.Modules;

public class BoostItemPanel : MonoBehaviour {

	/// <summary>
	/// The explicit integer values fix how each option is stored when the type is set in the
	/// Inspector, so reordering or renumbering them changes what existing tiles are set to.
	/// </summary>
	public enum BoostItemType {
		PerkPointsFree = 0,
		PerkPoints = 1,
		TimeWarp = 2,
		SkillRefresh = 3,
		BossOnly = 4,
		ComingSoon = 5,
		PerkPointsIAP = 6
	}
	
	
	[SerializeField]
	private Text amountLabel;
	
	[SerializeField]
	private Button buyButton;
	
	[SerializeField]
	private Text price;

    [SerializeField]
    private GameObject perkPointTimerContainer;

    [SerializeField]
    private Text perkPointTimerLabel;

	// For free perk points
	[SerializeField]
	private GameObject tokenContainer;

	[SerializeField]
	private Text tokenCount;

	[SerializeField]
	private GameObject collectAvailableContainer;
	
	public BoostItemType boostItemType;
	
	/// <summary>
	/// This is the gold price from the last UpdateCostLabel call. A click charges this cached value
	/// rather than a fresh GetCost, so the player pays what the label showed. It is kept at 0 for
	/// the in-app purchase type.
	/// </summary>
	private double advertisedCost = 0;
	
	// Purchase cooldown for a few seconds, to prevent accidental buy-clicks
	private double cooldown = 0;
	private const double COOLDOWN_LENGTH = 1.2f;
	
	private const float BURST_DURATION = 0.5f;
    /// <summary>
    /// This is the number of whole free-perk-point tokens, recomputed by UpdatePerkPointTokens.
    /// ForceUpdate uses it to enable the button, and collection analytics report it.
    /// </summary>
    private int availableTokens = 0;
    /// <summary>
    /// This is true between the IAP-started event and a finish, purchase or failure event. While it
    /// is true the in-app purchase button stays disabled.
    /// </summary>
    private bool isIAPInProgress = false;
    /// <summary>
    /// prevTime and newTime hold Time.time truncated to whole seconds, so Update refreshes the tile
    /// only when the second changes.
    /// </summary>
    private int prevTime = 0;
    private int newTime = 0;

	void Start() {
		// These inventory events are subscribed here and removed in OnDestroy, so a hidden tile
		// still hears purchase results.
		InventoryManager.instance.OnPackagePurchased += OnPackagePurchased;
		InventoryManager.instance.OnPackagePurchaseFailed += OnPackagePurchaseFailed;
	}

	void Awake() {
		// The tokenContainer is disabled because the state of the first token
		// depends on the status of the "Free Perk Points" guide, and updating that guide
		// can trigger messages that won't be received because the nodes aren't start()ed
		if(tokenContainer) {
			tokenContainer.SetActive(false);
		}

		if(this.boostItemType == BoostItemType.PerkPointsFree) {
			// The free-perk-point tile registers itself with the guide under "FreePerkPoints". Its
			// amount label shows the number of points in one token.
			GuideManager.instance.SetComponentForKey("FreePerkPoints", this, true);
            amountLabel.text = StringFormatter.FormatValueString(ConfigManager.instance.PerkPointTokenThreshold);
        }
        else if (this.boostItemType == BoostItemType.PerkPointsIAP)
        {
            IAPManager.instance.OnIAPTransactionStarted += OnIAPStarted;
            IAPManager.instance.OnIAPTransactionFinished += OnIAPFinished;
            // The package Details text is shown as a formatted number if it parses as a double.
            // Otherwise it is shown as it is.
            string label = InventoryManager.instance.packages[ConfigManager.instance.PerkPointIAPPackageIdentifier].Details;
            double num = 0;
            if (double.TryParse(label, out num))
            {
                amountLabel.text = StringFormatter.FormatValueString(num);
            }
            else
            {
                amountLabel.text = label;
            }
        }
        else if (this.boostItemType == BoostItemType.BossOnly) {
			double amount = ConfigManager.instance.BoostItemBossOnlyAmount;
			// The amount is treated as a count of seconds and shown as a duration.
			amountLabel.text = StringFormatter.TimeStringForSeconds((int)amount, false);
		}
	}

	void OnEnable() {
		if(this.boostItemType == BoostItemType.PerkPointsFree) {
			// Token spawn events go to UpdatePerkPointTokens only while the tile is enabled. The
			// immediate call with 0 brings the display up to date on show.
			PerkManager.instance.OnPerkPointSpawn += UpdatePerkPointTokens;
			UpdatePerkPointTokens(0);
		}
        else if (this.boostItemType == BoostItemType.PerkPointsIAP)
        {
            // The price is relabelled when IAP initialises, because the store price string may
            // only be known then.
            IAPManager.instance.OnIAPInitialized += UpdateCostLabel;
        }
    }

	void OnDisable() {
		if(this.boostItemType == BoostItemType.PerkPointsFree) {
			PerkManager.instance.OnPerkPointSpawn -= UpdatePerkPointTokens;
		}
        else if (this.boostItemType == BoostItemType.PerkPointsIAP)
        {
            IAPManager.instance.OnIAPInitialized -= UpdateCostLabel;
        }
    }
	
	void OnDestroy() {
        if (this.boostItemType == BoostItemType.PerkPointsIAP)
        {
            IAPManager.instance.OnIAPTransactionStarted -= OnIAPStarted;
            IAPManager.instance.OnIAPTransactionFinished -= OnIAPFinished;
        }

        InventoryManager.instance.OnPackagePurchased -= OnPackagePurchased;
        InventoryManager.instance.OnPackagePurchaseFailed -= OnPackagePurchaseFailed;
    }

	/// <summary>
	/// GetCost returns the gold price for each type and returns 0 for the free type and the IAP
	/// type.
	/// </summary>
	private double GetCost() {
		if (this.boostItemType == BoostItemType.PerkPoints) {
			return PerkManager.instance.PerkPointCost();
		}
		else if (this.boostItemType == BoostItemType.TimeWarp) {
			return ConfigManager.instance.BoostItemTimeWarpCost;
		}
		else if (this.boostItemType == BoostItemType.SkillRefresh) {
			// The skill refresh price grows with how much cooldown is left. Each used special adds
			// its remaining cooldown divided by its full cooldown.
			double num = 0;
			if (PlayerManager.instance.Player.HasUsedSpecial) {
				num += PlayerManager.instance.Player.SpecialCooldownRemaining()/PlayerManager.instance.Player.SpecialCooldown(true, true);
			}
			List<Teammate> teammates = CombatManager.instance.GetTeammates();
			for (int i = 0; i < teammates.Count; i++) {
				Teammate teammate = teammates[i];
				if (teammate.HasUsedSpecial) {
					num += teammate.SpecialCooldownRemaining()/teammate.SpecialCooldown(true, true);
				}
			}

			// The sum is divided by the number of slots plus one and scaled by the configured
			// cost. For example, a player with half a cooldown left (0.5) and one teammate with
			// 0.25 left, 3 slots and a cost of 100 give 0.75 / 4 × 100 = 18.75. With no special
			// used the price is 0, and ForceUpdate then disables the button.
			return num / (1 + ConfigManager.instance.NumSlots()) * ConfigManager.instance.BoostItemSkillRefreshCost;
		}
		else if (this.boostItemType == BoostItemType.PerkPointsFree) {
			return 0;
		}
		else if (this.boostItemType == BoostItemType.BossOnly) {
			return ConfigManager.instance.BoostItemBossOnlyCost;
		}
		else if (this.boostItemType == BoostItemType.ComingSoon) {
			return ConfigManager.instance.BoostItemComingSoonCost;
		}
		return 0;
	}
	
	private void UpdateCostLabel() {
        if (boostItemType == BoostItemType.PerkPointsIAP)
        {
            Package package = InventoryManager.instance.packages[ConfigManager.instance.PerkPointIAPPackageIdentifier];
            // A store product shows its store price string. Otherwise a positive Revenue is shown
            // as currency after dividing by 100, so 499 shows as 4.99. If neither applies, the
            // label is left unchanged.
            if (package.IsIAP())
            {
                this.price.text = IAPManager.instance.PriceForPackage(package);
            }
            else if (package.Revenue > 0)
            {
                this.price.text = String.Format("{0:C}", package.Revenue / 100f);
            }
            this.advertisedCost = 0;
        }
        else
        {
            this.advertisedCost = GetCost();
            this.price.text = StringFormatter.FormatValueString(this.advertisedCost);
        }
    }
	
	public void BuyButtonClicked() {
		AudioManager.instance.PlaySound(AudioManager.instance.menuTap, AudioControl.Effect.NONE, false, false, 1, true);

        // In-app purchases and free tokens never spend gold. The purchase result comes back later
        // through OnPackagePurchased or OnPackagePurchaseFailed.
        if (this.boostItemType == BoostItemType.PerkPointsIAP) {
            InventoryManager.instance.PurchasePackage(InventoryManager.instance.packages[ConfigManager.instance.PerkPointIAPPackageIdentifier], 1);
            return;
        }

		if (this.boostItemType == BoostItemType.PerkPointsFree) {
			this.RedeemFreePerkPoints();
			return;
		}

		// When gold is short, the backed purchase is offered. If it succeeds, this method runs
		// again from the start and now finds enough gold.
		if(InventoryManager.instance.InventoryOfItem("gold", true) < this.advertisedCost) {
			
			InventoryManager.instance.AttemptBackedPurchase("gold", this.advertisedCost,
			delegate(bool success) {
				if(success) {
					this.BuyButtonClicked();
				}
			});
			
			return;
		}
		
		// BuyButtonClicked is called on the object for this BoostItem
		// We can get the PerkPointContainer to get its CurrencyIcon, to pass all the values as a floating currency
		// We assume that PerkPointContainer can only exist on the Shop
		
		InventoryManager.instance.ChangeInventory("gold", -this.advertisedCost, false);
		
		double amount = 0;
		double cash = 0;
		string boostItemName = "Unknown";
		
		// Perk points are added to the inventory at once. The matching RedeemPendingCurrency call
		// runs when the animation ends. The container lookup expects this tile to sit under a
		// ShopPanel that holds a PerkPointContainer.
		if(this.boostItemType == BoostItemType.PerkPoints) {
			amount = PerkManager.instance.PerkPointBoostItemAmount();
			InventoryManager.instance.ChangeInventory("perk_point", amount, true);
			
			PerkPointContainer container  = base.GetComponentInParent<ShopPanel>().GetComponentInChildren<PerkPointContainer>();
			
			FloatingCurrencyConfig config = new FloatingCurrencyConfig();
			config.destination = container.CurrencyIcon.transform.position;
			config.startPosition = this.buyButton.transform.TransformPoint(Vector3.zero);
			config.type = FloatingCurrency.FloatingCurrencyType.PerkPoint;
			config.burstRadius = 2f;
			config.callback = delegate() {
				InventoryManager.instance.RedeemPendingCurrency("perk_point", amount, true, 8);
			};
			config.relativeStrength = 2.5f;
			config.desiredZ = -0.5f;
			config.burstDuration = BURST_DURATION;
			config.burstParent = GameController.instance.iconLayerCanvas;
			GameController.instance.PresentCurrencyAnimation(config);
			
			// Recording the purchase date starts the countdown that UpdatePerkPointTimer shows.
			PerkManager.instance.UpdatePerkPointPurchaseDate();
			
			boostItemName = "Perk Points";
		}
		else if (this.boostItemType == BoostItemType.TimeWarp) {			
			// The cash from the time warp is added at once and redeemed as pending currency when
			// the coin animation ends. No destination is set here, unlike the perk point
			// animation.
			cash = OpponentManager.instance.TimeWarp(ConfigManager.instance.BoostItemTimeWarpAmount, true, true);
			InventoryManager.instance.ChangeCoins(cash, true);
			
			FloatingCurrencyConfig config = new FloatingCurrencyConfig();
			config.startPosition = this.buyButton.transform.TransformPoint(Vector3.zero);
			config.type = FloatingCurrency.FloatingCurrencyType.Cash;
			config.burstRadius = 2f;
			config.callback = delegate() {
				InventoryManager.instance.RedeemPendingCurrency("coin", cash, true, 8);
			};
			config.relativeStrength = 2.5f;
			config.desiredZ = -0.5f;
			config.burstDuration = BURST_DURATION;
			config.burstParent = GameController.instance.iconLayerCanvas;
			GameController.instance.PresentCurrencyAnimation(config);
			
			boostItemName = "Time Warp";
		}
		else if (this.boostItemType == BoostItemType.SkillRefresh) {
			// Each used special has its time-since-use advanced by its remaining cooldown, which
			// finishes the cooldown. TimeWarp(0, false) is then called on the combat manager after
			// these updates.
			if (PlayerManager.instance.Player.HasUsedSpecial) {
				PlayerManager.instance.Player.UpdateTimeSinceUsedSpecial (PlayerManager.instance.Player.SpecialCooldownRemaining ());
			}

			List<Teammate> teammates = CombatManager.instance.GetTeammates();
			for (int i = 0; i < teammates.Count; i++) {
				Teammate teammate = teammates[i];
				if (teammate.HasUsedSpecial) {
					teammate.UpdateTimeSinceUsedSpecial(teammate.SpecialCooldownRemaining());
				}
			}
			CombatManager.instance.TimeWarp(0, false);
			boostItemName = "Sig. Refresh";
		}
		else if (this.boostItemType == BoostItemType.BossOnly) {
			InventoryManager.instance.ChangeInventory("boss_only_time", ConfigManager.instance.BoostItemBossOnlyAmount, true);

			boostItemName = "Boss Only";
		}
		
		// "Cash Delta (Log)" is the whole part of log10 of the cash, so 12,345 gives 4. Any cash
		// that is not positive gives 0.
		AnalyticsManager.instance.TagEvent("Boost Item Purchased", new Dictionary<string, object>{
			{"Type", boostItemName},
			{"Perk Points Delta", StringFormatter.FormatValueString(amount)},
			{"Cash Delta (Log)", (cash > 0 ? (int)Math.Log10(cash) : 0)},
			{"Gold Delta", (-this.advertisedCost).ToString()}
		});
		
		// The button is disabled at once, and ForceUpdate keeps it disabled while the cooldown is
		// positive. Update calls ForceUpdate again once the cooldown has run out, for the types
		// whose enable check looks at the cooldown.
		this.cooldown = BoostItemPanel.COOLDOWN_LENGTH;
		this.buyButton.interactable = false;
		this.ForceUpdate();
	}
	
	void Update() {
        newTime = (int)Time.time;
        if (this.prevTime != newTime)
        {
            this.ForceUpdate();
            this.prevTime = newTime;
        }
        // The cooldown keeps going below zero each frame. That is harmless, because the checks
        // only test whether it is at most zero.
        this.cooldown -= Time.deltaTime;
		if(this.cooldown <= 0 && !this.buyButton.interactable) {
			// Button was disabled with cooldown, re-enable it
			this.ForceUpdate();
		}
	}

	// Collect all tokens at once and send it straight to the inventory,
	// because perk points do not have physical beings, so it's basically free
	void RedeemFreePerkPoints() {
		// Exactly one token's worth, PerkPointTokenThreshold points, is collected per click, even
		// when several tokens are available.
		int availablePerkPoints = PerkManager.instance.GetCachedPerkPoints();

		// Return early if we don't have enough perk points as they need to be the exact amount
		// to avoid oversaturation of "pending currency" to the inventory
		if (availablePerkPoints < ConfigManager.instance.PerkPointTokenThreshold) {
			return;
		}

		int amount = ConfigManager.instance.PerkPointTokenThreshold;
		PerkManager.instance.CollectPerkPoints (amount);

		PerkPointContainer container  = base.GetComponentInParent<ShopPanel>().GetComponentInChildren<PerkPointContainer>();
		
		FloatingCurrencyConfig config = new FloatingCurrencyConfig();
		config.destination = container.CurrencyIcon.transform.position;
		config.startPosition = this.buyButton.transform.TransformPoint(Vector3.zero);
		config.type = FloatingCurrency.FloatingCurrencyType.PerkPoint;
		config.burstRadius = 2f;
		config.callback = delegate() {
			InventoryManager.instance.RedeemPendingCurrency("perk_point", amount, true, 8);
		};
		config.relativeStrength = 2.5f;
		config.desiredZ = -0.5f;
		config.burstDuration = BURST_DURATION;
		config.burstParent = GameController.instance.iconLayerCanvas;
		GameController.instance.PresentCurrencyAnimation(config);
		
		// ForceUpdate runs before the analytics event, so "Perk Tokens Remaining" reports the
		// token count recomputed after this collection.
		ForceUpdate ();

		AnalyticsManager.instance.TagEvent("Perk Points Collected", new Dictionary<string, object>{
			{"Max Points", (availablePerkPoints < ConfigManager.instance.PerkPointCachedMax ? "false": "true")},
			{"Perk Points Delta", amount.ToString()},
			{"Perk Tokens Remaining", availableTokens}
		});
	}

	private void ForceUpdate() {
		UpdateCostLabel();
		if(this.boostItemType == BoostItemType.PerkPoints) {
			amountLabel.text = StringFormatter.FormatValueString(PerkManager.instance.PerkPointBoostItemAmount());
			UpdatePerkPointTimer ();
			// Paid perk points and the time warp need a positive price and an expired cooldown.
			// Boss-only ignores price and cooldown and depends only on the mode not being active
			// and the guide being finished.
			buyButton.interactable = advertisedCost > 0 && this.cooldown <= 0;
		}
		else if(this.boostItemType == BoostItemType.PerkPointsFree) {
			UpdatePerkPointTokens(0);
			buyButton.interactable = availableTokens > 0;
		}
		else if(this.boostItemType == BoostItemType.TimeWarp) {
			// The amount label previews the same TimeWarp call, with the same arguments, that a
			// purchase makes.
			double amount = OpponentManager.instance.TimeWarp(ConfigManager.instance.BoostItemTimeWarpAmount, true, true);
			amountLabel.text = StringFormatter.FormatValueString(amount);
			buyButton.interactable = advertisedCost > 0 && this.cooldown <= 0;
		}
		else if(this.boostItemType == BoostItemType.BossOnly) {
			buyButton.interactable = !CombatManager.instance.BossOnlyActive() && BossOnlyGuide.instance.HasGuideFinished();
		}
		else if(this.boostItemType == BoostItemType.ComingSoon) {
			buyButton.interactable = false;
		}
		else if (this.boostItemType == BoostItemType.PerkPointsIAP) {
			buyButton.interactable = !isIAPInProgress;
		}
		else {
			buyButton.interactable = advertisedCost > 0 && this.cooldown <= 0;
		}
	}

	private void UpdatePerkPointTimer() {
		// Tiles without a timer container skip the timer entirely.
		if (this.perkPointTimerContainer == null) {
			return;
		}

		DateTime? perkPointPurchaseDate = PerkManager.instance.GetPerkPointPurchaseDate ();
		this.perkPointTimerContainer.SetActive (perkPointPurchaseDate.HasValue);
		if (perkPointPurchaseDate.HasValue) {
			// The timer counts down from 24 hours (86400 seconds) after the last perk point
			// purchase. It shows no timer when no purchase date is stored.
			this.perkPointTimerLabel.text = StringFormatter.TimeStringForSeconds((int)(86400-DateTime.UtcNow.Subtract(
				perkPointPurchaseDate.Value).TotalSeconds), true);
		}
	}

	private void UpdatePerkPointTokens(int addedPerkPointAmount) {
		int availablePerkPoints = PerkManager.instance.GetCachedPerkPoints ();
		int perkPointTokenThreshold = ConfigManager.instance.PerkPointTokenThreshold;
		// Integer division gives whole tokens only. For example, 25 cached points with a threshold
		// of 10 make 2 tokens.
		this.availableTokens = availablePerkPoints / perkPointTokenThreshold;
		this.tokenCount.text = this.availableTokens.ToString ();
		
		if (availableTokens > 0) {
			this.tokenContainer.SetActive (true);
			this.collectAvailableContainer.SetActive (true);
			if (this.perkPointTimerContainer != null) {
				this.perkPointTimerContainer.SetActive (false);
			}
		}
		else {
			this.tokenContainer.SetActive (false);
			this.collectAvailableContainer.SetActive (false);

			// With no token ready, the timer area shows the time until the next spawn instead of
			// the collect prompt.
			double secondsUntilNextSpawn = PerkManager.instance.SecondsUntilNextSpawn ();
			this.perkPointTimerLabel.text = StringFormatter.TimeStringForSeconds ((int)secondsUntilNextSpawn, false);
			if (this.perkPointTimerContainer != null) {
				this.perkPointTimerContainer.SetActive (true);
			}
		}
	}

    public void OnIAPStarted()
    {
        if (boostItemType == BoostItemType.PerkPointsIAP)
        {
            isIAPInProgress = true;
        }
    }

    public void OnIAPFinished(bool success)
    {
        if (boostItemType == BoostItemType.PerkPointsIAP)
        {
            isIAPInProgress = false;
        }
    }

    public void OnPackagePurchased(Package package, int count)
    {
        // The tile reacts only when this is the IAP tile and the package is the configured
        // perk-point package. The reward is package.DisplayAmount, credited when the animation
        // ends.
        if (boostItemType == BoostItemType.PerkPointsIAP && package == InventoryManager.instance.packages[ConfigManager.instance.PerkPointIAPPackageIdentifier])
        {
            PerkPointContainer container = base.GetComponentInParent<ShopPanel>().GetComponentInChildren<PerkPointContainer>();

            FloatingCurrencyConfig config = new FloatingCurrencyConfig();
            config.destination = container.CurrencyIcon.transform.position;
            config.startPosition = this.buyButton.transform.TransformPoint(Vector3.zero);
            config.type = FloatingCurrency.FloatingCurrencyType.PerkPoint;
            config.burstRadius = 2f;
            config.callback = delegate() {
                InventoryManager.instance.RedeemPendingCurrency("perk_point", package.DisplayAmount, true, 8);
            };
            config.relativeStrength = 2.5f;
            config.desiredZ = -0.5f;
            config.burstDuration = BURST_DURATION;
            config.burstParent = GameController.instance.iconLayerCanvas;
            GameController.instance.PresentCurrencyAnimation(config);

            isIAPInProgress = false;
            return;
        }
    }

    public void OnPackagePurchaseFailed(Package package, bool userCancelled, string reason)
    {
        // This clears the in-progress flag for a failure on any package, not only the perk-point
        // package.
        isIAPInProgress = false;
    }


}
