/*
 * Lays copies of this object along X or Y, stepping by width from its local position until each
 * side passes edgeValue mirrored around zero. Each clone goes under the same parent and loses this
 * component, so clones never tile again. Tiling runs from Awake when tileOnAwake is set, or when
 * PopulateTiles is called directly, including in edit mode.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnvironmentTileReference : MonoBehaviour
{
	public enum Direction
	{
		X, Y
	};

	public float width;
	public float edgeValue;

	public Direction direction;
	public bool tileOnAwake;

	/// <summary>
	/// Each side can be switched off separately.
	/// </summary>
	public bool tileInPositiveDirection = true, tileInNegativeDirection = true;

	public List<GameObject> doNotDelete = new List<GameObject>();

	void Awake()
	{
		if (tileOnAwake)
			PopulateTiles();
	}

	void Start()
	{
	
	}

	void Update()
	{
	
	}

	public void PopulateTiles()
	{
		// Direction.X has the value 0, so this reads the x position.
		float currentValue = (int)direction == 0 ? transform.localPosition.x : transform.localPosition.y;
		float checkValue = currentValue;

		// Positive Direction
		while (checkValue < edgeValue + width && tileInPositiveDirection)
		{
			checkValue += width;
	
			Vector3 newPosition = Vector3.zero;
			if ((int)direction == 0)
			{
				newPosition = new Vector3(checkValue, transform.localPosition.y, transform.localPosition.z);
			}
			else if (direction == Direction.Y)
			{
				newPosition = new Vector3(transform.localPosition.x, checkValue, transform.localPosition.z);
			}

			CreateCloneAtPosition(newPosition);
		}

		checkValue = currentValue;
		// Negative Direction
		while (checkValue > -edgeValue - width && tileInNegativeDirection)
		{
			checkValue -= width;
			
			Vector3 newPosition = Vector3.zero;
			if ((int)direction == 0)
			{
				newPosition = new Vector3(checkValue, transform.localPosition.y, transform.localPosition.z);
			}
			else if (direction == Direction.Y)
			{
				newPosition = new Vector3(transform.localPosition.x, checkValue, transform.localPosition.z);
			}

			CreateCloneAtPosition(newPosition);
		}
	}

	private void CreateCloneAtPosition(Vector3 newPosition)
	{
		// The clone's Awake runs inside Instantiate with a copy of these fields, so tileOnAwake is
		// cleared first to stop the clone from tiling in turn. It is then restored.
		bool previousTileOnAwake = tileOnAwake;
		tileOnAwake = false;
		GameObject clone = (GameObject)Object.Instantiate(gameObject);
		tileOnAwake = previousTileOnAwake;
		// Passing false keeps the copied local values instead of the world pose.
		clone.transform.SetParent(transform.parent, false);

		// In Edit Mode we don't need the script reference, need to avoid error
		if (Application.isEditor && !Application.isPlaying)
		{
			Object.DestroyImmediate(clone.GetComponent<EnvironmentTileReference>());
		}
		else
		{
			Object.Destroy(clone.GetComponent<EnvironmentTileReference>());
		}

		clone.transform.localPosition = newPosition;
	}

	void Reset()
	{
		// Unity calls Reset when the component is added or reset in the editor.
		edgeValue = 4.5f;
	}
}
