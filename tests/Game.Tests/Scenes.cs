using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Loads a scene of the objects a test names, as the engine loads any scene: built first, then woken.
static class Scenes
{
	public static void Load(Action build)
	{
		FrameDriver.Reset(NewData());
		FrameDriver.RegisterScene("TestScene", build);
		FrameDriver.Start("TestScene");
	}

	// A scratch data folder (the game's persistentDataPath).
	public static string NewData()
	{
		return Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
	}

	// A run of the app on that data folder, as the host starts it, to the title screen; the game's log goes to sink.
	public static MapButtons StartApp(string data, Action<string> sink)
	{
		MapButtons.firstLoadedGame = true;
		PlayerProfile.hasBeenLoaded = false;
		FrameDriver.Reset(data);
		UnityEngine.Debug.sink = sink;
		SceneBuilders.Register();
		FrameDriver.Start("LandingScene");
		FrameDriver.RunSeconds(3f);
		return (MapButtons)GameObject.FindObjectOfType(typeof(MapButtons));
	}

	// Starts the scene on a scratch data folder with the statics the map sets for that level;
	// beforeStart sets what else the test needs before the scene starts.
	public static void EnterLevel(string scene, string level, int index, bool tutorial, Action beforeStart = null)
	{
		SceneBuilders.Register();
		FrameDriver.Reset(NewData());
		LevelStateMachine.levelIndex = index;
		LevelStateMachine.levelID = "" + index;
		LevelStateMachine.levelFileName = level;
		Tutorial.tutorialIndex = 0;
		PlayerProfile.isTutorial = tutorial;
		// The sound settings of a new install (the profile's statics outlive a test).
		PlayerProfile.musicVolume = PlayerProfile.soundVolume = 1;
		if (beforeStart != null)
			beforeStart();
		FrameDriver.Start(scene);
	}

	// Runs frames until done() or 10 s have passed, for replies that come over HTTP.
	public static bool Until(Func<bool> done)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (!done() && clock.Elapsed < TimeSpan.FromSeconds(10))
		{
			FrameDriver.Frame();
			Thread.Sleep(2);
		}
		return done();
	}

	public static GameObject Camera()
	{
		var go = new GameObject("Main Camera", typeof(Camera));
		go.tag = "MainCamera";
		go.transform.position = new Vector3(0f, 0f, -10f);
		return go;
	}

	// An object that shows a blank quad, with the given scripts.
	public static GameObject Quad(string name, params Type[] scripts)
	{
		var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
		go.GetComponent<MeshFilter>().sharedMesh = Mesh.Quad(1f, 1f);
		foreach (Type t in scripts)
			go.AddComponent(t);
		return go;
	}

	public static float Width(Mesh mesh)
	{
		return mesh.vertices[1].x - mesh.vertices[0].x;
	}
}
