// Stand-in for the Unity engine: GameObject, its components and the registry of live objects.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		static readonly List<GameObject> live = new List<GameObject>();

		internal readonly List<Component> components = new List<Component>();
		internal Transform transformComponent;
		internal bool dontDestroyOnLoad;
		internal bool isAsset;
		internal int sceneHandle;
		bool activeSelfFlag = true;
		string tagValue = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, new Type[0])
		{
		}

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			sceneHandle = SceneManagement.SceneManager.ActiveSceneHandle;
			bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
			CreateComponent(rect ? typeof(RectTransform) : typeof(Transform));
			live.Add(this);
			foreach (Type t in components)
			{
				if (t != typeof(Transform) && t != typeof(RectTransform))
				{
					AddComponent(t);
				}
			}
		}

		internal GameObject(string name, bool rect, bool active)
		{
			this.name = name;
			activeSelfFlag = active;
			sceneHandle = SceneManagement.SceneManager.ActiveSceneHandle;
			CreateComponent(rect ? typeof(RectTransform) : typeof(Transform));
			live.Add(this);
		}

		internal static List<GameObject> LiveObjects()
		{
			live.RemoveAll(g => g.destroyed);
			return new List<GameObject>(live);
		}

		internal void MakeAsset()
		{
			isAsset = true;
			List<GameObject> all = new List<GameObject>();
			Lifecycle.CollectSubtree(this, all);
			foreach (GameObject g in all)
			{
				live.Remove(g);
			}
			Lifecycle.RefreshHierarchy(this);
		}

		internal static void Unregister(GameObject go)
		{
			live.Remove(go);
		}

		public Transform transform
		{
			get { return transformComponent; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public int layer { get; set; }

		public string tag
		{
			get { return tagValue; }
			set { tagValue = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		}

		public bool CompareTag(string tag)
		{
			return tagValue == tag;
		}

		public bool activeSelf
		{
			get { return activeSelfFlag; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (destroyed)
				{
					return false;
				}
				for (Transform t = transformComponent; t != null; t = t.parentTransform)
				{
					if (!t.gameObject.activeSelfFlag || t.gameObject.isAsset)
					{
						return false;
					}
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (activeSelfFlag == value || destroyed)
			{
				return;
			}
			activeSelfFlag = value;
			Lifecycle.RefreshHierarchy(this);
		}

		internal Component CreateComponent(Type type)
		{
			GameObject previous = Component.constructingOwner;
			Component.constructingOwner = this;
			Component c;
			try
			{
				c = (Component)Activator.CreateInstance(type, true);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException ?? e;
			}
			finally
			{
				Component.constructingOwner = previous;
			}
			c.SetOwner(this);
			Transform t = c as Transform;
			if (t != null)
			{
				if (transformComponent != null)
				{
					t.TakeOver(transformComponent);
					components[components.IndexOf(transformComponent)] = t;
					transformComponent.destroyed = true;
				}
				else
				{
					components.Insert(0, t);
				}
				transformComponent = t;
			}
			else
			{
				components.Add(c);
			}
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				Lifecycle.Register(mb);
			}
			return c;
		}

		internal void AddRequired(Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type needed in new Type[] { req.m_Type0, req.m_Type1 })
				{
					if (needed == null)
					{
						continue;
					}
					if (needed == typeof(RectTransform))
					{
						if (!(transformComponent is RectTransform))
						{
							CreateComponent(typeof(RectTransform));
						}
					}
					else if (GetComponent(needed) == null && !needed.IsAbstract && !needed.IsInterface)
					{
						AddComponent(needed);
					}
				}
			}
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(Transform))
			{
				return transformComponent;
			}
			if (componentType == typeof(RectTransform))
			{
				if (!(transformComponent is RectTransform))
				{
					CreateComponent(typeof(RectTransform));
				}
				return transformComponent;
			}
			if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
			{
				Debug.LogError("AddComponent asking for invalid type " + componentType.Name);
				return null;
			}
			AddRequired(componentType);
			Component c = CreateComponent(componentType);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				mb.RefreshState();
			}
			return c;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		static bool Matches(Component c, Type type)
		{
			return !c.destroyed && type.IsInstanceOfType(c);
		}

		public T GetComponent<T>()
		{
			object c = GetComponent(typeof(T));
			return c == null ? default(T) : (T)c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (Matches(c, type))
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			Collect(this, typeof(T), list);
			return list.ToArray();
		}

		static void Collect<T>(GameObject go, Type type, List<T> into)
		{
			foreach (Component c in go.components)
			{
				if (Matches(c, type))
				{
					into.Add((T)(object)c);
				}
			}
		}

		static void CollectChildren<T>(GameObject go, Type type, bool includeInactive, List<T> into)
		{
			if (!includeInactive && !go.activeInHierarchy)
			{
				return;
			}
			Collect(go, type, into);
			foreach (Transform child in go.transformComponent.children.ToArray())
			{
				CollectChildren(child.gameObject, type, includeInactive, into);
			}
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			object c = GetComponentInChildren(typeof(T), includeInactive);
			return c == null ? default(T) : (T)c;
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			Collect(this, type, list); // the object itself, active or not, as in Unity; then its active (or all) children
			CollectChildren(this, type, includeInactive, list);
			return list.Count > 0 ? list[0] : null;
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			CollectChildren(this, typeof(T), includeInactive, list);
			return list.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			return GetComponentInParent<T>(false);
		}

		public T GetComponentInParent<T>(bool includeInactive)
		{
			T[] all = GetComponentsInParent<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			for (Transform t = transformComponent; t != null; t = t.parentTransform)
			{
				if (includeInactive || t.gameObject.activeInHierarchy)
				{
					Collect(t.gameObject, typeof(T), list);
				}
			}
			return list.ToArray();
		}

		public static GameObject Find(string name)
		{
			if (name == null)
			{
				return null;
			}
			string trimmed = name.TrimStart('/');
			int slash = trimmed.IndexOf('/');
			string first = slash < 0 ? trimmed : trimmed.Substring(0, slash);
			foreach (GameObject go in LiveObjects())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				if (slash < 0)
				{
					if (go.name == first)
					{
						return go;
					}
				}
				else if (go.transform.parent == null && go.name == first)
				{
					Transform t = go.transform.Find(trimmed.Substring(slash + 1));
					if (t != null && t.gameObject.activeInHierarchy)
					{
						return t.gameObject;
					}
				}
			}
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			return FindGameObjectWithTag(tag);
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject go in LiveObjects())
			{
				if (go.activeInHierarchy && go.tagValue == tag)
				{
					list.Add(go);
				}
			}
			return list.ToArray();
		}
	}
}
