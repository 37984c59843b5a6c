/*
 * Drives one shop button for a Package. SetPack stores the pack, and UpdatePack fills the name,
 * the price, the single-item yield, the sold-out state, affordability, the sash and the icon. The
 * price is the store price for IAP packs, Revenue formatted as money, or an in-game cost with a
 * gold or coin icon. Pointer handlers only set flags, and Update applies the pressed scale when
 * the flags are dirty; Update also redraws the expiration countdown. A tap asks InventoryManager
 * to buy the pack. Purchase events refresh this button or its affordability, and gold packs bought
 * here from a ShopPanel play a gold burst animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IdleEngine.Helpers;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using IdleEngine.Modules;

public class PackageButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    #region Member Variables
    [SerializeField] private Text nameLabel;
    [SerializeField] private Text priceLabel;
    [SerializeField] private Image priceCurrencyIcon;
    [SerializeField] private Text yieldLabel;
    [SerializeField] private Image yieldCurrencyIcon;
    [SerializeField] private Text timerLabel;
    [SerializeField] private Image sashImage;
    [SerializeField] private Text sashText;
    [SerializeField] private Sprite soldOutSprite;
    [SerializeField] private Sprite bestValueSprite;
    [SerializeField] private Sprite mostPopularSprite;
    [SerializeField] private Image image;
    [SerializeField] private Button buyButton;

    /// <summary>
    /// Sash types compared in SetSash; any other value, including null, hides the sash.
    /// </summary>
    public const string BEST_VALUE = "best_value";
    public const string MOST_POPULAR = "most_popular";
    public const string SOLD_OUT = "sold_out";
    public const string RECOMMENDED = "recommended";
    public const string JUST_ENOUGH = "just_enough";

    private const string BEST_VALUE_TERM = "Panels/Shop/Sash/BestValue";
    private const string MOST_POPULAR_TERM = "Panels/Shop/Sash/MostPopular";
    private const string SOLD_OUT_TERM = "Panels/Shop/Sash/SoldOut";
    private const string RECOMMENDED_TERM = "Panels/Shop/Sash/Recommended";
    private const string JUST_ENOUGH_TERM = "Panels/Shop/Sash/JustEnough";

    /// <summary>
    /// The last remaining time written to timerLabel, compared in Update to decide whether to
    /// redraw.
    /// </summary>
    private TimeSpan currentDisplayedTime = TimeSpan.MinValue;

    private Package pack;

    private bool isPressed;
    private bool isOver;
    /// <summary>
    /// Set by the pointer handlers and cleared in Update, so the scale is recomputed only after a
    /// pointer change.
    /// </summary>
    private bool isDirty;
    /// <summary>
    /// Cached from the inventory in UpdatePack; it blocks pressing, buying and the pressed scale.
    /// </summary>
    private bool soldOut;

    /// <summary>
    /// True only while a purchase started by this button is pending, so the gold animation plays
    /// only for purchases started here.
    /// </summary>
    private bool purchaseInProgress;
    #endregion

    #region Monobehavior Functions
    private void Start()
    {
        InventoryManager.instance.OnPackagePurchased += OnPackagePurchased;
        InventoryManager.instance.OnPackagePurchaseFailed += OnPackagePurchaseFailed;
        GetComponent<Button>().onClick.AddListener(PurchasePackage);

        // When IAP initialization completes, IAP packs are redrawn so the price label can show the
        // store price.
        IAPManager.instance.OnIAPInitialized += () =>
        {
            if (pack != null && pack.IsIAP())
            {
                UpdatePack();
            }
        };
    }

    private void OnEnable()
    {
        // Rechecks whether the pack can be bought each time the button becomes visible.
        UpdateAffordability();
    }

    private void OnDestroy()
    {
        InventoryManager.instance.OnPackagePurchased -= OnPackagePurchased;
        InventoryManager.instance.OnPackagePurchaseFailed -= OnPackagePurchaseFailed;
    }

    public void OnPointerDown(PointerEventData data)
    {
        isPressed = true;
        isDirty = true;
    }

    public void OnPointerUp(PointerEventData data)
    {
        isPressed = false;
        isDirty = true;
    }

    public void OnPointerEnter(PointerEventData data)
    {
        isOver = true;
        // Enter and exit only matter while pressed, because the scale depends on both pressed and
        // over.
        if (isPressed)
        {
            isDirty = true;
        }
    }

    public void OnPointerExit(PointerEventData data)
    {
        isOver = false;
        if (isPressed)
        {
            isDirty = true;
        }
    }

    private void Update()
    {
        if (isDirty)
        {

            isDirty = false;
            // Shrinks to 95% only while pressed over a pack that is not sold out; dragging off
            // restores full size before release.
            if (isPressed && isOver && !soldOut)
            {
                transform.localScale = new Vector3(0.95f, 0.95f, 1);
            }
            else
            {
                transform.localScale = Vector3.one;
            }
        }

        // Only the seconds component is compared, so the label is redrawn about once per second.
        if (pack != null && pack.HasExpiration())
        {
            TimeSpan remaining = pack.Expiration().Subtract(BackendManager.instance.GetTime(true, true));
            
            if (currentDisplayedTime.Seconds != remaining.Seconds)
            {
                // The cast truncates, so 59.9 seconds shows as 59.
                timerLabel.text = StringFormatter.TimeStringForSeconds((int) remaining.TotalSeconds);
                currentDisplayedTime = remaining;
            }
        }
    }
    #endregion

    #region Member Methods
    private void UpdateAffordability()
    {
        if (pack != null)
        {
            // Buyable when the pack is not sold out and is either an IAP pack, a real-money pack,
            // or affordable with CostCurrency. For example, a cost of 50 gold with 49 held gives
            // false.
            buyButton.interactable = (!soldOut) && (pack.IsIAP() || pack.Revenue > 0 ||
              InventoryManager.instance.InventoryOfItem(pack.CostCurrency, true) >= pack.CostAmount);
        }
    }

    public void SetPack(Package pack)
    {
        this.pack = pack;
        UpdatePack();
    }

    private void UpdatePack()
    {
        // Requires pack to be set; it is called from SetPack, after IAP initialization and after
        // this pack's purchase.
        nameLabel.GetComponent<I2.Loc.Localize>().SetTerm(pack.GetNameTerm());

        if (pack.IsIAP())
        {
            priceLabel.text = IAPManager.instance.PriceForPackage(pack);
            priceCurrencyIcon.gameObject.SetActive(false);
        }
        else if (pack.Revenue > 0)
        {
            // Revenue is read as cents, so 499 becomes 4.99 in the current culture's currency
            // format.
            priceLabel.text = String.Format("{0:C}", (pack.Revenue / 100.0f));
            priceCurrencyIcon.gameObject.SetActive(false);
        }
        else
        {
            priceCurrencyIcon.gameObject.SetActive(true);
            priceLabel.text = InventoryManager.instance.FormatValueString(pack.CostAmount);

            // Currencies other than gold and coin keep whatever sprite the icon already had.
            if (pack.CostCurrency.Equals("gold"))
            {
                priceCurrencyIcon.sprite = SpriteManager.instance.goldSprite;
            }
            else if (pack.CostCurrency.Equals("coin"))
            {
                priceCurrencyIcon.sprite = SpriteManager.instance.cashSprite;

            }
        }

        // Only packs with exactly one yield item fill the yield label; other packs leave it
        // unchanged.
        if (pack.Yield.Count == 1)
        {
            var item = new List<String>(pack.Yield.Keys);
            string itemId = item[0];
            if (itemId.Equals("gold"))
            {
                yieldCurrencyIcon.sprite = SpriteManager.instance.goldSprite;
            }
            else if (itemId.Equals("coin"))
            {
                yieldCurrencyIcon.sprite = SpriteManager.instance.cashSprite;
            }

            yieldLabel.text = InventoryManager.instance.FormatValueString(pack.Yield[itemId]);
        }

        (nameLabel.transform as RectTransform).sizeDelta = new Vector2(0, (timerLabel.gameObject.activeInHierarchy ? 30 : 60));

        // Must run before UpdateAffordability and SetSash, because both read soldOut.
        soldOut = InventoryManager.instance.IsPackageSoldOut(pack);
        UpdateAffordability();
        // Sold out overrides the sash configured on the pack.
        SetSash(soldOut ? SOLD_OUT : pack.SashText);

        image.sprite = SpriteManager.instance.GetSprite(pack.IconName);
    }

    public void SetSash(string sashType)
    {
        if (sashType == BEST_VALUE)
        {
            sashImage.gameObject.SetActive(true);
            sashImage.sprite = bestValueSprite;
            sashText.GetComponent<I2.Loc.Localize>().SetTerm(BEST_VALUE_TERM);
        }
        else if (sashType == MOST_POPULAR)
        {
            sashImage.gameObject.SetActive(true);
            sashImage.sprite = mostPopularSprite;
            sashText.GetComponent<I2.Loc.Localize>().SetTerm(MOST_POPULAR_TERM);
        }
        else if (sashType == RECOMMENDED)
        {
            sashImage.gameObject.SetActive(true);
            // Recommended reuses the best value sprite, and just enough reuses the most popular
            // sprite, with their own terms.
            sashImage.sprite = bestValueSprite;
            sashText.GetComponent<I2.Loc.Localize>().SetTerm(RECOMMENDED_TERM);
        }
        else if (sashType == JUST_ENOUGH)
        {
            sashImage.gameObject.SetActive(true);
            sashImage.sprite = mostPopularSprite;
            sashText.GetComponent<I2.Loc.Localize>().SetTerm(JUST_ENOUGH_TERM);
        }
        else if (sashType == SOLD_OUT)
        {
            sashImage.gameObject.SetActive(true);
            sashImage.sprite = soldOutSprite;
            sashText.GetComponent<I2.Loc.Localize>().SetTerm(SOLD_OUT_TERM);
        }
        else
        {
            sashImage.gameObject.SetActive(false);
        }
    }

    public void PurchasePackage()
    {
        if (!soldOut)
        {
            AudioManager.instance.PlaySound(AudioManager.instance.menuTap);

            // can always purchase non-iap packs because they only involve in game purchase
            // no need to check if network reachable as well if it is IAP because game manager will handle that
            if (!pack.IsIAP() || GameManager.instance.CanMakeIAPPurchase())
            {
                // Set before the call, so a purchased event raised during the call already sees
                // it.
                purchaseInProgress = true;
                InventoryManager.instance.PurchasePackage(pack);
            }
        }
    }

    public void OnPackagePurchased(Package package, int count)
    {
        if (pack == package)
        {
            // The gold animation plays only for gold category packs, when this button sits under a
            // ShopPanel and started the purchase itself.
            if (pack.Category.Equals("gold") && GetComponentInParent<ShopPanel>() != null && purchaseInProgress)
            {
                StartCoroutine(PresentGold());
            }
            // Redraws the purchased pack, which may now be sold out with a new sash.
            UpdatePack();
            purchaseInProgress = false;
        }
        else
        {
            // A purchase of another pack may change currency balances, so only the buy button
            // state is rechecked.
            UpdateAffordability();
        }
    }

    public void OnPackagePurchaseFailed(Package package, bool userCancelled, string reason)
    {
        // Any failure, including a user cancel, clears the flag so a later success from elsewhere
        // starts no animation here.
        purchaseInProgress = false;
    }

    public IEnumerator PresentGold()
    {
        double gold = pack.Yield["gold"];
        // Pending gold is lowered by the yield here and raised by the same amount in the animation
        // callback, so the two calls cancel out once the animation finishes.
        InventoryManager.instance.RedeemPendingCurrency("gold", -gold, false, 8);

        yield return new WaitForSeconds(0.1f);

        float strength = 2f;
        // Revenue thresholds in cents choose the burst strength. For example, 1999 gives 5, and
        // the callback then passes RoundToInt(8 * 5) = 40. Below 999 the strength stays 2.
        if (pack.Revenue >= 9999)
        {
            strength = 10f;
        }
        else if (pack.Revenue >= 4999)
        {
            strength = 7f;
        }
        else if (pack.Revenue >= 1999)
        {
            strength = 5f;
        }
        else if (pack.Revenue >= 999)
        {
            strength = 3f;
        }

        // Needs a HardCurrencyContainer somewhere under the parent ShopPanel; the burst flies to
        // its currency icon.
        HardCurrencyContainer goldCounter = GetComponentInParent<ShopPanel>().GetComponentInChildren<HardCurrencyContainer>();
        FloatingCurrencyConfig goldConfig = new FloatingCurrencyConfig();
        goldConfig.type = FloatingCurrency.FloatingCurrencyType.Gold;
        goldConfig.startPosition = transform.position;
        goldConfig.destination = goldCounter.CurrencyIcon.transform.position;
        goldConfig.relativeStrength = strength;
        goldConfig.callback = () =>
        {
            InventoryManager.instance.RedeemPendingCurrency("gold", gold, true, Mathf.RoundToInt(8 * strength));
        };
        goldConfig.desiredZ = -0.1f;
        goldConfig.burstRadius = 1.5f;
        GameController.instance.PresentCurrencyAnimation(goldConfig);
    }
    #endregion
}
