// Stand-in for the Unity engine: Input, fed by the host between frames.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public enum KeyCode
	{
		None = 0,
		Escape = 27
	}

	public struct Touch
	{
		public int fingerId { get; set; }

		public Vector2 position { get; set; }

		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static readonly List<Touch> frameTouches = new List<Touch>();
		static readonly bool[] buttonDown = new bool[3];
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		static Vector3 pointer;

		public static Vector3 mousePosition
		{
			get { return pointer; }
		}

		public static int touchCount
		{
			get { return frameTouches.Count; }
		}

		public static Touch GetTouch(int index)
		{
			return frameTouches[index];
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button >= 0 && button < buttonDown.Length && buttonDown[button];
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return keysDown.Contains(key);
		}

		// Stand-in only: a key (Escape is Android's back button) pressed during the next frame.
		public static void FeedKeyDown(KeyCode key)
		{
			keysDown.Add(key);
		}

		// Stand-in only: a press of the left mouse button (and a touch that begins) at a screen position, seen during the next frame.
		public static void FeedMouseClick(Vector3 position)
		{
			pointer = position;
			buttonDown[0] = true;
			frameTouches.Add(new Touch { fingerId = frameTouches.Count, position = new Vector2(position.x, position.y), phase = TouchPhase.Began });
		}

		internal static void EndFrame()
		{
			frameTouches.Clear();
			keysDown.Clear();
			for (int i = 0; i < buttonDown.Length; i++)
			{
				buttonDown[i] = false;
			}
		}

		internal static void Reset()
		{
			EndFrame();
			pointer = Vector3.zero;
		}
	}
}
