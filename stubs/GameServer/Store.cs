// Part of the stand-in of the game's HTTP server (see StandInServer.cs): what it keeps on disk.
// Under the data folder:
//   players/<id>/game.json      the last save: level, time, header, public and private data
//   players/<id>/requests.json  help requests sent to this player: sender id -> request data
//   players/<id>/help.json      help sent to this player: helper id -> data
//   redeemed.txt                support codes used up: code, player id, Unix time (tab apart)
// <id> is the player id with every byte other than A-Z a-z 0-9 - _ written as %XX.
// Every call runs under one lock; files are replaced whole (written aside, then moved).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace GameServer
{
	public sealed class SavedGame
	{
		public string Id { get; set; }
		public int Level { get; set; }
		public uint Saved { get; set; }
		public string Header { get; set; }
		public string Public { get; set; }
		public string Private { get; set; }
	}

	public sealed class Store
	{
		// Player ids longer than this (in UTF-8 bytes) are refused: they must fit a file name.
		public const int MaxIdBytes = 80;

		readonly string root;
		readonly object gate = new object();

		public Store(string dataFolder)
		{
			root = Path.GetFullPath(dataFolder);
			Directory.CreateDirectory(Path.Combine(root, "players"));
		}

		public string Folder
		{
			get { return root; }
		}

		public object Gate
		{
			get { return gate; }
		}

		public static bool ValidId(string id)
		{
			return !string.IsNullOrEmpty(id) && Encoding.UTF8.GetByteCount(id) <= MaxIdBytes;
		}

		static string FileName(string id)
		{
			StringBuilder sb = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(id))
			{
				char c = (char)b;
				if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '_')
					sb.Append(c);
				else
					sb.Append('%').Append(b.ToString("X2"));
			}
			return sb.ToString();
		}

		string PlayerFile(string id, string name)
		{
			return Path.Combine(root, "players", FileName(id), name);
		}

		static T Read<T>(string path) where T : class
		{
			if (!File.Exists(path))
				return null;
			return JsonSerializer.Deserialize<T>(File.ReadAllText(path, Encoding.UTF8));
		}

		static void Write(string path, object value)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			string temp = path + ".tmp";
			File.WriteAllText(temp, JsonSerializer.Serialize(value), new UTF8Encoding(false));
			File.Move(temp, path, true);
		}

		public SavedGame LoadGame(string id)
		{
			return Read<SavedGame>(PlayerFile(id, "game.json"));
		}

		public void SaveGame(SavedGame game)
		{
			Write(PlayerFile(game.Id, "game.json"), game);
		}

		Dictionary<string, string> Box(string id, string name)
		{
			return Read<Dictionary<string, string>>(PlayerFile(id, name)) ?? new Dictionary<string, string>();
		}

		// Help requests waiting for this player: sender id -> request data, oldest first.
		public Dictionary<string, string> Requests(string id)
		{
			return Box(id, "requests.json");
		}

		public void SetRequests(string id, Dictionary<string, string> box)
		{
			Write(PlayerFile(id, "requests.json"), box);
		}

		// Help this player has got: helper id -> data, oldest first.
		public Dictionary<string, string> Help(string id)
		{
			return Box(id, "help.json");
		}

		public void SetHelp(string id, Dictionary<string, string> box)
		{
			Write(PlayerFile(id, "help.json"), box);
		}

		string RedeemedFile
		{
			get { return Path.Combine(root, "redeemed.txt"); }
		}

		public bool IsRedeemed(string code)
		{
			if (!File.Exists(RedeemedFile))
				return false;
			foreach (string line in File.ReadAllLines(RedeemedFile, Encoding.UTF8))
			{
				int tab = line.IndexOf('\t');
				string used = tab < 0 ? line : line.Substring(0, tab);
				if (string.Equals(used, code, StringComparison.OrdinalIgnoreCase))
					return true;
			}
			return false;
		}

		public void MarkRedeemed(string code, string playerId, uint when)
		{
			File.AppendAllText(RedeemedFile, code + "\t" + playerId.Replace('\t', ' ').Replace('\n', ' ') + "\t" + when + "\n", new UTF8Encoding(false));
		}
	}
}
