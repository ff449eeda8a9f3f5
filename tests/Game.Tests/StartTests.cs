/*
 * Runs the game as the host launches it: each test starts the app with new or reused save data,
 * taps named screen elements through the frame driver, runs frames for set times, then checks the
 * loaded scene or the map's state. Each test sets Debug.sink back to console output at the end,
 * whether it passes or fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The game as the host starts it: LandingScene first, then the map's title screen.
public class StartTests
{
	/// <summary>
	/// Null data means a fresh save. Passing the same data string again acts as a later launch of
	/// the same install.
	/// </summary>
	static List<string> Start(string data = null)
	{
		var log = new List<string>();
		Scenes.StartApp(data ?? Scenes.NewData(), log.Add);
		return log;
	}

	[Fact]
	public void FirstSceneReachesTheTitleScreen()
	{
		try
		{
			List<string> log = Start();
			Assert.NotNull(FrameDriver.ScreenRect("titleScreen_Play"));
			Assert.DoesNotContain(log, l => l.StartsWith("Error: System."));
			Assert.Equal(MapButtons.GameState.TitleScreen, ((MapButtons)GameObject.FindObjectOfType(typeof(MapButtons))).GetState());
		}
		finally
		{
			Debug.sink = Console.WriteLine;
		}
	}

	[Fact]
	public void PlayOnTheTitleScreenGoesToTheIntroOrTheMap()
	{
		try
		{
			Start();
			Assert.True(FrameDriver.Tap("titleScreen_Play"));
			FrameDriver.RunSeconds(1f);
			Assert.Equal("IntroAnimation", Application.loadedLevelName);
		}
		finally
		{
			Debug.sink = Console.WriteLine;
		}
	}

	[Fact]
	public void ALaterStartKeepsTheIntroWatchedAndPlayGoesStraightToTheMap()
	{
		try
		{
			string data = Scenes.NewData();
			Start(data);
			FrameDriver.Tap("titleScreen_Play");
			// Thirty-two seconds lets the intro run through, so the profile marks it as watched.
			FrameDriver.RunSeconds(32f);
			Assert.Equal(1, PlayerProfile.hasWatchedIntro);
			// Clearing the flag in memory shows that the second start reads it back from the saved
			// data.
			PlayerProfile.hasWatchedIntro = 0;
			List<string> log = Start(data);
			Assert.DoesNotContain(log, l => l.StartsWith("Dialog: "));
			Assert.True(FrameDriver.Tap("titleScreen_Play"));
			FrameDriver.RunSeconds(1f);
			Assert.Equal(MapButtons.GameState.Default, ((MapButtons)GameObject.FindObjectOfType(typeof(MapButtons))).GetState());
		}
		finally
		{
			Debug.sink = Console.WriteLine;
		}
	}

	[Fact]
	public void TheMapShowsChapterOnesLevelButtonsAndLevelOneOpensItsBriefing()
	{
		try
		{
			Start();
			FrameDriver.Tap("titleScreen_Play");
			FrameDriver.RunSeconds(30f);
			var places = new List<Rect>();
			foreach (Transform t in GameObject.Find("Chapter1").GetComponentsInChildren<Transform>())
				if (t.name.EndsWith("Level(Clone)"))
					places.Add(FrameDriver.ScreenRect(t.renderer != null ? t.gameObject : t.Find("Lock").gameObject).Value);
			Assert.Equal(15, places.Count);
			foreach (Rect a in places)
				Assert.Single(places, b => a.x < b.xMax && b.x < a.xMax && a.y < b.yMax && b.y < a.yMax);
			Assert.True(FrameDriver.Tap("UnlockedLevel(Clone)"));
			FrameDriver.RunSeconds(1f);
			// The online briefing, or the offline one it turns into without a connection.
			MapButtons.GameState state = ((MapButtons)GameObject.FindObjectOfType(typeof(MapButtons))).GetState();
			Assert.True(state == MapButtons.GameState.PreGame2 || state == MapButtons.GameState.PreGame, state.ToString());
		}
		finally
		{
			Debug.sink = Console.WriteLine;
		}
	}
}
