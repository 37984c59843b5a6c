/*
 * Shows a row of stars for a count and can animate a newly earned one. In SpriteBased mode each
 * child Image switches between the full and empty sprites; in CopyBased mode only the first N
 * images under fullStarsContainer are active. Awake collects the images once, so SetStarCount and
 * AnimateStar depend on it having run.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class StarContainer : MonoBehaviour
{
    public enum StarContainerMode
    {
        SpriteBased,
        CopyBased
    }

    [SerializeField]
    private Sprite starSpriteFull;
    [SerializeField]
    private Sprite starSpriteEmpty;

    private Image[] StarImages;

    [SerializeField]
    private GameObject fullStarsContainer;

    [SerializeField]
    private Sprite starRaysSprite;

    public StarContainerMode mode;

    // Use this for initialization
    void Awake()
    {
        if (mode == StarContainerMode.SpriteBased)
        {
            // GetComponentsInChildren also returns an Image on this object itself, and skips
            // children that are inactive at Awake.
            StarImages = GetComponentsInChildren<Image>();
        }
        else if (mode == StarContainerMode.CopyBased)
        {
            StarImages = fullStarsContainer.GetComponentsInChildren<Image>();
        }
    }

    void Start()
    {
	}

    void OnDestroy()
    {
    }

    public void SetStarCount(int stars)
    {
        if (mode == StarContainerMode.SpriteBased)
        {
            for (int i = 0; i < StarImages.Length; i++)
            {
                if (i < stars)
                {
                    StarImages[i].sprite = starSpriteFull;
                }
                else
                {
                    StarImages[i].sprite = starSpriteEmpty;
                }
            }
        }
        else if (mode == StarContainerMode.CopyBased)
        {
            for (int i = 0; i < StarImages.Length; i++)
            {
                // Images with index below the count are active; for example, 2 of 3 shows the
                // first two.
                StarImages[i].gameObject.SetActive(i < stars);
            }
        }
    }

    /// <summary>
    /// Coroutine. It sets the count, then shrinks star N (1-based) from 5x to 1x over 0.2 s of
    /// elapsed time, and spawns FXStarPop behind it for 0.4 s. starToHighlight must be 1 to the
    /// number of images; 0 indexes -1 and throws.
    /// </summary>
    public IEnumerator AnimateStar(int starToHighlight)
    {
        SetStarCount(starToHighlight);

        Image newStar = StarImages[starToHighlight - 1];

        Vector3 bigScale = Vector3.one * 5;

        newStar.transform.localScale = bigScale;

        float elapsed = 0f;
        float duration = 0.2f;
        float t = 0f;

        while (t < 1f)
        {
            yield return null;
            elapsed += Time.deltaTime;
            t = elapsed / duration;

            // Vector3.Lerp clamps t, so an overshoot past 1 on the last frame still ends at
            // exactly 1x.
            newStar.transform.localScale = Vector3.Lerp(bigScale, Vector3.one, t);
        }

        GameObject starFX = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/FX/FXStarPop"));

        starFX.transform.SetParent(newStar.transform.parent);
        // One sibling index before the star, so the effect draws behind it.
        starFX.transform.SetSiblingIndex(newStar.transform.GetSiblingIndex() - 1);
        starFX.transform.localPosition = newStar.transform.localPosition;
        starFX.transform.localScale = Vector3.one * 3;

        yield return new WaitForSeconds(0.4f);

        GameObject.Destroy(starFX);
    }
}
