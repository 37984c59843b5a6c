// Stand-in for GoKit: ease types and their ease functions.
using System;

public enum GoEaseType
{
	Linear,
	SineIn,
	SineOut,
	SineInOut,
	QuadOut,
	QuadInOut,
	CircOut,
	BackOut
}

public static class GoEaseSinusoidal
{
	public static float EaseIn(float t, float b, float c, float d)
	{
		return -c * (float)Math.Cos(t / d * (Math.PI / 2)) + c + b;
	}

	public static float EaseOut(float t, float b, float c, float d)
	{
		return c * (float)Math.Sin(t / d * (Math.PI / 2)) + b;
	}

	public static float EaseInOut(float t, float b, float c, float d)
	{
		return -c / 2f * ((float)Math.Cos(Math.PI * t / d) - 1f) + b;
	}
}

public static class GoTweenUtils
{
	public static Func<float, float, float, float, float> easeFunctionForType(GoEaseType easeType, GoTween tween)
	{
		switch (easeType)
		{
			case GoEaseType.SineIn:
				return GoEaseSinusoidal.EaseIn;
			case GoEaseType.SineOut:
				return GoEaseSinusoidal.EaseOut;
			case GoEaseType.SineInOut:
				return GoEaseSinusoidal.EaseInOut;
			case GoEaseType.QuadOut:
				return quadOut;
			case GoEaseType.QuadInOut:
				return quadInOut;
			case GoEaseType.CircOut:
				return circOut;
			case GoEaseType.BackOut:
				return backOut;
			default:
				return linear;
		}
	}

	private static float linear(float t, float b, float c, float d)
	{
		return c * t / d + b;
	}

	private static float quadOut(float t, float b, float c, float d)
	{
		t /= d;
		return -c * t * (t - 2f) + b;
	}

	private static float quadInOut(float t, float b, float c, float d)
	{
		t /= d / 2f;
		if (t < 1f)
		{
			return c / 2f * t * t + b;
		}
		t -= 1f;
		return -c / 2f * (t * (t - 2f) - 1f) + b;
	}

	private static float circOut(float t, float b, float c, float d)
	{
		t = t / d - 1f;
		return c * (float)Math.Sqrt(Math.Max(0f, 1f - t * t)) + b;
	}

	private static float backOut(float t, float b, float c, float d)
	{
		const float s = 1.70158f;
		t = t / d - 1f;
		return c * (t * t * ((s + 1f) * t + s) + 1f) + b;
	}
}
