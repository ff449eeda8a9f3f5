// Part of the stand-in of the Unity engine: the screen of a portrait phone, 640x1136 at 320 dpi.

namespace UnityEngine
{
	public static class Screen
	{
		const int DefaultWidth = 640;
		const int DefaultHeight = 1136;
		const float DefaultDpi = 320f;
		const int RefreshRate = 60;

		static int screenWidth;
		static int screenHeight;
		static ScreenOrientation current;
		static bool autoRotate;
		static bool rotPortrait;
		static bool rotPortraitUpsideDown;
		static bool rotLandscapeLeft;
		static bool rotLandscapeRight;
		static int sleep;

		static Screen()
		{
			Reset();
		}

		// Puts every setting back to the defaults (tests call it between runs).
		public static void Reset()
		{
			screenWidth = DefaultWidth;
			screenHeight = DefaultHeight;
			current = ScreenOrientation.Portrait;
			autoRotate = false;
			rotPortrait = true;
			rotPortraitUpsideDown = true;
			rotLandscapeLeft = true;
			rotLandscapeRight = true;
			sleep = -2;
		}

		public static int width
		{
			get { return screenWidth; }
		}

		public static int height
		{
			get { return screenHeight; }
		}

		/// <summary>
		/// Always 320 here; Unity reports the display's real density, or 0 when it is unknown.
		/// </summary>
		public static float dpi
		{
			get { return DefaultDpi; }
		}

		public static Resolution currentResolution
		{
			get
			{
				Resolution r = new Resolution();
				r.width = screenWidth;
				r.height = screenHeight;
				r.refreshRate = RefreshRate;
				return r;
			}
		}

		// Reading gives the orientation the screen is in (under AutoRotation too); setting a fixed
		// orientation turns the screen, swapping width and height between portrait and landscape.
		public static ScreenOrientation orientation
		{
			get { return current; }
			// Under AutoRotation nothing here turns the screen unless the current orientation
			// becomes disallowed, while on a device Unity follows how the phone is held.
			set
			{
				if (value == ScreenOrientation.Unknown)
					return;
				if (value == ScreenOrientation.AutoRotation)
				{
					autoRotate = true;
					if (!Allowed(current))
						Turn(FirstAllowed());
					return;
				}
				autoRotate = false;
				Turn(value);
			}
		}

		public static bool autorotateToPortrait
		{
			get { return rotPortrait; }
			set { rotPortrait = value; AutoRotationChanged(); }
		}

		public static bool autorotateToPortraitUpsideDown
		{
			get { return rotPortraitUpsideDown; }
			set { rotPortraitUpsideDown = value; AutoRotationChanged(); }
		}

		public static bool autorotateToLandscapeLeft
		{
			get { return rotLandscapeLeft; }
			set { rotLandscapeLeft = value; AutoRotationChanged(); }
		}

		public static bool autorotateToLandscapeRight
		{
			get { return rotLandscapeRight; }
			set { rotLandscapeRight = value; AutoRotationChanged(); }
		}

		public static int sleepTimeout
		{
			get { return sleep; }
			set { sleep = value; }
		}

		/// <summary>
		/// The fullscreen argument is ignored here; Unity uses it to choose between fullscreen and
		/// windowed mode.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			screenWidth = width;
			screenHeight = height;
		}

		static bool IsLandscape(ScreenOrientation o)
		{
			return o == ScreenOrientation.LandscapeLeft || o == ScreenOrientation.LandscapeRight;
		}

		static void Turn(ScreenOrientation to)
		{
			int longSide = screenWidth > screenHeight ? screenWidth : screenHeight;
			int shortSide = screenWidth > screenHeight ? screenHeight : screenWidth;
			if (IsLandscape(to))
			{
				screenWidth = longSide;
				screenHeight = shortSide;
			}
			else
			{
				screenWidth = shortSide;
				screenHeight = longSide;
			}
			current = to;
		}

		static bool Allowed(ScreenOrientation o)
		{
			switch (o)
			{
				case ScreenOrientation.Portrait: return rotPortrait;
				case ScreenOrientation.PortraitUpsideDown: return rotPortraitUpsideDown;
				case ScreenOrientation.LandscapeLeft: return rotLandscapeLeft;
				case ScreenOrientation.LandscapeRight: return rotLandscapeRight;
			}
			return false;
		}

		static ScreenOrientation FirstAllowed()
		{
			if (rotPortrait)
				return ScreenOrientation.Portrait;
			if (rotPortraitUpsideDown)
				return ScreenOrientation.PortraitUpsideDown;
			if (rotLandscapeLeft)
				return ScreenOrientation.LandscapeLeft;
			if (rotLandscapeRight)
				return ScreenOrientation.LandscapeRight;
			return current;
		}

		// Under AutoRotation, the device leaves an orientation that has just been disallowed.
		static void AutoRotationChanged()
		{
			if (autoRotate && !Allowed(current))
				Turn(FirstAllowed());
		}
	}
}
