// Stand-in for the Unity engine: ParticleSystem, which keeps its settings and play state in time (nothing is drawn).
namespace UnityEngine
{
	public enum ParticleSystemCurveMode
	{
		Constant,
		Curve,
		TwoCurves,
		TwoConstants
	}

	public class ParticleSystem : Component
	{
		public struct MinMaxCurve
		{
			public ParticleSystemCurveMode mode;
			public float constantMin;
			public float constantMax;

			public MinMaxCurve(float constant)
			{
				mode = ParticleSystemCurveMode.Constant;
				constantMin = constant;
				constantMax = constant;
			}

			public MinMaxCurve(float min, float max)
			{
				mode = ParticleSystemCurveMode.TwoConstants;
				constantMin = min;
				constantMax = max;
			}

			public float constant
			{
				get { return constantMax; }
				set { constantMin = value; constantMax = value; }
			}

			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}

		public struct MinMaxGradient
		{
			public Color colorMin;
			public Color colorMax;

			public MinMaxGradient(Color color)
			{
				colorMin = color;
				colorMax = color;
			}

			public MinMaxGradient(Color min, Color max)
			{
				colorMin = min;
				colorMax = max;
			}

			public Color color
			{
				get { return colorMax; }
				set { colorMin = value; colorMax = value; }
			}

			public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
		}

		public struct MainModule
		{
			private readonly ParticleSystem m_System;

			internal MainModule(ParticleSystem system)
			{
				m_System = system;
			}

			public bool loop
			{
				get { return m_System.m_Loop; }
				set { m_System.m_Loop = value; }
			}

			public float duration
			{
				get { return m_System.m_Duration; }
				set { m_System.m_Duration = value; }
			}

			public MinMaxCurve startLifetime
			{
				get { return m_System.m_StartLifetime; }
				set { m_System.m_StartLifetime = value; }
			}

			public MinMaxGradient startColor
			{
				get { return m_System.m_StartColor; }
				set { m_System.m_StartColor = value; }
			}

			public float simulationSpeed
			{
				get { return m_System.m_SimulationSpeed; }
				set { m_System.m_SimulationSpeed = value; }
			}

			public bool playOnAwake
			{
				get { return m_System.m_PlayOnAwake; }
				set { m_System.m_PlayOnAwake = value; }
			}
		}

		private bool m_Loop = true;
		private float m_Duration = 5f;
		private MinMaxCurve m_StartLifetime = new MinMaxCurve(5f);
		private MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
		private float m_SimulationSpeed = 1f;
		private bool m_PlayOnAwake = true;

		private bool m_Playing;
		private bool m_Paused;
		private float m_Elapsed;
		private float m_ResumedAt;
		private float m_StoppedAt = float.NegativeInfinity;
		private float m_LastEmitAt = float.NegativeInfinity;

		public ParticleSystem()
		{
			if (m_PlayOnAwake)
			{
				Play(false);
			}
		}

		public MainModule main => new MainModule(this);

		private float Now => Time.time;

		private float Speed => System.Math.Max(m_SimulationSpeed, 0.0001f);

		private float Elapsed => m_Paused || !m_Playing ? m_Elapsed : m_Elapsed + (Now - m_ResumedAt) * m_SimulationSpeed;

		private bool Emitting => m_Playing && (m_Loop || Elapsed < m_Duration);

		public float time
		{
			get
			{
				float t = Elapsed;
				return m_Loop && m_Duration > 0f ? t % m_Duration : System.Math.Min(t, m_Duration);
			}
			set
			{
				m_Elapsed = value;
				m_ResumedAt = Now;
			}
		}

		public bool isPlaying => m_Playing && !m_Paused && IsAlive(false);
		public bool isPaused => m_Paused;
		public bool isStopped => !m_Playing && !IsAlive(false);
		public bool isEmitting => Emitting && !m_Paused;

		public int particleCount => IsAlive(false) ? 1 : 0;

		public void Play()
		{
			Play(true);
		}

		public void Play(bool withChildren)
		{
			if (m_Paused)
			{
				m_Paused = false;
				m_ResumedAt = Now;
			}
			else if (!m_Playing)
			{
				m_Playing = true;
				m_Elapsed = 0f;
				m_ResumedAt = Now;
			}
			if (withChildren)
			{
				foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>())
				{
					if (child != this)
					{
						child.Play(false);
					}
				}
			}
		}

		public void Stop()
		{
			Stop(true);
		}

		public void Stop(bool withChildren)
		{
			if (m_Playing)
			{
				float over = m_Loop ? 0f : System.Math.Max(0f, Elapsed - m_Duration) / Speed;
				m_StoppedAt = Now - over;
				m_Elapsed = Elapsed;
			}
			m_Playing = false;
			m_Paused = false;
			if (withChildren)
			{
				foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>())
				{
					if (child != this)
					{
						child.Stop(false);
					}
				}
			}
		}

		public void Pause()
		{
			if (m_Playing && !m_Paused)
			{
				m_Elapsed = Elapsed;
				m_Paused = true;
			}
		}

		public void Clear()
		{
			m_StoppedAt = float.NegativeInfinity;
			m_LastEmitAt = float.NegativeInfinity;
			if (m_Playing)
			{
				m_Elapsed = Elapsed;
				m_ResumedAt = Now;
			}
		}

		public void Emit(int count)
		{
			if (count > 0)
			{
				m_LastEmitAt = Now;
			}
		}

		public bool IsAlive()
		{
			return IsAlive(true);
		}

		public bool IsAlive(bool withChildren)
		{
			float simLifetime = System.Math.Max(m_StartLifetime.constantMin, m_StartLifetime.constantMax);
			float lifetime = simLifetime / Speed;
			bool alive;
			if (m_Playing)
			{
				alive = m_Paused || m_Loop || Elapsed < m_Duration + simLifetime;
			}
			else
			{
				alive = Now < m_StoppedAt + lifetime;
			}
			alive = alive || Now < m_LastEmitAt + lifetime;
			if (!alive && withChildren)
			{
				foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>())
				{
					if (child != this && child.IsAlive(false))
					{
						return true;
					}
				}
			}
			return alive;
		}
	}

	public class ParticleSystemRenderer : Renderer
	{
	}
}
