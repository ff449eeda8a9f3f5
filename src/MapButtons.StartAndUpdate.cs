/*
 * Drives the map screen as a state machine: SetState hides the panel of the old GameState and
 * shows the panel of the new one, and Update sends input to the matching per-state update method
 * once the shared nextClick cool-down has passed. Start localizes the texts, schedules
 * DelayedButtonUpdate to choose the first state, and shows the licence prompt until the intro has
 * been watched. CheckTimers runs on every frame in the map-facing states; it drives the blocker
 * countdown bars, the clue unlock and the next-life text. Progress is counted in blocks of 15
 * levels, one per map, and the map characters live in mapCharacters at the map index minus one, so
 * map 0 has none. Most decisions read and write the static PlayerProfile.
 */
using UnityEngine;
using System;

public partial class MapButtons : MonoBehaviour
{
	/// <summary>
	/// Runs once when the screen loads; its order matters because DelayedButtonUpdate, scheduled
	/// here, relies on the texts set by RefreshDefault and Localize.
	/// </summary>
	void Start()
	{
		RefreshDefault();
		Localize();

		// DelayedButtonUpdate is only scheduled when the map blocker has not been cleared, and the
		// 0.05 s delay lets it run after Start has finished.
		if (!PlayerProfile.mapBlockerCleared) {
			Invoke("DelayedButtonUpdate", 0.05f);
		}

		// The licence prompt appears on every load until hasWatchedIntro reaches 1; both branches
		// of the switch show the same popup, with no callback for the second button.
		if (PlayerProfile.hasWatchedIntro < 1) {
			if (GameManager.Instance != null) {
				switch (Application.platform) {
				case RuntimePlatform.IPhonePlayer:
				default:
					GameManager.Instance.ShowYesNoPopup("", Localization.Get("eula"), Localization.Get("read_agreement2"), Localization.Get("ok"), LegalYes, null);
					break;
				case RuntimePlatform.Android:
					GameManager.Instance.ShowYesNoPopup("", Localization.Get("eula"), Localization.Get("read_agreement2"), Localization.Get("ok"), LegalYes, null);
					break;
				}
			} else {
				Debug.Log("MapButtons::Start no GameManager yet");
			}
		}

		// Adds 20 units to both the portrait and the landscape vertical margin of every element in
		// androidCorr, on Android only.
		if (Application.platform == RuntimePlatform.Android) {
			int correction = 20;
			foreach (UIElement i in androidCorr) {
				i.marginY += correction;
				i.landscapeMarginY += correction;
			}
		}
	}

	/// <summary>
	/// Callback for the licence popup; the terms open 0.25 s later rather than straight away.
	/// </summary>
	void LegalYes()
	{
		Debug.Log("########## Clicked on EULA");

		Invoke("OpenTermsOfUse", 0.25f);
	}

	/// <summary>
	/// Writes the localized menu labels and resets the life text; RebuildText is needed after each
	/// text change before the labels show it.
	/// </summary>
	void Localize()
	{
		drawingFullText = false;

		// At full lives the child TextMesh is blanked and the word "full" is shown;
		// needToResetLife makes CheckTimers undo the wrap once lives drop again.
		if (PlayerProfile.nLives >= PlayerProfile.MAX_LIVES) {
			default_NextLifeText.transform.GetChild(0).GetComponent<TextMesh>().text = "";
			default_NextLifeText.text = Localization.Get("full");
			needToResetLife = true;
			default_NextLifeText.gameObject.GetComponent<AutoWrap>().Apply(false);
		} else {
			needToResetLife = false;
			default_NextLifeText.gameObject.GetComponent<AutoWrap>().Reset();
		}

		titleScreen_FacebookText.text = Localization.Get("facebook");
		titleScreen_HelpText.text = Localization.Get("help");
		titleScreen_MoreText.text = Localization.Get("more");
		titleScreen_PlayText.text = Localization.Get("play");
		titleScreen_SettingsText.text = Localization.Get("options");

		language_Title.text = Localization.Get("language");

		titleScreen_FacebookText.RebuildText();
		titleScreen_HelpText.RebuildText();
		titleScreen_MoreText.RebuildText();
		titleScreen_PlayText.RebuildText();
		titleScreen_SettingsText.RebuildText();

		language_Title.RebuildText();
	}

	/// <summary>
	/// Picks the first state after loading; firstLoadedGame is static, so only the first map load
	/// of a run goes to the title screen and later loads return to the map.
	/// </summary>
	void DelayedButtonUpdate()
	{
		if (MapButtons.firstLoadedGame) {
			MapButtons.firstLoadedGame = false;

			SetState(GameState.TitleScreen);

			// On a fresh launch the social-login prompt may replace the title screen: the state
			// goes to None, so no panel is shown, and the prompt opens 0.25 s later.
			if (isFreshLaunch) {
				if (PlayerProfile.showFacebookPrompt > 0 && PlayerProfile.hasEverLoggedIntoFacebook < 1) {
					SetState(GameState.None);
					Invoke("OpenFacebookPrompt", 0.25f);
				}

				isFreshLaunch = false;
			}
		} else {
			// Asks for a rating when progress equals the stored milestone level, unless the player
			// opted out; RatingsYes and RatingsNo move the milestone on.
			if (PlayerProfile.ratingsDontAsk < 1 && PlayerProfile.progress == PlayerProfile.ratingsNextLevel) {
				PlayerPrefs.SetInt("ratingsNextLevel", PlayerProfile.ratingsNextLevel);

				GameManager.Instance.ShowYesNoPopup(Localization.Get("rate_us"), Localization.Get("ratings_body"), Localization.Get("ratings_yes"), Localization.Get("ratings_no"), RatingsYes, RatingsNo);
			}

			SetState(GameState.Default);

			// -1 means no map was played yet, so the map manager keeps its own map.
			if (MapButtons.lastPlayedMapIndex != -1) {
				mapManager.SetMap(MapButtons.lastPlayedMapIndex);
			}
		}

		HideCharacters();

		blackOverlay.SetActive(false);
	}

	/// <summary>
	/// Opens the store page for the platform and then moves the rating milestone through the cycle
	/// 9 → 32 → 53 → 9, saving it so the prompt comes back at the next milestone.
	/// </summary>
	void RatingsYes()
	{
		string itunesID = "YOUR_APP_STORE_ID";
		string androidApp = "YOUR_ANDROID_PACKAGE_ID";

		switch (Application.platform) {
		case RuntimePlatform.IPhonePlayer:
		default:
			Application.OpenURL("itms-apps://itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?id=" + itunesID + "&onlyLatestVersion=true&pageNumber=0&sortOrdering=1&type=Purple+Software");
			break;
		case RuntimePlatform.Android:
			Application.OpenURL("https://play.google.com/store/apps/details?id=" + androidApp);
			break;
		}

		switch (PlayerProfile.ratingsNextLevel) {
		case 9:
			PlayerProfile.ratingsNextLevel = 32;
			break;
		case 32:
			PlayerProfile.ratingsNextLevel = 53;
			break;
		case 53:
			PlayerProfile.ratingsNextLevel = 9;
			break;
		}

		PlayerPrefs.SetInt("ratingsNextLevel", PlayerProfile.ratingsNextLevel);

		Debug.Log("Clicked on Yes.");
	}
	
	/// <summary>
	/// Marks the player as having answered, then moves the milestone one step and adds 4; from 9
	/// this gives 32 + 4 = 36, and a later call with 36 matches no case, so only the +4 applies (36
	/// → 40).
	/// </summary>
	void RatingsNo()
	{
		PlayerProfile.ratingsHasRated = 1;
		PlayerPrefs.SetInt("ratingsHasRated", PlayerProfile.ratingsHasRated);

		switch (PlayerProfile.ratingsNextLevel) {
		case 9:
			PlayerProfile.ratingsNextLevel = 32;
			break;
		case 32:
			PlayerProfile.ratingsNextLevel = 53;
			break;
		case 53:
			PlayerProfile.ratingsNextLevel = 9;
			break;
		}

		PlayerProfile.ratingsNextLevel = PlayerProfile.ratingsNextLevel + 4;

		PlayerPrefs.SetInt("ratingsNextLevel", PlayerProfile.ratingsNextLevel);

		Debug.Log("Clicked on Later. Next level: " + PlayerProfile.ratingsNextLevel);
	}

	/// <summary>
	/// Hides the character of every map from index 2 up that the player has not yet reached. With
	/// progress 40, character 2 (level 30) stays and character 3 (level 45) is hidden. A character
	/// is also hidden when the player stands exactly on its level while the blocker sits there.
	/// </summary>
	void HideCharacters()
	{
		for (int i=2; i<Mathf.RoundToInt(PlayerProfile.MAX_LEVEL/15); i++) {
			if (PlayerProfile.progress < (i * 15) || (PlayerProfile.progress == i * 15 && PlayerProfile.blockerLevel == i * 15)) {
				// EnableCharacterOnMap can throw for an index it has no character for; the loop
				// logs it and goes on with the next index.
				try {
					mapManager.EnableCharacterOnMap(i, false);
				} catch {
					Debug.LogWarning("HideCharacters: Can't hide character "+i);
				}
			}
		}
	}

	// Drag forward the current map if the user finished the previous one
	void SetCorrectMapPosition()
	{
		// Each 15 levels beyond a map schedules one more DragForward, with staggered delays so the
		// drags run one after another; progress 35 gives two drags, at 0.1 s and 0.5 s.
		if (PlayerProfile.progress > 15)
			MapManager.Instance.Invoke("DragForward", 0.1f);
		if (PlayerProfile.progress > 30)
			MapManager.Instance.Invoke("DragForward", 0.5f);
		if (PlayerProfile.progress > 45)
			MapManager.Instance.Invoke("DragForward", 1.25f);
	}

	/// <summary>
	/// Every screen or popup the map can show. SetState and Update have matching enable and update
	/// cases for all values except None, so None hides the old panel and shows nothing.
	/// </summary>
	public enum GameState
	{
		Default,
		MapBlocker,
		MapBlocker2,
		NextClue,
		ClueDiscovered,
		ThoughtBubble,
		SpeechBubble,
		PreGame,
		PreGame2,
		BuyBooster,
		Pause,
		Exiting,
		TitleScreen,
		AllFound,
		Currency,
		Settings,
		Legal,
		Languages,
		Info,
		SupportCode,
		BuyLives,
		HelpFriends,
		ResetGame,
		FacebookPrompt,
		BuyLives2,
		BuySpecial,
		ExitGame,
		WatchVideos,
		Searching1,
		Searching2,
		None
	}

	// states
	public GameState GetState()
	{
		return state;
	}
	/// <summary>
	/// Hides the current state's panel and shows the new one. The old panel is only disabled when
	/// the state really changes, but the enable switch always runs, so setting the same state again
	/// re-enables its panel.
	/// </summary>
	public void SetState(GameState newState)
	{
		// The title screen uses a shorter far clip plane (11 against 15), so objects past that
		// distance are not drawn behind it.
		if (newState == GameState.TitleScreen) {
			Camera.main.farClipPlane = 11;
		} else {
			Camera.main.farClipPlane = 15;
		}

		// While a character animation started by a tap is running, the pre-game popups are
		// refused; clickedOnCharacter is cleared on the next mouse-up in UpdateDefault.
		if (newState==GameState.PreGame || newState==GameState.PreGame2) {
			if (clickedOnCharacter)
				return;
		}

		if (newState != state) {
			// Pushes the click cool-down at least 0.125 s ahead, so the click that changed the
			// state is not read again by the new state's update.
			if (Time.time + 0.125f > nextClick) {
				nextClick = Time.time + 0.125f;
			}

			prevState = state;

			// disable old
			switch (state) {
			case (GameState.Default):
				EnableDefault(false);
				break;
			case (GameState.MapBlocker):
				EnableMapBlocker(false);
				break;
			case (GameState.MapBlocker2):
				EnableMapBlocker2(false);
				break;
			case (GameState.NextClue):
				EnableNextClue(false);
				break;
			case (GameState.ClueDiscovered):
				EnableClueDiscovered(false);
				break;
			case (GameState.ThoughtBubble):
				EnableThoughtBubble(false);
				break;
			case (GameState.SpeechBubble):
				EnableSpeechBubble(false);
				break;
			case (GameState.PreGame):
				EnablePreGame(false);
				break;
			case (GameState.PreGame2):
				EnablePreGame2(false);
				break;
			case (GameState.BuyBooster):
				EnableBuyBooster(false);
				break;
			case (GameState.Pause):
				EnablePause(false);
				break;
			case (GameState.Exiting):
				EnableExiting(false);
				break;
			case (GameState.TitleScreen):
				EnableTitleScreen(false);
				break;
			case (GameState.AllFound):
				EnableAllFound(false);
				break;
			case (GameState.Currency):
				EnableCurrency(false);
				break;
			case (GameState.Settings):
				EnableSettings(false);
				break;
			case (GameState.Legal):
				EnableLegal(false);
				break;
			case (GameState.Languages):
				EnableLanguages(false);
				break;
			case (GameState.Info):
				EnableInfo(false);
				break;
			case (GameState.SupportCode):
				EnableSupportCode(false);
				break;
			case (GameState.BuyLives):
				EnableBuyLives(false);
				break;
			case (GameState.HelpFriends):
				EnableHelpFriends(false);
				break;
			case (GameState.ResetGame):
				EnableResetGame(false);
				break;
			case (GameState.FacebookPrompt):
				EnableFacebookPrompt(false);
				break;
			case (GameState.BuyLives2):
				EnableBuyLives2(false);
				break;
			case (GameState.BuySpecial):
				EnableBuySpecial(false);
				break;
			case (GameState.ExitGame):
				EnableExitGame(false);
				break;
			case (GameState.WatchVideos):
				EnableWatchVideos(false);
				break;
			case (GameState.Searching1):
				EnableSearching1(false);
				break;
			case (GameState.Searching2):
				EnableSearching2(false);
				break;
			}
		}

		state = newState;
		
		// enable new
		switch (state) {
		case (GameState.Default):
			EnableDefault(true);
			break;
		// The blocker popups are replaced by AllFound once all 3 clues are found, so state ends up
		// differing from the requested value.
		case (GameState.MapBlocker):
			if (PlayerProfile.blockerProgress >= 3) {
				state = GameState.AllFound;
				EnableAllFound(true);
			} else {
				EnableMapBlocker(true);
			}
			break;
		case (GameState.MapBlocker2):
			if (PlayerProfile.blockerProgress >= 3) {
				state = GameState.AllFound;
				EnableAllFound(true);
			} else {
				EnableMapBlocker2(true);
			}
			break;
		case (GameState.NextClue):
			EnableNextClue(true);
			break;
		case (GameState.ClueDiscovered):
			EnableClueDiscovered(true);
			break;
		case (GameState.ThoughtBubble):
			EnableThoughtBubble(true);
			break;
		case (GameState.SpeechBubble):
			EnableSpeechBubble(true);
			break;
		case (GameState.PreGame):
			EnablePreGame(true);
			break;
		case (GameState.PreGame2):
			EnablePreGame2(true);
			break;
		case (GameState.BuyBooster):
			EnableBuyBooster(true);
			break;
		case (GameState.Pause):
			EnablePause(true);
			break;
		case (GameState.Exiting):
			EnableExiting(true);
			break;
		case (GameState.TitleScreen):
			EnableTitleScreen(true);
			break;
		case (GameState.AllFound):
			EnableAllFound(true);
			break;
		case (GameState.Currency):
			EnableCurrency(true);
			break;
		case (GameState.Settings):
			EnableSettings(true);
			break;
		case (GameState.Legal):
			EnableLegal(true);
			break;
		case (GameState.Languages):
			EnableLanguages(true);
			break;
		case (GameState.Info):
			EnableInfo(true);
			break;
		case (GameState.SupportCode):
			EnableSupportCode(true);
			break;
		case (GameState.BuyLives):
			EnableBuyLives(true);
			break;
		case (GameState.HelpFriends):
			EnableHelpFriends(true);
			break;
		case (GameState.ResetGame):
			EnableResetGame(true);
			break;
		case (GameState.FacebookPrompt):
			EnableFacebookPrompt(true);
			break;
		case (GameState.BuyLives2):
			EnableBuyLives2(true);
			break;
		case (GameState.BuySpecial):
			EnableBuySpecial(true);
			break;
		case (GameState.ExitGame):
			EnableExitGame(true);
			break;
		case (GameState.WatchVideos):
			EnableWatchVideos(true);
			break;
		case (GameState.Searching1):
			EnableSearching1(true);
			break;
		case (GameState.Searching2):
			EnableSearching2(true);
			break;
		}
	}

	/// <summary>
	/// The swipe is measured on every frame, but the state update and the clearing of the swipe
	/// flags wait for the cool-down, so a swipe made during the cool-down stays set until the next
	/// state update reads it.
	/// </summary>
	void Update()
	{
		// swipe
		if (Input.GetMouseButtonDown(0) && Time.time > nextClick) {
			mouseDownOn = Input.mousePosition;
			mouseDownAt = Time.time;
		}
		if (Input.GetMouseButtonUp(0)) {
			Vector3 delta = Input.mousePosition - mouseDownOn;
			float distance = delta.magnitude;
			// A swipe needs a travel of more than 10% of the longer screen side within 0.75 s; on
			// 1920x1080 that is more than 192 pixels. The larger axis decides the direction.
			if (distance > Mathf.Max(Screen.width, Screen.height) * 0.1f && Time.time - mouseDownAt < 0.75f) {
				if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) {
					if (delta.x > 0) {
						swipeR = true;
					} else {
						swipeL = true;
					}
				} else {
					if (delta.y > 0) {
						swipeU = true;
					} else {
						swipeD = true;
					}
				}
			}
		}

		// Lowers the volume linearly from 1 to 0; with fadeOutDuration 2, one second after
		// startFadeOut the volume is 0.5.
		if (fadeOutMusic) {
			float lerp = 1f - Mathf.Clamp01((Time.time - startFadeOut) / fadeOutDuration);
			audio.volume = 1f * lerp;
		}

		UpdateBounceBack();

		if (Input.GetKeyDown("c") && Application.isEditor) {
		}
		if (Input.GetKeyDown("h") && Application.isEditor) {
		}

		// The timers are only checked in the map-facing states, so the countdowns and the life
		// text freeze while any other popup is open.
		if (Time.time > nextClick) {
			UpdateUniversal();

			switch (state) {
			case (GameState.Default):
				UpdateDefault();
				CheckTimers();
				break;
			case (GameState.MapBlocker):
				UpdateMapBlocker();
				CheckTimers();
				break;
			case (GameState.MapBlocker2):
				UpdateMapBlocker2();
				CheckTimers();
				break;
			case (GameState.NextClue):
				UpdateNextClue();
				CheckTimers();
				break;
			case (GameState.ClueDiscovered):
				UpdateClueDiscovered();
				break;
			case (GameState.ThoughtBubble):
				UpdateThoughtBubble();
				break;
			case (GameState.SpeechBubble):
				UpdateSpeechBubble();
				break;
			case (GameState.PreGame):
				UpdatePreGame();
				break;
			case (GameState.PreGame2):
				UpdatePreGame2();
				break;
			case (GameState.BuyBooster):
				UpdateBuyBooster();
				break;
			case (GameState.Pause):
				UpdatePause();
				break;
			case (GameState.TitleScreen):
				UpdateTitleScreen();
				break;
			case (GameState.AllFound):
				UpdateAllFound();
				break;
			case (GameState.Currency):
				UpdateCurrency();
				break;
			case (GameState.Settings):
				UpdateSettings();
				break;
			case (GameState.Legal):
				UpdateLegal();
				break;
			case (GameState.Languages):
				UpdateLanguages();
				break;
			case (GameState.Info):
				UpdateInfo();
				break;
			case (GameState.SupportCode):
				UpdateSupportCode();
				break;
			case (GameState.BuyLives):
				UpdateBuyLives();
				break;
			case (GameState.HelpFriends):
				UpdateHelpFriends();
				break;
			case (GameState.ResetGame):
				UpdateResetGame();
				break;
			case (GameState.FacebookPrompt):
				UpdateFacebookPrompt();
				break;
			case (GameState.BuyLives2):
				UpdateBuyLives2();
				break;
			case (GameState.BuySpecial):
				UpdateBuySpecial();
				break;
			case (GameState.ExitGame):
				UpdateExitGame();
				break;
			case (GameState.WatchVideos):
				UpdateWatchVideos();
				break;
			case (GameState.Searching1):
				UpdateSearching1();
				break;
			case (GameState.Searching2):
				UpdateSearching2();
				break;
			}

			swipeU = false;
			swipeD = false;
			swipeL = false;
			swipeR = false;
		}
	}

	/// <summary>
	/// Refreshes the blocker countdowns, unlocks the blocker when every clue is found, and ticks
	/// the next-life timer. The state may already have been changed by the update method that ran
	/// just before.
	/// </summary>
	void CheckTimers()
	{
		bool showMapBlockerTimers = false;

		switch (state) {
		case (GameState.AllFound):
			showMapBlockerTimers = true;
			break;
		case (GameState.MapBlocker):
			showMapBlockerTimers = true;
			break;
		case (GameState.MapBlocker2):
			showMapBlockerTimers = true;
			break;
		case (GameState.NextClue):
			showMapBlockerTimers = true;
			break;
		}

		// blocker timers
		if (PlayerProfile.monetizationModel == 0 && showMapBlockerTimers && !firstEnteredMap && PlayerProfile.progress < PlayerProfile.MAX_LEVEL && PlayerProfile.blockerProgress > -1 && PlayerProfile.blockerProgress < 3 && PlayerProfile.progress < PlayerProfile.MAX_LEVEL) {
			TimeSpan timeStampSpan = PlayerProfile.nextClue.Subtract(DateTime.Now);
			string zero = "";

			mapBlocker_TimerText.text = Localization.Get(timeStampSpan, 3);
			mapBlocker_TimerText.transform.GetChild(0).GetComponent<TextMesh>().text = zero;
			mapBlocker2_TimerText.text = Localization.Get(timeStampSpan, 3);
			mapBlocker2_TimerText.transform.GetChild(0).GetComponent<TextMesh>().text = zero;

			float totalTime = 0f;
			switch (PlayerProfile.blockerLevel) {
			case (30):
				totalTime = 1 * 1440;
				break;
			case (45):
				totalTime = 1 * 1440;
				break;
			default:
				totalTime = 1 * 1440;
				break;
			}

			mapBlocker_TimeBar.fac = Mathf.Clamp01(1f - (float)timeStampSpan.TotalMinutes/totalTime);
			mapBlocker_TimeBar.UpdateBar();
			mapBlocker2_TimeBar.fac = Mathf.Clamp01(1f - (float)timeStampSpan.TotalMinutes/totalTime);
			mapBlocker2_TimeBar.UpdateBar();

			nextClue_TimerText.text = Localization.Get(timeStampSpan, 3);
			nextClue_TimerText.transform.GetChild(0).GetComponent<TextMesh>().text = zero;
			nextClue_TimeBar.fac = Mathf.Clamp01(1f - (float)timeStampSpan.TotalMinutes/totalTime);
			nextClue_TimeBar.UpdateBar();
		}

		// check if the player has enough clues to unlock the map blocker
		if (!firstEnteredMap && PlayerProfile.progress < PlayerProfile.MAX_LEVEL && PlayerProfile.blockerProgress > -1 && PlayerProfile.blockerProgress < 3 && PlayerProfile.progress < PlayerProfile.MAX_LEVEL && PlayerProfile.AllCluesFound()) {
			// Cancels the pending invokes of the bounce animation before hiding each blocker, then
			// sets blockerProgress to 3 so this check does not fire again.
			mapBlocker.GetComponent<BouncePopAnimationLossy>().CancelInvoke();
			mapBlocker.SetActive(false);
			mapBlocker2.GetComponent<BouncePopAnimationLossy>().CancelInvoke();
			mapBlocker2.SetActive(false);

			PlayerProfile.blockerProgress = 3;
			SetState(GameState.AllFound);
		}

		// life
		if (PlayerProfile.nLives < PlayerProfile.MAX_LIVES) {
			drawingFullText = false;
			TimeSpan timeStampSpan = PlayerProfile.nextLife.Subtract(DateTime.Now);
			string zero = "";

			default_NextLifeText.text = Localization.Get(timeStampSpan, 2);

			// Once the next-life time has passed, one life is granted and the default panel is
			// refreshed; LifeGained is expected to move nextLife on, or a life would be granted on
			// every frame.
			if (timeStampSpan.TotalSeconds < 0) {
				PlayerProfile.LifeGained();
				RefreshDefault();
			}

			default_NextLifeText.transform.GetChild(0).GetComponent<TextMesh>().text = zero;

			if (needToResetLife) {
				needToResetLife = false;
				default_NextLifeText.gameObject.GetComponent<AutoWrap>().Reset();
			}
		} else {
			// drawingFullText makes the "full" text be written once rather than on every frame;
			// Localize clears it so the text is redrawn after a language change.
			if (!drawingFullText) {
				drawingFullText = true;
				default_NextLifeText.transform.GetChild(0).GetComponent<TextMesh>().text = "";
				default_NextLifeText.text = Localization.Get("full");
				default_NextLifeText.gameObject.GetComponent<AutoWrap>().Apply(false);
				needToResetLife = true;
			}
		}
	}

	/// <summary>
	/// Pads to two digits: 7 → "07", 12 → "12".
	/// </summary>
	string StringPad(int num)
	{
		string str = "" + num;
		if (num < 10) {
			str = "0" + str;
		}

		return str;
	}

	void UpdateUniversal()
	{
		if (Input.GetMouseButtonDown(0)) {
		}

		if (Input.GetMouseButtonUp(0)) {
		}
	}
	
	void UnlockDrag()
	{
	}

	/// <summary>
	/// Map 0 has no character, so the character for map n is mapCharacters[n - 1].
	/// </summary>
	void JoltCurrentCharacterAnim()
	{
		if (mapManager.m_currentMap < 1)
			return;

		mapCharacters[mapManager.m_currentMap - 1].GetComponent<AnimationManager>().Jolt();
	}

	/// <summary>
	/// Plays the tapped character's animation and blocks further character taps for a wait time
	/// chosen per character; map 3 uses index 2, so the wait is 2.6 s. Indices without a case keep
	/// 0.9 s.
	/// </summary>
	void ActivateCurrentCharacterAnim()
	{
		if (mapManager.m_currentMap < 1)
			return;

		float waitTime = 0.9f;
		switch (mapManager.m_currentMap - 1) {
		case 0:
			waitTime = 5f / 3f;
			break;
		case 1:
			waitTime = 29f / 30f;
			break;
		case 2:
			waitTime = 26f / 10f;
			break;
		case 3:
			waitTime = 22f / 10f;
			break;
		case 4:
			waitTime = 18f / 10f;
			break;
		case 5:
			waitTime = 49f / 30f;
			break;
		case 6:
			waitTime = 157f / 30f;
			break;
		case 7:
			waitTime = 91f / 30f;
			break;
		case 8:
			waitTime = 101f / 30f;
			break;
		case 9:
			waitTime = 112f / 30f;
			break;
		case 10:
			waitTime = 21f / 10f;
			break;
		case 11:
			waitTime = 29f / 10f;
			break;
		case 12:
			waitTime = 18f / 10f;
			break;
		case 13:
			waitTime = 18f / 10f;
			break;
		case 14:
			waitTime = 18f / 10f;
			break;
		case 15:
			waitTime = 18f / 10f;
			break;
		case 16:
			waitTime = 18f / 10f;
			break;
		case 17:
			waitTime = 18f / 10f;
			break;
		case 18:
			waitTime = 18f / 10f;
			break;
		case 19:
			waitTime = 18f / 10f;
			break;
		case 20:
			waitTime = 18f / 10f;
			break;
		case 21:
			waitTime = 18f / 10f;
			break;
		case 22:
			waitTime = 18f / 10f;
			break;
		case 23:
			waitTime = 18f / 10f;
			break;
		case 24:
			waitTime = 18f / 10f;
			break;
		case 25:
			waitTime = 18f / 10f;
			break;
		case 26:
			waitTime = 18f / 10f;
			break;
		case 27:
			waitTime = 18f / 10f;
			break;
		case 28:
			waitTime = 18f / 10f;
			break;
		case 29:
			waitTime = 18f / 10f;
			break;
		case 30:
			waitTime = 18f / 10f;
			break;
		case 31:
			waitTime = 18f / 10f;
			break;
		case 32:
			waitTime = 18f / 10f;
			break;
		case 33:
			waitTime = 18f / 10f;
			break;
		}
		nextClickOnCharacter = Time.time + waitTime;

		// The same wait time is passed to Play, and clickedOnCharacter keeps the pre-game popups
		// closed until the next mouse-up.
		mapCharacters[mapManager.m_currentMap - 1].GetComponent<AnimClips>().Play(1, 0f, waitTime);
		clickedOnCharacter = true;
	}

	/// <summary>
	/// Handles the main map: Escape opens the pause menu, mouse-down presses the buttons and taps
	/// characters, and mouse-up runs the first pressed button it finds.
	/// </summary>
	void UpdateDefault()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && Time.time > nextClick) {
			nextClick = Time.time + 0.125f;

			SetState(GameState.Pause);
		}
		
		Vector2 GUIsize = new Vector2(25, 50);
		Vector3 stepBack = new Vector3(0, 50, 0);
		
		if (Input.GetMouseButtonDown(0) && Time.time > nextClick) {
			CheckMouseDown(default_Pause, 0);
			CheckMouseDown(default_Play, 0);
			CheckMouseDown(default_PremiumCurrency, 0);
			CheckMouseDown(default_Lives, 0);
			CheckMouseDown(default_Next, 25);
			CheckMouseDown(default_Prev, 25);

			// The character tap area is a 25x50 box raised 50 units; taps are ignored while the
			// map is auto-dragging or during a character cool-down.
			if (mapManager.m_currentMap > 0 && UI.IsMouseOverButton(mapCharacters[mapManager.m_currentMap - 1], 0, GUIsize, stepBack) && Time.time > nextClickOnCharacter && !MapManager.Instance.m_autoDragging) {
				ActivateCurrentCharacterAnim();

				// blocker
				if (mapManager.m_currentMap > 0 && UI.IsMouseOverButton(mapCharacters[mapManager.m_currentMap - 1], 25, GUIsize, stepBack) && PlayerProfile.blockerProgress > -1 && PlayerProfile.progress == PlayerProfile.blockerLevel && PlayerProfile.progress == (mapManager.m_currentMap + 1) * 15) {
					waitForSecondMouseUp = true;
					showSecondBubble = false;
					nextClick = Time.time + 0.5f;

					SetState(GameState.ThoughtBubble);
				}
			}

			// last upper booster
			if (PlayerProfile.itemSpike < 1) {
				stepBack = new Vector3(0, 50, 0);
				GUIsize = new Vector2(50, 50);
				// The sidekick booster can only be bought from a map whose sidekick slot holds a
				// child object; returnToDefault sends the player back here after the purchase
				// popup.
				if (mapManager.m_currentMap >= 0 && mapManager.m_items[mapManager.m_currentMap].m_sidekickPos.transform.childCount > 0 && UI.IsMouseOverButton(mapManager.m_items[mapManager.m_currentMap].m_sidekickPos.transform, 0, GUIsize, stepBack) && !MapManager.Instance.m_autoDragging) {
					returnToDefault = true;
					item = 0;
					
					SetState(GameState.BuySpecial);
				}
			}
		}

		if (Input.GetMouseButtonUp(0) && Time.time > nextClick) {
			bool release = false;
			bool dontRelease = false;

			if (!dontRelease) {
				if (CheckMouseUp(default_PremiumCurrency, 0)) {
					release = true;

					SetState(GameState.Currency);
				} else if (CheckMouseUp(default_Lives, 0)) {
					release = true;

					if (PlayerProfile.nLives < PlayerProfile.MAX_LIVES) {
						SetState(GameState.BuyLives);
					}
				} else if (CheckMouseUp(default_Next, 25)) {
					release = true;

					nextClick = Time.time + 0.6f; 
					
					if (!MapManager.Instance.m_autoDragging) {
						MapManager.Instance.DragForward();
					}
				} else if (CheckMouseUp(default_Prev, 25)) {
					release = true;

					nextClick = Time.time + 0.6f; 
					
					if (!MapManager.Instance.m_autoDragging) {
						MapManager.Instance.DragBackward();
					}
				} else if (CheckMouseUp(default_Pause, 0)) {
					release = true;

					SetState(GameState.Pause);
				} else if (CheckMouseUp(default_Play, 0)) {
					release = true;
					
					// At a blocker level Play opens a blocker popup instead of a level; past the
					// last level the thought bubble is shown instead, and the monetization model
					// decides which blocker popup is used.
					if (PlayerProfile.progress == PlayerProfile.blockerLevel && PlayerProfile.blockerProgress > -1) {

						if (PlayerProfile.progress >= PlayerProfile.MAX_LEVEL) {
							showSecondBubble = false;
							SetState(GameState.ThoughtBubble);
						} else if (PlayerProfile.monetizationModel == 0) {
							SetState(GameState.MapBlocker2);
						} else {
							SetState(GameState.MapBlocker);
						}
					} else {
						MapManager.Instance.PlayLastLevel();
					}
				}
			}

			// Clearing the flag here lets the pre-game popups open again, and ReleaseButton
			// receives whether a button was released.
			clickedOnCharacter = false;
			ReleaseButton(release);
		}
	}

	void LoadMenu()
	{
		SetState(GameState.TitleScreen);
	}

	/// <summary>
	/// In model 1 the blocker checks of OnLoadMap run first; other models go straight to the map.
	/// </summary>
	void LoadMap()
	{
		if (PlayerProfile.monetizationModel == 1)
			OnLoadMap();
		else
			SetState(GameState.Default);
	}

	/// <summary>
	/// Chooses the state to show on entering the map. With a running blocker it shows either the
	/// blocker popup or the clue bubbles, and it falls back to Default when neither is shown.
	/// </summary>
	void OnLoadMap()
	{
		bool didShowState = false;

		if (PlayerProfile.blockerProgress > -1) {
			if (PlayerProfile.lastBlockerProgress > -1) {

				// The blocker popup is shown only when GameManager reports no validated requests,
				// and only if the state is still Default after the first SetState.
				if (PlayerProfile.progress < PlayerProfile.MAX_LEVEL && GameManager.Instance != null && !GameManager.Instance.HasValidatedRequests()) {
					didShowState = true;
					
					SetState(GameState.Default);
					
					if (state == GameState.Default) {
						SetState(GameState.MapBlocker);
					}
				}

				CheckTimers();
			} else {
				// Show bubbles
				didShowState = true;
				
				SetState(GameState.Default);
				
				if (state == GameState.Default) {
					SetState(GameState.ThoughtBubble);
				}
			}
			
			// Saves the current blocker progress as the last seen value, so the bubbles for a new
			// blocker (last value -1) are shown only on the first visit.
			PlayerProfile.AnchorBlockerProgress();
		}

		if (!didShowState) {
			SetState(GameState.Default);
		}
	}
}
