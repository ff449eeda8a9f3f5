/*
 * The rest of the scenes: "IntroAnimation" (the intro, which plays 27.5 s and then loads the map through
 * MemoryCleaningScene), "MainMenu" (the legacy front end: Play loads the map) and, under their class names,
 * the screens nothing loads by name: the legacy level list (DummyMap with its MapUI, registered as both
 * "DummyMap" and "MapUI") and the developer screens. Each builder starts with the persistent managers and
 * the main camera (BuildPersistent); the managers' duplicate checks drop the copies.
 */
using System;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

public static partial class SceneBuilders {

	// Developer screens that need only the persistent managers: one object each, named after its class.
	static readonly Type[] devScreens = {
		typeof(TestServer), typeof(SSDSocialTestUI), typeof(FakeUI), typeof(FakeSoundUI),
		typeof(BAGUI), typeof(JailBreakTest), typeof(SupportCode)
	};

	const int dummyLevels = 45;

	// What a screen that lives on the map adds to it. MapButtons' first start in a run detours through
	// LandingScene, which loads "map" again: the screen comes back with it, for the rest of the run.
	static Action mapOverlay;

	static partial void RegisterOther() {
		FrameDriver.RegisterScene("IntroAnimation", BuildIntroAnimation);
		FrameDriver.RegisterScene("MainMenu", BuildMainMenu);
		FrameDriver.RegisterScene("DummyMap", BuildDummyMap);
		FrameDriver.RegisterScene("MapUI", BuildDummyMap);
		FrameDriver.RegisterScene("QAMenu", delegate { BuildOnMap(AddQAMenu); });
		FrameDriver.RegisterScene("FakeMapUI", delegate { BuildOnMap(AddFakeMapUI); });
		FrameDriver.RegisterScene("map", BuildMapWithOverlay);
		FrameDriver.RegisterScene("LevelEditor", BuildLevelEditorScene);
		FrameDriver.reset += delegate { mapOverlay = null; };
		foreach (Type type in devScreens) {
			Type screen = type;
			FrameDriver.RegisterScene(screen.Name, delegate { BuildDevScreen(screen); });
		}
	}

	static void BuildIntroAnimation() {
		LoadProfile();
		BuildPersistent();
		GameObject go = new GameObject("IntroAnimation", typeof(AudioSource));
		go.audio.clip = AudioClip.Create("intro", 44100, 1, 44100, false);
		go.audio.enabled = false;
		IntroAnimation intro = go.AddComponent<IntroAnimation>();
		intro.anim = Character("Intro", go.transform);
		intro.anim.transform.localPosition = Vector3.zero;
		intro.letterBoxTop = Placeholders.Add<UIElement>(Placeholders.Quad("letterBoxTop", go.transform));
		intro.letterBoxTop.screenPos = new Vector3(0.5f, 1, 0);
		intro.letterBoxTop.landscapeScreenPos = new Vector3(0.5f, 1, 0);
		intro.letterBoxBottom = Placeholders.Add<UIElement>(Placeholders.Quad("letterBoxBottom", go.transform));
		intro.letterBoxBottom.screenPos = new Vector3(0.5f, 0, 0);
		intro.letterBoxBottom.landscapeScreenPos = new Vector3(0.5f, 0, 0);
	}

	static void BuildMainMenu() {
		BuildPersistent();
		GameObject go = new GameObject("MainMenu");
		Placeholders.Add<MainMenu>(go);
	}

	// The legacy level list: a button per level (child 0 its number, child 1 three stars) and the MapUI's pause menu.
	static void BuildDummyMap() {
		LoadProfile();
		BuildPersistent();
		GameObject go = new GameObject("DummyMap");
		DummyMap dummy = go.AddComponent<DummyMap>();
		dummy.levels = new LevelListItem[dummyLevels];
		for (int i = 0; i < dummyLevels; i++) {
			LevelListItem item = new LevelListItem();
			item.file = Resources.Load("level" + (i + 1));
			item.type = LevelEnum.None;
			GameObject button = Placeholders.Quad("Level" + (i + 1), go.transform);
			// Half transparent while its level is locked.
			TintWhole(button.AddComponent<VertexColour2>());
			ChildAt("Number", button.transform);
			Transform stars = ChildAt("Stars", button.transform).transform;
			for (int s = 0; s < 3; s++)
				ChildAt("Star" + s, stars);
			item.button = button.renderer;
			dummy.levels[i] = item;
		}

		GameObject uiGo = new GameObject("MapUI");
		uiGo.transform.position = new Vector3(0, 0, -1);
		MapUI ui = uiGo.AddComponent<MapUI>();
		ui.dummyMap = dummy;
		dummy.mapUI = ui;
		ui.pause_darkenBackground = Placeholders.Quad("pause_darkenBackground", uiGo.transform).AddComponent<VertexColorFade>();
		Placeholders.Fill(ui);
		ui.pauseButton.gameObject.AddComponent<BouncePopAnimation>();
		foreach (Renderer r in new Renderer[] { ui.pause_exitButton, ui.pause_backButton, ui.pause_musicButton, ui.pause_soundButton }) {
			r.transform.parent = ui.pauseMenu;
			r.gameObject.AddComponent<BouncePopAnimation>();
		}
		// The music and sound buttons: off art on the button, on art on child 0; the current setting's art shows.
		foreach (Renderer r in new Renderer[] { ui.pause_musicButton, ui.pause_soundButton }) {
			bool on = (r == ui.pause_musicButton ? PlayerProfile.musicVolume : PlayerProfile.soundVolume) > 0;
			r.enabled = !on;
			ChildAt(r.name + "On", r.transform).AddComponent<BouncePopAnimation>().renderer.enabled = on;
		}
		foreach (Component c in new Component[] { ui.popup_yesButton, ui.popup_noButton, ui.popup_backButton, ui.popup_title, ui.popup_description })
			c.transform.parent = ui.popupMenu;
		foreach (Component c in new Component[] { ui.exitGame_yesButton, ui.exitGame_noButton, ui.exitGame_title })
			c.transform.parent = ui.exitGame;
		foreach (Transform panel in new Transform[] { ui.pauseMenu, ui.popupMenu, ui.exitGame }) {
			panel.gameObject.AddComponent<BouncePopAnimationLossy>();
			panel.gameObject.SetActive(false);
		}
		// The menu's cells go below the level buttons' eight rows, so no button lies on another.
		uiGo.transform.position += new Vector3(0, -8, 0);
	}

	// A VertexColour2 that tints its whole quad, white until the code changes the tint.
	static void TintWhole(VertexColour2 colour) {
		colour.tint = Color.white;
		colour.vertices = new int[] { 0, 1, 2, 3 };
	}

	// A blank quad on its parent's place, in front of it.
	static GameObject ChildAt(string name, Transform parent) {
		GameObject go = Placeholders.Quad(name, null);
		go.transform.parent = parent;
		go.transform.localPosition = new Vector3(0, 0, -0.01f);
		return go;
	}

	static void BuildOnMap(Action overlay) {
		mapOverlay = overlay;
		BuildMapWithOverlay();
	}

	static void BuildMapWithOverlay() {
		BuildMap();
		if (mapOverlay != null)
			mapOverlay();
	}

	// The QA menu sits on the map, with QALock on its object.
	static void AddQAMenu() {
		GameObject go = new GameObject("QAMenu");
		QAMenu menu = Placeholders.Add<QAMenu>(go);
		menu.mapButtons = (MapButtons)Object.FindObjectOfType(typeof(MapButtons));
		go.AddComponent<QALock>();
	}

	// FakeMapUI drives MapManager.Instance.
	static void AddFakeMapUI() {
		Placeholders.Add<FakeMapUI>(new GameObject("FakeMapUI"));
	}

	static void BuildDevScreen(Type type) {
		LoadProfile();
		BuildPersistent();
		Placeholders.Add(new GameObject(type.Name), type);
	}

	// The player's profile and language, loaded as the map loads them, before GameManager's Start saves the profile.
	static void LoadProfile() {
		if (!PlayerProfile.hasBeenLoaded)
			PlayerProfile.Load();
	}

	// The level scene with the level editor active and no level file set.
	static void BuildLevelEditorScene() {
		LevelStateMachine.levelFileName = string.Empty;
		levelEditorWanted = true;
		try {
			BuildLevelScene();
		} finally {
			levelEditorWanted = false;
		}
		LevelEditor editor = (LevelEditor)Object.FindObjectOfType(typeof(LevelEditor));
		LayOutLevelEditor(editor);
		// With no session file to restore (its RestoreSession runs at 0.125 s), the editor opens on a new level, as New then No makes one.
		if (!File.Exists(FileManager.GetSavePath() + "_dat"))
			editor.Invoke("ResetLevel", 0.25f);
	}

	// Where the editor looks for its buttons: the 49 brushes in seven rows in the bottom sixth of the screen
	// (on its brush riser), the objective buttons in the top quarter, above the counts OnGUI draws for them
	// (on its objective riser, which rises with the objectives bar while a level is played).
	static void LayOutLevelEditor(LevelEditor editor) {
		editor.brushes.position = Vector3.zero;
		editor.rows.parent = editor.brushes;
		editor.rows.localPosition = Vector3.zero;
		for (int i = 0; i < editor.buttons.Length; i++) {
			editor.buttons[i].parent = editor.rows;
			editor.buttons[i].position = AtPixel(45 + i % 7 * 91, 15 + i / 7 * 25);
			editor.buttons[i].localScale = new Vector3(0.5f, 0.5f, 1);
		}
		editor.objectives.position = Vector3.zero;
		editor.objectiveRows.parent = editor.objectives;
		editor.objectiveRows.localPosition = Vector3.zero;
		// Counts at these fractions of the width: ingredients 2, 1, 3, then colours red to purple; eggs (18) after ingredient 3.
		float[] counts = { 0.19f, 0.275f, 0.375f, 0.53f, 0.62f, 0.71f, 0.80f, 0.89f, 0.99f };
		for (int i = 0; i < editor.objectiveButtons.Length; i++) {
			Transform button = editor.objectiveButtons[i];
			button.parent = editor.objectiveRows;
			if (i < counts.Length)
				button.position = AtPixel(counts[i] * Screen.width - 20, Screen.height - 140);
			else if (i == 18)
				button.position = AtPixel(0.45f * Screen.width - 10, Screen.height - 200);
			else
				button.position = AtPixel(40 + (i - 9) * 65, Screen.height - 260);
			button.localScale = new Vector3(0.5f, 0.5f, 1);
		}
	}

	static Vector3 AtPixel(float x, float y) {
		Vector3 p = Camera.main.ScreenToWorldPoint(new Vector3(x, y, 0));
		return new Vector3(p.x, p.y, -1);
	}
}
