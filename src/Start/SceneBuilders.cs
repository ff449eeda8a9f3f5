/*
 * The start: the scenes that the editor's scene files held, built in code. Register() gives the frame
 * driver one builder per scene name the code loads (LandingScene first, map, MemoryCleaningScene,
 * IntroAnimation, BasicScene, MainMenu) and, under their class names, the screens nothing loads by name.
 * Each builder creates the game's own classes on GameObjects and wires their inspector fields as the
 * scene would; Placeholders fills what only needs blank art.
 */
using UnityEngine;

public static partial class SceneBuilders {

	public static void Register() {
		RegisterPersistent();
		RegisterMap();
		RegisterLevel();
		RegisterOther();
	}

	static partial void RegisterPersistent();
	static partial void RegisterMap();
	static partial void RegisterLevel();
	static partial void RegisterOther();
}
