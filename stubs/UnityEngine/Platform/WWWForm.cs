// Part of the stand-in of the Unity engine: form fields to POST with WWW.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	// Text fields alone are sent urlencoded, in the order added; once binary data is added the
	// form is sent as multipart/form-data.
	public sealed class WWWForm
	{
		readonly List<string> names = new List<string>();
		readonly List<byte[]> values = new List<byte[]>();
		readonly List<string> fileNames = new List<string>();
		readonly List<string> mimeTypes = new List<string>();
		readonly string boundary = "----StandInFormBoundary" + System.Guid.NewGuid().ToString("N");
		bool hasFiles;

		public WWWForm()
		{
		}

		public void AddField(string fieldName, string value)
		{
			Add(fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null);
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString(CultureInfo.InvariantCulture));
		}

		public void AddBinaryData(string fieldName, byte[] contents)
		{
			AddBinaryData(fieldName, contents, null, null);
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			hasFiles = true;
			// A missing file name becomes "file.dat" and a missing type
			// "application/octet-stream", whatever the contents. Unity instead names the file
			// after the field plus ".dat", and gives PNG data the type "image/png" and a ".png"
			// name.
			Add(fieldName, contents ?? new byte[0], fileName ?? "file.dat", mimeType ?? "application/octet-stream");
		}

		void Add(string name, byte[] value, string fileName, string mimeType)
		{
			names.Add(name ?? "");
			values.Add(value);
			fileNames.Add(fileName);
			mimeTypes.Add(mimeType);
		}

		public Dictionary<string, string> headers
		{
			get
			{
				Dictionary<string, string> h = new Dictionary<string, string>();
				h["Content-Type"] = hasFiles
					? "multipart/form-data; boundary=\"" + boundary + "\""
					: "application/x-www-form-urlencoded";
				return h;
			}
		}

		public byte[] data
		{
			get { return hasFiles ? Multipart() : UrlEncoded(); }
		}

		byte[] UrlEncoded()
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < names.Count; i++)
			{
				if (i > 0)
					sb.Append('&');
				sb.Append(WWW.EscapeURL(names[i]));
				sb.Append('=');
				sb.Append(WWW.EscapeURL(Encoding.UTF8.GetString(values[i])));
			}
			return Encoding.ASCII.GetBytes(sb.ToString());
		}

		byte[] Multipart()
		{
			MemoryStream ms = new MemoryStream();
			for (int i = 0; i < names.Count; i++)
			{
				StringBuilder head = new StringBuilder();
				head.Append("--").Append(boundary).Append("\r\n");
				head.Append("Content-Disposition: form-data; name=\"").Append(names[i]).Append('"');
				if (fileNames[i] != null)
				{
					head.Append("; filename=\"").Append(fileNames[i]).Append("\"\r\n");
					head.Append("Content-Type: ").Append(mimeTypes[i]).Append("\r\n");
				}
				else
					head.Append("\r\nContent-Type: text/plain; charset=\"utf-8\"\r\n");
				head.Append("\r\n");
				Put(ms, Encoding.UTF8.GetBytes(head.ToString()));
				Put(ms, values[i]);
				Put(ms, Encoding.ASCII.GetBytes("\r\n"));
			}
			Put(ms, Encoding.ASCII.GetBytes("--" + boundary + "--\r\n"));
			return ms.ToArray();
		}

		static void Put(MemoryStream ms, byte[] b)
		{
			ms.Write(b, 0, b.Length);
		}
	}
}
