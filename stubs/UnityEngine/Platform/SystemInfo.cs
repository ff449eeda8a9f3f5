// Part of the stand-in of the Unity engine: facts about the (imaginary) device.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class SystemInfo
	{
		static string uniqueId;

		public static string deviceModel
		{
			get { return "Stand-in Device"; }
		}

		// 32 hex digits from the MD5 of the machine name, so the same machine always gets the same id.
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (uniqueId == null)
				{
					byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName ?? ""));
					StringBuilder sb = new StringBuilder(32);
					foreach (byte b in hash)
						sb.Append(b.ToString("x2"));
					uniqueId = sb.ToString();
				}
				return uniqueId;
			}
		}

		public static string deviceName
		{
			get { return Environment.MachineName; }
		}

		public static string operatingSystem
		{
			get { return "Android OS 4.4.2 / API-19"; }
		}

		public static int graphicsDeviceVendorID
		{
			get { return 0; }
		}

		// In megabytes, as in Unity.
		public static int systemMemorySize
		{
			get { return 2048; }
		}

		public static int processorCount
		{
			get { return Environment.ProcessorCount; }
		}
	}
}
