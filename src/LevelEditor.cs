/*
 * Runs an in-game level editor for a match-three board. The board cells live in mainState, and the
 * objective and settings record is a LevelData kept in data. Update reads the mouse and keyboard
 * each frame and routes clicks by screen band: the bottom strip picks brushes, the top quarter
 * adjusts objective buttons, and the middle paints cells through ChangeCandy. OnGUI draws the
 * toolbar, the basic or advanced settings panel and whichever popup is active. Saving, loading,
 * test play and bot runs are chained through FileManager and through Invoke calls by method name
 * on short delays (StartPlaying, RunBot, StopPlaying). Most coordination happens through private
 * flags that several methods set and read, so the order in which those flags change matters.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System;

/// <summary>
/// Unity calls Start, Update and OnGUI on this component. Many other methods run only through
/// Invoke or CancelInvoke with their name as a string, so renaming such a method breaks that call
/// without any compile error.
/// </summary>
public class LevelEditor : MonoBehaviour {
	
	
	/// <summary>
	/// Board holder. Every cell read and write goes through its GetCandy, GetMask, IsBoundary and
	/// IsValidIndex calls, which take Match3.Int2 grid indices.
	/// </summary>
	public Match3 mainState;
	
	/// <summary>
	/// Receives data through SetData and is told to start play, bot runs or edit mode. CheckBot
	/// polls its isBotFinished and win fields after each bot game.
	/// </summary>
	public LevelStateMachine levelState;
	
	/// <summary>
	/// Used only to switch the pre-game popup on or off and to cancel its pending invokes when
	/// returning to edit mode.
	/// </summary>
	public InGameButtons inGameButtons;
	
	public string filename;			// filename for level to save/load
								
	/// <summary>
	/// A brush's position in this array is its number. selectedIndex, SetupHighlight, CheckButtons
	/// and the switch in ChangeCandy all use that number, so reordering the array changes what each
	/// brush paints.
	/// </summary>
	public Transform[] buttons;		// list of brushes

	/// <summary>
	/// The index of each button matches a case in ActivateObjectiveButton. Entries 9 to 14 need at
	/// least three children, because UpdateBasins shows one of them by index.
	/// </summary>
	public Transform[] objectiveButtons;
	
	/// <summary>
	/// Its local y is set to rowOffset in Update and reset to 0 when play starts.
	/// </summary>
	public Transform rows;			// level risers for brushes
	
	public Transform objectives;	// level risers for objective buttons
	
	public Transform objectiveRows;	// level risers for objective buttons

	public Transform brushes;		// level risers for brushes
	
	public Transform levelObjects;
	
	/// <summary>
	/// Moves opposite to rows. A full rise of maxRowOffset maps to a drop of maxScroll.
	/// </summary>
	public Transform scrollDummy;
	
	/// <summary>
	/// When no brush is selected, SetupHighlight parks this at x -100, away from the buttons.
	/// </summary>
	public Transform highlight;
	
	/// <summary>
	/// sty draws the portal number labels, sty2 the field labels and the invisible close areas,
	/// sty3 the "+" signs, and sty4 the headings and popup text.
	/// </summary>
	public GUIStyle sty;
	
	public GUIStyle sty2;
	
	public GUIStyle sty3;
	
	public GUIStyle sty4;
	
	public Texture2D iconSave;
	
	public Texture2D iconOpen;
	
	public Texture2D iconNewFile;
	
	/// <summary>
	/// A plain texture tinted through GUI.color before each draw. It supplies the panel
	/// backgrounds, progress bars and the yellow highlight frames.
	/// </summary>
	public Texture2D iconWhite;
	
	public Texture2D iconBot;
	
	public Texture2D iconBot2;
	
	public Texture2D iconPlay;
	
	public Texture2D iconPause;
	
	public Texture2D iconIncrement;
	
	public Texture2D iconRewind;
	
	public Texture2D iconGreenPlay;
	
	public Texture2D iconSettings;
	
	public Texture2D iconEdit;
	
	public Texture2D iconBrush;
	
	public Texture2D iconReset;

	public Texture2D iconBooster1;

	public Texture2D iconBooster2;

	public Texture2D iconBooster3;

	
	/// <summary>
	/// SaveLevel clears this and ReImportLevelData sets it again after 0.5 s. Any save request
	/// inside that window only logs a warning.
	/// </summary>
	bool canSave = true;
	
	
	/// <summary>
	/// Eased towards objectiveOffset0 each frame by SmoothDamp. The GUI methods also turn it into
	/// the pixel shift "hide" that slides the settings panels off screen during play.
	/// </summary>
	float objectiveOffset;
	
	float objectiveOffset0 = 0.0f;					// the constant that objectiveOffset intepolates towards
	
	float brushOffset;
	
	float brushOffset0 = 0.0f;						// the constant that brushOffset interpolates towards
	
	/// <summary>
	/// Velocity state that Mathf.SmoothDamp carries between frames. It must persist as a field or
	/// the easing restarts every frame.
	/// </summary>
	float vObjectiveOffset;

	float vBrushOffset;

	/// <summary>
	/// While true, the toolbar slot after play or edit shows the bot button. While false, it shows
	/// the brush toggle used during test play.
	/// </summary>
	bool hideBrushButton = true;
	
	bool isBrushEnabled = true;						// brushes shown and painting allowed
	
	bool isInEditMode = true;						// level is being edited rather than played
	
	
	/// <summary>
	/// Set by LoadLevel to the name it was given. It is public, so other components can read it.
	/// </summary>
	public string lastLoadedLevel = string.Empty;

	/// <summary>
	/// Replaced in Start by FileManager.GetSavePath. Every save, load and session file name is
	/// built on the value stored here.
	/// </summary>
	string path = "Assets/Levels/Resources/";		// where level files are stored

	string lastFileName = string.Empty;				// last loaded filename
	
	string lastFilePath = string.Empty;				// last loaded file path
	
	/// <summary>
	/// Start shortens this to "_tmp". Any lastFileName containing it counts as an unsaved temporary
	/// level, which makes Ctrl+S open SaveFilePopup instead of saving in place.
	/// </summary>
	string tmpName = "tmp/_tmp";					// reserved name for temp level files
	
	string datName = "tmp/_dat";					// reserved name for data file
	
	float maxRowOffset = 0.35f;						// max amount level rises in mobile device
	
	float maxScroll = 0.18f;						// max amount scroll dummy translates
	
	float buttonRadius = 0.065f;					// max mouse distance for buttons to activate
	
	Vector3 mouseDownOn;							// position of mouse when mouse-down occured
	
	bool isDragging;								// is dragging triggered

	bool reverseDrag;								// should reverse drag occur on this click
	
	bool isBotActive;								// is bot active?
	
	/// <summary>
	/// The brush under the cursor at mouse-down. On release the brush is selected only if
	/// CheckButtons returns the same index again.
	/// </summary>
	int buttonIndex = -1;							// last used button index
	
	/// <summary>
	/// -1 means no brush is active. Left-click painting in Update then does nothing, and a click in
	/// the board area shows the "Controls Disabled" tip instead.
	/// </summary>
	int selectedIndex = 4;							// selected button
	
	int lastBrush = 4;								// last chosen brush
	
	float rowOffset;								// amount rows rise in
	
	bool isUserTryingToPlay;						// popup to check if user is allowed to click play
	
	/// <summary>
	/// Counts of ingredients already placed on the board, recomputed by CountCellTypes. CheckRanges
	/// uses them as the lower clamp, so the target can never drop below what is placed.
	/// </summary>
	int minIngredient1;								// min ingredients needed for level (automatically calculated)
	
	int minIngredient2;
	
	int minIngredient3;								
	
	int MAX_INGREDIENTS = 9;						// max ingredients needed for level
	
	int MAX_CANDY = 200;							// max amount of candy colours required for level
	
	int MAX_SCORE = 200000;							// max amount of score needed to achive bronze, silver or gold star
	
	int MAX_MOVES = 200;							// max moves allowed for level
	
	int MAX_TIME = 450;								// max time allowed for level

	int MAX_COLOURS = 6;							// max amount of colours on board

	int MIN_COLOURS = 3;							// min amount of colours on board
	
	int MAX_SEED = 10000000;						// max value for random seed
	
	int MAX_ITEMS = 6;								// max overall number of items that appear on a level
	
	float MAX_SPAWN = 0.25f;						// max spawn rate of items
	
	int MAX_BASIN = 30;								// max overall nimber of candies that can come from one basin
	
	int MAX_GAMES = 2000; 							// max games bot should run
	
	/// <summary>
	/// Text buffer for the colour field. It is kept apart from data.nColours so that text being
	/// typed survives between OnGUI passes. UpdateStrings refreshes it from data on Return, on a
	/// mouse click and on each UpdateLevel.
	/// </summary>
	string colString;								// string of col count for gui label
	
	bool promptUserToSave;							// popup asking for user to save their changes

	bool savingPopup;								// show that we are saving or loading

	bool advancedTab;								// show the advanced level settings tab
	
	
	/// <summary>
	/// Handed to levelState through SyncLevelStateMachine. ResetObjectives replaces it with a new
	/// instance and hands it over again.
	/// </summary>
	LevelData data = new LevelData();				// level data holder
	
	/// <summary>
	/// CountCellTypes rebuilds this with every cell whose mask has isPortalBelow. DrawMainButtons
	/// reads it only to number portal pairs while brush 7 is selected.
	/// </summary>
	ArrayList portals = new ArrayList();			// list of portals
	
	/// <summary>
	/// RunBot passes the larger of this and data.nMoves as the turn limit. The default 75 is also
	/// the value the bot-settings reset button restores.
	/// </summary>
	int nBotTurns = 75;								// max number of turns to play for each bot game
	
	int nBotIterations = 50;						// max number of bot games to play
	
	/// <summary>
	/// With calibrateBot on, the first bot run counts as a calibration pass. StopPlaying then
	/// clears this flag and schedules the real run.
	/// </summary>
	bool botRunForFirstTime = true;					// stall play when bot first starts
	
	bool botCalibrated = true;						// bot has been calibrated?
	
	bool calibrateBot = true;						// should we calibrate or not?
	
	bool calibrateBot_ = true;						// copy to read prev values
	
	/// <summary>
	/// Games played in the current run, whether won or lost. BotFinished compares it with
	/// nBotIterations to decide when the run ends.
	/// </summary>
	int botIteration;								// current bot game
	
	int botMinMoves;								// the minimum moves so far

	float botMinHuman;								// min human percentage

	float botMeanMoves;								// the mean of the number of moves so far
	
	float botStdMoves;								// the standard deviation of the number of moves so far
	
	float botMeanScore;								// the mean score so far
	
	/// <summary>
	/// SetupBot allocates this with nBotIterations entries. Only the first botIndex entries are
	/// filled, and the MathHelper statistics read just that many.
	/// </summary>
	int[] botMovesRequired;							// list of successful games (number of turns)
	
	int[] botScores;								// list of successful game (scores)
	
	int[] botSeeds;									// list of successful game (important when using tunnels, colours, etc)
	
	float[] botHumanRatio;							// human percentage, proportion of moves/game-moves
	
	/// <summary>
	/// Number of kept wins, and also the next slot to write. A win whose human percentage is below
	/// botMinHuman is not stored and does not advance it.
	/// </summary>
	int botIndex;									// current successful game
	
	int botMinIndex;								// index for minimum turn success
	
	int botBestGameScore;							// the number of moves of the best bot game
	
	int botBestBotSeed;								// seed of overall best bot game
	
	float botBestGameHuman;							// the human moves to bot moves percentage of best bot game
	
	bool isBotDone;									// is bot finished?
	
	/// <summary>
	/// Set by BotFinished. Update then calls RunBot on the following frame instead of starting the
	/// next game inside the finish callback.
	/// </summary>
	bool runBotNextFrame;							// check bot top-up on next frame
	
	/// <summary>
	/// Turned on by RunBot and off by CheckBot or BotStopButtonPressed. While on, Update polls
	/// levelState every frame.
	/// </summary>
	bool checkBotOnFrame;							// poll the level state for the bot result each frame
	
	bool isSummary;									// is level showing the summary
	
	/// <summary>
	/// Copies taken when a run ends. SetupBot reallocates the live arrays for each replay, and
	/// DrawSummary and ReplayGame read only these copies.
	/// </summary>
	int[] botMovesRequired2;						// backup for bot games in case user starts editing again
	
	int[] botScores2;								// backup bot game scores for backup bot game list

	int[] botSeeds2;								// backup bot seed

	/// <summary>
	/// Appended to the session and temp file names. Start reads the device identifier and then
	/// empties it, so the names carry no id.
	/// </summary>
	string deviceID;								// restore previous session
	
	bool isSaving;									// don't restore anything when we are in
													// the middle of a saving/loading event
	
	bool isLoading;									// also, we don't want to restore objective
													// buttons when we are reloading the same
													// level from a 'Revert Changes' event
	
	bool showPreGamePopup;							// prompt user before teh game to show objectives or not
	
	/// <summary>
	/// Previous value of the toggle. DrawAdvancedGUI writes PlayerPrefs only when the toggle
	/// differs from it.
	/// </summary>
	bool showPreGamePopup_;							// refresh player prefs on change
	
	/// <summary>
	/// Move count of the game being replayed. It is the denominator of the replay progress bar and
	/// the total shown beside it.
	/// </summary>
	int replayMoves;								// bot moves before replay

	bool slowBot;									// run bot, but in slow mode
	
	int slowBotSeed;								// replay a specific seed
	
	/// <summary>
	/// SaveLoad sets this 0.25 s ahead. Until then DrawBasicGUI shows the colour and seed as plain
	/// labels instead of text fields.
	/// </summary>
	float nextSeedUpdate;							// colour and seed fields are read-only until this time

	/// <summary>
	/// 0 means no change is waiting. A positive value is the time at which an accepted colour or
	/// seed edit is applied if no key is pressed before then.
	/// </summary>
	float applyNextSeedAt;							// if no keys pressed for 1 second then do save

	/// <summary>
	/// True between placing a portal entrance and placing its exit. Choosing another brush,
	/// starting the bot or starting play removes the half-made portal through
	/// DestroyPortal(portalEntrance).
	/// </summary>
	bool setPortalExit;								// set mask in second tile after selecting portal at bottom

	/// <summary>
	/// (-1, -1) is the same no-link value that DestroyPortal writes into portal links.
	/// </summary>
	Match3.Int2 portalEntrance = new Match3.Int2(-1, -1);
	
	
	#region build
	
	// UNITY METHODS
	
	void Start () {
		
		// All file names built after this point use the save path rather than the field's default.
		path = FileManager.GetSavePath();
		
		// The "tmp/" folder prefix is dropped here, so the substring checks in IsValidFileName and
		// the Ctrl+S handler look for "_tmp" and "_dat".
		tmpName = "_tmp";
		
		datName = "_dat";
		
		// Board input stays off in edit mode. StartPlaying and RunBot switch it on, and
		// StopPlaying and the edit button switch it off again.
		mainState.EnableInput(false);
		
		// RestoreSession is scheduled at 0.125 s and this recount at 0.25 s, so the counts run
		// after a restored level has loaded.
		Invoke ("CountCellTypes", 0.25f);

		colString = "6";
		
		// The identifier is read and then cleared, so session and temp files are named without any
		// device id.
		deviceID = SystemInfo.deviceUniqueIdentifier;
		
		// for mobile testing
		deviceID = string.Empty;
		
		// Starts on the temp file. Until a named file is loaded, Ctrl+S falls through to
		// SaveFilePopup.
		lastFileName = tmpName;
		
		lastFilePath = path+tmpName+deviceID+".txt";
		
		Invoke ("RestoreSession", 0.125f);
		
		// Puts the highlight on the starting brush, 4, the same value lastBrush holds.
		SetupHighlight(selectedIndex);
		
		Vector3 tmp = new Vector3(0,100,0);
		
		tmp = UI.PixelToWorld(tmp);
		
		// GetInt returns -1 when the key has never been stored. The first run writes 0 and leaves
		// the popup at its default of off, while later runs read 1 as on.
		int showPre = PlayerPrefs.GetInt("Editor_PreGame", -1);
		
		if (showPre < 0) {
			
			PlayerPrefs.SetInt("Editor_PreGame", 0);
			
		} else {
			
			showPreGamePopup = showPre == 1;
			
		}
		
		showPreGamePopup_ = showPreGamePopup;
		
		// On the first run 1 is stored and calibrateBot keeps its default of true. A stored 0,
		// written by the advanced-tab toggle, turns calibration off.
		int calibrate = PlayerPrefs.GetInt("Editor_Calibrate", -1);
		
		if (calibrate < 0) {
			
			PlayerPrefs.SetInt("Editor_Calibrate", 1);
			
		} else {
			
			calibrateBot = (calibrate == 1 || calibrate == -1);
			
		}
		
		// Kept as the previous value, so DrawAdvancedGUI writes PlayerPrefs only when the toggle
		// actually changes.
		calibrateBot_=calibrateBot;
		
	}

	/// <summary>
	/// Writes four lines to path + datName + deviceID, with no extension: the fixed name
	/// "currentLevel", then nBotIterations, nBotTurns and botMinHuman. RestoreSession reads them
	/// back in that order. File.CreateText replaces any existing file. SaveLevel, LoadLevel and
	/// BotRunButtonPressed all call it, so the bot settings are stored on each save, load and bot
	/// start.
	/// </summary>
	void SaveSessionFile () {

		string filename = path + datName + deviceID;

		StreamWriter writer = File.CreateText (filename);

		writer.Write ("currentLevel");

		writer.Write ("\n"+nBotIterations);

		writer.Write ("\n"+nBotTurns);

		writer.Write ("\n"+botMinHuman);

		writer.Close ();

	}

	/// <summary>
	/// Runs both substring checks, so a name containing both reserved parts logs two warnings
	/// before returning false. A name with neither returns true.
	/// </summary>
	bool IsValidFileName (string str) {

		bool isValid=true;

		if(str.Contains(tmpName)) {

			Debug.LogWarning ("Invalid FileName! Files containing the substring ''"+tmpName+"'' are protected");

			isValid = false;

		}
		
		if(str.Contains(datName)) {

			Debug.LogWarning ("Invalid FileName! Files containing the substring ''"+datName+"'' are protected");

			isValid = false;

		}

		return isValid;

	}
	
	/// <summary>
	/// Restores the previous session from the data file. The level name on the first line is loaded
	/// only if a matching .txt file exists, and any temp name is mapped to this device's temp file.
	/// The bot settings on lines two to four are then parsed separately. For example, lines
	/// "currentLevel", "50", "75", "0" give 50 games, 75 turns and a 0 % human minimum. If a later
	/// line fails to parse or is missing, the values parsed before it are kept and a warning is
	/// logged.
	/// </summary>
	void RestoreSession () {
		
		// make sure first prefab is loaded...
		
		SyncLevelStateMachine();
		
		// Must match the name SaveSessionFile writes, with the same path, datName and deviceID.
		string datFile = path + datName + deviceID;
		
		string lastFile = string.Empty;
		
		if(File.Exists(datFile)) {
			
			string[] files = File.ReadAllLines (datFile);
			
			lastFile = files[0];
			
			// A session left on a temp level reopens tmpName+deviceID, whatever temp name was
			// stored.
			if(lastFile.Contains(tmpName)) {
				
				lastFile = tmpName+deviceID;
				
			}
			
			if(File.Exists(path+lastFile+".txt")) {
				
				lastFileName=lastFile;
				
				lastFilePath = path + lastFile + ".txt";
				
				LoadLevel (lastFileName);
				
				// After a restore, the bot gets a fresh seed sequence and any slow replay starts
				// paused.
				mainState.ResetBotSeed ();
				
				mainState.PauseSlowBot (true);
				
			} else {
				
				Debug.LogWarning ("File from previous session not found: "+lastFile);
				
			}

			try {

				nBotIterations = int.Parse (files[1]);
				
				nBotTurns = int.Parse (files[2]);

				botMinHuman = float.Parse (files[3]);
				
			} catch {
				
				Debug.LogWarning ("Can't read/parse the bot settings from the previous session");
				
			}
			
		} else {
			
			Debug.LogWarning ("Session file missing for: "+deviceID);
			
		}
		
	}
	
	/// <summary>
	/// Reloads the level named by lastFileName. It takes no arguments, so it can be scheduled with
	/// Invoke.
	/// </summary>
	void InvokeTest () {
		
		LoadLevel (lastFileName);
		
	}
	
	/// <summary>
	/// Clears checkBotOnFrame before calling BotFinished, so each finished game is reported once.
	/// The move count, score, seed and human moves come from levelState.
	/// </summary>
	void CheckBot () {
		
		if(levelState.isBotFinished) {
			
			checkBotOnFrame=false;
			
			BotFinished(levelState.winAt, levelState.winScore, levelState.winSeed, levelState.winHumanMoves);
		
		}
		
	}
	
	/// <summary>
	/// Handles the editor's per-frame input. It polls for bot results, handles the save and open
	/// shortcuts, routes mouse buttons by screen band, scrolls the brush rows and eases the panel
	/// offsets. Unity's mouse y starts at the bottom of the screen, so y below 17 % of the height
	/// is the brush strip and y above 75 % is the objective area.
	/// </summary>
	void Update () {
		
		
		// Polling happens only while a bot game is running.
		if(checkBotOnFrame) {
			
			CheckBot ();
			
		}
		
		
		
		// Debug key that logs the current LevelData.
		if(Input.GetKeyDown(KeyCode.W)) {
			Debug.Log ("Editor");
			Debug.Log (data);
		}
		
		
		
		
		
		// keys to save and load
		
		if (isInEditMode) {
			// Ctrl or Cmd with S saves in place only when a named, non-temp file is loaded. With
			// Shift held, or with no real file, it opens SaveFilePopup instead. Save checks the
			// left-hand modifiers only, while Ctrl+O also accepts the right Control key.
			if (Input.GetKeyDown ("s")) {
				if (Input.GetKey (KeyCode.LeftControl) || Input.GetKey (KeyCode.LeftCommand)) {
					if (Input.GetKey (KeyCode.LeftShift)) {
						SaveFilePopup (false);
					} else if (!lastFileName.Contains (tmpName) && lastFilePath != string.Empty) {
						SaveLevel (lastFilePath);
					} else {
						SaveFilePopup (false);
					}
				}
			}

			if (Input.GetKeyDown ("o")) {
				if (Input.GetKey (KeyCode.LeftControl) || Input.GetKey (KeyCode.LeftCommand) || Input.GetKey (KeyCode.RightControl)) {
					LoadFilePopup ();
				}
			}
		}

		// Return re-syncs the colour text from data, which discards any rejected colour text still
		// shown in the field.
		if (Input.GetKeyDown (KeyCode.Return)) {
			UpdateStrings();
		}
		
		// Mouse-down also refreshes the colour text. Nothing is routed while a slow replay runs.
		if(Input.GetMouseButtonDown(0)) {
			
			UpdateStrings();
			
			if(!slowBot) {
				
				// Press in the brush strip. The brush under the cursor is remembered for the
				// release test, and a drag begins that scrolls the rows.
				if(Input.mousePosition.y<Screen.height*0.17f && isBrushEnabled) {
					
					buttonIndex = CheckButtons ();
					
					mouseDownOn = Input.mousePosition;
					
					// A press in the rightmost 5 % of the width makes the drag scroll in the
					// opposite direction.
					if(Input.mousePosition.x>Screen.width*0.95f) {
						
						reverseDrag = true;
						
					} else {
						
						reverseDrag = false;
						
					}
					
					isDragging=true;
					
				} else if(Input.mousePosition.y>Screen.height*0.75f && isInEditMode) {
					
					// Left-click in the objective area raises the objective under the cursor.
					// ObjectiveButtons returns -1 when none is close enough, and that changes
					// nothing.
					ActivateObjectiveButton (ObjectiveButtons(), true);
					
				} else {
					
					// With no brush selected, clicking the board in edit mode shows the "Controls
					// Disabled" tip, which RemoveTip hides after release.
					if(selectedIndex<0)
					if(isInEditMode)
					isUserTryingToPlay=true;
					
				}
				
			}
			
		}
		
		// Painting applies only between the two bands. Left-drag paints with the selected brush,
		// and right-drag erases through ChangeCandy(false) even when no brush is selected.
		if(isBrushEnabled)
		if(Input.mousePosition.y>Screen.height*0.17f) {
			
			if(Input.mousePosition.y<Screen.height*0.75f) {
			
				if(Input.GetMouseButton(0)) {
					
					if(!slowBot)
					if(selectedIndex>-1) {
					ChangeCandy (true);
				
					}
					
				} else if(Input.GetMouseButton(1)) {
					
					if(!slowBot){
						
					ChangeCandy (false);
						
					}
					
				}
				
			}
			
		}
		
		// Right-click in the brush strip deselects all brushes, and in the objective area it
		// lowers the objective under the cursor.
		if(Input.GetMouseButtonDown(1)) {
			
			if(Input.mousePosition.y<Screen.height*0.17f) {
				
				selectedIndex = -1;
				
				SetupHighlight (selectedIndex);
				
			} else if(Input.mousePosition.y>Screen.height*0.75f) {
				
				ActivateObjectiveButton (ObjectiveButtons(), false);
				
			} else {
				
				
				
			}
			
		}
		
		// A brush is selected on release only if the cursor is over the same brush as at press and
		// moved less than 10 % of the screen width. For example, on a 1000 px wide screen, a 120
		// px drag only scrolls. Clicking the selected brush again deselects it, and lastBrush
		// records the choice for StopPlaying.
		if(Input.GetMouseButtonUp(0) && isBrushEnabled) {
		
		if(CheckButtons() == buttonIndex)
		if(buttonIndex > -1) {
			
				if((Input.mousePosition-mouseDownOn).magnitude < Screen.width*0.1f) {
					
					if(selectedIndex == buttonIndex) {
						
						selectedIndex = -1;
						
					} else {
						
						selectedIndex = buttonIndex;
						
					}
					
					buttonIndex = -1;
					
					lastBrush = selectedIndex;
					
					SetupHighlight (selectedIndex);
					
				}
				
			}
			
			if(isUserTryingToPlay) {
				
				Invoke ("RemoveTip", 0.5f);
				
			}
			
			isDragging = false;
			
			// ChangeCandy skips cells marked isPainted, and the brush is reset on every release of
			// either button.
			mainState.ResetBrush();
			
		}
		
		if(Input.GetMouseButtonUp(1)) {
			
			mainState.ResetBrush();
			
		}
		
		// Scrolls the brush rows. For example, a mouse Y delta of 2 with factor 0.05 adds 0.1, and
		// one wheel notch up subtracts 0.15; the sum is clamped to 0 to 0.35. scrollDummy moves by
		// -rowOffset / 0.35 × 0.18, so a full rise puts it at y -0.18.
		if(isBrushEnabled)
		if(isDragging || Mathf.Abs(Input.GetAxis ("Mouse ScrollWheel")) > 0) {
			
			float factor = reverseDrag ? -0.05f : 0.05f;
			
			rowOffset += Input.GetAxis("Mouse Y")*factor - Input.GetAxis ("Mouse ScrollWheel")*0.15f;
			
			rowOffset = Mathf.Clamp(rowOffset, 0, maxRowOffset);
			
			rows.localPosition=new Vector3(rows.localPosition.x, rowOffset, rows.localPosition.z);
			
			scrollDummy.localPosition = new Vector3(0, -1*rowOffset/maxRowOffset*maxScroll, -1.751f);
			
		}
		
		
		
		// Starts the next bot game one frame after BotFinished asked for it.
		if(runBotNextFrame) {
			
			runBotNextFrame = false;
			
			RunBot ();
			
		}
		
		
		// Both panels ease towards their targets over roughly 0.125 s. The targets are 0 in edit
		// mode, and 0.5 and -0.5 during play or replay.
		objectiveOffset = Mathf.SmoothDamp (objectiveOffset, objectiveOffset0, ref vObjectiveOffset, 0.125f);
		
		brushOffset = Mathf.SmoothDamp (brushOffset, brushOffset0, ref vBrushOffset, 0.125f);
		
		Vector3 posOffset = Vector3.zero;
		
		Vector3 negOffset = Vector3.zero;

		// In portrait both extra offsets stay zero. In landscape, fixed offsets place the
		// objective and brush panels beside the board.
		if (Screen.height > Screen.width) {

		} else {

			posOffset = new Vector3(-0.401f, 0.391f, -1.73f);

			negOffset = new Vector3(-0.401f, -0.4f, 0);

		}

		// The positions are set absolutely each frame and then shifted, so the offsets never build
		// up over time.
		objectives.position=new Vector3(0, objectiveOffset, 0);
		
		brushes.position=new Vector3(0, brushOffset, 0);
		
		objectives.position+=negOffset;
		
		brushes.position+=posOffset;

	}
	
	/// <summary>
	/// Clamps the objective counts: each ingredient between the number already placed on the board
	/// and 9, and each colour between 0 and 200. For example, two red ingredients on the board lift
	/// nIngredient1 from 0 to 2. ActivateObjectiveButton and UpdateLevel both end with this, so no
	/// edit path leaves a count outside these ranges.
	/// </summary>
	void CheckRanges () {
		
		data.nIngredient1 = Mathf.Clamp(data.nIngredient1, minIngredient1, MAX_INGREDIENTS);
		
		data.nIngredient2 = Mathf.Clamp(data.nIngredient2, minIngredient2, MAX_INGREDIENTS);
		
		data.nIngredient3 = Mathf.Clamp(data.nIngredient3, minIngredient3, MAX_INGREDIENTS);
		
		data.nRed = Mathf.Clamp(data.nRed, 0, MAX_CANDY);
		
		data.nOrange = Mathf.Clamp(data.nOrange, 0, MAX_CANDY);
		
		data.nYellow = Mathf.Clamp(data.nYellow, 0, MAX_CANDY);
		
		data.nGreen = Mathf.Clamp(data.nGreen, 0, MAX_CANDY);
		
		data.nBlue = Mathf.Clamp(data.nBlue, 0, MAX_CANDY);
		
		data.nPurple = Mathf.Clamp(data.nPurple, 0, MAX_CANDY);
		
	}
	
	/// <summary>
	/// Changes the objective tied to button index: result true raises it, false lowers it. Buttons
	/// 0 to 2 map to ingredients 2, 1 and 3 in that order. Colour buttons step by 10, or by 1 with
	/// Left Shift held. Buttons 9 to 17 edit the three basin arrays. An index of -1 matches no
	/// case, so only CheckRanges runs.
	/// </summary>
	void ActivateObjectiveButton (int index, bool result) {
		
		if(result) {
			
			switch(index) {
				
				case 0: data.nIngredient2++; break;
				
				case 1: data.nIngredient1++; break;
				
				case 2: data.nIngredient3++; break;
				
				// For example, nRed 195 plus 10 gives 205, which CheckRanges then cuts back to
				// MAX_CANDY, 200.
				case 3: if(Input.GetKey(KeyCode.LeftShift)) { data.nRed++; } else { data.nRed+=10; } break;
				
				case 4: if(Input.GetKey(KeyCode.LeftShift)) { data.nOrange++; } else { data.nOrange+=10; } break;
				
				case 5: if(Input.GetKey(KeyCode.LeftShift)) { data.nYellow++; } else { data.nYellow+=10; } break;
				
				case 6: if(Input.GetKey(KeyCode.LeftShift)) { data.nGreen++; } else { data.nGreen+=10; } break;
				
				case 7: if(Input.GetKey(KeyCode.LeftShift)) { data.nBlue++; } else { data.nBlue+=10; } break;
				
				case 8: if(Input.GetKey(KeyCode.LeftShift)) { data.nPurple++; } else { data.nPurple+=10; } break;
				
				// Basin arrays hold [first selector, second selector, count]. Each selector runs
				// from -1 (off) to 2, and the count from 0 to MAX_BASIN. Switching a basin on with
				// a count of 0 sets the count to 1, so {-1, -1, 0} becomes {0, -1, 1}.
				case 9: data.basin1[0]=Mathf.Clamp(data.basin1[0]+1, -1, 2);
						if(data.basin1[2]<=0) { data.basin1[2]=1; }
						UpdateBasins();
						break;

				// The second selector steps up only while the basin's first selector is on.
				case 10: if(data.basin1[0]>-1) 
						{ data.basin1[1]=Mathf.Clamp(data.basin1[1]+1, -1, 2); 
						UpdateBasins(); }
						break;

				case 11: data.basin2[0]=Mathf.Clamp(data.basin2[0]+1, -1, 2); 
						if(data.basin2[2]<=0) { data.basin2[2]=1; }
						UpdateBasins();
						break;
					
				case 12: if(data.basin2[0]>-1) 
						{ data.basin2[1]=Mathf.Clamp(data.basin2[1]+1, -1, 2); 
						UpdateBasins(); }
						break;
					
				case 13: data.basin3[0]=Mathf.Clamp(data.basin3[0]+1, -1, 2); 
						if(data.basin3[2]<=0) { data.basin3[2]=1; }
						UpdateBasins();
						break;
					
				case 14: if(data.basin3[0]>-1) 
						{ data.basin3[1]=Mathf.Clamp(data.basin3[1]+1, -1, 2); 
						UpdateBasins(); }
						break;
					
				case 15: data.basin1[2]=Mathf.Clamp(data.basin1[2]+1, 0, MAX_BASIN); break;
					
				case 16: data.basin2[2]=Mathf.Clamp(data.basin2[2]+1, 0, MAX_BASIN); break;
					
				case 17: data.basin3[2]=Mathf.Clamp(data.basin3[2]+1, 0, MAX_BASIN); break;
				
				case 18: data.nEggs=Mathf.Clamp(data.nEggs+1, 0, 10); break;
					
			}
			
		} else {
			
			switch(index) {
				
				case 0: data.nIngredient2--; break;
				
				case 1: data.nIngredient1--; break;
				
				case 2: data.nIngredient3--; break;
				
				case 3: if(Input.GetKey(KeyCode.LeftShift)) { data.nRed--; } else { data.nRed-=10; } break;
				
				case 4: if(Input.GetKey(KeyCode.LeftShift)) { data.nOrange--; } else { data.nOrange-=10; } break;
				
				case 5: if(Input.GetKey(KeyCode.LeftShift)) { data.nYellow--; } else { data.nYellow-=10; } break;
				
				case 6: if(Input.GetKey(KeyCode.LeftShift)) { data.nGreen--; } else { data.nGreen-=10; } break;
				
				case 7: if(Input.GetKey(KeyCode.LeftShift)) { data.nBlue--; } else { data.nBlue-=10; } break;
				
				case 8: if(Input.GetKey(KeyCode.LeftShift)) { data.nPurple--; } else { data.nPurple-=10; } break;
					
				// Stepping the first selector back to -1 also resets the second to -1, so a
				// switched-off basin never keeps a second value.
				case 9: data.basin1[0]=Mathf.Clamp(data.basin1[0]-1, -1, 2);
						if(data.basin1[0]==-1) { data.basin1[1]=-1; }
						UpdateBasins();
						break;

				case 10: data.basin1[1]=Mathf.Clamp(data.basin1[1]-1, -1, 2); UpdateBasins(); break;
					
				case 11: data.basin2[0]=Mathf.Clamp(data.basin2[0]-1, -1, 2); 
						if(data.basin2[0]==-1) { data.basin2[1]=-1; }
						UpdateBasins();
						break;
					
				case 12: data.basin2[1]=Mathf.Clamp(data.basin2[1]-1, -1, 2); UpdateBasins(); break;
					
				case 13: data.basin3[0]=Mathf.Clamp(data.basin3[0]-1, -1, 2); 
						if(data.basin3[0]==-1) { data.basin3[1]=-1; }
						UpdateBasins();
						break;
					
				case 14: data.basin3[1]=Mathf.Clamp(data.basin3[1]-1, -1, 2); UpdateBasins(); break;
					
				case 15: data.basin1[2]=Mathf.Clamp(data.basin1[2]-1, 0, MAX_BASIN); break;
					
				case 16: data.basin2[2]=Mathf.Clamp(data.basin2[2]-1, 0, MAX_BASIN); break;
					
				case 17: data.basin3[2]=Mathf.Clamp(data.basin3[2]-1, 0, MAX_BASIN); break;
				
				case 18: data.nEggs=Mathf.Clamp(data.nEggs-1, 0, 10); break;
				
			}
			
		}
		// Decrements with no lower bound of their own, such as nRed below 0 or an ingredient below
		// its placed count, are corrected here.
		CheckRanges ();
	}
	
	/// <summary>
	/// For each basin button, shows only the child whose index equals the stored selector. A value
	/// of -1 matches none of children 0 to 2 and hides all three. The legacy renderer property is
	/// used on each child.
	/// </summary>
	void UpdateBasins () {
		
		for(int i=0;i<3;i++) {
			
			objectiveButtons[9].GetChild(i).renderer.enabled=i==data.basin1[0];
			
			objectiveButtons[10].GetChild(i).renderer.enabled=i==data.basin1[1];
			
			objectiveButtons[11].GetChild(i).renderer.enabled=i==data.basin2[0];
			
			objectiveButtons[12].GetChild(i).renderer.enabled=i==data.basin2[1];
			
			objectiveButtons[13].GetChild(i).renderer.enabled=i==data.basin3[0];
			
			objectiveButtons[14].GetChild(i).renderer.enabled=i==data.basin3[1];
			
		}
		
	}
	
	/// <summary>
	/// Clears both the play tip and the saving notice. It is scheduled after mouse release and
	/// after saves.
	/// </summary>
	void RemoveTip () {
		
		isUserTryingToPlay = false;

		savingPopup=false;
		
	}
	
	/// <summary>
	/// Applies the selected brush (result true) or undoes one layer (result false) on the cell
	/// under the cursor. It does nothing while the summary is open or when the cursor is off the
	/// grid. Any edit clears isBotDone, which dims the Statistics button until a new bot run
	/// completes. Each cell is marked isPainted on its first touch, so a drag that passes over it
	/// again leaves it alone. Every edit on a valid cell ends with UpdateLevel, which recounts and
	/// redraws.
	/// </summary>
	void ChangeCandy (bool result) {
		
		if(isSummary)
			return;
		
		isBotDone = false;
		
		Match3.Int2 index = mainState.WorldToIndex(Camera.main.ScreenToWorldPoint(Input.mousePosition));
		
		// The cell at y-1 in index terms. Several brushes below reuse pos for neighbour checks.
		Match3.Int2 pos = new Match3.Int2(index.x, index.y-1);
		
		if(mainState.IsValidIndex(index)) {

			if(mainState.GetCandy(index).isPainted) {
				return;
			} else {
				mainState.GetCandy(index).isPainted = true;
			}
			
			if(result) {
				
				switch(selectedIndex) {
					
					case 0: mainState.GetCandy(index).modifier=Match3.CandyModifier.PawPrint; break;
					
					case 1: mainState.Freeze(index); break;
					
					case 2: mainState.GetCandy(index).modifier = Match3.CandyModifier.Liquorice; break;
					
					// Meringue cycle. A cell without meringue gets Meringe. Meringe over a candy
					// first loses the candy, and Meringe with no candy becomes Meringe2, then
					// Meringe3, where it stays.
					case 3: 
						if(mainState.GetCandy(index).modifier == Match3.CandyModifier.Meringe) {
							if(mainState.GetCandy(index).type != Match3.CandyType.None) {
								mainState.GetCandy(index).type = Match3.CandyType.None;
							} else {
								mainState.GetCandy(index).modifier = Match3.CandyModifier.Meringe2;
							}	
						} else if(mainState.GetCandy(index).modifier == Match3.CandyModifier.Meringe2) {
							mainState.GetCandy(index).modifier = Match3.CandyModifier.Meringe3;
						} else if(mainState.GetCandy(index).modifier != Match3.CandyModifier.Meringe3) {
							mainState.GetCandy(index).modifier = Match3.CandyModifier.Meringe;
						}
						break;
						
					// Turning a cell into a boundary first removes any portal linked through it.
					case 4: mainState.GetMask(index).type = Match3.MaskType.Boundary;
						DestroyPortal (index);
						break;
						
					case 5: mainState.GetMask(index).type = Match3.MaskType.BoundaryFallThrough;
						DestroyPortal (index);
						break;
						
					// The first stroke gives Jelly1, the next Jelly2. Jelly2 is left as it is.
					case 6: if(mainState.GetMask(index).type==Match3.MaskType.Jelly1) {
							mainState.GetMask(index).type=Match3.MaskType.Jelly2;
						} else if(mainState.GetMask(index).type!=Match3.MaskType.Jelly2) {
							mainState.GetMask(index).type=Match3.MaskType.Jelly1;
						} break;
						
					// Portals are placed in two clicks. The entrance must be a non-boundary cell
					// whose y-1 neighbour is a boundary. The exit must be a non-boundary cell
					// whose y+1 neighbour is a boundary, and neither cell may already hold a
					// portal. Clicking the boundary itself shifts to the adjacent cell: for
					// example, clicking boundary (3,5) tests (3,6) as the entrance. If a test
					// fails nothing changes, and the editor keeps waiting for the same step.
					case 7: 
					
						if (!setPortalExit) {
							
							if(mainState.IsBoundary(index)) {
								
								index.y++;
								
							}
							
							pos = new Match3.Int2(index.x, index.y-1);

							if (mainState.IsBoundary(pos) && !mainState.IsBoundary(index) && !mainState.GetMask (index).isPortalBelow && !mainState.GetMask(index).isPortalAbove) {

								mainState.GetMask(index).isPortalBelow = true;
								mainState.GetMask(index).isExit = false;
							
								portalEntrance = new Match3.Int2(index.x, index.y);
								
								setPortalExit = true;
							}
							
						} else {
							
								if(mainState.IsBoundary(index)) {
									
									index.y--;
									
								}
							
								pos = new Match3.Int2(index.x, index.y+1);

								if (mainState.IsBoundary(pos) && !mainState.IsBoundary(index) && !mainState.GetMask (index).isPortalBelow && !mainState.GetMask(index).isPortalAbove) {
									
									mainState.GetMask(index).isPortalAbove = true;
									mainState.GetMask(index).isSpawnPoint = false;
									mainState.GetMask(index).canSpawnIngredients = false;
									
									// The link is written on both cells, so DestroyPortal can
									// clear the pair starting from either end.
									mainState.GetMask(index).portalAbove = new Match3.Int2(portalEntrance.x, portalEntrance.y);
									mainState.GetMask(portalEntrance).portalBelow = new Match3.Int2(index.x, index.y);
									setPortalExit = false;
								}
							
						} break;
						
					// Exit brush. It needs a boundary at y-1 and cannot go on a portal entrance
					// cell.
					case 8: pos = new Match3.Int2(index.x, index.y-1);
						
						if(mainState.IsBoundary(pos) && !mainState.GetMask(index).isPortalBelow) {
							
							mainState.GetMask(index).isExit = true;
							
						} break;
						
					// Plain spawn point. It needs a boundary at y+1, cannot go on a portal exit
					// cell, and clears the listed item-spawn flags.
					case 9: pos = new Match3.Int2(index.x, index.y+1);
						
						if(mainState.IsBoundary(pos) && !mainState.GetMask(index).isPortalAbove) {
						
							mainState.GetMask(index).isSpawnPoint = true;
							
							mainState.GetMask(index).canSpawnIngredients = false;

							mainState.GetMask(index).canSpawnGobstoppers = false;

							mainState.GetMask(index).canSpawnGobstoppers100 = false;

							mainState.GetMask(index).canSpawnCookies = false;

							mainState.GetMask(index).canSpawnEggs = false;

							mainState.GetMask(index).canSpawnBombs = false;
						}
						
						break;
						
					case 10: pos = new Match3.Int2(index.x, index.y+1);
						
						if(mainState.IsBoundary(pos) && !mainState.GetMask(index).isPortalAbove) {
						
							mainState.GetMask(index).isSpawnPoint = true;
							
							mainState.GetMask(index).canSpawnIngredients = true;

							mainState.GetMask(index).canSpawnGobstoppers = false;

							mainState.GetMask(index).canSpawnGobstoppers100 = false;
							
							mainState.GetMask(index).canSpawnCookies = false;
							
							mainState.GetMask(index).canSpawnEggs = false;
							
							mainState.GetMask(index).canSpawnBombs = false;
						}
						
						break;
						
					// Ingredient brushes: 11 orange (nIngredient2), 12 red (nIngredient1), 13
					// yellow (nIngredient3). An ingredient already on the cell has its count
					// removed first, so painting red over orange gives nIngredient2 -1 and
					// nIngredient1 +1.
					case 11: 
						if(!mainState.IsBoundary(index)) {
							if(mainState.GetCandy(index).modifier == Match3.CandyModifier.Ingredient) {
								switch(mainState.GetCandy(index).type) {
									case Match3.CandyType.Red: data.nIngredient1-=1; break;
									case Match3.CandyType.Orange: data.nIngredient2-=1; break;
									case Match3.CandyType.Yellow: data.nIngredient3-=1; break;
								}
							}
							data.nIngredient2+=1;
							mainState.GetCandy(index).type=Match3.CandyType.Orange;
							mainState.GetCandy(index).modifier=Match3.CandyModifier.Ingredient;
						} break;
						
					case 12: 
						if(!mainState.IsBoundary(index)) {
							if(mainState.GetCandy(index).modifier == Match3.CandyModifier.Ingredient) {
								switch(mainState.GetCandy(index).type) {
									case Match3.CandyType.Red: data.nIngredient1-=1; break;
									case Match3.CandyType.Orange: data.nIngredient2-=1; break;
									case Match3.CandyType.Yellow: data.nIngredient3-=1; break;
								}
							}
							data.nIngredient1+=1;
							mainState.GetCandy(index).type=Match3.CandyType.Red;
							mainState.GetCandy(index).modifier=Match3.CandyModifier.Ingredient;
						} break;
						
					case 13: 
						if(!mainState.IsBoundary(index)) {
							if(mainState.GetCandy(index).modifier == Match3.CandyModifier.Ingredient) {
								switch(mainState.GetCandy(index).type) {
									case Match3.CandyType.Red: data.nIngredient1-=1; break;
									case Match3.CandyType.Orange: data.nIngredient2-=1; break;
									case Match3.CandyType.Yellow: data.nIngredient3-=1; break;
								}
							}
							data.nIngredient3+=1;
							mainState.GetCandy(index).type=Match3.CandyType.Yellow;
							mainState.GetCandy(index).modifier=Match3.CandyModifier.Ingredient;
						} break;
						
					// Special-candy brushes. An empty cell first takes its seedType, so the
					// special candy always has a colour.
					case 14: if(mainState.GetCandy(index).type == Match3.CandyType.None) { mainState.GetCandy(index).type = mainState.GetCandy(index).seedType; } mainState.GetCandy(index).modifier=Match3.CandyModifier.Gobstopper; break;
					
					case 15: if(mainState.GetCandy(index).type == Match3.CandyType.None) { mainState.GetCandy(index).type = mainState.GetCandy(index).seedType; } mainState.GetCandy(index).modifier=Match3.CandyModifier.ColourBomb; break;
					
					case 16: if(mainState.GetCandy(index).type == Match3.CandyType.None) { mainState.GetCandy(index).type = mainState.GetCandy(index).seedType; } mainState.GetCandy(index).modifier=Match3.CandyModifier.HStriped; break;
					
					case 17: if(mainState.GetCandy(index).type == Match3.CandyType.None) { mainState.GetCandy(index).type = mainState.GetCandy(index).seedType; } mainState.GetCandy(index).modifier=Match3.CandyModifier.VStriped; break;
					
					case 18: if(mainState.GetCandy(index).type == Match3.CandyType.None) { mainState.GetCandy(index).type = mainState.GetCandy(index).seedType; } mainState.GetCandy(index).modifier=Match3.CandyModifier.Wrapped; break;
					
					// Colour brushes apply only where CanChangeCandyType allows. overrideSeed
					// marks the colour as hand-set, which the erase path checks before reverting
					// it to the seed colour.
					case 19: if(mainState.CanChangeCandyType(index)) { mainState.GetCandy(index).type = Match3.CandyType.Red; mainState.GetCandy(index).overrideSeed=true; } break;
					
					case 20: if(mainState.CanChangeCandyType(index)) { mainState.GetCandy(index).type = Match3.CandyType.Orange; mainState.GetCandy(index).overrideSeed=true; } break;
					
					case 21: if(mainState.CanChangeCandyType(index)) { mainState.GetCandy(index).type = Match3.CandyType.Yellow; mainState.GetCandy(index).overrideSeed=true; } break;
					
					case 22: if(mainState.CanChangeCandyType(index)) { mainState.GetCandy(index).type = Match3.CandyType.Green; mainState.GetCandy(index).overrideSeed=true; } break;
					
					case 23: if(mainState.CanChangeCandyType(index)) { mainState.GetCandy(index).type = Match3.CandyType.Blue; mainState.GetCandy(index).overrideSeed=true; } break;
					
					case 24: if(mainState.CanChangeCandyType(index)) { mainState.GetCandy(index).type = Match3.CandyType.Purple; mainState.GetCandy(index).overrideSeed=true; } break;
					
					// Collectable brushes set a fixed colour, and only on non-boundary cells.
					case 25: 
						
						if(!mainState.IsBoundary(index)) {
							
							mainState.GetCandy(index).type = Match3.CandyType.Red;
							
							mainState.GetCandy(index).modifier = Match3.CandyModifier.Collectable;
							
						}
						
						break;
						
						
					case 26: 
						
						if(!mainState.IsBoundary(index)) {
							
							mainState.GetCandy(index).type = Match3.CandyType.Orange;
							
							mainState.GetCandy(index).modifier = Match3.CandyModifier.Collectable;
							
						}
						
						break;
						
					case 27: 
						
						if(!mainState.IsBoundary(index)) {
							
							mainState.GetCandy(index).type = Match3.CandyType.Yellow;
							
							mainState.GetCandy(index).modifier = Match3.CandyModifier.Collectable;
							
						}
						
						break;
						
					case 28: 
						
						if(!mainState.IsBoundary(index)) {
							
							mainState.GetCandy(index).type = Match3.CandyType.Green;
							
							mainState.GetCandy(index).modifier = Match3.CandyModifier.Collectable;
							
						}
						
						break;
						
					case 29: 
						
						if(!mainState.IsBoundary(index)) {
							
							mainState.GetCandy(index).type = Match3.CandyType.Blue;
							
							mainState.GetCandy(index).modifier = Match3.CandyModifier.Collectable;
							
						}
						
						break;
						
					case 30: 
						
						if(!mainState.IsBoundary(index)) {
							
							mainState.GetCandy(index).type = Match3.CandyType.Purple;
							
							mainState.GetCandy(index).modifier = Match3.CandyModifier.Collectable;
							
						}
						
						break;
						
					// Collectable2 brushes, in three colours only.
					case 31: 
						
						if(!mainState.IsBoundary(index)) {
							
							mainState.GetCandy(index).type = Match3.CandyType.Red;
							
							mainState.GetCandy(index).modifier = Match3.CandyModifier.Collectable2;
							
						}
						
						break;
						
						
					case 32: 
						
						if(!mainState.IsBoundary(index)) {
							
							mainState.GetCandy(index).type = Match3.CandyType.Orange;
							
							mainState.GetCandy(index).modifier = Match3.CandyModifier.Collectable2;
							
						}
						
						break;
						
					case 33: 
						
						if(!mainState.IsBoundary(index)) {
							
							mainState.GetCandy(index).type = Match3.CandyType.Yellow;
							
							mainState.GetCandy(index).modifier = Match3.CandyModifier.Collectable2;
							
						}
						
						break;
						
					// Gobstopper spawn variant. It uses the same boundary-at-y+1 and
					// no-portal-exit test as brush 9. Brush 35 also allows ingredients, and 36,
					// 40, 41, 42 and 48 each allow one other spawn kind.
					case 34: pos = new Match3.Int2(index.x, index.y+1);
						
						if(mainState.IsBoundary(pos) && !mainState.GetMask(index).isPortalAbove) {
						
							mainState.GetMask(index).isSpawnPoint = true;
							
							mainState.GetMask(index).canSpawnGobstoppers = true;
							
							mainState.GetMask(index).canSpawnIngredients = false;
							
							mainState.GetMask(index).canSpawnGobstoppers100 = false;
							
							mainState.GetMask(index).canSpawnCookies = false;
							
							mainState.GetMask(index).canSpawnEggs = false;
							
							mainState.GetMask(index).canSpawnBombs = false;

							mainState.GetMask(index).canSpawnMarshmallows = false;
							
						}
						
						break;
						
					case 35: pos = new Match3.Int2(index.x, index.y+1);
						
						if(mainState.IsBoundary(pos) && !mainState.GetMask(index).isPortalAbove) {
						
							mainState.GetMask(index).isSpawnPoint = true;
							
							mainState.GetMask(index).canSpawnGobstoppers = true;
							
							mainState.GetMask(index).canSpawnIngredients = true;
							
							mainState.GetMask(index).canSpawnGobstoppers100 = false;
							
							mainState.GetMask(index).canSpawnCookies = false;
							
							mainState.GetMask(index).canSpawnEggs = false;
							
							mainState.GetMask(index).canSpawnBombs = false;

							mainState.GetMask(index).canSpawnMarshmallows = false;
							
						}
						
						break;
						
					case 36: pos = new Match3.Int2(index.x, index.y+1);
						
						if(mainState.IsBoundary(pos) && !mainState.GetMask(index).isPortalAbove) {
						
							mainState.GetMask(index).isSpawnPoint = true;
							
							mainState.GetMask(index).canSpawnGobstoppers = false;
							
							mainState.GetMask(index).canSpawnIngredients = false;
							
							mainState.GetMask(index).canSpawnGobstoppers100 = true;
							
							mainState.GetMask(index).canSpawnCookies = false;
							
							mainState.GetMask(index).canSpawnEggs = false;
							
							mainState.GetMask(index).canSpawnBombs = false;

							mainState.GetMask(index).canSpawnMarshmallows = false;
							
						}
						
						break;

					// Modifier-only brushes (37 to 39 and 43 to 47). They keep the cell's type and
					// skip boundary cells.
					case 37: 
						
						if(!mainState.IsBoundary(index)) {
							
							mainState.GetCandy(index).modifier = Match3.CandyModifier.IceBomb;
							
						}
						
						break;
						
					case 38: 
						
						if(!mainState.IsBoundary(index)) {
							
							mainState.GetCandy(index).modifier = Match3.CandyModifier.EmptyCell;
							
						}
						
						break;
						
					case 39: 
						
						if(!mainState.IsBoundary(index)) {
							
							mainState.GetCandy(index).modifier = Match3.CandyModifier.Egg;
							
						}
						
						break;
						
					case 40: pos = new Match3.Int2(index.x, index.y+1);
						
						if(mainState.IsBoundary(pos) && !mainState.GetMask(index).isPortalAbove) {
						
							mainState.GetMask(index).isSpawnPoint = true;
							
							mainState.GetMask(index).canSpawnGobstoppers = false;
							
							mainState.GetMask(index).canSpawnIngredients = false;
							
							mainState.GetMask(index).canSpawnGobstoppers100 = false;
							
							mainState.GetMask(index).canSpawnCookies = true;
							
							mainState.GetMask(index).canSpawnEggs = false;
							
							mainState.GetMask(index).canSpawnBombs = false;

							mainState.GetMask(index).canSpawnMarshmallows = false;
							
						}
						
						break;
						
					case 41: pos = new Match3.Int2(index.x, index.y+1);
						
						if(mainState.IsBoundary(pos) && !mainState.GetMask(index).isPortalAbove) {
						
							mainState.GetMask(index).isSpawnPoint = true;
							
							mainState.GetMask(index).canSpawnGobstoppers = false;
							
							mainState.GetMask(index).canSpawnIngredients = false;
							
							mainState.GetMask(index).canSpawnGobstoppers100 = false;
							
							mainState.GetMask(index).canSpawnCookies = false;
							
							mainState.GetMask(index).canSpawnEggs = true;
							
							mainState.GetMask(index).canSpawnBombs = false;

							mainState.GetMask(index).canSpawnMarshmallows = false;
							
						}
						
						break;
						
					case 42: pos = new Match3.Int2(index.x, index.y+1);
						
						if(mainState.IsBoundary(pos) && !mainState.GetMask(index).isPortalAbove) {
						
							mainState.GetMask(index).isSpawnPoint = true;
							
							mainState.GetMask(index).canSpawnGobstoppers = false;
							
							mainState.GetMask(index).canSpawnIngredients = false;
							
							mainState.GetMask(index).canSpawnGobstoppers100 = false;
							
							mainState.GetMask(index).canSpawnCookies = false;
							
							mainState.GetMask(index).canSpawnEggs = false;
							
							mainState.GetMask(index).canSpawnBombs = true;

							mainState.GetMask(index).canSpawnMarshmallows = false;
							
						}
						
						break;
						
					case 43: 
						
						if(!mainState.IsBoundary(index)) {
							
							mainState.GetCandy(index).modifier = Match3.CandyModifier.BoardBomb;
							
						}
						
						break;
						
					case 44: 
						
						if(!mainState.IsBoundary(index)) {
							
							mainState.GetCandy(index).modifier = Match3.CandyModifier.Wildcard;
							
						}
						
						break;

					case 45: 
						
						if(!mainState.IsBoundary(index)) {
							
							mainState.GetCandy(index).modifier = Match3.CandyModifier.MetalWall;
							
						}
						
						break;

					case 46: 
						
						if(!mainState.IsBoundary(index)) {
							
							mainState.GetCandy(index).modifier = Match3.CandyModifier.Marshmallow;
							
						}
						
						break;

					case 47: 
						
						if(!mainState.IsBoundary(index)) {
							
							mainState.GetCandy(index).modifier = Match3.CandyModifier.SugarCube;
							
						}
						
						break;

					case 48: pos = new Match3.Int2(index.x, index.y+1);
						
						if(mainState.IsBoundary(pos) && !mainState.GetMask(index).isPortalAbove) {
						
							mainState.GetMask(index).isSpawnPoint = true;
							
							mainState.GetMask(index).canSpawnGobstoppers = false;
							
							mainState.GetMask(index).canSpawnIngredients = false;
							
							mainState.GetMask(index).canSpawnGobstoppers100 = false;
							
							mainState.GetMask(index).canSpawnCookies = false;
							
							mainState.GetMask(index).canSpawnEggs = false;
							
							mainState.GetMask(index).canSpawnBombs = false;

							mainState.GetMask(index).canSpawnMarshmallows = true;
							
						}
						
						break;
						
						
						
				}
				
			} else {
				
				// Erase first tries a brush-specific undo: spawn and exit brushes clear those
				// flags, an iced cell is unfrozen, the jelly brush steps jelly down, and the
				// portal brush removes a nearby portal. If none of these changed anything, the
				// general chain further down removes one layer.
				bool hasBeenUnSet = false;
				
				// These numbers are the exit brush and every spawn-point brush.
				if(selectedIndex==8 || selectedIndex==9 || selectedIndex==10
				   || selectedIndex==34 || selectedIndex==35 || selectedIndex==36
				   || selectedIndex==40 || selectedIndex==41 || selectedIndex==42) {
					
					if(mainState.GetMask(index).isExit || mainState.GetMask(index).isSpawnPoint) {
						
						hasBeenUnSet = true;
							
						mainState.GetMask (index).isExit = false;
						
						mainState.GetMask (index).isSpawnPoint = false;
						
						mainState.GetMask (index).canSpawnIngredients = false;
						
						mainState.GetMask (index).canSpawnGobstoppers=false;
						
						mainState.GetMask (index).canSpawnGobstoppers100 = false;
						
						mainState.GetMask(index).canSpawnCookies = false;
						
						mainState.GetMask (index).canSpawnEggs = false;
	
						mainState.GetMask (index).canSpawnBombs = false;
						
						mainState.GetMask(index).canSpawnMarshmallows = false;
						
					}
					
				} else if(mainState.IsIce(index)) {
					
					// Ice is checked before the jelly and portal brushes, so right-clicking an
					// iced cell with those brushes unfreezes it first.
					mainState.UnFreeze (index);
					
					hasBeenUnSet = true;
					
				} else if(selectedIndex==6) {
					
					if(mainState.GetMask (index).type == Match3.MaskType.Jelly2) {
						
						mainState.GetMask(index).type = Match3.MaskType.Jelly1;
						
						hasBeenUnSet = true;
						
					} else if (mainState.GetMask (index).type == Match3.MaskType.Jelly1) {
						
						mainState.GetMask(index).type = Match3.MaskType.None;
						
						hasBeenUnSet = true;
						
					}
					
				} else if(selectedIndex==7) {
					
					// A half-placed entrance is removed before the clicked cell is looked at.
					if(setPortalExit) {
						
						DestroyPortal(portalEntrance);
						
						setPortalExit = false;
						
					}
					
					// When the clicked cell is a boundary, the cell at y-1 is checked and then the
					// cell at y+1. For example, boundary (2,4) checks (2,3), then (2,5).
					pos = new Match3.Int2(index.x, index.y);
					
					if(mainState.IsBoundary(index)) {
						
						pos.y-=1;
						
					}
					
					if(mainState.GetMask(pos).isPortalAbove || mainState.GetMask(pos).isPortalBelow) {
					
						DestroyPortal(pos);
					
						hasBeenUnSet = true;
					}
					
					if(!hasBeenUnSet) {
						
						if(mainState.IsBoundary(index)) {
							
							pos.y+=2;
							
						}
					
						if(mainState.GetMask(pos).isPortalAbove || mainState.GetMask(pos).isPortalBelow) {
					
							DestroyPortal(pos);
							
							hasBeenUnSet = true;
						}
					}
					
				}
				
				// General undo, taking the first case that applies. A boundary clears the spawn at
				// y-1 and the exit at y+1, removing portals there, then becomes a plain cell.
				// Meringe3 steps to Meringe2 and then to Meringe. An empty Meringe gets a candy
				// back. Cells that cannot change type lose their modifier. Any other modifier is
				// cleared. Jelly steps down. Last, a hand-set colour reverts to the seed colour.
				if(!hasBeenUnSet) {
					
					if(mainState.IsBoundary(index)) {
						
						pos = new Match3.Int2(index.x, index.y-1);
						
						if(!mainState.IsBoundary(pos)) {
						
							mainState.GetMask (pos).isSpawnPoint = false;
						
							mainState.GetMask (pos).canSpawnIngredients = false;
							
							if(mainState.GetMask(pos).isPortalAbove) {
						
								DestroyPortal (pos);
								
							}
						
						}
					
						pos.y+=2;
					
						if(!mainState.IsBoundary(pos)) {
						
							mainState.GetMask (pos).isExit = false;
							
							if(mainState.GetMask(pos).isPortalBelow) {
						
								DestroyPortal (pos);
								
							}
						}
					
						mainState.GetMask(index).type = Match3.MaskType.None;
						
					} else if(mainState.GetCandy(index).modifier==Match3.CandyModifier.Meringe3) {	// can alter meringe
						
						mainState.GetCandy(index).modifier = Match3.CandyModifier.Meringe2;
						
					} else if(mainState.GetCandy(index).modifier==Match3.CandyModifier.Meringe2) {
						
						mainState.GetCandy(index).modifier = Match3.CandyModifier.Meringe;
						
					} else if(mainState.GetCandy(index).modifier==Match3.CandyModifier.Meringe 
							  && mainState.GetCandy(index).type==Match3.CandyType.None) {
						
						// The seed colour is restored when there is one. Otherwise the cell falls
						// back to red, and red also becomes its seed.
						if(mainState.GetCandy(index).seedType != Match3.CandyType.None) {
							
							mainState.GetCandy(index).type = mainState.GetCandy(index).seedType;
							
							mainState.GetCandy(index).overrideSeed=false;
							
						}else {
							
							mainState.GetCandy(index).type = Match3.CandyType.Red;
							
							mainState.GetCandy(index).seedType = Match3.CandyType.Red;
							
							mainState.GetCandy(index).overrideSeed=false;
							
						}
						
					} else if (!mainState.CanChangeCandyType(index)) {			// impossible states
						
						// Switches on the cell's colour to lower the matching ingredient count.
						// For example, an orange ingredient lowers nIngredient2 by one before the
						// cell becomes a plain candy of its seed colour, or red.
						switch(mainState.GetCandy(index).type) {
								
								case Match3.CandyType.Red: data.nIngredient1 -= 1; break;
								
								case Match3.CandyType.Orange: data.nIngredient2 -= 1; break;
								
								case Match3.CandyType.Yellow: data.nIngredient3 -= 1; break;
								
						}
						
						mainState.GetCandy(index).modifier = Match3.CandyModifier.None;
						
						if(mainState.GetCandy(index).seedType != Match3.CandyType.None) {
							mainState.GetCandy(index).type = mainState.GetCandy(index).seedType;
						}else {
							mainState.GetCandy(index).type = Match3.CandyType.Red;
						}
						
					} else if(mainState.GetCandy(index).modifier != Match3.CandyModifier.None) {
						
						// Clearing a modifier from an empty cell also gives it the seed colour, or
						// red, so the cell is not left empty.
						mainState.GetCandy(index).modifier = Match3.CandyModifier.None;
						
						if(mainState.GetCandy(index).type == Match3.CandyType.None) {
							if(mainState.GetCandy(index).seedType != Match3.CandyType.None) {
								mainState.GetCandy(index).type = mainState.GetCandy(index).seedType;
							}else {
								mainState.GetCandy(index).type = Match3.CandyType.Red;
							}
						}
						
					} else if (mainState.GetMask(index).type == Match3.MaskType.Jelly2) {		// walk backwards from jelly2
						
						mainState.GetMask(index).type = Match3.MaskType.Jelly1;
						
					} else if (mainState.GetMask(index).type != Match3.MaskType.None) {			// walk backwards from jelly1
						
						mainState.GetMask(index).type = Match3.MaskType.None;
						
					} else if (mainState.GetCandy(index).type != mainState.GetCandy(index).seedType 
							   || mainState.GetCandy(index).overrideSeed == true) {											// revert to basic
						
						// If the cell has no seed colour, its current colour becomes the seed
						// instead. In both branches hasMoved and overrideSeed are cleared.
						if(mainState.GetCandy(index).seedType!=Match3.CandyType.None) {
						
							mainState.GetCandy(index).type = mainState.GetCandy(index).seedType;
							
							mainState.GetCandy(index).hasMoved = false;
							
							mainState.GetCandy(index).overrideSeed=false;
							
						} else {
							
							mainState.GetCandy(index).seedType = mainState.GetCandy(index).type;
							
							mainState.GetCandy(index).hasMoved = false;
							
							mainState.GetCandy(index).overrideSeed=false;
						}
						
					}
					
				}
				
			}
			
			UpdateLevel ();
			
		}
		
	}
	
	/// <summary>
	/// Unlinks the portal at pos and its partner. Whichever link directions pos holds, the partner
	/// loses both flags and both links, and pos loses the matching flag and link, which are reset
	/// to (-1, -1). An invalid pos skips the clearing, but UpdateLevel still runs, so every call
	/// ends with a recount and redraw.
	/// </summary>
	void DestroyPortal (Match3.Int2 pos) {
		
		if(mainState.IsValidIndex(pos)) {
		
		if(mainState.GetMask(pos).isPortalAbove) {
			
			if(mainState.IsValidIndex(mainState.GetMask(pos).portalAbove)) {
				
				mainState.GetMask(mainState.GetMask(pos).portalAbove).isPortalBelow = false;
				
				mainState.GetMask(mainState.GetMask(pos).portalAbove).isPortalAbove = false;
				
				mainState.GetMask(mainState.GetMask(pos).portalAbove).portalAbove = new Match3.Int2(-1, -1);
				
				mainState.GetMask(mainState.GetMask(pos).portalAbove).portalBelow = new Match3.Int2(-1, -1);
			
			}
			
			mainState.GetMask(pos).portalAbove = new Match3.Int2(-1, -1);
			
			mainState.GetMask(pos).isPortalAbove = false;
			
		}
		
		if(mainState.GetMask(pos).isPortalBelow) {
			
			if(mainState.IsValidIndex(mainState.GetMask(pos).portalBelow)) {
				
				mainState.GetMask(mainState.GetMask(pos).portalBelow).isPortalBelow = false;
				
				mainState.GetMask(mainState.GetMask(pos).portalBelow).isPortalAbove = false;
				
				mainState.GetMask(mainState.GetMask(pos).portalBelow).portalAbove = new Match3.Int2(-1, -1);
				
				mainState.GetMask(mainState.GetMask(pos).portalBelow).portalBelow = new Match3.Int2(-1, -1);
				
			}
			
			mainState.GetMask(pos).portalBelow = new Match3.Int2(-1, -1);
			
			mainState.GetMask(pos).isPortalBelow = false;
			
			}
			
		}
		
		UpdateLevel ();
		
	}
	
	/// <summary>
	/// index -1 parks the highlight at x -100, away from the brush buttons. Any other value must be
	/// a valid index into buttons, and the current z is kept.
	/// </summary>
	void SetupHighlight (int index) {
		
		Vector3 t = new Vector3(-100.0f, 0, highlight.position.z);
		
		if(index>-1)
		t = new Vector3(buttons[index].position.x, buttons[index].position.y, highlight.position.z);
		
		highlight.position = t;
		
	}
	
	/// <summary>
	/// Returns the brush button nearest to the cursor in world x and y, ignoring z, or -1 when the
	/// nearest is farther than buttonRadius, 0.065. For example, 0.05 away selects that button and
	/// 0.07 returns -1. Both mouse-down and mouse-up call it, and a hit on any brush other than 7
	/// while an exit is pending removes the half-made portal.
	/// </summary>
	int CheckButtons () {
		
		float closest = 100.0f;
		
		int i = -1;
		
		for(int j=0;j<buttons.Length;j++) {
			
			Vector3 p = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			
			p.z = 0;
			
			Vector3 b = buttons[j].position;
			
			b.z = 0;
			
			float m = (p-b).magnitude;
			
			if(m<closest) {
				
				closest = m;
				
				i = j;
				
			}
			
		}
		
		if(closest>buttonRadius) {
			
			i=-1;
			
		} else if(setPortalExit && i != 7) {
			
			setPortalExit=false;
			
			DestroyPortal (portalEntrance);
			
		}
		
		return i;
		
	}
	
	/// <summary>
	/// The same nearest-button search over objectiveButtons, with the same 0.065 radius and -1 for
	/// a miss. Unlike CheckButtons, it changes nothing else.
	/// </summary>
	int ObjectiveButtons () {
		
		float closest = 100.0f;
		
		int i = -1;
		
		for(int j=0;j<objectiveButtons.Length;j++) {
			
			Vector3 p = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			
			p.z = 0;
			
			Vector3 b = objectiveButtons[j].position;
			
			b.z = 0;
			
			float m = (p-b).magnitude;
			
			if(m<closest) {
				
				closest = m;
				
				i = j;
				
			}
			
		}
		
		if(closest>buttonRadius) {
			
			i=-1;
			
		}
		
		return i;
		
	}
	
	/// <summary>
	/// The session file is written even when the save is then refused as too soon. The passed
	/// filename is replaced: the level always goes to path + "currentLevel.txt", then to a backup
	/// named by day, month and year, so saves on the same day overwrite one backup. The saving
	/// notice appears only when no bot is active. canSave blocks further saves for 0.5 s.
	/// </summary>
	void SaveLevel (string filename) {
		
		SaveSessionFile ();

		if(!canSave) {
			
			Debug.LogWarning ("Saving files too quickly! Try again later");
			
			return;
			
		}
		
		if(!isBotActive) {
			
			savingPopup=true;
			
			Invoke ("RemoveTip", 0.75f);
			
		}
		
		// save currentLevel.txt as the last loaded level
		// so prefabs can read it
		
		filename = path + "currentLevel.txt";
		
		FileManager.Save(filename, ref mainState, ref data);
		
		// also save the level as a backup
		// with level<d>_<m>_<yyyy>.txt
		
		string bakFilename = path+"level"+System.DateTime.Today.Day+"_"+System.DateTime.Today.Month+"_"+System.DateTime.Today.Year+".txt";
		
		FileManager.Save(bakFilename, ref mainState, ref data);
		
		canSave = false;
		
		Invoke ("ReImportLevelData", 0.5f);
		
	}
	
	/// <summary>
	/// Records the name and writes the session file. It then always reads "currentLevel" from the
	/// save path into mainState and data. The filename argument only sets lastLoadedLevel and
	/// lastFilePath. The final recount and redraw refresh the ingredient minima and basin icons for
	/// the loaded data.
	/// </summary>
	void LoadLevel (string filename) {
		
		lastLoadedLevel = filename;

		SaveSessionFile ();
		
		string tmp = string.Empty;
		
		FileManager.Load ("currentLevel", FileManager.GetSavePath(), ref mainState, ref data, ref tmp);
		
		lastFilePath = FileManager.GetSavePath() + filename + ".txt";
	
		CountCellTypes ();
		
		UpdateLevel ();
		
	}
	
	/// <summary>
	/// Called 0.5 s after a save to allow saving again.
	/// </summary>
	void ReImportLevelData () {
		
		canSave = true;
		
	}
	
	/// <summary>
	/// Removes the last four characters, so "level.txt" becomes "level". An empty string stays
	/// empty, and any other input needs at least four characters.
	/// </summary>
	string StripExtension (string input) {
		
		string str = string.Empty;
		
		if(input.Length>0) {
			
			str=input.Substring(0, input.Length-4);
			
		}
		
		return str;
		
	}
	
	/// <summary>
	/// Prepares one bot run or one replay. It starts a fresh seed sequence, removes a pending
	/// portal, deselects the brush, leaves edit mode and saves the level. It then resets the
	/// counters, allocates the result arrays for at least one game and starts RunBot after 0.5 s.
	/// isSaving stays set, greying the play button, until StartPlaying or StopPlaying clears it.
	/// </summary>
	void SetupBot () {
		
		mainState.ResetBotSeed();
		
		isBotActive = true;
		
		if(setPortalExit) {
			
			DestroyPortal(portalEntrance);
			
			setPortalExit=false;
			
		}
		
		selectedIndex = -1;
		
		SetupHighlight (selectedIndex);
		
		isInEditMode = false;
		
		isSaving = true;
		
		if (lastFilePath != string.Empty) {
			
				SaveLevel (lastFilePath);
				
			}
		
		botIteration = 0;
		
		botIndex = 0;

		nBotIterations = Mathf.Max (nBotIterations, 1);

		botScores = new int[nBotIterations];

		botMovesRequired = new int[nBotIterations];
		
		botSeeds = new int[nBotIterations];

		botHumanRatio = new float[nBotIterations];

		mainState.PauseSlowBot(true);
		
		Invoke ("RunBot", 0.5f);
		
	}
	
	/// <summary>
	/// Called once per finished bot game. It reloads the saved level so the next game starts from
	/// the same layout. In fast mode a win (winAt &gt; 0) always updates botMinMoves, but it is
	/// stored only if its human share passes botMinHuman. For example, 5 human moves out of 20 is
	/// 25 %, which a 30 % minimum rejects. When the run ends, the statistics are computed over the
	/// kept wins and StopPlaying follows after 0.5 s; otherwise the next game starts on the next
	/// frame.
	/// </summary>
	public void BotFinished (int winAt, int winScore, int winSeed, int winHumanMoves) {
		
		mainState.EnableInput(false);
		
		isInEditMode = false;
		
		isLoading = true;
		
		if (lastFileName != string.Empty) {
			LoadLevel (lastFileName);
		}
		
		if(winAt>0 && !slowBot) {
			
			if(winAt<botMinMoves || botMinMoves == 0) {
				
				botMinMoves = winAt;
				
			}

			float humanPercent = (1f*winHumanMoves/winAt*100f);

			if(humanPercent >= botMinHuman) {

				botMovesRequired[botIndex] = winAt;
				
				botScores[botIndex] = winScore;
				
				botSeeds[botIndex] = winSeed;

				botHumanRatio[botIndex] = humanPercent;
				
				botIndex++;

			}
			
		}

		
		
		botIteration++;
		
		// && binds tighter than ||, so this reads (all games played && not a replay) || bot
		// stopped. A slow replay therefore ends here only once isBotActive is false.
		if(botIteration >= nBotIterations && !slowBot || !isBotActive) {
			
			if(isBotActive) {
				
				isBotDone = true;
				
				isSummary = true;
				
				botMeanMoves = MathHelper.Mean (botMovesRequired, botIndex);
				
				botStdMoves = MathHelper.Std (botMovesRequired, botIndex);
				
				botMeanScore = MathHelper.Mean (botScores, botIndex);
				
				botMinMoves = MathHelper.MinMovesMaxScore (botMovesRequired, botScores, botIndex);
				
				botMinIndex = MathHelper.MinMovesMaxScoreIndex (botMovesRequired, botScores, botIndex);
				
				// Rounds to the nearest ten: 12346 becomes 1234.6, then 1235, then 12350.
				botBestGameScore = Mathf.RoundToInt(1f*botScores[botMinIndex]/10f)*10;
				
				botBestBotSeed = botSeeds[botMinIndex];

				botBestGameHuman = botHumanRatio[botMinIndex];
				
				// Copies made now survive the reallocation when SetupBot starts a replay from the
				// summary.
				botMovesRequired2 = new int[botMovesRequired.Length];
				
				botScores2 = new int[botScores.Length];
				
				botSeeds2 = new int[botSeeds.Length];
				
				botMovesRequired.CopyTo (botMovesRequired2, 0);
				
				botScores.CopyTo (botScores2, 0);
				
				botSeeds.CopyTo (botSeeds2, 0);
				
				}
			
			Invoke ("StopPlaying", 0.5f);
			
		} else {
			
			runBotNextFrame = true;
			
		}
		
	}
	
	// GUI METHODS
	
	void OnGUI () {
		
		// Each pass draws the toolbar, then the basic or advanced panel. At most one popup
		// follows, in this priority: save prompt, saving notice, bot progress, summary. Replay
		// controls are drawn on top whenever slowBot is set.
		DrawMainButtons ();
		
		if(!advancedTab) {
			
			DrawBasicGUI ();
			
		} else {
			
			DrawAdvancedGUI ();
			
		}
		
		if(promptUserToSave) {
			
			DrawSavePopup ();
			
			} else if (savingPopup) {

			DrawSavingPopup ();

		} else if(isBotActive) {
			
			DrawBot ();
			
		} else if (isSummary) {
			
			DrawSummary ();
			
		}
		
		if(slowBot) {

			DrawBotReplay ();

		}
		
	}
	
	/// <summary>
	/// Draws the replay strip along the bottom, sized from t, the smaller of the width and 0.75 of
	/// the height. The close button returns to edit mode, reloads, and sets botIndex to 1 and
	/// isSummary so the summary reopens after StopPlaying. The progress bar is GetBotMove() /
	/// replayMoves clamped to 0.01–1: move 12 of 30 gives 0.4 and a bar 0.3t wide. The rewind,
	/// play, pause and step buttons follow left to right, each drawn over a white square inset by
	/// px.
	/// </summary>
	void DrawBotReplay () {
		
		float t = Mathf.Min (Screen.width, Screen.height*0.75f);
		
		Rect r;
		
		float fontSize = t*0.06f;
		
		float px = t*0.002f;
		
		r = new Rect(0, Screen.height*0.837f, t, Screen.height*0.163f);
		
		GUI.color = new Color(0.5f, 0.5f, 0.5f, 1f);
		
		GUI.DrawTexture(r, iconWhite);
		
		GUI.color = new Color (1f, 1f, 1f, 1f);
		
		GUI.Box(r, string.Empty);
		
		r.height*=0.25f;
		
		GUI.color = new Color(0,0,0,0.125f);
		
		// The title is drawn only in portrait.
		if(Screen.height>Screen.width) {

			GUI.Label (r, "BOT REPLAY", sty4);
			
		}
		
		GUI.color = new Color(1,1,1,1);
		
		r.x+=r.width-fontSize*1.25f;
		
		r.y+=fontSize*0.25f;
		
		r.width=fontSize;
		
		r.height=fontSize;
		
		if(GUI.Button(r, string.Empty)) {

			objectiveOffset0 = 0.0f;
			
			brushOffset0 = -0.0f;
			
			isBrushEnabled = true;
			
			hideBrushButton = true;
			
			isInEditMode = false;
			
			isBotActive = false;
			
			isLoading = true;
			
			mainState.StopBot ();
			
			levelState.StartEditMode ();
			
			if (lastFileName != string.Empty) {
				LoadLevel (lastFileName);
			}
			
			botIndex=1;
			
			isSummary=true;
			
			Invoke ("StopPlaying", 0.5f);
			
		}
		
		GUI.color = new Color(0,0,0,1);
		
		GUI.Label (r, "X", sty4);
		
		GUI.color = new Color(1,1,1,1);
		
		r = new Rect(t*0.125f, Screen.height*0.9f-t*0.05f, t*0.75f, t*0.05f);
		
		GUI.color = new Color(0.25f, 0.25f, 0.25f, 1f);
		
		GUI.DrawTexture(r, iconWhite);
		
		GUI.color = new Color (1f, 1f, 1f, 1f);
		
		r.x-=px;
		
		r.y-=px;
		
		r.width+=px*2;
		
		r.height+=px*2;
		
		GUI.Box(r, string.Empty);
		
		float move = Mathf.Clamp ((1f*mainState.GetBotMove()/replayMoves), 0.01f, 1.0f);
		
		r = new Rect(t*0.125f, Screen.height*0.9f-t*0.05f, t*0.75f*move, t*0.05f);

		r.x+=px;
		
		r.y+=px;
		
		r.height-=px*2;

		r.width-=px*2;
		
		GUI.color = new Color(0.5f, 0.75f, 1f, 1f);
		
		GUI.DrawTexture(r, iconWhite);
		
		GUI.color = new Color (1f, 1f, 1f, 1f);
		
		r = new Rect(t*0.125f, Screen.height*0.9f-t*0.05f, t*0.75f, t*0.05f);
		
		GUI.Label (r, string.Empty+mainState.GetBotMove()+"/"+replayMoves, sty4);

		r = new Rect(t*0.34f, Screen.height*0.92f, t*0.08f, t*0.08f);
		
		r.x+=px;
		
		r.y+=px;
		
		r.width-=px*2;
		
		r.height-=px*2;
		
		GUI.DrawTexture(r, iconWhite);
		
		r.x-=px;
		
		r.y-=px;
		
		r.width+=px*2;
		
		r.height+=px*2;
		
		// Rewind reloads and restarts the same replay. slowBot and slowBotSeed are still set, so
		// SetupBot replays the same game.
		if(GUI.Button(r, iconRewind)) {
			
			mainState.StopBot ();
			
			if (lastFileName != string.Empty) {
				LoadLevel (lastFileName);
			}
			
			botIndex=1;
			
			Invoke ("SetupBot", 0.5f);
			
		}
		
		r.x+=r.width;
		
		r.x+=px;
		
		r.y+=px;

		r.width-=px*2;
		
		r.height-=px*2;

		GUI.DrawTexture(r, iconWhite);
		
		r.x-=px;
		
		r.y-=px;
		
		r.width+=px*2;
		
		r.height+=px*2;
		
		if(GUI.Button(r, iconPlay)) {
			
			mainState.PauseSlowBot (false);
			
		}
		
		r.x+=r.width;
		
		r.x+=px;
		
		r.y+=px;
		
		r.width-=px*2;
		
		r.height-=px*2;
		
		GUI.DrawTexture(r, iconWhite);
		
		r.x-=px;
		
		r.y-=px;
		
		r.width+=px*2;
		
		r.height+=px*2;
		
		if(GUI.Button(r, iconPause)) {
			
			mainState.PauseSlowBot (true);
			
		}
		
		r.x+=r.width;
		
		r.x+=px;
		
		r.y+=px;
		
		r.width-=px*2;
		
		r.height-=px*2;
		
		GUI.DrawTexture(r, iconWhite);
		
		r.x-=px;
		
		r.y-=px;
		
		r.width+=px*2;
		
		r.height+=px*2;
		
		if(GUI.Button(r, iconIncrement)) {
			
			mainState.IncrementSlowBot ();
			
		}
		
		
	}
	
	/// <summary>
	/// Public restart. During normal play it reloads and starts play after 0.5 s, and during a slow
	/// replay it restarts the replay the same way the rewind button does.
	/// </summary>
	public void ReplayLevel () {
		
		if(!slowBot) {
		
		if (lastFileName != string.Empty) {
				LoadLevel (lastFileName);
			}
			
			Invoke ("StartPlaying", 0.5f);
			
		} else {
			
			mainState.StopBot ();
			
			if (lastFileName != string.Empty) {
				LoadLevel (lastFileName);
			}
			
			botIndex=1;
			
			Invoke ("SetupBot", 0.5f);
			
		}
		
	}
	
	/// <summary>
	/// Draws the bot summary from the backup arrays. "Games Won" counts the positive entries among
	/// the copies against nBotIterations. The best-game and mean lines show "-" when no win was
	/// kept. Up to seven kept games are listed as buttons that replay that game. The Watch Game
	/// button replays the best game.
	/// </summary>
	void DrawSummary () {
		
		Rect r;
		
		float t = Mathf.Min(Screen.width, Screen.height);
		
		float px = t*0.002f;
		
		float fontSize = t*0.06f;
		
		r = new Rect(t*0.1f, Screen.height*0.26f, t*0.8f, Screen.height*0.5f);
		
		GUI.color = new Color(0.5f, 0.5f, 0.5f, 1f);
		
		GUI.DrawTexture(r, iconWhite);
		
		GUI.color = new Color (1f, 1f, 1f, 1f);
		
		r.x-=px;
		
		r.y-=px;
		
		r.width+=px*2;
		
		r.height+=px*2;
		
		GUI.Box(r, string.Empty);
		
		r.x+=r.width-fontSize*1.25f;
		
		r.y+=fontSize*0.25f;
		
		r.width=fontSize;
		
		r.height=fontSize;
		
		if(GUI.Button(r, string.Empty)) {
			
			isSummary = false;
			
		}
		
		GUI.color = new Color(0,0,0,1);
		
		GUI.Label (r, "X", sty4);
		
		GUI.color = new Color(1,1,1,1);
		
		r = new Rect(t*0.1f, Screen.height*0.26f, t*0.8f, Screen.height*0.05f);
		
		GUI.color = new Color(0,0,0,0.2f);
		
		GUI.Label (r, "SUMMARY OF BOT GAMES", sty4);
		
		GUI.color = new Color(1,1,1,1);
		
		r = new Rect(t*0.13f, Screen.height*0.26f, t*0.22f, Screen.height*0.03f);
		
		r.y+= r.height*2;
		
		GUI.Label (r, "Seed: ", sty2);
		
		r.x+= r.width;
		
		GUI.Label (r, string.Empty+Mathf.Round(data.seeds[0]), sty2);
		
		r.x-= r.width;
		
		r.y+= r.height;
		
		GUI.Label (r, "Games Won: ", sty2);
		
		r.x+= r.width;
		
		int pops = 0;

		for(int i=0;i<botMovesRequired2.Length;i++) {

			if(botMovesRequired2[i]>0)
			pops++;

		}

		GUI.Label (r, string.Empty+pops+"/"+Mathf.Round(nBotIterations), sty2);
		
		r.x-= r.width;
		
		r.y+= r.height;
		
		GUI.Label (r, "Best Game: ", sty2);
		
		r.y+= r.height;
		
		GUI.Label (r, "     Moves: ", sty2);
		
		r.x+= r.width;

		if(botIndex>0) {
		
			GUI.Label (r, string.Empty+Mathf.Round(botMinMoves), sty2);

		} else {
		
			GUI.Label (r, "-");
		}
		
		r.x-= r.width;
		
		r.y+= r.height;
		
		GUI.Label (r, "     Score: ", sty2);
		
		r.x+= r.width;
		
		if(botIndex>0) {
		
			GUI.Label (r, string.Empty+(botBestGameScore), sty2);

		} else {
			GUI.Label (r, "-");
		}
		
		r.x-= r.width;
		
		r.y+= r.height;
		
		GUI.Label (r, "     Human: ", sty2);
		
		r.x+= r.width;
		
		if(botIndex>0) {

			GUI.Label (r, string.Empty+(Mathf.Round(botBestGameHuman*10)/10f)+" %", sty2);
	
		} else {
			GUI.Label (r, "-");
		}
		
		r.x-= r.width;
		
		r.y+= r.height;
		
		GUI.Label (r, "Mean Moves: ", sty2);
		
		r.x+= r.width;
		
		if(botIndex>0) {

			GUI.Label (r, string.Empty+Mathf.Round(botMeanMoves)+"   (+/- "+Mathf.Round(botStdMoves)+")", sty2);

		} else {
			GUI.Label (r, "-");
		}
		
		r.x-= r.width;
		
		r.y+= r.height;
		
		GUI.Label (r, "Mean Score: ", sty2);
		
		r.x+= r.width;
		
		// Rounds the mean to thousands below 10000 and to ten-thousands otherwise: 8450 shows
		// 8000, 23600 shows 20000.
		int den = 10000;
		
		if(botMeanScore<den) 
		den/=10;
		
		if(botIndex>0) {

			GUI.Label (r, string.Empty+Mathf.Round(botMeanScore/den)*den, sty2);

		} else {
			GUI.Label (r, "-");
		}
		
		r.x-= r.width;
		
		r.y+= r.height*1.15f;
		
		r.height*=0.75f;
		
		// Rows move down only for kept games, so the listed buttons stay contiguous.
		for(int i=0;i<Mathf.Min (botMovesRequired2.Length, 7);i++) {
			
			if(botMovesRequired2[i]>0) {
				
				if(GUI.Button(r, "Moves: "+botMovesRequired2[i])) {
					
					ReplayGame (i);
					
				}
			
			r.x+= r.width;
			
			GUI.Label (r, "   Score: "+botScores2[i], sty2);
			
			r.x-= r.width;
				
			r.y+= r.height*1.15f;
			
			}
			
		}
		
		r = new Rect(t*0.349f, Screen.height*0.383f, t*0.18f, Screen.height*0.025f);
		
		// The button is dimmed when no win was kept, and the botIndex test below ignores its
		// clicks.
		if(botIndex == 0) {
			
			GUI.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
			
		}
		
		if(GUI.Button(r, "Watch Game") && botIndex > 0) {
			
			replayMoves = botMinMoves;
			
			levelState.SetObjectiveIcons ();
			
			isBrushEnabled = false;
			
			objectiveOffset0 = 0.5f;
			
			brushOffset0 = -0.5f;
			
			rowOffset = 0;
			
			isSummary = false;
			
			slowBot = true;
			
			slowBotSeed = botBestBotSeed;

			SetupBot ();
			
		}
		
		GUI.color = new Color(1,1,1,1);
		
	}
	
	/// <summary>
	/// Replays kept game i with its own seed and move count, hiding the brushes and sliding the
	/// panels as Watch Game does.
	/// </summary>
	void ReplayGame (int i) {
		
		replayMoves = botMovesRequired2[i];
		
		levelState.SetObjectiveIcons();
		
		isBrushEnabled = false;
		
		objectiveOffset0 = 0.5f;

		brushOffset0 = -0.5f;

		rowOffset = 0;

		isSummary = false;

		slowBot = true;

		slowBotSeed = botSeeds2[i];

		SetupBot ();
		
	}
	
	/// <summary>
	/// A button used as a centred notice. Clicking it has no effect, and RemoveTip hides it.
	/// </summary>
	void DrawSavingPopup () {

		Rect r = new Rect(Screen.width*0.5f-Screen.width*0.15f, Screen.height*0.5f - Screen.width*0.05f,
						  Screen.width*0.30f, Screen.width*0.1f);
	
		GUI.Button (r, "Saving ...");

	}

	/// <summary>
	/// Starts a full bot run in fast mode. The best move count and replay seed are reset, and the
	/// session is saved first. StopPlaying also invokes this 2 s after a calibration pass.
	/// </summary>
	void BotRunButtonPressed () {
		
		botMinMoves = 0;
		
		slowBot = false;
		
		slowBotSeed = 0;

		SaveSessionFile ();
		
		SetupBot ();
		
	}
	
	/// <summary>
	/// Sets isBotActive false before anything else, so the pending StopPlaying takes a
	/// non-calibration branch. A scheduled calibration rerun is cancelled, the bot is stopped and
	/// the level is reloaded.
	/// </summary>
	void BotStopButtonPressed () {
		
		isBotActive = false;
		
		checkBotOnFrame = false;
		
		CancelInvoke ("BotRunButtonPressed");
		
		mainState.StopBot ();
		
		LoadLevel (lastFileName);
		
		Invoke ("StopPlaying", 0.5f);
		
	}
	
	/// <summary>
	/// Draws the toolbar. hide converts objectiveOffset from world units to pixels as offset ×
	/// height / (2 × orthographicSize). During test play it is lowered by 3700 in landscape or 1900
	/// in portrait, and the rows are moved 75 px right in landscape. For example, offset 0.5,
	/// height 1000 and size 5 give 50 px; in landscape that becomes -3650, and -hide × 0.055 moves
	/// the buttons about 200 px down.
	/// </summary>
	void DrawMainButtons () {
		
		float minDim = Mathf.Min (Screen.width, Screen.height);
		
		float hide = objectiveOffset * Screen.height / 2f / Camera.main.orthographicSize;
		
		float extra = 0f;
		
		if(!isInEditMode && !isBotActive) {
			
			if(Screen.width>Screen.height) {
				extra += 75f;
				hide -= 3700f;
			} else {
				hide -= 1900;
			}
			
		}
		
		Rect r;
		
		float fontSize = 0;
		
		float px = minDim * 0.012f;
		
		// Outside edit mode the file buttons are tinted grey, and the && isInEditMode checks
		// ignore their clicks.
		if(!isInEditMode) {
			
			GUI.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
			
		}
		
		r = new Rect(minDim*0.025f + extra, minDim*0.035f - hide * 0.055f, minDim*0.06f, minDim*0.06f);
		
		if(GUI.Button (r, iconSave) && isInEditMode) {
			
			SaveFilePopup(false);
			
		}
		
		r.x+= r.width*1.1f;
		
		if(GUI.Button (r, iconOpen) && isInEditMode) {
			
			LoadFilePopup ();
			
		}
		
		if(!isInEditMode) {
			
			GUI.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
			
		}
		
		r.x+= r.width*1.1f;
		
		if(GUI.Button (r, iconNewFile) && isInEditMode) {
			
			promptUserToSave = true;
			
		}
		
		if(!isInEditMode) {
			
			GUI.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
			
		}
		
		GUI.color = new Color(1,1,1,1);
		
		
		
		
		
		
		// Second row, starting under the first at the same x.
		r = new Rect(minDim*0.025f + extra, r.y, minDim*0.06f, minDim*0.06f);
		
		r.y += r.height*1.1f;
		
		if(isBotActive) {
			
			GUI.color = new Color(0.65f, 0.65f, 0.65f, 0.5f);
			
		}
		
		if(isSaving || isLoading) {
			GUI.color = new Color(0.65f, 0.65f, 0.65f, 0.5f);
		}
		
		// Starts a test play. The brushes and objective panel slide away and the bot flag is
		// cleared. Any half-made portal is removed, then the level is saved and reloaded from
		// disk. StartPlaying follows 0.5 s later.
		if(isInEditMode) {
			
			if(GUI.Button (r, iconGreenPlay)) {
				
				if(showPreGamePopup) {
					
					inGameButtons.EnablePreGame(true);
				
				}
				
				levelState.EditorPlay ();
				
				levelState.ChangeOrientation ();
				
				levelState.SetObjectiveIcons();
				
				isBrushEnabled = false;

				hideBrushButton = false;
				
				objectiveOffset0 = 0.5f;
				
				brushOffset0 = -0.5f;
				
				rowOffset = 0;
				
				rows.localPosition=new Vector3(rows.localPosition.x, rowOffset, rows.localPosition.z);
				
				scrollDummy.localPosition = new Vector3(0, -1*rowOffset/maxRowOffset*maxScroll, 0);
				
				isBotActive = false;
				
				selectedIndex = -1;
				
				isInEditMode = false;
				
				isSaving = true;
				
				mainState.isBot = false;
				
				if(setPortalExit) {
					
					DestroyPortal(portalEntrance);
					
					setPortalExit = false;
					
				}
				
				SetupHighlight(selectedIndex);
				
				if (lastFilePath != string.Empty) {
					
					SaveLevel (lastFilePath);
					
					LoadLevel (lastFileName);
					
				}
				
				Invoke ("StartPlaying", 0.5f);
				
			}
			
		} else {
			
			// Returns from test play to edit mode; it does nothing while a bot runs. Pending
			// invokes on the board, the level state and the in-game buttons are cancelled, and the
			// level is reloaded from the last save. isInEditMode stays false until StopPlaying
			// sets it 0.5 s later.
			if(GUI.Button (r, iconEdit)) {
				
				inGameButtons.EnablePreGame(false);
				
				if(!isBotActive) {
				
					objectiveOffset0 = 0.0f;
					
					brushOffset0 = -0.0f;
					
					isBrushEnabled = true;

					hideBrushButton = true;
					
					isInEditMode = false;
					
					isBotActive = false;
					
					isLoading = true;
				
					mainState.EnableInput(false);
					
					levelState.StartEditMode ();
					
					mainState.CancelInvoke ();
					
					levelState.CancelInvoke ();
					
					inGameButtons.CancelInvoke();
					
					if (lastFileName != string.Empty) {
						LoadLevel (lastFileName);
					}
					
					Invoke ("StopPlaying", 0.5f);
					
				}
				
			}
			
			}
		
		GUI.color = new Color(1,1,1,1);
		
		r.x+= r.width*1.1f;
		
		GUI.color = new Color(1,1,1,1);

		// During test play this slot toggles the brush panel, sliding it to -0.5 when hidden. In
		// edit mode it holds the bot button, which shows the inert iconBot2 while a run is active.
		if(!hideBrushButton) {

		if(GUI.Button (r, iconBrush)) {
			
			if(!isBrushEnabled) {
				
				isBrushEnabled = true;
				
				brushOffset0 = 0;
				
			} else {
				
				isBrushEnabled = false;
				
				brushOffset0 = -0.5f;
				
			}
			
		}

		} else {

			if(!isInEditMode) {

				GUI.color = new Color(0.65f, 0.65f, 0.65f, 0.5f);

			}

			if(!isBotActive) {
			
				if(GUI.Button (r, iconBot) && isInEditMode) {
				
					BotRunButtonPressed ();
				
				}

			} else { 

				GUI.color = new Color(1,1,1,1);

				GUI.Button (r, iconBot2);

			}

		}
		
		r.x+= r.width*1.1f;
		
		// A yellow frame behind the settings icon marks the advanced tab as open.
		if(advancedTab && isInEditMode) {
			
			px = minDim*0.003f;
			
			GUI.color = new Color(1f, 1f, 0.5f, 1f);
			
			r.x+=px;
			
			r.y+=px;
			
			r.width-=px*2;
			
			r.height-=px*2;
			
			GUI.DrawTexture(r, iconWhite);
			
			r.x-=px;
			
			r.y-=px;
			
			r.width+=px*2;
			
			r.height+=px*2;
			
			GUI.color = new Color(1,1,1,1);
			
		}
		
		if(!isInEditMode) {
			
			GUI.color = new Color(0.65f, 0.65f, 0.65f, 0.5f);
			
		}
		
		// objectiveRows sits at y 2 while the advanced tab is open and at 0 otherwise.
		if(GUI.Button (r, iconSettings) && isInEditMode) {

			advancedTab = !advancedTab;
			
			if(advancedTab) {
				objectiveRows.localPosition = new Vector3(0, 2, 0);
			} else {
				objectiveRows.localPosition = new Vector3(0, 0, 0);
			}
			
		}
		
		
		
		if(isUserTryingToPlay && !promptUserToSave && !isSummary && !slowBot) {
			
			r = new Rect(0, Screen.height/2-minDim*0.1f, minDim, minDim*0.2f);
			
			GUI.color = new Color(0.5f, 0.5f, 0.5f, 1f);
			
			GUI.DrawTexture(r, iconWhite);
			
			GUI.color = new Color (1f, 1f, 1f, 1f);
			
			GUI.Box(r, string.Empty);
			
			GUI.Label(r, "Controls Disabled in Edit Mode!\n\nClick on the PLAY button to save and test the level", sty4);
			
		}
		
		if(setPortalExit) {
			
			r = new Rect(0, Screen.height*0.837f, minDim, Screen.height*0.163f);
			
			GUI.Box (r, string.Empty);
			
			GUI.Label (r, "Set Portal Exit", sty4);
		
		}
		
		// Numbers each portal pair while brush 7 is selected. For every entrance with a valid
		// partner, the same number p, starting at 1, is drawn in white by the entrance and in red
		// by the exit. Screen y is flipped because WorldToScreenPoint measures y from the bottom,
		// while GUI measures from the top.
		if(selectedIndex==7) {
			
			int p = 1;
			
			for(int i=0;i<portals.Count;i++) {
				
				Vector3 pos = mainState.IndexToWorld (portals[i] as Match3.Int2);
				
				Vector3 pix = Camera.main.WorldToScreenPoint (pos);
				
				fontSize = minDim*0.03f;
	
	if(mainState.GetMask(portals[i] as Match3.Int2).portalBelow != null
  		&& mainState.IsValidIndex (mainState.GetMask(portals[i] as Match3.Int2).portalBelow)) {
					r = new Rect(pix.x-fontSize*1f, Screen.height-pix.y+fontSize*1.5f, fontSize, fontSize);
				
					GUI.Label (r, string.Empty+p, sty);
				
					pos = mainState.IndexToWorld (mainState.GetMask(portals[i] as Match3.Int2).portalBelow);
				
					pix = Camera.main.WorldToScreenPoint (pos);
				
					r = new Rect(pix.x-fontSize*1f, Screen.height-pix.y-fontSize*2.5f, fontSize, fontSize);
					
					GUI.color = new Color(1f, 0f, 0, 1f);
				
					GUI.Label (r, string.Empty+p, sty);
				
					GUI.color = new Color(1,1,1,1);
				
					p++;
				
				}
				
			}
			
		}
		
	}

	/// <summary>
	/// Asks whether to save before starting a new level, over a dimmed backdrop. Four invisible
	/// buttons cover the area around the dialog, so clicking outside it acts like Cancel. Yes saves
	/// and resets 0.75 s later through SaveFilePopup(true), No resets at once, and both clear
	/// isBotDone.
	/// </summary>
	void DrawSavePopup () {
		
		float t = Mathf.Min (Screen.width, Screen.height);
		
		Rect r;
		
		float px = t*0.002f;

		r = new Rect(0-t*0.1f, 0-t*0.1f, t+t*0.2f, Screen.height+t*0.2f);
		
		GUI.color = new Color(0,0,0,0.5f);
		
		GUI.DrawTexture(r, iconWhite);
		
		GUI.color = new Color(1,1,1,1);
		
		px = t*0.003f;
		
		r = new Rect(t*0.5f-t*0.25f, Screen.height*0.5f-t*0.175f, t*0.5f, t*0.25f);
		
		GUI.DrawTexture(r, iconWhite);
		
		r = new Rect(r.x-px, r.y-px, r.width+px*2, r.height+px*2);
		
		GUI.Box(r, string.Empty);
		
		Rect r2 = new Rect(0, 0, t, r.y);
		
		if(GUI.Button(r2, string.Empty, sty2)) {
			
			promptUserToSave=false;
			
			isUserTryingToPlay=false;
			
		}
		
		r2 = new Rect(0, r.y+r.height, t, Screen.height-(r.y+r.height));
		
		if(GUI.Button(r2, string.Empty, sty2)) {
			
			promptUserToSave=false;
			
			isUserTryingToPlay=false;
			
		}
		
		r2 = new Rect(0, r.y, r.x, r.height);
		
		if(GUI.Button(r2, string.Empty, sty2)) {
			
			promptUserToSave=false;
			
			isUserTryingToPlay=false;
			
		}
		
		r2 = new Rect(r.x+r.width, r.y, r.x, r.height);
		
		if(GUI.Button(r2, string.Empty, sty2)) {
			
			promptUserToSave=false;
			
			isUserTryingToPlay=false;
			
		}
		
		r = new Rect(t*0.5f-t*0.25f, Screen.height*0.5f-t*0.175f, t*0.5f, t*0.125f);
		
		GUI.Label(r, "Save Changes?", sty4);
		
		r = new Rect(t*0.265f, Screen.height*0.49f, t*0.15f, t*0.08f);
		
		if(GUI.Button(r, "Yes")) {

			isBotDone = false;
			
			SaveFilePopup(true);
			
			promptUserToSave=false;
			
			isUserTryingToPlay=false;
			
		}
		
		r.x+= r.width + t*0.01f;
		
		if(GUI.Button(r, "No")) {
			
			isBotDone = false;
			
			ResetLevel();
			
			promptUserToSave=false;
			
			isUserTryingToPlay=false;
			
		}
		
		r.x+= r.width + t*0.01f;
		
		if(GUI.Button(r, "Cancel")) {
			
			promptUserToSave=false;
			
			isUserTryingToPlay=false;
			
		}
		
	}

	/// <summary>
	/// Draws the fast bot's progress panel, whose close button stops the run. The bar fill is
	/// botIteration / (nBotIterations - 1), clamped to 0.01–1. With calibration, the first run
	/// fills the left half and the run after it the right half: with 50 games at iteration 10, the
	/// fill is 0.204, shown as 0.102 while calibrating and 0.602 afterwards.
	/// </summary>
	void DrawBot () {
		
		if(!slowBot) {
		
		float t = Mathf.Min (Screen.width, Screen.height);
		
		Rect r;
		
		float px = t*0.002f;
		
		float fontSize = t*0.06f;
		
		r = new Rect(t*0.115f, Screen.height*0.45f-t*0.05f, t*0.77f, t*0.16f);
		
		GUI.color = new Color(0.5f, 0.5f, 0.5f, 1f);
		
		GUI.DrawTexture(r, iconWhite);
		
		GUI.color = new Color (1f, 1f, 1f, 1f);
		
		r.x-=px;
		
		r.y-=px;
		
		r.width+=px*2;
		
		r.height+=px*2;
		
		GUI.Box(r, string.Empty);
		
		r.x+=r.width-fontSize*1.25f;
		
		r.y+=fontSize*0.25f;
		
		r.width=fontSize;
		
		r.height=fontSize;
		
		if(GUI.Button(r, string.Empty)) {
			
			BotStopButtonPressed ();
			
		}
		
		GUI.color = new Color(0,0,0,1);
		
		GUI.Label (r, "X", sty4);
		
		GUI.color = new Color(1,1,1,1);
		
		r = new Rect(t*0.115f, Screen.height*0.45f-t*0.05f, t*0.77f, t*0.16f);
		
		r.height*=0.5f;
		
		if(botRunForFirstTime && calibrateBot) {
			
			GUI.Label (r, "Calibrating Bot", sty4);
			
		} else {
			
			string mm = "-";
			
			if(botMinMoves>0) {
				
				mm=string.Empty+botMinMoves+" Moves";
				
			}
			
			GUI.Label (r, "Running Bot\n Won: "+botIndex+"/"+nBotIterations+"    Best: "+mm, sty4);
			
		}
		
		r.y+=r.height*1.1f;
		
		r.x+=t*0.01f;
		
		r.width-=t*0.02f;
		
		r.height*=0.75f;
		
		GUI.color = new Color(0.25f, 0.25f, 0.25f, 1f);
		
		GUI.DrawTexture(r, iconWhite);
		
		GUI.color = new Color (1f, 1f, 1f, 1f);
		
		r.x-=px;
		
		r.y-=px;
		
		r.width+=px*2;
		
		r.height+=px*2;
		
		GUI.Box(r, string.Empty);
		
		float move = Mathf.Clamp ((1f*botIteration/(nBotIterations-1)), 0.01f, 1.0f);
		
		if(botRunForFirstTime && calibrateBot) {
			
			move *= 0.5f;
			
		} else if(botCalibrated && calibrateBot) {
			
			move *= 0.5f;
			
			move += 0.5f;
			
		}

		r.x+=px*2;
		
		r.y+=px*2;

		r.height-=px*4;
		
		r.width-=px*4;
		
		r.width*=move;

		GUI.color = new Color(0.5f, 0.75f, 1f, 1f);
		
		GUI.DrawTexture(r, iconWhite);
		
		GUI.color = new Color (1f, 1f, 1f, 1f);
		
		}
		
	}

	/// <summary>
	/// Applies an accepted colour or seed change. The board is regenerated from the seed and colour
	/// count, then saved and reloaded. The fields show as labels for the next 0.25 s, and the
	/// pending-apply time is cleared.
	/// </summary>
	void SaveLoad () {
		
			mainState.RandomizeArray (data.seeds[0], data.nColours);
			
			UpdateLevel ();
			
			SaveLevel (lastFilePath);
			
			LoadLevel (lastFileName);
			
			nextSeedUpdate = Time.time + 0.25f;
			
			applyNextSeedAt = 0;
			
	}
	
	/// <summary>
	/// Draws the objective counters and the basic level fields. Each field is rebuilt from data
	/// every pass, and text that does not parse becomes 0 before clamping. DataString shows 0 as an
	/// empty field, so clearing a field and leaving it empty both mean 0. The counters are placed
	/// at fractions of minDim and move up by hide as the panel slides out.
	/// </summary>
	void DrawBasicGUI () {
		
		bool enter = false;

		// Return is read from the GUI event here, because a focused text field can keep the key
		// from reaching the Input check in Update.
		if(Event.current.Equals(Event.KeyboardEvent("return"))) {

			enter = true;

		}
		
		float minDim = Mathf.Min (Screen.width, Screen.height);
		
		if(!isInEditMode) {
			
			GUI.color = new Color(1,1,1,0.35f);
			
		}
		
		Rect r;
		
		float fontSize = 0;
		
		string str = string.Empty;

		float hide = objectiveOffset * Screen.height / 2f / Camera.main.orthographicSize;

		fontSize = minDim*0.075f;
		
		r = new Rect(minDim*0.07f-fontSize/2, minDim*0.27f-fontSize/2-hide, fontSize, fontSize*0.75f);
		
		GUI.Label (r, "x"+data.nJelly, sty2);
		
		r = new Rect(minDim*0.19f-fontSize/2, minDim*0.27f-fontSize/2-hide, fontSize, fontSize*0.75f);
		
		GUI.Label (r, "x"+data.nIngredient2, sty2);
		
		r = new Rect(minDim*0.275f-fontSize/2, minDim*0.27f-fontSize/2-hide, fontSize, fontSize*0.75f);
		
		GUI.Label (r, "x"+data.nIngredient1, sty2);
		
		r = new Rect(minDim*0.375f-fontSize/2, minDim*0.27f-fontSize/2-hide, fontSize, fontSize*0.75f);
		
		GUI.Label (r, "x"+data.nIngredient3, sty2);

		r = new Rect(minDim*0.45f-fontSize/2, minDim*0.27f-fontSize/2-hide, fontSize, fontSize*0.75f);
		
		GUI.Label (r, "x"+data.nEggs, sty2);
		
		float shift = minDim * 0.04f;
		
		r = new Rect(minDim*0.49f-fontSize/2+shift, minDim*0.27f-fontSize/2-hide, fontSize, fontSize*0.75f);
		
		GUI.Label (r, "x"+data.nRed, sty2);

		r = new Rect(minDim*0.58f-fontSize/2+shift, minDim*0.27f-fontSize/2-hide, fontSize, fontSize*0.75f);
		
		GUI.Label (r, "x"+data.nOrange, sty2);

		r = new Rect(minDim*0.67f-fontSize/2+shift, minDim*0.27f-fontSize/2-hide, fontSize, fontSize*0.75f);
		
		GUI.Label (r, "x"+data.nYellow, sty2);

		r = new Rect(minDim*0.76f-fontSize/2+shift, minDim*0.27f-fontSize/2-hide, fontSize, fontSize*0.75f);
		
		GUI.Label (r, "x"+data.nGreen, sty2);

		r = new Rect(minDim*0.85f-fontSize/2+shift, minDim*0.27f-fontSize/2-hide, fontSize, fontSize*0.75f);
		
		GUI.Label (r, "x"+data.nBlue, sty2);

		r = new Rect(minDim*0.95f-fontSize/2+shift, minDim*0.27f-fontSize/2-hide, fontSize, fontSize*0.75f);
		
		GUI.Label (r, "x"+data.nPurple, sty2);
		
		// A basin's count label appears only while its first selector is on.
		if(data.basin1[0]>-1) {
			
			r = new Rect(minDim*0.071f-fontSize/2, minDim*0.37f-fontSize/2-hide, fontSize, fontSize*0.75f);
		
			GUI.Label (r, "x"+data.basin1[2], sty2);
		
		}
		
		if(data.basin2[0]>-1) {
			
			r = new Rect(minDim*0.432f-fontSize/2, minDim*0.37f-fontSize/2-hide, fontSize, fontSize*0.75f);
		
			GUI.Label (r, "x"+data.basin2[2], sty2);
		
		}
		
		if(data.basin3[0]>-1) {
			
			r = new Rect(minDim*0.775f-fontSize/2, minDim*0.37f-fontSize/2-hide, fontSize, fontSize*0.75f);
		
			GUI.Label (r, "x"+data.basin3[2], sty2);
		
		}
		
		if(Time.time>nextSeedUpdate) {
			
			r = new Rect(minDim*0.24f, minDim*0.01f-hide, minDim*0.125f, minDim*0.035f);
			
			GUI.Label (r, "Colours", sty2);

			r.y+= minDim*0.01f;
			
			r.y+= minDim*0.035f;
			
			str = colString;

			colString = GUI.TextField (r, str);

			int col;

			try {
				
				col = int.Parse (colString);
				
			} catch {
				
				col = 0;
				
			}

			r.y+= minDim*0.035f;
			
			GUI.Label (r, "Seed", sty2);

			r.y+= minDim*0.035f;
			
			str = DataString (data.seeds[0]);
		
			int seed;
		
			try {
			
				seed = int.Parse (GUI.TextField (r, str));
			
			} catch {
			
				seed = 0;
			
			}
			
			seed = Mathf.Clamp (seed, 0, MAX_SEED);
			
			// Only colour counts from 3 to 6 are accepted. The change is applied one second after
			// the last key press, or at once on Return. For example, typing 9 is rejected: data
			// keeps its value, and the field still shows 9 until UpdateStrings runs.
			if(col != data.nColours || seed != data.seeds[0]) {
			
				if(col>=MIN_COLOURS && col<=MAX_COLOURS) {
					
					data.seeds[0]=seed;
					
					data.nColours=col;
				
					applyNextSeedAt = Time.time+1f;
				
				}
			
			}
			
			if(enter && applyNextSeedAt > 0) {
				
				SaveLoad ();
				
			} else {
			
			if(applyNextSeedAt > 0) {
				
				if(Input.anyKeyDown) {
					
					applyNextSeedAt = Time.time+1;
					
				} else {
				
					if(Time.time>applyNextSeedAt) {
						
						SaveLoad ();
						
					}
					
				}
				
			}
			
			}
			
		} else {
			
			r = new Rect(minDim*0.24f, minDim*0.01f-hide, minDim*0.125f, minDim*0.035f);
			
			GUI.Label (r, "Colours", sty2);
			
			r.y+= minDim*0.01f;
			
			r.y+= minDim*0.035f;
			
			str = colString;
		
			GUI.Label (r, str);
			
			r.y+= minDim*0.035f;
			
			GUI.Label (r, "Seed", sty2);
			
			r.y+= minDim*0.035f;
			
			str = DataString (data.seeds[0]);
		
			GUI.Label (r, str);

			
		}
		
		r = new Rect(minDim*0.38f, minDim*0.01f-hide, minDim*0.125f, minDim*0.035f);
		
		GUI.Label (r, "Moves", sty2);
		
		r.y+= minDim*0.01f;
		
		r.y+= minDim*0.035f;
		
		str = DataString (data.nMoves);
		
		Color c = GUI.color;
		
		// The moves field is dimmed while a time limit is set, but it can still be edited.
		if(data.nTime>0) {
			
			GUI.color = new Color(1,1,1,0.5f);
			
		}
		
		try {
			
			data.nMoves = int.Parse (GUI.TextField (r, str));
			
		} catch {
			
			data.nMoves = 0;
			
		}
		
		GUI.color = c;
		
		data.nMoves = Mathf.Clamp (data.nMoves, 0, MAX_MOVES);
		
		r.y+= minDim*0.035f;
		
		GUI.Label (r, "Time", sty2);
		
		r.y+= minDim*0.035f;
		
		str = DataString (data.nTime);
		
		try {
			
			data.nTime = int.Parse (GUI.TextField (r, str));
			
		} catch {
			
			data.nTime = 0;
			
		}
		
		data.nTime = Mathf.Clamp (data.nTime, 0, MAX_TIME);
		
		r = new Rect(minDim*0.52f, minDim*0.01f-hide, minDim*0.175f, minDim*0.035f);
		
		GUI.Label (r, "Item Limit", sty2);
		
		r.y+= minDim*0.01f;
		
		r.y+= minDim*0.035f;
		
		str = DataString (data.nItems);
		
		try {
			
			data.nItems = int.Parse (GUI.TextField (r, str));
			
		} catch {
			
			data.nItems = 0;
			
		}
		
		data.nItems = Mathf.Clamp (data.nItems, 0, MAX_ITEMS);
		
		r.y+= minDim*0.035f;
		
		GUI.Label (r, "Spawn Rate", sty2);
		
		r.y+= minDim*0.035f;
		
		str = DataStringFlt (data.nSpawn);
		
		// Spawn rate can be edited only when an item limit is set. It is clamped to 0–0.25 either
		// way.
		if(data.nItems>0) {
			
			try {
				
				data.nSpawn = float.Parse (GUI.TextField (r, str));
			
			} catch {
			
				data.nSpawn = 0;
			
			}
			
		}
		
		data.nSpawn = Mathf.Clamp (data.nSpawn, 0f, MAX_SPAWN);
		
		r = new Rect(minDim*0.78f, minDim*0.01f-hide, minDim*0.2f, minDim*0.035f);
		
		GUI.Label (r, "Score Tiers", sty2);
		
		r.y+= minDim*0.01f;
		
		r.y+= minDim*0.035f;
		
		str = DataString (data.nScore1);
		
		try {
			
			data.nScore1 = int.Parse (GUI.TextField (r, str));
			
		} catch {
			
			data.nScore1 = 0;
			
		}
		
		data.nScore1 = Mathf.Clamp (data.nScore1, 0, MAX_SCORE);
		
		r.y+= minDim*0.035f;
		
		str = DataString (data.nScore2);
		
		try {
			
			data.nScore2 = int.Parse (GUI.TextField (r, str));
			
		} catch {
			
			data.nScore2 = 0;
			
		}
		
		data.nScore2 = Mathf.Clamp (data.nScore2, 0, MAX_SCORE);
		
		r.y+= minDim*0.035f;
		
		str = DataString (data.nScore3);
		
		try {
			
			data.nScore3 = int.Parse (GUI.TextField (r, str));
			
		} catch {
			
			data.nScore3 = 0;
			
		}
		
		data.nScore3 = Mathf.Clamp (data.nScore3, 0, MAX_SCORE);
		
		r = new Rect(minDim*0.092f, minDim*0.28f-hide, minDim*0.1f, minDim*0.1f);
		
		GUI.Label (r, "+", sty3);
		
		r = new Rect(minDim*0.457f, minDim*0.28f-hide, minDim*0.1f, minDim*0.1f);
		
		GUI.Label (r, "+", sty3);
		
		r = new Rect(minDim*0.8f, minDim*0.28f-hide, minDim*0.1f, minDim*0.1f);
		
		GUI.Label (r, "+", sty3);
		
		GUI.color = new Color(1,1,1,1);
		
	}

	/// <summary>
	/// Zero and negative values become an empty string, so such fields show blank. For example, 15
	/// gives "15" and 0 gives "".
	/// </summary>
	string DataString (int a) {
		
		string str = string.Empty;
		
		if(a>0) {
			
			str+=a;
			
		}
		
		return str;
		
	}

	/// <summary>
	/// One-character results get a trailing point: 0 becomes "0." and 1 becomes "1.", while 0.25
	/// stays "0.25".
	/// </summary>
	string DataStringFlt (float a) {
		
		string str = string.Empty;
		
		str+=a;
		
		if(str.Length==1) {
			
			str+=".";
			
		}
		
		return str;
		
	}
	
	/// <summary>
	/// Draws the advanced tab: the three-tier spawn table, the bot settings, the pre-game and
	/// calibration toggles, and three booster switches. The spawn-table fields are parsed but not
	/// clamped here. The bot games field allows 0, which SetupBot raises to 1. The human field is
	/// parsed as an int, so text such as "12.5" fails and becomes 0.
	/// </summary>
	void DrawAdvancedGUI () {
		
		float minDim = Mathf.Min (Screen.width, Screen.height);
		
		float hide = objectiveOffset * Screen.height / 2f / Camera.main.orthographicSize;
		
		if(!isInEditMode) {
			
			GUI.color = new Color(1,1,1,0.35f);
			
		}
		
		Rect r;
		
		string str = string.Empty;

		r = new Rect(minDim*0.25f, minDim*0.01f-hide, minDim*0.2f, minDim*0.035f);
		
		GUI.Label (r, "Spawn Table", sty2);

		r.x+= r.width - minDim*0.02f;

		r.y-= minDim * 0.005f;

		r.height*=1.35f;

		r.width = r.height;

		// Resets the spawn table to min 1/20/40, max 3/40/80 and rate 1.0/0.4/0.25.
		if(GUI.Button (r, iconReset)) {

			data.spawnMin[0] = 1;
			data.spawnMin[1] = 20;
			data.spawnMin[2] = 40;

			data.spawnMax[0] = 3;
			data.spawnMax[1] = 40;
			data.spawnMax[2] = 80;

			data.spawnRate[0] = 1.0f;
			data.spawnRate[1] = 0.4f;
			data.spawnRate[2] = 0.25f;

		}

		r.x-= r.width;

		r = new Rect(minDim*0.25f, minDim*0.05f-hide, minDim*0.18f, minDim*0.035f);
		
		GUI.Label (r, "Min. Candy", sty2);
		
		r.y+= minDim*0.01f;
		
		r.y+= minDim*0.035f;
		
		str = DataString (data.spawnMin[0]);
		
		try {
			
			data.spawnMin[0] = int.Parse (GUI.TextField (r, str));
			
		} catch {
			
			data.spawnMin[0] = 0;
			
		}
		
		r.y+= minDim*0.035f;
		
		str = DataString (data.spawnMin[1]);
		
		try {
			
			data.spawnMin[1] = int.Parse (GUI.TextField (r, str));
			
		} catch {
			
			data.spawnMin[1] = 0;
			
		}
		
		r.y+= minDim*0.035f;
		
		str = DataString (data.spawnMin[2]);
		
		try {
			
			data.spawnMin[2] = int.Parse (GUI.TextField (r, str));
			
		} catch {
			
			data.spawnMin[2] = 0;
			
		}
		
		r = new Rect(minDim*0.45f, minDim*0.05f-hide, minDim*0.18f, minDim*0.035f);
		
		GUI.Label (r, "Max. Candy", sty2);
		
		r.y+= minDim*0.01f;
		
		r.y+= minDim*0.035f;
		
		str = DataString (data.spawnMax[0]);
		
		try {
			
			data.spawnMax[0] = int.Parse (GUI.TextField (r, str));
			
		} catch {
			
			data.spawnMax[0] = 0;
			
		}
		
		r.y+= minDim*0.035f;
		
		str = DataString (data.spawnMax[1]);
		
		try {
			
			data.spawnMax[1] = int.Parse (GUI.TextField (r, str));
			
		} catch {
			
			data.spawnMax[1] = 0;
			
		}
		
		r.y+= minDim*0.035f;
		
		str = DataString (data.spawnMax[2]);
		
		try {
			
			data.spawnMax[2] = int.Parse (GUI.TextField (r, str));
			
		} catch {
			
			data.spawnMax[2] = 0;
			
		}
		
		
		
		
		
		r = new Rect(minDim*0.65f, minDim*0.05f-hide, minDim*0.18f, minDim*0.035f);
		
		GUI.Label (r, "Rate Multiplier", sty2);
		
		r.y+= minDim*0.01f;
		
		r.y+= minDim*0.035f;
		
		str = DataStringFlt (data.spawnRate[0]);
		
		try {
			
			data.spawnRate[0] = float.Parse (GUI.TextField (r, str));
			
		} catch {
			
			data.spawnRate[0] = 0f;
			
		}
		
		r.y+= minDim*0.035f;
		
		str = DataStringFlt (data.spawnRate[1]);
		
		try {
			
			data.spawnRate[1] = float.Parse (GUI.TextField (r, str));
			
		} catch {
			
			data.spawnRate[1] = 0f;
			
		}
		
		r.y+= minDim*0.035f;
		
		str = DataStringFlt (data.spawnRate[2]);
		
		try {
			
			data.spawnRate[2] = float.Parse (GUI.TextField (r, str));
			
		} catch {
			
			data.spawnRate[2] = 0f;
			
		}

		r = new Rect(minDim*0.249f, minDim*0.215f-hide, minDim*0.2f, minDim*0.035f);
		
		GUI.Label (r, "Bot Settings", sty2);
		
		r.x+= r.width - minDim*0.02f;
		
		r.y-=minDim * 0.005f;
		
		r.height*=1.35f;
		
		r.width = r.height;
		
		if(GUI.Button (r, iconReset)) {
			
			nBotIterations = 50;
			
			nBotTurns = 75;

			botMinHuman = 0;
			
		}

		r = new Rect(minDim*0.249f, minDim*0.215f-hide, minDim*0.2f, minDim*0.035f);
		
		r.width=minDim*0.175f;
		
		r.x+=minDim*0.027f;
		
		r.y+=minDim*0.0075f;
		
		r.y+=r.height;
		
		GUI.Label (r, "Games: ", sty2);
		
		float mul = 1f;
		
		r.x+=r.width;
		
		str = string.Empty+nBotIterations;
		
		try {
			
			nBotIterations = Mathf.Clamp (int.Parse (GUI.TextField (r, str)), 0, MAX_GAMES);
			
		} catch {
			
			nBotIterations = 0;
			
		}
		
		r.x-=r.width*1;
		
		r.y+=r.height;
		
		GUI.Label (r, "Moves: ", sty2);
		
		r.x+=r.width;
		
		r.width*=mul;
		
		str = string.Empty+nBotTurns;
		
		try {
			
			nBotTurns = Mathf.Clamp (int.Parse (GUI.TextField (r, str)), 0, MAX_MOVES);
			
		} catch {
			
			nBotTurns = 0;
			
		}

		r.width/=mul;

		r.x-=r.width*1;
		
		r.y+=r.height;
	
		GUI.Label (r, "Human: ", sty2);
		
		r.x+=r.width;
		
		r.width*=mul;
		
		r.width-=r.height;
		
		str = string.Empty+botMinHuman;
		
		try {
			
			botMinHuman = Mathf.Clamp (int.Parse (GUI.TextField (r, str)), 0, 100);
			
		} catch {
			
			botMinHuman = 0;
			
		}
		
		r.x+=r.width;

		r.width=r.height;

		GUI.Label (r, "%", sty4);
		
		// Statistics is dimmed, and its clicks ignored, until a bot run completes with no edit
		// made since.
		if(!isBotDone) {
			
			GUI.color = new Color (1f, 1f, 1f, 0.25f);
			
		}
		
		r = new Rect(minDim*0.195f, minDim*0.215f-hide, minDim*0.14f, minDim*0.035f);
		
		r.x+= r.width + r.width*1.075f;
		
		if(GUI.Button (r, "Statistics")) {
			
			if(isBotDone) {
				
				isSummary=true;
				
			}
			
		}
		
		r.x-= r.width * 1.075f;
		
		GUI.color = new Color (1f, 1f, 1f, 1f);

		r = new Rect(minDim*0.025f, minDim*0.17f - hide, minDim*0.2f, minDim*0.03f);

		// The toggles are stored in PlayerPrefs only when their value changes, under the same keys
		// Start reads.
		showPreGamePopup = GUI.Toggle(r, showPreGamePopup, " Pre-game Popup");
		
		if(showPreGamePopup != showPreGamePopup_) {
			
			showPreGamePopup_ = showPreGamePopup;
			
			if(showPreGamePopup) {
				
				PlayerPrefs.SetInt("Editor_PreGame", 1);
				
			} else {
				
				PlayerPrefs.SetInt("Editor_PreGame", 0);
				
			}
			
		}
		
		r.y+=r.height;
		
		calibrateBot = GUI.Toggle(r, calibrateBot, " Calibrate Bot");
		
		if(calibrateBot != calibrateBot_) {
			
			calibrateBot_ = calibrateBot;
			
			if(calibrateBot) {
				
				PlayerPrefs.SetInt("Editor_Calibrate", 1);
				
			} else {
				
				PlayerPrefs.SetInt("Editor_Calibrate", 0);
				
			}
			
		}
		
		float px = minDim*0.002f;
		
		r = new Rect(minDim*0.67f, minDim*0.21f-hide, minDim*0.27f, minDim*0.05f);
		
		GUI.Label (r, "PowerUps", sty4);
		
		r = new Rect(minDim*0.67f, minDim*0.27f-hide, minDim*0.09f, minDim*0.09f);
		
		// An enabled booster gets a yellow backing inset by px, and clicking the icon flips the
		// flag.
		if(data.booster1) {

			r.x+=px;
			
			r.y+=px;
			
			r.width-=px*2;
			
			r.height-=px*2;

			GUI.color = new Color(1f, 0.9f, 0.35f, 0.75f);

			GUI.DrawTexture(r, iconWhite);

			GUI.color = new Color (1f, 1f, 1f, 1f);

			r.x-=px;
			
			r.y-=px;
			
			r.width+=px*2;
			
			r.height+=px*2;

			}
		   
		if(GUI.Button (r, iconBooster1)) {
			
			data.booster1=!data.booster1;
			
		}
		
		r.x+=r.width;
		
		if(data.booster2) {

			r.x+=px;
			
			r.y+=px;
			
			r.width-=px*2;
			
			r.height-=px*2;
			
			GUI.color = new Color(1f, 0.9f, 0.35f, 0.75f);

			GUI.DrawTexture(r, iconWhite);
		
			GUI.color = new Color (1f, 1f, 1f, 1f);
		
			r.x-=px;
			
			r.y-=px;
			
			r.width+=px*2;
			
			r.height+=px*2;
		
			}
	   
		if(GUI.Button (r, iconBooster2)) {
			
			data.booster2=!data.booster2;
			
		}
		
		r.x+=r.width;
		
		if(data.booster3) {

			r.x+=px;
			
			r.y+=px;
			
			r.width-=px*2;
			
			r.height-=px*2;
			
			GUI.color = new Color(1f, 0.9f, 0.35f, 0.75f);

			GUI.DrawTexture(r, iconWhite);
		
			GUI.color = new Color (1f, 1f, 1f, 1f);
		
			r.x-=px;
			
			r.y-=px;
			
			r.width+=px*2;
			
			r.height+=px*2;
		
			}
	   
		if(GUI.Button (r, iconBooster3)) {
			
			data.booster3=!data.booster3;
			
		}
		
	}
	
	// LEVELEDITOR METHODS
	
	void CountCellTypes () {
		
		// Counts only in edit mode. The board is scanned row by row: each cell with any of the
		// four jelly mask types adds to nJelly, and each ingredient adds to the minimum for its
		// colour (red 1, orange 2, yellow 3). The portal list is rebuilt from the cells with
		// isPortalBelow.
		if(!isInEditMode)
		return;
		
		data.nJelly=0;
		
		minIngredient1 = 0;
		
		minIngredient2 = 0;
		
		minIngredient3 = 0;
		
		portals.Clear ();

		for(int i=0;i<mainState.nY;i++) {
		
			for(int j=0;j<mainState.nX;j++) {
				
				Match3.Int2 pos = new Match3.Int2(j, i);
				
				if(mainState.GetMask (
					
					pos
					
				).isPortalBelow) {
					
					portals.Add (pos);
					
				}
				
				if(mainState.GetMask(
			
					pos
			
					).type==Match3.MaskType.Jelly1
					|| mainState.GetMask(
				
					pos
				
					).type==Match3.MaskType.Jelly2 
					
					|| mainState.GetMask(
				
					pos
				
					).type==Match3.MaskType.IceJelly1

					|| mainState.GetMask(
				
					pos
				
					).type==Match3.MaskType.IceJelly2) {
				
					data.nJelly+=1;
				
				}
				
				if(mainState.GetCandy(
				  
					pos
				   
			   ).modifier==Match3.CandyModifier.Ingredient) {
				
					switch(mainState.GetCandy(pos).type) {
					
						case Match3.CandyType.Red: minIngredient1+=1; break;
				
						case Match3.CandyType.Orange: minIngredient2+=1; break;
				
						case Match3.CandyType.Yellow: minIngredient3+=1; break;
					
				}
				
				}
				
			}
			
		}
		
	}
	
	/// <summary>
	/// Saves through SaveLevel, which writes currentLevel.txt under the save path. When called from
	/// the save prompt, it also resets to a new level after 0.75 s.
	/// </summary>
	void SaveFilePopup (bool resetAfterSaving) {
		
		string name = lastFileName.Contains (tmpName) ? "untitled" : lastFileName;
		
		SaveLevel ("currentLevel.txt");
		
		if(resetAfterSaving) {
			
			Invoke ("ResetLevel", 0.75f);
			
		}
		
	}
	
	/// <summary>
	/// Reloads the current level and clears isBotDone.
	/// </summary>
	void LoadFilePopup () {
		
		isBotDone = false;
		
		LoadLevel (lastFileName);
		
	}
	
	/// <summary>
	/// Runs 0.5 s after the play button or a replay restart. The candies are re-anchored, input is
	/// enabled, and the level is redrawn and started. Clearing isSaving then restores the toolbar
	/// colours.
	/// </summary>
	void StartPlaying () {
		
		mainState.ReAnchorCandies ();

		mainState.EnableInput (true);
		
		UpdateLevel ();
		
		mainState.FinishLoadingLevel ();
		
		levelState.StartLevel ();
		
		isSaving = false;
		
	}
	
	/// <summary>
	/// Starts one bot game. The turn limit is the larger of nBotTurns and the level's moves, so 75
	/// against 30 gives 75. A slow replay re-anchors the candies and reuses slowBotSeed. Polling is
	/// switched on last, so CheckBot sees the result of this game.
	/// </summary>
	void RunBot () {
		
		mainState.EnableInput (true, !slowBot);
		
		UpdateLevel ();
		
		if(slowBot) {
		
			mainState.ReAnchorCandies ();
			
			mainState.SetupBotMoves (Mathf.Max (nBotTurns, data.nMoves), slowBotSeed);
			
		} else {
			
			mainState.SetupBotMoves (Mathf.Max (nBotTurns, data.nMoves));
			
		}

		mainState.FinishLoadingLevel ();
		
		levelState.StartBot ();
		
		levelState.StartLevel ();
		
		mainState.RunBot (Mathf.Max (nBotTurns, data.nMoves), slowBot);

		checkBotOnFrame = true;

	}
	
	/// <summary>
	/// Returns to edit mode and restores the last brush. After a calibration pass the real run is
	/// scheduled in 2 s, and botCalibrated makes DrawBot fill the second half of the bar. When that
	/// run ends, botCalibrated is cleared, so later runs fill the whole bar; in every other case
	/// isBotActive is cleared.
	/// </summary>
	void StopPlaying () {
		
		mainState.EnableInput (false);
		
		mainState.ReAnchorCandies ();

		UpdateLevel ();
		
		isLoading = false;
		
		isSaving = false;
		
		isInEditMode = true;
		
		slowBot = false;
		
		selectedIndex = lastBrush;
		
		SetupHighlight(selectedIndex);
		
		if(isBotActive && botRunForFirstTime && calibrateBot) {
			
			isBotActive = true;
			
			botRunForFirstTime = false;
			
			botCalibrated = true;
			
			botIteration=0;
			
			Invoke ("BotRunButtonPressed", 2);
			
		} else if (botCalibrated) {
			
			botCalibrated = false;

			isBotActive = false;
			
		} else {
			
			isBotActive = false;
			
		}
		
	}
	
	/// <summary>
	/// Copies data.nColours into the colour field's text buffer.
	/// </summary>
	void UpdateStrings () {
		
		colString = string.Empty + data.nColours;
		
	}
	
	/// <summary>
	/// Starts a new level. The board is cleared and regenerated with the current seed and colour
	/// count before ResetObjectives replaces data with a new LevelData. The file target then points
	/// back to the temp file.
	/// </summary>
	void ResetLevel () {
	
		mainState.ResetLevel();

		mainState.RandomizeArray (data.seeds[0], data.nColours);
		
		ResetObjectives ();
		
		UpdateLevel ();
		
		lastFileName = tmpName;
		
		lastFilePath = path+tmpName+deviceID+".txt";
		
	}
	
	/// <summary>
	/// Zeroes the ingredient minima and creates a new LevelData. It is passed again through
	/// SetData, because the instance levelState was last given is the one being replaced.
	/// </summary>
	void ResetObjectives () {
		
		minIngredient1 = 0;
		
		minIngredient2 = 0;
		
		minIngredient3 = 0;
		
		data = new LevelData ();
		
		SyncLevelStateMachine ();
		
	}
	
	/// <summary>
	/// Refreshes everything derived from data and the board. The counts are taken before the
	/// basins, the redraw and the clamp, so CheckRanges uses the new ingredient minima.
	/// </summary>
	void UpdateLevel () {
		
		UpdateStrings ();
		
		CountCellTypes ();
		
		UpdateBasins ();
		
		mainState.ReDrawLevel (isInEditMode);
		
		CheckRanges ();
		
	}
	
	/// <summary>
	/// Passes data to levelState. It must run again whenever data is replaced by a new instance.
	/// </summary>
	void SyncLevelStateMachine () {
		
		levelState.SetData (ref data);
		
	}
	#endregion
}
