// Part of the stand-in of the Unity engine: PlayerPrefs, kept in memory and in playerprefs.txt under persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	// The file holds one key a line: key, tab, type letter (i, f or s), tab, value; tab, newline,
	// carriage return and backslash are escaped as \t, \n, \r and \\.
	public static class PlayerPrefs
	{
		const string FileName = "playerprefs.txt";

		struct Entry
		{
			public char type;
			public int i;
			public float f;
			public string s;
		}

		static readonly object sync = new object();
		static Dictionary<string, Entry> values;
		static string loadedFrom;

		// Forgets what is in memory; the next use reloads from the current persistentDataPath.
		public static void Reset()
		{
			lock (sync)
			{
				values = null;
				loadedFrom = null;
			}
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			lock (sync)
			{
				Entry e;
				if (key != null && Values().TryGetValue(key, out e) && e.type == 'i')
					return e.i;
				return defaultValue;
			}
		}

		public static void SetInt(string key, int value)
		{
			Entry e = new Entry();
			e.type = 'i';
			e.i = value;
			Set(key, e);
		}

		public static float GetFloat(string key)
		{
			return GetFloat(key, 0f);
		}

		public static float GetFloat(string key, float defaultValue)
		{
			lock (sync)
			{
				Entry e;
				if (key != null && Values().TryGetValue(key, out e) && e.type == 'f')
					return e.f;
				return defaultValue;
			}
		}

		public static void SetFloat(string key, float value)
		{
			Entry e = new Entry();
			e.type = 'f';
			e.f = value;
			Set(key, e);
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			lock (sync)
			{
				Entry e;
				if (key != null && Values().TryGetValue(key, out e) && e.type == 's')
					return e.s;
				return defaultValue;
			}
		}

		public static void SetString(string key, string value)
		{
			Entry e = new Entry();
			e.type = 's';
			e.s = value ?? "";
			Set(key, e);
		}

		public static bool HasKey(string key)
		{
			lock (sync)
				return key != null && Values().ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			lock (sync)
			{
				if (key != null && Values().Remove(key))
					Write();
			}
		}

		public static void DeleteAll()
		{
			lock (sync)
			{
				Values().Clear();
				Write();
			}
		}

		public static void Save()
		{
			lock (sync)
			{
				Values();
				Write();
			}
		}

		/// <summary>
		/// Every Set, like DeleteKey and DeleteAll, rewrites the whole file at once, whereas Unity
		/// keeps changes in memory until Save or a normal quit.
		/// </summary>
		static void Set(string key, Entry e)
		{
			if (key == null)
				throw new ArgumentNullException("key");
			lock (sync)
			{
				Values()[key] = e;
				Write();
			}
		}

		/// <summary>
		/// Reads the file again whenever persistentDataPath points elsewhere, so
		/// SetPersistentDataPath switches to that folder's prefs; Unity keeps one store per app, in
		/// shared preferences on Android.
		/// </summary>
		static Dictionary<string, Entry> Values()
		{
			string folder = Application.persistentDataPath;
			if (values == null || loadedFrom != folder)
			{
				values = Read(Path.Combine(folder, FileName));
				loadedFrom = folder;
			}
			return values;
		}

		static Dictionary<string, Entry> Read(string file)
		{
			Dictionary<string, Entry> d = new Dictionary<string, Entry>();
			if (!File.Exists(file))
				return d;
			foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
			{
				string[] parts = line.Split('\t');
				if (parts.Length != 3 || parts[1].Length != 1)
					continue;
				string key = Unescape(parts[0]);
				string text = Unescape(parts[2]);
				Entry e = new Entry();
				e.type = parts[1][0];
				if (e.type == 'i')
				{
					if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out e.i))
						continue;
				}
				else if (e.type == 'f')
				{
					if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out e.f))
						continue;
				}
				else if (e.type == 's')
					e.s = text;
				else
					continue;
				d[key] = e;
			}
			return d;
		}

		static void Write()
		{
			string file = Path.Combine(loadedFrom, FileName);
			List<string> keys = new List<string>(values.Keys);
			keys.Sort(StringComparer.Ordinal);
			StringBuilder sb = new StringBuilder();
			foreach (string key in keys)
			{
				Entry e = values[key];
				string text;
				if (e.type == 'i')
					text = e.i.ToString(CultureInfo.InvariantCulture);
				else if (e.type == 'f')
					text = e.f.ToString("R", CultureInfo.InvariantCulture);
				else
					text = e.s;
				sb.Append(Escape(key)).Append('\t').Append(e.type).Append('\t').Append(Escape(text)).Append('\n');
			}
			Directory.CreateDirectory(loadedFrom);
			string temp = file + ".tmp";
			File.WriteAllText(temp, sb.ToString(), new UTF8Encoding(false));
			File.Move(temp, file, true);
		}

		static string Escape(string s)
		{
			StringBuilder sb = new StringBuilder(s.Length);
			foreach (char c in s)
			{
				switch (c)
				{
					case '\\': sb.Append("\\\\"); break;
					case '\t': sb.Append("\\t"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					default: sb.Append(c); break;
				}
			}
			return sb.ToString();
		}

		static string Unescape(string s)
		{
			if (s.IndexOf('\\') < 0)
				return s;
			StringBuilder sb = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c != '\\' || i + 1 >= s.Length)
				{
					sb.Append(c);
					continue;
				}
				char n = s[++i];
				switch (n)
				{
					case 't': sb.Append('\t'); break;
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					default: sb.Append(n); break;
				}
			}
			return sb.ToString();
		}
	}
}
