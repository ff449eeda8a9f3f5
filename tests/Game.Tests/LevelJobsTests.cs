using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

// The jobs of a level as the player meets them, through the start's BasicScene entered with the statics the
// map sets. Rule tests play levels written here: every candy's colour is locked (no two neighbours alike)
// except the cells a test gives, so the board starts as the test needs it.
public class LevelJobsTests
{
	// Candy tokens of the level file: type.modifier.mask[.flags]; a colour letter alone is a locked candy.
	static string Token(string cell)
	{
		int c = "-ROYGBP".IndexOf(cell[0]);
		return c > 0 ? c + "." + (cell.Length > 1 ? cell.Substring(1) : "0.0.L") : cell;
	}

	// Writes a level (Resources, as the shipped ones): a header's keys, then the board, top row spawning.
	static void AddLevel(string name, string header, params (int x, int y, string cell)[] cells)
	{
		AddLevel(name, header, true, cells);
	}

	static void AddLevel(string name, string header, bool spawn, params (int x, int y, string cell)[] cells)
	{
		string[,] board = new string[9, 9];
		for (int y = 0; y < 9; y++)
			for (int x = 0; x < 9; x++)
				board[x, y] = ((x + 2 * y) % 5 + 1) + ".0.0.L";
		foreach (var c in cells)
			board[c.x, c.y] = Token(c.cell);
		var sb = new StringBuilder("version=1\nnX=9\nnY=9\nnColours=5\nnMoves=20\nnScore1=3000\nnScore2=5000\nnScore3=7000\n");
		sb.Append(header.Replace(' ', '\n')).Append("\nboard\n");
		for (int y = 8; y >= 0; y--)
		{
			for (int x = 0; x < 9; x++)
				sb.Append(x > 0 ? " " : "").Append(board[x, y]).Append(y == 8 && spawn && !board[x, y].Contains('S') ? (board[x, y].Split('.').Length > 3 ? "S" : ".S") : "");
			sb.Append('\n');
		}
		Resources.Add(name, new TextAsset(name, Encoding.UTF8.GetBytes(sb.ToString())));
	}

	// Enters a level as the map does (not a tutorial) on a fresh install: the level loads the profile, then the
	// test sets what it needs of it.
	static void Play(string level, int index, Action profile = null, float seconds = 4f)
	{
		Scenes.EnterLevel("BasicScene", level, index, false, () =>
		{
			PlayerProfile.vDLC = string.Empty;
			PlayerProfile.hasBeenLoaded = false;
		});
		PlayerProfile.hasSavedGame = -1;
		PlayerProfile.booster1 = PlayerProfile.booster2 = PlayerProfile.booster3 = false;
		PlayerProfile.itemWoodstock = 0;
		PlayerProfile.movesUntilNextCookie = 200;
		PlayerProfile.movesUntilNextCostume = 200;
		if (profile != null)
			profile();
		FrameDriver.RunSeconds(seconds);
	}

	static Match3 Board()
	{
		return FrameDriver.Find("Match3").GetComponent<Match3>();
	}

	static LevelStateMachine Level()
	{
		return FrameDriver.Find("Level").GetComponent<LevelStateMachine>();
	}

	static Match3.Candy Cell(int x, int y)
	{
		return Board().GetCandy(new Match3.Int2(x, y));
	}

	static string Hud(string name)
	{
		return FrameDriver.Find(name).GetComponent<UIText>().text;
	}

	static int Score()
	{
		return int.Parse(Hud("scoreText"));
	}

	static void Swap(int x1, int y1, int x2, int y2, float seconds = 3f)
	{
		Vector2 from = FrameDriver.ScreenRect(Cell(x1, y1).obj.transform.GetChild(0).gameObject).Value.center;
		Vector2 to = FrameDriver.ScreenRect(Cell(x2, y2).obj.transform.GetChild(0).gameObject).Value.center;
		FrameDriver.Drag(from.x, from.y, to.x, to.y);
		FrameDriver.RunSeconds(seconds);
	}


	// Runs the game until the named object shows (the sugar drop's bonus and refills take their time), at most 30 s.
	static bool ShownWithin(string name)
	{
		for (int i = 0; i < 60 && !Shown(name); i++)
			FrameDriver.RunSeconds(0.5f);
		return Shown(name);
	}

	static bool Shown(string name)
	{
		return FrameDriver.ScreenRect(name) != null;
	}

	[Fact]
	public void EnteringALevelShowsItsBoardObjectiveBannerHudAndPlaysMusic()
	{
		Scenes.EnterLevel("BasicScene", "level7", 7, false, () => PlayerProfile.hasSavedGame = -1);
		FrameDriver.RunSeconds(1.5f);
		Assert.Equal("Score 3000 points in 20 moves!", FrameDriver.Find("levelInstructions").GetComponent<TextMesh>().text);
		Assert.True(Shown("levelInstructions"));
		Assert.True(Shown("CandyDummy(Clone)"));
		Assert.Equal("20", Hud("movesText"));
		Assert.Equal("0", Hud("scoreText"));
		Assert.True(Level().music.isPlaying && Level().music.enabled);
		// The pop-ups wait hidden: the board and the HUD are what the screen shows.
		foreach (string popup in new[] { "winLosePopup", "lose", "timeUp", "shufflePopup", "popupMenu", "pauseMenu", "currency", "fortuneCookiePopup" })
			Assert.False(Shown(popup), popup);
		FrameDriver.RunSeconds(3f);
		Assert.False(Shown("levelInstructions"));
		Assert.Equal("3000", Hud("objectiveScoreOnly"));
	}

	[Fact]
	public void AMatchCascadesIntoAChainMatchForOneMoveAndANoMatchSwapGoesBack()
	{
		// Row 0: R R B R; row 1: . B B : swapping B and R clears R R R, and the B B falling meet the B.
		AddLevel("jobsCascade", "", (0, 0, "R"), (1, 0, "R"), (2, 0, "B"), (3, 0, "R"), (1, 1, "B"), (2, 1, "B"));
		Play("jobsCascade", 7);
		Swap(2, 0, 3, 0, 0.1f);
		// The popped candies' scores float up.
		string floating = "";
		for (int i = 0; i < 60 && floating == ""; i++)
		{
			FrameDriver.RunFrames(1);
			floating = string.Join(",", UnityEngine.Object.FindObjectsOfType<FloatingScore>().Select(f => f.score));
		}
		Assert.StartsWith("20", floating);
		FrameDriver.RunSeconds(3f);
		Assert.Equal("19", Hud("movesText"));
		Assert.True(Score() >= 120, "score " + Score());
		for (int x = 0; x < 9; x++)
			for (int y = 0; y < 9; y++)
				Assert.NotEqual(Match3.CandyType.None, Cell(x, y).type);
		// A swap making no match swaps back and costs no move.
		Match3.CandyType a = Cell(6, 6).type, b = Cell(7, 6).type;
		int score = Score();
		Swap(6, 6, 7, 6);
		Assert.Equal(a, Cell(6, 6).type);
		Assert.Equal(b, Cell(7, 6).type);
		Assert.Equal("19", Hud("movesText"));
		Assert.Equal(score, Score());
	}

	static int Count(Func<Match3.Candy, bool> which)
	{
		int n = 0;
		for (int x = 0; x < 9; x++)
			for (int y = 0; y < 9; y++)
				n += which(Cell(x, y)) ? 1 : 0;
		return n;
	}

	static string Objectives()
	{
		return string.Join(" ", new[] { "objectiveScore1", "objectiveScore2", "objectiveScore3" }.Select(Hud).Where(t => t != ""));
	}

	[Fact]
	public void FourLAndFiveMakeStripedWrappedAndColourBombsAndSpecialsClearWhatTheRulesSay()
	{
		// Row 0: R R B R (R), an R above the B: swapping it down makes four (five) in a row.
		AddLevel("jobsFour", "", (0, 0, "R"), (1, 0, "R"), (2, 0, "B"), (3, 0, "R"), (2, 1, "R"));
		Play("jobsFour", 7);
		Swap(2, 1, 2, 0);
		Assert.NotEqual(0, Count(c => c.modifier == Match3.CandyModifier.HStriped || c.modifier == Match3.CandyModifier.VStriped));
		AddLevel("jobsFive", "", (0, 0, "R"), (1, 0, "R"), (2, 0, "B"), (3, 0, "R"), (4, 0, "R"), (5, 0, "G"), (2, 1, "R"));
		Play("jobsFive", 7);
		Swap(2, 1, 2, 0);
		Assert.NotEqual(0, Count(c => c.modifier == Match3.CandyModifier.ColourBomb));
		// An L: R R B with R R above the B's column.
		AddLevel("jobsL", "", (0, 0, "R"), (1, 0, "R"), (2, 0, "B"), (2, 1, "R"), (2, 2, "R"), (3, 0, "R"));
		Play("jobsL", 7);
		Swap(3, 0, 2, 0);
		Assert.NotEqual(0, Count(c => c.modifier == Match3.CandyModifier.Wrapped || c.modifier == Match3.CandyModifier.SmallBomb));
		// A colour bomb swapped with a candy clears every candy of that colour.
		AddLevel("jobsBomb", "", (4, 4, "R7.0.L"));
		Play("jobsBomb", 7);
		Match3.CandyType colour = Cell(5, 4).type;
		int n = Count(c => c.type == colour && c.modifier == Match3.CandyModifier.None);
		Swap(4, 4, 5, 4, 5f);
		Assert.True(Score() >= 20 * (n + 1), "score " + Score() + " for " + n);
		Assert.Equal("19", Hud("movesText"));
		// Two striped candies swapped clear a row and a column.
		AddLevel("jobsStripes", "", (4, 4, "R1.0.L"), (5, 4, "O2.0.L"));
		Play("jobsStripes", 7);
		Swap(4, 4, 5, 4, 5f);
		Assert.True(Score() >= 20 * 17, "score " + Score());
		// A colour bomb swapped with a striped candy: the stripe stays to fire and the bomb's cell empties.
		AddLevel("jobsBombStripe", "", (4, 4, "R7.0.L"), (5, 4, "O1.0.L"));
		Play("jobsBombStripe", 7);
		Swap(4, 4, 5, 4, 1f);
		Assert.Equal(Match3.CandyModifier.HStriped, Cell(4, 4).modifier);
		Assert.Equal(Match3.CandyType.None, Cell(5, 4).type);
	}

	[Fact]
	public void ClearingJellyCollectingColoursAndDroppingIngredientsCountOnTheObjectives()
	{
		// The R R R match lies on a jelly and under an ingredient that falls to the exit below.
		AddLevel("jobsJelly", "nJelly=3", (0, 0, "R0.1.L"), (1, 0, "R"), (2, 0, "B"), (3, 0, "R"), (8, 8, "B0.1.L"), (8, 7, "B0.1.L"));
		Play("jobsJelly", 7);
		Assert.Equal("0/1 0/1 0/1", Objectives());
		Swap(2, 0, 3, 0, 4f);
		Assert.Equal("0/1 1/1 0/1", Objectives());
		AddLevel("jobsIngredient", "nRed=10 nIngredient1=1", (0, 0, "R0.0.LX"), (1, 0, "R"), (2, 0, "B"), (3, 0, "R"), (0, 1, "R11.0.L"));
		Play("jobsIngredient", 7);
		Assert.Equal("0/1 0/10", Objectives());
		// The ingredient flies to the icon of its count (the first slot's: objectiveScore2).
		Assert.Equal(Level().objective2.position, Level().GetObjectivePosForIngredient(0));
		Swap(2, 0, 3, 0, 4f);
		string[] done = Objectives().Split(' ');
		// A basin of two stripes swapped together.
		AddLevel("jobsBasin", "basin1=0,0,1", (4, 4, "R1.0.L"), (5, 4, "O2.0.L"));
		Play("jobsBasin", 7);
		Assert.Equal("0/1", Objectives());
		Swap(4, 4, 5, 4, 4f);
		Assert.Equal("1/1", Objectives());
		Assert.Equal("1/1", done[0]);
		Assert.True(int.Parse(done[1].Split('/')[0]) >= 3, done[1]);
	}

	[Fact]
	public void IceUnderAMatchBreaksTheMatchScoresAndTheBoardRefills()
	{
		AddLevel("jobsIce", "", (0, 0, "R0.5.L"), (1, 0, "R"), (2, 0, "B"), (3, 0, "R"));
		Play("jobsIce", 16);
		Swap(2, 0, 3, 0);
		Assert.Equal(Match3.MaskType.None, Board().GetMask(new Match3.Int2(0, 0)).type);
		// Three reds score 60, the ice more.
		Assert.True(Score() > 60, "score " + Score());
		Assert.NotEqual(Match3.CandyType.None, Cell(0, 0).type);
	}

	[Fact]
	public void ATimedLevelCountsDownFromThreeAndLosesOnTimeOut()
	{
		AddLevel("jobsTimed", "nMoves=0 nTime=5", (0, 0, "R"), (1, 0, "R"));
		Play("jobsTimed", 7, () => PlayerProfile.premiumCurrency = 20, 0.5f);
		// The countdown's digits come in turn.
		string shown = "";
		for (int i = 0; i < 240; i++)
		{
			FrameDriver.RunFrames(1);
			foreach (string n in new[] { "n3", "n2", "n1" })
				if (FrameDriver.Find(n).renderer.enabled && !shown.Contains(n))
					shown += n;
		}
		Assert.Equal("n3n2n1", shown);
		Assert.True(ShownWithin("lose"));
		Assert.Equal("Out of time!", FrameDriver.Find("lose_title").GetComponent<BitmapText>().text);
		// A continue bought gives 15 seconds more and play goes on.
		FrameDriver.RunSeconds(1f);
		Assert.True(FrameDriver.Tap("lose_yes"));
		FrameDriver.RunSeconds(1f);
		Assert.True(FrameDriver.Tap("buyLives2_Yes"));
		FrameDriver.RunSeconds(2f);
		Assert.Equal(15, PlayerProfile.premiumCurrency);
		Assert.False(Shown("lose"));
		FrameDriver.RunSeconds(8f);
		Assert.False(Shown("lose"));
	}

	[Fact]
	public void AfterIdlingAHintGlowsAndABoardWithNoMoveShuffles()
	{
		AddLevel("jobsHint", "", (0, 0, "R"), (1, 0, "R"), (2, 0, "B"), (3, 0, "R"));
		Play("jobsHint", 7);
		FrameDriver.RunSeconds(3f);
		Assert.Contains(Board().glowCandies, g => g != null && g.activeInHierarchy);
		AddLevel("jobsStuck", "");
		// A move that leaves no move (nothing refills) brings the shuffle prompt.
		AddLevel("jobsLastMove", "", false, threeReds);
		Play("jobsLastMove", 7);
		Swap(2, 0, 3, 0, 0.1f);
		Assert.True(ShownWithin("shufflePopup"));
		// Before the first move the board shuffles at once: its locked colours move and a hint comes.
		Play("jobsStuck", 7);
		int moved = 0;
		for (int x = 0; x < 9; x++)
			for (int y = 0; y < 9; y++)
				moved += (int)Cell(x, y).type != (x + 2 * y) % 5 + 1 ? 1 : 0;
		Assert.True(moved > 0);
		Assert.Contains(Board().glowCandies, g => g != null);
	}

	// Row 0: R R B R: swapping B and R matches three reds.
	static readonly (int, int, string)[] threeReds = { (0, 0, "R"), (1, 0, "R"), (2, 0, "B"), (3, 0, "R") };

	[Fact]
	public void WinningTurnsLeftoverMovesIntoBonusShowsStarsAndScoreAndUnlocksTheNextLevel()
	{
		// Clearing the one jelly under the reds wins.
		AddLevel("jobsWin", "nJelly=1 nMoves=10 nScore1=50 nScore2=100 nScore3=100000", (0, 0, "R0.1.L"), (1, 0, "R"), (2, 0, "B"), (3, 0, "R"));
		Play("jobsWin", 7);
		PlayerProfile.progress = 7;
		PlayerProfile.isPlayingLastLevel = true;
		Swap(2, 0, 3, 0, 1f);
		Assert.True(ShownWithin("winLosePopup"));
		FrameDriver.RunSeconds(1f);
		Assert.True(Score() > 60 + 20, "score " + Score());
		Assert.Matches("winPopupScoreText \\[.*\\] \"" + Score() + "\"", FrameDriver.Dump());
		// One star: the second needs half way from the first to the third (50025).
		Assert.True(FrameDriver.Find("winPopupStar1").renderer.enabled && !FrameDriver.Find("winPopupStar2").renderer.enabled);
		Assert.Equal(8, PlayerProfile.progress);
		Assert.Equal(8, PlayerPrefs.GetInt("Progress"));
		Assert.Equal(1, PlayerProfile.GetStars(6));
		// Retry reloads the level through the pre-game panel.
		Assert.True(FrameDriver.Tap("winLoseButton"));
		FrameDriver.RunSeconds(1f);
		Assert.True(Shown("preGame"));
		Assert.True(FrameDriver.Tap("preGame_Play"));
		FrameDriver.RunSeconds(4f);
		Assert.Equal("10", Hud("movesText"));
		Assert.Equal(Match3.CandyType.Blue, Cell(2, 0).type);
	}

	[Fact]
	public void OutOfMovesALifeGoesAndAContinueBoughtGivesFiveMovesOrOpensTheShop()
	{
		AddLevel("jobsLose", "nRed=30 nMoves=1", threeReds);
		Play("jobsLose", 7);
		PlayerProfile.premiumCurrency = 20;
		PlayerProfile.nLives = 5;
		Swap(2, 0, 3, 0, 6f);
		Assert.True(Shown("lose"));
		Assert.Equal(4, PlayerProfile.nLives);
		Assert.True(FrameDriver.Tap("lose_yes"));
		FrameDriver.RunSeconds(1f);
		Assert.True(Shown("buyLives2"));
		Assert.True(FrameDriver.Tap("buyLives2_Yes"));
		FrameDriver.RunSeconds(2f);
		Assert.Equal("5", Hud("movesText"));
		Assert.Equal(15, PlayerProfile.premiumCurrency);
		Assert.False(Shown("lose") || Shown("buyLives2"));
		// Short of currency, the shop.
		Play("jobsLose", 7);
		PlayerProfile.premiumCurrency = 0;
		Swap(2, 0, 3, 0, 6f);
		FrameDriver.Tap("lose_yes");
		FrameDriver.RunSeconds(1f);
		FrameDriver.Tap("buyLives2_Yes");
		FrameDriver.RunSeconds(1f);
		Assert.True(Shown("currency"));
		// An egg falling out of the exit breaks: the level is lost.
		AddLevel("jobsEgg", "nRed=30", (0, 0, "R0.0.LX"), (1, 0, "R"), (2, 0, "B"), (3, 0, "R"), (0, 1, "R22.0.L"));
		Play("jobsEgg", 7);
		Swap(2, 0, 3, 0, 1f);
		Assert.True(ShownWithin("lose"));
		Assert.Equal("An egg broke!", FrameDriver.Find("lose_title").GetComponent<BitmapText>().text);
	}

	[Fact]
	public void WithDrWoodstockOwnedRunningOutOfMovesContinuesFreeOnce()
	{
		AddLevel("jobsWoodstock", "nRed=30 nMoves=1", threeReds);
		Play("jobsWoodstock", 7, () => PlayerProfile.itemWoodstock = 1);
		PlayerProfile.itemWoodstock = 1;
		Swap(2, 0, 3, 0, 10f);
		Assert.False(Shown("lose"));
		Assert.Equal("5", Hud("movesText"));
	}

	[Fact]
	public void PreLevelBoostersChosenOnTheMapArePlacedAtTheStartAndCountedDown()
	{
		Play("level7", 7, () =>
		{
			PlayerProfile.booster1 = PlayerProfile.booster3 = true;
			PlayerProfile.nBooster1 = PlayerProfile.nBooster2 = 1;
		}, 6f);
		Assert.True(Count(c => c.modifier == Match3.CandyModifier.HStriped || c.modifier == Match3.CandyModifier.VStriped) >= 2);
		Assert.NotEqual(0, Count(c => c.modifier == Match3.CandyModifier.ColourBomb));
		Assert.Equal(0, PlayerProfile.nBooster1);
		Assert.Equal(0, PlayerProfile.nBooster2);
	}

	[Fact]
	public void APowerUpInStockClearsTheTappedCandyAndOneOutOfStockIsBoughtForCurrency()
	{
		AddLevel("jobsPowerUps", "");
		Play("jobsPowerUps", 7, () => { PlayerProfile.nPowerup1 = 1; PlayerProfile.nPowerup2 = 0; PlayerProfile.premiumCurrency = 20; });
		Assert.True(FrameDriver.Tap("buttonPowerup1"));
		FrameDriver.RunSeconds(1f);
		Vector2 cell = FrameDriver.ScreenRect(Cell(4, 4).obj.transform.GetChild(0).gameObject).Value.center;
		FrameDriver.Click(cell.x, cell.y);
		FrameDriver.RunSeconds(5f);
		Assert.Equal(0, PlayerProfile.nPowerup1);
		Assert.True(Score() >= 20, "score " + Score());
		Assert.Equal("20", Hud("movesText"));
		// None in stock: the store pop-up sells a pack of three (once the board has settled).
		InGameButtons buttons = FrameDriver.Find("InGameButtons").GetComponent<InGameButtons>();
		for (int i = 0; i < 20 && Time.time < buttons.nextPowerUp; i++)
			FrameDriver.RunSeconds(0.5f);
		Assert.True(FrameDriver.Tap("buttonPowerup2"));
		FrameDriver.RunSeconds(1f);
		Assert.True(Shown("popupMenu"));
		Assert.True(FrameDriver.Tap("popup_yesButton"));
		FrameDriver.RunSeconds(1f);
		Assert.Equal(0, PlayerProfile.premiumCurrency);
		Assert.Equal(3, PlayerProfile.nPowerup2);
		// Bought, it is armed: the tapped candy's column goes.
		int score = Score();
		cell = FrameDriver.ScreenRect(Cell(2, 4).obj.transform.GetChild(0).gameObject).Value.center;
		FrameDriver.Click(cell.x, cell.y);
		FrameDriver.RunSeconds(5f);
		Assert.Equal(2, PlayerProfile.nPowerup2);
		Assert.True(Score() >= score + 9 * 20, "score " + Score());
	}

	[Fact]
	public void PauseTogglesPersistAndQuittingAfterAMoveCostsALifeAndReturnsToTheMap()
	{
		AddLevel("jobsPause", "", threeReds);
		Play("jobsPause", 7, () => PlayerProfile.nLives = 5);
		Swap(2, 0, 3, 0);
		Assert.True(FrameDriver.Tap("pauseButton"));
		FrameDriver.RunSeconds(1f);
		Assert.True(Shown("pauseMenu"));
		// Each button shows the look of its setting (on) from the start.
		Assert.Contains("pause_soundButton/On [", FrameDriver.Dump());
		Assert.True(FrameDriver.Tap("pause_soundButton"));
		FrameDriver.RunSeconds(0.5f);
		Assert.True(FrameDriver.Tap("pause_musicButton"));
		FrameDriver.RunSeconds(0.5f);
		Assert.Equal(0, PlayerPrefs.GetInt("soundVolume", 1));
		Assert.Equal(0, PlayerPrefs.GetInt("musicVolume", 1));
		Assert.True(FrameDriver.Tap("pause_exitButton"));
		FrameDriver.RunSeconds(1f);
		Assert.True(Shown("exitGame"));
		Assert.True(FrameDriver.Tap("exitGame_yesButton"));
		FrameDriver.RunSeconds(3f);
		Assert.Equal(4, PlayerProfile.nLives);
		Assert.Equal("Map", MemoryCleaner.targetScene);
		Assert.Null(FrameDriver.Find("Level"));
	}

	[Fact]
	public void AFortuneCookieShowsItsProverbAndGivesCurrencyAndACostumeBoxAddsASignpostPiece()
	{
		AddLevel("jobsGifts", "", (0, 0, "R"), (1, 0, "R"), (2, 0, "B"), (3, 0, "R"), (1, 1, "R18.0.L"), (0, 1, "R19.0.L"));
		Play("jobsGifts", 7, () => { PlayerProfile.premiumCurrency = 0; PlayerProfile.costumeProgress = 0; });
		Swap(2, 0, 3, 0, 5f);
		Assert.True(Shown("fortuneCookiePopup"));
		Assert.NotEqual("", FrameDriver.Find("fortuneCookieText").GetComponent<TextMesh>().text);
		Assert.Equal(1, PlayerProfile.premiumCurrency);
		Assert.Equal(1, PlayerProfile.costumeProgress);
		Assert.True(FrameDriver.Find("costumePiece1").renderer.enabled);
	}

	[Fact]
	public void ATutorialDarkensTheBoardLightsTheSwapToMakeAndAllowsOnlyThatSwap()
	{
		Scenes.EnterLevel("BasicScene", "level1", 1, true);
		FrameDriver.RunSeconds(4f);
		Assert.True(FrameDriver.Find("Match3").transform.Find("darkenBackground").renderer.enabled);
		string first = FrameDriver.Find("instructions").GetComponent<TextMesh>().text;
		Assert.True(Shown("instructions") && first != "");
		Swap(0, 0, 1, 0);
		Assert.Equal("12", Hud("movesText"));
		Swap(5, 5, 6, 5, 5f);
		Assert.Equal("11", Hud("movesText"));
		Assert.NotEqual(first, FrameDriver.Find("Match3").GetComponent<Tutorial>().instructions.text);
	}
}
