/*
 * Resizes a GridLayoutGroup's cells so that constraintCount columns fill the rect's width, and can
 * also set the height from an aspect ratio. It reruns on Awake and on every size change, in edit
 * mode too.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(GridLayoutGroup)), ExecuteInEditMode]
public class GridLayoutColumnFitter : MonoBehaviour {
	GridLayoutGroup _gridLayoutGroup;
	[Tooltip("Set to 0 to disable automatic setting of aspect ratio"), SerializeField]
	private float _aspectRatio;

	void Awake() {
		OnRectTransformDimensionsChange();
	}

	void OnRectTransformDimensionsChange() {
		if (!enabled) return;

		if (_gridLayoutGroup == null) {
			_gridLayoutGroup = GetComponent<GridLayoutGroup>();
		}

		float width = (transform as RectTransform).rect.width;
		// For example, width 500, horizontal padding 20, 3 columns and spacing 10 give cells
		// (500-20-20)/3 ≈ 153.3 wide. Aspect 1.5 then makes them 230 high, while aspect 0 keeps
		// the current height.
		float paddingX = (_gridLayoutGroup.constraintCount - 1) * _gridLayoutGroup.spacing.x;
		float cellWidth = (width - _gridLayoutGroup.padding.horizontal - paddingX) / _gridLayoutGroup.constraintCount;
		float aspectHeight = _aspectRatio == 0 ? _gridLayoutGroup.cellSize.y : cellWidth * _aspectRatio; 
		_gridLayoutGroup.cellSize = new Vector2(cellWidth, aspectHeight);
	}
}
