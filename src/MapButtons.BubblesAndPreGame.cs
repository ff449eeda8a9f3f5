/*
 * Picks and animates one of two speech bubbles on the level map according to
 * PlayerProfile.blockerLevel, and fills either the offline pre-level panel (preGame) or the online
 * one (preGame2). The panels take their content from the level file loaded through FileManager,
 * from PlayerProfile stars and booster counts, and from localized strings. Both panel methods
 * follow the same layout rules, write to their own sets of fields and record which panel is open
 * in isPreGame2. EnablePreGame2 falls back to the offline panel when GameManager reports no
 * connection outside the editor. Otherwise it resets the leaderboard page so that GetHighscoreData
 * loads page 0, which fills up to three friend rows from GameManager.GetHighscoreData2 and
 * FaceAtlas.
 */
using System;
using U3DXT.UnityEx;
using UnityEngine;

public partial class MapButtons : MonoBehaviour
{
    /// <summary>
    /// Shows (result true) or hides (false) the bubble tied to the current blockerLevel. Only
    /// multiples of 15 from 30 to 510 have a line. An even multiple of 15 uses speechBubble and
    /// speechBubble_Text, an odd multiple uses speechBubble2 and speechBubble_Text2, and the unused
    /// bubble is switched off at once. Any other blockerLevel matches no case, so neither bubble is
    /// touched and only the end-of-map check below can change text.
    /// </summary>
    private void EnableSpeechBubble(bool result)
    {
        // Showing darkens the background and holds off input: nextClick is pushed to at least half
        // a second from now, which matches the 0.5 s delay before the bubble's StartAnimation
        // runs.
        if (result)
        {
            this.darkenBackground.FadeIn(false);
            // Only ever moves nextClick later; a block that already ends more than 0.5 s from now
            // is kept as it is.
            if(Time.time + 0.5f > nextClick)
                nextClick = Time.time + 0.5f;
        }

        // The localization key number is blockerLevel / 15 - 1: 30 gives speech_bubble_1, 45 gives
        // speech_bubble_2 and 510 gives speech_bubble_33. Each case writes the text before it
        // schedules the animation, so the bubble pops up already showing its line.
        switch(PlayerProfile.blockerLevel)
        {
            // 30 is 2 × 15, an even multiple, so it uses the first bubble and switches off the
            // second without any animation.
            case 30:
                speechBubble_Text.text = Localization.Get("speech_bubble_1");
                this.speechBubble2.SetActive(false);

                if(result)
                {
                    // Invoke calls StartAnimation by name after 0.5 s, so that method must keep
                    // exactly this name; a renamed method is not caught at compile time and the
                    // bubble is then not shown.
                    speechBubble.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation",0.5f);
                }
                else
                {
                    // Hiding runs the component's own hide animation; only the bubble that is not
                    // in use is switched off directly with SetActive(false).
                    speechBubble.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            // 45 is 3 × 15, an odd multiple, so the roles swap: the second bubble carries the text
            // and the first one is deactivated.
            case 45:
                speechBubble_Text2.text = Localization.Get("speech_bubble_2");
                this.speechBubble.SetActive(false);
                if (result)
                {
                    // Same delayed pop as the first bubble, timed to end together with the
                    // half-second click block set at the top.
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            case 60:
                speechBubble_Text.text = Localization.Get("speech_bubble_3");
                this.speechBubble2.SetActive(false);

                if(result)
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            case 75:
                speechBubble_Text2.text = Localization.Get("speech_bubble_4");
                this.speechBubble.SetActive(false);

                if(result)
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            case 90:
                speechBubble_Text.text = Localization.Get("speech_bubble_5");
                this.speechBubble2.SetActive(false);
                if(result)
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            case 105:
                speechBubble_Text2.text = Localization.Get("speech_bubble_6");
                this.speechBubble.SetActive(false);
                if (result)
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            case 120:
                speechBubble_Text.text = Localization.Get("speech_bubble_7");
                this.speechBubble2.SetActive(false);
                if (result)
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            case 135:
                speechBubble_Text2.text = Localization.Get("speech_bubble_8");
                this.speechBubble.SetActive(false);
                if (result)
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            // 150 / 15 - 1 = 9, so the key is speech_bubble_9; the bubbles keep alternating in the
            // same way through every remaining case.
            case 150:
                speechBubble_Text.text = Localization.Get("speech_bubble_9");
                speechBubble2.SetActive(false);
                if (result)
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            case 165:
                speechBubble_Text2.text = Localization.Get("speech_bubble_10");
                speechBubble.SetActive(false);
                if (result)
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            case 180:
                speechBubble_Text.text = Localization.Get("speech_bubble_11");
                speechBubble2.SetActive(false);
                if (result)
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            case 195:
                speechBubble_Text2.text = Localization.Get("speech_bubble_12");
                speechBubble.SetActive(false);
                if (result)
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            case 210:
                speechBubble_Text.text = Localization.Get("speech_bubble_13");
                speechBubble2.SetActive(false);
                if (result)
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            case 225:
                speechBubble_Text2.text = Localization.Get("speech_bubble_14");
                speechBubble.SetActive(false);
                if (result)
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            case 240:
                speechBubble_Text.text = Localization.Get("speech_bubble_15");
                speechBubble2.SetActive(false);
                if (result)
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            case 255:
                speechBubble_Text2.text = Localization.Get("speech_bubble_16");
                speechBubble.SetActive(false);
                if (result)
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            case 270:
                speechBubble_Text.text = Localization.Get("speech_bubble_17");
                speechBubble2.SetActive(false);
                if (result)
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            case 285:
                speechBubble_Text2.text = Localization.Get("speech_bubble_18");
                speechBubble.SetActive(false);
                if (result)
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            // 300 is 20 × 15, an even multiple, so it again uses speechBubble, with key 300 / 15 -
            // 1 = 19.
            case 300:
                speechBubble_Text.text = Localization.Get("speech_bubble_19");
                speechBubble2.SetActive(false);
                if (result)
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            case 315:
                speechBubble_Text2.text = Localization.Get("speech_bubble_20");
                speechBubble.SetActive(false);
                if (result)
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            case 330:
                speechBubble_Text.text = Localization.Get("speech_bubble_21");
                speechBubble2.SetActive(false);
                if (result)
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            case 345:
                speechBubble_Text2.text = Localization.Get("speech_bubble_22");
                speechBubble.SetActive(false);
                if (result)
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            case 360:
                speechBubble_Text.text = Localization.Get("speech_bubble_23");
                speechBubble2.SetActive(false);
                if (result)
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            case 375:
                speechBubble_Text2.text = Localization.Get("speech_bubble_24");
                speechBubble.SetActive(false);
                if (result)
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            case 390:
                speechBubble_Text.text = Localization.Get("speech_bubble_25");
                speechBubble2.SetActive(false);
                if (result)
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            case 405:
                speechBubble_Text2.text = Localization.Get("speech_bubble_26");
                speechBubble.SetActive(false);
                if (result)
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            case 420:
                speechBubble_Text.text = Localization.Get("speech_bubble_27");
                speechBubble2.SetActive(false);
                if (result)
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            case 435:
                speechBubble_Text2.text = Localization.Get("speech_bubble_28");
                speechBubble.SetActive(false);
                if (result)
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            case 450:
                speechBubble_Text.text = Localization.Get("speech_bubble_29");
                speechBubble2.SetActive(false);
                if (result)
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            case 465:
                speechBubble_Text2.text = Localization.Get("speech_bubble_30");
                speechBubble.SetActive(false);
                if (result)
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            case 480:
                speechBubble_Text.text = Localization.Get("speech_bubble_31");
                speechBubble2.SetActive(false);
                if (result)
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            case 495:
                speechBubble_Text2.text = Localization.Get("speech_bubble_32");
                speechBubble.SetActive(false);
                if (result)
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble2.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;

            // 510 is the highest step with its own line. A blockerLevel above it, or one between
            // steps such as 37, leaves the switch without showing or hiding anything.
            case 510:
                speechBubble_Text.text = Localization.Get("speech_bubble_33");
                speechBubble2.SetActive(false);
                if (result)
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.5f);
                }
                else
                {
                    speechBubble.GetComponent<BouncePopAnimationLossy>().AnimateHide();
                }
                break;
        }

        // At the last level with showSecondBubble set, both bubble texts are overwritten with the
        // end line after the switch, whichever bubble the case picked. Because the show animation
        // starts only after 0.5 s, the end text is what appears. If MAX_LEVEL is not one of the
        // case values, this sets the text but schedules no animation.
        if (PlayerProfile.blockerLevel == PlayerProfile.MAX_LEVEL && showSecondBubble)
        {
            this.speechBubble_Text.text = Localization.Get("speech_bubble_end");
            this.speechBubble_Text2.text = Localization.Get("speech_bubble_end");
        }
    }

    /// <summary>
    /// Fills and opens (result true) or hides (false) the offline pre-level panel for
    /// LevelStateMachine.levelIndex. All content is written first and each text is rebuilt with
    /// RebuildText. The pop animation starts after that, and the hide path touches only the
    /// animation.
    /// </summary>
    private void EnablePreGame(bool result)
    {
        if (result)
        {
            this.preGame_SelectBoosters.text = Localization.Get("select_boosters") + ":";
            // A saved game exists when hasSavedGame is above -1, and it belongs to this level when
            // the two numbers match. In that case the button reads continue in smaller type with
            // wider line spacing; otherwise it reads play at size 0.8 with spacing 1.0.
            if (LevelStateMachine.levelIndex == PlayerProfile.hasSavedGame && PlayerProfile.hasSavedGame > -1)
            {
                this.preGame_PlayText.text = Localization.Get("continue");
                this.preGame_PlayText.characterSize = 0.5f;
                this.preGame_PlayText.lineSpacing = 1.8f;
            }
            else
            {
                this.preGame_PlayText.text = Localization.Get("play");
                this.preGame_PlayText.characterSize = 0.8f;
                this.preGame_PlayText.lineSpacing = 1.0f;
            }
            this.preGame_PlayText.RebuildText(false);
            // Marks the offline panel as the open one. EnablePreGame2 sets this flag to true, and
            // its offline fallback sets it back to false.
            this.isPreGame2 = false;
            // The level file is loaded into a new LevelData on every open, so the target score and
            // description come from the file named by the current levelFileName. The Match3 result
            // and err are not read here.
            LevelData levelData = new LevelData();
            Match3 m3 = null;
            string err;
            FileManager.Load(LevelStateMachine.levelFileName, ref m3, ref levelData, out err);
            // GetStars takes levelIndex - 1, a zero-based index for the one-based level numbers
            // used in the tutorial switch below. Each star is enabled by a threshold: with 2
            // stars, star1 (2 > 0) and star2 (2 > 1) show and star3 (2 > 2) stays off; 0 stars
            // turns all three off.
            int hasStars = PlayerProfile.GetStars(LevelStateMachine.levelIndex - 1);
            preGame_star1.enabled = hasStars > 0;
            preGame_star2.enabled = hasStars > 1;
            preGame_star3.enabled = hasStars > 2;
            // The target shown is nScore3 from the level file, turned into text by concatenating
            // it with an empty string.
            this.preGame_ScoreTarget.text = string.Empty + levelData.nScore3;
            this.preGame_ScoreTarget.RebuildText(false);

            // A level gets the normal layout (file description, booster choice, no tutorial image)
            // only when it is above 6, is not 9 or 11, and is not the saved-game level. Example:
            // level 7 with no save takes this branch, while level 7 with hasSavedGame 7, level 9
            // and level 4 all take the else branch.
            if (LevelStateMachine.levelIndex > 6 && LevelStateMachine.levelIndex != 9 && LevelStateMachine.levelIndex != 11 && LevelStateMachine.levelIndex != PlayerProfile.hasSavedGame)
            {
                this.preGame_Description.text = LevelStateMachine.GetLevelDescription(ref levelData);
                this.preGame_SelectBoosters.gameObject.SetActive(true);
                this.preGame_BoosterPopping.gameObject.SetActive(true);
                this.preGame_BoosterSwirl.gameObject.SetActive(true);
                this.preGame_BoosterStripes.gameObject.SetActive(true);
                this.preGame_Tutorial.enabled = false;
                this.preGame_Tutorial2.gameObject.SetActive(false);
            }
            else
            {
                // Tutorial levels and a resumed saved game hide every booster choice.
                this.preGame_SelectBoosters.gameObject.SetActive(false);
                this.preGame_BoosterPopping.gameObject.SetActive(false);
                this.preGame_BoosterSwirl.gameObject.SetActive(false);
                this.preGame_BoosterStripes.gameObject.SetActive(false);
                // Level 11 shows the second tutorial object and turns off the first. Every other
                // level in this branch, the saved-game level included, shows the first tutorial
                // image.
                if (LevelStateMachine.levelIndex == 11)
                {
                    this.preGame_Tutorial2.gameObject.SetActive(true);
                    this.preGame_Tutorial.enabled = false;
                }
                else if (LevelStateMachine.levelIndex == PlayerProfile.hasSavedGame)
                {
                    this.preGame_Tutorial2.gameObject.SetActive(false);
                    this.preGame_Tutorial.enabled = true;
                }
                else
                {
                    this.preGame_Tutorial2.gameObject.SetActive(false);
                    this.preGame_Tutorial.enabled = true;
                }
                // Tutorial text keys: levels 1–6 map to tutorial1–tutorial6, 9 to tutorial7 and 11
                // to tutorial8. A level above 6 other than 9 and 11 reaches the default only as
                // the saved-game level and gets a single space, which the check below then
                // replaces.
                switch (LevelStateMachine.levelIndex)
                {
                    case 1:
                        this.preGame_Description.text = Localization.Get("tutorial1");
                        break;
                    case 2:
                        this.preGame_Description.text = Localization.Get("tutorial2");
                        break;
                    case 3:
                        this.preGame_Description.text = Localization.Get("tutorial3");
                        break;
                    case 4:
                        this.preGame_Description.text = Localization.Get("tutorial4");
                        break;
                    case 5:
                        this.preGame_Description.text = Localization.Get("tutorial5");
                        break;
                    case 6:
                        this.preGame_Description.text = Localization.Get("tutorial6");
                        break;
                    case 9:
                        this.preGame_Description.text = Localization.Get("tutorial7");
                        break;
                    case 11:
                        this.preGame_Description.text = Localization.Get("tutorial8");
                        break;
                    default:
                        this.preGame_Description.text = " ";
                        break;
                }
                // For the saved-game level, the file's own description replaces the text even on a
                // tutorial level. Example: level 3 with hasSavedGame 3 keeps the tutorial image
                // but shows GetLevelDescription instead of tutorial3.
                if (LevelStateMachine.levelIndex == PlayerProfile.hasSavedGame)
                {
                    this.preGame_Description.text = LevelStateMachine.GetLevelDescription(ref levelData);
                }
            }

            this.darkenBackground.FadeIn(true);
            if(LevelStateMachine.levelIndex > 6)
            {
                // The title is the upper-cased localized level word, a space and the number, for
                // example LEVEL 12, and it is built the same way for every level number.
                this.preGame_Title.text = Localization.Get("level").ToUpper() + " " + LevelStateMachine.levelIndex;
            }
            else
            {
                this.preGame_Title.text = Localization.Get("level").ToUpper() + " " + LevelStateMachine.levelIndex;
            }
            this.preGame_Title.lineSpacing = 1f;
            this.preGame_Title.characterSize = 1f;
            this.preGame_Title.RebuildText(false);
            this.SetupBoosters(0.0f);
            // The labels are filled in rotated order: label 1 shows nBooster2, label 2 shows
            // nBooster3 and label 3 shows nBooster1. Keep this mapping when reordering boosters,
            // or the counts move to other labels.
            this.preGame_nBooster1.text = string.Empty + PlayerProfile.nBooster2;
            this.preGame_nBooster2.text = string.Empty + PlayerProfile.nBooster3;
            this.preGame_nBooster3.text = string.Empty + PlayerProfile.nBooster1;
            this.preGame_nBooster1.RebuildText(false);
            this.preGame_nBooster2.RebuildText(false);
            this.preGame_nBooster3.RebuildText(false);
        }
        // The animation step comes after the content is written. From GameState.Default the panel
        // pops at once; from any other state StartAnimation is invoked by name 0.25 s later. When
        // hiding, AnimateHide runs only if the panel is active in the hierarchy, so hiding a panel
        // that is already closed does nothing.
        if (result)
        {
            if (this.prevState == GameState.Default)
                this.preGame.GetComponent<BouncePopAnimationLossy>().StartAnimation();
            else
                this.preGame.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.25f);
        }
        else if (this.preGame.activeInHierarchy)
            this.preGame.GetComponent<BouncePopAnimationLossy>().AnimateHide();
    }

    /// <summary>
    /// Online counterpart of EnablePreGame: it writes the same layout rules to the preGame2 fields
    /// and adds the friends leaderboard. Unlike the offline panel, its title is not upper-cased.
    /// </summary>
    private void EnablePreGame2(bool result)
    {
        // Outside the editor, a missing connection redirects to the offline panel: state is reset
        // to Default, the flag is cleared, SetState(PreGame) is called and the method returns. The
        // check comes before result is tested, so a hide request while offline also triggers this
        // redirect instead of hiding preGame2.
        if (!GameManager.Instance.IsConnected() && ! Application.isEditor)
        {
            this.state = GameState.Default;
            this.isPreGame2 = false;
            this.SetState(GameState.PreGame);
            return;
        }

        if (result)
        {
            // Records the online panel as the open one; EnablePreGame clears this flag again.
            this.isPreGame2 = true;
            this.preGame2_SelectBoosters.text = Localization.Get("select_boosters") + ":";
            if (LevelStateMachine.levelIndex == PlayerProfile.hasSavedGame && PlayerProfile.hasSavedGame > -1)
            {
                this.preGame2_PlayText.text = Localization.Get("continue");
                this.preGame2_PlayText.characterSize = 0.5f;
                this.preGame2_PlayText.lineSpacing = 1.8f;
            }
            else
            {
                this.preGame2_PlayText.text = Localization.Get("play");
                this.preGame2_PlayText.characterSize = 0.8f;
                this.preGame2_PlayText.lineSpacing = 1.0f;
            }
            this.preGame2_PlayText.RebuildText(false);
            LevelData levelData = new LevelData();
            Match3 m3 = null;
            string err;
            // Loads the level file afresh, just as the offline panel does; both panels read
            // nScore3 and the description from it.
            FileManager.Load(LevelStateMachine.levelFileName, ref m3, ref levelData, out err);
            int hasStars = PlayerProfile.GetStars(LevelStateMachine.levelIndex - 1);
            preGame2_star1.enabled = hasStars > 0;
            preGame2_star2.enabled = hasStars > 1;
            preGame2_star3.enabled = hasStars > 2;
            this.preGame2_ScoreTarget.text = string.Empty + levelData.nScore3;
            this.preGame2_ScoreTarget.RebuildText(false);

            // Same rule as the offline panel: only levels above 6, other than 9, 11 and the
            // saved-game level, offer boosters and the file's description.
            if (LevelStateMachine.levelIndex > 6 && LevelStateMachine.levelIndex != 9 && LevelStateMachine.levelIndex != 11 && LevelStateMachine.levelIndex != PlayerProfile.hasSavedGame)
            {
                this.preGame2_Description.text = LevelStateMachine.GetLevelDescription(ref levelData);
                this.preGame2_SelectBoosters.gameObject.SetActive(true);
                this.preGame2_BoosterPopping.gameObject.SetActive(true);
                this.preGame2_BoosterSwirl.gameObject.SetActive(true);
                this.preGame2_BoosterStripes.gameObject.SetActive(true);
                this.preGame2_Tutorial.enabled = false;
                this.preGame2_Tutorial2.gameObject.SetActive(false);
            }
            else
            {
                this.preGame2_SelectBoosters.gameObject.SetActive(false);
                this.preGame2_BoosterPopping.gameObject.SetActive(false);
                this.preGame2_BoosterSwirl.gameObject.SetActive(false);
                this.preGame2_BoosterStripes.gameObject.SetActive(false);
                if (LevelStateMachine.levelIndex == 11)
                {
                    this.preGame2_Tutorial2.gameObject.SetActive(true);
                    this.preGame2_Tutorial.enabled = false;
                }
                else if (LevelStateMachine.levelIndex == PlayerProfile.hasSavedGame)
                {
                    this.preGame2_Tutorial2.gameObject.SetActive(false);
                    this.preGame2_Tutorial.enabled = true;
                }
                else
                {
                    this.preGame2_Tutorial2.gameObject.SetActive(false);
                    this.preGame2_Tutorial.enabled = true;
                }
                // Same tutorial key table as the offline panel. If only one of the two tables is
                // changed, the two panels show different text for the same level.
                switch (LevelStateMachine.levelIndex)
                {
                    case 1:
                        this.preGame2_Description.text = Localization.Get("tutorial1");
                        break;
                    case 2:
                        this.preGame2_Description.text = Localization.Get("tutorial2");
                        break;
                    case 3:
                        this.preGame2_Description.text = Localization.Get("tutorial3");
                        break;
                    case 4:
                        this.preGame2_Description.text = Localization.Get("tutorial4");
                        break;
                    case 5:
                        this.preGame2_Description.text = Localization.Get("tutorial5");
                        break;
                    case 6:
                        this.preGame2_Description.text = Localization.Get("tutorial6");
                        break;
                    case 9:
                        this.preGame2_Description.text = Localization.Get("tutorial7");
                        break;
                    case 11:
                        this.preGame2_Description.text = Localization.Get("tutorial8");
                        break;
                    default:
                        this.preGame2_Description.text = " ";
                        break;
                }
                // Here too the saved-game level replaces the tutorial text with the file
                // description.
                if (LevelStateMachine.levelIndex == PlayerProfile.hasSavedGame)
                {
                    this.preGame2_Description.text = LevelStateMachine.GetLevelDescription(ref levelData);
                }
            }

            this.darkenBackground.FadeIn(true);
            if (LevelStateMachine.levelIndex > 6)
            {
                // Uses the localized level word exactly as returned, without the ToUpper applied
                // in the offline title.
                this.preGame2_Title.text = Localization.Get("level") + " " + LevelStateMachine.levelIndex;
            }
            else
            {
                this.preGame2_Title.text = Localization.Get("level") + " " + LevelStateMachine.levelIndex;
            }
            this.preGame2_Title.lineSpacing = 1f;
            this.preGame2_Title.characterSize = 1f;
            this.preGame2_Title.RebuildText(false);
            this.SetupBoosters(0.0f);
            // Same rotated mapping as the offline panel: label 1 gets nBooster2, label 2 gets
            // nBooster3 and label 3 gets nBooster1.
            this.preGame2_nBooster1.text = string.Empty + PlayerProfile.nBooster2;
            this.preGame2_nBooster2.text = string.Empty + PlayerProfile.nBooster3;
            this.preGame2_nBooster3.text = string.Empty + PlayerProfile.nBooster1;
            this.preGame2_nBooster1.RebuildText(false);
            this.preGame2_nBooster2.RebuildText(false);
            this.preGame2_nBooster3.RebuildText(false);

            // GetHighscoreData returns early when asked for the page already shown, so the page is
            // reset to -1 first. Without this, reopening the panel after viewing page 0 would keep
            // the old rows and buttons instead of reloading them.
            this.preGame2_currentPage = -1;
            this.GetHighscoreData(0);
        }
        if (result)
        {
            // Opening pops at once from Default and 0.25 s later from any other state; hiding
            // animates only a panel that is active.
            if (this.prevState == GameState.Default)
                this.preGame2.GetComponent<BouncePopAnimationLossy>().StartAnimation();
            else
                this.preGame2.GetComponent<BouncePopAnimationLossy>().Invoke("StartAnimation", 0.25f);
        }
        else if (this.preGame2.activeInHierarchy)
            this.preGame2.GetComponent<BouncePopAnimationLossy>().AnimateHide();
    }

    /// <summary>
    /// Shows one page of the friends leaderboard for the current level. Pages 0 and 1 set the Next
    /// and Prev buttons, and other page numbers leave both as they are. Data for up to three rows
    /// comes back through the ref parameters of GetHighscoreData2, and each row is shown only when
    /// its slot is filled.
    /// </summary>
    private void GetHighscoreData(int page)
    {
        // Asking for the page already on screen does nothing, so repeated taps on Next or Prev do
        // not reload it; EnablePreGame2 sets the page to -1 to force a reload.
        if (this.preGame2_currentPage == page)
            return;

        this.preGame2_currentPage = page;
        // Only two pages are handled: page 0 offers Next and page 1 offers Prev.
        switch (page)
        {
            case 0:
                this.preGame2_Next.gameObject.SetActive(true);
                this.preGame2_Prev.gameObject.SetActive(false);
                break;

            case 1:
                this.preGame2_Next.gameObject.SetActive(false);
                this.preGame2_Prev.gameObject.SetActive(true);
                break;
        }

        // Without a GameManager instance, the button state above still changes but the rows keep
        // what they showed before.
        if (GameManager.Instance != null)
        {
            int[] ranks = new int[3];
            int[] scores = new int[3];
            string[] names = new string[3];
            // A single space marks an empty slot; any id still equal to it after the call hides
            // that row.
            string id1 = " ", id2 = " ", id3 = " ";
            // Assigns the m_picture texture of the Facebook user data to preGame2_FaceMaterial1
            // only once. The flag is set even when no user data is returned, so later calls do not
            // try again.
            if(! this.isPlayerFaceSetup)
            {
                SocialUserData data = SocialManager.Instance.GetUserData(SocialType.FACEBOOK);
                if(data != null)
                {
                    this.preGame2_FaceMaterial1.mainTexture = data.m_picture;
                }
                this.isPlayerFaceSetup = true;
            }
            int count = 0;
            // levelIndex - 1 is again the zero-based level index. The call fills the three id,
            // rank, score and name slots for this page and sets count.
            GameManager.Instance.GetHighscoreData2(LevelStateMachine.levelIndex - 1, this.preGame2_currentPage, ref id1, ref id2, ref id3, ref ranks, ref scores, ref names, ref count);

            // With count below 4, Next is hidden. With 4 or more, Next keeps the state set for the
            // page, so on page 0 it stays visible. Example: count 3 on page 0 hides Next, and
            // since Prev is already off, neither button is shown.
            if (count < 4)
            {
                this.preGame2_Next.gameObject.SetActive(false);
            }
            #region Friend 1
            // A row is shown only when its id is not the blank marker and its rank and score are
            // at least 0; a negative rank or score hides the row.
            if (id1 != " " && ranks[0] >= 0 && scores[0] >= 0)
            {
                this.preGame2_Friend1.SetActive(true);
                // The row text puts the name and the score on two lines, for example a name
                // followed by 1200.
                this.preGame2_FriendText1.text = names[0] + "\n" + scores[0];
                this.preGame2_Rank1.text = ranks[0].ToString();
                this.preGame2_Rank1.RebuildText(true);

                // The id picks the picture: "-" shows preGame2_PlayerFace1 instead of a friend
                // face, "-1" shows no picture, and any other value is passed to FaceAtlas.SetMesh
                // as the id to draw.
                switch (id1)
                {
                    case "-":
                        // On the level equal to PlayerProfile.progress, with blockerProgress below
                        // 0 and a score of exactly 0 (the outer check already excludes negatives),
                        // the score is shown as "-" instead of 0.
                        if (LevelStateMachine.levelIndex == PlayerProfile.progress && scores[0] <= 0 && PlayerProfile.blockerProgress < 0)
                        {
                            this.preGame2_FriendText1.text = names[0] + "\n-";
                        }
                        this.preGame2_Face1.SetActive(false);
                        this.preGame2_PlayerFace1.SetActive(true);
                        break;

                    case "-1":
                        this.preGame2_Face1.SetActive(false);
                        this.preGame2_PlayerFace1.SetActive(false);
                        break;

                    default:
                        // SetMesh receives the face object and the id, and the object is activated
                        // only after its mesh has been set.
                        SocialManager.Instance.GetComponent<FaceAtlas>().SetMesh(this.preGame2_Face1, id1, true);
                        this.preGame2_Face1.SetActive(true);
                        this.preGame2_PlayerFace1.SetActive(false);
                        break;
                }
            }
            else
            {
                this.preGame2_Friend1.SetActive(false);
            }
            #endregion

            #region Friend 2
            // The second row follows the first row's rules, reading index 1 of each array.
            if (id2 != " " && ranks[1] >= 0 && scores[1] >= 0)
            {
                this.preGame2_Friend2.SetActive(true);
                this.preGame2_FriendText2.text = names[1] + "\n" + scores[1];
                this.preGame2_Rank2.text = ranks[1].ToString();
                this.preGame2_Rank2.RebuildText(true);

                switch (id2)
                {
                    case "-":
                        // As in the first row, on the progress level with blockerProgress below 0
                        // a score of exactly 0 is shown as "-".
                        if (LevelStateMachine.levelIndex == PlayerProfile.progress && scores[1] <= 0 && PlayerProfile.blockerProgress < 0)
                        {
                            this.preGame2_FriendText2.text = names[1] + "\n-";
                        }
                        this.preGame2_Face2.SetActive(false);
                        this.preGame2_PlayerFace2.SetActive(true);
                        break;

                    case "-1":
                        this.preGame2_Face2.SetActive(false);
                        this.preGame2_PlayerFace2.SetActive(false);
                        break;

                    default:
                        SocialManager.Instance.GetComponent<FaceAtlas>().SetMesh(this.preGame2_Face2, id2, true);
                        this.preGame2_Face2.SetActive(true);
                        this.preGame2_PlayerFace2.SetActive(false);
                        break;
                }
            }
            else
            {
                this.preGame2_Friend2.SetActive(false);
            }
            #endregion

            #region Friend 3
            // The third row reads index 2 of each array under the same rules as the second row.
            if (id3 != " " && ranks[2] >= 0 && scores[2] >= 0)
            {
                this.preGame2_Friend3.SetActive(true);
                this.preGame2_FriendText3.text = names[2] + "\n" + scores[2];
                this.preGame2_Rank3.text = ranks[2].ToString();
                this.preGame2_Rank3.RebuildText(true);

                switch (id3)
                {
                    case "-":
                        // As in the second row, the "-" replacement applies only on the progress
                        // level with blockerProgress below 0 and a score of exactly 0.
                        if (LevelStateMachine.levelIndex == PlayerProfile.progress && scores[2] <= 0 && PlayerProfile.blockerProgress < 0)
                        {
                            this.preGame2_FriendText3.text = names[2] + "\n-";
                        }
                        this.preGame2_Face3.SetActive(false);
                        this.preGame2_PlayerFace3.SetActive(true);
                        break;

                    case "-1":
                        this.preGame2_Face3.SetActive(false);
                        this.preGame2_PlayerFace3.SetActive(false);
                        break;

                    default:
                        SocialManager.Instance.GetComponent<FaceAtlas>().SetMesh(this.preGame2_Face3, id3, true);
                        this.preGame2_Face3.SetActive(true);
                        this.preGame2_PlayerFace3.SetActive(false);
                        break;
                }
            }
            else
            {
                // A blank id or a negative rank or score in the third slot hides the whole row,
                // for example when id3 is still the single space it started with.
                this.preGame2_Friend3.SetActive(false);
            }
            #endregion
        }
    }
}
