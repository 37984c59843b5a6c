/*
 * A ScrollRect that, once scrolling slows, eases the content so the child under the viewport's
 * center lines up with it. Each Update finds that child; when no ease is running it records the
 * start position and time, and MoveTowardsCenteringTarget then tweens across centeringTime with
 * the chosen ease. Dragging, disabling or having no child at the center cancels by pushing the
 * start time to float.MinValue. Updates are skipped while the parent CanvasGroup is not
 * interactable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CenteringScrollRect : ScrollRect, IBeginDragHandler, IEndDragHandler
{
	public float centeringTime = .5f;
	public GoEaseType easeType = GoEaseType.CircOut;
	[Tooltip("Velocity at which centering effect begins")]
	public float velocityCutoff = 50;
	
	public RectTransform centeringTarget { get; private set; }
	public bool isCentering { get {
		// Squared magnitudes are compared, so a cutoff of 50 means a speed under 50 with no square
		// root.
		return Time.time < _centerEndTime && !_isDragging && velocity.sqrMagnitude < velocityCutoff * velocityCutoff;
	} }
	
	private bool _isDragging;
	/// <summary>
	/// float.MinValue places the end time far in the past, so isCentering reads false.
	/// </summary>
	private float _centerStartTime = float.MinValue;
	private Vector2 _centerStartPosition;
	/// <summary>
	/// Shared by all instances so computing corners allocates nothing.
	/// </summary>
	private static Vector3[] _corners = new Vector3[4];
	private CanvasGroup _owningCanvasGroup;

	private float _centerEndTime { get { return _centerStartTime + centeringTime; } }

	protected override void Awake()
	{
		base.Awake();
		OnCanvasGroupChanged();
	}

	protected override void OnCanvasGroupChanged()
	{
		base.OnCanvasGroupChanged();
		_owningCanvasGroup = GetComponentInParent<CanvasGroup>();
	}

	public override void OnBeginDrag(PointerEventData data)
	{
		_isDragging = true;
		_centerStartTime = float.MinValue;
		base.OnBeginDrag(data);
	}

	public override void OnEndDrag(PointerEventData data)
	{
		_isDragging = false;
		base.OnEndDrag(data);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		_centerStartTime = float.MinValue;
	}

	private void Update()
	{
		if (_owningCanvasGroup != null && !_owningCanvasGroup.interactable) { return; }

		Vector2 target = FindCenteringTarget();
		if (isCentering) {
			velocity = Vector2.zero;
			MoveTowardsCenteringTarget(target);
		}
	}

	/// <summary>
	/// Jumps straight to the aligned position with no easing, and only when centering would
	/// currently run.
	/// </summary>
	public void SnapToCenteringTarget()
	{
		Vector2 target = FindCenteringTarget();
		if (isCentering) {
			velocity = Vector2.zero;
			Vector2 targetPosition = GetContentTarget(target);
			content.position = targetPosition;
		}
	}

	private Vector2 FindCenteringTarget()
	{
		Vector2 center = WorldRect(viewport).center;
		for (int i = 0; i < content.childCount; i++) {
			RectTransform child = (RectTransform)content.GetChild(i);
			Rect childRect = WorldRect(child);
			if (childRect.Contains(center)) {
				// During a fast scroll this restarts the window every frame, so the ease begins
				// from wherever the content is when velocity drops under the cutoff.
				if (isCentering == false) {
					centeringTarget = child;
					_centerStartPosition = content.position;
					_centerStartTime = Time.time;
				}
				return childRect.center;
			}
		}
		StopCentering();
		return Vector2.zero;
	}

	/// <summary>
	/// Taking the min and max of all four corners gives an axis-aligned box even for rotated or
	/// scaled transforms.
	/// </summary>
	private Rect WorldRect(RectTransform xfm)
	{
		xfm.GetWorldCorners(_corners);
		float xmin = float.MaxValue, ymin = float.MaxValue, xmax=float.MinValue, ymax=float.MinValue;
		for (int i = 0; i < _corners.Length; i++) {
			xmin = Mathf.Min(xmin, _corners[i].x);
			ymin = Mathf.Min(ymin, _corners[i].y);
			xmax = Mathf.Max(xmax, _corners[i].x);
			ymax = Mathf.Max(ymax, _corners[i].y);
		}
		return Rect.MinMaxRect(xmin, ymin, xmax, ymax);
	}

	private Vector2 GetContentTarget(Vector2 worldTarget)
	{
		Rect rect = WorldRect(viewport);
		Vector2 mapCenter = rect.center;
		// The child's offset from the viewport center moves the content: a viewport center of
		// (0,0) and a child center of (30,10) shift the content by (-30,-10).
		Vector2 distToCenter = mapCenter - worldTarget;
		Vector2 worldTargetPosition = (Vector2)content.position + distToCenter;
		// An axis that cannot scroll keeps its current position.
		if (!horizontal) {
			worldTargetPosition.x = content.position.x;
		}
		if (!vertical){
			worldTargetPosition.y = content.position.y;
		}
		return worldTargetPosition;
	}

	private void MoveTowardsCenteringTarget(Vector2 worldTarget)
	{
		Vector2 worldTargetPosition = GetContentTarget(worldTarget);
		// InverseLerp clamps t to the 0 to 1 range, and the ease maps it to progress p between the
		// start position and the target.
		float t = Mathf.InverseLerp(_centerStartTime, _centerEndTime, Time.time);
		float p = GoTweenUtils.easeFunctionForType(easeType, null).Invoke(t, 0, 1, 1);
		content.position = Vector2.Lerp(_centerStartPosition, worldTargetPosition, p);
		UpdateBounds();
		if (Time.time > _centerEndTime) {
			StopCentering();
		}
	}

	private void StopCentering()
	{
		centeringTarget = null;
		_centerStartTime = float.MinValue;
	}
}
