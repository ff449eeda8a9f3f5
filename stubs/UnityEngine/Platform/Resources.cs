// Part of the stand-in of the Unity engine: loading assets by path from the game's Resources folder.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		// The Resources folder; when null, "Resources" beside the program.
		public static string root;

		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		// Assets made in code under a Resources path (the prefabs of the missing Resources folder's art).
		static readonly Dictionary<string, Object> made = new Dictionary<string, Object>();
		static readonly object sync = new object();

		static string Root
		{
			get { return root ?? Path.Combine(AppContext.BaseDirectory, "Resources"); }
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		// The path has no extension and may name folders ("Levels/level1"); the first file with that
		// name whose kind of asset fits the type is loaded once and then shared. Null when none fits.
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (string.IsNullOrEmpty(path))
				return null;
			if (systemTypeInstance == null)
				systemTypeInstance = typeof(Object);
			lock (sync)
			{
				Object own;
				if (made.TryGetValue(path, out own) && own != null && systemTypeInstance.IsInstanceOfType(own))
					return own;
				foreach (string file in Candidates(path))
				{
					Type kind = KindOf(file);
					if (kind == null || !systemTypeInstance.IsAssignableFrom(kind))
						continue;
					Object asset;
					if (cache.TryGetValue(file, out asset) && asset != null)
						return asset;
					asset = Create(file, kind);
					cache[file] = asset;
					return asset;
				}
				return null;
			}
		}

		// Puts an asset made in code (a prefab) under a path, for Load to find before the files.
		public static void Add(string path, Object asset)
		{
			lock (sync)
				made[path] = asset;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation op = new AsyncOperation();
			op.done = true;
			return op;
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			lock (sync)
			{
				List<string> gone = new List<string>();
				foreach (KeyValuePair<string, Object> pair in cache)
					if (ReferenceEquals(pair.Value, assetToUnload))
						gone.Add(pair.Key);
				foreach (string key in gone)
					cache.Remove(key);
			}
		}

		// Files named like the path's last part, exact-case matches first, each group sorted.
		static List<string> Candidates(string path)
		{
			List<string> found = new List<string>();
			string rel = path.Replace('\\', '/').Trim('/');
			int slash = rel.LastIndexOf('/');
			string folder = Root;
			if (slash >= 0)
				folder = Path.Combine(folder, rel.Substring(0, slash).Replace('/', Path.DirectorySeparatorChar));
			string name = rel.Substring(slash + 1);
			if (name.Length == 0 || !Directory.Exists(folder))
				return found;
			string[] files = Directory.GetFiles(folder);
			Array.Sort(files, StringComparer.Ordinal);
			List<string> other = new List<string>();
			foreach (string f in files)
			{
				string n = Path.GetFileNameWithoutExtension(f);
				if (string.Equals(n, name, StringComparison.Ordinal))
					found.Add(f);
				else if (string.Equals(n, name, StringComparison.OrdinalIgnoreCase))
					other.Add(f);
			}
			found.AddRange(other);
			return found;
		}

		static Type KindOf(string file)
		{
			switch (Path.GetExtension(file).ToLowerInvariant())
			{
				case ".txt":
				case ".bytes":
				case ".json":
				case ".xml":
				case ".csv":
				case ".fnt":
					return typeof(TextAsset);
				case ".png":
				case ".jpg":
				case ".jpeg":
					return typeof(Texture2D);
				case ".wav":
				case ".ogg":
				case ".mp3":
					return typeof(AudioClip);
			}
			return null;
		}

		static Object Create(string file, Type kind)
		{
			string name = Path.GetFileNameWithoutExtension(file);
			if (kind == typeof(TextAsset))
				return new TextAsset(name, File.ReadAllBytes(file));
			if (kind == typeof(Texture2D))
			{
				Texture2D texture = new Texture2D(2, 2);
				texture.LoadImage(File.ReadAllBytes(file));
				texture.name = name;
				return texture;
			}
			// A placeholder sound: one second of silence, mono, 44100 Hz.
			AudioClip clip = AudioClip.Create(name, 44100, 1, 44100, false);
			clip.name = name;
			return clip;
		}
	}
}
