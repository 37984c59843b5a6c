// Stand-in for the Unity engine: Instantiate's copy of objects through their serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class ObjectCloner
	{
		const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		const int MaxDepth = 10;

		static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();
		static readonly Assembly engineAssembly = typeof(Object).Assembly;

		public static Object Instantiate(Object original, Transform parent, bool worldSpace, bool placed, Vector3 position, Quaternion rotation)
		{
			if (Object.IsDead(original))
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject sourceGo = original as GameObject;
			Component sourceComponent = original as Component;
			if (sourceComponent != null)
			{
				sourceGo = sourceComponent.gameObject;
			}
			if (sourceGo == null)
			{
				Object copy = original.CloneShallow();
				copy.name = original.name + "(Clone)";
				return copy;
			}

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			List<GameObject> sources = new List<GameObject>();
			Lifecycle.CollectSubtree(sourceGo, sources);
			foreach (GameObject src in sources)
			{
				GameObject dst = new GameObject(src.name, src.transform is RectTransform, src.activeSelf);
				dst.tag = src.tag;
				dst.layer = src.layer;
				map[src] = dst;
				map[src.transform] = dst.transform;
				foreach (Component c in src.components)
				{
					if (c is Transform || c.destroyed)
					{
						continue;
					}
					map[c] = dst.CreateComponent(c.GetType());
				}
			}
			foreach (GameObject src in sources)
			{
				GameObject dst = (GameObject)map[src];
				dst.transform.CopyFrom(src.transform);
				if (!ReferenceEquals(src, sourceGo))
				{
					Transform dstParent = (Transform)map[src.transform.parentTransform];
					dst.transform.parentTransform = dstParent;
					dstParent.children.Add(dst.transform);
				}
				foreach (Component c in src.components)
				{
					if (c is Transform || c.destroyed)
					{
						continue;
					}
					Component copy = (Component)map[c];
					Behaviour b = c as Behaviour;
					if (b != null)
					{
						((Behaviour)copy).SetEnabledQuietly(b.enabled);
					}
					CopyFields(c, copy, map);
				}
			}

			GameObject root = (GameObject)map[sourceGo];
			root.name = sourceGo.name + "(Clone)";
			Transform rootTransform = root.transform;
			if (parent != null)
			{
				if (worldSpace)
				{
					Vector3 worldPos = sourceGo.transform.position;
					Quaternion worldRot = sourceGo.transform.rotation;
					rootTransform.parentTransform = parent;
					parent.children.Add(rootTransform);
					rootTransform.rotation = worldRot;
					rootTransform.position = worldPos;
				}
				else
				{
					rootTransform.parentTransform = parent;
					parent.children.Add(rootTransform);
				}
				root.sceneHandle = parent.root.gameObject.sceneHandle;
			}
			if (placed)
			{
				rootTransform.rotation = rotation;
				rootTransform.position = position;
			}
			Lifecycle.RefreshHierarchy(root);
			return sourceComponent != null ? map[sourceComponent] : root;
		}

		static List<FieldInfo> SerializedFields(Type type)
		{
			List<FieldInfo> fields;
			if (fieldCache.TryGetValue(type, out fields))
			{
				return fields;
			}
			fields = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
			{
				bool engineType = t.Assembly == engineAssembly && (t.Namespace ?? "").StartsWith("UnityEngine");
				foreach (FieldInfo f in t.GetFields(InstanceFields))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
					{
						continue;
					}
					if (engineType || f.IsPublic || f.IsDefined(typeof(SerializeField), false))
					{
						fields.Add(f);
					}
				}
			}
			fieldCache[type] = fields;
			return fields;
		}

		static void CopyFields(object source, object target, Dictionary<Object, Object> map)
		{
			CopyFields(source, target, map, 0);
		}

		static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo f in SerializedFields(source.GetType()))
			{
				object value;
				if (TryCopy(f.FieldType, f.GetValue(source), map, depth, out value))
				{
					f.SetValue(target, value);
				}
			}
		}

		static bool IsPlainValue(Type t)
		{
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t.IsValueType;
		}

		static bool TryCopy(Type declared, object value, Dictionary<Object, Object> map, int depth, out object result)
		{
			result = null;
			if (IsPlainValue(declared))
			{
				result = value;
				return true;
			}
			if (typeof(Object).IsAssignableFrom(declared))
			{
				Object o = value as Object;
				Object mapped;
				result = !ReferenceEquals(o, null) && map.TryGetValue(o, out mapped) ? mapped : value;
				return true;
			}
			if (depth >= MaxDepth || typeof(Delegate).IsAssignableFrom(declared))
			{
				return false;
			}
			if (declared.IsArray && declared.GetArrayRank() == 1)
			{
				Type element = declared.GetElementType();
				if (!Serializable(element))
				{
					return false;
				}
				Array src = value as Array;
				if (src == null)
				{
					return true;
				}
				Array copy = Array.CreateInstance(element, src.Length);
				for (int i = 0; i < src.Length; i++)
				{
					object item;
					TryCopy(element, src.GetValue(i), map, depth + 1, out item);
					copy.SetValue(item, i);
				}
				result = copy;
				return true;
			}
			if (declared.IsGenericType && declared.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type element = declared.GetGenericArguments()[0];
				if (!Serializable(element))
				{
					return false;
				}
				IList src = value as IList;
				if (src == null)
				{
					return true;
				}
				IList copy = (IList)Activator.CreateInstance(declared);
				foreach (object entry in src)
				{
					object item;
					TryCopy(element, entry, map, depth + 1, out item);
					copy.Add(item);
				}
				result = copy;
				return true;
			}
			if (!Serializable(declared))
			{
				return false;
			}
			if (value == null)
			{
				return true;
			}
			object instance = NewInstance(value.GetType());
			CopyFields(value, instance, map, depth + 1);
			result = instance;
			return true;
		}

		static bool Serializable(Type t)
		{
			if (IsPlainValue(t) || typeof(Object).IsAssignableFrom(t))
			{
				return true;
			}
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract)
			{
				return false;
			}
			if (t.IsArray)
			{
				return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				return Serializable(t.GetGenericArguments()[0]);
			}
			return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false);
		}

		static object NewInstance(Type t)
		{
			try
			{
				return Activator.CreateInstance(t, true);
			}
			catch (MissingMethodException)
			{
				return RuntimeHelpers.GetUninitializedObject(t);
			}
		}
	}
}
