// Stand-in for GoKit: tweens, chains and flows, timed by the Go manager.
using System;
using System.Collections.Generic;

public abstract class AbstractGoTween
{
	private Action<AbstractGoTween> _onComplete;
	private bool _completionFired;

	public GoTweenState state { get; protected set; }
	public float duration { get; protected set; }
	public float delay { get; protected set; }
	public int iterations { get; protected set; }
	public GoLoopType loopType { get; protected set; }
	public float timeScale { get; set; }
	public bool autoRemoveOnComplete { get; set; }
	public float totalElapsedTime { get; protected set; }

	protected AbstractGoTween()
	{
		timeScale = 1f;
		iterations = 1;
		autoRemoveOnComplete = true;
	}

	internal float totalDuration
	{
		get { return iterations < 0 ? float.PositiveInfinity : delay + iterations * duration; }
	}

	public void setOnCompleteHandler(Action<AbstractGoTween> onComplete)
	{
		_onComplete = onComplete;
	}

	public void play()
	{
		if (state != GoTweenState.Destroyed && state != GoTweenState.Complete)
		{
			state = GoTweenState.Running;
		}
	}

	public void pause()
	{
		if (state == GoTweenState.Running)
		{
			state = GoTweenState.Paused;
		}
	}

	public void complete()
	{
		if (iterations < 0 || state == GoTweenState.Destroyed || state == GoTweenState.Complete)
		{
			return;
		}
		totalElapsedTime = totalDuration;
	}

	public virtual void destroy()
	{
		state = GoTweenState.Destroyed;
		Go.removeTween(this);
	}

	internal bool update(float deltaTime)
	{
		totalElapsedTime += deltaTime * timeScale;
		return advanceTo(totalElapsedTime);
	}

	internal bool advanceTo(float time)
	{
		if (time < delay || state == GoTweenState.Destroyed)
		{
			return false;
		}
		float local = time - delay;
		bool finished = iterations >= 0 && local >= iterations * duration;
		int iteration;
		float iterationTime;
		if (finished)
		{
			iteration = Math.Max(iterations - 1, 0);
			iterationTime = duration;
		}
		else if (duration > 0f)
		{
			iteration = (int)(local / duration);
			iterationTime = local - iteration * duration;
		}
		else
		{
			iteration = 0;
			iterationTime = 0f;
		}
		if (loopType == GoLoopType.PingPong && iteration % 2 == 1)
		{
			iterationTime = duration - iterationTime;
		}
		applyAt(iterationTime, iteration);
		if (!finished || _completionFired)
		{
			return false;
		}
		_completionFired = true;
		state = GoTweenState.Complete;
		onFinished();
		if (_onComplete != null)
		{
			_onComplete(this);
		}
		return true;
	}

	internal void restart()
	{
		_completionFired = false;
		totalElapsedTime = 0f;
		if (state == GoTweenState.Complete)
		{
			state = GoTweenState.Running;
		}
	}

	protected abstract void applyAt(float iterationTime, int iteration);

	protected virtual void onFinished()
	{
	}

	internal abstract bool containsTweenTarget(object target);

	internal virtual bool hasLostTarget()
	{
		return false;
	}
}

public class GoTween : AbstractGoTween
{
	private readonly List<AbstractTweenProperty> _properties = new List<AbstractTweenProperty>();
	private readonly Func<float, float, float, float, float> _ease;
	private bool _prepared;

	public object target { get; private set; }
	public GoEaseType easeType { get; private set; }

	public GoTween(object target, float duration, GoTweenConfig config, Action<AbstractGoTween> onComplete = null)
	{
		this.target = target;
		this.duration = duration;
		delay = config.delay;
		iterations = config.iterations;
		loopType = config.loopType;
		easeType = config.easeType;
		_ease = GoTweenUtils.easeFunctionForType(easeType, this);
		foreach (AbstractTweenProperty property in config.tweenProperties)
		{
			_properties.Add(property.copy());
		}
		setOnCompleteHandler(onComplete ?? config.onCompleteHandler);
		state = GoTweenState.Running;
	}

	protected override void applyAt(float iterationTime, int iteration)
	{
		if (hasLostTarget())
		{
			return;
		}
		if (!_prepared)
		{
			_prepared = true;
			foreach (AbstractTweenProperty property in _properties)
			{
				property.prepare(target);
			}
		}
		float t = duration > 0f ? _ease(iterationTime, 0f, 1f, duration) : 1f;
		foreach (AbstractTweenProperty property in _properties)
		{
			property.apply(t);
		}
	}

	protected override void onFinished()
	{
		if (hasLostTarget())
		{
			return;
		}
		foreach (AbstractTweenProperty property in _properties)
		{
			property.finish();
		}
	}

	internal override bool containsTweenTarget(object target)
	{
		return ReferenceEquals(this.target, target);
	}

	internal override bool hasLostTarget()
	{
		UnityEngine.Object unityObject = target as UnityEngine.Object;
		return target == null || (unityObject is object && unityObject == null);
	}
}

public abstract class AbstractGoTweenCollection : AbstractGoTween
{
	private struct Item
	{
		public float start;
		public AbstractGoTween tween;
	}

	private readonly List<Item> _items = new List<Item>();
	private int _lastIteration;

	protected AbstractGoTweenCollection(GoTweenCollectionConfig config)
	{
		iterations = config.iterations;
		loopType = config.loopType;
		state = GoTweenState.Paused;
		Go.addTween(this);
	}

	protected void add(float start, AbstractGoTween tween)
	{
		Go.removeTween(tween);
		int index = _items.Count;
		while (index > 0 && _items[index - 1].start > start)
		{
			index--;
		}
		_items.Insert(index, new Item { start = start, tween = tween });
		float end = start + tween.totalDuration;
		if (!float.IsInfinity(end) && end > duration)
		{
			duration = end;
		}
	}

	protected void extendTo(float end)
	{
		if (end > duration)
		{
			duration = end;
		}
	}

	protected override void applyAt(float iterationTime, int iteration)
	{
		if (iteration != _lastIteration)
		{
			_lastIteration = iteration;
			foreach (Item item in _items)
			{
				item.tween.restart();
			}
		}
		foreach (Item item in _items)
		{
			if (iterationTime >= item.start && item.tween.state != GoTweenState.Destroyed && !item.tween.hasLostTarget())
			{
				item.tween.advanceTo(Math.Min(iterationTime - item.start, item.tween.totalDuration));
			}
		}
	}

	internal override bool containsTweenTarget(object target)
	{
		foreach (Item item in _items)
		{
			if (item.tween.containsTweenTarget(target))
			{
				return true;
			}
		}
		return false;
	}

	public override void destroy()
	{
		base.destroy();
		foreach (Item item in _items)
		{
			item.tween.destroy();
		}
	}
}

public class GoTweenChain : AbstractGoTweenCollection
{
	private float _end;

	public GoTweenChain() : this(new GoTweenCollectionConfig())
	{
	}

	public GoTweenChain(GoTweenCollectionConfig config) : base(config)
	{
	}

	public GoTweenChain append(AbstractGoTween tween)
	{
		add(_end, tween);
		_end += tween.totalDuration;
		return this;
	}

	public GoTweenChain appendDelay(float delay)
	{
		_end += delay;
		extendTo(_end);
		return this;
	}
}

public class GoTweenFlow : AbstractGoTweenCollection
{
	public GoTweenFlow() : this(new GoTweenCollectionConfig())
	{
	}

	public GoTweenFlow(GoTweenCollectionConfig config) : base(config)
	{
	}

	public GoTweenFlow insert(float startTime, AbstractGoTween tween)
	{
		add(startTime, tween);
		return this;
	}
}

public class GoTweenCollectionConfig
{
	public int iterations = 1;
	public GoLoopType loopType;

	public GoTweenCollectionConfig setIterations(int iterations)
	{
		this.iterations = iterations;
		return this;
	}

	public GoTweenCollectionConfig setIterations(int iterations, GoLoopType loopType)
	{
		this.iterations = iterations;
		this.loopType = loopType;
		return this;
	}
}
