// Stand-in for the Unity engine: Screen (a 1080x1920 portrait phone) and SystemInfo.
using System;
using System.IO;

namespace UnityEngine
{
	public enum ScreenOrientation
	{
		Portrait = 1
	}

	public static class Screen
	{
		public static int width
		{
			get { return 1080; }
		}

		public static int height
		{
			get { return 1920; }
		}

		public static float dpi
		{
			get { return 420f; }
		}

		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
	}

	public static class SystemInfo
	{
		// A GUID kept in device_id under persistentDataPath, so it stays the same for one save folder.
		public static string deviceUniqueIdentifier
		{
			get
			{
				string path = Path.Combine(Application.persistentDataPath, "device_id");
				if (File.Exists(path))
				{
					string id = File.ReadAllText(path).Trim();
					if (id.Length > 0)
					{
						return id;
					}
				}
				string created = Guid.NewGuid().ToString("N");
				File.WriteAllText(path, created);
				return created;
			}
		}

		public static string deviceModel
		{
			get { return "Stand-in device (" + Environment.MachineName + ")"; }
		}

		public static string operatingSystem
		{
			get { return "Android OS 10 / API-29 (" + Environment.OSVersion.VersionString + ")"; }
		}

		public static int processorCount
		{
			get { return Environment.ProcessorCount; }
		}

		public static int processorFrequency
		{
			get { return 2000; }
		}

		public static int systemMemorySize
		{
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
		}

		public static int graphicsShaderLevel
		{
			get { return 50; }
		}
	}
}
