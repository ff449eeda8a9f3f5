/*
 * Keeps the whole player state in static fields and persists it in two places: most scalars go to
 * PlayerPrefs one key each, while per-level stars and top scores live in a binary score.txt under
 * FileManager.GetDataPath(). Load must run before anything reads the profile: it reads PlayerPrefs
 * with defaults, clamps progress, rebuilds the three timestamps from six int keys each, credits
 * lives for elapsed time, loads or creates the score file and reschedules notifications. Save
 * produces a "key:value;" string that Restore and RestoreCurrencyOnly parse back, and
 * GetPublicData produces a bracketed level list that Restore reads in a second pass. Progress,
 * blockerLevel, the clue timers and the lives timer are linked: CompletedLevel advances progress
 * but holds it at blockerLevel and starts clues there, and SetNextBlockerLevel moves the blocker
 * 15 levels on.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using ServerNamespace;

/// <summary>
/// Every member is static, so all callers in the process share one profile and any change is seen
/// everywhere at once.
/// </summary>
public class PlayerProfile {
	// --------------------------------------------------------------------------
	// Static Fields
	// --------------------------------------------------------------------------
	public static string CURRENT_VERSION = "1.5.0";

	/// <summary>
	/// CompletedLevel advances progress only while this is true, and clears it when it does.
	/// </summary>
	public static bool isPlayingLastLevel = false;
	/// <summary>
	/// Level counter that CompletedLevel increments; Load clamps it to MIN_LEVEL..MAX_LEVEL, so the
	/// 0 written by ResetGame survives a reload.
	/// </summary>
	public static int progress = 1;
	/// <summary>
	/// Item counts changed through AddPowerup, which floors them at 0; nPowerup4 is read by Load
	/// and written by AddPowerup but is not part of the Save string.
	/// </summary>
	public static int nPowerup1 = 0;
	public static int nPowerup2 = 0;
	public static int nPowerup3 = 0;
	public static int nPowerup4 = 0;
	/// <summary>
	/// Booster counts changed through AddBooster, floored at 0 and written to PlayerPrefs on every
	/// change.
	/// </summary>
	public static int nBooster1 = 0;
	public static int nBooster2 = 0;
	public static int nBooster3 = 0;

	/// <summary>
	/// Set by Load once PlayerPrefs, lives and localization have been processed, just before the
	/// score file is read.
	/// </summary>
	public static bool hasBeenLoaded = false;

	/// <summary>
	/// SetNextRespawn clamps this to 0..MAX_LIVES every time a life is lost or gained.
	/// </summary>
	public static int nLives = 5;
	/// <summary>
	/// Load raises this to 8 when itemSpike is above 0; CheckLives has refill steps for a sixth,
	/// seventh and eighth life that only apply then.
	/// </summary>
	public static int MAX_LIVES = 5;
	public static int LIVES_PESTER = 3;
	/// <summary>
	/// Stored as six separate int keys (day, month, year, hour, minute, second), so milliseconds
	/// are lost on a round trip; CheckLives and LifeGained measure elapsed minutes from it.
	/// </summary>
	public static DateTime nextLife;

	/// <summary>
	/// Two-letter code passed to Localization.Load; when the key is absent, Load derives it from
	/// the system language.
	/// </summary>
	public static string languagePrefix = "en";
	/// <summary>
	/// Treated as an on/off value: SetSoundVolume switches UI sound on only for 1.
	/// </summary>
	public static int musicVolume = 1;
	public static int soundVolume = 1;

	/// <summary>
	/// Load defaults this to 20 when the key is missing; AddCurrency floors it at 0, while
	/// AddReward adds without a floor.
	/// </summary>
	public static int premiumCurrency = 0;
	/// <summary>
	/// Counts down once per move in MoveCompleted and is topped up by FortuneCookieSpawned (+50),
	/// FortuneCookieOpened (+200) and ReachedCookieCap (+200).
	/// </summary>
	public static int movesUntilNextCookie = 200;
	public static int movesUntilNextCostume = 75;
	/// <summary>
	/// Combined with costumeIndex in GetCostumeModelIndex; CostumeCollected raises it and
	/// CostumeUsed resets it to 0.
	/// </summary>
	public static int costumeProgress = 0;
	public static int costumeIndex = 0;
	/// <summary>
	/// FortuneCookieOpened increments it and wraps from 32 back to 1, so after the first wrap it
	/// cycles through 1..31.
	/// </summary>
	public static int proverbIndex = 0;

	/// <summary>
	/// Level that holds progress until clues are found; SetProgress makes it the smallest multiple
	/// of 15 not below progress, never under 30.
	/// </summary>
	public static int blockerLevel = 30;
	/// <summary>
	/// 1 enables clue notifications and 0 disables them; ToggleNotify flips it and reschedules or
	/// cancels accordingly.
	/// </summary>
	public static int notify = 1;
	public static int blockerProgress = -1; // Nb clues found, starting from 0; if -1 it means the clues are locked
	public static int lastBlockerProgress = -1;
	/// <summary>
	/// Both are persisted as six int keys like nextLife; NewClueFound compares now with nextClue
	/// and AllCluesFound compares now with allClues.
	/// </summary>
	public static DateTime nextClue;
	public static DateTime allClues;
	/// <summary>
	/// Also sizes stars and topScore when the type initializes, because those field initializers
	/// run after this one; changing it later does not resize the arrays.
	/// </summary>
	public static int MAX_LEVEL = 180;
	public static int LEVELS_PER_MAP = 15;
	public static int MIN_LEVEL = 0;
	/// <summary>
	/// Derived from blockerLevel by SetMaxCookies; the 25 here is replaced whenever SetProgress,
	/// Load or SetNextBlockerLevel runs.
	/// </summary>
	public static int MAX_COOKIES = 25;

	/// <summary>
	/// Read by Load and compared with progress during the version-change step; Load then writes
	/// MAX_LEVEL under this key but leaves the static at the value it read.
	/// </summary>
	public static int lastMaxLevel = 75;

	public static bool booster1 = false;
	public static bool booster2 = false;
	public static bool booster3 = false;

	// Map blocker cleared by the player?
	public static bool mapBlockerCleared = false;
	// Nb of cookies collected by the player
	public static int nCookiesCollected = 0;

	/// <summary>
	/// Level at which a rating request is due; Load resets it to 9, 32 or 53 depending on which of
	/// those progress has not yet reached.
	/// </summary>
	public static int ratingsNextLevel = 9;
	public static int ratingsDontAsk = 0;
	public static int ratingsHasRated = 0;

	/// <summary>
	/// Minutes needed to regain a life when holding 0, 1, 2, 3 and 4 or more lives; refilling from
	/// 0 to 5 lives takes 10+20+30+40+50 = 150 minutes.
	/// </summary>
	private static int respawn1 = 10;
	private static int respawn2 = 20;
	private static int respawn3 = 30;
	private static int respawn4 = 40;
	private static int respawn5 = 50;

	/// <summary>
	/// Indexed by zero-based level; CompletedLevel turns its one-based level number into this
	/// index, and the file score.txt mirrors these two arrays record by record.
	/// </summary>
	private static int[] stars = new int[MAX_LEVEL];
	private static int[] topScore = new int[MAX_LEVEL];

	/// <summary>
	/// Kept as an int 0/1 flag so it can be stored with PlayerPrefs.SetInt.
	/// </summary>
	public static int hasWatchedIntro = 0;
	public static int hasWatchedCostume = 0;
	// does the player have a saved game already?
	public static int hasSavedGame = 0;

	public static bool isTutorial = false;

	public static bool autoWin = false;
	public static bool autoLose = false;
	public static bool isLocalizationEnabled = true;
	public static bool useFakeFriends = false;
	public static bool showLevelFilename = true;
	public static bool isLocked = false;	// locked means in-game FB login not logged in; NOT to be used for something else!
	public static bool wasLocked = false;
	public static bool isAssistActivated = true;
	/// <summary>
	/// ResendPester schedules the lives-refilled notification only when this is true and no lives
	/// remain.
	/// </summary>
	public static bool pesterLives = false;

	/// <summary>
	/// showFacebookPrompt becomes 1 when the level equal to nextFacebookPrompt is completed;
	/// SetNextFacebookPrompt clears it and moves the threshold to the next multiple of 15.
	/// </summary>
	public static int showFacebookPrompt = 0;
	public static int nextFacebookPrompt = 11;
	public static int hasEverLoggedIntoFacebook = 0;
	public static int itemSpike = 0;
	public static int itemWoodstock = 0;
	/// <summary>
	/// Load reads the stored groups but then sets abTestingGroup to 2 on every platform.
	/// </summary>
	public static int abTestingGroup = 0;
	public static int abTestingGroup2 = 0;
	/// <summary>
	/// Stored version string; when it differs from CURRENT_VERSION, Load runs its upgrade step once
	/// and then stores CURRENT_VERSION.
	/// </summary>
	public static string version = string.Empty;
	/// <summary>
	/// Set and persisted by GetDLCSuccess only after every downloaded file has been written without
	/// an exception.
	/// </summary>
	public static string vDLC = string.Empty;

	public static bool ou = true;
	public static bool od = true;
	public static bool ol = true;
	public static bool or = true;
	public static float dpi = 0f;

	public static float screenDim = 0f;
	public static float cameraScale = 1f;

	/// <summary>
	/// CompletedLevel resets failCount and draws a new maxFailCount from 3 to 9; Load replaces a
	/// stored maxFailCount of 0 or less with 5.
	/// </summary>
	public static int failCount = 0;
	public static int maxFailCount = 5;
	public static int videoFails = 0;
	/// <summary>
	/// Reset to 0 and persisted whenever clues restart or progress is set directly (SetProgress,
	/// SetFirstClue, ResetGame, LockAll, UnlockAll).
	/// </summary>
	public static int clipboards = 0;
	/// <summary>
	/// Set by ResendPester to the time the lives notification is scheduled for.
	/// </summary>
	public static DateTime livesRespawnStamp;

	/// <summary>
	/// Load overrides this on every start: 0 on Android and 1 elsewhere; model 1 makes SetNextClue
	/// do nothing and NewClueFound return false, while model 0 makes AllCluesFound return false.
	/// </summary>
	public static int monetizationModel = 0;					// 0: A. Drop Level	; 1: B. Drop Energy
	public static int nVideosPerClue = 0;						// how many times did the player watch videos for the current clue
	public static int nVideosTotal = 0;							// how many times did the player watch videos from start
	public static int nTotalLaunch = 0;							// a total count of launches for the version

	// --------------------------------------------------------------------------
	// Public methods
	// --------------------------------------------------------------------------
	public static string Save()
	{
		// Each value is written to PlayerPrefs and also appended to result as "key:value;"; the
		// returned string is the private-data format that Restore and RestoreCurrencyOnly split on
		// ';' and ':'. For progress 12 and nPowerup1 3 it starts "Progress:12;nPowerup1:3;".
		string result = string.Empty;

		PlayerPrefs.SetInt ("Progress", progress);
		result += "Progress:" + progress + ";";
		PlayerPrefs.SetInt ("nPowerup1", nPowerup1);
		result += "nPowerup1:" + nPowerup1 + ";";
		PlayerPrefs.SetInt ("nPowerup2", nPowerup2);
		result += "nPowerup2:" + nPowerup2 + ";";
		PlayerPrefs.SetInt ("nPowerup3", nPowerup3);
		result += "nPowerup3:" + nPowerup3 + ";";
		PlayerPrefs.SetInt ("nBooster1", nBooster1);
		result += "nBooster1:" + nBooster1 + ";";
		PlayerPrefs.SetInt ("nBooster2", nBooster2);
		result += "nBooster2:" + nBooster2 + ";";
		PlayerPrefs.SetInt ("nBooster3", nBooster3);
		result += "nBooster3:" + nBooster3 + ";";
		PlayerPrefs.SetInt ("nLives", nLives);
		result += "nLives:" + nLives + ";";
		// Timestamps are split into six integers because PlayerPrefs stores no dates; Load and
		// Restore rebuild the DateTime from these same keys.
		PlayerPrefs.SetInt("nextLife_dd", nextLife.Day);
		result += "nextLife_dd:" + nextLife.Day + ";";
		PlayerPrefs.SetInt("nextLife_mm", nextLife.Month);
		result += "nextLife_mm:" + nextLife.Month + ";";
		PlayerPrefs.SetInt("nextLife_yyyy", nextLife.Year);
		result += "nextLife_yyyy:" + nextLife.Year + ";";
		PlayerPrefs.SetInt("nextLife_h", nextLife.Hour);
		result += "nextLife_h:" + nextLife.Hour + ";";
		PlayerPrefs.SetInt("nextLife_m", nextLife.Minute);
		result += "nextLife_m:" + nextLife.Minute + ";";
		PlayerPrefs.SetInt("nextLife_s", nextLife.Second);
		result += "nextLife_s:" + nextLife.Second + ";";
		// Volumes are included in the string, but Restore recognises and skips them, so a restore
		// keeps the device's own audio settings.
		PlayerPrefs.SetInt ("musicVolume", musicVolume);
		result += "musicVolume:" + musicVolume + ";";
		PlayerPrefs.SetInt ("soundVolume", soundVolume);
		result += "soundVolume:" + soundVolume + ";";
		PlayerPrefs.SetInt ("premiumCurrency", premiumCurrency);
		result += "premiumCurrency:" + premiumCurrency + ";";
		PlayerPrefs.SetString ("languagePrefix", languagePrefix);
		result += "languagePrefix:" + languagePrefix + ";";
		PlayerPrefs.SetInt ("movesUntilNextCookie", movesUntilNextCookie);
		result += "movesUntilNextCookie:" + movesUntilNextCookie + ";";
		PlayerPrefs.SetInt ("movesUntilNextCostume", movesUntilNextCostume);
		result += "movesUntilNextCostume:" + movesUntilNextCostume + ";";
		PlayerPrefs.SetInt ("costumeIndex", costumeIndex);
		result += "costumeIndex:" + costumeIndex + ";";
		PlayerPrefs.SetInt ("costumeProgress", costumeProgress);
		result += "costumeProgress:" + costumeProgress + ";";
		PlayerPrefs.SetInt ("proverbIndex", proverbIndex);
		result += "proverbIndex:" + proverbIndex + ";";
		PlayerPrefs.SetInt ("notify", notify);
		result += "notify:" + notify + ";";
		PlayerPrefs.SetInt("blockerLevel", blockerLevel);
		result += "blockerLevel:" + blockerLevel + ";";
		PlayerPrefs.SetInt("blockerProgress", blockerProgress);
		result += "blockerProgress:" + blockerProgress + ";";
		PlayerPrefs.SetInt("lastBlockerProgress", lastBlockerProgress);
		result += "lastBlockerProgress:" + lastBlockerProgress + ";";
		PlayerPrefs.SetInt("nextClue_dd", nextClue.Day);
		result += "nextClue_dd:" + nextClue.Day + ";";
		PlayerPrefs.SetInt("nextClue_mm", nextClue.Month);
		result += "nextClue_mm:" + nextClue.Month + ";";
		PlayerPrefs.SetInt("nextClue_yyyy", nextClue.Year);
		result += "nextClue_yyyy:" + nextClue.Year + ";";
		PlayerPrefs.SetInt("nextClue_h", nextClue.Hour);
		result += "nextClue_h:" + nextClue.Hour + ";";
		PlayerPrefs.SetInt("nextClue_m", nextClue.Minute);
		result += "nextClue_m:" + nextClue.Minute + ";";
		PlayerPrefs.SetInt("nextClue_s", nextClue.Second);
		result += "nextClue_s:" + nextClue.Second + ";";
		PlayerPrefs.SetInt("allClues_dd", allClues.Day);
		result += "allClues_dd:" + allClues.Day + ";";
		PlayerPrefs.SetInt("allClues_mm", allClues.Month);
		result += "allClues_mm:" + allClues.Month + ";";
		PlayerPrefs.SetInt("allClues_yyyy", allClues.Year);
		result += "allClues_yyyy:" + allClues.Year + ";";
		PlayerPrefs.SetInt("allClues_h", allClues.Hour);
		result += "allClues_h:" + allClues.Hour + ";";
		PlayerPrefs.SetInt("allClues_m", allClues.Minute);
		result += "allClues_m:" + allClues.Minute + ";";
		PlayerPrefs.SetInt("allClues_s", allClues.Second);
		result += "allClues_s:" + allClues.Second + ";";
		PlayerPrefs.SetInt("ratingsDontAsk", ratingsDontAsk);
		result += "ratingsDontAsk:" + ratingsDontAsk + ";";
		PlayerPrefs.SetInt("ratingsHasRated", ratingsHasRated);
		result += "ratingsHasRated:" + ratingsHasRated + ";";
		PlayerPrefs.SetInt("ratingsNextLevel", ratingsNextLevel);
		result += "ratingsNextLevel:" + ratingsNextLevel + ";";
		PlayerPrefs.SetInt("nCookiesCollected", nCookiesCollected);
		result += "nCookiesCollected:" + nCookiesCollected + ";";
		PlayerPrefs.SetInt("hasWatchedIntro", hasWatchedIntro);
		result += "hasWatchedIntro:" + hasWatchedIntro + ";";
		PlayerPrefs.SetInt("itemSpike", itemSpike);
		result += "itemSpike:" + itemSpike + ";";
		PlayerPrefs.SetInt("itemWoodstock", itemWoodstock);
		// The last field gets no trailing ';', so splitting the string does not produce an empty
		// final chunk; an empty chunk would be skipped anyway by the two-part check in the
		// parsers.
		result += "itemWoodstock:" + itemWoodstock;			
		// These keys are saved locally only and are not in the returned string, so Restore cannot
		// bring them back from a remote copy.
		PlayerPrefs.SetInt ("showFacebookPrompt", showFacebookPrompt);
		PlayerPrefs.SetInt ("nextFacebookPrompt", nextFacebookPrompt);
		PlayerPrefs.SetString ("version", version);
		PlayerPrefs.SetInt("hasWatchedCostume", hasWatchedCostume);
		PlayerPrefs.SetInt ("hasEverLoggedIntoFacebook", hasEverLoggedIntoFacebook);
		PlayerPrefs.SetInt ("nTotalLaunch", nTotalLaunch);

		return result;
	}

	/// <summary>
	/// Rewrites score.txt from the in-memory arrays: a 4-byte int header of 1, a 2-byte record
	/// count, then one 5-byte record per level (1 star byte plus a 4-byte score). With 180 levels
	/// the data is 6 + 900 = 906 bytes, and record n sits at byte 6 + 5n, which WriteStarAt relies
	/// on.
	/// </summary>
	public static void SaveStars()
	{
		string path = FileManager.GetDataPath () + "score.txt";
		FileStream starsFile = new FileStream (path, FileMode.OpenOrCreate, FileAccess.Write);
		BinaryWriter writer = new BinaryWriter (starsFile);

		int header = 1;
		ushort count = (ushort) stars.Length;

		writer.Write (header);
		writer.Write (count);

		for (int n = 0; n < stars.Length; ++n) {
			// Only the low 8 bits of the star count are stored, because each record holds a single
			// byte for stars.
			byte data1 = (byte) stars[n];
			int data2 = topScore[n];

			writer.Write (data1);
			writer.Write (data2);
		}

		writer.Close ();
		starsFile.Close ();
	}

	/// <summary>
	/// Cost grows with missing lives as a share of the maximum, scaled to 10 and rounded. With
	/// MAX_LIVES 5 and 2 lives left: 3 / 5 * 10 = 6; with MAX_LIVES 8 and 5 left: 3 / 8 * 10 =
	/// 3.75, which rounds to 4.
	/// </summary>
	public static int GetLivesCost()
	{
		// Held in a float so the division below is not integer division, which would give 0
		// whenever any life remains.
		float savedLives = MAX_LIVES - nLives;
		return Mathf.RoundToInt ((savedLives / MAX_LIVES) * 10);
	}

	public static void SetProgress(int newProgress)
	{
		progress = newProgress;
		PlayerPrefs.SetInt ("Progress", progress);

		// (progress - 1) / 15 is integer division, so this is the smallest multiple of 15 at or
		// above progress. Progress 31 gives (2 + 1) * 15 = 45, progress 30 gives 30, and progress
		// 1 gives 15, which the next check raises to 30.
		blockerLevel = Mathf.RoundToInt ((((progress - 1) / 15) + 1f)) * 15;
		if (blockerLevel < 30) {
			blockerLevel = 30;
		}
		// Must follow the blockerLevel update because the cookie cap is derived from it.
		SetMaxCookies ();
		// Any direct jump past level 0 counts as having seen the intro.
		if (progress > 0) {
			hasWatchedIntro = 1;
			PlayerPrefs.SetInt ("hasWatchedIntro", hasWatchedIntro);
		}
		clipboards = 0;
		PlayerPrefs.SetInt("clipboards", clipboards);
		
		// A new blocker starts with clues locked (-1); both values are written at once so Load
		// sees a consistent pair.
		blockerProgress = -1;
		lastBlockerProgress = -1;
		PlayerPrefs.SetInt("blockerLevel", blockerLevel);
		PlayerPrefs.SetInt("blockerProgress", blockerProgress);
		PlayerPrefs.SetInt("lastBlockerProgress", lastBlockerProgress);
	}
	
	/// <summary>
	/// Fills stars and topScore from score.txt in the layout written by SaveStars; an unknown
	/// header leaves the arrays untouched, and records past the stored count keep their current
	/// values.
	/// </summary>
	public static void LoadStars()
	{
		string path = FileManager.GetDataPath () + "score.txt";
		// FileMode.Open throws when the file is missing; Load checks File.Exists first and catches
		// any exception from this method.
		FileStream starsFile = new FileStream (path, FileMode.Open, FileAccess.Read);
		BinaryReader reader = new BinaryReader (starsFile);
		// The finally block closes the reader and stream even when a short file makes a read
		// throw.
		try {

		int header = reader.ReadInt32();

		switch (header) {
			case 1: {
				ushort count = reader.ReadUInt16 ();
				for (int n = 0; n < count; ++n) {
					stars [n] = reader.ReadByte ();
					topScore [n] = reader.ReadInt32 ();
				}
			}
			break;
		}

		} finally {
		reader.Close ();
		starsFile.Close ();
		}
	}

	/// <summary>
	/// Returns the record count from the score.txt header, or -1 when the header is not 1; throws
	/// if the file does not exist.
	/// </summary>
	public static int GetNStars()
	{
		string path = FileManager.GetDataPath () + "score.txt";
		FileStream starsFile = new FileStream (path, FileMode.Open, FileAccess.Read);
		BinaryReader reader = new BinaryReader (starsFile);
		int count = -1;
		try {
		
		int header = reader.ReadInt32();
		
		switch (header) {
			case 1: {
				count = reader.ReadUInt16 ();
			}
			break;
		}
		
		} finally {
		reader.Close ();
		starsFile.Close ();
		}

		return count;
	}

	/// <summary>
	/// Writes one level's record into score.txt without rewriting the rest. An index below the
	/// stored count is overwritten in place at 6 + 5 * index (index 3 lands at byte 21); an index
	/// equal to the count bumps the header count and appends; a larger index sets the count to
	/// index + 1 and appends zero records for the gap first.
	/// </summary>
	public static void WriteStarAt(int index, int iStarValue, int iScoreValue)
	{
		string path = FileManager.GetDataPath () + "score.txt";
		// The count is read from the file, not from the arrays, and GetNStars closes its handle
		// before the write stream below is opened.
		int count = GetNStars ();
		FileStream starsFile = new FileStream (path, FileMode.OpenOrCreate, FileAccess.Write);
		BinaryWriter writer = new BinaryWriter (starsFile);

		if (index < count) {
			writer.Seek (6 + index * 5, SeekOrigin.Begin);
			byte data1 = (byte) iStarValue;
			int data2 = iScoreValue;
			writer.Write (data1);
			writer.Write (data2);
		} else if (index == count) {
			// Byte 4 is the start of the 2-byte record count that follows the 4-byte header.
			writer.Seek (4, SeekOrigin.Begin);
			ushort num2 = (ushort) (count + 1);
			writer.Write (num2);
			writer.Seek (0, SeekOrigin.End);
			byte data1 = (byte) iStarValue;
			int data2 = iScoreValue;
			writer.Write (data1);
			writer.Write (data2);
		} else {
			// Example: a count of 2 and an index of 4 stores a count of 5, appends zero records
			// for levels 2 and 3, then the real record for level 4.
			writer.Seek (4, SeekOrigin.Begin);
			ushort num2 = (ushort) (index + 1);
			writer.Write (num2);

			for (int n = count; n < index + 1; ++n) {
				if (n < index) {
					writer.Seek (0, SeekOrigin.End);
					byte data1 = 0;
					int data2 = 0;

					writer.Write (data1);
					writer.Write (data2);
				}
				else {
					writer.Seek (0, SeekOrigin.End);
					byte data1 = (byte) iStarValue;
					int data2 = iScoreValue;

					writer.Write (data1);
					writer.Write (data2);
				}
			}
		}

		writer.Close ();
		starsFile.Close ();
	}

	/// <summary>
	/// Pulls only premiumCurrency and nCookiesCollected from a Save-format string. Both must be
	/// present and non-negative, otherwise it returns false and changes nothing; on success it
	/// applies them and calls Save so PlayerPrefs matches.
	/// </summary>
	public static bool RestoreCurrencyOnly(string privateData)
	{
		if (privateData == null) {
			return false;
		}
		if (privateData == string.Empty) {
			return false;
		}

		// -1 marks a field that was not seen, since 0 is a valid stored amount.
		int currency = -1;
		int cookies = -1;

		try {
			string[] fields = privateData.Split (';');
			foreach (string chunk in fields) {
				if (chunk != null) {
					string[] pair = chunk.Split (':');
					// Chunks that do not split into exactly one key and one value, such as an
					// empty chunk, are skipped.
					if (pair != null && pair.Length == 2) {
						switch (pair[0]) {
							case "premiumCurrency": 
								currency = Convert.ToInt32(pair [1]);
								break;
							case "nCookiesCollected":
								cookies = Convert.ToInt32(pair [1]);
								break;
						}
					}
				}
			}
		} catch (System.Exception e) {
			// Convert.ToInt32 throws on non-numeric text; that ends the parse with false before
			// any static field is changed.
			Debug.Log ("PlayerProfile::RestoreCurrencyOnly privateData error:\n" + e.Message);
			return false;
		}

		if (currency < 0 || cookies < 0) {
			return false;
		}

		premiumCurrency = currency;
		nCookiesCollected = cookies;

		Save ();

		return true;
	}

	/// <summary>
	/// Restores the profile from two strings: privateData in the Save format and publicData in the
	/// GetPublicData format. On any parse failure it calls Load to reread PlayerPrefs over the
	/// partly applied values and returns false; on success it calls Save and returns true.
	/// </summary>
	public static bool Restore(string publicData, string privateData)
	{
		if (publicData == null || publicData == string.Empty) {
			return false;
		}
		if (privateData == null || privateData == string.Empty) {
			return false;
		}

		// Date parts start from the local PlayerPrefs values, so a timestamp missing from
		// privateData keeps the device's own value.
		int loadDateDay = PlayerPrefs.GetInt ("nextLife_dd", -1);
		int loadDateMonth = PlayerPrefs.GetInt ("nextLife_mm", -1);
		int loadDateYear = PlayerPrefs.GetInt ("nextLife_yyyy", -1);
		int loadDateHour = PlayerPrefs.GetInt ("nextLife_h", -1);
		int loadDateMinute = PlayerPrefs.GetInt ("nextLife_m", -1);
		int loadDateSecond = PlayerPrefs.GetInt ("nextLife_s", -1);
		int nextClueDay = PlayerPrefs.GetInt("nextClue_dd", -1);
		int nextClueMonth = PlayerPrefs.GetInt("nextClue_mm", -1);
		int nextClueYear = PlayerPrefs.GetInt("nextClue_yyyy", -1);
		int nextClueHour = PlayerPrefs.GetInt("nextClue_h", -1);
		int nextClueMinute = PlayerPrefs.GetInt("nextClue_m", -1);
		int nextClueSecond = PlayerPrefs.GetInt("nextClue_s", -1);
		int allCluesDay = PlayerPrefs.GetInt("allClues_dd", -1);
		int allCluesMonth = PlayerPrefs.GetInt("allClues_mm", -1);
		int allCluesYear = PlayerPrefs.GetInt("allClues_yyyy", -1);
		int allCluesHour = PlayerPrefs.GetInt("allClues_h", -1);
		int allCluesMinute = PlayerPrefs.GetInt("allClues_m", -1);
		int allCluesSecond = PlayerPrefs.GetInt("allClues_s", -1);

		// Values are assigned to the static fields as they are parsed, so a failure halfway leaves
		// earlier fields changed until Load runs in the catch.
		try {
			string[] fields = privateData.Split (';');
			foreach(string chunk in fields)
			{
				if (chunk != null) {
					string[] pair = chunk.Split (':');
					if (pair != null && pair.Length == 2) {
						switch (pair [0]) {
						case "Progress":
							progress = Convert.ToInt32 (pair [1]);
							break;
						case "nPowerup1":
							nPowerup1 = Convert.ToInt32 (pair [1]);
							break;
						case "nPowerup2":
							nPowerup2 = Convert.ToInt32 (pair [1]);
							break;
						case "nPowerup3":
							nPowerup3 = Convert.ToInt32 (pair [1]);
							break;
						case "nBooster1":
							nBooster1 = Convert.ToInt32 (pair [1]);
							break;
						case "nBooster2":
							nBooster2 = Convert.ToInt32 (pair [1]);
							break;
						case "nBooster3":
							nBooster3 = Convert.ToInt32 (pair [1]);
							break;
						case "nLives":
							nLives = Convert.ToInt32 (pair [1]);
							break;
						case "nextLife_dd":
							loadDateDay = Convert.ToInt32 (pair [1]);
							break;
						case "nextLife_mm":
							loadDateMonth = Convert.ToInt32 (pair [1]);
							break;
						case "nextLife_yyyy":
							loadDateYear = Convert.ToInt32 (pair [1]);
							break;
						case "nextLife_h":
							loadDateHour = Convert.ToInt32 (pair [1]);
							break;
						case "nextLife_m":
							loadDateMinute = Convert.ToInt32 (pair [1]);
							break;
						case "nextLife_s":
							loadDateSecond = Convert.ToInt32 (pair [1]);
							break;
						// Audio settings and hasWatchedIntro are recognised but ignored, so the
						// device's current values are kept.
						case "musicVolume":
							break;
						case "soundVolume":
							break;
						case "premiumCurrency":
							premiumCurrency = Convert.ToInt32 (pair [1]);
							break;
						case "languagePrefix":
							languagePrefix = pair [1];
							break;
						case "movesUntilNextCookie":
							movesUntilNextCookie = Convert.ToInt32 (pair [1]);
							break;
						case "movesUntilNextCostume":
							movesUntilNextCostume = Convert.ToInt32 (pair [1]);
							break;
						case "costumeIndex":
							costumeIndex = Convert.ToInt32 (pair [1]);
							break;
						case "costumeProgress":
							costumeProgress = Convert.ToInt32 (pair [1]);
							break;
						case "proverbIndex":
							proverbIndex = Convert.ToInt32 (pair [1]);
							break;
						case "notify":
							notify = Convert.ToInt32 (pair [1]);
							break;
						case "blockerLevel":
							blockerLevel = Convert.ToInt32 (pair [1]);
							break;
						case "blockerProgress":
							blockerProgress = Convert.ToInt32 (pair [1]);
							break;
						case "lastBlockerProgress":
							lastBlockerProgress = Convert.ToInt32 (pair [1]);
							break;
						case "nextClue_dd":
							nextClueDay = Convert.ToInt32 (pair [1]);
							break;
						case "nextClue_mm":
							nextClueMonth = Convert.ToInt32 (pair [1]);
							break;
						case "nextClue_yyyy":
							nextClueYear = Convert.ToInt32 (pair [1]);
							break;
						case "nextClue_h":
							nextClueHour = Convert.ToInt32 (pair [1]);
							break;
						case "nextClue_m":
							nextClueMinute = Convert.ToInt32 (pair [1]);
							break;
						case "nextClue_s":
							nextClueSecond = Convert.ToInt32 (pair [1]);
							break;
						case "allClues_dd":
							allCluesDay = Convert.ToInt32 (pair [1]);
							break;
						case "allClues_mm":
							allCluesMonth = Convert.ToInt32 (pair [1]);
							break;
						case "allClues_yyyy":
							allCluesYear = Convert.ToInt32 (pair [1]);
							break;
						case "allClues_h":
							allCluesHour = Convert.ToInt32 (pair [1]);
							break;
						case "allClues_m":
							allCluesMinute = Convert.ToInt32 (pair [1]);
							break;
						case "allClues_s":
							allCluesSecond = Convert.ToInt32 (pair [1]);
							break;
						case "ratingsDontAsk":
							ratingsDontAsk = Convert.ToInt32 (pair [1]);
							break;
						case "ratingsHasRated":
							ratingsHasRated = Convert.ToInt32 (pair [1]);
							break;
						case "ratingsNextLevel":
							ratingsNextLevel = Convert.ToInt32 (pair [1]);
							break;
						case "nCookiesCollected":
							nCookiesCollected = Convert.ToInt32 (pair [1]);
							break;
						case "hasWatchedIntro":
							break;
						case "itemSpike":
							itemSpike = Convert.ToInt32 (pair [1]);
							break;
						case "itemWoodstock":
							itemWoodstock = Convert.ToInt32 (pair [1]);
							break;
						}
					}
				}
			}

			// Any successful private-data restore marks the intro as watched, whatever the string
			// held.
			hasWatchedIntro = 1;
			PlayerPrefs.SetInt("hasWatchedIntro", 1);
			
			// A day above -1 means the timestamp was found; DateTime's constructor throws on an
			// impossible combination such as month -1, which lands in the catch below.
			if (loadDateDay > -1) {
				nextLife = new DateTime (loadDateYear, loadDateMonth, loadDateDay, loadDateHour, loadDateMinute, loadDateSecond);
			} else {
				nextLife = DateTime.Now;
			}
			if (nextClueDay > -1) {
				nextClue = new DateTime(nextClueYear, nextClueMonth, nextClueDay, nextClueHour, nextClueMinute, nextClueSecond);
			} else {
				nextClue = DateTime.Now;
			}
			if (allCluesDay > -1) {
				allClues = new DateTime(allCluesYear, allCluesMonth, allCluesDay, allCluesHour, allCluesMinute, allCluesSecond);
			} else {
				allClues = DateTime.Now;
			}
			

		} catch (System.Exception e) {
			Debug.Log ("PlayerProfile::Restore privateData error:\n" + e.Message);
			Load ();
			return false;
		}

		// Second pass over publicData, such as
		// "[{level:0,score:900,stars:3};{level:1,score:450,stars:2}]". The first chunk loses '['
		// and '}', leaving "{level:0,score:900,stars:3"; the last loses '{' and both trailing
		// "}]". Each value is read from the text after its ':', and chunks without ':' (the whole
		// of "[]") are skipped.
		try {
			string[] fields = publicData.Split (';');
			int nField = 0;
			foreach(string s in fields)
			{
				if (s.Contains(":")){
					string sub = s.Remove (0, 1);
					if (nField == 0) {
						sub = s.Remove (0, 1);
					}
					sub = sub.Remove (sub.Length - 1, 1);
					if (nField == fields.Length - 1) {
						sub = sub.Remove (sub.Length - 1, 1);
					}
					string[] subfields = sub.Split (',');
					int level = Convert.ToInt32 (subfields [0].Split (':') [1]);
					int score = Convert.ToInt32 (subfields [1].Split (':') [1]);
					int stars = Convert.ToInt32 (subfields [2].Split (':') [1]);

					// Overwrites both stars and score for that level, and SetStarValue writes the
					// record to score.txt immediately.
					PlayerProfile.SetStarValue(level, stars, score, false);
					nField++;
				}
			}
			
		} catch (System.Exception e) {
			Debug.Log ("PlayerProfile::Restore error:\n" + e.Message);
			Load ();
			return false;
		}

		// Writes the restored scalars to PlayerPrefs so the next Load sees them.
		Save ();
		return true;
	}

	public static void Load()
	{
		// The system language only matters when no languagePrefix key is stored; unsupported
		// languages fall back to "en".
		string localization = "en";
		if (isLocalizationEnabled) {
			switch (Application.systemLanguage) {
			case SystemLanguage.English:
				localization = "en";
				break;
			case SystemLanguage.French:
				localization = "fr";
				break;
			case SystemLanguage.German:
				localization = "de";
				break;
			case SystemLanguage.Italian:
				localization = "it";
				break;
			case SystemLanguage.Spanish:
				localization = "es";
				break;
			case SystemLanguage.Portuguese:
				localization = "pt";
				break;
			}
		}

		// The second argument of each GetInt is the value used when the key has never been
		// written, so a first launch starts at progress 1 with 5 lives.
		progress = PlayerPrefs.GetInt("Progress", 1);
		nPowerup1 = PlayerPrefs.GetInt("nPowerup1");
		nPowerup2 = PlayerPrefs.GetInt("nPowerup2");
		nPowerup3 = PlayerPrefs.GetInt("nPowerup3");
		nPowerup4 = PlayerPrefs.GetInt("nPowerup4");
		nBooster1 = PlayerPrefs.GetInt("nBooster1");
		nBooster2 = PlayerPrefs.GetInt("nBooster2");
		nBooster3 = PlayerPrefs.GetInt("nBooster3");
		nLives = PlayerPrefs.GetInt("nLives", 5);

		int loadDateDay = PlayerPrefs.GetInt ("nextLife_dd", -1);
		int loadDateMonth = PlayerPrefs.GetInt ("nextLife_mm", -1);
		int loadDateYear = PlayerPrefs.GetInt ("nextLife_yyyy", -1);
		int loadDateHour = PlayerPrefs.GetInt ("nextLife_h", -1);
		int loadDateMinute = PlayerPrefs.GetInt ("nextLife_m", -1);
		int loadDateSecond = PlayerPrefs.GetInt ("nextLife_s", -1);
		musicVolume = PlayerPrefs.GetInt("musicVolume", 1);
		soundVolume = PlayerPrefs.GetInt ("soundVolume", 1);
		premiumCurrency = PlayerPrefs.GetInt("premiumCurrency", 20);
		languagePrefix = PlayerPrefs.GetString("languagePrefix", localization);
		movesUntilNextCookie = PlayerPrefs.GetInt("movesUntilNextCookie", 200);
		movesUntilNextCostume = PlayerPrefs.GetInt("movesUntilNextCostume", 75);
		costumeIndex = PlayerPrefs.GetInt("costumeIndex", 0);
		costumeProgress = PlayerPrefs.GetInt("costumeProgress", 0);
		proverbIndex = PlayerPrefs.GetInt("proverbIndex", 0);
		notify = PlayerPrefs.GetInt ("notify", 1);
		blockerLevel = PlayerPrefs.GetInt ("blockerLevel", 30);
		blockerProgress = PlayerPrefs.GetInt ("blockerProgress", -1);
		lastBlockerProgress = PlayerPrefs.GetInt ("lastBlockerProgress", -1);
		nCookiesCollected = PlayerPrefs.GetInt ("nCookiesCollected", 0);
		ratingsDontAsk = PlayerPrefs.GetInt ("ratingsDontAsk", 0);
		ratingsHasRated = PlayerPrefs.GetInt ("ratingsHasRated", 0);
		ratingsNextLevel = PlayerPrefs.GetInt ("ratingsNextLevel", 9);

		int nextClueDay = PlayerPrefs.GetInt("nextClue_dd", -1);
		int nextClueMonth = PlayerPrefs.GetInt("nextClue_mm", -1);
		int nextClueYear = PlayerPrefs.GetInt("nextClue_yyyy", -1);
		int nextClueHour = PlayerPrefs.GetInt("nextClue_h", -1);
		int nextClueMinute = PlayerPrefs.GetInt ("nextClue_m", -1);
		int nextClueSecond = PlayerPrefs.GetInt ("nextClue_s", -1);
		int allCluesDay = PlayerPrefs.GetInt("allClues_dd", -1);
		int allCluesMonth = PlayerPrefs.GetInt("allClues_mm", -1);
		int allCluesYear = PlayerPrefs.GetInt("allClues_yyyy", -1);
		int allCluesHour = PlayerPrefs.GetInt("allClues_h", -1);
		int allCluesMinute = PlayerPrefs.GetInt ("allClues_m", -1);
		int allCluesSecond = PlayerPrefs.GetInt ("allClues_s", -1);

		hasWatchedIntro = PlayerPrefs.GetInt ("hasWatchedIntro", 0);
		hasWatchedCostume = PlayerPrefs.GetInt ("hasWatchedCostume", 0);
		showFacebookPrompt = PlayerPrefs.GetInt ("showFacebookPrompt", 0);
		nextFacebookPrompt = PlayerPrefs.GetInt ("nextFacebookPrompt", 11);
		hasEverLoggedIntoFacebook = PlayerPrefs.GetInt ("hasEverLoggedIntoFacebook", 0);
		itemSpike = PlayerPrefs.GetInt ("itemSpike", 0);
		itemWoodstock = PlayerPrefs.GetInt ("itemWoodstock", 0);
		abTestingGroup = PlayerPrefs.GetInt ("abTestingGroup", -1);
		abTestingGroup2 = PlayerPrefs.GetInt ("abTestingGroup2", -1);
		version = PlayerPrefs.GetString ("version", string.Empty);
		hasSavedGame = PlayerPrefs.GetInt ("hasSavedGame", -1);
		failCount = PlayerPrefs.GetInt ("failCount", 0);
		videoFails = PlayerPrefs.GetInt ("videoFails", 0);
		maxFailCount = PlayerPrefs.GetInt ("maxFailCount", 5);
		vDLC = PlayerPrefs.GetString ("vDLC", string.Empty);
		lastMaxLevel = PlayerPrefs.GetInt ("lastMaxLevel", 75);
		clipboards = PlayerPrefs.GetInt ("clipboards", 0);
		nVideosPerClue = PlayerPrefs.GetInt ("nVideosPerClue", 0);
		nVideosTotal = PlayerPrefs.GetInt ("nVideosTotal", 0);
		nTotalLaunch = PlayerPrefs.GetInt ("nTotalLaunch", 0);

		// Overrides whatever was stored: this decides between the clue timer model (0) and the
		// all-clues timer model (1) on every start.
		if (Application.platform == RuntimePlatform.Android) {
			monetizationModel = 0;
			abTestingGroup = 2;
		} else {
			monetizationModel = 1;
			abTestingGroup = 2;
		}

		// Keeps progress within MIN_LEVEL..MAX_LEVEL even if a stored or restored value fell
		// outside.
		if (progress < MIN_LEVEL) {
			progress = MIN_LEVEL;
		}
		if (progress > MAX_LEVEL) {
			progress = MAX_LEVEL;
		}

		if (maxFailCount <= 0) {
			maxFailCount = 5;
			PlayerPrefs.SetInt ("maxFailCount", 5);
		}
		// When no login has happened yet, progress has passed the prompt threshold and no prompt
		// is pending, the threshold moves to the next multiple of 15.
		if (hasEverLoggedIntoFacebook < 1) {
			if (progress > nextFacebookPrompt) {
				if (showFacebookPrompt < 1) {
					SetNextFacebookPrompt();
				}
			}
		}

		// Recomputed here because MAX_COOKIES is not stored.
		SetMaxCookies ();

		// Each timestamp is rebuilt as local time; a missing day key makes the timer count as
		// expiring now.
		if (loadDateDay > -1) {
			nextLife = new DateTime(loadDateYear, loadDateMonth, loadDateDay, loadDateHour, loadDateMinute, loadDateSecond, 0, DateTimeKind.Local);
		} else {
			nextLife = DateTime.Now;
		}
		if (nextClueDay > -1) {
			nextClue = new DateTime(nextClueYear, nextClueMonth, nextClueDay, nextClueHour, nextClueMinute, nextClueSecond, 0, DateTimeKind.Local);
		} else {
			nextClue = DateTime.Now;
		}
		if (allCluesDay > -1) {
			allClues = new DateTime(allCluesYear, allCluesMonth, allCluesDay, allCluesHour, allCluesMinute, allCluesSecond, 0, DateTimeKind.Local);
		} else {
			allClues = DateTime.Now;
		}

		// Applied before CheckLives so lives can refill past 5 when the extra capacity is owned.
		if (itemSpike > 0) {
			MAX_LIVES = 8;
		}

		// Credits lives for the time that passed since nextLife, including time the app was
		// closed.
		CheckLives ();

		if (isLocalizationEnabled) {
			Localization.Load (languagePrefix);
		} else {
			Localization.Load("en");
		}

		Application.targetFrameRate = 60;

		hasBeenLoaded = true;

		// An existing file is loaded and any read failure is only logged; a missing file is
		// recreated from the arrays, which at this point hold all-zero records for every level.
		string path = FileManager.GetDataPath () + "score.txt";
		if (File.Exists (path)) {
			try {
				PlayerProfile.LoadStars ();
			} catch {
				Debug.LogWarning ("Failed to load stars file!");
			}
		} else {
			Debug.LogWarning ("Star progress file missing! Writing empty progess data");
			PlayerProfile.SaveStars ();
		}

		if (PlayerProfile.blockerProgress < 0) {
			PlayerProfile.StopPester();
			PlayerProfile.PesterPlayer();
		}

		// The rating threshold is moved to the first of 9, 32 or 53 that progress has not reached;
		// beyond 53 the stored value stays.
		if (progress < 9) {
			ratingsNextLevel = 9;
		} else if (progress < 32) {
			ratingsNextLevel = 32;
		} else if (progress < 53) {
			ratingsNextLevel = 53;
		}

		// Runs once per version change, after which the stored version matches CURRENT_VERSION.
		if (version != CURRENT_VERSION) {
			// A player sitting at a blocker that was also the old top level, with that level
			// already starred, has clues started now; stars is zero-based, hence blockerLevel - 1.
			if (blockerLevel == progress && progress == lastMaxLevel && stars [blockerLevel - 1] > 0) {
				SetFirstClue();
			}

			version = CURRENT_VERSION;
			PlayerPrefs.SetString ("version", version);

			if (progress < 9) {
				ratingsNextLevel = 9;
			} else if (progress < 32) {
				ratingsNextLevel = 32;
			} else if (progress < 53) {
				ratingsNextLevel = 53;
			} else {
				// Past level 53 the next rating request is set for the very next level.
				ratingsNextLevel = progress + 1;
			}

			PlayerPrefs.SetInt ("lastMaxLevel", MAX_LEVEL);
		}

		// Step for one specific build: when CURRENT_VERSION equals this literal, progress is
		// raised to at least 91 through SetProgress, which also moves blockerLevel to 105 and
		// resets clue state.
		if (CURRENT_VERSION == "1.2.9") {
			if (progress < 91) {
				SetProgress(91);
			}
		}

		if (itemSpike > 0) {
			MAX_LIVES = 8;
		}

		// Runs last so notifications reflect the final progress, blocker and lives values.
		ResendPester ();
	}

	/// <summary>
	/// Replaces scheduled reminders with three fresh ones and, when out of lives, one lives
	/// notification.
	/// </summary>
	public static void ResendPester()
	{
		// While at the blocker with clues unlocked, the clue notifications from SetFirstClue and
		// SetNextClue stay scheduled and this method does nothing.
		if (progress == blockerLevel && blockerProgress > -1) {
			return;
		}
		
		GameManager.ClearLocalNotifications ();
		GameManager.CancelAllLocalNotifications ();
		
		// Schedules reminders 2, 5 and 7 days from now, all with the same "notify3" text.
		for (int n = 0; n < 3; ++n) {
			DateTime future = DateTime.Now;
			TimeSpan delta = new System.TimeSpan (2, 0, 0, 0);
			
			switch (n) {
			case 0:
				delta = new System.TimeSpan (2, 0, 0, 0);
				break;
			case 1:
				delta = new System.TimeSpan (5, 0, 0, 0);
				break;
			case 2:
				delta = new System.TimeSpan (7, 0, 0, 0);
				break;
			}
			
			future = future.Add (delta);
			
			GameManager.SendNotification ("Snoopy's Sugar Drop", Localization.Get ("notify3"), future, true);
		}

		// The loop starts from nLives, which is 0 here, and sums the minutes for every missing
		// life: with MAX_LIVES 5 that is 150 minutes, with 8 it is 150 + 3 * 50 = 300.
		if (nLives == 0 && pesterLives) {
			// send a notification for lives refresh
			int total = 0;
			for (int n = nLives; n < MAX_LIVES; ++n) {
				switch (n) {
				case 0:
					total += respawn1;
					break;
				case 1:
					total += respawn2;
					break;
				case 2:
					total += respawn3;
					break;
				case 3:
					total += respawn4;
					break;
				default:
					total += respawn5;
					break;
				}
			}
			
			DateTime future = DateTime.Now;
			TimeSpan delta = new System.TimeSpan (0, total, 0);
			future = future.Add (delta);
			livesRespawnStamp = future;
			
			GameManager.SendNotification ("Snoopy's Sugar Drop", Localization.Get ("notify_lives"), future, true);
		}
	}

	/// <summary>
	/// The cap starts at 3 for the first blocker and gains 3 for every 15 levels beyond 30.
	/// </summary>
	public static void SetMaxCookies()
	{
		if (blockerLevel <= 30) {
			MAX_COOKIES = 3;
		} else {
			// Integer division before rounding: blockerLevel 75 gives 45 / 15 = 3, so 3 + 9 = 12;
			// blockerLevel 180 gives 3 + 10 * 3 = 33.
			MAX_COOKIES = 3 + Mathf.RoundToInt ((blockerLevel - 30) / 15) * 3;
		}
	}

	/// <summary>
	/// Puts progress at 0 with the first blocker and clears intro, rating and prompt flags; items,
	/// currency, lives timer and language are kept.
	/// </summary>
	public static void ResetGame()
	{
		progress = 0;
		blockerLevel = 30;
		blockerProgress = -1;
		lastBlockerProgress = -1;
		nLives = MAX_LIVES;
		hasWatchedIntro = 0;
		hasWatchedCostume = 0;
		ratingsHasRated = 0;
		ratingsDontAsk = 0;
		// Load later replaces this with 9, because progress 0 is below 9.
		ratingsNextLevel = 13;
		showFacebookPrompt = 0;
		nextFacebookPrompt = 11;
		
		PlayerPrefs.SetInt ("Progress", progress);
		PlayerPrefs.SetInt("blockerLevel", blockerLevel);
		PlayerPrefs.SetInt("blockerProgress", blockerProgress);
		PlayerPrefs.SetInt("lastBlockerProgress", lastBlockerProgress);
		PlayerPrefs.SetInt ("nLives", nLives);
		PlayerPrefs.SetInt ("hasWatchedIntro", hasWatchedIntro);
		PlayerPrefs.SetInt ("hasWatchedCostume", hasWatchedCostume);
		PlayerPrefs.SetInt ("ratingsHasRated", ratingsHasRated);
		PlayerPrefs.SetInt ("ratingsDontAsk", ratingsDontAsk);
		PlayerPrefs.SetInt ("ratingsNextLevel", ratingsNextLevel);
		PlayerPrefs.SetInt ("showFacebookPrompt", showFacebookPrompt);
		PlayerPrefs.SetInt ("nextFacebookPrompt", nextFacebookPrompt);
		
		// Clears every level's record, and each call goes through WriteStarAt, so score.txt is
		// opened and written once per level.
		for (int n = 0; n < stars.Length; ++n) {
			PlayerProfile.SetStarValue(n, 0, 0);
		}

		clipboards = 0;
		PlayerPrefs.SetInt("clipboards", clipboards);
	}

	/// <summary>
	/// One-time reward on the first login: one booster of type 2 and one item of type 3; later
	/// calls change nothing.
	/// </summary>
	public static void LoggedIntoFacebook()
	{
		if (hasEverLoggedIntoFacebook < 1) {
			hasEverLoggedIntoFacebook = 1;
			PlayerPrefs.SetInt("hasEverLoggedIntoFacebook", hasEverLoggedIntoFacebook);				
			AddBooster (2, 1);
			AddPowerup (3, 1);
		}
	}

	/// <summary>
	/// Sends progress back to level 1 and the blocker back to 30 without touching stars or scores.
	/// </summary>
	public static void LockAll()
	{
		progress = 1;
		blockerLevel = 30;
		blockerProgress = -1;
		lastBlockerProgress = -1;
		hasWatchedIntro = 1;

		PlayerPrefs.SetInt ("Progress", progress);
		PlayerPrefs.SetInt("blockerLevel", blockerLevel);
		PlayerPrefs.SetInt("blockerProgress", blockerProgress);
		PlayerPrefs.SetInt("lastBlockerProgress", lastBlockerProgress);
		PlayerPrefs.SetInt("hasWatchedIntro", hasWatchedIntro);

		clipboards = 0;
		PlayerPrefs.SetInt("clipboards", clipboards);
	}

	/// <summary>
	/// Sets progress and blocker to MAX_LEVEL, so CompletedLevel's clamp keeps progress at the end
	/// and SetNextClue and SetFirstClue stop early.
	/// </summary>
	public static void UnlockAll()
	{
		progress = MAX_LEVEL;
		blockerLevel = MAX_LEVEL;
		blockerProgress = -1;
		lastBlockerProgress = -1;
		hasWatchedIntro = 1;
		
		PlayerPrefs.SetInt ("Progress", progress);
		PlayerPrefs.SetInt("blockerLevel", blockerLevel);
		PlayerPrefs.SetInt("blockerProgress", blockerProgress);
		PlayerPrefs.SetInt("lastBlockerProgress", lastBlockerProgress);
		PlayerPrefs.SetInt("hasWatchedIntro", hasWatchedIntro);

		clipboards = 0;
		PlayerPrefs.SetInt("clipboards", clipboards);
	}

	public static void WatchedIntro(bool result = true)
	{
		hasWatchedIntro = (result) ? 1 : 0;
		PlayerPrefs.SetInt ("hasWatchedIntro", hasWatchedIntro);
	}

	public static void WatchedCostume(bool result = true)
	{
		hasWatchedCostume = (result) ? 1 : 0;
		PlayerPrefs.SetInt("hasWatchedCostume", hasWatchedCostume);
	}

	/// <summary>
	/// Indexes outside the array return 0 instead of throwing.
	/// </summary>
	public static int GetStars(int index)
	{
		if (index > stars.Length-1 || index < 0) {
			return 0;
		}

		return stars[index];
	}

	public static int GetScore(int index)
	{
		if (index > topScore.Length-1) {
			return 0;
		}

		return topScore[index];
	}

	/// <summary>
	/// Updates one level's stars and top score and writes that record to score.txt. With
	/// onlyReplaceEmpty each value is set only where the slot holds 0 or less, so existing data
	/// wins; indexes past the array are ignored with no write.
	/// </summary>
	public static void SetStarValue(int index, int nStars, int nTopScore, bool onlyReplaceEmpty=false)
	{
		if (index < stars.Length) {
			if (!onlyReplaceEmpty) {
				stars [index] = nStars;
				topScore [index] = nTopScore;
			} else {
				if (stars[index] <= 0) {
					stars[index] = nStars;
				}

				if (topScore[index] <= 0) {
					topScore[index] = nTopScore;
				}
			}

			// Every call touches the disk, even when onlyReplaceEmpty left both values unchanged.
			WriteStarAt (index, stars [index], topScore [index]);
		}
	}

	/// <summary>
	/// Clears the pending prompt and sets the threshold to the next multiple of 15 above progress,
	/// up to 105; progress 47 gives 60, and at 105 or more the old threshold stays.
	/// </summary>
	public static void SetNextFacebookPrompt()
	{
		showFacebookPrompt = 0;
		
		if (progress < 15) {
			nextFacebookPrompt = 15;
		} else if (progress < 30) {
			nextFacebookPrompt = 30;
		} else if (progress < 45) {
			nextFacebookPrompt = 45;
		} else if (progress < 60) {
			nextFacebookPrompt = 60;
		} else if (progress < 75) {
			nextFacebookPrompt = 75;
		} else if (progress < 90) {
			nextFacebookPrompt = 90;
		} else if (progress < 105) {
			nextFacebookPrompt = 105;
		}
		
		PlayerPrefs.SetInt ("showFacebookPrompt", showFacebookPrompt);
		PlayerPrefs.SetInt ("nextFacebookPrompt", nextFacebookPrompt);
	}

	/// <summary>
	/// Handles the end of a won level: resets the fail counter, advances progress when the last
	/// unlocked level was played, and stores the stars and score when either beats the record. The
	/// index argument is one-based.
	/// </summary>
	public static void CompletedLevel(int index, int nStars, int nScore)
	{
		failCount = 0;
		// Random.Range with int arguments excludes the upper bound, so the new limit is 3 to 9.
		maxFailCount = UnityEngine.Random.Range (3, 10);
		PlayerPrefs.SetInt ("failCount", failCount);
		PlayerPrefs.SetInt ("maxFailCount", maxFailCount);

		// Both checks use progress before it is advanced below.
		if (progress == 15 && isPlayingLastLevel) {
			mapBlockerCleared = true;
		}
		if (progress == nextFacebookPrompt && isPlayingLastLevel) {
			showFacebookPrompt = 1;
			PlayerPrefs.SetInt ("showFacebookPrompt", showFacebookPrompt);
		}

		index--;
		
		if (isPlayingLastLevel) {
			isPlayingLastLevel = false;
			// Progress cannot pass the blocker: finishing level 30 with blockerLevel 30 makes
			// progress 31, which is pulled back to 30, and clues start if they were still locked.
			progress++;
			if (progress == blockerLevel+1) {
				progress = blockerLevel;
				if (PlayerProfile.blockerProgress < 0) {
					SetFirstClue();
				}
			}
			if (progress > MAX_LEVEL) {
				progress = MAX_LEVEL;
			}

			PlayerPrefs.SetInt ("Progress", progress);
		}

		// Either a better star count or a better score replaces the whole record: stored 3 stars /
		// 500 and new 2 stars / 800 becomes 2 stars / 800.
		if (nStars > PlayerProfile.GetStars (index)
			|| nScore > PlayerProfile.GetScore (index)) {
			if (index < stars.Length) {
				PlayerProfile.SetStarValue (index, nStars, nScore, false);
			}
		}
	}

	/// <summary>
	/// Adds n of item type i (1 to 4), floors at 0 and persists; any other i is ignored.
	/// </summary>
	public static void AddPowerup(int i, int n)
	{
		switch (i) {
			case 1:
				nPowerup1 += n;
				if (nPowerup1 < 0) {
					nPowerup1 = 0;
				}
				PlayerPrefs.SetInt("nPowerup1", nPowerup1);

				// Analytics is reported only for a single use (n == -1), and any exception it
				// throws is swallowed so the count change still stands.
				if (n == -1) {
					try { 
						GALDETROAnalytics.Instance.UsePowerUp(GALDETROAnalytics.PowerUp.Lucy);
					} catch {}
				}
				break;
			case 2:
				nPowerup2 += n;
				if (nPowerup2 < 0) {
					nPowerup2 = 0;
				}
				PlayerPrefs.SetInt("nPowerup2", nPowerup2);

				if (n == -1) {
					try { 
						GALDETROAnalytics.Instance.UsePowerUp(GALDETROAnalytics.PowerUp.Snoopy);
					} catch {}
				}
				break;
			case 3:
				nPowerup3 += n;
				if (nPowerup3 < 0) {
					nPowerup3 = 0;
				}
				PlayerPrefs.SetInt("nPowerup3", nPowerup3);

				if (n == -1) {
					try { 
						GALDETROAnalytics.Instance.UsePowerUp(GALDETROAnalytics.PowerUp.Charlie);
					} catch {}
				}
				break;
			case 4:
				nPowerup4 += n;
				if (nPowerup4 < 0) {
					nPowerup4 = 0;
				}
				PlayerPrefs.SetInt("nPowerup4", nPowerup4);
				break;
		}
	}

	/// <summary>
	/// Same pattern as AddPowerup for booster types 1 to 3; only type 2 logs a warning when the
	/// analytics call fails.
	/// </summary>
	public static void AddBooster(int i, int n)
	{
		switch (i) {
			case 1:
				nBooster1 += n;
				if (nBooster1 < 0) {
					nBooster1 = 0;
				}
				PlayerPrefs.SetInt("nBooster1", nBooster1);

				if (n == -1) {
					try { 
						GALDETROAnalytics.Instance.UsePowerUp(GALDETROAnalytics.PowerUp.Rainbow);
					} catch {}
				}
				break;
			case 2:
				nBooster2 += n;
				if (nBooster2 < 0) {
					nBooster2 = 0;
				}
				PlayerPrefs.SetInt("nBooster2", nBooster2);

				if (n == -1) {
					try { 
						GALDETROAnalytics.Instance.UsePowerUp(GALDETROAnalytics.PowerUp.Striped);
					} catch (System.Exception e) {
						Debug.LogWarning ("GALDETROAnalytics ERROR! ###########################\n" + ((e != null) ? e.Message : "No exception message"));
					}
				}
				break;
			case 3:
				nBooster3 += n;
				if (nBooster3 < 0) {
					nBooster3 = 0;
				}
				PlayerPrefs.SetInt("nBooster3", nBooster3);

				if (n == -1) {
					try { 
					GALDETROAnalytics.Instance.UsePowerUp(GALDETROAnalytics.PowerUp.Popping);
					} catch {}
				}
				break;
		}
	}

	/// <summary>
	/// SetNextRespawn clamps the count at 0 and may move the refill timer earlier.
	/// </summary>
	public static void LifeLost()
	{
		nLives--;
		SetNextRespawn ();
	}

	/// <summary>
	/// Adds one life. When at least a minute has passed since nextLife, CheckLives first credits
	/// the lives earned over that time, so a timed refill and this gift are both counted.
	/// </summary>
	public static void LifeGained()
	{
		int totalMinutes = Mathf.RoundToInt (Mathf.Floor ((float) DateTime.Now.Subtract (nextLife).TotalMinutes));
		
		if (totalMinutes < 1) {
			nLives++;
			SetNextRespawn ();
		} else {
			CheckLives();
			
			nLives++;
			SetNextRespawn ();
		}
	}

	/// <summary>
	/// Converts minutes elapsed since nextLife into lives, paying the respawn cost for each count
	/// in turn. With 1 life and 55 minutes: 55 &gt;= 20 gives 2 lives with 35 left, 35 &gt;= 30
	/// gives 3 with 5 left, and 5 &lt; 40 stops.
	/// </summary>
	public static void CheckLives ()
	{
		int totalMinutes = Mathf.RoundToInt (Mathf.Floor ((float) DateTime.Now.Subtract (nextLife).TotalMinutes));
		if (nLives < MAX_LIVES) {
			bool bHasChanged = false;
			if (nLives == 0 && totalMinutes >= respawn1) {
				totalMinutes -= respawn1;
				++nLives;
				bHasChanged = true;
			} 
			// The checks are separate ifs, not else-ifs, so several lives can be credited in one
			// call as long as minutes remain.
			if (nLives == 1 && totalMinutes >= respawn2) {
				totalMinutes -= respawn2;
				++nLives;
				bHasChanged = true;
			}
			if (nLives == 2 && totalMinutes >= respawn3) {
				totalMinutes -= respawn3;
				++nLives;
				bHasChanged = true;
			} 
			if (nLives == 3 && totalMinutes >= respawn4) {
				totalMinutes -= respawn4;
				++nLives;
				bHasChanged = true;
			} 
			if (nLives == 4 && totalMinutes >= respawn5) {
				totalMinutes -= respawn5;
				++nLives;
				bHasChanged = true;
			} 
			// Lives 6 to 8 cost respawn5 each and are only reachable when MAX_LIVES was raised
			// above 5.
			if (nLives == 5 && totalMinutes >= respawn5 && MAX_LIVES > 5) {
				totalMinutes -= respawn5;
				++nLives;
				bHasChanged = true;
			} 
			if (nLives == 6 && totalMinutes >= respawn5 && MAX_LIVES > 6) {
				totalMinutes -= respawn5;
				++nLives;
				bHasChanged = true;
			} 
			if (nLives == 7 && totalMinutes >= respawn5 && MAX_LIVES > 7) {
				totalMinutes -= respawn5;
				++nLives;
				bHasChanged = true;
			} 
			// The timer is moved only when lives were actually added.
			if (bHasChanged) {
				SetNextRespawn ();
			}
		}
	}

	/// <summary>
	/// Clamps the count, computes a candidate refill time from the current count and persists lives
	/// and nextLife.
	/// </summary>
	private static void SetNextRespawn()
	{
		if (nLives < 0) {
			nLives = 0;
		} else if (nLives >= MAX_LIVES) {
			nLives = MAX_LIVES;
		}

		DateTime future = DateTime.Now;
		switch (nLives) {
		case 0:
			future = future.AddMinutes (respawn1);
			break;
		case 1:
			future = future.AddMinutes (respawn2);
			break;
		case 2:
			future = future.AddMinutes (respawn3);
			break;
		case 3:
			future = future.AddMinutes (respawn4);
			break;
		case 4:
			future = future.AddMinutes (respawn5);
			break;
		default:
			future = future.AddMinutes (respawn5);
			break;
		}

		// The candidate replaces nextLife only when it is earlier or the old time has already
		// passed, so a running timer is never pushed later. With 0 lives and nextLife 40 minutes
		// away, now + 10 wins; with nextLife 5 minutes away and a candidate 20 minutes away, the
		// old time stays.
		if (future < nextLife || DateTime.Now > nextLife) {
			if (future > DateTime.Now) {
				nextLife = future;
			}
		}

		PlayerPrefs.SetInt ("nLives", nLives);
		PlayerPrefs.SetInt("nextLife_dd", nextLife.Day);
		PlayerPrefs.SetInt("nextLife_mm", nextLife.Month);
		PlayerPrefs.SetInt("nextLife_yyyy", nextLife.Year);
		PlayerPrefs.SetInt("nextLife_h", nextLife.Hour);
		PlayerPrefs.SetInt("nextLife_m", nextLife.Minute);
		PlayerPrefs.SetInt("nextLife_s", nextLife.Second);

	}

	/// <summary>
	/// Sets when the next clue becomes available and schedules a notification for it; does nothing
	/// at MAX_LEVEL or under monetization model 1.
	/// </summary>
	public static void SetNextClue()
	{
		if (progress >= MAX_LEVEL || monetizationModel == 1) {
			return;
		}

		TimeSpan delta = new System.TimeSpan (0, 0, 0);
		switch (blockerProgress) {
		// The first clue gets a time one hour in the past, so NewClueFound reports it as available
		// at once.
		case 0:
			delta = new System.TimeSpan (-1, 0, 0);
			break;
		default:
			// Every blocker level currently uses the same 24-hour wait.
			switch (blockerLevel) {
			case 30:
				delta = new System.TimeSpan (24, 0, 0);
				break;
			case 45:
				delta = new System.TimeSpan (24, 0, 0);
				break;
			default:
				delta = new System.TimeSpan (24, 0, 0);
				break;
			}
			break;
		}

		DateTime result = DateTime.Now + delta;
		nextClue = result;
		PlayerPrefs.SetInt("nextClue_dd", nextClue.Day);
		PlayerPrefs.SetInt("nextClue_mm", nextClue.Month);
		PlayerPrefs.SetInt("nextClue_yyyy", nextClue.Year);
		PlayerPrefs.SetInt("nextClue_h", nextClue.Hour);
		PlayerPrefs.SetInt("nextClue_m", nextClue.Minute);
		PlayerPrefs.SetInt("nextClue_s", nextClue.Second);
		
		// No notification is sent while notifications are switched off or at progress 0.
		if (notify > 0 && progress > 0) {
			GameManager.SendNotification ("Snoopy's Sugar Drop", Localization.Get ("notify_video"), nextClue, true);
		}
	}

	public static void PesterPlayer()
	{		

	}

	public static void StopPester()
	{

	}

	/// <summary>
	/// Moves the blocker 15 levels on, lets progress continue one level past the old blocker, locks
	/// clues for the new blocker and recomputes the cookie cap. From blocker 30 at progress 30:
	/// progress becomes 31, blocker 45 and MAX_COOKIES 6.
	/// </summary>
	public static void SetNextBlockerLevel()
	{
		int nextLvl = 0;
		
		switch (blockerLevel) {
		default:
			nextLvl = blockerLevel + 15;
			break;
		}

		if (progress < blockerLevel + 1) {
			progress = blockerLevel + 1;
		}

		if (progress > MAX_LEVEL) {
			progress = MAX_LEVEL;
		}

		if (nextLvl > MAX_LEVEL) {
			nextLvl = MAX_LEVEL;
		}

		blockerLevel = nextLvl;

		PlayerPrefs.SetInt ("Progress", progress);
		PlayerPrefs.SetInt ("blockerLevel", blockerLevel);
		// Locks clues and then copies -1 into lastBlockerProgress, so both counters restart
		// together.
		SetBlockerProgress (-1);
		AnchorBlockerProgress ();
		SetMaxCookies ();
	}

	/// <summary>
	/// Unlocks clues for the current blocker, makes the first one due immediately and sets allClues
	/// two days ahead. The early return at MAX_LEVEL comes after the clue state has been reset and
	/// persisted.
	/// </summary>
	public static void SetFirstClue()
	{
		clipboards = 0;
		blockerProgress = 0;
		lastBlockerProgress = -1;
		PlayerPrefs.SetInt("clipboards", clipboards);
		PlayerPrefs.SetInt("blockerProgress", blockerProgress);
		PlayerPrefs.SetInt("lastBlockerProgress", lastBlockerProgress);
		SetNextClue ();
		
		DateTime future = DateTime.Now;

		if (progress >= MAX_LEVEL) {
			return;
		}

		// Both blocker cases and the default use two days.
		TimeSpan delta = new System.TimeSpan (2, 0, 0, 0);
		if (monetizationModel == 0) {
			switch (blockerLevel) {
			case 30:
				delta = new System.TimeSpan (2, 0, 0, 0);
				break;
			case 45:
				delta = new System.TimeSpan (2, 0, 0, 0);
				break;
			}
		}

		future += delta;
		allClues = future;
		PlayerPrefs.SetInt("allClues_dd", allClues.Day);
		PlayerPrefs.SetInt("allClues_mm", allClues.Month);
		PlayerPrefs.SetInt("allClues_yyyy", allClues.Year);
		PlayerPrefs.SetInt("allClues_h", allClues.Hour);
		PlayerPrefs.SetInt("allClues_m", allClues.Minute);
		PlayerPrefs.SetInt("allClues_s", allClues.Second);
		
		// Replaces all scheduled notifications with four at allClues and 2, 5 and 12 days after
		// it; model 0 uses the "notify3" text and model 1 "notify2".
		if (notify > 0 || monetizationModel == 1) {
			GameManager.CancelAllLocalNotifications();
			GameManager.ClearLocalNotifications();

			string message = Localization.Get("notify2");
			if (monetizationModel == 0) {
				message = Localization.Get("notify3");
			}
			DateTime msg1 = allClues;
			DateTime msg2 = allClues.AddDays(2);
			DateTime msg3 = allClues.AddDays(5);
			DateTime msg4 = allClues.AddDays(12);

			GameManager.SendNotification("Snoopy's Sugar Drop", message, msg1, true);
			GameManager.SendNotification("Snoopy's Sugar Drop", message, msg2, true);
			GameManager.SendNotification("Snoopy's Sugar Drop", message, msg3, true);
			GameManager.SendNotification("Snoopy's Sugar Drop", message, msg4, true);
		}
	}

	/// <summary>
	/// Adds found clues and schedules the next one while fewer than 3 are found; this method does
	/// not write PlayerPrefs itself.
	/// </summary>
	public static void AddFoundClues(int nClues)
	{
		lastBlockerProgress = blockerLevel;
		blockerProgress += nClues;

		if (blockerProgress < 3) {
			SetNextClue();
		}
	}

	/// <summary>
	/// Turning on reschedules only the clue and all-clues notifications whose time is still ahead;
	/// turning off cancels and clears every scheduled notification.
	/// </summary>
	private static void EnableNotifications(bool result)
	{
		if (result) {
			if (DateTime.Now < nextClue && progress > 0) {
				GameManager.SendNotification ("Snoopy's Sugar Drop", Localization.Get ("notify_video"), nextClue, true);
			}
			if (DateTime.Now < allClues) {
				GameManager.SendNotification ("Snoopy's Sugar Drop", Localization.Get ("notify2"), allClues, true);
			}
		} else {
			GameManager.CancelAllLocalNotifications ();
			GameManager.ClearLocalNotifications ();
		}
	}

	/// <summary>
	/// True once nextClue is reached, measured in whole seconds; always false under model 1.
	/// </summary>
	public static bool NewClueFound()
	{
		if (monetizationModel == 1) {
			return false;
		}

		int totalSeconds = Mathf.RoundToInt (Mathf.Floor ((float) DateTime.Now.Subtract(nextClue).TotalSeconds));

		return (totalSeconds >= 0);
	}

	/// <summary>
	/// True once allClues is reached; always false under model 0.
	/// </summary>
	public static bool AllCluesFound()
	{
		if (monetizationModel == 0) {
			return false;
		}
		TimeSpan timeLeft = allClues - DateTime.Now;

		return (timeLeft.TotalSeconds <= 0);
	}

	/// <summary>
	/// Refills lives and sets nextLife an hour in the past, so the next lost life lets
	/// SetNextRespawn start a fresh timer.
	/// </summary>
	public static void RestoreLives()
	{
		nLives = MAX_LIVES;
		nextLife = DateTime.Now + new System.TimeSpan (-1, 0, 0);
		PlayerPrefs.SetInt ("nLives", nLives);
		PlayerPrefs.SetInt("nextLife_dd", nextLife.Day);
		PlayerPrefs.SetInt("nextLife_mm", nextLife.Month);
		PlayerPrefs.SetInt("nextLife_yyyy", nextLife.Year);
		PlayerPrefs.SetInt("nextLife_h", nextLife.Hour);
		PlayerPrefs.SetInt("nextLife_m", nextLife.Minute);
		PlayerPrefs.SetInt("nextLife_s", nextLife.Second);
		PlayerPrefs.SetInt ("nLives", nLives);

		ResendPester ();
	}

	// PREFERENCES
	public static void SetLocalization(string prefix)
	{
		// Stores the prefix and reloads strings right away, so text fetched afterwards is in the
		// new language.
		languagePrefix = prefix;
		PlayerPrefs.SetString ("languagePrefix", languagePrefix);
		Localization.Load (prefix);
	}

	public static void SetMusicVolume(int newVolume)
	{
		musicVolume = newVolume;
		PlayerPrefs.SetInt ("musicVolume", musicVolume);
	}
	public static void SetSoundVolume(int newVolume)
	{
		soundVolume = newVolume;
		PlayerPrefs.SetInt ("soundVolume", soundVolume);		
		// UI sound is switched on only for volume 1; the call is skipped when no sound manager
		// instance exists.
		if (UISoundManager.Instance != null) {
			UISoundManager.Instance.ToggleSound(newVolume == 1);
		}
	}

	// CURRENCY related stuff
	public static void AddCurrency(int delta)
	{
		premiumCurrency += delta;
		if (premiumCurrency < 0) {
			premiumCurrency = 0;
		}
		PlayerPrefs.SetInt ("premiumCurrency", premiumCurrency);
	}

	/// <summary>
	/// A spawned cookie delays the next one by 50 moves.
	/// </summary>
	public static void FortuneCookieSpawned()
	{
		movesUntilNextCookie += 50;
		PlayerPrefs.SetInt ("movesUntilNextCookie", movesUntilNextCookie);
	}

	/// <summary>
	/// An opened cookie delays the next by 200 moves, advances the proverb (31 wraps to 1) and
	/// counts toward nCookiesCollected.
	/// </summary>
	public static void FortuneCookieOpened()
	{
		movesUntilNextCookie += 200;
		proverbIndex++;
		
		if (proverbIndex > 31) {
			proverbIndex = 1;
		}

		nCookiesCollected++;
		
		PlayerPrefs.SetInt ("movesUntilNextCookie", movesUntilNextCookie);
		PlayerPrefs.SetInt ("proverbIndex", proverbIndex);
		PlayerPrefs.SetInt ("nCookiesCollected", nCookiesCollected);
	}

	public static void ReachedCookieCap()
	{
		movesUntilNextCookie += 200;
		PlayerPrefs.SetInt ("movesUntilNextCookie", movesUntilNextCookie);
	}

	public static void CostumeSpawned()
	{
		movesUntilNextCostume += 40;
		PlayerPrefs.SetInt ("movesUntilNextCostume", movesUntilNextCostume);
	}

	/// <summary>
	/// Each collected piece raises costume progress and delays the next costume by 80 moves.
	/// </summary>
	public static void CostumeCollected()
	{
		costumeProgress++;
		movesUntilNextCostume += 80;
		PlayerPrefs.SetInt ("costumeProgress", costumeProgress);
		PlayerPrefs.SetInt ("movesUntilNextCostume", movesUntilNextCostume);
	}
	
	/// <summary>
	/// Picks a new costume at random from 0 to 2 and, if it matches the previous one, steps to the
	/// next (2 wraps to 0), so the index always changes.
	/// </summary>
	public static void CostumeUsed()
	{
		costumeProgress = 0;		
		int newIndex = costumeIndex;
		
		costumeIndex = UnityEngine.Random.Range(0, 3);
		if (costumeIndex > 2) {
			costumeIndex = 2;
		}
		
		if (newIndex == costumeIndex) {
			++costumeIndex;
			if (costumeIndex > 2) {
				costumeIndex = 0;
			}
		}
		
		PlayerPrefs.SetInt ("costumeIndex", costumeIndex);
		PlayerPrefs.SetInt ("costumeProgress", costumeProgress);
	}
	
	/// <summary>
	/// Flattens costume and stage into one index: costumeIndex 2 with costumeProgress 1 gives 7.
	/// </summary>
	public static int GetCostumeModelIndex()
	{
		return costumeIndex * 3 + costumeProgress;
	}

	/// <summary>
	/// Counts are only changed in memory; ExitingLevel persists the cookie counter, while the
	/// costume counter is persisted by the costume methods.
	/// </summary>
	public static void MoveCompleted()
	{
		movesUntilNextCookie--;
		movesUntilNextCostume--;
	}

	public static void ExitingLevel()
	{
		PlayerPrefs.SetInt ("movesUntilNextCookie", movesUntilNextCookie);
	}

	public static int GetCookieReward()
	{
		return 1;
	}
	
	/// <summary>
	/// Unlike AddCurrency, no floor is applied, so a negative reward can leave a negative balance.
	/// </summary>
	public static void AddReward(int reward)
	{
		premiumCurrency += reward;
		PlayerPrefs.SetInt ("premiumCurrency", premiumCurrency);
	}

	/// <summary>
	/// EnableNotifications runs before the new value is persisted, acting on the flipped setting.
	/// </summary>
	public static void ToggleNotify()
	{
		if (notify == 0) {
			notify = 1;
		} else {
			notify = 0;
		}

		EnableNotifications (notify>0);
		PlayerPrefs.SetInt ("notify", notify);
	}

	/// <summary>
	/// Persists lastBlockerProgress as it stands as well, so both clue counters on disk match
	/// memory.
	/// </summary>
	public static void SetBlockerProgress(int newBlockerProgress)
	{
		blockerProgress = newBlockerProgress;
		PlayerPrefs.SetInt("blockerLevel",  blockerLevel);
		PlayerPrefs.SetInt("blockerProgress",  blockerProgress);
		PlayerPrefs.SetInt ("lastBlockerProgress", lastBlockerProgress);
	}

	/// <summary>
	/// Records the current clue count as the baseline for later comparison.
	/// </summary>
	public static void AnchorBlockerProgress()
	{
		lastBlockerProgress = blockerProgress;
		PlayerPrefs.SetInt("lastBlockerProgress",  lastBlockerProgress);
	}

	/// <summary>
	/// Builds "[{level:n,score:s,stars:k};...]" for zero-based levels below progress, dropping the
	/// current level when it has no score yet. Progress 3 with topScore[2] == 0 lists levels 0 and
	/// 1; progress 1 or less gives "[]".
	/// </summary>
	public static string GetPublicData()
	{
		string result = "[";

		int totalLevels = progress;
		if (progress > 1) {
			if (PlayerProfile.GetScore (progress-1) == 0) {
				totalLevels = progress-1;
			}
			if (totalLevels >= 1) {
				for (int n = 0; n < totalLevels; n++) {
					int score = PlayerProfile.GetScore (n);
					int stars = PlayerProfile.GetStars (n);
					result += "{level:" + n + ",score:" + score + ",stars:" + stars + "}";
					if (n < totalLevels - 1) {
						result += ";";
					}
				}
			}
		}

		result += "]";

		return result;
	}

	/// <summary>
	/// Parses one chunk of the GetPublicData string into level, score and stars. iLvl 0 strips the
	/// leading "[{", and iLvl equal to nbLvl strips the trailing "}]": for
	/// "[{level:0,score:5,stars:1}" at iLvl 0 the parsed text is "level:0,score:5,stars:1".
	/// </summary>
	public static void ExtractPublicData(string publicData, int nbLvl, int iLvl, ref int level, ref int score, ref int stars)
	{
		string sub = publicData.Remove (0, 1);
		if (iLvl == 0) {
			sub = sub.Remove (0, 1);
		}
		sub = sub.Remove (sub.Length - 1, 1);
		if (iLvl == nbLvl) {
			sub = sub.Remove (sub.Length - 1, 1);
		}
		string[] subfields = sub.Split (',');
		level = Convert.ToInt32 (subfields [0].Split (':') [1]);
		score = Convert.ToInt32 (subfields [1].Split (':') [1]);
		stars = Convert.ToInt32 (subfields [2].Split (':') [1]);
	}

	/// <summary>
	/// Saves a downloaded content set under persistentDataPath/DLC/&lt;version&gt;/, deleting every
	/// existing subfolder first so only the new set remains. Entries whose resolved path leaves the
	/// target folder are logged and skipped; vDLC is stored only if no exception occurs.
	/// </summary>
	public static void GetDLCSuccess(string DLCVersion, Dictionary<string, byte[]> DLCFiles)
	{
		string saveBase = Application.persistentDataPath + System.IO.Path.DirectorySeparatorChar + "DLC" + System.IO.Path.DirectorySeparatorChar;

		try {
			if (!Directory.Exists (saveBase)) {
				Directory.CreateDirectory (saveBase);
			}
			DirectoryInfo folder = new DirectoryInfo (saveBase);

			DirectoryInfo[] folders = folder.GetDirectories();
			foreach (DirectoryInfo dirInfo in folders) {
				dirInfo.Delete(true);
			}

			foreach(KeyValuePair<string,byte[]> entry in DLCFiles){
				string fname = entry.Key;

				string saveDirectory = folder + DLCVersion + System.IO.Path.DirectorySeparatorChar;
				string filePath = saveDirectory + fname;
				// Checks both that the version folder stays under the base and that the file stays
				// under the version folder.
				if (!IsInsideFolder (saveDirectory, saveBase) || !IsInsideFolder (filePath, saveDirectory)) {
					Debug.Log ("Error: DLC entry outside of DLC folder: " + fname);
					continue;
				}
				Directory.CreateDirectory (saveDirectory);
				using (FileStream stream = File.Open(filePath, FileMode.OpenOrCreate))
				{
					stream.Write(entry.Value, 0, entry.Value.Length);
				}
			}
			vDLC = DLCVersion;
			PlayerPrefs.SetString ("vDLC", vDLC);
		} catch (Exception e) {
			Debug.Log ("Error: " + e.Message);
		}
	}

	/// <summary>
	/// Resolves both paths with GetFullPath and appends a separator to the base, so a sibling
	/// folder named "DLC2" does not count as inside "DLC"; the comparison is ordinal.
	/// </summary>
	private static bool IsInsideFolder(string path, string baseFolder)
	{
		string fullBase = System.IO.Path.GetFullPath (baseFolder);
		if (!fullBase.EndsWith (System.IO.Path.DirectorySeparatorChar.ToString ())) {
			fullBase += System.IO.Path.DirectorySeparatorChar;
		}
		return System.IO.Path.GetFullPath (path).StartsWith (fullBase, StringComparison.Ordinal);
	}

	public static void GetConnectionInfo(Server.ConnectionStatus connectionStatus, Server.TransactionStatus transactionStatus, string connectionInfo="")
	{
	}

}
