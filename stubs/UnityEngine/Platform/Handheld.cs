// Part of the stand-in of the Unity engine: handheld-only features, which only report what they would do.

namespace UnityEngine
{
	public static class Handheld
	{
		public static void StartActivityIndicator()
		{
			Debug.Write("Handheld: activity indicator started");
		}

		public static void StopActivityIndicator()
		{
			Debug.Write("Handheld: activity indicator stopped");
		}

		public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style)
		{
			Debug.Write("Handheld: activity indicator style " + style);
		}

		public static void Vibrate()
		{
			Debug.Write("Handheld: vibrate");
		}
	}
}
