// Part of the stand-in of the Unity engine: the on-screen keyboard of touch devices; here it opens and stays open with its text.
using System;

namespace UnityEngine
{
	public class TouchScreenKeyboard
	{
		public string text = "";
		public bool active;
		public bool done;
		public bool wasCanceled;

		public static bool hideInput;

		public static bool isSupported
		{
			get { return false; }
		}

		public static TouchScreenKeyboard Open(string text)
		{
			var keyboard = new TouchScreenKeyboard();
			keyboard.text = text ?? "";
			keyboard.active = true;
			return keyboard;
		}
	}
}
