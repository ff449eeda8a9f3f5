// The example host: starts the game on the engine stand-in and turns the lines read from standard input into
// frames, touches, keys, OnGUI clicks, typing and screen dumps (README.md lists the commands).
using System;
using System.Globalization;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		string scene = "LandingScene", data = null;
		// Arguments are read in pairs, so an unknown flag skips its value as well, and a trailing
		// lone argument is ignored.
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--scene")
				scene = args[i + 1];
			else if (args[i] == "--data")
				data = args[i + 1];
		}
		SceneBuilders.Register();
		FrameDriver.Reset(data);
		// Builders are registered and the driver is reset with the data path before the scene
		// starts; a scene that fails to start ends the process with exit code 1.
		if (!FrameDriver.Start(scene))
			return 1;
		string line;
		// Application.hasQuit is checked before each read, so a quit from inside the game stops
		// the loop without consuming another input line.
		while (!Application.hasQuit && (line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#"))
				continue;
			int space = line.IndexOf(' ');
			string command = space < 0 ? line : line.Substring(0, space);
			// rest keeps the whole remainder, spaces included, for commands that take a name or
			// text, such as "tap Play Button"; words holds it split, for the numeric commands.
			string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
			string[] words = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			try
			{
				if (!Run(command, rest, words))
					break;
			}
			catch (FormatException)
			{
				// A malformed number or too few arguments, such as "drag 1 2", echoes the line
				// with "?" and the loop goes on.
				Console.WriteLine("? " + line);
			}
			catch (IndexOutOfRangeException)
			{
				Console.WriteLine("? " + line);
			}
		}
		return 0;
	}

	static float Number(string s)
	{
		// Parsing in the invariant culture always reads "0.5" as one half, whatever the system
		// locale.
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	static bool Run(string command, string rest, string[] words)
	{
		// A native dialog is modal, as on Android: touches and clicks wait for its answer.
		if ((command == "tap" || command == "click" || command == "drag" || command == "gui") && AndroidBridge.OpenDialog != null)
		{
			Console.WriteLine("not delivered: the dialog waits for answer (" + AndroidBridge.OpenDialog + ")");
			return true;
		}
		switch (command)
		{
			case "wait": FrameDriver.RunSeconds(Number(words[0])); break;
			// The count is truncated toward zero, so "frames 2.9" runs 2 frames.
			case "frames": FrameDriver.RunFrames((int)Number(words[0])); break;
			case "tap":
				if (!FrameDriver.Tap(rest))
					Console.WriteLine("no object named " + rest + " is shown");
				break;
			case "click": FrameDriver.Click(Number(words[0]), Number(words[1])); break;
			case "drag": FrameDriver.Drag(Number(words[0]), Number(words[1]), Number(words[2]), Number(words[3])); break;
			case "key": FrameDriver.Key(rest); break;
			case "gui":
				if (!FrameDriver.Gui(rest))
					Console.WriteLine("no OnGUI control labelled " + rest);
				break;
			case "type": FrameDriver.Type(rest); break;
			case "answer":
				if (!FrameDriver.Answer(rest))
					Console.WriteLine("no dialog answers " + rest);
				break;
			case "pause": FrameDriver.Pause(true); break;
			case "resume": FrameDriver.Pause(false); break;
			case "show": Console.Write(FrameDriver.Dump()); break;
			// Returning false stops the input loop, and Main then returns 0.
			case "quit": return false;
			default: Console.WriteLine("? " + command); break;
		}
		return true;
	}
}
