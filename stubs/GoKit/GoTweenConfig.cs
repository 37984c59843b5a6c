// Stand-in for GoKit: tween configuration and the tweened properties (transform, RectTransform, float by name, shake).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public enum GoShakeType
{
	Position
}

public class GoTweenConfig
{
	private readonly List<AbstractTweenProperty> _tweenProperties = new List<AbstractTweenProperty>();

	public int iterations = 1;
	public GoLoopType loopType;
	public float delay;
	public GoEaseType easeType = GoEaseType.Linear;

	internal Action<AbstractGoTween> onCompleteHandler;

	internal List<AbstractTweenProperty> tweenProperties
	{
		get { return _tweenProperties; }
	}

	public GoTweenConfig addTweenProperty(AbstractTweenProperty tweenProp)
	{
		_tweenProperties.Add(tweenProp);
		return this;
	}

	public GoTweenConfig scale(float endValue, bool isRelative = false)
	{
		return scale(new Vector3(endValue, endValue, endValue), isRelative);
	}

	public GoTweenConfig scale(Vector3 endValue, bool isRelative = false)
	{
		return addTweenProperty(new TransformTweenProperty(TransformTweenProperty.Kind.LocalScale, endValue, isRelative));
	}

	public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false)
	{
		return addTweenProperty(new TransformTweenProperty(TransformTweenProperty.Kind.LocalPosition, endValue, isRelative));
	}

	public GoTweenConfig localRotation(Vector3 endValue, bool isRelative = false)
	{
		return addTweenProperty(new TransformTweenProperty(TransformTweenProperty.Kind.LocalEulers, endValue, isRelative));
	}

	public GoTweenConfig anchoredPosition(Vector2 endValue, bool isRelative = false)
	{
		return addTweenProperty(new TransformTweenProperty(TransformTweenProperty.Kind.AnchoredPosition, endValue, isRelative));
	}

	public GoTweenConfig anchorMin(Vector2 endValue, bool isRelative = false)
	{
		return addTweenProperty(new TransformTweenProperty(TransformTweenProperty.Kind.AnchorMin, endValue, isRelative));
	}

	public GoTweenConfig anchorMax(Vector2 endValue, bool isRelative = false)
	{
		return addTweenProperty(new TransformTweenProperty(TransformTweenProperty.Kind.AnchorMax, endValue, isRelative));
	}

	public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false)
	{
		return addTweenProperty(new FloatTweenProperty(propertyName, endValue, isRelative));
	}

	public GoTweenConfig shake(Vector3 shakeMagnitude, GoShakeType shakeType = GoShakeType.Position, int frameMod = 1, bool useLocalProperties = false)
	{
		return addTweenProperty(new ShakeTweenProperty(shakeMagnitude, frameMod, useLocalProperties));
	}

	public GoTweenConfig setEaseType(GoEaseType easeType)
	{
		this.easeType = easeType;
		return this;
	}

	public GoTweenConfig setDelay(float seconds)
	{
		delay = seconds;
		return this;
	}

	public GoTweenConfig setIterations(int iterations)
	{
		this.iterations = iterations;
		return this;
	}

	public GoTweenConfig setIterations(int iterations, GoLoopType loopType)
	{
		this.iterations = iterations;
		this.loopType = loopType;
		return this;
	}

	public GoTweenConfig onComplete(Action<AbstractGoTween> onComplete)
	{
		onCompleteHandler = onComplete;
		return this;
	}
}

public abstract class AbstractTweenProperty
{
	protected readonly bool isRelative;

	protected AbstractTweenProperty(bool isRelative)
	{
		this.isRelative = isRelative;
	}

	internal abstract void prepare(object target);

	internal abstract void apply(float t);

	internal virtual void finish()
	{
	}

	internal AbstractTweenProperty copy()
	{
		return (AbstractTweenProperty)MemberwiseClone();
	}

	protected static Transform transformOf(object target)
	{
		Transform transform = target as Transform;
		if (transform != null)
		{
			return transform;
		}
		Component component = target as Component;
		if (component != null)
		{
			return component.transform;
		}
		GameObject gameObject = target as GameObject;
		return gameObject != null ? gameObject.transform : null;
	}
}

internal sealed class TransformTweenProperty : AbstractTweenProperty
{
	internal enum Kind
	{
		LocalPosition,
		LocalScale,
		LocalEulers,
		AnchoredPosition,
		AnchorMin,
		AnchorMax
	}

	private readonly Kind _kind;
	private readonly Vector3 _endValue;
	private Transform _transform;
	private Vector3 _start;
	private Vector3 _end;

	public TransformTweenProperty(Kind kind, Vector3 endValue, bool isRelative) : base(isRelative)
	{
		_kind = kind;
		_endValue = endValue;
	}

	internal override void prepare(object target)
	{
		_transform = transformOf(target);
		bool needsRect = _kind == Kind.AnchoredPosition || _kind == Kind.AnchorMin || _kind == Kind.AnchorMax;
		if (_transform == null || (needsRect && !(_transform is RectTransform)))
		{
			Debug.LogWarning("GoKit: " + _kind + " cannot be tweened on " + target);
			_transform = null;
			return;
		}
		_start = read();
		_end = isRelative ? _start + _endValue : _endValue;
		if (_kind == Kind.LocalEulers)
		{
			_start = new Vector3(_end.x + deltaAngle(_start.x - _end.x), _end.y + deltaAngle(_start.y - _end.y), _end.z + deltaAngle(_start.z - _end.z));
		}
	}

	internal override void apply(float t)
	{
		if (_transform == null)
		{
			return;
		}
		write(_start + (_end - _start) * t);
	}

	private static float deltaAngle(float angle)
	{
		float result = (angle % 360f + 360f) % 360f;
		return result > 180f ? result - 360f : result;
	}

	private Vector3 read()
	{
		RectTransform rect = _transform as RectTransform;
		switch (_kind)
		{
			case Kind.LocalPosition:
				return _transform.localPosition;
			case Kind.LocalScale:
				return _transform.localScale;
			case Kind.LocalEulers:
				return _transform.localEulerAngles;
			case Kind.AnchoredPosition:
				return rect.anchoredPosition;
			case Kind.AnchorMin:
				return rect.anchorMin;
			default:
				return rect.anchorMax;
		}
	}

	private void write(Vector3 value)
	{
		RectTransform rect = _transform as RectTransform;
		switch (_kind)
		{
			case Kind.LocalPosition:
				_transform.localPosition = value;
				break;
			case Kind.LocalScale:
				_transform.localScale = value;
				break;
			case Kind.LocalEulers:
				_transform.localRotation = Quaternion.Euler(value);
				break;
			case Kind.AnchoredPosition:
				rect.anchoredPosition = value;
				break;
			case Kind.AnchorMin:
				rect.anchorMin = value;
				break;
			default:
				rect.anchorMax = value;
				break;
		}
	}
}

public class FloatTweenProperty : AbstractTweenProperty
{
	private readonly string _propertyName;
	private readonly float _endValue;
	private object _target;
	private PropertyInfo _property;
	private FieldInfo _field;
	private float _start;
	private float _end;

	public FloatTweenProperty(string propertyName, float endValue, bool isRelative = false) : base(isRelative)
	{
		_propertyName = propertyName;
		_endValue = endValue;
	}

	internal override void prepare(object target)
	{
		_target = target;
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		Type type = target.GetType();
		_property = type.GetProperty(_propertyName, flags);
		if (_property != null && (_property.PropertyType != typeof(float) || !_property.CanRead || !_property.CanWrite))
		{
			_property = null;
		}
		if (_property == null)
		{
			_field = type.GetField(_propertyName, flags);
			if (_field != null && _field.FieldType != typeof(float))
			{
				_field = null;
			}
		}
		if (_property == null && _field == null)
		{
			Debug.LogWarning("GoKit: " + type.Name + " has no float property named " + _propertyName);
			return;
		}
		_start = _property != null ? (float)_property.GetValue(target, null) : (float)_field.GetValue(target);
		_end = isRelative ? _start + _endValue : _endValue;
	}

	internal override void apply(float t)
	{
		float value = _start + (_end - _start) * t;
		if (_property != null)
		{
			_property.SetValue(_target, value, null);
		}
		else if (_field != null)
		{
			_field.SetValue(_target, value);
		}
	}
}

internal sealed class ShakeTweenProperty : AbstractTweenProperty
{
	private readonly Vector3 _magnitude;
	private readonly int _frameMod;
	private readonly bool _useLocal;
	private Transform _transform;
	private Vector3 _start;
	private int _frames;

	public ShakeTweenProperty(Vector3 magnitude, int frameMod, bool useLocal) : base(false)
	{
		_magnitude = magnitude;
		_frameMod = Math.Max(1, frameMod);
		_useLocal = useLocal;
	}

	internal override void prepare(object target)
	{
		_transform = transformOf(target);
		if (_transform != null)
		{
			_start = _useLocal ? _transform.localPosition : _transform.position;
		}
	}

	internal override void apply(float t)
	{
		if (_transform == null || _frames++ % _frameMod != 0)
		{
			return;
		}
		float strength = 1f - t;
		Vector3 offset = new Vector3(
			UnityEngine.Random.Range(-_magnitude.x, _magnitude.x) * strength,
			UnityEngine.Random.Range(-_magnitude.y, _magnitude.y) * strength,
			UnityEngine.Random.Range(-_magnitude.z, _magnitude.z) * strength);
		set(_start + offset);
	}

	internal override void finish()
	{
		if (_transform != null)
		{
			set(_start);
		}
	}

	private void set(Vector3 value)
	{
		if (_useLocal)
		{
			_transform.localPosition = value;
		}
		else
		{
			_transform.position = value;
		}
	}
}
