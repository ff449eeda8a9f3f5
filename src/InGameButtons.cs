using UnityEngine;
using System;

public class InGameButtons : MonoBehaviour {
	public enum GamePhase {
		PreGame,
		InGame,
		PauseMenu,
		Popup,
		VPopup,
		PostGame,
		ExitGame,
		FortuneCookie,
		Lose,
		Currency,
		BuyLives,
		BuyLives2,
		BuySpecial,
		BuySpecial2
	};

	public enum StoreItem {
		None,
		LucyPounder,
		LinusBlanket,
		CBFastBall,
		FreeSwap,
		ExtraTurns,
		ExtraTime,
		BoosterStripes,
		BoosterWrapped,
		BoosterCBomb,
		CurrencyPack50
	};
	
	public GamePhase gameState = GamePhase.InGame;
	GamePhase prevState = GamePhase.InGame;

	public Match3 mainState;
	public LevelStateMachine levelState;
	public Transform levelEditor;
	public AudioSource music;
	public WordArt wordArt;
	
	private int nPowerup1 = -1;
	private int nPowerup2 = -1;
	private int nPowerup3 = -1;
	private int nPowerup4 = -1;
	
	int nBooster1;
	int nBooster2;
	int nBooster3;
	
	int buttonID = -1;
	int margin = 40;
	
	bool isButtonActive = false;
	float nextClick = 0;
	StoreItem selectedItem = StoreItem.None;
	Transform buttonDown;
	public Renderer buttonPowerup1;
	public Renderer buttonHighlight1;
	public Renderer buttonFrame1;
	public UIText button1Text;
	public Renderer buttonPowerup2;
	public Renderer buttonHighlight2;
	public Renderer buttonFrame2;
	public UIText button2Text;
	public Renderer buttonPowerup3;
	public Renderer buttonHighlight3;
	public Renderer buttonFrame3;
	public UIText button3Text;
	public Renderer buttonPowerup4;
	public Renderer buttonHighlight4;
	public Renderer buttonFrame4;
	public UIText button4Text;

	public Transform[] inGameText;
	public GameObject topHUD;

	public GameObject x3;
	
	public Renderer targetBarPortrait;
	public Renderer targetBarLandscape;
	
	bool popupExitGame = false;
	
	float startTime = -1;
	
	public VertexColorFade darkenBackground;
	
	public bool snoopySOSOn = false;
	public SnoopySOS snoopySOS;
	public ShakeButton snoopySOS_1;
	public ShakeButton snoopySOS_2;
	public ShakeButton snoopySOS_3;
	
	public bool buySpecial2On = false;
	public GameObject buySpecial2;
	public BitmapText buySpecial2_Title;
	public BitmapText buySpecial2_DescRed;
	public Renderer buySpecial2_Close;
	public Renderer buySpecial2_Yes;
	public TextMesh buySpecial2_DescBlue;
	public TextMesh buySpecial2_ButtonText;
	public Transform buySpecial2_Icon;
	public Transform buySpecial2_Icon2;
	public GameObject buySpecial2_IAP_Spike;
	public GameObject buySpecial2_IAP_Woodstock;
	
	public bool buySpecialOn = false;
	public GameObject buySpecial;
	public BitmapText buySpecial_Title;
	public BitmapText buySpecial_DescRed;
	public Renderer buySpecial_Close;
	public Renderer buySpecial_Yes;
	public TextMesh buySpecial_DescBlue;
	public TextMesh buySpecial_ButtonText;
	public Transform buySpecial_Icon;
	public Transform buySpecial_Icon2;
	public GameObject buySpecial_IAP_Spike;
	public GameObject buySpecial_IAP_Woodstock;
	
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
	public Transform buyLives2_Icon;
	public Transform buyLives2_Icon2;
	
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
	public GameObject preGame_BoosterStripesHighlight;
	public GameObject preGame_BoosterPoppingHighlight;
	public GameObject preGame_BoosterSwirlHighlight;
	public TextMesh preGame_Description;
	public TextMesh preGame_SelectBoosters;
	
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
	public Transform buyLives_Icon;
	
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
	
	public Transform preGamePopup;
	public Renderer preGamePlayButton;
	public GUIText preGameBoosterSelect;
	public GUIText preGamePlayText;
	
	public Transform pauseMenu;
	public GameObject pauseBanner;
	public Renderer pauseButton;
	public Renderer pause_soundButton;
	public Renderer pause_musicButton;
	public Renderer pause_exitButton;
	public Renderer pause_backButton;
	public VertexColorFade pause_darkenBackground;
	public VertexColorFade powerup_darkenBackground;
	public VertexColorFade overlay_darkenBackground;
	
	public Transform popupMenu;
	public Renderer popup_yesButton;
	public Renderer popup_noButton;
	public Renderer popup_backButton;
	public BitmapText popup_title;
	public BitmapText popup_title2;
	public BitmapText popup_cost;
	public TextMesh popup_description;
	public Renderer popup_snoopyDollars;
	public Renderer popup_currentSnoopyDollarsIcon;
	public Renderer popup_premiumCurrencyButton;
	public TextMesh popup_currentSnoopyDollarsText;
	public TextMesh popup_buyText;
	public GameObject popup_FreeMove;
	public GameObject popup_CBFastball;
	public GameObject popup_LucyPounder;
	public GameObject popup_LinusBlanket;
	public GameObject popup_BoosterStripes;
	public GameObject popup_BoosterPopping;
	public GameObject popup_BoosterRainbowSwirl;
	public GameObject popup_MoreMoves;
	public GameObject popup_MoreTime;
	
	public Transform VpopupMenu;
	public Renderer Vpopup_yesButton;
	public Renderer Vpopup_noButton;
	public Renderer Vpopup_backButton;
	public BitmapText Vpopup_title;
	public BitmapText Vpopup_cost;
	public TextMesh Vpopup_description;
	public Renderer Vpopup_snoopyDollars;
	public Renderer Vpopup_currentSnoopyDollarsIcon;
	public Renderer Vpopup_premiumCurrencyButton;
	public TextMesh Vpopup_currentSnoopyDollarsText;
	public TextMesh Vpopup_buyText;
	
	public Transform exitGame;
	public Renderer exitGame_yesButton;
	public Renderer exitGame_noButton;
	public BitmapText exitGame_title;
	
	public Renderer booster1;
	public Renderer boosterHighlight1;
	public TextMesh booster1Text;
	public Renderer booster2;
	public Renderer boosterHighlight2;
	public TextMesh booster2Text;
	public Renderer booster3;
	public Renderer boosterHighlight3;
	public TextMesh booster3Text;
	
	public Renderer[] costumesPieces;
	public Renderer costumePowerUpButton;
	
	public Transform fortuneCookiePopup;
	public WarpText fortuneCookieText;
	public Renderer[] fortuneCookieCharacters;
	public BouncePopAnimationLossy fortuneCookiePopup2;
	
	public Transform preGameText;
	public BitmapText pauseMenuText;

	public int item = 0;
	bool isHidingFortuneCookie = false;
	float hideFortuneCookieAt = 0;

	Transform bounceBack = null;
	float startBounceBack;
	bool dontFade = false;

	public bool returnToPreGame = false;
	bool isExiting = false;

	float lastClickedOnTargetBar = 0;
	private int livesCost = 15;

	public float nextPowerUp = 0;

	void Awake(){
		startTime = Time.time;
		
		if(!PlayerProfile.hasBeenLoaded) {
			PlayerProfile.Load();
		}
	}

	public void SetupPowerups(bool booster1, bool booster2, bool booster3) {
		if(!powerupsDisabled) {
			if(booster3) {
				buttonPowerup3.gameObject.SetActive(true);
				buttonHighlight3.gameObject.SetActive(true);
				buttonFrame3.gameObject.SetActive(true);
				button3Text.gameObject.SetActive(true);
				
				buttonPowerup4.gameObject.SetActive(false);
				buttonHighlight4.gameObject.SetActive(false);
				buttonFrame4.gameObject.SetActive(false);
				button4Text.gameObject.SetActive(false);
			} else {
				buttonPowerup3.gameObject.SetActive(false);
				buttonHighlight3.gameObject.SetActive(false);
				buttonFrame3.gameObject.SetActive(false);
				button3Text.gameObject.SetActive(false);
				
				buttonPowerup4.gameObject.SetActive(true);
				buttonHighlight4.gameObject.SetActive(true);
				buttonFrame4.gameObject.SetActive(true);
				button4Text.gameObject.SetActive(true);
			}
		}
	}
	
	// Use this for initialization
	void Start () {
		margin = Mathf.RoundToInt(margin * UI.GetUIScale());

		if(PlayerProfile.musicVolume > 0) {
			pause_musicButton.enabled = false;
			pause_musicButton.transform.GetChild(0).gameObject.renderer.enabled = true;
		} else {
			pause_musicButton.enabled = true;
			pause_musicButton.transform.GetChild(0).gameObject.renderer.enabled = false;
		}
		
		if(PlayerProfile.soundVolume  > 0) {
			pause_soundButton.enabled = false;
			pause_soundButton.transform.GetChild(0).gameObject.renderer.enabled = true;
		} else {
			pause_soundButton.enabled = true;
			pause_soundButton.transform.GetChild(0).gameObject.renderer.enabled = false;
		}
		
		popup_snoopyDollars.enabled = false;
		popup_currentSnoopyDollarsIcon.enabled = false;
		popup_currentSnoopyDollarsText.text = string.Empty + PlayerProfile.premiumCurrency;

		UpdateSignpost();
		
		powerupsDisabled = false;
		switch(LevelStateMachine.levelIndex) {
		case 1:
			powerupsDisabled = true;
			break;
		case 2:
			powerupsDisabled = true;
			break;
		case 3:
			powerupsDisabled = true;
			break;
		case 4:
			powerupsDisabled = true;
			break;
		case 5:
			powerupsDisabled = true;
			break;
		case 6:
			powerupsDisabled = true;
			break;
		case 9:
			powerupsDisabled = true;
			break;
		}
		
		if(powerupsDisabled) {
			buttonPowerup1.gameObject.SetActive(false);
			buttonPowerup2.gameObject.SetActive(false);
			buttonPowerup3.gameObject.SetActive(false);
			buttonPowerup4.gameObject.SetActive(false);
			buttonFrame1.gameObject.SetActive(false);
			buttonFrame2.gameObject.SetActive(false);
			buttonFrame3.gameObject.SetActive(false);
			buttonFrame4.gameObject.SetActive(false);
			button1Text.gameObject.SetActive(false);
			button2Text.gameObject.SetActive(false);
			button3Text.gameObject.SetActive(false);
			button4Text.gameObject.SetActive(false);
		}
	}
	
	void HighlightCurrency(bool result) {
		popup_premiumCurrencyButton.transform.parent.gameObject.SetActive(result);
		popup_currentSnoopyDollarsText.text = string.Empty + PlayerProfile.premiumCurrency;
		
		topHUD.SetActive(!result);
		if(!result) {
			UIElement[] uiElements = topHUD.GetComponentsInChildren<UIElement>();
			foreach(UIElement uiElement in uiElements) {
				uiElement.UpdateUI();
			}
		}
	}
	
	public void PromotePowerUps() {
		float delayBase = 0.9f;
		
		snoopySOS.Play();
		snoopySOS_1.Invoke("Play", 1.4f);
		snoopySOS_2.Invoke("Play", 1.57f);
		snoopySOS_3.Invoke("Play", 1.75f);
		
		snoopySOS_1.Invoke("Play", 1.4f+delayBase);
		snoopySOS_2.Invoke("Play", 1.57f+delayBase);
		snoopySOS_3.Invoke("Play", 1.75f+delayBase);
	}
	
	public void PromotePowerUpsBasic() {
		float delayBase = 0.9f;
		
		snoopySOS_1.Invoke("Play", 0.4f);
		snoopySOS_2.Invoke("Play", 0.57f);
		snoopySOS_3.Invoke("Play", 0.75f);
		
		snoopySOS_1.Invoke("Play", 0.4f+delayBase);
		snoopySOS_2.Invoke("Play", 0.57f+delayBase);
		snoopySOS_3.Invoke("Play", 0.75f+delayBase);
	}
	
	void Update () {
		UpdateBounceBack();
		
		if(Time.time > nextClick) {
			switch(gameState) {
			case GamePhase.InGame:
				Update_InGame();
				break;
			case GamePhase.PauseMenu:
				Update_PauseMenu();
				break;
			case GamePhase.Popup:
				Update_Popup();
				break;
			case GamePhase.VPopup:
				Update_VPopup();
				break;
			case GamePhase.ExitGame:
				Update_ExitGame();
				break;
			case GamePhase.FortuneCookie:
				Update_FortuneCookie();
				break;
			case GamePhase.Currency:
				UpdateCurrency();
				break;
			case GamePhase.BuyLives:
				UpdateBuyLives();
				break;
			case GamePhase.PreGame:
				UpdatePreGame();
				break;
			case GamePhase.BuyLives2:
				UpdateBuyLives2();
				break;
			case GamePhase.BuySpecial:
				UpdateBuySpecial();
				break;
			case GamePhase.BuySpecial2:
				UpdateBuySpecial2();
				break;
			}
		}
	}
	
	public void ExtraMovesButtonPressed(bool isMoves) {
		if(isMoves) {
			selectedItem = StoreItem.ExtraTurns;
			item = 2;
		} else {
			selectedItem = StoreItem.ExtraTime;
			item = 1;
		}
		
		if(PlayerProfile.itemWoodstock < 1) {
			gameState = GamePhase.BuyLives2;
			EnableBuyLives2(true);
		} else {
			gameState = GamePhase.BuyLives;
			EnableBuyLives(true);
		}
	}
	
	public void EnablePauseMenu(bool result, bool changeState = true) {
		levelState.levelInstructions.transform.parent.gameObject.SetActive(result);
		
		if(result) {
			prevState = gameState;
			gameState = GamePhase.PauseMenu;
			
			if(prevState != GamePhase.InGame) {
				pauseBanner.SetActive(false);
			} else {
				pauseBanner.SetActive(true);
			}
			
			pauseMenu.gameObject.SetActive(true);

			mainState.SetInputMode(Match3.InputMode.PreGame);
			
			pauseButton.gameObject.SetActive(false);

			if(PlayerProfile.showLevelFilename) {
				if(LevelStateMachine.levelFileName == string.Empty) {
					pauseMenuText.text = string.Empty + mainState.levelEditor.GetComponent<LevelEditor>().lastLoadedLevel;
					pauseMenuText.lineSpacing = 0.4f;
					pauseMenuText.characterSize = 0.5f;
				} else {
					pauseMenuText.text = string.Empty + LevelStateMachine.levelFileName;
					pauseMenuText.lineSpacing = 0.4f;
					pauseMenuText.characterSize = 0.5f;
				}
			} else {
				pauseMenuText.text = Localization.Get("level").ToUpper() + " " + LevelStateMachine.levelID;
				pauseMenuText.characterSize = 1f;
			}
			pauseMenuText.RebuildText(false);
			
			pause_exitButton.GetComponent<BouncePopAnimation>().StartAnimation();
			
			if(PlayerProfile.musicVolume <= 0) {
				pause_musicButton.GetComponent<BouncePopAnimation>().StartAnimation();
			} else {
				pause_musicButton.transform.GetChild(0).gameObject.GetComponent<BouncePopAnimation>().StartAnimation();
			}
			
			if(PlayerProfile.soundVolume <= 0) {
				pause_soundButton.GetComponent<BouncePopAnimation>().StartAnimation();
			} else {
				pause_soundButton.transform.GetChild(0).gameObject.GetComponent<BouncePopAnimation>().StartAnimation();
			}
			
			pause_exitButton.gameObject.SetActive(true);
			pause_musicButton.gameObject.SetActive(true);
			pause_soundButton.gameObject.SetActive(true);
			
			pause_darkenBackground.FadeIn(true);
			
			if(levelState.music != null) {
				levelState.music.volume = 0;
			}

			Resources.UnloadUnusedAssets();
		} else {
			if(gameState != GamePhase.ExitGame) {
				if(changeState) {
					gameState = prevState;
					if(gameState == GamePhase.InGame) {
						mainState.SetInputMode(Match3.InputMode.Default);
					}
				}
				
				pauseMenu.gameObject.SetActive(false);
				
				pauseButton.gameObject.SetActive(true);
				
				pause_exitButton.GetComponent<BouncePopAnimation>().AnimateHide();
				
				if(PlayerProfile.musicVolume <= 0) {
					pause_musicButton.GetComponent<BouncePopAnimation>().AnimateHide();
				} else {
					pause_musicButton.transform.GetChild(0).gameObject.GetComponent<BouncePopAnimation>().AnimateHide();
				}
				
				if(PlayerProfile.soundVolume <= 0) {
					pause_soundButton.GetComponent<BouncePopAnimation>().AnimateHide();
				} else {
					pause_soundButton.transform.GetChild(0).gameObject.GetComponent<BouncePopAnimation>().AnimateHide();
				}
			} else {
				pauseMenu.gameObject.SetActive(false);
				gameState = GamePhase.InGame;
				if(gameState == GamePhase.InGame) {
					mainState.SetInputMode(Match3.InputMode.Default);
				}
				pauseButton.gameObject.SetActive(true);
			}
			
			if(changeState) {
				if((prevState == GamePhase.InGame && levelState.CanUsePowerups()) || mainState.isLevelWonAnimation) {
					pause_darkenBackground.FadeIn(false);
				}
			}
			
			if(levelState.music != null && !isExiting) {
				levelState.music.volume = 1;
			}
		}
		
		nextClick = Time.time + 0.25f;
	}

	public void EnablePreGame(bool result) {
		HighlightPause(false);
		
		nextClick = Time.time + 0.25f;

		if(result) {
			returnToPreGame = false;

			preGame_SelectBoosters.text = Localization.Get("select_boosters") + ":";
			
			preGame_PlayText.text = Localization.Get("play");
			preGame_PlayText.RebuildText(false);
			
			HideEverything();
			
			gameState = GamePhase.PreGame;
			
			int stars = PlayerProfile.GetStars(LevelStateMachine.levelIndex - 1);
			preGame_star1.enabled = (stars > 0);
			preGame_star2.enabled = (stars > 1);
			preGame_star3.enabled = (stars > 2);
			
			preGame_ScoreTarget.text = string.Empty + levelState.data.nScore3;
			preGame_ScoreTarget.RebuildText(false);
			
			preGame_Description.text = LevelStateMachine.GetLevelDescription(ref levelState.data);

			preGame_SelectBoosters.gameObject.SetActive(true);
			preGame_BoosterPopping.gameObject.SetActive(true);
			preGame_BoosterSwirl.gameObject.SetActive(true);
			preGame_BoosterStripes.gameObject.SetActive(true);
			
			pause_darkenBackground.FadeIn(true);

			if(LevelStateMachine.levelIndex > 6) {
				preGame_Title.text = Localization.Get("level").ToUpper() + " " + LevelStateMachine.levelIndex;
			} else {
				preGame_Title.text = Localization.Get("level").ToUpper() + " " + LevelStateMachine.levelIndex;
			}
			preGame_Title.RebuildText(true);
			
			SetupBoosters(0);
			
			preGame_nBooster1.text = string.Empty + PlayerProfile.nBooster2;
			preGame_nBooster2.text = string.Empty + PlayerProfile.nBooster3;
			preGame_nBooster3.text = string.Empty + PlayerProfile.nBooster1;
			preGame_nBooster1.RebuildText(false);
			preGame_nBooster2.RebuildText(false);
			preGame_nBooster3.RebuildText(false);
		}
		
		if(result) {
			preGame.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.25f);
		} else if(preGame.activeInHierarchy) {
			preGame.GetComponent<BouncePopAnimationLossy>().AnimateHide();
		}
	}
	
	void UpdatePreGame() {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			PlayerProfile.booster1 = false;
			PlayerProfile.booster2 = false;
			PlayerProfile.booster3 = false;
			EnablePreGame(false);
			Invoke("DelayedExitLevel", 0.35f);
		}
		
		if(Input.GetMouseButtonDown(0)) {
			CheckMouseDown(preGame_Play);
			CheckMouseDown(preGame_Close, 25);
			CheckMouseDown(preGame_BoosterPopping);
			CheckMouseDown(preGame_BoosterStripes);
			CheckMouseDown(preGame_BoosterSwirl);
		}
		
		if(Input.GetMouseButtonUp(0)) {
			bool playActionSound = false;
			
			if(CheckMouseUp(preGame_Play)) {
				EnablePreGame(false);
				pause_darkenBackground.FadeIn(false);
				CancelInvoke();
				
				prevState = GamePhase.InGame;
				gameState = GamePhase.InGame;
				mainState.SetInputMode(Match3.InputMode.Default);
				levelState.Invoke("RetryLevel", 0.25f);	
			} else if(CheckMouseUp(preGame_Close, 25)) {
				playActionSound = true;
				
				PlayerProfile.booster1 = false;
				PlayerProfile.booster2 = false;
				PlayerProfile.booster3 = false;
				pause_darkenBackground.FadeIn(false);
				EnablePreGame(false);
				Invoke("DelayedExitLevel", 0.35f);
			} else if(CheckMouseUp(preGame_BoosterStripes)) {
				playActionSound = true;
				
				if(PlayerProfile.nBooster2 > 0) {
					PlayerProfile.booster1 = !PlayerProfile.booster1;
					
					preGame_BoosterStripesHighlight.SetActive(PlayerProfile.booster1);
					
					SetupBoosters(0.25f);
				} else {
					switch(Localization.prefix) {
					case "de":
						popup_title.characterSize = 0.8f;
						popup_title.lineSpacing = 1.2f;
						break;
					case "es":
						popup_title.characterSize = 0.8f;
						popup_title.lineSpacing = 1.2f;
						break;
					default :
						popup_title.characterSize = 1f;
						popup_title.lineSpacing = 1f;
						break;
					}
					
					selectedItem = StoreItem.BoosterStripes;
					UI.SetText(popup_title, Localization.Get("striped"));
					UI.SetText(popup_title2, " ");
					popup_description.text = Localization.Get("striped_desc");
					UI.SetText(popup_cost, string.Empty + GetItemPrice(selectedItem));
					popup_buyText.text = Localization.Get("buy_pack_of_3_for");
					
					popup_CBFastball.SetActive(false);
					popup_LucyPounder.SetActive(true);
					popup_LinusBlanket.SetActive(false);
					popup_MoreTime.SetActive(false);
					popup_MoreMoves.SetActive(false);
					popupExitGame = false;
					EnablePreGame(false);
					EnablePopup(true);
					popup_snoopyDollars.enabled = true;
					popup_currentSnoopyDollarsIcon.enabled = true;
					popup_currentSnoopyDollarsText.renderer.enabled = true;
				}
			} else if(CheckMouseUp(preGame_BoosterPopping)) {
				playActionSound = true;
				
				if(PlayerProfile.nBooster3 > 0) {
					PlayerProfile.booster2 = !PlayerProfile.booster2;
					
					preGame_BoosterPoppingHighlight.SetActive(PlayerProfile.booster2);
					
					SetupBoosters(0.25f);
				} else {
					switch(Localization.prefix) {
					case "fr":
						popup_title.characterSize = 0.8f;
						popup_title.lineSpacing = 1.1f;
						break;
					case "it":
						popup_title.characterSize = 0.8f;
						popup_title.lineSpacing = 1.1f;
						break;
					case "es":
						popup_title.characterSize = 0.75f;
						popup_title.lineSpacing = 1.2f;
						break;
					default :
						popup_title.characterSize = 1f;
						popup_title.lineSpacing = 1f;
						break;
					}
					
					selectedItem = StoreItem.BoosterWrapped;
					UI.SetText(popup_title, Localization.Get("popping"));
					UI.SetText(popup_title2, " ");
					popup_description.text = Localization.Get("popping_desc");
					UI.SetText(popup_cost, string.Empty + GetItemPrice(selectedItem));
					popup_buyText.text = Localization.Get("buy_pack_of_3_for");
					popup_CBFastball.SetActive(false);
					popup_LucyPounder.SetActive(true);
					popup_LinusBlanket.SetActive(false);
					popup_MoreTime.SetActive(false);
					popup_MoreMoves.SetActive(false);
					popupExitGame = false;
					EnablePreGame(false);
					EnablePopup(true);
					popup_snoopyDollars.enabled = true;
					popup_currentSnoopyDollarsIcon.enabled = true;
					popup_currentSnoopyDollarsText.renderer.enabled = true;
				}
			} else if(CheckMouseUp(preGame_BoosterSwirl)) {
				playActionSound = true;
				
				if(PlayerProfile.nBooster1 > 0) {
					PlayerProfile.booster3 = !PlayerProfile.booster3;
					
					preGame_BoosterSwirlHighlight.SetActive(PlayerProfile.booster3);
					
					SetupBoosters(0.25f);
				} else {
					switch(Localization.prefix) {
					case "fr":
						popup_title.characterSize = 0.7f;
						popup_title.lineSpacing = 1.4f;
						break;
					case "de":
						popup_title.characterSize = 0.8f;
						popup_title.lineSpacing = 1.1f;
						break;
					default :
						popup_title.characterSize = 1f;
						popup_title.lineSpacing = 1f;
						break;
					}
					
					selectedItem = StoreItem.BoosterCBomb;
					UI.SetText(popup_title, Localization.Get("rainbow_swirl"));
					UI.SetText(popup_title2, " ");
					popup_description.text = Localization.Get("rainbow_swirl_desc");
					UI.SetText(popup_cost, string.Empty + GetItemPrice(selectedItem));
					popup_buyText.text = Localization.Get("buy_pack_of_3_for");
					popup_CBFastball.SetActive(false);
					popup_LucyPounder.SetActive(true);
					popup_LinusBlanket.SetActive(false);
					popup_MoreTime.SetActive(false);
					popup_MoreMoves.SetActive(false);
					popupExitGame = false;
					EnablePreGame(false);
					EnablePopup(true);
					popup_snoopyDollars.enabled = true;
					popup_currentSnoopyDollarsIcon.enabled = true;
					popup_currentSnoopyDollarsText.renderer.enabled = true;
				}
			}
			
			ReleaseButton(playActionSound);
		}
	}
	
	void SetupBoosters(float delay) {
		preGame_BoosterStripesHighlight.SetActive(PlayerProfile.booster1);
		preGame_BoosterPoppingHighlight.SetActive(PlayerProfile.booster2);
		preGame_BoosterSwirlHighlight.SetActive(PlayerProfile.booster3);

		if(delay <= 0) {
			preGame_BoosterStripes.transform.parent.gameObject.GetComponent<SineScaleCandyLossy>().enabled = PlayerProfile.booster1;
			preGame_BoosterPopping.transform.parent.gameObject.GetComponent<SineScaleCandyLossy>().enabled = PlayerProfile.booster2;
			preGame_BoosterSwirl.transform.parent.gameObject.GetComponent<SineScaleCandyLossy>().enabled = PlayerProfile.booster3;
		} else {
			if(PlayerProfile.booster1) {
				preGame_BoosterStripes.transform.parent.gameObject.GetComponent<SineScaleCandyLossy>().enabled = true;
			}
			
			if(PlayerProfile.booster2) {
				preGame_BoosterPopping.transform.parent.gameObject.GetComponent<SineScaleCandyLossy>().enabled = true;
			}
			
			if(PlayerProfile.booster3) {
				preGame_BoosterSwirl.transform.parent.gameObject.GetComponent<SineScaleCandyLossy>().enabled = true;
			}
		}
		
		if(!PlayerProfile.booster1) {
			preGame_BoosterStripes.transform.parent.gameObject.GetComponent<SineScaleCandyLossy>().enabled = false;
			preGame_BoosterStripes.transform.localScale = Vector3.one;
		}
		
		if(!PlayerProfile.booster2) {
			preGame_BoosterPopping.transform.parent.gameObject.GetComponent<SineScaleCandyLossy>().enabled = false;
			preGame_BoosterPopping.transform.localScale = Vector3.one;
		}
		
		if(!PlayerProfile.booster3) {
			preGame_BoosterSwirl.transform.parent.gameObject.GetComponent<SineScaleCandyLossy>().enabled = false;
			preGame_BoosterSwirl.transform.localScale = Vector3.one;
		}
	}
	
	public void EnablePopup(bool result) {
		HighlightCurrency(result);
		
		if(result) {
			HideEverything();
			
			if(gameState != GamePhase.Popup) {
				prevState = gameState;
			}
			
			gameState = GamePhase.Popup;
			mainState.SetInputMode(Match3.InputMode.PreGame);
			
			if(prevState == GamePhase.PreGame) {
				preGameText.gameObject.SetActive(false);
			}

			pause_darkenBackground.FadeIn(true);
			
			popup_CBFastball.SetActive(false);
			popup_LucyPounder.SetActive(false);
			popup_LinusBlanket.SetActive(false);
			popup_BoosterPopping.SetActive(false);
			popup_BoosterStripes.SetActive(false);
			popup_BoosterRainbowSwirl.SetActive(false);
			
			x3.SetActive(true);
			
			switch(selectedItem) {
			case StoreItem.BoosterStripes:
				popup_BoosterStripes.SetActive(true);
				break;
			case StoreItem.BoosterWrapped:
				popup_BoosterPopping.SetActive(true);
				break;
			case StoreItem.BoosterCBomb:
				popup_BoosterRainbowSwirl.SetActive(true);
				break;
			case StoreItem.FreeSwap:
				popup_FreeMove.SetActive(true);
				break;
			case StoreItem.CBFastBall:
				popup_CBFastball.SetActive(true);
				break;
			case StoreItem.LucyPounder:
				popup_LucyPounder.SetActive(true);
				break;
			case StoreItem.LinusBlanket:
				popup_LinusBlanket.SetActive(true);
				break;
			default:
				x3.SetActive(false);
				break;
			}

			popup_currentSnoopyDollarsText.text = string.Empty + Localization.Get(PlayerProfile.premiumCurrency);
		} else {
			gameState = prevState;
			if(gameState == GamePhase.InGame) {
				mainState.SetInputMode(Match3.InputMode.Default);
			}
			
			if(prevState == GamePhase.PreGame) {
				preGameText.gameObject.SetActive(true);
			}
			
			switch(selectedItem) {
			case StoreItem.ExtraTime:
				break;
			case StoreItem.ExtraTurns:
				break;
			default:
				pause_darkenBackground.FadeIn(false);
				break;
			}
		}
		
		if(result) {
			popupMenu.GetComponent<BouncePopAnimationLossy>().StartAnimation();
		} else if(popupMenu.gameObject.activeInHierarchy) {
			popupMenu.GetComponent<BouncePopAnimationLossy>().AnimateHide();
		}
		
		nextClick = Time.time + 0.25f;
	}
	
	public void EnableVPopup(bool result) {
		if(result) {
			HideEverything();
			
			if(gameState != GamePhase.VPopup) {
				prevState = gameState;
			}
			
			gameState = GamePhase.VPopup;
			mainState.SetInputMode(Match3.InputMode.PreGame);
			
			if(prevState == GamePhase.PreGame) {
				preGameText.gameObject.SetActive(false);
			}

			pause_darkenBackground.FadeIn(true);
			
			Vpopup_currentSnoopyDollarsText.text = string.Empty + Localization.Get(PlayerProfile.premiumCurrency);
			Vpopup_cost.text = string.Empty + GetItemPrice(StoreItem.LinusBlanket);
			Vpopup_cost.RebuildText(false);
			
			Vpopup_title.gameObject.SetActive(true);
			Vpopup_description.gameObject.SetActive(true);
		} else {
			gameState = prevState;
			if(gameState == GamePhase.InGame) {
				mainState.SetInputMode(Match3.InputMode.Default);
			}
			
			if(prevState == GamePhase.PreGame) {
				preGameText.gameObject.SetActive(true);
			}
			
			pause_darkenBackground.FadeIn(false);
		}
		
		if(result) {
			VpopupMenu.GetComponent<BouncePopAnimationLossy>().StartAnimation();
		} else if(VpopupMenu.gameObject.activeInHierarchy) {
			VpopupMenu.GetComponent<BouncePopAnimationLossy>().AnimateHide();
		}
		
		nextClick = Time.time + 0.25f;
	}
	
	public void EnableBuyLives(bool result) {
		if(pauseMenu.gameObject.activeInHierarchy) {
			EnablePauseMenu(false, false);
		}
		
		HighlightPause(false);
		
		nextClick = Time.time + 0.25f;
		
		if(result) {
			switch(item) {
				case 0:
					if(PlayerProfile.itemSpike < 1) {
						gameState = GamePhase.BuyLives2;
						EnableBuyLives2(true);
						return;
					}
					break;
				default:
					if(PlayerProfile.itemWoodstock < 1) {
						gameState = GamePhase.BuyLives2;
						EnableBuyLives2(true);
						return;
					}
					break;
			}
		}
		
		gameState = GamePhase.BuyLives;
		
		HighlightCurrency(result);
		
		if(result) {
			for(int i=0; i<buyLives_Icon.childCount; i++) {
				buyLives_Icon.GetChild(i).gameObject.SetActive(i==item);
			}
			
			switch(item) {
			case 0:
				buyLives_Title.text = Localization.Get("buy_more_lives");
				buyLives_RefillLifeBar.text = Localization.Get("refill_lives_for");
				
				livesCost = PlayerProfile.GetLivesCost();
				
				buyLives_Cost.text = string.Empty + livesCost;
				break;
			case 1:
				buyLives_Title.text = Localization.Get("extra_time");
				buyLives_RefillLifeBar.text = Localization.Get("buy_15_seconds");
				
				buyLives_Cost.text = string.Empty + 5;
				break;
			case 2:
				buyLives_Title.text = Localization.Get("extra_moves");
				buyLives_RefillLifeBar.text = Localization.Get("buy_5_moves");
				
				buyLives_Cost.text = string.Empty + 5;
				break;
			}

			buyLives_Cost.RebuildText(true);
			buyLives_Title.RebuildText(true);
			
			buyLives.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.25f);
			buyLives_Title.gameObject.GetComponent<AutoWrap>().Apply(false);
		} else if(buyLives.activeInHierarchy) {
			buyLives.GetComponent<BouncePopAnimationLossy>().AnimateHide();
		}
	}
	
	private void EnableBuyLives2(bool result) {
		if(pauseMenu.gameObject.activeInHierarchy) {
			EnablePauseMenu(false, false);
		}
		
		HighlightPause(false);
		
		nextClick = Time.time + 0.25f;
		
		HighlightCurrency(result);
		
		if(result) {
			for(int i=0; i<buyLives2_Icon.childCount; i++) {
				buyLives2_Icon.GetChild(i).gameObject.SetActive(i==item);
			}
			
			for(int i=0; i<buyLives2_Icon2.childCount; i++) {
				buyLives2_Icon2.GetChild(i).gameObject.SetActive(i==item);
			}
			
			switch(item) {
			case 0:
				buyLives2_Title.text = Localization.Get("buy_more_lives");
				buyLives2_RefillLifeBar.text = Localization.Get("refill_lives_for");
				
				buyLives2_DescBlue.text = Localization.Get("spike_desc3");
				
				livesCost = PlayerProfile.GetLivesCost();
				
				buyLives2_Cost.text = string.Empty + livesCost;
				break;
			case 1:
				buyLives2_Title.text = Localization.Get("extra_time");
				buyLives2_RefillLifeBar.text = Localization.Get("buy_15_seconds");
				
				buyLives2_Cost.text = string.Empty + 5;
				
				buyLives2_DescBlue.text = Localization.Get("woodstock_desc4");
				break;
			case 2:
				buyLives2_Title.text = Localization.Get("extra_moves");
				buyLives2_RefillLifeBar.text = Localization.Get("buy_5_moves");
				
				buyLives2_Cost.text = string.Empty + 5;
				
				buyLives2_DescBlue.text = Localization.Get("woodstock_desc3");
				break;
			}
			
			buyLives2_ButtonText.text = Localization.Get("info");
			
			buyLives2_Cost.RebuildText(true);
			buyLives2_Title.RebuildText(true);
			buyLives2_Title.transform.GetComponent<AutoWrap>().Apply(false);
			
			buyLives2.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.25f);
		} else if(buyLives2.activeInHierarchy) {
			buyLives2.GetComponent<BouncePopAnimationLossy>().AnimateHide();
		}
	}
	
	public void EnableBuySpecial(bool result) {
		if(result) {
			if(buySpecial_Icon != null) {
				for(int i=0; i<buySpecial_Icon.childCount; i++) {
					buySpecial_Icon.GetChild(i).gameObject.SetActive(i==item);
				}
			}
			
			for(int i=0; i<buySpecial_Icon2.childCount; i++) {
				buySpecial_Icon2.GetChild(i).gameObject.SetActive(i==item);
			}
			
			switch(item) {
			case 0:
				buySpecial_Title.text = Localization.Get("buy_spike");
				buySpecial_DescBlue.text = Localization.Get("spike_desc");
				buySpecial_DescRed.text = Localization.Get("spike_desc2");
				
				buySpecial_ButtonText.text = GameManager.Instance.GetBundlePrice("Sidekick Spike");
				
				buySpecial_IAP_Spike.SetActive(true);
				buySpecial_IAP_Woodstock.SetActive(false);
				break;
			case 1:
				buySpecial_Title.text = Localization.Get("buy_woodstock");
				buySpecial_DescBlue.text = Localization.Get("woodstock_desc");
				buySpecial_DescRed.text = Localization.Get("woodstock_desc2");
				
				buySpecial_ButtonText.text = GameManager.Instance.GetBundlePrice("Dr. Woodstock");
				
				buySpecial_IAP_Spike.SetActive(false);
				buySpecial_IAP_Woodstock.SetActive(true);
				break;
			case 2:
				buySpecial_Title.text = Localization.Get("buy_woodstock");
				buySpecial_DescBlue.text = Localization.Get("woodstock_desc");
				buySpecial_DescRed.text = Localization.Get("woodstock_desc2");
				
				buySpecial_ButtonText.text = GameManager.Instance.GetBundlePrice("Dr. Woodstock");
				
				buySpecial_IAP_Spike.SetActive(false);
				buySpecial_IAP_Woodstock.SetActive(true);
				break;
			}

			buySpecial_DescRed.RebuildText(true);
			buySpecial_DescRed.GetComponent<AutoWrap>().Apply(false);

			buySpecial.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.25f);
		} else if(buySpecial.activeInHierarchy) {
			buySpecial.GetComponent<BouncePopAnimationLossy>().AnimateHide();
		}
	}
	
	public void EnableBuySpecial2(bool result) {
		if(result) {
			if(buySpecial2_Icon != null) {
				for(int i=0; i<buySpecial2_Icon.childCount; i++) {
					buySpecial2_Icon.GetChild(i).gameObject.SetActive(i==item);
				}
			}
			
			for(int i=0; i<buySpecial2_Icon2.childCount; i++) {
				buySpecial2_Icon2.GetChild(i).gameObject.SetActive(i==item);
			}
			
			switch(item) {
			case 0:
				buySpecial2_Title.text = Localization.Get("buy_spike");
				buySpecial2_DescBlue.text = Localization.Get("spike_desc");
				buySpecial2_DescRed.text = Localization.Get("spike_desc2");
				
				buySpecial2_ButtonText.text = Localization.Get("info");
				
				buySpecial2_IAP_Spike.SetActive(true);
				buySpecial2_IAP_Woodstock.SetActive(false);
				break;
			case 1:
				buySpecial2_Title.text = Localization.Get("need_more_moves");
				buySpecial2_DescBlue.text = Localization.Get("woodstock_desc3");
				
				buySpecial2_ButtonText.text = Localization.Get("info");
				buySpecial2_Icon2.GetChild(0).gameObject.SetActive(false);
				buySpecial2_Icon2.GetChild(1).gameObject.SetActive(true);
				break;
			case 2:
				buySpecial2_Title.text = Localization.Get("need_more_time");
				buySpecial2_DescBlue.text = Localization.Get("woodstock_desc4");
				
				buySpecial2_ButtonText.text = Localization.Get("info");
				buySpecial2_Icon2.GetChild(0).gameObject.SetActive(true);
				buySpecial2_Icon2.GetChild(1).gameObject.SetActive(false);
				break;
			}

			buySpecial2.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.25f);
			
			gameState = GamePhase.BuySpecial2;
		} else if(buySpecial2.activeInHierarchy) {
			buySpecial2.GetComponent<BouncePopAnimationLossy>().AnimateHide();
		}
	}
	
	public void InvokeFortuneCookie(float delta) {
		Invoke("EnableFortuneCookie", delta);
	}
	
	public void EnableFortuneCookie() {
		EnableFortuneCookie(true);
	}
	
	public void EnableFortuneCookie(bool result) {
		HideEverything();
		
		pauseButton.enabled = true;
		
		nextClick = Time.time + 0.25f;
		
		if(result) {
			isHidingFortuneCookie = false;
			hideFortuneCookieAt = 0;
			
			if(gameState != GamePhase.FortuneCookie) {
				prevState = gameState;
			}
			
			gameState = GamePhase.FortuneCookie;
			fortuneCookiePopup.gameObject.SetActive(true);
			mainState.SetInputMode(Match3.InputMode.PreGame);
			
			if(prevState == GamePhase.PreGame) {
				preGameText.gameObject.SetActive(false);
			}

			overlay_darkenBackground.FadeIn(true);
			
			fortuneCookiePopup.gameObject.GetComponent<BouncePopAnimationLossy>().StartAnimation();
			
			int index = Mathf.Clamp(PlayerProfile.proverbIndex, 1, 31);

			index = MapProverbIndex(index);
			
			fortuneCookieText.gameObject.GetComponent<TextMesh>().text = Localization.Get("proverb" + index);
			fortuneCookieText.RebuildText();
			
			int character = -1;
			if(index >= 1 && index <= 5) {
				character = 1;
			} else if(index >= 6 && index <= 10) {
				character = 0;
			} else if(index >= 11 && index <= 15) {
				character = 3;
			} else if(index >= 16 && index <= 19) {
				character = 4;
			} else if(index >= 20 && index <= 23) {
				character = 2;
			} else if(index >= 24 && index <= 27) {
				character = 5;
			} else if(index >= 28 && index <= 31) {
				character = 6;
			}
			
			for(int i=0; i<fortuneCookieCharacters.Length; i++) {
				fortuneCookieCharacters[i].enabled = i == character;
			}
		} else {
			if(!mainState.isTutorial) {
				EnablePauseButton(true);
			}

			isHidingFortuneCookie = true;
			hideFortuneCookieAt = Time.time + 2.25f;
			fortuneCookiePopup.gameObject.GetComponent<BouncePopAnimationLossy>().AnimateHide();
			int reward = PlayerProfile.GetCookieReward();
			PlayerProfile.AddReward(reward);
			fortuneCookiePopup2.InvokePlay(0.75f);
		}
		
		nextClick = Time.time + 0.25f;
	}

	int MapProverbIndex(int index) {
		int val = index;
		switch(index) {
		case 1:
			val = 10;
			break;
		case 2:
			val = 14;
			break;
		case 3:
			val = 16;
			break;
		case 4:
			val = 21;
			break;
		case 5:
			val = 5;
			break;
		case 6:
			val = 26;
			break;
		case 7:
			val = 30;
			break;
		case 8:
			val = 8;
			break;
		case 9:
			val = 17;
			break;
		case 10:
			val = 24;
			break;
		case 11:
			val = 11;
			break;
		case 12:
			val = 2;
			break;
		case 13:
			val = 23;
			break;
		case 14:
			val = 28;
			break;
		case 15:
			val = 19;
			break;
		case 16:
			val = 20;
			break;
		case 17:
			val = 25;
			break;
		case 18:
			val = 7;
			break;
		case 19:
			val = 4;
			break;
		case 20:
			val = 22;
			break;
		case 21:
			val = 9;
			break;
		case 22:
			val = 13;
			break;
		case 23:
			val = 27;
			break;
		case 24:
			val = 29;
			break;
		case 25:
			val = 15;
			break;
		case 26:
			val = 6;
			break;
		case 27:
			val = 1;
			break;
		case 28:
			val = 18;
			break;
		case 29:
			val = 31;
			break;
		case 30:
			val = 12;
			break;
		case 31:
			val = 3;
			break;
		}
		
		return val;
	}
	
	public void EnableExitGame(bool result) {
		if(result) {
			HideEverything();
			
			if(gameState != GamePhase.Popup) {
				prevState = gameState;
			}
			
			gameState = GamePhase.ExitGame;
			exitGame.gameObject.SetActive(true);
			mainState.SetInputMode(Match3.InputMode.PreGame);
			exitGame.gameObject.GetComponent<BouncePopAnimationLossy>().StartAnimation();
			
			exitGame_title.text = Localization.Get("exit_game");
			exitGame_title.RebuildText(false);
			
			pause_darkenBackground.FadeIn(true);
			
			if(levelState.music != null) {
				levelState.music.volume = 0;
			}
		} else {
			EnablePauseMenu(false);
			
			exitGame.gameObject.GetComponent<BouncePopAnimationLossy>().AnimateHide();
		}
		
		nextClick = Time.time + 0.25f;
	}
	
	void EnableCurrency(bool result) {
		nextClick = Time.time + 0.25f;

		if(result) {
			currency_Description.text = Localization.Get("buy_more_beagle_bucks");
			
			int[] amounts = {50, 125, 200, 350, 800, 2000};
			
			switch(PlayerProfile.abTestingGroup) {
			case 1:
				currency_ButtonText1a.text = Localization.Get("currency_small");
				currency_ButtonText2a.text = Localization.Get("currency_bundle");
				currency_ButtonText3a.text = Localization.Get("currency_bowl");
				currency_ButtonText4a.text = Localization.Get("currency_bag");
				currency_ButtonText5a.text = Localization.Get("currency_basket");
				currency_ButtonText6a.text = Localization.Get("currency_box");
				
				foreach(GameObject go in currency_abGroup0) {
					go.SetActive(false);
				}
				
				foreach(GameObject go in currency_abGroup1) {
					go.SetActive(true);
				}
				
				foreach(GameObject go in currency_abGroup2) {
					go.SetActive(false);
				}
				
				amounts = new int[] {15, 50, 125, 200, 350, 800};
				break;
			case 2:
				currency_ButtonText1a.text = Localization.Get("currency_medium");
				currency_ButtonText2a.text = Localization.Get("currency_bundle");
				currency_ButtonText3a.text = Localization.Get("currency_bowl");
				currency_ButtonText4a.text = Localization.Get("currency_bag");
				currency_ButtonText5a.text = Localization.Get("currency_basket");
				currency_ButtonText6a.text = Localization.Get("currency_box");
				
				foreach(GameObject go in currency_abGroup0) {
					go.SetActive(false);
				}
				
				foreach(GameObject go in currency_abGroup1) {
					go.SetActive(false);
				}
				
				foreach(GameObject go in currency_abGroup2) {
					go.SetActive(true);
				}
				
				amounts = new int[] {25, 50, 125, 200, 350, 800};
				break;
			default:
				currency_ButtonText1a.text = Localization.Get("currency_bundle");
				currency_ButtonText2a.text = Localization.Get("currency_bowl");
				currency_ButtonText3a.text = Localization.Get("currency_bag");
				currency_ButtonText4a.text = Localization.Get("currency_basket");
				currency_ButtonText5a.text = Localization.Get("currency_box");
				currency_ButtonText6a.text = Localization.Get("currency_barrel");
				
				foreach(GameObject go in currency_abGroup0) {
					go.SetActive(true);
				}
				
				foreach(GameObject go in currency_abGroup1) {
					go.SetActive(false);
				}
				
				foreach(GameObject go in currency_abGroup2) {
					go.SetActive(false);
				}
				break;
			}
			
			for(int i=0; i<6; i++) {
				currency_Bundles[i].text = string.Empty + amounts[i];
				currency_Bundles[i].RebuildText(true);
			}
			currency_Title.text = string.Empty + PlayerProfile.premiumCurrency;
			currency_Title.RebuildText(false);
			
			if(GameManager.Instance != null) {
				GameManager.Instance.CheckRegisteredItems(false);

				switch(PlayerProfile.abTestingGroup) {
				case 1:
					currency_ButtonText1.text = GameManager.Instance.GetBundlePrice("Bite");
					currency_ButtonText2.text = GameManager.Instance.GetBundlePrice("Bundle");
					currency_ButtonText3.text = GameManager.Instance.GetBundlePrice("Bowl");
					currency_ButtonText4.text = GameManager.Instance.GetBundlePrice("Bag");
					currency_ButtonText5.text = GameManager.Instance.GetBundlePrice("Basket");
					currency_ButtonText6.text = GameManager.Instance.GetBundlePrice("Box");
					break;
				case 2:
					currency_ButtonText1.text = GameManager.Instance.GetBundlePrice("Bunch");
					currency_ButtonText2.text = GameManager.Instance.GetBundlePrice("Bundle");
					currency_ButtonText3.text = GameManager.Instance.GetBundlePrice("Bowl");
					currency_ButtonText4.text = GameManager.Instance.GetBundlePrice("Bag");
					currency_ButtonText5.text = GameManager.Instance.GetBundlePrice("Basket");
					currency_ButtonText6.text = GameManager.Instance.GetBundlePrice("Box");
					break;
				default:
					currency_ButtonText1.text = GameManager.Instance.GetBundlePrice("Bundle");
					currency_ButtonText2.text = GameManager.Instance.GetBundlePrice("Bowl");
					currency_ButtonText3.text = GameManager.Instance.GetBundlePrice("Bag");
					currency_ButtonText4.text = GameManager.Instance.GetBundlePrice("Basket");
					currency_ButtonText5.text = GameManager.Instance.GetBundlePrice("Box");
					currency_ButtonText6.text = GameManager.Instance.GetBundlePrice("Barrel");
					break;
				}
			}

			pause_darkenBackground.FadeIn(true);
		}
		
		if(result) {
			prevState = gameState;
			gameState = GamePhase.Currency;
			
			currency_Title.text = string.Empty + PlayerProfile.premiumCurrency;
			currency_Title.RebuildText(false);
			
			currency.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.125f);
			
			mainState.SetInputMode(Match3.InputMode.PreGame);
		} else if(currency.activeInHierarchy) {
			currency.GetComponent<BouncePopAnimationLossy>().AnimateHide();
			
			gameState = GamePhase.InGame;
			
			switch(prevState) {
			case GamePhase.Popup:
				EnablePopup(true);
				break;
			case GamePhase.VPopup:
				EnableVPopup(true);
				break;
			case GamePhase.BuyLives:
				gameState = GamePhase.BuyLives;
				EnableBuyLives(true);
				break;
			case GamePhase.BuyLives2:
				gameState = GamePhase.BuyLives2;
				EnableBuyLives2(true);
				break;
			}
		}
	}
	
	private void SelectButton(Renderer button) {
		SelectButton(button, true);
	}
	private void SelectButton(Renderer button, bool shrink) {
		if(button.gameObject.activeInHierarchy) {
			buttonID = button.gameObject.GetInstanceID();
			
			if(shrink) {
				buttonDown = button.transform;
				if(buttonDown == bounceBack) {
					bounceBack = null;
				}
				
				buttonDown.localScale = new Vector3(0.8f, 1f, 0.8f);
			} else {
				buttonDown = null;
			}
			
			UIButtonSound uiButtonSound = button.transform.parent.GetComponent<UIButtonSound>();
			if(UISoundManager.Instance != null) {
				UISoundManager.Instance.PlayDownSound(uiButtonSound);
			}
		}
	}
	
	private void ReleaseButton(bool playActionSound = false) {
		if(buttonDown != null) {
			if(bounceBack != null) {
				bounceBack.localScale = Vector3.one;
			}
			
			UIButtonSound uiButtonSound = buttonDown.parent.GetComponent<UIButtonSound>();
			if(uiButtonSound == null) {
				uiButtonSound = buttonDown.GetComponent<UIButtonSound>();
			}
			if(UISoundManager.Instance != null) {
				if(playActionSound) {
					UISoundManager.Instance.PlayActionSound(uiButtonSound);
				} else {
					UISoundManager.Instance.PlayReleaseSound(uiButtonSound);
				}
			}
			
			startBounceBack = Time.time;
			bounceBack = buttonDown;
			buttonDown = null;
		}
		buttonID = -1;
	}
	
	void UpdateBounceBack() {
		if(bounceBack != null) {
			float frequency = UI.bounceBack_frequency;
			float amplitude = UI.bounceBack_amplitude;
			float lambda = UI.bounceBack_lambda;
			
			float timeSince = Time.time - startBounceBack;
			
			float s = 1.0f - amplitude * Mathf.Cos(frequency * timeSince) * Mathf.Exp(-Mathf.Pow(timeSince, 2) / Mathf.Pow(lambda, 2));
			
			bounceBack.localScale = new Vector3(s, s, s);
			
			if(timeSince > 1.25f) {
				bounceBack.localScale = Vector3.one;
				
				bounceBack = null;
			}
		}
	}
	
	void Update_PauseMenu() {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			EnablePauseMenu(false);
		}
		
		if(Input.GetMouseButtonDown(0)) {
			if(UI.IsMouseOverButton(pause_backButton)) {
				SelectButton(pause_backButton);
			} else if(UI.IsMouseOverButton(pause_soundButton)) {
				SelectButton(pause_soundButton);
			} else if(UI.IsMouseOverButton(pause_musicButton)) {
				SelectButton(pause_musicButton);
			} else if(UI.IsMouseOverButton(pause_exitButton)) {
				SelectButton(pause_exitButton);
			}
		}
		
		if(Input.GetMouseButtonUp(0)) {
			bool playActionSound = false;
			if(UI.IsMouseOverButton(pause_backButton, margin, 1f) && pause_backButton.gameObject.GetInstanceID() == buttonID) {
				playActionSound = true;
				
				Debug.Log("Close Pause Menu");
				EnablePauseMenu(false);
			} else if(UI.IsMouseOverButton(pause_soundButton, margin, 1f) && pause_soundButton.gameObject.GetInstanceID() == buttonID) {
				playActionSound = true;
				
				ToggleSound();
			} else if(UI.IsMouseOverButton(pause_musicButton, margin, 1f) && pause_musicButton.gameObject.GetInstanceID() == buttonID) {
				playActionSound = true;
				
				ToggleMusic();
			} else if(UI.IsMouseOverButton(pause_exitButton, margin, 1f) && pause_exitButton.gameObject.GetInstanceID() == buttonID) {
				playActionSound = true;
				
				ExitLevel();
			}
			
			ReleaseButton(playActionSound);
		}
	}
	
	void ToggleSound() {
		if(PlayerProfile.soundVolume  <= 0) {
			pause_soundButton.enabled = false;
			pause_soundButton.transform.GetChild(0).gameObject.renderer.enabled = true;
			PlayerProfile.SetSoundVolume(1);
		} else {
			pause_soundButton.enabled = true;
			pause_soundButton.transform.GetChild(0).gameObject.renderer.enabled = false;
			PlayerProfile.SetSoundVolume(0);
		}
	}
	
	void ToggleMusic() {
		if(PlayerProfile.musicVolume <= 0) {
			pause_musicButton.enabled = false;
			pause_musicButton.transform.GetChild(0).gameObject.renderer.enabled = true;
			PlayerProfile.SetMusicVolume(1);
			levelState.EnableMusic(true);
		} else {
			pause_musicButton.enabled = true;
			pause_musicButton.transform.GetChild(0).gameObject.renderer.enabled = false;
			PlayerProfile.SetMusicVolume(0);
			
			levelState.EnableMusic(false);
		}
	}
	
	void ExitLevel() {
		if(mainState.isLevelEditor) {
			EnablePauseMenu(false);
			levelEditor.gameObject.SetActive(true);
		} else {
			dontFade = true;
			gameState = GamePhase.ExitGame;
			EnablePauseMenu(false);
			EnableExitGame(true);
			dontFade = false;
			popupExitGame = true;
		}
	}
	
	void Update_Popup() {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			if(popupExitGame) {
				ExitLevelAnimation();
			} else {
				EnablePopup(false);
			}

			switch(selectedItem) {
			case StoreItem.BoosterStripes:
				EnablePreGame(true);
				break;
			case StoreItem.BoosterWrapped:
				EnablePreGame(true);
				break;
			case StoreItem.BoosterCBomb:
				EnablePreGame(true);
				break;
			}
		}
		
		if(Input.GetMouseButtonDown(0)) {
			if(UI.IsMouseOverButton(popup_backButton)) {
				SelectButton(popup_backButton);
			} else if(UI.IsMouseOverButton(popup_yesButton)) {
				SelectButton(popup_yesButton);
			} else if(UI.IsMouseOverButton(popup_noButton)) {
				SelectButton(popup_noButton);
			} else if(UI.IsMouseOverButton(popup_premiumCurrencyButton)) {
				SelectButton(popup_premiumCurrencyButton);
			}
		}
		
		if(Input.GetMouseButtonUp(0)) {
			bool playActionSound = false;
			if(UI.IsMouseOverButton(popup_backButton, margin, 1f) && popup_backButton.gameObject.GetInstanceID() == buttonID) {
				playActionSound = true;
				
				EnablePopup(false);
				
				if(!popupExitGame) {
					switch(selectedItem) {
					case StoreItem.ExtraTime:
						CancelTryAgain();
						break;
					case StoreItem.ExtraTurns:
						CancelTryAgain();
						break;
					}
				}

				switch(selectedItem) {
				case StoreItem.BoosterStripes:
					EnablePreGame(true);
					break;
				case StoreItem.BoosterWrapped:
					EnablePreGame(true);
					break;
				case StoreItem.BoosterCBomb:
					EnablePreGame(true);
					break;
				}
			} else if(UI.IsMouseOverButton(popup_yesButton, margin, 1f) && popup_yesButton.gameObject.GetInstanceID() == buttonID) {
				playActionSound = true;
				
				if(popupExitGame) {
					ExitLevelAnimation();
				} else {
					BuyItem(selectedItem);
				}
			} else if(UI.IsMouseOverButton(popup_noButton, margin, 1f) && popup_noButton.gameObject.GetInstanceID() == buttonID) {
				playActionSound = true;
				
				EnablePopup(false);
				
				if(!popupExitGame) {
					switch(selectedItem) {
					case StoreItem.ExtraTime:
						CancelTryAgain();
						break;
					case StoreItem.ExtraTurns:
						CancelTryAgain();
						break;
					}
				}

				switch(selectedItem) {
				case StoreItem.BoosterStripes:
					EnablePreGame(true);
					break;
				case StoreItem.BoosterWrapped:
					EnablePreGame(true);
					break;
				case StoreItem.BoosterCBomb:
					EnablePreGame(true);
					break;
				}
			} else if(UI.IsMouseOverButton(popup_premiumCurrencyButton, margin, 1f) && popup_premiumCurrencyButton.gameObject.GetInstanceID() == buttonID) {
				playActionSound = true;
				
				EnablePopup(false);

				gameState = GamePhase.Popup;
				EnableCurrency(true);
			}
			
			ReleaseButton(playActionSound);
		}
	}

	void CancelTryAgain() {
		if(PlayerProfile.nLives > 0) {
			levelState.CancelTryAgain();
		} else {
			item = 0;
			
			nextClick = Time.time + 0.5f;
			EnableBuyLives(true);
		}
	}
	
	void InvokeBuyLives() {
		EnableBuyLives(true);
	}
	
	void Update_VPopup() {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			if(popupExitGame) {
				ExitLevelAnimation();
			} else {
				EnableVPopup(false);
			}
		}
		
		if(Input.GetMouseButtonDown(0)) {
			if(UI.IsMouseOverButton(Vpopup_backButton)) {
				SelectButton(Vpopup_backButton);
			} else if(UI.IsMouseOverButton(Vpopup_yesButton)) {
				SelectButton(Vpopup_yesButton);
			} else if(UI.IsMouseOverButton(Vpopup_noButton)) {
				SelectButton(Vpopup_noButton);
			} else if(UI.IsMouseOverButton(Vpopup_premiumCurrencyButton)) {
				SelectButton(Vpopup_premiumCurrencyButton);
			}
		}
		
		if(Input.GetMouseButtonUp(0)) {
			bool playActionSound = false;
			if(UI.IsMouseOverButton(Vpopup_backButton, margin, 1f) && Vpopup_backButton.gameObject.GetInstanceID() == buttonID) {
				playActionSound = true;
				
				EnableVPopup(false);
				
				if(!popupExitGame) {
					switch(selectedItem) {
					case StoreItem.ExtraTime:
						levelState.ShowWinLosePopup();
						break;
					case StoreItem.ExtraTurns:
						levelState.ShowWinLosePopup();
						break;
					}
				}
			} else if(UI.IsMouseOverButton(Vpopup_yesButton, margin, 1f) && Vpopup_yesButton.gameObject.GetInstanceID() == buttonID) {
				playActionSound = true;
				
				if(popupExitGame) {
					ExitLevelAnimation();
				} else {
					BuyItem(selectedItem);
				}
			} else if(UI.IsMouseOverButton(Vpopup_noButton, margin, 1f) && Vpopup_noButton.gameObject.GetInstanceID() == buttonID) {
				playActionSound = true;
				
				EnableVPopup(false);
				
				if(!popupExitGame) {
					switch(selectedItem) {
					case StoreItem.ExtraTime:
						levelState.ShowWinLosePopup();
						break;
					case StoreItem.ExtraTurns:
						levelState.ShowWinLosePopup();
						break;
					}
				}
			} else if(UI.IsMouseOverButton(Vpopup_premiumCurrencyButton, margin, 1f) && Vpopup_premiumCurrencyButton.gameObject.GetInstanceID() == buttonID) {
				playActionSound = true;
				
				EnableVPopup(false);

				gameState = GamePhase.VPopup;
				EnableCurrency(true);
			}
			
			ReleaseButton(playActionSound);
		}
	}
	
	void Update_ExitGame() {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			EnableExitGame(false);
			EnablePauseMenu(true);
		}
		
		if(Input.GetMouseButtonDown(0)) {
			if(UI.IsMouseOverButton(exitGame_yesButton)) {
				SelectButton(exitGame_yesButton);
			} else if(UI.IsMouseOverButton(exitGame_noButton)) {
				SelectButton(exitGame_noButton);
			}
		}
		
		if(Input.GetMouseButtonUp(0)) {
			bool playActionSound = false;
			if(UI.IsMouseOverButton(exitGame_yesButton, margin, 1f) && exitGame_yesButton.gameObject.GetInstanceID() == buttonID) {
				playActionSound = true;
				
				ExitLevelAnimation();
			} else if(UI.IsMouseOverButton(exitGame_noButton, margin, 1f) && exitGame_noButton.gameObject.GetInstanceID() == buttonID) {
				playActionSound = true;
				
				EnableExitGame(false);
				EnablePauseMenu(true);
			}
			
			ReleaseButton(playActionSound);
		}
	}
	
	void UpdateCurrency() {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			EnableCurrency(false);
		}
		
		if(Input.GetMouseButtonDown(0)) {
			CheckMouseDown(currency_Close, 25);
			CheckMouseDown(currency_Button1);
			CheckMouseDown(currency_Button2);
			CheckMouseDown(currency_Button3);
			CheckMouseDown(currency_Button4);
			CheckMouseDown(currency_Button5);
			CheckMouseDown(currency_Button6);
		}
		
		if(Input.GetMouseButtonUp(0)) {
			bool playActionSound = false;

			switch(PlayerProfile.abTestingGroup) {
			case 1:
				if(CheckMouseUp(currency_Close, 25)) {
					playActionSound = true;
					
					EnableCurrency(false);
				} else if(CheckMouseUp(currency_Button1)) {
					playActionSound = true;
					
					PerformIAP("Bite");
				} else if(CheckMouseUp(currency_Button2)) {
					playActionSound = true;
					
					PerformIAP("Bundle");
				} else if(CheckMouseUp(currency_Button3)) {
					playActionSound = true;
					
					PerformIAP("Bowl");
				} else if(CheckMouseUp(currency_Button4)) {
					playActionSound = true;
					
					PerformIAP("Bag");
				} else if(CheckMouseUp(currency_Button5)) {
					playActionSound = true;
					
					PerformIAP("Basket");
				} else if(CheckMouseUp(currency_Button6)) {
					playActionSound = true;
					
					PerformIAP("Box");
				}
				break;
			case 2:
				if(CheckMouseUp(currency_Close, 25)) {
					playActionSound = true;
					
					EnableCurrency(false);
				} else if(CheckMouseUp(currency_Button1)) {
					playActionSound = true;
					
					PerformIAP("Bunch");
				} else if(CheckMouseUp(currency_Button2)) {
					playActionSound = true;
					
					PerformIAP("Bundle");
				} else if(CheckMouseUp(currency_Button3)) {
					playActionSound = true;
					
					PerformIAP("Bowl");
				} else if(CheckMouseUp(currency_Button4)) {
					playActionSound = true;
					
					PerformIAP("Bag");
				} else if(CheckMouseUp(currency_Button5)) {
					playActionSound = true;
					
					PerformIAP("Basket");
				} else if(CheckMouseUp(currency_Button6)) {
					playActionSound = true;
					
					PerformIAP("Box");
				}
				break;
			default:
				if(CheckMouseUp(currency_Close, 25)) {
					playActionSound = true;
					
					EnableCurrency(false);
				} else if(CheckMouseUp(currency_Button1)) {
					playActionSound = true;
					
					PerformIAP("Bundle");
				} else if(CheckMouseUp(currency_Button2)) {
					playActionSound = true;
					
					PerformIAP("Bowl");
				} else if(CheckMouseUp(currency_Button3)) {
					playActionSound = true;
					
					PerformIAP("Bag");
				} else if(CheckMouseUp(currency_Button4)) {
					playActionSound = true;
					
					PerformIAP("Basket");
				} else if(CheckMouseUp(currency_Button5)) {
					playActionSound = true;
					
					PerformIAP("Box");
				} else if(CheckMouseUp(currency_Button6)) {
					playActionSound = true;
					
					PerformIAP("Barrel");
				}
				break;
			}
			
			ReleaseButton(false);
		}
	}
	
	void PerformIAP(string bundleName)	{
		if(GameManager.Instance != null) {
			GameManager.Instance.PurchaseBundle(bundleName, PerformIAPResult);
		}
	}
	
	void PerformIAPResult(int currencyPurchased) {
		if(currencyPurchased != -10) {
			if(currencyPurchased == -1) {
				GameManager.Instance.ShowAlertView(Localization.Get("transaction_failed"), Localization.Get("unable_to_connect"), null);
			} else if(currencyPurchased == 0) {
				GameManager.Instance.ShowAlertView(Localization.Get("transaction_canceled"), Localization.Get("unable_to_complete"), null);
			} else {
				GameManager.Instance.ShowAlertView(Localization.Get("purchase_complete"), Localization.Get("got_currency1") + " " + currencyPurchased + " " + Localization.Get("got_currency2"), null);
			}

			currency_Title.text = PlayerProfile.premiumCurrency.ToString();
			currency_Title.RebuildText(false);
		} else {
			switch(item) {
				case 0:
					EnableBuySpecial(false);
					EnableBuyLives2(false);
					
					EnablePreGame(true);
					break;
				default:
					GameManager.Instance.ShowAlertView(Localization.Get("purchase_complete"), Localization.Get("got_item") + " " + GameManager.Instance.lastItemName, null);
					break;
			}
		}
	}
	
	void UpdateBuyLives() {
		if(Input.GetMouseButtonDown(0)) {
			CheckMouseDown(buyLives_Close, 25);
			CheckMouseDown(popup_premiumCurrencyButton);
			CheckMouseDown(buyLives_Yes);
			CheckMouseDown(buyLives_No);
		}
		
		if(Input.GetKeyDown(KeyCode.Escape)) {
			EnableBuyLives(false);
			switch(item) {
			case 0:
				if(PlayerProfile.nLives == 0) {
					PlayerProfile.pesterLives = true;
					PlayerProfile.ResendPester();
				}
				
				Invoke("DelayedExitLevel", 0.25f);
				break;
			default:
				CancelTryAgain();
				break;
			}
		}
		 
		if(Input.GetMouseButtonUp(0)) {
			bool playActionSound = false;
			if(CheckMouseUp(buyLives_Close)) {
				EnableBuyLives(false);
				switch(item) {
				case 0:
					if(PlayerProfile.nLives == 0) {
						PlayerProfile.pesterLives = true;
						PlayerProfile.ResendPester();
					}
					
					Invoke("DelayedExitLevel", 0.25f);
					break;
				default:
					CancelTryAgain();
					break;
				}
				
				playActionSound = true;
			} else if(CheckMouseUp(popup_premiumCurrencyButton)) {
				EnableBuyLives(false);

				gameState = GamePhase.BuyLives;
				EnableCurrency(true);
				
				playActionSound = true;
			} else if(CheckMouseUp(buyLives_No)) {
				if(item == 0 && PlayerProfile.nLives == 0) {
					PlayerProfile.pesterLives = true;
					PlayerProfile.ResendPester();
				}
				
				EnableBuyLives(false);
				Invoke("DelayedExitLevel", 0.25f);
				
				playActionSound = true;
			} else if(CheckMouseUp(buyLives_Yes)) {
				switch(item) {
				case 0:
					if(PlayerProfile.premiumCurrency >= livesCost) {
						PlayerProfile.AddCurrency(-livesCost);
						
						if(GALDETROAnalytics.Instance != null) {
							try {
								GALDETROAnalytics.Instance.SendLivesRefilledEvent((PlayerProfile.MAX_LIVES - PlayerProfile.nLives), livesCost);
							} catch (Exception e) {
								Debug.LogWarning("GALDETROAnalytics ERROR! ###########################\n" + ((e != null)?e.Message:"No exception message"));
							}
						}
						
						PlayerProfile.RestoreLives();
						
						EnableBuyLives(false);
						EnablePreGame(true);
					} else {
						EnableBuyLives(false);
						gameState = GamePhase.BuyLives;
						EnableCurrency(true);
					}
					break;
				case 1:
					selectedItem = StoreItem.ExtraTime;
					BuyItem(selectedItem);
					break;
				case 2:
					selectedItem = StoreItem.ExtraTurns;
					BuyItem(selectedItem);
					break;
				}

				playActionSound = true;
			}

			ReleaseButton(playActionSound);
		}
	}
	
	void UpdateBuyLives2() {
		if(Input.GetMouseButtonDown(0)) {
			CheckMouseDown(buyLives2_Close);
			CheckMouseDown(popup_premiumCurrencyButton);
			CheckMouseDown(buyLives2_Yes);
			CheckMouseDown(buyLives2_Info);
			CheckMouseDown(buyLives2_Info2);
		}
		
		if(Input.GetKeyDown(KeyCode.Escape)) {
			EnableBuyLives2(false);
			switch(item) {
			case 0:
				if(PlayerProfile.nLives == 0) {
					PlayerProfile.pesterLives = true;
					PlayerProfile.ResendPester();
				}
				
				Invoke("DelayedExitLevel", 0.25f);
				break;
			default:
				CancelTryAgain();
				break;
			}
		}
		
		if(Input.GetMouseButtonUp(0)) {
			bool playActionSound = false;
			
			if(CheckMouseUp(buyLives2_Close)) {
				EnableBuyLives2(false);
				
				switch(item) {
				case 0:
					if(PlayerProfile.nLives == 0) {
						PlayerProfile.pesterLives = true;
						PlayerProfile.ResendPester();
					}
					
					Invoke("DelayedExitLevel", 0.25f);
					break;
				default:
					CancelTryAgain();
					break;
				}
				
				playActionSound = true;
			} else if(CheckMouseUp(popup_premiumCurrencyButton)) {
				EnableBuyLives2(false);

				gameState = GamePhase.BuyLives2;
				EnableCurrency(true);
			} else if(CheckMouseUp(buyLives2_Info)) {
				EnableBuyLives2(false);
				gameState = GamePhase.BuySpecial;
				EnableBuySpecial(true);

				playActionSound = true;
			} else if(CheckMouseUp(buyLives2_Info2)) {
				EnableBuyLives2(false);
				gameState = GamePhase.BuySpecial;
				EnableBuySpecial(true);

				playActionSound = true;
			} else if(CheckMouseUp(buyLives2_Yes)) {
				switch(item) {
				case 0:
					if(PlayerProfile.premiumCurrency >= livesCost) {
						PlayerProfile.AddCurrency(-livesCost);
						
						try {
							if(GALDETROAnalytics.Instance != null) {
								GALDETROAnalytics.Instance.SendLivesRefilledEvent((PlayerProfile.MAX_LIVES - PlayerProfile.nLives), livesCost);
							}
						} catch {
						}
						
						PlayerProfile.RestoreLives();
						
						EnableBuyLives2(false);
						EnablePreGame(true);
					} else {
						EnableBuyLives2(false);
						gameState = GamePhase.BuyLives;
						EnableCurrency(true);
					}
					break;
				case 1:
					selectedItem = StoreItem.ExtraTime;
					BuyItem(selectedItem);
					break;
				case 2:
					selectedItem = StoreItem.ExtraTurns;
					BuyItem(selectedItem);
					break;
				}
				
				playActionSound = true;
			}
			
			ReleaseButton(playActionSound);
		}
	}
	
	void UpdateBuySpecial() {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			if(returnToPreGame) {
				EnableBuySpecial(false);
				returnToPreGame = false;

				if(PlayerProfile.nLives > 0) {
					EnablePreGame(true);
				} else {
					item = 0;
					EnableBuyLives(true);
				}
			} else {
				EnableBuySpecial(false);
				gameState = GamePhase.BuyLives2;
				EnableBuyLives2(true);
			}
		}
		
		if(Input.GetMouseButtonDown(0)) {
			CheckMouseDown(buySpecial_Close);
			CheckMouseDown(buySpecial_Yes);
		}
		
		if(Input.GetMouseButtonUp(0)) {
			bool playActionSound = false;
			
			if(CheckMouseUp(buySpecial_Close)) {
				if(returnToPreGame) {
					EnableBuySpecial(false);
					returnToPreGame = false;

					if(PlayerProfile.nLives > 0) {
						EnablePreGame(true);
					} else {
						item = 0;
						EnableBuyLives(true);
					}
				} else {
					EnableBuySpecial(false);
					gameState = GamePhase.BuyLives2;
					EnableBuyLives2(true);
				}
				
				playActionSound = true;
			} else if(CheckMouseUp(buySpecial_Yes)) {
				playActionSound = true;
				
				switch(item) {
				case 0:
					GameManager.Instance.lastItemName = Localization.Get("sidekick_spike");
					PerformIAP("Sidekick Spike");
					break;
				case 1:
					GameManager.Instance.lastItemName = Localization.Get("dr_woodstock");
					PerformIAP("Dr. Woodstock");
					break;
				case 2:
					GameManager.Instance.lastItemName = Localization.Get("dr_woodstock");
					PerformIAP("Dr. Woodstock");
					break;
				}
			}
			
			ReleaseButton(playActionSound);
		}
	}
	
	void UpdateBuySpecial2() {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			EnableBuySpecial2(false);
			if(PlayerProfile.nLives > 0) {
				EnablePreGame(true);
			} else {
				item = 0;
				EnableBuyLives(true);
			}
		}
		
		if(Input.GetMouseButtonDown(0)) {
			CheckMouseDown(buySpecial2_Close);
			CheckMouseDown(buySpecial2_Yes);
		}
		
		if(Input.GetMouseButtonUp(0)) {
			bool playActionSound = false;
			
			if(CheckMouseUp(buySpecial2_Close)) {
				EnableBuySpecial2(false);
				if(PlayerProfile.nLives > 0) {
					EnablePreGame(true);
				} else {
					item = 0;
					EnableBuyLives(true);
				}
				
				playActionSound = true;
			} else if(CheckMouseUp(buySpecial2_Yes)) {
				playActionSound = true;
				
				EnableBuySpecial2(false);
				gameState = GamePhase.BuySpecial;
				returnToPreGame = true;
				EnableBuySpecial(true);
			}
			
			ReleaseButton(playActionSound);
		}
	}
	
	void BuyItem(StoreItem item) {
		if(PlayerProfile.premiumCurrency >= GetItemPrice(item) && GetItemPrice(item) > 0) {
			PlayerProfile.AddCurrency(-GetItemPrice(item));
			
			popup_currentSnoopyDollarsText.text = string.Empty + PlayerProfile.premiumCurrency;
			
			switch(item) {
			case StoreItem.LucyPounder:
				PlayerProfile.AddPowerup(1, 3);
				EnablePopup(false);
				UsePowerUp(1);
				
				if(GALDETROAnalytics.Instance != null) {
					try {
						GALDETROAnalytics.Instance.SendBoosterPurchased(GALDETROAnalytics.PowerUp.Lucy, GetItemPrice(item));
					} catch (Exception e) {
						Debug.LogWarning("GALDETROAnalytics ERROR! ###########################\n" + ((e != null)?e.Message:"No exception message"));
					}
				}
			break;
			case StoreItem.LinusBlanket:
				PlayerProfile.AddPowerup(2, 3);
				EnablePopup(false);
				UsePowerUp(2);
				
				if(GALDETROAnalytics.Instance != null) {
					try {
						GALDETROAnalytics.Instance.SendBoosterPurchased(GALDETROAnalytics.PowerUp.Snoopy, GetItemPrice(item));
					} catch (Exception e) {
						Debug.LogWarning("GALDETROAnalytics ERROR! ###########################\n" + ((e != null)?e.Message:"No exception message"));
					}
				}
				break;
			case StoreItem.CBFastBall:
				PlayerProfile.AddPowerup(3, 3);
				EnablePopup(false);
				UsePowerUp(3);
				
				if(GALDETROAnalytics.Instance != null) {
					try {
						GALDETROAnalytics.Instance.SendBoosterPurchased(GALDETROAnalytics.PowerUp.Charlie, GetItemPrice(item));
					} catch (Exception e) {
						Debug.LogWarning("GALDETROAnalytics ERROR! ###########################\n" + ((e != null)?e.Message:"No exception message"));
					}
				}
				break;
			case StoreItem.FreeSwap:
				PlayerProfile.AddPowerup(4, 3);
				EnablePopup(false);
				UsePowerUp(4);
				break;
			case StoreItem.BoosterStripes:
				PlayerProfile.AddBooster(2, 3);
				EnablePopup(false);
				
				PlayerProfile.booster1 = true;
				
				EnablePreGame(true);
				
				if(GALDETROAnalytics.Instance != null) {
					try {
						GALDETROAnalytics.Instance.SendBoosterPurchased(GALDETROAnalytics.PowerUp.Striped, GetItemPrice(item));
					} catch (Exception e) {
						Debug.LogWarning("GALDETROAnalytics ERROR! ###########################\n" + ((e != null)?e.Message:"No exception message"));
					}
				}
				break;
			case StoreItem.BoosterWrapped:
				PlayerProfile.AddBooster(3, 3);
				EnablePopup(false);
				
				PlayerProfile.booster2 = true;
				
				EnablePreGame(true);
				
				if(GALDETROAnalytics.Instance != null) {
					try {
						GALDETROAnalytics.Instance.SendBoosterPurchased(GALDETROAnalytics.PowerUp.Popping, GetItemPrice(item));
					} catch (Exception e) {
						Debug.LogWarning("GALDETROAnalytics ERROR! ###########################\n" + ((e != null)?e.Message:"No exception message"));
					}
				}
				break;
			case StoreItem.BoosterCBomb:
				PlayerProfile.AddBooster(1, 3);
				EnablePopup(false);
				
				PlayerProfile.booster3 = true;
				
				EnablePreGame(true);
				
				if(GALDETROAnalytics.Instance != null) {
					try {
						GALDETROAnalytics.Instance.SendBoosterPurchased(GALDETROAnalytics.PowerUp.Rainbow, GetItemPrice(item));
					} catch (Exception e) {
						Debug.LogWarning("GALDETROAnalytics ERROR! ###########################\n" + ((e != null)?e.Message:"No exception message"));
					}
				}
				break;
			case StoreItem.ExtraTime:
				levelState.ExtraTimeAdded();
				selectedItem = StoreItem.None;
				
				pause_darkenBackground.FadeIn(false);
				
				EnableBuyLives(false);
				EnableBuyLives2(false);
				
				gameState = GamePhase.InGame;
				mainState.SetInputMode(Match3.InputMode.Default);
				
				if(GALDETROAnalytics.Instance != null) {
					try {
						GALDETROAnalytics.Instance.SendContinuePurchasedEvent(GALDETROAnalytics.PowerUp.ExtraTime, GetItemPrice(item));
					} catch (Exception e) {
						Debug.LogWarning("GALDETROAnalytics ERROR! ###########################\n" + ((e != null)?e.Message:"No exception message"));
					}
				}
				break;
			case StoreItem.ExtraTurns:
				levelState.ExtraMovesAdded();
				selectedItem = StoreItem.None;
				
				pause_darkenBackground.FadeIn(false);
				
				EnableBuyLives(false);
				EnableBuyLives2(false);
				
				gameState = GamePhase.InGame;
				mainState.SetInputMode(Match3.InputMode.Default);
				
				if(GALDETROAnalytics.Instance != null) {
					try {
						GALDETROAnalytics.Instance.SendContinuePurchasedEvent(GALDETROAnalytics.PowerUp.Moves, GetItemPrice(item));
					} catch (Exception e) {
						Debug.LogWarning("GALDETROAnalytics ERROR! ###########################\n" + ((e != null)?e.Message:"No exception message"));
					}
				}
				break;
			default:
				Debug.LogWarning("Item not setup yet! " + item);
				break;
			}
		} else {
			switch(item) {
			case StoreItem.ExtraTime:
				EnableBuyLives(false);
				EnableBuyLives2(false);
				
				gameState = GamePhase.BuyLives;
				break;
			case StoreItem.ExtraTurns:
				EnableBuyLives(false);
				EnableBuyLives2(false);
				
				gameState = GamePhase.BuyLives;
				break;
			default:
				EnablePopup(false);
				gameState = GamePhase.Popup;
				break;
			}
			
			EnableCurrency(true);
		}
	}

	void ExitLevelAnimation() {
		Invoke("DelayedExitLevel", 0.55f);
		isExiting = true;
		
		EnableExitGame(false);
	}
	
	void DelayedExitLevel() {
#if !IGNORE_ANALYTICS
		if(LevelStateMachine.firstMoveMade && !levelState.isWin && !levelState.isLose && !mainState.isTutorial) {
			if(!levelState.isClearAllLevel) {
				PlayerProfile.LifeLost();
			}
		}
#endif
		
		PlayerProfile.ExitingLevel();
		
		MemoryCleaner.targetScene = "Map";
		
		Application.LoadLevel("MemoryCleaningScene");
		
		try {
			GALDETROAnalytics.Instance.SendPuzzleResult("exit");
		} catch(Exception e) {
			Debug.LogWarning("GALDETROAnalytics ERROR! " + e);
		}

		Debug.Log("InGameButtons::DelayedExitLevel END");
	}

	void Update_FortuneCookie() {
		if(Input.GetMouseButtonUp(0) || Input.GetKeyDown(KeyCode.Escape)) {
			if(Time.time > nextClick) {
				nextClick = Time.time + 0.125f;
				
				if(isHidingFortuneCookie) {
					fortuneCookiePopup2.CancelInvoke();
					
					gameState = prevState;
					
					overlay_darkenBackground.FadeIn(false);
					
					if(gameState == GamePhase.InGame) {
						mainState.SetInputMode(Match3.InputMode.Default);
					}
					
					fortuneCookiePopup2.InvokeHide(0.05f);
				} else {
					nextClick = Time.time + 0.5f;
					
					EnableFortuneCookie(false);
				}
				
				return;
			}
		}
		
		if(isHidingFortuneCookie && Time.time > hideFortuneCookieAt && hideFortuneCookieAt != 0) {
			gameState = prevState;
			
			if(gameState == GamePhase.InGame) {
				mainState.SetInputMode(Match3.InputMode.Default);
			}
			
			overlay_darkenBackground.FadeIn(false);
			
			fortuneCookiePopup2.InvokeHide(0.05f);
		}
	}
	
	int GetItemPrice(StoreItem item) {
		int amount = -1;
		
		switch(item) {
		case StoreItem.LucyPounder:
			amount = 15;
			break;
		case StoreItem.LinusBlanket:
			amount = 20;
			break;
		case StoreItem.CBFastBall:
			amount = 20;
			break;
		case StoreItem.FreeSwap:
			amount = 20;
			break;
		case StoreItem.BoosterCBomb:
			amount = 15;
			break;
		case StoreItem.BoosterStripes:
			amount = 15;
			break;
		case StoreItem.BoosterWrapped:
			amount = 15;
			break;
		case StoreItem.ExtraTime:
			amount = 5;
			break;
		case StoreItem.ExtraTurns:
			amount = 5;
			break;
		}
		
		return amount;
	}

	bool powerupsDisabled;
	
	public void EnablePowerUps(float delta=1.35f) {
		buttonPowerup1.GetComponent<ButtonWobble>().enabled = false;
		buttonPowerup2.GetComponent<ButtonWobble>().enabled = false;
		buttonPowerup3.GetComponent<ButtonWobble>().enabled = false;
		buttonPowerup4.GetComponent<ButtonWobble>().enabled = false;
		
		buttonPowerup1.transform.localScale = Vector3.one;
		buttonPowerup2.transform.localScale = Vector3.one;
		buttonPowerup3.transform.localScale = Vector3.one;
		buttonPowerup4.transform.localScale = Vector3.one;
		
		buttonHighlight1.enabled = false;
		buttonHighlight2.enabled = false;
		buttonHighlight3.enabled = false;
		buttonHighlight4.enabled = false;
		
		nextPowerUp = Time.time + delta;
	}
	
	private void UsePowerUp(int index) {
		nextPowerUp = Time.time + 50f;
		
		switch(index) {
		case 1:
			buttonPowerup1.GetComponent<ButtonWobble>().enabled = false;
			buttonPowerup2.GetComponent<ButtonWobble>().enabled = false;
			buttonPowerup3.GetComponent<ButtonWobble>().enabled = false;
			buttonPowerup4.GetComponent<ButtonWobble>().enabled = false;
			
			buttonPowerup1.GetComponent<ButtonWobble>().Play();
			
			buttonPowerup2.transform.localScale = Vector3.one;
			buttonPowerup3.transform.localScale = Vector3.one;
			buttonPowerup4.transform.localScale = Vector3.one;
			
			buttonHighlight1.enabled = true;
			buttonHighlight2.enabled = false;
			buttonHighlight3.enabled = false;
			buttonHighlight4.enabled = false;
			
			mainState.SetInputMode(Match3.InputMode.Powerup1);
			
			levelState.PowerUpPrompt(1);
			
			powerup_darkenBackground.FadeIn(true);
			break;
		case 2:
			buttonPowerup1.GetComponent<ButtonWobble>().enabled = false;
			buttonPowerup2.GetComponent<ButtonWobble>().enabled = false;
			buttonPowerup3.GetComponent<ButtonWobble>().enabled = false;
			buttonPowerup4.GetComponent<ButtonWobble>().enabled = false;
			
			buttonPowerup2.GetComponent<ButtonWobble>().Play();
			
			buttonPowerup1.transform.localScale = Vector3.one;
			buttonPowerup3.transform.localScale = Vector3.one;
			buttonPowerup4.transform.localScale = Vector3.one;
			
			buttonHighlight1.enabled = false;
			buttonHighlight2.enabled = true;
			buttonHighlight3.enabled = false;
			buttonHighlight4.enabled = false;

			mainState.SetInputMode(Match3.InputMode.Powerup2);
			
			levelState.PowerUpPrompt(2);
			
			powerup_darkenBackground.FadeIn(true);
			break;
		case 3:
			buttonPowerup1.GetComponent<ButtonWobble>().enabled = false;
			buttonPowerup2.GetComponent<ButtonWobble>().enabled = false;
			buttonPowerup3.GetComponent<ButtonWobble>().enabled = false;
			buttonPowerup4.GetComponent<ButtonWobble>().enabled = false;
			
			buttonPowerup3.GetComponent<ButtonWobble>().Play();
			
			buttonPowerup1.transform.localScale = Vector3.one;
			buttonPowerup2.transform.localScale = Vector3.one;
			buttonPowerup4.transform.localScale = Vector3.one;
			
			buttonHighlight1.enabled = false;
			buttonHighlight2.enabled = false;
			buttonHighlight3.enabled = true;
			buttonHighlight4.enabled = false;

			mainState.SetInputMode(Match3.InputMode.Powerup3);
			
			levelState.PowerUpPrompt(3);
			
			powerup_darkenBackground.FadeIn(true);
			break;
		case 4:
			buttonPowerup1.GetComponent<ButtonWobble>().enabled = false;
			buttonPowerup2.GetComponent<ButtonWobble>().enabled = false;
			buttonPowerup3.GetComponent<ButtonWobble>().enabled = false;
			buttonPowerup4.GetComponent<ButtonWobble>().enabled = false;
			
			buttonPowerup4.GetComponent<ButtonWobble>().Play();
			
			buttonPowerup1.transform.localScale = Vector3.one;
			buttonPowerup2.transform.localScale = Vector3.one;
			buttonPowerup3.transform.localScale = Vector3.one;
			
			buttonHighlight1.enabled = false;
			buttonHighlight2.enabled = false;
			buttonHighlight3.enabled = false;
			buttonHighlight4.enabled = true;
			
			mainState.SetInputMode(Match3.InputMode.Powerup4);
			
			levelState.PowerUpPrompt(4);
			
			powerup_darkenBackground.FadeIn(true);
			break;
		}
		
		isButtonActive = true;
	}
	
	public void HideEverything() {
		powerup_darkenBackground.FadeIn(false);
		
		buyLives.gameObject.SetActive(false);
		currency.gameObject.SetActive(false);
		fortuneCookiePopup.gameObject.SetActive(false);
		fortuneCookiePopup2.gameObject.SetActive(false);
		
		popupMenu.gameObject.gameObject.SetActive(false);
		VpopupMenu.gameObject.SetActive(false);
		
		if(gameState == GamePhase.PauseMenu) {
			EnablePauseMenu(false);
		} else {
			pauseMenu.gameObject.SetActive(false);
		}
		
		preGame.gameObject.SetActive(false);
	}

	private void AutoWin() {
		levelState.wordArt.SetStrings("AUTO", "WIN");
		wordArt.SetScale(1f, 0, 0);
		
		levelState.wordArt.Play();
		
		levelState.data.nScore_ = levelState.data.nScore1;
		
		levelState.Win();
		
		lastClickedOnTargetBar = 0;
	}

	private void AutoLose() {
		levelState.wordArt.SetStrings("AUTO", "LOSE");
		wordArt.SetScale(1f, 0, 0);
		
		levelState.wordArt.Play();
		
		levelState.AutoLose();
		
		lastClickedOnTargetBar = 0;
	}

	public void EnablePauseButton(bool result) {
		if(result) {
			nextPowerUp = Time.time + 0.5f;
		} else {
			nextPowerUp = Time.time + 70f;
		}
		
		pauseButton.enabled = result;
	}
	
	void Update_InGame () {
		if(Input.GetKeyDown(KeyCode.Escape) && mainState.inputMode == Match3.InputMode.Default && Time.time > nextClick) {
			if(startTime > -1) {
				if(Time.time > (startTime + 0.5f)) {
					if(!levelState.isTimeUp && !levelState.isWinLosePopup && !levelState.isLosePopup && Time.time > levelState.timerStart) {
						if(mainState.isTutorial) {
							if(mainState.tutorial.CanOpenPauseMenu()) {
								EnablePauseMenu(true);
							}
						} else {
							EnablePauseMenu(true);
						}
					}
				}
			}
		}

		if(Input.GetMouseButtonDown(0)) {
			if(UI.IsMouseOverButton(pauseButton) && !levelState.isTimeUp && !levelState.isWinLosePopup && !levelState.isLosePopup && Time.time > levelState.timerStart) {
				if(mainState.isTutorial) {
					if(mainState.tutorial.CanOpenPauseMenu()) {
						SelectButton(pauseButton);
					}
				} else {
					SelectButton(pauseButton);
				}
			}
			
			if(levelState.CanUsePowerups() && mainState.IsInputEnabled() && Time.time > nextPowerUp) {
				CheckMouseDown(buttonPowerup1);
				CheckMouseDown(buttonPowerup2);
				CheckMouseDown(buttonPowerup3);
				CheckMouseDown(buttonPowerup4);
			}
			
			if(UI.IsMouseOverButton(costumePowerUpButton) && Time.time > nextPowerUp && levelState.CanUsePowerups() && mainState.IsInputEnabled()) {
				SelectButton(costumePowerUpButton, false);
			}

			if(PlayerProfile.autoWin || PlayerProfile.autoLose) {
				if(Screen.height > Screen.width) {
					CheckMouseDown(targetBarPortrait);
				} else {
					CheckMouseDown(targetBarLandscape);
				}
			}
		}
		
		if(Input.GetMouseButtonUp(0)) {
			bool playActionSound = false;
			bool disableActiveButton = true;
			if(!mainState.isLevelEditor) {
				if(PlayerProfile.autoWin || PlayerProfile.autoLose) {
					if(Screen.height > Screen.width) {
						if(CheckMouseUp(targetBarPortrait, 25)) {
							if(Time.time - lastClickedOnTargetBar < 0.5f) {
								if(PlayerProfile.autoWin) {
									AutoWin();
								} else {
									AutoLose();
								}
							} else {
								lastClickedOnTargetBar = Time.time;
							}
						}
					} else {
						if(CheckMouseUp(targetBarLandscape, 25)) {
							if(Time.time - lastClickedOnTargetBar < 0.5f) {
								if(PlayerProfile.autoWin) {
									AutoWin();
								} else {
									AutoLose();
								}
							} else {
								lastClickedOnTargetBar = Time.time;
							}
						}
					}
				}
				
				if(UI.IsMouseOverButton(buttonPowerup1, margin, 1f) && buttonPowerup1.gameObject.GetInstanceID() == buttonID && Time.time > nextPowerUp && levelState.CanUsePowerups() && mainState.IsInputEnabled()) {
					playActionSound = true;
					
					if(buttonHighlight1.enabled == false) {
						if(PlayerProfile.nPowerup1 > 0) {
							UsePowerUp(1);

							isButtonActive = true;
							disableActiveButton = false;
						} else {
							selectedItem = StoreItem.LucyPounder;
							UI.SetText(popup_title, Localization.Get("lucy_pounder"));
							UI.SetText(popup_title2, " ");
							popup_description.text = Localization.Get("take_out_any_candy");
							UI.SetText(popup_cost, string.Empty + GetItemPrice(selectedItem));
							popup_buyText.text = Localization.Get("buy_pack_of_3_for");
							
							popup_CBFastball.SetActive(false);
							popup_LucyPounder.SetActive(true);
							popup_LinusBlanket.SetActive(false);
							popup_MoreTime.SetActive(false);
							popup_MoreMoves.SetActive(false);
							popupExitGame = false;
							EnablePopup(true);
							
							popup_snoopyDollars.enabled = true;
							popup_currentSnoopyDollarsIcon.enabled = true;
							popup_currentSnoopyDollarsText.renderer.enabled = true;
						}
					}
				} else if(UI.IsMouseOverButton(buttonPowerup2, margin, 1f) && buttonPowerup2.gameObject.GetInstanceID() == buttonID && Time.time > nextPowerUp && levelState.CanUsePowerups() && mainState.IsInputEnabled()) {
					playActionSound = true;
					
					if(buttonHighlight2.enabled == false) {
						if(PlayerProfile.nPowerup2 > 0) {
							UsePowerUp(2);

							isButtonActive = true;
							disableActiveButton = false;
						} else {
							selectedItem = StoreItem.LinusBlanket;
							UI.SetText(popup_title, Localization.Get("linus_blanket"));
							popup_description.text = Localization.Get("take_out_an_entire_column");
							UI.SetText(popup_cost, string.Empty + GetItemPrice(selectedItem));
							popup_buyText.text = Localization.Get("buy_pack_of_3_for");
							
							popupExitGame = false;
							EnablePopup(true);
							
							popup_snoopyDollars.enabled = true;
							popup_currentSnoopyDollarsIcon.enabled = true;
							popup_currentSnoopyDollarsText.renderer.enabled = true;
						}
					}
				} else if(UI.IsMouseOverButton(buttonPowerup3, margin, 1f) && buttonPowerup3.gameObject.GetInstanceID() == buttonID && Time.time > nextPowerUp && levelState.CanUsePowerups() && mainState.IsInputEnabled()) {
					playActionSound = true;
					
					if(buttonHighlight3.enabled == false) {
						if(PlayerProfile.nPowerup3 > 0) {
							UsePowerUp(3);

							isButtonActive = true;
							disableActiveButton = false;
						} else {
							selectedItem = StoreItem.CBFastBall;
							UI.SetText(popup_title, Localization.Get("charlie_brown_fastball"));
							UI.SetText(popup_title2, " ");
							popup_description.text = Localization.Get("take_out_an_entire_row");
							UI.SetText(popup_cost, string.Empty + GetItemPrice(selectedItem));
							popup_buyText.text = Localization.Get("buy_pack_of_3_for");
							
							popup_CBFastball.SetActive(true);
							popup_LucyPounder.SetActive(false);
							popup_LinusBlanket.SetActive(false);
							popup_MoreTime.SetActive(false);
							popup_MoreMoves.SetActive(false);
							popupExitGame = false;
							EnablePopup(true);
							
							popup_snoopyDollars.enabled = true;
							popup_currentSnoopyDollarsIcon.enabled = true;
							popup_currentSnoopyDollarsText.renderer.enabled = true;
						}
					}
				} else if(UI.IsMouseOverButton(buttonPowerup4, margin, 1f) && buttonPowerup4.gameObject.GetInstanceID() == buttonID && Time.time > nextPowerUp && levelState.CanUsePowerups() && mainState.IsInputEnabled()) {
					playActionSound = true;
					
					if(buttonHighlight4.enabled == false) {
						if(PlayerProfile.nPowerup4 > 0) {
							UsePowerUp(4);

							isButtonActive = true;
							disableActiveButton = false;
						} else {
							selectedItem = StoreItem.FreeSwap;
							UI.SetText(popup_title, Localization.Get("free_move_title"));
							UI.SetText(popup_title2, " ");
							popup_description.text = Localization.Get("swap_any_candy");
							UI.SetText(popup_cost, string.Empty + GetItemPrice(selectedItem));
							popup_buyText.text = Localization.Get("buy_pack_of_3_for");
							
							popup_FreeMove.SetActive(false);
							popup_CBFastball.SetActive(false);
							popup_LucyPounder.SetActive(false);
							popup_LinusBlanket.SetActive(false);
							popup_MoreTime.SetActive(false);
							popup_MoreMoves.SetActive(false);
							popupExitGame = false;
							EnablePopup(true);
							
							popup_snoopyDollars.enabled = true;
							popup_currentSnoopyDollarsIcon.enabled = true;
							popup_currentSnoopyDollarsText.renderer.enabled = true;
						}
					}
				} else if(UI.IsMouseOverButton(pauseButton, margin, 1f) && pauseButton.gameObject.GetInstanceID() == buttonID) {
					playActionSound = true;
					
					EnablePauseMenu(true);
				} else if(UI.IsMouseOverButton(costumePowerUpButton, margin, 1f) && costumePowerUpButton.gameObject.GetInstanceID() == buttonID) {
					playActionSound = true;
					
					if(PlayerProfile.costumeProgress >= 3) {
						switch(PlayerProfile.costumeIndex) {
						case 0:
							mainState.ActivatePowerUp2();
							break;
						case 1:
							mainState.ActivatePowerUp1();
							break;
						case 2:
							mainState.ActivatePowerUp3();
							break;
						}
						
						costumePowerUpButton.gameObject.GetComponent<SineScaleCandyLossy>().enabled = false;
						costumePowerUpButton.transform.localScale = Vector3.one;
						
						Invoke("SpinSignpost", 3f);
					}
				}
				
				ReleaseButton(playActionSound);
			}
			
			if(disableActiveButton) {
				DisablePowerupButtons();
			}
		}
		
		if(nPowerup1 != PlayerProfile.nPowerup1) {
			nPowerup1 = PlayerProfile.nPowerup1;
			
			if(nPowerup1 > 0) {
				button1Text.text = string.Empty + nPowerup1;
				buttonFrame1.enabled = true;
			} else {
				button1Text.text = string.Empty;
				buttonFrame1.enabled = false;
			}
			button1Text.UpdateString();
		}
		
		if(nPowerup2 != PlayerProfile.nPowerup2) {
			nPowerup2 = PlayerProfile.nPowerup2;
			
			if(nPowerup2 > 0) {
				button2Text.text = string.Empty + nPowerup2;
				buttonFrame2.enabled = true;
			} else {
				button2Text.text = string.Empty;
				buttonFrame2.enabled = false;
			}
			button2Text.UpdateString();
		}
		
		if(nPowerup3 != PlayerProfile.nPowerup3) {
			nPowerup3 = PlayerProfile.nPowerup3;
			
			if(nPowerup3 > 0) {
				button3Text.text = string.Empty + nPowerup3;
				buttonFrame3.enabled = true;
			} else {
				button3Text.text = string.Empty;
				buttonFrame3.enabled = false;
			}
			
			button3Text.UpdateString();
		}

		if(nPowerup4 != PlayerProfile.nPowerup4) {
			nPowerup4 = PlayerProfile.nPowerup4;
			
			if(nPowerup4 > 0) {
				button4Text.text = string.Empty + nPowerup4;
				buttonFrame4.enabled = true;
			} else {
				button4Text.text = string.Empty;
				buttonFrame4.enabled = false;
			}
			
			button4Text.UpdateString();
		}
		
		if(Input.GetKeyDown("1")) {
			PlayerProfile.AddPowerup(1, 1);
		} else if(Input.GetKeyDown("2")) {
			PlayerProfile.AddPowerup(2, 1);
		} else if(Input.GetKeyDown("3")) {
			PlayerProfile.AddPowerup(3, 1);
		}
	}
	
	public void DisablePowerupButtons() {
		if(isButtonActive) {
			buttonHighlight1.enabled = false;
			buttonHighlight2.enabled = false;
			buttonHighlight3.enabled = false;
			buttonHighlight4.enabled = false;

			buttonPowerup1.GetComponent<ButtonWobble>().enabled = false;
			buttonPowerup2.GetComponent<ButtonWobble>().enabled = false;
			buttonPowerup3.GetComponent<ButtonWobble>().enabled = false;
			buttonPowerup4.GetComponent<ButtonWobble>().enabled = false;
			
			buttonPowerup1.transform.localScale = Vector3.one;
			buttonPowerup2.transform.localScale = Vector3.one;
			buttonPowerup3.transform.localScale = Vector3.one;
			buttonPowerup4.transform.localScale = Vector3.one;
			
			nextClick = Time.time + 0.25f;
			isButtonActive = false;
			powerup_darkenBackground.FadeIn(false);
		}
	}
	
	public void UpdateSignpost() {
		HideAllCostumes();
		
		int offset = PlayerProfile.costumeIndex * 5;
		if(PlayerProfile.costumeProgress < 3) {
			for(int i=0; i<=PlayerProfile.costumeProgress; i++) {
				costumesPieces[offset + i].enabled = true;
			}
		} else {
			for(int i=0; i<=PlayerProfile.costumeProgress; i++) {
				costumesPieces[offset + i].enabled = false;
			}
			
			costumesPieces[offset + 4].enabled = true;
		}
		
		if(PlayerProfile.costumeProgress >= 3) {
			costumePowerUpButton.gameObject.GetComponent<SineScaleCandyLossy>().Play();
		} else {
			costumePowerUpButton.gameObject.GetComponent<SineScaleCandyLossy>().enabled = false;
			costumePowerUpButton.transform.localScale = new Vector3(1, 1, 1);
		}
	}
	
	void HideAllCostumes() {
		foreach(Renderer ren in costumesPieces) {
			ren.enabled = false;
		}
	}
	
	private void SpinSignpost() {
		HideAllCostumes();
		int offset = (PlayerProfile.costumeIndex * 5) + 4;
		costumesPieces[offset].enabled = true;
		
		costumePowerUpButton.transform.GetChild(1).GetChild(0).GetComponent<SmoothDampRotate>().enabled = true;
		PlayerProfile.CostumeUsed();
		Invoke("UpdateSignpost", 0.06f);
	}
	
	public void SpinSignpost2() {
		HideAllCostumes();
		int offset = (PlayerProfile.costumeIndex * 5) + 4;
		costumesPieces[offset].enabled = true;
		
		costumePowerUpButton.transform.GetChild(1).GetChild(0).GetComponent<SmoothDampRotate>().enabled = true;
		costumePowerUpButton.gameObject.GetComponent<SineScaleCandyLossy>().Invoke("Play", 0.5f);
	}
	
	int screenWidth;
	void CheckOrientation() {
		if(screenWidth != Screen.width) {
			screenWidth = Screen.width;
			
			ChangeOrientation();
		}
	}

	public void HighlightPause(bool result) {
		UIElement ui = pauseButton.gameObject.GetComponent<UIElement>();
		
		if(result) {
			ui.screenPos.z = ui.landscapeScreenPos.z = -0.25f;
		} else {
			ui.screenPos.z = ui.landscapeScreenPos.z = -0.15f;
		}
		
		ui.UpdateUI();
	}
	
	void ChangeOrientation() {
	}
	
	void CheckMouseDown(Renderer button, int margin = 0) {
		if(UI.IsMouseOverButton(button, margin, 1f) && button.gameObject.activeInHierarchy){
			SelectButton(button);
		}
	}
	
	bool CheckMouseUp(Renderer button, int margin = 0) {
		bool result = UI.IsMouseOverButton(button, this.margin + margin, 1f) && button.gameObject.GetInstanceID() == buttonID;
		
		if(result) {
			nextClick = Time.time + 0.125f;
			
			if(button != null) {
				UIButtonSound uiButtonSound = button.transform.parent.GetComponent<UIButtonSound>();
				if(UISoundManager.Instance != null) {
					UISoundManager.Instance.PlayActionSound(uiButtonSound);
				}
			}
		}
		
		return result;
	}
}
