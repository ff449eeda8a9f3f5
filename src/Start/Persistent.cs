/*
 * LandingScene, the first scene: the managers that live for the whole run (each keeps itself with
 * DontDestroyOnLoad and drops later copies), the main camera, and LandingScreen, which calibrates the
 * screen and loads the map additively. The map scene builds the managers too, for a start on the map;
 * their own duplicate checks then drop the copies.
 */
using UnityEngine;

public static partial class SceneBuilders {

	// Every sound name the game plays through FXSoundManager (GameManager.PlayFXSound, FXSound, Match3).
	static readonly string[] fxSounds = {
		"pu_add_popping", "pu_add_rainbow", "pu_add_stripe", "pu_b_fastball", "pu_b_lucy_pounder",
		"pu_b_snoopy_snatch", "pu_candy_removed_booster", "pu_candy_removed_end", "pu_chili", "pu_choco_layour",
		"pu_collection", "pu_cookie", "pu_cost_joe_cool", "pu_cost_skate", "pu_cost_super", "pu_countdown",
		"pu_egg_fall", "pu_end_woodstocks", "pu_fortune_cookie", "pu_fortune_message", "pu_ice_cube",
		"pu_illegal_move", "pu_ingredient_drop", "pu_match3", "pu_match4", "pu_match5", "pu_matchTL",
		"pu_open_present", "pu_piece_wobble", "pu_popping", "pu_popping_2nd", "pu_rainbow_fire", "pu_rainbow_hit",
		"pu_rs_doghouse", "pu_rs_football", "pu_rs_kite", "pu_rs_mitt", "pu_rs_piano", "pu_rs_woodstock",
		"pu_snoopy_fall", "pu_snowflake", "pu_stripe_popping", "pu_stripe_stripe", "pu_striped", "pu_sugar_drop",
		"pu_swap", "pu_swap_big", "pu_word_art", "ui_button_release", "ui_star_1", "ui_star_2", "ui_star_3"
	};

	// Every sound name the game plays through UISoundManager (UIButtonSound, its defaults, MapButtons, GameManager.PlayUISound).
	static readonly string[] uiSounds = {
		"ui_button_down", "ui_button_release", "ui_dialogue_open", "pu_collection"
	};

	const int soundChannels = 4;

	static partial void RegisterPersistent() {
		FrameDriver.RegisterScene("LandingScene", BuildLandingScene);
	}

	// The persistent managers come with the map that LandingScreen loads: there MapButtons.Awake loads the
	// profile before GameManager's Start saves it, as both wake in one scene.
	static void BuildLandingScene() {
		new GameObject("LandingScreen", typeof(LandingScreen));
	}

	// The persistent managers and the main camera, as the map scene holds them. A later scene holds no
	// copies: a second ChartboostAdManager going away would stop the ad service the first one runs.
	public static void BuildPersistent() {
		if (GameManager.Instance != null)
			return;
		GameObject camera = Placeholders.MainCamera("Main Camera", 0);
		camera.AddComponent<ThereCanBeOnlyOne>();

		GameObject game = new GameObject("GameManager");
		Placeholders.Add<GameManager>(game);
		AddFaceAtlas(game);

		GameObject social = new GameObject("SocialManager");
		Placeholders.Add<SocialManager>(social);
		AddFaceAtlas(social);
		social.AddComponent<SSDSocialTestUI>().enabled = false;
		GameObject facebook = new GameObject("SocialFacebook");
		facebook.transform.parent = social.transform;
		Placeholders.Add<SocialFacebook>(facebook).m_type = SocialType.FACEBOOK;

		// FXSoundManager keeps no DontDestroyOnLoad of its own: it lives under GameManager, which does.
		BuildSoundManager<FXSoundManager>("FXSoundManager", fxSounds).transform.parent = game.transform;
		BuildSoundManager<UISoundManager>("UISoundManager", uiSounds);

		GameObject analytics = new GameObject("GALDETROAnalytics");
		GALDETROAnalytics galdetro = Placeholders.Add<GALDETROAnalytics>(analytics);
		AnalyticsInfo info = new AnalyticsInfo();
		info.stores = new IAPStore[] { IAPStore.GOOGLE_PLAY };
		info.testApptoken = "test-app-token";
		info.prodAppToken = "prod-app-token";
		info.appName = "Match3";
		galdetro.m_analyticsInfos = new AnalyticsInfo[] { info };
		new GameObject("Fiksu", typeof(Fiksu)).transform.parent = analytics.transform;

		new GameObject("IAPManager", typeof(IAPManager));

		GameObject ads = new GameObject("ChartboostAdManager");
		ChartboostAdManager chartboost = ads.AddComponent<ChartboostAdManager>();
		ChartboostInfo cb = new ChartboostInfo();
		cb.stores = new IAPStore[] { IAPStore.GOOGLE_PLAY };
		cb.appName = "Match3";
		chartboost.m_cbInfos = new ChartboostInfo[] { cb };
	}

	static void AddFaceAtlas(GameObject go) {
		FaceAtlas atlas = go.AddComponent<FaceAtlas>();
		atlas.faceAtlas = new Material(Placeholders.BlankMaterial);
	}

	// A sound manager with its channels (an AudioSource and a SoundChannel each) and a placeholder clip per name.
	static GameObject BuildSoundManager<T>(string name, string[] sounds) where T : SoundManager {
		GameObject go = new GameObject(name);
		T manager = go.AddComponent<T>();
		manager.m_audioSources = new AudioSource[soundChannels];
		manager.m_soundChannels = new SoundChannel[soundChannels];
		for (int i = 0; i < soundChannels; i++) {
			GameObject channel = new GameObject("Channel" + i, typeof(AudioSource));
			channel.transform.parent = go.transform;
			manager.m_audioSources[i] = channel.audio;
			manager.m_soundChannels[i] = channel.AddComponent<SoundChannel>();
			manager.m_soundChannels[i].audioSource = channel.audio;
		}
		manager.m_audioClips = new SoundItem[sounds.Length];
		for (int i = 0; i < sounds.Length; i++) {
			SoundItem item = new SoundItem();
			item.soundName = sounds[i];
			item.soundFile = AudioClip.Create(sounds[i], 44100, 1, 44100, false);
			manager.m_audioClips[i] = item;
		}
		return go;
	}
}
