/*
 * Shows fragment progress as "current/required" text plus a fill image, swaps a shard or locked
 * icon, and plays a sheen on request. The fill is capped at full, so 7/5 fills completely while
 * the text still reads 7/5.
 */
using System.Collections;
using IdleEngine.Helpers;
using UnityEngine;
using UnityEngine.UI;

public class FragmentBar : MonoBehaviour
{
    [SerializeField]
    private Text fillText;
    [SerializeField]
    private Image fillImage;
    [SerializeField]
    public Image icon;
    [SerializeField]
    private Sprite shardSprite;
    [SerializeField]
    private Sprite lockedSprite;

    private int numerator;
    private int denominator;

    private ImageSheen sheen;

    // Use this for initialization
    void Start ()
    {
        // The sheen is created here, so AnimateSheen depends on Start having run first.
        sheen = fillImage.gameObject.AddComponent<ImageSheen>();
        sheen.autoSheen = false;
        sheen.zRotation = -90;
        sheen.speed = 420;
    }

    public void SetValue(int num, int denom)
    {
        numerator = num;
        denominator = denom;
        UpdateInfo();
    }
    public void ChangeValue(int delta)
    {
        numerator += delta;
        // Adds delta to the current count and keeps the stored denominator.
        UpdateInfo(true);
    }

    public void SetUnlocked(bool unlocked)
    {
        icon.sprite = unlocked ? shardSprite : lockedSprite;
    }
    
    private void UpdateInfo(bool animated = false)
    {
        if (fillText != null)
            fillText.text = string.Format("{0}/{1}", StringFormatter.FormatValueString(numerator), StringFormatter.FormatValueString(denominator));
        if (fillImage != null)
            fillImage.fillAmount = Mathf.Min(numerator / (float)denominator, 1);
    }

    public IEnumerator AnimateSheen()
    {
        sheen.PerformSheen();
        // A caller yielding on this coroutine resumes 0.4 seconds after the sheen starts.
        yield return new WaitForSeconds(0.4f);
    }
}
