// Part of the stand-in of the Unity engine: WWW, a real HTTP request (or file read) run in the background.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	// isDone turns true when the request has ended; until then bytes is empty and text is "".
	// error is null on success, else a short text: "404 Not Found" for a non-2xx status,
	// "Couldn't resolve host", "Couldn't connect to host", "timeout" (after 30 s) and so on.
	public sealed class WWW : IDisposable, IWaitable
	{
		// How long a request may take before it fails with "timeout".
		internal static TimeSpan timeout = TimeSpan.FromSeconds(30);

		static readonly HttpClient client = NewClient();

		// Requests not ended yet: while there are some, the frame driver gives each frame its real 1/60 s.
		internal static int inFlight;

		// Hosts answered by a stand-in in this process (url in, body out; null for 404), so no
		// request to them leaves the machine.
		public static readonly Dictionary<string, Func<string, byte[]>> standInHosts = new Dictionary<string, Func<string, byte[]>>(StringComparer.OrdinalIgnoreCase);

		readonly string requestUrl;
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile bool done;
		volatile bool disposed;
		string errorText;
		byte[] result = new byte[0];
		long received;
		long expected = -1;
		Dictionary<string, string> headersReceived = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public WWW(string url)
			: this(url, null, null, false)
		{
		}

		public WWW(string url, WWWForm form)
			: this(url, form == null ? null : form.data, form == null ? null : form.headers, form != null)
		{
		}

		public WWW(string url, byte[] postData)
			: this(url, postData, null, postData != null)
		{
		}

		WWW(string url, byte[] body, Dictionary<string, string> headers, bool post)
		{
			Interlocked.Increment(ref inFlight);
			requestUrl = url;
			Uri uri;
			if (url == null || !Uri.TryCreate(url, UriKind.Absolute, out uri))
			{
				Finish("Malformed URL");
				return;
			}
			if (uri.IsFile)
			{
				string path = uri.LocalPath;
				Task.Run(() => ReadFile(path));
				return;
			}
			if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
			{
				Finish("Unsupported protocol");
				return;
			}
			Func<string, byte[]> standIn;
			if (standInHosts.TryGetValue(uri.Host, out standIn))
			{
				Task.Run(() =>
				{
					byte[] answer = standIn(url);
					if (answer != null)
					{
						result = answer;
						received = answer.Length;
					}
					Finish(answer == null ? "404 Not Found" : null);
				});
				return;
			}
			HttpRequestMessage request = new HttpRequestMessage(post ? HttpMethod.Post : HttpMethod.Get, uri);
			if (post)
			{
				ByteArrayContent content = new ByteArrayContent(body ?? new byte[0]);
				string type = "application/x-www-form-urlencoded";
				if (headers != null)
				{
					foreach (KeyValuePair<string, string> h in headers)
					{
						if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
							type = h.Value;
						else
							request.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				}
				content.Headers.TryAddWithoutValidation("Content-Type", type);
				request.Content = content;
			}
			cancel.CancelAfter(timeout);
			Task.Run(() => Send(request));
		}

		static HttpClient NewClient()
		{
			SocketsHttpHandler handler = new SocketsHttpHandler();
			handler.AutomaticDecompression = DecompressionMethods.All;
			HttpClient c = new HttpClient(handler);
			c.Timeout = Timeout.InfiniteTimeSpan;
			return c;
		}

		public string url
		{
			get { return requestUrl; }
		}

		public bool isDone
		{
			get { return done; }
		}

		bool IWaitable.IsDone
		{
			get { return done; }
		}

		public string error
		{
			get { return done ? errorText : null; }
		}

		public byte[] bytes
		{
			get { return done ? result : new byte[0]; }
		}

		// The bytes as UTF-8, without a byte order mark.
		public string text
		{
			get
			{
				if (!done)
					return "";
				byte[] b = result;
				int start = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(b, start, b.Length - start);
			}
		}

		public int bytesDownloaded
		{
			get { return (int)Interlocked.Read(ref received); }
		}

		public float progress
		{
			get
			{
				if (done)
					return 1f;
				long total = Interlocked.Read(ref expected);
				if (total <= 0)
					return 0f;
				return Math.Min(1f, (float)Interlocked.Read(ref received) / total);
			}
		}

		// A new texture made from the downloaded image each time it is read.
		public Texture2D texture
		{
			get
			{
				Texture2D t = new Texture2D(2, 2);
				if (done && result.Length > 0)
					t.LoadImage(result);
				return t;
			}
		}

		// The response headers, keys in capitals as in Unity 4 (looked up without regard to case),
		// with the status line under "STATUS".
		public Dictionary<string, string> responseHeaders
		{
			get
			{
				if (!done)
					return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				return headersReceived;
			}
		}

		public void Dispose()
		{
			if (disposed)
				return;
			disposed = true;
			if (done)
				return;
			try
			{
				cancel.Cancel();
			}
			catch (ObjectDisposedException)
			{
			}
		}

		async Task Send(HttpRequestMessage request)
		{
			string failure = null;
			try
			{
				using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token).ConfigureAwait(false))
				{
					string status = (int)response.StatusCode + " " + Reason(response);
					Dictionary<string, string> h = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					h["STATUS"] = "HTTP/" + response.Version.ToString(2) + " " + status;
					AddHeaders(h, response.Headers);
					AddHeaders(h, response.Content.Headers);
					headersReceived = h;
					long? length = response.Content.Headers.ContentLength;
					Interlocked.Exchange(ref expected, length.HasValue ? length.Value : -1);
					using (Stream stream = await response.Content.ReadAsStreamAsync(cancel.Token).ConfigureAwait(false))
					{
						MemoryStream ms = new MemoryStream();
						byte[] buffer = new byte[16384];
						int n;
						while ((n = await stream.ReadAsync(buffer, 0, buffer.Length, cancel.Token).ConfigureAwait(false)) > 0)
						{
							ms.Write(buffer, 0, n);
							Interlocked.Add(ref received, n);
						}
						result = ms.ToArray();
					}
					if (!response.IsSuccessStatusCode)
						failure = status;
				}
			}
			catch (OperationCanceledException)
			{
				failure = disposed ? "aborted" : "timeout";
			}
			catch (HttpRequestException e)
			{
				failure = Describe(e);
			}
			catch (Exception e)
			{
				failure = e.Message;
			}
			finally
			{
				request.Dispose();
			}
			Finish(failure);
		}

		void ReadFile(string path)
		{
			string failure = null;
			try
			{
				result = File.ReadAllBytes(path);
				Interlocked.Exchange(ref received, result.Length);
			}
			catch (Exception)
			{
				failure = "Couldn't open file " + path;
			}
			Finish(failure);
		}

		void Finish(string failure)
		{
			if (!done)
				Interlocked.Decrement(ref inFlight);
			errorText = failure;
			done = true;
			cancel.Dispose();
		}

		static void AddHeaders(Dictionary<string, string> into, HttpHeaders from)
		{
			foreach (KeyValuePair<string, IEnumerable<string>> h in from)
				into[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
		}

		static string Reason(HttpResponseMessage response)
		{
			if (!string.IsNullOrEmpty(response.ReasonPhrase))
				return response.ReasonPhrase;
			// "NotFound" becomes "Not Found".
			string name = response.StatusCode.ToString();
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < name.Length; i++)
			{
				if (i > 0 && char.IsUpper(name[i]) && char.IsLower(name[i - 1]))
					sb.Append(' ');
				sb.Append(name[i]);
			}
			return sb.ToString();
		}

		static string Describe(HttpRequestException e)
		{
			switch (e.HttpRequestError)
			{
				case HttpRequestError.NameResolutionError:
					return "Couldn't resolve host";
				case HttpRequestError.ConnectionError:
					return "Couldn't connect to host";
				case HttpRequestError.SecureConnectionError:
					return "SSL connect error";
			}
			return e.Message;
		}

		// Escapes text for a URL: letters, digits and -_.~ stay, a space becomes '+', every other
		// byte of the UTF-8 form becomes %xx.
		public static string EscapeURL(string s)
		{
			if (s == null)
				return null;
			StringBuilder sb = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(s))
			{
				char c = (char)b;
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '~')
					sb.Append(c);
				else if (c == ' ')
					sb.Append('+');
				else
					sb.Append('%').Append(b.ToString("x2"));
			}
			return sb.ToString();
		}

		// Undoes EscapeURL: '+' becomes a space and %xx a byte, read back as UTF-8.
		public static string UnEscapeURL(string s)
		{
			if (s == null)
				return null;
			List<byte> bytes = new List<byte>(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				int value;
				if (c == '+')
					bytes.Add((byte)' ');
				else if (c == '%' && i + 2 < s.Length && int.TryParse(s.Substring(i + 1, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value))
				{
					bytes.Add((byte)value);
					i += 2;
				}
				else if (char.IsHighSurrogate(c) && i + 1 < s.Length)
				{
					bytes.AddRange(Encoding.UTF8.GetBytes(s.Substring(i, 2)));
					i++;
				}
				else
					bytes.AddRange(Encoding.UTF8.GetBytes(c.ToString()));
			}
			return Encoding.UTF8.GetString(bytes.ToArray());
		}
	}
}
