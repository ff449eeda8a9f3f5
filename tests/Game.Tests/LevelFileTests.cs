/*
 * Levels are entered through Scenes.EnterLevel, and the board is then read back through Match3 and
 * the HUD texts to check that level data survives a write and a read. Cells turns the 9 by 9 board
 * into one string, so two board states compare with a single equality. Each test changes the board
 * or the level source between a save and a load. A passing comparison shows that the load, not the
 * old state, produced the board.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

// Level files as the game reads and writes them: the level editor's save and load, the map's pre-game
// panel, the autosave on pause and the downloaded levels, each through the start's scenes.
public class LevelFileTests
{
	static void Enter(string scene, string level, int index, Action beforeStart = null)
	{
		// Tutorial levels are not autosaved: play level 1 as a replay.
		Scenes.EnterLevel(scene, level, index, false, () =>
		{
			// These reset the DLC version and the saved-game marker, so state from an earlier test
			// can't decide which level is loaded or restored.
			PlayerProfile.vDLC = string.Empty;
			PlayerProfile.hasSavedGame = -1;
			if (beforeStart != null)
				beforeStart();
		});
		// Four seconds lets the level load and its board settle before anything reads it.
		FrameDriver.RunSeconds(4f);
	}

	static Match3 Board()
	{
		return FrameDriver.Find("Match3").GetComponent<Match3>();
	}

	static string Hud(string name)
	{
		return FrameDriver.Find(name).GetComponent<UIText>().text;
	}

	// Every cell's candy and mask, as the level file keeps them: a colour only when it is locked.
	static string Cells()
	{
		var sb = new StringBuilder();
		// Only the 9 by 9 grid is compared.
		for (int y = 0; y < 9; y++)
			for (int x = 0; x < 9; x++)
			{
				Match3.Candy c = Board().GetCandy(new Match3.Int2(x, y));
				Match3.CandyMask m = Board().GetMask(new Match3.Int2(x, y));
				// Each cell reads like "3,3:any.Liquorice.Jelly1S". S marks a spawn point and X
				// marks an exit, and N appears when ingredients can't spawn there.
				sb.Append(x).Append(',').Append(y).Append(':').Append(c.overrideSeed ? c.type.ToString() : "any").Append('.').Append(c.modifier).Append('.').Append(m.type)
					.Append(m.isSpawnPoint ? "S" : "").Append(m.isExit ? "X" : "").Append(m.canSpawnIngredients ? "" : "N").Append('\n');
			}
		return sb.ToString();
	}

	[Fact]
	public void ALevelSavedByTheEditorLoadsBackCellByCell()
	{
		SceneBuilders.levelEditorWanted = true;
		try
		{
			Enter("BasicScene", "level7", 7);
		}
		finally
		{
			// Reset in finally, so later tests don't get the editor even if entering fails.
			SceneBuilders.levelEditorWanted = false;
		}
		GameObject editor = FrameDriver.Find("LevelEditor");
		// Saves, then changes two cells, then loads. Equality afterwards proves the load rewrote
		// both cells.
		editor.SendMessage("SaveFilePopup", false);
		string saved = Cells();
		Board().GetMask(new Match3.Int2(4, 4)).type = Match3.MaskType.Jelly2;
		Board().GetMask(new Match3.Int2(0, 0)).isExit = false;
		editor.SendMessage("LoadFilePopup", null);
		Assert.Equal(saved, Cells());
	}

	[Fact]
	public void TheMapsPreGamePanelShowsTheLevelsTargetScore()
	{
		Enter("map", "level7", 7);
		MapButtons map = (MapButtons)UnityEngine.Object.FindObjectOfType(typeof(MapButtons));
		// Forcing PreGame fills the panel; level 7's target should read 7000.
		map.SetState(MapButtons.GameState.PreGame);
		Assert.Equal("7000", map.preGame_ScoreTarget.text);
	}

	[Fact]
	public void AnAutosaveWrittenOnPauseRestoresMovesScoreAndBoard()
	{
		Enter("BasicScene", "level1", 1);
		Vector2 from = FrameDriver.ScreenRect(Board().GetCandy(new Match3.Int2(5, 5)).obj.transform.GetChild(0).gameObject).Value.center;
		Vector2 to = FrameDriver.ScreenRect(Board().GetCandy(new Match3.Int2(6, 5)).obj.transform.GetChild(0).gameObject).Value.center;
		// Dragging between the centres of the candies at (5,5) and (6,5) makes one move, and three
		// seconds let its cascades finish.
		FrameDriver.Drag(from.x, from.y, to.x, to.y);
		FrameDriver.RunSeconds(3f);
		FrameDriver.Pause(true);
		string board = Cells();
		FrameDriver.Start("BasicScene");
		FrameDriver.RunSeconds(4f);
		// The shipped level 1 starts with 12 moves (see the nMoves line below), so one move leaves
		// 11.
		Assert.Equal("11", Hud("movesText"));
		Assert.Equal("60", Hud("scoreText"));
		Assert.Equal(board, Cells());
	}

	[Fact]
	public void ADownloadedLevelTakesThePlaceOfTheShippedOne()
	{
		// Raising nMoves from 12 to 17 lets the HUD show which copy of the level was loaded.
		string level = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "level1.txt")).Replace("nMoves=12", "nMoves=17");
		// The download is registered in beforeStart, so it is in place before the level is read.
		Enter("BasicScene", "level1", 1, () => PlayerProfile.GetDLCSuccess("v1.5.0.3",
			new Dictionary<string, byte[]> { { "level1.txt", Encoding.UTF8.GetBytes(level) } }));
		Assert.Equal("17", Hud("movesText"));
	}
}
