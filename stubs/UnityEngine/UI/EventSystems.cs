// Stand-in for the Unity engine: UnityEngine.EventSystems (event system, pointer events, handler interfaces).
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake()
		{
		}

		protected virtual void OnEnable()
		{
		}

		protected virtual void Start()
		{
		}

		protected virtual void OnDisable()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		protected virtual void OnCanvasGroupChanged()
		{
		}

		public virtual bool IsActive()
		{
			return isActiveAndEnabled;
		}
	}

	public interface IEventSystemHandler
	{
	}

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public interface IPointerDownHandler : IEventSystemHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler : IEventSystemHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}

	public interface IPointerEnterHandler : IEventSystemHandler
	{
		void OnPointerEnter(PointerEventData eventData);
	}

	public interface IPointerExitHandler : IEventSystemHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}

	public interface IBeginDragHandler : IEventSystemHandler
	{
		void OnBeginDrag(PointerEventData eventData);
	}

	public interface IDragHandler : IEventSystemHandler
	{
		void OnDrag(PointerEventData eventData);
	}

	public interface IEndDragHandler : IEventSystemHandler
	{
		void OnEndDrag(PointerEventData eventData);
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem)
		{
		}

		public bool used { get; private set; }

		public void Use()
		{
			used = true;
		}
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public Vector2 position { get; set; }

		public Vector2 pressPosition { get; set; }

		public Vector2 delta { get; set; }
	}

	public struct RaycastResult
	{
		public GameObject gameObject;
		public float distance;
		public Vector2 screenPosition;
	}

	public class EventSystem : UIBehaviour
	{
		private static EventSystem _current;
		[NonSerialized]
		private GameObject _pointerOver;

		public static EventSystem current
		{
			get
			{
				return _current != null ? _current : null;
			}
		}

		public int pixelDragThreshold = 10;

		protected override void OnEnable()
		{
			base.OnEnable();
			_current = this;
		}

		protected override void OnDisable()
		{
			if (_current == this)
			{
				_current = null;
			}
			base.OnDisable();
		}

		// Stand-in only: the host names the UI object under the pointer (null when none).
		public void SetPointerOver(GameObject target)
		{
			_pointerOver = target;
		}

		public bool IsPointerOverGameObject()
		{
			return _pointerOver != null && _pointerOver.activeInHierarchy;
		}

		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			if (IsPointerOverGameObject())
			{
				RaycastResult result = new RaycastResult();
				result.gameObject = _pointerOver;
				result.screenPosition = eventData.position;
				raycastResults.Add(result);
			}
		}
	}

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static EventFunction<IPointerClickHandler> pointerClickHandler
		{
			get
			{
				return (handler, data) => handler.OnPointerClick(data as PointerEventData);
			}
		}

		public static EventFunction<IPointerDownHandler> pointerDownHandler
		{
			get
			{
				return (handler, data) => handler.OnPointerDown(data as PointerEventData);
			}
		}

		public static EventFunction<IPointerUpHandler> pointerUpHandler
		{
			get
			{
				return (handler, data) => handler.OnPointerUp(data as PointerEventData);
			}
		}

		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			List<T> handlers = Handlers<T>(target);
			foreach (T handler in handlers)
			{
				try
				{
					functor(handler, eventData);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			return handlers.Count > 0;
		}

		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
		{
			Transform t = root != null ? root.transform : null;
			while (t != null)
			{
				if (Execute(t.gameObject, eventData, callbackFunction))
				{
					return t.gameObject;
				}
				t = t.parent;
			}
			return null;
		}

		private static List<T> Handlers<T>(GameObject target) where T : IEventSystemHandler
		{
			List<T> handlers = new List<T>();
			if (target == null || !target.activeInHierarchy)
			{
				return handlers;
			}
			foreach (Component component in target.GetComponents<Component>())
			{
				if (component is T)
				{
					Behaviour behaviour = component as Behaviour;
					if (behaviour == null || behaviour.isActiveAndEnabled)
					{
						handlers.Add((T)(object)component);
					}
				}
			}
			return handlers;
		}
	}
}
