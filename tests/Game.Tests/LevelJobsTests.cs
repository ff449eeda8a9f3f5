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
				sb.Append(x > 0 ? " " : "").Append(board[x, y]).Append(y == 8 && !board[x, y].Contains('S') ? (board[x, y].Split('.').Length > 3 ? "S" : ".S") : "");
			sb.Append('\n');
		}
		Resources.Add(name, new TextAsset(name, Encoding.UTF8.GetBytes(sb.ToString())));
	}

	// Enters a level as the map does (not a tutorial), after the profile's own load.
	static void Play(string level, int index, Action profile = null)
	{
		SceneBuilders.Register();
		FrameDriver.Reset(Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N")));
		LevelStateMachine.levelIndex = index;
		LevelStateMachine.levelID = "" + index;
		LevelStateMachine.levelFileName = level;
		Tutorial.tutorialIndex = 0;
		PlayerProfile.isTutorial = false;
		PlayerProfile.vDLC = string.Empty;
		PlayerProfile.hasSavedGame = -1;
		PlayerProfile.booster1 = PlayerProfile.booster2 = PlayerProfile.booster3 = false;
		PlayerProfile.itemWoodstock = 0;
		PlayerProfile.movesUntilNextCookie = 200;
		PlayerProfile.movesUntilNextCostume = 200;
		if (profile != null)
			profile();
		FrameDriver.Start("BasicScene");
		FrameDriver.RunSeconds(4f);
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

	static bool Shown(string name)
	{
		return FrameDriver.ScreenRect(name) != null;
	}

	[Fact]
	public void EnteringALevelShowsItsBoardObjectiveBannerHudAndPlaysMusic()
	{
		SceneBuilders.Register();
		FrameDriver.Reset(Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N")));
		LevelStateMachine.levelIndex = 7;
		LevelStateMachine.levelID = "7";
		LevelStateMachine.levelFileName = "level7";
		PlayerProfile.isTutorial = false;
		PlayerProfile.hasSavedGame = -1;
		FrameDriver.Start("BasicScene");
		FrameDriver.RunSeconds(1.5f);
		Assert.Equal("Score 3000 points in 20 moves!", FrameDriver.Find("levelInstructions").GetComponent<TextMesh>().text);
		Assert.True(Shown("levelInstructions"));
		Assert.True(Shown("CandyDummy(Clone)"));
		Assert.Equal("20", Hud("movesText"));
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
		Swap(2, 0, 3, 0);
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
}
