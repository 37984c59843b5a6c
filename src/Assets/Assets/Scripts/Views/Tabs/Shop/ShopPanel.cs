using UnityEngine;
using UnityEngine.UI;

public class ShopPanel : TimedDealPanel {
    [SerializeField] private ScrollRect scrollRect;

    private int lastTime;

    void Start() {
        GuideManager.instance.SetComponentForKey("FreeCardShopPanel", this, true);
    }

    void OnEnable() {
        RefreshTimedPackages();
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
