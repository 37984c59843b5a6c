/*
 * Caches the child ScrollRect in Awake and scrolls it back to the top every time the object is
 * enabled.
 */
using UnityEngine;
using UnityEngine.UI;
 
public class PrestigeScroll : MonoBehaviour
{
	private ScrollRect _scrollView;
	
	void Awake()
	{
		_scrollView = GetComponentInChildren<ScrollRect>();
	}

	void OnEnable()
	{
		// start at the top
		_scrollView.verticalNormalizedPosition = 1;
	}
}
