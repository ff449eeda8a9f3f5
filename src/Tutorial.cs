/*
 * Runs scripted, step-by-step tutorials on top of the Match3 board that shares this GameObject.
 * The static tutorialIndex picks which script runs, and tutorialPhase records the current step
 * within it. Each IncrementTutorialN call performs one step: it darkens the background, highlights
 * cells, pulses a candy and shows a localized popup, or else tears those down. A step is triggered
 * by one of three things: MoveMade after a move, a tap or Escape caught in Update while
 * waitForClick is set, or an Invoke callback scheduled by name after a delay. While a script runs,
 * IsMoveAllowed accepts, rejects or snaps each attempted swap, ShowTip gates hints, and
 * CanOpenPauseMenu reports whether pausing is blocked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Tutorial : MonoBehaviour
{
	public enum TutorialLevel
	{
		LUCKY_CLOVER = 151
	}

	/// <summary>
	/// LUCKY_CLOVER has the same value as tutorialIndex 16, which every step dispatcher sends to
	/// IncrementTutorial(TutorialStep.LUCKY_CLOVER).
	/// </summary>
	public enum TutorialStep
	{
		LUCKY_CLOVER = 16
	}

	/// <summary>
	/// Static, so every instance shares one value. Each dispatcher switches on it: SetupPieces,
	/// MoveMade and Update handle 0 to 16, while IsMoveAllowed and ShowTip handle 0 to 20. Any
	/// other value makes the step dispatchers do nothing and makes IsMoveAllowed and ShowTip return
	/// false. HighlightCell and UnHighlightCell also treat index 5 specially.
	/// </summary>
	public static int tutorialIndex = 5;
	/// <summary>
	/// Faded in when a step needs the player's attention and faded out when the board is free.
	/// SetupPieces also pins it to a fixed z on every call.
	/// </summary>
	public VertexColorFade darkenBackground;
	/// <summary>
	/// Main instruction popup, driven by ShowMessage and HideMessage. Script 13 uses popup2
	/// instead, through ShowMessage2 and HideMessage2.
	/// </summary>
	public BouncePopAnimationLossy popup;
	public BouncePopAnimationLossy popup2;
	public TextMesh instructions;
	public TextMesh instructions2;
	/// <summary>
	/// ShowMessage shows this button only if waitForClick is already true when the message appears,
	/// so steps that wait for a tap set waitForClick before calling ShowMessage.
	/// </summary>
	public GameObject buttonNext;
	/// <summary>
	/// Step counter within the current script. Most handlers raise it inside the case they run, so
	/// a given value means "this step's content is on screen and waiting". IsMoveAllowedN and
	/// ShowTipN read the same counter.
	/// </summary>
	public int tutorialPhase;
	/// <summary>
	/// Holds three children. Script 14 enables exactly one child's renderer at a time to switch the
	/// shown face.
	/// </summary>
	public GameObject faces;
	/// <summary>
	/// Taps and Escape are ignored until Time.time passes this value. Steps set it 0.25 s ahead, so
	/// the tap that opened a step cannot also close it.
	/// </summary>
	private float nextClick;
	/// <summary>
	/// Set by steps that advance on a tap. Update clears it on the press, or on Escape.
	/// </summary>
	private bool waitForClick;
	/// <summary>
	/// The Match3 component on the same GameObject, fetched in Awake. Every step reads or drives
	/// the board through it.
	/// </summary>
	private Match3 mainState;
	/// <summary>
	/// Second half of a two-stage tap: a press sets it, and the matching release advances the step.
	/// Escape clears it, so the release that follows cannot advance the step a second time.
	/// </summary>
	private bool waitForButtonUp;
	/// <summary>
	/// Used by Update14 to remember that a press began over the highlighted power-up button. Only a
	/// release after such a press counts.
	/// </summary>
	private bool b14_0;
	private bool b14_1;
	/// <summary>
	/// Next time Update14 plays the shake animation on the highlighted power-up button.
	/// </summary>
	private float nextShake;
	/// <summary>
	/// Animations started by HideMessage or HideMessage2, which skip null entries and then empty
	/// the list, so each queued item plays once.
	/// </summary>
	public List<BouncePopAnimation> itemsToBounceAtEnd = new List<BouncePopAnimation>();
	/// <summary>
	/// Transform of the candy that Update pulses. Null means no pulse is running.
	/// </summary>
	private Transform animationTarget;
	/// <summary>
	/// Glow object created by Match3.CreateGlowingCandy2 for the pulsing candy. StopAnimation
	/// destroys it.
	/// </summary>
	private GameObject glowCandy;
	/// <summary>
	/// Base tint for the glow. Update multiplies it, alpha included, by (pulse + 1) * 0.3, so the
	/// tint swings between 0 and 0.6 times this colour.
	/// </summary>
	private Color glowCol = new Color(0.43529412f, 0.40784314f, 0.1882353f, 0.5f);
	/// <summary>
	/// Start time of the current pulse. Recording it makes every pulse begin at sin(0) = 0, the
	/// resting scale.
	/// </summary>
	private float startTime;
	/// <summary>
	/// Expected swap cells for the current phase. IsMoveAllowedN writes them and then snaps the
	/// player's move to them.
	/// </summary>
	private Match3.Int2 selected0;
	private Match3.Int2 swap0;
	/// <summary>
	/// Lets SetupPieces run the opening step once. Every SetupPieces call clears it, and only
	/// PlayTutorial and MoveMade set it again.
	/// </summary>
	private bool canCallSetup = true;
	/// <summary>
	/// Cleared by the first step of every script. ReleasePauseMenu sets it again 0.5 s after the
	/// last step.
	/// </summary>
	private bool canOpenPauseMenu = true;

	private void Awake()
	{
		// GetComponent searches only this GameObject, so Tutorial must sit beside Match3.
		// Otherwise mainState stays null and every step throws.
		mainState = gameObject.GetComponent<Match3>();
	}

	private void Start()
	{
		// Lays out the popup once at start through its UIElement.
		popup.gameObject.GetComponent<UIElement>().UpdateUI();
	}

	/// <summary>
	/// Starts a script from its first step. It resets the phase and sets canCallSetup, so
	/// SetupPieces runs the opening step even if SetupPieces already ran since the last move.
	/// </summary>
	public void PlayTutorial(int index)
	{
		Tutorial.tutorialIndex = index;
		tutorialPhase = 0;
		canCallSetup = true;
		SetupPieces();
	}

	/// <summary>
	/// Runs the opening step of the current script, at most once per arming. Example: PlayTutorial
	/// calls this and step 0 runs; a second call before MoveMade only repositions the background,
	/// because canCallSetup is now false.
	/// </summary>
	public void SetupPieces()
	{
		// Applied on every call, whether or not the opening step runs.
		darkenBackground.transform.position = new Vector3(darkenBackground.transform.position.x, darkenBackground.transform.position.y, -0.142f);
		if (canCallSetup)
		{
			// Resetting the phase and waitForClick here discards any step or pending tap left over
			// from an earlier run.
			tutorialPhase = 0;
			waitForClick = false;
			// Indices 0 to 15 have their own handlers, and 16 uses the shared handler with
			// LUCKY_CLOVER. Other indices run nothing.
			switch (tutorialIndex)
			{
				case 0:
				{
					IncrementTutorial0();
					break;
				}
				case 1:
				{
					IncrementTutorial1();
					break;
				}
				case 2:
				{
					IncrementTutorial2();
					break;
				}
				case 3:
				{
					IncrementTutorial3();
					break;
				}
				case 4:
				{
					IncrementTutorial4();
					break;
				}
				case 5:
				{
					IncrementTutorial5();
					break;
				}
				case 6:
				{
					IncrementTutorial6();
					break;
				}
				case 7:
				{
					IncrementTutorial7();
					break;
				}
				case 8:
				{
					IncrementTutorial8();
					break;
				}
				case 9:
				{
					IncrementTutorial9();
					break;
				}
				case 10:
				{
					IncrementTutorial10();
					break;
				}
				case 11:
				{
					IncrementTutorial11();
					break;
				}
				case 12:
				{
					IncrementTutorial12();
					break;
				}
				case 13:
				{
					IncrementTutorial13();
					break;
				}
				case 14:
				{
					IncrementTutorial14();
					break;
				}
				case 15:
				{
					IncrementTutorial15();
					break;
				}
				case 16:
				{
					IncrementTutorial(Tutorial.TutorialStep.LUCKY_CLOVER);
					break;
				}
			}
		}
		// Cleared unconditionally, so only PlayTutorial or MoveMade can let the opening step run
		// again.
		canCallSetup = false;
	}

	/// <summary>
	/// Re-lays out the popup, for example after the screen size changes.
	/// </summary>
	public void ReDrawTutorial()
	{
		popup.GetComponent<UIElement>().UpdateUI();
		// For script 13 in portrait, the popup y is set to 0.04 after UpdateUI, so this override
		// is the last value applied, matching what IncrementTutorial13 does at phase 0.
		if (tutorialIndex == 13 && Screen.height > Screen.width)
		{
			popup.transform.localPosition = new Vector3(popup.transform.localPosition.x, 0.04f, popup.transform.localPosition.z);
		}
	}

	/// <summary>
	/// Advances the current script by one step in response to a move. It also sets canCallSetup, so
	/// a later SetupPieces call restarts the script at phase 0. Guided swap steps wait for this
	/// call rather than for a tap.
	/// </summary>
	public void MoveMade()
	{
		canCallSetup = true;
		switch (tutorialIndex)
		{
			case 0:
			{
				IncrementTutorial0();
				break;
			}
			case 1:
			{
				IncrementTutorial1();
				break;
			}
			case 2:
			{
				IncrementTutorial2();
				break;
			}
			case 3:
			{
				IncrementTutorial3();
				break;
			}
			case 4:
			{
				IncrementTutorial4();
				break;
			}
			case 5:
			{
				IncrementTutorial5();
				break;
			}
			case 6:
			{
				IncrementTutorial6();
				break;
			}
			case 7:
			{
				IncrementTutorial7();
				break;
			}
			case 8:
			{
				IncrementTutorial8();
				break;
			}
			case 9:
			{
				IncrementTutorial9();
				break;
			}
			case 10:
			{
				IncrementTutorial10();
				break;
			}
			case 11:
			{
				IncrementTutorial11();
				break;
			}
			case 12:
			{
				IncrementTutorial12();
				break;
			}
			case 13:
			{
				IncrementTutorial13();
				break;
			}
			case 14:
			{
				IncrementTutorial14();
				break;
			}
			case 15:
			{
				IncrementTutorial15();
				break;
			}
			case 16:
			{
				IncrementTutorial(Tutorial.TutorialStep.LUCKY_CLOVER);
				break;
			}
		}
	}

	/// <summary>
	/// Turns a tap into a step advance in two stages, press then release, each gated by nextClick.
	/// It then animates the pulsing candy and, for script 14 only, hands off to Update14.
	/// </summary>
	private void Update()
	{
		if (waitForClick)
		{
			// A press only arms the release, so the step changes when the finger lifts, matching
			// the down and release sounds.
			if (Input.GetMouseButtonDown(0) && Time.time > nextClick)
			{
				waitForClick = false;
				waitForButtonUp = true;
				if (PlayerProfile.soundVolume > 0)
				{
					UISoundManager.Instance.PlayDownSound(null);
				}
			}
			// Escape advances at once, with no release needed. If a press and Escape arrive in the
			// same frame, this check still runs and clears waitForButtonUp, so the step is not
			// advanced twice.
			if (Input.GetKeyDown(KeyCode.Escape) && Time.time > nextClick)
			{
				waitForClick = false;
				waitForButtonUp = false;
				switch (tutorialIndex)
				{
					case 0:
					{
						IncrementTutorial0();
						break;
					}
					case 1:
					{
						IncrementTutorial1();
						break;
					}
					case 2:
					{
						IncrementTutorial2();
						break;
					}
					case 3:
					{
						IncrementTutorial3();
						break;
					}
					case 4:
					{
						IncrementTutorial4();
						break;
					}
					case 5:
					{
						IncrementTutorial5();
						break;
					}
					case 6:
					{
						IncrementTutorial6();
						break;
					}
					case 7:
					{
						IncrementTutorial7();
						break;
					}
					case 8:
					{
						IncrementTutorial8();
						break;
					}
					case 9:
					{
						IncrementTutorial9();
						break;
					}
					case 10:
					{
						IncrementTutorial10();
						break;
					}
					case 11:
					{
						IncrementTutorial11();
						break;
					}
					case 12:
					{
						IncrementTutorial12();
						break;
					}
					case 13:
					{
						IncrementTutorial13();
						break;
					}
					case 14:
					{
						IncrementTutorial14();
						break;
					}
					case 15:
					{
						IncrementTutorial15();
						break;
					}
					case 16:
					{
						IncrementTutorial(Tutorial.TutorialStep.LUCKY_CLOVER);
						break;
					}
				}
			}
		}
		// Checked outside the waitForClick block, because the press already cleared waitForClick.
		// A release in any later frame completes the tap.
		if (waitForButtonUp && Input.GetMouseButtonUp(0) && Time.time > nextClick)
		{
			waitForButtonUp = false;
			switch (tutorialIndex)
			{
				case 0:
				{
					IncrementTutorial0();
					break;
				}
				case 1:
				{
					IncrementTutorial1();
					break;
				}
				case 2:
				{
					IncrementTutorial2();
					break;
				}
				case 3:
				{
					IncrementTutorial3();
					break;
				}
				case 4:
				{
					IncrementTutorial4();
					break;
				}
				case 5:
				{
					IncrementTutorial5();
					break;
				}
				case 6:
				{
					IncrementTutorial6();
					break;
				}
				case 7:
				{
					IncrementTutorial7();
					break;
				}
				case 8:
				{
					IncrementTutorial8();
					break;
				}
				case 9:
				{
					IncrementTutorial9();
					break;
				}
				case 10:
				{
					IncrementTutorial10();
					break;
				}
				case 11:
				{
					IncrementTutorial11();
					break;
				}
				case 12:
				{
					IncrementTutorial12();
					break;
				}
				case 13:
				{
					IncrementTutorial13();
					break;
				}
				case 14:
				{
					IncrementTutorial14();
					break;
				}
				case 15:
				{
					IncrementTutorial15();
					break;
				}
				case 16:
				{
					IncrementTutorial(Tutorial.TutorialStep.LUCKY_CLOVER);
					break;
				}
			}
			if (PlayerProfile.soundVolume > 0)
			{
				UISoundManager.Instance.PlayReleaseSound(null);
			}
		}
		if (animationTarget != null)
		{
			// Angular speed 6 rad/s gives a period of about 1.05 s. The scale swings between 0.925
			// and 1.075; at about 0.26 s, sin = 1 and the scale is 1.075.
			float pulse = Mathf.Sin((Time.time - startTime) * 6f);
			animationTarget.localScale = Vector3.one * (1f + 0.075f * pulse);
			if (glowCandy != null)
			{
				glowCandy.renderer.material.SetColor("_TintColor", this.glowCol * (pulse + 1f) * 0.3f);
				if (glowCandy.transform.childCount > 0)
				{
					// Uses the same pulse: the glow child's scale runs from 0.7 at pulse -1 to 1.0
					// at pulse +1, equally on all three axes.
					glowCandy.transform.GetChild(0).localScale = new Vector3(0.7f + 0.15f * (1f + 1f * pulse), 0.7f + 0.15f * (1f + 1f * pulse), 0.7f + 0.15f * (1f + 1f * pulse));
				}
			}
		}
		// Only script 14 needs frame-by-frame polling, because its button and cell taps do not go
		// through waitForClick.
		if (Tutorial.tutorialIndex != 14)
		{
			return;
		}
		this.Update14();
	}

	/// <summary>
	/// Script 0 guides three swaps and then shows a closing message. Phases 0, 2 and 4 highlight
	/// the cells, show text and pulse the candy to move, then wait for MoveMade. Phases 1, 3 and 5
	/// tear that down and schedule the next step after 1.25, 1.15 and 1.4 s, letting the board
	/// settle. Phase 6 waits for a tap, phase 7 schedules ReleasePauseMenu, and phase 8 matches no
	/// case, so later calls do nothing.
	/// </summary>
	private void IncrementTutorial0()
	{
		switch (tutorialPhase)
		{
			case 0:
			{
				darkenBackground.FadeIn();
				// Cells are paired by index: (5,4), (5,5), (6,5), (5,6). IsMoveAllowed0 expects
				// the swap (5,5)<->(6,5) in the next phase.
				int[] xs = new int[] { 5, 5, 6, 5 };
				int[] ys = new int[] { 4, 5, 5, 6 };
				mainState.HighlightCells(CreatePositions(xs, ys));
				tutorialPhase = tutorialPhase + 1;
				ShowMessage(Localization.Get("tutorial0_0"));
				// Pausing stays blocked from the first step until ReleasePauseMenu runs.
				canOpenPauseMenu = false;
				AnimateCandy(6, 5);
				break;
			}
			case 1:
			{
				darkenBackground.FadeOut();
				mainState.UnHighlightCells();
				tutorialPhase = tutorialPhase + 1;
				// CancelInvoke drops every pending Invoke on this component, so only the timer
				// scheduled next can fire. This includes any earlier step or ReleasePauseMenu
				// still waiting.
				CancelInvoke();
				// Invoke finds the method by its name as a string, so renaming IncrementTutorial0
				// would silently stop the chain.
				Invoke("IncrementTutorial0", 1.25f);
				HideMessage();
				StopAnimation();
				break;
			}
			case 2:
			{
				darkenBackground.FadeIn();
				int[] xs = new int[] { 3, 4, 4, 5 };
				int[] ys = new int[] { 3, 4, 3, 3 };
				mainState.HighlightCells(CreatePositions(xs, ys));
				tutorialPhase = tutorialPhase + 1;
				ShowMessage(Localization.Get("tutorial0_1"));
				AnimateCandy(4, 4);
				break;
			}
			case 3:
			{
				darkenBackground.FadeOut();
				mainState.UnHighlightCells();
				tutorialPhase = tutorialPhase + 1;
				CancelInvoke();
				Invoke("IncrementTutorial0", 1.15f);
				HideMessage();
				StopAnimation();
				break;
			}
			case 4:
			{
				darkenBackground.FadeIn();
				int[] xs = new int[] { 6, 6, 7, 6 };
				int[] ys = new int[] { 4, 5, 6, 6 };
				mainState.HighlightCells(CreatePositions(xs, ys));
				tutorialPhase = tutorialPhase + 1;
				ShowMessage(Localization.Get("tutorial0_2"));
				AnimateCandy(7, 6);
				break;
			}
			case 5:
			{
				darkenBackground.FadeOut();
				mainState.UnHighlightCells();
				tutorialPhase = tutorialPhase + 1;
				CancelInvoke();
				Invoke("IncrementTutorial0", 1.4f);
				// The last guided swap re-anchors the candies before the closing message appears.
				AnchorCandies();
				HideMessage();
				StopAnimation();
				break;
			}
			case 6:
			{
				darkenBackground.FadeIn();
				// The 0.25 s guard and waitForClick are set before ShowMessage, so the Next button
				// appears.
				nextClick = Time.time + 0.25f;
				waitForClick = true;
				tutorialPhase = tutorialPhase + 1;
				ShowMessage(Localization.Get("tutorial0_3"));
				break;
			}
			case 7:
			{
				darkenBackground.FadeOut();
				HideMessage();
				CancelInvoke();
				// Restores the pause menu half a second after the closing message hides.
				Invoke("ReleasePauseMenu", 0.5f);
				tutorialPhase = tutorialPhase + 1;
				break;
			}
		}
	}

	/// <summary>
	/// Delegates to Match3.ReAnchorCandies2. Called at the last guided swap of scripts 0 to 6, and
	/// at both swaps in script 6.
	/// </summary>
	private void AnchorCandies()
	{
		mainState.ReAnchorCandies2();
	}

	/// <summary>
	/// Runs only through Invoke by name. It re-enables the in-game pause button and lets
	/// CanOpenPauseMenu report true again.
	/// </summary>
	private void ReleasePauseMenu()
	{
		mainState.inGameButtons.EnablePauseButton(true);
		canOpenPauseMenu = true;
	}

	/// <summary>
	/// Pairs x[i] with y[i], taking the length from x. y must be at least as long as x, or indexing
	/// throws; extra y values are ignored. Example: {4},{7} gives the single cell (4,7).
	/// </summary>
	private Match3.Int2[] CreatePositions(int[] x, int[] y)
	{
		Match3.Int2[] positions = new Match3.Int2[x.Length];
		for (int i = 0; i < x.Length; i++)
		{
			positions[i] = new Match3.Int2(x[i], y[i]);
		}
		return positions;
	}

	/// <summary>
	/// Raises the phase before drawing, unlike the other scripts, so SetupPieces' first call draws
	/// phase 1 and phase 0 is never drawn. The cap at 7 means any further call redraws phase 7 and
	/// schedules ReleasePauseMenu again.
	/// </summary>
	private void IncrementTutorial1()
	{
		if (tutorialPhase < 7)
		{
			tutorialPhase = tutorialPhase + 1;
		}
		DrawTutorial1();
	}

	/// <summary>
	/// Draws script 1 for the phase IncrementTutorial1 just set. First comes a guided swap (phase
	/// 1), then a 1.1 s delay. Next a tap on a single cell (phase 3) leads to a second guided swap
	/// (phase 4). After a 3 s delay, a closing tap message shows the level score (phase 6), and
	/// phase 7 ends the script.
	/// </summary>
	private void DrawTutorial1()
	{
		switch (tutorialPhase)
		{
			case 1:
			{
				darkenBackground.FadeIn();
				int[] xs = new int[] { 5, 5, 5, 6, 5 };
				int[] ys = new int[] { 4, 5, 6, 6, 7 };
				mainState.HighlightCells(CreatePositions(xs, ys));
				ShowMessage(Localization.Get("tutorial1_0"));
				canOpenPauseMenu = false;
				AnimateCandy(6, 6);
				break;
			}
			case 2:
			{
				darkenBackground.FadeOut();
				mainState.UnHighlightCells();
				CancelInvoke();
				Invoke("IncrementTutorial1", 1.1f);
				HideMessage();
				StopAnimation();
				break;
			}
			case 3:
			{
				darkenBackground.FadeIn();
				int[] xs = new int[] { 5 };
				int[] ys = new int[] { 4 };
				mainState.HighlightCells(CreatePositions(xs, ys));
				nextClick = Time.time + 0.25f;
				waitForClick = true;
				ShowMessage(Localization.Get("tutorial1_1"));
				AnimateCandy(5, 4);
				break;
			}
			// Reached by the tap from phase 3. It keeps the background dark and the candy pulsing,
			// and only widens the highlight to the swap pair and its neighbours.
			case 4:
			{
				int[] xs = new int[] { 5, 4, 5, 6 };
				int[] ys = new int[] { 4, 3, 3, 3 };
				mainState.HighlightCells(CreatePositions(xs, ys));
				ShowMessage(Localization.Get("tutorial1_2"));
				break;
			}
			case 5:
			{
				darkenBackground.FadeOut();
				mainState.UnHighlightCells();
				AnchorCandies();
				CancelInvoke();
				Invoke("IncrementTutorial1", 3f);
				HideMessage();
				StopAnimation();
				break;
			}
			case 6:
			{
				darkenBackground.FadeIn();
				nextClick = Time.time + 0.25f;
				waitForClick = true;
				// Joins two localized strings around the level's nScore1, separated by spaces.
				// Example: nScore1 = 1000 gives "<tutorial0_0_1> 1000 <tutorial0_0_2>".
				ShowMessage(string.Concat(new object[] { Localization.Get("tutorial0_0_1"), " ", mainState.level.data.nScore1, " ", Localization.Get("tutorial0_0_2") }));
				break;
			}
			case 7:
			{
				darkenBackground.FadeOut();
				HideMessage();
				CancelInvoke();
				Invoke("ReleasePauseMenu", 0.5f);
				break;
			}
		}
	}

	/// <summary>
	/// Accepts a swap that lands near the scripted one, then snaps it. Each end must be within one
	/// cell on both axes of its expected cell, in either orientation. On a match, selected and swap
	/// are overwritten through ref so the board performs the exact scripted move. Example at phase
	/// 1: a drag from (6,5) to (5,5) is at most one cell from (6,6) and (5,6), so it becomes
	/// (6,6)-&gt;(5,6). Phases without a case return false, blocking moves during taps and delays.
	/// </summary>
	private bool IsMoveAllowed1(ref Match3.Int2 selected, ref Match3.Int2 swap)
	{
		bool allowed = false;
		switch (tutorialPhase)
		{
			case 1:
			{
				selected0 = new Match3.Int2(6, 6);
				swap0 = new Match3.Int2(5, 6);
				if ((Mathf.Abs(selected.x - selected0.x) < 2 && Mathf.Abs(selected.y - selected0.y) < 2 && Mathf.Abs(swap.x - swap0.x) < 2 && Mathf.Abs(swap.y - swap0.y) < 2) || (Mathf.Abs(selected.x - swap0.x) < 2 && Mathf.Abs(selected.y - swap0.y) < 2 && Mathf.Abs(swap.x - selected0.x) < 2 && Mathf.Abs(swap.y - selected0.y) < 2))
				{
					selected.x = selected0.x;
					selected.y = selected0.y;
					swap.x = swap0.x;
					swap.y = swap0.y;
					allowed = true;
				}
				break;
			}
			case 4:
			{
				selected0 = new Match3.Int2(5, 3);
				swap0 = new Match3.Int2(5, 4);
				if ((Mathf.Abs(selected.x - selected0.x) < 2 && Mathf.Abs(selected.y - selected0.y) < 2 && Mathf.Abs(swap.x - swap0.x) < 2 && Mathf.Abs(swap.y - swap0.y) < 2) || (Mathf.Abs(selected.x - swap0.x) < 2 && Mathf.Abs(selected.y - swap0.y) < 2 && Mathf.Abs(swap.x - selected0.x) < 2 && Mathf.Abs(swap.y - selected0.y) < 2))
				{
					selected.x = selected0.x;
					selected.y = selected0.y;
					swap.x = swap0.x;
					swap.y = swap0.y;
					allowed = true;
				}
				break;
			}
			case 5:
			case 6:
			case 7:
			{
				allowed = true;
				break;
			}
		}
		return allowed;
	}

	/// <summary>
	/// Hints are allowed only at phases 7 and 8, after the guided swaps are over.
	/// </summary>
	private bool ShowTip1()
	{
		bool show = false;
		if (tutorialPhase != 7)
		{
			if (tutorialPhase == 8)
			{
				show = true;
			}
		}
		else
		{
			show = true;
		}
		return show;
	}

	/// <summary>
	/// Script 2 follows the same shape as script 1, but raises the phase inside each case. Phase 0
	/// shows a six-cell pattern and a guided swap. After a 1.1 s delay, phase 2 waits for a tap on
	/// one cell and phase 3 shows a second swap. After 3 s, phase 5 shows the score message and
	/// phase 6 ends the script.
	/// </summary>
	private void IncrementTutorial2()
	{
		switch (tutorialPhase)
		{
			case 0:
			{
				darkenBackground.FadeIn();
				int[] xs = new int[] { 4, 5, 6, 7, 5, 5 };
				int[] ys = new int[] { 5, 5, 5, 5, 6, 4 };
				mainState.HighlightCells(CreatePositions(xs, ys));
				AnimateCandy(4, 5);
				tutorialPhase = tutorialPhase + 1;
				ShowMessage(Localization.Get("tutorial2_0"));
				canOpenPauseMenu = false;
				break;
			}
			case 1:
			{
				darkenBackground.FadeOut();
				mainState.UnHighlightCells();
				tutorialPhase = tutorialPhase + 1;
				CancelInvoke();
				Invoke("IncrementTutorial2", 1.1f);
				HideMessage();
				StopAnimation();
				break;
			}
			case 2:
			{
				darkenBackground.FadeIn();
				int[] xs = new int[] { 5 };
				int[] ys = new int[] { 4 };
				mainState.HighlightCells(CreatePositions(xs, ys));
				nextClick = Time.time + 0.25f;
				waitForClick = true;
				tutorialPhase = tutorialPhase + 1;
				ShowMessage(Localization.Get("tutorial2_1"));
				AnimateCandy(5, 4);
				break;
			}
			// Reached by the tap from phase 2. waitForClick is false again, so ShowMessage hides
			// the Next button while the player swaps.
			case 3:
			{
				int[] xs = new int[] { 5, 4, 5, 6 };
				int[] ys = new int[] { 4, 3, 3, 3 };
				mainState.HighlightCells(CreatePositions(xs, ys));
				tutorialPhase = tutorialPhase + 1;
				ShowMessage(Localization.Get("tutorial2_2"));
				break;
			}
			case 4:
			{
				darkenBackground.FadeOut();
				mainState.UnHighlightCells();
				AnchorCandies();
				tutorialPhase = tutorialPhase + 1;
				CancelInvoke();
				Invoke("IncrementTutorial2", 3f);
				HideMessage();
				StopAnimation();
				break;
			}
			case 5:
			{
				darkenBackground.FadeIn();
				nextClick = Time.time + 0.25f;
				waitForClick = true;
				tutorialPhase = tutorialPhase + 1;
				ShowMessage(string.Concat(new object[] { Localization.Get("tutorial0_0_1"), " ", mainState.level.data.nScore1, " ", Localization.Get("tutorial0_0_2") }));
				break;
			}
			case 6:
			{
				darkenBackground.FadeOut();
				HideMessage();
				CancelInvoke();
				Invoke("ReleasePauseMenu", 0.5f);
				tutorialPhase = tutorialPhase + 1;
				break;
			}
		}
	}

	/// <summary>
	/// Uses the same near-match-and-snap test as IsMoveAllowed1. The expected swaps are
	/// (5,5)&lt;-&gt;(4,5) at phase 1 and (5,3)&lt;-&gt;(5,4) at phase 4. Phase 5, the 3 s pause,
	/// allows nothing, while phases 6 and 7 allow any move.
	/// </summary>
	private bool IsMoveAllowed2(ref Match3.Int2 selected, ref Match3.Int2 swap)
	{
		bool allowed = false;
		switch (tutorialPhase)
		{
			case 1:
			{
				selected0 = new Match3.Int2(5, 5);
				swap0 = new Match3.Int2(4, 5);
				if ((Mathf.Abs(selected.x - selected0.x) < 2 && Mathf.Abs(selected.y - selected0.y) < 2 && Mathf.Abs(swap.x - swap0.x) < 2 && Mathf.Abs(swap.y - swap0.y) < 2) || (Mathf.Abs(selected.x - swap0.x) < 2 && Mathf.Abs(selected.y - swap0.y) < 2 && Mathf.Abs(swap.x - selected0.x) < 2 && Mathf.Abs(swap.y - selected0.y) < 2))
				{
					selected.x = selected0.x;
					selected.y = selected0.y;
					swap.x = swap0.x;
					swap.y = swap0.y;
					allowed = true;
				}
				break;
			}
			case 4:
			{
				selected0 = new Match3.Int2(5, 3);
				swap0 = new Match3.Int2(5, 4);
				if ((Mathf.Abs(selected.x - selected0.x) < 2 && Mathf.Abs(selected.y - selected0.y) < 2 && Mathf.Abs(swap.x - swap0.x) < 2 && Mathf.Abs(swap.y - swap0.y) < 2) || (Mathf.Abs(selected.x - swap0.x) < 2 && Mathf.Abs(selected.y - swap0.y) < 2 && Mathf.Abs(swap.x - selected0.x) < 2 && Mathf.Abs(swap.y - selected0.y) < 2))
				{
					selected.x = selected0.x;
					selected.y = selected0.y;
					swap.x = swap0.x;
					swap.y = swap0.y;
					allowed = true;
				}
				break;
			}
			case 6:
			case 7:
			{
				allowed = true;
				break;
			}
		}
		return allowed;
	}

	/// <summary>
	/// True only at phases 6 and 7, the closing message and after it.
	/// </summary>
	private bool ShowTip2()
	{
		bool show = false;
		if (tutorialPhase != 6)
		{
			if (tutorialPhase == 7)
			{
				show = true;
			}
		}
		else
		{
			show = true;
		}
		return show;
	}

	/// <summary>
	/// Script 3 runs a single guided swap, (4,6)&lt;-&gt;(4,5), then waits 2.75 s while the candies
	/// re-anchor. It then shows the score message, and the tap after it schedules ReleasePauseMenu.
	/// </summary>
	private void IncrementTutorial3()
	{
		switch (tutorialPhase)
		{
			case 0:
			{
				darkenBackground.FadeIn();
				int[] xs = new int[] { 4, 4 };
				int[] ys = new int[] { 5, 6 };
				mainState.HighlightCells(CreatePositions(xs, ys));
				tutorialPhase = tutorialPhase + 1;
				ShowMessage(Localization.Get("tutorial3_0"));
				canOpenPauseMenu = false;
				AnimateCandy(4, 6);
				break;
			}
			case 1:
			{
				darkenBackground.FadeOut();
				mainState.UnHighlightCells();
				AnchorCandies();
				tutorialPhase = tutorialPhase + 1;
				CancelInvoke();
				Invoke("IncrementTutorial3", 2.75f);
				HideMessage();
				StopAnimation();
				break;
			}
			case 2:
			{
				darkenBackground.FadeIn();
				nextClick = Time.time + 0.25f;
				waitForClick = true;
				tutorialPhase = tutorialPhase + 1;
				ShowMessage(string.Concat(new object[] { Localization.Get("tutorial0_0_1"), " ", mainState.level.data.nScore1, " ", Localization.Get("tutorial0_0_2") }));
				break;
			}
			case 3:
			{
				darkenBackground.FadeOut();
				HideMessage();
				CancelInvoke();
				Invoke("ReleasePauseMenu", 0.5f);
				tutorialPhase = tutorialPhase + 1;
				break;
			}
		}
	}

	/// <summary>
	/// Uses the same near-match-and-snap test as IsMoveAllowed1, for the single swap at phase 1.
	/// Any move passes at phases 3 and 4.
	/// </summary>
	private bool IsMoveAllowed3(ref Match3.Int2 selected, ref Match3.Int2 swap)
	{
		bool allowed = false;
		switch (tutorialPhase)
		{
			case 1:
			{
				selected0 = new Match3.Int2(4, 6);
				swap0 = new Match3.Int2(4, 5);
				if ((Mathf.Abs(selected.x - selected0.x) < 2 && Mathf.Abs(selected.y - selected0.y) < 2 && Mathf.Abs(swap.x - swap0.x) < 2 && Mathf.Abs(swap.y - swap0.y) < 2) || (Mathf.Abs(selected.x - swap0.x) < 2 && Mathf.Abs(selected.y - swap0.y) < 2 && Mathf.Abs(swap.x - selected0.x) < 2 && Mathf.Abs(swap.y - selected0.y) < 2))
				{
					selected.x = selected0.x;
					selected.y = selected0.y;
					swap.x = swap0.x;
					swap.y = swap0.y;
					allowed = true;
				}
				break;
			}
			case 3:
			case 4:
			{
				allowed = true;
				break;
			}
		}
		return allowed;
	}

	/// <summary>
	/// True only at phases 3 and 4.
	/// </summary>
	private bool ShowTip3()
	{
		bool show = false;
		if (tutorialPhase != 3)
		{
			if (tutorialPhase == 4)
			{
				show = true;
			}
		}
		else
		{
			show = true;
		}
		return show;
	}

	/// <summary>
	/// Script 4 has two guided swaps separated by a tap. The first is (4,4)&lt;-&gt;(4,5) at phase
	/// 1; after 1.5 s, a tap on (4,4) leads to (4,4)&lt;-&gt;(4,3) at phase 4. A 3 s delay, the
	/// score message and a final tap follow.
	/// </summary>
	private void IncrementTutorial4()
	{
		switch (tutorialPhase)
		{
			case 0:
			{
				darkenBackground.FadeIn();
				int[] xs = new int[] { 2, 3, 4, 5, 6, 4 };
				int[] ys = new int[] { 4, 4, 4, 4, 4, 5 };
				mainState.HighlightCells(CreatePositions(xs, ys));
				tutorialPhase = tutorialPhase + 1;
				ShowMessage(Localization.Get("tutorial4_0"));
				canOpenPauseMenu = false;
				AnimateCandy(4, 5);
				break;
			}
			case 1:
			{
				darkenBackground.FadeOut();
				mainState.UnHighlightCells();
				tutorialPhase = tutorialPhase + 1;
				CancelInvoke();
				Invoke("IncrementTutorial4", 1.5f);
				HideMessage();
				StopAnimation();
				break;
			}
			case 2:
			{
				darkenBackground.FadeIn();
				int[] xs = new int[] { 4 };
				int[] ys = new int[] { 4 };
				mainState.HighlightCells(CreatePositions(xs, ys));
				nextClick = Time.time + 0.25f;
				waitForClick = true;
				tutorialPhase = tutorialPhase + 1;
				ShowMessage(Localization.Get("tutorial4_1"));
				AnimateCandy(4, 4);
				break;
			}
			case 3:
			{
				int[] xs = new int[] { 4, 4 };
				int[] ys = new int[] { 4, 3 };
				mainState.HighlightCells(CreatePositions(xs, ys));
				tutorialPhase = tutorialPhase + 1;
				ShowMessage(Localization.Get("tutorial4_2"));
				break;
			}
			case 4:
			{
				darkenBackground.FadeOut();
				mainState.UnHighlightCells();
				AnchorCandies();
				tutorialPhase = tutorialPhase + 1;
				CancelInvoke();
				Invoke("IncrementTutorial4", 3f);
				HideMessage();
				StopAnimation();
				break;
			}
			case 5:
			{
				darkenBackground.FadeIn();
				nextClick = Time.time + 0.25f;
				waitForClick = true;
				tutorialPhase = tutorialPhase + 1;
				ShowMessage(string.Concat(new object[] { Localization.Get("tutorial0_0_1"), " ", mainState.level.data.nScore1, " ", Localization.Get("tutorial0_0_2") }));
				break;
			}
			case 6:
			{
				darkenBackground.FadeOut();
				HideMessage();
				CancelInvoke();
				Invoke("ReleasePauseMenu", 0.5f);
				tutorialPhase = tutorialPhase + 1;
				break;
			}
		}
	}

	/// <summary>
	/// Uses the same near-match-and-snap test as IsMoveAllowed1, with both swaps sharing the cell
	/// (4,4). Phase 5, the 3 s pause, blocks moves; phases 6 and 7 allow any move.
	/// </summary>
	private bool IsMoveAllowed4(ref Match3.Int2 selected, ref Match3.Int2 swap)
	{
		bool allowed = false;
		switch (tutorialPhase)
		{
			case 1:
			{
				selected0 = new Match3.Int2(4, 4);
				swap0 = new Match3.Int2(4, 5);
				if ((Mathf.Abs(selected.x - selected0.x) < 2 && Mathf.Abs(selected.y - selected0.y) < 2 && Mathf.Abs(swap.x - swap0.x) < 2 && Mathf.Abs(swap.y - swap0.y) < 2) || (Mathf.Abs(selected.x - swap0.x) < 2 && Mathf.Abs(selected.y - swap0.y) < 2 && Mathf.Abs(swap.x - selected0.x) < 2 && Mathf.Abs(swap.y - selected0.y) < 2))
				{
					selected.x = selected0.x;
					selected.y = selected0.y;
					swap.x = swap0.x;
					swap.y = swap0.y;
					allowed = true;
				}
				break;
			}
			case 4:
			{
				selected0 = new Match3.Int2(4, 4);
				swap0 = new Match3.Int2(4, 3);
				if ((Mathf.Abs(selected.x - selected0.x) < 2 && Mathf.Abs(selected.y - selected0.y) < 2 && Mathf.Abs(swap.x - swap0.x) < 2 && Mathf.Abs(swap.y - swap0.y) < 2) || (Mathf.Abs(selected.x - swap0.x) < 2 && Mathf.Abs(selected.y - swap0.y) < 2 && Mathf.Abs(swap.x - selected0.x) < 2 && Mathf.Abs(swap.y - selected0.y) < 2))
				{
					selected.x = selected0.x;
					selected.y = selected0.y;
					swap.x = swap0.x;
					swap.y = swap0.y;
					allowed = true;
				}
				break;
			}
			case 6:
			case 7:
			{
				allowed = true;
				break;
			}
		}
		return allowed;
	}

	/// <summary>
	/// True only at phases 6 and 7.
	/// </summary>
	private bool ShowTip4()
	{
		bool show = false;
		if (tutorialPhase != 6)
		{
			if (tutorialPhase == 7)
			{
				show = true;
			}
		}
		else
		{
			show = true;
		}
		return show;
	}

	/// <summary>
	/// Script 5 opens with a tap over a 13-cell area, then narrows the highlight to six cells and
	/// the swap (4,5)&lt;-&gt;(4,4). After 2.5 s it shows a closing tap message. Phase 0 sets
	/// waitForClick before ShowMessage, so its message has the Next button; phase 1 does not, so
	/// the button is hidden while the player swaps.
	/// </summary>
	private void IncrementTutorial5()
	{
		switch (tutorialPhase)
		{
			case 0:
			{
				darkenBackground.FadeIn();
				int[] xs = new int[] { 2, 3, 4, 5, 6, 2, 3, 4, 5, 6, 3, 4, 5 };
				int[] ys = new int[] { 4, 4, 4, 4, 4, 5, 5, 5, 5, 5, 6, 6, 6 };
				mainState.HighlightCells(CreatePositions(xs, ys));
				nextClick = Time.time + 0.25f;
				waitForClick = true;
				tutorialPhase = tutorialPhase + 1;
				ShowMessage(Localization.Get("tutorial5_0"));
				canOpenPauseMenu = false;
				break;
			}
			case 1:
			{
				int[] xs = new int[] { 2, 3, 4, 5, 6, 4 };
				int[] ys = new int[] { 4, 4, 4, 4, 4, 5 };
				mainState.HighlightCells(CreatePositions(xs, ys));
				tutorialPhase = tutorialPhase + 1;
				ShowMessage(Localization.Get("tutorial5_1"));
				AnimateCandy(4, 5);
				break;
			}
			case 2:
			{
				darkenBackground.FadeOut();
				mainState.UnHighlightCells();
				AnchorCandies();
				CancelInvoke();
				Invoke("IncrementTutorial5", 2.5f);
				tutorialPhase = tutorialPhase + 1;
				HideMessage();
				StopAnimation();
				break;
			}
			case 3:
			{
				darkenBackground.FadeIn();
				nextClick = Time.time + 0.25f;
				waitForClick = true;
				tutorialPhase = tutorialPhase + 1;
				ShowMessage(Localization.Get("tutorial5_2"));
				break;
			}
			case 4:
			{
				darkenBackground.FadeOut();
				HideMessage();
				CancelInvoke();
				Invoke("ReleasePauseMenu", 0.5f);
				tutorialPhase = tutorialPhase + 1;
				break;
			}
		}
	}

	/// <summary>
	/// Uses the same near-match-and-snap test as IsMoveAllowed1, only at phase 2, the phase after
	/// the highlight narrows. Phases 4 and 5 allow any move.
	/// </summary>
	private bool IsMoveAllowed5(ref Match3.Int2 selected, ref Match3.Int2 swap)
	{
		bool allowed = false;
		switch (tutorialPhase)
		{
			case 2:
			{
				selected0 = new Match3.Int2(4, 5);
				swap0 = new Match3.Int2(4, 4);
				if ((Mathf.Abs(selected.x - selected0.x) < 2 && Mathf.Abs(selected.y - selected0.y) < 2 && Mathf.Abs(swap.x - swap0.x) < 2 && Mathf.Abs(swap.y - swap0.y) < 2) || (Mathf.Abs(selected.x - swap0.x) < 2 && Mathf.Abs(selected.y - swap0.y) < 2 && Mathf.Abs(swap.x - selected0.x) < 2 && Mathf.Abs(swap.y - selected0.y) < 2))
				{
					selected.x = selected0.x;
					selected.y = selected0.y;
					swap.x = swap0.x;
					swap.y = swap0.y;
					allowed = true;
				}
				break;
			}
			case 4:
			case 5:
			{
				allowed = true;
				break;
			}
		}
		return allowed;
	}

	/// <summary>
	/// True only at phases 4 and 5.
	/// </summary>
	private bool ShowTip5()
	{
		bool show = false;
		if (tutorialPhase != 4)
		{
			if (tutorialPhase == 5)
			{
				show = true;
			}
		}
		else
		{
			show = true;
		}
		return show;
	}

	/// <summary>
	/// Script 6 runs two guided swaps, (5,5)&lt;-&gt;(4,5) then (4,3)&lt;-&gt;(4,2). Each is
	/// followed by re-anchoring and a 1.75 s delay. A tap message and ReleasePauseMenu end the
	/// script.
	/// </summary>
	private void IncrementTutorial6()
	{
		switch (tutorialPhase)
		{
			case 0:
			{
				darkenBackground.FadeIn();
				int[] xs = new int[] { 4, 4, 4, 4, 5 };
				int[] ys = new int[] { 7, 6, 5, 4, 5 };
				mainState.HighlightCells(CreatePositions(xs, ys));
				tutorialPhase = tutorialPhase + 1;
				ShowMessage(Localization.Get("tutorial6_0"));
				canOpenPauseMenu = false;
				AnimateCandy(5, 5);
				break;
			}
			case 1:
			{
				darkenBackground.FadeOut();
				mainState.UnHighlightCells();
				AnchorCandies();
				tutorialPhase = tutorialPhase + 1;
				CancelInvoke();
				Invoke("IncrementTutorial6", 1.75f);
				HideMessage();
				StopAnimation();
				break;
			}
			case 2:
			{
				darkenBackground.FadeIn();
				tutorialPhase = tutorialPhase + 1;
				int[] xs = new int[] { 4, 4, 4, 3, 5 };
				int[] ys = new int[] { 4, 3, 2, 2, 2 };
				mainState.HighlightCells(CreatePositions(xs, ys));
				AnimateCandy(4, 3);
				ShowMessage(Localization.Get("tutorial6_1"));
				break;
			}
			case 3:
			{
				darkenBackground.FadeOut();
				mainState.UnHighlightCells();
				AnchorCandies();
				tutorialPhase = tutorialPhase + 1;
				CancelInvoke();
				Invoke("IncrementTutorial6", 1.75f);
				HideMessage();
				StopAnimation();
				break;
			}
			case 4:
			{
				darkenBackground.FadeIn();
				nextClick = Time.time + 0.25f;
				waitForClick = true;
				tutorialPhase = tutorialPhase + 1;
				ShowMessage(Localization.Get("tutorial6_2"));
				break;
			}
			case 5:
			{
				darkenBackground.FadeOut();
				HideMessage();
				CancelInvoke();
				Invoke("ReleasePauseMenu", 0.5f);
				tutorialPhase = tutorialPhase + 1;
				break;
			}
		}
	}

	/// <summary>
	/// Uses the same near-match-and-snap test as IsMoveAllowed1, at phases 1 and 3. Phases 2 and 4
	/// (the delays) block moves; phases 5 and 6 allow any move.
	/// </summary>
	private bool IsMoveAllowed6(ref Match3.Int2 selected, ref Match3.Int2 swap)
	{
		bool allowed = false;
		switch (tutorialPhase)
		{
			case 1:
			{
				selected0 = new Match3.Int2(5, 5);
				swap0 = new Match3.Int2(4, 5);
				if ((Mathf.Abs(selected.x - selected0.x) < 2 && Mathf.Abs(selected.y - selected0.y) < 2 && Mathf.Abs(swap.x - swap0.x) < 2 && Mathf.Abs(swap.y - swap0.y) < 2) || (Mathf.Abs(selected.x - swap0.x) < 2 && Mathf.Abs(selected.y - swap0.y) < 2 && Mathf.Abs(swap.x - selected0.x) < 2 && Mathf.Abs(swap.y - selected0.y) < 2))
				{
					selected.x = selected0.x;
					selected.y = selected0.y;
					swap.x = swap0.x;
					swap.y = swap0.y;
					allowed = true;
				}
				break;
			}
			case 3:
			{
				selected0 = new Match3.Int2(4, 3);
				swap0 = new Match3.Int2(4, 2);
				if ((Mathf.Abs(selected.x - selected0.x) < 2 && Mathf.Abs(selected.y - selected0.y) < 2 && Mathf.Abs(swap.x - swap0.x) < 2 && Mathf.Abs(swap.y - swap0.y) < 2) || (Mathf.Abs(selected.x - swap0.x) < 2 && Mathf.Abs(selected.y - swap0.y) < 2 && Mathf.Abs(swap.x - selected0.x) < 2 && Mathf.Abs(swap.y - selected0.y) < 2))
				{
					selected.x = selected0.x;
					selected.y = selected0.y;
					swap.x = swap0.x;
					swap.y = swap0.y;
					allowed = true;
				}
				break;
			}
			case 5:
			case 6:
			{
				allowed = true;
				break;
			}
		}
		return allowed;
	}

	/// <summary>
	/// True only at phases 5 and 6.
	/// </summary>
	private bool ShowTip6()
	{
		bool show = false;
		if (tutorialPhase != 5)
		{
			if (tutorialPhase == 6)
			{
				show = true;
			}
		}
		else
		{
			show = true;
		}
		return show;
	}

	/// <summary>
	/// Script 7 has two steps: a message over a 16-cell area that waits for a tap, then cleanup.
	/// Scripts 8 to 12, 15 to 20 and the LUCKY_CLOVER handler share this shape with their own
	/// highlights and keys.
	/// </summary>
	private void IncrementTutorial7()
	{
		switch (tutorialPhase)
		{
			case 0:
			{
				darkenBackground.FadeIn();
				int[] xs = new int[] { 1, 2, 3, 5, 6, 7, 1, 2, 3, 5, 6, 7, 2, 3, 5, 6 };
				int[] ys = new int[] { 3, 3, 3, 3, 3, 3, 2, 2, 2, 2, 2, 2, 1, 1, 1, 1 };
				mainState.HighlightCells(CreatePositions(xs, ys));
				tutorialPhase = tutorialPhase + 1;
				nextClick = Time.time + 0.25f;
				waitForClick = true;
				ShowMessage(Localization.Get("tutorial7_0"));
				canOpenPauseMenu = false;
				break;
			}
			case 1:
			{
				// Before tearing down, the closing step calls FastBot and clears isTutorial on
				// both the board and PlayerProfile, ending tutorial mode for the level.
				mainState.FastBot();
				mainState.isTutorial = false;
				PlayerProfile.isTutorial = false;
				darkenBackground.FadeOut();
				mainState.UnHighlightCells();
				HideMessage();
				CancelInvoke();
				Invoke("ReleasePauseMenu", 0.5f);
				tutorialPhase = tutorialPhase + 1;
				break;
			}
		}
	}

	/// <summary>
	/// Script 7 never restricts moves, and the swap is passed back unchanged.
	/// </summary>
	private bool IsMoveAllowed7(ref Match3.Int2 selected, ref Match3.Int2 swap)
	{
		return true;
	}

	/// <summary>
	/// Both branches set true, so this returns true in every phase.
	/// </summary>
	private bool ShowTip7()
	{
		bool show = false;
		if (tutorialPhase == 1)
		{
			show = true;
		}
		else
		{
			show = true;
		}
		return show;
	}

	/// <summary>
	/// Script 8 highlights row 4 from x = 2 to 6, then ends after one tap, like script 7.
	/// </summary>
	private void IncrementTutorial8()
	{
		switch (tutorialPhase)
		{
			case 0:
			{
				darkenBackground.FadeIn();
				int[] xs = new int[] { 2, 3, 4, 5, 6 };
				int[] ys = new int[] { 4, 4, 4, 4, 4 };
				mainState.HighlightCells(CreatePositions(xs, ys));
				tutorialPhase = tutorialPhase + 1;
				nextClick = Time.time + 0.25f;
				waitForClick = true;
				ShowMessage(Localization.Get("tutorial8_0"));
				canOpenPauseMenu = false;
				break;
			}
			case 1:
			{
				mainState.FastBot();
				mainState.isTutorial = false;
				PlayerProfile.isTutorial = false;
				darkenBackground.FadeOut();
				mainState.UnHighlightCells();
				HideMessage();
				CancelInvoke();
				Invoke("ReleasePauseMenu", 0.5f);
				tutorialPhase = tutorialPhase + 1;
				break;
			}
		}
	}

	/// <summary>
	/// Any move is accepted unchanged.
	/// </summary>
	private bool IsMoveAllowed8(ref Match3.Int2 selected, ref Match3.Int2 swap)
	{
		return true;
	}

	/// <summary>
	/// True in every phase, as in ShowTip7.
	/// </summary>
	private bool ShowTip8()
	{
		bool show = false;
		if (tutorialPhase == 1)
		{
			show = true;
		}
		else
		{
			show = true;
		}
		return show;
	}

	/// <summary>
	/// Script 9 adds cell (4,1) to the highlight when the screen is not wider than it is tall. A
	/// square screen counts as portrait here.
	/// </summary>
	private void IncrementTutorial9()
	{
		switch (tutorialPhase)
		{
			case 0:
			{
				darkenBackground.FadeIn();
				int[] xs;
				int[] ys;
				if (Screen.width <= Screen.height)
				{
					xs = new int[] { 0, 8, 4 };
					ys = new int[] { 5, 5, 1 };
				}
				else
				{
					xs = new int[] { 0, 8 };
					ys = new int[] { 5, 5 };
				}
				mainState.HighlightCells(CreatePositions(xs, ys));
				tutorialPhase = tutorialPhase + 1;
				nextClick = Time.time + 0.25f;
				waitForClick = true;
				ShowMessage(Localization.Get("tutorial9_0"));
				canOpenPauseMenu = false;
				break;
			}
			case 1:
			{
				mainState.FastBot();
				mainState.isTutorial = false;
				PlayerProfile.isTutorial = false;
				darkenBackground.FadeOut();
				mainState.UnHighlightCells();
				HideMessage();
				CancelInvoke();
				Invoke("ReleasePauseMenu", 0.5f);
				tutorialPhase = tutorialPhase + 1;
				break;
			}
		}
	}

	/// <summary>
	/// Any move is accepted unchanged.
	/// </summary>
	private bool IsMoveAllowed9(ref Match3.Int2 selected, ref Match3.Int2 swap)
	{
		return true;
	}

	/// <summary>
	/// True in every phase.
	/// </summary>
	private bool ShowTip9()
	{
		bool show = false;
		if (tutorialPhase == 1)
		{
			show = true;
		}
		else
		{
			show = true;
		}
		return show;
	}

	/// <summary>
	/// Script 10 shows only a message, with no cell highlight, and then ends like script 7.
	/// </summary>
	private void IncrementTutorial10()
	{
		switch (tutorialPhase)
		{
			case 0:
			{
				darkenBackground.FadeIn();
				tutorialPhase = tutorialPhase + 1;
				nextClick = Time.time + 0.25f;
				waitForClick = true;
				ShowMessage(Localization.Get("tutorial10_0"));
				canOpenPauseMenu = false;
				break;
			}
			case 1:
			{
				mainState.FastBot();
				mainState.isTutorial = false;
				PlayerProfile.isTutorial = false;
				darkenBackground.FadeOut();
				mainState.UnHighlightCells();
				HideMessage();
				CancelInvoke();
				Invoke("ReleasePauseMenu", 0.5f);
				tutorialPhase = tutorialPhase + 1;
				break;
			}
		}
	}

	/// <summary>
	/// Any move is accepted unchanged.
	/// </summary>
	private bool IsMoveAllowed10(ref Match3.Int2 selected, ref Match3.Int2 swap)
	{
		return true;
	}

	/// <summary>
	/// True in every phase. ShowTip returns true for index 10 without calling this method.
	/// </summary>
	private bool ShowTip10()
	{
		bool show = false;
		if (tutorialPhase == 1)
		{
			show = true;
		}
		else
		{
			show = true;
		}
		return show;
	}

	/// <summary>
	/// Script 11 is a message-only step followed by the closing step, as in script 10.
	/// </summary>
	private void IncrementTutorial11()
	{
		switch (tutorialPhase)
		{
			case 0:
			{
				darkenBackground.FadeIn();
				tutorialPhase = tutorialPhase + 1;
				nextClick = Time.time + 0.25f;
				waitForClick = true;
				ShowMessage(Localization.Get("tutorial11_0"));
				canOpenPauseMenu = false;
				break;
			}
			case 1:
			{
				mainState.FastBot();
				mainState.isTutorial = false;
				PlayerProfile.isTutorial = false;
				darkenBackground.FadeOut();
				mainState.UnHighlightCells();
				HideMessage();
				CancelInvoke();
				Invoke("ReleasePauseMenu", 0.5f);
				tutorialPhase = tutorialPhase + 1;
				break;
			}
		}
	}

	/// <summary>
	/// Any move is accepted unchanged.
	/// </summary>
	private bool IsMoveAllowed11(ref Match3.Int2 selected, ref Match3.Int2 swap)
	{
		return true;
	}

	/// <summary>
	/// True in every phase. ShowTip returns true for index 11 directly.
	/// </summary>
	private bool ShowTip11()
	{
		bool show = false;
		if (tutorialPhase == 1)
		{
			show = true;
		}
		else
		{
			show = true;
		}
		return show;
	}

	/// <summary>
	/// Script 12 is a message-only step followed by the closing step, as in script 10.
	/// </summary>
	private void IncrementTutorial12()
	{
		switch (tutorialPhase)
		{
			case 0:
			{
				darkenBackground.FadeIn();
				tutorialPhase = tutorialPhase + 1;
				nextClick = Time.time + 0.25f;
				waitForClick = true;
				ShowMessage(Localization.Get("tutorial12_0"));
				canOpenPauseMenu = false;
				break;
			}
			case 1:
			{
				mainState.FastBot();
				mainState.isTutorial = false;
				PlayerProfile.isTutorial = false;
				darkenBackground.FadeOut();
				mainState.UnHighlightCells();
				HideMessage();
				CancelInvoke();
				Invoke("ReleasePauseMenu", 0.5f);
				tutorialPhase = tutorialPhase + 1;
				break;
			}
		}
	}

	/// <summary>
	/// Any move is accepted unchanged.
	/// </summary>
	private bool IsMoveAllowed12(ref Match3.Int2 selected, ref Match3.Int2 swap)
	{
		return true;
	}

	/// <summary>
	/// True in every phase. ShowTip returns true for index 12 directly.
	/// </summary>
	private bool ShowTip12()
	{
		bool show = false;
		if (tutorialPhase == 1)
		{
			show = true;
		}
		else
		{
			show = true;
		}
		return show;
	}

	/// <summary>
	/// Script 13 uses the second popup through ShowMessage2, which leaves buttonNext alone, so the
	/// button is hidden explicitly. In portrait the popup is moved to y 0.04. The closing step also
	/// calls EndSignpostTutorial and hides popup2.
	/// </summary>
	private void IncrementTutorial13()
	{
		switch (tutorialPhase)
		{
			case 0:
			{
				darkenBackground.FadeIn();
				tutorialPhase = tutorialPhase + 1;
				nextClick = Time.time + 0.25f;
				waitForClick = true;
				if (Screen.height > Screen.width)
				{
					popup.transform.localPosition = new Vector3(popup.transform.localPosition.x, 0.04f, popup.transform.localPosition.z);
				}
				ShowMessage2(Localization.Get("tutorial13_0"));
				buttonNext.SetActive(false);
				canOpenPauseMenu = false;
				break;
			}
			case 1:
			{
				mainState.FastBot();
				mainState.isTutorial = false;
				PlayerProfile.isTutorial = false;
				mainState.EndSignpostTutorial();
				darkenBackground.FadeOut();
				mainState.UnHighlightCells();
				HideMessage2();
				CancelInvoke();
				Invoke("ReleasePauseMenu", 0.5f);
				tutorialPhase = tutorialPhase + 1;
				break;
			}
		}
	}

	/// <summary>
	/// Any move is accepted unchanged.
	/// </summary>
	private bool IsMoveAllowed13(ref Match3.Int2 selected, ref Match3.Int2 swap)
	{
		return true;
	}

	/// <summary>
	/// True in every phase. ShowTip returns true for index 13 directly.
	/// </summary>
	private bool ShowTip13()
	{
		bool show = false;
		if (tutorialPhase == 1)
		{
			show = true;
		}
		else
		{
			show = true;
		}
		return show;
	}

	/// <summary>
	/// Script 14 teaches two power-ups and then a swap, in this order. An intro tap raises the
	/// first power-up button, which must be tapped; then the candy at (4,7) must be tapped, and
	/// PremiumPowerUp1 is applied after a 3 s wait. Next comes a guided swap at phase 5 and a 1.5 s
	/// wait. The third power-up button is then raised and tapped, and a tap on a row-4 candy fires
	/// PremiumPowerUp3. Finally a 6 s wait, a closing tap, and the real power-up counts are
	/// restored. Update14 catches the button and candy taps.
	/// </summary>
	private void IncrementTutorial14()
	{
		int[] xs;
		int[] ys;
		UIElement uiElement;
		Match3.Int2 cell = new Match3.Int2(4, 7);
		switch (tutorialPhase)
		{
			case 0:
			{
				darkenBackground.FadeIn();
				tutorialPhase = tutorialPhase + 1;
				nextClick = Time.time + 0.25f;
				waitForClick = true;
				// For the demo, counts show "1" for power-ups 1 and 3, and power-up 2's text and
				// frame are hidden.
				mainState.inGameButtons.button1Text.SetString("1");
				mainState.inGameButtons.button3Text.SetString("1");
				mainState.inGameButtons.buttonFrame1.enabled = true;
				mainState.inGameButtons.button2Text.gameObject.SetActive(false);
				mainState.inGameButtons.buttonFrame2.gameObject.SetActive(false);
				mainState.inGameButtons.button3Text.gameObject.SetActive(true);
				mainState.inGameButtons.buttonFrame3.enabled = true;
				faces.transform.GetChild(0).gameObject.renderer.enabled = true;
				faces.transform.GetChild(1).gameObject.renderer.enabled = false;
				faces.transform.GetChild(2).gameObject.renderer.enabled = false;
				ShowMessage(Localization.Get("tutorial14_0"));
				canOpenPauseMenu = false;
				break;
			}
			case 1:
			{
				tutorialPhase = tutorialPhase + 1;
				faces.transform.GetChild(0).gameObject.renderer.enabled = false;
				faces.transform.GetChild(1).gameObject.renderer.enabled = true;
				faces.transform.GetChild(2).gameObject.renderer.enabled = false;
				uiElement = mainState.inGameButtons.buttonPowerup1.transform.parent.GetComponent<UIElement>();
				// Lowers z for the button's parent, frame and count text in both portrait and
				// landscape layouts (-0.8, -0.801, -0.82). The small steps keep text, frame and
				// button in a fixed order relative to each other. Phase 2 restores them to -0.1,
				// -0.101, -0.12 in the same order.
				uiElement.screenPos.z = -0.8f;
				uiElement.landscapeScreenPos.z = -0.8f;
				uiElement.UpdateUI();
				uiElement = mainState.inGameButtons.buttonFrame1.gameObject.GetComponent<UIElement>();
				uiElement.screenPos.z = -0.801f;
				uiElement.landscapeScreenPos.z = -0.801f;
				uiElement.UpdateUI();
				uiElement = mainState.inGameButtons.button1Text.gameObject.GetComponent<UIElement>();
				uiElement.screenPos.z = -0.82f;
				uiElement.landscapeScreenPos.z = -0.82f;
				uiElement.UpdateUI();
				ShowMessage(Localization.Get("tutorial14_1"));
				break;
			}
			case 2:
			{
				tutorialPhase = tutorialPhase + 1;
				faces.transform.GetChild(0).gameObject.renderer.enabled = false;
				faces.transform.GetChild(1).gameObject.renderer.enabled = true;
				faces.transform.GetChild(2).gameObject.renderer.enabled = false;
				uiElement = mainState.inGameButtons.buttonPowerup1.transform.parent.GetComponent<UIElement>();
				uiElement.screenPos.z = -0.1f;
				uiElement.landscapeScreenPos.z = -0.1f;
				uiElement.UpdateUI();
				uiElement = mainState.inGameButtons.buttonFrame1.gameObject.GetComponent<UIElement>();
				uiElement.screenPos.z = -0.101f;
				uiElement.landscapeScreenPos.z = -0.101f;
				uiElement.UpdateUI();
				uiElement = mainState.inGameButtons.button1Text.gameObject.GetComponent<UIElement>();
				uiElement.screenPos.z = -0.12f;
				uiElement.landscapeScreenPos.z = -0.12f;
				uiElement.UpdateUI();
				// The same cell (4,7) is highlighted here and tapped in Update14 phase 3, and
				// PremiumPowerUp1 is applied to it in the next step.
				AnimateCandy(4, 7);
				xs = new int[] { 4 };
				ys = new int[] { 7 };
				mainState.HighlightCells(CreatePositions(xs, ys));
				ShowMessage(Localization.Get("tutorial14_2"));
				break;
			}
			case 3:
			{
				darkenBackground.FadeOut();
				mainState.UnHighlightCells();
				tutorialPhase = tutorialPhase + 1;
				CancelInvoke();
				Invoke("IncrementTutorial14", 3f);
				// Applies the first power-up to (4,7) and hides its count and frame, because the
				// demo charge is spent.
				mainState.PremiumPowerUp1(cell);
				mainState.inGameButtons.button1Text.gameObject.SetActive(false);
				mainState.inGameButtons.buttonFrame1.gameObject.SetActive(false);
				HideMessage();
				StopAnimation();
				break;
			}
			case 4:
			{
				darkenBackground.FadeIn();
				// Sets up the guided swap (5,5)<->(5,6), which IsMoveAllowed14 checks at phase 5.
				xs = new int[] { 3, 4, 5, 5 };
				ys = new int[] { 5, 5, 5, 6 };
				mainState.HighlightCells(CreatePositions(xs, ys));
				AnimateCandy(5, 6);
				tutorialPhase = tutorialPhase + 1;
				faces.transform.GetChild(0).gameObject.renderer.enabled = true;
				faces.transform.GetChild(1).gameObject.renderer.enabled = false;
				faces.transform.GetChild(2).gameObject.renderer.enabled = false;
				ShowMessage(Localization.Get("tutorial14_5"));
				break;
			}
			case 5:
			{
				darkenBackground.FadeOut();
				mainState.UnHighlightCells();
				tutorialPhase = tutorialPhase + 1;
				CancelInvoke();
				Invoke("IncrementTutorial14", 1.5f);
				HideMessage();
				StopAnimation();
				break;
			}
			case 6:
			{
				darkenBackground.FadeIn();
				tutorialPhase = tutorialPhase + 1;
				faces.transform.GetChild(0).gameObject.renderer.enabled = false;
				faces.transform.GetChild(1).gameObject.renderer.enabled = false;
				faces.transform.GetChild(2).gameObject.renderer.enabled = true;
				uiElement = mainState.inGameButtons.buttonPowerup3.transform.parent.GetComponent<UIElement>();
				uiElement.screenPos.z = -0.8f;
				uiElement.landscapeScreenPos.z = -0.8f;
				uiElement.UpdateUI();
				uiElement = mainState.inGameButtons.buttonFrame3.gameObject.GetComponent<UIElement>();
				uiElement.screenPos.z = -0.801f;
				uiElement.landscapeScreenPos.z = -0.801f;
				uiElement.UpdateUI();
				uiElement = mainState.inGameButtons.button3Text.gameObject.GetComponent<UIElement>();
				uiElement.screenPos.z = -0.82f;
				uiElement.landscapeScreenPos.z = -0.82f;
				uiElement.UpdateUI();
				ShowMessage(Localization.Get("tutorial14_3"));
				break;
			}
			case 7:
			{
				tutorialPhase = tutorialPhase + 1;
				uiElement = mainState.inGameButtons.buttonPowerup3.transform.parent.GetComponent<UIElement>();
				uiElement.screenPos.z = -0.1f;
				uiElement.landscapeScreenPos.z = -0.1f;
				uiElement.UpdateUI();
				uiElement = mainState.inGameButtons.buttonFrame3.gameObject.GetComponent<UIElement>();
				uiElement.screenPos.z = -0.101f;
				uiElement.landscapeScreenPos.z = -0.101f;
				uiElement.UpdateUI();
				uiElement = mainState.inGameButtons.button3Text.gameObject.GetComponent<UIElement>();
				uiElement.screenPos.z = -0.12f;
				uiElement.landscapeScreenPos.z = -0.12f;
				uiElement.UpdateUI();
				// Highlights row 4 from x = 1 to 7. Update14 phase 8 scans exactly these cells for
				// the tap.
				xs = new int[] { 1, 2, 3, 4, 5, 6, 7 };
				ys = new int[] { 4, 4, 4, 4, 4, 4, 4 };
				mainState.HighlightCells(CreatePositions(xs, ys));
				ShowMessage(Localization.Get("tutorial14_4"));
				break;
			}
			case 8:
			{
				// Reached from Update14 after PremiumPowerUp3 has fired. The 6 s delay gives it
				// time to play out before the closing message.
				mainState.inGameButtons.button3Text.gameObject.SetActive(false);
				mainState.inGameButtons.buttonFrame3.gameObject.SetActive(false);
				darkenBackground.FadeOut();
				mainState.UnHighlightCells();
				tutorialPhase = tutorialPhase + 1;
				CancelInvoke();
				Invoke("IncrementTutorial14", 6f);
				HideMessage();
				StopAnimation();
				break;
			}
			case 9:
			{
				darkenBackground.FadeIn();
				tutorialPhase = tutorialPhase + 1;
				mainState.UnHighlightCells();
				nextClick = Time.time + 0.25f;
				waitForClick = true;
				faces.transform.GetChild(0).gameObject.renderer.enabled = true;
				faces.transform.GetChild(1).gameObject.renderer.enabled = false;
				faces.transform.GetChild(2).gameObject.renderer.enabled = false;
				// The closing message reuses the key from script 6.
				ShowMessage(Localization.Get("tutorial6_2"));
				break;
			}
			case 10:
			{
				// Each power-up whose profile count is above 0 gets its count text and frame back;
				// counts of 0 stay hidden. Concatenating with string.Empty turns the int into
				// decimal text, so a count of 3 shows "3".
				if (PlayerProfile.nPowerup1 > 0)
				{
					mainState.inGameButtons.button1Text.SetString(string.Empty + PlayerProfile.nPowerup1);
					mainState.inGameButtons.button1Text.gameObject.SetActive(true);
					mainState.inGameButtons.buttonFrame1.gameObject.SetActive(true);
				}
				if (PlayerProfile.nPowerup2 > 0)
				{
					mainState.inGameButtons.button2Text.SetString(string.Empty + PlayerProfile.nPowerup2);
					mainState.inGameButtons.button2Text.gameObject.SetActive(true);
					mainState.inGameButtons.buttonFrame2.gameObject.SetActive(true);
				}
				if (PlayerProfile.nPowerup3 > 0)
				{
					mainState.inGameButtons.button3Text.SetString(string.Empty + PlayerProfile.nPowerup3);
					mainState.inGameButtons.button3Text.gameObject.SetActive(true);
					mainState.inGameButtons.buttonFrame3.enabled = true;
					mainState.inGameButtons.buttonFrame3.gameObject.SetActive(true);
				}
				darkenBackground.FadeOut();
				HideMessage();
				StopAnimation();
				tutorialPhase = tutorialPhase + 1;
				// The last step of this script schedules ReleasePauseMenu without a CancelInvoke
				// before it.
				Invoke("ReleasePauseMenu", 0.5f);
				break;
			}
		}
	}

	/// <summary>
	/// Uses the same near-match-and-snap test as IsMoveAllowed1 at phase 5, the only guided swap.
	/// Phases 9 to 11 allow any move; every other phase blocks board swaps, so only the button and
	/// candy taps in Update14 can move the script forward there.
	/// </summary>
	private bool IsMoveAllowed14(ref Match3.Int2 selected, ref Match3.Int2 swap)
	{
		bool allowed = false;
		switch (tutorialPhase)
		{
			case 5:
			{
				selected0 = new Match3.Int2(5, 5);
				swap0 = new Match3.Int2(5, 6);
				if ((Mathf.Abs(selected.x - selected0.x) < 2 && Mathf.Abs(selected.y - selected0.y) < 2 && Mathf.Abs(swap.x - swap0.x) < 2 && Mathf.Abs(swap.y - swap0.y) < 2) || (Mathf.Abs(selected.x - swap0.x) < 2 && Mathf.Abs(selected.y - swap0.y) < 2 && Mathf.Abs(swap.x - selected0.x) < 2 && Mathf.Abs(swap.y - selected0.y) < 2))
				{
					selected.x = selected0.x;
					selected.y = selected0.y;
					swap.x = swap0.x;
					swap.y = swap0.y;
					allowed = true;
				}
				break;
			}
			case 9:
			case 10:
			case 11:
			{
				allowed = true;
				break;
			}
		}
		return allowed;
	}

	/// <summary>
	/// True only at phases 10 and 11.
	/// </summary>
	private bool ShowTip14()
	{
		bool show = false;
		if (tutorialPhase != 10)
		{
			if (tutorialPhase == 11)
			{
				show = true;
			}
		}
		else
		{
			show = true;
		}
		return show;
	}

	/// <summary>
	/// Runs every frame while script 14 is active, and handles the steps that need a tap on a
	/// specific button or candy rather than any tap.
	/// </summary>
	private void Update14()
	{
		switch (tutorialPhase)
		{
			case 1:
			{
				// Keeps pushing the shake time one second ahead while the intro waits, so the
				// first shake comes one second after phase 2 raises the button.
				nextShake = Time.time + 1f;
				break;
			}
			case 2:
			{
				if (Time.time > nextShake)
				{
					nextShake = Time.time + 1.5f;
					// Plays the button's shake animation every 1.5 s until it is tapped.
					mainState.inGameButtons.snoopySOS_1.Play();
				}
				// A press over the button shrinks it to 0.8 and arms b14_0. The release always
				// restores the scale, but advances the script only if it also ends over the
				// button, so dragging off cancels.
				if (Input.GetMouseButtonDown(0) && UI.IsMouseOverButton(mainState.inGameButtons.buttonPowerup1))
				{
					if (PlayerProfile.soundVolume > 0)
					{
						UISoundManager.Instance.PlayDownSound(null);
					}
					mainState.inGameButtons.buttonPowerup1.transform.localScale = Vector3.one * 0.8f;
					b14_0 = true;
				}
				if (Input.GetMouseButtonUp(0) && b14_0)
				{
					if (UI.IsMouseOverButton(mainState.inGameButtons.buttonPowerup1))
					{
						IncrementTutorial14();
						if (PlayerProfile.soundVolume > 0)
						{
							UISoundManager.Instance.PlayReleaseSound(null);
						}
					}
					mainState.inGameButtons.buttonPowerup1.transform.localScale = Vector3.one;
					b14_0 = false;
				}
				break;
			}
			case 3:
			{
				if (Input.GetMouseButtonDown(0))
				{
					Match3.Int2 cell = new Match3.Int2(4, 7);
					// A press over the first child renderer of the candy at (4,7) advances the
					// script, which then applies PremiumPowerUp1 there.
					if (UI.IsMouseOverButton(mainState.GetCandy(cell).obj.transform.GetChild(0).renderer, 50, 1f))
					{
						IncrementTutorial14();
					}
				}
				break;
			}
			case 6:
			{
				// Same one-second lead as phase 1, for the third power-up button.
				nextShake = Time.time + 1f;
				break;
			}
			case 7:
			{
				if (Time.time > nextShake)
				{
					nextShake = Time.time + 1.5f;
					mainState.inGameButtons.snoopySOS_3.Play();
				}
				if (Input.GetMouseButtonDown(0) && UI.IsMouseOverButton(mainState.inGameButtons.buttonPowerup3))
				{
					if (PlayerProfile.soundVolume > 0)
					{
						UISoundManager.Instance.PlayDownSound(null);
					}
					mainState.inGameButtons.buttonPowerup3.transform.localScale = Vector3.one * 0.8f;
					b14_0 = true;
				}
				if (Input.GetMouseButtonUp(0) && b14_0)
				{
					// Here the scale is restored before the hover test. The outcome matches phase
					// 2: only a release over the button advances.
					mainState.inGameButtons.buttonPowerup3.transform.localScale = Vector3.one;
					if (UI.IsMouseOverButton(mainState.inGameButtons.buttonPowerup3))
					{
						IncrementTutorial14();
						if (PlayerProfile.soundVolume > 0)
						{
							UISoundManager.Instance.PlayReleaseSound(null);
						}
					}
					b14_0 = false;
				}
				break;
			}
			case 8:
			{
				if (Input.GetMouseButtonDown(0))
				{
					Match3.Int2 cell = new Match3.Int2(1, 4);
					// Tests the row-4 candies from x = 1 to 7 and acts on the first one under the
					// pointer. It sets the animCBFastball object's z to -0.9, applies
					// PremiumPowerUp3 to that cell and advances once; the break stops the scan.
					for (int num = 1; num < 8; num++)
					{
						cell = new Match3.Int2(num, 4);
						if (UI.IsMouseOverButton(mainState.GetCandy(cell).obj.transform.GetChild(0).renderer, 50, 1f))
						{
							mainState.animCBFastball.transform.localPosition = new Vector3(mainState.animCBFastball.transform.localPosition.x, mainState.animCBFastball.transform.localPosition.y, -0.9f);
							mainState.PremiumPowerUp3(cell);
							IncrementTutorial14();
							break;
						}
					}
				}
				break;
			}
		}
	}

	/// <summary>
	/// Script 15 shows a single tap message and then the closing step, like script 10.
	/// </summary>
	private void IncrementTutorial15()
	{
		switch (tutorialPhase)
		{
			case 0:
			{
				darkenBackground.FadeIn();
				tutorialPhase = tutorialPhase + 1;
				nextClick = Time.time + 0.25f;
				waitForClick = true;
				ShowMessage(Localization.Get("tutorial15_0"));
				canOpenPauseMenu = false;
				break;
			}
			case 1:
			{
				mainState.FastBot();
				mainState.isTutorial = false;
				PlayerProfile.isTutorial = false;
				darkenBackground.FadeOut();
				mainState.UnHighlightCells();
				HideMessage();
				CancelInvoke();
				Invoke("ReleasePauseMenu", 0.5f);
				tutorialPhase = tutorialPhase + 1;
				break;
			}
		}
	}

	/// <summary>
	/// Any move is accepted unchanged.
	/// </summary>
	private bool IsMoveAllowed15(ref Match3.Int2 selected, ref Match3.Int2 swap)
	{
		return true;
	}

	/// <summary>
	/// Hints are always allowed.
	/// </summary>
	private bool ShowTip15()
	{
		return true;
	}

	/// <summary>
	/// Same two steps as the LUCKY_CLOVER handler, and it uses the same message key, tutorial16_0.
	/// </summary>
	private void IncrementTutorial16()
	{
		switch (tutorialPhase)
		{
			case 0:
			{
				darkenBackground.FadeIn();
				tutorialPhase = tutorialPhase + 1;
				nextClick = Time.time + 0.25f;
				waitForClick = true;
				ShowMessage(Localization.Get("tutorial16_0"));
				canOpenPauseMenu = false;
				break;
			}
			case 1:
			{
				mainState.FastBot();
				mainState.isTutorial = false;
				PlayerProfile.isTutorial = false;
				darkenBackground.FadeOut();
				mainState.UnHighlightCells();
				HideMessage();
				CancelInvoke();
				Invoke("ReleasePauseMenu", 0.5f);
				tutorialPhase = tutorialPhase + 1;
				break;
			}
		}
	}

	/// <summary>
	/// Any move is accepted unchanged. IsMoveAllowed calls this for index 16.
	/// </summary>
	private bool IsMoveAllowed16(ref Match3.Int2 selected, ref Match3.Int2 swap)
	{
		return true;
	}

	/// <summary>
	/// Hints are always allowed. ShowTip calls this for index 16.
	/// </summary>
	private bool ShowTip16()
	{
		return true;
	}

	/// <summary>
	/// A single tap message with key tutorial17_0, then the closing step.
	/// </summary>
	private void IncrementTutorial17()
	{
		switch (tutorialPhase)
		{
			case 0:
			{
				darkenBackground.FadeIn();
				tutorialPhase = tutorialPhase + 1;
				nextClick = Time.time + 0.25f;
				waitForClick = true;
				ShowMessage(Localization.Get("tutorial17_0"));
				canOpenPauseMenu = false;
				break;
			}
			case 1:
			{
				mainState.FastBot();
				mainState.isTutorial = false;
				PlayerProfile.isTutorial = false;
				darkenBackground.FadeOut();
				mainState.UnHighlightCells();
				HideMessage();
				CancelInvoke();
				Invoke("ReleasePauseMenu", 0.5f);
				tutorialPhase = tutorialPhase + 1;
				break;
			}
		}
	}

	/// <summary>
	/// Any move is accepted unchanged.
	/// </summary>
	private bool IsMoveAllowed17(ref Match3.Int2 selected, ref Match3.Int2 swap)
	{
		return true;
	}

	private bool ShowTip17()
	{
		return true;
	}

	/// <summary>
	/// A single tap message with key tutorial18_0, then the closing step.
	/// </summary>
	private void IncrementTutorial18()
	{
		switch (tutorialPhase)
		{
			case 0:
			{
				darkenBackground.FadeIn();
				tutorialPhase = tutorialPhase + 1;
				nextClick = Time.time + 0.25f;
				waitForClick = true;
				ShowMessage(Localization.Get("tutorial18_0"));
				canOpenPauseMenu = false;
				break;
			}
			case 1:
			{
				mainState.FastBot();
				mainState.isTutorial = false;
				PlayerProfile.isTutorial = false;
				darkenBackground.FadeOut();
				mainState.UnHighlightCells();
				HideMessage();
				CancelInvoke();
				Invoke("ReleasePauseMenu", 0.5f);
				tutorialPhase = tutorialPhase + 1;
				break;
			}
		}
	}

	/// <summary>
	/// Any move is accepted unchanged.
	/// </summary>
	private bool IsMoveAllowed18(ref Match3.Int2 selected, ref Match3.Int2 swap)
	{
		return true;
	}

	private bool ShowTip18()
	{
		return true;
	}

	/// <summary>
	/// A single tap message with key tutorial19_0, then the closing step.
	/// </summary>
	private void IncrementTutorial19()
	{
		switch (tutorialPhase)
		{
			case 0:
			{
				darkenBackground.FadeIn();
				tutorialPhase = tutorialPhase + 1;
				nextClick = Time.time + 0.25f;
				waitForClick = true;
				ShowMessage(Localization.Get("tutorial19_0"));
				canOpenPauseMenu = false;
				break;
			}
			case 1:
			{
				mainState.FastBot();
				mainState.isTutorial = false;
				PlayerProfile.isTutorial = false;
				darkenBackground.FadeOut();
				mainState.UnHighlightCells();
				HideMessage();
				CancelInvoke();
				Invoke("ReleasePauseMenu", 0.5f);
				tutorialPhase = tutorialPhase + 1;
				break;
			}
		}
	}

	/// <summary>
	/// Any move is accepted unchanged.
	/// </summary>
	private bool IsMoveAllowed19(ref Match3.Int2 selected, ref Match3.Int2 swap)
	{
		return true;
	}

	private bool ShowTip19()
	{
		return true;
	}

	/// <summary>
	/// A single tap message with key tutorial20_0, then the closing step.
	/// </summary>
	private void IncrementTutorial20()
	{
		switch (tutorialPhase)
		{
			case 0:
			{
				darkenBackground.FadeIn();
				tutorialPhase = tutorialPhase + 1;
				nextClick = Time.time + 0.25f;
				waitForClick = true;
				ShowMessage(Localization.Get("tutorial20_0"));
				canOpenPauseMenu = false;
				break;
			}
			case 1:
			{
				mainState.FastBot();
				mainState.isTutorial = false;
				PlayerProfile.isTutorial = false;
				darkenBackground.FadeOut();
				mainState.UnHighlightCells();
				HideMessage();
				CancelInvoke();
				Invoke("ReleasePauseMenu", 0.5f);
				tutorialPhase = tutorialPhase + 1;
				break;
			}
		}
	}

	/// <summary>
	/// Any move is accepted unchanged.
	/// </summary>
	private bool IsMoveAllowed20(ref Match3.Int2 selected, ref Match3.Int2 swap)
	{
		return true;
	}

	private bool ShowTip20()
	{
		return true;
	}

	/// <summary>
	/// Shared two-step handler keyed by TutorialStep. LUCKY_CLOVER selects the message key
	/// tutorial16_0; the rest matches IncrementTutorial7 without any highlight.
	/// </summary>
	private void IncrementTutorial(Tutorial.TutorialStep tutorialStep)
	{
		string empty = string.Empty;
		if (tutorialStep == Tutorial.TutorialStep.LUCKY_CLOVER)
		{
			empty = "tutorial16_0";
		}
		switch (tutorialPhase)
		{
			case 0:
			{
				darkenBackground.FadeIn();
				tutorialPhase = tutorialPhase + 1;
				nextClick = Time.time + 0.25f;
				waitForClick = true;
				ShowMessage(Localization.Get(empty));
				canOpenPauseMenu = false;
				break;
			}
			case 1:
			{
				mainState.FastBot();
				mainState.isTutorial = false;
				PlayerProfile.isTutorial = false;
				darkenBackground.FadeOut();
				mainState.UnHighlightCells();
				HideMessage();
				CancelInvoke();
				Invoke("ReleasePauseMenu", 0.5f);
				tutorialPhase = tutorialPhase + 1;
				break;
			}
		}
	}

	/// <summary>
	/// Takes a TutorialStep and accepts any move unchanged.
	/// </summary>
	private bool IsMoveAllowed(Tutorial.TutorialStep tutorialStep, ref Match3.Int2 selected, ref Match3.Int2 swap)
	{
		return true;
	}

	/// <summary>
	/// Takes a TutorialStep and always allows hints.
	/// </summary>
	private bool ShowTip(Tutorial.TutorialStep tutorialStep)
	{
		return true;
	}

	/// <summary>
	/// Pulls the candy at (x, y) one unit toward negative z, but only while its z is above -0.5.
	/// Repeat calls therefore do not stack: z 0 becomes -1, and a second call sees -1 and leaves
	/// it. For script 5 the whole mask object moves; for any other script only the mask's last
	/// child moves.
	/// </summary>
	private void HighlightCell(int x, int y)
	{
		Match3.Int2 cell = new Match3.Int2(x, y);
		if (mainState.GetCandy(cell).obj.transform.position.z > -0.5f)
		{
			mainState.GetCandy(cell).obj.transform.position = mainState.GetCandy(cell).obj.transform.position + new Vector3(0f, 0f, -1f);
		}
		bool moveWholeMask = Tutorial.tutorialIndex == 5;
		if (moveWholeMask)
		{
			if (mainState.GetMask(cell).obj.transform.position.z > -0.5f)
			{
				mainState.GetMask(cell).obj.transform.position = mainState.GetMask(cell).obj.transform.position + new Vector3(0f, 0f, -1f);
			}
		}
		else
		{
			if (mainState.GetMask(cell).obj.transform.GetChild(mainState.GetMask(cell).obj.transform.childCount - 1).position.z > -0.5f)
			{
				mainState.GetMask(cell).obj.transform.GetChild(mainState.GetMask(cell).obj.transform.childCount - 1).position = mainState.GetMask(cell).obj.transform.GetChild(mainState.GetMask(cell).obj.transform.childCount - 1).position + new Vector3(0f, 0f, -1f);
			}
		}
	}

	/// <summary>
	/// Pushes the candy, and the mask or its last child, back by +1 z with no threshold. It must be
	/// paired with one HighlightCell call, or the cell ends up further back than it started.
	/// </summary>
	private void UnHighlightCell(int x, int y)
	{
		Match3.Int2 cell = new Match3.Int2(x, y);
		mainState.GetCandy(cell).obj.transform.position = mainState.GetCandy(cell).obj.transform.position + new Vector3(0f, 0f, 1f);
		bool moveWholeMask = Tutorial.tutorialIndex == 5;
		if (!moveWholeMask)
		{
			mainState.GetMask(cell).obj.transform.GetChild(mainState.GetMask(cell).obj.transform.childCount - 1).position = mainState.GetMask(cell).obj.transform.GetChild(mainState.GetMask(cell).obj.transform.childCount - 1).position + new Vector3(0f, 0f, 1f);
		}
		else
		{
			// For script 5, an exception while moving the mask is logged as a warning with the
			// cell coordinates instead of propagating.
			try
			{
				mainState.GetMask(cell).obj.transform.position = mainState.GetMask(cell).obj.transform.position + new Vector3(0f, 0f, 1f);
			}
			catch
			{
				Debug.LogWarning(string.Concat("Can't unmark cell at ", x, ", ", y));
			}
		}
	}

	/// <summary>
	/// Stops any running pulse first, so only one candy pulses at a time. It then records the
	/// candy's transform and start time for Update and creates its glow through Match3.
	/// </summary>
	private void AnimateCandy(int x, int y)
	{
		StopAnimation();
		Match3.Int2 cell = new Match3.Int2(x, y);
		animationTarget = mainState.GetCandy(cell).obj.transform;
		startTime = Time.time;
		glowCandy = mainState.CreateGlowingCandy2(cell);
	}

	/// <summary>
	/// Resets the pulsing candy to unit scale and stops Update from animating it, then destroys the
	/// glow object.
	/// </summary>
	private void StopAnimation()
	{
		if (animationTarget != null)
		{
			animationTarget.localScale = Vector3.one;
			animationTarget = null;
		}
		if (glowCandy != null)
		{
			UnityEngine.Object.Destroy(glowCandy);
		}
	}

	/// <summary>
	/// Public entry point that picks the per-script rule by tutorialIndex, handling 0 to 20. The
	/// refs are passed through, so a snapped swap reaches the caller. Any other index returns
	/// false, rejecting every swap.
	/// </summary>
	public bool IsMoveAllowed(ref Match3.Int2 selected, ref Match3.Int2 swap)
	{
		bool allowed = false;
		switch (tutorialIndex)
		{
			case 0:
			{
				allowed = IsMoveAllowed0(ref selected, ref swap);
				break;
			}
			case 1:
			{
				allowed = IsMoveAllowed1(ref selected, ref swap);
				break;
			}
			case 2:
			{
				allowed = IsMoveAllowed2(ref selected, ref swap);
				break;
			}
			case 3:
			{
				allowed = IsMoveAllowed3(ref selected, ref swap);
				break;
			}
			case 4:
			{
				allowed = IsMoveAllowed4(ref selected, ref swap);
				break;
			}
			case 5:
			{
				allowed = IsMoveAllowed5(ref selected, ref swap);
				break;
			}
			case 6:
			{
				allowed = IsMoveAllowed6(ref selected, ref swap);
				break;
			}
			case 7:
			{
				allowed = IsMoveAllowed7(ref selected, ref swap);
				break;
			}
			case 8:
			{
				allowed = IsMoveAllowed8(ref selected, ref swap);
				break;
			}
			case 9:
			{
				allowed = IsMoveAllowed9(ref selected, ref swap);
				break;
			}
			case 10:
			{
				allowed = IsMoveAllowed10(ref selected, ref swap);
				break;
			}
			case 11:
			{
				allowed = IsMoveAllowed11(ref selected, ref swap);
				break;
			}
			case 12:
			{
				allowed = IsMoveAllowed12(ref selected, ref swap);
				break;
			}
			case 13:
			{
				allowed = IsMoveAllowed13(ref selected, ref swap);
				break;
			}
			case 14:
			{
				allowed = IsMoveAllowed14(ref selected, ref swap);
				break;
			}
			case 15:
			{
				allowed = IsMoveAllowed15(ref selected, ref swap);
				break;
			}
			case 16:
			{
				allowed = IsMoveAllowed16(ref selected, ref swap);
				break;
			}
			case 17:
			{
				allowed = IsMoveAllowed17(ref selected, ref swap);
				break;
			}
			case 18:
			{
				allowed = IsMoveAllowed18(ref selected, ref swap);
				break;
			}
			case 19:
			{
				allowed = IsMoveAllowed19(ref selected, ref swap);
				break;
			}
			case 20:
			{
				allowed = IsMoveAllowed20(ref selected, ref swap);
				break;
			}
		}
		return allowed;
	}

	/// <summary>
	/// Public entry point for hint permission, chosen by tutorialIndex. Indices 10 to 13 return
	/// true directly, the rest from 0 to 20 delegate, and any other index returns false.
	/// </summary>
	public bool ShowTip()
	{
		bool show = false;
		switch (tutorialIndex)
		{
			case 0:
			{
				show = ShowTip0();
				break;
			}
			case 1:
			{
				show = ShowTip1();
				break;
			}
			case 2:
			{
				show = ShowTip2();
				break;
			}
			case 3:
			{
				show = ShowTip3();
				break;
			}
			case 4:
			{
				show = ShowTip4();
				break;
			}
			case 5:
			{
				show = ShowTip5();
				break;
			}
			case 6:
			{
				show = ShowTip6();
				break;
			}
			case 7:
			{
				show = ShowTip7();
				break;
			}
			case 8:
			{
				show = ShowTip8();
				break;
			}
			case 9:
			{
				show = ShowTip9();
				break;
			}
			case 10:
			{
				show = true;
				break;
			}
			case 11:
			{
				show = true;
				break;
			}
			case 12:
			{
				show = true;
				break;
			}
			case 13:
			{
				show = true;
				break;
			}
			case 14:
			{
				show = ShowTip14();
				break;
			}
			case 15:
			{
				show = ShowTip15();
				break;
			}
			case 16:
			{
				show = ShowTip16();
				break;
			}
			case 17:
			{
				show = ShowTip17();
				break;
			}
			case 18:
			{
				show = ShowTip18();
				break;
			}
			case 19:
			{
				show = ShowTip19();
				break;
			}
			case 20:
			{
				show = ShowTip20();
				break;
			}
		}
		return show;
	}

	/// <summary>
	/// True only at phase 7, while the closing message waits for its tap. Phase 8 and earlier
	/// phases return false.
	/// </summary>
	private bool ShowTip0()
	{
		bool show = false;
		if (tutorialPhase == 7)
		{
			show = true;
		}
		return show;
	}

	/// <summary>
	/// Uses the same near-match-and-snap test as IsMoveAllowed1, at phases 1, 3 and 5. The expected
	/// swaps are (5,5)&lt;-&gt;(6,5), (4,3)&lt;-&gt;(4,4) and (6,6)&lt;-&gt;(7,6). Phases 2 and 4
	/// (the delays) block moves; phases 6 to 8 allow any move.
	/// </summary>
	private bool IsMoveAllowed0(ref Match3.Int2 selected, ref Match3.Int2 swap)
	{
		bool allowed = false;
		switch (tutorialPhase)
		{
			case 1:
			{
				selected0 = new Match3.Int2(5, 5);
				swap0 = new Match3.Int2(6, 5);
				if ((Mathf.Abs(selected.x - selected0.x) < 2 && Mathf.Abs(selected.y - selected0.y) < 2 && Mathf.Abs(swap.x - swap0.x) < 2 && Mathf.Abs(swap.y - swap0.y) < 2) || (Mathf.Abs(selected.x - swap0.x) < 2 && Mathf.Abs(selected.y - swap0.y) < 2 && Mathf.Abs(swap.x - selected0.x) < 2 && Mathf.Abs(swap.y - selected0.y) < 2))
				{
					selected.x = selected0.x;
					selected.y = selected0.y;
					swap.x = swap0.x;
					swap.y = swap0.y;
					allowed = true;
				}
				break;
			}
			case 3:
			{
				selected0 = new Match3.Int2(4, 3);
				swap0 = new Match3.Int2(4, 4);
				if ((Mathf.Abs(selected.x - selected0.x) < 2 && Mathf.Abs(selected.y - selected0.y) < 2 && Mathf.Abs(swap.x - swap0.x) < 2 && Mathf.Abs(swap.y - swap0.y) < 2) || (Mathf.Abs(selected.x - swap0.x) < 2 && Mathf.Abs(selected.y - swap0.y) < 2 && Mathf.Abs(swap.x - selected0.x) < 2 && Mathf.Abs(swap.y - selected0.y) < 2))
				{
					selected.x = selected0.x;
					selected.y = selected0.y;
					swap.x = swap0.x;
					swap.y = swap0.y;
					allowed = true;
				}
				break;
			}
			case 5:
			{
				selected0 = new Match3.Int2(6, 6);
				swap0 = new Match3.Int2(7, 6);
				if ((Mathf.Abs(selected.x - selected0.x) < 2 && Mathf.Abs(selected.y - selected0.y) < 2 && Mathf.Abs(swap.x - swap0.x) < 2 && Mathf.Abs(swap.y - swap0.y) < 2) || (Mathf.Abs(selected.x - swap0.x) < 2 && Mathf.Abs(selected.y - swap0.y) < 2 && Mathf.Abs(swap.x - selected0.x) < 2 && Mathf.Abs(swap.y - selected0.y) < 2))
				{
					selected.x = selected0.x;
					selected.y = selected0.y;
					swap.x = swap0.x;
					swap.y = swap0.y;
					allowed = true;
				}
				break;
			}
			case 6:
			case 7:
			case 8:
			{
				allowed = true;
				break;
			}
		}
		return allowed;
	}

	/// <summary>
	/// Shows the Next button only if waitForClick is already true, then starts the popup and sets
	/// and wraps the text. The layout margins come from the count of newline-separated lines in the
	/// given string. Example: "a\nb\nc" gives 3 lines and margins 223 and 175. One or two lines
	/// give 215 and 165. Four or more leave the margins from the previous call.
	/// </summary>
	private void ShowMessage(string str)
	{
		if (waitForClick)
		{
			buttonNext.SetActive(true);
		}
		else
		{
			buttonNext.SetActive(false);
		}
		popup.StartAnimation();
		instructions.text = str;
		instructions.GetComponent<AutoWrap>().Apply(false);
		string[] strArrays = str.Split(new char[] { "\n"[0] });
		UIElement component = instructions.GetComponent<UIElement>();
		if (component != null)
		{
			switch (strArrays.Length)
			{
				case 1:
				{
					component.marginY = 215;
					component.landscapeMarginY = 165;
					break;
				}
				case 2:
				{
					component.marginY = 215;
					component.landscapeMarginY = 165;
					break;
				}
				case 3:
				{
					component.marginY = 223;
					component.landscapeMarginY = 175;
					break;
				}
			}
			component.UpdateUI();
		}
	}

	/// <summary>
	/// Same as ShowMessage but for popup2 and instructions2, with portrait margins of 292 or 303.
	/// It never touches buttonNext, so callers hide the button themselves.
	/// </summary>
	private void ShowMessage2(string str)
	{
		popup2.StartAnimation();
		instructions2.text = str;
		instructions2.GetComponent<AutoWrap>().Apply(false);
		string[] strArrays = str.Split(new char[] { "\n"[0] });
		UIElement component = instructions2.GetComponent<UIElement>();
		if (component != null)
		{
			switch (strArrays.Length)
			{
				case 1:
				{
					component.marginY = 292;
					component.landscapeMarginY = 165;
					break;
				}
				case 2:
				{
					component.marginY = 292;
					component.landscapeMarginY = 165;
					break;
				}
				case 3:
				{
					component.marginY = 303;
					component.landscapeMarginY = 175;
					break;
				}
			}
			component.UpdateUI();
		}
	}

	/// <summary>
	/// Checked from outside before opening the pause menu. It is false from a script's first step
	/// until ReleasePauseMenu runs.
	/// </summary>
	public bool CanOpenPauseMenu()
	{
		return this.canOpenPauseMenu;
	}

	/// <summary>
	/// Hides the popup with its animation only if it is active in the hierarchy. It then starts
	/// every queued bounce animation, skipping nulls, and empties the queue.
	/// </summary>
	private void HideMessage()
	{
		if (popup.gameObject.activeInHierarchy)
		{
			popup.AnimateHide();
		}
		foreach (BouncePopAnimation variable in itemsToBounceAtEnd)
		{
			if (variable == null)
			{
				continue;
			}
			variable.StartAnimation();
		}
		itemsToBounceAtEnd.Clear();
	}

	/// <summary>
	/// Same as HideMessage but for popup2. It drains the same itemsToBounceAtEnd list.
	/// </summary>
	private void HideMessage2()
	{
		if (popup2.gameObject.activeInHierarchy)
		{
			popup2.AnimateHide();
		}
		foreach (BouncePopAnimation variable in itemsToBounceAtEnd)
		{
			if (variable == null)
			{
				continue;
			}
			variable.StartAnimation();
		}
		itemsToBounceAtEnd.Clear();
	}
}
