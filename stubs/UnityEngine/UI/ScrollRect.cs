// Stand-in for the Unity engine: UnityEngine.UI.ScrollRect.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public enum MovementType
		{
			Unrestricted = 0,
			Elastic = 1,
			Clamped = 2
		}

		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2>
		{
		}

		private static readonly Vector3[] s_Corners = new Vector3[4];

		[SerializeField]
		private RectTransform m_Content;
		[SerializeField]
		private RectTransform m_Viewport;
		[SerializeField]
		private bool m_Horizontal = true;
		[SerializeField]
		private bool m_Vertical = true;
		[SerializeField]
		private MovementType m_MovementType = MovementType.Elastic;
		[SerializeField]
		private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		[NonSerialized]
		private Rect m_ViewBounds;
		[NonSerialized]
		private Rect m_ContentBounds;
		[NonSerialized]
		private bool m_Dragging;

		public RectTransform content
		{
			get
			{
				return m_Content;
			}
			set
			{
				m_Content = value;
			}
		}

		public RectTransform viewport
		{
			get
			{
				return m_Viewport;
			}
			set
			{
				m_Viewport = value;
			}
		}

		public bool horizontal
		{
			get
			{
				return m_Horizontal;
			}
			set
			{
				m_Horizontal = value;
			}
		}

		public bool vertical
		{
			get
			{
				return m_Vertical;
			}
			set
			{
				m_Vertical = value;
			}
		}

		public MovementType movementType
		{
			get
			{
				return m_MovementType;
			}
			set
			{
				m_MovementType = value;
			}
		}

		public ScrollRectEvent onValueChanged
		{
			get
			{
				return m_OnValueChanged;
			}
			set
			{
				m_OnValueChanged = value;
			}
		}

		public Vector2 velocity { get; set; }

		public float horizontalNormalizedPosition
		{
			get
			{
				return GetNormalizedPosition(0);
			}
			set
			{
				SetNormalizedPosition(value, 0);
			}
		}

		public float verticalNormalizedPosition
		{
			get
			{
				return GetNormalizedPosition(1);
			}
			set
			{
				SetNormalizedPosition(value, 1);
			}
		}

		private RectTransform viewRect
		{
			get
			{
				return m_Viewport != null ? m_Viewport : transform as RectTransform;
			}
		}

		public void StopMovement()
		{
			velocity = Vector2.zero;
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (!IsActive())
			{
				return;
			}
			m_Dragging = true;
			velocity = Vector2.zero;
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (!m_Dragging || !IsActive() || m_Content == null)
			{
				return;
			}
			Vector2 delta = eventData.delta;
			if (!m_Horizontal)
			{
				delta.x = 0f;
			}
			if (!m_Vertical)
			{
				delta.y = 0f;
			}
			m_Content.position = m_Content.position + (Vector3)delta;
			float deltaTime = Time.unscaledDeltaTime;
			velocity = deltaTime > 0f ? delta / deltaTime : Vector2.zero;
			m_OnValueChanged.Invoke(new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition));
		}

		public virtual void OnEndDrag(PointerEventData eventData)
		{
			m_Dragging = false;
			velocity = Vector2.zero;
		}

		protected override void OnDisable()
		{
			m_Dragging = false;
			velocity = Vector2.zero;
			base.OnDisable();
		}

		protected void UpdateBounds()
		{
			m_ViewBounds = WorldRect(viewRect);
			m_ContentBounds = m_Content != null ? WorldRect(m_Content) : m_ViewBounds;
		}

		private float GetNormalizedPosition(int axis)
		{
			UpdateBounds();
			float viewMin = axis == 0 ? m_ViewBounds.xMin : m_ViewBounds.yMin;
			float contentMin = axis == 0 ? m_ContentBounds.xMin : m_ContentBounds.yMin;
			float hidden = axis == 0 ? m_ContentBounds.width - m_ViewBounds.width : m_ContentBounds.height - m_ViewBounds.height;
			if (hidden <= 0f)
			{
				return viewMin > contentMin ? 1f : 0f;
			}
			return (viewMin - contentMin) / hidden;
		}

		private void SetNormalizedPosition(float value, int axis)
		{
			if (m_Content == null)
			{
				return;
			}
			UpdateBounds();
			float viewMin = axis == 0 ? m_ViewBounds.xMin : m_ViewBounds.yMin;
			float contentMin = axis == 0 ? m_ContentBounds.xMin : m_ContentBounds.yMin;
			float hidden = axis == 0 ? m_ContentBounds.width - m_ViewBounds.width : m_ContentBounds.height - m_ViewBounds.height;
			float offset = viewMin - value * hidden - contentMin;
			if (Mathf.Abs(offset) <= 0.01f)
			{
				return;
			}
			Vector3 position = m_Content.position;
			if (axis == 0)
			{
				position.x += offset;
			}
			else
			{
				position.y += offset;
			}
			m_Content.position = position;
			m_OnValueChanged.Invoke(new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition));
		}

		private static Rect WorldRect(RectTransform rectTransform)
		{
			if (rectTransform == null)
			{
				return Rect.zero;
			}
			rectTransform.GetWorldCorners(s_Corners);
			return Rect.MinMaxRect(s_Corners[0].x, s_Corners[0].y, s_Corners[2].x, s_Corners[2].y);
		}
	}
}
