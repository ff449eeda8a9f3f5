/*
 * Reads big-endian integers and length-prefixed UTF-8 strings from a BinaryReader one byte at a
 * time, so the most significant byte comes first regardless of the reader's own byte order.
 */
using UnityEngine;
using System;
using System.IO;

public class BinaryHelper {
	public BinaryHelper() {

	}
	public static int ReadByte(ref BinaryReader dataStream) {
		int myReturnData = dataStream.ReadByte();

		return myReturnData;

	}
	public static int ReadShort(ref BinaryReader dataStream) {
		int myReturnData = ((dataStream.ReadByte() & 255) << 8) | dataStream.ReadByte() & 255;

		// The two bytes form an unsigned value from 0 to 65535, and values of 32768 or more have
		// 65536 subtracted to make them signed: bytes 0xFF, 0xFE give 65534, which becomes -2.
		if (myReturnData >= Mathf.Pow(2, 15)) {
			myReturnData -= Mathf.RoundToInt(Mathf.Pow(2, 16));
		}

		return myReturnData;

	}

	public static int ReadInt16(ref BinaryReader dataStream) {
		int myReturnData = ReadShort(ref dataStream);

		return myReturnData;
	}

	public static int ReadInt32(ref BinaryReader dataStream) {
		int m_byte1 = dataStream.ReadByte();
		int m_byte2 = dataStream.ReadByte();
		int m_byte3 = dataStream.ReadByte();
		int m_byte4 = dataStream.ReadByte();

		int myReturnData = ((m_byte1 & 255) << 24) | ((m_byte2 & 255) << 16) | ((m_byte3 & 255) << 8) | m_byte4 & 255;

		return myReturnData;
	}


	public static String ReadUTF(ref BinaryReader dataStream) {

		// Masking with 0xFFFF turns the signed result back into a length of up to 65535; a zero
		// length returns null, not an empty string.
		int myLength = ReadShort(ref dataStream) & 0xFFFF;

		if (myLength > 0) {
			byte[] myNameBytes = dataStream.ReadBytes(myLength);

			String myChars = System.Text.Encoding.UTF8.GetString(myNameBytes);

			return myChars;

		}
		return null;
	}
}
