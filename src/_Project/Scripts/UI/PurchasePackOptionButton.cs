using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using IdleEngine.Modules;

[RequireComponent(typeof(Button))]
public class PurchasePackOptionButton : MonoBehaviour
{
    [SerializeField] int count = 1;
    [SerializeField] Text priceLabel;
    [SerializeField] Image priceCurrencyIcon;

    Package pack;

    void Awake()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    public void SetPack(Package pack)
    {
        this.pack = pack;

        bool fitsBuyLimit = pack.BuyLimit <= 0 || pack.BuyLimit - pack.GetAmountPurchased() >= count;
        gameObject.SetActive((!pack.IsIAP() || count == 1) && fitsBuyLimit);
        GetComponent<Button>().interactable = !InventoryManager.instance.IsPackageSoldOut(pack);

        if (priceLabel == null)
        {
            return;
        }

        bool showCurrencyIcon = false;
        if (InventoryManager.instance.InventoryOfItem(InventoryManager.GRANTED_PACK_PREFIX + pack.Identifier, true) >= count)
        {
            priceLabel.text = LocalizationManager.GetTermTranslation("Guide/HireAgain/FreePackButton");
        }
        else if (pack.IsIAP())
        {
            priceLabel.text = IAPManager.instance.PriceForPackage(pack);
        }
        else
        {
            priceLabel.text = InventoryManager.instance.FormatValueString(pack.CostAmount * count);
            showCurrencyIcon = true;
        }

        if (priceCurrencyIcon != null)
        {
            priceCurrencyIcon.gameObject.SetActive(showCurrencyIcon);
            if (pack.CostCurrency == "gold")
            {
                priceCurrencyIcon.sprite = SpriteManager.instance.goldSprite;
            }
            else if (pack.CostCurrency == "coin")
            {
                priceCurrencyIcon.sprite = SpriteManager.instance.cashSprite;
            }
        }
    }

    void OnClick()
    {
        if (pack == null || InventoryManager.instance.IsPackageSoldOut(pack))
        {
            return;
        }

        AudioManager.instance.PlaySound(AudioManager.instance.menuTap);
        if (!pack.IsIAP() || GameManager.instance.CanMakeIAPPurchase())
        {
            InventoryManager.instance.PurchasePackage(pack, count);
        }
    }
}
