// Stand-in for GoKit: the Go tween manager, which advances its tweens from a hidden GameObject's Update.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum GoTweenState
{
	Running,
	Paused,
	Complete,
	Destroyed
}

public enum GoLoopType
{
	RestartFromBeginning,
	PingPong
}

public class Go : MonoBehaviour
{
	private static Go _instance;
	private static readonly List<AbstractGoTween> _tweens = new List<AbstractGoTween>();

	private static void ensureRunner()
	{
		if (_instance == null)
		{
			GameObject host = new GameObject("GoKit");
			host.hideFlags = HideFlags.HideAndDontSave;
			DontDestroyOnLoad(host);
			_instance = host.AddComponent<Go>();
		}
	}

	public static GoTween to(object target, float duration, GoTweenConfig config)
	{
		GoTween tween = new GoTween(target, duration, config);
		addTween(tween);
		return tween;
	}

	public static void addTween(AbstractGoTween tween)
	{
		if (tween == null || tween.state == GoTweenState.Destroyed || _tweens.Contains(tween))
		{
			return;
		}
		_tweens.Add(tween);
		ensureRunner();
	}

	public static bool removeTween(AbstractGoTween tween)
	{
		return _tweens.Remove(tween);
	}

	public static void killAllTweensWithTarget(object target)
	{
		foreach (AbstractGoTween tween in _tweens.ToArray())
		{
			if (tween.containsTweenTarget(target))
			{
				tween.destroy();
			}
		}
	}

	private void Update()
	{
		float deltaTime = Time.deltaTime;
		foreach (AbstractGoTween tween in _tweens.ToArray())
		{
			if (tween.state == GoTweenState.Destroyed)
			{
				_tweens.Remove(tween);
				continue;
			}
			if (tween.state != GoTweenState.Running)
			{
				continue;
			}
			if (tween.hasLostTarget())
			{
				tween.destroy();
				continue;
			}
			try
			{
				if (tween.update(deltaTime) && tween.autoRemoveOnComplete)
				{
					_tweens.Remove(tween);
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				tween.destroy();
			}
		}
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}
}
