/*
 * Drives the game's server calls against one in-process StandInServer: saves and loads, friends'
 * progress, help requests, support codes, DLC downloads, a lost connection and the server test
 * screen. A module initializer starts that server and sets the URL variables before any test runs.
 * Tests that stop it listen again on the same port in finally, so those URLs stay valid. Each test
 * collects the game's log through Debug.sink and waits with Scenes.Until for the log line or state
 * that a reply produces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using GameServer;
using ServerNamespace;
using UnityEngine;
using Xunit;

// One stand-in game server for the whole test process, started before any game code reads
// GAME_SERVER_URL and ANALYTICS_URL (each is read once).
static class StandIn
{
	/// <summary>
	/// A GUID per process, so runs never share saves, codes or DLC.
	/// </summary>
	public static readonly string Folder = Path.Combine(Path.GetTempPath(), "game-tests", "server-" + Guid.NewGuid().ToString("N"));
	public static StandInServer Server;

	/// <summary>
	/// Runs when the assembly loads, ahead of every test, which is what puts the URLs in place
	/// before the game reads them.
	/// </summary>
	[ModuleInitializer]
	internal static void Start()
	{
		Directory.CreateDirectory(Path.Combine(Folder, "dlc"));
		File.WriteAllText(Path.Combine(Folder, "codes.txt"), "GIFT25 once currency 25\n");
		// Port 0 lets the system pick a free port; Server.Port then reports it.
		Listen(0);
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", Server.GameUrl);
		// Set after Listen, so the variables carry the port actually bound.
		Environment.SetEnvironmentVariable("ANALYTICS_URL", Server.AnalyticsUrl);
	}

	public static void Listen(int port)
	{
		// Each call makes a new server over the same folders, so saved games and codes outlive a
		// Stop and restart.
		Server = new StandInServer(new ServerOptions { Port = port, DataFolder = Path.Combine(Folder, "data"), CodesFile = Path.Combine(Folder, "codes.txt"), DlcFolder = Path.Combine(Folder, "dlc") });
		Server.Start();
	}
}

// The game's server calls, through GameManager and Server, against the stand-in server.
public class ServerTests : IDisposable
{
	readonly List<string> log = new List<string>();

	public ServerTests()
	{
		// xUnit builds a new instance per test, so each test's log starts empty.
		UnityEngine.Debug.sink = line => log.Add(line);
	}

	public void Dispose()
	{
		UnityEngine.Debug.sink = Console.WriteLine;
	}

	bool Logged(string line)
	{
		// An exact whole-line match, not a substring.
		return log.Contains(line);
	}

	// The game's managers, signed in as that player with those friends. The Facebook item is the
	// game's plain SocialItem, not SocialFacebook, which fetches friends' pictures from
	// graph.facebook.com.
	static GameManager Play(string id, params string[] friends)
	{
		SocialItem facebook = null;
		// facebook is assigned inside the build callback, which runs within Load.
		Scenes.Load(() =>
		{
			new GameObject("GameManager", typeof(GameManager));
			facebook = new GameObject("Facebook", typeof(SocialItem)).GetComponent<SocialItem>();
			facebook.transform.parent = new GameObject("SocialManager", typeof(SocialManager)).transform;
		});
		FrameDriver.Frame();
		facebook.m_userData.Id = id;
		// Marked connected directly; each friend's FirstName is its id.
		facebook.m_connected = true;
		foreach (string friend in friends)
			facebook.AddFriend(new SocialUserData { Id = friend, FirstName = friend });
		return GameManager.Instance;
	}

	[Fact]
	public void AGameSavedByAPlayerLoadsBackForThatPlayer()
	{
		GameManager game = Play("alex");
		PlayerProfile.SetProgress(7);
		PlayerProfile.premiumCurrency = 42;
		game.SaveGameOnServer();
		Assert.True(Scenes.Until(() => Logged("SaveGameDataSuccess wasSuccessful:True")));
		int level = 0, currency = 0;
		game.LoadGameFromServer(SocialType.FACEBOOK, (version, l, c) => { level = l; currency = c; });
		// level stays 0 until the load callback runs, and the saved progress of 7 is nonzero, so
		// this waits for the reply.
		Assert.True(Scenes.Until(() => level != 0));
		Assert.Equal(7, level);
		Assert.Equal(42, currency);
	}

	[Fact]
	public void AFriendsSavedProgressReachesTheFriendsList()
	{
		// robin reaches the fourth level: the third (index 2) is the last one played.
		GameManager game = Play("robin");
		PlayerProfile.SetProgress(4);
		game.SaveGameOnServer();
		Assert.True(Scenes.Until(() => Logged("SaveGameDataSuccess wasSuccessful:True")));
		// Play builds a new scene, now signed in as sam with robin as friend; the reply arrives
		// after GetFriendsData.
		game = Play("sam", "robin");
		game.GetFriendsData();
		Assert.True(Scenes.Until(() => game.GetFriendIDWithLevelMaxAt(2) == "robin"));
	}

	[Fact]
	public void AHelpRequestIsFoundAnsweredAndValidated()
	{
		PlayerProfile.SetProgress(30);
		GameManager asker = Play("kim", "lee");
		asker.SendHelpRequests(false, new List<string> { "lee" });
		Assert.True(Scenes.Until(() => Logged("SendHelpRequestSuccess #friends:1")));
		GameManager helper = Play("lee", "kim");
		helper.GetHelpRequests();
		Assert.True(Scenes.Until(() => helper.HasFriendsRequests()));
		helper.ValidateHelpRequests();
		Assert.True(Scenes.Until(() => Logged("ValidateHelpRequestsSuccess #friends: 1")));
		asker = Play("kim", "lee");
		asker.GetValidatedHelpRequests();
		Assert.True(Scenes.Until(() => asker.HasValidatedRequests()));
		// CountValidatedRequests fills this array with the validating friends' ids and returns how
		// many there are.
		string[] ids = new string[3];
		Assert.Equal(1, asker.CountValidatedRequests(ref ids));
		Assert.Equal("lee", ids[0]);
	}

	// As MapButtons' support-code dialog calls the server: a code that is not infinite is
	// validated, and currency (type 0) is added.
	[Fact]
	public void ASupportCodeGrantsItsCurrencyOnceThenFails()
	{
		GameManager game = Play("dana");
		int before = PlayerProfile.premiumCurrency;
		// MissingParameters marks "no reply yet"; it is reset before the second request so the
		// wait sees only that request's answer.
		Server.TransactionStatus last = Server.TransactionStatus.MissingParameters;
		Action<Server.ConnectionStatus, Server.TransactionStatus, string> info = (connection, transaction, text) => last = transaction;
		Action<byte, string> validated = (type, value) =>
		{
			if (type == 0)
				PlayerProfile.AddCurrency(int.Parse(value));
		};
		Action<string, string, bool, byte, string> requested = (player, code, infinite, type, value) =>
			game.StartCoroutine(Server.Connection.ValidateRefund(player, code, type, value, validated, info));
		game.StartCoroutine(Server.Connection.RequestRefund("dana", "GIFT25", requested, info));
		// GIFT25 is the once-only code written into codes.txt at start, worth 25 currency.
		Assert.True(Scenes.Until(() => PlayerProfile.premiumCurrency == before + 25));
		last = Server.TransactionStatus.MissingParameters;
		game.StartCoroutine(Server.Connection.RequestRefund("dana", "GIFT25", requested, info));
		Assert.True(Scenes.Until(() => last != Server.TransactionStatus.MissingParameters));
		Assert.Equal(Server.TransactionStatus.Rejected, last);
		// The rejected second use leaves the currency as after the first.
		Assert.Equal(before + 25, PlayerProfile.premiumCurrency);
	}

	[Fact]
	public void ADlcFileOnTheServerLandsInTheDlcFolder()
	{
		string served = Path.Combine(StandIn.Folder, "dlc", "v1.5.0.2");
		Directory.CreateDirectory(served);
		File.WriteAllText(Path.Combine(served, "level181.txt"), "a new level");
		try
		{
			GameManager game = Play("erin");
			game.GetDLC();
			// The version folder name on the server is kept under the game's DLC folder.
			string landed = Path.Combine(Application.persistentDataPath, "DLC", "v1.5.0.2", "level181.txt");
			Assert.True(Scenes.Until(() => File.Exists(landed)));
			Assert.Equal("a new level", File.ReadAllText(landed));
		}
		finally
		{
			// the server lives for the whole test run: later games must not download this
			Directory.Delete(served, true);
		}
	}

	[Fact]
	public void WithNoServerASaveEndsInTheFailureCallback()
	{
		GameManager game = Play("fay");
		// Kept so the server can listen again on the same port, which the URL variables name.
		int port = StandIn.Server.Port;
		StandIn.Server.Stop();
		try
		{
			bool saved = false;
			Server.ConnectionStatus? status = null;
			// status is set only by the info callback; saved would be set only by the success one.
			game.StartCoroutine(Server.Connection.SaveGameData("fay", 1, "header", "public", "private", false, ok => saved = true, (connection, transaction, text) => status = connection));
			Assert.True(Scenes.Until(() => status != null));
			Assert.Equal(Server.ConnectionStatus.Fail, status);
			Assert.False(saved);
		}
		finally
		{
			StandIn.Listen(port);
		}
	}

	[Fact]
	public void TheServerTestScreenShowsTheReplyToAButton()
	{
		Scenes.Load(() => Scenes.Quad("TestServer", typeof(TestServer)));
		// One frame draws the screen's GUI before its button is pressed.
		FrameDriver.Frame();
		Assert.True(FrameDriver.Gui("Test CRC32 and MD5"));
		// Waited for, since the server's half of the text comes over HTTP.
		Assert.True(Scenes.Until(() => GUI.drawn.Any(c => c.label.StartsWith("Server side:"))));
		// Server side, then client side: the same CRC32 and MD5 of the same text.
		string[] lines = GUI.drawn.First(c => c.label.StartsWith("Server side:")).label.Split('\n');
		Assert.Equal(lines[1], lines[3]);
	}
}
