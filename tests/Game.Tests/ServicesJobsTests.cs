using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using ServerNamespace;
using Xunit;
using Debug = UnityEngine.Debug;

// The services' jobs as the started game does them: the profile across starts, lives, languages, the social
// and server paths, purchases, spending, ads, analytics, native dialogs and sound.
public class ServicesJobsTests : IDisposable
{
	readonly List<string> log = new List<string>();

	public void Dispose()
	{
		Debug.sink = Console.WriteLine;
	}

	MapButtons Start(string data)
	{
		return Scenes.StartApp(data, log.Add);
	}

	[Fact]
	public void ProgressCurrencyItemsLivesLanguageVolumesAndStarsSurviveARestart()
	{
		string data = Scenes.NewData();
		Start(data);
		// a score file of two levels from an earlier run: the level completed below lies past its end
		using (BinaryWriter w = new BinaryWriter(File.Create(FileManager.GetDataPath() + "score.txt")))
		{
			w.Write(1);
			w.Write((ushort)2);
			w.Write(new byte[10]);
		}
		PlayerProfile.SetProgress(12);
		PlayerProfile.AddCurrency(13);
		PlayerProfile.AddBooster(2, 2);
		PlayerProfile.AddPowerup(3, 4);
		PlayerProfile.LifeLost();
		PlayerProfile.SetLocalization("fr");
		PlayerProfile.SetMusicVolume(0);
		PlayerProfile.SetSoundVolume(0);
		PlayerProfile.CompletedLevel(40, 2, 4321);
		int coins = PlayerProfile.premiumCurrency;
		// another run: the statics start over
		PlayerProfile.progress = 1;
		PlayerProfile.premiumCurrency = PlayerProfile.nBooster2 = PlayerProfile.nPowerup3 = 0;
		PlayerProfile.nLives = 5;
		PlayerProfile.languagePrefix = "en";
		PlayerProfile.musicVolume = PlayerProfile.soundVolume = 1;
		foreach (string field in new[] { "stars", "topScore" })
			Array.Clear((int[])typeof(PlayerProfile).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null));
		Start(data);
		Assert.Equal(12, PlayerProfile.progress);
		Assert.Equal(coins, PlayerProfile.premiumCurrency);
		Assert.Equal(2, PlayerProfile.nBooster2);
		Assert.Equal(4, PlayerProfile.nPowerup3);
		Assert.Equal(4, PlayerProfile.nLives);
		Assert.Equal("fr", PlayerProfile.languagePrefix);
		Assert.Equal("Jouer", Localization.Get("play"));
		Assert.Equal(0, PlayerProfile.musicVolume);
		Assert.Equal(0, PlayerProfile.soundVolume);
		Assert.Equal(2, PlayerProfile.GetStars(39));
		Assert.Equal(4321, PlayerProfile.GetScore(39));
	}

	static void SetPrefTime(string key, DateTime t)
	{
		PlayerPrefs.SetInt(key + "_dd", t.Day);
		PlayerPrefs.SetInt(key + "_mm", t.Month);
		PlayerPrefs.SetInt(key + "_yyyy", t.Year);
		PlayerPrefs.SetInt(key + "_h", t.Hour);
		PlayerPrefs.SetInt(key + "_m", t.Minute);
		PlayerPrefs.SetInt(key + "_s", t.Second);
	}

	[Fact]
	public void ALostLifeComesBackWithTimeARefillFillsThemAndNoLivesSchedulesTheLivesFullNotice()
	{
		string data = Scenes.NewData();
		Start(data);
		PlayerProfile.RestoreLives();
		PlayerProfile.LifeLost();
		PlayerProfile.LifeLost();
		Assert.Equal(3, PlayerProfile.nLives);
		// the next life was due 45 minutes ago: at three lives the fourth takes 40 of them, the fifth 50 more
		SetPrefTime("nextLife", DateTime.Now.AddMinutes(-45));
		Start(data);
		Assert.Equal(4, PlayerProfile.nLives);
		for (int i = 0; i < 4; i++)
			PlayerProfile.LifeLost();
		// the buy-lives panel closed with no lives left, as MapButtons does
		PlayerProfile.pesterLives = true;
		PlayerProfile.ResendPester();
		Assert.Contains("Notification in 8999 s: Snoopy's Sugar Drop / " + Localization.Get("notify_lives") + " (icon48)", log);
		PlayerProfile.pesterLives = false;
		PlayerProfile.RestoreLives();
		Start(data);
		Assert.Equal(PlayerProfile.MAX_LIVES, PlayerProfile.nLives);
	}

	// The visible texts of the screen: the quoted text of each line of the screen dump.
	static List<string> ShownTexts()
	{
		return FrameDriver.Dump().Split('\n').Where(l => l.EndsWith("\"")).Select(l => l.Substring(l.IndexOf('"') + 1).TrimEnd('"')).ToList();
	}

	[Fact]
	public void TheTitleScreenShowsTheChosenLanguagesTextsAndAMissingKeyWarns()
	{
		string data = Scenes.NewData();
		Directory.CreateDirectory(data);
		File.WriteAllText(Path.Combine(data, "playerprefs.txt"), "languagePrefix\ts\tde\n");
		Start(data);
		// the language's file over the universal one, as Localization.Load reads them; level numbers are no words
		HashSet<string> german = new HashSet<string>(File.ReadAllLines("Resources/de.txt").Concat(File.ReadAllLines("Resources/universal.txt")).Select(l => l.Substring(l.IndexOf("= ") + 2)));
		List<string> shown = ShownTexts();
		Assert.Contains("Spielen", shown);
		Assert.All(shown.Where(text => !text.All(char.IsDigit)), text => Assert.Contains(text, german));
		Assert.Equal("", Localization.Get("no_such_text"));
		Assert.Contains("Warning: Localization Error! Key not found: no_such_text", log);
	}

	static SocialUserData Me()
	{
		return SocialManager.Instance.GetUserData(SocialType.FACEBOOK);
	}

	static int Friends()
	{
		return SocialManager.Instance.GetFriends(SocialType.FACEBOOK).Count;
	}

	[Fact]
	public void FacebookSignInFromTheTitleGivesTheGiftSignOutFromSettingsClearsTheFriendsAndSettingsSignsInAgain()
	{
		string data = Scenes.NewData();
		string player = Environment.GetEnvironmentVariable("FACEBOOK_PLAYER_FILE");
		Environment.SetEnvironmentVariable("FACEBOOK_PLAYER_FILE", Path.Combine(data, "nobody.json"));
		try
		{
			Start(data);
			FrameDriver.Answer("OK");
			Assert.True(FrameDriver.Tap("titleScreen_Facebook"));
			FrameDriver.RunSeconds(0.5f);
			Assert.Equal("Facebook / " + Localization.Get("no_connection") + " [OK]", AndroidBridge.OpenDialog);
			FrameDriver.Answer("OK");
		}
		finally
		{
			Environment.SetEnvironmentVariable("FACEBOOK_PLAYER_FILE", player);
		}
		int boosters = PlayerProfile.nBooster2, powerups = PlayerProfile.nPowerup3;
		Assert.True(FrameDriver.Tap("titleScreen_Facebook"));
		FrameDriver.RunSeconds(1f);
		Assert.Equal(boosters + 1, PlayerProfile.nBooster2);
		Assert.Equal(powerups + 1, PlayerProfile.nPowerup3);
		Assert.Equal("Alex Sample", Me().PlayerName);
		Assert.Equal(2, Friends());
		Assert.True(FrameDriver.Tap("titleScreen_Settings"));
		FrameDriver.RunSeconds(1f);
		Assert.Contains(Localization.Get("log_out"), ShownTexts());
		Assert.True(FrameDriver.Tap("settings_Facebook"));
		Assert.True(FrameDriver.Answer("OK"));
		FrameDriver.RunSeconds(0.5f);
		Assert.Equal(0, Friends());
		Assert.Equal("", Me().Id);
		// signing in again from settings: the friends come back, the gift does not
		FrameDriver.RunSeconds(1f);
		Assert.True(FrameDriver.Tap("titleScreen_Settings"));
		FrameDriver.RunSeconds(1f);
		Assert.True(FrameDriver.Tap("settings_Facebook"));
		FrameDriver.RunSeconds(1f);
		Assert.Equal(2, Friends());
		Assert.Equal(boosters + 1, PlayerProfile.nBooster2);
	}

	const string Robin = "100000000000002";
	const string Sam = "100000000000003";

	// A friend's game on the server, saved as the game saves it, with that progress and a score on each level.
	static void SaveOnServer(string id, int progress, int score)
	{
		PlayerProfile.SetProgress(progress);
		for (int i = 0; i < progress; i++)
			PlayerProfile.SetStarValue(i, i < progress - 1 ? 2 : 0, i < progress - 1 ? score : 0);
		bool saved = false;
		GameManager.Instance.StartCoroutine(Server.Connection.SaveGameData(id, progress, "version:v1.5.0;id:" + id + ";level:" + progress + ";currency:20", PlayerProfile.GetPublicData(), PlayerProfile.Save(), true, ok => saved = ok, (c, t, i) => { }));
		Assert.True(Scenes.Until(() => saved));
	}

	static SelectLevel LevelButton(int level)
	{
		return GameObject.FindObjectsOfType(typeof(SelectLevel)).Cast<SelectLevel>().First(b => b.trueLevelIndex == level);
	}

	[Fact]
	public void FriendsProgressFromTheServerShowsOnTheMapAndTheLeaderboardAndSurvivesAnOfflineStart()
	{
		string data = Scenes.NewData();
		Start(data);
		// Sam has played the first level only, with 1200; Robin has played to level 4 (his last level played is the
		// third), with 900 on each
		SaveOnServer(Sam, 2, 1200);
		SaveOnServer(Robin, 4, 900);
		// the player is at level 4 too, with 500 on each level
		for (int i = 0; i < 3; i++)
			PlayerProfile.SetStarValue(i, 2, 500);
		Start(data);
		FrameDriver.Answer("OK");
		Assert.True(FrameDriver.Tap("titleScreen_Facebook"));
		Assert.True(Scenes.Until(() => LevelButton(3).facebookID == Robin));
		FrameDriver.RunSeconds(1f);
		// the friends on the first level are ranked by score
		Assert.Equal(new[] { 1200, 900 }, GameManager.Instance.GetFriendsResultsAtLevel(0).Select(f => f.score));
		// an earlier test's game of this player on the server is not restored
		FrameDriver.Answer("Cancel");
		// the briefing of level 3 lists Robin above the player, now at level 3 with a score there (as on the last
		// level, which a win does not move past)
		PlayerProfile.SetProgress(3);
		Assert.True(FrameDriver.Tap("titleScreen_Play"));
		FrameDriver.RunSeconds(1f);
		Rect button = FrameDriver.ScreenRect(LevelButton(3).gameObject).Value;
		FrameDriver.Click(button.center.x, button.center.y);
		FrameDriver.RunSeconds(1f);
		Assert.Equal("Robin\n900", FrameDriver.Find("preGame2_FriendText1").GetComponent<TextMesh>().text);
		Assert.Equal(Localization.Get("you") + "\n500", FrameDriver.Find("preGame2_FriendText2").GetComponent<TextMesh>().text);
		// the third row, with nobody, shows nothing
		Assert.All(new[] { "Rank3", "FriendText3", "Face3", "PlayerFace3" }, n => Assert.Null(FrameDriver.Find("preGame2_" + n)));
		// another run, offline: the statics start over
		PlayerProfile.isPlayingLastLevel = false;
		int port = StandIn.Server.Port;
		StandIn.Server.Stop();
		try
		{
			Start(data);
			Assert.Equal(Robin, LevelButton(3).facebookID);
		}
		finally
		{
			StandIn.Listen(port);
		}
	}

	static MapButtons Map()
	{
		return (MapButtons)GameObject.FindObjectOfType(typeof(MapButtons));
	}

	// Signs in from the title screen, past the licence (shown by the map before and after the unsupported-device
	// detour), and leaves an earlier test's game of this player on the server unrestored.
	void SignIn()
	{
		while (FrameDriver.Answer("OK"))
			;
		Assert.True(FrameDriver.Tap("titleScreen_Facebook"));
		Assert.True(Scenes.Until(() => AndroidBridge.OpenDialog != null || log.Any(l => l.StartsWith("LoadGameOnServerFail"))));
		FrameDriver.Answer("Cancel");
		FrameDriver.RunSeconds(1f);
	}

	bool Saved()
	{
		return log.Contains("SaveGameDataSuccess wasSuccessful:True");
	}

	[Fact]
	public void TheGameIsSavedOnTheServerOnTheMapAndAfterAPurchaseAndRestoredOnAFreshInstall()
	{
		string data = Scenes.NewData();
		Start(data);
		SignIn();
		PlayerProfile.SetProgress(9);
		// the next start, still signed in, enters the map
		Start(data);
		Assert.True(Scenes.Until(Saved));
		int coins = PlayerProfile.premiumCurrency;
		log.Clear();
		IAPManager.paidInTests = true;
		try
		{
			Map().gameObject.SendMessage("PerformIAP", "Bundle");
			Assert.True(Scenes.Until(Saved));
		}
		finally
		{
			IAPManager.paidInTests = false;
		}
		// another device: the sign-in offers the server's game, and Yes takes it and reloads the map
		Start(Scenes.NewData());
		Assert.Equal(1, PlayerProfile.progress);
		while (FrameDriver.Answer("OK"))
			;
		Assert.True(FrameDriver.Tap("titleScreen_Facebook"));
		Assert.True(Scenes.Until(() => AndroidBridge.OpenDialog != null));
		Assert.Equal(Localization.Get("restore_game_confirm_title") + " / Level: 9\nCoins: " + (coins + 50) + "\nVersion: v1.5.0 [OK] [Cancel]", AndroidBridge.OpenDialog);
		Assert.True(FrameDriver.Answer("OK"));
		FrameDriver.RunSeconds(1f);
		Assert.Equal(9, PlayerProfile.progress);
		Assert.Equal(coins + 50, PlayerProfile.premiumCurrency);
		Assert.Equal("map", Application.loadedLevelName);
	}

	const string Alex = "100000000000001";

	[Fact]
	public void AskingForHelpAtABlockerReachesTheFriendsAndAFriendsHelpBringsAClueOnTheWayToTheMap()
	{
		string data = Scenes.NewData();
		Start(data);
		SignIn();
		// at the first chapter blocker, its first clue under way
		PlayerProfile.SetProgress(30);
		PlayerProfile.SetFirstClue();
		PlayerProfile.AnchorBlockerProgress();
		// the blocker's ask-friends button
		GameManager.Instance.ShowHelpRequest(SocialType.FACEBOOK);
		Assert.True(Scenes.Until(() => AndroidBridge.OpenDialog != null));
		Assert.Equal(" / " + Localization.Get("send_help_request_success") + " [OK]", AndroidBridge.OpenDialog);
		Assert.Contains(log, l => l.StartsWith("Facebook: app request") && l.Contains(Robin));
		Assert.Contains("SendHelpRequestSuccess #friends:3", log);
		FrameDriver.Answer("OK");
		// Robin helps, as his help-friends panel answers the request
		bool helped = false;
		GameManager.Instance.StartCoroutine(Server.Connection.SendHelp(Robin, new Dictionary<string, string> { { Alex, "30" } }, n => helped = true, (c, t, i) => { }));
		Assert.True(Scenes.Until(() => helped));
		Start(data);
		Assert.True(Scenes.Until(() => GameManager.Instance.HasValidatedRequests()));
		Assert.True(FrameDriver.Tap("titleScreen_Play"));
		FrameDriver.RunSeconds(1f);
		Assert.Equal(1, PlayerProfile.blockerProgress);
		Assert.Equal(MapButtons.GameState.ClueDiscovered, Map().GetState());
	}

	static string Text(string name)
	{
		return FrameDriver.Find(name).GetComponent<TextMesh>().text;
	}

	// Erases what the support-code panel's field holds, types a code, submits it and waits for the answer.
	static void Submit(string code)
	{
		for (int i = Map().supportCodeClass.str.Length; i > 0; i--)
			FrameDriver.Key("Backspace");
		FrameDriver.Type(code);
		FrameDriver.RunSeconds(1f);
		Assert.True(FrameDriver.Tap("supportCode_Submit"));
		Scenes.Until(() => Text("supportCode_Message1") != " ");
	}

	[Fact]
	public void SupportCodesGrantCurrencyOrUnlockLevelsAndABadCodeOrNoServerFails()
	{
		File.AppendAllText(Path.Combine(StandIn.Folder, "codes.txt"), "COINS7 once currency 7\nLEVELS20 once levels 20\n");
		Start(Scenes.NewData());
		while (FrameDriver.Answer("OK"))
			;
		Assert.True(FrameDriver.Tap("titleScreen_Settings"));
		FrameDriver.RunSeconds(1f);
		Assert.True(FrameDriver.Tap("settings_SupportCode"));
		FrameDriver.RunSeconds(1f);
		int coins = PlayerProfile.premiumCurrency;
		Submit("coins7");
		Assert.Contains(Localization.Get("code_accepted"), Text("supportCode_Message1"));
		Assert.Equal(coins + 7, PlayerProfile.premiumCurrency);
		Submit("nope");
		Assert.Contains(Localization.Get("code_failed"), Text("supportCode_Message1"));
		Assert.Equal(" ", Text("supportCode_Message2"));
		int port = StandIn.Server.Port;
		StandIn.Server.Stop();
		try
		{
			Submit("levels20");
		}
		finally
		{
			StandIn.Listen(port);
		}
		Assert.Contains(Localization.Get("code_failed"), Text("supportCode_Message1"));
		Assert.Contains(Localization.Get("no_connection"), Text("supportCode_Message2"));
		Submit("levels20");
		Assert.Contains(Localization.Get("unlocked_levels") + "20", Text("supportCode_Message2"));
		Assert.Equal(20, PlayerProfile.progress);
		// closing the panel reloads the map with the levels unlocked
		FrameDriver.RunSeconds(1f);
		Assert.True(FrameDriver.Tap("supportCode_Close"));
		FrameDriver.RunSeconds(1f);
		Assert.Equal("map", Application.loadedLevelName);
		Assert.Equal(3, PlayerProfile.GetStars(18));
	}

	[Fact]
	public void ALevelFromTheServersDlcLandsAtStartAndTheNextStartsBriefingReadsIt()
	{
		string served = Path.Combine(StandIn.Folder, "dlc", "v1.5.0.7");
		Directory.CreateDirectory(served);
		File.WriteAllText(Path.Combine(served, "level1.txt"), File.ReadAllText("Resources/level1.txt").Replace("nScore3=2000", "nScore3=2345"));
		try
		{
			string data = Scenes.NewData();
			Start(data);
			Assert.True(Scenes.Until(() => File.Exists(Path.Combine(data, "DLC", "v1.5.0.7", "level1.txt"))));
			PlayerProfile.WatchedIntro();
			Start(data);
			while (FrameDriver.Answer("OK"))
				;
			Assert.True(FrameDriver.Tap("titleScreen_Play"));
			FrameDriver.RunSeconds(1f);
			Rect button = FrameDriver.ScreenRect(LevelButton(1).gameObject).Value;
			FrameDriver.Click(button.center.x, button.center.y);
			FrameDriver.RunSeconds(1f);
			Assert.Contains("2345", ShownTexts());
		}
		finally
		{
			// the server lives for the whole test run: later games must not download this
			Directory.Delete(served, true);
			PlayerProfile.vDLC = string.Empty;
		}
	}

	// Buys a store item as the map's shop and buy-special panels do, with the store paid or not.
	static void Buy(string bundle, bool paid)
	{
		IAPManager.paidInTests = paid;
		try
		{
			Map().gameObject.SendMessage("PerformIAP", bundle);
			FrameDriver.RunSeconds(0.2f);
		}
		finally
		{
			IAPManager.paidInTests = false;
		}
	}

	[Fact]
	public void UnpaidSpecialItemsFailRestoreFindsNothingAndPaidOnesGiveEightLivesAndAFreeContinue()
	{
		Start(Scenes.NewData());
		while (FrameDriver.Answer("OK"))
			;
		Assert.True(FrameDriver.Tap("titleScreen_Settings"));
		FrameDriver.RunSeconds(1f);
		Assert.True(FrameDriver.Tap("settings_ResetGame"));
		FrameDriver.RunSeconds(0.5f);
		Assert.Equal(" / " + Localization.Get("no_items_to_restore") + " [OK]", AndroidBridge.OpenDialog);
		FrameDriver.Answer("OK");
		try
		{
			foreach (string item in new[] { "Sidekick Spike", "Dr. Woodstock" })
			{
				Buy(item, false);
				Assert.Equal(Localization.Get("transaction_failed") + " / " + Localization.Get("unable_to_connect") + " [OK]", AndroidBridge.OpenDialog);
				FrameDriver.Answer("OK");
			}
			Assert.Equal(0, PlayerProfile.itemSpike + PlayerProfile.itemWoodstock);
			Assert.Equal(5, PlayerProfile.MAX_LIVES);
			GameManager.Instance.lastItemName = Localization.Get("sidekick_spike");
			Buy("Sidekick Spike", true);
			Assert.Equal(Localization.Get("purchase_complete") + " / " + Localization.Get("got_item") + " " + Localization.Get("sidekick_spike") + " [OK]", AndroidBridge.OpenDialog);
			FrameDriver.Answer("OK");
			Assert.Equal(8, PlayerProfile.nLives);
			Assert.Equal(8, PlayerProfile.MAX_LIVES);
			Buy("Dr. Woodstock", true);
			Assert.Equal(1, PlayerProfile.itemWoodstock);
		}
		finally
		{
			PlayerProfile.MAX_LIVES = 5;
		}
	}

	// Whether the analytics receiver has had that event with those properties (as it prints them).
	static bool Received(string name, string properties)
	{
		return Scenes.Until(() => StandIn.Server.Events().Any(e => e.Contains(" " + name + " {") && e.Contains(properties)));
	}

	// Each purchase with the game's currency, as the map's and the level's panels make their calls (the panels
	// themselves are the map's and the level's): the price paid, then its analytics event.
	[Fact]
	public void SpendingOnLivesBoostersPowerUpsContinuesAndCluesDeductsTheCurrencyAndSendsItsEvent()
	{
		Start(Scenes.NewData());
		PlayerProfile.AddCurrency(100);
		int coins = PlayerProfile.premiumCurrency;
		GALDETROAnalytics analytics = GALDETROAnalytics.Instance;
		PlayerProfile.RestoreLives();
		PlayerProfile.LifeLost();
		PlayerProfile.LifeLost();
		int cost = PlayerProfile.GetLivesCost();
		PlayerProfile.AddCurrency(-cost);
		analytics.SendLivesRefilledEvent(PlayerProfile.MAX_LIVES - PlayerProfile.nLives, cost);
		PlayerProfile.RestoreLives();
		Assert.True(Received("LivesRefilled", "NumLives=2, BBSpent=4"));
		PlayerProfile.AddBooster(3, 3);
		PlayerProfile.AddCurrency(-15);
		analytics.SendBoosterPurchased(GALDETROAnalytics.PowerUp.Popping, 15);
		Assert.True(Received("BoosterPurchased", "BoosterID=popping, BBSpent=15"));
		PlayerProfile.AddPowerup(3, 3);
		PlayerProfile.AddCurrency(-20);
		analytics.SendBoosterPurchased(GALDETROAnalytics.PowerUp.Charlie, 20);
		Assert.True(Received("BoosterPurchased", "BoosterID=fastball, BBSpent=20"));
		PlayerProfile.AddCurrency(-5);
		analytics.SendContinuePurchasedEvent(GALDETROAnalytics.PowerUp.Moves, 5);
		Assert.True(Received("ContinuePurchased", "Type=moves, BBSpent=5"));
		PlayerProfile.SetProgress(30);
		PlayerProfile.SetFirstClue();
		PlayerProfile.SetBlockerProgress(3);
		PlayerProfile.AddCurrency(-15);
		analytics.SendCluesBoughtEvent(15);
		Assert.True(Received("CluesBought", "BBSpent=15"));
		Assert.Equal(coins - 59, PlayerProfile.premiumCurrency);
	}

	[Fact]
	public void TheSessionALevelPlayedAndAPurchaseReachTheAnalyticsReceiverAndFiksuPrints()
	{
		Start(Scenes.NewData());
		Assert.True(Received("Session", "CurrentPuzzle=1, JailBroken=no"));
		Assert.Contains("Fiksu: registration event, username \"\"", log);
		Assert.DoesNotContain(log, l => l.StartsWith("Warning: GALDETROAnalytics ERROR!"));
		// a level played, as the level button and the level's end report it
		LevelData level = new LevelData();
		level.nScore1 = 800;
		level.nScore3 = 2000;
		level.nMoves = 12;
		GALDETROAnalytics.Instance.SetCurrentPuzzleNumber(1);
		GALDETROAnalytics.Instance.SetCurrentPuzzleData(ref level);
		GALDETROAnalytics.Instance.SendPuzzleResult("win");
		Assert.True(Received("PuzzlePlayed", "ScoreBronze=800, ScoreGold=2000, Moves=12"));
		Assert.True(Received("PuzzlePlayed", "Result=win"));
		Buy("Bundle", true);
		Assert.True(Received("IAP", "ID=Bundle"));
		Assert.Contains(log, l => l.StartsWith("Fiksu: purchase event"));
	}

	[Fact]
	public void EnteringTheMapShowsAnInterstitialAndARewardedVideoAtABlockerAdvancesTheClueSearch()
	{
		Start(Scenes.NewData());
		Assert.Contains("Chartboost: showing an interstitial at Default", log);
		Assert.Contains("ChartboostAdManager::didCloseInterstitialEvent: Default", log);
		Assert.True(GUI.enabled);
		PlayerProfile.SetProgress(30);
		PlayerProfile.SetFirstClue();
		int videos = PlayerProfile.nVideosPerClue;
		// the blocker's watch-video button, as MapButtons.DelayPlayV4VC calls it
		Map().PlayV4VCAd(Map().adcolonyZoneID, false, false);
		FrameDriver.RunSeconds(1.5f);
		Assert.Equal(videos + 1, PlayerProfile.nVideosPerClue);
		Assert.Equal(MapButtons.GameState.Searching1, Map().GetState());
		// a spot picked: the search runs to its find (the first one always finds) and the piece shows
		Assert.True(FrameDriver.Tap("searching1_a"));
		FrameDriver.RunSeconds(1f);
		Assert.Equal(Localization.Get("searching_area"), Map().searching2_desc.text);
		FrameDriver.RunSeconds(7f);
		Assert.Equal(1, PlayerProfile.clipboards);
		Assert.True(Map().watchVideos_ClueParent1.activeInHierarchy);
		Assert.DoesNotContain(log, l => l.StartsWith("Error: System."));
	}

	[Fact]
	public void TheStartsLicenceDialogCallsBackTheMapAndTheComeBackNotificationsAreScheduled()
	{
		Start(Scenes.NewData());
		Assert.Equal(3, log.Count(l => l.StartsWith("Notification in ") && l.EndsWith(" s: Snoopy's Sugar Drop / " + Localization.Get("notify3") + " (icon48)")));
		Assert.Equal(" / " + Localization.Get("eula") + " [" + Localization.Get("read_agreement2") + "] [" + Localization.Get("ok") + "]", AndroidBridge.OpenDialog);
		Assert.True(FrameDriver.Answer(Localization.Get("read_agreement2")));
		FrameDriver.RunSeconds(0.5f);
		Assert.Contains("http://studio.example/terms/?page=terms", Application.openedURLs);
	}

	// The clips that a sound manager's channels are playing.
	static List<string> Playing(string manager)
	{
		return FrameDriver.Find(manager).GetComponentsInChildren<AudioSource>().Where(a => a.isPlaying).Select(a => a.clip.name).ToList();
	}

	[Fact]
	public void ButtonsAndEffectsPlayTheirClipsTheSoundSettingMutesAndTheMusicSettingStopsTheMusic()
	{
		Start(Scenes.NewData());
		while (FrameDriver.Answer("OK"))
			;
		Assert.True(Map().music.isPlaying);
		Assert.True(FrameDriver.Tap("titleScreen_Settings"));
		FrameDriver.RunSeconds(0.2f);
		Assert.Contains("ui_button_down", Playing("UISoundManager"));
		GameManager.Instance.PlayFXSound("pu_match3");
		Assert.Contains("pu_match3", Playing("FXSoundManager"));
		FrameDriver.RunSeconds(1.5f);
		Assert.True(FrameDriver.Tap("settings_SoundOn"));
		Assert.Equal(0, PlayerProfile.soundVolume);
		FrameDriver.RunSeconds(1.5f);
		Assert.True(FrameDriver.Tap("settings_MusicOn"));
		FrameDriver.RunSeconds(0.2f);
		Assert.Empty(Playing("UISoundManager"));
		Assert.Equal(0, PlayerProfile.musicVolume);
		Assert.False(Map().music.isPlaying);
	}

	[Fact]
	public void AFriendsRequestShowsOnTheWayToTheMapAndHelpingValidatesIt()
	{
		string data = Scenes.NewData();
		Start(data);
		SignIn();
		PlayerProfile.SetProgress(2);
		bool asked = false;
		GameManager.Instance.StartCoroutine(Server.Connection.SendHelpRequest(Robin, new[] { Alex }, "30", n => asked = true, (c, t, i) => { }));
		Assert.True(Scenes.Until(() => asked));
		Start(data);
		Assert.True(Scenes.Until(() => GameManager.Instance.HasFriendsRequests()));
		Assert.True(FrameDriver.Tap("titleScreen_Play"));
		FrameDriver.RunSeconds(1f);
		Assert.Equal(MapButtons.GameState.HelpFriends, Map().GetState());
		Assert.Equal("Robin", Text("helpFriends_Name1"));
		Assert.True(FrameDriver.Tap("helpFriends_Help"));
		Assert.True(Scenes.Until(() => log.Contains("ValidateHelpRequestsSuccess #friends: 1")));
	}
}
