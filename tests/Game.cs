using System;
using System.IO;
using UnityEngine;

// Starts the game as the host does, in a fresh data folder unless one is given.
public static class Game
{
	public static CombatTestScene Start(string dataPath = null)
	{
		EngineLoop.Reset();
		Environment.SetEnvironmentVariable("UNITY_DATA_PATH", Path.Combine(SourceFolder(), "..", "src"));
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dataPath ?? NewDataPath());
		Host.Boot();
		return Host.OpenCombatTestScene();
	}

	static string SourceFolder([System.Runtime.CompilerServices.CallerFilePath] string file = "")
	{
		return Path.GetDirectoryName(file);
	}

	public static string NewDataPath()
	{
		return Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
	}

	// Suspends the app as a player leaving it. The game skips the pause save while another save waits for the backend's answer, so that answer lands first.
	public static void Leave()
	{
		while (IdleEngine.Modules.SaveManager.instance.IsSaving)
		{
			Wait(1f / 30f);
		}
		EngineLoop.SendApplicationPause(true);
	}

	public static void Wait(float seconds)
	{
		Host.Play("wait " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture));
	}
}
