/*
 * Draws a full-screen overlay through a shader with two cutouts, A for the primary target and B
 * for the secondary, and forwards pointer presses inside the primary cutout to the target
 * underneath. Each frame, Update resolves each cutout to screen-space corners with
 * GetMinMaxPoints, scales them to 0–1 with ScreenToUV, and writes them and an alpha-map texture
 * into the Image's material. The setters store either a RectTransform or a Rect for a cutout,
 * clear the other, and call Update at once. ClearTargets empties both cutouts and hides the
 * overlay. Clicks also set HasBeenClicked, which depends on the guide's active character dialog
 * and a short delay.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using System;

using IdleEngine.Helpers;
using IdleEngine.Modules;

/*
USAGE
 1) Put OverlayWithCutout on a Panel a child of Canvas.
 2) Set target overlay rect.
 3) Will let the clicks through to the target cutout.
 4) Target must be above Canvas in hierarchy.

Uses common overlay shader with 2 cuttouts.
*/

[RequireComponent(typeof(Image))]
public class OverlayWithCutout : SceneSingleton<OverlayWithCutout>, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
	/// <summary>
	/// The shader property IDs are static, so the first instance to wake looks them up once and
	/// every later instance reuses them.
	/// </summary>
	static bool _shaderPropertiesInitialized;

	static int _minPointAID;
	static int _maxPointAID;
	static int _alphaMapAID;
	static int _minPointBID;
	static int _maxPointBID;
	static int _alphaMapBID;

	/// <summary>
	/// _material reads through the Image on every access, so each SetVector and SetTexture goes to
	/// whatever material the Image holds at that moment.
	/// </summary>
	Image _image;
	private Material _material { get { return _image.material; } }

	/// <summary>
	/// For each cutout a transform wins over a rect in GetMinMaxPoints, and every setter clears
	/// whichever one it does not use. A null texture is replaced with a white texture in Update.
	/// </summary>
	RectTransform _targetTransform;
	Rect? _targetRect;
	Texture2D _targetTex;
	RectTransform _secondaryTransform;
	Rect? _secondaryRect;
	Texture2D _secondaryTex;

	protected override void Awake()
	{
		base.Awake ();

		if (_shaderPropertiesInitialized == false) {
			_minPointAID = Shader.PropertyToID("_MinPointA");
			_maxPointAID = Shader.PropertyToID("_MaxPointA");
			_alphaMapAID = Shader.PropertyToID("_AlphaMapA");
			_minPointBID = Shader.PropertyToID("_MinPointB");
			_maxPointBID = Shader.PropertyToID("_MaxPointB");
			_alphaMapBID = Shader.PropertyToID("_AlphaMapB");
			
			_shaderPropertiesInitialized = true;
		}
		
		_image = GetComponent<Image>();
	}

	/// <summary>
	/// Runs every frame while the overlay is active, and the setters also call it directly so the
	/// material is current before the next frame.
	/// </summary>
	void Update()
    {
		Vector2 minPoint, maxPoint;

		// first cutout
		GetMinMaxPoints(_targetTransform, _targetRect, out minPoint, out maxPoint);
		_material.SetVector(_minPointAID, ScreenToUV(minPoint));
		_material.SetVector(_maxPointAID, ScreenToUV(maxPoint));
		_material.SetTexture(_alphaMapAID, _targetTex ?? Texture2D.whiteTexture);

		// second cutout
		GetMinMaxPoints(_secondaryTransform, _secondaryRect, out minPoint, out maxPoint);
		_material.SetVector(_minPointBID, ScreenToUV(minPoint));
		_material.SetVector(_maxPointBID, ScreenToUV(maxPoint));
		_material.SetTexture(_alphaMapBID, _secondaryTex ?? Texture2D.whiteTexture);
	}

	/// <summary>
	/// A Rect is treated as world space and passes through the same Camera.main conversion as the
	/// transform corners. With neither target the points stay zero and skip the conversion, which
	/// gives a zero-size cutout at UV (0,0).
	/// </summary>
	void GetMinMaxPoints(RectTransform xfm, Rect? rect, out Vector2 minPoint, out Vector2 maxPoint)
    {
		// target - overwrites rect
		if (xfm != null)
        {
			// GetWorldCorners fills the corners as bottom-left, top-left, top-right, bottom-right,
			// so index 0 is the minimum and index 2 the maximum for an unrotated rect.
			xfm.GetWorldCorners(_worldCorners);
			minPoint = _worldCorners[0];
			maxPoint = _worldCorners[2];
		}
		// rect
		else if (rect.HasValue)
        {
			minPoint = rect.Value.min;
			maxPoint = rect.Value.max;
        }
        // nothing
        else
        {
			minPoint = Vector2.zero;
			maxPoint = Vector2.zero;
			return;
        }

		minPoint = Camera.main.WorldToScreenPoint(minPoint);
		maxPoint = Camera.main.WorldToScreenPoint(maxPoint);
	}

	// screen space to shader space
	// 0,0 is bottom left, 1,1 is top right
	Vector2 ScreenToUV(Vector2 screen)
    {
		// For example, screen point (540, 960) on a 1080×1920 screen gives (0.5, 0.5).
		return new Vector2( screen.x / Screen.width, screen.y / Screen.height);
	}

	public void SetTarget(RectTransform target)
    {
		_targetTransform = target;
		_targetRect = null;
		_targetTex = null;
		// The primary setters activate the overlay before calling Update.
		gameObject.SetActive(true);
		Update();
	}

	public void SetTarget(RectTransform target, Texture2D tex)
	{
		_targetTransform = target;
		_targetRect = null;
		_targetTex = tex;
		gameObject.SetActive(true);
		Update();
	}

	public void SetTarget(Rect rect)
    {
		_targetRect = rect;
		_targetTransform = null;
		_targetTex = null;
		gameObject.SetActive(true);
		Update();
	}

	public void SetTarget(Image image)
	{
		_targetTransform = (RectTransform)image.transform;
		_targetRect = null;
		// The image needs a sprite, and the sprite's whole texture becomes the alpha map.
		_targetTex = image.sprite.texture;
		gameObject.SetActive(true);
		Update();
	}

	/// <summary>
	/// The secondary setters leave the active state alone, so cutout B only shows once a primary
	/// setter or other code has activated the overlay.
	/// </summary>
	public void SetSecondaryTarget(RectTransform target)
    {
		_secondaryTransform = target;
		_secondaryRect = null;
		_secondaryTex = null;
		Update();
	}

	public void SetSecondaryTarget(RectTransform target, Texture2D tex)
	{
		_secondaryTransform = target;
		_secondaryRect = null;
		_secondaryTex = tex;
		Update();
	}

	public void SetSecondaryTarget(Rect rect)
    {
		_secondaryRect = rect;
		_secondaryTransform = null;
		_secondaryTex = null;
		Update();
	}

	public void SetSecondaryTarget(Image image)
	{
		_secondaryTransform = (RectTransform)image.transform;
		_secondaryRect = null;
		_secondaryTex = image.sprite.texture;
		Update();
	}

	public void ClearTargets()
	{
		_targetTransform = null;
		_targetRect = null;
		_targetTex = null;
		_secondaryTransform = null;
		_secondaryRect = null;
		_secondaryTex = null;
		// Deactivating stops Update, so the material keeps its last cutout values until the next
		// SetTarget.
		gameObject.SetActive(false);
	}

	public System.DateTime TimeAdded;
	public bool HasBeenClicked = false;

	bool IsOverCutout(PointerEventData eventData)
	{
		// pressPosition is where the press began, so a release elsewhere is still judged by its
		// starting point.
		Vector2 clickPos = eventData.pressPosition;
		return IsOverCutout(clickPos);
	}

	/// <summary>
	/// Only the primary cutout is tested. With no primary target the rect has zero size, so no
	/// press falls inside it.
	/// </summary>
	bool IsOverCutout(Vector2 clickPos)
	{
		Vector2 minPoint, maxPoint;
		GetMinMaxPoints(_targetTransform, _targetRect, out minPoint, out maxPoint);
		Rect clickRect = Rect.MinMaxRect(minPoint.x, minPoint.y, maxPoint.x, maxPoint.y);
		return clickRect.Contains(clickPos);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (IsOverCutout(eventData))
		{
			if (_targetTransform != null)
			{
				// ExecuteHierarchy delivers the event to the first handler on the target or one of
				// its parents. Rect-only cutouts have no object, so nothing is forwarded for them.
				ExecuteEvents.ExecuteHierarchy(_targetTransform.gameObject, eventData, ExecuteEvents.pointerClickHandler);
			}
		}
		
		// This part runs whether or not the click was inside the cutout.
		CharacterDialog dialog = GuideManager.instance.GetActiveCharacterDialog();
		if (dialog == null || dialog.CanContinue())
		{
			// hack: a slight delay before letting the click pass through
			if (DateTime.Now - TimeAdded > TimeSpan.FromSeconds(0.6)){
				HasBeenClicked = true;
			}
		}
		else if(dialog != null)
            dialog.CancelTypewriter();
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if (IsOverCutout(eventData))
		{
			if (_targetTransform != null)
			{
				ExecuteEvents.ExecuteHierarchy(_targetTransform.gameObject, eventData, ExecuteEvents.pointerDownHandler);
			}
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (IsOverCutout(eventData))
		{
			if (_targetTransform != null)
			{
				ExecuteEvents.ExecuteHierarchy(_targetTransform.gameObject, eventData, ExecuteEvents.pointerUpHandler);
			}
		}
	}

	/// <summary>
	/// One static buffer is shared by every call, so the corner lookup in Update allocates nothing
	/// per frame.
	/// </summary>
	static readonly Vector3[] _worldCorners = new Vector3[4];
}
