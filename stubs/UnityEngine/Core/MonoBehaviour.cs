// Stand-in for the Unity engine: MonoBehaviour, its message methods (found by reflection), coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool isRunning;
		internal bool started;

		internal void RefreshState()
		{
			GameObject go = gameObject;
			bool active = !destroyed && go != null && go.activeInHierarchy;
			if (active && !awoken)
			{
				awoken = true;
				Messages.Send(this, "Awake");
				go = gameObject;
				active = !destroyed && go != null && go.activeInHierarchy;
			}
			bool shouldRun = active && enabled;
			if (shouldRun && !isRunning)
			{
				isRunning = true;
				Messages.Send(this, "OnEnable");
			}
			else if (!shouldRun && isRunning)
			{
				isRunning = false;
				if (!active)
				{
					CoroutineScheduler.StopAll(this);
				}
				Messages.Send(this, "OnDisable");
			}
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
			{
				throw new NullReferenceException("routine is null");
			}
			if (destroyed || gameObject == null || !gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return CoroutineScheduler.Start(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo method = Messages.FindByName(GetType(), methodName, 0);
			if (method == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			IEnumerator routine = method.Invoke(this, null) as IEnumerator;
			if (routine == null)
			{
				return null;
			}
			if (destroyed || gameObject == null || !gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return CoroutineScheduler.Start(this, routine, methodName);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
			{
				CoroutineScheduler.Stop(this, routine);
			}
		}

		public void StopCoroutine(IEnumerator routine)
		{
			if (routine != null)
			{
				CoroutineScheduler.Stop(this, routine);
			}
		}

		public void StopCoroutine(string methodName)
		{
			CoroutineScheduler.Stop(this, methodName);
		}

		public void StopAllCoroutines()
		{
			CoroutineScheduler.StopAll(this);
		}

		public void Invoke(string methodName, float time)
		{
			InvokeScheduler.Add(this, methodName, time);
		}

		public void CancelInvoke()
		{
			InvokeScheduler.Cancel(this, null);
		}
	}

	internal static class Messages
	{
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> cache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		// Message methods take no parameter, except OnApplicationPause/OnApplicationFocus (one bool).
		public static MethodInfo Find(Type type, string name)
		{
			Dictionary<string, MethodInfo> byName;
			if (!cache.TryGetValue(type, out byName))
			{
				byName = new Dictionary<string, MethodInfo>();
				cache[type] = byName;
			}
			MethodInfo found;
			if (!byName.TryGetValue(name, out found))
			{
				found = FindByName(type, name, name == "OnApplicationPause" || name == "OnApplicationFocus" ? 1 : 0);
				byName[name] = found;
			}
			return found;
		}

		public static MethodInfo FindByName(Type type, string name, int paramCount)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(flags))
				{
					if (m.Name != name || m.IsGenericMethodDefinition)
					{
						continue;
					}
					if (m.GetParameters().Length == paramCount)
					{
						return m;
					}
				}
			}
			return null;
		}

		public static bool Send(Object target, string name, params object[] args)
		{
			MethodInfo method = Find(target.GetType(), name);
			if (method == null)
			{
				return false;
			}
			object[] callArgs = method.GetParameters().Length == 0 ? null : args;
			try
			{
				object result = method.Invoke(target, callArgs);
				IEnumerator routine = result as IEnumerator;
				MonoBehaviour mb = target as MonoBehaviour;
				if (routine != null && mb != null && mb.gameObject != null && mb.gameObject.activeInHierarchy && !mb.destroyed)
				{
					CoroutineScheduler.Start(mb, routine, null);
				}
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, target);
			}
			catch (Exception e)
			{
				Debug.LogException(e, target);
			}
			return true;
		}
	}

	internal static class InvokeScheduler
	{
		class Entry
		{
			public MonoBehaviour target;
			public string method;
			public float due;
			public bool cancelled;
		}

		static readonly List<Entry> entries = new List<Entry>();

		public static void Add(MonoBehaviour target, string method, float time)
		{
			entries.Add(new Entry { target = target, method = method, due = Time.time + Math.Max(0f, time) });
		}

		public static void Cancel(MonoBehaviour target, string method)
		{
			foreach (Entry e in entries)
			{
				if (ReferenceEquals(e.target, target) && (method == null || e.method == method))
				{
					e.cancelled = true;
				}
			}
			entries.RemoveAll(e => e.cancelled);
		}

		public static void Run()
		{
			Entry[] snapshot = entries.ToArray();
			foreach (Entry e in snapshot)
			{
				if (e.cancelled)
				{
					continue;
				}
				if (Object.IsDead(e.target))
				{
					e.cancelled = true;
					continue;
				}
				if (Time.time < e.due)
				{
					continue;
				}
				e.cancelled = true;
				MethodInfo m = Messages.FindByName(e.target.GetType(), e.method, 0);
				if (m == null)
				{
					Debug.LogError("Trying to Invoke method: " + e.target.GetType().Name + "." + e.method + " couldn't be called.");
					continue;
				}
				try
				{
					m.Invoke(e.target, null);
				}
				catch (TargetInvocationException ex)
				{
					Debug.LogException(ex.InnerException ?? ex, e.target);
				}
			}
			entries.RemoveAll(x => x.cancelled);
		}

		public static void Clear()
		{
			entries.Clear();
		}
	}
}
