// Part of the stand-in of the Unity engine: a text or binary file loaded as an asset.
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] data;
		string decoded;

		public TextAsset(string name, byte[] bytes)
		{
			this.name = name;
			data = bytes ?? new byte[0];
		}

		public byte[] bytes
		{
			get { return data; }
		}

		// The bytes as UTF-8, without a byte order mark.
		public string text
		{
			get
			{
				if (decoded == null)
				{
					int start = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
					decoded = Encoding.UTF8.GetString(data, start, data.Length - start);
				}
				return decoded;
			}
		}

		public override string ToString()
		{
			return text;
		}
	}
}
