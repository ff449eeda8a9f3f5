// Part of the stand-in of the Unity engine: input, fed one frame at a time by the frame driver.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Gyroscope
	{
		public bool enabled;
		public Quaternion attitude = Quaternion.identity;
	}

	public static class Input
	{
		internal static Vector3 mouse;
		internal static Vector3 lastMouse;
		internal static readonly bool[] buttons = new bool[3];
		internal static readonly bool[] buttonsDown = new bool[3];
		internal static readonly bool[] buttonsUp = new bool[3];
		internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
		internal static float scroll;
		static readonly Gyroscope gyroscope = new Gyroscope();

		public static Vector3 acceleration = new Vector3(0f, -1f, 0f);
		public static bool multiTouchEnabled = true;

		// Applies the state the frame driver chose for the coming frame.
		internal static void SetFrame(Vector3 position, bool pressed, ICollection<KeyCode> heldKeys, float scrollDelta)
		{
			lastMouse = mouse;
			mouse = position;
			// Only button 0 is ever set; buttons 1 and 2 stay false in this stub, unlike Unity,
			// which reports them.
			buttonsDown[0] = pressed && !buttons[0];
			buttonsUp[0] = !pressed && buttons[0];
			buttons[0] = pressed;
			keysDown.Clear();
			keysUp.Clear();
			foreach (KeyCode k in heldKeys)
				if (!keys.Contains(k))
					keysDown.Add(k);
			foreach (KeyCode k in keys)
				if (!heldKeys.Contains(k))
					keysUp.Add(k);
			keys.Clear();
			keys.UnionWith(heldKeys);
			scroll = scrollDelta;
		}

		internal static void Reset()
		{
			SetFrame(Vector3.zero, false, new KeyCode[0], 0f);
			SetFrame(Vector3.zero, false, new KeyCode[0], 0f);
		}

		public static Vector3 mousePosition
		{
			get { return mouse; }
		}

		public static bool GetMouseButton(int button)
		{
			return button >= 0 && button < 3 && buttons[button];
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button >= 0 && button < 3 && buttonsDown[button];
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button >= 0 && button < 3 && buttonsUp[button];
		}

		public static int touchCount
		{
			get { return buttons[0] || buttonsUp[0] ? 1 : 0; }
		}

		public static bool anyKey
		{
			get { return keys.Count > 0 || buttons[0]; }
		}

		public static bool anyKeyDown
		{
			get { return keysDown.Count > 0 || buttonsDown[0]; }
		}

		public static string inputString
		{
			// Always empty in this stub, unlike Unity, which gives the characters typed during the
			// frame.
			get { return ""; }
		}

		public static Gyroscope gyro
		{
			get { return gyroscope; }
		}

		public static bool GetKey(KeyCode key) { return keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return keysUp.Contains(key); }
		public static bool GetKey(string name) { return keys.Contains(KeyFromName(name)); }
		public static bool GetKeyDown(string name) { return keysDown.Contains(KeyFromName(name)); }
		public static bool GetKeyUp(string name) { return keysUp.Contains(KeyFromName(name)); }

		public static float GetAxis(string axisName)
		{
			switch (axisName)
			{
				case "Mouse ScrollWheel": return scroll;
				// A touch's movement: none on the frame it begins, as a new touch's deltaPosition is zero.
				case "Mouse X": return buttons[0] && !buttonsDown[0] ? (mouse.x - lastMouse.x) * 0.1f : 0f;
				case "Mouse Y": return buttons[0] && !buttonsDown[0] ? (mouse.y - lastMouse.y) * 0.1f : 0f;
				// Any other axis name gives 0 here, unlike Unity, which throws for an axis that is
				// not set up.
				default: return 0f;
			}
		}

		public static float GetAxisRaw(string axisName)
		{
			return GetAxis(axisName);
		}

		// Unity's key names: "a", "1", "escape", "return", "left shift", "[1]" ...
		public static KeyCode KeyFromName(string name)
		{
			string n = name.Trim();
			KeyCode key;
			if (n.Length == 1 && char.IsDigit(n[0]))
				return (KeyCode)Enum.Parse(typeof(KeyCode), "Alpha" + n);
			if (n.StartsWith("[") && n.EndsWith("]") && Enum.TryParse("Keypad" + n.Substring(1, n.Length - 2), true, out key))
				return key;
			if (Enum.TryParse(n.Replace(" ", ""), true, out key))
				return key;
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}
	}
}
