/*
 * Shop button for one Package. SetPack stores the pack, and UpdatePack fills the image, name,
 * price, card count, description, timer and sash, then refreshes interactability. Pointer handlers
 * only set flags, and Update applies the press scale once per change and redraws the expiration
 * countdown. Purchase, IAP initialisation and asset bundle events subscribed in Start trigger
 * those refreshes. The sold-out flag computed in UpdatePack disables the button, the press
 * feedback and OnClick.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using IdleEngine.Helpers;
using IdleEngine.Modules;
using I2.Loc;

public class CardPackButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler {

	[SerializeField]
	protected Text specialLabel;

	[SerializeField]
	protected Text nameLabel;

	[SerializeField]
	protected Text priceLabel;

	[SerializeField]
	protected Text timerLabel;

	[SerializeField]
	protected Image timerLabelBackground;

	[SerializeField]
	protected Image sashImage;

	[SerializeField]
	protected Text sashText;
	
	[SerializeField]
	protected Image priceCurrencyIcon;
	
	[SerializeField]
	protected Image cardPackImage;

	[SerializeField]
	protected Sprite normalTimerBackground;

	[SerializeField]
	protected Sprite timerAlmostGoneBackground;

	[SerializeField]
	protected Sprite soldOutSprite;

	[SerializeField]
	protected Sprite fullCardSprite;

	[SerializeField]
	protected Button buyButton;
	
	[SerializeField]
	protected List<Image> cardCountImages;
	
	[SerializeField]
	protected Text cardCountLabel;

	[SerializeField]
	protected Material greyscale;

	protected CardPackNameContainer packNameContainer;

	protected Package pack;
	public PurchasePackDialog purchaseDialog;
	
	/// <summary>
	/// Last remaining time written to timerLabel; Update compares only its Seconds component so the
	/// text is rewritten about once per second.
	/// </summary>
	protected TimeSpan currentDisplayedTime = TimeSpan.MinValue;
	
	protected bool isPressed = false;
	protected bool isOver = false;
	/// <summary>
	/// Set by pointer events so Update recomputes the scale once rather than every frame.
	/// </summary>
	protected bool isDirty = false;

	protected bool soldOut = false;

	protected const string FULL_CARD = "full_card";
	protected const string BUNDLE = "bundle";

	protected const string FULL_CARD_TERM = "Panels/Shop/Sash/FullCard";
	protected const string BUNDLE_TEM = "Panels/Shop/Sash/Bundle";
	protected const string SOLD_OUT_TERM = "Panels/Shop/Sash/SoldOut";

	public Button BuyButton { get { return buyButton; } }
	
	protected virtual void Start () {
		Singleton<InventoryManager>.instance.OnPackagePurchased += OnPackagePurchased;
		
		Singleton<IAPManager>.instance.OnIAPInitialized += OnIAPInitialized;

		Singleton<BackendManager>.instance.OnAssetBundleLoaded += OnAssetBundleLoaded;

		// The true argument includes inactive children, since the container may start hidden.
		packNameContainer = GetComponentInChildren<CardPackNameContainer>(true);
	}

	protected virtual void OnEnable() {
		UpdateAffordability();
	}

	public virtual void OnAssetBundleLoaded(string bundle) {
		UpdatePack();
	}

	protected virtual void OnDestroy() {
		Singleton<InventoryManager>.instance.OnPackagePurchased -= OnPackagePurchased;
		Singleton<BackendManager>.instance.OnAssetBundleLoaded -= OnAssetBundleLoaded;
	}
	
	public void OnPointerDown(PointerEventData data) {
		isPressed = true;
		isDirty = true;
	}

	public void OnPointerUp(PointerEventData data) {
		isPressed = false;
		isDirty = true;
	}

	public void OnPointerEnter(PointerEventData data) {
		isOver = true;
		// Hover changes only alter the scale while the pointer is held down.
		if (isPressed) isDirty = true;
	}

	public void OnPointerExit(PointerEventData data) {
		isOver = false;
		if (isPressed) isDirty = true;
	}

	protected virtual void Update() {
		if (isDirty) {
			isDirty = false;

			if (isPressed && isOver && !soldOut) {
				// Shrinks to 95% only while held down and hovered, and never for sold-out packs.
				transform.localScale = new Vector3(0.95f, 0.95f, 1);
			} else {
				transform.localScale = Vector3.one;
			}
		}

		if (pack != null && pack.HasExpiration()) {

			// Below the configured almost-gone seconds the warning background is used and above it
			// the normal one; at exactly that value neither branch runs and the current sprite
			// stays. The sprite checks avoid reassigning every frame.
			TimeSpan timeRemaining = pack.Expiration().Subtract(Singleton<BackendManager>.instance.GetTime(true, true, false));

			if (currentDisplayedTime.Seconds != timeRemaining.Seconds) {

				// Remaining time is truncated to whole seconds before formatting.
				timerLabel.text = ((int)timeRemaining.TotalSeconds).TimeStringForSeconds(false);
				currentDisplayedTime = timeRemaining;
			}

			// Set Color-Cue
			if (timeRemaining.TotalSeconds < Singleton<ConfigManager>.instance.LimitedTimePackAlmostGone && timerLabelBackground.sprite != timerAlmostGoneBackground) {
				timerLabelBackground.sprite = timerAlmostGoneBackground;
			} else if (timeRemaining.TotalSeconds > Singleton<ConfigManager>.instance.LimitedTimePackAlmostGone && timerLabelBackground.sprite != normalTimerBackground) {
				timerLabelBackground.sprite = normalTimerBackground;
			}
		}
	}

	protected virtual void UpdateAffordability() {

		if (pack != null) {

			// Only the sold-out state disables buying here; before a pack is set nothing changes.
			buyButton.interactable = !soldOut;
		} 
	}

	protected virtual void OnClick() {

		if (purchaseDialog != null && !soldOut) {
			
			Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap);
			
			purchaseDialog.gameObject.GetComponent<GenericDialog>().SetDialogVisible(true);
			
			purchaseDialog.SetPack(pack);
		}
	}

	public void SetPack(Package pack) {

		this.pack = pack;
		UpdatePack();
	}

	public virtual void UpdatePack() {
		
		// Uses the first loot drop key, so a pack must have at least one, and the key must start
		// with "loot_drop-" for the Substring on the next line; for example "loot_drop-abc" gives
		// "abc".
		string lootDropKey = pack.GetAllLootDrops()[0];
		
		string lootDropID = lootDropKey.Substring("loot_drop-".Length);
		string packIcon = null;

		// A per-pack image overrides the loot table's sprite name, which is the fallback when none
		// is given.
		pack.YieldImages.TryGetValue(lootDropKey, out packIcon);

		if (string.IsNullOrEmpty(packIcon)) {
			packIcon = Singleton<LootTableManager>.instance.GetSpriteName(lootDropID);
		}

		// Set image
		cardPackImage.sprite = Singleton<BackendManager>.instance.LoadAsset<Sprite>("Sprites/CardPacks/" + packIcon);
		// Falls back to SpriteManager when the asset bundle load yields no sprite.
		if (cardPackImage.sprite == null) {
			// This is a hack to load sprites from the asset bundle first since the new assets aren't packaged 
			cardPackImage.sprite = Singleton<SpriteManager>.instance.GetSprite(packIcon);
		}

		if (packNameContainer == null) {
			// UpdatePack can run from SetPack before Start has looked up the container.
			packNameContainer = GetComponentInChildren<CardPackNameContainer>(true);
		}

		// Set name
		if (packNameContainer != null) {
			// Strips the "card_pack-" prefix, so "card_pack-x" gives "x", which forms the name and
			// subtitle terms.
			packNameContainer.SetPack(packIcon.Replace("card_pack-", string.Empty));

			VerticalLayoutGroup vlg = packNameContainer.GetComponent<VerticalLayoutGroup>();

			if (vlg != null) {
				// Relies on SetPack having just toggled the subtitle: 5 pixels of top padding when
				// it is shown, 10 when hidden.
				vlg.padding.top = packNameContainer.packSubtitleLabel.isActiveAndEnabled ? 5 : 10;
			}
		}
		nameLabel.GetComponent<Localize>().SetTerm(pack.GetNameTerm());

		UpdatePackPricing();

		// Set amount of cards in yield
		int wrestlerYield = (int)pack.Yield[lootDropKey];
		
		// Counted images and the count label appear only for the "card_pack" category.
		bool isCard = pack.Category.Equals("card_pack");
		
		for (int i = 0; i < cardCountImages.Count; i++) {
			
			// Image i shows when the yield is at least 5 times i; a yield of 12 shows images 0, 1
			// and 2, and image 0 shows for any yield of zero or more.
			cardCountImages[i].enabled = isCard && wrestlerYield >= i * 5;
		}
		
		cardCountLabel.enabled = isCard;

		// If we have a display amount override, use that. -1 means override to empty label.
		if (pack.DisplayAmount == -1) {
			// A DisplayAmount of 0 or any other value below 0 except -1 falls through to the real
			// yield.
			cardCountLabel.text = string.Empty;
		} else if (pack.DisplayAmount > 0) {
			cardCountLabel.text = "x " + pack.DisplayAmount;
		} else {
			cardCountLabel.text = "x " + wrestlerYield;
		}
		
		// Set description/special label
		specialLabel.GetComponent<Localize>().SetTerm(pack.GetDescriptionTerm());

		// Set active for bg & label
		timerLabelBackground.gameObject.SetActive(pack.HasExpiration());
		// The description shows only for packs with no expiration that are not card packs.
		specialLabel.gameObject.SetActive(!pack.HasExpiration() && !isCard);
		
		// set the name label's height based on whether or not the description and timer are active
		(nameLabel.transform as RectTransform).sizeDelta = 
			new Vector2(0, specialLabel.gameObject.activeSelf || timerLabelBackground.gameObject.activeSelf ? 30 : 60);
			
		// Sold out takes priority over any sash text, and each branch resets the material because
		// the button can be reused for another pack.
		soldOut = Singleton<InventoryManager>.instance.IsPackageSoldOut(pack);
		if (soldOut) {

			sashImage.gameObject.SetActive(true);
			sashImage.sprite = soldOutSprite;
			sashText.GetComponent<Localize>().SetTerm(SOLD_OUT_TERM);
			cardPackImage.material = greyscale;

		} else if (pack.SashText == FULL_CARD) {

			sashImage.gameObject.SetActive(true);
			sashImage.sprite = fullCardSprite;
			sashText.GetComponent<Localize>().SetTerm(FULL_CARD_TERM);
			cardPackImage.material = null;

		} else if (pack.SashText == BUNDLE) {

			sashImage.gameObject.SetActive(true);
			// Bundles reuse the full card sprite with a different term.
			sashImage.sprite = fullCardSprite;
			sashText.GetComponent<Localize>().SetTerm(BUNDLE_TEM);
			cardPackImage.material = null;

		} else {
			cardPackImage.material = null;
			sashImage.gameObject.SetActive(false);
		}
		
		UpdateAffordability();
	}

	public virtual void OnPackagePurchased(Package package, int count) {

		// Reference comparison: only this exact package gets a full refresh, and other purchases
		// only recheck interactability.
		if (this.pack == package) UpdatePack();
		else UpdateAffordability();
	}
	
	protected virtual void OnIAPInitialized() {
		
		// Update the price of any iap packs
		if ((pack != null) && pack.IsIAP()) {
			// IAP prices come from IAPManager, so they are refreshed once it finishes
			// initialising.
			UpdatePackPricing();
		}
	}
	
	protected virtual void UpdatePackPricing() {
		
		// Update the price/icon 

		if (Singleton<InventoryManager>.instance.InventoryOfItem(InventoryManager.GRANTED_PACK_PREFIX + pack.Identifier, true) > 0) {
			// Price precedence is a granted copy of the pack first, then IAP price, then Revenue,
			// then the in-game currency cost.
			priceLabel.text = LocalizationManager.GetTermTranslation("Guide/HireAgain/FreePackButton");
			priceCurrencyIcon.gameObject.SetActive(false);
		} else if (pack.IsIAP()) {
			priceLabel.text = Singleton<IAPManager>.instance.PriceForPackage(pack);
			priceCurrencyIcon.gameObject.SetActive(false);
		} else if (pack.Revenue > 0) {
			// Revenue is in hundredths, so 499 shows as 4.99 in the current culture's currency
			// format.
			priceLabel.text = "" + string.Format("{0:C}", ((float)pack.Revenue) / 100f);
			priceCurrencyIcon.gameObject.SetActive(false);
		} else {
			priceLabel.text = Singleton<InventoryManager>.instance.FormatValueString(pack.CostAmount);
			if (pack.CostCurrency.Equals("gold")) {
				// Only "gold" and "coin" change the icon; any other currency keeps whatever sprite
				// was set before.
				priceCurrencyIcon.sprite = Singleton<SpriteManager>.instance.goldSprite;
			
			} else if (pack.CostCurrency.Equals("coin")) {
				priceCurrencyIcon.sprite = Singleton<SpriteManager>.instance.cashSprite;
			}
		}
	}
}
