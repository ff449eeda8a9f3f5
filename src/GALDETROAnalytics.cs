/*
 * Collects per-puzzle play data and sends it, with other purchase and clue events, through the
 * inherited CreateEvent and SendEvent. StaticPuzzleData holds the level's settings from LevelData,
 * and DynamicPuzzleData holds the outcome and power-up counts gathered during play. savedData
 * keeps one attempt record per level, indexed by puzzle number minus one, and is persisted through
 * LoadData and SaveData as XML. A puzzle is expected to go SetCurrentPuzzleName/Number/Type (which
 * create the data holders), then SetCurrentPuzzleData, then UsePowerUp during play, then
 * SendPuzzleResult, with RetryGame between plays of the same level.
 */
using UnityEngine;
using System;

using System.Xml;

public class GALDETROAnalytics : MirerelAnalytics
{
	#region Data structures
	
	/// <summary>
	/// Persisted per-level record: Attempts is -1 when no attempt count is running for the level,
	/// and it is reset to -1 after a win.
	/// </summary>
	[Serializable]
	public class GALDETROAnalyticsData {
		public bool Finished = false;
		public int Attempts = -1;
	}

	[Serializable]
	public class LivesRefilledData
	{
		public int numLives;
		public int BBSpent;
		
		public LivesRefilledData()
		{
		}
		
		/// <summary>
		/// Copies the fields onto the event as properties and does nothing when the event is null.
		/// </summary>
		public void AddtoEvent(ref MirerelAnalyticsEvent baEvent)
		{
			if (baEvent == null) {
				return;
			}
			
			baEvent.addProperty("NumLives", numLives);
			baEvent.addProperty("BBSpent", BBSpent);
		}
	};

	[Serializable]
	public class BoosterPurchasedData
	{
		public string boosterID = String.Empty;
		public int BBSpent;
		
		public BoosterPurchasedData()
		{
		}
		
		public void AddtoEvent(ref MirerelAnalyticsEvent baEvent)
		{
			if (baEvent == null) {
				return;
			}
			
			baEvent.addProperty("BoosterID", boosterID);
			baEvent.addProperty("BBSpent", BBSpent);
		}
	};

	[Serializable]
	public class ContinuePurchasedData
	{
		public string type = String.Empty;
		public int BBSpent;
		
		public ContinuePurchasedData()
		{
		}
		
		public void AddtoEvent(ref MirerelAnalyticsEvent baEvent)
		{
			if (baEvent == null) {
				return;
			}
			
			baEvent.addProperty("Type", type);
			baEvent.addProperty("BBSpent", BBSpent);
		}
	};

	/// <summary>
	/// Holds defaults until FromData copies the level's settings in.
	/// </summary>
	[Serializable]
	public class StaticPuzzleData
	{
		public int puzzleNumber = 0;
		public int seed = 0;
		public string puzzleName = String.Empty;
		public string puzzleType = "score";
		public string timed = "true";
		public int time = 100;
		public int scoreBronze = 100;
		public int scoreGold = 200;
		public int moves = 20;

		public StaticPuzzleData()
		{
		}
		
		/// <summary>
		/// Timed becomes "yes" or "no" and time is 0 for untimed levels; seed stores how many
		/// entries the seeds array has, or 0 when it is null.
		/// </summary>
		public void FromData(ref LevelData data)
		{
			if (data == null) {
				return;
			}
			
			timed = (data.nTime > 0)?"yes":"no";
			time = (data.nTime > 0)?data.nTime:0;
			scoreBronze = data.nScore1;
			scoreGold = data.nScore3;
			moves = data.nMoves;
			seed = data.seeds != null?data.seeds.Length:0;
		}
		
		public void AddToEvent(ref MirerelAnalyticsEvent baEvent)
		{
			if (baEvent == null) {
				return;
			}
			
			Debug.Log("StaticPuzzleData::AddToEvent");
			
			baEvent.addProperty("PuzzleName" , puzzleName);
			baEvent.addProperty("PuzzleNumber" , puzzleNumber);
			baEvent.addProperty("PuzzleType" , puzzleType);
			
			baEvent.addProperty("Timed" , timed);
			baEvent.addProperty("Time" , time);
			
			baEvent.addProperty("ScoreBronze" , scoreBronze);
			baEvent.addProperty("ScoreGold" , scoreGold);
			
			baEvent.addProperty("Moves" , moves);
			
			baEvent.addProperty("Seed" , seed);
		}
	};
	
	[Serializable]
	public class DynamicPuzzleData
	{
		public string result = String.Empty;
		public int movesLeft = 0;
		public int timeLeft = 0;
		public int score = 0;
		/// <summary>
		/// Defaults to 1 because FromData never rates below one star.
		/// </summary>
		public int starRating = 1;
		public int timePlayed = 0;
		public int attempts = 1;
		
		public int pu_striped = 0;
		public int pu_popping = 0;
		public int pu_rainbow = 0;
		public int pu_lucy = 0;
		public int pu_snoopy = 0;
		public int pu_charlie = 0;
		public int pu_moves = 0;
		public int pu_time = 0;

		public DynamicPuzzleData()
		{
		}
		
		public void Reset()
		{
			result = String.Empty;
			movesLeft = 0;
			timeLeft = 0;
			score = 0;
			starRating = 1;
			timePlayed = 0;
			attempts = 1;
			pu_striped = 0;
			pu_popping = 0;
			pu_rainbow = 0;
			pu_lucy = 0;
			pu_snoopy = 0;
			pu_charlie = 0;
			pu_moves = 0;
			pu_time = 0;
		}
		
		/// <summary>
		/// Moves left prefer nMovesEnd_ when it is zero or more, otherwise nMoves_ is used: with
		/// nMoves 20 and nMoves_ 14 that gives 6. Stars: a score at or above nScore3 gives 3, at or
		/// above nScore2 gives 2, anything lower gives 1.
		/// </summary>
		public void FromData(ref LevelData data)
		{
			if (data == null) {
				return;
			}
			
			Debug.Log("DynamicPuzzleData::FromData");
			
			if (data.nMovesEnd_ >= 0) {
				movesLeft = data.nMoves - data.nMovesEnd_;
			} else {
				movesLeft = data.nMoves - data.nMoves_;
			}
			
			timeLeft = data.nTime > 0?(data.nTime - data.nTime_):0;
			score = data.nScore_;
			starRating = (data.nScore_ >= data.nScore3)?3:(data.nScore_ >= data.nScore2)?2:1;
			timePlayed = data.nTime_;
		}
		
		public void AddToEvent(ref MirerelAnalyticsEvent baEvent)
		{
			if (baEvent == null) {
				return;
			}
			
			Debug.Log("StaticPuzzleData::AddToEvent");
			
			baEvent.addProperty("Result" , result);
			baEvent.addProperty("MovesLeft" , movesLeft);
			baEvent.addProperty("TimeLeft" , timeLeft);
			baEvent.addProperty("Score" , score);
			baEvent.addProperty("StarRating" , starRating);
			baEvent.addProperty("TimePlayed" , timePlayed);
			baEvent.addProperty("Attempts" , attempts);
			
			// Builds a code list in a fixed order, adding "|" only once an earlier code has been
			// appended (total_pu > 0): two striped and one rainbow give "ST|RB". When nothing was
			// used, "NIL" is sent instead.
			string pu_used = String.Empty;
			int total_pu = 0;
			if (pu_striped > 0) {
				pu_used += "ST";
				total_pu += pu_striped;
			}
			if (pu_popping > 0) {
				if (total_pu > 0) pu_used += "|";
				pu_used += "PP";
				total_pu += pu_popping;
			}
			if (pu_rainbow > 0) {
				if (total_pu > 0) pu_used += "|";
				pu_used += "RB";
				total_pu += pu_rainbow;
			}
			if (pu_lucy > 0) {
				if (total_pu > 0) pu_used += "|";
				pu_used += "LC";
				total_pu += pu_lucy;
			}
			if (pu_snoopy > 0) {
				if (total_pu > 0) pu_used += "|";
				pu_used += "SN";
				total_pu += pu_snoopy;
			}
			if (pu_charlie > 0) {
				if (total_pu > 0) pu_used += "|";
				pu_used += "CB";
				total_pu += pu_charlie;
			}
			if (pu_moves > 0) {
				if (total_pu > 0) pu_used += "|";
				pu_used += "MV";
				total_pu += pu_moves;
			}
			if (pu_time > 0) {
				if (total_pu > 0) pu_used += "|";
				pu_used += "TM";
				total_pu += pu_time;
			}
			baEvent.addProperty("PU_Used" , total_pu>0?pu_used:"NIL");
			baEvent.addProperty("PU_Striped" , pu_striped);
			baEvent.addProperty("PU_Popping" , pu_popping);
			baEvent.addProperty("PU_Rainbow" , pu_rainbow);
			baEvent.addProperty("PU_Lucy" , pu_lucy);
			baEvent.addProperty("PU_Snoopy" , pu_snoopy);
			baEvent.addProperty("PU_Charlie" , pu_charlie);
			baEvent.addProperty("PU_Moves" , pu_moves);
			baEvent.addProperty("PU_Time" , pu_time);
		}
	};
	
	/// <summary>
	/// Used both for counting in-level use and for naming purchases, where each send method accepts
	/// only a subset.
	/// </summary>
	public enum PowerUp {
		Striped,
		Popping,
		Rainbow,
		Lucy,
		Snoopy,
		Charlie,
		Moves,
		ExtraTime,
	};
	
	#endregion
	
	/// <summary>
	/// Set by SetCurrentPuzzleData and read by SendPuzzleResult, which reports an error while it is
	/// null.
	/// </summary>
	private LevelData currentData;
	public StaticPuzzleData staticPuzzleData;
	public DynamicPuzzleData dynamicPuzzleData;
	/// <summary>
	/// The 75 slots start as null references until LoadData or CreateEmptyData refill the array
	/// with new entries, sized by PlayerProfile.MAX_LEVEL.
	/// </summary>
	public GALDETROAnalyticsData[] savedData = new GALDETROAnalyticsData[75];
	/// <summary>
	/// Lets SendPuzzleResult force the session event once for the lifetime of this object.
	/// </summary>
	private bool hasSentForcedSessionEvent = false;
	
	public GALDETROAnalytics()
	{
	}
	
	/// <summary>
	/// Casts the base singleton with "as", so this returns null when the stored instance is a
	/// different analytics type.
	/// </summary>
	public static new GALDETROAnalytics Instance {
		get {
			return instance as GALDETROAnalytics;
		}
	}
	
	/// <summary>
	/// Attaches player-wide state to an event: progress, currency, IAP counts, language, Facebook
	/// link and test group.
	/// </summary>
	public override void AddCommonProperties(ref MirerelAnalyticsEvent baEvent)
	{
		// Create Virtual ID using OpenUDID instead of telephonyInfo.getDeviceId()
		string virtualID = GetOpenUDID();
		
		// Puzzle
		string puzzleVersion = m_appVersion;
		int currentPuzzle = PlayerProfile.progress;

		// Fortune Bucks
		int fortunecookies = PlayerProfile.nCookiesCollected;
		
		// Jail Broken
		string jailBroken = GameManager.Instance.IsDeviceJailbroken()?"yes":"no";
		
		// Bucks
		int bucksBought = m_iapAnalyticsData.iapPremiumCurrency;
		int bucksOwned = PlayerProfile.premiumCurrency;
				
		// IAPs
		int IAPCount = m_iapAnalyticsData.iapCount;

		// Language
		string language = PlayerProfile.languagePrefix;
		
		// Facebook Connect
		bool fbConnected = GameManager.Instance.IsConnected() || GameManager.Instance.IsFacebookRegistered();
		string facebook = fbConnected?"yes":"no";
		
		// Price Group
		string priceGroup = "D";
		// Test group 0 maps to "A", 1 to "C", 2 to "B"; 3 and any other value give "D".
		switch (PlayerProfile.abTestingGroup) {
		case 0 : priceGroup = "A"; break;
		case 1 : priceGroup = "C"; break;
		case 2 : priceGroup = "B"; break;
		case 3 : priceGroup = "D"; break;
		default: priceGroup = "D"; break;
		}
		
		// Puzzle file
		string puzzleversion = PlayerProfile.vDLC;
		// An empty or null content version is sent as "nil".
		if (String.IsNullOrEmpty(puzzleversion)) puzzleversion = "nil";
		
		// Videos Watched
		int videosTotal = PlayerProfile.nVideosTotal;
		
		
		// Now attach all the properties to the event.
		baEvent.addProperty("CurrentPuzzle" , currentPuzzle);
		baEvent.addProperty("JailBroken" , jailBroken);
		baEvent.addProperty("BucksOwned" , bucksOwned);
		baEvent.addProperty("BucksBought" , bucksBought);
		baEvent.addProperty("IAPCount" , IAPCount);
		baEvent.addProperty("FortuneBucks" , fortunecookies);
		baEvent.addProperty("Language" , language);
		baEvent.addProperty("Facebook" , facebook);
		baEvent.addProperty("PriceGroup" , priceGroup);
		baEvent.addProperty("PuzzleVersion" , puzzleversion);
		baEvent.addProperty("VideosTotal" , videosTotal);
	}
	
	
	/// <summary>
	/// Needs staticPuzzleData and dynamicPuzzleData to exist and puzzleNumber to be set from 1 up,
	/// since savedData is indexed with puzzleNumber - 1. An attempts value above 1 means RetryGame
	/// already carried the count over, so only the result is cleared. Otherwise Reset sets attempts
	/// to 1, and a saved count from earlier play is bumped and used: saved 2 becomes 3, and the
	/// event will report 3.
	/// </summary>
	public void SetCurrentPuzzleData(ref LevelData data)
	{
		Debug.Log("SetCurrentPuzzleData");
		
		currentData = data;
		staticPuzzleData.FromData(ref currentData);
		
		if (dynamicPuzzleData.attempts > 1) {
			// Do not reset attempts if it's already greater than 1
			dynamicPuzzleData.result = String.Empty;
		} else {
			// Puzzle attempt #1
			dynamicPuzzleData.Reset();
			
			if (savedData[staticPuzzleData.puzzleNumber-1].Attempts > 0) {
				savedData[staticPuzzleData.puzzleNumber-1].Attempts++;
				dynamicPuzzleData.attempts = savedData[staticPuzzleData.puzzleNumber-1].Attempts;
			} else {
				savedData[staticPuzzleData.puzzleNumber-1].Attempts = 1;
			}
		}
	}

	/// <summary>
	/// Keeps only the last '/'-separated segment: "levels/set1/level5" gives "level5".
	/// </summary>
	public void SetCurrentPuzzleName(string name)
	{
		if (staticPuzzleData == null) {
			staticPuzzleData = new StaticPuzzleData();
		} 
			
		if (dynamicPuzzleData == null) {
			dynamicPuzzleData = new DynamicPuzzleData();
		}
		
		string[] names = name.Split('/');
		staticPuzzleData.puzzleName = names[names.Length-1];
		dynamicPuzzleData.Reset();
	}

	public void SetCurrentPuzzleNumber(int number)
	{
		if (staticPuzzleData == null) {
			staticPuzzleData = new StaticPuzzleData();
		} 
			
		if (dynamicPuzzleData == null) {
			dynamicPuzzleData = new DynamicPuzzleData();
		}
		
		staticPuzzleData.puzzleNumber = number;
		dynamicPuzzleData.Reset();
	}

	public void SetCurrentPuzzleType(string type)
	{
		if (staticPuzzleData == null) {
			staticPuzzleData = new StaticPuzzleData();
		} 
			
		if (dynamicPuzzleData == null) {
			dynamicPuzzleData = new DynamicPuzzleData();
		}
		
		staticPuzzleData.puzzleType = type;
	}
	
	/// <summary>
	/// Adds one to the matching counter; DynamicPuzzleData.AddToEvent reports these counts when the
	/// result is sent.
	/// </summary>
	public void UsePowerUp(PowerUp pu)
	{
		if (dynamicPuzzleData == null) {
			dynamicPuzzleData = new DynamicPuzzleData();
		}
		
		Debug.Log("GALDETROAnalytics usePU " + pu.ToString());
		
		switch (pu)
		{
			case PowerUp.Striped:    dynamicPuzzleData.pu_striped++; break;
			case PowerUp.Popping:    dynamicPuzzleData.pu_popping++; break;
			case PowerUp.Rainbow:    dynamicPuzzleData.pu_rainbow++; break;
			case PowerUp.Lucy:       dynamicPuzzleData.pu_lucy++; break;
			case PowerUp.Snoopy:     dynamicPuzzleData.pu_snoopy++; break;
			case PowerUp.Charlie:    dynamicPuzzleData.pu_charlie++; break;
			case PowerUp.Moves:      dynamicPuzzleData.pu_moves++; break;
			case PowerUp.ExtraTime:  dynamicPuzzleData.pu_time++; break;
		}
	}
	
	/// <summary>
	/// After a loss the saved count grows and is copied into attempts, so the next
	/// SetCurrentPuzzleData keeps it: saved 1 becomes 2 and is kept. After any other result both
	/// become -1, so the next SetCurrentPuzzleData resets and starts the saved count at 1.
	/// </summary>
	public void RetryGame()
	{
		if (dynamicPuzzleData == null) {
			dynamicPuzzleData = new DynamicPuzzleData();
		}
		
		if (dynamicPuzzleData.result == "lose") {
			savedData[staticPuzzleData.puzzleNumber-1].Attempts++;
		} else {
			savedData[staticPuzzleData.puzzleNumber-1].Attempts = -1;
		}
		dynamicPuzzleData.attempts = savedData[staticPuzzleData.puzzleNumber-1].Attempts;
	}
	
	/// <summary>
	/// Events are only sent when GameManager exists and the build is not production; any exception
	/// is logged and swallowed.
	/// </summary>
	public void SendPuzzleResultError(int puzzle, string error)
	{
		Debug.LogWarning("GALDETROAnalytics::SendPuzzleResultError #Puzzle:"+puzzle+" progress:"+PlayerProfile.progress+" error:"+error);
		
		try 
		{
			if (GameManager.Instance != null && !GameManager.Instance.isProdBuild) {
				MirerelAnalyticsEvent baEvent = CreateEvent("PuzzleResultError");
	
				baEvent.addProperty("Puzzle" , puzzle);
				baEvent.addProperty("Error" , error);
				
				SendEvent(baEvent, true);
			}			
		} 
		catch (Exception e)
		{
			Debug.LogWarning("GALDETROAnalytics::SendPuzzleResultError Exception "+(e!=null?e.Message:" no exception message"));
		}
	}
	
	/// <summary>
	/// Guards run in order: missing data holders, an "exit" after a result was already recorded,
	/// then missing level data. Each failure goes to SendPuzzleResultError instead of sending the
	/// result.
	/// </summary>
	public void SendPuzzleResult(string result)
	{
		if (!hasSentForcedSessionEvent) {
			Debug.Log("Force Session Event");
			// The session notification is called before any guard, so it happens even if this call
			// later fails.
			NotifyAppActivated(false); // On some devices we don't see the Session event sent at the right time so we do it here to be sure we have it at least when a puzzle is completed.
			hasSentForcedSessionEvent = true;
		}
		
		if (staticPuzzleData == null || dynamicPuzzleData == null) {
			int pNumber = staticPuzzleData!=null?staticPuzzleData.puzzleNumber:-1;
			string error = (staticPuzzleData!=null?String.Empty:"staticPuzzleData NULL ") + (dynamicPuzzleData!=null?String.Empty:"dynamicPuzzleData NULL");
			SendPuzzleResultError(pNumber, error);
			return;
		}
		
		// result stays filled from an earlier call until Reset or SetCurrentPuzzleData clears it,
		// so a later "exit" for the same play is rejected.
		if (result == "exit" && dynamicPuzzleData.result != String.Empty) {
			int pNumber = staticPuzzleData.puzzleNumber;
			string error = "exit after having already sent puzzle data\nresult == \"exit\" && dynamicPuzzleData.result != \"\"";
			SendPuzzleResultError(pNumber, error);
			return;
		}
		
		if (currentData == null) {
			Debug.Log("currentData == null");
			int pNumber = staticPuzzleData.puzzleNumber;
			string error = "currentData NULL";
			SendPuzzleResultError(pNumber, error);
			return;
		}
		
		Debug.Log("staticPuzzleData.puzzleNumber:" + staticPuzzleData.puzzleNumber + " / savedData.Length:"+savedData.Length);
		
		// If we quit without making any moves, we're going to reset the number of attempts to what it was before the player entered the level.
		if (result == "exit" && currentData.nMoves_ == 0) {
			
			// This check only logs; a null entry still throws on the decrement below.
			if (savedData[staticPuzzleData.puzzleNumber-1] == null) {
				Debug.Log("savedData[staticPuzzleData.puzzleNumber - 1] == null");
			}
			
			savedData[staticPuzzleData.puzzleNumber-1].Attempts--;
			if (savedData[staticPuzzleData.puzzleNumber-1].Attempts == 0) {
				savedData[staticPuzzleData.puzzleNumber-1].Attempts = -1;
			}
			Debug.Log("Exit without sending analytics event");
			return; // Don't send any analytics on this puzzle
		} else {
			Debug.Log("Keep on sending the analytics event");
		}
		
		// The raw result is kept unless the profile's auto-win or auto-lose flag matches it, which
		// relabels it.
		dynamicPuzzleData.FromData(ref currentData);
		dynamicPuzzleData.result = result;
		
		if (result == "win" && PlayerProfile.autoWin) {
			dynamicPuzzleData.result = "AutoWin";
		}
		
		if (result == "lose" && PlayerProfile.autoLose) {
			dynamicPuzzleData.result = "AutoLose";
		}
		
		MirerelAnalyticsEvent baEvent = CreateEvent("PuzzlePlayed");
	
		staticPuzzleData.AddToEvent(ref baEvent);
		dynamicPuzzleData.AddToEvent(ref baEvent);

		// Runs after the properties were copied, so the event still carries this play's attempt
		// count while the saved record is cleared.
		if (result == "win") {
			savedData[staticPuzzleData.puzzleNumber-1].Attempts = -1;	
			dynamicPuzzleData.attempts = 1;
		}
		
		SendEvent(baEvent, true);
	}

	public void SendLivesRefilledEvent(int numLives, int bbSpent)
	{
		MirerelAnalyticsEvent baEvent = CreateEvent("LivesRefilled");
	
		baEvent.addProperty("NumLives", numLives);
		baEvent.addProperty("BBSpent", bbSpent);
		
		SendEvent(baEvent, true);
	}

	/// <summary>
	/// Only six power-ups have an ID; Moves and ExtraTime leave boosterID empty and send nothing.
	/// </summary>
	public void SendBoosterPurchased(PowerUp booster, int bbSpent)
	{
		string boosterID = String.Empty;
		
		switch (booster) 
		{
			case PowerUp.Striped: boosterID = "striped";    break;
			case PowerUp.Popping: boosterID = "popping";    break;
			case PowerUp.Rainbow: boosterID = "rainbow";    break;
			case PowerUp.Lucy:    boosterID = "lucypounder";    break;
			case PowerUp.Snoopy:  boosterID = "snoopysnatch";     break;
			case PowerUp.Charlie: boosterID = "fastball";     break;
		}
		
		if (boosterID != String.Empty) 
		{
			MirerelAnalyticsEvent baEvent = CreateEvent("BoosterPurchased");
		
			baEvent.addProperty("BoosterID", boosterID);
			baEvent.addProperty("BBSpent", bbSpent);
			
			SendEvent(baEvent, true);
		}
	}

	/// <summary>
	/// Only ExtraTime and Moves count as continues; any other value sends nothing.
	/// </summary>
	public void SendContinuePurchasedEvent(PowerUp type, int bbSpent)
	{
		string type_str = String.Empty;
		
		switch (type) 
		{
			case PowerUp.ExtraTime: type_str = "time";    break;
			case PowerUp.Moves: type_str = "moves";    break;
		}
		
		if (type_str != String.Empty) 
		{
			MirerelAnalyticsEvent baEvent = CreateEvent("ContinuePurchased");
		
			baEvent.addProperty("Type", type_str);
			baEvent.addProperty("BBSpent", bbSpent);
			
			SendEvent(baEvent, true);
		}
	}

	public void SendCluesBoughtEvent(int bbSpent)
	{
		MirerelAnalyticsEvent baEvent = CreateEvent("CluesBought");
	
		baEvent.addProperty("BBSpent", bbSpent);
		
		SendEvent(baEvent, true);
	}
	
	public void SendClueReceivedEvent(int nClue)
	{
		MirerelAnalyticsEvent baEvent = CreateEvent("ClueReceived");
		
		// PlayerProfile.progress is sent as the level gate alongside the clue number.
		baEvent.addProperty("LevelGate", PlayerProfile.progress);
		baEvent.addProperty("ClueNumber", nClue);
		
		SendEvent(baEvent, true);
	}
	
	public void SendClueEarnedEvent(int nClue)
	{
		MirerelAnalyticsEvent baEvent = CreateEvent("ClueEarned");
		
		baEvent.addProperty("LevelGate", PlayerProfile.progress);
		baEvent.addProperty("ClueNumber", nClue);
		baEvent.addProperty("VideosWatched", PlayerProfile.nVideosPerClue);
		
		SendEvent(baEvent, true);
	}
	
	 
	#region Load/Save
	

	/// <summary>
	/// savedData is rebuilt with fresh entries before parsing, so a null list or a parse failure
	/// still leaves one default entry per level. A "GameResult" child clears the current level, a
	/// "Level" child sets it from 1-based text, and "Attempts" and "Finished" apply only once a
	/// level is known. Any exception, such as bad text or a level outside the array, ends parsing
	/// and keeps the entries read so far.
	/// </summary>
	public override void LoadData(ref XmlNodeList nodeList)
	{
		if (savedData != null) {
			savedData = null;
		}
			
		savedData = new GALDETROAnalyticsData[PlayerProfile.MAX_LEVEL];
		
		for (int i = 0; i < savedData.Length; i++)
		{
			savedData[i] = new GALDETROAnalyticsData();
		}
		
		if (nodeList == null) {
			return;	
		}
		
		int nLevel = -1;
		
		try {
			foreach (XmlNode node in nodeList)
			{
			    XmlNodeList XnL = node.ChildNodes;
			    foreach (XmlNode XmlNextNode in XnL)
			    {
			
			        if (XmlNextNode.Name == "GameResult")
			        {
			            nLevel = -1;
			        }
			
			        if (XmlNextNode.Name == "Level")
			        {
			            // Converts the stored 1-based level number to an array index: "3" becomes
			            // 2.
			            nLevel = System.Convert.ToInt32(XmlNextNode.InnerText.Trim())-1;
			        }
			        
			        if (XmlNextNode.Name == "Attempts" && nLevel >= 0)
			        {
						savedData[nLevel].Attempts = System.Convert.ToInt32(XmlNextNode.InnerText.Trim());
			        }
					
					if (XmlNextNode.Name == "Finished" && nLevel >= 0)
					{
						savedData[nLevel].Finished = System.Convert.ToBoolean(XmlNextNode.InnerText.Trim());
					}
			    }
			}
		} catch (Exception e) {
			if (e != null && e.Message != null) {
				Debug.Log("GALDETROAnalytics::LoadData error "+e.Message);	
			}
		}
	}
	
	/// <summary>
	/// Gives every level a fresh record with Attempts -1 and Finished false.
	/// </summary>
	public override void CreateEmptyData()
	{
		if (savedData != null) {
			savedData = null;
		}
			
		savedData = new GALDETROAnalyticsData[PlayerProfile.MAX_LEVEL];
		
		for (int i = 0; i < savedData.Length; i++)
		{
			savedData[i] = new GALDETROAnalyticsData();
		}		
	}
	
	/// <summary>
	/// Writes each level as a "GameResult" element through the writer when one is given and also
	/// builds a string copy, which is what is returned. Level numbers are written from 1, the
	/// inverse of LoadData's minus one.
	/// </summary>
	public override string SaveData(XmlWriter writer = null)
	{
		string xmlData= string.Empty;
		
		Debug.Log("GALDETROAnalytics SaveData");
		
		// Fills an empty array first so the loop never reads a null array.
		if (savedData == null) {
			savedData = new GALDETROAnalyticsData[PlayerProfile.MAX_LEVEL];
			
			for (int i = 0; i < savedData.Length; i++)
			{
				savedData[i] = new GALDETROAnalyticsData();
			}
		}
		
		for (int idx = 0; idx < savedData.Length; idx++) 
		{
			string entryData = string.Empty;
			
			if (writer != null) writer.WriteStartElement("GameResult");
			entryData += "<GameResults>\n";
			
			if (writer != null) writer.WriteElementString("Level", (idx + 1).ToString());
			entryData += "\t<Level>" + (idx + 1).ToString() + "</Level>\n";
			
			if (writer != null) writer.WriteElementString("Attempts", savedData[idx].Attempts.ToString());
			entryData += "\t<Attempts>" + savedData[idx].Attempts.ToString() + "</Attempts>\n";
			
			// bool.ToString gives "True" or "False", which Convert.ToBoolean in LoadData reads
			// back.
			if (writer != null) writer.WriteElementString("Finished", savedData[idx].Finished.ToString());
			entryData += "\t<Finished>" + savedData[idx].Finished.ToString() + "</Finished>\n";
			
			if (writer != null) writer.WriteEndElement();
			
			entryData += "</GameResults>";
			
			xmlData += entryData;
		}
		
		return xmlData;
	}
	
	#endregion
}
