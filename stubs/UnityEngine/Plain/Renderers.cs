// Stand-in for the Unity engine: renderers, mesh filter and mesh, which hold their values.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		private static readonly List<string> s_SortingLayers = new List<string> { "Default" };

		private Material m_SharedMaterial;
		private Material[] m_SharedMaterials = new Material[0];
		private bool m_MaterialInstanced;

		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public int sortingLayerID { get; set; }
		public bool isVisible => enabled && gameObject != null && gameObject.activeInHierarchy;

		public string sortingLayerName
		{
			get { return sortingLayerID >= 0 && sortingLayerID < s_SortingLayers.Count ? s_SortingLayers[sortingLayerID] : "Default"; }
			set
			{
				string name = string.IsNullOrEmpty(value) ? "Default" : value;
				if (!s_SortingLayers.Contains(name))
				{
					s_SortingLayers.Add(name);
				}
				sortingLayerID = s_SortingLayers.IndexOf(name);
			}
		}

		public Material sharedMaterial
		{
			get { return m_SharedMaterials.Length > 0 ? m_SharedMaterials[0] : m_SharedMaterial; }
			set
			{
				m_SharedMaterial = value;
				m_SharedMaterials = new Material[] { value };
				m_MaterialInstanced = false;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_SharedMaterials.Clone(); }
			set
			{
				m_SharedMaterials = value == null ? new Material[0] : (Material[])value.Clone();
				m_SharedMaterial = m_SharedMaterials.Length > 0 ? m_SharedMaterials[0] : null;
				m_MaterialInstanced = false;
			}
		}

		public Material material
		{
			get
			{
				InstanceMaterials();
				return sharedMaterial;
			}
			set
			{
				sharedMaterial = value;
				m_MaterialInstanced = true;
			}
		}

		public Material[] materials
		{
			get
			{
				InstanceMaterials();
				return sharedMaterials;
			}
			set
			{
				sharedMaterials = value;
				m_MaterialInstanced = true;
			}
		}

		private void InstanceMaterials()
		{
			if (m_MaterialInstanced)
			{
				return;
			}
			if (m_SharedMaterials.Length == 0)
			{
				m_SharedMaterials = new Material[] { new Material(Shader.Find("Default")) };
			}
			for (int i = 0; i < m_SharedMaterials.Length; i++)
			{
				if (m_SharedMaterials[i] != null)
				{
					Material copy = new Material(m_SharedMaterials[i]);
					copy.name = m_SharedMaterials[i].name + " (Instance)";
					m_SharedMaterials[i] = copy;
				}
			}
			m_SharedMaterial = m_SharedMaterials[0];
			m_MaterialInstanced = true;
		}
	}

	public enum SpriteDrawMode
	{
		Simple,
		Sliced,
		Tiled
	}

	public class SpriteRenderer : Renderer
	{
		private Vector2 m_Size;
		private bool m_SizeSet;

		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		public bool flipY { get; set; }
		public SpriteDrawMode drawMode { get; set; }

		public Vector2 size
		{
			get
			{
				if (!m_SizeSet && sprite != null)
				{
					return sprite.rect.size / sprite.pixelsPerUnit;
				}
				return m_Size;
			}
			set
			{
				m_Size = value;
				m_SizeSet = true;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class MeshFilter : Component
	{
		private Mesh m_Mesh;

		public Mesh sharedMesh
		{
			get { return m_Mesh; }
			set { m_Mesh = value; }
		}

		public Mesh mesh
		{
			get
			{
				if (m_Mesh == null)
				{
					m_Mesh = new Mesh();
				}
				return m_Mesh;
			}
			set { m_Mesh = value; }
		}
	}

	public sealed class Mesh : Object
	{
		private Vector3[] m_Vertices = new Vector3[0];
		private Vector2[] m_Uv = new Vector2[0];
		private Color[] m_Colors = new Color[0];
		private int[] m_Triangles = new int[0];

		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set { m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])m_Uv.Clone(); }
			set { m_Uv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
		}

		public Color[] colors
		{
			get { return (Color[])m_Colors.Clone(); }
			set { m_Colors = value == null ? new Color[0] : (Color[])value.Clone(); }
		}

		public int[] triangles
		{
			get { return (int[])m_Triangles.Clone(); }
			set { m_Triangles = value == null ? new int[0] : (int[])value.Clone(); }
		}
	}
}
