// Stand-in for the Unity engine: Camera with a plain orthographic screen mapping.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	public class Camera : Behaviour
	{
		public bool orthographic { get; set; } = true;
		public float orthographicSize { get; set; } = 5f;
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public RenderTexture targetTexture { get; set; }

		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (Camera camera in Live())
				{
					if (camera.CompareTag("MainCamera"))
					{
						return camera;
					}
					if (first == null)
					{
						first = camera;
					}
				}
				return first;
			}
		}

		public static Camera[] allCameras => Live().ToArray();

		public static int allCamerasCount => Live().Count;

		private static List<Camera> Live()
		{
			List<Camera> list = new List<Camera>();
			foreach (Camera camera in FindObjectsOfType<Camera>())
			{
				if (camera.isActiveAndEnabled)
				{
					list.Add(camera);
				}
			}
			return list.OrderBy(c => c.depth).ToList();
		}

		public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
		public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

		public float aspect
		{
			get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; }
		}

		private Vector2 HalfExtents()
		{
			return new Vector2(orthographicSize * aspect, orthographicSize);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 camera = transform.position;
			Vector2 half = HalfExtents();
			return new Vector3((position.x - camera.x) / (2f * half.x) + 0.5f, (position.y - camera.y) / (2f * half.y) + 0.5f, position.z - camera.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector3 camera = transform.position;
			Vector2 half = HalfExtents();
			return new Vector3(camera.x + (position.x - 0.5f) * 2f * half.x, camera.y + (position.y - 0.5f) * 2f * half.y, camera.z + position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			return new Vector3(pixelWidth > 0 ? position.x / pixelWidth : 0f, pixelHeight > 0 ? position.y / pixelHeight : 0f, position.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			return new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
		}

		public void Render()
		{
			if (targetTexture != null && (clearFlags == CameraClearFlags.SolidColor || clearFlags == CameraClearFlags.Skybox))
			{
				for (int i = 0; i < targetTexture.pixels.Length; i++)
				{
					targetTexture.pixels[i] = backgroundColor;
				}
			}
		}
	}
}
