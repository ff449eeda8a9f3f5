/*
 * Drives the map screen's start-up and its rewarded-video flow, on a MonoBehaviour whose many
 * public fields hold, for each pop-up panel, a flag, the panel object and its renderers and texts.
 * On Awake it first screens the device, which may start loading another scene. It then loads the
 * player profile once, sets the music button and audio source from the stored volume, and hides
 * the title screen when the map blocker was cleared. Last, it reapplies the sound volume and
 * configures AdColony. PlayV4VCAd starts a rewarded ad, locking rotation and pausing music; the
 * AdColony callbacks restore both and move the screen state according to whether the reward was
 * granted.
 */
using UnityEngine;
using System;

public partial class MapButtons : MonoBehaviour
{
	public bool isButtonDown;
	public MapManager mapManager;
	public bool firstEnteredMap = true;
	bool isFreshLaunch = true;
	
	public AudioSource music;
	public VertexColorFade darkenBackground;
	public GameObject blackOverlay;
	
	public Transform[] mapCharacters;
	
	/// <summary>
	/// Each panel group below has the same shape: a public bool whose name ends in On, the panel's
	/// root GameObject, then the renderers it uses as buttons and the text objects it fills.
	/// </summary>
	public bool searching2On = false;
	public GameObject searching2;
	public GameObject searching2_win;
	public GameObject searching2_lose;
	public BitmapText searching2_title;
	public TextMesh searching2_desc;
	
	public bool searching1On = false;
	public GameObject searching1;
	public Renderer searching1_a;
	public Renderer searching1_b;
	public Renderer searching1_c;
	public BitmapText searching1_title;
	public TextMesh searching1_desc;
	
	public bool exitGameOn = false;
	public GameObject exitGame;
	public Renderer exitGame_yes;
	public Renderer exitGame_no;
	public BitmapText exitGame_title;
	
	public bool buySpecialOn = false;
	public GameObject buySpecial;
	public BitmapText buySpecial_Title;
	public BitmapText buySpecial_DescRed;
	public Renderer buySpecial_Close;
	public Renderer buySpecial_Yes;
	public TextMesh buySpecial_DescBlue;
	public TextMesh buySpecial_ButtonText;
	
	public bool buyLives2On = false;
	public GameObject buyLives2;
	public BitmapText buyLives2_Title;
	public BitmapText buyLives2_Cost;
	public Renderer buyLives2_Close;
	public Renderer buyLives2_Yes;
	public Renderer buyLives2_Info;
	public Renderer buyLives2_Info2;
	public TextMesh buyLives2_DescBlue;
	public TextMesh buyLives2_ButtonText;
	public TextMesh buyLives2_RefillLifeBar;
	
	public bool facebookPromptOn = false;
	public GameObject facebookPrompt;
	public Renderer facebookPrompt_Close;
	public Renderer facebookPrompt_Login;
	public TextMesh facebookPrompt_Text1;
	public TextMesh facebookPrompt_Text2;
	public TextMesh facebookPrompt_Text3;
	
	public bool confirmPurchaseOn = false;
	public GameObject confirmPurchase;
	public TextMesh confirmPurchase_currency;
	
	
	public bool resetGameOn = false;
	public GameObject resetGame;
	public BitmapText resetGame_Title;
	public Renderer resetGame_Close;
	public Renderer resetGame_Yes;
	public Renderer resetGame_No;
	public TextMesh resetGame_WarningText;
	
	public bool helpFriendsOn = false;
	public GameObject helpFriends;
	public BitmapText helpFriends_Title;
	public BitmapText helpFriends_HelpText;
	public Renderer helpFriends_Close;
	public Renderer helpFriends_Help;
	public Renderer helpFriends_Face1;
	public Renderer helpFriends_Face2;
	public Renderer helpFriends_Face3;
	public GameObject helpFriends_Clue1;
	public GameObject helpFriends_Clue2;
	public GameObject helpFriends_Clue3;
	public TextMesh helpFriends_FindTheClues;
	public TextMesh helpFriends_Name1;
	public TextMesh helpFriends_Name2;
	public TextMesh helpFriends_Name3;
	public GameObject helpFriends_GO1;
	public GameObject helpFriends_GO2;
	public GameObject helpFriends_GO3;
	int nValidatedHelp = 0;
	int debugCount = 0;
	
	public bool buyLivesOn = false;
	public GameObject buyLives;
	public BitmapText buyLives_Title;
	public BitmapText buyLives_Cost;
	public Renderer buyLives_Close;
	public Renderer buyLives_PremiumCurrency;
	public Renderer buyLives_Yes;
	public Renderer buyLives_No;
	public TextMesh buyLives_PremiumCurrencyText;
	public TextMesh buyLives_RefillLifeBar;
	
	public bool supportCodeOn = false;
	public GameObject supportCode;
	public BitmapText supportCode_Title;
	public Renderer supportCode_Close;
	public Renderer supportCode_Submit;
	public SupportCode supportCodeClass;
	public TextMesh supportCode_SubmitText;
	public TextMesh supportCode_Message1;
	public TextMesh supportCode_Message2;
	public TextMesh supportCode_Message3;
	
	public bool infoOn = false;
	public GameObject info;
	public BitmapText info_Title;
	public Renderer info_Close;
	
	public bool languageOn = false;
	public GameObject language;
	public BitmapText language_Title;
	public Renderer language_Close;
	public Renderer language_US;
	public Renderer language_FR;
	public Renderer language_IT;
	public Renderer language_DE;
	public Renderer language_ES;
	public Renderer language_PT;
	
	public bool legalOn = false;
	public GameObject legal;
	public BitmapText legal_Title;
	public Renderer legal_Close;
	public Renderer legal_PrivacyPolicy;
	public Renderer legal_TermsOfUse;
	public TextMesh legal_PrivacyPolicyText;
	public TextMesh legal_TermsOfUseText;
	
	public bool settingsOn = false;
	public GameObject settings;
	public BitmapText settings_Title;
	public Renderer settings_Close;
	public Renderer settings_ResetGame;
	public Renderer settings_Facebook;
	public Renderer settings_SupportCode;
	public Renderer settings_Legal;
	public Renderer settings_Music;
	public Renderer settings_Sound;
	public Renderer settings_Info;
	public Renderer settings_Languages;
	public TextMesh settings_ResetGameText;
	public TextMesh settings_FacebookText;
	public TextMesh settings_SupportCodeText;
	public TextMesh settings_LegalText;
	public GameObject[] settings_Flags;
	
	public bool currencyOn = false;
	public GameObject currency;
	public BitmapText currency_Title;
	public Renderer currency_Button1;
	public Renderer currency_Button2;
	public Renderer currency_Button3;
	public Renderer currency_Button4;
	public Renderer currency_Button5;
	public Renderer currency_Button6;
	public Renderer currency_Close;
	public TextMesh currency_ButtonText1;
	public TextMesh currency_ButtonText2;
	public TextMesh currency_ButtonText3;
	public TextMesh currency_ButtonText4;
	public TextMesh currency_ButtonText5;
	public TextMesh currency_ButtonText6;
	public TextMesh currency_ButtonText1a;
	public TextMesh currency_ButtonText2a;
	public TextMesh currency_ButtonText3a;
	public TextMesh currency_ButtonText4a;
	public TextMesh currency_ButtonText5a;
	public TextMesh currency_ButtonText6a;
	public TextMesh currency_Description;
	public GameObject[] currency_abGroup0;
	public GameObject[] currency_abGroup1;
	public GameObject[] currency_abGroup2;
	public BitmapText[] currency_Bundles;
	
	public bool titleScreenOn = false;
	public GameObject titleScreen;
	public BitmapText titleScreen_PlayText;
	public BitmapText titleScreen_SettingsText;
	public BitmapText titleScreen_HelpText;
	public BitmapText titleScreen_MoreText;
	public BitmapText titleScreen_FacebookText;
	public Renderer titleScreen_Play;
	public Renderer titleScreen_Settings;
	public Renderer titleScreen_Help;
	public Renderer titleScreen_More;
	public Renderer titleScreen_Facebook;
	
	public GameObject map;
	
	public bool defaultOn = true;
	public UIText default_nLives;
	public BitmapText default_nextText;
	public BitmapText default_prevText;
	public Renderer default_PremiumCurrency;
	public Renderer default_Lives;
	public Renderer default_Pause;
	public Renderer default_Play;
	public Renderer default_Next;
	public Renderer default_Prev;
	public TextMesh default_NextLifeText;
	public TextMesh default_PremiumCurrencyText;
	public GameObject default_SpikeIcon;

	public bool mapBlockerOn = false;
	public GameObject mapBlocker;
	public BitmapText mapBlocker_Title;
	public BitmapText mapBlocker_SkipCost;
	public ScoreBarBackground mapBlocker_TimeBar;
	public Renderer mapBlocker_ContinueSearch;
	public Renderer mapBlocker_Facebook;
	public Renderer mapBlocker_Skip;
	public Renderer mapBlocker_Close;
	public Renderer mapBlocker_Next;
	public TextMesh mapBlocker_TimerText;
	public TextMesh mapBlocker_ContinueSearchText;
	public TextMesh mapBlocker_FacebookText;
	public TextMesh mapBlocker_SkipText;
	public Renderer mapBlocker_Item1;
	public Renderer mapBlocker_Item2;
	public Renderer mapBlocker_Item3;
	public Renderer mapBlocker_Question1;
	public Renderer mapBlocker_Question2;
	public Renderer mapBlocker_Question3;
	public Transform mapBlocker_ClueParent1;
	public Transform mapBlocker_ClueParent2;
	public Transform mapBlocker_ClueParent3;
	
	public bool mapBlocker2On = false;
	public GameObject mapBlocker2;
	public BitmapText mapBlocker2_Title;
	public BitmapText mapBlocker2_SkipCost;
	public ScoreBarBackground mapBlocker2_TimeBar;
	public Renderer mapBlocker2_ContinueSearch;
	public Renderer mapBlocker2_Facebook;
	public Renderer mapBlocker2_Skip;
	public Renderer mapBlocker2_Close;
	public Renderer mapBlocker2_Next;
	public TextMesh mapBlocker2_TimerText;
	public TextMesh mapBlocker2_ContinueSearchText;
	public TextMesh mapBlocker2_FacebookText;
	public TextMesh mapBlocker2_SkipText;
	public Renderer mapBlocker2_Item1;
	public Renderer mapBlocker2_Item2;
	public Renderer mapBlocker2_Item3;
	public Renderer mapBlocker2_Question1;
	public Renderer mapBlocker2_Question2;
	public Renderer mapBlocker2_Question3;
	public Transform mapBlocker2_ClueParent1;
	public Transform mapBlocker2_ClueParent2;
	public Transform mapBlocker2_ClueParent3;
	
	public int w1, h1, w2, h2;
	
	bool checkResNextFrame = false;
	public UIElement[] androidCorr;
	
	/// <summary>
	/// These three start empty, and any value set in the Inspector is replaced, because Awake
	/// always calls InitializeAds, which assigns all three for the running platform.
	/// </summary>
	public string adcolonyAppID = string.Empty;
	public string adcolonyZoneID = string.Empty;
	public string adcolonyVersion = string.Empty;
	
	bool fadeOutMusic = false;
	float startFadeOut;
	private float fadeOutDuration = 0.25f;
	
	float mouseDownAt;
	bool swipeU = false;
	bool swipeD = false;
	bool swipeL = false;
	bool swipeR = false;
	Vector3 mouseDownOn = Vector3.zero;
	bool needToResetLife;
	
	public bool allFoundOn = false;
	public GameObject allFound;
	public BitmapText allFound_Title;
	public Renderer allFound_Close;
	public Renderer allFound_Next;
	public TextMesh allFound_CharacterText;
	public GameObject[] allFound_animations;
	public Transform allFound_ClueParent1;
	public Transform allFound_ClueParent2;
	public Transform allFound_ClueParent3;
	
	public bool watchVideosOn = false;
	public GameObject watchVideos;
	public BitmapText watchVideos_Title;
	public Renderer watchVideos_Close;
	public Renderer watchVideos_Play;
	public GameObject watchVideos_ClueParent1;
	public GameObject watchVideos_ClueParent2;
	public GameObject watchVideos_ClueParent3;
	public GameObject watchVideos_DefaultIcon;
	public GameObject watchVideos_ClueIcon;
	public MeshFilter watchVideos_Icon;
	public TextMesh watchVideos_ButtonText;
	
	public bool nextClueOn = false;
	public GameObject nextClue;
	public BitmapText nextClue_Title;
	public ScoreBarBackground nextClue_TimeBar;
	public Renderer nextClue_NotifyMe;
	public Renderer nextClue_NotifyMeTick;
	public Renderer nextClue_Next;
	public TextMesh nextClue_TimerText;
	public TextMesh nextClue_NotifyMeText;
	
	public bool clueDiscoveredOn = false;
	public GameObject clueDiscovered;
	public BitmapText clueDiscovered_Title;
	public Renderer clueDiscovered_Next;
	public GameObject clueDiscovered_FacebookStuff;
	public Renderer clueDiscovered_FacebookPortrait;
	public TextMesh clueDiscovered_FacebookText;
	public Transform clueDiscovered_ClueParent;

	bool drawingFullText = false;
	bool clickedOnCharacter = false;
	float nextClickOnCharacter = 0f;

	public bool thoughtBubbleOn = false;
	public GameObject thoughtBubble;
	public GameObject thoughtBubble2;
	public bool speechBubbleOn = false;
	public GameObject speechBubble;
	public GameObject speechBubble2;
	public TextMesh speechBubble_Text;
	public TextMesh speechBubble_Text2;

	bool returnToDefault = false;
	bool waitForSecondMouseUp = false;
	bool didPlayerTryToPlay = false;
	bool didFindClueFragment;
	int itemType = 0;
	bool searching2TextSwap;
	float finishSearching;
	bool hasPlayedCollectedSound;
	
	public bool preGameOn = false;
	public GameObject preGame;
	public BitmapText preGame_Title;
	public BitmapText preGame_ScoreTarget;
	public BitmapText preGame_PlayText;
	public BitmapText preGame_nBooster1;
	public BitmapText preGame_nBooster2;
	public BitmapText preGame_nBooster3;
	public Renderer preGame_Play;
	public Renderer preGame_Close;
	public Renderer preGame_BoosterStripes;
	public Renderer preGame_BoosterPopping;
	public Renderer preGame_BoosterSwirl;
	public Renderer preGame_star1;
	public Renderer preGame_star2;
	public Renderer preGame_star3;
	public Renderer preGame_Tutorial;
	public GameObject preGame_Tutorial2;
	public GameObject preGame_BoosterStripesHighlight;
	public GameObject preGame_BoosterPoppingHighlight;
	public GameObject preGame_BoosterSwirlHighlight;
	public TextMesh preGame_Description;
	public TextMesh preGame_SelectBoosters;
	
	public bool preGame2On = false;
	public GameObject preGame2;
	public BitmapText preGame2_Title;
	public BitmapText preGame2_ScoreTarget;
	public BitmapText preGame2_PlayText;
	public BitmapText preGame2_nBooster1;
	public BitmapText preGame2_nBooster2;
	public BitmapText preGame2_nBooster3;
	public Renderer preGame2_Play;
	public Renderer preGame2_Close;
	public Renderer preGame2_BoosterStripes;
	public Renderer preGame2_BoosterPopping;
	public Renderer preGame2_BoosterSwirl;
	public Renderer preGame2_star1;
	public Renderer preGame2_star2;
	public Renderer preGame2_star3;
	public Renderer preGame2_Tutorial;
	public GameObject preGame2_Tutorial2;
	public GameObject preGame2_BoosterStripesHighlight;
	public GameObject preGame2_BoosterPoppingHighlight;
	public GameObject preGame2_BoosterSwirlHighlight;
	public TextMesh preGame2_Description;
	public TextMesh preGame2_SelectBoosters;
		
	bool isPreGame2;
	public bool preGame2SubPanel = false;
	public GameObject preGame2_FacebookTab;
	public GameObject preGame2_Friend1;
	public GameObject preGame2_Friend2;
	public GameObject preGame2_Friend3;
	public GameObject preGame2_Face1;
	public GameObject preGame2_Face2;
	public GameObject preGame2_Face3;
	public GameObject preGame2_PlayerFace1;
	public GameObject preGame2_PlayerFace2;
	public GameObject preGame2_PlayerFace3;
	public BitmapText preGame2_Rank1;
	public BitmapText preGame2_Rank2;
	public BitmapText preGame2_Rank3;
	public TextMesh preGame2_FriendText1;
	public TextMesh preGame2_FriendText2;
	public TextMesh preGame2_FriendText3;
	public Material preGame2_FaceMaterial1;
	public Material preGame2_FaceMaterial2;
	public Material preGame2_FaceMaterial3;
	public Renderer preGame2_Next;
	public Renderer preGame2_Prev;
	public Renderer preGame2_Highscores;
	
	public bool buyBoosterOn = false;
	public GameObject buyBooster;
	public BitmapText buyBooster_Title;
	public BitmapText buyBooster_Price;
	public Renderer buyBooster_PremiumCurrency;
	public Renderer buyBooster_Close;
	public Renderer buyBooster_Yes;
	public Renderer buyBooster_No;
	public TextMesh buyBooster_Description;
	public TextMesh buyBooster_BuyPack;
	public TextMesh buyBooster_PremiumCurrencyText;
	public GameObject buyBooster_Pack1;
	public GameObject buyBooster_Pack2;
	public GameObject buyBooster_Pack3;
	
	public GameObject pause;
	public Renderer pause_Return;
	public Renderer pause_Music;
	public Renderer pause_Sound;
	public Renderer pause_Exit;
	
	int boosterPrice = 15;
	string[] helpIDs = new string[3];
	Transform buttonDown;
	
	float nextClick = 0f;
	int item = 0;
	
	int oldSpikeValue;
	int oldWoodstockValue;
	int oldLivesValue;
	bool isMapReloadRequired = false;
	bool isCodeSubmitted;
	
	int nPip = 0;
	float nextPip = 0f;
	float pipDelta = 0.25f;

	bool showSecondBubble = false;
	float supportCodeSubmittedAt;
	int preGame2_currentPage = -1;
	bool isSupportCodeSubmitEnabled = true;
	
	int livesCost = 15;
	
	bool isPlayerFaceSetup = false;
	bool isLoggedIntoFacebook = false;
	
	public bool nextOn = true;
	public bool prevOn = true;
	bool newClueFound = false;
	bool newVideoWatched = false;
	
	Transform bounceBack;
	float startBounceBack;
	
	/// <summary>
	/// Both start at the title screen; the ad result callback changes the state only through
	/// SetState.
	/// </summary>
	GameState state = GameState.TitleScreen;
	GameState prevState = GameState.TitleScreen;
	int buttonID = -1;
	int margin = 40;
	
	/// <summary>
	/// Static, so the value is kept when the map scene is loaded again, while every instance field
	/// starts over with the new MapButtons component.
	/// </summary>
	public static bool firstLoadedGame = true;
	public static int lastPlayedMapIndex = -1; //this is so we can scroll to the right place on the map after playing a level
	
	/// <summary>
	/// Picks the AdColony version, app and zone for the running platform, registers the two result
	/// callbacks, then configures the SDK. The iOS, OSX and default labels share one block. Every
	/// platform other than Android, including the editor and desktop players, therefore gets the
	/// iOS settings.
	/// </summary>
	public void InitializeAds()
	{
		switch (Application.platform){
		case RuntimePlatform.IPhonePlayer:
		case RuntimePlatform.OSXPlayer:
		case RuntimePlatform.OSXDashboardPlayer:
		default:
			adcolonyVersion = "version:1.4.0,store:iOS";
			adcolonyAppID = "YOUR_ADCOLONY_IOS_APP_ID";
			adcolonyZoneID = "YOUR_ADCOLONY_IOS_ZONE_ID";
			break;
		// The Android branch is the only one that logs the IDs it is about to use.
		case RuntimePlatform.Android:
			Debug.Log ("MapButtons::InitializeAds adcolonyAppID:YOUR_ADCOLONY_ANDROID_APP_ID adcolonyZoneID:YOUR_ADCOLONY_ANDROID_ZONE_ID");
			adcolonyVersion = "version:1.5.0,store:google";
			adcolonyAppID = "YOUR_ADCOLONY_ANDROID_APP_ID";
			adcolonyZoneID = "YOUR_ADCOLONY_ANDROID_ZONE_ID";
			break;
		}		
		
		// The callbacks are set before Configure so that both handlers exist when the SDK is set
		// up. Plain assignment replaces any handler set earlier rather than adding to it, so only
		// this instance receives the results.
		AdColony.OnVideoFinished = OnVideoFinished;
		AdColony.OnV4VCResult = OnV4VCResult;
			
		// Only the one zone chosen above is registered. PlayV4VCAd takes its zone as a parameter
		// and does not compare it with adcolonyZoneID.
		AdColony.Configure
		(
			adcolonyVersion,
			adcolonyAppID,
			new string[] { adcolonyZoneID }
		);
	}
	
	/// <summary>
	/// Starts a rewarded video only when the SDK reports one available for the given zone.
	/// Otherwise it shows a localized alert and leaves the music, rotation and panels untouched.
	/// When prePopup is true it calls OfferV4VC, otherwise ShowV4VC; postPopup is passed unchanged
	/// to either call.
	/// </summary>
	public void PlayV4VCAd(string zoneID, bool prePopup, bool postPopup) {
		if (AdColony.IsV4VCAvailable(zoneID)) {
			music.Pause();
			// Clearing all four autorotation flags stops the screen from turning while the ad
			// runs. OnVideoFinished sets them back from the profile and the rotation lock.
			Screen.autorotateToLandscapeLeft = false;
			Screen.autorotateToLandscapeRight = false;
			Screen.autorotateToPortraitUpsideDown = false;
			Screen.autorotateToPortrait = false;
			
			// The watch-videos panel is hidden before the ad. OnV4VCResult hides it again on
			// success and returns to the WatchVideos state on failure.
			watchVideos.SetActive(false);
			if (prePopup)
				AdColony.OfferV4VC(postPopup, zoneID);
			else
				AdColony.ShowV4VC(postPopup, zoneID);
		}
		else {
			GameManager.Instance.ShowAlertView(string.Empty, Localization.Get("no_video"), null);
			Debug.Log ("V4VC Ad Not Available");
		}
	}
	
	// OnVideoFinished
	private void OnVideoFinished(bool result) {
		// Runs when the ad closes, whatever its outcome, and repeats the steps of UnlockScreen
		// after resuming music. Each flag is the profile permission AND NOT the global lock. For
		// example, ou (portrait allowed) true with the lock on gives false, so portrait rotation stays off.
		music.Play();
		bool rotationLock = GameManager.IsRotationLocked();
		Screen.autorotateToLandscapeLeft = PlayerProfile.ol && !rotationLock;
		Screen.autorotateToLandscapeRight = PlayerProfile.or && !rotationLock;
		Screen.autorotateToPortraitUpsideDown = PlayerProfile.od && !rotationLock;
		Screen.autorotateToPortrait = PlayerProfile.ou && !rotationLock;
		GameManager.SetOrientation(ScreenOrientation.AutoRotation);
		
		Debug.Log("On Video Finished");
	}
	
	// OnV4VCResult
	private void OnV4VCResult(bool success, string name, int amount) {
		if (success) {
			// Both counters rise by one and are written straight to PlayerPrefs under the same key
			// names, so the stored values always match the profile after a successful reward.
			PlayerProfile.nVideosTotal++; PlayerProfile.nVideosPerClue++;
			PlayerPrefs.SetInt("nVideosTotal", PlayerProfile.nVideosTotal);
			PlayerPrefs.SetInt("nVideosPerClue", PlayerProfile.nVideosPerClue);
			
			watchVideos.SetActive(false);
			// Success moves on to Searching1; any failure sends the screen back to the WatchVideos
			// state and logs a warning.
			SetState(GameState.Searching1);
		}
		else {
			SetState(GameState.WatchVideos);
			Debug.LogWarning("V4VC FAILED!");
		}
	}

	// Use this for initialization
	void Awake () {
		// The device check runs first, before the profile is loaded, and may start loading
		// LandingScene. The call still returns, so the rest of Awake runs in this call either way.
		CheckBadDevices();
		// The hasBeenLoaded guard loads the profile only once, even when the map scene is loaded
		// again later.
		if (!PlayerProfile.hasBeenLoaded) {
			PlayerProfile.Load();
		}
		
		// pause_Music's own renderer and the renderer of its first child are switched in opposite
		// ways, so exactly one of the two graphics shows. A volume of zero or less disables the
		// audio source. The button must have at least one child, or GetChild throws.
		if (PlayerProfile.musicVolume>0) {
			pause_Music.enabled = false;
			pause_Music.transform.GetChild(0).gameObject.renderer.enabled = true;
			music.enabled = true;	
		}
		else {
			pause_Music.enabled = true;
			pause_Music.transform.GetChild(0).gameObject.renderer.enabled = false;
			music.enabled = false;
		}
		
		// A cleared map blocker skips the title screen and goes straight to DelayedButtonUpdate.
		if (PlayerProfile.mapBlockerCleared) {
			titleScreen.SetActive(false);
			DelayedButtonUpdate();	
		}
		
		// Passes the stored sound volume back through its own setter, so whatever that setter
		// applies matches the profile at start-up.
		PlayerProfile.SetSoundVolume(PlayerProfile.soundVolume);
				
			// Ads are configured on every Awake, so each new MapButtons re-registers the callbacks
			// onto itself.
			InitializeAds();
	}
	
	/// <summary>
	/// Static, so it survives the LandingScene load and any later map loads; the redirect therefore
	/// happens at most once per run of the app.
	/// </summary>
	private static bool isBadDevice = false;
	
	/// <summary>
	/// Decides whether the device is unsupported. On Android this uses a model list plus a
	/// physical-size limit; elsewhere it uses a pixel-size limit. It then either redirects to
	/// LandingScene or shows an interstitial, and unlocks rotation only while no unsupported result
	/// has been seen.
	/// </summary>
	private void CheckBadDevices() {
		bool badDevice = false;
		
        if (Application.platform == RuntimePlatform.Android)
        {
			// On Android every model starts as unsupported. It is cleared only by an exact match
			// in the lower-cased list below, or by one of the two substring tests after it.
			badDevice = true;
			
			switch(SystemInfo.deviceModel.ToLower()) {
			case "samsung gt-n7100":	badDevice = false; break;
			case "samsung gt-n7000":	badDevice = false; break;
			case "samsung gt-i9300":	badDevice = false; break;
			case "samsung gt-i9100":	badDevice = false; break;
			case "samsung gt-p7510":	badDevice = false; break;
			case "samsung gt-p5113":	badDevice = false; break;
			case "samsung gt-p3110":	badDevice = false; break;
			case "samsung galaxy nexus":badDevice = false; break;
			case "samsung nexus 10":	badDevice = false; break;
			case "sony ericsson lt26i":	badDevice = false; break;
			case "sony ericsson lt18i":	badDevice = false; break;
			case "htc htc one xl":		badDevice = false; break;
			case "htc htc one x":		badDevice = false; break;
			case "htc htc one s":		badDevice = false; break;
			case "htc htc sensation z710e":	badDevice = false; break;
			case "asus nexus 7":		badDevice = false; break;
			case "dell venue 8 3830":	badDevice = false; break;
			case "motorola xt925":		badDevice = false; break;
			case "lge nexus 4":			badDevice = false; break;
			}
			// Contains matches anywhere in the lower-cased model string, so these two tests clear
			// every model containing either text, not only the listed ones.
			if (SystemInfo.deviceModel.ToLower().Contains("samsung gt-i")) badDevice = false;
			if (SystemInfo.deviceModel.ToLower().Contains("samsung gt-n")) badDevice = false;
			
			// The size test runs after the list and overrides it. screenDim is the longer side in
			// inches: 1280 px at 320 dpi gives 4 and passes, while 1920 px at 320 dpi gives 6 and
			// marks the device unsupported. If Screen.dpi is 0, the float division gives infinity,
			// which is also above 5. Both values are stored in the profile.
			PlayerProfile.dpi = Screen.dpi;
			PlayerProfile.screenDim = Mathf.Max(Screen.width, Screen.height) * 1f / Screen.dpi;
			if (PlayerProfile.screenDim > 5f) {
				badDevice = true;
			}
		}
		else {
			// Outside Android only the pixel size counts: 2048 by 1536 gives 2048, so the device
			// is marked unsupported, while 1136 by 640 passes.
			if (Mathf.Max(Screen.width, Screen.height)>=1600) {
				badDevice = true;	
			}
		}
		
		// Only the first unsupported result in a run loads LandingScene. After isBadDevice is set,
		// later calls take the else branch and show an interstitial, as supported devices always
		// do; a missing GameManager is only logged.
		if (!isBadDevice && badDevice) {
			isBadDevice = true;
			Application.LoadLevel("LandingScene");
		}
		else {
			if (GameManager.Instance != null) {
				GameManager.Instance.ShowInterstitial();
			}
			else { Debug.Log ("No GameManager to ShowInterstitial"); }
		}
		// Rotation is unlocked only while isBadDevice is still false. After the first unsupported
		// result, the autorotation flags are left as they are for the rest of the run.
		if (!isBadDevice) {
			UnlockScreen();
		}
    }
	
	/// <summary>
	/// Allows each orientation only if the profile permits it and the global rotation lock is off,
	/// then switches to auto-rotation so those flags take effect. For example, ol (landscape left) true
	/// with the lock off lets the screen turn to landscape left.
	/// </summary>
	private void UnlockScreen() {
		bool rotationLock = GameManager.IsRotationLocked();
		
		Screen.autorotateToLandscapeLeft = PlayerProfile.ol && !rotationLock;
		Screen.autorotateToLandscapeRight = PlayerProfile.or && !rotationLock;
		Screen.autorotateToPortraitUpsideDown = PlayerProfile.od && !rotationLock;
		Screen.autorotateToPortrait = PlayerProfile.ou && !rotationLock;
		
		GameManager.SetOrientation(ScreenOrientation.AutoRotation);	
	}
}
