using System;
using System.IO;
using UnityEngine;
using Xunit;

// The level as the host runs it: the start's scenes, entered with the statics the map sets for level 1.
public class LevelSceneTests
{
	static void Enter(string scene)
	{
		Scenes.EnterLevel(scene, "level1", 1, true);
		FrameDriver.RunSeconds(4f);
	}

	static string Hud(string name)
	{
		return FrameDriver.Find(name).GetComponent<UIText>().text;
	}

	static Match3 Board()
	{
		return FrameDriver.Find("Match3").GetComponent<Match3>();
	}

	static Vector2 CellOnScreen(int x, int y)
	{
		GameObject candy = Board().GetCandy(new Match3.Int2(x, y)).obj.transform.GetChild(0).gameObject;
		return FrameDriver.ScreenRect(candy).Value.center;
	}

	[Fact]
	public void EnteringLevel1BuildsItsBoardWithMovesAndTargetInTheHud()
	{
		Enter("BasicScene");
		// The top row of Resources/level1.txt: 2 2 5 1 2 1 1 2 4, colours locked.
		int[] top = { 2, 2, 5, 1, 2, 1, 1, 2, 4 };
		for (int x = 0; x < 9; x++)
			Assert.Equal(top[x], (int)Board().GetCandy(new Match3.Int2(x, 8)).type);
		Assert.NotNull(FrameDriver.ScreenRect(Board().GetCandy(new Match3.Int2(4, 4)).obj.transform.GetChild(0).gameObject));
		Assert.Equal("12", Hud("movesText"));
		// A tutorial level keeps its banner hidden (the tutorial talks instead); its text is set all the same.
		Assert.Equal("Score 800 points in 12 moves!", FrameDriver.Find("Level").GetComponent<LevelStateMachine>().levelInstructions.text);
	}

	[Fact]
	public void ASwapThatMakesAMatchScoresAndCostsAMove()
	{
		Enter("BasicScene");
		Vector2 from = CellOnScreen(5, 5), to = CellOnScreen(6, 5);
		FrameDriver.Drag(from.x, from.y, to.x, to.y);
		FrameDriver.RunSeconds(3f);
		Assert.Equal("11", Hud("movesText"));
		Assert.Equal("60", Hud("scoreText"));
	}

	[Fact]
	public void MemoryCleaningSceneLoadsItsTargetAndRemovesItself()
	{
		MemoryCleaner.targetScene = "BasicScene";
		Scenes.EnterLevel("MemoryCleaningScene", "level1", 1, true);
		Mesh background = UnityEngine.Object.FindObjectOfType<MemoryCleaner>().vColor.GetComponent<MeshFilter>().mesh;
		FrameDriver.Frame();
		Assert.Equal(1f, background.colors[0].a);
		FrameDriver.RunSeconds(1.5f);
		Assert.Equal(0f, background.colors[0].a);
		FrameDriver.RunSeconds(2.5f);
		Assert.Null(UnityEngine.Object.FindObjectOfType<MemoryCleaner>());
		Assert.Equal("12", Hud("movesText"));
	}
}
