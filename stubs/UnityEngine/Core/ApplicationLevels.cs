// Part of the stand-in of the Unity engine: loading levels, each built by a scene builder registered with the frame driver.
namespace UnityEngine
{
	public static partial class Application
	{
		public static string loadedLevelName
		{
			get { return Engine.loadedLevelName; }
		}

		public static bool isLoadingLevel
		{
			get { return Engine.pendingLevels.Count > 0; }
		}

		public static void LoadLevel(string name)
		{
			Engine.RequestLevel(name, false, null);
		}

		public static void LoadLevelAdditive(string name)
		{
			Engine.RequestLevel(name, true, null);
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
		{
			var operation = new AsyncOperation();
			Engine.RequestLevel(levelName, true, operation);
			return operation;
		}
	}
}
