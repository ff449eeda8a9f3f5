/*
 * Drives the title, pause, booster-purchase, social-login and map-panel screens: each Update
 * method polls the back key and the left mouse button, and each Enable method fills in and shows
 * or hides one panel. Buttons are armed on press with CheckMouseDown and acted on at release with
 * CheckMouseUp, and each release ends with one ReleaseButton call. Screen changes go through
 * SetState, and several actions are delayed with Invoke by method name, so those methods must keep
 * their names. PlayerProfile holds the shared currency, booster, sound, music and clue-progress
 * values that these panels read and change.
 */
using System;
using UnityEngine;

public partial class MapButtons : MonoBehaviour
{
	/// <summary>
	/// Runs each frame while the booster-purchase panel is open; every exit returns to PreGame2 or
	/// PreGame, chosen by isPreGame2.
	/// </summary>
	private void UpdateBuyBooster()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (this.isPreGame2)
			{
				this.SetState(MapButtons.GameState.PreGame2);
			}
			else
			{
				this.SetState(MapButtons.GameState.PreGame);
			}
		}
		if (Input.GetMouseButtonDown(0))
		{
			// On press, each button is only registered; the action happens on release, so a tap
			// that is dragged off the button does nothing.
			this.CheckMouseDown(this.default_PremiumCurrency, 0);
			this.CheckMouseDown(this.buyBooster_Close, 25);
			this.CheckMouseDown(this.buyBooster_Yes, 0);
			this.CheckMouseDown(this.buyBooster_No, 0);
		}
		if (Input.GetMouseButtonUp(0))
		{
			bool playActionSound = false;
			// The else-if chain runs at most one action per release, in this order: currency
			// button, close, yes, no.
			if (this.CheckMouseUp(this.default_PremiumCurrency, 0, true))
			{
				playActionSound = true;
				this.SetState(MapButtons.GameState.Currency);
			}
			else if (this.CheckMouseUp(this.buyBooster_Close, 25, false))
			{
				playActionSound = true;
				if (this.isPreGame2)
				{
					this.SetState(MapButtons.GameState.PreGame2);
				}
				else
				{
					this.SetState(MapButtons.GameState.PreGame);
				}
			}
			else if (this.CheckMouseUp(this.buyBooster_Yes, 0, true))
			{
				playActionSound = true;
				// itemType picks the booster to grant, and it does not equal the id passed to
				// AddBooster: 1 grants 2, 2 grants 3, 3 grants 1. Any other itemType buys nothing
				// but still reaches the server save below.
				switch (this.itemType)
				{
				case 1:
					// The purchase only goes through when premiumCurrency is at least
					// boosterPrice; for example, with 40 held and a price of 50 the player is sent
					// to the Currency screen and nothing is deducted.
					if (PlayerProfile.premiumCurrency >= this.boosterPrice)
					{
						PlayerProfile.AddBooster(2, 3);
						PlayerProfile.AddCurrency(-this.boosterPrice);
						PlayerProfile.booster1 = true;
						if (GALDETROAnalytics.Instance != null)
						{
							// The try/catch keeps a failing analytics call from stopping the
							// purchase. It only logs a warning, and RefreshDefault and the state
							// change still run.
							try
							{
								GALDETROAnalytics.Instance.SendBoosterPurchased(GALDETROAnalytics.PowerUp.Striped, this.boosterPrice);
							}
							catch (Exception ex)
							{
								Debug.LogWarning("GALDETROAnalytics ERROR! ###########################\n" + ((ex != null) ? ex.Message : "No exception message"));
							}
						}
						// RefreshDefault runs after the profile changes so that the map shows the
						// new balance and boosters before the panel closes.
						this.RefreshDefault();
						if (this.isPreGame2)
						{
							this.SetState(MapButtons.GameState.PreGame2);
						}
						else
						{
							this.SetState(MapButtons.GameState.PreGame);
						}
					}
					else
					{
						this.SetState(MapButtons.GameState.Currency);
					}
					break;
				case 2:
					if (PlayerProfile.premiumCurrency >= this.boosterPrice)
					{
						PlayerProfile.AddBooster(3, 3);
						PlayerProfile.AddCurrency(-this.boosterPrice);
						PlayerProfile.booster2 = true;
						if (GALDETROAnalytics.Instance != null)
						{
							try
							{
								GALDETROAnalytics.Instance.SendBoosterPurchased(GALDETROAnalytics.PowerUp.Popping, this.boosterPrice);
							}
							catch (Exception ex2)
							{
								Debug.LogWarning("GALDETROAnalytics ERROR! ###########################\n" + ((ex2 != null) ? ex2.Message : "No exception message"));
							}
						}
						this.RefreshDefault();
						if (this.isPreGame2)
						{
							this.SetState(MapButtons.GameState.PreGame2);
						}
						else
						{
							this.SetState(MapButtons.GameState.PreGame);
						}
					}
					else
					{
						this.SetState(MapButtons.GameState.Currency);
					}
					break;
				case 3:
					if (PlayerProfile.premiumCurrency >= this.boosterPrice)
					{
						PlayerProfile.AddBooster(1, 3);
						PlayerProfile.AddCurrency(-this.boosterPrice);
						if (GALDETROAnalytics.Instance != null)
						{
							try
							{
								GALDETROAnalytics.Instance.SendBoosterPurchased(GALDETROAnalytics.PowerUp.Rainbow, this.boosterPrice);
							}
							catch (Exception ex3)
							{
								Debug.LogWarning("GALDETROAnalytics ERROR! ###########################\n" + ((ex3 != null) ? ex3.Message : "No exception message"));
							}
						}
						PlayerProfile.booster3 = true;
						this.RefreshDefault();
						if (this.isPreGame2)
						{
							this.SetState(MapButtons.GameState.PreGame2);
						}
						else
						{
							this.SetState(MapButtons.GameState.PreGame);
						}
					}
					else
					{
						this.SetState(MapButtons.GameState.Currency);
					}
					break;
				}
				// The save runs after every Yes press, including when funds were short or itemType
				// matched no case.
				if (GameManager.Instance != null)
				{
					GameManager.Instance.SaveGameOnServer(false);
				}
			}
			else if (this.CheckMouseUp(this.buyBooster_No, 0, true))
			{
				playActionSound = true;
				if (this.isPreGame2)
				{
					this.SetState(MapButtons.GameState.PreGame2);
				}
				else
				{
					this.SetState(MapButtons.GameState.PreGame);
				}
			}
			// playActionSound tells ReleaseButton whether a button action fired on this release; a release on
			// empty space passes false.
			this.ReleaseButton(playActionSound, false);
		}
	}

	/// <summary>
	/// Handles the social-login prompt. Both the back key and Close return to the title screen.
	/// </summary>
	private void UpdateFacebookPrompt()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			this.SetState(MapButtons.GameState.TitleScreen);
		}
		if (Input.GetMouseButtonDown(0))
		{
			this.CheckMouseDown(this.facebookPrompt_Close, 0);
			this.CheckMouseDown(this.facebookPrompt_Login, 0);
		}
		if (Input.GetMouseButtonUp(0))
		{
			if (this.CheckMouseUp(this.facebookPrompt_Close, 0, true))
			{
				this.SetState(MapButtons.GameState.TitleScreen);
			}
			else if (this.CheckMouseUp(this.facebookPrompt_Login, 0, true))
			{
				if (GameManager.Instance != null)
				{
					// The atlas coroutine runs on this MonoBehaviour before the connect call. Both
					// are skipped when GameManager.Instance is null, but the screen still returns
					// to the title.
					base.StartCoroutine(SocialManager.Instance.GetComponent<FaceAtlas>().LoadAtlas(null));
					GameManager.Instance.SocialConnect(SocialType.FACEBOOK);
				}
				this.SetState(MapButtons.GameState.TitleScreen);
			}
			this.ReleaseButton(false, false);
		}
	}

	private void UpdatePause()
	{
		// Only the back key is throttled: nextClick stops a second Escape within 0.125 s from
		// firing again.
		if (Input.GetKeyDown(KeyCode.Escape) && Time.time > this.nextClick)
		{
			this.nextClick = Time.time + 0.125f;
			this.SetState(MapButtons.GameState.Default);
		}
		if (Input.GetMouseButtonDown(0))
		{
			this.CheckMouseDown(this.pause_Exit, 0);
			this.CheckMouseDown(this.pause_Music, 0);
			this.CheckMouseDown(this.pause_Sound, 0);
			this.CheckMouseDown(this.pause_Return, 0);
		}
		if (Input.GetMouseButtonUp(0))
		{
			bool playActionSound = false;
			bool stopSound = false;
			if (this.CheckMouseUp(this.pause_Exit, 0, true))
			{
				playActionSound = true;
				// The Exiting state is set at once, and LoadMenu runs 0.25 s later through Invoke,
				// which needs the method name to match.
				this.SetState(MapButtons.GameState.Exiting);
				base.Invoke("LoadMenu", 0.25f);
			}
			else if (this.CheckMouseUp(this.pause_Return, 0, true))
			{
				// Return passes stopSound = true to ReleaseButton instead of playActionSound, unlike the
				// other pause buttons.
				stopSound = true;
				this.SetState(MapButtons.GameState.Default);
			}
			else if (this.CheckMouseUp(this.pause_Music, 0, true))
			{
				playActionSound = true;
				// Passing false means the pause button's look is updated as well as the settings
				// button's.
				this.ToggleMusic(false);
			}
			else if (this.CheckMouseUp(this.pause_Sound, 0, true))
			{
				playActionSound = true;
				this.ToggleSound(false);
			}
			this.ReleaseButton(playActionSound, stopSound);
		}
	}

	/// <summary>
	/// Runs each frame on the title screen. Escape moves to ExitGame, and the other buttons either
	/// change state or schedule a delayed action.
	/// </summary>
	private void UpdateTitleScreen()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			this.SetState(MapButtons.GameState.ExitGame);
		}
		if (Input.GetMouseButtonDown(0))
		{
			this.CheckMouseDown(this.titleScreen_Play, 0);
			this.CheckMouseDown(this.titleScreen_Settings, 0);
			this.CheckMouseDown(this.titleScreen_Help, 0);
			this.CheckMouseDown(this.titleScreen_More, 0);
			this.CheckMouseDown(this.titleScreen_Facebook, 0);
		}
		if (Input.GetMouseButtonUp(0))
		{
			bool playActionSound = false;
			if (this.CheckMouseUp(this.titleScreen_Play, 0, true))
			{
				playActionSound = true;
				// A first play (hasWatchedIntro below 1) goes to the intro scene after 0.1 s;
				// later plays load the map after 0.125 s.
				if (PlayerProfile.hasWatchedIntro < 1)
				{
					base.Invoke("PlayIntro", 0.1f);
				}
				else
				{
					base.Invoke("LoadMap", 0.125f);
				}
			}
			else if (this.CheckMouseUp(this.titleScreen_Settings, 0, true))
			{
				playActionSound = true;
				this.SetState(MapButtons.GameState.Settings);
			}
			else if (this.CheckMouseUp(this.titleScreen_Help, 0, true))
			{
				playActionSound = true;
				base.Invoke("OpenHelp", 0.25f);
			}
			else if (this.CheckMouseUp(this.titleScreen_More, 0, true))
			{
				playActionSound = true;
				base.Invoke("OpenMoreGames", 0.25f);
			}
			else if (this.CheckMouseUp(this.titleScreen_Facebook, 0, true))
			{
				playActionSound = true;
				if (GameManager.Instance != null)
				{
					base.StartCoroutine(SocialManager.Instance.GetComponent<FaceAtlas>().LoadAtlas(null));
					GameManager.Instance.SocialConnect(SocialType.FACEBOOK);
				}
			}
			this.ReleaseButton(playActionSound, false);
		}
	}

	/// <summary>
	/// Called only by name through Invoke; it replaces the current scene with the intro scene.
	/// </summary>
	private void PlayIntro()
	{
		Application.LoadLevel("IntroAnimation");
	}

	/// <summary>
	/// Toggles between silent and full volume: a volume of 0 or less becomes 1, and anything higher
	/// becomes 0. The settings button always mirrors the new value, and the pause button only does
	/// so when calledFromSettings is false.
	/// </summary>
	private void ToggleSound(bool calledFromSettings = false)
	{
		if (PlayerProfile.soundVolume <= 0)
		{
			if (!calledFromSettings)
			{
				// The button component and the renderer of its first child are always set to
				// opposite values, so the child image acts as the on/off indicator.
				this.pause_Sound.enabled = false;
				this.pause_Sound.transform.GetChild(0).gameObject.renderer.enabled = true;
			}
			this.settings_Sound.enabled = false;
			this.settings_Sound.transform.GetChild(0).gameObject.renderer.enabled = true;
			PlayerProfile.SetSoundVolume(1);
		}
		else
		{
			if (!calledFromSettings)
			{
				this.pause_Sound.enabled = true;
				this.pause_Sound.transform.GetChild(0).gameObject.renderer.enabled = false;
			}
			this.settings_Sound.enabled = true;
			this.settings_Sound.transform.GetChild(0).gameObject.renderer.enabled = false;
			PlayerProfile.SetSoundVolume(0);
		}
	}

	/// <summary>
	/// Works like ToggleSound, and also enables or disables the music component so that playback
	/// follows the saved volume right away.
	/// </summary>
	private void ToggleMusic(bool calledFromSettings = false)
	{
		if (PlayerProfile.musicVolume <= 0)
		{
			if (!calledFromSettings)
			{
				this.pause_Music.enabled = false;
				this.pause_Music.transform.GetChild(0).gameObject.renderer.enabled = true;
			}
			this.settings_Music.enabled = false;
			this.settings_Music.transform.GetChild(0).gameObject.renderer.enabled = true;
			PlayerProfile.SetMusicVolume(1);
			this.music.enabled = true;
		}
		else
		{
			if (!calledFromSettings)
			{
				this.pause_Music.enabled = true;
				this.pause_Music.transform.GetChild(0).gameObject.renderer.enabled = false;
			}
			this.settings_Music.enabled = true;
			this.settings_Music.transform.GetChild(0).gameObject.renderer.enabled = false;
			PlayerProfile.SetMusicVolume(0);
			this.music.enabled = false;
		}
	}

	/// <summary>
	/// Runs when the map becomes the active screen. It resets dragging and the global animation
	/// pause, swaps the title for the map, and on the first entry from the title chooses at most
	/// one popup to show.
	/// </summary>
	private void EnableDefault(bool result)
	{
		if (result)
		{
			this.mapManager.m_dragging = false;
			AnimationManager.globalPause = false;
			this.mapManager.m_dragValue = 0f;
			this.didPlayerTryToPlay = false;
			this.map.SetActive(result);
			this.titleScreen.SetActive(!result);
			// About 15% of entries play the full character animation; the rest get only the short
			// jolt.
			if (UnityEngine.Random.value < 0.15f)
			{
				this.ActivateCurrentCharacterAnim();
			}
			else
			{
				this.JoltCurrentCharacterAnim();
			}
			// Deactivating and then reactivating the text object makes Unity run its OnDisable and
			// OnEnable again, which restarts whatever that text does on enable.
			this.default_NextLifeText.gameObject.SetActive(false);
			this.default_NextLifeText.gameObject.SetActive(true);
			this.darkenBackground.FadeIn(false);
			// The popup choice happens only when arriving from the title screen. popupChosen ensures that
			// only the first matching popup is chosen, in this order: clue discovered, then help
			// friends, then the blocker or thought bubble.
			if (this.prevState == MapButtons.GameState.TitleScreen)
			{
				bool popupChosen = false;
				if (!MapManager.Instance.m_dragging && !GameManager.Instance.isPerformingPurchase)
				{
					if (PlayerProfile.blockerProgress > -1 && PlayerProfile.lastBlockerProgress > -1)
					{
						if (this.state == MapButtons.GameState.Default && PlayerProfile.progress < PlayerProfile.MAX_LEVEL && GameManager.Instance != null && GameManager.Instance.HasValidatedRequests())
						{
							// CountValidatedRequests fills helpIDs by reference, and any count
							// above zero grants one clue. For example, blockerProgress 1 becomes
							// 2, and the per-clue video counter is reset both in memory and in
							// PlayerPrefs.
							int validatedCount = GameManager.Instance.CountValidatedRequests(ref this.helpIDs);
							if (validatedCount > 0)
							{
								this.nValidatedHelp = validatedCount;
								PlayerProfile.SetBlockerProgress(PlayerProfile.blockerProgress + 1);
								PlayerProfile.SetNextClue();
								this.mapBlocker.GetComponent<BouncePopAnimationLossy>().CancelInvoke();
								this.mapBlocker.gameObject.SetActive(false);
								this.SetState(MapButtons.GameState.ClueDiscovered);
								if (GALDETROAnalytics.Instance != null)
								{
									try
									{
										GALDETROAnalytics.Instance.SendClueReceivedEvent(PlayerProfile.blockerProgress);
									}
									catch (Exception ex)
									{
										Debug.LogWarning("GALDETROAnalytics ERROR! ###########################\n" + ((ex != null) ? ex.Message : "No exception message"));
									}
								}
								PlayerProfile.nVideosPerClue = 0;
								PlayerPrefs.SetInt("nVideosPerClue", 0);
								popupChosen = true;
							}
							// The validated requests are deleted whenever any exist, even when the
							// count came back as zero.
							GameManager.Instance.DeleteValidatedHelpRequests();
						}
						this.CheckTimers();
					}
					if (!popupChosen && this.state == MapButtons.GameState.Default && GameManager.Instance != null && GameManager.Instance.HasFriendsRequests())
					{
						this.SetState(MapButtons.GameState.HelpFriends);
						popupChosen = true;
					}
					if (!popupChosen && PlayerProfile.blockerProgress > -1)
					{
						if (PlayerProfile.lastBlockerProgress > -1)
						{
							// The MapBlocker popup is shown only under monetizationModel 0 with no
							// validated requests pending. A lastBlockerProgress of -1 instead
							// leads to the thought bubble.
							if (this.state == MapButtons.GameState.Default && PlayerProfile.progress < PlayerProfile.MAX_LEVEL && GameManager.Instance != null && !GameManager.Instance.HasValidatedRequests() && PlayerProfile.monetizationModel == 0)
							{
								this.SetState(MapButtons.GameState.MapBlocker);
							}
							this.CheckTimers();
						}
						else
						{
							this.SetState(MapButtons.GameState.ThoughtBubble);
						}
						// AnchorBlockerProgress runs for any blockerProgress above -1 that was not
						// handled by an earlier popup, whichever popup was chosen.
						PlayerProfile.AnchorBlockerProgress();
					}
				}
			}
			this.firstEnteredMap = false;
			// If the state is still Default, no popup was chosen, so any help-friends or clue
			// panel left from before is cancelled and hidden.
			if (this.state == MapButtons.GameState.Default)
			{
				this.helpFriends.GetComponent<BouncePopAnimationLossy>().CancelInvoke();
				this.helpFriends.SetActive(false);
				this.clueDiscovered.GetComponent<BouncePopAnimationLossy>().CancelInvoke();
				this.clueDiscovered.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Builds and shows the first clue-blocker panel, or hides it when result is false.
	/// </summary>
	private void EnableMapBlocker(bool result)
	{
		if (result)
		{
			// Under monetizationModel 0 this panel only redirects to MapBlocker2: the state is
			// rolled back to prevState first, so the redirect starts from the earlier state. After
			// more than 100 calls the redirect stops, an error is logged, and this panel is shown
			// instead, which ends a loop between the two states.
			this.debugCount++;
			if (this.debugCount > 100)
			{
				Debug.LogError("Error: UI Loop Detected!");
			}
			else if (PlayerProfile.monetizationModel == 0)
			{
				this.state = this.prevState;
				this.SetState(MapButtons.GameState.MapBlocker2);
				return;
			}
			// Every other popup is cancelled and hidden so that only this panel is on screen.
			this.helpFriends.GetComponent<BouncePopAnimationLossy>().CancelInvoke();
			this.helpFriends.SetActive(false);
			this.clueDiscovered.GetComponent<BouncePopAnimationLossy>().CancelInvoke();
			this.clueDiscovered.SetActive(false);
			this.preGame.GetComponent<BouncePopAnimationLossy>().CancelInvoke();
			this.preGame.SetActive(false);
			this.preGame2.GetComponent<BouncePopAnimationLossy>().CancelInvoke();
			this.preGame2.SetActive(false);
			this.speechBubble.GetComponent<BouncePopAnimationLossy>().CancelInvoke();
			this.speechBubble.SetActive(false);
			this.speechBubble2.GetComponent<BouncePopAnimationLossy>().CancelInvoke();
			this.speechBubble2.SetActive(false);
			this.thoughtBubble.GetComponent<BouncePopAnimationLossy>().CancelInvoke();
			this.thoughtBubble.SetActive(false);
			this.thoughtBubble2.GetComponent<BouncePopAnimationLossy>().CancelInvoke();
			this.thoughtBubble2.SetActive(false);
			this.mapBlocker_ContinueSearchText.text = Localization.Get("continue_searching");
			this.mapBlocker_FacebookText.text = Localization.Get("ask_friends");
			this.mapBlocker_SkipText.text = Localization.Get("get_all_clues");
			this.mapBlocker_Title.text = Localization.Get("three_clues_needed");
			this.mapBlocker_Title.GetComponent<AutoWrap>().Apply(false);
			string prefix = Localization.prefix;
			// For the "de" prefix the title uses smaller characters and wider line spacing; every
			// other prefix resets both to 1.
			if (prefix == "de")
			{
				this.mapBlocker_Title.characterSize = 0.85f;
				this.mapBlocker_Title.lineSpacing = 1.3f;
			}
			else
			{
				this.mapBlocker_Title.characterSize = 1f;
				this.mapBlocker_Title.lineSpacing = 1f;
			}
			this.mapBlocker_Title.RebuildText(false);
			this.darkenBackground.FadeIn(true);
			// Picks the clue image set from blockerLevel, for example (60 - 30) / 15 = 2, and caps
			// it at the last child when there are too few images.
			int clueIndex = (PlayerProfile.blockerLevel - 30) / 15;
			if (clueIndex > this.mapBlocker_ClueParent1.childCount - 1)
			{
				Debug.LogWarning("Clue images are missing; n = " + clueIndex);
				clueIndex = this.mapBlocker_ClueParent1.childCount - 1;
			}
			// Clue slot k is shown once blockerProgress exceeds k - 1. Only the item for the next
			// clue is shown, and the action buttons give way to Next at progress 3.
			this.mapBlocker_ClueParent1.GetChild(clueIndex).gameObject.SetActive(PlayerProfile.blockerProgress > 0);
			this.mapBlocker_ClueParent2.GetChild(clueIndex).gameObject.SetActive(PlayerProfile.blockerProgress > 1);
			this.mapBlocker_ClueParent3.GetChild(clueIndex).gameObject.SetActive(PlayerProfile.blockerProgress > 2);
			this.mapBlocker_Item1.gameObject.SetActive(PlayerProfile.blockerProgress == 0);
			this.mapBlocker_Item2.gameObject.SetActive(PlayerProfile.blockerProgress == 1);
			this.mapBlocker_Item3.gameObject.SetActive(PlayerProfile.blockerProgress == 2);
			this.mapBlocker_Question1.enabled = (PlayerProfile.blockerProgress < 1);
			this.mapBlocker_Question2.enabled = (PlayerProfile.blockerProgress < 2);
			this.mapBlocker_Question3.enabled = (PlayerProfile.blockerProgress < 3);
			this.mapBlocker_ContinueSearch.gameObject.SetActive(PlayerProfile.blockerProgress < 3);
			this.mapBlocker_Facebook.gameObject.SetActive(PlayerProfile.blockerProgress < 3);
			this.mapBlocker_Skip.gameObject.SetActive(PlayerProfile.blockerProgress < 3);
			this.mapBlocker_TimeBar.gameObject.SetActive(PlayerProfile.blockerProgress < 3);
			this.mapBlocker_Next.gameObject.SetActive(PlayerProfile.blockerProgress > 2);
			this.mapBlocker_Title.RebuildText(false);
			// The skip cost falls as clues are found: 15, 10, then 5. At progress 3 or more the
			// text is left unchanged, since the skip button is hidden then.
			switch (PlayerProfile.blockerProgress)
			{
			case 0:
				this.mapBlocker_SkipCost.text = string.Empty + 15;
				break;
			case 1:
				this.mapBlocker_SkipCost.text = string.Empty + 10;
				break;
			case 2:
				this.mapBlocker_SkipCost.text = string.Empty + 5;
				break;
			}
			this.mapBlocker_SkipCost.RebuildText(false);
		}
		if (result)
		{
			// Showing is delayed by 0.25 s through Invoke. Hiding is animated only when the panel
			// is active in the hierarchy, so hiding a panel that is already hidden does nothing.
			this.mapBlocker.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.25f);
		}
		else if (this.mapBlocker.activeInHierarchy)
		{
			this.mapBlocker.GetComponent<BouncePopAnimationLossy>().AnimateHide();
		}
	}

	/// <summary>
	/// Works like EnableMapBlocker with different button texts, and it can animate a freshly earned
	/// clue. It has no redirect or loop counter.
	/// </summary>
	private void EnableMapBlocker2(bool result)
	{
		if (result)
		{
			// newVideoWatched is cleared on every open, so EnableWatchVideos only animates a
			// clipboard for a video watched after this panel was shown.
			this.newVideoWatched = false;
			this.helpFriends.GetComponent<BouncePopAnimationLossy>().CancelInvoke();
			this.helpFriends.SetActive(false);
			this.clueDiscovered.GetComponent<BouncePopAnimationLossy>().CancelInvoke();
			this.clueDiscovered.SetActive(false);
			this.preGame.GetComponent<BouncePopAnimationLossy>().CancelInvoke();
			this.preGame.SetActive(false);
			this.preGame2.GetComponent<BouncePopAnimationLossy>().CancelInvoke();
			this.preGame2.SetActive(false);
			this.speechBubble.GetComponent<BouncePopAnimationLossy>().CancelInvoke();
			this.speechBubble.SetActive(false);
			this.speechBubble2.GetComponent<BouncePopAnimationLossy>().CancelInvoke();
			this.speechBubble2.SetActive(false);
			this.thoughtBubble.GetComponent<BouncePopAnimationLossy>().CancelInvoke();
			this.thoughtBubble.SetActive(false);
			this.thoughtBubble2.GetComponent<BouncePopAnimationLossy>().CancelInvoke();
			this.thoughtBubble2.SetActive(false);
			this.mapBlocker2_ContinueSearchText.text = Localization.Get("earn_clues");
			this.mapBlocker2_FacebookText.text = Localization.Get("ask_friends");
			this.mapBlocker2_SkipText.text = Localization.Get("get_all_clues");
			this.mapBlocker2_Title.text = Localization.Get("three_clues_needed");
			this.mapBlocker2_Title.GetComponent<AutoWrap>().Apply(false);
			string prefix = Localization.prefix;
			if (prefix == "de")
			{
				this.mapBlocker2_Title.characterSize = 0.85f;
				this.mapBlocker2_Title.lineSpacing = 1.3f;
			}
			else
			{
				this.mapBlocker2_Title.characterSize = 1f;
				this.mapBlocker2_Title.lineSpacing = 1f;
			}
			this.mapBlocker2_Title.RebuildText(false);
			this.darkenBackground.FadeIn(true);
			int clueIndex = (PlayerProfile.blockerLevel - 30) / 15;
			if (clueIndex > this.mapBlocker2_ClueParent1.childCount - 1)
			{
				Debug.LogWarning("Clue images are missing; n = " + clueIndex);
				clueIndex = this.mapBlocker2_ClueParent1.childCount - 1;
			}
			this.mapBlocker2_ClueParent1.GetChild(clueIndex).gameObject.SetActive(PlayerProfile.blockerProgress > 0);
			this.mapBlocker2_ClueParent2.GetChild(clueIndex).gameObject.SetActive(PlayerProfile.blockerProgress > 1);
			this.mapBlocker2_ClueParent3.GetChild(clueIndex).gameObject.SetActive(PlayerProfile.blockerProgress > 2);
			// newClueFound animates only the slot that matches the current progress (progress 2
			// pops slot 2). It is then cleared so that reopening the panel does not replay the
			// animation.
			if (this.newClueFound)
			{
				switch (PlayerProfile.blockerProgress)
				{
				case 1:
					this.mapBlocker2_ClueParent1.GetChild(clueIndex).gameObject.GetComponent<BouncePopAnimationLossy>().StartAnimation();
					break;
				case 2:
					this.mapBlocker2_ClueParent2.GetChild(clueIndex).gameObject.GetComponent<BouncePopAnimationLossy>().StartAnimation();
					break;
				case 3:
					this.mapBlocker2_ClueParent3.GetChild(clueIndex).gameObject.GetComponent<BouncePopAnimationLossy>().StartAnimation();
					break;
				}
				this.newClueFound = false;
			}
			this.mapBlocker2_Item1.gameObject.SetActive(PlayerProfile.blockerProgress == 0);
			this.mapBlocker2_Item2.gameObject.SetActive(PlayerProfile.blockerProgress == 1);
			this.mapBlocker2_Item3.gameObject.SetActive(PlayerProfile.blockerProgress == 2);
			this.mapBlocker2_Question1.enabled = (PlayerProfile.blockerProgress < 1);
			this.mapBlocker2_Question2.enabled = (PlayerProfile.blockerProgress < 2);
			this.mapBlocker2_Question3.enabled = (PlayerProfile.blockerProgress < 3);
			this.mapBlocker2_ContinueSearch.gameObject.SetActive(PlayerProfile.blockerProgress < 3);
			this.mapBlocker2_Facebook.gameObject.SetActive(PlayerProfile.blockerProgress < 3);
			this.mapBlocker2_Skip.gameObject.SetActive(PlayerProfile.blockerProgress < 3);
			this.mapBlocker2_TimeBar.gameObject.SetActive(PlayerProfile.blockerProgress < 3);
			this.mapBlocker2_Next.gameObject.SetActive(PlayerProfile.blockerProgress > 2);
			this.mapBlocker2_Title.RebuildText(false);
			switch (PlayerProfile.blockerProgress)
			{
			case 0:
				this.mapBlocker2_SkipCost.text = string.Empty + 15;
				break;
			case 1:
				this.mapBlocker2_SkipCost.text = string.Empty + 10;
				break;
			case 2:
				this.mapBlocker2_SkipCost.text = string.Empty + 5;
				break;
			}
			this.mapBlocker2_SkipCost.RebuildText(false);
		}
		if (result)
		{
			this.mapBlocker2.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.25f);
		}
		else if (this.mapBlocker2.activeInHierarchy)
		{
			this.mapBlocker2.GetComponent<BouncePopAnimationLossy>().AnimateHide();
		}
	}

	/// <summary>
	/// Builds and shows the video-reward panel, or hides it; PlayerProfile.clipboards decides how
	/// many clue slots appear.
	/// </summary>
	private void EnableWatchVideos(bool result)
	{
		if (result)
		{
			this.watchVideos_Title.text = Localization.Get("earn_clues2");
			this.watchVideos_Title.RebuildText(false);
			this.watchVideos_Title.GetComponent<AutoWrap>().Apply(false);
			// Fewer than 3 clipboards offers another video; 3 or more offers to collect the clue.
			if (PlayerProfile.clipboards < 3)
			{
				this.watchVideos_ButtonText.text = Localization.Get("watch_video");
			}
			else
			{
				this.watchVideos_ButtonText.text = Localization.Get("get_clue");
			}
			// With 1 to 3 clipboards, the first that many slots are shown and the newest one
			// animates if newVideoWatched is set. Any other count hides all three slots and shows
			// the default icon.
			switch (PlayerProfile.clipboards)
			{
			case 1:
				this.watchVideos_ClueParent1.SetActive(true);
				this.watchVideos_ClueParent2.SetActive(false);
				this.watchVideos_ClueParent3.SetActive(false);
				if (this.newVideoWatched)
				{
					this.watchVideos_ClueParent1.transform.GetChild(0).GetComponent<BouncePopAnimation>().StartAnimation();
				}
				this.watchVideos_DefaultIcon.SetActive(true);
				this.watchVideos_ClueIcon.SetActive(false);
				break;
			case 2:
				this.watchVideos_ClueParent1.SetActive(true);
				this.watchVideos_ClueParent2.SetActive(true);
				this.watchVideos_ClueParent3.SetActive(false);
				if (this.newVideoWatched)
				{
					this.watchVideos_ClueParent2.transform.GetChild(0).GetComponent<BouncePopAnimation>().StartAnimation();
				}
				this.watchVideos_DefaultIcon.SetActive(true);
				this.watchVideos_ClueIcon.SetActive(false);
				break;
			case 3:
				this.watchVideos_ClueParent1.SetActive(true);
				this.watchVideos_ClueParent2.SetActive(true);
				this.watchVideos_ClueParent3.SetActive(true);
				if (this.newVideoWatched)
				{
					this.watchVideos_ClueParent3.transform.GetChild(0).GetComponent<BouncePopAnimation>().StartAnimation();
				}
				this.watchVideos_DefaultIcon.SetActive(false);
				this.watchVideos_ClueIcon.SetActive(true);
				// The clue index is derived and capped the same way as in the blocker panels,
				// using mapBlocker2_ClueParent1 as the size for all three sets.
				int clueIndex = (PlayerProfile.blockerLevel - 30) / 15;
				if (clueIndex > this.mapBlocker2_ClueParent1.childCount - 1)
				{
					Debug.LogWarning("Clue image out of bounds: " + clueIndex + " Using the last image in the stack");
					clueIndex = this.mapBlocker2_ClueParent1.childCount - 1;
				}
				// The icon copies the UVs and vertices of the clue image for the current
				// blockerProgress, so it shows that clue without a mesh of its own. Progress
				// values other than 1 and 2 use the third set.
				switch (PlayerProfile.blockerProgress)
				{
				case 1:
					this.watchVideos_Icon.mesh.uv = this.mapBlocker2_ClueParent1.GetChild(clueIndex).GetChild(0).GetComponent<MeshFilter>().mesh.uv;
					this.watchVideos_Icon.mesh.vertices = this.mapBlocker2_ClueParent1.GetChild(clueIndex).GetChild(0).GetComponent<MeshFilter>().mesh.vertices;
					break;
				case 2:
					this.watchVideos_Icon.mesh.uv = this.mapBlocker2_ClueParent2.GetChild(clueIndex).GetChild(0).GetComponent<MeshFilter>().mesh.uv;
					this.watchVideos_Icon.mesh.vertices = this.mapBlocker2_ClueParent2.GetChild(clueIndex).GetChild(0).GetComponent<MeshFilter>().mesh.vertices;
					break;
				default:
					this.watchVideos_Icon.mesh.uv = this.mapBlocker2_ClueParent3.GetChild(clueIndex).GetChild(0).GetComponent<MeshFilter>().mesh.uv;
					this.watchVideos_Icon.mesh.vertices = this.mapBlocker2_ClueParent3.GetChild(clueIndex).GetChild(0).GetComponent<MeshFilter>().mesh.vertices;
					break;
				}
				break;
			default:
				this.watchVideos_DefaultIcon.SetActive(true);
				this.watchVideos_ClueIcon.SetActive(false);
				this.watchVideos_ClueParent1.SetActive(false);
				this.watchVideos_ClueParent2.SetActive(false);
				this.watchVideos_ClueParent3.SetActive(false);
				break;
			}
		}
		if (result)
		{
			// Showing and hiding use the same delayed show and active-only hide as the blocker
			// panels.
			this.watchVideos.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.25f);
		}
		else if (this.watchVideos.activeInHierarchy)
		{
			this.watchVideos.GetComponent<BouncePopAnimationLossy>().AnimateHide();
		}
	}
}
