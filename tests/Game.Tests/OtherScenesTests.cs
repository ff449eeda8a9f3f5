/*
 * Starts scenes by name through the same registrations the host uses, then checks what each one
 * leaves behind: drawn controls without null-reference errors, an intro that ends in the map, and
 * a Play tap that reaches the map. Start resets shared statics and routes the game's log into a
 * fresh list. Each test sets the log back to the console in finally, because Debug.sink outlives
 * the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The scenes of OtherScenes.cs, started by name as the host starts them.
public class OtherScenesTests
{
	static List<string> Start(string scene)
	{
		var log = new List<string>();
		// These flags are cleared so the scene starts as on a first launch, not as a continuation
		// of an earlier test's run.
		MapButtons.firstLoadedGame = true;
		PlayerProfile.hasBeenLoaded = false;
		// A new scratch data folder each time, so no earlier scene's saved files are read.
		FrameDriver.Reset(Scenes.NewData());
		// The sink is set before registering and starting, so the scene's first log lines land in
		// the returned list.
		Debug.sink = log.Add;
		SceneBuilders.Register();
		// Fails at once on an unregistered name, instead of running frames of nothing.
		Assert.True(FrameDriver.HasScene(scene));
		FrameDriver.Start(scene);
		return log;
	}

	[Fact]
	public void EachDeveloperScreenDrawsItsControls()
	{
		try
		{
			foreach (string scene in new[] { "QAMenu", "TestServer", "FakeUI", "FakeSoundUI", "FakeMapUI", "BAGUI", "JailBreakTest", "SupportCode" })
			{
				List<string> log = Start(scene);
				FrameDriver.RunSeconds(2f);
				Assert.True(GUI.drawn.Count > 0, scene);
				// Each scene is checked against its own list, since Start makes a new one per
				// call.
				Assert.DoesNotContain(log, l => l.StartsWith("Error: System.NullReference"));
			}
		}
		finally
		{
			Debug.sink = Console.WriteLine;
		}
	}

	[Fact]
	public void TheIntroPlaysToItsEndAndLoadsTheMap()
	{
		try
		{
			Start("IntroAnimation");
			FrameDriver.RunSeconds(20f);
			Assert.Null(GameObject.FindObjectOfType(typeof(MapButtons)));
			// At 20 s the map is not loaded yet. The further 10 s lets the intro end, record that
			// it was watched both in the profile and in PlayerPrefs, and load the map.
			FrameDriver.RunSeconds(10f);
			Assert.Equal(1, PlayerProfile.hasWatchedIntro);
			Assert.Equal(1, PlayerPrefs.GetInt("hasWatchedIntro"));
			Assert.NotNull(GameObject.FindObjectOfType(typeof(MapButtons)));
		}
		finally
		{
			Debug.sink = Console.WriteLine;
		}
	}

	[Fact]
	public void MainMenuPlayGoesToTheMap()
	{
		try
		{
			Start("MainMenu");
			FrameDriver.RunSeconds(0.5f);
			// The half second before lets the menu build; Tap returns false when no such button
			// exists.
			Assert.True(FrameDriver.Tap("default_Play"));
			FrameDriver.RunSeconds(1f);
			Assert.NotNull(GameObject.FindObjectOfType(typeof(MapButtons)));
		}
		finally
		{
			Debug.sink = Console.WriteLine;
		}
	}
}
