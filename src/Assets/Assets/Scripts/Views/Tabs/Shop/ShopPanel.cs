using UnityEngine;
using UnityEngine.UI;

public class ShopPanel : TimedDealPanel {
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private PackCategoryWidget cardPacks;
    [SerializeField] private PackCategoryWidget goldPackages;
    [SerializeField] private PackCategoryWidget perkPointPackages;

    private int lastTime;

    void Start() {
        GuideManager.instance.SetComponentForKey("FreeCardShopPanel", this, true);
    }

    void OnEnable() {
        RefreshPackages(CircuitsManager.instance.PlayersCurrentCircuit);
        CircuitsManager.instance.OnCircuitChanged += RefreshPackages;
        RefreshTimedPackages();
    }

    void OnDisable() {
        CircuitsManager.instance.OnCircuitChanged -= RefreshPackages;
    }

    void RefreshPackages(CircuitsManager.CircuitConfig circuit) {
        cardPacks.SetContent("Panels/Shop/Subcategories/card_pack", InventoryManager.instance.PackagesByCategory("card_pack", true).FindAll(pack => string.IsNullOrEmpty(pack.Subcategory)));
        goldPackages.SetContent("Panels/Shop/Subcategories/gold", InventoryManager.instance.PackagesByCategory("gold"));
        perkPointPackages.SetContent("Panels/Shop/Subcategories/perk_point", InventoryManager.instance.PackagesByCategory("perk_point"));
    }

    void Update() {
        int newTime = (int)Time.unscaledTime;
        if (newTime != lastTime) {
            lastTime = newTime;
            RefreshTimedPackages();
        }
    }

    public void ScrollTo(RectTransform target) {
        ScrollRect scroll = scrollRect != null ? scrollRect : GetComponentInChildren<ScrollRect>();
        if (scroll == null || scroll.content == null || target == null) {
            return;
        }

        float totalSize = scroll.content.rect.height;
        if (totalSize <= 0) {
            return;
        }

        float pos = -target.rect.height / 2.0f;
        for (Transform t = target; t != null && t != scroll.content; t = t.parent) {
            pos += t.localPosition.y;
        }
        scroll.verticalNormalizedPosition = Mathf.Clamp01(1 + pos / totalSize);
    }
}
