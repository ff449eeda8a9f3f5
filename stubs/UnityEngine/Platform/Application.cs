// Part of the stand-in of the Unity engine: the platform side of Application (paths, device facts, OpenURL, Quit).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static partial class Application
	{
		// Every URL passed to OpenURL, in order (for the host and tests).
		public static List<string> openedURLs = new List<string>();

		// Set by Quit().
		public static bool hasQuit;

		static readonly object pathLock = new object();
		static string dataFolder;
		static int frameRate = -1;
		static bool background;

		public static string persistentDataPath
		{
			get
			{
				lock (pathLock)
				{
					if (dataFolder == null)
						dataFolder = DefaultDataFolder();
					Directory.CreateDirectory(dataFolder);
					return dataFolder;
				}
			}
		}

		// Points persistentDataPath at another folder (created if missing); null goes back to the default.
		public static void SetPersistentDataPath(string path)
		{
			lock (pathLock)
			{
				if (string.IsNullOrEmpty(path))
				{
					dataFolder = null;
					return;
				}
				dataFolder = Path.GetFullPath(path);
				Directory.CreateDirectory(dataFolder);
			}
		}

		static string DefaultDataFolder()
		{
			string env = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
			if (!string.IsNullOrEmpty(env))
				return Path.GetFullPath(env);
			string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			if (string.IsNullOrEmpty(local))
				local = AppContext.BaseDirectory;
			return Path.Combine(local, "GameData");
		}

		public static string dataPath
		{
			get { return TrimSeparator(AppContext.BaseDirectory); }
		}

		public static string temporaryCachePath
		{
			get
			{
				string path = Path.Combine(Path.GetTempPath(), "GameCache");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		static string TrimSeparator(string path)
		{
			if (path.Length > 1 && (path.EndsWith("/") || path.EndsWith("\\")))
				return path.Substring(0, path.Length - 1);
			return path;
		}

		/// <summary>
		/// Fixed at Android here, like the other device facts below, whereas Unity reports the
		/// platform the game really runs on.
		/// </summary>
		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.Android; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static bool isMobilePlatform
		{
			get { return true; }
		}

		public static int targetFrameRate
		{
			get { return frameRate; }
			set { frameRate = value; }
		}

		public static bool runInBackground
		{
			get { return background; }
			set { background = value; }
		}

		public static SystemLanguage systemLanguage
		{
			get { return SystemLanguage.English; }
		}

		public static NetworkReachability internetReachability
		{
			get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
		}

		public static string version
		{
			get { return "1.0"; }
		}

		public static string unityVersion
		{
			get { return "4.6.0f1"; }
		}

		public static string bundleIdentifier
		{
			get { return "com.example.game"; }
		}

		/// <summary>
		/// In this stub OpenURL only records and logs the URL, while Unity hands it to the system
		/// to open.
		/// </summary>
		public static void OpenURL(string url)
		{
			lock (openedURLs)
				openedURLs.Add(url);
			Debug.Write("OpenURL: " + url);
		}

		/// <summary>
		/// In this stub Quit only sets hasQuit and logs, while Unity's Quit closes the application.
		/// </summary>
		public static void Quit()
		{
			hasQuit = true;
			Debug.Write("Quit");
		}
	}
}
