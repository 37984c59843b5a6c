/*
 * Scrolls the first ScrollRect under this object to the top each time it is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollsToTop : MonoBehaviour
{
    ScrollRect _scrollView;

    void Awake()
    {
        _scrollView = GetComponentInChildren<ScrollRect>();
    }

	void OnEnable()
    {
        _scrollView.verticalNormalizedPosition = 1f;
    }
}
