/*
 * The map scene: the title screen, the chapter map and every out-of-level pop-up (MapButtons), the chapter
 * cards (MapManager with one MapItem per 15 levels), the level-button prefabs and the map characters.
 * Each MapButtons panel is a blank quad with its buttons and texts as children (fields named
 * <panel>_<name>; the HUD's default_* fields sit under map), so hiding a panel hides its buttons.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public static partial class SceneBuilders {

	const int chapters = 3;

	static ImportFNT mapFont;
	static GameObject letterSeed, layerSeed;

	static partial void RegisterMap() {
		FrameDriver.RegisterScene("map", BuildMap);
	}

	static void BuildMap() {
		BuildPersistent();

		GameObject font = new GameObject("Font");
		mapFont = font.AddComponent<ImportFNT>();
		letterSeed = Placeholders.Prefab("Letter");
		layerSeed = FrameDriver.MakePrefab(new GameObject("Layer", typeof(MeshFilter), typeof(MeshRenderer)));

		// MapManager (a Manager) marks its object DontDestroyOnLoad; as in Unity 4 a marked object that is
		// not a root still goes with its root, so the map's manager dies with the map scene.
		GameObject scene = new GameObject("MapScene");
		GameObject root = new GameObject("MapRoot");
		root.transform.parent = scene.transform;
		root.transform.position = new Vector3(0, 0, 2);
		GameObject cards = new GameObject("Map");
		cards.transform.parent = root.transform;
		cards.transform.localPosition = Vector3.zero;
		GameObject levels = new GameObject("Levels");
		levels.transform.parent = cards.transform;
		levels.transform.localPosition = Vector3.zero;

		GameObject ui = new GameObject("MapButtons", typeof(AudioSource));
		ui.transform.position = new Vector3(0, 0, 0);
		MapButtons buttons = ui.AddComponent<MapButtons>();

		MapManager manager = root.AddComponent<MapManager>();
		manager.mapButtons = buttons;
		manager.m_levelsRoot = levels.transform;
		manager.m_finishedFont = mapFont;
		manager.m_unlockedFont = mapFont;
		manager.m_nextMapPosition = new Vector3(0, 1, 0);
		manager.m_nextNextMapPosition = new Vector3(0, 2, 0);
		manager.m_previousMapPosition = new Vector3(0, -1, 0);
		// The map's camera is 0.9 units high on a portrait screen (MapManager.SetOrientation): the screen's grid,
		// the level buttons and the characters shrink to it.
		float fit = 0.9f / Placeholders.orthographicSize;
		manager.m_unlockedLevelPrefab = LevelButtonPrefab("UnlockedLevel", true);
		manager.m_finishedLevelPrefab = LevelButtonPrefab("FinishedLevel", true);
		manager.m_aheadLevelPrefab = LevelButtonPrefab("AheadLevel", false);
		manager.m_snoopy = Character("Snoopy", root.transform);
		Placeholders.Add<RandomAnim>(manager.m_snoopy.gameObject);
		Placeholders.Add<ClickableAnimation>(manager.m_snoopy.gameObject);
		manager.m_spike = Character("Spike", root.transform);
		manager.m_woodstock = Character("Woodstock", root.transform);
		manager.m_snoopyAnimations = Detective("Snoopy");
		manager.m_spikeAnimations = Detective("Spike");
		manager.bkgHills = Placeholders.Add<UIElement>(Placeholders.Quad("bkgHills", root.transform));

		buttons.mapManager = manager;
		buttons.music = ui.audio;
		// The map's music: a blank looping clip that plays from the start.
		ui.audio.clip = (AudioClip)Placeholders.Make(typeof(AudioClip), "mapMusic", null);
		ui.audio.loop = true;
		ui.audio.playOnAwake = true;
		buttons.mapCharacters = new Transform[chapters - 1];
		GameObject mapImage = MapPackedImage(scene.transform);
		for (int i = 0; i < chapters; i++) {
			GameObject chapter = new GameObject("Chapter" + (i + 1));
			chapter.transform.parent = levels.transform;
			chapter.transform.localPosition = Vector3.zero;
			MapItem item = chapter.AddComponent<MapItem>();
			item.mapButtons = buttons;
			item.m_background = Character("Background", chapter.transform, PlayerProfile.LEVELS_PER_MAP + 1);
			item.m_background.packedImage = mapImage;
			item.m_background.textAsset = MapBackgroundAnimation("Background" + (i + 1));
			item.m_background.transform.localPosition = Vector3.zero;
			item.m_background.renderer.enabled = false; // its layers draw it
			item.m_levelFiles = new Object[0];
			item.m_levelFilesStr = new string[PlayerProfile.LEVELS_PER_MAP];
			for (int l = 0; l < PlayerProfile.LEVELS_PER_MAP; l++)
				item.m_levelFilesStr[l] = "level" + (i * PlayerProfile.LEVELS_PER_MAP + l + 1);
			item.m_sidekickPos = Placeholders.Quad("SidekickPos", chapter.transform);
			item.m_sidekickPos.AddComponent<MapScreenItem>();
			item.m_sidekickPos.transform.localScale = new Vector3(fit, fit, 1);
			// The first chapter has no character: chapter n's (its blocker's, at its last level) is mapCharacters[n - 2].
			if (i == 0)
				continue;
			// Its blank quad is the tap box MapButtons checks: 25x50 pixels, 50 pixels above the character's feet.
			AnimationManager character = Character("Character", chapter.transform);
			Mesh box = Mesh.Quad(0.25f, 0.5f);
			Vector3[] corners = box.vertices;
			for (int c = 0; c < corners.Length; c++)
				corners[c].y += 0.5f;
			box.vertices = corners;
			box.RecalculateBounds();
			character.GetComponent<MeshFilter>().sharedMesh = box;
			character.transform.localPosition = Vector3.zero;
			AnimClips clips = Placeholders.Add<AnimClips>(character.gameObject);
			// The tap clip (ActivateCurrentCharacterAnim) has a second layer, so the screen tells it from idle.
			clips.textAssets = new TextAsset[] { BlankAnimation("CharacterIdle", 1), BlankAnimation("CharacterTap", 2) };
			item.m_character = character;
			buttons.mapCharacters[i - 1] = character.transform;
		}

		FillScreen(buttons);
		// The HUD's buttons lie half a grid row below the first row, where no pop-up's button lies.
		foreach (Renderer r in new Renderer[] { buttons.default_PremiumCurrency, buttons.default_Lives, buttons.default_Pause, buttons.default_Play,
				buttons.default_Next, buttons.default_Prev })
			r.transform.position -= new Vector3(0, 0.5f, 0);
		buttons.settings_Flags = Quads("settings_Flag", 6, buttons.settings.transform);
		buttons.currency_abGroup0 = Quads("currency_abGroup0_", 6, buttons.currency.transform);
		buttons.currency_abGroup1 = Quads("currency_abGroup1_", 6, buttons.currency.transform);
		buttons.currency_abGroup2 = Quads("currency_abGroup2_", 6, buttons.currency.transform);
		buttons.currency_Bundles = new BitmapText[6];
		for (int i = 0; i < 6; i++)
			buttons.currency_Bundles[i] = Text("currency_Bundle" + i, buttons.currency.transform);
		buttons.allFound_animations = Quads("allFound_animation", 3, buttons.allFound.transform);
		buttons.androidCorr = new UIElement[0];
		// Buttons whose two looks are the button's own renderer and its first child's.
		foreach (Renderer r in new Renderer[] { buttons.pause_Music, buttons.pause_Sound, buttons.settings_Music, buttons.settings_Sound,
				buttons.language_US, buttons.language_FR, buttons.language_IT, buttons.language_DE, buttons.language_ES, buttons.language_PT })
			Overlay(r.transform);
		PulseHolders(buttons.preGame_BoosterStripes, buttons.preGame_BoosterPopping, buttons.preGame_BoosterSwirl,
			buttons.preGame2_BoosterStripes, buttons.preGame2_BoosterPopping, buttons.preGame2_BoosterSwirl);
		buttons.default_NextLifeText.gameObject.AddComponent<AutoWrap>();
		foreach (BitmapText t in new BitmapText[] { buttons.buyLives_Title, buttons.buyLives2_Title, buttons.buySpecial_Title, buttons.buySpecial_DescRed,
				buttons.mapBlocker_Title, buttons.mapBlocker2_Title, buttons.watchVideos_Title })
			t.gameObject.AddComponent<AutoWrap>();
		buttons.pause_Exit.gameObject.AddComponent<BouncePopAnimation>();
		foreach (TextMesh t in new TextMesh[] { buttons.mapBlocker_TimerText, buttons.mapBlocker2_TimerText, buttons.nextClue_TimerText })
			Overlay(t.transform, typeof(TextMesh));
		// The clue pictures: one per blocker (levels 30, 45...) under each clue slot, each with its icon as first child.
		foreach (Transform slot in new Transform[] { buttons.mapBlocker_ClueParent1, buttons.mapBlocker_ClueParent2, buttons.mapBlocker_ClueParent3,
				buttons.mapBlocker2_ClueParent1, buttons.mapBlocker2_ClueParent2, buttons.mapBlocker2_ClueParent3, buttons.allFound_ClueParent1,
				buttons.allFound_ClueParent2, buttons.allFound_ClueParent3, buttons.clueDiscovered_ClueParent, buttons.helpFriends_Clue1.transform,
				buttons.helpFriends_Clue2.transform, buttons.helpFriends_Clue3.transform })
			foreach (GameObject clue in Quads(slot.name + "_", chapters - 1, slot)) {
				clue.transform.localPosition = new Vector3(0, 0, -0.01f);
				clue.AddComponent<BouncePopAnimationLossy>();
				Placeholders.Quad(clue.name + "Icon", clue.transform).transform.localPosition = new Vector3(0, 0, -0.01f);
				clue.SetActive(false);
			}
		foreach (GameObject slot in new GameObject[] { buttons.watchVideos_ClueParent1, buttons.watchVideos_ClueParent2, buttons.watchVideos_ClueParent3 })
			Placeholders.Quad(slot.name + "_Icon", slot.transform).AddComponent<BouncePopAnimation>().transform.localPosition = new Vector3(0, 0, -0.01f);
		Anchored(buttons.buyBooster_Title.transform, 331);
		Overlay(buttons.default_NextLifeText.transform, typeof(TextMesh));
		// HighlightCurrency moves the currency button's holder and its text in depth through UIElements kept where they stand.
		GameObject currencyHolder = new GameObject("default_PremiumCurrencyHolder");
		currencyHolder.transform.parent = buttons.map.transform;
		currencyHolder.transform.position = buttons.default_PremiumCurrency.transform.position;
		buttons.default_PremiumCurrency.transform.parent = currencyHolder.transform;
		Anchored(currencyHolder.transform);
		Anchored(buttons.default_PremiumCurrencyText.transform);
		// The leaderboard's rows: MapButtons.6 hides a row with nobody, and its rank, text and faces with it.
		Transform board = buttons.preGame2.transform;
		for (int n = 1; n <= 3; n++)
			foreach (string cell in new string[] { "Rank", "FriendText", "Face", "PlayerFace" })
				board.Find("preGame2_" + cell + n).parent = board.Find("preGame2_Friend" + n);
		// EnableSearching1 lays the three search spots out around the screen's centre through a UIElement on each spot's parent.
		foreach (Renderer spot in new Renderer[] { buttons.searching1_a, buttons.searching1_b, buttons.searching1_c }) {
			GameObject holder = new GameObject(spot.name + "Holder");
			holder.transform.parent = buttons.searching1.transform;
			holder.transform.position = new Vector3(0, 0, spot.transform.position.z);
			spot.transform.parent = holder.transform;
			spot.transform.localPosition = Vector3.zero;
			Anchored(holder.transform);
		}
		// EnableSearching2 plays the search's win or lose animation.
		Animated(buttons.searching2_win);
		Animated(buttons.searching2_lose);
		// The support code's text field draws whenever it is enabled: it lives in its panel.
		buttons.supportCodeClass.transform.parent = buttons.supportCode.transform;
		// The scene opens on the title screen, the map and the black overlay; every pop-up starts hidden.
		foreach (FieldInfo f in typeof(MapButtons).GetFields(BindingFlags.Instance | BindingFlags.Public)) {
			GameObject panel = f.GetValue(buttons) as GameObject;
			if (f.FieldType == typeof(GameObject) && !f.Name.Contains("_") && panel != buttons.titleScreen && panel != buttons.map && panel != buttons.blackOverlay)
				panel.SetActive(false);
		}
		ui.transform.localScale = new Vector3(fit, fit, 1);
		// UIText sizes its letters in the camera's pixels: the shrunk root would shrink them twice.
		buttons.default_nLives.pixelSize = 1 / fit;
		foreach (GameObject shrunk in new GameObject[] { manager.m_unlockedLevelPrefab, manager.m_finishedLevelPrefab, manager.m_aheadLevelPrefab,
				manager.m_snoopy.gameObject, manager.m_spike.gameObject, manager.m_woodstock.gameObject })
			shrunk.transform.localScale = new Vector3(fit, fit, 1);
		foreach (Transform character in buttons.mapCharacters)
			character.localScale = new Vector3(fit, fit, 1);
	}

	// The map's own AnimationManager objects (characters, chapter backgrounds, the search's results): blank quads,
	// blank animations whose layers are made from one mesh seed.
	static AnimationManager Character(string name, Transform parent, int layers = 1) {
		return Animated(Placeholders.Quad(name, parent), layers);
	}

	static AnimationManager Animated(GameObject go, int layers = 1) {
		AnimationManager anim = go.AddComponent<AnimationManager>();
		anim.meshSeed = layerSeed;
		anim.playOnAwake = false;
		anim.textAsset = BlankAnimation(go.name, layers);
		return anim;
	}

	// The chapter backgrounds' blank packed image (tagged "PackedImage"): a blank texture and its sub-images,
	// "mapBackground" then one spot per level, in PackedImage's version-2 file under Resources/MapPackedImage.
	static GameObject MapPackedImage(Transform parent) {
		List<byte> data = new List<byte>();
		data.Add(2);
		Short(data, PlayerProfile.LEVELS_PER_MAP + 1);
		SubImage(data, "mapBackground", 0, 160, 320, 320);
		for (int l = 0; l < PlayerProfile.LEVELS_PER_MAP; l++)
			SubImage(data, "mapLevel" + (l + 1), l % 6 * spotSize, l / 6 * spotSize, spotSize, spotSize);
		TextAsset file = new TextAsset("MapPackedImage", data.ToArray());
		Resources.Add(file.name, file);
		GameObject go = new GameObject("MapPackedImage");
		go.tag = "PackedImage";
		go.transform.parent = parent;
		PackedImage image = go.AddComponent<PackedImage>();
		image.resourceFile = file;
		image.packedImageMaterial = new Material(Shader.Find("Unlit/Transparent"));
		image.packedImageMaterial.mainTexture = new Texture2D(512, 512);
		return go;
	}

	const int spotSize = 80;

	static void SubImage(List<byte> data, string name, int x, int y, int w, int h) {
		Short(data, name.Length);
		foreach (char c in name)
			data.Add((byte)c);
		foreach (int v in new int[] { x, y, w, h, 0, 0, 0, 0 })
			Short(data, v);
	}

	static void Short(List<byte> data, int v) {
		data.Add((byte)(v >> 8));
		data.Add((byte)v);
	}

	// A chapter background: one frame, layer 0 the screen-sized background, then the level spots from
	// level 15 down to level 1 (MapItem puts level i on the i-th layer from the end), snaking up the screen.
	// Coordinates are twentieths of a screen pixel around the background's centre, y down.
	static TextAsset MapBackgroundAnimation(string name) {
		int levels = PlayerProfile.LEVELS_PER_MAP;
		List<byte> data = new List<byte>();
		data.AddRange(new byte[] { 0, 1 });
		Short(data, levels + 1);
		data.AddRange(new byte[8]);
		data.AddRange(new byte[] { 0, 0xFF, 0xFF, 0xFF, 0 });
		Short(data, 0);
		for (int layer = 1; layer <= levels; layer++)
			Short(data, 1 + levels - layer);
		Corners(data, 0, 0, 640, 1136);
		for (int layer = 1; layer <= levels; layer++) {
			int level = levels - layer;
			Corners(data, Mathf.RoundToInt(200 * Mathf.Sin(level * 0.9f)), 490 - level * 70, spotSize, spotSize);
		}
		return new TextAsset(name, data.ToArray());
	}

	// A quad's four corners (top left, bottom left, top right, bottom right) around its centre, in twentieths of a pixel.
	static void Corners(List<byte> data, int x, int y, int w, int h) {
		foreach (int v in new int[] { x - w / 2, y - h / 2, x - w / 2, y + h / 2, x + w / 2, y - h / 2, x + w / 2, y + h / 2 })
			Short(data, v * 20);
	}

	static DetectiveAnimations Detective(string name) {
		DetectiveAnimations d = new DetectiveAnimations();
		d.m_baseTextAsset = BlankAnimation(name + "Base", 1);
		d.m_idleTextAsset = BlankAnimation(name + "Idle", 1);
		d.m_randomTextAssets = new TextAsset[] { BlankAnimation(name + "Random", 1) };
		return d;
	}

	// A placeholder for a missing animation file: one frame of blank layers, in AnimationType's format
	// (big-endian frames, layers, 8 colour-layer bytes, default colour, a pad byte, each layer's image
	// index, then 8 shorts per layer and frame).
	static TextAsset BlankAnimation(string name, int layers) {
		List<byte> data = new List<byte>();
		data.AddRange(new byte[] { 0, 1, (byte)(layers >> 8), (byte)layers });
		data.AddRange(new byte[8]);
		data.AddRange(new byte[] { 0, 0xFF, 0xFF, 0xFF, 0 });
		for (int i = 0; i < layers; i++)
			data.AddRange(new byte[] { 0, 0 });
		data.AddRange(new byte[layers * 8 * 2]);
		return new TextAsset(name, data.ToArray());
	}

	// A level button: a quad (the hit area), 5 m_stars (3 stars, the friend's face, its frame) and its number.
	// A locked one has its SelectLevel (MapItem keeps it, to destroy it when the chapter unlocks) but no hit
	// area: its quad is a child, so a tap on it opens nothing.
	static GameObject LevelButtonPrefab(string name, bool selectable) {
		GameObject go = selectable ? Placeholders.Quad(name, null) : new GameObject(name);
		BitmapText number = Text("Number", go.transform);
		SelectLevel select = go.AddComponent<SelectLevel>();
		select.m_stars = Quads("Star", 5, go.transform);
		// SetStars keeps a star's local y: the three stars sit just above the button.
		for (int i = 0; i < 3; i++)
			select.m_stars[i].transform.localPosition = new Vector3(0, 0.4f, -0.01f);
		if (selectable) {
			select.m_bitmapText = number;
			go.AddComponent<UIButtonSound>();
		} else {
			number.text = "";
			Placeholders.Quad("Lock", go.transform).transform.localPosition = Vector3.zero;
		}
		return FrameDriver.MakePrefab(go);
	}

	static GameObject[] Quads(string name, int count, Transform parent) {
		GameObject[] quads = new GameObject[count];
		for (int i = 0; i < count; i++)
			quads[i] = Placeholders.Quad(name + i, parent);
		return quads;
	}

	static BitmapText Text(string name, Transform parent) {
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		go.transform.localPosition = new Vector3(0, 0, -0.01f);
		BitmapText text = go.AddComponent<BitmapText>();
		text.font = mapFont;
		text.meshSeed = letterSeed;
		return text;
	}

	// SetupBoosters (map and level) pulses each pre-game booster's parent (SineScaleCandyLossy): each booster
	// gets a holder of its own where it stands.
	static void PulseHolders(params Renderer[] boosters) {
		foreach (Renderer r in boosters) {
			GameObject holder = new GameObject(r.name + "Holder", typeof(SineScaleCandyLossy));
			holder.transform.parent = r.transform.parent;
			holder.transform.position = r.transform.position;
			r.transform.parent = holder.transform;
		}
	}

	// A UIElement anchored where the object stands on the screen less its margin (the UI camera before the map shrinks it),
	// disabled: it places the object only when the code asks.
	static void Anchored(Transform t, int marginY = 0) {
		UIElement e = t.gameObject.AddComponent<UIElement>();
		e.enabled = false;
		e.marginY = e.landscapeMarginY = marginY;
		Vector3 p = t.position;
		e.screenPos = e.landscapeScreenPos = new Vector3(0.5f + p.x * 100 / Screen.width, 0.5f + (p.y * 100 - marginY) / Screen.height, p.z);
	}

	// A first child on top of the object, with a renderer (or the given component).
	static void Overlay(Transform t, Type type = null) {
		GameObject go = type == null ? Placeholders.Quad(t.name + "On", null) : new GameObject(t.name + "Child", typeof(MeshRenderer), type);
		if (type == typeof(TextMesh))
			go.GetComponent<TextMesh>().font = new Font();
		go.transform.parent = t;
		go.transform.localPosition = new Vector3(0, 0, -0.01f);
	}

	// The panels (GameObject fields without '_') first, each with a BouncePopAnimationLossy; then every other
	// field under its panel: engine types as placeholders, the game's display classes on quads of their own.
	static void FillScreen(MonoBehaviour script) {
		Transform root = script.transform;
		FieldInfo[] fields = script.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
		Dictionary<string, Transform> panels = new Dictionary<string, Transform>();
		foreach (FieldInfo f in fields) {
			if (f.FieldType != typeof(GameObject) || f.Name.Contains("_") || (Object)f.GetValue(script) != null)
				continue;
			GameObject panel = Placeholders.Quad(f.Name, root);
			panel.AddComponent<BouncePopAnimationLossy>();
			f.SetValue(script, panel);
			panels[f.Name] = panel.transform;
		}
		if (panels.ContainsKey("map"))
			panels["default"] = panels["map"];
		foreach (FieldInfo f in fields) {
			if (f.FieldType.IsArray || !typeof(Object).IsAssignableFrom(f.FieldType))
				continue;
			object value = f.GetValue(script);
			if (value != null && (Object)value != null)
				continue;
			int cut = f.Name.IndexOf('_');
			Transform owner = root;
			if (cut > 0 && panels.ContainsKey(f.Name.Substring(0, cut)))
				owner = panels[f.Name.Substring(0, cut)];
			Object made;
			if (f.FieldType == typeof(BitmapText)) {
				made = Text(f.Name, owner);
			} else if (f.FieldType == typeof(UIText)) {
				// A UIText draws its own text object.
				GameObject go = new GameObject(f.Name);
				go.transform.parent = owner;
				go.transform.localPosition = new Vector3(0, 0, -0.01f);
				made = go.AddComponent<UIText>();
			} else if (typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType.Assembly == typeof(MapButtons).Assembly) {
				made = Placeholders.Add(Placeholders.Quad(f.Name, owner), f.FieldType);
			} else {
				made = Placeholders.Make(f.FieldType, f.Name, owner);
			}
			if (made != null)
				f.SetValue(script, made);
		}
		Placeholders.Fill(script);
	}
}
