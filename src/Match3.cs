/*
 * Runs a match-three board inside a Unity MonoBehaviour. Awake picks editor and tutorial mode, and
 * Start caches the UI scale, lays out the screen and then builds the grid. Each frame, Update
 * redoes the layout if the screen height changed, then runs input, glow hints, the state machine
 * and the slow bot, in that order. The state machine moves between CheckArray, which waits for a
 * timer and for no candy to be moving, and Cascade, which steps falling and refilling until
 * nothing changes. In bot mode UpdateState calls itself instead of waiting on timers. The
 * move-search helpers build candidate swaps in suggestedSwap and copy a found one into
 * suggestedSwap2.
 */
using System;
using System.Collections;

using UnityEngine;
using Object = UnityEngine.Object;

using Facebook;

public partial class Match3 : MonoBehaviour {
	public int debugSeed = 1;
	public GUIStyle debugSty;
	public bool debugCascade;

	float MAX_DISP = 0.05f;
	float SWAP_THRESH = 0.075f;
	float SWAP_DURATION = 0.25f;
	float MAX_QUEUE_TIME = 1.75f;

	float vOffset;
	int screenHeight;
	int screenWidth;
	float uiScale;

	public int nX = 9;
	public int nY = 9;

	/// <summary>
	/// (-1,-1) means no cell; the Cascade state puts swap back to this value when a cascade
	/// settles.
	/// </summary>
	Int2 selected = new Int2(-1,-1);
	Int2 swap = new Int2(-1,-1);

	public bool canSelect = true;

	int[] nCandies = new int[6];
	ArrayList spawnPoints = new ArrayList();
	ArrayList exitPoints = new ArrayList();
	ArrayList chocolatePath = new ArrayList();
	ArrayList allMoves = new ArrayList();
	/// <summary>
	/// A candidate move being built holds up to three cells: the anchor candy, its same-type
	/// partner and the candy that would be swapped in. suggestedSwap2 keeps a copy of the last move
	/// that was actually found.
	/// </summary>
	Int2[] suggestedSwap = new Int2[3];
	Int2[] suggestedSwap2 = new Int2[3];

	Color glowCol = new Color(111f/255f,104f/255f,48f/255f, 0.5f);
	float glowFrequency = 1.5f;
	float glowTipDelay = 2.5f;
	float glowLambda = 0.5f;
	int[] ingredientsSpawned = new int[6];

	int[] powerUp1 = new int[3];
	int[] powerUp2 = new int[3];
	int[] powerUp3 = new int[3];
	int[] powerUp4 = new int[3];

	/// <summary>
	/// Start value only; SetupScreen replaces this and cellOffset with values scaled by the UI
	/// scale and chosen by orientation.
	/// </summary>
	Vector2 cellSize = new Vector2(68.0f,74.0f);

	Vector3 cellOffset = new Vector3(49.0f,235.0f,0.0f);
	bool isPortrait = true;

	public LevelStateMachine level;
	public InGameButtons inGameButtons;

	public RowColumnAssistant rowColAssist;

	public Transform background;
	Vector2 bkgOffset = new Vector2(0.1f, 0.04f);
	public Transform levelObjects;

	public GameObject levelEditor;

	Candy[,] array;
	CandyMask[,] mask;

	float SFXmatch3duration = 0.25f;
	float SFXmatch4duration = 0.25f;
	float SFXmatch5duration = 0.25f;
	float SFXmatchTLduration = 0.25f;
	float SFXdurationStriped = 0.25f;
	float SFXdurationPopping = 0.25f;
	float SFXdurationPopping2 = 0.25f;
	float SFXdurationCollection = 0.5f;
	float SFXdurationIce = 0.25f;
	float SFXdurationDough = 0.25f;
	float SFXdurationIngredientDrop = 0.25f;

	bool botWaitForFrame = true;

	public Object candyDummy;
	public Object candyDestroyer;
	public Object squareBlast;
	public Object squareBlastBig;
	public Object flameJet;
	public Object flameJet2;
	public Object flameJetHit;
	public Object joeCoolParticles;
	public Object trailFX;
	public Object silverFoilFX;
	public Object goldFoilFX;
	public Object iceFX;
	public Object eggFX;
	public Object fortuneCookieFX;
	public Object cookieFX;
	public Object cookieFX2;

	float lastGlowScale = 1.0f;

	public Object[] candyModels;
	public Object[] extraGlowModels;
	public Object[] gridModels;
	public Object[] gridModels2;
	public Object[] gridCellModels;
	public Object[] powerUpModels;
	public Object[] costumeModels;
	public AnimationManager animFlyingAce;
	public AnimationManager animSuperSnoopy;
	public AnimationManager animJoeCool;
	public AnimationManager animLucyPounder;
	public AnimationManager animLinusBlanket;
	public AnimationManager animCBFastball;
	public AnimationManager animSuperRed;
	public AnimationManager animSuperOrange;
	public AnimationManager animSuperYellow;
	public AnimationManager animSuperGreen;
	public AnimationManager animSuperBlue;
	public AnimationManager animSuperPurple;
	public AnimationManager animLose;
	public Object[] levelEditorModels;

	public bool isBot = true;
	public Object floatingScore;

	int testBotSeed = 11;

	float powerupDelta = 1.5f;

	public Object pawPrint;

	public GameObject[] glowCandies;
	public float[] glowCandyScale;

	public int nMoves = 0;

	public Material glowMaterial;
	public AudioSource wobbleSound;

	Int2 posCBomb = new Int2(-1,-1);
	Int2 colourBombPos = new Int2(-1,-1);

	bool isSwapH;
	bool isCursorHot;

	float selectedAt;
	float releasedAt;
	ArrayList stripes = new ArrayList();

	int nRandomColours = 6;

	CandyType targetType;
	float targetScore;
	bool splitter;
	bool updateGobstoppers;
	float[] botMoves;
	/// <summary>
	/// StartCascade clears the first nX entries, so this array must hold at least nX elements
	/// before a cascade starts.
	/// </summary>
	bool[] splitterRow;

	float glowStart;
	bool reverseSearch;
	bool reverseSearch2;

	int costumeSet = -1;
	int[] costumes = {0,1,2};
	int[] tmpTable = { 0, 1, 2 };

	int nIngredients;
	int nChocolate;
	Int2 powerUpPos = new Int2(-1,-1);

	Int2 lastChocolatePos = new Int2(-1,-1);
	Int2 trueLastChocolatePos = new Int2(-1,-1);

	Int2 bestChocolatePos = new Int2(-1,-1);
	Int2 bestNearbyChocolate = new Int2(-1,-1);

	bool bombTriggered;

	float stripeSpeed = 10;
	float stripeSpeed2 = 6;

	/// <summary>
	/// None means idle. CheckArray and Cascade are driven by UpdateState, and CheckArray is set
	/// back to None before CheckArray() runs, so that call can choose the next state.
	/// </summary>
	MainState state;
	float nextArrayCheck;
	float nextCascadeStep;

	public bool isLevelEditor = false;
	bool wasChocolateCleared = false;
	int debugInt = 34;
	int MAX_TEST_ARRAYS = 34;

	public InputMode inputMode;

	bool dontDestroyThings = false;
	bool isClearAllLevel = false;

	public Tutorial tutorial;
	public bool isTutorial = false;

	public PackedImage packedImage;

	float SFXnextMatch3;
	float SFXnextMatch4;
	float SFXnextMatch5;
	float SFXnextMatchTL ;
	float SFXnextStriped;
	float SFXnextPopping;
	float SFXnextPopping2;
	float SFXnextCollection;
	float SFXnextIce;
	float SFXnextDough;
	float SFXnextIngredientDrop ;

	float nextBotMove = 0.0f;
	float nextScramble = 0.0f;

	bool isSlowBotPaused = false;
	bool isIncrementSlowBot = false;
	int nCallsToUpdateState = 0;
	/// <summary>
	/// Counts cascade steps since StartCascade. Once it passes 200, the cascade is forced to end.
	/// </summary>
	int cascadeCount = 0;

	GameObject selectedCandyModel;
	bool isQueuedSelection = false;
	bool forceQueuedSelection = false;
	public Material selectedCandyMaterial;
	Int2 queuedPos;
	float queuedAt;
	bool moveSuggestionFound = false;
	int nBotMoves = 0;
	int nBotMoves0 = 0;

	public bool slowBot = false;
	float botStart = 0.0f;
	int botData_winAt = 0;
	bool isMoveHuman = false;
	int nHumanMoves = 0;
	string botDebugStr;
	bool botStop = false;

	int currentBotSeed;
	int lastSeed = 0;
	float nextInputAt = 0.0f;
	bool wasVStripeFired;
	int candyCount;

	bool isStripeCBombAnim;
	float cBombDelay = 0.0f;
	float nextCBombDelay = 0.0f;

	int trueSeed;
	bool useRandomSeed = false;

	float SFXnextSnowflake;
	float lastBoardRedraw;
	float colourBombDelay = 0.0f;
	bool colourBombJelly;
	
	bool hasSpawnedFortuneCookie = false;

	bool hasSpawnedCostumeBox = false;
	int costumeIndex = 1;

	Int2 powerUpPos2 = new Int2(-1,-1);
	Int2 premiumPos1 = new Int2(-1,-1);
	bool areCandiesShaking = false;

	float nextSuggestion;
	int cleanUpCount;
	bool wasMoveMade;
	float bestChocolateWeight;
	bool footDir;
	float pawTheta;
	bool pawSplit;
	bool isEditorGame;
	bool isLevelFinished;
	Int2 rowBlast2Pos;
	float nextMoveToAt;
	public bool isLevelWonAnimation;
	bool specialCandyFound;
	int levelWonPhase;
	public bool hasShuffled;
	bool forceCascadeNextMove;
	float waitUntilCascade;
	bool cheatMode1;
	bool cheatMode2;

	static float woodstockScoreBonus = 270f;

	void Awake()
	{
		// isTutorial is read from the profile only when a Tutorial component is present; otherwise
		// it keeps its serialized value.
		tutorial = gameObject.GetComponent<Tutorial>();
		if(tutorial != null)
		{
			isTutorial = PlayerProfile.isTutorial;
		}

		// The editor counts as active only when its object is active in the hierarchy. If it is
		// not, its LevelEditor component is disabled so it cannot act on the board.
		if(levelEditor != null)
		{			
			isLevelEditor = levelEditor.activeInHierarchy;

			if( !isLevelEditor )
			{
				levelEditor.GetComponent<LevelEditor>().enabled = false;
			}
		}
		else
		{
			isLevelEditor = false;
		}
	}

	/// <summary>
	/// uiScale is cached before SetupScreen because the landscape branch compares the screen height
	/// against it. SetupScreen sets cellSize and cellOffset before SetupArray runs.
	/// </summary>
	void Start () {
		uiScale = UI.GetUIScale();
		rowColAssist.gameObject.SetActive(false);
		SetupScreen();
		SetupArray();
	}

	public void SetIsClearAll(bool result) {
		isClearAllLevel = result;
	}

	void SetupScreen() {

		UI.SetupCamera();

		screenHeight = Screen.height;
		screenWidth = Screen.width;

		// Portrait means height strictly greater than width, so a square screen takes the
		// landscape branch.
		if(screenHeight > screenWidth) {

			cellSize = new Vector3(68.0f,74.0f,0.0f);

			cellSize *= UI.GetUIScale();

			if(isLevelEditor || isEditorGame) {
				// Centres a nine-column board horizontally on the x of the first cell's centre.
				// For example, width 640 at scale 1 gives 34 + (640 - 612) / 2 = 48. In the
				// editor, y is fixed at 235 scaled and z is -1.
				cellOffset = new Vector3(Mathf.Round((cellSize.x/2f) + ((Screen.width - cellSize.x * 9f))/2f),235.0f*UI.GetUIScale(),-1.0f);
			}
			else
			{
				// mod takes half a pixel off the y offset when the UI is scaled below 1.
				float mod = 0f;
				if(UI.GetUIScale() < 1f) {
					mod = 0.5f;
				}

				// y is the midpoint of the area left after removing 110 scaled units and adding
				// 160, minus four cell heights. For example, height 960 at scale 1 gives (850 +
				// 160) / 2 - 296 = 209.
				cellOffset = new Vector3(
					Mathf.Round((cellSize.x/2f) + ((Screen.width - cellSize.x * 9f))/2f),
					Mathf.Round((((Screen.height - 110f*UI.GetUIScale())*1f+160f*UI.GetUIScale())/2) - cellSize.y*4f) - mod,
					0
				);
			}

			isPortrait = true;

            // In portrait the background is shifted along x by bkgOffset.x; the landscape branch
            // shifts it along y instead.
            background.position = new Vector3(UnityEngine.Camera.main.transform.position.x + bkgOffset.x,
                                              UnityEngine.Camera.main.transform.position.y,
                                              background.position.z);
		} else {

			float mod = 0f;
			if(UI.GetUIScale() < 1f) {
				mod = 0.5f;
			}

			// Short landscape screens, at most 700 units scaled by the cached uiScale, use square
			// 68x68 cells so the board fits vertically.
			if(screenHeight <= 700f*uiScale)
				cellSize = new Vector3(68.0f,68.0f,0.0f);
			else
				cellSize = new Vector3(68.0f,74.0f,0.0f);

			cellSize *= UI.GetUIScale();
			
			if(screenHeight <= 700f*uiScale)
			{
				// x centres nX columns to the right of a 265-unit side area. For example, width
				// 1024 at scale 1 with nX 9 gives 265 + 344 - 306 = 303. y starts 49 scaled units
				// into a centred 640-unit band.
				cellOffset = new Vector3(
                                         265f * UI.GetUIScale() + (Screen.width - 336f * UI.GetUIScale()) / 2f - nX * 1f / 2f * cellSize.x - mod, 
                                         34f * UI.GetUIScale() + 15 * UI.GetUIScale() + (Screen.height * 1f - 640f * UI.GetUIScale()) / 2f - mod, 
                                         0f
                );
			}
			else
			{				
				// Taller landscape screens use the same x, but the y start is 23 scaled units
				// instead of 49.
				cellOffset = new Vector3(
                                         265f * UI.GetUIScale() + (Screen.width - 336f * UI.GetUIScale()) / 2f - nX * 1f / 2f * cellSize.x - mod, 
                                         8f * UI.GetUIScale() + 15 * UI.GetUIScale() + (Screen.height * 1f - 640f * UI.GetUIScale()) / 2f - mod, 
                                         0.0f
                         );
			}

			isPortrait = false;
			
            background.position = new Vector3(UnityEngine.Camera.main.transform.position.x,
			                                  UnityEngine.Camera.main.transform.position.y + bkgOffset.y,
			                                  background.position.z);

		}

		// Cell (4,4) is the centre of the default 9x9 board. Setting z to -0.1 places the
		// character animations in front of the board.
		Int2 p = new Int2(4,4);
		Vector3 p2 = IndexToWorld(p);
		p2.z = -0.1f;

		animFlyingAce.transform.position = p2;
		animSuperSnoopy.transform.position = p2;
		animJoeCool.transform.position = p2;
		animLucyPounder.transform.position = p2;
		animLinusBlanket.transform.position = p2;
		animCBFastball.transform.position = p2;
		animSuperRed.transform.position = p2;
		animSuperOrange.transform.position = p2;
		animSuperYellow.transform.position = p2;
		animSuperGreen.transform.position = p2;
		animSuperBlue.transform.position = p2;
		animSuperPurple.transform.position = p2;
		animLose.transform.position = p2;
	}
	
	void Update () {
		// vOffset tracks the vertical position of levelObjects every frame.
		vOffset = levelObjects.transform.position.y;

		// botStart is cleared once the bot has made at least nBotMoves0 moves.
		if(nBotMoves >= nBotMoves0 && botStart > 0.0f)
		{
			botStart = 0.0f;
		}

		// Only a change in height is detected, so a change in width alone does not redo the
		// layout. After a relayout, mask models are rebuilt, the tutorial is redrawn and the
		// candies are scrambled so they move to their new positions.
		if(Screen.height != screenHeight) {
			SetupScreen();

			ArrayFcn(new del(CreateMaskModel));

			if(isTutorial)
            {
                tutorial.ReDrawTutorial();
            }
            
            Scramble();
		}
		
		// Input is handled before UpdateState so that a swap made this frame can be resolved in
		// the same frame.
		CheckInput();
		UpdateGlowCandy();
		UpdateState();
		UpdateSlowBot();
	}

	public void Scramble()
	{
		// Scrambling is throttled to once every 0.5 s, but ReAnchorCandies still runs on every
		// call. The glow hint and FastBot are both held back 1.5 s, until the scramble animation
		// is over.
		if(Time.time > nextScramble)
		{
			DestroyGlowingCandy();
			nextScramble = Time.time + 0.5f;

			ArrayFcn(new del(ScrambleAnimation));

			glowStart = Time.time+1.5f;
			Invoke("FastBot",1.5f);
		}

		ReAnchorCandies();
	}

	public void ScrambleAnimation(Int2 pos)
	{
		// Blocker cells are never moved.
		if( ! IsBlocker(pos) )
		{
			// Starting at the invalid (-1,-1) makes the loop pick at least once. Each offset is
			// (Random.value - 0.5) * 6 rounded, which gives -3 to 3. The loop repeats until it
			// gets a valid, non-blocker cell other than pos, so at least one such cell must lie
			// within three cells.
			Int2 toPos = new Int2(-1,-1);
			while(!IsValidIndex(toPos) 
			      || IsBlocker(toPos)
			      || ( pos.x == toPos.x && pos.y == toPos.y) ) {
				toPos = new Int2(pos.x+Mathf.RoundToInt((UnityEngine.Random.value-0.5f)*6.0f),
				                    pos.y+Mathf.RoundToInt((UnityEngine.Random.value-0.5f)*6.0f) );
			};

			SetCandyPos(pos, toPos);
		}
	}

	public void PauseSlowBot(bool result)
	{
		isSlowBotPaused = result;
	}

	/// <summary>
	/// Pauses the slow bot but allows exactly one more move; UpdateSlowBot clears the increment
	/// flag when it makes that move.
	/// </summary>
	public void IncrementSlowBot()
	{
		isSlowBotPaused = true;
		isIncrementSlowBot = true;
	}

	void UpdateSlowBot() 
	{
		// hack to stop last bot move...
		if(slowBot && canSelect && botWaitForFrame)
		{
			botWaitForFrame = false;
			nextBotMove = Time.time + 0.75f;
		}

		else

		if (slowBot && canSelect && Time.time > nextBotMove) {

			botWaitForFrame = true;

			// A non-zero win marker switches the slow bot off for good.
			if (botData_winAt != 0) {
				slowBot = false;
				return;
			}

			if (isSlowBotPaused == false || isIncrementSlowBot == true) {
				isIncrementSlowBot = false;
				// canSelect is cleared so no second bot move starts before this one resolves.
				canSelect = false;
				nextBotMove = Time.time + 0.75f;
				BotMove ();
			}
		}
	}

	public void LockColours()
	{
		ArrayFcn (new del (LockColour));
	}

	/// <summary>
	/// Records each cell's current type as its seed type and sets overrideSeed.
	/// </summary>
	void LockColour(Int2 pos)
	{
		GetCandy(pos).seedType = GetCandy(pos).type;
		GetCandy(pos).overrideSeed = true;
	}

	void UpdateState()
	{
		switch(state) {
		case MainState.CheckArray:
			// Read this as (timer passed and nothing moving) or isBot. In bot mode the check runs
			// at once, whatever the timers say.
			if(Time.time > nextArrayCheck && !TranslateCandy.isAnyCandyMoving || isBot) {
				cBombDelay = 0.0f;
				nextCBombDelay = 0.0f;

				ResetSpawnOffset();
				
				nCallsToUpdateState++;
				state = MainState.None;
				CheckArray();

                if(isBot)
				{
					UpdateState();
				}
			} else
			// avoid TranslateCandy.isAnyCandyMoving getting locked
			if(!isBot)
			{
				TranslateCandy.isAnyCandyMoving = false;
			}
			break;
		case MainState.Cascade:
			if(Time.time > nextCascadeStep || isBot) {
				nCallsToUpdateState++;

				cascadeCount++;
				// Each step marks candies under blockers from the top row, drops candies in every
				// column, then refills. check and filled say whether anything moved or was
				// spawned.
				TopArrayFcn(new topdel(MarkCandiesBelowBlockers));
				bool check = ColArrayFcn(new redel(CascadeV3));

				bool filled = Repopulate();

				// A queued selection is dropped once its candy starts falling, unless that candy
				// is a Wildcard.
				if(isQueuedSelection && GetCandy(queuedPos).isMoving && GetCandy(queuedPos).modifier != CandyModifier.Wildcard)
				{
					isQueuedSelection = false;
				}
				
				// The cascade ends when a step neither moved nor refilled anything, or after more
				// than 200 steps as a safeguard against endless loops. The next array check is
				// then due at once.
				if(cascadeCount > 200 || !check && !filled) {
					if(cascadeCount > 200)
					{
						Debug.LogWarning("High number of cascade iterations detected!");
					}

					state = MainState.None;									
					swap = new Int2(-1,-1);
					isSwapH = false;
					SetNextArrayCheck(Time.time);
				}

				// The multiplier is 0, so this is simply the current time and the next cascade
				// step runs on the following frame.
				nextCascadeStep = Time.time+SWAP_DURATION*0.0f;
				// When exit cells are activated, triggered specials fire, matches are removed and
				// a new cascade starts, which resets cascadeCount.
				if(CheckExitCells()) {
					SearchAndTrigger();
					InvArrayFcn(new redel(SearchAndDestroy));
					
					StartCascade();
				}

                if(isBot)
                {
                    UpdateState();
                }
			}
			break;
		}
	}

	/// <summary>
	/// Visits every cell column by column, with y going from nY-1 down to 0. It does not stop
	/// early, so every cell is processed, and it returns true if any call returned true.
	/// </summary>
	bool ColArrayFcn(redel fcn) {
		bool hasTriggered = false;
		for(int i = 0; i < nX; i++) {
			for(int j = nY-1; j > -1; j--) {
				Int2 pos = new Int2(i,j);
				if(fcn(pos)) {
					hasTriggered = true;
				}
			}
		}
		return hasTriggered;
	}

	public void StartCascade() {
		// Does nothing until the level timer has started.
		if(Time.time < level.timerStart) {
			return;
		}

		if(areCandiesShaking) {
			ArrayFcn(new del(StopShakingCandies));
			areCandiesShaking = false;
		}

		cascadeCount = 0;
		state = MainState.Cascade;
		
		// The first step waits for whichever is later: now, or the end of a pending move animation
		// in nextMoveToAt.
		nextCascadeStep = Mathf.Max(Time.time, nextMoveToAt);

		for(int i = 0; i < nX; i++) {
			splitterRow[i] = false;
		}

		if(isBot)
		{
			UpdateState();
		}
	}
	
	/// <summary>
	/// Scans right from pos for one more candy of the same type, allowing at most one gap; a
	/// blocker ends the scan. For example, for A B A the B at x+1 becomes the gap and the scan
	/// stops once nFound reaches 2. It then looks for a moveable third A that could be swapped into
	/// a spot that completes a line of three.
	/// </summary>
	bool FindValidHMatch(Int2 pos) {
		bool found = false;
		
		int nFound = 1;
		int nGap = 0;
		int gapPos = -1;
		int nCandySwaps = 0;
		
		// for jellies
		if(IsValidMatch(pos)) {
			suggestedSwap[nCandySwaps] = new Int2(pos.x,pos.y);
			nCandySwaps++;
		}
		
		if(IsValidMatch(pos)) {
			bool doCheck = true;
			Int2 pos2 = new Int2(pos.x,pos.y);
			pos2.x++;
			
			while(doCheck && pos2.x < nX) {
				if(IsValidMatch(pos2)) {
					if(GetCandy(pos).type == GetCandy(pos2).type) {
						suggestedSwap[nCandySwaps] = new Int2(pos2.x,pos2.y);
						nCandySwaps++;
						nFound++;
					} else {
						// A cell that can match but has a different type counts as the single
						// allowed gap, the same as an empty cell that is not a blocker; a second
						// gap ends the scan.
						nGap++;
						if(nGap > 1) {
							doCheck = false;
						} else {
							gapPos = pos2.x;
						}
					}
				} else if(IsBlocker(pos2)){
					doCheck = false;
				} else {
					nGap++;
					if(nGap > 1) {
						doCheck = false;
					} else {
						gapPos = pos2.x;
					}
				} 
				pos2.x++;
				// Setting pos2.x to nX ends the loop once two candies are found, so at most one
				// partner is recorded.
				if(nFound == 2) {
					pos2.x = nX;
				}
			}
		}
		
		// found at least 2
		if(nFound >= 2)
		{
			Int2 pos2 = new Int2(pos.x,pos.y);
			Int2 swap2 = new Int2(pos.x,pos.y);
			
			if(nGap == 0) {
				// For two adjacent candies at x and x+1, this checks the row above from x-1 to
				// x+2. The swap target swap2 in the same row must differ in type, which rules out
				// x and x+1. For example, A at (x+2, y+1) over a B at (x+2, y) gives A A A.
				for(int i = pos.x-1; i < pos.x+3; i++) {
					pos2.x = i;
					pos2.y = pos.y+1;
					swap2.x = i;
					swap2.y = pos.y;
					
					if(IsValidIndex(pos2)
					   && GetCandy(pos).type == GetCandy(pos2).type
					   && GetCandy(pos).type != GetCandy(swap2).type
					   && IsValidMatch(pos2)
					   && IsMoveable(swap2)
					   && IsMoveable(pos2)
					   ) {
						found = true;
						break;
					}
				}
				
				if(!found) {
					for(int i = pos.x-1; i < pos.x+3; i++) {
						pos2.x = i;
						pos2.y = pos.y-1;
						swap2.x = i;
						swap2.y = pos.y;
						
						if(IsValidIndex(pos2)
						   && GetCandy(pos).type == GetCandy(pos2).type
						   && GetCandy(pos).type != GetCandy(swap2).type
						   && IsValidMatch(pos2)
						   && IsMoveable(swap2)
						   && IsMoveable(pos2)
						   ) {
							found = true;
							break;
						}
					}
				}
				
				if(!found) {
					// Next it tries a same-type candy two cells to the left, which would slide
					// into x-1, then one two cells past the pair, which would slide into x+nFound.
					pos2.x = pos.x-2;
					pos2.y = pos.y;
					swap2.x = pos.x-1;
					swap2.y = pos.y;
					
					if(IsValidIndex(pos2)
					   && GetCandy(pos).type == GetCandy(pos2).type
					   && GetCandy(pos).type != GetCandy(swap2).type
					   && IsValidMatch(pos2)
					   && IsMoveable(swap2)
					   && IsMoveable(pos2)
					   ) {
						found = true;
					} 
					
					if(!found) {
						pos2.x = pos.x+nFound+1;
						pos2.y = pos.y;
						swap2.x = pos.x+nFound;
						swap2.y = pos.y;

						if(IsValidIndex(pos2)
						   && GetCandy(pos).type == GetCandy(pos2).type
						   && IsValidMatch(pos2)
						   && IsMoveable(swap2)
						   && IsMoveable(pos2)
						   ) {
							found = true;
						}
					}
				}
			} else {
				// With a gap, only the cells directly above and below the gap can fill it.
				pos2.x = gapPos;
				pos2.y = pos.y+1;
				
				swap2.x = gapPos;
				swap2.y = pos.y;
				
				if(IsValidIndex(pos2)
				   && GetCandy(pos).type == GetCandy(pos2).type
                   && IsValidMatch(pos2)
				   && IsMoveable(swap2)
				   && IsMoveable(pos2)
				   ) {
					found = true;
				}
				
				if(!found) {
					pos2.x = gapPos;
					pos2.y = pos.y-1;
					
					swap2.x = gapPos;
					swap2.y = pos.y;
					
					if(IsValidIndex(pos2)
					   && GetCandy(pos).type == GetCandy(pos2).type
                       && IsValidMatch(pos2)
					   && IsMoveable(swap2)
					   && IsMoveable(pos2)
					   ) {
						found = true;
					}
				}
			}
			
			// suggestedSwap is written even when no move is found, but suggestedSwap2 is
			// overwritten only when one is.
			if(found) {
				suggestedSwap[nCandySwaps] = new Int2(pos2.x,pos2.y);
				nCandySwaps++;
				
				for(int i = 0; i < 3; i++) {
					suggestedSwap2[i] = new Int2(suggestedSwap[i].x, suggestedSwap[i].y);
				}
			}
		}
		return found;
	}

	/// <summary>
	/// The vertical mirror of FindValidHMatch: it scans up in y from pos for one partner with at
	/// most one gap, then tests the columns on the right and left and the cells beyond the ends.
	/// </summary>
	bool FindValidVMatch(Int2 pos) {
		bool found = false;
		
		int nFound = 1;
		int nGap = 0;
		int gapPos = -1;
		int nCandySwaps = 0;
		
		// for jellies
		if(IsValidMatch(pos)) {
			suggestedSwap[nCandySwaps] = new Int2(pos.x,pos.y);
			nCandySwaps++;
		}
		
		if(IsValidMatch(pos)) {
			bool doCheck = true;
			Int2 pos2 = new Int2(pos.x,pos.y);
			pos2.y++;

			while(doCheck && pos2.y < nY) {
				if(IsValidMatch(pos2)) {
					if(GetCandy(pos).type == GetCandy(pos2).type) {
						suggestedSwap[nCandySwaps] = new Int2(pos2.x,pos2.y);
						nCandySwaps++;
						nFound++;
					} else {
						nGap++;
						if(nGap > 1) {
							doCheck = false;
						} else {
							gapPos = pos2.y;
						}
					}
				} else if(IsBlocker(pos2)){
					doCheck = false;
				} else {
					nGap++;
					if(nGap > 1) {
						doCheck = false;
					} else {
						gapPos = pos2.y;
					}
				} 
				pos2.y++;
				if(nFound == 2) {
					pos2.y = nY;
				}
			}
		}
		
		// found at least 2
		if(nFound >= 2)
		{
			Int2 pos2 = new Int2(pos.x,pos.y);
			Int2 swap2 = new Int2(pos.x,pos.y);

			if(nGap == 0) {
				for(int i = pos.y-1; i < pos.y+3; i++) {
					pos2.y = i;
					pos2.x = pos.x+1;
					swap2.y = i;
					swap2.x = pos.x;
					
					if(IsValidIndex(pos2)
					   && GetCandy(pos).type == GetCandy(pos2).type
					   && GetCandy(pos).type != GetCandy(swap2).type
					   && IsValidMatch(pos2)
					   && IsMoveable(swap2)
					   && IsMoveable(pos2)
					   ) {
						found = true;
						break;
					}
				}
				
				if(!found) {
					for(int i = pos.y-1; i < pos.y+3; i++) {
						pos2.y = i;
						pos2.x = pos.x-1;
						swap2.y = i;
						swap2.x = pos.x;
						
						if(IsValidIndex(pos2)
						   && GetCandy(pos).type == GetCandy(pos2).type
						   && GetCandy(pos).type != GetCandy(swap2).type
						   && IsValidMatch(pos2) 
						   && IsMoveable(swap2)
						   && IsMoveable(pos2)
						   ) {
							found = true;
							break;
						}
					}
				}
				
				if(!found) {
					pos2.y = pos.y-2;
					pos2.x = pos.x;
					swap2.y = pos.y-1;
					swap2.x = pos.x;
					
					if(IsValidIndex(pos2)
					   && GetCandy(pos).type == GetCandy(pos2).type
					   && GetCandy(pos).type != GetCandy(swap2).type
                       && IsValidMatch(pos2)
					   && IsMoveable(swap2)
					   && IsMoveable(pos2)
					   ) {
						found = true;
					} 
					
					if(!found) {
						pos2.y = pos.y+nFound+1;
						pos2.x = pos.x;
						swap2.y = pos.y+nFound;
						swap2.x = pos.x;

						if(IsValidIndex(pos2)
						   && GetCandy(pos).type == GetCandy(pos2).type
						   && GetCandy(pos).type != GetCandy(swap2).type
                           && IsValidMatch(pos2)
						   && IsMoveable(swap2)
						   && IsMoveable(pos2)
						   ) {
							found = true;
						}
					}
				}
			} else {
				pos2.y = gapPos;
				pos2.x = pos.x+1;
				
				swap2.y = gapPos;
				swap2.x = pos.x;
				
				if(IsValidIndex(pos2)
				   && GetCandy(pos).type == GetCandy(pos2).type
                   && IsValidMatch(pos2)
				   && IsMoveable(swap2)
				   && IsMoveable(pos2)
				   ) {
					found = true;
				}
				
				if(!found) {
					pos2.y = gapPos;
					pos2.x = pos.x-1;
					
					swap2.y = gapPos;
					swap2.x = pos.x;
					
					if(IsValidIndex(pos2)
					   && GetCandy(pos).type == GetCandy(pos2).type
                       && IsValidMatch(pos2)
					   && IsMoveable(swap2)
					   && IsMoveable(pos2)
					   ) {
						found = true;
					}
				}
			}
			
			if(found) {
				suggestedSwap[nCandySwaps] = new Int2(pos2.x,pos2.y);
				nCandySwaps++;
				
				for(int i = 0; i < 3; i++) {
					suggestedSwap2[i] = new Int2(suggestedSwap[i].x, suggestedSwap[i].y);
				}
			}
		}

		return found;
	}
		
	/// <summary>
	/// For a striped, wrapped or colour-bomb candy, tries swapping with each neighbour in the order
	/// up, down, left, right, skipping Wildcards and cells that cannot move. It stops at the first
	/// swap that CheckSpecialSwap scores.
	/// </summary>
	bool FindValidSpecial(Int2 pos) {
		bool found = false;
		
		Int2 pos2 = new Int2(pos.x,pos.y);
		
		if(GetCandy(pos).modifier == CandyModifier.ColourBomb
		   || GetCandy(pos).modifier == CandyModifier.HStriped
		   || GetCandy(pos).modifier == CandyModifier.VStriped
		   || GetCandy(pos).modifier == CandyModifier.Wrapped) {
			for(int i = 0; i < 4; i++) {
				switch(i) {
				case 0: pos2.x = pos.x; pos2.y = pos.y+1; break;
				case 1: pos2.x = pos.x; pos2.y = pos.y-1; break;
				case 2: pos2.x = pos.x-1; pos2.y = pos.y; break;
				case 3: pos2.x = pos.x+1; pos2.y = pos.y; break;
				}
				
                // Short-circuiting makes sure pos2 is a valid index before GetCandy(pos2) is
                // called.
                if(IsValidIndex(pos) && IsValidIndex(pos2) && GetCandy(pos2).modifier != CandyModifier.Wildcard && IsMoveable(pos) && IsMoveable(pos2)) {
                    
                    // selected, swap and both isMoving flags are left set by every attempt,
                    // including ones that fail.
                    selected = pos;
                    swap = pos2;
                    
                    GetCandy(selected).isMoving = true;
                    GetCandy(swap).isMoving = true;
                    
                    bool score = CheckSpecialSwap(false);
                    if(score) {
						suggestedSwap2[0] = new Int2(selected.x,selected.y);
						suggestedSwap2[1] = new Int2(swap.x,swap.y); 
						found = true;
						break;
                    }
                }
			}
		}
		
		return found;
	}
	
	/// <summary>
	/// allMoves is cleared first, then filled by three passes over the board: horizontal matches,
	/// vertical matches, and special swaps.
	/// </summary>
	void FindAllMoves() {
		allMoves.Clear();
		ArrayFcn(new del(FindAllHMatch));
		ArrayFcn(new del(FindAllVMatch));
		ArrayFcn(new del(FindAllSpecial));
	}
}
