// Stand-in for the NativeShare plugin: there is no share sheet, the share is logged.
using UnityEngine;

public class NativeShare
{
	private static readonly NativeShare shared = new NativeShare();

	public static NativeShare instance
	{
		get { return shared; }
	}

	public void Share(string body, string filePath, string url, string subject)
	{
		Debug.Log("NativeShare: \"" + subject + "\" " + body + (string.IsNullOrEmpty(url) ? string.Empty : " " + url) + (string.IsNullOrEmpty(filePath) ? string.Empty : " [" + filePath + "]"));
	}
}
