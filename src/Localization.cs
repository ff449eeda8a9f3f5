/*
 * Holds localized strings in a static Hashtable filled from key=value text assets under Resources,
 * and formats numbers and time spans according to the current language prefix. Loading a language
 * clears the table, loads "universal" first, then overlays the language's own lines so its keys
 * override the shared ones. Lookups return an empty string and log a warning when a key is
 * missing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Localization {

	private static Dictionary<string, int> _lang1;
	private static Dictionary<string, int> _lang2;
	private static Dictionary<string, int> _lang3;

	public static string prefix = "en";
	
	private static Hashtable table = new Hashtable();
	
	/// <summary>
	/// Loads the localization from file.
	/// </summary>
	public static void Load (string newPrefix)
	{
		// The prefix itself is the resource path. The asset is read before the table is cleared
		// and before the recursive "universal" load.
		string resPath = newPrefix;
		TextAsset asset = Resources.Load(resPath) as TextAsset;
		
		string[] lines = asset.text.Split( '\n');
		// "universal" skips the clear so it merges into the table. Any other prefix clears the
		// table, loads "universal", and only then adds its own lines on top.
		switch (newPrefix)
		{
		case "universal": break;
		default: 
			table.Clear();
			Load("universal");
			prefix = newPrefix;
			break;
		}
		foreach (string i in lines)
		{
			string[] temp = i.Split('=');
			if (temp.Length > 1)
			{
				// Drops the character before and after '=', so "title = Hello" yields key "title"
				// and value "Hello".
				string line = temp[0].Substring(0, temp[0].Length-1);
				string line2 = temp[1].Substring(1, temp[1].Length-1);
				if (temp.Length > 2)
				{
					// Rejoins any further '=' parts, so "a = x=y" keeps the value "x=y".
					for (int k = 2; k < temp.Length; k++)
					{
						line2 = line2 + "=" + temp[k];
					}
				}
				// A literal "/n" in the text becomes a real line break.
				line2 = line2.Replace("/n", "\n");
				if (!table.ContainsKey(line))
				{
					table.Add(line, line2);
				}
				else
				{
					table[line] = line2;
				}
				
			}
		}
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// Returns the localized text for the specified key.
	/// </summary>
	public static string Get(string key)
	{
		string result = string.Empty;
		if( table.ContainsKey(key) )
		{
			result = (string)table[key];
		}
		else
		{
			Debug.LogWarning("Localization Error! Key not found: " + key);
		}
		return result;
	}
	/// <summary>
	/// For "en", commas are inserted from the rightmost digit each time 3, 6, 9 or 12 digits have
	/// been taken, unless the next character is a minus sign. For example, 1234567 becomes
	/// "1,234,567" and -123 stays "-123". Other prefixes return plain digits.
	/// </summary>
	public static string Get(int num)
	{
		string result = string.Empty + num;
		switch (prefix)
		{
		case "en":
			string grouped = string.Empty;
			int digitCount = 0;
			for (int i=result.Length-1;i>=0;i--)
			{
				digitCount++;
				grouped = result[i].ToString() + grouped;
				if (i > 0 && result[i-1] != '-')
				{
					if (digitCount == 3 || digitCount == 6 || digitCount == 9 || digitCount == 12)
					{
						grouped = "," + grouped;
					}
				}
			}
			result = grouped;
			break;
		}
		return result;
	}
	/// <summary>
	/// Each part is zero-padded to two digits. Under one day, "en" shows rich-text unit labels for
	/// the largest units, and other prefixes show clock style. For example, 1h 5m 9s at precision 2
	/// in "en" gives "01&lt;size=55&gt;H&lt;/size&gt;\t05&lt;size=55&gt;M&lt;/size&gt;". Precisions
	/// other than 2 or 3 keep "hh:mm:ss".
	/// </summary>
	public static string Get(System.TimeSpan ts, int nPrecision = 2)
	{
		string result = string.Empty;
		string d = string.Empty + ts.Days;
		if (d.Length < 2)
		{
			d = "0" + d;
		}
		string h = string.Empty + ts.Hours;
		if (h.Length < 2)
		{
			h = "0" + h;
		}
		string m = string.Empty + ts.Minutes;
		if (m.Length < 2)
		{
			m = "0" + m;
		}
		string s = string.Empty + ts.Seconds;
		if (s.Length < 2)
		{
			s = "0" + s;
		}
		if (ts.Days < 1)
		{
			result = string.Empty + h + ":" + m + ":" + s;
			switch (prefix)
			{
			case "en":
				if (ts.Hours >= 1) {
					switch (nPrecision)
					{
					case 2: 
						result = string.Empty + h + "<size=55>H</size>\t" + m + "<size=55>M</size>";
						break;
					case 3:
						result = string.Empty + h + "<size=55>H</size>\t" + m + "<size=55>M</size>\t" + s + "<size=55>S</size>";
						break;
					}
				}
				else if (ts.Minutes >= 1) {
					switch (nPrecision)
					{
					case 2: 
						result = string.Empty + m + "<size=55>M</size>\t" + s + "<size=55>S</size>";
						break;
					case 3: 
						result = "   " + m + "<size=55>M</size>\t" + s + "<size=55>S</size>";
						break;
					}
				}
				else {
					switch (nPrecision)
					{
					case 2: 
						result = "   \t" + s + "<size=55>S</size>";
						break;
					case 3:
						result = "      \t" + s + "<size=55>S</size>";
						break;
					}
				}
				break;
			default:
				if (ts.Hours >= 1) {
					switch (nPrecision)
					{
					case 2: 
						result = " " + h + ":" + m + "";
						break;
					case 3:
						result = "    " + h + ":" + m + ":" + s + "";
						break;
					}
				}
				else if (ts.Minutes >= 1) {
					switch (nPrecision)
					{
					case 2: 
						result = " " + m + ":" + s + "";
						break;
					case 3: 
						result = "       " + m + ":" + s + "";
						break;
					}
				}
				else {
					switch (nPrecision)
					{
					case 2: 
						result = "    \t" + s + "";
						break;
					case 3:
						result = "          \t" + s + "";
						break;
					}
				}
				break;
			}
		}
		else
		{
			// From one day upward, the format is "dd: hh:mm:ss" for every prefix and precision.
			result = string.Empty + d + ": " + h + ":" + m + ":" + s;
		}
		return result;
	}
}
