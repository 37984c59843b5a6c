/*
 * Shows a purchasable package. SetPack gathers featured loot from each of the pack's loot drops,
 * merges duplicates, moves featured characters to the front, and fills the card preview, pack
 * image, name, buys-left count and bundle preview. Purchases reported by InventoryManager either
 * rebuild the dialog for the same pack or close it once sold out. ClickReceiver is disabled while
 * the dialog is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

using IdleEngine.Models;
using IdleEngine.Modules;
using I2.Loc;
using System.Collections.Generic;

public class PurchasePackDialog : MonoBehaviour
{
    [SerializeField] Text packNameLabel;
    [SerializeField] PurchasePackPossibleCardsPanel possibleCardsPanel;
    [SerializeField] PurchasePackOptionsPanel purchaseOptionsPanel;
    [SerializeField] Image packImage;
    [SerializeField] ShopPanel shopPanel;
    [SerializeField] CardPackNameContainer packNameContainer;
    [SerializeField] Text buysLeftLabel;
    [SerializeField] BundlePreviewContainer bundlePreviewContainer;

    /// <summary>
    /// The package on show. OnPackagePurchased ignores its own package argument and re-checks this
    /// one.
    /// </summary>
    Package pack;

    void Start()
    {
        InventoryManager.instance.OnPackagePurchased += OnPackagePurchased;

        GuideManager.instance.SetComponentForKey("PurchasePackOptionsPanel", purchaseOptionsPanel, true);
    }

    void OnEnable()
    {
        ClickReceiver.instance.disable = true;
    }

    void OnDisable()
    {
        ClickReceiver.instance.disable = false;
    }

    void OnDestroy()
    {
        InventoryManager.instance.OnPackagePurchased -= OnPackagePurchased;
    }

    public void OnPackagePurchased(Package package, int count)
    {
        var soldOut = InventoryManager.instance.IsPackageSoldOut(pack);
        if (soldOut)
        {
            gameObject.SetActive(false);
        }
        else
        {
            SetPack(pack);
        }
    }

    public void SetPack(Package pack)
    {
        this.pack = pack;

        packNameLabel.GetComponent<Localize>().SetTerm(pack.GetNameTerm());
        purchaseOptionsPanel.SetPack(pack);

        // Each loot-drop key has its "loot_drop-" prefix removed to get the table id.
        // LootTableManager is then asked for that many featured items.
        List<string> lootDrops = pack.GetAllLootDrops();
        List<Loot> featuredLoot = new List<Loot>();
        for (int i = 0; i < lootDrops.Count; i++)
        {
            int amount = pack.GetLootDropAmount(lootDrops[i]);

            string lootTableId = lootDrops[i].Substring("loot_drop-".Length);
            List<Loot> loot = LootTableManager.instance.FeaturedLoot(lootTableId, amount);

            featuredLoot.AddRange(loot);
        }

        List<Loot> simpleLoot = RemoveDuplicatesFromPackAndSimplifyCards(featuredLoot);
        featuredLoot = simpleLoot;
        if (pack.FeaturedCharacterIds.Count > 0)
        {
            featuredLoot = PropagateFeaturedChardToFrontOfList(pack.FeaturedCharacterIds, featuredLoot);
        }

        List<CardPanel> cards = possibleCardsPanel.SetPossibleCards(featuredLoot);

        // The image comes from the first loot drop: the pack's YieldImages override if one exists,
        // otherwise the table's sprite name. It is loaded from the asset path first, with
        // SpriteManager as the fallback.
        string tableID = pack.GetAllLootDrops()[0].Substring("loot_drop-".Length);

        string imageName = GetImageOverride(tableID);
        if (string.IsNullOrEmpty(imageName))
            imageName = LootTableManager.instance.GetSpriteName(tableID); //This gets the first loot table foo value

        packImage.sprite = BackendManager.instance.LoadAsset<Sprite>("Sprites/CardPacks/" + imageName, false);
        if (packImage.sprite == null)
            packImage.sprite = SpriteManager.instance.GetSprite(imageName);

        packNameContainer.SetPack(imageName.Replace("card_pack-", string.Empty));

        // Buys left is BuyLimit minus the amount purchased, so a limit of 5 with 2 bought shows
        // "3". A limit of 0 or below hides the label.
        if(pack.BuyLimit > 0)
        {
            buysLeftLabel.gameObject.SetActive(true);
            buysLeftLabel.GetComponent<LocalizationParamsManager>().SetParameterValue("AMOUNT", (pack.BuyLimit - pack.GetAmountPurchased()).ToString());
        }
        else
        {
            buysLeftLabel.gameObject.SetActive(false);
        }

        if (pack.Subcategory == "event_bundle")
        {
            bundlePreviewContainer.gameObject.SetActive(true);
            bundlePreviewContainer.SetPack(pack);
        }
        else
        {
            bundlePreviewContainer.gameObject.SetActive(false);
        }

        for (int i = 0; i < cards.Count; i++)
        {
            var card = cards[i];
            // The exact type is compared, so only panels whose type is exactly TeammatePanel get
            // the event id, not subclasses.
            if (card.GetType() == typeof(TeammatePanel))
            {
                ((TeammatePanel)card).cardPackagePreviewAssociatedEventId = pack.AssociatedEventId;
            }
        }
    }

    //Take the featured character ids we want to appear at the front of the list given the loot table
    //and move them there
    List<Loot> PropagateFeaturedChardToFrontOfList(List<string> featuredIds, List<Loot> featuredLoot)
    {
        // The first occurrence of each featured id goes to the front in loot order; repeats and
        // everything else follow. The list is capped at 15. If more than 2 featured items were
        // found, the item at position 0 is then moved to the end. For example, A, B, C plus 14
        // others: the cap keeps A, B, C and 12 others, and the result is B, C, the 12 others, then
        // A.
        HashSet<string> featuredIdSet = new HashSet<string>(featuredIds);
        HashSet<string> names = new HashSet<string>();
        List<Loot> newLoot = new List<Loot>();
        List<Loot> extraLoot = new List<Loot>();
        for (int i = 0; i < featuredLoot.Count; i++)
        {
            Loot l = featuredLoot[i];
            if (featuredIdSet.Contains(l.name) && !names.Contains(l.name))
            {
                names.Add(l.name);
                newLoot.Add(l);
            }
            else
            {
                extraLoot.Add(l);
            }
        }

        bool movedFirstFeaturedToEnd = false;
        if (newLoot.Count > 2)
        {
            movedFirstFeaturedToEnd = true;
        }
        newLoot.AddRange(extraLoot);

        if (newLoot.Count > 15)
        {
            newLoot.RemoveRange(15, newLoot.Count - 15);
        }

        if (movedFirstFeaturedToEnd)
        {
            Loot f = newLoot.Get(0);
            newLoot.RemoveAt(0);
            newLoot.Add(f);
        }

        return newLoot;
    }

    List<Loot> RemoveDuplicatesFromPackAndSimplifyCards(List<Loot> featuredLoot)
    {
        // Shards count as Wrestler, and currencies and perks are renamed to their type name, so
        // each kind merges into one entry. Entries are keyed by name, a later entry replaces an
        // earlier one, and the larger quantity is kept. For example, SoftCurrency entries of 100
        // and 50 become one entry of 100.
        Dictionary<string, Loot> uniqueItems = new Dictionary<string, Loot>();
        for (int i = 0; i < featuredLoot.Count; i++)
        {
            //change loot to the visual/base state - this makes sure multiple skins don't exist off a single card
            Loot l = featuredLoot[i];
            Loot simple = new Loot(l.type, l.name, l.quantity, l.accumulatedWeight, l.unadulteratedWeight);
            if (simple.type == LootType.Shard)
            {
                simple.type = LootType.Wrestler;
            }

            if (simple.type == LootType.HardCurrency || simple.type == LootType.SoftCurrency || simple.type == LootType.Perk)
            {
                simple.name = simple.type.ToString();
            }
            int qty = 0;
            Loot temp;
            if (uniqueItems.TryGetValue(simple.name, out temp))
            {
                qty = temp.quantity;
            }
            simple.quantity = Mathf.Max(simple.quantity, qty);
            uniqueItems[simple.name] = simple;
        }

        return new List<Loot>(uniqueItems.Values);
    }

    private string GetImageOverride(string tableID)
    {
        // Returns null when YieldImages has no entry for the table's loot-drop key, so SetPack
        // falls back to the table's sprite name.
        string overrideKey = null;
        pack.YieldImages.TryGetValue("loot_drop-" + tableID, out overrideKey);
        return overrideKey;
    }
}
