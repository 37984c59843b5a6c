// Stand-in for the Unity engine: RectTransform and its anchored layout values.
using System;

namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public enum Axis
		{
			Horizontal = 0,
			Vertical = 1
		}

		Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
		Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
		Vector2 pivotValue = new Vector2(0.5f, 0.5f);
		Vector2 sizeDeltaValue = new Vector2(100f, 100f);
		Vector2 anchoredPos = Vector2.zero;

		Rect ParentRect()
		{
			RectTransform p = parentTransform as RectTransform;
			return p == null ? new Rect(0f, 0f, 0f, 0f) : p.rect;
		}

		Vector2 ReferencePoint()
		{
			Rect pr = ParentRect();
			float ax = anchorMinValue.x + (anchorMaxValue.x - anchorMinValue.x) * pivotValue.x;
			float ay = anchorMinValue.y + (anchorMaxValue.y - anchorMinValue.y) * pivotValue.y;
			return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
		}

		internal override Vector3 GetLocalPosition()
		{
			Vector2 r = ReferencePoint();
			return new Vector3(r.x + anchoredPos.x, r.y + anchoredPos.y, localPos.z);
		}

		internal override void SetLocalPosition(Vector3 value)
		{
			Vector2 r = ReferencePoint();
			anchoredPos = new Vector2(value.x - r.x, value.y - r.y);
			localPos = new Vector3(0f, 0f, value.z);
		}

		internal override void CopyFrom(Transform other)
		{
			base.CopyFrom(other);
			RectTransform rt = other as RectTransform;
			if (rt != null)
			{
				anchorMinValue = rt.anchorMinValue;
				anchorMaxValue = rt.anchorMaxValue;
				pivotValue = rt.pivotValue;
				sizeDeltaValue = rt.sizeDeltaValue;
				anchoredPos = rt.anchoredPos;
			}
			else
			{
				anchoredPos = new Vector2(other.localPos.x, other.localPos.y);
			}
		}

		public Vector2 anchoredPosition
		{
			get { return anchoredPos; }
			set
			{
				anchoredPos = value;
				hasChanged = true;
			}
		}

		public Vector2 anchorMin
		{
			get { return anchorMinValue; }
			set { anchorMinValue = value; }
		}

		public Vector2 anchorMax
		{
			get { return anchorMaxValue; }
			set { anchorMaxValue = value; }
		}

		public Vector2 pivot
		{
			get { return pivotValue; }
			set { pivotValue = value; }
		}

		public Vector2 sizeDelta
		{
			get { return sizeDeltaValue; }
			set { sizeDeltaValue = value; }
		}

		public Rect rect
		{
			get
			{
				Rect pr = ParentRect();
				float w = sizeDeltaValue.x + pr.width * (anchorMaxValue.x - anchorMinValue.x);
				float h = sizeDeltaValue.y + pr.height * (anchorMaxValue.y - anchorMinValue.y);
				return new Rect(-pivotValue.x * w, -pivotValue.y * h, w, h);
			}
		}

		public Vector2 offsetMin
		{
			get { return new Vector2(anchoredPos.x - sizeDeltaValue.x * pivotValue.x, anchoredPos.y - sizeDeltaValue.y * pivotValue.y); }
			set
			{
				Vector2 current = offsetMin;
				Vector2 d = new Vector2(value.x - current.x, value.y - current.y);
				sizeDeltaValue = new Vector2(sizeDeltaValue.x - d.x, sizeDeltaValue.y - d.y);
				anchoredPos = new Vector2(anchoredPos.x + d.x * (1f - pivotValue.x), anchoredPos.y + d.y * (1f - pivotValue.y));
			}
		}

		public Vector2 offsetMax
		{
			get { return new Vector2(anchoredPos.x + sizeDeltaValue.x * (1f - pivotValue.x), anchoredPos.y + sizeDeltaValue.y * (1f - pivotValue.y)); }
			set
			{
				Vector2 current = offsetMax;
				Vector2 d = new Vector2(value.x - current.x, value.y - current.y);
				sizeDeltaValue = new Vector2(sizeDeltaValue.x + d.x, sizeDeltaValue.y + d.y);
				anchoredPos = new Vector2(anchoredPos.x + d.x * pivotValue.x, anchoredPos.y + d.y * pivotValue.y);
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			Rect pr = ParentRect();
			if (axis == Axis.Horizontal)
			{
				sizeDeltaValue = new Vector2(size - pr.width * (anchorMaxValue.x - anchorMinValue.x), sizeDeltaValue.y);
			}
			else
			{
				sizeDeltaValue = new Vector2(sizeDeltaValue.x, size - pr.height * (anchorMaxValue.y - anchorMinValue.y));
			}
		}

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			Rect r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
			fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
			fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
			fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
		}
	}
}
