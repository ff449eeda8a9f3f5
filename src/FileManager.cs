/*
 * Reads and writes levels: a level's LevelData and, when a board is given, the candy and mask of
 * every cell of Match3, as a text file; and names the folders these files live in.
 *
 * Where the files are
 *   GetDataPath()      persistentDataPath and a separator: score.txt and autosave.txt.
 *   GetSavePath()      GetDataPath() + "Levels/": the level editor's files (currentLevel.txt, its
 *                      session file and its dated backups).
 *   Load(name, ...)    name + ".txt" (or name) in GetDataPath() + "DLC/<PlayerProfile.vDLC>/" (the
 *                      levels downloaded by PlayerProfile.GetDLCSuccess) if it is there and reads, else
 *                      the TextAsset "name" in Resources: the game's levels, Resources/level1.txt ...
 *                      A level found in neither is logged as an error and leaves the LevelData reset.
 *   Load(name, dir, ...)  dir + name + ".txt" only; an unreadable file throws.
 *
 * The file format (UTF-8 text; blank lines and lines starting with # are skipped)
 *   key=value lines, the key being the name of a LevelData field and the value an integer, a
 *   decimal number with a point, 1 or 0 for a bool, or a comma-separated list for an array:
 *     version nX nY nColours seeds nMoves nTime nItems nSpawn nScore1 nScore2 nScore3 nJelly
 *     nIngredient1 nIngredient2 nIngredient3 nEggs nRed nOrange nYellow nGreen nBlue nPurple
 *     basin1 basin2 basin3 (item, second item, count) spawnMin spawnMax spawnRate
 *     booster1 booster2 booster3
 *   and the progress of a level being played, which only the autosave needs (Save writes them
 *   always; the game's level files leave them out, and the level scene resets them unless it
 *   resumes the autosave):
 *     nMoves_ nTime_ nScore_ nJelly_ nIngredient1_ nIngredient2_ nIngredient3_ nEggs_ nRed_
 *     nOrange_ nYellow_ nGreen_ nBlue_ nPurple_ nBasin1_ nBasin2_ nBasin3_ nCostume1_ nCostume2_
 *     nCostume3_
 *   A key left out keeps the value LevelData.Reset() gives it; nSeeds is the length of seeds.
 *   Then a line "board" and nY rows of nX cells separated by spaces, the top row (y = nY-1) first:
 *     type.modifier.mask[.FLAGS][.aX,Y][.bX,Y]
 *   type, modifier and mask are the integer values of Match3.CandyType, CandyModifier and MaskType.
 *   FLAGS are letters, one for each way the cell differs from a new Candy and CandyMask:
 *     L  overrideSeed: the colour is kept; any other candy that can change colour gets a random one
 *     S  isSpawnPoint       X  isExit                  N  not canSpawnIngredients
 *     G  canSpawnGobstoppers   H  canSpawnGobstoppers100   C  canSpawnCookies (liquorice)
 *     M  canSpawnMarshmallows  E  canSpawnEggs             B  canSpawnBombs
 *   aX,Y: isPortalAbove, its entrance being cell (X,Y); bX,Y: isPortalBelow, its exit being (X,Y).
 *   Example: "0.0.1.S" is a spawn point on a single jelly whose candy takes a random colour, and
 *   "5.0.0.L" a blue candy that stays blue.
 *
 * After filling the board, Load leaves the colours to it: RandomizeArray colours every candy that
 * is not colour-locked and ArrBreakMatches breaks any match the board would start with.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;

public static class FileManager {
	
	const string ext = ".txt";
	const string boardKey = "board";
	const string dlcFolder = "DLC";
	const string saveFolder = "Levels";
	
	// The LevelData fields a file holds, in the order Save writes them.
	static readonly string[] levelFields = {
		"version", "nX", "nY", "nColours", "seeds", "nMoves", "nTime", "nItems", "nSpawn",
		"nScore1", "nScore2", "nScore3", "nJelly", "nIngredient1", "nIngredient2", "nIngredient3", "nEggs",
		"nRed", "nOrange", "nYellow", "nGreen", "nBlue", "nPurple", "basin1", "basin2", "basin3",
		"spawnMin", "spawnMax", "spawnRate", "booster1", "booster2", "booster3"
	};
	
	static readonly string[] progressFields = {
		"nMoves_", "nTime_", "nScore_", "nJelly_", "nIngredient1_", "nIngredient2_", "nIngredient3_", "nEggs_",
		"nRed_", "nOrange_", "nYellow_", "nGreen_", "nBlue_", "nPurple_", "nBasin1_", "nBasin2_", "nBasin3_",
		"nCostume1_", "nCostume2_", "nCostume3_"
	};
	
	public static string GetDataPath () {
		return Application.persistentDataPath + Path.DirectorySeparatorChar;
	}
	
	public static string GetSavePath () {
		string path = GetDataPath() + saveFolder + Path.DirectorySeparatorChar;
		if(!Directory.Exists(path))
			Directory.CreateDirectory(path);
		return path;
	}
	
	public static void Save (string path, ref Match3 m3, ref LevelData d) {
		string dir = Path.GetDirectoryName(path);
		if(dir.Length > 0 && !Directory.Exists(dir))
			Directory.CreateDirectory(dir);
		File.WriteAllText(path, ToText(m3, d));
	}
	
	public static void Load (string name, ref Match3 m3, ref LevelData d, out string objective) {
		objective = string.Empty;
		string dlc = GetDLCFile(name);
		if(dlc != null) {
			try {
				FromText(File.ReadAllText(dlc), name, m3, ref d);
				objective = LevelStateMachine.GetLevelDescription(ref d);
				return;
			} catch (Exception e) {
				Debug.LogWarning("Downloaded level " + dlc + " unreadable, using the game's own: " + e.Message);
			}
		}
		TextAsset asset = string.IsNullOrEmpty(name) ? null : Resources.Load(name, typeof(TextAsset)) as TextAsset;
		if(asset == null) {
			Debug.LogError("Level not found: " + name);
			if(d == null)
				d = new LevelData();
			d.Reset();
			d.filename = name;
			return;
		}
		FromText(asset.text, name, m3, ref d);
		objective = LevelStateMachine.GetLevelDescription(ref d);
	}
	
	public static void Load (string name, string dir, ref Match3 m3, ref LevelData d, ref string objective) {
		FromText(File.ReadAllText(Path.Combine(dir, name + ext)), name, m3, ref d);
		objective = LevelStateMachine.GetLevelDescription(ref d);
	}
	
	static string GetDLCFile (string name) {
		if(string.IsNullOrEmpty(name) || string.IsNullOrEmpty(PlayerProfile.vDLC))
			return null;
		string folder = GetDataPath() + dlcFolder + Path.DirectorySeparatorChar + PlayerProfile.vDLC + Path.DirectorySeparatorChar;
		if(File.Exists(folder + name + ext))
			return folder + name + ext;
		return File.Exists(folder + name) ? folder + name : null;
	}
	
	#region writing
	
	static string ToText (Match3 m3, LevelData d) {
		StringBuilder sb = new StringBuilder();
		foreach(string key in levelFields)
			sb.Append(key).Append('=').Append(FormatField(d, key)).Append('\n');
		foreach(string key in progressFields)
			sb.Append(key).Append('=').Append(FormatField(d, key)).Append('\n');
		if(m3 != null) {
			sb.Append(boardKey).Append('\n');
			for(int y = d.nY - 1; y >= 0; y--) {
				for(int x = 0; x < d.nX; x++) {
					if(x > 0)
						sb.Append(' ');
					sb.Append(FormatCell(m3, new Match3.Int2(x, y)));
				}
				sb.Append('\n');
			}
		}
		return sb.ToString();
	}
	
	static string FormatField (LevelData d, string key) {
		object value = typeof(LevelData).GetField(key).GetValue(d);
		if(value is int[]) {
			string[] parts = Array.ConvertAll((int[])value, v => v.ToString(CultureInfo.InvariantCulture));
			return string.Join(",", parts);
		}
		if(value is float[]) {
			string[] parts = Array.ConvertAll((float[])value, v => v.ToString("R", CultureInfo.InvariantCulture));
			return string.Join(",", parts);
		}
		if(value is float)
			return ((float)value).ToString("R", CultureInfo.InvariantCulture);
		if(value is bool)
			return (bool)value ? "1" : "0";
		return ((int)value).ToString(CultureInfo.InvariantCulture);
	}
	
	static string FormatCell (Match3 m3, Match3.Int2 pos) {
		Match3.Candy candy = m3.GetCandy(pos);
		Match3.CandyMask mask = m3.GetMask(pos);
		string s = (int)candy.type + "." + (int)candy.modifier + "." + (int)mask.type;
		string flags = string.Empty;
		if(candy.overrideSeed) flags += "L";
		if(mask.isSpawnPoint) flags += "S";
		if(mask.isExit) flags += "X";
		if(!mask.canSpawnIngredients) flags += "N";
		if(mask.canSpawnGobstoppers) flags += "G";
		if(mask.canSpawnGobstoppers100) flags += "H";
		if(mask.canSpawnCookies) flags += "C";
		if(mask.canSpawnMarshmallows) flags += "M";
		if(mask.canSpawnEggs) flags += "E";
		if(mask.canSpawnBombs) flags += "B";
		if(flags.Length > 0)
			s += "." + flags;
		if(mask.isPortalAbove)
			s += ".a" + FormatPos(mask.portalAbove);
		if(mask.isPortalBelow)
			s += ".b" + FormatPos(mask.portalBelow);
		return s;
	}
	
	static string FormatPos (Match3.Int2 pos) {
		return pos == null ? string.Empty : pos.x + "," + pos.y;
	}
	
	#endregion
	
	#region reading
	
	// Reads everything before changing the board, so that a bad file leaves the board as it was.
	static void FromText (string text, string name, Match3 m3, ref LevelData d) {
		if(d == null)
			d = new LevelData();
		d.Reset();
		d.filename = name;
		
		string[] lines = text.Split('\n');
		int i = 0;
		bool hasBoard = false;
		for(; i < lines.Length && !hasBoard; i++) {
			string line = lines[i].Trim();
			if(line.Length == 0 || line[0] == '#')
				continue;
			if(line == boardKey) {
				hasBoard = true;
				continue;
			}
			int eq = line.IndexOf('=');
			if(eq < 0)
				throw new FormatException("Line " + (i + 1) + " of level " + name + " is not key=value: " + line);
			SetField(d, line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
		}
		d.nSeeds = d.seeds.Length;
		
		if(m3 == null)
			return;
		if(!hasBoard)
			throw new FormatException("Level " + name + " has no board");
		
		Match3.Candy[,] candies = new Match3.Candy[d.nX, d.nY];
		Match3.CandyMask[,] masks = new Match3.CandyMask[d.nX, d.nY];
		int y = d.nY - 1;
		for(; i < lines.Length && y >= 0; i++) {
			string line = lines[i].Trim();
			if(line.Length == 0 || line[0] == '#')
				continue;
			string[] cells = line.Split(new char[] {' ', '\t'}, StringSplitOptions.RemoveEmptyEntries);
			if(cells.Length != d.nX)
				throw new FormatException("Row y=" + y + " of level " + name + " has " + cells.Length + " cells, not " + d.nX);
			for(int x = 0; x < d.nX; x++) {
				candies[x, y] = new Match3.Candy();
				masks[x, y] = new Match3.CandyMask();
				ParseCell(cells[x], candies[x, y], masks[x, y]);
			}
			y--;
		}
		if(y >= 0)
			throw new FormatException("Level " + name + " has " + (d.nY - 1 - y) + " board rows, not " + d.nY);
		
		for(int x = 0; x < m3.nX; x++) {
			for(y = 0; y < m3.nY; y++) {
				Match3.Int2 pos = new Match3.Int2(x, y);
				Match3.Candy candy = m3.GetCandy(pos);
				Match3.CandyMask mask = m3.GetMask(pos);
				candy.ResetProperties();
				candy.seedType = Match3.CandyType.None;
				mask.ResetProperties();
				mask.isPortalAbove = false;
				mask.portalAbove = null;
				mask.isPortalBelow = false;
				mask.portalBelow = null;
				if(x < d.nX && y < d.nY)
					CopyCell(candies[x, y], masks[x, y], candy, mask);
			}
		}
		m3.RandomizeArray(d.seeds[0], d.nColours);
		m3.ArrBreakMatches();
	}
	
	static void SetField (LevelData d, string key, string value) {
		if(Array.IndexOf(levelFields, key) < 0 && Array.IndexOf(progressFields, key) < 0)
			throw new FormatException("Unknown level key: " + key);
		FieldInfo field = typeof(LevelData).GetField(key);
		Type type = field.FieldType;
		if(type == typeof(int)) {
			field.SetValue(d, ParseInt(value));
		} else if(type == typeof(float)) {
			field.SetValue(d, ParseFloat(value));
		} else if(type == typeof(bool)) {
			field.SetValue(d, value == "1" || value.ToLower() == "true");
		} else {
			string[] parts = value.Split(',');
			int expected = key == "seeds" ? -1 : ((Array)field.GetValue(d)).Length;
			if(parts.Length == 0 || (expected > 0 && parts.Length != expected))
				throw new FormatException("Level key " + key + " needs " + expected + " values: " + value);
			if(type == typeof(float[]))
				field.SetValue(d, Array.ConvertAll(parts, p => ParseFloat(p)));
			else
				field.SetValue(d, Array.ConvertAll(parts, p => ParseInt(p)));
		}
	}
	
	static int ParseInt (string s) {
		return int.Parse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
	}
	
	static float ParseFloat (string s) {
		return float.Parse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
	}
	
	static void ParseCell (string token, Match3.Candy candy, Match3.CandyMask mask) {
		string[] parts = token.Split('.');
		if(parts.Length < 3)
			throw new FormatException("Cell " + token + " needs type.modifier.mask");
		candy.type = (Match3.CandyType)ParseInt(parts[0]);
		candy.modifier = (Match3.CandyModifier)ParseInt(parts[1]);
		mask.type = (Match3.MaskType)ParseInt(parts[2]);
		for(int i = 3; i < parts.Length; i++) {
			string part = parts[i];
			if(part.Length > 0 && (part[0] == 'a' || part[0] == 'b')) {
				Match3.Int2 pos = part.Length > 1 ? ParsePos(part.Substring(1), token) : null;
				if(part[0] == 'a') {
					mask.isPortalAbove = true;
					mask.portalAbove = pos;
				} else {
					mask.isPortalBelow = true;
					mask.portalBelow = pos;
				}
				continue;
			}
			foreach(char c in part) {
				switch(c) {
				case 'L': candy.overrideSeed = true; break;
				case 'S': mask.isSpawnPoint = true; break;
				case 'X': mask.isExit = true; break;
				case 'N': mask.canSpawnIngredients = false; break;
				case 'G': mask.canSpawnGobstoppers = true; break;
				case 'H': mask.canSpawnGobstoppers100 = true; break;
				case 'C': mask.canSpawnCookies = true; break;
				case 'M': mask.canSpawnMarshmallows = true; break;
				case 'E': mask.canSpawnEggs = true; break;
				case 'B': mask.canSpawnBombs = true; break;
				default: throw new FormatException("Unknown flag " + c + " in cell " + token);
				}
			}
		}
	}
	
	static Match3.Int2 ParsePos (string s, string token) {
		string[] xy = s.Split(',');
		if(xy.Length != 2)
			throw new FormatException("Portal in cell " + token + " needs x,y");
		return new Match3.Int2(ParseInt(xy[0]), ParseInt(xy[1]));
	}
	
	static void CopyCell (Match3.Candy fromCandy, Match3.CandyMask fromMask, Match3.Candy candy, Match3.CandyMask mask) {
		candy.type = fromCandy.type;
		candy.modifier = fromCandy.modifier;
		candy.overrideSeed = fromCandy.overrideSeed;
		// as LockColours leaves it; ArrBreakMatches sets the others
		if(candy.overrideSeed)
			candy.seedType = candy.type;
		mask.type = fromMask.type;
		mask.isSpawnPoint = fromMask.isSpawnPoint;
		mask.isExit = fromMask.isExit;
		mask.canSpawnIngredients = fromMask.canSpawnIngredients;
		mask.canSpawnGobstoppers = fromMask.canSpawnGobstoppers;
		mask.canSpawnGobstoppers100 = fromMask.canSpawnGobstoppers100;
		mask.canSpawnCookies = fromMask.canSpawnCookies;
		mask.canSpawnMarshmallows = fromMask.canSpawnMarshmallows;
		mask.canSpawnEggs = fromMask.canSpawnEggs;
		mask.canSpawnBombs = fromMask.canSpawnBombs;
		mask.isPortalAbove = fromMask.isPortalAbove;
		mask.portalAbove = fromMask.portalAbove;
		mask.isPortalBelow = fromMask.isPortalBelow;
		mask.portalBelow = fromMask.portalBelow;
	}
	
	#endregion
}
