/*
 * Scrolls the attached scroll view back to the top each time it is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Models;
using IdleEngine.Modules;
using IdleEngine.Helpers;

[RequireComponent(typeof(ScrollRect))]
public class AttireScroll : MonoBehaviour
{
	private ScrollRect _scrollRect;

    void Awake()
    {
    	_scrollRect = GetComponent<ScrollRect>();
	}

	void OnEnable()
	{
		_scrollRect.verticalNormalizedPosition = 1f;
	}
}
