using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Loads a scene of the objects a test names, as the engine loads any scene: built first, then woken.
static class Scenes
{
	public static void Load(Action build)
	{
		string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		FrameDriver.Reset(data);
		FrameDriver.RegisterScene("TestScene", build);
		FrameDriver.Start("TestScene");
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
