/*
 * Shows one stat's localized name and value. When the next value differs from the current one, it
 * also shows the gain in green with an animated sheen scrolling over the row. The sheen is a
 * looping coroutine: if it is requested while the object is inactive, a flag defers it to the next
 * OnEnable. OnDisable only forgets the handle, since Unity already stops coroutines when the
 * object is deactivated.
 */
using System.Collections;
using System.Collections.Generic;
using IdleEngine;
using IdleEngine.Helpers;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class SuperstarDetailStat : MonoBehaviour
{
    [SerializeField] Text statLabel;
    [SerializeField] Text currentLabel;
    [SerializeField] RawImage sheen;
    Coroutine sheenCoRot;
    bool sheenOnEnable;

    public void SetStat(string statId, double current, double next)
    {
        statLabel.GetComponent<Localize>().SetTerm("Dialogs/SuperstarDetail/Stat/" + statId);
        if (current != next)
        {
            currentLabel.text = string.Format("{0} <color=#00FF00>+{1}</color>", StringFormatter.FormatValueString(current), StringFormatter.FormatValueString(next - current));
            sheen.gameObject.SetActive(true);
            // The sheen object is activated before SetSheen, because the coroutine animates its UV
            // rect.
            SetSheen(true);
        }
        else
        {
            currentLabel.text = StringFormatter.FormatValueString(current);
            SetSheen(false);
            sheen.gameObject.SetActive(false);
        }
    }

    public void SetData(string statId, string data)
    {
        statLabel.GetComponent<Localize>().SetTerm("Dialogs/SuperstarDetail/Stat/" + statId);
        currentLabel.text = data;

        // SetData shows plain text with no comparison, so any running sheen is stopped and hidden.
        if (sheenCoRot != null)
        {
            StopCoroutine(sheenCoRot);
            sheenCoRot = null;
        }
        sheen.gameObject.SetActive(false);
    }

    void OnEnable()
    {
        if (sheenOnEnable)
        {
            sheenOnEnable = false;
            SetSheen(true);
        }
    }

    void OnDisable()
    {
        sheenCoRot = null;
    }

    void SetSheen(bool enable)
    {
        if (enable)
        {
            if (gameObject.activeInHierarchy)
            {
                // The null check keeps repeated SetStat calls from starting a second loop.
                if (sheenCoRot == null)
                    sheenCoRot = StartCoroutine(Sheen(1, 1));
            }
            else
            {
                sheenOnEnable = true;
                sheenCoRot = null;
            }
        }
        else if (sheenCoRot != null)
        {
            StopCoroutine(sheenCoRot);
            sheenCoRot = null;
        }
    }

    IEnumerator Sheen(float sheenTime = 1, float delay = 1)
    {
        sheen.uvRect = new Rect(1, sheen.uvRect.position.y, sheen.uvRect.size.x, sheen.uvRect.size.y);
        float elapsed = 0.0f;
        // The horizontal UV offset starts at 1 and falls by 5.15 per sheenTime, and elapsed wraps
        // at sheenTime + delay. With the defaults of 1 and 1, one loop takes 2 seconds and moves
        // the offset from 1 to 1 - 10.3 = -9.3.
        float uvPerSec = -5.15f / sheenTime;
        float totalDist = uvPerSec * (sheenTime + delay);


        while (true)
        {
            var progress = elapsed / (sheenTime + delay);
            sheen.uvRect = new Rect(1 + (progress * totalDist), sheen.uvRect.position.y, sheen.uvRect.size.x, sheen.uvRect.size.y);
            yield return null;
            elapsed = (elapsed + Time.deltaTime) % (sheenTime + delay);
        }
    }
}
