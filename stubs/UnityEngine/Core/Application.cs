// Stand-in for the Unity engine: Application, its folders (from settings) and platform.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11
	}

	public enum SystemLanguage
	{
		English = 10
	}

	public static class Application
	{
		static string cachedDataPath;

		// Folder for saves and preferences: setting PERSISTENT_DATA_PATH, else "persistent" in the current directory.
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path))
				{
					path = Path.Combine(Directory.GetCurrentDirectory(), "persistent");
				}
				path = Path.GetFullPath(path);
				Directory.CreateDirectory(path);
				return path;
			}
		}

		// The game's asset folder: setting UNITY_DATA_PATH, else the repository's src folder.
		public static string dataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
				if (!string.IsNullOrEmpty(path))
				{
					return Path.GetFullPath(path);
				}
				if (cachedDataPath == null)
				{
					cachedDataPath = FindSrc(AppContext.BaseDirectory) ?? FindSrc(Directory.GetCurrentDirectory()) ?? Path.Combine(Directory.GetCurrentDirectory(), "src");
				}
				return cachedDataPath;
			}
		}

		static string FindSrc(string start)
		{
			for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
			{
				string candidate = Path.Combine(dir.FullName, "src");
				if (Directory.Exists(Path.Combine(candidate, "Assets")))
				{
					return candidate;
				}
			}
			return null;
		}

		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.Android; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static string bundleIdentifier
		{
			get { return "com.example.arenagame"; }
		}

		public static SystemLanguage systemLanguage
		{
			get { return SystemLanguage.English; }
		}

		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}
	}
}
