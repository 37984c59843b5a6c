// Stand-in for the Unity engine: Gradient and its colour and alpha keys.
using System;

namespace UnityEngine
{
	public enum GradientMode
	{
		Blend,
		Fixed
	}

	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time)
		{
			color = col;
			this.time = time;
		}
	}

	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time)
		{
			this.alpha = alpha;
			this.time = time;
		}
	}

	public class Gradient
	{
		private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public GradientMode mode { get; set; }

		public GradientColorKey[] colorKeys
		{
			get { return (GradientColorKey[])m_ColorKeys.Clone(); }
			set { SetKeys(value, m_AlphaKeys); }
		}

		public GradientAlphaKey[] alphaKeys
		{
			get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
			set { SetKeys(m_ColorKeys, value); }
		}

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			m_ColorKeys = colorKeys == null ? new GradientColorKey[0] : (GradientColorKey[])colorKeys.Clone();
			m_AlphaKeys = alphaKeys == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])alphaKeys.Clone();
			Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time));
			Array.Sort(m_AlphaKeys, (a, b) => a.time.CompareTo(b.time));
		}

		public Color Evaluate(float time)
		{
			time = Mathf.Clamp01(time);
			Color c = Color.white;
			float a = 1f;
			int n = m_ColorKeys.Length;
			if (n > 0)
			{
				c = m_ColorKeys[n - 1].color;
				if (time <= m_ColorKeys[0].time)
				{
					c = m_ColorKeys[0].color;
				}
				else
				{
					for (int i = 1; i < n; i++)
					{
						if (time <= m_ColorKeys[i].time)
						{
							GradientColorKey from = m_ColorKeys[i - 1];
							GradientColorKey to = m_ColorKeys[i];
							c = mode == GradientMode.Fixed ? to.color : Color.Lerp(from.color, to.color, Mathf.InverseLerp(from.time, to.time, time));
							break;
						}
					}
				}
			}
			int m = m_AlphaKeys.Length;
			if (m > 0)
			{
				a = m_AlphaKeys[m - 1].alpha;
				if (time <= m_AlphaKeys[0].time)
				{
					a = m_AlphaKeys[0].alpha;
				}
				else
				{
					for (int i = 1; i < m; i++)
					{
						if (time <= m_AlphaKeys[i].time)
						{
							GradientAlphaKey from = m_AlphaKeys[i - 1];
							GradientAlphaKey to = m_AlphaKeys[i];
							a = mode == GradientMode.Fixed ? to.alpha : Mathf.Lerp(from.alpha, to.alpha, Mathf.InverseLerp(from.time, to.time, time));
							break;
						}
					}
				}
			}
			return new Color(c.r, c.g, c.b, a);
		}
	}
}
