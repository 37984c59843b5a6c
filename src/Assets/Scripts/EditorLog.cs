/*
 * Logging entry points marked Conditional on UNITY_EDITOR, so in other builds the compiler drops
 * each call together with its argument expressions, such as string concatenations.
 */
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
public static class EditorLog {
	[Conditional("UNITY_EDITOR")]
	public static void Log(object obj)
	{
	}


	[Conditional("UNITY_EDITOR")]
	public static void LogWarning(object obj)
	{
	}


	[Conditional("UNITY_EDITOR")]
	public static void LogError(object obj)
	{
	}

	[Conditional("UNITY_EDITOR")]
	public static void LogFormat(string format, params object [] args) {
	}
}
