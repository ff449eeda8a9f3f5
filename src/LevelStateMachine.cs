/*
 * Runs one match-three level from load to result. It loads the level or its autosave into data,
 * lays out the HUD objective slots, runs the move or time budget each frame, tallies the goal
 * progress that the board controller in mainState reports, and decides win or loss. Board events
 * arrive through CandyRemoved, SpecialCandyRemoved, JellyCleared, IngredientCollected and
 * MoveCompleted, which update counters in data and schedule SetObjectiveIcons to redraw;
 * OnNextMoveBegin and the timer in Update call CheckVictoryConditions, which leads to Win or Lose.
 * Much of the sequencing uses delayed Invoke calls, and timerStart acts as a shared gate: the
 * clock, moves and powerups stay blocked until Time.time passes it. Lose and Win open popups whose
 * buttons are polled in Update, and the drWoodstock paths grant 5 moves or 15 seconds before a
 * loss is shown.
 */
using UnityEngine;
using System.IO;

public class LevelStateMachine : MonoBehaviour
{
	/// <summary>
	/// Holds the level definition and its live progress. Fields ending in an underscore hold
	/// progress and are compared against the unsuffixed targets: nMoves_ is moves used, nTime_ is
	/// whole seconds elapsed, nRed_ is reds removed.
	/// </summary>
	public LevelData data = new LevelData();
	public Match3 mainState;
	public LevelEditor levelEditor;
	public InGameButtons inGameButtons;
	public WordArt wordArt;
	public Renderer mapButton;
	public Transform musicNodes;
	public AudioSource music;
	/// <summary>
	/// Countdown digits, animated in the order n3, n2, n1 before a timed level starts.
	/// </summary>
	public BouncePopAnimation n1;
	public BouncePopAnimation n2;
	public BouncePopAnimation n3;
	public BouncePopAnimation rats;
	public AnimationManager animLose;
	public AnimationManager animLoseEgg;
	public AnimationManager drWoodstock;
	public Transform movesIText;
	public Transform timeIText;
	public Transform scoreIText;
	public Transform targetIText;
	public Transform movesIText2;
	public Transform timeIText2;
	public Transform scoreIText2;
	public Renderer background;
	public Renderer hourglass;
	/// <summary>
	/// Element 0 carries the popup animation used to open and close the win popup; ShowWinLosePopup
	/// activates all of them.
	/// </summary>
	public Transform[] winLosePopup;
	public BitmapText winLoseText;
	public TextMesh winLoseNextText;
	public TextMesh winLoseRetryText;
	public TextMesh winLoseContinueText;
	public Renderer winLoseButton;
	public Renderer winLoseNext;
	public Transform objective1;
	public UIText objectiveScore1;
	public Transform objective2;
	public UIText objectiveScore2;
	public Transform objective3;
	public UIText objectiveScore3;
	public UIText objectiveScoreOnly;
	public TextMesh movesTitle;
	public UIText movesText;
	public TextMesh scoreTitle;
	public UIText scoreText;
	public TextMesh movesTitle2;
	public UIText movesText2;
	public TextMesh scoreTitle2;
	public UIText scoreText2;
	public ScoreBarBackground scoreBar;
	public UIElement star1;
	public UIElement star2;
	public UIElement star3;
	public UIElement starBkg1;
	public UIElement starBkg2;
	public UIElement starBkg3;
	public UIElement bar1;
	public UIElement bar2;
	public Transform[] objectiveIcons;
	public UnityEngine.Object[] clueModels;
	public GUIText warningMessage;
	public GUIText warningMessageShadow;
	public Renderer bottomHUD;
	public Renderer topHUD;
	public Renderer extraMovesButton;
	public Renderer extraTimeIcon;
	public Transform noLivesPopup;
	public Renderer noLivesExitButton;
	public Renderer noLivesBuyButton;
	public bool levelStopped = false;
	/// <summary>
	/// Static, so it outlives scene reloads. Awake clears it, and OnNextMoveBegin uses it to decide
	/// whether a victory check may run.
	/// </summary>
	public static bool firstMoveMade = false;
	/// <summary>
	/// Static level number read at load. It picks the background band, matches the autosave record,
	/// gates the level-11 tutorial and powerup promotions, and is passed to
	/// PlayerProfile.CompletedLevel when above 0.
	/// </summary>
	public static int levelIndex = 0;
	public TextMesh levelInstructions;
	public TextMesh powerupInstructions;
	public Transform instructionsIconClues;
	public Transform instructionsIconIngredients;
	public Transform instructionsIconMoves;
	public Transform instructionsIconClearAll;
	public Transform instructionsIconChallenge;
	public Transform instructionsIconTime;
	public Transform winPopupObjects;
	public Transform losePopupMovesObjects;
	public Transform losePopupTimeObjects;
	public BitmapText winPopupScoreText;
	public Renderer winPopupStar1;
	public Renderer winPopupStar2;
	public Renderer winPopupStar3;
	public Renderer loseMovesRetry;
	public Renderer loseMovesExit;
	public Renderer loseMovesContinue;
	public Renderer loseDefaultImage;
	public Renderer loseEggImage;
	public Renderer loseTimeRetry;
	public Renderer loseTimeExit;
	public Renderer loseTimeContinue;
	public Transform lose;
	public BitmapText lose_title;
	public BitmapText lose_continue;
	public BitmapText lose_time;
	public Renderer lose_back;
	public Renderer lose_yes;
	public Renderer lose_no;
	public Transform timeUp;
	public BitmapText timeUp_title;
	public TextMesh timeUp_tryAgain;
	public Renderer timeUp_back;
	public Renderer timeUp_retry;
	public BouncePopAnimationLossy shufflePopup;
	/// <summary>
	/// Seconds of play elapsed on the level clock. Update adds Time.deltaTime only after timerStart
	/// and rounds the result into data.nTime_; the extra-time paths wind it back by 15.
	/// </summary>
	private float t = 0.0f; 
	/// <summary>
	/// Count of CandyRemoved calls since the level loaded; GetSpawnProbability compares it with
	/// data.spawnMin and data.spawnMax.
	/// </summary>
	private int nCandies = 0;
	public bool isPaused = true;
	private string autosave = "autosave";
	private string ext = ".txt";
	/// <summary>
	/// With an empty name Start loads nothing, and retries go through levelEditor.ReplayLevel
	/// instead of DelayedLoadLevel.
	/// </summary>
	public static string levelFileName = string.Empty;
	public static string levelID = "<?>";
	public bool isWinLosePopup = false;
	private bool isNoLivesPopup = false;
	private bool star1activated = false;
	private bool star2activated = false;
	private bool star3activated = false;
	private bool isScoreOnly = false;
	private bool extraMoves = false;
	public bool isClearAllLevel = false;
	private bool twoElementCorr = false;
	private bool isLevelWonAnim = false;
	private float winLoseDelay = 2.0f;
	private float nextClick = 0.0f;
	private Transform buttonDown;
	private Transform bounceBack;
	private float startBounceBack = 0.0f;
	/// <summary>
	/// Extra pixel tolerance for release hit tests, so a finger that drifts slightly off a pressed
	/// button still counts.
	/// </summary>
	private int margin = 40;
	private bool hasLevelStarted = false;
	private bool loadedFromAutosave = false;
	public bool stopBoosterText1 = false;
	public bool stopBoosterText2 = false;
	public bool stopBoosterText3 = false;
	/// <summary>
	/// Time.time before which the clock does not run and CanMakeMove refuses moves (allowing 0.75 s
	/// of grace). The countdown, boosters and reward paths push it forward.
	/// </summary>
	public float timerStart = 0.0f;
	private Vector3 instructionTextPos;
	private bool isMusicSetup = false;
	/// <summary>
	/// Slot of each ingredient objective, stored 1-based (1 is objective2, 2 is objective3, 3 is
	/// objective1) to match GetObjectivePos; entries start at 0.
	/// </summary>
	private int[] ingredientPos = new int[3];
	private bool hasUsedWoodstock = false;
	/// <summary>
	/// Guards the one-time shift of the tick margins in SetObjectiveIcons. Those margins are
	/// changed relative to their current value, so repeating the shift would move them further on
	/// every refresh.
	/// </summary>
	private bool tickRecalibrated = false;
	/// <summary>
	/// 0-based slot, as passed to SetNewObjective and PopTextAt, where each basin objective was
	/// placed.
	/// </summary>
	private int basin1Index = 0;
	private int basin2Index = 0;
	private int basin3Index = 0;
	/// <summary>
	/// Target shown in objective1, objective2 and objective3; any target above 9 widens the
	/// landscape margin of the score texts.
	/// </summary>
	private int goal1 = 0;
	private int goal2 = 0;
	private int goal3 = 0;
	/// <summary>
	/// While true, a delayed UpdateJelly is pending and SetObjectiveIcons returns without
	/// redrawing, so a burst of clue clears leads to a single refresh.
	/// </summary>
	private bool suppressJellyUpdate = false;
	/// <summary>
	/// Earliest Time.time for the next collection sound; SFXdurationCollection keeps these sounds
	/// 0.25 s apart.
	/// </summary>
	private float SFXnextCollection = 0.0f;
	private float SFXdurationCollection = 0.25f;
	/// <summary>
	/// Rotates through 0, 1 and 2 to pick the clue model and the clue slot it flies to.
	/// </summary>
	private int nextClueIndex = 0;
	private bool triggerWoodstock = false;
	/// <summary>
	/// Instance ID of the button pressed in the lose or time-up popups; CheckMouseUp only fires for
	/// that same button, and -1 means none.
	/// </summary>
	private int buttonID = -1;
	/// <summary>
	/// Which win/lose popup button is held: 1 retry, 2 exit, 3 next, 4 continue. ReleaseButton sets
	/// it back to 0.
	/// </summary>
	private int buttonType = -1;
	private bool checkInMidMove = false;
	/// <summary>
	/// 0-based slot of each colour objective, indexed red, orange, yellow, green, blue, purple as
	/// in CandyRemoved.
	/// </summary>
	private int[] candyPos = new int[6];
	/// <summary>
	/// Per-slot throttles for PopTextAt, so the score text of a slot jolts at most once every 0.25
	/// s.
	/// </summary>
	private float nextPop0 = 0;
	private float nextPop1 = 0;
	private float nextPop2 = 0;
	/// <summary>
	/// Score restored from an autosave. SetScore adds it to every new score, so the count that
	/// restarts from zero on the board continues from the saved value.
	/// </summary>
	private int loadedScore = 0;
	private bool hasPlayedWinAnimation = false;
	/// <summary>
	/// Limits the life-regeneration clock check in Update to once per second.
	/// </summary>
	private float nextDateTimeCheck = 0.0f;
	private bool isWoodstockAnimationPlaying = false;
	public bool isLosePopup = false;
	/// <summary>
	/// Start time of the 10-second continue countdown on the lose popup.
	/// </summary>
	private float losePopupStart = 0.0f;
	private bool wasEggDropped = false;
	public bool isTimeUp = false;
	private int retryCount = 0;
	private bool cantShuffle = false;
	public bool isWin = false;
	public bool isLose = false;
	/// <summary>
	/// Cleared once the level is won or lost, so Save and OnApplicationPause keep no autosave; the
	/// extra-moves, extra-time and retry paths set it again.
	/// </summary>
	private bool canAutosave = true;

	/// <summary>
	/// Objective kinds. GetObjectiveIndex maps each one to the child of an objective slot that
	/// holds its icon.
	/// </summary>
	public enum Objective
	{
		None,
		Jelly,
		Clue1,
		Clue2,
		Clue3,
		Ingredient1,
		Ingredient2,
		Ingredient3,
		CBomb,
		CBomb_CBomb,
		CBomb_Striped,
		CBomb_Wrapped,
		Striped,
		Striped_Striped,
		Striped_Wrapped,
		Wrapped,
		Wrapped_Wrapped,
		Red,
		Orange,
		Yellow,
		Green,
		Blue,
		Purple,
	};

	/// <summary>
	/// Returns the child index of the icon for this type under objective1, objective2 and
	/// objective3, or -1 for None, which makes SetNewObjective leave the slot alone. The numbers
	/// follow the child order of those transforms, not the order of the enum.
	/// </summary>
	public int GetObjectiveIndex(Objective type)
	{
		int index = -1;

		switch(type)
		{ 
			case Objective.Jelly: index = 13; break;
			case Objective.Clue1: index = 19; break;
			case Objective.Clue2: index = 20; break;
			case Objective.Clue3: index = 21; break;
			case Objective.Ingredient1: index = 12; break;
			case Objective.Ingredient2: index = 10; break;
			case Objective.Ingredient3: index = 11; break;
			case Objective.CBomb: index = 24; break;
			case Objective.CBomb_CBomb: index = 25; break;
			case Objective.CBomb_Striped: index = 8; break;
			case Objective.CBomb_Wrapped: index = 9; break;
			case Objective.Striped: index = 22; break;
			case Objective.Striped_Striped: index = 15; break;
			case Objective.Striped_Wrapped: index = 16; break;
			case Objective.Wrapped: index = 23; break;
			case Objective.Wrapped_Wrapped: index = 18; break;
			case Objective.Red: index = 4; break;
			case Objective.Orange: index = 2; break;
			case Objective.Yellow: index = 5; break;
			case Objective.Green: index = 1; break;
			case Objective.Blue: index = 0; break;
			case Objective.Purple: index = 3; break;
		}
		
		return index;
	}

	/// <summary>
	/// Takes the 1-based slot numbers stored in ingredientPos: 1 is objective2, 2 is objective3 and
	/// 3 is objective1, matching SetNewObjective's slots 0, 1 and 2. Any other value gives the
	/// world origin.
	/// </summary>
	public Vector3 GetObjectivePos(int index)
	{
		switch(index)
		{
			case 1: return objective2.position;
			case 2: return objective3.position;
			case 3: return objective1.position;
		}

		return Vector3.zero;
	}

	/// <summary>
	/// Runs the drWoodstock reward after a purchase. The animation plays, and 3 s later
	/// ExtraMovesAdded or ExtraTimeAdded restores play, chosen by whether the level is timed. The
	/// darkened background, the InGame phase and the closed purchase panel all take effect at once.
	/// </summary>
	public void BoughtWoodstock()
	{
		drWoodstock.Play();
		hasUsedWoodstock = true;
		if(data.nTime <= 0)
			Invoke("ExtraMovesAdded", 3.0f);
		else
		{
			Invoke("ExtraTimeAdded", 3.0f);
			timerStart = Time.time + 3.0f + 1.5f; // Total delay is 4.5f;
		}

		inGameButtons.pause_darkenBackground.FadeIn();
		inGameButtons.gameState = InGameButtons.GamePhase.InGame;
		inGameButtons.EnableBuySpecial(false);
	}

	/// <summary>
	/// Leaves the level one step from losing. A moves level keeps one move, because SetMovesLeft(1)
	/// sets nMoves_ to nMoves - 1. A timed level keeps 3 seconds: with nTime 60, both t and nTime_
	/// become 57.
	/// </summary>
	public void AutoLose()
	{
		if(data.nTime <= 0)
		    SetMovesLeft(1);
		else
		{
			t = (data.nTime - 3) * 1.0f;
			data.nTime_ = data.nTime - 3;
		}
	}

	public Vector3 GetObjectivePosForIngredient(int index)
	{
		// index is 0, 1 or 2 for ingredients 1 to 3; the stored 1-based slot is turned into the
		// world position of that slot.
		index = ingredientPos[index];
		return GetObjectivePos(index);
	}

	public int GetObjectiveIndexForCandy(int index)
	{
		// Returns the 0-based slot for colour index 0 to 5 as last recorded by SetObjectiveIcons;
		// the entry starts at 0 for colours that were never placed.
		return candyPos[index];
	}

	/// <summary>
	/// Changes the music source only when it exists and its state differs from the request.
	/// </summary>
	public void EnableMusic(bool result)
	{
		if(music != null)
		if(music.enabled != result)
		{
			music.enabled = result;
		}
	}

	/// <summary>
	/// Powerups are blocked before timerStart, and once a win animation, win, loss, lose popup,
	/// time-up popup or sugar-drop text has begun. On level 11 they stay blocked until the tutorial
	/// reaches phase 9. The field sugarDropShown is declared next to CheckVictoryConditions.
	/// </summary>
	public bool CanUsePowerups()
	{
		bool result = true;

		if(hasPlayedWinAnimation)
			result = false;
		else if(Time.time < timerStart)
			result = false;
		else if(isWin)
			result = false;
		else if(isLose)
			result = false;
		else if(isLosePopup)
			result = false;
		else if(isTimeUp)
			result = false;
		else if(sugarDropShown)
			result = false;
		else if(levelIndex == 11 && mainState.tutorial.tutorialPhase < 9)
			result = false;

		return result;
	}

	/// <summary>
	/// true pauses the music; false resumes it with Play.
	/// </summary>
	public void PauseMusic(bool result)
	{
		if(music != null)
		{
			if(result == true)
				music.Pause();
			else
				music.Play();
		}
	}

	void Awake()
	{
		// firstMoveMade is static, so without this the value from the previous level would carry
		// into this scene.
		firstMoveMade = false;
	}

	/// <summary>
	/// Loading is deferred by 0.05 s and runs only when a level file name is set. The last child of
	/// each objective slot is the completion tick, which is drawn at half scale from here on.
	/// </summary>
	void Start()
	{
		inGameButtons.EnablePauseButton(false);
		LoadBackgroundTexture();
		if(levelFileName != string.Empty)
			Invoke("DelayedLoadLevel", 0.05f);
		ResetObjectiveIcons();
		Invoke("ChangeOrientation", 0.000f);
		instructionTextPos = levelInstructions.transform.localPosition;
		Vector3 invisibleIconScale = new Vector3(0.5f, 0.5f, 0.5f);
		// The last child is the tick that SetNewObjective shows once progress reaches the goal.
		UI.VertexScale(objective1.GetChild(objective1.childCount - 1), invisibleIconScale);
		UI.VertexScale(objective2.GetChild(objective2.childCount - 1), invisibleIconScale);
		UI.VertexScale(objective3.GetChild(objective3.childCount - 1), invisibleIconScale);
	}
	
	/// <summary>
	/// Picks Background00 to Background14 by bands of 15 levels; the band ending at 205 is 10 wide.
	/// levelIndex 47 falls in 46 to 60 and loads Background03. With no level file name, or a level
	/// above 220, Background01 is kept.
	/// </summary>
	void LoadBackgroundTexture()
	{
		int temp = levelIndex;
		string n = "01";
		if(levelFileName != string.Empty)
		{
			if(temp <= 15)
				n = "00";
			else if (temp <= 30)
				n = "01";
			else if(temp <= 45)
				n = "02";
			else if(temp <= 60)
				n = "03";
			else if(temp <= 75)
				n = "04";
			else if(temp <= 90)
				n = "05";
			else if(temp <= 105)
				n = "06";
			else if(temp <= 120)
				n = "07";
			else if(temp <= 135)
				n = "08";
			else if(temp <= 150)
				n = "09";
			else if(temp <= 165)
				n = "10";
			else if(temp <= 180)
				n = "11";
			else if(temp <= 195)
				n = "12";
			else if(temp <= 205)
				n = "13";
			else if(temp <= 220)
				n = "14";
		}

		background.material.mainTexture = Resources.Load("Background" + n) as Texture;

		if(Application.platform == RuntimePlatform.Android)
		{
			float scale = 1.1f;
			background.transform.localScale = new Vector3(scale, scale, scale);
		}
	}
	
	/// <summary>
	/// Loads the level, from the autosave when PlayerProfile.hasSavedGame names this levelIndex,
	/// and resets per-attempt state; RetryLevel also calls it to restart. Data must be loaded
	/// before NewLevelLoaded, SetObjectiveIcons and SetLevelInstructionText read it, and
	/// AddBoosters runs before the countdown because both schedule relative to timerStart.
	/// </summary>
	void DelayedLoadLevel()
	{
		inGameButtons.HighlightPause(false);
		// Holds off board hint suggestions for the first 3 s.
		mainState.SetNextSuggestion(Time.time + 3.0f);

		extraMoves = false;
		// hasSavedGame stores the level the autosave belongs to, so a save made on another level
		// is ignored.
		if(PlayerProfile.hasSavedGame > -1 && PlayerProfile.hasSavedGame == levelIndex)
		{
			// Load Save
			try
			{
				Load();
				loadedScore = data.nScore_;
				loadedFromAutosave = true;
			}
			catch
			{
				Debug.LogWarning("Failed to load the autosave!");
				// A failed autosave load falls back to the level file and starts fresh with no
				// carried score.
				Load(levelFileName);
				loadedScore = 0;
				loadedFromAutosave = false;
			}

			// The record is cleared after any load attempt, so an autosave is offered once.
			PlayerProfile.hasSavedGame = 0;
			PlayerPrefs.SetInt("hasSavedGame", 0);			
		}
		else
		{
			Load(levelFileName);
			loadedScore = 0;
			loadedFromAutosave = false;
		}

		star1.gameObject.SetActive(false);
		star2.gameObject.SetActive(false);
		star3.gameObject.SetActive(false);

		// NewLevelLoaded resets progress unless loadedFromAutosave is set, so that flag must be
		// assigned above first.
		NewLevelLoaded();

		// Set Objective Icons
		// -------------------
		bool editorRunning = false;
		// editorRunning ends up true when there is no level editor or it is disabled; only then
		// are the objective icons drawn from data.
		if(levelEditor == null)
			editorRunning = true;
		else if(levelEditor.enabled == false)
			editorRunning = true;
		if(editorRunning)
			SetObjectiveIcons();
		else
			ResetObjectiveIcons();

		isPaused = false;
		cantShuffle = false;
		mainState.FinishLoadingLevel();
		// After an autosave, firstMoveMade stays as NewLevelLoaded set it, so victory checks
		// resume right away.
		if(!loadedFromAutosave)
			firstMoveMade = false;
		SetLevelInstructionText();

		winPopupStar1.enabled = false;
		winPopupStar2.enabled = false;
		winPopupStar3.enabled = false;

		// Hides the score-target tick for the current language until SetScore reaches nScore1.
		targetIText.GetChild(GetLocalizationIndex()).GetChild(0).GetChild(0).gameObject.SetActive(false);
		
		// The clock starts from now plus the booster and countdown delays added below.
		timerStart = Time.time;
		// -1 marks that the moves used at the win have not been recorded yet;
		// CheckVictoryConditions fills this in once.
		data.nMovesEnd_ = -1;

		// Must run before the countdown block so the countdown is scheduled after the booster
		// texts.
		AddBoosters();
		// Countdown Sound
		// ---------------
		if(data.nTime > 0)
		{
			// With no boosters, timerStart is now + 2.5, so n3 appears at 2.5 s, n2 at 3.15 s and
			// n1 at 3.8 s, each fading about 0.49 s after it appears. The three countdown sounds
			// lead each digit by 0.1 s, and the clock then starts at 4.45 s.
			float spacer = 0.65f;
			if(PlayerProfile.soundVolume > 0)
			{
				FXSoundManager.Instance.PlaySound("pu_countdown", (timerStart - Time.time) + 0.1f, 1);
				FXSoundManager.Instance.PlaySound("pu_countdown", ((timerStart - Time.time) + 0.1f + (1.0f * spacer)), 1);
				FXSoundManager.Instance.PlaySound("pu_countdown", ((timerStart - Time.time) + 0.1f + (2.0f * spacer)), 1);
			}

			n3.Invoke("StartAnimation", (timerStart - Time.time));
			n3.gameObject.GetComponent<VertexColorFade>().Invoke("FadeIn", (timerStart - Time.time));
			n3.gameObject.GetComponent<VertexColorFade>().Invoke("FadeOut", (timerStart - Time.time + (0.75f * spacer)));
			
			n2.Invoke("StartAnimation", (timerStart - Time.time + (1.0f * spacer)));
			n2.gameObject.GetComponent<VertexColorFade>().Invoke("FadeIn", (timerStart - Time.time + (1.0f * spacer)));
			n2.gameObject.GetComponent<VertexColorFade>().Invoke("FadeOut", (timerStart - Time.time + (1.75f * spacer)));
			
			n1.Invoke("StartAnimation", (timerStart - Time.time + (2.0f * spacer)));
			n1.gameObject.GetComponent<VertexColorFade>().Invoke("FadeIn", (timerStart - Time.time + (2.0f * spacer)));
			n1.gameObject.GetComponent<VertexColorFade>().Invoke("FadeOut", (timerStart - Time.time + (2.75f * spacer)));
			// Moves the start past the three 0.65 s beats.
			timerStart += 3.0f * spacer;
		}

		isWin = false;
		isLose = false;
		hasLevelStarted = false;
		hasPlayedWinAnimation = false;
		isLevelWonAnim = false;
		sugarDropShown = false;
		hasUsedWoodstock = false;
		wasEggDropped = false;
		// The hourglass shows only on timed levels.
		hourglass.enabled = data.nTime > 0;
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// On pause, writes an autosave and records levelIndex in hasSavedGame so DelayedLoadLevel
	/// restores it on the next load of this level. On resume a positive record is cleared again, so
	/// it only stays when the app does not come back. A failed save, or a state where saving is not
	/// allowed, stores -1.
	/// </summary>
	void OnApplicationPause(bool result)
	{
		if(CanAutosave() && canAutosave)
		{
			if(result == true)
			{
				try
				{
					Save();
					PlayerProfile.hasSavedGame = levelIndex;
					PlayerPrefs.SetInt("hasSavedGame", levelIndex);
				}
				catch
				{
					PlayerProfile.hasSavedGame = -1;
					PlayerPrefs.SetInt("hasSavedGame", -1);
					Debug.LogWarning("Failed to create autosave!");
				}
			}
			else
			{
				if(PlayerProfile.hasSavedGame > 0)
				{
					PlayerProfile.hasSavedGame = -1;
					PlayerPrefs.SetInt("hasSavedGame", -1);
				}
			}
		}
		else
		{
			PlayerProfile.hasSavedGame = -1;
			PlayerPrefs.SetInt("hasSavedGame", -1);
		}
	}

	/// <summary>
	/// No autosave in tutorials, or in a moves level before the first move has been used.
	/// </summary>
	bool CanAutosave()
	{
		bool result = true;
		if(mainState.isTutorial)
			result = false;
		if(data.nTime <= 0 && data.nMoves_ < 1)
			result = false;

		return result;
	}

	/// <summary>
	/// Consumes each pre-level booster flag from PlayerProfile, showing its word-art text from 2.5
	/// s onward, 1.75 s apart, and triggering the board effect 1 s after its text. With two
	/// boosters the texts show at 2.5 s and 4.25 s, and timerStart moves 6 s later. booster1 pairs
	/// PremiumBooster2 with BoosterText1, booster2 PremiumBooster3 with BoosterText2, booster3
	/// PremiumBooster1 with BoosterText3.
	/// </summary>
	private void AddBoosters()
	{
		float Delay = 2.5f;

		stopBoosterText1 = false;
		stopBoosterText2 = false;
		stopBoosterText3 = false;
		
		if(PlayerProfile.booster1)
		{
			PlayerProfile.booster1 = false;
			mainState.PremiumBooster2(Delay + 1.0f);
			Invoke("BoosterText1", Delay);
			Delay += 1.75f;
		}
		
		if(PlayerProfile.booster2)
		{
			PlayerProfile.booster2 = false;
			mainState.PremiumBooster3(Delay + 1.0f);
			Invoke("BoosterText2", Delay);
			Delay += 1.75f;
		}
		
		if(PlayerProfile.booster3)
		{
			PlayerProfile.booster3 = false;
			mainState.PremiumBooster1(Delay + 1.0f);
			Invoke("BoosterText3", Delay);
			Delay += 1.75f;
		}

		timerStart += Delay;
	}
	
	void BoosterText1()
	{
		if(stopBoosterText2)
			return;

		// Shows the striped-candy booster word art at a scale chosen by language prefix; the sound
		// plays only when sound volume is above zero.
		wordArt.SetStrings(Localization.Get("wa_striped1"), Localization.Get("wa_striped2"));
		switch(Localization.prefix)
		{
		case "en":
			wordArt.SetScale(1.0f, 0.2f, 0);
			break;
		case "fr":
			wordArt.SetScale(0.75f, 0.2f, 0);
			break;
		case "de":
			wordArt.SetScale(0.75f, 0.2f, 0);		
			break;
		case "es":
			wordArt.SetScale(0.75f, 0.2f, 0);
			break;
		case "it":
			wordArt.SetScale(0.75f, 0.0f, -0);		
			break;
		default:
			wordArt.SetScale(1.0f, 0.0f, 0);
			break;
		}
		wordArt.Play();
		if(PlayerProfile.soundVolume > 0)
			FXSoundManager.Instance.PlaySound("pu_add_stripe", 0.9f, 1);
	}
	
	void BoosterText2()
	{
		if(stopBoosterText3)
			return;

		// Shows the popping-candy booster word art, scaled per language, with its sound.
		wordArt.SetStrings(Localization.Get("wa_popping1"), Localization.Get("wa_popping2"));	
		switch(Localization.prefix)
		{
		case "en":
			wordArt.SetScale(1.0f, 0.2f, 0);
			break;
		case "fr":
			wordArt.SetScale(0.75f, 0.2f, 0);
			break;
		case "it":
			wordArt.SetScale(0.75f, 0.0f, -0.075f);
			break;
		case "pt":
			wordArt.SetScale(0.75f, 0.2f, 0);
			break;
		case "es":
			wordArt.SetScale(0.75f, 0.2f, 0);
			break;
		case "de":
			wordArt.SetScale(0.75f, 0.2f, 0);
			break;
		default:
			wordArt.SetScale(1.0f, 0.0f, 0);
			break;
		}
		wordArt.Play();
		if(PlayerProfile.soundVolume > 0)
			FXSoundManager.Instance.PlaySound("pu_add_popping", 0.9f, 1);
	}
	
	void BoosterText3()
	{
		if(stopBoosterText1)
			return;

		// Shows the rainbow-swirl booster word art, scaled per language, with its sound.
		wordArt.SetStrings(Localization.Get("wa_rainbow_swirl1"), Localization.Get("wa_rainbow_swirl2"));	
		switch(Localization.prefix)
		{
		case "en":
			wordArt.SetScale(1.0f, 0.2f, 0);
			break;
		case "fr":
			wordArt.SetScale(0.75f, 0.2f, 0);
			break;
		case "de":
			wordArt.SetScale(0.75f, 0.2f, 0);
			break;
		case "es":
			wordArt.SetScale(0.75f, 0.2f, 0);
			break;
		case "it":
			wordArt.SetScale(0.75f, 0.0f, -0);
			break;
		default:
			wordArt.SetScale(1.0f, 0.0f, 0);
			break;
		}
		wordArt.Play();
		if(PlayerProfile.soundVolume > 0)
			FXSoundManager.Instance.PlaySound("pu_add_rainbow", 0.9f, 1);
	}

	// Called when playing the level in the Level Editor.
	public void EditorPlay()
	{
		// Resets the same move and shuffle flags as DelayedLoadLevel, without loading anything.
		extraMoves = false;
		firstMoveMade = false;
		isPaused = false;
		cantShuffle = false;
	}

	// Set Instructions
	// ----------------
	public void SetLevelInstructionText()
	{
		// temp becomes the music index for SetupMusic: 0 for timed levels, 2 for ingredient levels
		// and 1 otherwise, which load MusicNode1, MusicNode3 and MusicNode2.
		int temp = 1;
		string objInfo = string.Empty;
		float lineOffset = UI.GetScale() * 15f * 0;
		ShutDownInstructionIcons();
		// The first matching case sets the text, icon and analytics type, in this priority: timed,
		// basin challenge, colour challenge outside clear-all, score-only, clear-all, ingredients,
		// clues. GetLevelDescription checks the same cases in nearly the same order.
		if(data.nTime > 0)
		{
			if(data.nIngredient1 > 0 || data.nIngredient2 > 0 || data.nIngredient3 > 0)
				objInfo = Localization.Get("collect_ingredients_time1") + " " + data.nTime + Localization.Get("collect_ingredients_time2");
			else
				objInfo = Localization.Get("get_score_time") + " " + data.nScore1 + " " + Localization.Get("get_score_time2") + " " + data.nTime + " " + Localization.Get("get_score_time3");
			// Analytics errors are caught and logged, so they do not interrupt loading.
			try
			{
				GALDETROAnalytics.Instance.SetCurrentPuzzleType("time");
			}
			catch (System.Exception exc)
			{
				Debug.LogWarning("GALDETROAnalytics ERROR! " + exc);
			}
			instructionsIconTime.gameObject.SetActive(true);
			temp = 0;
		}
		else if((data.basin1[0] != -1 && data.basin1[2] > 0) || (data.basin2[0] != -1 && data.basin2[2] > 0) || (data.basin3[0] != -1 && data.basin3[2] > 0))
		{
			objInfo = Localization.Get("challenge");
			instructionsIconChallenge.gameObject.SetActive(true);
		}
		else if(isClearAllLevel == false && (data.nRed > 0 || data.nOrange > 0 || data.nYellow > 0 || data.nGreen > 0 || data.nBlue > 0 || data.nPurple > 0))
		{
			objInfo = Localization.Get("challenge");
			instructionsIconChallenge.gameObject.SetActive(true);
		}
		else if(isScoreOnly)
		{
			objInfo = Localization.Get("get_score") + " " + data.nScore1 + " " + Localization.Get("get_score2") + " " + data.nMoves + " " + Localization.Get("get_score3");
			try{GALDETROAnalytics.Instance.SetCurrentPuzzleType("score");}catch (System.Exception exc){Debug.LogWarning("GALDETROAnalytics ERROR! " + exc);}
			instructionsIconMoves.gameObject.SetActive(true);
		}
		else
		{
			if(isClearAllLevel)
			{
				objInfo = Localization.Get("clear_all_the_candy");
				try{GALDETROAnalytics.Instance.SetCurrentPuzzleType("clear");}catch (System.Exception exc){Debug.LogWarning("GALDETROAnalytics ERROR! " + exc);}
	            instructionsIconClearAll.gameObject.SetActive(true);
			}
			else
			{
				if(data.nIngredient1 > 0 || data.nIngredient2 > 0 || data.nIngredient3 > 0)
				{
					objInfo = Localization.Get("collect_the_ingredients");
					try{GALDETROAnalytics.Instance.SetCurrentPuzzleType("ingredients");}catch (System.Exception exc){Debug.LogWarning("GALDETROAnalytics ERROR! " + exc);}
					instructionsIconIngredients.gameObject.SetActive(true);
					temp = 2;
				}
				else if(data.nJelly > 0)
				{
					objInfo = Localization.Get("find_all_the_clues");
					try{GALDETROAnalytics.Instance.SetCurrentPuzzleType("clues");}catch (System.Exception exc){Debug.LogWarning("GALDETROAnalytics ERROR! " + exc);}
					instructionsIconClues.gameObject.SetActive(true);
				}
			}
		}
		levelInstructions.text = objInfo;
		// Font size follows the UI scale; child text meshes get the same text and size.
		float actualScale = UI.GetScale() * UI.GetUIScale();
		levelInstructions.characterSize = actualScale * (4.5f);
		for(int i = 0; i < levelInstructions.transform.childCount; i++)
		{
			TextMesh childTextMesh = levelInstructions.transform.GetChild(i).GetComponent<TextMesh>();
			if(childTextMesh)
			{
				childTextMesh.text = objInfo;
				childTextMesh.characterSize = actualScale * (4.5f);
			}
		}

		// Outside tutorials the banner is hidden, bounced in after 1 s and hidden again at 2.25 s.
		if(inGameButtons.gameState == InGameButtons.GamePhase.InGame && !mainState.isTutorial)
		{
			levelInstructions.transform.parent.gameObject.SetActive(false);
			levelInstructions.transform.parent.gameObject.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 1.0f);
			Invoke("HideInstructions", 2.0f + 0.25f);
		}
		SetupMusic(temp);
	}

	/// <summary>
	/// Only the first call on this instance has an effect. The index picks prefab MusicNode1 to
	/// MusicNode3, whose audio becomes music, disabled when music volume is zero. Unused assets are
	/// released 0.25 s later.
	/// </summary>
	public void SetupMusic(int musicIndex)
	{
		if(!isMusicSetup)
		{
			isMusicSetup = true;
			string musicNodeName = "MusicNode" + (musicIndex + 1);
			Object nodeObject = Resources.Load(musicNodeName);
			GameObject node = Instantiate(nodeObject, Vector3.zero, Quaternion.identity) as GameObject;
			music = node.audio;
			music.enabled = (PlayerProfile.musicVolume > 0);
			Invoke("TidyupMusic", 0.25f);
		}
	}
	
	public void TidyupMusic()
	{
		Resources.UnloadUnusedAssets();
	}
	
	void ShutDownInstructionIcons()
	{
		// Resets the banner scale and hides every instruction icon before one is chosen.
		levelInstructions.transform.parent.localScale = Vector3.one;
		instructionsIconMoves.gameObject.SetActive(false);
		instructionsIconIngredients.gameObject.SetActive(false);
		instructionsIconClues.gameObject.SetActive(false);
		instructionsIconClearAll.gameObject.SetActive(false);
		instructionsIconChallenge.gameObject.SetActive(false);
		instructionsIconTime.gameObject.SetActive(false);
	}
	
	void HideInstructions()
	{
		levelInstructions.transform.parent.gameObject.GetComponent<BouncePopAnimationLossy>().AnimateHide();
	}

	/// <summary>
	/// Places the shuffle popup over board cell (4, 4) while keeping its own depth, starts its
	/// twist at 0.25 s and hides it at 0.8 s.
	/// </summary>
	public void ShufflePrompt()
	{
		shufflePopup.StartAnimation();
		Match3.Int2 pos = new Match3.Int2(4, 4);
		Vector3 warningPos = mainState.IndexToWorld(pos);
		warningPos.z = shufflePopup.transform.position.z;
		shufflePopup.transform.position = warningPos;
		shufflePopup.transform.GetChild(0).GetComponent<ShufflePopupTwist>().Invoke("Play", 0.25f);
		shufflePopup.Invoke("AnimateHide", 0.8f);
	}
	
	/// <summary>
	/// index 1 to 4 selects the candy, column, row or free-swap text; other values keep the
	/// previous strings. The scale is then chosen by language prefix, and the word art plays.
	/// </summary>
	public void PowerUpPrompt(int index)
	{
		string instructionMsg = string.Empty;
		switch(index)
		{
			case 1:
				wordArt.SetStrings(Localization.Get("wa_select_candy1"), Localization.Get("wa_select_candy2"));
				break;
			case 2:
				wordArt.SetStrings(Localization.Get("wa_select_column1"), Localization.Get("wa_select_column2"));
				break;	
			case 3:
				wordArt.SetStrings(Localization.Get("wa_select_row1"), Localization.Get("wa_select_row2"));
				break;	
			case 4:
				wordArt.SetStrings(Localization.Get("wa_free_swap1"), Localization.Get("wa_free_swap2"));
				break;	
			default:
				break;
		}			
		
		switch(Localization.prefix)
		{
		case "en":
			switch(index)
			{
			default:
				wordArt.SetScale(1.0f, 0.2f, 0);
				break;
			}
			break;
		case "fr":
			switch(index)
			{
			default:
				wordArt.SetScale(0.9f, 0.075f, 0);
				break;
			}
			break;
		case "de":
			switch(index)
			{
				case 1:
					wordArt.SetScale(0.9f, 0.06f, 0);
					break;
				case 2:
					wordArt.SetScale(0.9f, 0.05f, 0);
					break;
				case 3:
					wordArt.SetScale(0.9f, 0.0f, 0);
					break;
			}
			break;
		case "es":
			switch(index)
			{
				default:
					wordArt.SetScale(0.75f, 0.2f, 0);
					break;
			}
			break;
		case "it":
			switch(index)
			{
				default:
					wordArt.SetScale(0.75f, 0.2f, 0);
					break;
			}
			break;
		case "pt":
			switch(index)
			{
			default:
				wordArt.SetScale(0.9f, 0.125f, 0);
				break;
			}
			break;
		default:
			wordArt.SetScale(1.0f, 0.0f, 0);
			break;
		}			
		wordArt.Play();
	}

	// Set moves count
	// ---------------
	public void SetMovesLeft(int n)
	{
		// Stores moves used as total minus n, so n is the number left: nMoves 20 and n 5 give
		// nMoves_ 15. Bots skip the display.
		data.nMoves_ = data.nMoves - n;
		if(!mainState.isBot)
			UpdateMovesText();
	}
	
	/// <summary>
	/// Both move labels show what remains: seconds left on timed levels, moves left otherwise.
	/// </summary>
	void UpdateMovesText()
	{
		if(data.nTime > 0)
		{
			movesText.text = "" + (data.nTime - data.nTime_);
			movesText.UpdateString();

			movesText2.text = "" + (data.nTime - data.nTime_);
			movesText2.UpdateString();
		}
		else
		{
			movesText.text = "" + (data.nMoves - data.nMoves_);
			movesText.UpdateString();

			movesText2.text = "" + (data.nMoves - data.nMoves_);
			movesText2.UpdateString();
		}
	}

	public void Pause(bool result)
	{
		// Update advances the clock only while this is false.
		isPaused = result;
	}
	
	// Update Objective Icons
	//----------------------
	public void SetObjectiveIcons()
	{
		// Skipped while a grouped clue refresh is pending; UpdateJelly clears the flag and calls
		// back in.
		if(suppressJellyUpdate)
		{
			return;
		}
		ResetObjectiveIcons();
		// numObj is the next free slot. Slots 0, 1 and 2 map to objective2, objective3 and
		// objective1; a fourth objective only produces the warning text.
		int numObj = 0;
		
		// Ingredients
		if(data.nIngredient2 > 0)
		{
			SetNewObjective(numObj, Objective.Ingredient2, data.nIngredient2_, data.nIngredient2);
			numObj++;
			ingredientPos[1] = numObj;
		}
		
		if(data.nIngredient1 > 0)
		{
			SetNewObjective(numObj, Objective.Ingredient1, data.nIngredient1_, data.nIngredient1);
			numObj++;
			ingredientPos[0] = numObj;
		}
		
		if(data.nIngredient3 > 0)
		{
			SetNewObjective(numObj, Objective.Ingredient3, data.nIngredient3_, data.nIngredient3);
			numObj++;
			ingredientPos[2] = numObj;
		}
		
		// Candy
		if(data.nRed > 0)
		{
			// Progress is capped at the target, so extra removals cannot display as 12/10.
			SetNewObjective(numObj, Objective.Red, Mathf.Min(data.nRed_, data.nRed), data.nRed);
			candyPos[0] = numObj;
			numObj++;
		}
		
		if(data.nOrange > 0)
		{
			SetNewObjective(numObj, Objective.Orange, Mathf.Min(data.nOrange_, data.nOrange), data.nOrange);
			candyPos[1] = numObj;
			numObj++;
		}
		
		if(data.nYellow > 0)
		{
			SetNewObjective(numObj, Objective.Yellow, Mathf.Min(data.nYellow_, data.nYellow), data.nYellow);
			candyPos[2] = numObj;
			numObj++;
		}
		
		if(data.nGreen > 0)
		{
			SetNewObjective(numObj, Objective.Green, Mathf.Min(data.nGreen_, data.nGreen), data.nGreen);
			candyPos[3] = numObj;
			numObj++;
		}
		
		if(data.nBlue > 0)
		{
			SetNewObjective(numObj, Objective.Blue, Mathf.Min(data.nBlue_, data.nBlue), data.nBlue);
			candyPos[4] = numObj;
			numObj++;
		}
		
		if(data.nPurple > 0)
		{
			SetNewObjective(numObj, Objective.Purple, Mathf.Min(data.nPurple_, data.nPurple), data.nPurple);
			candyPos[5] = numObj;
			numObj++;
		}
		
		// Basin 1
		if(data.basin1[2] > 0)
		{
			if(data.basin1[0] == 0 && data.basin1[1] == -1)
			{
				SetNewObjective(numObj, Objective.Striped, data.nBasin1_, data.basin1[2]);
				basin1Index = numObj;
				numObj++;
			}
			if(data.basin1[0] == 1 && data.basin1[1] == -1)
			{
				SetNewObjective(numObj, Objective.Wrapped, data.nBasin1_, data.basin1[2]);
				basin1Index = numObj;
				numObj++;
			}
			if(data.basin1[0] == 2 && data.basin1[1] == -1)
			{
				SetNewObjective(numObj, Objective.CBomb, data.nBasin1_, data.basin1[2]);
				basin1Index = numObj;
				numObj++;
			}
			if(data.basin1[0] == 0 && data.basin1[1] == 0)
			{
				SetNewObjective(numObj, Objective.Striped_Striped, data.nBasin1_, data.basin1[2]);
				basin1Index = numObj;
				numObj++;
			}
			if(data.basin1[0] == 1 && data.basin1[1] == 1)
			{
				SetNewObjective(numObj, Objective.Wrapped_Wrapped, data.nBasin1_, data.basin1[2]);
				basin1Index = numObj;
				numObj++;
			}
			if((data.basin1[0] == 2 && data.basin1[1] == 2) || (data.basin1[1] == 2 && data.basin1[0] == 2))
			{
				SetNewObjective(numObj, Objective.CBomb_CBomb, data.nBasin1_, data.basin1[2]);
				basin1Index = numObj;
				numObj++;
			}
			if((data.basin1[0] == 0 && data.basin1[1] == 1) || (data.basin1[1] == 0 && data.basin1[0] == 1))
			{
				SetNewObjective(numObj, Objective.Striped_Wrapped, data.nBasin1_, data.basin1[2]);
				basin1Index = numObj;
				numObj++;
			}
			if((data.basin1[0] == 0 && data.basin1[1] == 2) || (data.basin1[1] == 0 && data.basin1[0] == 2))
			{
				SetNewObjective(numObj, Objective.CBomb_Striped, data.nBasin1_, data.basin1[2]);
				basin1Index = numObj;
				numObj++;
			}
			if((data.basin1[0] == 1 && data.basin1[1] == 2) || (data.basin1[1] == 1 && data.basin1[0] == 2))
			{
				SetNewObjective(numObj, Objective.CBomb_Wrapped, data.nBasin1_, data.basin1[2]);
				basin1Index = numObj;
				numObj++;
			}
		}
		
		// Basin 2
		if(data.basin2[2] > 0)
		{
			if(data.basin2[0] == 0 && data.basin2[1] == -1)
			{
				SetNewObjective(numObj, Objective.Striped, data.nBasin2_, data.basin2[2]);
				basin2Index = numObj;
				numObj++;
			}
			if(data.basin2[0] == 1 && data.basin2[1] == -1)
			{
				SetNewObjective(numObj, Objective.Wrapped, data.nBasin2_, data.basin2[2]);
				basin2Index = numObj;
				numObj++;
			}
			if(data.basin2[0] == 2 && data.basin2[1] == -1)
			{
				SetNewObjective(numObj, Objective.CBomb, data.nBasin2_, data.basin2[2]);
				basin2Index = numObj;
				numObj++;
			}
			if(data.basin2[0] == 0 && data.basin2[1] == 0)
			{
				SetNewObjective(numObj, Objective.Striped_Striped, data.nBasin2_, data.basin2[2]);
				basin2Index = numObj;
				numObj++;
			}
			if(data.basin2[0] == 1 && data.basin2[1] == 1)
			{
				SetNewObjective(numObj, Objective.Wrapped_Wrapped, data.nBasin2_, data.basin2[2]);
				basin2Index = numObj;
				numObj++;
			}
			if((data.basin2[0] == 2 && data.basin2[1] == 2) || (data.basin2[1] == 2 && data.basin2[0] == 2))
			{
				SetNewObjective(numObj, Objective.CBomb_CBomb, data.nBasin2_, data.basin2[2]);
				basin2Index = numObj;
				numObj++;
			}
			if((data.basin2[0] == 0 && data.basin2[1] == 1) || (data.basin2[1] == 0 && data.basin2[0] == 1))
			{
				SetNewObjective(numObj, Objective.Striped_Wrapped, data.nBasin2_, data.basin2[2]);
				basin2Index = numObj;
				numObj++;
			}
			if((data.basin2[0] == 0 && data.basin2[1] == 2) || (data.basin2[1] == 0 && data.basin2[0] == 2))
			{
				SetNewObjective(numObj, Objective.CBomb_Striped, data.nBasin2_, data.basin2[2]);
				basin2Index = numObj;
				numObj++;
			}
			if((data.basin2[0] == 1 && data.basin2[1] == 2) || (data.basin2[1] == 1 && data.basin2[0] == 2))
			{
				SetNewObjective(numObj, Objective.CBomb_Wrapped, data.nBasin2_, data.basin2[2]);
				basin2Index = numObj;
				numObj++;
			}
		}
		
		// Basin 3
		if(data.basin3[2] > 0)
		{
			if(data.basin3[0] == 0 && data.basin3[1] == -1)
			{
				SetNewObjective(numObj, Objective.Striped, data.nBasin3_, data.basin3[2]);
				basin3Index = numObj;
				numObj++;
			}
			if(data.basin3[0] == 1 && data.basin3[1] == -1)
			{
				SetNewObjective(numObj, Objective.Wrapped, data.nBasin3_, data.basin3[2]);
				basin3Index = numObj;
				numObj++;
			}
			if(data.basin3[0] == 2 && data.basin3[1] == -1)
			{
				SetNewObjective(numObj, Objective.CBomb, data.nBasin3_, data.basin3[2]);
				basin3Index = numObj;
				numObj++;
			}
			if(data.basin3[0] == 0 && data.basin3[1] == 0)
			{
				SetNewObjective(numObj, Objective.Striped_Striped, data.nBasin3_, data.basin3[2]);
				basin3Index = numObj;
				numObj++;
			}
			if(data.basin3[0] == 1 && data.basin3[1] == 1)
			{
				SetNewObjective(numObj, Objective.Wrapped_Wrapped, data.nBasin3_, data.basin3[2]);
				basin3Index = numObj;
				numObj++;
			}
			if((data.basin3[0] == 2 && data.basin3[1] == 2) || (data.basin3[1] == 2 && data.basin3[0] == 2))
			{
				SetNewObjective(numObj, Objective.CBomb_CBomb, data.nBasin3_, data.basin3[2]);
				basin3Index = numObj;
				numObj++;
			}
			if((data.basin3[0] == 0 && data.basin3[1] == 1) || (data.basin3[1] == 0 && data.basin3[0] == 1))
			{
				SetNewObjective(numObj, Objective.Striped_Wrapped, data.nBasin3_, data.basin3[2]);
				basin3Index = numObj;
				numObj++;
			}
			if((data.basin3[0] == 0 && data.basin3[1] == 2) || (data.basin3[1] == 0 && data.basin3[0] == 2))
			{
				SetNewObjective(numObj, Objective.CBomb_Striped, data.nBasin3_, data.basin3[2]);
				basin3Index = numObj;
				numObj++;
			}
			if((data.basin3[0] == 1 && data.basin3[1] == 2) || (data.basin3[1] == 1 && data.basin3[0] == 2))
			{
				SetNewObjective(numObj, Objective.CBomb_Wrapped, data.nBasin3_, data.basin3[2]);
				basin3Index = numObj;
				numObj++;
			}
		}
		
		// Clues
		if(data.nJelly > 0 && numObj == 0)
		{
			int share = (int)Mathf.Floor((float)data.nJelly / 3.0f);
			int remainder = data.nJelly - (share * (3));
			int divSprocket1 = share;
			int divSprocket2 = share;
			int divSprocket3 = share;
			if(remainder > 0)
				divSprocket1 = share + 1;
			if(remainder > 1)
				divSprocket2 = share + 1;
			divSprocket3 = share;
			
			int share_ = (int)Mathf.Floor((float)data.nJelly_ / 3.0f);
			int remainder_ = data.nJelly_ - (share_ * (3));
			int divSprocket1_ = share_;
			int divSprocket2_ = share_;
			int divSprocket3_ = share_;
			if(remainder_ > 0)
				divSprocket1_ = share_ + 1;
			if(remainder_ > 1)
				divSprocket2_ = share_ + 1;
			divSprocket3_ = share_;
			
			// Slots are filled only as far as there are clues, so 2 clues use only the first two
			// slots.
			if(data.nJelly > 2)
			{
				SetNewObjective(2, Objective.Clue3, divSprocket3_, divSprocket3);
			}
			if(data.nJelly > 0)
			{
				SetNewObjective(0, Objective.Clue1, divSprocket1_, divSprocket1);
			}
			if(data.nJelly > 1)
			{
				SetNewObjective(1, Objective.Clue2, divSprocket2_, divSprocket2);
			}
			// numObj now counts clues, so the score-only branch below is not taken.
			numObj = data.nJelly;
		}

		// No objectives means a score-only level: the per-language target label and the score
		// target are shown instead.
		if(numObj == 0 && !mainState.isLevelEditor)
		{
			targetIText.GetChild(GetLocalizationIndex()).gameObject.SetActive(true);
			objectiveScoreOnly.text = "" + data.nScore1;
			objectiveScoreOnly.UpdateString();

			objectiveScoreOnly.gameObject.SetActive(true);

			isScoreOnly = true;
		}
		else
		{
			objectiveScoreOnly.gameObject.SetActive(false);
			isScoreOnly = false;
		}

		// w1 pulls the layout left by 35 when exactly two objectives show, plus 5 with 30 or more
		// clues; w2 makes room for two-digit goals in landscape. With two objectives, the portrait
		// marginX of objective1 is 55 - 35 - 7 + 5 = 18.
		int w0 = 7;
		int w1 = 0;
		if(numObj == 2)
		{
			w1 = 35;
		}

		int w2 = 7; // Miscellaneous margin
		if(goal1 > 9 || goal2 > 9 || goal3 > 9)
			w2 = 15;

		if(data.nJelly > 29)
		{
			w1 += 5;
		}

		// Runs once per instance because the tick margins are shifted from their current values.
		if(!tickRecalibrated)
		{
			objective1.GetChild(objective1.childCount - 1).GetComponent<UIElement>().landscapeMarginX -= w1;
			objective2.GetChild(objective2.childCount - 1).GetComponent<UIElement>().landscapeMarginX -= w1;
			objective3.GetChild(objective3.childCount - 1).GetComponent<UIElement>().landscapeMarginX -= w1;

			objective1.GetChild(objective1.childCount - 1).GetComponent<UIElement>().marginX -= w1;
			objective2.GetChild(objective2.childCount - 1).GetComponent<UIElement>().marginX -= w1;
			objective3.GetChild(objective3.childCount - 1).GetComponent<UIElement>().marginX -= w1;
			tickRecalibrated = true;
		}
		objective1.GetChild(objective1.childCount - 1).GetComponent<UIElement>().UpdateUI();
		objective2.GetChild(objective2.childCount - 1).GetComponent<UIElement>().UpdateUI();
		objective3.GetChild(objective3.childCount - 1).GetComponent<UIElement>().UpdateUI();


		objective1.gameObject.GetComponent<UIElement>().marginX = 55 - w1 - w0 + 5;
		objective1.gameObject.GetComponent<UIElement>().landscapeMarginX = 46 - w1;
		objective1.gameObject.GetComponent<UIElement>().UpdateUI();

		objectiveScore1.gameObject.GetComponent<UIElement>().marginX = 100 - w1 - 20 + 5;
		objectiveScore1.gameObject.GetComponent<UIElement>().landscapeMarginX = 44 - w1 - w2;
		objectiveScore1.gameObject.GetComponent<UIElement>().UpdateUI();
		
		objective2.gameObject.GetComponent<UIElement>().marginX = 165 - w1 - w0 + 5;
		objective2.gameObject.GetComponent<UIElement>().landscapeMarginX = 119 - w1;
		objective2.gameObject.GetComponent<UIElement>().UpdateUI();
		
		objectiveScore2.gameObject.GetComponent<UIElement>().marginX = 213 - w1 - 20 + 5;
		objectiveScore2.gameObject.GetComponent<UIElement>().landscapeMarginX = 115 - w1 - w2;
		objectiveScore2.gameObject.GetComponent<UIElement>().UpdateUI();

		objective3.gameObject.GetComponent<UIElement>().marginX = 265 - w1 - w0 + 5;
		objective3.gameObject.GetComponent<UIElement>().landscapeMarginX = 188 - w1;
		objective3.gameObject.GetComponent<UIElement>().UpdateUI();
		
		objectiveScore3.gameObject.GetComponent<UIElement>().marginX = 312 - w1 - 20 + 5;
		objectiveScore3.gameObject.GetComponent<UIElement>().landscapeMarginX = 183 - w1 - w2;
		objectiveScore3.gameObject.GetComponent<UIElement>().UpdateUI();

		// Timed levels stop refreshing the label once elapsed time passes the limit; bots never
		// update labels.
		if(data.nTime > 0)
		{
			if(data.nTime_ <= data.nTime)
			if(!mainState.isBot)
				UpdateMovesText();
		}
		else
		{
			if(!mainState.isBot)
				UpdateMovesText();
		}

		// Focus Basin2
		if(data.basin1[0] == 2 && data.basin1[1] == 2)
		{
			objective2.gameObject.GetComponent<UIElement>().marginX = 149;
			objective2.gameObject.GetComponent<UIElement>().UpdateUI();
			
			objectiveScore2.gameObject.GetComponent<UIElement>().marginX = 221;
			objectiveScore2.gameObject.GetComponent<UIElement>().UpdateUI();			
		}
		else
		{
			if(data.basin1[0] == 0 && data.basin1[1] == -1)
			{
				objective2.gameObject.GetComponent<UIElement>().marginX = 149;
				objective2.gameObject.GetComponent<UIElement>().landscapeMarginX = 115;
				objective2.gameObject.GetComponent<UIElement>().landscapeMarginY = -57;
				objective2.gameObject.GetComponent<UIElement>().UpdateUI();
				
				objectiveScore2.gameObject.GetComponent<UIElement>().marginX = 195;
				objectiveScore2.gameObject.GetComponent<UIElement>().landscapeMarginX = 103;
				objectiveScore2.gameObject.GetComponent<UIElement>().UpdateUI();			
			}
			else if(data.basin1[0] == 1 && data.basin1[1] == -1)
			{
				objective2.gameObject.GetComponent<UIElement>().marginX = 149;
				objective2.gameObject.GetComponent<UIElement>().landscapeMarginX = 115;
				objective2.gameObject.GetComponent<UIElement>().UpdateUI();
				
				objectiveScore2.gameObject.GetComponent<UIElement>().marginX = 195;
				objectiveScore2.gameObject.GetComponent<UIElement>().landscapeMarginX = 103;
				objectiveScore2.gameObject.GetComponent<UIElement>().UpdateUI();			
			}
			else if(data.basin1[0] == 2 && data.basin1[1] == -1)
			{
				objective2.gameObject.GetComponent<UIElement>().marginX = 149;
				objective2.gameObject.GetComponent<UIElement>().landscapeMarginX = 110;
				objective2.gameObject.GetComponent<UIElement>().UpdateUI();
				
				objectiveScore2.gameObject.GetComponent<UIElement>().marginX = 195;
				objectiveScore2.gameObject.GetComponent<UIElement>().landscapeMarginX = 103;
				objectiveScore2.gameObject.GetComponent<UIElement>().UpdateUI();			
			}
		}
	}

	/// <summary>
	/// Fills slot index (0 objective2, 1 objective3, 2 objective1) with the icon for type and a
	/// progress/goal text, records the goal for layout, and shows the tick once progress reaches
	/// goal. An index of 3 or more only writes the warning, with count index - 2 (index 3 reports 1
	/// not shown), and an unmapped type leaves the slot alone.
	/// </summary>
	void SetNewObjective(int index, Objective type, int progress, int goal)
	{
		if(index < 3)
		{
			Transform parent = null;
			int max = GetObjectiveIndex(type);
			if(max < 0)
				return;

			switch(index)
			{
				case 0: 
					if(!mainState.isBot)
					{
						objectiveScore2.text = "" + progress + "/" + goal; 
						objectiveScore2.UpdateString();
					}
					parent = objective2; 
					goal2 = goal;
					break;
				case 1: 
					if(!mainState.isBot)
					{
						objectiveScore3.text = "" + progress + "/" + goal; 
						objectiveScore3.UpdateString();
					}
					parent = objective3; 
					goal3 = goal;
					break;
				case 2: 
					if(!mainState.isBot)
					{
						objectiveScore1.text = "" + progress + "/" + goal; 
						objectiveScore1.UpdateString();
					}
					parent = objective1; 
					goal1 = goal;
					break;
			}

			if(!mainState.isBot)
			{
				// Activates only the child matching the icon index; the last child, the tick, is
				// then set from progress.
				for(int i = 0; i < parent.childCount; i++)
				{
					parent.GetChild(i).gameObject.SetActive(i == max);
					parent.GetChild(parent.childCount - 1).gameObject.SetActive(progress >= goal);
				}
			}
		}
		else
		{
			warningMessage.text = "Too Many Objectives! " + (index - 2) + " Not Shown!";
			warningMessageShadow.text = "Too Many Objectives! " + (index - 2) + " Not Shown!";
		}
	}
	
	/// <summary>
	/// Hides every child of the three slots, ticks included, and for non-bots clears their texts
	/// and the warning.
	/// </summary>
	void ResetObjectiveIcons()
	{
		for(int i = 0; i < objective1.childCount; i++)
		{
			objective1.GetChild(i).gameObject.SetActive(false);
		}
		for(int i = 0; i < objective2.childCount; i++)
		{
			objective2.GetChild(i).gameObject.SetActive(false);
		}
		for(int i = 0; i < objective3.childCount; i++)
		{
			objective3.GetChild(i).gameObject.SetActive(false);
		}
		
		if(!mainState.isBot)
		{
			objectiveScore1.text = string.Empty;
			objectiveScore2.text = string.Empty;
			objectiveScore3.text = string.Empty;
			objectiveScore1.UpdateString();
			objectiveScore2.UpdateString();
			objectiveScore3.UpdateString();

			warningMessage.text = string.Empty;
			warningMessageShadow.text = string.Empty;
		}
	}
	
	public void SetJellyCount(int n)
	{
		// Changes only the target; progress in nJelly_ is untouched.
		data.nJelly = n;
	}

	/// <summary>
	/// Restarts the clock at zero and, for human play, refreshes score, moves and orientation
	/// labels.
	/// </summary>
	public void StartLevel()
	{
		isPaused = false;
		t = 0.0f;
		if(!mainState.isBot)
		{
			scoreText.text = "" + data.nScore_;
			scoreText.UpdateString();

			scoreText2.text = "" + data.nScore_;
			scoreText2.UpdateString();

			UpdateMovesText();
			ChangeOrientation();
		}
	}

	public void StartEditMode()
	{
		// Drops every pending delayed call on this component, such as popups, rewards and
		// refreshes, before the popups are closed for editing.
		CancelInvoke();
		isWinLosePopup = false;
		isNoLivesPopup = false;
		isLosePopup = false;
		isTimeUp = false;
		HideWinLosePopup();
		timeUp.gameObject.SetActive(false);
		noLivesPopup.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Counts one clue and sends its model flying to a slot. One delayed refresh is scheduled 1.5 s
	/// after the candy's death delay; further clears while it is pending are only counted. The
	/// clear that completes the target schedules nothing here.
	/// </summary>
	public void JellyCleared(Match3.Int2 pos)
	{
		data.nJelly_++;
		if(data.nJelly > 0 && !mainState.isBot && !suppressJellyUpdate && data.nJelly_ < data.nJelly)
		{
			suppressJellyUpdate = true;
			Invoke("UpdateJelly", 1.5f + mainState.GetCandy(pos).deathDelay);
		}
		if(!mainState.isBot)
		{
			JellyAnimation(pos);
		}
	}

	public void JellyClearedSpecial(Match3.Int2 pos)
	{
		// Same as JellyCleared, with checkInMidMove raised around the count.
		checkInMidMove = true;

		data.nJelly_++;
		if(data.nJelly > 0 && !mainState.isBot && !suppressJellyUpdate && data.nJelly_ < data.nJelly)
		{
			suppressJellyUpdate = true;
			Invoke("UpdateJelly", 1.5f + mainState.GetCandy(pos).deathDelay);
		}

		checkInMidMove = false;


		if(!mainState.isBot)
		{
			JellyAnimation(pos);
		}
	}

	/// <summary>
	/// Spawns the next of three clue models at the cleared cell and sends it to its slot: model 0
	/// to objective2, 1 to objective3, 2 to objective1, each with a small offset. The slot text
	/// jolts as the model arrives, 1.5 s plus the death delay. The collection sound plays at most
	/// every 0.25 s; the model hides 0.5 s later in landscape and is destroyed after 2.35 s plus
	/// the delay.
	/// </summary>
	void JellyAnimation(Match3.Int2 pos)
	{
		int modelIndex = nextClueIndex;
		nextClueIndex++;
		if(nextClueIndex > 2)
			nextClueIndex = 0;
		
		Vector3 spawnPos = mainState.IndexToWorld(pos);
		spawnPos.z = 0.0028f;
		GameObject model = Instantiate(clueModels[modelIndex], spawnPos, Quaternion.Euler(90, 180, 0)) as GameObject;
		PolyTrailMoveTo pLink = model.GetComponent<PolyTrailMoveTo>();
		BouncePopAnimation pLink2 = model.GetComponent<BouncePopAnimation>();
		AutoDestruct pLink3 = model.GetComponent<AutoDestruct>();
		
		// The candy's death delay plus 0.3 s, never negative.
		float deathDelay = Mathf.Clamp(mainState.GetCandy(pos).deathDelay + 0.3f, 0, 10000);
		
		Vector3 tempOffset = Vector3.zero;
		
		if(Time.time > SFXnextCollection && PlayerProfile.soundVolume > 0)
		{
			SFXnextCollection = Time.time + SFXdurationCollection;
			if(PlayerProfile.soundVolume > 0)
				FXSoundManager.Instance.PlaySound("pu_collection", 1.4f + deathDelay, 1);
		}
		
		if(pLink)
		{
			switch(modelIndex)
			{
			case 0:	// Clue 1
				tempOffset = new Vector3(-15f * UI.GetScale() * UI.GetUIScale(), -10f * UI.GetScale() * UI.GetUIScale(), -0.5f);
				objectiveScore2.GetComponent<PopUIText>().DelayedJolt(1.5f + deathDelay);
				pLink.SetTarget(objective2.position + tempOffset, Time.time + 0.5f + deathDelay);
				break;
			case 1:	// Clue 2
				tempOffset = new Vector3(-30f * UI.GetScale() * UI.GetUIScale(), -10f * UI.GetScale() * UI.GetUIScale(), -0.5f);
				objectiveScore3.GetComponent<PopUIText>().DelayedJolt(1.5f + deathDelay);
				pLink.SetTarget(objective3.position + tempOffset, Time.time + 0.5f + deathDelay);
				break;
			case 2:	// Clue 3
				tempOffset = new Vector3(-5f * UI.GetScale() * UI.GetUIScale(), -10f * UI.GetScale() * UI.GetUIScale(), -0.5f);
				objectiveScore1.GetComponent<PopUIText>().DelayedJolt(1.5f + deathDelay);
				pLink.SetTarget(objective1.position + tempOffset, Time.time + 0.5f + deathDelay);
				break;
			}
		}
		
		if(pLink2)
		{
			pLink2.delay = deathDelay;
			if(Screen.width > Screen.height)
			{
				deathDelay += 0.5f;
			}
			pLink2.InvokeHide(1.0f + deathDelay);
		}
		
		if(pLink3)
		{
			pLink3.duration = 2.35f + deathDelay;
			pLink3.enabled = true;
		}
	}
	
	/// <summary>
	/// Ends the suppression window first, because SetObjectiveIcons returns early while the flag is
	/// set.
	/// </summary>
	void UpdateJelly()
	{
		suppressJellyUpdate = false;
		SetObjectiveIcons();
	}
	
	/// <summary>
	/// On moves levels, counts one move, capped at nMoves. On the last move of a human,
	/// non-tutorial game with a drWoodstock item not yet used this level, it arms triggerWoodstock,
	/// unless a score-only target is already met, so OnNextMoveBegin grants moves instead of
	/// checking for a loss. firstMoveMade is set on every level type.
	/// </summary>
	public void MoveCompleted()
	{
		if(data.nTime <= 0)
		{
			// Moves
			data.nMoves_++;
			if(data.nMoves_ > data.nMoves)
				data.nMoves_ = data.nMoves;
			if(!mainState.isBot)
				UpdateMovesText();

			// Catching exceptional situations
			if(!mainState.isBot && !mainState.slowBot && !mainState.isTutorial)
			{
				if(data.nMoves_ == data.nMoves && !hasUsedWoodstock && PlayerProfile.itemWoodstock > 0)
				{
					if(!isScoreOnly || data.nScore_ < data.nScore1)
					{
						hasUsedWoodstock = true;
						triggerWoodstock = true;
					}
				}
				PlayerProfile.MoveCompleted();
			}
		}
		firstMoveMade = true;
	}

	public void PowerupUsed()
	{
		firstMoveMade = true;
	}

	/// <summary>
	/// With a reward armed, plays the animation, shows the text at 3 s and adds moves at 4.5 s
	/// through DrWoodstockPhase3, jolting the move labels then and skipping the victory check for
	/// now. Otherwise it checks victory once a move or powerup has happened, or once the timed
	/// clock has started.
	/// </summary>
	public void OnNextMoveBegin()
	{
		if(triggerWoodstock)
		{
			if(!isScoreOnly || data.nScore_ < data.nScore1)
			{
				triggerWoodstock = false;
				drWoodstock.Play();
				Invoke("DrWoodstockPhase2", 3.0f);
				Invoke("DrWoodstockPhase3", 3.0f + 1.5f);
				movesText.GetComponent<PopUIText>().DelayedJolt(3.0f + 1.5f);
				movesText2.GetComponent<PopUIText>().DelayedJolt(3.0f + 1.5f);
				return;
			}
		}
		triggerWoodstock = false;
		
		if((data.nTime <= 0 && data.nMoves_ > 0) || firstMoveMade || (data.nTime > 0 && Time.time > timerStart))
		{
			CheckVictoryConditions();	
		}
	}

    /// <summary>
    /// Shows the five-moves word art, scaled per language.
    /// </summary>
    void DrWoodstockPhase2()
    {
        wordArt.SetStrings(Localization.Get("wa_5_moves"), " ");
        switch (Localization.prefix)
        {
            case "en":
                wordArt.SetScale(1.0f, 0.2f, 0);
                break;
            case "fr":
                wordArt.SetScale(1.0f, 0.25f, 0);
                break;
            case "es":
                wordArt.SetScale(1.0f, 0.25f, 0);
                break;
            case "it":
                wordArt.SetScale(1.0f, 0.2f, 0);
                break;
            case "de":
                wordArt.SetScale(1.0f, 0.2f, 0);
                break;
            case "pt":
                wordArt.SetScale(1.0f, 0.25f, 0);
                break;
            default:
                wordArt.SetScale(1.0f, 0.2f, 0);
                break;
        }
        wordArt.Play();
    }

	/// <summary>
	/// Grants 5 moves: if all were used, 5 remain; otherwise remaining + 5, so nMoves 20 with
	/// nMoves_ 18 calls SetMovesLeft(7) and nMoves_ becomes 13. It then reopens the board, runs a
	/// victory check against the new budget and clears the end-of-level flags.
	/// </summary>
	void DrWoodstockPhase3()
	{
		//  Update Moves Visual
		// --------------------
		UpdateMovesText();
		if(this.data.nMoves_ >= this.data.nMoves)
			SetMovesLeft(5);
		else
			SetMovesLeft(this.data.nMoves - this.data.nMoves_ + 5);
		
		//  Reset controller state
		// ------------------------
		mainState.LevelFinished(false);
		levelStopped = false;
		timerStart = Time.time + 1.5f;
		sugarDropShown = false;
		wasEggDropped = false;
		
		mainState.Invoke("FastBot", 1.0f);
		suppressJellyUpdate = false;
		CheckVictoryConditions();
		EnableGame();
	}

	/// <summary>
	/// Only on moves levels outside tutorials, after more than 2 moves and while more than 5
	/// remain: with nMoves 30, nMoves_ must be 3 to 24.
	/// </summary>
	public bool CanSpawnGifts()
	{
		bool result = true;

		result = data.nTime <= 0 && data.nMoves_ > 2 && data.nMoves_ < data.nMoves - 5;
		if(mainState.isTutorial)
			result = false;

		return result;
	}

	/// <summary>
	/// Spends 3 moves at once, without capping at nMoves, and counts as the first move.
	/// </summary>
	public void WoodstockSubtractMoves()
	{
		data.nMoves_ += 3;
		if(!mainState.isBot)
			UpdateMovesText();
		firstMoveMade = true;
	}

	/// <summary>
	/// index 0 to 5 is red, orange, yellow, green, blue, purple. Every removal is counted, but the
	/// slot text only jolts while the count has not passed a positive target, and each jolt
	/// schedules an icon refresh 0.25 s later. nCandies counts all removals for
	/// GetSpawnProbability.
	/// </summary>
	public void CandyRemoved(int index)
	{
		bool popObjective = false;

		switch(index)
		{
			case 0: 
				data.nRed_++;
				if(data.nRed > 0 && data.nRed_ <= data.nRed) 
				{
					PopTextAt(GetObjectiveIndexForCandy(0), 0.15f);
					popObjective = true;
				}
				break;
				
			case 1: 
				data.nOrange_++;
				if(data.nOrange > 0 && data.nOrange_ <= data.nOrange) 
				{
					PopTextAt(GetObjectiveIndexForCandy(1), 0.15f);
					popObjective = true;
				}
				break;
				
			case 2: 
				data.nYellow_++;
				if(data.nYellow > 0 && data.nYellow_ <= data.nYellow) 
				{
					PopTextAt(GetObjectiveIndexForCandy(2), 0.15f);
					popObjective = true;
				}
				break;
			
			case 3: 
				data.nGreen_++;
				if(data.nGreen > 0 && data.nGreen_ <= data.nGreen) 
				{
					PopTextAt(GetObjectiveIndexForCandy(3), 0.15f);
					popObjective = true;
				}
				break;
			case 4: 
				data.nBlue_++;
				if(data.nBlue > 0 && data.nBlue_ <= data.nBlue)
				{
					PopTextAt(GetObjectiveIndexForCandy(4), 0.15f);
					popObjective = true;
				}
				break;
			
			case 5: 
				data.nPurple_++; 
				if(data.nPurple > 0 && data.nPurple_ <= data.nPurple) 
				{
					PopTextAt(GetObjectiveIndexForCandy(5), 0.15f);
					popObjective = true;
				}
				break;
		}

		if(popObjective == true)
			Invoke("SetObjectiveIcons", 0.25f);
		
		nCandies++;
	}

	public void SetData(ref LevelData newData)
	{
		this.data = newData;
	}

	/// <summary>
	/// i1 and i2 are the special types involved, with i2 -1 for a single candy. A basin with a pair
	/// target matches the pair in either order; a single-type basin matches if either type equals
	/// it, and counts 2 when both do, so basin {0, -1, 6} with i1 = i2 = 0 adds 2. Progress is
	/// capped at the target, the slot jolts and icons refresh 0.25 s later.
	/// </summary>
	public void SpecialCandyRemoved(int i1, int i2)
	{
		// Raised for combinations and colour bombs during the tally and lowered again before
		// returning.
		checkInMidMove = false;
		if(i2 > -1 || i1 == 2)
			checkInMidMove = true;
		if(data.basin1[2] > 0)
			if((i1 == data.basin1[0] && i2 == data.basin1[1])
			   || (i1 == data.basin1[1] && i2 == data.basin1[0])
			   || ((i1 == data.basin1[0] || i2 == data.basin1[0]) && data.basin1[1] == -1))
		{
			data.nBasin1_++;
			if(data.basin1[1] == -1 && i1 == i2)
				data.nBasin1_ += 1;
			if(data.nBasin1_ > data.basin1[2])
				data.nBasin1_ = data.basin1[2];
			PopTextAt(basin1Index, 0.25f);
			Invoke("SetObjectiveIcons", 0.25f);
		}
		
		if(data.basin2[2] > 0)
			if((i1 == data.basin2[0] && i2 == data.basin2[1])
			   || (i1 == data.basin2[1] && i2 == data.basin2[0])
			   || ((i1 == data.basin2[0] || i2 == data.basin2[0]) && data.basin2[1] == -1))
		{
			data.nBasin2_++;
			if(data.basin2[1] == -1 && i1 == i2)
				data.nBasin2_ += 1;
			if(data.nBasin2_ > data.basin2[2])
				data.nBasin2_ = data.basin2[2];
			PopTextAt(basin2Index, 0.25f);
			Invoke("SetObjectiveIcons", 0.25f);
		}
		
		if(data.basin3[2] > 0)
			if((i1 == data.basin3[0] && i2 == data.basin3[1])
			   || (i1 == data.basin3[1] && i2 == data.basin3[0])
			   || ((i1 == data.basin3[0] || i2 == data.basin3[0]) && data.basin3[1] == -1))
		{
			data.nBasin3_++;
			if(data.basin3[1] == -1 && i1 == i2)
				data.nBasin3_ += 1;
			if(data.nBasin3_ > data.basin3[2])
				data.nBasin3_ = data.basin3[2];
			PopTextAt(basin3Index, 0.25f);
			Invoke("SetObjectiveIcons", 0.25f);
		}
		checkInMidMove = false;
	}

	/// <summary>
	/// Maps 0-based slots to their score texts (0 objectiveScore2, 1 objectiveScore3, 2
	/// objectiveScore1) and jolts each at most once per 0.25 s; other indices do nothing.
	/// </summary>
	void PopTextAt(int index, float delay)
	{
		switch(index)
		{
		case 2: // 1
			if(Time.time > nextPop2)
			{
				nextPop2 = Time.time + 0.25f;
				objectiveScore1.GetComponent<PopUIText>().DelayedJolt(delay);
			}
			break;
		case 0: // 2
			if(Time.time > nextPop0)
			{
				nextPop0 = Time.time + 0.25f;
				objectiveScore2.GetComponent<PopUIText>().DelayedJolt(delay);
			}
			break;
		case 1: // 3
			if(Time.time > nextPop1)
			{
				nextPop1 = Time.time + 0.25f;
				objectiveScore3.GetComponent<PopUIText>().DelayedJolt(delay);
			}
			break;
		}
	}

	/// <summary>
	/// index 0 to 2 adds to ingredients 1 to 3. Its 1-based slot picks the text to jolt after 1.325
	/// s, the same delay as the icon refresh.
	/// </summary>
	public void IngredientCollected(int index)
	{
		int ingPos = ingredientPos[index];

		switch(index)
		{
		case 0: data.nIngredient1_++; break;
		case 1: data.nIngredient2_++; break;
		case 2: data.nIngredient3_++; break;
		}

		switch(ingPos)
		{
		case 1: objectiveScore2.GetComponent<PopUIText>().DelayedJolt(1.325f); break;
		case 2: objectiveScore3.GetComponent<PopUIText>().DelayedJolt(1.325f); break;
		case 3: objectiveScore1.GetComponent<PopUIText>().DelayedJolt(1.325f); break;
		}
		Invoke("SetObjectiveIcons", 1.325f);
	}

	void RebuildObjective1()
	{}
	
	// Calculate the probability of a powerup spawning.
	public float GetSpawnProbability(int nIngredients)
	{
		// -1 means no spawn, and nothing spawns once nItems are on the board. Without ingredient
		// targets the chance is spawnRate[0] * nSpawn. Otherwise removals must exceed spawnMin for
		// the current count: below spawnMax the chance is spawnRate * nSpawn, from spawnMax on it
		// is 1. With spawnMin[1] 20, spawnMax[1] 60, one on board and 30 removed, the result is
		// spawnRate[1] * nSpawn.
		float result = -1.0f;
		if(nIngredients < 0)
			nIngredients = 0;

		if(nIngredients < data.nItems)
		{
			if(SpawnCostumes())
				result = data.spawnRate[0] * data.nSpawn;
			else if(nIngredients < data.spawnMin.Length && nCandies > data.spawnMin[nIngredients])
			{
				if(nCandies < data.spawnMax[nIngredients])
					result = data.spawnRate[nIngredients] * data.nSpawn;
				else
					result = 1.0f;
			}
		}
		return result;
	}

	/// <summary>
	/// newScore is the score counted since this load, and loadedScore from an autosave is added to
	/// it. The bar maps 0 to nScore3 onto 0.038 to 0.964: 1500 of 3000 gives 0.5 * 0.926 + 0.038 =
	/// 0.501. Each star pops and sounds once when its threshold is first crossed, and score-only
	/// levels show the target tick from nScore1 on.
	/// </summary>
	public void SetScore(int newScore)
	{
		data.nScore_ = newScore + loadedScore;
		float temp = (data.nScore_ * 1.0f / (data.nScore3 * 1.0f)) * (1.0f - (0.074f)) + (0.038f);
		if(!mainState.isBot)
		{
			scoreBar.fac = temp;
			scoreBar.UpdateBar();
			scoreText.SetString("" + data.nScore_);
			scoreText2.SetString("" + data.nScore_);
		}

		if(!star1activated && data.nScore_ >= data.nScore1)
		{
			star1activated = true;
			star1.gameObject.GetComponent<BouncePopAnimation>().StartAnimation();
			if(PlayerProfile.soundVolume > 0)
				FXSoundManager.Instance.PlaySound("ui_star_1", 0, 1);
		}
		
		if(!star2activated && data.nScore_ >= data.nScore2)
		{
			star2activated = true;
			star2.gameObject.GetComponent<BouncePopAnimation>().StartAnimation();
			if(PlayerProfile.soundVolume > 0)
				FXSoundManager.Instance.PlaySound("ui_star_2", 0.1f, 1);
		}
		
		if(!star3activated && data.nScore_ >= data.nScore3)
		{
			star3activated = true;
			star3.gameObject.GetComponent<BouncePopAnimation>().StartAnimation();
			if(PlayerProfile.soundVolume > 0)
				FXSoundManager.Instance.PlaySound("ui_star_3", 0.2f, 1);
		}

		if(isScoreOnly && data.nScore_ >= data.nScore1 && !targetIText.GetChild(GetLocalizationIndex()).GetChild(0).GetChild(0).gameObject.activeInHierarchy)
		{
			targetIText.GetChild(GetLocalizationIndex()).GetChild(0).GetChild(0).gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Unless the data came from an autosave, zeroes every progress counter and star flag; an
	/// autosave keeps its counters and resumes the clock half a second before the saved time. It
	/// then derives nScore2, positions bars and stars, decides clear-all, sets up powerups and
	/// redraws the objectives.
	/// </summary>
	public void NewLevelLoaded()
	{
		// Reset score bar
		if(!loadedFromAutosave)
		{
			this.data.nScore_ = 0;
			this.data.nJelly_ = 0;
			this.data.nIngredient1_ = 0;
			this.data.nIngredient2_ = 0;
			this.data.nIngredient3_ = 0;
			this.data.nEggs_ = 0;
			
			this.data.nRed_ = 0;
			this.data.nOrange_ = 0;
			this.data.nYellow_ = 0;
			this.data.nGreen_ = 0;
			this.data.nBlue_ = 0;
			this.data.nPurple_ = 0;
			
			this.data.nBasin1_ = 0;
			this.data.nBasin2_ = 0;
			this.data.nBasin3_ = 0;
			
			this.data.nMoves_ = 0;
			
			this.data.nCostume1_[0] = 0;
			this.data.nCostume1_[1] = 0;
			this.data.nCostume1_[2] = 0;
			
			this.data.nCostume2_[0] = 0;
			this.data.nCostume2_[1] = 0;
			this.data.nCostume2_[2] = 0;
			
			this.data.nCostume3_[0] = 0;
			this.data.nCostume3_[1] = 0;
			this.data.nCostume3_[2] = 0;
			
			this.data.nTime_ = 0;
			t = 0.0f;
			
			star1activated = false;
			star2activated = false;
			star3activated = false;
		}
		else
		{
			t = data.nTime_ * 1.0f - 0.5f; //  0.5f spacer to allow the break to be noticed.
			firstMoveMade = true;
		}
		// Reset count
		nCandies = 0;

		// Reset states
		levelStopped = false;
		
		scoreBar.fac = 0.0f;
		nextClueIndex = 0;
		
		// Set markers
		// -----------
		data.nScore2 = Mathf.RoundToInt( ( data.nScore3 + data.nScore1)/2.0f);
		bar1.marginX = Mathf.RoundToInt(305 * (data.nScore1*1.0f/data.nScore3) - 445);
		bar1.landscapeMarginY = Mathf.RoundToInt(294 * (data.nScore1*1.0f/data.nScore3) + (26+1));
		bar1.UpdateUI();

		bar2.marginX = Mathf.RoundToInt(305 * (data.nScore2*1.0f/data.nScore3) - 445);
		bar2.landscapeMarginY = Mathf.RoundToInt(294 * (data.nScore2*1.0f/data.nScore3) + (26+1));
		bar2.UpdateUI();

		star1.marginX = Mathf.RoundToInt(305 * (data.nScore1*1.0f/data.nScore3) - 445);
		star1.landscapeMarginY = Mathf.RoundToInt(294 * (data.nScore1*1.0f/data.nScore3) + (26+1));
		star1.UpdateUI();

		starBkg1.marginX = Mathf.RoundToInt(305 * (data.nScore1*1.0f/data.nScore3) - 445);
		starBkg1.landscapeMarginY = Mathf.RoundToInt(294 * (data.nScore1*1.0f/data.nScore3) + (26+1));
		starBkg1.UpdateUI();

		star2.marginX = Mathf.RoundToInt(305 * (data.nScore2*1.0f/data.nScore3) - 445);
		star2.landscapeMarginY = Mathf.RoundToInt(294 * (data.nScore2*1.0f/data.nScore3) + (26+1));
		star2.UpdateUI();

		starBkg2.marginX = Mathf.RoundToInt(305 * (data.nScore2*1.0f/data.nScore3) - 445);
		starBkg2.landscapeMarginY = Mathf.RoundToInt(294 * (data.nScore2*1.0f/data.nScore3) + (26+1));
		starBkg2.UpdateUI();

		// Set Clear-all level if applicable
		// ---------------------------------
		if(!IsIntTen(data.nRed) || !IsIntTen(data.nOrange) || !IsIntTen(data.nYellow) || !IsIntTen(data.nGreen) || !IsIntTen(data.nBlue) || !IsIntTen(data.nPurple))
		{
			mainState.SetIsClearAll(true);
			isClearAllLevel = true;
		}
		else
		{
			mainState.SetIsClearAll(false);
			isClearAllLevel = false;
		}

		// Draws the restored score and stars, since the new board score starts at zero.
		if(loadedFromAutosave)
			SetScore(0);

		// Set Boosters if applicable
		// --------------------------
		inGameButtons.SetupPowerups(data.booster1, data.booster2, data.booster3);
		
		// Set Objectives
		ResetObjectiveIcons();
		SetObjectiveIcons();
	}
	
	/// <summary>
	/// True when a is a multiple of ten: 20 gives round(2) * 10 - 20 = 0, while 25 rounds to 20 or
	/// 30 and either way differs from 25.
	/// </summary>
	public static bool IsIntTen(int a)
	{
		return Mathf.Round((a * 1.0f) / 10.0f) * 10.0f - (a*1.0f) == 0.0f;
	}

	/// <summary>
	/// Set once the end-of-level word art has shown, so it plays once per attempt; reset when play
	/// resumes.
	/// </summary>
	private bool sugarDropShown = false;
	/// <summary>
	/// Returns whether every goal is met, and acts on it. The first unmet colour, ingredient, clue
	/// or basin target fails the check. Score-only levels also wait until the move or time budget
	/// runs out, a dropped egg always fails, and clear-all levels additionally need the board to
	/// have shuffled. A failed check loses only on a moves level with all moves used and no reward
	/// armed or playing.
	/// </summary>
	public bool CheckVictoryConditions(bool calledFromWinAnimation = false)
	{
		bool result = true;
		bool winAnimationStarted = false;
		
		if(data.nRed_ < data.nRed)
		{
			result = false;
		}
		else if(data.nOrange_ < data.nOrange)
		{
			result = false;
		}
		else if(data.nYellow_ < data.nYellow)
		{
			result = false;
		}
		else if(data.nGreen_ < data.nGreen)
		{
			result = false;
		}
		else if(data.nBlue_ < data.nBlue)
		{
			result = false;
		}
		else if(data.nPurple_ < data.nPurple)
		{
			result = false;
		}
		else if(data.nIngredient1_ < data.nIngredient1)
		{
			result = false;
		}
		else if(data.nIngredient2_ < data.nIngredient2)
		{
			result = false;
		}
		else if(data.nIngredient3_ < data.nIngredient3)
		{
			result = false;
		}
		else if(data.nJelly_ < data.nJelly)
		{
			result = false;
		}
		else if(data.nBasin1_ < data.basin1[2] && data.basin1[0] > -1)
		{
			result = false;
		}
		else if(data.nBasin2_ < data.basin2[2] && data.basin2[0] > -1)
		{
			result = false;
		}
		else if(data.nBasin3_ < data.basin3[2] && data.basin3[0] > -1)
		{
			result = false;
		}
		else
		{
			// Score-only levels finish only after the last move or second: nMoves 25 with nMoves_
			// 24 still fails here.
			if(isScoreOnly && (data.nTime <= 0 && data.nMoves_ < data.nMoves || data.nTime > 0 && data.nTime_ < data.nTime))
				result = false;
			else if(extraMoves && (data.nScore_ < data.nScore1 || (data.nTime <= 0 && data.nMoves_ < data.nMoves)))
				result = false;
			else if(wasEggDropped)
				result = false;
		}

		if(isClearAllLevel && !mainState.hasShuffled)
			result = false;
		
		// A met non-clear-all level starts the board's win animation; calls from that animation,
		// and clear-all levels, take the second block instead.
		if(result == true && isClearAllLevel == false && extraMoves == false)
		{
			if(isScoreOnly == false || data.nScore_ >= data.nScore1)
			{
				if(calledFromWinAnimation == false)
				{
					if(mainState.isBot == false && mainState.slowBot == false)
					{
						// Records the moves used at the first win detection only.
						if(data.nMovesEnd_ == -1)
						{
							data.nMovesEnd_ = data.nMoves_;
						}
						
						isLevelWonAnim = true;
						mainState.SetNextSuggestion(Time.time + 100.0f);
						
						if(sugarDropShown == false)
						{
							sugarDropShown = true;
							// Once the level is won, autosave stops so a finished level cannot be
							// restored.
							canAutosave = false;
							PlayerProfile.hasSavedGame = -1;
							PlayerPrefs.SetInt("hasSavedGame", -1);

							if(isClearAllLevel == true)
								wordArt.SetStrings(Localization.Get("wa_level_clear1"), Localization.Get("wa_level_clear2"));
							else
								wordArt.SetStrings(Localization.Get("wa_sugar_drop1"), Localization.Get("wa_sugar_drop2"));	
							
							if(PlayerProfile.soundVolume > 0)
								FXSoundManager.Instance.PlaySound("pu_sugar_drop", 0.25f, 1);

							wordArt.SetScale(1.0f, 0.2f, 0);
							wordArt.Play();
						}

						hasPlayedWinAnimation = true;
						mainState.LevelWonAnimation();
					}
					else
					{
						// Bot estimate values each unused move at 56 points: 800 points with 5
						// moves left counts as 1080.
						if(data.nScore_ + ((data.nMoves - data.nMoves_) * 56) >= this.data.nScore1)
							Win();
					}
					winAnimationStarted = true;
				}
			}
		}
		
		if(result == true && !winAnimationStarted)
		{
			if(data.nScore_ >= data.nScore1 || isScoreOnly == false)
			{
				if(isScoreOnly == false && data.nScore_ < data.nScore1)
				{
					// Non-score-only levels are raised to at least the first target, so the first
					// star is reached.
					SetScore(data.nScore1);
				}

				if(sugarDropShown == false)
				{
					sugarDropShown = true;
					mainState.SetNextSuggestion(Time.time + 100.0f);
					if(isClearAllLevel == true)
						wordArt.SetStrings(Localization.Get("wa_level_clear1"), Localization.Get("wa_level_clear2"));
					else
						wordArt.SetStrings(Localization.Get("wa_sugar_drop1"), Localization.Get("wa_sugar_drop2"));	
					
					if(PlayerProfile.soundVolume > 0)
						FXSoundManager.Instance.PlaySound("pu_sugar_drop", 0.25f, 1);
					
					wordArt.SetScale(1.0f, 0.2f, 0);
					wordArt.Play();
				}
				
				// The Win popup follows 1.35 s later, leaving time for the word art.
				Invoke("Win", 1.2f + 0.15f);
			}
			else
			{
				result = false;
			}
		}
		
		if(result == false || ((isScoreOnly == true && data.nScore_ < data.nScore1) && calledFromWinAnimation == true))
		{
			// Timed losses are handled in Update; here only moves levels lose.
			if(this.data.nMoves_ >= this.data.nMoves && this.data.nMoves > 0 && this.data.nTime <= 0 && !isWoodstockAnimationPlaying && !triggerWoodstock)
			{
				Lose();
			}
		}

		// Objectives redraw after every check.
		SetObjectiveIcons();
		return result;
	}
	
	/// <summary>
	/// Closes the win/lose popup and its dark background and marks it gone, so Update stops polling
	/// its buttons.
	/// </summary>
	void HideWinLosePopup()
	{
		inGameButtons.HighlightPause(true);
		isWinLosePopup = false;
		winLosePopup[0].gameObject.GetComponent<BouncePopAnimationLossy>().AnimateHide();
		inGameButtons.pause_darkenBackground.FadeOut();
	}

	/// <summary>
	/// Gives back 15 seconds after the timed drWoodstock animation. Time past the limit is first
	/// clamped to it, so nTime 60 with t 60.6 becomes 45 used and 15 left. Play then resumes with a
	/// new cascade, and the animation flag is cleared last.
	/// </summary>
	void DrWoodstockTimePhase2()
	{
		if(t > (data.nTime * 1.0f) || data.nTime_ > data.nTime)
		{
			data.nTime_ =  data.nTime;
			t = data.nTime * 1.0f;
		}
		data.nTime_ -= 15;
		t -= 15.0f;

		//  Reset controller state
		// ------------------------
		mainState.LevelFinished(false);
		levelStopped = false;
		timerStart = Time.time + 1.5f;
		sugarDropShown = false;
		wasEggDropped = false;
		
		suppressJellyUpdate = false;
		EnableGame();
		
		mainState.StartCascade();
		mainState.Invoke("FastBot", 1.0f);
		isWoodstockAnimationPlaying = false;
	}
	
	void Update()
	{
		// Editor-only keys: C leaves one move, T adds 5 s to the clock, L loads the autosave.
		if(Input.GetKeyDown(KeyCode.C) && Application.isEditor)
			SetMovesLeft(1);
		if(Input.GetKeyDown(KeyCode.T) && Application.isEditor)
			t += 5;
		if(Input.GetKeyDown(KeyCode.L) && Application.isEditor)
			Load();

		// Lives below the cap are compared with nextLife once a second.
		if(PlayerProfile.nLives < PlayerProfile.MAX_LIVES)
		if(Time.time > nextDateTimeCheck)
		{
			nextDateTimeCheck = Time.time + 1.0f;
			if(System.DateTime.Now >= PlayerProfile.nextLife)
			{
				PlayerProfile.LifeGained();
			}
		}

		// The clock and the timed outcome run only during active play, not while paused, stopped
		// or in the win animation.
		if(!isPaused && mainState.IsInGame() && !levelStopped && !isLevelWonAnim)
		{
			if(Time.time > timerStart)
			{
				// The first tick after timerStart enables pause outside tutorials and starts the
				// board cascade, once per attempt.
				if(!hasLevelStarted)
				{
					hasLevelStarted = true;
					if(!mainState.isTutorial)
						inGameButtons.EnablePauseButton(true);
					mainState.StartCascade();
				}

				t += Time.deltaTime;
			}
			// nTime_ is whole seconds, rounded from t.
			data.nTime_ = Mathf.RoundToInt(t);

			// Timed Win/Lose update
			if(data.nTime > 0)
			{
				if(data.nTime_ <= data.nTime)
				if(!mainState.isBot)
					UpdateMovesText();

				// Woodstock Check
				// ---------------
				if(data.nTime_ >= data.nTime && mainState.IsInputEnabled() && !hasPlayedWinAnimation && !hasUsedWoodstock && PlayerProfile.itemWoodstock > 0)
				{
					if(!isScoreOnly || data.nScore_ < data.nScore1)
					{
						isWoodstockAnimationPlaying = true;
						hasUsedWoodstock = true;
						drWoodstock.Play();
						wordArt.SetStrings(Localization.Get("wa_15_seconds"), " ");
						switch(Localization.prefix)
						{
						case "en":
							wordArt.SetScale(1.0f, 0.225f, 0);
							break;
						case "fr":
							wordArt.SetScale(0.9f, 0.225f, 0);
							break;
						case "es":
							wordArt.SetScale(0.8f, 0.235f, 0);
							break;
						case "it":
							wordArt.SetScale(1.0f, 0.225f, 0);
							break;
						case "de":
							wordArt.SetScale(0.9f, 0.225f, 0);
							break;
						case "pt":
							wordArt.SetScale(0.8f, 0.235f, 0);
							break;
						default:
							wordArt.SetScale(0.8f, 0.235f, 0);
							break;
						}
						wordArt.Invoke("Play", 3.0f);
						timerStart = Time.time + 4.75f;
						movesText.GetComponent<PopUIText>().DelayedJolt(4.0f);
						movesText2.GetComponent<PopUIText>().DelayedJolt(4.0f);
						Invoke("DrWoodstockTimePhase2", 4.0f);
					}
				}

				// check remaining
				// -----------------
				if(data.nTime_ > data.nTime && !isWoodstockAnimationPlaying)
				{
					if(mainState.IsInputEnabled() && !hasPlayedWinAnimation && !CheckVictoryConditions())
					{
						Lose();
					}
					data.nTime_ = data.nTime;
				}
			}
		}

		// On press, SelectButton records which popup button is held; on release it acts only if
		// the pointer is still over that kind of button within margin, after the nextClick delay.
		// Escape exits to the map through the memory-cleaning scene.
		if(isWinLosePopup && inGameButtons.gameState != InGameButtons.GamePhase.Popup)
		{
			if(Input.GetKeyDown(KeyCode.Escape))
			{
				PlayerProfile.ExitingLevel();
			    MemoryCleaner.targetScene = "Map";
                Application.LoadLevel("MemoryCleaningScene");
			}

			if(Input.GetMouseButtonDown(0) && Time.time > nextClick)
			{
				if((UI.IsMouseOverButton(winLoseButton) && isWin) || ((UI.IsMouseOverButton(loseMovesRetry) || UI.IsMouseOverButton(loseTimeRetry)) && !isWin))
				{
					if(!mainState.isTutorial)
						SelectButton(1);
				}
				if(!isWin)
				{
					if(UI.IsMouseOverButton(loseMovesExit) || UI.IsMouseOverButton(loseTimeExit))
						SelectButton(2);
				}
				if(UI.IsMouseOverButton(winLoseNext) && winLoseNext.enabled == true)
				{
					SelectButton(3);
				}
				if((UI.IsMouseOverButton(loseMovesContinue) && loseMovesContinue.enabled == true) || (UI.IsMouseOverButton(loseTimeContinue) && loseTimeContinue.enabled == true))
				{
					if(!isWin)
						SelectButton(4);
				}
			}
			
			if(Input.GetMouseButtonUp(0) && Time.time > nextClick)
			{
				// Retry Button
				// ------------
				if(buttonType == 1)
				if((UI.IsMouseOverButton(winLoseButton, margin, 1f) && isWin) || ((UI.IsMouseOverButton(loseMovesRetry, margin, 1f) || UI.IsMouseOverButton(loseTimeRetry, margin, 1f)) && !isWin))
				{
					// Retry here runs only with a level editor assigned; without lives it goes to
					// ShowNoLivesPopup.
					if(levelEditor != null)
					if(isWinLosePopup == true)
					{
						HideWinLosePopup();
						
						if(PlayerProfile.nLives > 0)
						{
							firstMoveMade = false;
							if(levelFileName != string.Empty)
							{
								try{GALDETROAnalytics.Instance.RetryGame();}catch(System.Exception exc){Debug.LogWarning("GALDETROAnalytics ERROR! " + exc);}
								inGameButtons.EnablePreGame(true);
							}
							else
								levelEditor.ReplayLevel();
						}
						else
						{
							ShowNoLivesPopup();
						}
					}
				}
				
				// Exit Button
				// -----------
				if(buttonType == 2 && !isWin)
				{
					if(UI.IsMouseOverButton(loseMovesExit, margin, 1f) || UI.IsMouseOverButton(loseTimeExit, margin, 1f))
					{
						PlayerProfile.ExitingLevel();
					    MemoryCleaner.targetScene = "Map";
                        Application.LoadLevel("MemoryCleaningScene");
					}
				}
				
				// Change Map Button
				// -----------------
				if(buttonType == 3)
				if(UI.IsMouseOverButton(winLoseNext, margin, 1f) && winLoseNext.enabled == true)
					if(levelEditor != null)
					if(isWinLosePopup == true)
				{
					HideWinLosePopup();
					PlayerProfile.ExitingLevel();
				    MemoryCleaner.targetScene = "Map";
                    Application.LoadLevel("MemoryCleaningScene");
				}
				
				// Continue Button
				// ---------------
				if(buttonType == 4)
				{
					if((UI.IsMouseOverButton(loseMovesContinue, margin, 1f)&& loseMovesContinue.enabled == true) || (UI.IsMouseOverButton(loseTimeContinue, margin, 1f) && loseTimeContinue.enabled == true))
						if(!isWin)
					{
						HideWinLosePopup();
						if(data.nTime <= 0)
							inGameButtons.ExtraMovesButtonPressed(true);
						else
							inGameButtons.ExtraMovesButtonPressed(false);
						
						SetObjectiveIcons();
						levelStopped = false;
						mainState.LevelFinished(false);
						isWinLosePopup = false;
					}
				}
				
				// Every release resets the held button's scale, whether or not it acted.
				ReleaseButton();
			}
		}
		
		UpdateBounceBack();
		
		if(isLosePopup)
		{
			UpdateLosePopup();
		}
		else if(isTimeUp)
		{
			UpdateTimeUpPopup();
		}
		
		CheckOrientation();
	}

	/// <summary>
	/// Shrinks every renderer of the held kind to 0.8, since win and lose variants share a type,
	/// and plays the press sound; sound errors are caught and ignored.
	/// </summary>
	public void SelectButton(int type)
	{
		buttonType = type;
		switch(buttonType)
		{
		case 1: 
			winLoseButton.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
			loseMovesRetry.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
			loseTimeRetry.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
			break;
		case 2: 
			loseMovesExit.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
			loseTimeExit.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
			break; 
		case 3: 
			winLoseNext.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
			break;
		case 4: 
			loseMovesContinue.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
			loseTimeContinue.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
			break; 
		}

		if(PlayerProfile.soundVolume > 0)
		{
			try
			{
				UISoundManager.Instance.PlayDownSound(null);
			}
			catch
			{
			}
		}
		
	}
	
	/// <summary>
	/// Restores the scale of the held kind, clears buttonType and plays the release sound.
	/// </summary>
	public void ReleaseButton()
	{
		switch(buttonType)
		{
		case 1: 
			winLoseButton.transform.localScale = new Vector3(1f, 1f, 1f);
			loseMovesRetry.transform.localScale = new Vector3(1f, 1f, 1f);
			loseTimeRetry.transform.localScale = new Vector3(1f, 1f, 1f);
			break;
		case 2: 
			loseMovesExit.transform.localScale = new Vector3(1f, 1f, 1f);
			loseTimeExit.transform.localScale = new Vector3(1f, 1f, 1f);
			break; 
		case 3: 
			winLoseNext.transform.localScale = new Vector3(1f, 1f, 1f);
			break;
		case 4: 
			loseMovesContinue.transform.localScale = new Vector3(1f, 1f, 1f);
			loseTimeContinue.transform.localScale = new Vector3(1f, 1f, 1f);
			break; 
		}
		buttonType = 0;

		if(PlayerProfile.soundVolume > 0)
		{
			try
			{
				UISoundManager.Instance.PlayReleaseSound(null);
			}
			catch
			{
			}
		}
	}
	
	/// <summary>
	/// Clears end-of-level flags and closes the pause menu so play can resume after a reward.
	/// timerStart 0 lets the clock and moves run at once.
	/// </summary>
	void EnableGame()
	{
		hasPlayedWinAnimation = false;
		timerStart = 0;
		isWin = false;
		isLose = false;
		isLosePopup = false;
		isTimeUp = false;
		sugarDropShown = false;
		
		if(inGameButtons.pauseMenu.gameObject.activeInHierarchy)
			inGameButtons.EnablePauseMenu(false, false);
		
		mainState.SetNextSuggestion(Time.time + 2.0f);
	}

	/// <summary>
	/// Grants the extra-moves reward that BoughtWoodstock schedules: shows the text, adds 5 moves
	/// the same way as DrWoodstockPhase3 and reopens play. Outside clear-all levels a life is given
	/// back, mirroring the LifeLost in Lose.
	/// </summary>
	public void ExtraMovesAdded()
	{
		canAutosave = true;
		wordArt.SetStrings(Localization.Get("wa_5_moves"), " ");
		switch(Localization.prefix)
		{
		case "en":
			wordArt.SetScale(1.0f, 0.2f, 0);
			break;
		case "fr":
			wordArt.SetScale(1.0f, 0.25f, 0);
			break;
		case "es":
			wordArt.SetScale(1.0f, 0.25f, 0);
			break;
		case "it":
			wordArt.SetScale(1.0f, 0.2f, 0);
			break;
		case "de":
			wordArt.SetScale(1.0f, 0.2f, 0);
			break;
		case "pt":
			wordArt.SetScale(1.0f, 0.25f, 0);
			break;
		default:
			wordArt.SetScale(1.0f, 0.2f, 0);
			break;
		}
		wordArt.Play();
		if(!isClearAllLevel)
			PlayerProfile.LifeGained();
		
		// Update Visual
		// -------------
		if(this.data.nMoves_ >= this.data.nMoves)
			SetMovesLeft(5);
		else
			SetMovesLeft(this.data.nMoves - this.data.nMoves_ + 5);
		
		// Reset controller state
		// ------------------------
		mainState.LevelFinished(false);
		levelStopped = false;
		timerStart = Time.time + 1.5f;
		sugarDropShown = false;
		wasEggDropped = false;
		
		mainState.Invoke("FastBot", 1.0f);
		suppressJellyUpdate = false;
		EnableGame();
		
		try
		{
			GALDETROAnalytics.Instance.UsePowerUp(GALDETROAnalytics.PowerUp.Moves);
		}
		catch (System.Exception e)
		{
			Debug.LogWarning("GALDETROAnalytics ERROR! ###########################\n" + (e != null ? e.Message : "No exception message"));
		}
	}
	
	/// <summary>
	/// Timed counterpart. It rewinds the clock 15 s from the limit if time ran out, or from the
	/// current elapsed time otherwise, so nTime 60 with nTime_ 50 becomes 35, then restarts the
	/// cascade.
	/// </summary>
	public void ExtraTimeAdded()
	{
        canAutosave = true;
		wordArt.SetStrings(Localization.Get("wa_15_seconds"), " ");
		switch(Localization.prefix)
		{
		case "en":
			wordArt.SetScale(1.0f, 0.225f, 0);
			break;
		case "fr":
			wordArt.SetScale(0.9f, 0.225f, 0);
			break;
		case "es":
			wordArt.SetScale(0.8f, 0.235f, 0);
			break;
		case "it":
			wordArt.SetScale(1.0f, 0.225f, 0);
			break;
		case "de":
			wordArt.SetScale(0.9f, 0.225f, 0);
			break;
		case "pt":
			wordArt.SetScale(0.8f, 0.235f, 0);
			break;
		default:
			wordArt.SetScale(0.8f, 0.235f, 0);
			break;
		}
		wordArt.Play();
		if(!isClearAllLevel)
			PlayerProfile.LifeGained();
		
		// Update Time
		// -----------
		// extra time
		if(data.nTime_ >= data.nTime)
		{
			t = data.nTime*1.0f - 15.0f;
			data.nTime_ = data.nTime - 15;
		}
		else
		{
			t = data.nTime_*1.0f - 15.0f;
			data.nTime_ = data.nTime_ - 15;
		}
		
		// Reset controller state
		// ------------------------
		mainState.LevelFinished(false);
		levelStopped = false;
		timerStart = Time.time + 1.5f;
		sugarDropShown = false;
		wasEggDropped = false;
		
		mainState.StartCascade();
		mainState.Invoke("FastBot", 1.0f);
		suppressJellyUpdate = false;
		EnableGame();
		
		try
		{
			GALDETROAnalytics.Instance.UsePowerUp(GALDETROAnalytics.PowerUp.ExtraTime);
		}
		catch (System.Exception e)
		{
			Debug.LogWarning("GALDETROAnalytics ERROR! ###########################\n" + (e != null ? e.Message : "No exception message"));
		}
	}
	
	/// <summary>
	/// Last width seen; it starts at 0, so the first Update also schedules ChangeOrientation.
	/// </summary>
	int screenWidth;
	void CheckOrientation()
	{
		if(Screen.width != screenWidth)
		{
			screenWidth = Screen.width;
			Invoke("ChangeOrientation", 0.05f);
		}
	}

	/// <summary>
	/// Child index of the per-language label variants, ordered de, en, es, fr, it, pt; unknown
	/// prefixes use 0.
	/// </summary>
	int GetLocalizationIndex()
	{
		int result = 0;
		switch (Localization.prefix)
		{
		case "de":
			result = 0;
			break;
		case "en":
			result = 1;
			break;
		case "es":
			result = 2;
			break;
		case "fr":
			result = 3;
			break;
		case "it":
			result = 4;
			break;
		case "pt":
			result = 5;
			break;
		}

		return result;
	}

	bool isLocalized = false;
	/// <summary>
	/// Shows the label variant for the current language, time labels on timed levels and moves
	/// labels otherwise, and sets the titles to the localized time or moves text.
	/// </summary>
	public void ChangeOrientation()
	{
		if(!isLocalized)
		{
			if(data.nTime > 0)
			{
				timeIText.GetChild(GetLocalizationIndex()).gameObject.SetActive(true);
				timeIText2.GetChild(GetLocalizationIndex()).gameObject.SetActive(true);
				movesIText.GetChild(GetLocalizationIndex()).gameObject.SetActive(false);
				movesIText2.GetChild(GetLocalizationIndex()).gameObject.SetActive(false);
			}
			else
			{
				movesIText.GetChild(GetLocalizationIndex()).gameObject.SetActive(true);
				movesIText2.GetChild(GetLocalizationIndex()).gameObject.SetActive(true);
				timeIText.GetChild(GetLocalizationIndex()).gameObject.SetActive(false);
				timeIText2.GetChild(GetLocalizationIndex()).gameObject.SetActive(false);
			}
			scoreIText.GetChild(GetLocalizationIndex()).gameObject.SetActive(true);
			scoreIText2.GetChild(GetLocalizationIndex()).gameObject.SetActive(true);
		}
		if(Screen.height > Screen.width)
		{
			if(data.nTime > 0)
			{
				movesTitle.text = Localization.Get("time") + ":";
				movesTitle2.text = Localization.Get("time") + ":";
			}
			else
			{
				movesTitle.text = Localization.Get("moves") + ":";
				movesTitle2.text = Localization.Get("moves") + ":";
			}
			scoreTitle.text = Localization.Get("score") + ":";
		}
		else
		{
			if(data.nTime > 0)
			{
				movesTitle.text = Localization.Get("time") + ":";
				movesTitle2.text = Localization.Get("time") + ":";
			}
			else
			{
				movesTitle.text = Localization.Get("moves") + ":";
				movesTitle2.text = Localization.Get("moves") + ":";
			}
			scoreTitle.text = Localization.Get("score") + ":";
		}
	}

	/// <summary>
	/// Handles a loss once per attempt: after levelStopped is set, later calls only clear the save
	/// record. For human play it sends the result, plays the fall or egg animation, picks the popup
	/// title, opens the lose popup after 1 s and costs a life outside clear-all levels.
	/// </summary>
	public void Lose()
	{
		PlayerProfile.hasSavedGame = -1;
		PlayerPrefs.SetInt("hasSavedGame", -1);
		
		nextClick = Time.time + 0.25f;
		mainState.SetNextSuggestion(Time.time + 100.0f);
		if(levelStopped == false)
		{
			inGameButtons.HideEverything();

			isWin = false;
			isTimeUp = false;
			HideAllWinLosePopupAssets();
			levelStopped = true;

			if(!mainState.isBot)
			{
				try
				{
					GALDETROAnalytics.Instance.SendPuzzleResult("lose");
				}
				catch(System.Exception exc)
				{
					Debug.LogWarning("GALDETROAnalytics ERROR! ###########################\n" + (exc != null ? exc.Message : "No exception message"));
				}

				if(wasEggDropped == true)
				{
					animLoseEgg.Play();
					if(PlayerProfile.soundVolume > 0)
					{
						FXSoundManager.Instance.PlaySound("pu_egg_fall", 0, 1);
					}
				}
				else
				{
					animLose.Play();
					if(PlayerProfile.soundVolume > 0)
					{
						FXSoundManager.Instance.PlaySound("pu_snoopy_fall", 0, 1);
					}
				}
				canAutosave = false;
				PlayerProfile.hasSavedGame = -1;
				PlayerPrefs.SetInt("hasSavedGame", -1);
				
				// The moves or time title is set first; an egg loss overrides it below.
				if(data.nScore_ < data.nScore1 && data.nTime <= 0)
				{
					if(wasEggDropped == false)
					{
						UI.SetText(lose_title, Localization.Get("no_more_moves"));
						lose_title.gameObject.GetComponent<AutoWrap>().Apply(false);
					}
					lose_continue.text = Localization.Get("continue");
				}
				else if(data.nTime > 0)
				{
					if(wasEggDropped == false)
					{
						UI.SetText(lose_title, Localization.Get("out_of_time"));
						lose_title.gameObject.GetComponent<AutoWrap>().Apply(false);
					}
					lose_continue.text = Localization.Get("continue");
					lose_continue.RebuildText(false);
					losePopupTimeObjects.gameObject.SetActive(true);
				}
				else
				{
					if(wasEggDropped == false)
					{
						UI.SetText(lose_title, Localization.Get("no_more_moves"));
						lose_title.gameObject.GetComponent<AutoWrap>().Apply(false);
					}
					lose_continue.text = Localization.Get("continue");
					losePopupMovesObjects.gameObject.SetActive(true);
				}

				if(wasEggDropped == true)
				{
					if(lose_title.text != Localization.Get("you_broke_the_egg"))
					{
						UI.SetText(lose_title, Localization.Get("you_broke_the_egg"));
						lose_title.gameObject.GetComponent<AutoWrap>().Apply(false);
					}
					loseDefaultImage.enabled = false;
					loseEggImage.enabled = true;
					lose_title.gameObject.GetComponent<AutoWrap>().Apply(false);
				}
				else
				{
					loseDefaultImage.enabled = true;
					loseEggImage.enabled = false;
				}

				losePopupStart = Time.time + 10.0f;
				if(data.nTime > 0)
				{
					Invoke("ShowLosePopup", 1.0f);
				}
				else if(isClearAllLevel)
				{
					Invoke("ShowLosePopup", 1.0f);
				}
				else
				{
					Invoke("ShowLosePopup", 1.0f);
				}
				mainState.LevelFinished();
				isLose = true;

				if(!isClearAllLevel)
					PlayerProfile.LifeLost();
			}
		}
	}

	/// <summary>
	/// The egg flag is set first so Lose picks the egg art and title.
	/// </summary>
	public void EggDropped()
	{
		wasEggDropped = true;
		Lose();
	}

	public void CancelTryAgain()
	{
		inGameButtons.EnablePreGame(true);
	}
	
	/// <summary>
	/// Retry-only popup: cancels pending invokes here and on the lose popup, hides the lose popup
	/// and opens time-up with a 0.5 s click delay.
	/// </summary>
	void ShowTimeUpPopup()
	{
		inGameButtons.HighlightPause(false);
		nextClick = Time.time + 0.5f;
		CancelInvoke();
		lose.gameObject.GetComponent<BouncePopAnimationLossy>().CancelInvoke();
		lose.gameObject.SetActive(false);
		inGameButtons.pause_darkenBackground.FadeIn(true);
		isTimeUp = true;
		timeUp_tryAgain.text = Localization.Get("try_again");
		timeUp_title.text = Localization.Get("retry_level");
		timeUp_title.RebuildText(false);
		timeUp.gameObject.GetComponent<BouncePopAnimationLossy>().StartAnimation();
	}
	
	/// <summary>
	/// Clear-all levels and boards that cannot shuffle go straight to the retry-only popup,
	/// skipping the continue offer. Otherwise it opens the continue popup and starts its 10-second
	/// countdown, which UpdateLosePopup drives.
	/// </summary>
	void ShowLosePopup()
	{
		inGameButtons.HighlightPause(false);
		isLosePopup = true;
		nextClick = Time.time + 0.5f;
		if(PlayerProfile.soundVolume > 0)
		{
			FXSoundManager.Instance.PlaySound("ui_button_release", 0, 1);
		}

		if(isClearAllLevel || cantShuffle)
		{
			timeUp_tryAgain.text = Localization.Get("try_again");
			timeUp_title.text = Localization.Get("retry_level");
			timeUp_title.RebuildText(false);
			isLosePopup = false;
			nextClick = Time.time + 0.5f;
			ShowTimeUpPopup();
		}
		else
		{
			timeUp_tryAgain.text = Localization.Get("try_again");
		    timeUp_title.text = Localization.Get("out_of_time");
		    timeUp_title.RebuildText(false);
			isLosePopup = true;
			CancelInvoke();
			inGameButtons.pause_darkenBackground.FadeIn(true);
			losePopupStart = Time.time;
			lastTime = 11;
			lose.gameObject.GetComponent<BouncePopAnimationLossy>().StartAnimation();
			nextClick = Time.time + 0.5f;
		}
	}

	/// <summary>
	/// Last countdown value drawn; 11 forces the first frame to draw.
	/// </summary>
	int lastTime = 11;
	/// <summary>
	/// Back exits to the map, yes takes the continue, and no or Escape declines. failCount counts
	/// declines without a drWoodstock item, and an egg loss resets it. At maxFailCount a new limit
	/// of 3 to 9 is drawn and the special offer opens, item 2 on timed levels and 1 on moves
	/// levels; otherwise it goes to the pre-game screen, or to the lives shop with no lives.
	/// </summary>
	void UpdateLosePopup()
	{
		bool isEsc = false;
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			isEsc = true;
		}
		
		if(Input.GetMouseButtonDown(0) && Time.time > nextClick)
		{
			CheckMouseDown(lose_back, 25);
			CheckMouseDown(lose_yes);
			CheckMouseDown(lose_no);
		}
		
		if(Input.GetMouseButtonUp(0) || isEsc)
		{
			if(Time.time > nextClick)
			{
				if(CheckMouseUp(lose_back))
				{
					isLosePopup = false;
			
					lose.gameObject.GetComponent<BouncePopAnimationLossy>().AnimateHide();
					if(PlayerProfile.itemWoodstock < 1 && !wasEggDropped)
						PlayerProfile.failCount++;
					else
						PlayerProfile.failCount = 0;
					PlayerPrefs.SetInt("failCount", PlayerProfile.failCount);
					ExitLevel();
				}
				else if(CheckMouseUp(lose_yes))
				{
					isLosePopup = false;
					lose.gameObject.GetComponent<BouncePopAnimationLossy>().AnimateHide();
					
					if(data.nTime <= 0)
						inGameButtons.ExtraMovesButtonPressed(true);
					else
						inGameButtons.ExtraMovesButtonPressed(false);
				}
				else if(CheckMouseUp(lose_no) || isEsc)
				{
					isLosePopup = false;
					lose.gameObject.GetComponent<BouncePopAnimationLossy>().AnimateHide();
					
					if(PlayerProfile.itemWoodstock < 1 && !wasEggDropped)
						PlayerProfile.failCount++;
					else
						PlayerProfile.failCount = 0;
					
					if(PlayerProfile.failCount >= PlayerProfile.maxFailCount && PlayerProfile.itemWoodstock < 1)
					{
						PlayerProfile.maxFailCount = Random.Range(3, 10);
						PlayerPrefs.SetInt("maxFailCount", PlayerProfile.maxFailCount);
						PlayerProfile.failCount = 0;

						if(data.nTime > 0)
							inGameButtons.item = 2;
						else
						    inGameButtons.item = 1;
						
						inGameButtons.EnableBuySpecial2(true);
					}
					else if(PlayerProfile.nLives > 0)
					{
						inGameButtons.EnablePreGame(true);
					}
					else
					{
						inGameButtons.item = 0;
						inGameButtons.EnableBuyLives(true);
					}
					
					PlayerPrefs.SetInt("failCount", PlayerProfile.failCount);
				}
				
				ReleaseButton2();
			}
		}

		if(isLosePopup == true)
		{
			// Seconds left is round(10.5 - elapsed), so 3.2 s elapsed shows 7. The value goes
			// negative just after 11 s, which closes into the retry-only popup.
			int timeLeft = Mathf.RoundToInt((10 + 0.5f) - (Time.time - losePopupStart));
			if(timeLeft != lastTime)
			{
				if(timeLeft < 0)
				{
					timeUp_tryAgain.text = Localization.Get("out_of_time");
				    timeUp_title.text = Localization.Get("retry_level");
				    timeUp_title.RebuildText(false);
					LoseClose();
				}
				else
				{
					lose_time.text = "" + timeLeft;
					lose_time.RebuildText(false);
					lastTime = timeLeft;
				}
			}
		}
	}

	/// <summary>
	/// Back exits; retry or Escape returns to the pre-game screen with lives left, or to the lives
	/// shop with none.
	/// </summary>
	void UpdateTimeUpPopup()
	{
		bool isEsc = false;
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			isEsc = true;
		}
		
		if(Input.GetMouseButtonDown(0) && Time.time > nextClick)
		{
			CheckMouseDown(timeUp_back, 25);
			CheckMouseDown(timeUp_retry);
		}
		
		if(Input.GetMouseButtonUp(0) || isEsc)
		{
			if(Time.time > nextClick)
			{
				if(CheckMouseUp(timeUp_back))
				{
					isTimeUp = false;
			
					timeUp.gameObject.GetComponent<BouncePopAnimationLossy>().AnimateHide();
					ExitLevel();
				}
				else if(CheckMouseUp(timeUp_retry) || isEsc)
				{
					isTimeUp = false;
					
					timeUp.gameObject.GetComponent<BouncePopAnimationLossy>().AnimateHide();
						
					if(PlayerProfile.nLives > 0)
					{
						inGameButtons.EnablePreGame(true);
					}
					else
					{
						inGameButtons.item = 0;
						inGameButtons.EnableBuyLives(true);
					}
				}
				ReleaseButton2();
			}
		}
	}
	
	/// <summary>
	/// Leaves through the memory-cleaning scene with the map as its target.
	/// </summary>
	void ExitLevel()
	{
		inGameButtons.pause_darkenBackground.FadeOut();
		PlayerProfile.ExitingLevel();
		MemoryCleaner.targetScene = "Map";
        Application.LoadLevel("MemoryCleaningScene");
	}
	
	/// <summary>
	/// Moves may begin 0.75 s before timerStart and stop once moves or time are spent. Tutorials
	/// override all of that, but not a running drWoodstock time animation.
	/// </summary>
	public bool CanMakeMove()
	{
		bool result = true;

		if(Time.time < timerStart - 0.75f)
			result = false;
		else if(data.nTime <= 0 && data.nMoves_ >= data.nMoves)
			result = false;
		else if(data.nTime > 0 && data.nTime_ >= data.nTime)
			result = false;

		if(mainState.isTutorial)
			result = true;

		if(isWoodstockAnimationPlaying)
			result = false;
		
		return result;
	}
	
	/// <summary>
	/// Restarts the attempt. On moves levels above 11 that are not clear-all, retries 2, 5, 8, 11
	/// and 14 promote powerups 3 s later, and other retries run the basic promotion. With lives it
	/// reloads through DelayedLoadLevel or the editor; win stars are hidden and the board is
	/// scrambled either way.
	/// </summary>
	public void RetryLevel()
	{
        canAutosave = true;
		retryCount++;
		float delay = 3.0f;
		if(data.nTime <= 0 && !isClearAllLevel && levelIndex > 11)
		{
			switch(retryCount)
			{
			case 2:
				inGameButtons.Invoke("PromotePowerUps", delay);
				break;
			case 5:
				inGameButtons.Invoke("PromotePowerUps", delay);
				break;
			case 8:
				inGameButtons.Invoke("PromotePowerUps", delay);
				break;
			case 11:
				inGameButtons.Invoke("PromotePowerUps", delay);
				break;
			case 14:
				inGameButtons.Invoke("PromotePowerUps", delay);
				break;
			default:
				inGameButtons.Invoke("PromotePowerUpsBasic", delay);
				break;
			}
		}
		inGameButtons.pause_darkenBackground.FadeOut();

		if(PlayerProfile.nLives > 0)
		{
			firstMoveMade = false;

				if(levelFileName != string.Empty)
				{

					try
					{
						GALDETROAnalytics.Instance.RetryGame();
					}
					catch (System.Exception e)
					{
						Debug.LogWarning("GALDETROAnalytics ERROR! ###########################\n" + (e != null ? e.Message : "No exception message"));
					}



					DelayedLoadLevel();
					mainState.EnableInput(true);
					// Called after the reload so bar and text match the score state set there.
					SetScore(0);
				}
				else
				{
					SetScore(0);
					levelEditor.ReplayLevel();
				}
			}
		else
		{
			ShowNoLivesPopup();
		}

		inGameButtons.preGame.SetActive(false);
		winPopupStar1.enabled = false;
		winPopupStar2.enabled = false;
		winPopupStar3.enabled = false;
		winPopupStar1.gameObject.SetActive(false);
		winPopupStar2.gameObject.SetActive(false);
		winPopupStar3.gameObject.SetActive(false);
		
		mainState.Scramble();
	}
	
	/// <summary>
	/// On countdown expiry, hides the continue popup and opens the time-up popup through
	/// ShowWinLosePopup with isWin false.
	/// </summary>
	void LoseClose()
	{
		if(isLosePopup)
		{
			nextClick = Time.time + 0.25f;
			lose.gameObject.GetComponent<BouncePopAnimationLossy>().AnimateHide();
			isLosePopup = false;
			isWin = false;
			Invoke("ShowWinLosePopup", 0.125f);
		}
	}
	
	/// <summary>
	/// Hands the held button to the bounce animation, snapping any button still bouncing back to
	/// full size first.
	/// </summary>
	void ReleaseButton2()
	{
		if(buttonDown != null)
		{
			if(bounceBack != null)
			{
				bounceBack.localScale = Vector3.one;
			}
			startBounceBack = Time.time;
			bounceBack = buttonDown;
			buttonDown = null;
			
			if(PlayerProfile.soundVolume > 0)
			{
				try
				{
					UISoundManager.Instance.PlayReleaseSound(null);
				}
				catch
				{
				}
			}
		}
		buttonID = -1;
	}
	
	/// <summary>
	/// Scale is 1 - A * cos(f * t) * exp(-t^2 / lambda^2) using the bounce constants in UI, a
	/// damped wobble that starts at 1 - A; after 1.25 s it snaps to 1 and stops.
	/// </summary>
	void UpdateBounceBack()
	{
		if(bounceBack != null)
		{
			// This local t shadows the clock field of the same name.
			float t = Time.time - startBounceBack;
			float lambda = UI.bounceBack_lambda;
			float scaleFac = UI.bounceBack_amplitude * Mathf.Cos(UI.bounceBack_frequency * t) * Mathf.Exp(-(Mathf.Pow(t, 2)/Mathf.Pow(lambda, 2)));
			
			float n = 1.0f - scaleFac;
			bounceBack.localScale = new Vector3(n, n, n);
			if(t > 0.25f*5f)
			{
				bounceBack.localScale = Vector3.one;
				bounceBack = null;
			}
		}
	}

	/// <summary>
	/// margin2 widens the press hit area; the release test adds margin on top of it.
	/// </summary>
	void CheckMouseDown(Renderer button, int margin2 = 0)
	{
		if(UI.IsMouseOverButton(button, margin2, 1.0f))
		{
			SelectButton2(button);
		}
	}
	
	/// <summary>
	/// True only when released over the same button that was pressed, within margin + margin2, and
	/// then sets a 0.125 s click delay.
	/// </summary>
	bool CheckMouseUp(Renderer button, int margin2 = 0)
	{
		bool result = (UI.IsMouseOverButton(button, margin + margin2, 1.0f)
		               && button.gameObject.GetInstanceID() == buttonID);
		if(result == true)
		{
			nextClick = Time.time + 0.125f;
		}
		return result;
	}
	
	/// <summary>
	/// Inactive buttons are ignored. Pressing a button that is still bouncing takes it over, and
	/// only its x and z shrink.
	/// </summary>
	void SelectButton2(Renderer button)
	{
		if(button.gameObject.activeInHierarchy == true)
		{
			buttonID = button.gameObject.GetInstanceID();
			buttonDown = button.transform;
			if(buttonDown == bounceBack)
				bounceBack = null;
			buttonDown.localScale = new Vector3(0.8f, 1f, 0.8f);
			
			if(PlayerProfile.soundVolume > 0)
			{
				try
				{
					UISoundManager.Instance.PlayDownSound(null);
				}
				catch
				{
				}
			}
		}
	}
	
	/// <summary>
	/// Loss when the board cannot be reshuffled; the flag makes ShowLosePopup skip the continue
	/// offer.
	/// </summary>
	public void CantShuffle()
	{
		cantShuffle = true;
		timeUp_tryAgain.text = Localization.Get("try_again");
		timeUp_title.text = Localization.Get("out_of_time");
		timeUp_title.RebuildText(false);
		Lose();		
	}
	
	void HideAllWinLosePopupAssets()
	{
		winPopupObjects.gameObject.SetActive(false);
		losePopupMovesObjects.gameObject.SetActive(false);
		losePopupTimeObjects.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Handles a win once. Bot data is recorded; for human play the result, level text, score and
	/// earned stars are set, with stars animating 0.5, 0.7 and 0.9 s after a 0.15 s base. Levels
	/// above 0 save 1 to 3 stars, so 2500 against 1000, 2000 and 3000 saves 2. The popup opens
	/// after Clamp(0.15 - 2, 0, 100) = 0 s unless a slow bot is running.
	/// </summary>
	public void Win()
	{
		PlayerProfile.hasSavedGame = -1;
		PlayerPrefs.SetInt("hasSavedGame", -1);
		inGameButtons.HideEverything();
		
		nextClick = Time.time + 0.25f;
		isWin = true;
		isLose = false;
		if(levelStopped == false)
		{
			HideAllWinLosePopupAssets();
			levelStopped = true;
			
			if(checkInMidMove)
				mainState.SetBotDataWin(data.nMoves_ + 1);
			else
				mainState.SetBotDataWin(data.nMoves_);

			if(!mainState.isBot)
			{
				try
				{
					GALDETROAnalytics.Instance.SendPuzzleResult("win");
				}
				catch(System.Exception exc)
				{
					Debug.LogWarning("GALDETROAnalytics ERROR! ###########################\n" + (exc != null ? exc.Message : "No exception message"));
				}

				winPopupObjects.gameObject.SetActive(true);

				if(mainState.isTutorial)
				{
					UI.SetText(winLoseText, Localization.Get("level") + " " + levelID);
				}
				else
				{
					UI.SetText(winLoseText, Localization.Get("level") + " " + levelID);
				}

				UI.SetText(winPopupScoreText, "" + data.nScore_);
				winPopupStar1.enabled = data.nScore_ >= data.nScore1;
				winPopupStar2.enabled = data.nScore_ >= data.nScore2;
				winPopupStar3.enabled = data.nScore_ >= data.nScore3;

				float delay = winLoseDelay;
				
				if(isClearAllLevel)
				{
					delay = 0.15f;
				}
				else
				{
					delay = 0.15f;
				}

				if(mainState.isTutorial)
					delay = 0.15f;
				
				if(winPopupStar1.enabled)
				{
					winPopupStar1.gameObject.GetComponent<BouncePopAnimation>().Invoke("StartAnimation", delay + 0.5f);
					if(PlayerProfile.soundVolume > 0)
					{
						FXSoundManager.Instance.PlaySound("ui_star_1", delay + 0.5f, 1);
					}
				}
				
				if(winPopupStar2.enabled)
				{
					winPopupStar2.gameObject.GetComponent<BouncePopAnimation>().Invoke("StartAnimation", delay + 0.7f);
					if(PlayerProfile.soundVolume > 0)
					{
						FXSoundManager.Instance.PlaySound("ui_star_2", delay + 0.7f, 1);
					}
				}
				
				if(winPopupStar3.enabled)
				{
					winPopupStar3.gameObject.GetComponent<BouncePopAnimation>().Invoke("StartAnimation", delay + 0.9f);
					if(PlayerProfile.soundVolume > 0)
					{
						FXSoundManager.Instance.PlaySound("ui_star_3", delay + 0.9f, 1);
					}
				}
				
				if(levelIndex > 0)
				{
					int result = 1;
					if(data.nScore_ >= data.nScore3)
						result = 3;
					else if (data.nScore_ >= data.nScore2)
						result = 2;
					
					PlayerProfile.CompletedLevel(levelIndex, result, data.nScore_);
				}
				
				if(!mainState.slowBot)
					Invoke("ShowWinLosePopup", Mathf.Clamp(delay - 2.0f, 0, 100));
				isWinLosePopup = true;
				mainState.LevelFinished();
				
				bool isEditorActive = false;
				if(PlayerProfile.isPlayingLastLevel)
				{
					if(levelEditor == null)
						isEditorActive = true;
					else if(levelEditor.enabled == false)
						isEditorActive = true;
				}
			}
		}
	}

	void SetTextBkg(TextMesh textMesh, string str)
	{
		// Writes str to the mesh and to every child text mesh.
		textMesh.text = str;
		for(int i = 0; i < textMesh.transform.childCount; i++)
		{
			TextMesh otherTextMesh = textMesh.transform.GetChild(i).GetComponent<TextMesh>();
			if(otherTextMesh)
			{
				otherTextMesh.text = str;
			}
		}
	}
	
	/// <summary>
	/// With isWin false it opens the retry-only time-up popup; a win darkens the background and
	/// opens the win popup with next shown and continue text hidden, and hides retry in tutorials.
	/// CancelInvoke first drops any delayed calls still pending on this component.
	/// </summary>
	public void ShowWinLosePopup()
	{
		inGameButtons.HighlightPause(false);
		if(PlayerProfile.soundVolume > 0)
		{
			FXSoundManager.Instance.PlaySound("ui_button_release", 0, 1);
		}
		nextClick = Time.time + 0.25f;
		CancelInvoke();
		if(!isWin)
		{
			isTimeUp = true;
			timeUp_tryAgain.text = Localization.Get("try_again");
			timeUp_title.text = Localization.Get("out_of_time");
			timeUp_title.RebuildText(false);
			timeUp.gameObject.GetComponent<BouncePopAnimationLossy>().StartAnimation();
		}
		else
		{
			inGameButtons.pause_darkenBackground.FadeIn(true);
			winLosePopup[0].gameObject.GetComponent<BouncePopAnimationLossy>().StartAnimation();
			isWinLosePopup = true;
			mainState.LevelFinished();
			
			foreach (Transform obj in winLosePopup)
			{
				obj.gameObject.SetActive(true);
			}
			
			if(isWin == false)
			{
				extraMovesButton.enabled = true;
				winLoseContinueText.renderer.enabled = true;
				
				if(isClearAllLevel || cantShuffle)
				{
					extraMovesButton.enabled = false;
					winLoseContinueText.renderer.enabled = false;
				}
				else
				{
					winLoseContinueText.renderer.enabled = true;
				}
				
				winLoseNext.enabled = false;
				winLoseNextText.renderer.enabled = false;
			}
			else
			{
				winLoseNext.enabled = true;
				winLoseNextText.renderer.enabled = true;
				winLoseContinueText.renderer.enabled = false;
				if(mainState.isTutorial)
				{
					winLoseButton.enabled = false;
				}
			}
		}
	}
	
	private void ShowNoLivesPopup()
	{
	}

	public int GetScore()
	{
		return data.nScore_;
	}
	
	public int GetMoves()
	{
		// Moves left in the budget.
		return data.nMoves - data.nMoves_;
	}

	public int GetIngredientCount(int index)
	{
		int n = 0;
		switch(index)
		{
		case 0:
			n = data.nIngredient1;
			break;
		case 1:
			n = data.nIngredient2;
			break;
		case 2:
			n = data.nIngredient3;
			break;
		}
		return n;
	}

	/// <summary>
	/// True when the level has no ingredient target; GetSpawnProbability then uses the costume
	/// rate.
	/// </summary>
	public bool SpawnCostumes()
	{
		return data.nIngredient1 <= 0 && data.nIngredient2 <= 0 && data.nIngredient3 <= 0;
	}

	/// <summary>
	/// Writes board and data to autosave.txt under the FileManager data path, locking the board's
	/// colours first.
	/// </summary>
	public void Save()
	{
		if(canAutosave)
		{
			Debug.Log("Autosave");
			mainState.LockColours();
			FileManager.Save(FileManager.GetDataPath() + autosave + ext, ref mainState, ref data);
		}
	}
	
	/// <summary>
	/// Reads the autosave into mainState and data when the file exists; a missing file only logs a
	/// warning.
	/// </summary>
	public void Load()
	{
		Debug.Log("Load: Autosave");
		if(System.IO.File.Exists(FileManager.GetDataPath() + autosave + ext))
		{
			Debug.Log("Load: " + FileManager.GetDataPath() + autosave + ext);
			string temp = string.Empty;
			FileManager.Load(autosave, FileManager.GetDataPath(), ref mainState, ref data, ref temp);

			try
			{
				GALDETROAnalytics.Instance.SetCurrentPuzzleData(ref data);
			}
			catch (System.Exception e)
			{
				Debug.LogWarning("GALDETROAnalytics ERROR! ###########################\n" + (e != null ? e.Message : "No exception message"));
			}
		}
		else
		{
			Debug.LogWarning("Autosave Not Found!\n" + FileManager.GetDataPath() + autosave + ext);
		}
	}
	
	public void Load(string filename)
	{
		string objectiveString;
		// Loads the named level into mainState and data, then passes the data to analytics.
		FileManager.Load(filename, ref mainState, ref data, out objectiveString);

		try
		{
			GALDETROAnalytics.Instance.SetCurrentPuzzleData(ref data);
		}
		catch (System.Exception e)
		{
			Debug.LogWarning("GALDETROAnalytics ERROR! ###########################\n" + (e != null ? e.Message : "No exception message"));
		}
	}

	public int winAt = 0;
	public int winScore = 0;
	public int winSeed = 0;
	public int winHumanMoves = 0;
	public bool isBotFinished = false;
	/// <summary>
	/// Stores the result of a bot run and marks it finished; StartBot clears the same fields for
	/// the next run.
	/// </summary>
	public void BotFinished(int winAt0, int winScore0, int winSeed0, int winHumanMoves0)
	{
		winAt = winAt0;
		winScore = winScore0;
		winSeed = winSeed0;
		winHumanMoves = winHumanMoves0;
		isBotFinished = true;
	}

	public void StartBot()
	{
		isBotFinished = false;
		winAt = 0;
		winScore = 0;
		winSeed = 0;
		winHumanMoves = 0;
	}

	/// <summary>
	/// Builds the instruction text for any LevelData, detecting clear-all itself with IsIntTen.
	/// Levels that match no case keep the score-in-moves text.
	/// </summary>
	public static string GetLevelDescription(ref LevelData dataRef)
	{
		string result = Localization.Get("get_score") + " " + dataRef.nScore1 + " " + Localization.Get("get_score2") + " " + dataRef.nMoves + " " + Localization.Get("get_score3");
		
		bool isClearAll = false;
		if(!IsIntTen(dataRef.nRed) || !IsIntTen(dataRef.nOrange) || !IsIntTen(dataRef.nYellow) || !IsIntTen(dataRef.nGreen) || !IsIntTen(dataRef.nBlue) || !IsIntTen(dataRef.nPurple))
			isClearAll = true;
		
		if(dataRef.nTime > 0)
		{
			if(dataRef.nIngredient1 > 0 || dataRef.nIngredient2 > 0 || dataRef.nIngredient3 > 0)
			{
				result = Localization.Get("collect_ingredients_time1") + " " + dataRef.nTime + " " + Localization.Get("collect_ingredients_time2");
			}
			else
				result = Localization.Get("get_score_time") + " " + dataRef.nScore1 + " " + Localization.Get("get_score_time2") + " " + dataRef.nTime + " " + Localization.Get("get_score_time3");
		}
		else if(dataRef.basin1[0] != -1 && dataRef.basin1[2] > 0 ||
		   dataRef.basin2[0] != -1 && dataRef.basin2[2] > 0 ||
		   dataRef.basin3[0] != -1 && dataRef.basin3[2] > 0)
		{
			result = Localization.Get("challenge");
		}
		else if(isClearAll == false && (dataRef.nRed > 0 || dataRef.nOrange > 0 || dataRef.nYellow > 0 || dataRef.nGreen > 0 || dataRef.nBlue > 0 || dataRef.nPurple > 0))
		{
			result = Localization.Get("challenge");
		}
		else
		{
			if(isClearAll)
				result = Localization.Get("clear_all_the_candy");
			else if(dataRef.nIngredient1 > 0 || dataRef.nIngredient2 > 0 || dataRef.nIngredient3 > 0)
				result = Localization.Get("collect_the_ingredients");
			else if(dataRef.nJelly > 0)
			{
				result = Localization.Get("find_all_the_clues");
			}
		}

		return result;
	}
}
