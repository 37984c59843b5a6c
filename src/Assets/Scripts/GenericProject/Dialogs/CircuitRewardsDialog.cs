using IdleEngine.Modules;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lists every circuit's rewards, last circuit first, and scrolls to the player's current circuit,
/// or to an override, each time it reopens.
/// </summary>
public class CircuitRewardsDialog : MonoBehaviour
{
	[SerializeField] private GameObject ContentPanel;
	[SerializeField] private CircuitRewardListing RewardListingPrefab;
	[SerializeField] private ScrollRect ScrollRect;

	[SerializeField] private float ScrollOffset = -200f;
	[SerializeField] private float ScrollSpeedMult = 5f;
 	[SerializeField] private bool ScrollInstantSnap = false;

  [SerializeField] private CanvasGroup ScrollRectCanvasGroup;
  [SerializeField] private RectTransform m_ContentsRootRectTransform;

  /// <summary>
  /// Set elsewhere to make the next opening scroll to that circuit; it is consumed once and forces
  /// an instant snap.
  /// </summary>
  public static string NextCircuitToDisplayOverride = string.Empty;

	private List<CircuitRewardListing> m_CircuitRewardListings = new List<CircuitRewardListing>();
  private RectTransform autoScrollTo = null;

  private IEnumerator PlaceholderTweenRoutine;

  private bool forceNextScrollToInstantSnap = false;

  private CircuitsManager.CircuitConfig m_LastCompletedCircuit = null;

  private bool m_WasPreviouslyDisabled = false;

  /// <summary>
  /// -1 means idle. UpdateLists sets it to 5, and Update counts it down, so layout components are
  /// stripped on the sixth Update, then it returns to -1.
  /// </summary>
  private int DestroyLayoutsCount = -1;

   void Start()
  {
  	UpdateLists();
  }

  /// <summary>
  /// The first enable comes before Start, which builds the list itself, so only later re-enables
  /// rebuild and scroll here.
  /// </summary>
  void OnEnable()
  {
    if (m_WasPreviouslyDisabled)
    {
      UpdateLists();
      SetAutoScroll();
      m_WasPreviouslyDisabled = false;
      // The scroll is deferred because listing positions are not valid until layout has run.
      StartCoroutine("ProcessScrollAtEndOfFrame");
    }
  }

  void OnDisable()
  {
    m_WasPreviouslyDisabled = true;
  }

  void UpdateLists ()
  {
  	// Rebuilds only when the current circuit changed since the last build; otherwise the existing
  	// listings are reused.
  	if (m_LastCompletedCircuit == null
      || m_LastCompletedCircuit != CircuitsManager.instance.PlayersCurrentCircuit)
    {
      m_CircuitRewardListings.Clear();

      // Destroy the existing items in the list
      var children = ContentPanel.Children();
      for (int i = 0; i < children.Length; ++i)
      {
        // Destroy takes effect at the end of the frame, so the old children still exist during
        // this frame.
        Destroy(children[i]);
      }
      // Layout is re-enabled so the new listings get laid out; DestroyLayoutElements disables it
      // again later.
      SetContentPanelLayoutEnabled(true);

      // Populate out the current list of items
      var configs = CircuitsManager.instance.GetOrderedCircuitConfigs();
      // Iterates in reverse so the last circuit is at the top of the list.
      for (int i = configs.Count - 1; i >= 0; --i)
      {
        CircuitRewardListing circuitRewardListing = Instantiate(RewardListingPrefab);
        circuitRewardListing.SetUp(configs[i]);
        circuitRewardListing.gameObject.transform.SetParent(ContentPanel.transform, worldPositionStays:false);
        circuitRewardListing.gameObject.SetActive(true);
        m_CircuitRewardListings.Add(circuitRewardListing);
      }

      m_LastCompletedCircuit = CircuitsManager.instance.PlayersCurrentCircuit;

      LayoutRebuilder.MarkLayoutForRebuild(GetComponent<RectTransform>());

      DestroyLayoutsCount = DESTROY_LAYOUTS_COUNT;
    }
  }

  void SetAutoScroll()
  {
    CircuitsManager.CircuitConfig circuitConfig = CircuitsManager.instance.PlayersCurrentCircuit;
    if (!string.IsNullOrEmpty(NextCircuitToDisplayOverride))
    {
      circuitConfig = CircuitsManager.instance.GetCircuitForId(NextCircuitToDisplayOverride);
      NextCircuitToDisplayOverride = string.Empty;
      forceNextScrollToInstantSnap = true;
    }
    // There is no break, so the last matching listing wins; with no match, autoScrollTo keeps its
    // previous target.
    for (int i = 0; i < m_CircuitRewardListings.Count; ++i)
      {
        CircuitRewardListing circuitRewardListing = m_CircuitRewardListings[i];;
        if (circuitRewardListing.CircuitConfig == circuitConfig)
        {
          autoScrollTo = circuitRewardListing.transform as RectTransform;
        }
      }
      // Content stays invisible until ScrollComplete sets alpha back to 1.
      ScrollRectCanvasGroup.alpha = 0f;
  }

	public void ClosePressed()
	{
		AudioManager.instance.PlaySound(AudioManager.instance.menuTap, loop: false, randomizePitch: true);
		GetComponentInParent<GenericDialog>().SetDialogVisible(false);
	}

    //scrollerRect = UI component with ScrollRect component
    //targetRectTransform = RectTransform of object that the componenent should be scrolled to
    //contentsRootRectTransform = RectTransform object of Viewport child object in the ScrollRect hierarchy
    public void ScrollToMe(ScrollRect scrollerRect, RectTransform targetRectTransform, RectTransform contentsRootRectTransform, Action callback = null,
      bool instantSnap = false, float offset = 0, float scrollSpeedMult = 5f, float finishedApproximation = 3f)
    {
      // Cancel current scrolling
      ScrollRect.velocity = Vector2.zero;

      //To correct the content root rect's local position and destination object to the same parent
      Vector2 diff = scrollerRect.transform.InverseTransformPoint(contentsRootRectTransform.position) - scrollerRect.transform.InverseTransformPoint(targetRectTransform.position);

      //Lock movement on the opposite axis. Doesn't work if the anchor doesn't match up with the rect.
      if (!scrollerRect.horizontal)
      {
        diff.x = contentsRootRectTransform.anchoredPosition.x;
      }

      //max = maximum allowed offset (smallest it can go in either direction)
      float max = contentsRootRectTransform.rect.height;
      //min = minimum allowed offset
      float min = offset;
      //clamps the offset in between the min and max to keep it within bounds
      diff.y = Mathf.Clamp(diff.y, min, max);

      // Nothing to scroll, so the callback runs right away.
      if (diff.y == 0)
      {
        if (callback != null)
        {
          callback();
        }
        return;
      }

      if (instantSnap)
      {
        //Calculate new location for scroller content panel and instantly snap to the new offset
        Vector2 currPos = contentsRootRectTransform.anchoredPosition;
        Vector2 destination = currPos - diff;
        destination.y += offset;
        // Net effect: anchoredPosition becomes (diff.x, diff.y - offset); for example, diff.y 500
        // with offset -200 gives y 700.
        currPos -= destination;
        contentsRootRectTransform.anchoredPosition = currPos;
        //Clamp the whole thing based on the new position (for unusual cases)
        scrollerRect.verticalNormalizedPosition = Mathf.Clamp01(scrollerRect.verticalNormalizedPosition);
        scrollerRect.horizontalNormalizedPosition = Mathf.Clamp01(scrollerRect.horizontalNormalizedPosition);

        if (callback != null)
        {
          callback();
        }
        ScrollRectCanvasGroup.interactable = true;
        ScrollRectCanvasGroup.blocksRaycasts = true;
      }
      else
      { 
        // Input stays blocked while the tween runs; GoTo restores it when the tween finishes or
        // leaves bounds.
        ScrollRectCanvasGroup.interactable = false;
        ScrollRectCanvasGroup.blocksRaycasts = false;

        //To be safe, will check that there is no current tweens
        if (PlaceholderTweenRoutine != null)
        {
          // Stops a running tween so two never move the content at once.
          StopCoroutine(PlaceholderTweenRoutine);
        }

        PlaceholderTweenRoutine = GoTo(diff, ScrollRect, contentsRootRectTransform, offset, scrollSpeedMult, finishedApproximation);
        StartCoroutine(PlaceholderTweenRoutine);

        // In the animated case the callback runs as soon as the tween starts, not when it ends.
        if (callback != null)
        {
          callback();
        }
      }

     
    }

    //diff = vector distance between object and item to scroll to
    //offset = minimum offset in vertical direction
    //scrollSpeedMult = speed at which to offset
    //finishedApproximation = ~what to determine as "finished" before tweening ends 
    public IEnumerator GoTo(Vector2 position, ScrollRect scrollerRect, RectTransform contentsRootRectTransform, float offset = 0, float scrollSpeedMult = 5f, float finishedApproximation = 3f)
    {
      //position of scrollerRect's content Panel
      Vector2 currPos = contentsRootRectTransform.anchoredPosition;
      //position of target object relative to currPos
      Vector2 diff = currPos - position;
      // The target y is position.y - offset. Each frame closes diff * deltaTime * scrollSpeedMult
      // of the gap, about 8% at 60 fps with a multiplier of 5.
      diff.y += offset;

      //runs while not close enough to target
      while (Mathf.Abs(diff.y) > finishedApproximation)
      {
        //changes currPos to bring diff smaller
        currPos -= diff * Time.deltaTime * scrollSpeedMult;
        //sets the content panel to new position
        contentsRootRectTransform.anchoredPosition = currPos;
        //if the scroll bar is outside the range, it clamps the position back in
        //checks vertical position
        if (scrollerRect.verticalNormalizedPosition > 1f || scrollerRect.verticalNormalizedPosition < 0f)
        {
          scrollerRect.verticalNormalizedPosition = Mathf.Clamp01(scrollerRect.verticalNormalizedPosition);
          // Leaving the 0–1 range clamps the position back and ends the tween early.
          break;
        }

        //checks horizontal position for corner case
        if (scrollerRect.horizontalNormalizedPosition > 1f || scrollerRect.horizontalNormalizedPosition < 0f)
        {
          scrollerRect.horizontalNormalizedPosition = Mathf.Clamp01(scrollerRect.horizontalNormalizedPosition);
          break;
        }

        //recalculates target relative to rect
        currPos = contentsRootRectTransform.anchoredPosition;
        diff = currPos - position;
        diff.y += offset;

        //goes to next frame; continues loop
        yield return null;
      }

      ScrollRectCanvasGroup.interactable = true;
      ScrollRectCanvasGroup.blocksRaycasts = true;
    }

    void ScrollComplete()
    {
      ScrollRectCanvasGroup.alpha = 1f;
    }

    private static int DESTROY_LAYOUTS_COUNT = 5;

  //This is to fix dialog position when the canvas changes the size
  void OnRectTransformDimensionsChange()
  {
    // Skipped while inactive, without a target, before the target has height, or while the
    // contents are shorter than 200.
    if (!gameObject.activeInHierarchy || autoScrollTo == null || autoScrollTo.rect.height <= 0 || m_ContentsRootRectTransform.rect.height < 200f)
    {
      return;
    }
    LayoutRebuilder.MarkLayoutForRebuild(GetComponent<RectTransform>());
    StartCoroutine("ProcessScrollAtEndOfFrame");

  }

  IEnumerator ProcessScrollAtEndOfFrame()
  {
    //while object still not active, wait to try again
    while(!gameObject.activeInHierarchy)
    {
      yield return null;
    }
    // This extra wait is necessary to allow the reward sash positions to get updated
    yield return new WaitForEndOfFrame();
    yield return new WaitForEndOfFrame();
    // An override snap applies to one scroll only and is cleared here.
    bool instantSnap = this.ScrollInstantSnap;
    if (this.forceNextScrollToInstantSnap)
    {
      instantSnap = true;
    }
    this.forceNextScrollToInstantSnap = false;
    ScrollToMe(ScrollRect, autoScrollTo, m_ContentsRootRectTransform, ScrollComplete, instantSnap, ScrollOffset, ScrollSpeedMult, finishedApproximation: 9f);
  }

  void Update()
  {
    if (DestroyLayoutsCount >= 0)
    {
      if (DestroyLayoutsCount == 0)
      {
        DestroyLayoutElements();
      }
      --DestroyLayoutsCount;
    }
  }

  void SetContentPanelLayoutEnabled(bool enabled)
  {
    foreach (ContentSizeFitter fitter in ContentPanel.GetComponents<ContentSizeFitter>())
    {
      fitter.enabled = enabled;
    }
    foreach (LayoutGroup layoutGroup in ContentPanel.GetComponents<LayoutGroup>())
    {
      layoutGroup.enabled = enabled;
    }
  }

  /// <summary>
  /// Freezes the current layout. Layout components in the children are destroyed, while
  /// ContentPanel's own fitters and groups are only disabled. LayoutElements on ContentPanel are
  /// destroyed too, unlike the other types.
  /// </summary>
  void DestroyLayoutElements()
  {
    SetContentPanelLayoutEnabled(false);

    LayoutElement[] layoutElements = GetComponentsInChildren<LayoutElement>();
    for (int i = 0; i < layoutElements.Length; ++i)
    {
      if (layoutElements[i].gameObject == gameObject)
      {
        continue;
      }
      Destroy(layoutElements[i]);
    }

    ContentSizeFitter[] contentSizeFitters = GetComponentsInChildren<ContentSizeFitter>();
    for (int i = 0; i < contentSizeFitters.Length; ++i)
    {
      if (contentSizeFitters[i].gameObject == gameObject || contentSizeFitters[i].gameObject == ContentPanel)
      {
        continue;
      }
      Destroy(contentSizeFitters[i]);
    }

    VerticalLayoutGroup[] verticalLayoutGroups = GetComponentsInChildren<VerticalLayoutGroup>();
    for (int i = 0; i < verticalLayoutGroups.Length; ++i)
    {
      if (verticalLayoutGroups[i].gameObject == gameObject || verticalLayoutGroups[i].gameObject == ContentPanel)
      {
        continue;
      }
      Destroy(verticalLayoutGroups[i]);
    }

    HorizontalLayoutGroup[] horizontalLayoutGroups = GetComponentsInChildren<HorizontalLayoutGroup>();
    for (int i = 0; i < horizontalLayoutGroups.Length; ++i)
    {
      if (horizontalLayoutGroups[i].gameObject == gameObject || horizontalLayoutGroups[i].gameObject == ContentPanel)
      {
        continue;
      }
      Destroy(horizontalLayoutGroups[i]);
    }

    GridLayoutGroup[] gridLayoutGroups = GetComponentsInChildren<GridLayoutGroup>();
    for (int i = 0; i < gridLayoutGroups.Length; ++i)
    {
      if (gridLayoutGroups[i].gameObject == gameObject || gridLayoutGroups[i].gameObject == ContentPanel)
      {
        continue;
      }
      Destroy(gridLayoutGroups[i]);
    }
  }
}
