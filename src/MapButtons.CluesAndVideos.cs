/*
 * Runs the search-and-reward popups of the map screen as a state machine. Each Enable method
 * builds one popup's content when its flag is true and bounces the popup in after a short delay,
 * or animates it out when the flag is false and the popup is still active. A search goes through
 * Searching1, where the player picks one of three spots, then Searching2, which rolls whether a
 * clue fragment is found, plays a win or lose animation and, after a timed reveal, counts the
 * fragment and moves to WatchVideos. Three fragments raise blocker progress and set the next clue,
 * and three clues lead to the AllFound popup. PlayerProfile holds the shared counters, and each
 * change made here is written to PlayerPrefs at once.
 */
using System;

using UnityEngine;

public partial class MapButtons : MonoBehaviour
{
	#region search popup

	/// <summary>
	/// Shows the spot-picking popup. The three spot buttons are moved through their parent
	/// UIElement according to the current count of failed searches, so the layout changes after
	/// each miss. The layouts repeat every four counts (0 and 4, 1 and 5, 2 and 6 match), and any
	/// count not listed uses the first layout.
	/// </summary>
	void EnableSearching1(bool result)
	{
		if(result)
		{
			UIElement a;
			UIElement b;
			UIElement c;
			
			// The margins live on each button's parent, which carries the UIElement layout, and
			// portrait and landscape always get the same offsets.
			a = searching1_a.transform.parent.GetComponent<UIElement>();
			b = searching1_b.transform.parent.GetComponent<UIElement>();
			c = searching1_c.transform.parent.GetComponent<UIElement>();
			
			switch(PlayerProfile.videoFails)
			{
			case 0:
			default:
				a.marginX = -140;
				a.marginY = 53;
				
				a.landscapeMarginX = -140;
				a.landscapeMarginY = 53;
				
				b.marginX = 92;
				b.marginY = 29;
				
				b.landscapeMarginX = 92;
				b.landscapeMarginY = 29;
				
				c.marginX = -51;
				c.marginY = -67;
				
				c.landscapeMarginX = -51;
				c.landscapeMarginY = -67;
				break;
			case 1:
				a.marginX = 106;
				a.marginY = -71;
				
				a.landscapeMarginX = 106;
				a.landscapeMarginY = -71;
				
				b.marginX = -45;
				b.marginY = 68;
				
				b.landscapeMarginX = -45;
				b.landscapeMarginY = 68;
				
				c.marginX = -84;
				c.marginY = -68;
				
				c.landscapeMarginX = -84;
				c.landscapeMarginY = -68;
				break;
			case 2:
				a.marginX = -26;
				a.marginY = -19;
				
				a.landscapeMarginX = -26;
				a.landscapeMarginY = -19;
				
				b.marginX = 27;
				b.marginY = 43;
				
				b.landscapeMarginX = 27;
				b.landscapeMarginY = 43;
				
				c.marginX = -156;
				c.marginY = -6;
				
				c.landscapeMarginX = -156;
				c.landscapeMarginY = -6;
				break;
			case 3:
				a.marginX = 44;
				a.marginY = -8;
				
				a.landscapeMarginX = 44;
				a.landscapeMarginY = -8;
				
				b.marginX = -41;
				b.marginY = 56;
				
				b.landscapeMarginX = -41;
				b.landscapeMarginY = 56;
				
				c.marginX = -124;
				c.marginY = -39;
				
				c.landscapeMarginX = -124;
				c.landscapeMarginY = -39;
				break;
				
			case 4:
				a.marginX = -140;
				a.marginY = 53;
				
				a.landscapeMarginX = -140;
				a.landscapeMarginY = 53;
				
				b.marginX = 92;
				b.marginY = 29;
				
				b.landscapeMarginX = 92;
				b.landscapeMarginY = 29;
				
				c.marginX = -51;
				c.marginY = -67;
				
				c.landscapeMarginX = -51;
				c.landscapeMarginY = -67;
				break;
			case 5:
				a.marginX = 106;
				a.marginY = -71;
				
				a.landscapeMarginX = 106;
				a.landscapeMarginY = -71;
				
				b.marginX = -45;
				b.marginY = 68;
				
				b.landscapeMarginX = -45;
				b.landscapeMarginY = 68;
				
				c.marginX = -84;
				c.marginY = -68;
				
				c.landscapeMarginX = -84;
				c.landscapeMarginY = -68;
				break;
			case 6:
				a.marginX = -26;
				a.marginY = -19;
				
				a.landscapeMarginX = -26;
				a.landscapeMarginY = -19;
				
				b.marginX = 27;
				b.marginY = 43;
				
				b.landscapeMarginX = 27;
				b.landscapeMarginY = 43;
				
				c.marginX = -156;
				c.marginY = -6;
				
				c.landscapeMarginX = -156;
				c.landscapeMarginY = -6;
				break;
			}
			
			// The new margins are applied by clearing isInPosition and then calling UpdateUI on
			// each element.
			a.isInPosition = false;
			b.isInPosition = false;
			c.isInPosition = false;
			
			a.UpdateUI();
			b.UpdateUI();
			c.UpdateUI();
			
			searching1_title.text = Localization.Get("search");
			searching1_title.RebuildText();
			
			searching1_desc.text = Localization.Get("select_a_place");
		}
		
		// Shared pattern: showing is delayed 0.25 s through Invoke, and hiding runs only if the
		// popup is still active in the hierarchy, so hiding a popup that is already closed does
		// nothing.
		if(result)
		{
			searching1.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.25f);
		}
		else if (searching1.activeInHierarchy == true)
		{
			searching1.GetComponent<BouncePopAnimationLossy>().AnimateHide();
		}
	}
	
	/// <summary>
	/// Opens the searching popup and decides the outcome before any animation plays, so the later
	/// reveal in UpdateSearching2 only reads didFindClueFragment.
	/// </summary>
	void EnableSearching2(bool result)
	{
		if(result)
		{
			searching2TextSwap = false;
			
			didFindClueFragment = false;
			
			// Base chance of finding a fragment. Each progress threshold below overrides the
			// earlier ones; for example, progress 80 passes 45, 60 and 75 and ends at 0.24 with
			// maxVideoFails raised to 6.
			float chanceOfSearchSuccess = 0.33f;
			
			// Number of misses allowed before a find is forced; see the guarantee check below.
			int maxVideoFails = 5;
			
#region modify the chance of success based on Character Stage
			
			if(PlayerProfile.progress >= 45)
			{
				chanceOfSearchSuccess = 0.30f;
			}
			
			if(PlayerProfile.progress >= 60)
			{
				chanceOfSearchSuccess = 0.27f;
			}
			
			if(PlayerProfile.progress >= 75)
			{
				chanceOfSearchSuccess = 0.24f;
				
				maxVideoFails = 6;
			}
			
			if(PlayerProfile.progress >= 90)
			{
				chanceOfSearchSuccess = 0.22f;
			}
			
			if(PlayerProfile.progress >= 105)
			{
				chanceOfSearchSuccess = 0.20f;
			}
			
#endregion //modify the chance of success based on Character Stage
			
#region Failsafe
			
			// Forces a find when blockerLevel is 30, blocker progress is 0 and no fragments are
			// held.
			if(PlayerProfile.blockerLevel == 30 && 
			   PlayerProfile.blockerProgress == 0 &&
			   PlayerProfile.clipboards == 0)
			{
				didFindClueFragment = true;
			}
			
#endregion //Failsafe
			
#region random chance of success
			
			// The roll only runs when the failsafe has not already decided. Random.value lies in
			// [0, 1], so a chance of 0.33 succeeds on about a third of searches.
			if(!didFindClueFragment && UnityEngine.Random.value < chanceOfSearchSuccess)
			{
				didFindClueFragment = true;
			}
			
#endregion //random chance of success
			
#region 100% success if enough video fails
			
			// Checked against the miss count before this search's miss is added. With
			// maxVideoFails 5, the search that follows four straight misses (videoFails 4) always
			// finds a fragment.
			if(PlayerProfile.videoFails >= maxVideoFails - 1)
			{
				didFindClueFragment = true;
			}
			
#endregion //100% success if enough video fails
			
			// The popup lasts 7 seconds. UpdateSearching2 swaps in the result text 2.5 seconds
			// before this deadline, which is 4.5 seconds in.
			finishSearching = Time.time + 7f;
			
			searching2_title.text = Localization.Get("search");
			searching2_title.RebuildText();
			searching2_desc.text = Localization.Get("searching_area");
			
			// Both result animations are stopped before one is scheduled, so an animation left
			// over from an earlier search does not keep playing.
			searching2_lose.GetComponent<AnimationManager>().Stop();
			searching2_win.GetComponent<AnimationManager>().Stop();
			
			if(didFindClueFragment)
			{
				// A find resets the miss streak and a miss extends it. Both branches save the
				// count at once, so the streak survives a restart.
				PlayerProfile.videoFails = 0;
				PlayerPrefs.SetInt("videoFails", PlayerProfile.videoFails);
				searching2_win.GetComponent<AnimationManager>().Invoke("Play", 0.3f);
			}
			else
			{
				PlayerProfile.videoFails++;
				PlayerPrefs.SetInt("videoFails", PlayerProfile.videoFails);
				searching2_lose.GetComponent<AnimationManager>().Invoke("Play", 0.3f);
			}
		}
		
		if(result)
		{
			searching2.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.25f);
		}
		else if (searching2.activeInHierarchy == true)
		{
			searching2.GetComponent<BouncePopAnimationLossy>().AnimateHide();
		}
	}
	#endregion
	
	#region watch videos
	/// <summary>
	/// Empties the fragment counter and leaves the video screen. It returns to MapBlocker2 with
	/// newClueFound set while blocker progress is below 3, and goes to AllFound otherwise.
	/// </summary>
	void AllClipboards()
	{
		state = GameState.WatchVideos;
		
		PlayerProfile.clipboards = 0;
		PlayerPrefs.SetInt("clipboards", 0);
		
		if(PlayerProfile.blockerProgress < 3)
		{
			newClueFound = true;
			SetState(GameState.MapBlocker2);
		}
		else
		{
			SetState(GameState.AllFound);
		}
	}
	
	/// <summary>
	/// Per-frame input for the video screen where fragments are earned. Escape returns to
	/// MapBlocker2 no more than once per half second, using the nextClick timestamp.
	/// </summary>
	void UpdateWatchVideos()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			if(Time.time > nextClick)
			{
				nextClick = Time.time + 0.5f;
				
				SetState(GameState.MapBlocker2);
			}
		}
		
#region update buttons
		
		// A button is registered when the mouse goes down, and its action runs on release, where
		// CheckMouseUp reports which button was hit.
		if(Input.GetMouseButtonDown(0))
		{
			CheckMouseDown(watchVideos_Close, 25);
			CheckMouseDown(watchVideos_Play, 0);
		}
		
		if(Input.GetMouseButtonUp(0))
		{
			bool released = false;
			
#region close button
			// With fewer than three fragments, Close simply returns to the map. With three or
			// more, it takes the same reset path as AllClipboards.
			if(CheckMouseUp(watchVideos_Close, 25, true))
			{
				if(PlayerProfile.clipboards < 3)
				{
					released = true;
					
					SetState(GameState.MapBlocker2);
				}
				else
				{
					PlayerProfile.clipboards = 0;
					PlayerPrefs.SetInt("clipboards", 0);
					
					if(PlayerProfile.blockerProgress < 3)
					{
						newClueFound = true;
						SetState(GameState.MapBlocker2);
					}
					else
					{
						SetState(GameState.AllFound);
					}
				}
			}
#endregion //close button
			
#region play button
			else if(CheckMouseUp(watchVideos_Play, 0, true))
			{
				// With fewer than three fragments, Play shows a rewarded video if the zone has one
				// ready. Once three are held, it acts like Close and claims the clue.
				if(PlayerProfile.clipboards < 3)
				{
					if(AdColony.IsV4VCAvailable(adcolonyZoneID))
					{
						// state is parked at None while the video start is delayed; DelayPlayV4VC
						// later sets it to Searching1.
						state = GameState.None;
						
						// The video starts after 0.3 s on every platform except Android, which
						// waits 0.05 s. The listed iPhone and console cases fall through to
						// default.
						switch(Application.platform)
						{
						case RuntimePlatform.IPhonePlayer:
						case RuntimePlatform.PS3:
						case RuntimePlatform.XBOX360:
						default:
							Invoke("DelayPlayV4VC", 0.3f);
							break;
						case RuntimePlatform.Android:
							Invoke("DelayPlayV4VC", 0.05f);
							break;
						}
					}
					else
					{
						// When no video is ready, the player only gets an alert and stays on this
						// screen.
						GameManager.Instance.ShowAlertView(string.Empty,
						                                   Localization.Get("no_video"),
						                                   null);
						Debug.Log("MapButtons::UpdateWatchVideos V4VC Ad Not Available");
					}
				}
				else
				{
					PlayerProfile.clipboards = 0;
					PlayerPrefs.SetInt("clipboards", 0);
					
					if(PlayerProfile.blockerProgress < 3)
					{
						newClueFound = true;
						SetState(GameState.MapBlocker2);
					}
					else
					{
						SetState(GameState.AllFound);
					}
				}
			}
#endregion //play button
			
			// released is set only on the Close path taken with fewer than three fragments, but
			// ReleaseButton runs on every mouse-up either way.
			ReleaseButton(released);
		}
#endregion //update buttons
		
	}
	
	/// <summary>
	/// Per-frame input for the spot picker. All three spots, and Escape, lead to the same
	/// Searching2 transition, so the chosen spot never affects the outcome, which EnableSearching2
	/// rolls.
	/// </summary>
	void UpdateSearching1()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			DelayedSearching2();
		}
		
#region update buttons
		
		if(Input.GetMouseButtonDown(0))
		{
			CheckMouseDown(searching1_a, 25);
			CheckMouseDown(searching1_b, 25);
			CheckMouseDown(searching1_c, 25);
		}
		
		if(Input.GetMouseButtonUp(0))
		{
			bool released = false;
			
#region A option
			if(CheckMouseUp(searching1_a, 75, true)) // search top
			{
				released = true;
				
				// Parks state at None for the 0.2 s before DelayedSearching2 runs, which restores
				// Searching1 and then switches.
				state = GameState.None;
				Invoke("DelayedSearching2", 0.2f);
			}
#endregion //A option
			
#region B option
			else if(CheckMouseUp(searching1_b, 75, true)) // search middle
			{
				released = true;
				
				state = GameState.None;
				Invoke("DelayedSearching2", 0.2f);
			}
#endregion //B option
			
#region C option
			else if(CheckMouseUp(searching1_c, 75, true)) // search bottom
			{
				released = true;
				
				state = GameState.None;
				Invoke("DelayedSearching2", 0.2f);
			}
#endregion //C option
			
			ReleaseButton(released);
		}
#endregion update buttons
		
	}
	
	/// <summary>
	/// Puts state back to Searching1 before calling SetState, because the tap handlers leave it at
	/// None during the delay. Escape calls this method directly, with no delay.
	/// </summary>
	void DelayedSearching2()
	{
		state = GameState.Searching1;
		
		SetState(GameState.Searching2);
	}
	
	/// <summary>
	/// Active only while finishSearching is positive. It first swaps the description to the win or
	/// lose text, once, 2.5 s before the deadline. It then closes at the deadline, or earlier on a
	/// click or Escape once that text is showing.
	/// </summary>
	void UpdateSearching2()
	{
		if(finishSearching > 0f && Time.time > finishSearching - 2.5f && searching2TextSwap == false)
		{
			searching2TextSwap = true;
			
			if(didFindClueFragment)
			{
				searching2_desc.text = Localization.Get("video_win");
			}
			else
			{
				searching2_desc.text = Localization.Get("video_lose");
			}
		}
		
		if(finishSearching > 0f)
		{
			if(Time.time > finishSearching || 
			   (searching2TextSwap && (Input.GetMouseButtonUp(0) || Input.GetKeyDown(KeyCode.Escape))))
			{
				// nextClick is pushed half a second ahead; UpdateWatchVideos checks it before
				// acting on Escape.
				nextClick = Time.time + 0.5f;
				
				if(didFindClueFragment)
				{
					// A fragment is counted only on a find. The switch then shows one clue piece
					// per fragment held and bounces in the newest one.
					PlayerProfile.clipboards++;
					newVideoWatched = true;
					
					switch(PlayerProfile.clipboards)
					{
					case 1:
						watchVideos_ClueParent1.SetActive(true);
						watchVideos_ClueParent2.SetActive(false);
						watchVideos_ClueParent3.SetActive(false);
						
						if(newVideoWatched == true)
						{
							watchVideos_ClueParent1.transform.GetChild(0).GetComponent<BouncePopAnimation>().StartAnimation();
						}
						break;
					case 2:
						watchVideos_ClueParent1.SetActive(true);
						watchVideos_ClueParent2.SetActive(true);
						watchVideos_ClueParent3.SetActive(false);
						
						if(newVideoWatched == true)
						{
							watchVideos_ClueParent2.transform.GetChild(0).GetComponent<BouncePopAnimation>().StartAnimation();
						}
						break;
					// The third fragment completes a clue: blocker progress goes up by one, the
					// next clue is set, an analytics event is sent if that singleton exists
					// (errors are only logged), and the per-clue video count is reset. clipboards
					// stays at 3 here and is reset when the player leaves the video screen.
					case 3:
						watchVideos_ClueParent1.SetActive(true);
						watchVideos_ClueParent2.SetActive(true);
						watchVideos_ClueParent3.SetActive(true);
						
						if(newVideoWatched == true)
						{
							watchVideos_ClueParent3.transform.GetChild(0).GetComponent<BouncePopAnimation>().StartAnimation();
						}
						
						PlayerProfile.SetBlockerProgress(PlayerProfile.blockerProgress + 1);
						
						PlayerProfile.SetNextClue();
						
						if(GALDETROAnalytics.Instance != null)
						{
							try
							{
								GALDETROAnalytics.Instance.SendClueEarnedEvent(PlayerProfile.blockerProgress);
							}
							catch
							{
								Debug.LogWarning("###### GALDETROAnalytics Error");
							}
						}
						
						PlayerProfile.nVideosPerClue = 0;
						PlayerPrefs.SetInt("nVideosPerClue", 0);

						break;
					// Any other count, including one above three, hides all pieces.
					default:
						watchVideos_ClueParent1.SetActive(false);
						watchVideos_ClueParent2.SetActive(false);
						watchVideos_ClueParent3.SetActive(false);
						break;
					}

					newVideoWatched = false;
					
					// Saved after the switch, so the stored count matches the pieces shown.
					PlayerPrefs.SetInt("clipboards", PlayerProfile.clipboards);
				}
				
				// Zeroing finishSearching disables both checks above until EnableSearching2 sets a
				// new deadline.
				finishSearching = 0f;
				
				SetState(GameState.WatchVideos);
			}
		}
	}
	#endregion
	
	#region ad colony
	
	/// <summary>
	/// Starts the rewarded video in the configured zone, then sets state to Searching1 directly
	/// rather than through SetState.
	/// </summary>
	void DelayPlayV4VC()
	{
		PlayV4VCAd(adcolonyZoneID, false, false);
		
		state = GameState.Searching1;
	}
	#endregion ad colony
	
	/// <summary>
	/// Shows the popup for a fully earned set of three clues. CancelInvoke stops every pending
	/// Invoke on this component, including delayed popup animations, before the clue-discovered
	/// popup is hidden.
	/// </summary>
	void EnableAllFound(bool result)
	{
		if(result)
		{
			CancelInvoke();
			
			clueDiscovered.SetActive(false);
			
			GameManager.CancelAllLocalNotifications();
			
			int clueIndex;
			int clueFinalIndex;
			
			// Titles in some languages are shrunk to fit, and Italian and German also get wider
			// line spacing.
			switch(Localization.prefix)
			{
			case "it":
			case "de":
				allFound_Title.characterSize = 0.75f;
				allFound_Title.lineSpacing = 1.5f;
				break;
			case "es":
			case "pt":
			case "fr":
				allFound_Title.characterSize = 0.75f;
				allFound_Title.lineSpacing = 1f;
				break;
			default:
				allFound_Title.characterSize = 1f;
				allFound_Title.lineSpacing = 1f;
				break;
			}
			
			darkenBackground.FadeIn(true);
			
			allFound_Title.text = Localization.Get("all_clues_found");
			allFound_Title.RebuildText();
			
			// Each set of clues spans 15 blocker levels, starting at 30, so blockerLevel 60 gives
			// index 2. The image index is clamped to the last child, while clueFinalIndex keeps
			// the raw value for the animation and the text.
			clueIndex = ((PlayerProfile.blockerLevel - 30) / 15);
			clueFinalIndex = clueIndex;
			
			if(clueIndex > allFound_ClueParent1.childCount - 1)
			{
				Debug.LogWarning ("Clue images are missing; n = " + clueIndex);
				clueIndex = allFound_ClueParent1.childCount -1;
			}
			
			// Nothing is shown or played when the index is beyond the animation array.
			if(clueFinalIndex < allFound_animations.Length)
			{
				allFound_animations[clueFinalIndex].SetActive(true);
				
				allFound_ClueParent1.GetChild(clueIndex).gameObject.SetActive(true);
				allFound_ClueParent2.GetChild(clueIndex).gameObject.SetActive(true);
				allFound_ClueParent3.GetChild(clueIndex).gameObject.SetActive(true);
				
				// The collection sound plays three times with increasing arguments, only when
				// sound is on and only the first time this is reached while
				// hasPlayedCollectedSound is false.
				if(PlayerProfile.soundVolume > 0 && hasPlayedCollectedSound == false)
				{
					hasPlayedCollectedSound = true;
					
					UISoundManager.Instance.PlaySound("pu_collection", 0.6f);
					UISoundManager.Instance.PlaySound("pu_collection", 0.9f);
					UISoundManager.Instance.PlaySound("pu_collection", 1.2f);
				}
			}
			
			// Picks the character-name key for this set, uppercased and followed by the sighting
			// text. Index 6 uses an alternative sighting key, and an index above 33 leaves the
			// text unchanged.
			switch(clueFinalIndex)
			{
				case 0:
				allFound_CharacterText.text = Localization.Get("sally").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				case 1:
				allFound_CharacterText.text = Localization.Get("linus").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				case 2:
				allFound_CharacterText.text = Localization.Get("lucy").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				case 3:
				allFound_CharacterText.text = Localization.Get("schroeder").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				case 4:
				allFound_CharacterText.text = Localization.Get("pig_pen").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				case 5:
				allFound_CharacterText.text = Localization.Get("marcie").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				
				case 6:
				allFound_CharacterText.text = Localization.Get("char6").ToUpper() + " " + Localization.Get("has_seen_belle2");
				break;
				case 7:
				allFound_CharacterText.text = Localization.Get("char7").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				case 8:
				allFound_CharacterText.text = Localization.Get("char8").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				case 9:
				allFound_CharacterText.text = Localization.Get("char9").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				case 10:
				allFound_CharacterText.text = Localization.Get("char10").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				case 11:
				allFound_CharacterText.text = Localization.Get("char11").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				
				case 12:
				allFound_CharacterText.text = Localization.Get("char12").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				case 13:
				allFound_CharacterText.text = Localization.Get("char13").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				case 14:
				allFound_CharacterText.text = Localization.Get("char14").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				case 15:
				allFound_CharacterText.text = Localization.Get("char15").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				case 16:
				allFound_CharacterText.text = Localization.Get("char16").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				case 17:
				allFound_CharacterText.text = Localization.Get("char17").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				
				case 18:
				allFound_CharacterText.text = Localization.Get("char18").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				case 19:
				allFound_CharacterText.text = Localization.Get("char19").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				case 20:
				allFound_CharacterText.text = Localization.Get("char20").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				case 21:
				allFound_CharacterText.text = Localization.Get("char21").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				case 22:
				allFound_CharacterText.text = Localization.Get("char22").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				case 23:
				allFound_CharacterText.text = Localization.Get("char23").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				
				case 24:
				allFound_CharacterText.text = Localization.Get("char24").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				case 25:
				allFound_CharacterText.text = Localization.Get("char25").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				case 26:
				allFound_CharacterText.text = Localization.Get("char26").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				case 27:
				allFound_CharacterText.text = Localization.Get("char27").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				case 28:
				allFound_CharacterText.text = Localization.Get("char28").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				case 29:
				allFound_CharacterText.text = Localization.Get("char29").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				
				case 30:
				allFound_CharacterText.text = Localization.Get("char30").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				case 31:
				allFound_CharacterText.text = Localization.Get("char31").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				case 32:
				allFound_CharacterText.text = Localization.Get("char32").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
				case 33:
				allFound_CharacterText.text = Localization.Get("char33").ToUpper() + " " + Localization.Get("has_seen_belle");
				break;
			}
		}
		
		
		if(result)
		{
			allFound.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.25f);
		}
		else if (allFound.activeInHierarchy == true)
		{
			allFound.GetComponent<BouncePopAnimationLossy>().AnimateHide();
		}
	}
	
	void OpenFacebookPrompt()
	{
		SetState(MapButtons.GameState.FacebookPrompt);
	}
	
	/// <summary>
	/// Shows the social login prompt and calls SetNextFacebookPrompt every time it opens.
	/// </summary>
	void EnableFacebookPrompt(bool result)
	{
		if(result)
		{
			facebookPrompt_Text1.text = Localization.Get("facebook_prompt1");
			facebookPrompt_Text2.text = Localization.Get("facebook_prompt2");
			facebookPrompt_Text3.text = Localization.Get("log_in");
			
			darkenBackground.FadeIn(true);
			
			PlayerProfile.SetNextFacebookPrompt();
		}

		if(result)
		{
			facebookPrompt.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.25f);
		}
		else if (facebookPrompt.activeInHierarchy == true)
		{
			facebookPrompt.GetComponent<BouncePopAnimationLossy>().AnimateHide();
		}
	}
	
	/// <summary>
	/// Shows the wait-for-next-video popup. The notify tick is enabled only when
	/// PlayerProfile.notify is positive.
	/// </summary>
	void EnableNextClue(bool result)
	{
		if(result)
		{
			switch(Localization.prefix)
			{
			case "it":
			case "pt":
				nextClue_Title.characterSize = 0.8f;
				nextClue_Title.lineSpacing = 1f;
				break;
			default:
				nextClue_Title.characterSize = 1f;
				nextClue_Title.lineSpacing = 1f;
				break;
			}
			
			nextClue_Title.text = Localization.Get("next_video_in");
			nextClue_Title.RebuildText();
			
			nextClue_NotifyMeText.text = Localization.Get("notify_me");
			nextClue_NotifyMeTick.enabled = (PlayerProfile.notify > 0);
			
			darkenBackground.FadeIn(true);
		}
		
		if(result)
		{
			nextClue.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.25f);
		}
		else if (nextClue.activeInHierarchy == true)
		{
			nextClue.GetComponent<BouncePopAnimationLossy>().AnimateHide();
		}
	}
	
	/// <summary>
	/// Shows a newly found clue over the map. It closes the map blocker and help popups at once and
	/// cancels their pending animations so they do not pop back in.
	/// </summary>
	void EnableClueDiscovered(bool result)
	{
		if(result)
		{
			darkenBackground.FadeIn(true);
			
			mapBlocker.GetComponent<BouncePopAnimationLossy>().CancelInvoke();
			mapBlocker.SetActive(false);
			
			helpFriends.GetComponent<BouncePopAnimationLossy>().CancelInvoke();
			helpFriends.SetActive(false);
		}
		
		if(result)
		{
			newClueFound = true;
			
			if(PlayerProfile.soundVolume > 0)
			{
				UISoundManager.Instance.PlaySound("pu_collection", 0.2f);
			}
			
			// Credits a helping friend. The count is capped at 3 and helpIDs[nValidatedHelp - 1]
			// is used, so with five validated helps the third ID is shown.
			if(nValidatedHelp > 3)
			{
				nValidatedHelp = 3;
			}
			
			if(nValidatedHelp > 0)
			{
				string friendID = helpIDs[nValidatedHelp - 1];
				
				// The portrait is set from the friend ID before the friend lookup, so it is
				// applied even when the lookup returns null and the name area is hidden.
				SocialManager.Instance.GetComponent<FaceAtlas>().SetMesh(clueDiscovered_FacebookPortrait.gameObject, friendID, true);
				
				SocialUserData profileObject = SocialManager.Instance.GetFriendWithID(SocialType.FACEBOOK, friendID);
				if(profileObject != null)
				{
					string friendName = "" + SocialManager.Instance.GetFriendWithID(SocialType.FACEBOOK, friendID).m_firstName;
					int maxFriendNameLength = 12;
					
					// First names longer than 12 characters are cut to 12; for example, a
					// 15-character name keeps its first 12.
					if(friendName.Length > maxFriendNameLength)
					{
						friendName = friendName.Substring(0, maxFriendNameLength);
					}
					
					clueDiscovered_FacebookText.text = friendName;
					
					clueDiscovered_FacebookStuff.SetActive(true);
				}
				else
				{
					clueDiscovered_FacebookStuff.SetActive(false);
				}
			}
			else
			{
				clueDiscovered_FacebookStuff.SetActive(false);
			}
			
			clueDiscovered_Title.text = Localization.Get("clue_discovered");
			clueDiscovered_Title.RebuildText();
			
			// Clue index across all sets: three clues per set, plus the clue just earned.
			// blockerLevel 45 with blockerProgress 2 gives 1 * 3 + 1 = 4. An index out of range is
			// clamped to the last image.
			int clueFinalIndex = (((PlayerProfile.blockerLevel - 30) / 15) * 3) + (PlayerProfile.blockerProgress - 1);

			if(clueFinalIndex > clueDiscovered_ClueParent.childCount - 1)
			{
				Debug.LogWarning ("Clue images are missing; n = " + clueFinalIndex);
				clueFinalIndex = clueDiscovered_ClueParent.childCount - 1;
			}
			
			// Exactly one clue image is left active.
			for(int n = 0; n < clueDiscovered_ClueParent.childCount; n++)
			{
				clueDiscovered_ClueParent.GetChild(n).gameObject.SetActive(n == clueFinalIndex);
			}
			
			clueDiscovered.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.25f);

		}
		else if (clueDiscovered.activeInHierarchy == true)
		{
			clueDiscovered.GetComponent<BouncePopAnimationLossy>().AnimateHide();
		}
	}
	
	/// <summary>
	/// Shows the currency shop. The test group chooses the labels, which group objects are shown,
	/// the six bundle amounts and the store product names used for prices. Any group other than 1
	/// or 2 uses the default set, whose top bundle is 2000.
	/// </summary>
	void EnableCurrency(bool result)
	{
		if(result)
		{
			darkenBackground.FadeIn(true);
		}
		
		if(result)
		{
			currency_Description.text = Localization.Get("buy_more_beagle_bucks");
			
			// Default amounts. Groups 1 and 2 drop 2000 and add a smaller first bundle (15 or 25).
			int[] bundles = new int[] {50, 125, 200, 350, 800, 2000};
			
			switch(PlayerProfile.abTestingGroup)
			{
			case 1:
				currency_ButtonText1a.text = Localization.Get("currency_small");
				currency_ButtonText2a.text = Localization.Get("currency_bundle");
				currency_ButtonText3a.text = Localization.Get("currency_bowl");
				currency_ButtonText4a.text = Localization.Get("currency_bag");
				currency_ButtonText5a.text = Localization.Get("currency_basket");
				currency_ButtonText6a.text = Localization.Get("currency_box");
				
				foreach(GameObject go in currency_abGroup0)
				{
					go.SetActive(false);
				}
				
				foreach(GameObject go in currency_abGroup1)
				{
					go.SetActive(true);
				}
				
				foreach(GameObject go in currency_abGroup2)
				{
					go.SetActive(false);
				}
				
				bundles = new int[] {15, 50, 125, 200, 350, 800};
				break;
			case 2:
				currency_ButtonText1a.text = Localization.Get("currency_medium");
				currency_ButtonText2a.text = Localization.Get("currency_bundle");
				currency_ButtonText3a.text = Localization.Get("currency_bowl");
				currency_ButtonText4a.text = Localization.Get("currency_bag");
				currency_ButtonText5a.text = Localization.Get("currency_basket");
				currency_ButtonText6a.text = Localization.Get("currency_box");
				
				foreach(GameObject go in currency_abGroup0)
				{
					go.SetActive(false);
				}
				
				foreach(GameObject go in currency_abGroup1)
				{
					go.SetActive(false);
				}
				
				foreach(GameObject go in currency_abGroup2)
				{
					go.SetActive(true);
				}

				bundles = new int[] {25, 50, 125, 200, 350, 800};
				break;
			default:
				currency_ButtonText1a.text = Localization.Get("currency_bundle");
				currency_ButtonText2a.text = Localization.Get("currency_bowl");
				currency_ButtonText3a.text = Localization.Get("currency_bag");
				currency_ButtonText4a.text = Localization.Get("currency_basket");
				currency_ButtonText5a.text = Localization.Get("currency_box");
				currency_ButtonText6a.text = Localization.Get("currency_barrel");
				
				foreach(GameObject go in currency_abGroup0)
				{
					go.SetActive(true);
				}
				
				foreach(GameObject go in currency_abGroup1)
				{
					go.SetActive(false);
				}
				
				foreach(GameObject go in currency_abGroup2)
				{
					go.SetActive(false);
				}
				break;
			}
			
			// The loop always writes six entries, so currency_Bundles and every bundles array need
			// at least six.
			for(int n = 0; n < 6; n++)
			{
				currency_Bundles[n].text = "" + bundles[n];
				currency_Bundles[n].RebuildText(true);
			}
			
			currency_Title.text = "" + PlayerProfile.premiumCurrency;
			currency_Title.RebuildText();
			
			// Prices come from GameManager after CheckRegisteredItems. Without an instance, the
			// price labels keep their previous text.
			if(GameManager.Instance != null)
			{
				GameManager.Instance.CheckRegisteredItems();
				
				switch(PlayerProfile.abTestingGroup)
				{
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
			
			// This popup opens after 0.125 s rather than 0.25 s.
			currency.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.125f);
		}
		else if (currency.activeInHierarchy == true)
		{
			currency.GetComponent<BouncePopAnimationLossy>().AnimateHide();
		}
	}
	
	/// <summary>
	/// True for even numbers. An even i divides exactly. An odd i lands on .5, which
	/// Mathf.RoundToInt rounds to the even neighbour, so 31 gives 15.5, then 16, and 32 - 31 = 1,
	/// which is not zero.
	/// </summary>
	bool IsEven(int i)
	{
		return Mathf.RoundToInt((float)i / 2f) * 2 - i == 0;
	}
	
	/// <summary>
	/// Shows or hides one of two thought bubbles, chosen by whether blockerLevel is even. nextClick
	/// is only moved later, to at least half a second from now, and never earlier.
	/// </summary>
	void EnableThoughtBubble(bool result)
	{
		if(result)
		{
			darkenBackground.FadeIn(false);
			
			if(Time.time + 0.5f > nextClick)
			{
				nextClick = Time.time + 0.5f;
			}
		}

		// The even bubble opens after 0.5 s and the odd one opens at once, while the other bubble
		// is deactivated outright. Unlike the other popups, hiding here does not check
		// activeInHierarchy.
		if(IsEven(PlayerProfile.blockerLevel))
		{
			thoughtBubble2.SetActive(false);
			
			if(result)
			{
				thoughtBubble.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
			}
			else
			{
				thoughtBubble.GetComponent<BouncePopAnimationLossy>().AnimateHide();
			}
		}
		else
		{
			thoughtBubble.SetActive(false);
			
			if(result)
			{
				thoughtBubble2.GetComponent<BouncePopAnimationLossy>().StartAnimation();
			}
			else
			{
				thoughtBubble2.GetComponent<BouncePopAnimationLossy>().AnimateHide();
			}
		}
	}
}
