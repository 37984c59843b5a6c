// Stand-in for the Unity engine: Coroutine, the yield instructions and the coroutine scheduler.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitingOn;
		internal int waitFrame;
		internal float waitUntil;
		internal bool done;

		internal Coroutine()
		{
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public virtual void Reset()
		{
		}
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float until = -1f;

		public float waitTime { get; set; }

		public WaitForSecondsRealtime(float time)
		{
			waitTime = time;
		}

		public override bool keepWaiting
		{
			get
			{
				if (until < 0f)
				{
					until = Time.realtimeSinceStartup + waitTime;
				}
				bool wait = Time.realtimeSinceStartup < until;
				if (!wait)
				{
					until = -1f;
				}
				return wait;
			}
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;

		public WaitUntil(Func<bool> predicate)
		{
			this.predicate = predicate;
		}

		public override bool keepWaiting
		{
			get { return !predicate(); }
		}
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;

		public WaitWhile(Func<bool> predicate)
		{
			this.predicate = predicate;
		}

		public override bool keepWaiting
		{
			get { return predicate(); }
		}
	}

	internal static class CoroutineScheduler
	{
		static readonly List<Coroutine> running = new List<Coroutine>();

		public static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine c = new Coroutine();
			c.owner = owner;
			c.root = routine;
			c.methodName = methodName;
			c.stack.Push(routine);
			running.Add(c);
			Advance(c);
			return c;
		}

		public static void Stop(MonoBehaviour owner, Coroutine routine)
		{
			if (ReferenceEquals(routine.owner, owner))
			{
				Finish(routine);
			}
		}

		public static void Stop(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine c in running.ToArray())
			{
				if (ReferenceEquals(c.owner, owner) && ReferenceEquals(c.root, routine))
				{
					Finish(c);
				}
			}
		}

		public static void Stop(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine c in running.ToArray())
			{
				if (ReferenceEquals(c.owner, owner) && c.methodName == methodName)
				{
					Finish(c);
				}
			}
		}

		public static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine c in running.ToArray())
			{
				if (ReferenceEquals(c.owner, owner))
				{
					Finish(c);
				}
			}
		}

		public static void Clear()
		{
			foreach (Coroutine c in running.ToArray())
			{
				Finish(c);
			}
			running.Clear();
		}

		static void Finish(Coroutine c)
		{
			c.done = true;
			c.stack.Clear();
			c.waitingOn = null;
			running.Remove(c);
		}

		// endOfFrame: run only those waiting for WaitForEndOfFrame; otherwise all others whose wait is over.
		public static void Run(bool endOfFrame)
		{
			foreach (Coroutine c in running.ToArray())
			{
				if (c.done)
				{
					continue;
				}
				if (Object.IsDead(c.owner) || !c.owner.gameObject.activeInHierarchy)
				{
					Finish(c);
					continue;
				}
				bool atEnd = c.waitingOn is WaitForEndOfFrame;
				if (atEnd != endOfFrame || !Ready(c))
				{
					continue;
				}
				Advance(c);
			}
		}

		static bool Ready(Coroutine c)
		{
			object w = c.waitingOn;
			if (w == null || w is WaitForEndOfFrame || w is WaitForFixedUpdate)
			{
				return Time.frameCount > c.waitFrame;
			}
			if (w is WaitForSeconds)
			{
				return Time.frameCount > c.waitFrame && Time.time >= c.waitUntil;
			}
			Coroutine other = w as Coroutine;
			if (other != null)
			{
				return other.done;
			}
			AsyncOperation op = w as AsyncOperation;
			if (op != null)
			{
				return op.isDone;
			}
			return Time.frameCount > c.waitFrame;
		}

		static void Advance(Coroutine c)
		{
			c.waitingOn = null;
			while (!c.done && c.stack.Count > 0)
			{
				IEnumerator top = c.stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e, c.owner);
					Finish(c);
					return;
				}
				if (c.done)
				{
					return;
				}
				if (!moved)
				{
					c.stack.Pop();
					continue;
				}
				object y = top.Current;
				IEnumerator nested = y as IEnumerator;
				if (nested != null)
				{
					c.stack.Push(nested);
					continue;
				}
				if (top is CustomYieldInstruction)
				{
					y = null;
				}
				c.waitingOn = y;
				c.waitFrame = Time.frameCount;
				WaitForSeconds wfs = y as WaitForSeconds;
				if (wfs != null)
				{
					c.waitUntil = Time.time + wfs.seconds;
				}
				return;
			}
			if (!c.done)
			{
				Finish(c);
			}
		}
	}
}
