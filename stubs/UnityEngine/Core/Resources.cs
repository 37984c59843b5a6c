// Stand-in for the Unity engine: Resources, text assets read from the Resources folders under Application.dataPath.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly string[] preferred = { ".json", ".csv", ".txt", ".bytes" };
		static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		static Dictionary<string, string> index;
		static string indexedRoot;

		static Dictionary<string, string> Index
		{
			get
			{
				string root = Application.dataPath;
				if (index != null && indexedRoot == root)
				{
					return index;
				}
				index = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				indexedRoot = root;
				if (Directory.Exists(root))
				{
					foreach (string dir in Directory.GetDirectories(root, "Resources", SearchOption.AllDirectories))
					{
						foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
						{
							string ext = Path.GetExtension(file).ToLowerInvariant();
							if (ext == ".cs" || ext == ".meta")
							{
								continue;
							}
							string rel = Path.GetRelativePath(dir, file).Replace('\\', '/');
							string key = rel.Substring(0, rel.Length - ext.Length);
							string existing;
							if (!index.TryGetValue(key, out existing) || Rank(ext) < Rank(Path.GetExtension(existing).ToLowerInvariant()))
							{
								index[key] = file;
							}
						}
					}
				}
				return index;
			}
		}

		static int Rank(string ext)
		{
			int i = Array.IndexOf(preferred, ext);
			return i < 0 ? preferred.Length : i;
		}

		// Stand-in only: the host supplies an asset that Load answers for this path; a GameObject becomes a prefab (out of the scene, never active).
		public static void Register(string path, Object asset)
		{
			registered[path] = asset;
			GameObject go = asset as GameObject;
			if (go != null && go.transform.parent == null)
			{
				go.MakeAsset();
			}
		}

		internal static void Clear()
		{
			registered.Clear();
		}

		static Object LoadAsset(string path, Type type)
		{
			Object given;
			if (path != null && registered.TryGetValue(path, out given) && given != null)
			{
				if (type.IsInstanceOfType(given))
				{
					return given;
				}
				GameObject go = given as GameObject;
				if (go != null && typeof(Component).IsAssignableFrom(type))
				{
					return go.GetComponent(type);
				}
				return null;
			}
			string file;
			if (path == null || !Index.TryGetValue(path.Replace('\\', '/'), out file))
			{
				return null;
			}
			if (!type.IsAssignableFrom(typeof(TextAsset)))
			{
				return null;
			}
			TextAsset asset = new TextAsset(File.ReadAllBytes(file));
			asset.name = Path.GetFileNameWithoutExtension(file);
			return asset;
		}

		public static Object Load(string path)
		{
			return LoadAsset(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return LoadAsset(path, typeof(T)) as T;
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			ResourceRequest request = new ResourceRequest();
			request.loaded = Load<T>(path);
			request.Begin();
			return request;
		}

		public static void UnloadAsset(Object assetToUnload)
		{
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			op.Begin();
			return op;
		}
	}
}
