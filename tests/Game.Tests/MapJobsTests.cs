/*
 * Drives the app from the title screen through the settings, the map, the pre-game briefing, the
 * shops, the chapter blocker and the return from a level, asserting on the game state, the shown
 * texts, PlayerPrefs and the URLs opened. Start resets the statics the map reads and gives
 * FrameDriver a fresh data folder. It then writes the test's PlayerPrefs and, when stars are
 * given, a binary score.txt, and boots the app through Restart. Tests then tap named objects, run
 * the game for some seconds so transitions finish, and read the screen. Start must run before Map,
 * State, Text or any tap, and Dispose undoes the stars a test leaves in the profile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The jobs of the title screen, the settings and the map, each played from the start as the host plays it.
public class MapJobsTests : IDisposable
{
	/// <summary>
	/// Collects each line the app hands to the callback given to StartApp; tests search it for
	/// "Dialog: " prompts, "Error: System." lines and notification lines. xUnit builds a new
	/// instance per test, so the list starts empty for each test.
	/// </summary>
	readonly List<string> log = new List<string>();
	/// <summary>
	/// The data folder Start made; Restart boots on it again, so a second run sees the first run's
	/// saves.
	/// </summary>
	string data;

	/// <summary>
	/// xUnit calls this after each test.
	/// </summary>
	public void Dispose()
	{
		// The loop covers levels 0 to 44, three chapters of 15, and rewrites only levels that hold
		// stars.
		Debug.sink = Console.WriteLine;
		// Later tests' saves carry the profile's stars: leave none.
		for (int i = 0; i < 45; i++)
			if (PlayerProfile.GetStars(i) > 0)
				PlayerProfile.SetStarValue(i, 0, 0);
	}

	// A run of the app to the title screen, on a player's saved values (intro watched unless told) and level stars.
	MapButtons Start(object[] prefs, params int[] stars)
	{
		// Put these statics back to a first load with no booster chosen and the blocker not
		// cleared, because they outlive a single run of the app.
		MapButtons.firstLoadedGame = true;
		MapButtons.lastPlayedMapIndex = -1;
		PlayerProfile.hasBeenLoaded = false;
		PlayerProfile.booster1 = PlayerProfile.booster2 = PlayerProfile.booster3 = false;
		PlayerProfile.mapBlockerCleared = false;
		// The new folder and the driver reset come before any PlayerPrefs write, so the writes
		// land in this run's saves.
		data = Scenes.NewData();
		FrameDriver.Reset(data);
		// Written before the pairs so a pair such as ("hasWatchedIntro", 0) overrides it.
		PlayerPrefs.SetInt("hasWatchedIntro", 1);
		// prefs holds flat key/value pairs, for example ("nLives", 3, "premiumCurrency", 42). A
		// string value goes to SetString and any other value is cast to int, so an odd count or a
		// value of another type throws.
		for (int i = 0; i < prefs.Length; i += 2)
		{
			if (prefs[i + 1] is string)
				PlayerPrefs.SetString((string)prefs[i], (string)prefs[i + 1]);
			else
				PlayerPrefs.SetInt((string)prefs[i], (int)prefs[i + 1]);
		}
		// Layout example: stars 3, 2 give the int 1, the ushort 2, then (byte 3, int 3000) and
		// (byte 2, int 2000). BinaryWriter writes these little-endian, 6 bytes plus 5 per level.
		if (stars.Length > 0)
		{
			// score.txt: header 1, a count, then stars and top score per level
			Directory.CreateDirectory(data);
			// File.Create replaces any score.txt already in the folder.
			using (var w = new BinaryWriter(File.Create(Path.Combine(data, "score.txt"))))
			{
				w.Write(1);
				w.Write((ushort)stars.Length);
				foreach (int s in stars)
				{
					w.Write((byte)s);
					w.Write(s * 1000);
				}
			}
		}
		// Booting comes last, after every save is in place.
		return Restart();
	}

	/// <summary>
	/// A call whose arguments all fit object[] binds here with no stars. To give stars, a test must
	/// wrap its prefs in an explicit new object[] so the trailing ints bind to the other overload.
	/// </summary>
	MapButtons Start(params object[] prefs)
	{
		return Start(prefs, new int[0]);
	}

	// The app started again on the same saves.
	MapButtons Restart()
	{
		return Scenes.StartApp(data, log.Add);
	}

	static MapButtons Map()
	{
		// FindObjectOfType gives null once the map scene is gone, and State() then throws.
		return (MapButtons)GameObject.FindObjectOfType(typeof(MapButtons));
	}

	static MapButtons.GameState State()
	{
		return Map().GetState();
	}

	static string Text(string name)
	{
		// Tries TextMesh, then BitmapText, then UIText; an object with none of these throws.
		GameObject go = FrameDriver.Find(name);
		if (go.GetComponent<TextMesh>() != null)
			return go.GetComponent<TextMesh>().text;
		return go.GetComponent<BitmapText>() != null ? go.GetComponent<BitmapText>().text : go.GetComponent<UIText>().text;
	}

	static void Tap(string name, float seconds = 1f)
	{
		// FrameDriver.Tap returns false when the object cannot be tapped, so this fails at once
		// instead of asserting on a screen that never changed.
		Assert.True(FrameDriver.Tap(name), name + " is not shown");
		FrameDriver.RunSeconds(seconds);
	}

	static void TapAt(GameObject go, float seconds = 1f)
	{
		// Value throws when ScreenRect returns null, so the object must be on screen.
		Vector2 c = FrameDriver.ScreenRect(go).Value.center;
		FrameDriver.Click(c.x, c.y);
		FrameDriver.RunSeconds(seconds);
	}

	static string LastURL()
	{
		// Null when no URL has been opened yet.
		return Application.openedURLs.LastOrDefault();
	}

	// The level buttons the current chapter shows, by level number (one each).
	static Dictionary<int, GameObject> LevelButtons(int chapter)
	{
		var buttons = new Dictionary<int, GameObject>();
		// Keeps the Finished, Unlocked and Ahead buttons, which are all named ...Level(Clone). The
		// level number comes from the parent's name after "mapLevel" (8 characters), plus 15 per
		// earlier chapter: in chapter 3, parent "mapLevel2" gives 30 + 2 = 32. Add throws on a
		// repeated number.
		foreach (Transform t in GameObject.Find("Chapter" + chapter).GetComponentsInChildren<Transform>())
			if (t.name.EndsWith("Level(Clone)"))
				buttons.Add((chapter - 1) * 15 + int.Parse(t.parent.name.Substring(t.parent.name.IndexOf("mapLevel") + 8)), t.gameObject);
		return buttons;
	}

	static int StarsShown(GameObject button)
	{
		// Counts which of the first three star objects are active.
		return button.GetComponent<SelectLevel>().m_stars.Take(3).Count(s => s.activeSelf);
	}

	static float Alpha(string name)
	{
		// Reads the alpha of the mesh's first vertex colour; the arrow tests expect 0.5 for a
		// dimmed arrow and 1 for a live one.
		return FrameDriver.Find(name).GetComponent<MeshFilter>().mesh.colors[0].a;
	}

	// What the level does when it ends: it records a won level's stars, then goes back to the map through
	// MemoryCleaningScene (LevelStateMachine's win and ExitLevel).
	static void LeaveLevel(int stars)
	{
		// Zero stars stands for a lost level and records nothing; a win records a score of stars ×
		// 3000.
		if (stars > 0)
			PlayerProfile.CompletedLevel(LevelStateMachine.levelIndex, stars, stars * 3000);
		PlayerProfile.ExitingLevel();
		MemoryCleaner.targetScene = "Map";
		Application.LoadLevel("MemoryCleaningScene");
		// Four seconds lets MemoryCleaningScene fade out, load the Map and remove itself.
		FrameDriver.RunSeconds(4f);
	}

	[Fact]
	public void TheStartCalibratesTheScreenAndShowsTheTitleInThePlayersLanguage()
	{
		Start("languagePrefix", "fr");
		Assert.Equal(Screen.dpi, PlayerProfile.dpi);
		Assert.Equal(MapButtons.GameState.TitleScreen, State());
		Assert.Equal("Jouer", Text("titleScreen_PlayText"));
		// No exception from the System namespace may reach the log while the title loads.
		Assert.DoesNotContain(log, l => l.StartsWith("Error: System."));
	}

	[Fact]
	public void AFirstRunAsksToAcceptTheLicenceAndReadOpensTheTerms()
	{
		// Overrides the hasWatchedIntro that Start sets, so the licence dialog appears.
		Start("hasWatchedIntro", 0);
		Assert.Contains(log, l => l.StartsWith("Dialog: ") && l.Contains("[Read terms] [OK]"));
		Assert.True(FrameDriver.Answer("Read terms"));
		FrameDriver.RunSeconds(0.5f);
		Assert.Contains("terms", LastURL());
	}

	[Fact]
	public void PlayOnTheTitleShowsTheMapWithLivesNextLifeTimerAndCurrency()
	{
		// The next life falls ten minutes ahead, split into six int prefs. About two seconds pass
		// before the timer is read, so it shows 09 minutes.
		DateTime now = DateTime.Now.AddMinutes(10);
		Start("nLives", 3, "premiumCurrency", 42, "nextLife_yyyy", now.Year, "nextLife_mm", now.Month, "nextLife_dd", now.Day,
			"nextLife_h", now.Hour, "nextLife_m", now.Minute, "nextLife_s", now.Second);
		Tap("titleScreen_Play", 2f);
		Assert.Equal(MapButtons.GameState.Default, State());
		Assert.Equal("3", Text("default_nLives"));
		Assert.Equal("42", Text("default_PremiumCurrencyText"));
		Assert.StartsWith("09<size=55>M", Text("default_NextLifeText"));
	}

	[Fact]
	public void HelpOpensItsPageInThePlayersLanguageAndMoreGamesItsPage()
	{
		Start("languagePrefix", "de");
		Tap("titleScreen_Help", 0.5f);
		Assert.EndsWith("/help/de", LastURL());
		Tap("titleScreen_More", 0.5f);
		Assert.Contains("games", LastURL());
	}

	[Fact]
	public void SettingsToggleMusicAndSoundChangeLanguageOpenInfoAndLegalAndKeepThemAfterARestart()
	{
		Start();
		Tap("titleScreen_Settings");
		Tap("settings_Music");
		Tap("settings_Sound");
		Assert.False(Map().music.enabled);
		Tap("settings_Info");
		Assert.Equal(MapButtons.GameState.Info, State());
		Tap("info_Close");
		Tap("settings_Legal");
		Tap("legal_PrivacyPolicy", 0.5f);
		Assert.Contains("privacy", LastURL());
		Tap("legal_TermsOfUse", 0.5f);
		Assert.Contains("terms", LastURL());
		Tap("legal_Close");
		Tap("settings_Languages");
		Tap("language_IT");
		Tap("language_Close");
		Tap("settings_Close");
		Assert.Equal(MapButtons.GameState.TitleScreen, State());
		Assert.Equal("Gioca", Text("titleScreen_PlayText"));

		// Boots again on the same folder to check the toggles and the language were saved.
		Restart();
		Assert.Equal(0, PlayerProfile.musicVolume);
		Assert.Equal(0, PlayerProfile.soundVolume);
		Assert.False(Map().music.enabled);
		Assert.Equal("Gioca", Text("titleScreen_PlayText"));
	}

	[Fact]
	public void EscapeOnTheTitleAsksToQuitAndYesQuits()
	{
		Start();
		FrameDriver.Key("Escape");
		FrameDriver.RunSeconds(0.5f);
		Assert.Equal(MapButtons.GameState.ExitGame, State());
		Tap("exitGame_yes");
		Assert.True(Application.hasQuit);
	}

	[Fact]
	public void TheMapShowsFinishedCurrentAndLockedLevelsAndMovesBetweenChapters()
	{
		// Progress 5 with stars for levels 1–4: levels 1–4 are finished, 5 is unlocked and 6–15
		// are ahead. Prev is dimmed on this first chapter.
		Start(new object[] { "Progress", 5 }, 3, 2, 1, 3);
		Tap("titleScreen_Play", 2f);
		Dictionary<int, GameObject> levels = LevelButtons(1);
		Assert.Equal(new[] { 3, 2, 1, 3 }, Enumerable.Range(1, 4).Select(l => StarsShown(levels[l])));
		Assert.All(Enumerable.Range(1, 4), l => Assert.Equal("FinishedLevel(Clone)", levels[l].name));
		Assert.Equal("UnlockedLevel(Clone)", levels[5].name);
		Assert.All(Enumerable.Range(6, 10), l => Assert.Equal("AheadLevel(Clone)", levels[l].name));
		Assert.Equal(0.5f, Alpha("default_Prev"));
		Assert.Equal(1f, Alpha("default_Next"));

		// Two Next taps reach m_currentMap 2, where Next dims. The drag then brings the map back
		// to 1, whose next-chapter label reads 31 - 45.
		Tap("default_Next", 2f);
		Tap("default_Next", 2f);
		Assert.Equal(2, MapManager.Instance.m_currentMap);
		Assert.Equal(0.5f, Alpha("default_Next"));
		Assert.Equal(1f, Alpha("default_Prev"));
		// dragging up the screen goes back a chapter
		FrameDriver.Drag(320, 300, 320, 800);
		FrameDriver.RunSeconds(2f);
		Assert.Equal(1, MapManager.Instance.m_currentMap);
		Assert.Equal("31 - 45", Text("default_nextText"));
	}

	[Fact]
	public void ALevelOrPlayOnTheMapOpensItsBriefingWithNumberTargetStarsAndText()
	{
		// Level 8 holds 2 stars, so its briefing lights star 2 but not star 3.
		Start(new object[] { "Progress", 10 }, 3, 3, 3, 3, 3, 3, 3, 2, 3);
		Tap("titleScreen_Play", 2f);
		Tap("default_Play");
		Assert.Equal(MapButtons.GameState.PreGame, State());
		Assert.Equal("LEVEL 10", Text("preGame_Title"));
		Assert.Equal("8000", Text("preGame_ScoreTarget"));
		Assert.Equal("Bring down all the ingredients!", Text("preGame_Description"));
		Tap("preGame_Close");
		TapAt(LevelButtons(1)[8]);
		Assert.Equal("LEVEL 8", Text("preGame_Title"));
		Assert.True(Map().preGame_star2.enabled);
		Assert.False(Map().preGame_star3.enabled);
		Tap("preGame_Close");
		TapAt(LevelButtons(1)[5]);
		Assert.Equal("LEVEL 5", Text("preGame_Title"));
		Assert.Equal("Learn how to make a rainbow swirl!", Text("preGame_Description"));
	}

	[Fact]
	public void BoostersInStockToggleAndTheBuyBoosterPanelSellsAPackOrSendsToTheShop()
	{
		// With nBooster2 in stock, Stripes only toggles booster1. Popping has none in stock and
		// opens the buy panel, where Yes costs 15 (20 → 5), stocks 3 and selects the booster.
		// Swirl then finds 5 too few and sends the player to the shop.
		Start("Progress", 10, "nBooster2", 2, "premiumCurrency", 20);
		Tap("titleScreen_Play", 2f);
		Tap("default_Play");
		Tap("preGame_BoosterStripes");
		Assert.True(PlayerProfile.booster1);
		Tap("preGame_BoosterStripes");
		Assert.False(PlayerProfile.booster1);
		Tap("preGame_BoosterPopping");
		Assert.Equal(MapButtons.GameState.BuyBooster, State());
		Tap("buyBooster_Yes");
		Assert.Equal(MapButtons.GameState.PreGame, State());
		Assert.Equal(3, PlayerPrefs.GetInt("nBooster3"));
		Assert.Equal(5, PlayerPrefs.GetInt("premiumCurrency"));
		Assert.True(PlayerProfile.booster2);
		Tap("preGame_BoosterSwirl");
		Tap("buyBooster_Yes");
		Assert.Equal(MapButtons.GameState.Currency, State());
		Assert.Equal(0, PlayerProfile.nBooster1);
	}

	[Fact]
	public void PlayOnTheBriefingGoesToTheLevelAndWithoutLivesTheLivesPanelRefillsThem()
	{
		DateTime later = DateTime.Now.AddMinutes(10);
		// With no lives, Play opens the lives panel. Yes refills to MAX_LIVES for 10 currency (20
		// → 10) and returns to the briefing.
		Start("Progress", 10, "nLives", 0, "premiumCurrency", 20, "nextLife_yyyy", later.Year, "nextLife_mm", later.Month,
			"nextLife_dd", later.Day, "nextLife_h", later.Hour, "nextLife_m", later.Minute, "nextLife_s", later.Second);
		Tap("titleScreen_Play", 2f);
		Tap("default_Play");
		Tap("preGame_Play");
		Assert.Equal(MapButtons.GameState.BuyLives2, State());
		Tap("buyLives2_Close");
		Assert.Equal(MapButtons.GameState.Default, State());
		Tap("default_Play");
		Tap("preGame_Play");
		Tap("buyLives2_Yes");
		Assert.Equal(PlayerProfile.MAX_LIVES, PlayerPrefs.GetInt("nLives"));
		Assert.Equal(10, PlayerPrefs.GetInt("premiumCurrency"));
		Assert.Equal(MapButtons.GameState.PreGame, State());
		Tap("preGame_Play", 0.5f);
		// The level is reached through MemoryCleaningScene; after four seconds the map is gone and
		// level 10 is loaded.
		Assert.Equal("MemoryCleaningScene", Application.loadedLevelName);
		FrameDriver.RunSeconds(4f);
		Assert.Null(Map());
		Assert.Equal(10, LevelStateMachine.levelIndex);
		Assert.NotNull(GameObject.FindObjectOfType(typeof(Match3)));
	}

	[Fact]
	public void PauseOnTheMapReturnsOrExitsToTheTitle()
	{
		Start();
		Tap("titleScreen_Play", 2f);
		// Pause pressed and dragged off, then a drag from elsewhere released on it: no fresh press, no pause.
		Rect pause = FrameDriver.ScreenRect("default_Pause").Value;
		// The first drag presses Pause and leaves it; the second starts away from it and ends on
		// it. Neither may open the pause menu.
		FrameDriver.Drag(pause.center.x, pause.center.y, pause.center.x, pause.yMax + 60f);
		FrameDriver.Drag(pause.center.x, pause.yMax + 60f, pause.center.x, pause.center.y);
		FrameDriver.RunSeconds(1f);
		Assert.Equal(MapButtons.GameState.Default, State());
		Tap("default_Pause");
		Assert.Equal(MapButtons.GameState.Pause, State());
		Tap("pause_Return");
		Assert.Equal(MapButtons.GameState.Default, State());
		FrameDriver.Key("Escape");
		FrameDriver.RunSeconds(1f);
		Tap("pause_Exit");
		Assert.Equal(MapButtons.GameState.TitleScreen, State());
	}

	[Fact]
	public void TappingTheChapterCharacterPlaysItsAnimation()
	{
		Start("Progress", 16);
		Tap("titleScreen_Play", 2f);
		Assert.Equal(1, MapManager.Instance.m_currentMap);
		AnimClips character = Map().mapCharacters[0].GetComponent<AnimClips>();
		Assert.Equal(0, character.currentClip);
		string idle = CharacterShown();
		// The tap switches the character to clip 1; after two seconds it is back on clip 0 and
		// looks as it did before.
		Tap("Character", 0.1f);
		Assert.Equal(1, character.currentClip);
		Assert.NotEqual(idle, CharacterShown());
		FrameDriver.RunSeconds(2f);
		Assert.Equal(0, character.currentClip);
		Assert.Equal(idle, CharacterShown());
	}

	// What the screen shows of the chapter character.
	static string CharacterShown()
	{
		// Keeps only the dump lines on the character's path, so the comparison ignores the rest of
		// the screen.
		return string.Join("\n", FrameDriver.Dump().Split('\n').Where(l => l.Contains("/Character")));
	}

	[Fact]
	public void ReachingAMilestoneLevelTheRatePromptOpensTheStoreOrMovesTheMilestone()
	{
		// Each answer gets its own Start, so the milestone written by the first pass cannot carry
		// into the second.
		foreach (string answer in new[] { "Rate now", "No, thanks" })
		{
			// Level 8 won brings progress to the milestone, level 9.
			Start("Progress", 8);
			Tap("titleScreen_Play", 2f);
			Tap("default_Play");
			Tap("preGame_Play", 4f);
			int urls = Application.openedURLs.Count;
			LeaveLevel(3);
			Assert.Contains(log, l => l.StartsWith("Dialog: Rate us") && l.Contains("[Rate now] [No, thanks]"));
			Assert.True(FrameDriver.Answer(answer));
			FrameDriver.RunSeconds(0.5f);
			// Rate now moves the milestone to 32 and opens one store URL; No, thanks moves it to
			// 36 and opens none.
			Assert.Equal(answer == "Rate now" ? 32 : 36, PlayerPrefs.GetInt("ratingsNextLevel"));
			Assert.Equal(answer == "Rate now" ? urls + 1 : urls, Application.openedURLs.Count);
			if (answer == "Rate now")
				Assert.Contains("play.google.com", LastURL());
		}
	}

	[Fact]
	public void TheChapterBlockerTellsItsStoryThenSkipForCurrencyUnlocksTheNextChapter()
	{
		// Level 30 won: the blocker's first clue is set and the map opens on its story.
		Start("Progress", 30, "premiumCurrency", 20);
		Tap("titleScreen_Play", 2f);
		Tap("default_Play");
		Tap("preGame_Play", 4f);
		LeaveLevel(3);
		Assert.Equal(MapButtons.GameState.ThoughtBubble, State());
		FrameDriver.Click(320, 300);
		FrameDriver.RunSeconds(1f);
		Assert.Equal(MapButtons.GameState.SpeechBubble, State());
		FrameDriver.Click(320, 300);
		FrameDriver.RunSeconds(1f);
		Assert.Equal(MapButtons.GameState.MapBlocker2, State());
		Assert.Equal("15", Text("mapBlocker2_SkipCost"));
		Tap("mapBlocker2_Skip");
		Assert.Equal(MapButtons.GameState.AllFound, State());
		Assert.Equal(5, PlayerPrefs.GetInt("premiumCurrency"));
		Tap("allFound_Next", 3f);
		Assert.Equal(MapButtons.GameState.Default, State());
		Assert.Equal(31, PlayerPrefs.GetInt("Progress"));
		Assert.Equal(45, PlayerProfile.blockerLevel);
		Assert.Equal(2, MapManager.Instance.m_currentMap);
		Assert.Equal("UnlockedLevel(Clone)", LevelButtons(3)[31].name);
		// a locked level opens nothing
		TapAt(LevelButtons(3)[32]);
		Assert.Equal(MapButtons.GameState.Default, State());

		// Short of currency, Skip opens the shop.
		Start("Progress", 30, "blockerProgress", 0, "premiumCurrency", 5);
		Tap("titleScreen_Play", 2f);
		FrameDriver.Click(320, 300);
		FrameDriver.RunSeconds(1f);
		FrameDriver.Click(320, 300);
		FrameDriver.RunSeconds(1f);
		Tap("mapBlocker2_Skip");
		Assert.Equal(MapButtons.GameState.Currency, State());
	}

	[Fact]
	public void TheBlockerTimersNotifyMeAndRunOutToTheNextVideoOrInTheOtherModelClearIt()
	{
		DateTime tomorrow = DateTime.Now.AddDays(1);
		// The next clue is due tomorrow, so the map opens on the blocker screen. The first
		// NotifyMe tap leaves notify at 0 and the second at 1. The log is cleared in between so
		// only the second tap's notice is checked.
		Start("Progress", 30, "blockerProgress", 1, "lastBlockerProgress", 1, "nextClue_yyyy", tomorrow.Year, "nextClue_mm", tomorrow.Month,
			"nextClue_dd", tomorrow.Day, "nextClue_h", tomorrow.Hour, "nextClue_m", tomorrow.Minute, "nextClue_s", tomorrow.Second);
		Tap("titleScreen_Play", 2f);
		Assert.Equal(MapButtons.GameState.MapBlocker2, State());
		Tap("mapBlocker2_ContinueSearch");
		Assert.Equal(MapButtons.GameState.NextClue, State());
		Tap("nextClue_NotifyMe");
		Assert.Equal(0, PlayerPrefs.GetInt("notify"));
		log.Clear();
		Tap("nextClue_NotifyMe");
		Assert.Equal(1, PlayerPrefs.GetInt("notify"));
		// the untick cancelled the scheduled notices; the tick schedules the next video's again
		Assert.Contains(log, l => l.StartsWith("###### SendNotification: " + Localization.Get("notify_video")));
		// the day goes by
		PlayerProfile.nextClue = DateTime.Now;
		FrameDriver.RunSeconds(1f);
		Assert.Equal(MapButtons.GameState.WatchVideos, State());

		// In the other model (the QA menu's second AB group) the blocker clears itself once its time has run out.
		DateTime yesterday = DateTime.Now.AddDays(-1);
		Start("Progress", 30, "blockerProgress", 1, "lastBlockerProgress", 1, "allClues_yyyy", yesterday.Year, "allClues_mm", yesterday.Month,
			"allClues_dd", yesterday.Day, "allClues_h", yesterday.Hour, "allClues_m", yesterday.Minute, "allClues_s", yesterday.Second);
		// Set after Start but before Play so the blocker, whose allClues time has already passed,
		// clears itself at once.
		PlayerProfile.monetizationModel = 1;
		Tap("titleScreen_Play", 2f);
		Assert.Equal(MapButtons.GameState.AllFound, State());
		Tap("allFound_Next", 3f);
		Assert.Equal(31, PlayerPrefs.GetInt("Progress"));
	}

	[Fact]
	public void ComingBackFromALevelShowsTheChapterPlayedWithItsNewStars()
	{
		// Progress 16 opens on m_currentMap 1; Prev goes to chapter 1 for level 10. Coming back,
		// the map shows index 0 with the new 3 stars, each within 10 units of the button's top
		// edge.
		Start(new object[] { "Progress", 16 }, 3, 3, 3, 3, 3, 3, 3, 3, 3, 1);
		Tap("titleScreen_Play", 2f);
		Tap("default_Prev", 2f);
		TapAt(LevelButtons(1)[10]);
		Assert.Equal("LEVEL 10", Text("preGame_Title"));
		Tap("preGame_Play", 4f);
		LeaveLevel(3);
		Assert.Equal(MapButtons.GameState.Default, State());
		Assert.Equal(0, MapManager.Instance.m_currentMap);
		Assert.Equal(3, StarsShown(LevelButtons(1)[10]));
		// each star just above its button
		Rect button = FrameDriver.ScreenRect(LevelButtons(1)[10]).Value;
		foreach (GameObject star in LevelButtons(1)[10].GetComponent<SelectLevel>().m_stars.Take(3))
			Assert.InRange(FrameDriver.ScreenRect(star).Value.yMin, button.yMax - 10, button.yMax + 10);
	}
}
