using UnityEngine;

public static class Constants
{
	public static class Screen
	{
		private const float ReferenceWidth = 750f;
		private const float ReferenceHeight = 1334f;

		public static Vector2 resolutionScaleFactor
		{
			get { return new Vector2(UnityEngine.Screen.width / ReferenceWidth, UnityEngine.Screen.height / ReferenceHeight); }
		}
	}
}
