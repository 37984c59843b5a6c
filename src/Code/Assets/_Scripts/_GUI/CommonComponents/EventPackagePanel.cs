/*
 * Shows one store Package: its localized name and description, a preview of up to three contents,
 * its price, an expiry countdown and a sold-out state. SetPack stores the package and rebuilds
 * everything through UpdatePack. Purchases and IAP initialization then refresh the price and the
 * buy button. A press on the buy button either opens the pack dialog or buys the package directly.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

using IdleEngine.Enums;
using IdleEngine.Helpers;
using IdleEngine.Modules;

using System;
using System.Collections.Generic;

public class EventPackagePanel : MonoBehaviour
{
	[SerializeField] private Text nameLabel;
	[SerializeField] private Text descriptionLabel;
	[SerializeField] private Text timerLabel;
	[SerializeField] private Text timerDesc;
	[SerializeField] private Image timerBackground;
	[SerializeField] private Button buyButton;
	[SerializeField] private Image priceCurrencyIcon;
	[SerializeField] private Text priceLabel;
	[SerializeField] private Text exampleLabel;

	[SerializeField] private GameObject bundleContentsContainer;
	[SerializeField] private GameObject packContentsContainer;
	[SerializeField] private GameObject packageYieldItemPrefab;

	[SerializeField] private Sprite timerBackgroundBlue;
	[SerializeField] private Sprite timerBackgroundRed;

	public Package pack;
	/// <summary>
	/// The whole second of unscaled time at the last countdown refresh; Update compares against it
	/// to redraw about once per second.
	/// </summary>
	int lastTime = 0;
	int newTime;
	bool soldOut;

	void Start ()
	{
		InventoryManager.instance.OnPackagePurchased += OnPackagePurchased;
		buyButton.onClick.AddListener(PurchasePackage);

		// Store prices only exist after IAP has initialized, so IAP packages redraw their price at
		// that point.
		IAPManager.instance.OnIAPInitialized += () =>
		{
			if (pack != null && pack.IsIAP())
			{
				UpdatePackPricing();
				UpdateAffordability();
			}
		};
	}

	void OnEnable()
	{
		UpdateAffordability();
	}

	void OnDestroy()
	{
		InventoryManager.instance.OnPackagePurchased -= OnPackagePurchased;
	}

	void Update()
	{
		if (pack != null)
		{
			if (pack.HasExpiration())
			{
				// Casting to int means the countdown text changes only when a new whole second
				// begins.
				newTime	= (int) Time.unscaledTime;
				if (newTime != lastTime)
				{
					double timeLeft = pack.Expiration().Subtract(BackendManager.instance.GetTime(true, true, false)).TotalSeconds;
					// The label is clamped at zero, while the background choice still gets the
					// raw, possibly negative, value.
					timerLabel.text = StringFormatter.TimeStringForSeconds(Math.Max(0, (int) timeLeft), true);
					SetBackgroundSprite(timeLeft);
					lastTime = newTime;
				}
			}
		}
	}

	void UpdateAffordability()
	{
		if (pack != null)
		{
			buyButton.interactable = !soldOut;
		}
	}

	public void SetPack(Package pack)
	{
		this.pack = pack;
		UpdatePack();
	}

	void UpdatePackPricing()
	{
		if (pack.IsIAP())
		{
			priceLabel.text =  IAPManager.instance.PriceForPackage(pack);
			priceCurrencyIcon.gameObject.SetActive(false);
		}
		else if (pack.Revenue > 0)
		{
			// Revenue is in hundredths, so 499 shows as 4.99 in the current culture's currency
			// format.
			priceLabel.text = string.Format("{0:C}", pack.Revenue/100f);
			priceCurrencyIcon.gameObject.SetActive(false);
		}
		else
		{
			priceCurrencyIcon.gameObject.SetActive(true);
			priceLabel.text = InventoryManager.instance.FormatValueString(pack.CostAmount);

			// A currency other than gold or coin keeps whatever sprite the icon already had.
			if (pack.CostCurrency.Equals("gold"))
			{
				priceCurrencyIcon.sprite = SpriteManager.instance.goldSprite;
			}
			else if (pack.CostCurrency.Equals("coin"))
			{
				priceCurrencyIcon.sprite = SpriteManager.instance.cashSprite;
			}
		}
	}

	void UpdatePack()
	{
		nameLabel.GetComponent<Localize>().SetTerm(pack.GetNameTerm());
		descriptionLabel.GetComponent<Localize>().SetTerm(pack.GetDescriptionTerm());

		bundleContentsContainer.transform.DestroyAllChildren();
		packContentsContainer.transform.DestroyAllChildren();

		if (pack.ContainsLootDrop())
		{
			bundleContentsContainer.SetActive(false);
			packContentsContainer.SetActive(true);
			exampleLabel.gameObject.SetActive(true);
			
			// Only the first loot drop is previewed; its prefix is stripped to get the loot table
			// ID.
			string lootID = pack.GetAllLootDrops()[0];
			lootID = lootID.Substring(Package.LOOT_DROP_PREFIX.Length);

			var lootList = LootTableManager.instance.FeaturedLoot(lootID, 1);

			// At most three featured loot cards are shown, fewer if the table returns fewer.
			for (int i = 0; i < Math.Min(3, lootList.Count); i++)
			{
				CardPanel card = CardManager.instance.CardForLoot(lootList[i]);
				card.transform.SetParent(packContentsContainer.transform, false);
			}
		}
		else
		{
			bundleContentsContainer.SetActive(true);
			packContentsContainer.SetActive(false);
			exampleLabel.gameObject.SetActive(false);
			List<string> keys = new List<string>(pack.Yield.Keys);

			// Up to three yield entries are shown, in the dictionary's key order.
			for (int i = 0; i < Math.Min(3, keys.Count); i++)
			{
				string reward = keys[i];
				CardPanel card = null;
				bool isSprite = pack.YieldImages.ContainsKey(reward);
				if (!isSprite)
				{
					card = CardManager.instance.CardForCurrency(reward, pack.Yield[reward]);
				}

				// An image override from YieldImages, or a currency with no card, falls back to
				// the generic prefab item.
				if (isSprite || card == null)
				{
					GameObject itemObj = Instantiate<GameObject>(packageYieldItemPrefab);
					itemObj.transform.SetParent(bundleContentsContainer.transform, false);

					Image image = itemObj.GetComponentInChildren<Image>();
					Text txt = itemObj.GetComponentInChildren<Text>();

					if (isSprite)
					{
						image.sprite = SpriteManager.instance.GetSprite(pack.YieldImages[reward]);
					}
					else
					{
						image.sprite = SpriteManager.instance.SpriteForCurrency(reward);
					}
					image.preserveAspect = true;
					// The label term is looked up by position i, so it lines up with the order of
					// the keys.
					txt.GetComponent<Localize>().SetTerm(pack.GetYieldTerm(i));
				}
				else
				{
					card.transform.SetParent(bundleContentsContainer.transform, false);
				}
			}
		}

		timerLabel.gameObject.SetActive(pack.HasExpiration());
		timerDesc.gameObject.SetActive(pack.HasExpiration());

		soldOut = InventoryManager.instance.IsPackageSoldOut(pack);

		buyButton.interactable = !soldOut;

		if (soldOut)
		{
			// The sold-out marker is appended after the localized name has been set.
			nameLabel.text += string.Format("   <color=red>{0}</color>", LocalizationManager.GetTermTranslation("Cells/EventPackageItem/SoldOut")).ToUpper();
		}
		else
		{
			UpdateAffordability();
		}
	}

	void PurchasePackage()
	{
		if (!soldOut)
		{
			// A loot-drop pack with a single yield opens the purchase dialog. Other loot-drop
			// packs buy one directly if they are not IAP or if IAP purchases are allowed. Packs
			// without a loot drop do nothing here.
			if (pack.ContainsLootDrop() && pack.Yield.Count == 1)
			{
				PurchasePackDialog dialog = GameController.instance.purchasePackDialog;
				dialog.gameObject.GetComponent<GenericDialog>().SetDialogVisible(true);
				dialog.SetPack(pack);
			}
			else if (pack.ContainsLootDrop())
			{
				if (!pack.IsIAP() || GameManager.instance.CanMakeIAPPurchase())
				{
					InventoryManager.instance.PurchasePackage(pack, 1);
				}
			}
		}
	}

	/// <summary>
	/// Returns the YieldImages entry for the prefixed table ID, or null when there is none.
	/// </summary>
	string GetImageOverride(string tableID)
	{
		string imageOverride = null;
		pack.YieldImages.TryGetValue(Package.LOOT_DROP_PREFIX + tableID, out imageOverride);
		return imageOverride;
	}

	public void OnPackagePurchased(Package package, int count)
	{
		// Its own package may now be sold out, so it gets a full rebuild; other panels only
		// refresh the button.
		if (this.pack == package)
		{
			UpdatePack();
		}
		else
		{
			UpdateAffordability();
		}
	}

	void SetBackgroundSprite(double timeLeft)
	{
		// Any time at or below the configured threshold, including expired packs, shows the red
		// background.
		if (timeLeft > ConfigManager.instance.LimitedTimePackAlmostGone)
		{
			timerBackground.sprite = timerBackgroundBlue;
		}
		else
		{
			timerBackground.sprite = timerBackgroundRed;
		}
	}
}
