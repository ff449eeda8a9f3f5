// Stand-in of the game's HTTP server (the PHP scripts under .../<version>/ that
// src/ServerNamespace/Server.cs posts to) and of the three analytics endpoints that
// src/MirerelAnalytics.cs sends GETs to (Mixpanel's /track/, the "ba" events and the "cram"
// timestamp). None of these servers can be had; this one is written from those callers alone.
// It listens on 127.0.0.1 only, keeps what players save under a data folder (Store.cs), passes
// help requests and help between players, redeems codes from a codes file (Codes.cs, codes.txt)
// and serves DLC from a folder (none by default).
//
// Paths (any prefix before them is accepted, so GAME_SERVER_URL and ANALYTICS_URL may hold one):
//   POST .../<version>/<Script>.php     the game calls, <version> as the client sends it (v1.5.0)
//   POST .../v.TEST/CRC32andMD5.php     the hash test: plain text
//   GET  .../track/?data=<base64 JSON>  an analytics event: decoded and printed; replies 1 (or 0)
//   GET  .../ba/?h=<JSON>               a "hoover" event: printed; replies 1
//   GET  .../hoover/gettimestamp.php?.. the server time: Unix seconds as text
//
// Each call, its form fields and its reply payload (framed as Wire.cs says):
//   SaveGameData     P L He Pu Pr [F=1]  byte 1 saved / 0 refused. Without F a save whose level is
//                                        below the saved one is refused (it would lose progress);
//                                        He and Pu must fit 32767 bytes.
//   GetGameData      P D=1|2|3 [F]       1 header: uint32 saved time, int16 n, n bytes;
//                                        2 public: int16 n, n bytes; 3 private: int32 n, n bytes.
//                                        An empty payload when nothing is saved for P (the client's
//                                        read then fails: transaction Rejected, data "").
//   GetFriends       P F="a,b,"          uint16 n; n x {int16 id, int16 public data} of the listed
//                                        players who have saved.
//   SendHelpRequest  P F="a,b," D        each listed friend (not P) gets request D from P (a newer
//                                        request from P replaces the older); uint16 friends reached.
//   GetHelpRequests  P                   uint16 n; n x {int16 sender id, int16 request data}.
//   SendHelp         P F="a,b," D="x,y," friend i gets help value i from P, and friend i's request
//                                        to P is answered (removed); uint16 friends reached.
//   GetHelp          P                   uint16 n; n x {byte helper id, int16 data}.
//   ValidateHelp     P                   (the client's DeleteHelp) the help P got is used up; byte 1.
//   RequestCode      P C                 byte 0 if C is unknown or used up, else byte 1, byte
//                                        infinite, byte type, int16 value.
//   ValidateCode     P C                 uses up a "once" code; byte 1 if it was usable, else 0 (the
//                                        client does not read it).
//   GetDLC           P [V] [F=1]         the newest folder <dlc>/<version>.<n>/ : byte n, folder name,
//                                        uint16 files; files x {byte name, int16 size, bytes}. An empty
//                                        reply (no data: the client takes it as nothing new) when
//                                        there is no such folder, or when V names it and F is not 1.
// Every call but the hash test must carry K and Id = MD5(salt + K + P) (lowercase hex); a wrong or
// missing one is answered 403, a missing field 400, an unknown script 404.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer
{
	public sealed class ServerOptions
	{
		// 0 picks a free port.
		public int Port = 0;
		public string DataFolder = "gameserver-data";
		// null: no codes.
		public string CodesFile;
		// null: no DLC.
		public string DlcFolder;
		// The client's MD5_Salt (src/ServerNamespace/Server.cs).
		public string Salt = "MD5_SALT_PLACEHOLDER";
	}

	public sealed class StandInServer : IDisposable
	{
		readonly ServerOptions options;
		readonly Store store;
		readonly object logGate = new object();
		readonly List<string> events = new List<string>();
		HttpListener listener;
		Task loop;
		int port;

		// Where each line of the server's log goes; the console by default.
		public Action<string> Log;

		public StandInServer(ServerOptions options)
		{
			this.options = options;
			store = new Store(options.DataFolder);
			Log = Console.WriteLine;
		}

		public StandInServer(int port, string dataFolder, string codesFile, string dlcFolder)
			: this(new ServerOptions { Port = port, DataFolder = dataFolder, CodesFile = codesFile, DlcFolder = dlcFolder })
		{
		}

		public int Port
		{
			get { return port; }
		}

		// http://127.0.0.1:PORT/
		public string BaseUrl
		{
			get { return "http://127.0.0.1:" + port + "/"; }
		}

		// A value for GAME_SERVER_URL.
		public string GameUrl
		{
			get { return BaseUrl + "GAME/"; }
		}

		// A value for ANALYTICS_URL.
		public string AnalyticsUrl
		{
			get { return BaseUrl + "analytics/"; }
		}

		public ServerOptions Options
		{
			get { return options; }
		}

		// The analytics events received so far, one line each as printed.
		public string[] Events()
		{
			lock (events)
				return events.ToArray();
		}

		public void Start()
		{
			if (listener != null)
				throw new InvalidOperationException("already started");
			for (int attempt = 0; ; attempt++)
			{
				int p = options.Port != 0 ? options.Port : FreePort();
				HttpListener l = new HttpListener();
				l.Prefixes.Add("http://127.0.0.1:" + p + "/");
				try
				{
					l.Start();
				}
				catch (HttpListenerException)
				{
					l.Close();
					if (options.Port != 0 || attempt >= 5)
						throw;
					continue;
				}
				listener = l;
				port = p;
				break;
			}
			loop = Task.Run(Serve);
		}

		static int FreePort()
		{
			TcpListener t = new TcpListener(IPAddress.Loopback, 0);
			t.Start();
			int p = ((IPEndPoint)t.LocalEndpoint).Port;
			t.Stop();
			return p;
		}

		public void Stop()
		{
			HttpListener l = listener;
			if (l == null)
				return;
			listener = null;
			try
			{
				l.Stop();
				l.Close();
			}
			catch (ObjectDisposedException)
			{
			}
			try
			{
				loop.Wait(TimeSpan.FromSeconds(5));
			}
			catch (AggregateException)
			{
			}
		}

		public void Dispose()
		{
			Stop();
		}

		void Print(string line)
		{
			lock (logGate)
				Log(line);
		}

		async Task Serve()
		{
			HttpListener l = listener;
			while (l != null && l.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await l.GetContextAsync().ConfigureAwait(false);
				}
				catch (Exception)
				{
					break;
				}
				_ = Task.Run(() => Handle(context));
			}
		}

		// What a handler answers: a status, a body and its type.
		sealed class Answer
		{
			public int Status = 200;
			public byte[] Body = new byte[0];
			public string Type = "application/octet-stream";
			public string Note = "";

			public static Answer Framed(Payload p, string note)
			{
				return new Answer { Body = p.Framed(), Note = note };
			}

			public static Answer Text(int status, string text, string note)
			{
				return new Answer { Status = status, Body = Encoding.UTF8.GetBytes(text), Type = "text/plain; charset=utf-8", Note = note };
			}

			public static Answer Empty(string note)
			{
				return new Answer { Note = note };
			}
		}

		// A request's cause of refusal.
		sealed class Refused : Exception
		{
			public readonly int Status;

			public Refused(int status, string message)
				: base(message)
			{
				Status = status;
			}
		}

		void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string path = request.Url.AbsolutePath;
			Answer answer;
			try
			{
				if (request.HttpMethod == "POST")
					answer = Post(path, ReadBody(request));
				else if (request.HttpMethod == "GET")
					answer = Get(path, request.RawUrl);
				else
					answer = Answer.Text(405, "Method Not Allowed", "");
			}
			catch (Refused e)
			{
				answer = Answer.Text(e.Status, e.Message, e.Message);
			}
			catch (Exception e)
			{
				answer = Answer.Text(500, "Internal Server Error", e.GetType().Name + ": " + e.Message);
			}
			Print(request.HttpMethod + " " + path + " -> " + answer.Status + (answer.Note.Length > 0 ? " " + answer.Note : ""));
			try
			{
				HttpListenerResponse response = context.Response;
				response.StatusCode = answer.Status;
				response.ContentType = answer.Type;
				response.ContentLength64 = answer.Body.Length;
				response.OutputStream.Write(answer.Body, 0, answer.Body.Length);
				response.Close();
			}
			catch (Exception)
			{
				// The client went away.
			}
		}

		static Dictionary<string, string> ReadBody(HttpListenerRequest request)
		{
			using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
			{
				string body = reader.ReadToEnd();
				string type = request.ContentType ?? "";
				if (type.Length > 0 && !type.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
					throw new Refused(415, "Unsupported Media Type: " + type);
				return Form.Parse(body);
			}
		}

		// ---- the game's calls ----

		Answer Post(string path, Dictionary<string, string> form)
		{
			string[] parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length < 2)
				throw new Refused(404, "Not Found");
			string script = parts[parts.Length - 1];
			string version = parts[parts.Length - 2];
			if (version == "v.TEST")
			{
				if (script != "CRC32andMD5.php")
					throw new Refused(404, "Not Found");
				return HashTest(form);
			}
			switch (script)
			{
				case "SaveGameData.php":
					return SaveGameData(Signed(form, true));
				case "GetGameData.php":
					return GetGameData(Signed(form, true));
				case "GetFriends.php":
					return GetFriends(Signed(form, true));
				case "SendHelpRequest.php":
					return SendHelpRequest(Signed(form, true));
				case "GetHelpRequests.php":
					return GetHelpRequests(Signed(form, true));
				case "SendHelp.php":
					return SendHelp(Signed(form, true));
				case "GetHelp.php":
					return GetHelp(Signed(form, true));
				case "ValidateHelp.php":
					return ValidateHelp(Signed(form, true));
				case "RequestCode.php":
					return RequestCode(Signed(form, false));
				case "ValidateCode.php":
					return ValidateCode(Signed(form, false));
				case "GetDLC.php":
					return GetDLC(version, Signed(form, false));
			}
			throw new Refused(404, "Not Found");
		}

		// Checks Id = MD5(salt + K + P); with needPlayer, P must be a usable player id.
		Dictionary<string, string> Signed(Dictionary<string, string> form, bool needPlayer)
		{
			string p = Field(form, "P", true);
			string k = Field(form, "K", false);
			string id = Field(form, "Id", false);
			long key;
			if (!long.TryParse(k, out key))
				throw new Refused(400, "Bad Request: K is not a number");
			if (!string.Equals(Md5.Hex(options.Salt + k + p), id, StringComparison.OrdinalIgnoreCase))
				throw new Refused(403, "Forbidden: bad signature for P=" + p);
			if (needPlayer && !Store.ValidId(p))
				throw new Refused(400, "Bad Request: P must be 1 to " + Store.MaxIdBytes + " bytes");
			return form;
		}

		static string Field(Dictionary<string, string> form, string name, bool mayBeEmpty)
		{
			string value;
			if (!form.TryGetValue(name, out value) || (!mayBeEmpty && value.Length == 0))
				throw new Refused(400, "Bad Request: missing " + name);
			return value;
		}

		static string Optional(Dictionary<string, string> form, string name)
		{
			string value;
			return form.TryGetValue(name, out value) ? value : "";
		}

		static uint Now()
		{
			return (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

		static bool Fits16(string text)
		{
			return Encoding.UTF8.GetByteCount(text) <= short.MaxValue;
		}

		Answer HashTest(Dictionary<string, string> form)
		{
			string s = Field(form, "S", true);
			byte[] b = Encoding.UTF8.GetBytes(s);
			string text = "CRC32: " + Crc32.Compute(b) + " CRC32 (hex): " + Crc32.Hex(b) + " MD5: " + Md5.Hex(s);
			return Answer.Text(200, text, text);
		}

		Answer SaveGameData(Dictionary<string, string> form)
		{
			string p = form["P"];
			int level;
			if (!int.TryParse(Field(form, "L", false), out level) || level <= 0)
				throw new Refused(400, "Bad Request: L must be a level above 0");
			string header = Field(form, "He", false);
			string pub = Field(form, "Pu", false);
			string priv = Field(form, "Pr", false);
			bool force = Optional(form, "F") == "1";
			if (!Fits16(header) || !Fits16(pub))
				return Answer.Framed(new Payload().Byte(0), "P=" + p + " refused: header or public data over 32767 bytes");
			lock (store.Gate)
			{
				SavedGame old = store.LoadGame(p);
				if (old != null && old.Level > level && !force)
					return Answer.Framed(new Payload().Byte(0), "P=" + p + " refused: level " + level + " below saved level " + old.Level + " (no force)");
				SavedGame game = new SavedGame { Id = p, Level = level, Saved = Now(), Header = header, Public = pub, Private = priv };
				store.SaveGame(game);
			}
			return Answer.Framed(new Payload().Byte(1), "P=" + p + " saved level " + level + (force ? " (force)" : ""));
		}

		Answer GetGameData(Dictionary<string, string> form)
		{
			string p = form["P"];
			string d = Field(form, "D", false);
			if (d != "1" && d != "2" && d != "3")
				throw new Refused(400, "Bad Request: D must be 1, 2 or 3");
			SavedGame game;
			lock (store.Gate)
				game = store.LoadGame(p);
			if (game == null)
				return Answer.Framed(new Payload(), "P=" + p + " D=" + d + ": nothing saved");
			Payload reply = new Payload();
			if (d == "1")
				reply.UInt32(game.Saved).Text16(game.Header);
			else if (d == "2")
				reply.Text16(game.Public);
			else
				reply.Text32(game.Private);
			return Answer.Framed(reply, "P=" + p + " D=" + d + " level " + game.Level);
		}

		// Distinct usable ids of a comma list, in order.
		static List<string> Ids(string list)
		{
			List<string> ids = new List<string>();
			foreach (string raw in Form.CommaList(list))
			{
				string id = raw.Trim();
				if (Store.ValidId(id) && !ids.Contains(id))
					ids.Add(id);
			}
			return ids;
		}

		Answer GetFriends(Dictionary<string, string> form)
		{
			string p = form["P"];
			List<string> asked = Ids(Field(form, "F", false));
			List<SavedGame> found = new List<SavedGame>();
			lock (store.Gate)
			{
				foreach (string id in asked)
				{
					SavedGame game = store.LoadGame(id);
					if (game != null && found.Count < ushort.MaxValue)
						found.Add(game);
				}
			}
			Payload reply = new Payload().UInt16(found.Count);
			foreach (SavedGame game in found)
				reply.Text16(game.Id).Text16(game.Public);
			return Answer.Framed(reply, "P=" + p + " friends found " + found.Count + " of " + asked.Count);
		}

		Answer SendHelpRequest(Dictionary<string, string> form)
		{
			string p = form["P"];
			List<string> friends = Ids(Field(form, "F", false));
			friends.Remove(p);
			string data = Field(form, "D", false);
			if (!Fits16(data))
				throw new Refused(400, "Bad Request: D over 32767 bytes");
			int reached = 0;
			lock (store.Gate)
			{
				foreach (string friend in friends)
				{
					if (reached == ushort.MaxValue)
						break;
					Dictionary<string, string> box = store.Requests(friend);
					box.Remove(p);
					box[p] = data;
					store.SetRequests(friend, box);
					reached++;
				}
			}
			return Answer.Framed(new Payload().UInt16(reached), "P=" + p + " request \"" + data + "\" to " + string.Join(",", friends));
		}

		Answer GetHelpRequests(Dictionary<string, string> form)
		{
			string p = form["P"];
			Dictionary<string, string> box;
			lock (store.Gate)
				box = store.Requests(p);
			List<KeyValuePair<string, string>> items = box.Take(ushort.MaxValue).ToList();
			Payload reply = new Payload().UInt16(items.Count);
			foreach (KeyValuePair<string, string> item in items)
				reply.Text16(item.Key).Text16(item.Value);
			return Answer.Framed(reply, "P=" + p + " requests " + items.Count);
		}

		Answer SendHelp(Dictionary<string, string> form)
		{
			string p = form["P"];
			List<string> friends = Form.CommaList(Field(form, "F", false));
			List<string> values = Form.CommaList(Optional(form, "D"));
			if (friends.Count != values.Count)
				throw new Refused(400, "Bad Request: " + friends.Count + " ids in F but " + values.Count + " values in D");
			int reached = 0;
			List<string> helped = new List<string>();
			lock (store.Gate)
			{
				Dictionary<string, string> mine = store.Requests(p);
				for (int i = 0; i < friends.Count; i++)
				{
					string friend = friends[i].Trim();
					if (!Store.ValidId(friend) || friend == p || helped.Contains(friend) || !Fits16(values[i]) || reached == ushort.MaxValue)
						continue;
					Dictionary<string, string> box = store.Help(friend);
					box.Remove(p);
					box[p] = values[i];
					store.SetHelp(friend, box);
					mine.Remove(friend);
					helped.Add(friend);
					reached++;
				}
				store.SetRequests(p, mine);
			}
			return Answer.Framed(new Payload().UInt16(reached), "P=" + p + " helped " + string.Join(",", helped));
		}

		Answer GetHelp(Dictionary<string, string> form)
		{
			string p = form["P"];
			Dictionary<string, string> box;
			lock (store.Gate)
				box = store.Help(p);
			List<KeyValuePair<string, string>> items = box.Where(kv => Encoding.UTF8.GetByteCount(kv.Key) <= byte.MaxValue).Take(ushort.MaxValue).ToList();
			Payload reply = new Payload().UInt16(items.Count);
			foreach (KeyValuePair<string, string> item in items)
				reply.Text8(item.Key).Text16(item.Value);
			return Answer.Framed(reply, "P=" + p + " help " + items.Count);
		}

		Answer ValidateHelp(Dictionary<string, string> form)
		{
			string p = form["P"];
			int count;
			lock (store.Gate)
			{
				count = store.Help(p).Count;
				store.SetHelp(p, new Dictionary<string, string>());
			}
			return Answer.Framed(new Payload().Byte(1), "P=" + p + " help used up: " + count);
		}

		SupportCode FindCode(string code)
		{
			Dictionary<string, SupportCode> codes = Codes.Load(options.CodesFile, Print);
			SupportCode c;
			return codes.TryGetValue(code.Trim(), out c) ? c : null;
		}

		Answer RequestCode(Dictionary<string, string> form)
		{
			string p = form["P"];
			string code = Field(form, "C", false);
			SupportCode c = FindCode(code);
			bool usable;
			lock (store.Gate)
				usable = c != null && (c.Infinite || !store.IsRedeemed(c.Code));
			if (!usable)
				return Answer.Framed(new Payload().Byte(0), "P=" + p + " code " + code + (c == null ? " unknown" : " used up"));
			Payload reply = new Payload().Byte(1).Byte(c.Infinite ? 1 : 0).Byte(c.Type).Text16(c.Value);
			return Answer.Framed(reply, "P=" + p + " code " + c.Code + ": type " + c.Type + " value " + c.Value + (c.Infinite ? " (infinite)" : ""));
		}

		Answer ValidateCode(Dictionary<string, string> form)
		{
			string p = form["P"];
			string code = Field(form, "C", false);
			SupportCode c = FindCode(code);
			bool ok;
			lock (store.Gate)
			{
				ok = c != null && (c.Infinite || !store.IsRedeemed(c.Code));
				if (ok && !c.Infinite)
					store.MarkRedeemed(c.Code, p, Now());
			}
			return Answer.Framed(new Payload().Byte(ok ? 1 : 0), "P=" + p + " code " + code + (ok ? " redeemed" : c == null ? " unknown" : " already used"));
		}

		// The newest <dlc>/<version>.<n> folder, or null.
		DirectoryInfo NewestDlc(string version)
		{
			if (string.IsNullOrEmpty(options.DlcFolder) || !Directory.Exists(options.DlcFolder))
				return null;
			DirectoryInfo best = null;
			foreach (DirectoryInfo d in new DirectoryInfo(options.DlcFolder).GetDirectories(version + ".*"))
			{
				if (best == null || CompareVersions(d.Name, best.Name) > 0)
					best = d;
			}
			return best;
		}

		// Dotted names compared part by part, numbers as numbers.
		static int CompareVersions(string a, string b)
		{
			string[] x = a.Split('.');
			string[] y = b.Split('.');
			for (int i = 0; i < Math.Max(x.Length, y.Length); i++)
			{
				if (i >= x.Length)
					return -1;
				if (i >= y.Length)
					return 1;
				long m, n;
				int c = long.TryParse(x[i], out m) && long.TryParse(y[i], out n) ? m.CompareTo(n) : string.CompareOrdinal(x[i], y[i]);
				if (c != 0)
					return c;
			}
			return 0;
		}

		Answer GetDLC(string version, Dictionary<string, string> form)
		{
			string p = form["P"];
			string current = Optional(form, "V");
			bool force = Optional(form, "F") == "1";
			DirectoryInfo dir = NewestDlc(version);
			if (dir == null)
				return Answer.Empty("P=" + p + " no DLC for " + version);
			if (dir.Name == current && !force)
				return Answer.Empty("P=" + p + " DLC " + current + " is the newest");
			if (Encoding.UTF8.GetByteCount(dir.Name) > byte.MaxValue)
				throw new Refused(500, "DLC folder name over 255 bytes: " + dir.Name);
			List<FileInfo> files = new List<FileInfo>();
			foreach (FileInfo f in dir.GetFiles().OrderBy(f => f.Name, StringComparer.Ordinal))
			{
				if (f.Length > short.MaxValue || Encoding.UTF8.GetByteCount(f.Name) > byte.MaxValue)
				{
					Print("GetDLC: skipped " + f.FullName + ": over 32767 bytes, or its name over 255 bytes");
					continue;
				}
				if (files.Count < ushort.MaxValue)
					files.Add(f);
			}
			Payload reply = new Payload().Text8(dir.Name).UInt16(files.Count);
			foreach (FileInfo f in files)
			{
				byte[] b = File.ReadAllBytes(f.FullName);
				reply.Text8(f.Name).Int16(b.Length).Raw(b);
			}
			return Answer.Framed(reply, "P=" + p + " DLC " + dir.Name + ", " + files.Count + " files" + (current.Length > 0 ? " (had " + current + ")" : ""));
		}

		// ---- analytics ----

		Answer Get(string path, string rawUrl)
		{
			string trimmed = path.TrimEnd('/');
			if (trimmed.EndsWith("/track", StringComparison.Ordinal) || trimmed == "/track")
				return Track(rawUrl);
			if (trimmed.EndsWith("/ba", StringComparison.Ordinal) || trimmed == "/ba")
				return Hoover(rawUrl);
			if (trimmed.EndsWith("/hoover/gettimestamp.php", StringComparison.Ordinal))
				return Timestamp(rawUrl);
			throw new Refused(404, "Not Found");
		}

		void Event(string line)
		{
			lock (events)
				events.Add(line);
			Print(line);
		}

		// Mixpanel's track call: data is base64 of a JSON {"event":..,"properties":{..}}; the client
		// does not escape it, so a '+' may arrive as a space.
		Answer Track(string rawUrl)
		{
			string data = Form.RawQueryValue(rawUrl, "data");
			if (data == null)
				throw new Refused(400, "Bad Request: missing data");
			string json;
			try
			{
				string b64 = Uri.UnescapeDataString(data).Replace(' ', '+');
				json = Encoding.UTF8.GetString(Convert.FromBase64String(b64));
			}
			catch (FormatException)
			{
				Event("analytics track: data is not base64: " + data);
				return Answer.Text(200, "0", "not base64");
			}
			string line = Analytics.Describe(json);
			if (line == null)
			{
				Event("analytics track: not an event: " + json);
				return Answer.Text(200, "0", "not an event");
			}
			Event("analytics track: " + line);
			return Answer.Text(200, "1", "");
		}

		// The "ba" endpoint: h is the event's JSON as text; everything after "h=" is taken.
		Answer Hoover(string rawUrl)
		{
			int at = rawUrl.IndexOf("?h=", StringComparison.Ordinal);
			if (at < 0)
				at = rawUrl.IndexOf("&h=", StringComparison.Ordinal);
			if (at < 0)
				throw new Refused(400, "Bad Request: missing h");
			string json = Uri.UnescapeDataString(rawUrl.Substring(at + 3));
			string line = Analytics.Describe(json);
			Event("analytics ba: " + (line ?? json));
			return Answer.Text(200, "1", "");
		}

		Answer Timestamp(string rawUrl)
		{
			List<string> asked = new List<string>();
			foreach (string name in new[] { "a", "v", "u", "ou", "vid", "oid" })
			{
				string value = Form.RawQueryValue(rawUrl, name);
				if (value != null)
					asked.Add(name + "=" + Uri.UnescapeDataString(value));
			}
			string now = Now().ToString();
			Event("analytics timestamp: " + string.Join(" ", asked) + " -> " + now);
			return Answer.Text(200, now, "");
		}
	}
}
