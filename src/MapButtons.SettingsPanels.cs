/*
 * Runs the per-frame input handling for several map-screen dialogs, plus the setup of the language
 * list, pre-game boosters and booster popup. Each Update method follows the same pattern: on press
 * it registers candidate buttons with CheckMouseDown, on release it tests them with CheckMouseUp
 * in priority order, then always calls ReleaseButton with whether any action fired, and moves
 * between dialogs through SetState. The support-code dialog sends the code to the server in a
 * coroutine whose callbacks update shared fields (isCodeSubmitted, isMapReloadRequired, the
 * message texts) that the next frames read. Purchases spend PlayerProfile premium currency and
 * fall back to the Currency state when the balance is short.
 */
using System;

using UnityEngine;
using static ServerNamespace.Server;

public partial class MapButtons : MonoBehaviour {
	/// <summary>
	/// Shows child 0 (the selection mark) only on the button for the current Localization.prefix
	/// and hides it on the other five; a prefix outside the six cases leaves every mark as it was.
	/// Localize then runs in every case.
	/// </summary>
	private void SetupLanguages() {
		switch (Localization.prefix) {
		case "en":
			language_US.transform.GetChild(0).gameObject.SetActive(true);
			language_FR.transform.GetChild(0).gameObject.SetActive(false);
			language_IT.transform.GetChild(0).gameObject.SetActive(false);
			language_DE.transform.GetChild(0).gameObject.SetActive(false);
			language_ES.transform.GetChild(0).gameObject.SetActive(false);
			language_PT.transform.GetChild(0).gameObject.SetActive(false);
			break;
		case "fr":
			language_US.transform.GetChild(0).gameObject.SetActive(false);
			language_FR.transform.GetChild(0).gameObject.SetActive(true);
			language_IT.transform.GetChild(0).gameObject.SetActive(false);
			language_DE.transform.GetChild(0).gameObject.SetActive(false);
			language_ES.transform.GetChild(0).gameObject.SetActive(false);
			language_PT.transform.GetChild(0).gameObject.SetActive(false);
			break;
		case "it":
			language_US.transform.GetChild(0).gameObject.SetActive(false);
			language_FR.transform.GetChild(0).gameObject.SetActive(false);
			language_IT.transform.GetChild(0).gameObject.SetActive(true);
			language_DE.transform.GetChild(0).gameObject.SetActive(false);
			language_ES.transform.GetChild(0).gameObject.SetActive(false);
			language_PT.transform.GetChild(0).gameObject.SetActive(false);
			break;
		case "de":
			language_US.transform.GetChild(0).gameObject.SetActive(false);
			language_FR.transform.GetChild(0).gameObject.SetActive(false);
			language_IT.transform.GetChild(0).gameObject.SetActive(false);
			language_DE.transform.GetChild(0).gameObject.SetActive(true);
			language_ES.transform.GetChild(0).gameObject.SetActive(false);
			language_PT.transform.GetChild(0).gameObject.SetActive(false);
			break;
		case "es":
			language_US.transform.GetChild(0).gameObject.SetActive(false);
			language_FR.transform.GetChild(0).gameObject.SetActive(false);
			language_IT.transform.GetChild(0).gameObject.SetActive(false);
			language_DE.transform.GetChild(0).gameObject.SetActive(false);
			language_ES.transform.GetChild(0).gameObject.SetActive(true);
			language_PT.transform.GetChild(0).gameObject.SetActive(false);
			break;
		case "pt":
			language_US.transform.GetChild(0).gameObject.SetActive(false);
			language_FR.transform.GetChild(0).gameObject.SetActive(false);
			language_IT.transform.GetChild(0).gameObject.SetActive(false);
			language_DE.transform.GetChild(0).gameObject.SetActive(false);
			language_ES.transform.GetChild(0).gameObject.SetActive(false);
			language_PT.transform.GetChild(0).gameObject.SetActive(true);
			break;
		}
		
		Localize();
	}

	/// <summary>
	/// Info dialog: both Escape and a release on the close button return to Settings.
	/// </summary>
	private void UpdateInfo() {
		if(Input.GetKeyDown(KeyCode.Escape))
		{SetState(GameState.Settings);}

		if(Input.GetMouseButtonDown(0)) {
			CheckMouseDown(info_Close, 0);
		}

		if(Input.GetMouseButtonUp(0)) {
			bool clicked = false;

			if(CheckMouseUp(info_Close, 0)) {
				SetState(GameState.Settings);
				clicked = true;
			}
			ReleaseButton(clicked);
		}
	}


	/// <summary>
	/// The enabled flag makes the alpha change run only when the field turns empty or non-empty,
	/// not on every frame. Example: typing the first character sets the button and its text to
	/// alpha 1, and deleting the last one drops them back to 0.5.
	/// </summary>
	private void UpdateSupportCode() {
		if(!isSupportCodeSubmitEnabled) {
			if(supportCodeClass.str.Length > 0) {
				isSupportCodeSubmitEnabled = true;
				UI.RecursiveSetVertexAlpha(supportCode_Submit.transform, 1);
				Color tColor = supportCode_SubmitText.color;
				tColor.a = 1;
				supportCode_SubmitText.color = tColor;
			}
		} else {
			if(supportCodeClass.str.Length <= 0) {
				isSupportCodeSubmitEnabled = false;
				UI.RecursiveSetVertexAlpha(supportCode_Submit.transform, 0.5f);
				Color tColor = supportCode_SubmitText.color;
				tColor.a = 0.5f;
				supportCode_SubmitText.color = tColor;
			}
		}
		
		if(Input.GetKeyDown(KeyCode.Escape))
		{SetState(GameState.Settings);}

		if(Input.GetMouseButtonDown(0)) {
			CheckMouseDown(supportCode_Close, 0);
			// Submit is registered only while the field has text, so a dimmed button cannot be
			// pressed.
			if(supportCodeClass.str.Length > 0) {
				CheckMouseDown(supportCode_Submit, 0);
			}
		}

		if(Input.GetMouseButtonUp(0)) {
			bool clicked = false;

			if(CheckMouseUp(supportCode_Close, 0)) {
				// A level unlock changed progress, so the map scene is reloaded with
				// firstLoadedGame set instead of just returning to Settings.
				if(isMapReloadRequired) {
					// reload the map scene to render lock/unlock
					firstLoadedGame = true;
					Application.LoadLevel("map");
				} else {SetState(GameState.Settings);}

				clicked = true;
			} else if(CheckMouseUp(supportCode_Submit, 0)) {
				// Check if the support code field is not empty
				if(supportCodeClass.str.Length > 0) {
					// The timestamp and flag drive the connecting indicator below; the two message
					// lines are blanked so text from an earlier attempt is not left showing while
					// the request runs.
					supportCodeSubmittedAt = Time.time;
					isCodeSubmitted = true;
					
					supportCode_Message1.text = " ";
					supportCode_Message2.text = " ";
	
					string facebookID = SocialManager.Instance.GetUserID(SocialType.FACEBOOK);
					string refundCode = supportCodeClass.str;
					// Success goes to RequestRefundSuccess and any failure to GetConnectionInfo;
					// both callbacks clear isCodeSubmitted.
					StartCoroutine(Connection.RequestRefund(facebookID, refundCode, new Action<string, string, bool, byte, string>(RequestRefundSuccess), new Action<ConnectionStatus, TransactionStatus, string>(GetConnectionInfo)));
	
					clicked = true;
	
					// Starts the first dot step one pipDelta after submission.
					nextPip = Time.time + pipDelta;
				}
			}

			ReleaseButton(clicked);
		}

		// The indicator appears only after a 0.35 s grace period, so a fast reply never flashes
		// it. nPip cycles 0,1,2,3,0 once every pipDelta, giving an empty string, then one, two and
		// three dots.
		if(isCodeSubmitted && (Time.time > supportCodeSubmittedAt + 0.35f)) {
			string pipStr = string.Empty;
			// pipStr is chosen before nPip is advanced, so a new dot count shows from the next
			// frame on.
			switch(nPip) {
				case 1:	pipStr = ".";	break;
				case 2:	pipStr = "..";	break;
				case 3:	pipStr = "...";	break;
			}

			if(Time.time > nextPip) {
				nextPip = Time.time + pipDelta;
				nPip++;

				if(nPip > 3) {nPip = 0;}
			}

			supportCode_Message3.text = Localization.Get("connecting") + pipStr;
		} else {
			// The length check means the line is reset to a single space only once after the
			// request ends, not on every frame.
			if(supportCode_Message3.text.Length > 1) {
				supportCode_Message3.text = " ";
			}
		}
	}

	/// <summary>
	/// Codes flagged infinite are applied straight away; the others need a second ValidateRefund
	/// round trip, which ends in the same ValidateRefundSuccess or GetConnectionInfo callbacks.
	/// </summary>
	private void RequestRefundSuccess(string playerID, string refundCode, bool infiniteCode, byte resourceType, string value) {
		if(infiniteCode) {
			ValidateRefundSuccess(resourceType, value);
		} else {
			StartCoroutine(Connection.ValidateRefund(playerID, refundCode, resourceType, value, new Action<byte, string>(ValidateRefundSuccess), new Action<ConnectionStatus, TransactionStatus, string>(GetConnectionInfo)));
		}
	}

	// Entering a correct refund code validation
	private void ValidateRefundSuccess(byte resourceType, string value) {
		// Clearing the flag stops the connecting indicator, and emptying the field dims the submit
		// button on the next UpdateSupportCode.
		isCodeSubmitted = false;

		supportCode_Message1.text = "<color=#00aa00ff>" + Localization.Get("code_accepted") + "</color>";
		
		supportCodeClass.str = string.Empty;
		
		int valueInt = 0;

		switch(resourceType) {
			case 0:		// Candies
			{
				valueInt = int.Parse(value);
				
				PlayerProfile.AddCurrency(valueInt);
				
				// Picks the singular or plural suffix: 5 uses got_currency2, while 1 (or anything
				// at or below 1) uses got_currency3.
				if(valueInt > 1) {
					supportCode_Message2.text = "<color=#00aa00ff>" + Localization.Get("got_currency1") + " " + valueInt + " " + Localization.Get("got_currency2") + "</color>";
				} else {
					supportCode_Message2.text = "<color=#00aa00ff>" + Localization.Get("got_currency1") + " " + valueInt + " " + Localization.Get("got_currency3") + "</color>";
				}
				
				RefreshDefault();
				break;
			}

			case 1:		// Unlocked number of levels
			{
				valueInt = int.Parse(value);

				supportCode_Message2.text = "<color=#00aa00ff>" + Localization.Get("unlocked_levels") + valueInt + "</color>";
				// Progress is raised only when it does not already exceed the code's value, so a
				// code never lowers progress. Example: progress 10 and value 25 sets progress to
				// 25 and gives levels 0 to 24 three stars each.
				if(PlayerProfile.progress <= valueInt) {
					// Makes the close button reload the map so the new unlocks are drawn.
					isMapReloadRequired = true;
					PlayerProfile.SetProgress(valueInt);
					for(int i = 0; i < valueInt; i++) {
						PlayerProfile.SetStarValue(i, 3, 0);
					}
				}
				break;
			}
			
			case 2:		// Other resources
			{
				// The value has the form key=number, split on the '=' character; for example
				// "level=30" gives key "level" and number 30, handled like resource type 1.
				string[] values = value.Split("="[0]);
				// Keys other than the two cases below only leave the accepted message shown.
				switch(values[0]) {
					case "level":	// reaches to certain level
					{
						valueInt = int.Parse(values[1]);
						
						supportCode_Message2.text = "<color=#00aa00ff>" + Localization.Get("unlocked_levels") + valueInt + "</color>";
						if(PlayerProfile.progress <= valueInt) {
							isMapReloadRequired = true;
							PlayerProfile.SetProgress(valueInt);
							for(int i = 0; i < valueInt; i++) {
								PlayerProfile.SetStarValue(i, 3, 0);
							}
						}
						break;
					}
					
					case "friend1_friend2":
					{
						supportCode_Message2.text = "<color=#00aa00ff>" + "<b>" + ";-)" + "</b>" + "</color>";
						break;
					}
				}
				break;
			}
		}
	}
	
	// Something went wrong when submitting a code
	private void GetConnectionInfo(ConnectionStatus connectionStatus, TransactionStatus transactionStatus, string connectionInfo) {
		// Stops the connecting indicator whatever the failure.
		isCodeSubmitted = false;

		// The second message line shows the no-connection text unless the connection itself
		// reports Success, in which case it becomes a blank space.
		string connectionResult = Localization.Get("no_connection");

		// Connection Statuses
		switch(connectionStatus) {
			case ConnectionStatus.Success:
				connectionResult = " ";
				break;
		}

		// Validate Statuses
		if(connectionStatus == ConnectionStatus.Fail || connectionStatus == ConnectionStatus.CurruptedData) {
			supportCode_Message1.text = "<color=#ff0000ff>" + Localization.Get("code_failed") + "</color>";
			supportCode_Message2.text = "<color=#ff0000ff>" + connectionResult + "</color>";
		} else if(transactionStatus == TransactionStatus.Rejected) {
			supportCode_Message1.text = "<color=#ff0000ff>" + Localization.Get("code_failed") + "</color>";
			supportCode_Message2.text = " ";
		}
	}

	/// <summary>
	/// Runs UpdateSupportCode once right after emptying the field so the submit button is dimmed at
	/// once, using the same path as a frame update.
	/// </summary>
	private void ResetSupportCode() {
		supportCodeClass.str = string.Empty;

		UpdateSupportCode();
	}


	private void UpdateHelpFriends() {
		if(Input.GetKeyDown(KeyCode.Escape))
		{SetState(GameState.Default);}

		if(Input.GetMouseButtonDown(0)) {
			CheckMouseDown(helpFriends_Close, 0);
			CheckMouseDown(helpFriends_Help, 0);
		}

		if(Input.GetMouseButtonUp(0)) {
			bool clicked = false;

			// Both buttons close the dialog; only Help also calls ValidateHelpRequests, and only
			// when the GameManager instance exists.
			if(CheckMouseUp(helpFriends_Close, 0)) {
				SetState(GameState.Default);
				clicked = true;
			} else if(CheckMouseUp(helpFriends_Help, 0)) {
				SetState(GameState.Default);
				clicked = true;
				if(GameManager.Instance != null) {
					GameManager.Instance.ValidateHelpRequests();
				}
			}
			ReleaseButton(clicked);
		}
	}

	private void UpdateBuyLives() {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			// On Escape the lives reminder is queued only when the player tried to play with no
			// lives left; the close and No buttons queue it whenever lives are zero.
			if(didPlayerTryToPlay && PlayerProfile.nLives == 0) {
				PlayerProfile.pesterLives = true;
				PlayerProfile.ResendPester();
			}
			SetState(GameState.Default);
		}

		if(Input.GetMouseButtonDown(0)) {
			CheckMouseDown(buyLives_Close, 0);
			CheckMouseDown(default_PremiumCurrency, 0);
			CheckMouseDown(buyLives_Yes, 0);
			CheckMouseDown(buyLives_No, 0);
		}

		if(Input.GetMouseButtonUp(0)) {
			bool clicked = false;

			if(CheckMouseUp(buyLives_Close, 0)) {
				if(PlayerProfile.nLives == 0) {
					PlayerProfile.pesterLives = true;
					PlayerProfile.ResendPester();
				}
				SetState(GameState.Default);
				clicked = true;
			} else if(CheckMouseUp(default_PremiumCurrency, 0)) {
				SetState(GameState.Currency);
				clicked = true;
			} else if(CheckMouseUp(buyLives_No, 0)) {
				if(PlayerProfile.nLives == 0) {
					PlayerProfile.pesterLives = true;
					PlayerProfile.ResendPester();
				}
				SetState(GameState.Default);
				clicked = true;
			} else if(CheckMouseUp(buyLives_Yes, 0)) {
				// MAX_LIVES minus nLives is read before RestoreLives refills them, so the event
				// records how many lives were bought; with MAX_LIVES 5 and 2 lives left it sends
				// 3.
				if(PlayerProfile.premiumCurrency >= livesCost) {
					PlayerProfile.AddCurrency(-livesCost);

					if(GALDETROAnalytics.Instance != null) {
						try {
							GALDETROAnalytics.Instance.SendLivesRefilledEvent(PlayerProfile.MAX_LIVES - PlayerProfile.nLives, livesCost);
						} catch (Exception ex) {
							Debug.LogWarning("GALDETROAnalytics ERROR! ###########################\n" + (ex != null ? ex.Message : "No exception message"));
						}
					}
					
					PlayerProfile.RestoreLives();

					RefreshDefault();

					// A purchase made from a pre-game dialog returns there with fadeOutMusic set;
					// otherwise the map's default state is shown.
					if(prevState == GameState.PreGame) {
						fadeOutMusic = true;
						clicked = true;
						SetState(GameState.PreGame);
					} else if(prevState == GameState.PreGame2) {
						fadeOutMusic = true;
						clicked = true;
						SetState(GameState.PreGame2);
					} else {
						SetState(GameState.Default);
					}
				} else {
					// Not enough premium currency sends the player to the currency shop instead.
					SetState(GameState.Currency);
				}
				clicked = true;
			}

			ReleaseButton(clicked);
		}
	}

	private void CancelBuyLives() {

	}

	/// <summary>
	/// Same flow as UpdateBuyLives, with two info buttons that open the special-item offer. Here
	/// Escape queues the lives reminder whenever lives are zero, with no check of
	/// didPlayerTryToPlay.
	/// </summary>
	private void UpdateBuyLives2() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			// If the player pressed [ESC]
			// if the current number of lives in the player's bank is 0
			if (PlayerProfile.nLives == 0) {
				// schedule a "Where's my money" notice
				PlayerProfile.pesterLives = true;
				PlayerProfile.ResendPester();
			}
			SetState (GameState.Default);
		}
		if (Input.GetMouseButtonDown (0)) {
			CheckMouseDown (buyLives2_Close, 0);
			CheckMouseDown (default_PremiumCurrency, 0);
			CheckMouseDown (buyLives2_Yes, 0);
			CheckMouseDown (buyLives2_Info, 0);
			CheckMouseDown (buyLives2_Info2, 0);
		}
		if (Input.GetMouseButtonUp (0)) {
			bool clicked = false;
			if (CheckMouseUp (buyLives2_Close, 0)) {
				// If the player pressed the [X] button
				// if the current number of lives in the player's bank is 0
				if (PlayerProfile.nLives == 0) {
					// schedule a "Where's my money" notice
					PlayerProfile.pesterLives = true;
					PlayerProfile.ResendPester();
				}
				SetState (GameState.Default);
				clicked = true;
			} else if (CheckMouseUp (default_PremiumCurrency, 0)) {
				SetState (GameState.Currency);
				clicked = true;
			} else if (CheckMouseUp (buyLives2_Info, 0)) {
				SetState (GameState.BuySpecial);
				clicked = true;
			} else if (CheckMouseUp (buyLives2_Info2, 0)) {
				SetState (GameState.BuySpecial);
				clicked = true;
			} else if (CheckMouseUp (buyLives2_Yes, 0)) {
				// As in UpdateBuyLives, the refill count is sent before RestoreLives, and a
				// purchase returns to the pre-game dialog it came from.
				if (PlayerProfile.premiumCurrency >= livesCost) {
					PlayerProfile.AddCurrency (-livesCost);
					try {
						if (GALDETROAnalytics.Instance != null) {
							try {
								GALDETROAnalytics.Instance.SendLivesRefilledEvent(PlayerProfile.MAX_LIVES - PlayerProfile.nLives, livesCost);
							} catch (Exception ex) {
								Debug.LogWarning("GALDETROAnalytics ERROR! ###########################\n" + (ex != null ? ex.Message : "No exception message"));
							}
						}
					} catch {
					}
					PlayerProfile.RestoreLives ();
					RefreshDefault ();
					if (prevState == GameState.PreGame) {
						fadeOutMusic = true;
						clicked = true;
						SetState (GameState.PreGame);
					} else if (prevState == GameState.PreGame2) {
						fadeOutMusic = true;
						clicked = true;
						SetState (GameState.PreGame2);
					} else {
						SetState (GameState.Default);
					}
				} else {
					SetState (GameState.Currency);
				}
				clicked = true;
			}
			ReleaseButton (clicked);
		}
	}

	/// <summary>
	/// returnToDefault is a one-shot flag: when set, leaving the dialog goes to Default and clears
	/// it; otherwise the player goes back to BuyLives2.
	/// </summary>
	private void UpdateBuySpecial() {
		if(Input.GetKeyDown(KeyCode.Escape)) {
			if(returnToDefault) {
				returnToDefault = false;
				SetState(GameState.Default);
			} else
			{SetState(GameState.BuyLives2);}
		}

		if(Input.GetMouseButtonDown(0)) {
			CheckMouseDown(buySpecial_Close, 0);
			CheckMouseDown(buySpecial_Yes, 0);
		}

		if(Input.GetMouseButtonUp(0)) {
			bool clicked = false;

			if(CheckMouseUp(buySpecial_Close, 0)) {
				if(returnToDefault) {
					returnToDefault = false;
					SetState(GameState.Default);
				} else {
					SetState(GameState.BuyLives2);
					clicked = true;
				}
			} else if(CheckMouseUp(buySpecial_Yes, 0)) {
				clicked = true;

				// item selects the product: 0 buys one item and both 1 and 2 buy the other; any
				// other value buys nothing. lastItemName is set before PerformIAP, so the
				// localized name is in place when the purchase runs.
				switch(item) {
					case 0:		// Sidekick Spike
					{
						GameManager.Instance.lastItemName = Localization.Get("sidekick_spike");
						PerformIAP("Sidekick Spike");
						break;
					}

					case 1:
					case 2:		// Dr. Woodstock
					{
						GameManager.Instance.lastItemName = Localization.Get("dr_woodstock");
						PerformIAP("Dr. Woodstock");
						break;
					}
				}
			}

			ReleaseButton(clicked);
		}
	}

	private void UpdateResetGame() {
		if(Input.GetKeyDown(KeyCode.Escape))
		{SetState(GameState.Settings);}

		if(Input.GetMouseButtonDown(0)) {
			CheckMouseDown(resetGame_Close, 0);
			CheckMouseDown(resetGame_Yes, 0);
			CheckMouseDown(resetGame_No, 0);
		}

		if(Input.GetMouseButtonUp(0)) {
			bool clicked = false;

			if(CheckMouseUp(resetGame_Close, 0)) {
				SetState(GameState.Settings);
				clicked = true;
			} else if(CheckMouseUp(resetGame_No, 0)) {
				SetState(GameState.Settings);
				clicked = true;
			} else if(CheckMouseUp(resetGame_Yes, 0)) {
				// Both first-time flags are set so the reloaded map scene starts as on a first
				// launch after PlayerProfile.ResetGame.
				firstEnteredMap = true;
				firstLoadedGame = true;
				PlayerProfile.ResetGame();

				// fix a bug where zooming far away wont reveal a fog of war.
				Camera.main.farClipPlane = 11;

				// Clearing the last played map index means the reloaded map does not point to a
				// map from the erased progress.
				lastPlayedMapIndex = -1;
				ReloadMap();
				clicked = true;
			}
			ReleaseButton(clicked);
		}
	}

	private void ReloadMap() {
		Application.LoadLevel("map");
	}

	/// <summary>
	/// The isPreGame2 flag chooses which of the two pre-game dialogs' booster icons are updated.
	/// Each selected booster has its highlight shown and the SineScaleCandyLossy pulse on the
	/// icon's parent turned on; with delay at or below 0 each pulse is set straight to its flag,
	/// while a positive delay only turns pulses on.
	/// </summary>
	private void SetupBoosters(float delay) {
		if(isPreGame2) {
			preGame2_BoosterStripesHighlight.SetActive(PlayerProfile.booster1);
			preGame2_BoosterPoppingHighlight.SetActive(PlayerProfile.booster2);
			preGame2_BoosterSwirlHighlight.SetActive(PlayerProfile.booster3);
		} else {
			preGame_BoosterStripesHighlight.SetActive(PlayerProfile.booster1);
			preGame_BoosterPoppingHighlight.SetActive(PlayerProfile.booster2);
			preGame_BoosterSwirlHighlight.SetActive(PlayerProfile.booster3);
		}

		if(delay <= 0) {
			if(isPreGame2) {
				preGame2_BoosterStripes.transform.parent.gameObject.GetComponent<SineScaleCandyLossy>().enabled = PlayerProfile.booster1;
				preGame2_BoosterPopping.transform.parent.gameObject.GetComponent<SineScaleCandyLossy>().enabled = PlayerProfile.booster2;
				preGame2_BoosterSwirl.transform.parent.gameObject.GetComponent<SineScaleCandyLossy>().enabled = PlayerProfile.booster3;
			} else {
				preGame_BoosterStripes.transform.parent.gameObject.GetComponent<SineScaleCandyLossy>().enabled = PlayerProfile.booster1;
				preGame_BoosterPopping.transform.parent.gameObject.GetComponent<SineScaleCandyLossy>().enabled = PlayerProfile.booster2;
				preGame_BoosterSwirl.transform.parent.gameObject.GetComponent<SineScaleCandyLossy>().enabled = PlayerProfile.booster3;
			}
		} else {
			if(isPreGame2) {
				if(PlayerProfile.booster1) {
					preGame2_BoosterStripes.transform.parent.gameObject.GetComponent<SineScaleCandyLossy>().enabled = true;
				}
				if(PlayerProfile.booster2) {
					preGame2_BoosterPopping.transform.parent.gameObject.GetComponent<SineScaleCandyLossy>().enabled = true;
				}
				if(PlayerProfile.booster3) {
					preGame2_BoosterSwirl.transform.parent.gameObject.GetComponent<SineScaleCandyLossy>().enabled = true;
				}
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
		}

		// Unselected boosters have their pulse turned off and their icon scale set back to one, so
		// an icon stopped mid-pulse does not stay enlarged.
		if(isPreGame2) {
			if(!PlayerProfile.booster1) {
				preGame2_BoosterStripes.transform.parent.gameObject.GetComponent<SineScaleCandyLossy>().enabled = false;
				preGame2_BoosterStripes.transform.localScale = Vector3.one;
			}
			if(!PlayerProfile.booster2) {
				preGame2_BoosterPopping.transform.parent.gameObject.GetComponent<SineScaleCandyLossy>().enabled = false;
				preGame2_BoosterPopping.transform.localScale = Vector3.one;
			}
			if(!PlayerProfile.booster3) {
				preGame2_BoosterSwirl.transform.parent.gameObject.GetComponent<SineScaleCandyLossy>().enabled = false;
				preGame2_BoosterSwirl.transform.localScale = Vector3.one;
			}
		} else {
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
	}

	/// <summary>
	/// Moves the premium-currency button and its text in depth, setting both the portrait and
	/// landscape positions so the choice survives a rotation. The text is always placed 0.01 (or
	/// 0.001) further toward negative z than its button: -1.02 against -1.01 when highlighted,
	/// -0.901 against -0.9 otherwise.
	/// </summary>
	private void HighlightCurrency(bool result) {
		UIElement tui = default_PremiumCurrency.transform.parent.GetComponent<UIElement>();

		if(result) {
			tui.screenPos.z = -1.01f;
			tui.landscapeScreenPos.z = -1.01f;
			tui.UpdateUI();

			tui = default_PremiumCurrencyText.GetComponent<UIElement>();
			tui.screenPos.z = -1.02f;
			tui.landscapeScreenPos.z = -1.02f;
			tui.UpdateUI();
		} else {
			tui.screenPos.z = -0.9f;
			tui.landscapeScreenPos.z = -0.9f;
			tui.UpdateUI();

			tui = default_PremiumCurrencyText.GetComponent<UIElement>();
			tui.screenPos.z = -0.901f;
			tui.landscapeScreenPos.z = -0.901f;
			tui.UpdateUI();
		}
	}

	/// <summary>
	/// With result true this fills and shows the booster popup for itemType 1, 2 or 3 (one booster
	/// each) and highlights the currency counter; with false it removes the highlight and hides the
	/// popup.
	/// </summary>
	private void EnableBuyBooster(bool result) {
		HighlightCurrency(result);

		if(result) {
			buyBooster_BuyPack.text = Localization.Get("buy_pack_of_3_for");
			
			darkenBackground.FadeIn(true);
			
			buyBooster_PremiumCurrencyText.text = "" + Localization.Get(PlayerProfile.premiumCurrency);
	
			switch(itemType) {
				case 1:		// Stripes
				{
					// Title size and line spacing are tuned per language for each booster, and any
					// other language uses size 1 and spacing 1.0.
					switch(Localization.prefix) {
					case "de":
					case "es":
						buyBooster_Title.characterSize = 0.8f;
						buyBooster_Title.lineSpacing = 1.4f;
						break;
					default:
						buyBooster_Title.characterSize = 1;
						buyBooster_Title.lineSpacing = 1.0f;
						break;
					}
					
					buyBooster_Description.text = Localization.Get("striped_desc");
					buyBooster_Title.text = Localization.Get("striped");
					buyBooster_Price.text = "" + boosterPrice;
					
					// Only the pack picture for the chosen booster stays active.
					buyBooster_Pack1.SetActive(true);
					buyBooster_Pack2.SetActive(false);
					buyBooster_Pack3.SetActive(false);
					break;
				}
	
				case 2:		// Popping
				{
					switch(Localization.prefix) {
					case "fr":
					case "it":
						buyBooster_Title.characterSize = 0.8f;
						buyBooster_Title.lineSpacing = 1.4f;
						break;
					case "es":
						buyBooster_Title.characterSize = 0.75f;
						buyBooster_Title.lineSpacing = 1.5f;
						break;
					default:
						buyBooster_Title.characterSize = 1;
						buyBooster_Title.lineSpacing = 1.0f;
						break;
					}
					
					buyBooster_Description.text = Localization.Get("popping_desc");
					buyBooster_Title.text = Localization.Get("popping");
					buyBooster_Price.text = "" + boosterPrice;
					
					buyBooster_Pack1.SetActive(false);
					buyBooster_Pack2.SetActive(true);
					buyBooster_Pack3.SetActive(false);
					break;
				}
	
				case 3:		// Rainbow Swirl
				{
					switch(Localization.prefix) {
					case "fr":
						buyBooster_Title.characterSize = 0.7f;
						buyBooster_Title.lineSpacing = 1.7f;
						break;
					case "de":
						buyBooster_Title.characterSize = 0.8f;
						buyBooster_Title.lineSpacing = 1.4f;
						break;
					default:
						buyBooster_Title.characterSize = 1;
						buyBooster_Title.lineSpacing = 1.0f;
						break;
					}
					
					buyBooster_Description.text = Localization.Get("rainbow_swirl_desc");
					buyBooster_Title.text = Localization.Get("rainbow_swirl");
					buyBooster_Price.text = "" + boosterPrice;
					
					buyBooster_Pack1.SetActive(false);
					buyBooster_Pack2.SetActive(false);
					buyBooster_Pack3.SetActive(true);
					break;
				}
			}
	
			UIElement ui = buyBooster_Title.GetComponent<UIElement>();
			// A title that wraps onto two or more lines uses margin 348 instead of 331, and
			// isInPosition is cleared so UpdateUI places it again with the new margin.
			if(buyBooster_Title.text.Split('\n').Length > 1) {
				ui.marginY = 348;
				ui.landscapeMarginY = 348;
			} else {
				ui.marginY = 331;
				ui.landscapeMarginY = 331;
			}
			ui.isInPosition = false;
			ui.UpdateUI();
			buyBooster_Title.RebuildText(false);
			buyBooster_Price.RebuildText(false);
		}
		
		if(result) {
			// The show animation starts 0.25 s later through Invoke. Hiding runs only when the
			// popup is active in the hierarchy, so closing an already hidden popup does not play
			// the hide animation.
			buyBooster.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.25f);
		} else if(buyBooster.activeInHierarchy) {
			buyBooster.GetComponent<BouncePopAnimationLossy>().AnimateHide();
		}
	}
}
