// Part of the stand-in of the game's HTTP server (see StandInServer.cs): the support codes file
// (format at the top of codes.txt), read again on every request so edits apply at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GameServer
{
	public sealed class SupportCode
	{
		public string Code;
		public bool Infinite;
		// 0 currency, 1 levels, 2 other: as the game's ValidateRefundSuccess reads it.
		public byte Type;
		public string Value;
	}

	public static class Codes
	{
		public static Dictionary<string, SupportCode> Load(string path, Action<string> log)
		{
			Dictionary<string, SupportCode> codes = new Dictionary<string, SupportCode>(StringComparer.OrdinalIgnoreCase);
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
				return codes;
			string[] lines = File.ReadAllLines(path, Encoding.UTF8);
			for (int n = 0; n < lines.Length; n++)
			{
				string line = lines[n].Trim();
				if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
					continue;
				string[] f = line.Split(new[] { ' ', '\t' }, 4, StringSplitOptions.RemoveEmptyEntries);
				SupportCode c = f.Length == 4 ? Parse(f) : null;
				if (c == null)
				{
					log(path + ":" + (n + 1) + ": skipped, not CODE once|infinite TYPE VALUE: " + line);
					continue;
				}
				codes[c.Code] = c;
			}
			return codes;
		}

		static SupportCode Parse(string[] f)
		{
			SupportCode c = new SupportCode();
			c.Code = f[0];
			string uses = f[1].ToLowerInvariant();
			if (uses == "once")
				c.Infinite = false;
			else if (uses == "infinite")
				c.Infinite = true;
			else
				return null;
			switch (f[2].ToLowerInvariant())
			{
				case "0":
				case "currency":
					c.Type = 0;
					break;
				case "1":
				case "levels":
					c.Type = 1;
					break;
				case "2":
				case "other":
					c.Type = 2;
					break;
				default:
					return null;
			}
			c.Value = f[3].Trim();
			int number;
			if (c.Type != 2 && !int.TryParse(c.Value, out number))
				return null;
			if (Encoding.UTF8.GetByteCount(c.Value) > short.MaxValue)
				return null;
			return c;
		}
	}
}
