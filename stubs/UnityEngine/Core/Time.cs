// Part of the stand-in of the Unity engine: game time, advanced by a fixed step each frame so runs repeat.
namespace UnityEngine
{
	public static class Time
	{
		public const float step = 1f / 60f;

		public static float time;
		public static float deltaTime = step;
		public static float unscaledDeltaTime = step;
		public static float timeSinceLevelLoad;
		public static float realtimeSinceStartup;
		public static float timeScale = 1f;
		public static int frameCount;

		internal static void Reset()
		{
			time = 0f;
			timeSinceLevelLoad = 0f;
			realtimeSinceStartup = 0f;
			timeScale = 1f;
			deltaTime = step;
			frameCount = 0;
		}

		internal static void Advance()
		{
			frameCount++;
			deltaTime = step * timeScale;
			time += deltaTime;
			timeSinceLevelLoad += deltaTime;
			realtimeSinceStartup += step;
		}
	}
}
