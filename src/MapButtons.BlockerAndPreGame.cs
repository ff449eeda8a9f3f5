/*
 * Runs the per-state input handling for the level map's pop-ups: each Update* method reads the
 * Escape key and the left mouse button for one GameState and moves to another state through
 * SetState. Buttons work as a press/release pair: CheckMouseDown registers a press on mouse down,
 * CheckMouseUp on release picks the first matching button in else-if order, and ReleaseButton
 * always ends the release frame, optionally with a sound. Blocker progress, currency, boosters,
 * lives and clue timers live in static PlayerProfile fields that these handlers read and change.
 * Several steps run later by name through Invoke, so renaming those methods breaks them silently.
 * Purchases go out through GameManager and come back in PerformIAPResult.
 */
using UnityEngine;
using System;
using Soomla;
using Soomla.Store;
using Soomla.Profile;

public partial class MapButtons : MonoBehaviour 
{
	/// <summary>
	/// Prepares the static flags the level scene reads and then leaves the map; it is only called
	/// by name through Invoke("LoadLevel", 0.25f), so the short delay lets the press sound and
	/// music fade start before the scene changes.
	/// </summary>
	private void LoadLevel()
	{
		PlayerProfile.mapBlockerCleared = false;

        // Remembers which map to return to, but stores -1 when the chosen level is the player's
        // current progress level, meaning a newly reached level rather than a replay.
        lastPlayedMapIndex = mapManager.m_currentMap;
        if (LevelStateMachine.levelIndex == PlayerProfile.progress)
        {
            lastPlayedMapIndex = -1;
        }

		// Levels 1 to 6 use tutorial index level minus one, so level 4 gives index 3; the later
		// levels below each have their own fixed index.
		switch(LevelStateMachine.levelIndex)
		{
			case 1:
			Tutorial.tutorialIndex = LevelStateMachine.levelIndex - 1; //0
			PlayerProfile.isTutorial = true;
			break;
			case 2:
			Tutorial.tutorialIndex = LevelStateMachine.levelIndex - 1; //1
			PlayerProfile.isTutorial = true;
			break;
			case 3:
			Tutorial.tutorialIndex = LevelStateMachine.levelIndex - 1; //2
			PlayerProfile.isTutorial = true;
			break;
			case 4:
			Tutorial.tutorialIndex = LevelStateMachine.levelIndex - 1; //3
			PlayerProfile.isTutorial = true;
			break;
			case 5:
			Tutorial.tutorialIndex = LevelStateMachine.levelIndex - 1; //4
			PlayerProfile.isTutorial = true;
			break;
			case 6:
			Tutorial.tutorialIndex = LevelStateMachine.levelIndex - 1; //5
			PlayerProfile.isTutorial = true;
			break;
			// These fixed indices do not follow level order: level 11 uses 14 and level 91 uses
			// 15, while level 16 uses 7, so each pairing must be kept as written.
			case 9:
			Tutorial.tutorialIndex = 6; // at lvl 9
			PlayerProfile.isTutorial = true;
            break;   
            case 11:
            Tutorial.tutorialIndex = 14; // at lvl 11
            PlayerProfile.isTutorial = true;
            break;
			case 16:
			Tutorial.tutorialIndex = 7; // at lvl 16
			PlayerProfile.isTutorial = true;
			break;
			case 31:
			Tutorial.tutorialIndex = 8; // at lvl 31
			PlayerProfile.isTutorial = true;
			break;
			case 46:
			Tutorial.tutorialIndex = 9; // at lvl 46
			PlayerProfile.isTutorial = true;
			break;
			case 61:
			Tutorial.tutorialIndex = 10; // at lvl 61
			PlayerProfile.isTutorial = true;
			break;
			case 65:
			Tutorial.tutorialIndex = 11; // at lvl 65
			PlayerProfile.isTutorial = true;
			break;
			case 70:
			Tutorial.tutorialIndex = 12; // at lvl 70
			PlayerProfile.isTutorial = true;
			break;
			case 91:
			Tutorial.tutorialIndex = 15; // at lvl 91
			PlayerProfile.isTutorial = true;
            break; 
            case 151:
            Tutorial.tutorialIndex = 16; // at lvl 151
            PlayerProfile.isTutorial = true;
            break;
			// Every other level clears isTutorial; tutorialIndex is left as it was, so consumers
			// must check isTutorial before trusting it.
			default:
			PlayerProfile.isTutorial = false;
			break;
		}

        // The target scene must be set before the load, because the cleaning scene is loaded first
        // and the real level scene is named only through this field.
        MemoryCleaner.targetScene = "BasicScene";
        Application.LoadLevel("MemoryCleaningScene");
	}

	/// <summary>
	/// Handles the first clue pop-up for a map blocker; blockerProgress counts found clues, and a
	/// value of 3 means the blocker can be cleared.
	/// </summary>
	private void UpdateMapBlocker()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
            if(PlayerProfile.blockerProgress < 3)
            {
                if (PlayerProfile.monetizationModel == 1)
                {
                    SetState(GameState.Default);
                }
                else
                {
                    SetState(GameState.NextClue);
                }
            }
            else
            {
                BlockerCleared();
            }
		}
		
		// Every button is registered on press; on release only the first matching branch below
		// runs, because they are chained with else-if.
		if(Input.GetMouseButtonDown(0))
		{
			CheckMouseDown(mapBlocker_Close, 25);
            CheckMouseDown(mapBlocker_ContinueSearch);
            CheckMouseDown(mapBlocker_Facebook);
            CheckMouseDown(mapBlocker_Skip);
			CheckMouseDown(mapBlocker_Next);
		}
		
		if(Input.GetMouseButtonUp(0))
		{			
			bool playSound = false;
			
			// Close and Continue Search behave like Escape: under 3 clues, monetizationModel 1
			// returns to the map, any other model opens the next-clue timer; at 3 clues the
			// blocker is cleared.
			if(CheckMouseUp(mapBlocker_Close, 25))
			{
				playSound = true;
                if(PlayerProfile.blockerProgress < 3)
                {
                    if (PlayerProfile.monetizationModel == 1)
                    {
                        SetState(GameState.Default);
                    }
                    else
                    {
                        SetState(GameState.NextClue);
                    }
                }
                else
                {
                    BlockerCleared();
                }
			}
            else if(CheckMouseUp(mapBlocker_ContinueSearch))
            {
                playSound = true;
                if(PlayerProfile.blockerProgress < 3)
                {
                    if (PlayerProfile.monetizationModel == 1)
                    {
                        SetState(GameState.Default);
                    }
                    else
                    {
                        SetState(GameState.NextClue);
                    }
                }
                else
                {
                    BlockerCleared();
                }
            }
            else if(CheckMouseUp(mapBlocker_Facebook))
            {
                playSound = true;

                if (GameManager.Instance != null)
                {
                    GameManager.Instance.ShowHelpRequest(SocialType.FACEBOOK);
                }
            }
            else if(CheckMouseUp(mapBlocker_Skip))
            {
                playSound = true;

                // The skip price drops as clues are found: 15 at progress 0 (and any value other
                // than 1 or 2), 10 at progress 1, 5 at progress 2.
                int price = 15;
                switch(PlayerProfile.blockerProgress)
                {
                    case 1:
                    price = 10;
                    break;
                    case 2:
                    price = 5;
                    break;
                }

                // With enough currency, progress jumps straight to 3 and the clue timer is reset
                // before the price is charged; for example 12 currency at progress 1 pays 10 and
                // keeps 2.
                if(PlayerProfile.premiumCurrency >= price)
                {
                    PlayerProfile.SetBlockerProgress(3);
                    PlayerProfile.AnchorBlockerProgress();
                    PlayerProfile.SetNextClue();               

                    PlayerProfile.AddCurrency(-1 * price);

                    if (GALDETROAnalytics.Instance != null)
                    {
                        // Analytics failures are caught and only logged, so the state change and
                        // refresh below still run after a failed report.
                        try
                        {
                            GALDETROAnalytics.Instance.SendCluesBoughtEvent(price);
                        }
                        catch (Exception ex)
                        {
                            Debug.LogWarning("GALDETROAnalytics ERROR! ###########################\n" + (ex != null ? ex.Message : "No exception message"));
                        }
                    }

                    // The per-clue video counter is reset both in memory and in PlayerPrefs so the
                    // two stay in step across restarts.
                    PlayerProfile.nVideosPerClue = 0;
                    PlayerPrefs.SetInt("nVideosPerClue", 0);
                    
                    SetState(GameState.AllFound);

                    RefreshDefault();
                }
                else
                {
                    // Not enough currency opens the currency shop, whose Close and Escape return
                    // to prevState.
                    SetState(GameState.Currency);
                }
            }
			else if(CheckMouseUp(mapBlocker_Next))
			{
				playSound = true;

                BlockerCleared();
			}

			ReleaseButton(playSound);
		}
	}

    /// <summary>
    /// Handles the second blocker pop-up; unlike the first, Close and Escape always go back to the
    /// map and Close plays no sound.
    /// </summary>
    private void UpdateMapBlocker2()
    {
        // Escape is accepted only after nextClick, which the bubble handlers push 0.5 seconds
        // ahead to stop one key press from passing through several pop-ups.
        if(Input.GetKeyDown(KeyCode.Escape) && Time.time > nextClick)
        {
            SetState(GameState.Default);
        }

        if(Input.GetMouseButtonDown(0))
        {
            CheckMouseDown(mapBlocker2_Close, 25);
            CheckMouseDown(mapBlocker2_ContinueSearch);
            CheckMouseDown(mapBlocker2_Facebook);
            CheckMouseDown(mapBlocker2_Skip);
            CheckMouseDown(mapBlocker2_Next);
        }

        if(Input.GetMouseButtonUp(0))
        {           
            bool playSound = false;

            if(CheckMouseUp(mapBlocker2_Close, 25))
            {
                SetState(GameState.Default);
            }
            else if(CheckMouseUp(mapBlocker2_ContinueSearch))
            {
                // Continue Search opens the video offer once the stored next-clue time has passed,
                // otherwise the countdown pop-up.
                if(DateTime.Now >= PlayerProfile.nextClue)
                {
                    SetState(GameState.WatchVideos);
                }
                else
                {
                    Debug.Log(PlayerProfile.nextClue);
                    SetState(GameState.NextClue);
                }
            }
            else if(CheckMouseUp(mapBlocker2_Facebook))
            {
                playSound = true;

                if (GameManager.Instance != null)
                {
                    GameManager.Instance.ShowHelpRequest(SocialType.FACEBOOK);
                }
            }
            else if(CheckMouseUp(mapBlocker2_Skip))
            {
                playSound = true;

                // Same skip pricing and purchase steps as in UpdateMapBlocker; a change to prices
                // or order must be made in both places.
                int price = 15;
                switch(PlayerProfile.blockerProgress)
                {
                    case 1:
                    price = 10;
                    break;
                    case 2:
                    price = 5;
                    break;
                }

                if(PlayerProfile.premiumCurrency >= price)
                {
                    PlayerProfile.SetBlockerProgress(3);
                    PlayerProfile.AnchorBlockerProgress();
                    PlayerProfile.SetNextClue();               

                    PlayerProfile.AddCurrency(-1 * price);

                    if (GALDETROAnalytics.Instance != null)
                    {
                        try
                        {
                            GALDETROAnalytics.Instance.SendCluesBoughtEvent(price);
                        }
                        catch (Exception ex)
                        {
                            Debug.LogWarning("GALDETROAnalytics ERROR! ###########################\n" + (ex != null ? ex.Message : "No exception message"));
                        }
                    }

                    PlayerProfile.nVideosPerClue = 0;
                    PlayerPrefs.SetInt("nVideosPerClue", 0);

                    SetState(GameState.AllFound);

                    RefreshDefault();
                }
                else
                {
                    SetState(GameState.Currency);
                }
            }
            else if(CheckMouseUp(mapBlocker2_Next))
            {
                playSound = true;

                BlockerCleared();
            }

            ReleaseButton(playSound);
        }
    }

	/// <summary>
	/// Shown after all clues are found; Escape, Close and Next all lead to BlockerCleared, so there
	/// is no way to leave this state without clearing the blocker.
	/// </summary>
	private void UpdateAllFound()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			BlockerCleared();
		}
		
		if(Input.GetMouseButtonDown(0))
		{
			CheckMouseDown(allFound_Close, 25);
			CheckMouseDown(allFound_Next);
		}
		
		if(Input.GetMouseButtonUp(0))
		{
			bool playSound = false;
			
			if(CheckMouseUp(allFound_Close, 25))
			{
				playSound = true;
                BlockerCleared();
			}
			else if(CheckMouseUp(allFound_Next))
			{
				playSound = true;
				BlockerCleared();
			}

			ReleaseButton(playSound);
		}
	}

	/// <summary>
	/// Finishes a blocker: advances the profile to the next blocker level, flags it cleared for the
	/// map, closes the pop-up and clears the first-visit flags.
	/// </summary>
	private void BlockerCleared()
	{
		PlayerProfile.SetNextBlockerLevel();
		PlayerProfile.mapBlockerCleared = true;

        // Let's not trigger opening of new blocker just yet
        SetState(GameState.Default);

        firstEnteredMap = false;
        firstLoadedGame = false;

        // UnlockNextMap is run by name on MapManager after 0.65 seconds, giving the pop-up time to
        // close before the next map unlocks.
        MapManager.Instance.Invoke("UnlockNextMap", 0.65f);
	}

	
	/// <summary>
	/// Countdown pop-up until the next free clue; the time check runs every frame, before any
	/// input.
	/// </summary>
	private void UpdateNextClue()
	{
		// As soon as the stored time passes, the pop-up switches itself to the video offer, even
		// without input.
		if(DateTime.Now >= PlayerProfile.nextClue)
		{
			SetState(GameState.WatchVideos);
		}
		else
		{
			if(Input.GetKeyDown(KeyCode.Escape))
			{
				SetState(GameState.MapBlocker2);
			}

			if(Input.GetMouseButtonDown(0))
			{
				CheckMouseDown(nextClue_Next);
				CheckMouseDown(nextClue_NotifyMe);
			}

			if(Input.GetMouseButtonUp(0))
			{
				bool playSound = false;
				
				if(CheckMouseUp(nextClue_Next))
				{
					playSound = true;
                    SetState(GameState.MapBlocker2);
				}
				else if(CheckMouseUp(nextClue_NotifyMe))
				{
					playSound = true;
					
					// The tick follows the toggled profile value: any notify value above 0 shows
					// it.
					PlayerProfile.ToggleNotify();
					nextClue_NotifyMeTick.enabled = PlayerProfile.notify > 0;
				}
				
				ReleaseButton(playSound);
			}
		}
	}

    /// <summary>
    /// Handles the pop-up that reports a clue gained from friends' help; Escape and Next both go
    /// through CloseClueDiscovered.
    /// </summary>
    private void UpdateClueDiscovered()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            CloseClueDiscovered();
        }

        if(Input.GetMouseButtonDown(0))
        {
            CheckMouseDown(clueDiscovered_Next);
        }

        if(Input.GetMouseButtonUp(0))
        {
            bool playSound = false;

            if(CheckMouseUp(clueDiscovered_Next))
            {
                playSound = true;

                CloseClueDiscovered();
            }
            
            ReleaseButton(playSound);
        }
    }

    /// <summary>
    /// Spends validated help one at a time: while more than one remains and fewer than 3 clues are
    /// found, each close grants a clue and reopens this pop-up; for example 3 helps at progress 0
    /// give progress 1, then 2, and the third close only decrements and returns to the blocker.
    /// </summary>
    private void CloseClueDiscovered()
    {
        // The count is capped at 3, since no more than three clues can ever be needed.
        if(nValidatedHelp > 3)
            nValidatedHelp = 3;

        if(nValidatedHelp > 1 && PlayerProfile.blockerProgress < 3)
        {
            PlayerProfile.SetBlockerProgress(PlayerProfile.blockerProgress + 1);
            PlayerProfile.SetNextClue();

            // Pending invokes on the bounce animation are cancelled before hiding the blocker, so
            // a delayed animation step cannot act on it while it is hidden.
            mapBlocker.GetComponent<BouncePopAnimationLossy>().CancelInvoke();
            mapBlocker.gameObject.SetActive(false);

            nValidatedHelp--;            
            
            SetState(GameState.None);
            // State None blocks input during the 0.25 second gap; OpenNextClueFound is called by
            // name and reopens the pop-up.
            Invoke("OpenNextClueFound", 0.25f);

            // The analytics event carries the progress value after the increment above, so the
            // first granted clue reports 1.
            if (GALDETROAnalytics.Instance != null)
            {
                try
                {
                    GALDETROAnalytics.Instance.SendClueReceivedEvent(PlayerProfile.blockerProgress);
                }
                catch (Exception ex)
                {
                    Debug.LogWarning("GALDETROAnalytics ERROR! ###########################\n" + (ex != null ? ex.Message : "No exception message"));
                }
            }

            PlayerProfile.nVideosPerClue = 0;
            PlayerPrefs.SetInt("nVideosPerClue", 0);
        }
        else
        {
            // The last help, or any help once 3 clues are found, only decrements the count and
            // returns to the blocker.
            nValidatedHelp--;
            SetState(GameState.MapBlocker);
        }
    }

    /// <summary>
    /// state is written directly to Default first, so SetState starts from Default rather than from
    /// the None set during the delay.
    /// </summary>
    private void OpenNextClueFound()
    {
        state = GameState.Default;
        SetState(GameState.ClueDiscovered);
    }
	
	/// <summary>
	/// Any release or Escape moves on to the speech bubble, limited to once per 0.5 seconds through
	/// nextClick.
	/// </summary>
	private void UpdateThoughtBubble()
	{
		if(Input.GetKeyDown(KeyCode.Escape) && Time.time > nextClick)
		{
			nextClick = Time.time + 0.5f;
			SetState(GameState.SpeechBubble);
		}		
		
		if(Input.GetMouseButtonUp(0))
		{
            // When waitForSecondMouseUp is set, the next release only clears the flag, so the
            // release of the click that opened the bubble does not also close it.
            if(waitForSecondMouseUp)
            {
                waitForSecondMouseUp = false;
            }
            else
            {
                if(Time.time > nextClick)
                {
                    nextClick = Time.time + 0.5f;
                    SetState(GameState.SpeechBubble);
                }
            }
		}
	}

    /// <summary>
    /// Advances past the speech bubble, rate-limited by nextClick; below the last level it opens
    /// the blocker pop-up.
    /// </summary>
    private void UpdateSpeechBubble()
    {
        if(Input.GetKeyDown(KeyCode.Escape) && Time.time > nextClick)
        {
            nextClick = Time.time + 0.5f;
            if(PlayerProfile.blockerLevel != PlayerProfile.MAX_LEVEL)
            {
                SetState(GameState.MapBlocker);
            }
            else
            {
                // At the last level the bubble shows twice: the first pass goes through
                // ReachedLastLevel, which sets showSecondBubble, and the second pass returns to
                // the map.
                if(!showSecondBubble)
                {
                    SetState(GameState.None);
                    Invoke("ReachedLastLevel", 0.25f);
                }
                else
                {
                    SetState(GameState.Default);
                }
            }
        }
        
        if(Input.GetMouseButtonUp(0) && Time.time > nextClick)
        {
            nextClick = Time.time + 0.5f;
            if(PlayerProfile.blockerLevel != PlayerProfile.MAX_LEVEL)
            {
                SetState(GameState.MapBlocker);
            }
            else
            {
                if(!showSecondBubble)
                {
                    SetState(GameState.None);
                    Invoke("ReachedLastLevel", 0.25f);
                }
                else
                {
                    SetState(GameState.Default);
                }
            }
        }
    }

    /// <summary>
    /// Called by name after 0.25 seconds; sets the flag first so the reopened bubble takes the
    /// second-bubble path when closed.
    /// </summary>
    private void ReachedLastLevel()
    {
        showSecondBubble = true;
        
        SetState(GameState.SpeechBubble);
    }
	
	/// <summary>
	/// Pre-level pop-up with Play, Close and three booster toggles; leaving without playing clears
	/// all booster choices.
	/// </summary>
	private void UpdatePreGame()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			PlayerProfile.booster1 = false;
			PlayerProfile.booster2 = false;
			PlayerProfile.booster3 = false;
			SetState(GameState.Default);
		}
		
		if(Input.GetMouseButtonDown(0))
		{
			CheckMouseDown(preGame_Play);
			CheckMouseDown(preGame_Close, 25);
			CheckMouseDown(preGame_BoosterPopping);
			CheckMouseDown(preGame_BoosterStripes);
			CheckMouseDown(preGame_BoosterSwirl);
		}
		
		if(Input.GetMouseButtonUp(0))
		{
			bool playSound = false;
			bool playNegSound = false;
			
			if(CheckMouseUp(preGame_Play))
			{
				// Starting needs at least one life; without one, didPlayerTryToPlay is set and the
				// lives shop opens instead.
				if(PlayerProfile.nLives > 0)
				{
					fadeOutMusic = true;
					playSound = true;
					
					// LoadLevel runs by name after 0.25 seconds, while fadeOutMusic is already
					// set.
					Invoke("LoadLevel", 0.25f);
				}
				else
				{
                    didPlayerTryToPlay = true;
					SetState(GameState.BuyLives);
				}
			}
			else if(CheckMouseUp(preGame_Close, 25, false))
			{
				playSound = true;

				PlayerProfile.booster1 = false;
				PlayerProfile.booster2 = false;
				PlayerProfile.booster3 = false;
				SetState(GameState.Default);
			}
			else if(CheckMouseUp(preGame_BoosterStripes, 0, false))
			{
				// Button, stock counter and flag do not share numbers: Stripes checks nBooster2
				// but toggles booster1, Popping checks nBooster3 and toggles booster2, Swirl
				// checks nBooster1 and toggles booster3; itemType 1, 2 and 3 follow the flag
				// numbers.
				playSound = true;
				if(PlayerProfile.nBooster2 > 0)
				{
					// The highlight always mirrors the toggled flag, and SetupBoosters is called
					// with 0.25 after each change.
					PlayerProfile.booster1 = !PlayerProfile.booster1;					
	                preGame_BoosterStripesHighlight.SetActive(PlayerProfile.booster1);
					SetupBoosters(0.25f);
				}
				else
				{
                    // With no stock, the release plays the negative sound together with the
                    // dialogue-open sound before the booster shop opens for this item type.
                    playNegSound = true;

                    UISoundManager.Instance.PlaySound("ui_dialogue_open");
					itemType = 1;
					SetState(GameState.BuyBooster);
				}
			}
			else if(CheckMouseUp(preGame_BoosterPopping, 0, false))
			{
				playSound = true;
				if(PlayerProfile.nBooster3 > 0)
				{
					PlayerProfile.booster2 = !PlayerProfile.booster2;					
	                preGame_BoosterPoppingHighlight.SetActive(PlayerProfile.booster2);
					SetupBoosters(0.25f);
				}
				else
				{
                    playNegSound = true;

                    UISoundManager.Instance.PlaySound("ui_dialogue_open");
					itemType = 2;					
					SetState(GameState.BuyBooster);
				}
			}
			else if(CheckMouseUp(preGame_BoosterSwirl, 0, false))
			{
				playSound = true;
				if(PlayerProfile.nBooster1 > 0)
				{
					PlayerProfile.booster3 = !PlayerProfile.booster3;					
	                preGame_BoosterSwirlHighlight.SetActive(PlayerProfile.booster3);
					SetupBoosters(0.25f);
				}
				else
				{
                    playNegSound = true;

                    UISoundManager.Instance.PlaySound("ui_dialogue_open");
					itemType = 3;
					SetState(GameState.BuyBooster);
				}
			}
			
			ReleaseButton(playSound, playNegSound);
		}
	}
	
	/// <summary>
	/// Second pre-level pop-up with the same Play, Close and booster rules, plus paging through
	/// high scores; booster buttons here play no negative sound when stock is empty.
	/// </summary>
	private void UpdatePreGame2()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			PlayerProfile.booster1 = false;
			PlayerProfile.booster2 = false;
			PlayerProfile.booster3 = false;
			SetState(GameState.Default);
		}
		
		if(Input.GetMouseButtonDown(0))
		{
			CheckMouseDown(preGame2_Play);
			CheckMouseDown(preGame2_Close, 25);
			CheckMouseDown(preGame2_BoosterPopping);
			CheckMouseDown(preGame2_BoosterStripes);
			CheckMouseDown(preGame2_BoosterSwirl);
			CheckMouseDown(preGame2_Next, 25);
			CheckMouseDown(preGame2_Prev, 25);
		}
		
		if(Input.GetMouseButtonUp(0))
		{
			bool playSound = false;
			
			if(CheckMouseUp(preGame2_Play))
			{
				if(PlayerProfile.nLives > 0)
				{
					fadeOutMusic = true;
					playSound = true;
					
					Invoke("LoadLevel", 0.25f);
				}
				else
				{
                    didPlayerTryToPlay = true;
					SetState(GameState.BuyLives);
				}
			}
			else if(CheckMouseUp(preGame2_Close, 25))
			{
				playSound = true;
				
				PlayerProfile.booster1 = false;
				PlayerProfile.booster2 = false;
				PlayerProfile.booster3 = false;
				SetState(GameState.Default);
			}
			else if(CheckMouseUp(preGame2_BoosterStripes))
			{
				playSound = true;
				if(PlayerProfile.nBooster2 > 0)
				{
					PlayerProfile.booster1 = !PlayerProfile.booster1;
	                preGame2_BoosterStripesHighlight.SetActive(PlayerProfile.booster1);
					SetupBoosters(0.25f);
				}
				else
				{
					// itemType tells the booster shop which item to offer, using the same 1 to 3
					// numbering as the booster flags.
					itemType = 1;
					SetState(GameState.BuyBooster);
				}
			}
			else if(CheckMouseUp(preGame2_BoosterPopping))
			{
				playSound = true;
				if(PlayerProfile.nBooster3 > 0)
				{
					PlayerProfile.booster2 = !PlayerProfile.booster2;
	                preGame2_BoosterPoppingHighlight.SetActive(PlayerProfile.booster2);
					SetupBoosters(0.25f);
				}
				else
				{
					itemType = 2;					
					SetState(GameState.BuyBooster);
				}
			}
			else if(CheckMouseUp(preGame2_BoosterSwirl))
			{
				playSound = true;
				if(PlayerProfile.nBooster1 > 0)
				{
					PlayerProfile.booster3 = !PlayerProfile.booster3;
	                preGame2_BoosterSwirlHighlight.SetActive(PlayerProfile.booster3);
					SetupBoosters(0.25f);
				}
				else
				{
					itemType = 3;
					SetState(GameState.BuyBooster);
				}
			}
            else if(CheckMouseUp(preGame2_Next, 25) || (preGame2_Next.gameObject.activeInHierarchy && ((swipeL && Screen.height > Screen.width) || (swipeU && Screen.height <= Screen.width))))
            {
                // Next is also triggered by a swipe while its button is active: a left swipe in
                // portrait (height greater than width), an up swipe otherwise, so a square screen
                // counts as landscape; GetHighscoreData(1) moves forward.
                GetHighscoreData(1);
            }
            else if(CheckMouseUp(preGame2_Prev, 25) || (preGame2_Prev.gameObject.activeInHierarchy && ((swipeR && Screen.height > Screen.width) || (swipeD && Screen.height <= Screen.width))))
            {
                // Prev mirrors Next: a right swipe in portrait or a down swipe otherwise calls
                // GetHighscoreData(0).
                GetHighscoreData(0);
            }

			ReleaseButton(playSound);
		}
	}
	
	/// <summary>
	/// Currency shop; the bundle name sent for each button depends on the player's A/B testing
	/// group.
	/// </summary>
	private void UpdateCurrency()
	{		
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			// Escape and Close return to whichever state opened the shop, such as a blocker pop-up
			// after a failed skip.
			SetState(prevState);
		}
		
		if(Input.GetMouseButtonDown(0))
		{
			CheckMouseDown(currency_Close, 25);
			CheckMouseDown(currency_Button1);
			CheckMouseDown(currency_Button2);
			CheckMouseDown(currency_Button3);
			CheckMouseDown(currency_Button4);
			CheckMouseDown(currency_Button5);
			CheckMouseDown(currency_Button6);
		}
		
		if(Input.GetMouseButtonUp(0))
		{			
			bool playSound = false;

            // Group 1 sells Bite on button 1 and group 2 sells Bunch there, both with Bundle to
            // Box on buttons 2 to 6; any other group shifts every name up one, from Bundle on
            // button 1 to Barrel on button 6.
            switch (PlayerProfile.abTestingGroup)
            {
                case 1:
                    {                              
                        if(CheckMouseUp(currency_Close, 25))
                        {
                            playSound = true;
                            SetState(prevState);
                        }
                        else if(CheckMouseUp(currency_Button1))
                        {
                            playSound = true;
                            PerformIAP("Bite");
                        }
                        else if(CheckMouseUp(currency_Button2))
                        {
                            playSound = true;
                            PerformIAP("Bundle");
                        }
                        else if(CheckMouseUp(currency_Button3))
                        {
                            playSound = true;
                            PerformIAP("Bowl");
                        }
                        else if(CheckMouseUp(currency_Button4))
                        {
                            playSound = true;
                            PerformIAP("Bag");
                        }
                        else if(CheckMouseUp(currency_Button5))
                        {
                            playSound = true;
                            PerformIAP("Basket");
                        }
                        else if(CheckMouseUp(currency_Button6))
                        {
                            playSound = true;
                            PerformIAP("Box");
                        }
                    }
                    break;
                case 2:
                    {   
                        if(CheckMouseUp(currency_Close, 25))
                        {
                            playSound = true;
                            SetState(prevState);
                        }
                        else if(CheckMouseUp(currency_Button1))
                        {
                            playSound = true;
                            PerformIAP("Bunch");
                        }
                        else if(CheckMouseUp(currency_Button2))
                        {
                            playSound = true;
                            PerformIAP("Bundle");
                        }
                        else if(CheckMouseUp(currency_Button3))
                        {
                            playSound = true;
                            PerformIAP("Bowl");
                        }
                        else if(CheckMouseUp(currency_Button4))
                        {
                            playSound = true;
                            PerformIAP("Bag");
                        }
                        else if(CheckMouseUp(currency_Button5))
                        {
                            playSound = true;
                            PerformIAP("Basket");
                        }
                        else if(CheckMouseUp(currency_Button6))
                        {
                            playSound = true;
                            PerformIAP("Box");
                        }
                    }
                    break;
                // Any group value other than 1 or 2, including 0 or a negative, uses this layout.
                default:
                    {   
                        if(CheckMouseUp(currency_Close, 25))
                        {
                            playSound = true;
                            SetState(prevState);
                        }
                        else if(CheckMouseUp(currency_Button1))
                        {
                            playSound = true;
                            PerformIAP("Bundle");
                        }
                        else if(CheckMouseUp(currency_Button2))
                        {
                            playSound = true;
                            PerformIAP("Bowl");
                        }
                        else if(CheckMouseUp(currency_Button3))
                        {
                            playSound = true;
                            PerformIAP("Bag");
                        }
                        else if(CheckMouseUp(currency_Button4))
                        {
                            playSound = true;
                            PerformIAP("Basket");
                        }
                        else if(CheckMouseUp(currency_Button5))
                        {
                            playSound = true;
                            PerformIAP("Box");
                        }
                        else if(CheckMouseUp(currency_Button6))
                        {
                            playSound = true;
                            PerformIAP("Barrel");
                        }
                    }
                    break;
            }
			
			ReleaseButton(playSound);
		}
	}

    // Perform actual IAP for the selected bundle
    private void PerformIAP(string bundleName)
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.PurchaseBundle(bundleName, PerformIAPResult);
        }
    }

    // This will be called when/if the IAP succeeds or fails
    private void PerformIAPResult(int currencyPurchased)
    {
        // The map's currency display is refreshed first, whatever the result code.
        default_PremiumCurrencyText.text = PlayerProfile.premiumCurrency.ToString();

        string success = string.Empty;
        string description = string.Empty;
        Action customHandle = null;
        // The result code picks the message: -1 is a connection failure, 0 a cancelled purchase,
        // -10 an item rather than currency, and any other value is the currency amount bought.
        if (currencyPurchased == -1)
        {
            success = Localization.Get("transaction_failed");
            description = Localization.Get("unable_to_connect");
        }
        else if (currencyPurchased == 0)
        {
            success = Localization.Get("transaction_canceled");
            description = Localization.Get("unable_to_complete");
        }
        else if (currencyPurchased == -10)
        {
            // Item purchases name the item from GameManager.lastItemName and pass
            // ShowWoodstockOrSpike as the handler to run with the alert.
            success = Localization.Get("purchase_complete");
            description = Localization.Get("got_item") + " " + GameManager.Instance.lastItemName;
            customHandle = MapManager.Instance.ShowWoodstockOrSpike;
        }
        else
        {
            // For example a result of 50 builds got_currency1, then 50, then got_currency2, joined
            // with spaces.
            success = Localization.Get("purchase_complete");
            description = Localization.Get("got_currency1") + " " + currencyPurchased + " " + Localization.Get("got_currency2");
        }

        // GameManager.Instance is used here without a null check; this callback is only registered
        // by PerformIAP after that check passed.
        GameManager.Instance.ShowAlertView(success, description, customHandle);

        // The shop title shows the new balance, and RebuildText is called after changing its text.
        currency_Title.text = string.Empty + PlayerProfile.premiumCurrency;
        currency_Title.RebuildText();
    }

    /// <summary>
    /// Runs when the app is paused or resumed; only a resume, where the argument is false, can
    /// reset the pop-ups.
    /// </summary>
    private void OnApplicationPause(bool result)
    {
        if(result == false)
        {
            bool reset = false;
            // Each listed state sets reset; states not listed, such as TitleScreen and
            // WatchVideos, are left as they were on resume.
            switch(state)
            {
                case GameState.AllFound:
                reset = true;
                break;
                case GameState.BuyBooster:
                reset = true;
                break;
                case GameState.BuyLives:
                reset = true;
                break;
                case GameState.ClueDiscovered:
                reset = true;
                break;
                case GameState.Currency:
                reset = true;
                break;
                case GameState.Default:
                reset = true;
                break;
                case GameState.MapBlocker:
                reset = true;
                break;
                case GameState.MapBlocker2:
                reset = true;
                break;
                case GameState.NextClue:
                reset = true;
                break;
                case GameState.Pause:
                reset = true;
                break;
                case GameState.PreGame:
                reset = true;
                break;
                case GameState.PreGame2:
                reset = true;
                break;
                case GameState.SpeechBubble:
                reset = true;
                break;
                case GameState.ThoughtBubble:
                reset = true;
                break;
                case GameState.None:
                reset = true;
                break;
            }

            // Reset to intro screen
            if(reset)
            {
                // Passing through TitleScreen and then Default in the same call closes whatever
                // pop-up was open and leaves the map in its default state.
                SetState(GameState.TitleScreen);
                SetState(GameState.Default);
            }
        }
    }
}
