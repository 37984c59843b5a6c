// Stand-in for the Unity engine: textures, render textures, sprites, materials and shaders, which hold their values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Texture : Object
	{
		internal Color[] pixels = new Color[0];
		private int m_Width;
		private int m_Height;

		internal void Resize(int width, int height, Color fill)
		{
			m_Width = Math.Max(0, width);
			m_Height = Math.Max(0, height);
			pixels = new Color[m_Width * m_Height];
			for (int i = 0; i < pixels.Length; i++)
			{
				pixels[i] = fill;
			}
		}

		public virtual int width
		{
			get { return m_Width; }
			set { Resize(value, m_Height, Color.clear); }
		}

		public virtual int height
		{
			get { return m_Height; }
			set { Resize(m_Width, value, Color.clear); }
		}
	}

	public class Texture2D : Texture
	{
		private static Texture2D s_White;

		public Texture2D(int width, int height)
		{
			Resize(width, height, new Color(0.8f, 0.8f, 0.8f, 0.8f));
		}

		public static Texture2D whiteTexture
		{
			get
			{
				if (s_White == null)
				{
					s_White = new Texture2D(4, 4);
					s_White.Resize(4, 4, Color.white);
					s_White.name = "UnityWhite";
				}
				return s_White;
			}
		}

		public void ReadPixels(Rect source, int destX, int destY)
		{
			RenderTexture from = RenderTexture.active;
			if (from == null)
			{
				return;
			}
			int sx = (int)source.x;
			int sy = (int)source.y;
			for (int y = 0; y < (int)source.height; y++)
			{
				for (int x = 0; x < (int)source.width; x++)
				{
					int fx = sx + x;
					int fy = sy + y;
					int tx = destX + x;
					int ty = destY + y;
					if (fx < 0 || fy < 0 || fx >= from.width || fy >= from.height || tx < 0 || ty < 0 || tx >= width || ty >= height)
					{
						continue;
					}
					pixels[ty * width + tx] = from.pixels[fy * from.width + fx];
				}
			}
		}

		public void Apply()
		{
		}
	}

	public class RenderTexture : Texture
	{
		private static readonly List<RenderTexture> s_Pool = new List<RenderTexture>();

		public RenderTexture(int width, int height, int depth)
		{
			Resize(width, height, Color.clear);
			this.depth = depth;
		}

		public static RenderTexture active { get; set; }

		public int depth { get; set; }

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
		{
			for (int i = 0; i < s_Pool.Count; i++)
			{
				RenderTexture rt = s_Pool[i];
				if (rt.width == width && rt.height == height && rt.depth == depthBuffer)
				{
					s_Pool.RemoveAt(i);
					return rt;
				}
			}
			return new RenderTexture(width, height, depthBuffer);
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp != null && !s_Pool.Contains(temp))
			{
				s_Pool.Add(temp);
			}
		}
	}

	public sealed class Sprite : Object
	{
		private Sprite()
		{
		}

		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			Sprite sprite = new Sprite();
			sprite.texture = texture;
			sprite.rect = rect;
			sprite.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			sprite.pixelsPerUnit = pixelsPerUnit;
			return sprite;
		}
	}

	public sealed class Shader : Object
	{
		private static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();
		private static readonly List<string> s_PropertyNames = new List<string>();
		private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

		private Shader()
		{
		}

		public static Shader Find(string name)
		{
			if (name == null)
			{
				return null;
			}
			Shader shader;
			if (!s_Shaders.TryGetValue(name, out shader))
			{
				shader = new Shader();
				shader.name = name;
				s_Shaders[name] = shader;
			}
			return shader;
		}

		public static int PropertyToID(string name)
		{
			int id;
			if (!s_PropertyIds.TryGetValue(name, out id))
			{
				id = s_PropertyNames.Count;
				s_PropertyNames.Add(name);
				s_PropertyIds[name] = id;
			}
			return id;
		}
	}

	public class Material : Object
	{
		private sealed class Properties
		{
			public Material owner;
			public Dictionary<int, float> floats = new Dictionary<int, float>();
			public Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
			public Dictionary<int, Texture> textures = new Dictionary<int, Texture>();

			public Properties CopyFor(Material material)
			{
				Properties copy = new Properties();
				copy.owner = material;
				copy.floats = new Dictionary<int, float>(floats);
				copy.vectors = new Dictionary<int, Vector4>(vectors);
				copy.textures = new Dictionary<int, Texture>(textures);
				return copy;
			}
		}

		private Properties m_Properties;

		public Material(Shader shader)
		{
			this.shader = shader;
			m_Properties = new Properties();
			m_Properties.owner = this;
			renderQueue = 2000;
			if (shader != null)
			{
				name = shader.name;
			}
		}

		public Material(Material source)
		{
			shader = source.shader;
			renderQueue = source.renderQueue;
			name = source.name;
			m_Properties = source.m_Properties.CopyFor(this);
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; }

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		private Properties Writable()
		{
			if (m_Properties.owner != this)
			{
				m_Properties = m_Properties.CopyFor(this);
			}
			return m_Properties;
		}

		public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));

		public bool HasProperty(int nameID)
		{
			return m_Properties.floats.ContainsKey(nameID) || m_Properties.vectors.ContainsKey(nameID) || m_Properties.textures.ContainsKey(nameID);
		}

		public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
		public void SetFloat(int nameID, float value) => Writable().floats[nameID] = value;
		public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));

		public float GetFloat(int nameID)
		{
			float value;
			return m_Properties.floats.TryGetValue(nameID, out value) ? value : 0f;
		}

		public void SetInt(string name, int value) => SetFloat(name, value);
		public void SetInt(int nameID, int value) => SetFloat(nameID, value);
		public int GetInt(string name) => (int)GetFloat(name);
		public int GetInt(int nameID) => (int)GetFloat(nameID);

		public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
		public void SetVector(int nameID, Vector4 value) => Writable().vectors[nameID] = value;
		public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));

		public Vector4 GetVector(int nameID)
		{
			Vector4 value;
			return m_Properties.vectors.TryGetValue(nameID, out value) ? value : Vector4.zero;
		}

		public void SetColor(string name, Color value) => SetVector(name, value);
		public void SetColor(int nameID, Color value) => SetVector(nameID, value);
		public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));

		public Color GetColor(int nameID)
		{
			Vector4 value;
			return m_Properties.vectors.TryGetValue(nameID, out value) ? (Color)value : Color.white;
		}

		public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
		public void SetTexture(int nameID, Texture value) => Writable().textures[nameID] = value;
		public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));

		public Texture GetTexture(int nameID)
		{
			Texture value;
			return m_Properties.textures.TryGetValue(nameID, out value) ? value : null;
		}
	}
}
