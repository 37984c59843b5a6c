// Stand-in for the Unity engine: audio clips and sources, which keep their state and play silently in time.
namespace UnityEngine
{
	public enum AudioDataLoadState
	{
		Unloaded,
		Loading,
		Loaded,
		Failed
	}

	public sealed class AudioClip : Object
	{
		internal AudioClip()
		{
			loadState = AudioDataLoadState.Loaded;
		}

		internal AudioClip(string name, float length)
		{
			this.name = name;
			this.length = length;
			loadState = AudioDataLoadState.Loaded;
		}

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip(name, (float)lengthSamples / frequency);
		}

		public float length { get; private set; }
		public AudioDataLoadState loadState { get; private set; }

		public bool LoadAudioData()
		{
			loadState = AudioDataLoadState.Loaded;
			return true;
		}

		public bool UnloadAudioData()
		{
			loadState = AudioDataLoadState.Unloaded;
			return true;
		}
	}

	public sealed class AudioSource : Behaviour
	{
		private bool m_Playing;
		private bool m_Paused;
		private float m_StartTime;
		private float m_Offset;
		private float m_OneShotEnd = float.NegativeInfinity;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public int priority { get; set; } = 128;
		public bool playOnAwake { get; set; } = true;

		private static float Now => Time.unscaledTime;

		private float Elapsed
		{
			get
			{
				if (!m_Playing)
				{
					return 0f;
				}
				if (m_Paused)
				{
					return m_Offset;
				}
				return m_Offset + (Now - m_StartTime) * System.Math.Abs(pitch);
			}
		}

		public float time
		{
			get
			{
				float t = Elapsed;
				if (t < 0f || clip == null)
				{
					return 0f;
				}
				if (loop && clip.length > 0f)
				{
					return t % clip.length;
				}
				return System.Math.Min(t, clip.length);
			}
			set
			{
				m_Offset = value;
				m_StartTime = Now;
			}
		}

		public bool isPlaying
		{
			get
			{
				if (Now < m_OneShotEnd)
				{
					return true;
				}
				if (!m_Playing || m_Paused || clip == null)
				{
					return false;
				}
				return loop || Elapsed < clip.length;
			}
		}

		public void Play()
		{
			PlayDelayed(0f);
		}

		public void PlayDelayed(float delay)
		{
			m_Playing = true;
			m_Paused = false;
			m_Offset = 0f;
			m_StartTime = Now + delay;
		}

		public void PlayOneShot(AudioClip clip)
		{
			PlayOneShot(clip, 1f);
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip != null && pitch != 0f)
			{
				m_OneShotEnd = System.Math.Max(m_OneShotEnd, Now + clip.length / System.Math.Abs(pitch));
			}
		}

		public void Stop()
		{
			m_Playing = false;
			m_Paused = false;
			m_Offset = 0f;
			m_OneShotEnd = float.NegativeInfinity;
		}

		public void Pause()
		{
			if (m_Playing && !m_Paused)
			{
				m_Offset = Elapsed;
				m_Paused = true;
			}
		}

		public void UnPause()
		{
			if (m_Playing && m_Paused)
			{
				m_Paused = false;
				m_StartTime = Now;
			}
		}
	}
}
