/*
 * Extends ScrollRect so one drag can both scroll and report swipes. Each drag event measures the
 * offset from the press point and, once that offset passes a threshold, raises onHorizontalSwipe
 * or onVerticalSwipe with true for a rightward or upward offset. OnBeginDrag arms the check, and
 * OnEndDrag and StopDragging disarm it.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SwipeableScrollRect : ScrollRect
{
    private bool _isDragging;
    private bool _ignoreSwipe;
    [Tooltip("Set to 0 to disable")]
    public float horizontalSwipeThreshold = 150f;
    public float horizontalCancelThreshold = 150f;
    [Tooltip("Set to 0 to disable")]
    public float verticalSwipeThreshold = 150f;
    public float verticalCancelThreshold = 150f;


    //This should only be used when trying to stop the scroll view from continuing to move when a new page is being snapped to. 
    public void StopDragging()
    {
        // With the flag cleared, later OnDrag calls neither check for swipes nor scroll until
        // OnBeginDrag sets it again.
        _isDragging = false;
        StopMovement();
    }

    public event Action<bool> onHorizontalSwipe;
    public event Action<bool> onVerticalSwipe;

    /// <summary>
    /// Each new drag clears any swipe-ignore left over from the previous drag.
    /// </summary>
    public override void OnBeginDrag(PointerEventData data)
    {
        _isDragging = true;
        _ignoreSwipe = false;
        base.OnBeginDrag(data);
    }

    public override void OnEndDrag(PointerEventData data)
    {
        _isDragging = false;
        _ignoreSwipe = false;
        base.OnEndDrag(data);
    }

    public override void OnDrag(PointerEventData data)
    {
        if (_isDragging && !_ignoreSwipe) {
            var totalDelta = data.position - data.pressPosition;

            // Cross-axis guard for an axis the rect does not scroll but swipes on. Drifting too
            // far the other way ignores swipes for the rest of the drag: with horizontal off, a
            // delta of (40, 160) trips because 160 > 150.
            if ((!horizontal && horizontalSwipeThreshold > 0 && Mathf.Abs(totalDelta.y) > horizontalCancelThreshold) ||
                (!vertical && verticalSwipeThreshold > 0 && Mathf.Abs(totalDelta.x) > verticalCancelThreshold)) {
                _ignoreSwipe = true;
            } else {
                // Nothing latches after firing, so each drag event past the threshold raises the
                // event again. A delta of (200, 20) gives onHorizontalSwipe(true).
                if (horizontalSwipeThreshold > 0 && onHorizontalSwipe != null && Mathf.Abs(totalDelta.x) > horizontalSwipeThreshold) {
                    onHorizontalSwipe(totalDelta.x > 0);
                }

                if (verticalSwipeThreshold > 0 && onVerticalSwipe != null && Mathf.Abs(totalDelta.y) > verticalSwipeThreshold) {
                    onVerticalSwipe(totalDelta.y > 0);
                }
            }
        }

        if (_isDragging) {
            base.OnDrag(data);
        }
    }
}
