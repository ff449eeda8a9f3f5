/*
 * The level scenes: "BasicScene" (the board of one level: LevelStateMachine, Match3 with its Tutorial,
 * InGameButtons, the LevelEditor, the HUD and the effects' prefabs) and "MemoryCleaningScene" (the
 * loading screen between the map and a level: it loads MemoryCleaner.targetScene additively and then
 * removes itself).
 * The map chooses the level through statics before it loads the scene (MapButtons.LoadLevel,
 * SelectLevel.LaunchLevel); a level scene entered with none set plays level 1, as the map sets it.
 * Every field of the game's own scripts that nothing else wires gets a blank child holding that script,
 * filled in turn; arrays, child counts and the components that the code asks prefabs for are by hand.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public static partial class SceneBuilders {

	// The level scene opens with the level editor active (it needs no level file).
	public static bool levelEditorWanted = false;

	// The scene's scripts that other scripts refer to, by type: a field of one of these types gets the one instance.
	static Dictionary<Type, Component> levelParts;

	static partial void RegisterLevel() {
		FrameDriver.RegisterScene("BasicScene", BuildLevelScene);
		FrameDriver.RegisterScene("MemoryCleaningScene", BuildMemoryCleaningScene);
	}

	static void BuildMemoryCleaningScene() {
		// Entered with no target (the host can't set one): the level, as MapButtons.LoadLevel sets it.
		if (MemoryCleaner.targetScene == string.Empty)
			MemoryCleaner.targetScene = "BasicScene";
		GameObject go = new GameObject("MemoryCleaner");
		MemoryCleaner cleaner = go.AddComponent<MemoryCleaner>();
		levelParts = new Dictionary<Type, Component>();
		Wire(cleaner, 2);
		TintWhole(cleaner.vColor);
		for (int i = 0; i < 12; i++)
			Placeholders.Quad("Pip" + i, cleaner.wheelBackground);
	}

	static void BuildLevelScene() {
		BuildPersistent();
		// The level's screen shows 100 pixels a unit (the map leaves the shared camera at its own size).
		Camera.main.orthographicSize = Placeholders.orthographicSize;
		if (LevelStateMachine.levelFileName == string.Empty && !levelEditorWanted) {
			// What the map sets for level 1 (SelectLevel.LaunchLevel and MapButtons.LoadLevel).
			LevelStateMachine.levelIndex = 1;
			LevelStateMachine.levelID = "1";
			LevelStateMachine.levelFileName = "level1";
			PlayerProfile.isPlayingLastLevel = (1 == PlayerProfile.progress);
			Tutorial.tutorialIndex = 0;
			PlayerProfile.isTutorial = true;
		}

		GameObject levelGo = new GameObject("Level");
		LevelStateMachine level = levelGo.AddComponent<LevelStateMachine>();
		GameObject boardGo = new GameObject("Match3");
		// Match3's child 2 parents the floating scores.
		new GameObject("Board").transform.parent = boardGo.transform;
		new GameObject("Effects").transform.parent = boardGo.transform;
		new GameObject("FloatingScores").transform.parent = boardGo.transform;
		Match3 board = boardGo.AddComponent<Match3>();
		Tutorial tutorial = boardGo.AddComponent<Tutorial>();
		GameObject buttonsGo = new GameObject("InGameButtons");
		InGameButtons buttons = buttonsGo.AddComponent<InGameButtons>();
		GameObject editorGo = new GameObject("LevelEditor");
		LevelEditor editor = editorGo.AddComponent<LevelEditor>();
		editorGo.SetActive(levelEditorWanted);

		levelParts = new Dictionary<Type, Component>();
		hiddenPanels = new List<GameObject>();
		levelParts[typeof(LevelStateMachine)] = level;
		levelParts[typeof(Match3)] = board;
		levelParts[typeof(Tutorial)] = tutorial;
		levelParts[typeof(InGameButtons)] = buttons;
		levelParts[typeof(LevelEditor)] = editor;

		board.isBot = false;
		board.levelEditor = editorGo;
		buttons.levelEditor = editorGo.transform;
		board.levelObjects = new GameObject("LevelObjects").transform;
		board.levelObjects.parent = boardGo.transform.GetChild(0);
		BuildBoardModels(board);
		levelParts[typeof(WordArt)] = BuildWordArt(levelGo.transform);

		BuildLevelStateMachine(level);
		BuildInGameButtons(buttons);
		BuildLevelEditor(editor);
		Wire(board, 2);
		Wire(tutorial, 2);
		Wire(level, 2);
		Wire(buttons, 2);
		Wire(editor, 2);
		Wire(levelParts[typeof(WordArt)], 2);
		Part(tutorial.popup.gameObject, typeof(UIElement));
		foreach (TextMesh text in new[] { tutorial.instructions, tutorial.instructions2 }) {
			Part(text.gameObject, typeof(AutoWrap));
			Part(text.gameObject, typeof(UIElement));
		}
		// The tutorial's message pop-ups hold its texts, its Next button and its three faces.
		tutorial.instructions.transform.parent = tutorial.popup.transform;
		tutorial.buttonNext.transform.parent = tutorial.popup.transform;
		tutorial.faces.transform.parent = tutorial.popup.transform;
		for (int i = 0; i < 3; i++)
			ChildQuad("face" + i, tutorial.faces);
		tutorial.instructions2.transform.parent = tutorial.popup2.transform;
		hiddenPanels.Add(tutorial.popup.gameObject);
		hiddenPanels.Add(tutorial.popup2.gameObject);
		hiddenPanels.Add(buttons.fortuneCookiePopup2.gameObject);
		foreach (GameObject panel in hiddenPanels)
			panel.SetActive(false);
		level.rats.renderer.enabled = false;
		// The tutorial's message lies below the board.
		Anchor(tutorial.popup, 0.5f, 0, 0, 120);
		LayOutHud(level, buttons);
		// The level's music (LevelStateMachine.SetupMusic): MusicNode1 timed, 2 other, 3 ingredient levels.
		for (int i = 1; i <= 3; i++) {
			GameObject node = new GameObject("MusicNode" + i, typeof(AudioSource));
			node.audio.clip = AudioClip.Create("music" + i, 44100, 1, 44100, false);
			node.audio.loop = true;
			Resources.Add("MusicNode" + i, FrameDriver.MakePrefab(node));
		}
	}

	// The HUD above and below the board: objectives, moves, score and the score bar's stars at the top (the
	// game sets their x); the four power-ups, the costume power and pause at the bottom.
	static void LayOutHud(LevelStateMachine level, InGameButtons buttons) {
		foreach (Component c in new Component[] { level.objective1, level.objective2, level.objective3 })
			Anchor(c, 0, 1, 0, -50);
		foreach (Component c in new Component[] { level.objectiveScore1, level.objectiveScore2, level.objectiveScore3 })
			Anchor(c, 0, 1, 0, -95);
		foreach (Component c in new Component[] { level.star1, level.star2, level.star3, level.starBkg1, level.starBkg2, level.bar1, level.bar2 })
			Anchor(c, 1, 1, 0, -140);
		Renderer[] bottom = { buttons.buttonPowerup1, buttons.buttonPowerup2, buttons.buttonPowerup3, buttons.buttonPowerup4 };
		Renderer[] frames = { buttons.buttonFrame1, buttons.buttonFrame2, buttons.buttonFrame3, buttons.buttonFrame4 };
		Renderer[] highlights = { buttons.buttonHighlight1, buttons.buttonHighlight2, buttons.buttonHighlight3, buttons.buttonHighlight4 };
		UIText[] counts = { buttons.button1Text, buttons.button2Text, buttons.button3Text, buttons.button4Text };
		for (int i = 0; i < bottom.Length; i++) {
			Anchor(bottom[i].transform.parent, 0, 0, 70 + 120 * i, 60);
			// Each power-up's frame, highlight (lit while it is armed) and count sit on it.
			foreach (Component c in new Component[] { frames[i], highlights[i], counts[i] }) {
				c.transform.parent = bottom[i].transform.parent;
				c.transform.localPosition = new Vector3(0, 0, 0.01f);
			}
			highlights[i].enabled = false;
		}
		Anchor(buttons.costumePowerUpButton, 1, 0, -70, 60);
		Anchor(buttons.pauseButton, 1, 0, -70, 150);
		level.movesText.transform.position = level.movesText2.transform.position = new Vector3(1.0f, 5.1f, 0);
		level.scoreText.transform.position = level.scoreText2.transform.position = new Vector3(2.2f, 5.1f, 0);
		// The score shows 0 until the first match scores.
		level.scoreText.text = level.scoreText2.text = "0";
		level.objectiveScoreOnly.transform.position = new Vector3(-0.2f, 4.3f, 0);
		// The bars, titles and score bar of the HUD (world units, 100 pixels each, from the screen's centre).
		Place(level.topHUD, 0, 5.2f);
		Place(buttons.topHUD.transform, 0, 5.2f);
		Place(level.bottomHUD, 0, -5.2f);
		Place(level.movesTitle, 1.0f, 5.45f);
		Place(level.movesTitle2, 1.0f, 5.45f);
		Place(level.scoreTitle, 2.2f, 5.45f);
		Place(level.scoreBar, 0.5f, 4.3f);
		Place(buttons.targetBarPortrait, -2.2f, 4.3f);
		Place(buttons.targetBarLandscape, -2.2f, 4.3f);
		// Snoopy peeks out by the power-ups (SnoopySOS slides him about his parent), each power-up shaking in turn.
		GameObject sos = new GameObject("snoopySOSHolder");
		sos.transform.parent = buttons.transform;
		sos.transform.position = new Vector3(2.2f, -4.6f, 0);
		buttons.snoopySOS.transform.parent = sos.transform;
		buttons.snoopySOS.transform.localPosition = Vector3.zero;
		Component[] shaken = { buttons.snoopySOS_1, buttons.snoopySOS_2, buttons.snoopySOS_3 };
		for (int i = 0; i < shaken.Length; i++) {
			shaken[i].transform.parent = bottom[i].transform.parent;
			shaken[i].transform.localPosition = new Vector3(0, 0.5f, 0);
		}
		// Placeholders of fields the level never shows.
		level.mapButton.enabled = false;
		level.musicNodes.renderer.enabled = false;
	}

	static void Place(Component c, float x, float y) {
		c.transform.position = new Vector3(x, y, c.transform.position.z);
	}

	static void Anchor(Component c, float x, float y, int marginX, int marginY) {
		UIElement ui = c.GetComponent<UIElement>();
		ui.screenPos = ui.landscapeScreenPos = new Vector3(x, y, ui.screenPos.z);
		ui.marginX = ui.landscapeMarginX = marginX;
		ui.marginY = ui.landscapeMarginY = marginY;
	}

	// One of the game's scripts on an object, with its fields wired.
	static Component Part(GameObject go, Type type) {
		Component c = go.AddComponent(type);
		Wire(c, 1);
		return c;
	}

	// The two-word banner: each word a bitmap text and its shadow, each with one warp.
	static WordArt BuildWordArt(Transform parent) {
		GameObject go = new GameObject("WordArt");
		go.transform.parent = parent;
		WordArt art = go.AddComponent<WordArt>();
		art.left = new GameObject("left").transform;
		art.left.parent = go.transform;
		art.right = new GameObject("right").transform;
		art.right.parent = go.transform;
		art.leftText = WarpedText("leftText", art.left);
		art.leftText2 = WarpedText("leftText2", art.left);
		art.rightText = WarpedText("rightText", art.right);
		art.rightText2 = WarpedText("rightText2", art.right);
		art.particles1 = new GameObject("particles1", typeof(ParticleSystem)).particleSystem;
		art.particles1.transform.parent = go.transform;
		art.particles2 = new GameObject("particles2", typeof(ParticleSystem)).particleSystem;
		art.particles2.transform.parent = go.transform;
		return art;
	}

	static BitmapText WarpedText(string name, Transform parent) {
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		go.transform.localPosition = Vector3.zero;
		Part(go, typeof(UIElement));
		BitmapText text = (BitmapText)Part(go, typeof(BitmapText));
		text.warp = new Warp[] { new Warp() };
		text.text = " ";
		return text;
	}

	static readonly string[] colours = { "None", "Red", "Orange", "Yellow", "Green", "Blue", "Purple" };

	// Match3.GetLookupIndex: 0-6 plain, then six of a colour per kind, then the single models.
	static string CandyModelName(int i) {
		if (i < 7)
			return "Candy" + colours[i];
		string[] kinds = { "HStriped", "VStriped", "Wrapped", "ColourBomb", "Gobstopper", "Ingredient", "Locked" };
		if (i < 49)
			return kinds[(i - 7) / 6] + colours[(i - 7) % 6 + 1];
		if (i >= 59 && i < 65)
			return "Collectable" + colours[i - 58];
		if (i >= 65 && i < 71)
			return "Collectable2" + colours[i - 64];
		switch (i) {
			case 49: return "PawPrint";
			case 50: return "Meringe";
			case 51: return "EmptyCell";
			case 52: return "Jelly1";
			case 53: return "Jelly2";
			case 54: return "PortalAbove";
			case 55: return "PortalBelow";
			case 56: return "Exit";
			case 58: return "Liquorice";
			case 77: return "ColourBombWrapped";
			case 78: return "FortuneCookie";
			case 79: return "CostumeContainer";
			case 80: return "Ice";
			case 81: return "IceBomb";
			case 82: return "IceBombTriggered";
			case 84: return "Meringe2";
			case 85: return "BoardBomb";
			case 86: return "BoardBombTriggered";
			case 87: return "Wildcard";
			case 90: return "MetalWall";
			case 91: return "Meringe3";
			case 92: return "Marshmallow";
			case 93: return "SugarCube";
			case 94: return "MarshmallowTriggered";
		}
		return "CandyModel" + i;
	}

	// The board's models lie in the x-z plane, turned to face the camera when placed (Euler 90, 180, 0).
	static Mesh flatQuad;

	static GameObject FlatQuad(string name) {
		if (flatQuad == null) {
			flatQuad = Mesh.Quad(0.6f, 0.6f);
			Vector3[] v = flatQuad.vertices;
			for (int k = 0; k < v.Length; k++)
				v[k] = new Vector3(v[k].x, 0f, v[k].y);
			flatQuad.vertices = v;
			flatQuad.RecalculateBounds();
		}
		GameObject go = Placeholders.Quad(name, null);
		go.GetComponent<MeshFilter>().sharedMesh = flatQuad;
		return go;
	}

	static GameObject CandyModel(int i) {
		GameObject go = FlatQuad(CandyModelName(i));
		go.AddComponent<BouncePopAnimation>();
		if (i == 50 || i == 84 || i == 91) {
			ChildQuad("Top", go);
			ChildQuad("Base", go);
		}
		if (i == 85) {
			BurstFX burst = ChildQuad("Burst", go).AddComponent<BurstFX>();
			burst.obj1 = ChildQuad("Fuse", burst.gameObject).renderer;
			burst.obj2 = ChildQuad("Lit", burst.gameObject).renderer;
			burst.blastFX = Effect("BoardBombBlast");
		}
		if (i == 87)
			ChildQuad("Bounce", go).AddComponent<BouncePopAnimation>();
		// What the board's code gets from the gobstoppers, the costume box and the ice.
		if (i >= 31 && i < 37)
			go.AddComponent<GobstopperAnimation>();
		if (i == 79)
			go.AddComponent<GiftBoxAnimation>();
		if (i == 80) {
			go.AddComponent<IceVibrate>();
			go.AddComponent<IceStaggerAppear>();
		}
		return FrameDriver.MakePrefab(go);
	}

	static GameObject ChildQuad(string name, GameObject parent) {
		GameObject go = Placeholders.Quad(name, null);
		go.transform.parent = parent.transform;
		go.transform.localPosition = Vector3.zero;
		return go;
	}

	// A particle effect prefab that removes itself.
	static GameObject Effect(string name) {
		GameObject go = new GameObject(name, typeof(ParticleSystem));
		go.AddComponent<AutoDestruct>().duration = 1f;
		return FrameDriver.MakePrefab(go);
	}

	static GameObject Flyer(string name) {
		return Trail(Placeholders.Prefab(name, typeof(PolyTrailMoveTo), typeof(BouncePopAnimation), typeof(AutoDestruct)));
	}

	// PolyTrailMoveTo draws its path with the object's renderer, a TrailRenderer; the model is a child.
	static GameObject Trail(GameObject prefab) {
		Object.DestroyImmediate(prefab.GetComponent<MeshRenderer>());
		prefab.AddComponent<TrailRenderer>();
		ChildQuad("Model", prefab);
		return prefab;
	}

	static Object[] Models(string name, int count) {
		Object[] models = new Object[count];
		for (int i = 0; i < count; i++)
			models[i] = FrameDriver.MakePrefab(FlatQuad(name + i));
		return models;
	}

	static void BuildBoardModels(Match3 board) {
		board.candyModels = new Object[95];
		for (int i = 0; i < board.candyModels.Length; i++)
			board.candyModels[i] = CandyModel(i);
		board.levelEditorModels = Models("EditorModel", 35);
		board.gridCellModels = Models("GridCell", 22);
		board.gridModels2 = Models("GridEdge", 24);
		board.gridModels = Models("GridOld", 24);
		board.extraGlowModels = Models("ExtraGlow", 7);
		board.costumeModels = new Object[9];
		for (int i = 0; i < 9; i++)
			board.costumeModels[i] = Flyer("Costume" + i);
		board.powerUpModels = new Object[0];
		board.glowCandies = new GameObject[3];
		board.glowCandyScale = new float[] { 1f, 1f, 1f };

		GameObject dummy = new GameObject("CandyDummy", typeof(TranslateCandy), typeof(RotateCandy));
		board.candyDummy = FrameDriver.MakePrefab(dummy);
		GameObject destroyer = new GameObject("CandyDestroyer", typeof(TranslateCandy));
		destroyer.AddComponent<ShrinkAndDestroy>().candyBlast = Effect("CandyBlast");
		board.candyDestroyer = FrameDriver.MakePrefab(destroyer);

		board.squareBlast = Effect("SquareBlast");
		board.squareBlastBig = Effect("SquareBlastBig");
		board.flameJetHit = Effect("FlameJetHit");
		board.silverFoilFX = Effect("SilverFoilFX");
		board.goldFoilFX = Effect("GoldFoilFX");
		board.iceFX = Effect("IceFX");
		board.eggFX = Effect("EggFX");
		board.cookieFX = Effect("CookieFX");
		board.cookieFX2 = Effect("CookieFX2");
		board.joeCoolParticles = Effect("JoeCoolParticles");
		GameObject cookie = new GameObject("FortuneCookieFX", typeof(ParticleSystem));
		cookie.AddComponent<AutoDestruct>().duration = 2f;
		Placeholders.Quad("Cookie", cookie.transform).AddComponent<BouncePopAnimationLossy>();
		new GameObject("Crumbs", typeof(ParticleSystem)).transform.parent = cookie.transform;
		board.fortuneCookieFX = FrameDriver.MakePrefab(cookie);
		board.flameJet = Trail(Placeholders.Prefab("FlameJet", typeof(PolyTrailMoveTo), typeof(SineTranslate), typeof(AutoDestruct)));
		board.flameJet2 = Trail(Placeholders.Prefab("FlameJet2", typeof(PolyTrailMoveTo), typeof(SineTranslate), typeof(AutoDestruct)));
		board.trailFX = Trail(Placeholders.Prefab("TrailFX", typeof(PolyTrailMoveTo), typeof(AutoDestruct)));
	}

	// A transform with children named by the given prefix, each a blank quad.
	static Transform WithChildren(string name, Transform parent, int count) {
		GameObject go = Placeholders.Quad(name, parent);
		for (int i = 0; i < count; i++)
			ChildQuad(name + "_" + i, go);
		return go.transform;
	}

	static void BuildLevelStateMachine(LevelStateMachine level) {
		Transform t = level.transform;
		string[] itexts = { "movesIText", "timeIText", "scoreIText", "movesIText2", "timeIText2", "scoreIText2", "targetIText" };
		Transform[] made = new Transform[itexts.Length];
		for (int i = 0; i < itexts.Length; i++)
			made[i] = WithChildren(itexts[i], t, 6);
		level.movesIText = made[0];
		level.timeIText = made[1];
		level.scoreIText = made[2];
		level.movesIText2 = made[3];
		level.timeIText2 = made[4];
		level.scoreIText2 = made[5];
		level.targetIText = made[6];
		for (int i = 0; i < level.targetIText.childCount; i++)
			ChildQuad("Tick", ChildQuad("Target", level.targetIText.GetChild(i).gameObject));
		level.objective1 = Objective("objective1", t);
		level.objective2 = Objective("objective2", t);
		level.objective3 = Objective("objective3", t);
		level.clueModels = new Object[3];
		for (int i = 0; i < 3; i++)
			level.clueModels[i] = Flyer("Clue" + i);
		level.objectiveIcons = new Transform[0];
		// The win and lose popup: the win's score and stars, the lose's buttons for moves and for time.
		GameObject popup = Placeholders.Quad("winLosePopup", t);
		Part(popup, typeof(BouncePopAnimationLossy));
		level.winLosePopup = new Transform[] { popup.transform };
		hiddenPanels.Add(popup);
		Hold(level, popup.transform, "winLose", "winPopupObjects", "losePopup", "extraMovesButton", "extraTimeIcon");
		foreach (string s in new[] { "winPopupStar1", "winPopupStar2", "winPopupStar3" }) {
			GameObject star = Placeholders.Quad(s, level.winPopupObjects);
			star.AddComponent<BouncePopAnimation>();
			typeof(LevelStateMachine).GetField(s).SetValue(level, star.renderer);
		}
		Hold(level, level.winPopupObjects, "winPopup");
		Hold(level, level.losePopupMovesObjects, "loseMoves", "loseDefaultImage", "loseEggImage");
		Hold(level, level.losePopupTimeObjects, "loseTime");
		GameObject instructions = Placeholders.Quad("instructions", t);
		Part(instructions, typeof(BouncePopAnimationLossy));
		hiddenPanels.Add(instructions);
		level.levelInstructions = TextChild("levelInstructions", instructions.transform);
		Hold(level, instructions.transform, "instructionsIcon");
		GameObject shuffle = Placeholders.Quad("shufflePopup", t);
		hiddenPanels.Add(shuffle);
		level.shufflePopup = (BouncePopAnimationLossy)Part(shuffle, typeof(BouncePopAnimationLossy));
		Part(ChildQuad("Twist", shuffle), typeof(ShufflePopupTwist));
		level.scoreBar = (ScoreBarBackground)Part(Placeholders.Quad("scoreBar", t), typeof(ScoreBarBackground));
		foreach (string s in new[] { "star1", "star2", "star3" }) {
			GameObject star = Placeholders.Quad(s, t);
			star.AddComponent<BouncePopAnimation>();
			typeof(LevelStateMachine).GetField(s).SetValue(level, Part(star, typeof(UIElement)));
		}
		foreach (string s in new[] { "movesText", "movesText2", "objectiveScore1", "objectiveScore2", "objectiveScore3" }) {
			GameObject text = new GameObject(s);
			text.transform.parent = t;
			if (s.StartsWith("objective"))
				Part(text, typeof(UIElement));
			UIText ui = (UIText)Part(text, typeof(UIText));
			Part(text, typeof(PopUIText));
			typeof(LevelStateMachine).GetField(s).SetValue(level, ui);
		}
		foreach (string s in new[] { "n1", "n2", "n3" }) {
			GameObject n = Placeholders.Quad(s, t);
			n.renderer.enabled = false;
			n.AddComponent<VertexColorFade>();
			typeof(LevelStateMachine).GetField(s).SetValue(level, Part(n, typeof(BouncePopAnimation)));
		}
		foreach (string s in new[] { "lose", "timeUp" }) {
			GameObject p = Placeholders.Quad(s, t);
			Part(p, typeof(BouncePopAnimationLossy));
			typeof(LevelStateMachine).GetField(s).SetValue(level, p.transform);
		}
		GameObject loseTitle = Placeholders.Quad("lose_title", level.lose);
		loseTitle.AddComponent<AutoWrap>();
		level.lose_title = (BitmapText)Part(loseTitle, typeof(BitmapText));
		Panel(level, "lose");
		Panel(level, "timeUp");
		Panel(level, "noLivesPopup", "noLives");
	}

	static TextMesh TextChild(string name, Transform parent) {
		GameObject go = new GameObject(name, typeof(MeshRenderer), typeof(TextMesh));
		go.transform.parent = parent;
		go.transform.localPosition = Vector3.zero;
		go.GetComponent<TextMesh>().font = new Font();
		return go.GetComponent<TextMesh>();
	}

	// An objective: an icon per objective kind (LevelStateMachine.GetObjectiveIndex) and last the tick.
	static Transform Objective(string name, Transform parent) {
		GameObject go = Placeholders.Quad(name, parent);
		Part(go, typeof(UIElement));
		for (int i = 0; i < 26; i++)
			ChildQuad(name + "_icon" + i, go);
		Part(ChildQuad(name + "_tick", go), typeof(UIElement));
		return go.transform;
	}

	static void BuildInGameButtons(InGameButtons buttons) {
		Transform t = buttons.transform;
		// The signpost's pieces lie on one another.
		buttons.costumesPieces = Renderers("costumePiece", t, 15);
		foreach (Renderer piece in buttons.costumesPieces)
			piece.transform.position = buttons.costumesPieces[0].transform.position;
		buttons.inGameText = new Transform[0];
		// The pop-ups, their buttons and texts under them.
		foreach (string panel in new[] { "buySpecial2", "buySpecial", "buyLives2", "buyLives", "preGame", "currency", "VpopupMenu", "exitGame" })
			Panel(buttons, panel, panel == "VpopupMenu" ? "Vpopup_" : panel + "_");
		Panel(buttons, "pauseMenu", "pause_exit", "pause_back", "pauseBanner", "pauseMenuText");
		// The balance shown over the top HUD while a store pop-up is open (HighlightCurrency).
		GameObject balance = Placeholders.Quad("popup_premiumCurrency", t);
		hiddenPanels.Add(balance);
		Hold(buttons, balance.transform, "popup_premiumCurrencyButton", "popup_snoopyDollars", "popup_currentSnoopyDollars");
		Panel(buttons, "popupMenu", "popup_", "x3", "preGameText");
		Panel(buttons, "fortuneCookiePopup", "fortuneCookieText");
		buttons.fortuneCookieCharacters = Renderers("fortuneCookieCharacter", buttons.fortuneCookiePopup, 7);
		Panel(buttons, "preGamePopup", "preGamePlay", "preGameBooster", "booster");
		buttons.currency_abGroup0 = new GameObject[0];
		buttons.currency_abGroup1 = new GameObject[0];
		buttons.currency_abGroup2 = new GameObject[0];
		buttons.currency_Bundles = new BitmapText[6];
		for (int i = 0; i < 6; i++)
			buttons.currency_Bundles[i] = (BitmapText)Part(Placeholders.Quad("currency_Bundle" + i, buttons.currency.transform), typeof(BitmapText));
		buttons.buySpecial2_Icon2 = WithChildren("buySpecial2_Icon2", buttons.buySpecial2.transform, 2);
		foreach (BitmapText text in new[] { buttons.buyLives_Title, buttons.buyLives_Cost, buttons.buyLives2_Title, buttons.buySpecial_DescRed, buttons.buySpecial2_DescRed })
			Part(text.gameObject, typeof(AutoWrap));
		PulseHolders(buttons.preGame_BoosterStripes, buttons.preGame_BoosterPopping, buttons.preGame_BoosterSwirl);
		// The pre-game's tutorial image starts hidden, as the map's briefing hides it (InGameButtons never switches it).
		buttons.preGame_Tutorial.enabled = false;
		for (int i = 1; i <= 4; i++) {
			GameObject frame = new GameObject("buttonPowerupHolder" + i);
			frame.transform.parent = t;
			Part(frame, typeof(UIElement));
			GameObject b = ChildQuad("buttonPowerup" + i, frame);
			// ButtonWobble's glow layer is the button's first child.
			Part(ChildQuad("Glow", b), typeof(VertexColour2));
			Part(b, typeof(ButtonWobble));
			typeof(InGameButtons).GetField("buttonPowerup" + i).SetValue(buttons, b.renderer);
		}
		GameObject costume = Placeholders.Quad("costumePowerUpButton", t);
		Part(costume, typeof(SineScaleCandyLossy));
		Part(costume, typeof(UIElement));
		ChildQuad("Glow", costume);
		SmoothDampRotate spinner = (SmoothDampRotate)Part(ChildQuad("Spinner", ChildQuad("Icon", costume)), typeof(SmoothDampRotate));
		spinner.uiMesh.transform.localPosition = Vector3.zero;
		buttons.costumePowerUpButton = costume.renderer;
		foreach (string s in new[] { "pause_musicButton", "pause_soundButton" }) {
			GameObject b = Placeholders.Quad(s, buttons.pauseMenu);
			b.AddComponent<BouncePopAnimation>();
			// The button shows the setting off; its child, the one InGameButtons shows while the setting is on.
			ChildQuad("On", b).AddComponent<BouncePopAnimation>();
			typeof(InGameButtons).GetField(s).SetValue(buttons, b.renderer);
		}
		buttons.pause_exitButton.gameObject.AddComponent<BouncePopAnimation>();
		buttons.pause_backButton.gameObject.AddComponent<BouncePopAnimation>();
		GameObject pause = Placeholders.Quad("pauseButton", t);
		Part(pause, typeof(UIElement));
		buttons.pauseButton = pause.renderer;
	}

	static Renderer[] Renderers(string name, Transform parent, int count) {
		Renderer[] r = new Renderer[count];
		for (int i = 0; i < count; i++)
			r[i] = Placeholders.Quad(name + i, parent).renderer;
		return r;
	}

	static void BuildLevelEditor(LevelEditor editor) {
		editor.buttons = new Transform[49];
		for (int i = 0; i < 49; i++)
			editor.buttons[i] = Placeholders.Quad("brush" + i, editor.transform).transform;
		editor.objectiveButtons = new Transform[19];
		for (int i = 0; i < 19; i++)
			editor.objectiveButtons[i] = WithChildren("objectiveButton" + i, editor.transform, (i >= 9 && i <= 14) ? 3 : 0);
	}

	// Gives each null field of one of the game's scripts the scene's instance of it, or a blank child holding
	// a new one (wired in turn, depth levels down); then the engine fields their placeholders.
	static void Wire(Component c, int depth) {
		foreach (FieldInfo f in Placeholders.SerializedFields(c)) {
			if (!typeof(MonoBehaviour).IsAssignableFrom(f.FieldType) || f.FieldType.IsAbstract)
				continue;
			Object value = f.GetValue(c) as Object;
			if (value != null)
				continue;
			if (f.FieldType == typeof(PackedImage))
				continue;
			Component known;
			if (levelParts.TryGetValue(f.FieldType, out known)) {
				f.SetValue(c, known);
				continue;
			}
			if (depth > 0)
				f.SetValue(c, Made(f, c.transform, depth));
		}
		// UIText makes its own text object.
		if (!(c is UIText))
			Placeholders.Fill(c);
		for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)) {
				if (f.FieldType == typeof(GUIText) && (Object)f.GetValue(c) == null) {
					GameObject go = new GameObject(f.Name, typeof(GUIText));
					go.transform.parent = c.transform;
					f.SetValue(c, go.GetComponent<GUIText>());
				}
			}
		}
		AnimationManager anim = c as AnimationManager;
		if (anim != null) {
			// The characters' animation files and packed images are missing art: none, as the manager allows.
			anim.resourceFile = null;
			anim.packedImage = null;
			// Its layers draw it.
			anim.renderer.enabled = false;
		}
		// A pop-up shows and hides itself; a darkening plane starts off.
		if (c is BouncePopAnimationLossy) {
			Object.DestroyImmediate(((BouncePopAnimationLossy)c).target);
			((BouncePopAnimationLossy)c).target = null;
		}
		if (c is VertexColorFade && c.renderer != null)
			c.renderer.enabled = false;
	}

	// A placeholder for a field: engine types blank, the game's scripts on a quad of their own (a text on an
	// empty object at a cell), wired depth levels down.
	static Object Made(FieldInfo f, Transform owner, int depth) {
		if (!typeof(MonoBehaviour).IsAssignableFrom(f.FieldType))
			return Placeholders.Make(f.FieldType, f.Name, owner);
		GameObject go;
		if (f.FieldType == typeof(UIText) || f.FieldType == typeof(BitmapText)) {
			// A text shows its own meshes.
			go = new GameObject(f.Name);
			go.transform.parent = owner;
			GameObject cell = Placeholders.Quad(f.Name + "Cell", owner);
			cell.renderer.enabled = false;
			go.transform.position = cell.transform.position;
		}
		else
			go = Placeholders.Quad(f.Name, owner);
		if (f.FieldType == typeof(WarpText))
			go.AddComponent<TextMesh>().font = new Font();
		Component made = go.AddComponent(f.FieldType);
		Wire(made, depth - 1);
		return made;
	}

	// The pop-ups start hidden, as the scene file held them (the game shows each when it needs it).
	static List<GameObject> hiddenPanels;

	// A pop-up: the script's field of that name (a blank quad that pops, made if unset), holding the script's
	// unset fields whose names begin with one of the prefixes (by default the name and '_').
	static Transform Panel(Component script, string name, params string[] prefixes) {
		FieldInfo pf = script.GetType().GetField(name);
		Object have = pf == null ? null : pf.GetValue(script) as Object;
		GameObject go = have is Component ? ((Component)have).gameObject : (GameObject)have;
		if (go == null) {
			go = Placeholders.Quad(name, script.transform);
			pf.SetValue(script, pf.FieldType == typeof(Transform) ? (object)go.transform : go);
		}
		if (go.GetComponent<BouncePopAnimationLossy>() == null)
			Part(go, typeof(BouncePopAnimationLossy));
		Hold(script, go.transform, prefixes.Length == 0 ? new[] { name + "_" } : prefixes);
		hiddenPanels.Add(go);
		return go.transform;
	}

	// Makes the script's unset fields whose names begin with one of the prefixes under the holder.
	static void Hold(Component script, Transform holder, params string[] prefixes) {
		foreach (FieldInfo f in Placeholders.SerializedFields(script)) {
			if (f.FieldType.IsArray || !typeof(Object).IsAssignableFrom(f.FieldType) || (Object)f.GetValue(script) != null
				|| f.Name == holder.name || !Array.Exists(prefixes, p => f.Name.StartsWith(p)))
				continue;
			Object made = Made(f, holder, 2);
			if (made != null)
				f.SetValue(script, made);
		}
	}
}
