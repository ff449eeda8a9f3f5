// Console program of the stand-in game server (see StandInServer.cs): serves on 127.0.0.1 until
// Ctrl+C or SIGTERM.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace GameServer
{
	/// <summary>
	/// Reads the flags into ServerOptions, each flag taking the next argument as its value, then
	/// starts StandInServer and prints its URLs. It then waits until Ctrl+C or SIGTERM sets the
	/// shared event; both handlers cancel the default exit so that Stop still runs. Exit codes: 0
	/// after stopping or after --help, 2 for a bad argument, 1 when listening fails.
	/// </summary>
	static class Program
	{
		const string Usage = "usage: GameServer [--port N] [--data DIR] [--codes FILE] [--dlc DIR] [--salt TEXT]\n"
			+ "  --port N      port on 127.0.0.1 (default 8080; 0 picks a free one)\n"
			+ "  --data DIR    where saves, help and used codes are kept (default ./gameserver-data)\n"
			+ "  --codes FILE  support codes (default codes.txt beside the program; format at its top)\n"
			+ "  --dlc DIR     DLC folders named <version>.<n> (v1.5.0.1, ...); default none\n"
			+ "  --salt TEXT   MD5 salt of the signatures (default the client's MD5_SALT_PLACEHOLDER)";

		static int Main(string[] args)
		{
			ServerOptions options = new ServerOptions();
			options.Port = 8080;
			options.CodesFile = Path.Combine(AppContext.BaseDirectory, "codes.txt");
			for (int i = 0; i < args.Length; i++)
			{
				string value = i + 1 < args.Length ? args[i + 1] : null;
				switch (args[i])
				{
					case "--port":
						int port;
						if (value == null || !int.TryParse(value, out port) || port < 0 || port > 65535)
							return Fail("--port needs a number from 0 to 65535");
						options.Port = port;
						break;
					case "--data":
						options.DataFolder = value;
						break;
					case "--codes":
						options.CodesFile = value;
						break;
					case "--dlc":
						options.DlcFolder = value;
						break;
					case "--salt":
						options.Salt = value;
						break;
					case "-h":
					case "--help":
						Console.WriteLine(Usage);
						return 0;
					default:
						return Fail("unknown argument " + args[i]);
				}
				if (value == null)
					return Fail(args[i] + " needs a value");
				i++;
			}

			StandInServer server = new StandInServer(options);
			try
			{
				server.Start();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("GameServer: cannot listen on 127.0.0.1:" + options.Port + ": " + e.Message);
				return 1;
			}
			Console.WriteLine("Stand-in game server on " + server.BaseUrl);
			Console.WriteLine("  game calls:  POST " + server.GameUrl + "<version>/<Script>.php   (GAME_SERVER_URL=" + server.GameUrl + ")");
			Console.WriteLine("               SaveGameData GetGameData GetFriends SendHelpRequest GetHelpRequests SendHelp");
			Console.WriteLine("               GetHelp ValidateHelp RequestCode ValidateCode GetDLC; POST " + server.GameUrl + "v.TEST/CRC32andMD5.php");
			Console.WriteLine("  analytics:   GET " + server.AnalyticsUrl + "track/?data=..  ba/?h=..  hoover/gettimestamp.php   (ANALYTICS_URL=" + server.AnalyticsUrl + ")");
			Console.WriteLine("  data:        " + Path.GetFullPath(options.DataFolder));
			Console.WriteLine("  codes:       " + (File.Exists(options.CodesFile) ? Path.GetFullPath(options.CodesFile) : options.CodesFile + " (missing: no codes)"));
			Console.WriteLine("  DLC:         " + (string.IsNullOrEmpty(options.DlcFolder) ? "none" : Path.GetFullPath(options.DlcFolder)));
			Console.WriteLine("Ctrl+C stops it.");

			ManualResetEvent stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) =>
			{
				e.Cancel = true;
				stop.Set();
			};
			using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
			{
				context.Cancel = true;
				stop.Set();
			}))
			{
				stop.WaitOne();
			}
			server.Stop();
			Console.WriteLine("Stopped.");
			return 0;
		}

		static int Fail(string message)
		{
			Console.Error.WriteLine("GameServer: " + message);
			Console.Error.WriteLine(Usage);
			return 2;
		}
	}
}
