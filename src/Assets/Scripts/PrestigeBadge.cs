/*
 * Shows its canvas group while prestige is unlocked and the optional linked badge is hidden. It
 * checks at most once per whole second, and immediately when enabled.
 */
using UnityEngine;
using IdleEngine.Modules;

public class PrestigeBadge : MonoBehaviour {
    [SerializeField]
    private CanvasGroup canvas;

    [SerializeField]
    private Badge hideIfActive;

    private int lastCheck;

    private void OnEnable()
    {
        if (hideIfActive != null)
        {
            // The linked badge is refreshed first, so that its active state is current when
            // UpdateBadge reads it.
            hideIfActive.Refresh();
        }
        UpdateBadge(true);
    }

    // Update is called once per frame
    void Update()
    {
        UpdateBadge();
    }

    private void UpdateBadge(bool force = false)
    {
        if (!force && (int)Time.time <= lastCheck)
        {
            return;
        }
        lastCheck = (int)Time.time;

        if (hideIfActive == null || !hideIfActive.gameObject.activeSelf)
        {
            if (Singleton<PlayerManager>.instance.PrestigeUnlocked())
            {
                canvas.alpha = 1f;
                return;
            }
        }
        canvas.alpha = 0f;
    }
}
