using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The developer screens, the legacy screens, the level editor and its bot, started by name and driven as the host drives them.
public class DevScreensTests : IDisposable
{
	readonly List<string> log = new List<string>();
	string data;

	public DevScreensTests()
	{
		Debug.sink = log.Add;
	}

	public void Dispose()
	{
		Debug.sink = Console.WriteLine;
	}

	// A scratch data folder; `before` prepares it (a saved sign-in, a level file) before the scene starts.
	void Start(string scene, Action before = null)
	{
		MapButtons.firstLoadedGame = true;
		PlayerProfile.hasBeenLoaded = false;
		data = Scenes.NewData();
		FrameDriver.Reset(data);
		if (before != null)
			before();
		SceneBuilders.Register();
		FrameDriver.Start(scene);
	}

	// A Facebook sign-in kept from an earlier run, as the Facebook stand-in keeps it.
	void SignedIn()
	{
		Directory.CreateDirectory(Path.Combine(data, "Facebook"));
		File.WriteAllText(Path.Combine(data, "Facebook", "session.json"), "{\"user_id\":\"100000000000001\",\"access_token\":\"standin\"}");
	}

	static GUIControl Control(string label, int nth = 0)
	{
		return GUI.drawn.Where(c => c.label == label).ElementAt(nth);
	}

	static bool Shown(string label)
	{
		return GUI.drawn.Any(c => c.label == label);
	}

	// What the control drawn just after the nth one so labelled says (the value beside a button).
	static string Beside(string label, int nth = 0)
	{
		return GUI.drawn[GUI.drawn.IndexOf(Control(label, nth)) + 1].label;
	}

	// Touches the nth OnGUI control so labelled, where it is on screen.
	static void Press(string label, int nth)
	{
		Vector2 c = Control(label, nth).rect.center;
		FrameDriver.Click(c.x, Screen.height - c.y);
		FrameDriver.Frame();
	}

	// Clicks the OnGUI control so labelled and runs one more frame, so every label drawn shows what the click did.
	static void Gui(string label)
	{
		Assert.True(FrameDriver.Gui(label), label);
		FrameDriver.Frame();
	}

	[Fact]
	public void TheQALockOpensOnItsPasswordOnly()
	{
		PlayerProfile.wasLocked = false;
		Start("QAMenu");
		FrameDriver.RunSeconds(2f);
		FrameDriver.Type("wrong");
		Assert.True(FrameDriver.Gui("SUBMIT"));
		FrameDriver.Frame();
		Assert.True(Shown("SUBMIT"));
		Assert.False(Shown("QA"));
		FrameDriver.Type("QA_PASSWORD_PLACEHOLDER");
		Assert.True(FrameDriver.Gui("SUBMIT"));
		FrameDriver.Frame();
		Assert.False(Shown("SUBMIT"));
		Assert.True(Shown("QA"));
	}

	[Fact]
	public void EachQAMenuButtonChangesWhatItsLabelSaysAndClosingReloadsTheMap()
	{
		PlayerProfile.wasLocked = false;
		Start("QAMenu", SignedIn);
		FrameDriver.RunSeconds(2f);
		FrameDriver.Type("QA_PASSWORD_PLACEHOLDER");
		FrameDriver.Gui("SUBMIT");
		Assert.True(FrameDriver.Gui("QA"));
		Assert.True(Scenes.Until(() => Shown("[ Alex Sample ]")));
		string dlc = Path.Combine(StandIn.Folder, "dlc", "v1.5.0.3");
		try
		{
			// progress: the value beside the first "-"; currency beside the second, cookies the third, AB groups the fourth and fifth
			Gui("Reset Game");
			Assert.Equal("0", Beside("-"));
			Gui("Unlock All");
			Assert.Equal("" + PlayerProfile.MAX_LEVEL, Beside("-"));
			Press("-", 0);
			Assert.Equal("" + (PlayerProfile.MAX_LEVEL - 1), Beside("-"));
			Gui("Lock All");
			Press("+", 0);
			Assert.Equal("2", Beside("-"));
			int currency = PlayerProfile.premiumCurrency;
			Press("+", 1);
			Assert.Equal("" + (currency + 100), Beside("-", 1));
			Press("-", 1);
			Assert.Equal("" + currency, Beside("-", 1));
			Gui("Auto Win");
			Assert.Equal("<b>ON</b>", Beside("Auto Win"));
			Gui("Auto Lose");
			Assert.Equal("<b>OFF</b>", Beside("Auto Win"));
			Assert.Equal("<b>ON</b>", Beside("Auto Lose"));
			Gui("Lose Lives");
			Assert.Equal(1, PlayerProfile.nLives);
			Gui("Max Out");
			Assert.Contains("<b>" + PlayerProfile.MAX_COOKIES + "</b>", Beside("-", 2));
			Press("-", 2);
			Assert.Equal("" + (PlayerProfile.MAX_COOKIES - 1), Beside("-", 2));
			Gui("Spawn Cookie");
			Assert.Equal(0, PlayerPrefs.GetInt("movesUntilNextCookie"));
			Gui("To Blocker");
			Assert.Equal("" + PlayerProfile.blockerLevel, Beside("-"));
			Gui("Localization");
			Assert.Equal("<b>OFF</b>", Beside("Localization"));
			int group = PlayerProfile.abTestingGroup;
			Press("-", 3);
			Assert.Equal("" + (group - 1), Beside("-", 3));
			Gui("Get All");
			Assert.True(Shown("Discard"));
			Assert.Equal(8, PlayerProfile.MAX_LIVES);
			Gui("Discard");
			Assert.True(Shown("Get All"));
			Gui("Fake Friends");
			Assert.Equal("<b>ON</b>", Beside("Fake Friends"));
			Gui("Get Help");
			Assert.True(GameManager.Instance.HasValidatedRequests());
			Gui("Send Help");
			Assert.True(GameManager.Instance.HasFriendsRequests());
			Directory.CreateDirectory(dlc);
			File.WriteAllText(Path.Combine(dlc, "level181.txt"), "a new level");
			Gui("Get DLC");
			Assert.True(Scenes.Until(() => Shown("v" + PlayerProfile.CURRENT_VERSION + " (v1.5.0.3) Development")));

			MapButtons map = (MapButtons)GameObject.FindObjectOfType(typeof(MapButtons));
			Assert.True(FrameDriver.Gui("X"));
			FrameDriver.RunSeconds(2f);
			Assert.NotSame(map, GameObject.FindObjectOfType(typeof(MapButtons)));
			Assert.Equal(PlayerProfile.blockerLevel, PlayerPrefs.GetInt("Progress"));
			Assert.True(Shown("QA"));
		}
		finally
		{
			PlayerProfile.autoWin = PlayerProfile.autoLose = PlayerProfile.useFakeFriends = false;
			PlayerProfile.isLocalizationEnabled = true;
			PlayerProfile.vDLC = "";
			if (Directory.Exists(dlc))
				Directory.Delete(dlc, true);
		}
	}

	// Each button's call, against the stand-in server: the reply shows in the results box (the right one),
	// or, when the server refuses, in the connection box (the left one).
	[Fact]
	public void EachServerTestButtonShowsItsReply()
	{
		Start("TestServer");
		FrameDriver.Frame();
		var replies = new[]
		{
			new[] { "Save Game Data", "SaveGameDataSuccess:\nwasSuccessful: True" },
			new[] { "Get Header Data", "GetGameDataSuccess:\ngameData: Header Data" },
			new[] { "Get Public Data", "GetGameDataSuccess:\ngameData: Public Data" },
			new[] { "Get Private Data", "GetGameDataSuccess:\ngameData: Private Data" },
			new[] { "Get Friends' Public Data", "GetFriendsSuccess:" },
			new[] { "Send Help Request as", "SendHelpRequestSuccess:\nnumOfFriends: 2" },
			new[] { "Get Help Requests as", "GetHelpRequestsSuccess:\nnumOfHelpRequests: 1" },
			new[] { "Send Help as", "SendHelpSuccess:\nnumOfFriends: 1" },
			new[] { "Get Help as", "GetHelpSuccess:\nnumOfHelpReceived: 1" },
			new[] { "Delete Help as", "DeleteHelpSuccess:\nsuccess: True" },
			new[] { "Request Refund Code", "RequestRefund connectionInfo:" },
			new[] { "Get DLC", "GetDLC connectionInfo:" },
		};
		foreach (string[] reply in replies)
		{
			Assert.True(FrameDriver.Gui(reply[0]), reply[0]);
			Assert.True(Scenes.Until(() => GUI.drawn.Any(c => c.kind == "TextArea" && c.label.StartsWith(reply[1]))), reply[0]);
		}
		Assert.True(FrameDriver.Gui("Change servers environment"));
		FrameDriver.Frame();
		Assert.True(Shown("Change servers environment\n(Current: Production)"));
		FrameDriver.Gui("Change servers environment");
	}

	bool Logged(string start)
	{
		return log.Any(l => l.StartsWith(start));
	}

	[Fact]
	public void TheSocialTestScreenDrivesTheSignedInPlayersSavesRequestsAndHelp()
	{
		Start("SSDSocialTestUI", SignedIn);
		Assert.True(Scenes.Until(() => Shown("Disconnect") && Logged("GetFriendsRequest Success FACEBOOK")));
		FrameDriver.Gui("Save Data");
		Assert.True(Scenes.Until(() => Logged("SaveGameDataSuccess wasSuccessful:True")));
		FrameDriver.Gui("Load Data");
		Assert.True(Scenes.Until(() => Shown("Restore with Retrieved Data")));
		FrameDriver.Gui("Send Request TO Friends");
		Assert.True(Scenes.Until(() => Logged("SendHelpRequests playerID:100000000000001 #friends:3")));
		FrameDriver.Gui("Fake 2 Validated Request");
		Assert.Contains("GetValidatedHelpSuccess 2", log);
		FrameDriver.Gui("Delete Validated Requests");
		Assert.False(GameManager.Instance.HasValidatedRequests());
		FrameDriver.Gui("Fake 3 Help Request");
		Assert.True(GameManager.Instance.HasFriendsRequests());
		FrameDriver.Gui("Disconnect");
		Assert.True(Scenes.Until(() => !Shown("Disconnect")));
	}

	// FakeUI, on the player's profile (35 in currency, kept), its native dialogs in the player's language;
	// FakeSoundUI's sounds, BAGUI's analytics, JailBreakTest's clean device, SupportCode's field.
	[Fact]
	public void TheOtherDeveloperScreensButtonsDoWhatTheirHandlersSay()
	{
		Start("FakeUI", () => PlayerPrefs.SetInt("premiumCurrency", 35));
		FrameDriver.RunSeconds(1f);
		Assert.Equal(35, PlayerPrefs.GetInt("premiumCurrency"));
		FrameDriver.Gui("IsrotationLocked?");
		Assert.Contains("Rotation Locked? False", log);
		FrameDriver.Gui("Show ShowAlertView");
		Assert.True(FrameDriver.Answer("OK"));
		Assert.Contains("FakeUI::AlertViewOKCallback", log);
		FrameDriver.Gui("Show YNPopup");
		Assert.True(FrameDriver.Answer("Cancel"));
		Assert.Contains("FakeUI::YesNoPopupCancelCallback", log);
		FrameDriver.Gui("Show YNPopup");
		FrameDriver.Gui("Dismiss last Popup");
		Assert.Contains("Dialog dismissed: title", log);

		Start("FakeSoundUI");
		FrameDriver.RunSeconds(1f);
		foreach (string[] sound in new[] { new[] { "Play Chili", "pu_chili" }, new[] { "Play Choco Layour", "pu_choco_layour" }, new[] { "Play Egg Fall", "pu_egg_fall" } })
		{
			FrameDriver.Gui(sound[0]);
			Assert.Contains(FXSoundManager.Instance.m_audioSources, a => a.isPlaying && a.clip.name == sound[1]);
		}

		Start("BAGUI");
		FrameDriver.RunSeconds(1f);
		FrameDriver.Gui("GetOpenUDID");
		Assert.Contains(MirerelAnalytics.Instance.GetOpenUDID(), log);
		Assert.True(FrameDriver.Gui("SendEvent"));
		Assert.Contains(log, l => l.Contains("{\"event\":\"\",") && l.Contains("\"eventString\":\"\"") && l.Contains("\"eventInt\":0"));

		Start("JailBreakTest");
		FrameDriver.Frame();
		Assert.Equal(5, GUI.drawn.Count(c => c.label.EndsWith("? False")));

		Start("SupportCode");
		FrameDriver.Frame();
		FrameDriver.Type("gift25");
		FrameDriver.Frame();
		Assert.True(Shown("GIFT25"));
	}

	// The map's drag Forward and Backward are left out: the map's characters build no meshes on the stand-in yet.
	[Fact]
	public void TheFakeMapScreensPlayOpensTheLastLevelsBriefing()
	{
		Start("FakeMapUI");
		FrameDriver.RunSeconds(2f);
		foreach (string anim in new[] { "Idle", "1st", "2nd" })
			Assert.True(FrameDriver.Gui(anim));
		Assert.True(FrameDriver.Gui("Play"));
		FrameDriver.RunSeconds(1f);
		BitmapText title = ((MapButtons)GameObject.FindObjectOfType(typeof(MapButtons))).preGame_Title;
		Assert.True(title.gameObject.activeInHierarchy);
		Assert.Equal("LEVEL 1", title.text);
		Assert.DoesNotContain(log, l => l.StartsWith("Error: System."));
	}

	// A first run: levels 1 and 2 are open (progress 1), level 3 is locked and dimmed; sound is on.
	[Fact]
	public void TheLegacyLevelListStartsAnOpenLevelAndItsPauseGoesToTheMainMenu()
	{
		Start("DummyMap");
		FrameDriver.RunSeconds(1f);
		Func<string, float> alpha = name => FrameDriver.Find(name).GetComponent<MeshFilter>().mesh.colors[0].a;
		Assert.Equal(1f, alpha("Level2"));
		Assert.Equal(0.5f, alpha("Level3"));
		// Level2 pressed and dragged off, then a drag from empty space released on it: no fresh press, no level.
		Vector2 level2 = FrameDriver.ScreenRect("Level2").Value.center;
		FrameDriver.Drag(level2.x, level2.y, 320f, 150f);
		FrameDriver.Drag(320f, 150f, level2.x, level2.y);
		FrameDriver.RunSeconds(1f);
		Assert.Equal("DummyMap", Application.loadedLevelName);
		Assert.True(FrameDriver.Tap("Level3"));
		FrameDriver.RunSeconds(1f);
		Assert.Equal("DummyMap", Application.loadedLevelName);
		Assert.True(FrameDriver.Tap("pauseButton"));
		FrameDriver.RunSeconds(1f);
		Assert.False(FrameDriver.Find("pause_soundButton").renderer.enabled);
		Assert.False(FrameDriver.Find("pause_musicButton").renderer.enabled);
		Assert.True(FrameDriver.Tap("pause_soundButton"));
		FrameDriver.RunSeconds(1f);
		Assert.Equal(0, PlayerProfile.soundVolume);
		Assert.True(FrameDriver.Tap("pause_exitButton"));
		FrameDriver.RunSeconds(1f);
		Assert.Equal("MainMenu", Application.loadedLevelName);

		Start("MapUI");
		FrameDriver.RunSeconds(1f);
		Assert.True(FrameDriver.Tap("Level2"));
		FrameDriver.RunSeconds(4f);
		Assert.NotNull(GameObject.FindObjectOfType(typeof(Match3)));
		Assert.Equal(2, LevelStateMachine.levelIndex);
	}

	static Match3 Board()
	{
		return (Match3)GameObject.FindObjectOfType(typeof(Match3));
	}

	// Picks a brush in the editor's bar and presses it on a board cell.
	static void Paint(string brush, int x, int y)
	{
		Assert.True(FrameDriver.Tap(brush));
		Vector3 at = Camera.main.WorldToScreenPoint(Board().IndexToWorld(new Match3.Int2(x, y)));
		FrameDriver.Click(at.x, at.y);
	}

	[Fact]
	public void TheLevelEditorPaintsSetsTargetsSavesLoadsAndPlaysItsLevel()
	{
		Start("LevelEditor");
		FrameDriver.RunSeconds(1f);
		Assert.NotNull(Board().GetCandy(new Match3.Int2(0, 0)).obj);
		Paint("brush19", 2, 2);
		Paint("brush2", 3, 3);
		Paint("brush6", 4, 4);
		Assert.Equal(Match3.CandyType.Red, Board().GetCandy(new Match3.Int2(2, 2)).type);
		Assert.Equal(Match3.CandyModifier.Liquorice, Board().GetCandy(new Match3.Int2(3, 3)).modifier);
		Assert.Equal(Match3.MaskType.Jelly1, Board().GetMask(new Match3.Int2(4, 4)).type);
		Assert.True(FrameDriver.Tap("objectiveButton3"));
		FrameDriver.Frame();
		Assert.True(Shown("x10"));

		Assert.True(FrameDriver.Gui("iconSave"));
		string levels = Path.Combine(data, "Levels");
		DateTime today = DateTime.Today;
		Assert.True(File.Exists(Path.Combine(levels, "currentLevel.txt")));
		Assert.Equal(File.ReadAllText(Path.Combine(levels, "currentLevel.txt")), File.ReadAllText(Path.Combine(levels, "level" + today.Day + "_" + today.Month + "_" + today.Year + ".txt")));
		Paint("brush4", 4, 4);
		Assert.Equal(Match3.MaskType.Boundary, Board().GetMask(new Match3.Int2(4, 4)).type);
		Assert.True(FrameDriver.Gui("iconOpen"));
		Assert.Equal(Match3.MaskType.Jelly1, Board().GetMask(new Match3.Int2(4, 4)).type);

		Assert.True(FrameDriver.Gui("iconGreenPlay"));
		FrameDriver.RunSeconds(3f);
		Assert.Equal(Match3.CandyType.Red, Board().GetCandy(new Match3.Int2(2, 2)).type);
		Assert.True(Board().IsInputEnabled());
		Assert.DoesNotContain(log, l => l.StartsWith("Error: System."));
	}

	// Runs frames until done() or that many game seconds have passed.
	static bool Within(float seconds, Func<bool> done)
	{
		for (int frame = 0; frame < seconds * 60 && !done(); frame++)
			FrameDriver.Frame();
		return done();
	}

	// An earlier session's level (level 1) and bot settings: 3 games of at least 20 moves.
	[Fact]
	public void TheBotRunsItsGamesShowsTheSummaryAndReplaysTheBestSlowly()
	{
		Start("LevelEditor", () =>
		{
			Directory.CreateDirectory(Path.Combine(data, "Levels"));
			File.WriteAllText(Path.Combine(data, "Levels", "_dat"), "currentLevel\n3\n20\n0");
			File.Copy(Path.Combine(AppContext.BaseDirectory, "Resources", "level1.txt"), Path.Combine(data, "Levels", "currentLevel.txt"));
		});
		FrameDriver.RunSeconds(1f);
		// X during the first (calibrating) run stops the bot for good.
		Func<bool> running = () => GUI.drawn.Any(c => c.label == "Calibrating Bot" || c.label.StartsWith("Running Bot"));
		Assert.True(FrameDriver.Gui("iconBot"));
		Assert.True(Within(1f, () => Shown("Calibrating Bot")));
		Press("X", 0);
		Assert.False(Within(4f, running));
		// An emptied Games field (0 games) still runs the bot to its summary.
		Assert.True(FrameDriver.Gui("iconSettings"));
		Press("3", 1);
		FrameDriver.Key("Backspace");
		Assert.True(FrameDriver.Gui("iconBot"));
		Assert.True(Within(120f, () => Shown("Watch Game")));
		Assert.DoesNotContain(log, l => l.StartsWith("Error: System."));
		FrameDriver.Key("Backspace");
		FrameDriver.Type("3");
		Assert.True(FrameDriver.Gui("iconSettings"));
		Assert.True(FrameDriver.Gui("iconBot"));
		Assert.True(Within(120f, () => Shown("Watch Game")));
		Assert.True(Shown("SUMMARY OF BOT GAMES"));
		Assert.True(Shown("3/3"));
		// one replay button per game won, the last game's too
		Assert.Equal(3, GUI.drawn.Count(c => c.kind == "Button" && c.label.StartsWith("Moves: ")));
		Assert.True(FrameDriver.Gui("Watch Game"));
		Func<string> moves = () => FrameDriver.Find("movesText").GetComponent<UIText>().text;
		string m0 = moves();
		FrameDriver.RunSeconds(3f);
		string m1 = moves();
		Assert.True(FrameDriver.Gui("iconPlay"));
		FrameDriver.RunSeconds(3f);
		string m2 = moves();
		Assert.True(FrameDriver.Gui("iconPause"));
		FrameDriver.RunSeconds(1f);
		string m3 = moves();
		FrameDriver.RunSeconds(3f);
		string m4 = moves();
		Assert.True(FrameDriver.Gui("iconIncrement"));
		// The step waits for the board to settle, which takes as long as the replayed game's cascades.
		Assert.True(Within(10f, () => moves() != m4));
		FrameDriver.RunSeconds(2f);
		string m5 = moves();
		// The replay waits, plays, pauses and steps one move at a time.
		Assert.Equal(m0, m1);
		Assert.True(int.Parse(m2) < int.Parse(m1));
		Assert.Equal(m3, m4);
		Assert.Equal(int.Parse(m4) - 1, int.Parse(m5));
	}
}
