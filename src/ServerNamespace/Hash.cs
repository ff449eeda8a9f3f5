/*
 * Computes CRC-32 checksums and MD5 digests of byte arrays or UTF-8 encoded strings. CRC results
 * come back as a number or as lowercase hex, and MD5 as a lowercase hex string. A 256-entry lookup
 * table is built once, when the class is first used, and every CRC32 call shares it. The string
 * overloads only encode to UTF-8 and hand off to the byte-array versions.
 */
using System;
using System.Security.Cryptography;

using System.Text;

namespace ServerNamespace
{
	public static class Hash
	{
		#region Private Methods

		/// <summary>
		/// The static initializer fills this table before any CRC32 call can read it.
		/// </summary>
		private static readonly uint[] CRC32Table = GenerateCRC32Table();

		private static uint[] GenerateCRC32Table()
		{
			UnityEngine.Debug.Log("Generating CRC32 table...");
			uint[] table = new uint[256];
			const uint kCRCPoly = 0xEDB88320;
			uint c = 0;
		
			for (uint i = 0; i < table.Length; ++i)
			{
				// Entry i is the CRC of the single byte i: eight right shifts, XOR-ing in the
				// reflected polynomial whenever the bit shifted out is 1.
				c = i;
				for (int j = 8; j > 0; --j)
				{
					if ((c & 1) == 1)
						c = (uint)((c >> 1) ^ kCRCPoly);
					else
						c >>= 1;
				}
				table[i] = c;
			}
			return table;
		}

		#endregion

		#region Public Methods

		public static uint CRC32(byte[] bytes)
		{
			// Starts from all ones and is inverted on return; for the ASCII bytes of "123456789"
			// the result is 0xCBF43926.
			uint c = 0xFFFFFFFF;
			
			for (int n = 0; n < bytes.Length; ++n)
			{
				// Looks up the table by the low byte of the running value XOR the input byte, then
				// folds in the remaining 24 bits.
				byte index = (byte)((c ^ bytes[n]) & 0xFF);
				c = (uint)(CRC32Table[index] ^ ((c >> 8) & 0x00FFFFFF));
			}
			return ~c;
		}

		public static string CRC32Hex(byte[] bytes)
		{
			uint result = CRC32(bytes);
			// The hex is not padded, so a CRC of 0x0000ABCD becomes "abcd", not eight digits.
			return string.Format("{0:x}", result);
		}

		public static string MD5(byte[] bytes)
		{
			byte[] hashArray;
			using (MD5CryptoServiceProvider x = new MD5CryptoServiceProvider())
			{
				hashArray = x.ComputeHash(bytes);
			}
			string strHash = string.Empty;
			for (int i = 0; i < hashArray.Length; ++i)
			{
				// Each byte becomes two lowercase hex digits, e.g. 10 becomes "0a".
				strHash += Convert.ToString(hashArray[i], 16).PadLeft(2, '0');
			}
			return strHash.PadLeft(32, '0');
		}

		public static uint CRC32(string str)
		{
			byte[] bytes = UTF8Encoding.UTF8.GetBytes(str);
			return CRC32(bytes);
		}

		public static string CRC32Hex(string str)
		{
			byte[] bytes = UTF8Encoding.UTF8.GetBytes(str);
			return CRC32Hex(bytes);
		}

		public static string MD5(string str)
		{
			byte[] bytes = UTF8Encoding.UTF8.GetBytes(str);
			return MD5(bytes);
		}

		#endregion
	}
}
