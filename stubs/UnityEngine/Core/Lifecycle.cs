// Stand-in for the Unity engine: the script lifecycle (activation, destruction) and the frame loop.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Lifecycle
	{
		class PendingDestroy
		{
			public Object target;
			public float due;
		}

		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<PendingDestroy> pendingDestroys = new List<PendingDestroy>();

		public static void Register(MonoBehaviour mb)
		{
			behaviours.Add(mb);
		}

		internal static void CollectSubtree(GameObject go, List<GameObject> into)
		{
			into.Add(go);
			foreach (Transform child in go.transform.children.ToArray())
			{
				CollectSubtree(child.gameObject, into);
			}
		}

		public static void RefreshHierarchy(GameObject go)
		{
			List<GameObject> all = new List<GameObject>();
			CollectSubtree(go, all);
			foreach (GameObject g in all)
			{
				foreach (Component c in g.components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && !mb.destroyed)
					{
						mb.RefreshState();
					}
				}
			}
		}

		public static void ScheduleDestroy(Object obj, float delay)
		{
			foreach (PendingDestroy p in pendingDestroys)
			{
				if (ReferenceEquals(p.target, obj))
				{
					return;
				}
			}
			pendingDestroys.Add(new PendingDestroy { target = obj, due = delay > 0f ? Time.time + delay : float.NegativeInfinity });
			if (delay <= 0f)
			{
				obj.destroyScheduled = true;
			}
		}

		public static void ProcessDestroys()
		{
			foreach (PendingDestroy p in pendingDestroys.ToArray())
			{
				if (Time.time >= p.due)
				{
					pendingDestroys.Remove(p);
					DestroyNow(p.target);
				}
			}
		}

		public static void DestroyNow(Object obj)
		{
			if (Object.IsDead(obj))
			{
				return;
			}
			GameObject go = obj as GameObject;
			Component component = obj as Component;
			if (go != null)
			{
				DestroyGameObject(go);
			}
			else if (component is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			}
			else if (component != null)
			{
				DestroyComponent(component);
			}
			else
			{
				if (obj is ScriptableObject)
				{
					Messages.Send(obj, "OnDisable");
					Messages.Send(obj, "OnDestroy");
				}
				obj.destroyed = true;
			}
		}

		static void DestroyGameObject(GameObject go)
		{
			List<GameObject> all = new List<GameObject>();
			CollectSubtree(go, all);
			List<MonoBehaviour> scripts = new List<MonoBehaviour>();
			foreach (GameObject g in all)
			{
				foreach (Component c in g.components)
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && !mb.destroyed)
					{
						scripts.Add(mb);
					}
				}
			}
			foreach (MonoBehaviour mb in scripts)
			{
				Disable(mb);
			}
			foreach (MonoBehaviour mb in scripts)
			{
				if (mb.awoken && !mb.destroyed)
				{
					Messages.Send(mb, "OnDestroy");
				}
			}
			Transform t = go.transform;
			if (t.parentTransform != null)
			{
				t.parentTransform.children.Remove(t);
				t.parentTransform = null;
			}
			foreach (GameObject g in all)
			{
				foreach (Component c in g.components)
				{
					c.destroyed = true;
				}
				g.destroyed = true;
				GameObject.Unregister(g);
			}
		}

		static void Disable(MonoBehaviour mb)
		{
			CoroutineScheduler.StopAll(mb);
			InvokeScheduler.Cancel(mb, null);
			if (mb.isRunning)
			{
				mb.isRunning = false;
				Messages.Send(mb, "OnDisable");
			}
		}

		static void DestroyComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				Disable(mb);
				if (mb.awoken)
				{
					Messages.Send(mb, "OnDestroy");
				}
			}
			if (c.gameObject != null)
			{
				c.gameObject.components.Remove(c);
			}
			c.destroyed = true;
		}

		// Scripts whose object waits for destruction at the end of the frame get no more Start or Update.
		static bool Doomed(MonoBehaviour mb)
		{
			if (mb.destroyScheduled)
			{
				return true;
			}
			for (Transform t = mb.transform; t != null; t = t.parentTransform)
			{
				if (t.gameObject.destroyScheduled)
				{
					return true;
				}
			}
			return false;
		}

		static MonoBehaviour[] Snapshot()
		{
			behaviours.RemoveAll(b => b.destroyed);
			return behaviours.ToArray();
		}

		public static void RunStarts()
		{
			foreach (MonoBehaviour mb in Snapshot())
			{
				if (!mb.destroyed && mb.isRunning && !mb.started && !Doomed(mb))
				{
					mb.started = true;
					Messages.Send(mb, "Start");
				}
			}
		}

		public static void RunMessage(string message)
		{
			foreach (MonoBehaviour mb in Snapshot())
			{
				if (!mb.destroyed && mb.isRunning && mb.started && Messages.Find(mb.GetType(), message) != null && !Doomed(mb))
				{
					Messages.Send(mb, message);
				}
			}
		}

		public static void Broadcast(string message, object arg, bool onlyRunning)
		{
			foreach (MonoBehaviour mb in Snapshot())
			{
				if (!mb.destroyed && mb.awoken && (!onlyRunning || mb.isRunning))
				{
					if (arg == null)
					{
						Messages.Send(mb, message);
					}
					else
					{
						Messages.Send(mb, message, arg);
					}
				}
			}
		}

		public static void DestroyAll(Func<GameObject, bool> which)
		{
			foreach (GameObject go in GameObject.LiveObjects())
			{
				if (!go.destroyed && go.transform.parentTransform == null && which(go))
				{
					DestroyNow(go);
				}
			}
		}

		public static void Clear()
		{
			pendingDestroys.Clear();
			behaviours.Clear();
		}
	}

	public static class EngineLoop
	{
		internal static readonly List<AsyncOperation> operations = new List<AsyncOperation>();

		public static void Frame(float deltaTime)
		{
			Time.Advance(deltaTime);
			foreach (AsyncOperation op in operations.ToArray())
			{
				try
				{
					if (op.Step())
					{
						operations.Remove(op);
						op.Complete();
					}
				}
				catch (Exception e)
				{
					operations.Remove(op);
					Debug.LogException(e);
				}
			}
			Lifecycle.RunStarts();
			Lifecycle.RunMessage("Update");
			CoroutineScheduler.Run(false);
			InvokeScheduler.Run();
			Lifecycle.RunMessage("LateUpdate");
			CoroutineScheduler.Run(true);
			Lifecycle.ProcessDestroys();
			Input.EndFrame();
		}

		public static void SendApplicationPause(bool paused)
		{
			Lifecycle.Broadcast("OnApplicationPause", paused, true);
		}

		public static void SendApplicationFocus(bool focused)
		{
			Lifecycle.Broadcast("OnApplicationFocus", focused, true);
		}

		public static void SendApplicationQuit()
		{
			Lifecycle.Broadcast("OnApplicationQuit", null, false);
		}

		public static void Reset()
		{
			for (int pass = 0; pass < 4 && GameObject.LiveObjects().Count > 0; pass++)
			{
				Lifecycle.DestroyAll(go => true);
			}
			Lifecycle.Clear();
			CoroutineScheduler.Clear();
			InvokeScheduler.Clear();
			operations.Clear();
			Time.Reset();
			Input.Reset();
			Resources.Clear();
			SceneManagement.SceneManager.Reset();
		}
	}
}
