/*
 * Drives the map screen's menu panels. Each Enable method takes a show flag; when showing, it
 * fills the panel's texts from Localization and either starts its pop animation or activates it
 * after a short Invoke delay, and when hiding it reverses that. The Update methods poll Escape and
 * left-button input and move between GameState values through SetState. The panels share the item
 * field, which picks the offer a buy panel shows, and darkenBackground. Restoring purchases runs
 * in steps: RestorePurchases saves and zeroes the owned items, then GameManager calls back
 * CheckPurchases on success or RestorePurchasesFail on failure, which puts the saved values back.
 */
using UnityEngine;
using System;

public partial class MapButtons : MonoBehaviour 
{
	//=================================================================
	// Default super methods
	//=================================================================
	// Actions
	void EnableSettings( bool result )
	{
		// This first block only fills texts and sets toggles; the show or hide animation is
		// handled in the second block below, which also runs when result is false.
		if( result ) 
		{
			// hide language, about us and sound/music buttons
			if( PlayerProfile.isLocalizationEnabled == false )
			{
				// With localization off, the language button is pushed far aside (margin 2000) and
				// deactivated. The info, sound and music buttons are re-spaced at margins 135, 3
				// and -131 to close the gap, and each gets the same rotation after UpdateUI.
				UIElement uie = settings_Languages.transform.parent.GetComponent<UIElement>();
				uie.marginX = 2000;
				uie.landscapeMarginX = 2000;
				uie.UpdateUI();
				uie.gameObject.SetActive( false );

				uie = settings_Info.transform.parent.GetComponent<UIElement>();
				uie.marginX = 135;
				uie.landscapeMarginX = 135;
				uie.UpdateUI();
				uie.transform.localRotation = Quaternion.Euler( 90.0f, 180.0f, 0.0f );

				uie = settings_Sound.transform.GetComponent<UIElement>();
				uie.marginX = 3;
				uie.landscapeMarginX = 3;
				uie.UpdateUI();
				uie.transform.localRotation = Quaternion.Euler( 90.0f, 180.0f, 0.0f );

				uie = settings_Music.transform.GetComponent<UIElement>();
				uie.marginX = -131;
				uie.landscapeMarginX = -131;
				uie.UpdateUI();
				uie.transform.localRotation = Quaternion.Euler( 90.0f, 180.0f, 0.0f );
			}

			// The reset-game button carries the restore-purchases label; its click in
			// UpdateSettings leads to RestorePurchases.
			settings_ResetGameText.text = Localization.Get( "restore_purchases" );
			// The social button label follows the connection state at the moment of opening, so it
			// reads log out only while GameManager reports a connection.
			if( GameManager.Instance != null && GameManager.Instance.IsConnected() == true )
			{
				settings_FacebookText.text = Localization.Get( "log_out" );
			}
			else
			{
				settings_FacebookText.text = Localization.Get( "log_in" );
			}
			settings_SupportCodeText.text = Localization.Get( "support_code" );
			settings_LegalText.text = Localization.Get( "legal" );
			settings_Title.text = Localization.Get("settings").ToUpper();
			settings_Title.RebuildText(false);

			darkenBackground.FadeIn( true );
			
			// The button state is the inverse of the volume: while music is audible the button
			// component is disabled and its first child's renderer is shown, and at volume 0 it is
			// the reverse. Sound below follows the same rule.
			if( PlayerProfile.musicVolume > 0 )
			{
				settings_Music.enabled = false;
				settings_Music.transform.GetChild(0).gameObject.renderer.enabled = true;
			}
			else 
			{
				settings_Music.enabled = true;
				settings_Music.transform.GetChild(0).gameObject.renderer.enabled = false;
			}
			
			if( PlayerProfile.soundVolume > 0 )
			{
				settings_Sound.enabled = false;
				settings_Sound.transform.GetChild(0).gameObject.renderer.enabled = true;
			}
			else 
			{
				settings_Sound.enabled = true;
				settings_Sound.transform.GetChild(0).gameObject.renderer.enabled = false;
			}
			
			// Exactly one flag is shown for each known prefix, using indexes 0 de, 1 es, 2 fr, 3
			// it, 4 en and 5 pt; an unknown prefix leaves the flags as they were.
			switch( Localization.prefix )
			{
				case "en":
				{
					settings_Flags[0].SetActive( false );
					settings_Flags[1].SetActive( false );
					settings_Flags[2].SetActive( false );
					settings_Flags[3].SetActive( false );
					settings_Flags[4].SetActive( true );
					settings_Flags[5].SetActive( false );
					break;
				}
				case "fr":
				{
					settings_Flags[0].SetActive( false );
					settings_Flags[1].SetActive( false );
					settings_Flags[2].SetActive( true );
					settings_Flags[3].SetActive( false );
					settings_Flags[4].SetActive( false );
					settings_Flags[5].SetActive( false );
					break;
				}
				case "it":
				{
					settings_Flags[0].SetActive( false );
					settings_Flags[1].SetActive( false );
					settings_Flags[2].SetActive( false );
					settings_Flags[3].SetActive( true );
					settings_Flags[4].SetActive( false );
					settings_Flags[5].SetActive( false );
					break;
				}
				case "de":
				{
					settings_Flags[0].SetActive( true );
					settings_Flags[1].SetActive( false );
					settings_Flags[2].SetActive( false );
					settings_Flags[3].SetActive( false );
					settings_Flags[4].SetActive( false );
					settings_Flags[5].SetActive( false );
					break;
				}
				case "es":
				{
					settings_Flags[0].SetActive( false );
					settings_Flags[1].SetActive( true );
					settings_Flags[2].SetActive( false );
					settings_Flags[3].SetActive( false );
					settings_Flags[4].SetActive( false );
					settings_Flags[5].SetActive( false );
					break;
				}
				case "pt":
				{
					settings_Flags[0].SetActive( false );
					settings_Flags[1].SetActive( false );
					settings_Flags[2].SetActive( false );
					settings_Flags[3].SetActive( false );
					settings_Flags[4].SetActive( false );
					settings_Flags[5].SetActive( true );
					break;
				}
			}
		}

		if( result ) 
		{
			// StartAnimation is delayed by 0.25 s. Hiding runs only while the panel is active in
			// the hierarchy, so closing a panel that was never opened does nothing.
			settings.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.25f);
		}
		else if( settings.activeInHierarchy == true ) 
		{
			settings.GetComponent<BouncePopAnimationLossy>().AnimateHide();
		}
	}

	/// <summary>
	/// The legal, support-code and info panels have no pop animation: they are activated 0.125 s
	/// after opening and deactivated 0.25 s after closing, through the Open and Close helpers.
	/// </summary>
	void EnableLegal( bool result )
	{
		if( result ) 
		{
			legal_Title.text = Localization.Get("legal_title").ToUpper();
			legal_PrivacyPolicyText.text = Localization.Get("privacy_policy");
			legal_TermsOfUseText.text = Localization.Get("terms_of_use");
			legal_Title.RebuildText(false);
			Invoke("OpenLegal", 0.125f);
		}
		else if( legal.activeInHierarchy == true ) 
		{
			Invoke("CloseLegal", 0.25f);
		}
	}

	void EnableSupportCode( bool result )
	{
		if( result ) 
		{
			supportCode_SubmitText.text = Localization.Get( "submit" );
			supportCode_Title.text = Localization.Get( "enter_code" );
			supportCode_Title.RebuildText(false);
			
			// Each opening clears the submitted flag and sets both message lines to a single
			// space, so the result of an earlier code is not shown again.
			isCodeSubmitted = false;
			supportCode_Message1.text = " ";
			supportCode_Message2.text = " ";
			
			Invoke("OpenSupportCode", 0.125f);
		}
		else if( supportCode.activeInHierarchy == true ) 
		{
			Invoke("CloseSupportCode", 0.25f);
		}
	}

	void OpenLegal()
	{
		legal.SetActive(true);
	}
	void CloseLegal()
	{
		legal.SetActive(false);
	}

	//====================================
	void OpenSupportCode()
	{
		supportCode.SetActive(true);
	}
	void CloseSupportCode()
	{
		supportCode.SetActive(false);
	}

	void EnableLanguages( bool result )
	{
		if( result ) 
		{
			language.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.25f);

			SetupLanguages();
		}
		else if( language.activeInHierarchy == true ) 
		{
			language.GetComponent<BouncePopAnimationLossy>().AnimateHide();
		}
	}
	
	void EnableInfo( bool result )
	{
		if( result ) 
		{
			info_Title.text = Localization.Get("about_us");
			info_Title.RebuildText(false);
			
			Invoke("OpenInfo", 0.125f);
		}
		else if( info.activeInHierarchy == true ) 
		{
			Invoke("CloseInfo", 0.25f);
		}
	}

	void EnableResetGame( bool result )
	{
		if( result ) 
		{
			// French gets a smaller title (size 0.8, spacing 0.9); every other prefix resets both
			// to 1.0, so switching away from French restores the default.
			switch (Localization.prefix)
			{
			case "fr" :
				{
					resetGame_Title.characterSize = 0.8f;
					resetGame_Title.lineSpacing = 0.9f;
					break;
				}
			default:
				{
					resetGame_Title.characterSize = 1.0f;
					resetGame_Title.lineSpacing = 1.0f;
					break;
				}
			}
			resetGame_WarningText.text = Localization.Get( "reset_game_warning" );
			resetGame_Title.text = Localization.Get( "reset_game_title" ).ToUpper();
			resetGame_Title.RebuildText(false);
			resetGame.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.25f);
		}
		else if( resetGame.activeInHierarchy == true )
		{
			resetGame.GetComponent<BouncePopAnimationLossy>().AnimateHide();
		}
	}
	
	//====================================
	void OpenInfo()
	{
		info.SetActive(true);
	}
	void CloseInfo()
	{
		info.SetActive(false);
	}

	void EnableBuyLives( bool result )
	{
		// Without at least one itemSpike, this offer is redirected: state is rewound to prevState
		// and BuyLives2 is shown instead. The method returns before any currency highlight or text
		// is set.
		if( result == true && PlayerProfile.itemSpike < 1 )
		{
			state = prevState;
			SetState(GameState.BuyLives2);
			return;
		}

		HighlightCurrency( result );

		if( result == true ) 
		{
			darkenBackground.FadeIn( true );
			
			// item selects the offer. 0 shows the lives refill priced by
			// PlayerProfile.GetLivesCost and stores that price in livesCost; 1 and 2 show a fixed
			// cost of 5 and leave livesCost unchanged; any other value keeps the previous texts.
			switch( item )
			{
			case 0 :
				{
					buyLives_Title.text = Localization.Get( "buy_more_lives" );
					buyLives_RefillLifeBar.text = Localization.Get( "refill_lives_for" );
					
					livesCost = PlayerProfile.GetLivesCost();
					buyLives_Cost.text = "" + livesCost;
					break;
				}
			case 1 :
				{
					buyLives_Title.text = Localization.Get( "extra_time" );
					buyLives_RefillLifeBar.text = Localization.Get( "buy_15_seconds" );
					buyLives_Cost.text = "" + 5;
					break;
				}
			case 2 :
				{
					buyLives_Title.text = Localization.Get( "extra_moves" );
					buyLives_RefillLifeBar.text = Localization.Get( "buy_5_moves" );
					buyLives_Cost.text = "" + 5;
					break;
				}
			}
			
			buyLives_Cost.RebuildText(false);
			buyLives_Title.RebuildText(false);
			buyLives_Title.GetComponent<AutoWrap>().Apply(false);
			
			buyLives.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.25f);
		}
		else if( buyLives.activeInHierarchy == true ) 
		{
			buyLives.GetComponent<BouncePopAnimationLossy>().AnimateHide();
		}
	}

	void EnableBuyLives2( bool result )
	{
		HighlightCurrency( result );

		if( result == true ) 
		{
			darkenBackground.FadeIn( true );
			
			switch( item )
			{
			// These are the same three offers as in EnableBuyLives, each with an added blue
			// description, and the texts here are rebuilt with true.
			case 0 :
				{
					buyLives2_Title.text = Localization.Get( "buy_more_lives" );
					buyLives2_RefillLifeBar.text = Localization.Get( "refill_lives_for" );
					buyLives2_DescBlue.text = Localization.Get( "spike_desc3" );
					
					livesCost = PlayerProfile.GetLivesCost();
					buyLives2_Cost.text = "" + livesCost;
					break;
				}
			case 1 :
				{
					buyLives2_Title.text = Localization.Get( "extra_time" );
					buyLives2_RefillLifeBar.text = Localization.Get( "buy_15_seconds" );
					buyLives2_Cost.text = "" + 5;
					buyLives2_DescBlue.text = Localization.Get( "woodstock_desc4" );
					break;
				}
			case 2 :
				{
					buyLives2_Title.text = Localization.Get( "extra_moves" );
					buyLives2_RefillLifeBar.text = Localization.Get( "buy_5_moves" );
					buyLives2_Cost.text = "" + 5;
					buyLives2_DescBlue.text = Localization.Get( "woodstock_desc3" );
					break;
				}
			}
			
			buyLives2_ButtonText.text = Localization.Get( "info" );
			buyLives2_Cost.RebuildText(true);
			buyLives2_Title.RebuildText(true);
			buyLives2_Title.GetComponent<AutoWrap>().Apply(false);
			
			buyLives2.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.25f);
		}
		else if( buyLives2.activeInHierarchy == true ) 
		{
			buyLives2.GetComponent<BouncePopAnimationLossy>().AnimateHide();
		}
	}

	void EnableBuySpecial( bool result )
	{
		if( result == true ) 
		{
			// Any map drag in progress is cleared and global animation pause is lifted before the
			// offer shows, so a drag started earlier does not carry on under the panel.
			mapManager.m_dragging = false;
			AnimationManager.globalPause = false;
			mapManager.m_dragValue = 0.0f;

			darkenBackground.FadeIn( true );
			
			switch( item )
			{
			case 0 :
				{
					buySpecial_Title.text = Localization.Get( "buy_spike" );
					buySpecial_DescBlue.text = Localization.Get( "spike_desc" );
					buySpecial_DescRed.text = Localization.Get( "spike_desc2" );
					// The button shows the price GameManager returns for the named bundle; items 1
					// and 2 fill identical texts and price.
					buySpecial_ButtonText.text = GameManager.Instance.GetBundlePrice( "Sidekick Spike" );
					break;
				}
			case 1 :
				{
					buySpecial_Title.text = Localization.Get( "buy_woodstock" );
					buySpecial_DescBlue.text = Localization.Get( "woodstock_desc" );
					buySpecial_DescRed.text = Localization.Get( "woodstock_desc2" );
					buySpecial_ButtonText.text = GameManager.Instance.GetBundlePrice( "Dr. Woodstock" );
					break;
				}
			case 2 :
				{
					buySpecial_Title.text = Localization.Get( "buy_woodstock" );
					buySpecial_DescBlue.text = Localization.Get( "woodstock_desc" );
					buySpecial_DescRed.text = Localization.Get( "woodstock_desc2" );
					buySpecial_ButtonText.text = GameManager.Instance.GetBundlePrice( "Dr. Woodstock" );
					break;
				}
			}
			buySpecial_DescRed.RebuildText(true);
			buySpecial_DescRed.GetComponent<AutoWrap>().Apply(false);
			buySpecial_Title.GetComponent<AutoWrap>().Apply(false);
				
			buySpecial.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.25f);
		}
		else if( buySpecial.activeInHierarchy == true ) 
		{
			buySpecial.GetComponent<BouncePopAnimationLossy>().AnimateHide();
		}
	}

	void EnableHelpFriends( bool result )
	{
		if( result == true ) 
		{
			// CancelInvoke on each panel's BouncePopAnimationLossy drops any pending
			// StartAnimation scheduled through it. The panel is then deactivated, so none of these
			// can pop up over the help panel.
			mapBlocker.GetComponent<BouncePopAnimationLossy>().CancelInvoke();
			mapBlocker.SetActive( false );
			clueDiscovered.GetComponent<BouncePopAnimationLossy>().CancelInvoke();
			clueDiscovered.SetActive( false );
			preGame.GetComponent<BouncePopAnimationLossy>().CancelInvoke();
			preGame.SetActive( false );
			preGame2.GetComponent<BouncePopAnimationLossy>().CancelInvoke();
			preGame2.SetActive( false );
			
			switch (Localization.prefix)
			{
			// German gets a smaller title with wider spacing (0.75 and 1.5); every other prefix
			// resets both to 1.0.
			case "de" :
				{
					helpFriends_Title.characterSize = 0.75f;
					helpFriends_Title.lineSpacing = 1.5f;
					break;
				}
			default:
				{
					helpFriends_Title.characterSize = 1.0f;
					helpFriends_Title.lineSpacing = 1.0f;
					break;
				}
			}
			helpFriends_FindTheClues.text = Localization.Get( "find_the_clues" );
			helpFriends_HelpText.text = Localization.Get( "help_button" );
			helpFriends_HelpText.RebuildText(false);
			
			helpFriends_Title.text = Localization.Get( "help_your_friends" );
			helpFriends_Title.RebuildText(false);
			darkenBackground.FadeIn( true );
			
			// The slots are filled before the pop animation is scheduled, so they are ready when
			// the panel appears.
			SetHelpFriendsData();

			helpFriends.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.25f);
		}
		else if( helpFriends.activeInHierarchy == true ) 
		{
			helpFriends.GetComponent<BouncePopAnimationLossy>().AnimateHide();
		}
	}

	public void SetHelpFriendsData()
	{
		if( GameManager.Instance != null )
		{
			string track1_request = string.Empty;
			string track2_request = string.Empty;
			string track3_request = string.Empty;

			SocialUserData track1_data = null;
			SocialUserData track2_data = null;
			SocialUserData track3_data = null;
			Vector3 bigscale = new Vector3( 1.25f, 1.25f, 1.25f );

			// Each track comes back as a friend record and a request string through the ref pairs;
			// a null record hides that slot below.
			GameManager.Instance.GetHelpRequestsData( ref track1_data, ref track1_request, ref track2_data, ref track2_request, ref track3_data, ref track3_request );

			int[] track_order;
			// Random.Range with int bounds returns 0 to 3, which picks one of the listed
			// orderings; track_order[k] is the offset added to track k+1's clue.
			switch( UnityEngine.Random.Range( 0, 4 ) )
			{
			case 0 :
			{
				track_order = new int[]{ 0, 1, 2 };
				break;
			}
			case 1 :
			{
				track_order = new int[]{ 1, 0, 2 };
				break;
			}
			case 2 :
			{
				track_order = new int[]{ 1, 2, 0 };
				break;
			}
			case 3 :
			{
				track_order = new int[]{ 2, 0, 1 };
				break;
			}
			default :
			{
				track_order = new int[]{ 2, 1, 0 };
					break;
				}
			}

			// The clue index is the request number minus 30, integer-divided by 15, times 3, plus
			// the track's offset. For example, request "75" with offset 2 gives (75-30)/15 = 3,
			// then 3*3+2 = 11. An empty request gives 0, and a non-numeric one makes
			// Convert.ToInt32 throw.
			int clue1 = track1_request != string.Empty ? (Mathf.RoundToInt( (Convert.ToInt32(track1_request) - 30) / 15 ) * 3 + track_order[0]) : 0;
			int clue2 = track2_request != string.Empty ? (Mathf.RoundToInt( (Convert.ToInt32(track2_request) - 30) / 15 ) * 3 + track_order[1]) : 0;
			int clue3 = track3_request != string.Empty ? (Mathf.RoundToInt( (Convert.ToInt32(track3_request) - 30) / 15 ) * 3 + track_order[2]) : 0;

			if( track1_data != null )
			{
				// The face mesh is set from the FaceAtlas on SocialManager, keyed by the friend's
				// m_id. The GO1 container may be null and is checked before each use.
				SocialManager.Instance.GetComponent<FaceAtlas>().SetMesh( helpFriends_Face1.gameObject, track1_data.m_id, true );
				helpFriends_Name1.text = track1_data.FirstName;
				if( helpFriends_GO1 != null )
				{
					helpFriends_GO1.SetActive( true );
				}
				// Every clue child is toggled so that only index clue1 stays active; an index at
				// or past childCount leaves all of them hidden.
				for( int i = 0; i < helpFriends_Clue1.transform.childCount; i++ )
				{
					helpFriends_Clue1.transform.GetChild( i ).gameObject.SetActive( i == clue1 );
				}
			}
			else if( helpFriends_GO1 != null )
			{
				helpFriends_GO1.SetActive( false );
			}

			// The second and third slots are filled exactly like the first, each with its own clue
			// index.
			if( track2_data != null )
			{
				SocialManager.Instance.GetComponent<FaceAtlas>().SetMesh( helpFriends_Face2.gameObject, track2_data.m_id, true );
				helpFriends_Name2.text = track2_data.FirstName;
				if( helpFriends_GO2 != null )
				{
					helpFriends_GO2.SetActive( true );
				}
				for( int i = 0; i < helpFriends_Clue2.transform.childCount; i++ )
				{
					helpFriends_Clue2.transform.GetChild( i ).gameObject.SetActive( i == clue2 );
				}
			}
			else if( helpFriends_GO2 != null )
			{
				helpFriends_GO2.SetActive( false );
			}

			if( track3_data != null )
			{
				SocialManager.Instance.GetComponent<FaceAtlas>().SetMesh( helpFriends_Face3.gameObject, track3_data.m_id, true );
				helpFriends_Name3.text = track3_data.FirstName;
				if( helpFriends_GO3 != null )
				{
					helpFriends_GO3.SetActive( true );
				}
				for( int i = 0; i < helpFriends_Clue3.transform.childCount; i++ )
				{
					helpFriends_Clue3.transform.GetChild( i ).gameObject.SetActive( i == clue3 );
				}
			}
			else if( helpFriends_GO3 != null )
			{
				helpFriends_GO3.SetActive( false );
			}
		}
	}

	/// <summary>
	/// This is the yes callback of the disconnect popup shown from UpdateSettings.
	/// </summary>
	void Disconnect()
	{
		GameManager.Instance.SocialDisconnect( SocialType.FACEBOOK );
	}

	void UpdateSettings()
	{
		// Escape leaves settings for TitleScreen, the same as the close button.
		if( Input.GetKeyDown( KeyCode.Escape ) )
		{
			SetState( GameState.TitleScreen );
		}

		// Press and release are checked separately: CheckMouseDown runs for each button on
		// button-down. On button-up, the first matching CheckMouseUp wins, and ReleaseButton is
		// then called after every release with the sound flag.
		if( Input.GetMouseButtonDown( 0 ) == true )
		{
			CheckMouseDown( settings_Close, 0 );
			CheckMouseDown( settings_ResetGame, 0 );
			CheckMouseDown( settings_Facebook, 0 );
			CheckMouseDown( settings_SupportCode, 0 );
			CheckMouseDown( settings_Legal, 0 );
			CheckMouseDown( settings_Music, 0 );
			CheckMouseDown( settings_Sound, 0 );
			CheckMouseDown( settings_Info, 0 );
			// The languages button registers a press only when localization is on, which matches
			// its removal from the layout in EnableSettings.
			if( PlayerProfile.isLocalizationEnabled == true )
			{
				CheckMouseDown( settings_Languages, 0 );
			}
		}
		if( Input.GetMouseButtonUp( 0 ) )
		{
			bool sound = false;
			
			if( CheckMouseUp( settings_Close, 0, true ) == true )
			{
				sound = true;
				SetState( GameState.TitleScreen );
			}
			else if( CheckMouseUp( settings_ResetGame, 0, true ) == true )
			{
				// Restore Previous Purchases 
				SetState( GameState.Default );
				// The restore path leaves the state at None and hides settings at once, without
				// the hide animation. RestorePurchases then runs 0.25 s later and sets state
				// Default itself.
				state = GameState.None;

				settings.SetActive(false);
				Invoke("RestorePurchases", 0.25f);
			}
			else if( CheckMouseUp( settings_Facebook, 0, true ) == true )
			{
				sound = true;
				// isLoggedIntoFacebook is flipped on every tap, whichever branch is then taken.
				isLoggedIntoFacebook = !isLoggedIntoFacebook;

				// Connected users get a yes/no popup whose yes runs Disconnect, and others start a
				// connect; both cases then leave for TitleScreen.
				if( GameManager.Instance != null && GameManager.Instance.IsConnected() == true )
				{
					if( GameManager.Instance != null )
					{
						GameManager.Instance.ShowYesNoPopup( Localization.Get( "facebook_disconnect_title" ), Localization.Get( "facebook_disconnect_message" ), Disconnect, null );
					}
				}
				else
				{
					if( GameManager.Instance != null )
					{
						GameManager.Instance.SocialConnect( SocialType.FACEBOOK );
					}
				}
				SetState( GameState.TitleScreen );
			}
			else if( CheckMouseUp( settings_SupportCode, 0, true ) == true )
			{
				sound = true;
				SetState( GameState.SupportCode );
			}
			else if( CheckMouseUp( settings_Legal, 0, true ) == true )
			{
				sound = true;
				SetState( GameState.Legal );
			}
			else if( CheckMouseUp( settings_Music, 0, true ) == true )
			{
				// The music, sound, info and language buttons leave sound false.
				ToggleMusic( true );
			}
			else if( CheckMouseUp( settings_Sound, 0, true ) == true )
			{
				ToggleSound( true );
			}
			else if( CheckMouseUp( settings_Info, 0, true ) == true )
			{ 
				SetState( GameState.Info );
			}
			else if( CheckMouseUp( settings_Languages, 0, true ) == true )
			{ 
				SetState( GameState.Languages );
			}

			ReleaseButton( sound, false );
		}
	}

	void RestorePurchases()
	{
		// The intro is marked as watched in both the profile and PlayerPrefs.
		PlayerProfile.hasWatchedIntro = 1;
		PlayerPrefs.SetInt("hasWatchedIntro", 1);
		
		// set old values
		oldSpikeValue = PlayerProfile.itemSpike;
		oldWoodstockValue = PlayerProfile.itemWoodstock;
		oldLivesValue = PlayerProfile.nLives;
		
		// The old counts must be captured before these resets, since RestorePurchasesFail copies
		// them back. itemSpike is zeroed and persisted, the lives cap drops to 5 with nLives
		// clamped to it (7 becomes 5), and itemWoodstock is zeroed in the profile.
		PlayerProfile.itemSpike = 0;
		PlayerPrefs.SetInt( "itemSpike", 0 );
		
		PlayerProfile.MAX_LIVES = 5;
		if( PlayerProfile.nLives > PlayerProfile.MAX_LIVES ) PlayerProfile.nLives = PlayerProfile.MAX_LIVES;
		
		PlayerProfile.itemWoodstock = 0;
		
		// GameManager is given CheckPurchases as the success callback and RestorePurchasesFail,
		// which receives the error text, as the failure callback. SetState runs as soon as this
		// call returns.
		GameManager.Instance.RestorePurchases( CheckPurchases, RestorePurchasesFail );

		SetState( GameState.Default );
	}

	void RestorePurchasesFail( string error )
	{
		Debug.Log( "MapButtons::RestorePurchasesFail error : " + error +
					"\nRestore old values itemSpike=" + oldSpikeValue + ", itemWoodstock=" + oldWoodstockValue );
		
		PlayerProfile.itemSpike = oldSpikeValue;
		PlayerPrefs.SetInt( "itemSpike", oldSpikeValue );
		
		// The lives cap follows the saved spike count, 8 if one was owned and otherwise 5, while
		// lives and itemWoodstock return exactly as saved.
		PlayerProfile.MAX_LIVES = oldSpikeValue >= 1 ? 8 : 5;

		PlayerProfile.nLives = oldLivesValue;

		PlayerProfile.itemWoodstock = oldWoodstockValue;

		RefreshDefault();
	}

	void CheckPurchases()
	{
		// An item counts as owned if the store reports it or the profile already holds it at 1.
		bool bSpike = GameManager.Instance.HasPurchasedItem( "Sidekick Spike" ) || PlayerProfile.itemSpike == 1;
		bool bWoodstock = GameManager.Instance.HasPurchasedItem( "Dr. Woodstock" ) || PlayerProfile.itemWoodstock == 1;

		bool bLevelRestart = false;
		if( bSpike == true ) 
		{
			// Owning the spike raises the cap to 8. Saved lives are restored only if a spike was
			// owned before and the saved count is under the cap: saved 7 under cap 8 restores 7;
			// otherwise nLives keeps the value clamped in RestorePurchases.
			if( PlayerProfile.itemSpike < 1 )
			{
				PlayerProfile.itemSpike = 1;
				PlayerPrefs.SetInt( "itemSpike", 1 );
				PlayerProfile.MAX_LIVES = 8;
			}

			if( oldSpikeValue >= 1 && oldLivesValue < PlayerProfile.MAX_LIVES )
			{
				PlayerProfile.nLives = oldLivesValue;
			}
		}

		if( bWoodstock == true ) 
		{
			PlayerProfile.itemWoodstock = 1;
			PlayerPrefs.SetInt( "itemWoodstock", 1 );

			// When the map is loaded, m_woodstock is parented under m_snoopy and shown. Its scale
			// falls with progress inside each block of 15: progress 16 gives 1 - (1/15)*0.65 ≈
			// 0.957, 20 gives ≈ 0.783, and 30 gives 0.35.
			if( MapManager.Instance != null && MapManager.Instance.m_woodstock != null )
			{
				MapManager.Instance.m_woodstock.transform.parent = MapManager.Instance.m_snoopy.transform;
				MapManager.Instance.m_woodstock.gameObject.SetActive( true );
				float scale = 1 - ((PlayerProfile.progress - Mathf.Floor( (PlayerProfile.progress - 1) / 15.0f ) * 15.0f) / 15.0f) * 0.65f;
				MapManager.Instance.m_woodstock.SetScale( scale, true );
				MapManager.Instance.m_woodstock.Jolt();
				MapManager.Instance.m_woodstock.SetScale( scale, true );
			}
		}

		// The profile is saved once, after both items have been applied.
		PlayerProfile.Save ();
		
		string message = string.Empty;

		// The message lists each restored item on its own line, or is a single no-items text when
		// neither was found.
		if( bSpike == false && bWoodstock == false )
		{
			message = Localization.Get( "no_items_to_restore" );
		}
		else
		{
			if( bSpike == true)
			{
				message += Localization.Get( "got_item" ) + " " + Localization.Get( "sidekick_spike" );
			}
			
			if( bWoodstock == true)
			{
				if( message.Length > 0 )
				{
					message += "\n";
				}
				message += Localization.Get( "got_item" ) + " " + Localization.Get( "dr_woodstock" );
			}
		}

		// The map screen is refreshed before the alert is shown, so the restored items are already
		// reflected behind it.
		RefreshDefault();
		
		if( bLevelRestart == true )
		{
			GameManager.Instance.ShowAlertView( string.Empty, message, ReloadMap );
		}
		else
		{
			GameManager.Instance.ShowAlertView( string.Empty, message, null );
		}
		
	}

	void UpdateLegal()
	{
		// Escape and the close button both return to Settings.
		if( Input.GetKeyDown(KeyCode.Escape) )
		{
			SetState( GameState.Settings );
		}
		
		if( Input.GetMouseButtonDown(0) == true )
		{
			CheckMouseDown( legal_Close, 0 );
			CheckMouseDown( legal_PrivacyPolicy, 0 );
			CheckMouseDown( legal_TermsOfUse, 0 );
		}
		if( Input.GetMouseButtonUp(0) )
		{
			bool sound = false;
		
			if( CheckMouseUp( legal_Close, 0, true ) == true )
			{
				sound = true;
				SetState(GameState.Settings);
			}
			else if( CheckMouseUp( legal_PrivacyPolicy, 0, true ) == true )
			{
				sound = true;
				// Each link opens its page 0.25 s after release, while the legal panel stays up.
				Invoke("OpenPrivacyPolicy", 0.25f);
			}
			else if( CheckMouseUp( legal_TermsOfUse, 0, true ) == true )
			{
				sound = true;
				Invoke("OpenTermsOfUse", 0.25f);
			}
			
			ReleaseButton( sound, false );
		}
	}

	void OpenPrivacyPolicy()
	{
		Application.OpenURL("http://www.studio.example/privacy.php");		
	}

	void OpenTermsOfUse()
	{
		// English and any unrecognised prefix share the default terms page; the other five
		// prefixes each open a language-specific page.
		switch( Localization.prefix )
		{
		case "en" :
		default :
			{
				Application.OpenURL("http://studio.example/terms/?page=terms");		
				break;
			}
		case "fr" :
			{
				Application.OpenURL("http://www.studio.example/terms/?lang=FR");		
				break;
			}
		case "de" :
			{
				Application.OpenURL("http://www.studio.example/terms/?lang=DE");		
				break;
			}
		case "it" :
			{
				Application.OpenURL("http://www.studio.example/terms/?lang=IT");		
				break;
			}
		case "es" :
			{
				Application.OpenURL("http://www.studio.example/terms/?lang=ES");		
				break;
			}
		case "pt" :
			{
				Application.OpenURL("http://www.studio.example/terms/?lang=PT");		
				break;
			}
		}
	}

	void OpenMoreGames()
	{
		Application.OpenURL("http://www.studio.example/games.php");
	}

	void OpenFacebook()
	{
		Application.OpenURL("https://www.facebook.com/SnoopysSugarDrop");
	}

	void OpenHelp()
	{
		// The help page path ends with the current language prefix.
		Application.OpenURL("http://support.studio.example/snoopyssugardrop/help/" + Localization.prefix);
	}

	void UpdateLanguages()
	{
		// Escape and the close button return to Settings.
		if( Input.GetKeyDown(KeyCode.Escape) )
		{
			SetState( GameState.Settings );
		}
		
		if( Input.GetMouseButtonDown(0) == true )
		{	
			CheckMouseDown( language_Close, 0 );
			CheckMouseDown( language_US, 0 );
			CheckMouseDown( language_DE, 0 );
			CheckMouseDown( language_FR, 0 );
			CheckMouseDown( language_IT, 0 );
			CheckMouseDown( language_ES, 0 );
			CheckMouseDown( language_PT, 0 );
		}
		if( Input.GetMouseButtonUp(0) )
		{
			bool sound = false;
		
			if( CheckMouseUp( language_Close, 0, true ) == true )
			{
				sound = true;
				SetState( GameState.Settings );
			}
			else if( CheckMouseUp( language_US, 0, true ) == true )
			{
				sound = true;
				// The language changes only when the tapped one differs from the current prefix,
				// and SetupLanguages then refreshes the panel. Tapping the current language only
				// sets the sound flag.
				if( Localization.prefix != "en" )
				{
					PlayerProfile.SetLocalization( "en" );
					SetupLanguages();
				}
			}
			else if( CheckMouseUp( language_FR, 0, true ) == true )
			{
				sound = true;
				if( Localization.prefix != "fr" )
				{
					PlayerProfile.SetLocalization( "fr" );
					SetupLanguages();
				}
			}
			else if( CheckMouseUp( language_IT, 0, true ) == true )
			{
				sound = true;
				if( Localization.prefix != "it" )
				{
					PlayerProfile.SetLocalization( "it" );
					SetupLanguages();
				}
			}
			else if( CheckMouseUp( language_DE, 0, true ) == true )
			{
				sound = true;
				if( Localization.prefix != "de" )
				{
					PlayerProfile.SetLocalization( "de" );
					SetupLanguages();
				}
			}
			else if( CheckMouseUp( language_ES, 0, true ) == true )
			{
				sound = true;
				if( Localization.prefix != "es" )
				{
					PlayerProfile.SetLocalization( "es" );
					SetupLanguages();
				}
			}
			else if( CheckMouseUp( language_PT, 0, true ) == true )
			{
				sound = true;
				if( Localization.prefix != "pt" )
				{
					PlayerProfile.SetLocalization( "pt" );
					SetupLanguages();
				}
			}
			
			ReleaseButton( sound, false );
		}
	}
}
