// Stand-in for the Unity engine (InputLegacyModule): a device nobody touches; taps come through the host.
using System;

namespace UnityEngine
{
	public enum TouchPhase { Ended = 3 }

	public enum KeyCode { Escape = 27, Space = 32, F4 = 285 }

	public struct Touch
	{
		Vector2 pos, delta;
		TouchPhase state;

		public Vector2 position { get { return pos; } }
		public Vector2 deltaPosition { get { return delta; } }
		public TouchPhase phase { get { return state; } }
	}

	/// <summary>
	/// Every query answers as an idle device here, unlike Unity, which reads real input.
	/// </summary>
	public static class Input
	{
		public static int touchCount { get { return 0; } }

		public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }
		public static float GetAxis(string axisName) { return 0f; }
		public static bool GetKey(KeyCode key) { return false; }
		public static bool GetKeyDown(KeyCode key) { return false; }
		public static bool GetMouseButton(int button) { return false; }
	}
}
