// Part of the stand-in of the game's HTTP server (see StandInServer.cs): what goes on the wire.
// Replies are framed as the client (src/ServerNamespace/Server.cs) reads them:
//   byte L, L bytes of ASCII lowercase hex of the payload's CRC-32 (no zero padding), the payload;
// payload fields are little-endian, strings UTF-8 with a length before them.
// Requests are urlencoded form bodies, signed with Id = MD5(salt + K + P) in lowercase hex.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace GameServer
{
	// CRC-32 of IEEE 802.3: reflected polynomial 0xEDB88320, start 0xFFFFFFFF, result inverted.
	public static class Crc32
	{
		static readonly uint[] table = MakeTable();

		static uint[] MakeTable()
		{
			uint[] t = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint c = i;
				for (int k = 0; k < 8; k++)
					c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				t[i] = c;
			}
			return t;
		}

		public static uint Compute(byte[] data)
		{
			uint c = 0xFFFFFFFFu;
			for (int i = 0; i < data.Length; i++)
				c = table[(c ^ data[i]) & 0xFF] ^ (c >> 8);
			return ~c;
		}

		public static string Hex(byte[] data)
		{
			return Compute(data).ToString("x");
		}
	}

	public static class Md5
	{
		public static string Hex(string text)
		{
			byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(text));
			StringBuilder sb = new StringBuilder(32);
			foreach (byte b in hash)
				sb.Append(b.ToString("x2"));
			return sb.ToString();
		}
	}

	// Builds a reply payload and frames it.
	public sealed class Payload
	{
		readonly MemoryStream ms = new MemoryStream();
		readonly BinaryWriter w;

		public Payload()
		{
			w = new BinaryWriter(ms, new UTF8Encoding(false));
		}

		public Payload Byte(int value)
		{
			w.Write((byte)value);
			return this;
		}

		public Payload UInt16(int value)
		{
			w.Write((ushort)value);
			return this;
		}

		public Payload Int16(int value)
		{
			w.Write((short)value);
			return this;
		}

		public Payload Int32(int value)
		{
			w.Write(value);
			return this;
		}

		public Payload UInt32(uint value)
		{
			w.Write(value);
			return this;
		}

		public Payload Raw(byte[] bytes)
		{
			w.Write(bytes);
			return this;
		}

		// The UTF-8 bytes after a 1-byte length.
		public Payload Text8(string text)
		{
			byte[] b = Encoding.UTF8.GetBytes(text);
			if (b.Length > byte.MaxValue)
				throw new ArgumentException("longer than 255 bytes: " + text);
			return Byte(b.Length).Raw(b);
		}

		// The UTF-8 bytes after a 2-byte signed length.
		public Payload Text16(string text)
		{
			byte[] b = Encoding.UTF8.GetBytes(text);
			if (b.Length > short.MaxValue)
				throw new ArgumentException("longer than 32767 bytes");
			return Int16(b.Length).Raw(b);
		}

		// The UTF-8 bytes after a 4-byte signed length.
		public Payload Text32(string text)
		{
			byte[] b = Encoding.UTF8.GetBytes(text);
			return Int32(b.Length).Raw(b);
		}

		public byte[] Bytes()
		{
			w.Flush();
			return ms.ToArray();
		}

		// byte L, the CRC-32 hex of the payload, the payload.
		public byte[] Framed()
		{
			return Frame(Bytes());
		}

		public static byte[] Frame(byte[] payload)
		{
			byte[] crc = Encoding.ASCII.GetBytes(Crc32.Hex(payload));
			byte[] all = new byte[1 + crc.Length + payload.Length];
			all[0] = (byte)crc.Length;
			Buffer.BlockCopy(crc, 0, all, 1, crc.Length);
			Buffer.BlockCopy(payload, 0, all, 1 + crc.Length, payload.Length);
			return all;
		}
	}

	public static class Form
	{
		// Fields of an application/x-www-form-urlencoded body ('+' is a space, %xx a byte of UTF-8);
		// a name given twice keeps its last value.
		public static Dictionary<string, string> Parse(string body)
		{
			Dictionary<string, string> fields = new Dictionary<string, string>(StringComparer.Ordinal);
			if (string.IsNullOrEmpty(body))
				return fields;
			foreach (string pair in body.Split('&'))
			{
				if (pair.Length == 0)
					continue;
				int eq = pair.IndexOf('=');
				string name = eq < 0 ? pair : pair.Substring(0, eq);
				string value = eq < 0 ? "" : pair.Substring(eq + 1);
				fields[WebUtility.UrlDecode(name)] = WebUtility.UrlDecode(value);
			}
			return fields;
		}

		// The raw (still escaped) value of a query parameter, or null.
		public static string RawQueryValue(string rawUrl, string name)
		{
			int q = rawUrl.IndexOf('?');
			if (q < 0)
				return null;
			foreach (string pair in rawUrl.Substring(q + 1).Split('&'))
			{
				int eq = pair.IndexOf('=');
				string n = eq < 0 ? pair : pair.Substring(0, eq);
				if (n == name)
					return eq < 0 ? "" : pair.Substring(eq + 1);
			}
			return null;
		}

		// A list the client sends as "a,b,c," (each item followed by a comma): the items, in order.
		public static List<string> CommaList(string value)
		{
			List<string> items = new List<string>((value ?? "").Split(','));
			if (items.Count > 0 && items[items.Count - 1].Length == 0)
				items.RemoveAt(items.Count - 1);
			return items;
		}
	}
}
