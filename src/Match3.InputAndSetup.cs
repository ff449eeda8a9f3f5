/*
 * Handles player input, mode switching, bot runs, board setup and ice effects for the Match3
 * board. CheckInput is polled each frame: it turns mouse presses and releases into a selected
 * cell. CheckDrag turns the release into a swap and schedules CheckArray through
 * SetNextArrayCheck. CheckArray either resolves matches and starts a cascade or swaps the pair
 * back. The input path shares the selection fields (selected, swap, queuedPos, canSelect,
 * isCursorHot, nextInputAt) and the current inputMode, which SetInputMode resets as a unit.
 * SetupArray must allocate the candy and mask grids before any cell accessor is used.
 */
using System;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

//NOTES
//Any Match3 interfacing classes cannot access the Array directly, but should use a pre-built function

public partial class Match3 : MonoBehaviour
{
    /// <summary>
    /// Runs the bot for up to N moves. A fast bot plays every move in this one call. A slow bot
    /// only raises slowBot here, and the moves are driven from other methods.
    /// </summary>
    public void RunBot(int N, bool isSlowBot)
    {
        // Setting isBot only when not slow means a slow run leaves isBot false. The slowBot flag
        // is what then blocks human input in CheckInput and IsInputEnabled.
        isBot = !isSlowBot;

        nBotMoves = 0;
        // The requested move count is stored apart from nBotMoves, which is reset to 0 both before
        // and after the run.
        nBotMoves0 = N;

        nHumanMoves = 0;

        // Uses realtimeSinceStartup, so the recorded start is not affected by Time.timeScale or
        // paused game time.
        botStart = Time.realtimeSinceStartup;

        if (isBot == false)
        {
            slowBot = true;
            return;
        }

        // Each iteration is one synchronous BotMove. With isBot true, SetNextArrayCheck calls
        // UpdateState directly, so the board can settle inside this loop without waiting for
        // frames.
        for (int i = 0; i < N; i++)
        {
            // Cleared before each move so the counter below only counts moves during which
            // something, such as CreateSpecialCandy, set isMoveHuman to true.
            isMoveHuman = false;

            BotMove();

            if (isMoveHuman)
            {
                nHumanMoves++;
            }

            // A non-zero botData_winAt ends the run early. With N = 50 and a win on the 12th move,
            // only 12 BotMove calls are made.
            if (botData_winAt != 0)
            {
                break;
            }
        }

        isBot = false;
        nBotMoves = 0;

        // The result is reported only when the run was not stopped through botStop. Bot state is
        // cleared first either way.
        if (botStop == false)
        {
            level.BotFinished(botData_winAt, level.GetScore(), currentBotSeed, nHumanMoves);
        }
    }

    /// <summary>
    /// Builds a text dump of the board: first a grid of candy types, then a separator, then a grid
    /// of modifiers. Each line is one y row listed across x, with enums written as their integer
    /// values.
    /// </summary>
    public string DebugArray()
    {
        string s = "\n";

        for (int y = 0; y < nY; y++)
        {
            for (int x = 0; x < nX; x++)
            {
                s += " " + (int)array[x, y].type;
            }

            s += "\n";
        }

        s += "-------------------\n";

        for (int y = 0; y < nY; y++)
        {
            for (int x = 0; x < nX; x++)
            {
                s += " " + (int)array[x, y].modifier;
            }

            s += "\n";
        }



        return s;
    }

    public bool IsInputEnabled()
    {
        // Input counts as enabled only when selection is allowed, no bot of either speed is
        // running, and the level has not finished.
        return canSelect && !isBot && !slowBot && !isLevelFinished;
    }


    /// <summary>
    /// Switches input mode and drops any half-made selection. Selected, swap and the queued tap are
    /// cleared so no stale cell carries over into the new mode.
    /// </summary>
    public void SetInputMode(InputMode mode)
    {
        inputMode = mode;
        isQueuedSelection = false;
        selected = new Int2(-1, -1);
        swap = new Int2(-1, -1);
        // Blocks input for a quarter second after any mode change. The checks against nextInputAt
        // in CheckInput then ignore the click that triggered the change.
        nextInputAt = Time.time + 0.25f;
        isCursorHot = false;

        switch (mode)
        {
            case InputMode.Default:
                rowColAssist.gameObject.SetActive(false);
                level.Pause(false);
                break;
            // The column and row powerups show the matching assist line only when the profile has
            // assist turned on. Both pause the level while the player picks a target.
            case InputMode.Powerup2:
                rowColAssist.showCol = true;
                rowColAssist.showRow = false;
                rowColAssist.gameObject.SetActive(PlayerProfile.isAssistActivated);
                level.Pause(true);
                break;
            case InputMode.Powerup3:
                rowColAssist.showCol = false;
                rowColAssist.showRow = true;
                rowColAssist.gameObject.SetActive(PlayerProfile.isAssistActivated);
                level.Pause(true);
                break;
            // Powerup1, Powerup4 and any other mode hide the assist and unpause, just as Default
            // does.
            default:
                rowColAssist.gameObject.SetActive(false);
                level.Pause(false);
                break;
        }


    }

    public bool IsInGame()
    {
        // Powerup targeting modes count as not in game, so callers of this see false while a
        // powerup is being aimed.
        return inputMode == InputMode.Default;
    }

    /// <summary>
    /// Puts ice on a cell unless it already has ice or its candy cannot be frozen. Jelly cells keep
    /// their jelly level under the ice, so Jelly2 becomes IceJelly2.
    /// </summary>
    public void Freeze(Int2 pos)
    {
        if (IsIce(pos))
        {
            return;
        }

        if (!CanBeFrozen(pos))
        {
            return;
        }

        switch (GetMask(pos).type)
        {
            case MaskType.Jelly1:
                GetMask(pos).type = MaskType.IceJelly1;
                break;
            case MaskType.Jelly2:
                GetMask(pos).type = MaskType.IceJelly2;
                break;
            // Boundary masks keep their type, yet the mask model below is still rebuilt for them.
            case MaskType.Boundary:
                break;
            case MaskType.BoundaryFallThrough:
                break;
            default:
                GetMask(pos).type = MaskType.Ice;
                break;
        }

        // The mask type must be set before the model is rebuilt so the new model shows the ice.
        CreateMaskModel(pos);

        // A wrapped candy's pulsing scale script on its first child is stopped while frozen.
        // UnFreeze turns it back on.
        if (GetCandy(pos).modifier == CandyModifier.Wrapped)
        {
            SineScaleCandy gsc = GetCandy(pos).obj.transform.GetChild(0).GetComponent<SineScaleCandy>();

            if (gsc)
            {
                gsc.enabled = false;
            }
        }
    }

    /// <summary>
    /// Returns false for empty cells, for the bomb and triggered modifiers listed, and for any
    /// candy already marked to be destroyed. Every other candy can be frozen.
    /// </summary>
    private bool CanBeFrozen(Int2 pos)
    {
        bool b = true;

        switch (GetCandy(pos).modifier)
        {
            case CandyModifier.EmptyCell:
                b = false;
                break;
            case CandyModifier.BigBomb:
                b = false;
                break;
            case CandyModifier.ColourBombWrapped:
                b = false;
                break;
            case CandyModifier.IceBombTriggered:
                b = false;
                break;
            case CandyModifier.BoardBombTriggered:
                b = false;
                break;
            case CandyModifier.MarshmallowTriggered:
                b = false;
                break;
            case CandyModifier.SmallBomb:
                b = false;
                break;
        }

        if (GetCandy(pos).destroyThis)
        {
            b = false;
        }

        return b;
    }

    /// <summary>
    /// Reverses Freeze: iced jelly returns to its jelly level and any other ice becomes None.
    /// Outside bot runs and the level editor it also schedules the break particles, sound and
    /// vibration.
    /// </summary>
    public void UnFreeze(Int2 pos)
    {
        if (IsIce(pos) == false)
        {
            return;
        }

        switch (GetMask(pos).type)
        {
            case MaskType.IceJelly1:
                GetMask(pos).type = MaskType.Jelly1;
                break;
            case MaskType.IceJelly2:
                GetMask(pos).type = MaskType.Jelly2;
                break;
            default:
                GetMask(pos).type = MaskType.None;
                break;
        }

        CreateMaskModel(pos);

        if (GetCandy(pos).modifier == CandyModifier.Wrapped)
        {
            SineScaleCandy gsc = GetCandy(pos).obj.transform.GetChild(0).GetComponent<SineScaleCandy>();

            if (gsc)
            {
                gsc.enabled = true;
            }
        }

        //particle system
        if (isBot == false && isLevelEditor == false)
        {
            // The effect is spawned at the cell's world position, moved by -0.2 on z.
            Vector3 p0 = IndexToWorld(pos);
            p0.z -= 0.2f;

            GameObject go = null;

            if (!isBot)
            {
                go = Instantiate(iceFX, p0, Quaternion.identity) as GameObject;
            }

            // The particle delay is 0.35 s after the candy's own death delay. With deathDelay 0.2,
            // the particles start at 0.55 s.
            float delay = GetCandy(pos).deathDelay + 0.35f;

            // Throttles the ice sound. A new one plays only if it would start after SFXnextIce,
            // which then moves past this sound's end. The sound is delayed by delay - 0.35, which
            // equals the candy's deathDelay.
            if (Time.time + delay > SFXnextIce && PlayerProfile.soundVolume > 0)
            {
                SFXnextIce = Time.time + SFXdurationIce + delay;
                FXSoundManager.Instance.PlaySound("pu_ice_cube", delay - 0.35f);
            }

            if (!isBot)
            {
                go.particleSystem.startDelay = delay;
                go.particleSystem.Play();

                // The first child of the effect gets the same delay as its self-destruct duration
                // before it is enabled.
                if (go.transform.childCount > 0)
                {
                    go.transform.GetChild(0).GetComponent<AutoDestruct>().duration = delay;
                    go.transform.GetChild(0).GetComponent<AutoDestruct>().enabled = true;
                }

                // The vibration is invoked at deathDelay - 0.35. It is moved under the effect
                // object so that destroying the mask model does not take it along, then it is
                // destroyed 0.05 s after the particles start.
                IceVibrate iv = GetMask(pos).obj.transform.GetComponentInChildren<IceVibrate>();

                if (iv)
                {
                    iv.Invoke("Play", GetCandy(pos).deathDelay - 0.35f);

                    iv.transform.parent = go.transform;
                    Object.Destroy(iv.gameObject, delay + 0.05f);
                }
            }

            // Raises the candy's death delay to at least 0.35 s. A candy with deathDelay 0.1 ends
            // with 0.35, and one with 0.5 keeps 0.5.
            if (GetCandy(pos).deathDelay < 0.35f)
            {
                GetCandy(pos).deathDelay = 0.35f;
            }
        }
    }

    /// <summary>
    /// Spawns a floating score label tinted by candy type. Red, Purple and any other type fall
    /// through to the red default.
    /// </summary>
    private void CreateFloatingScore(Int2 pos, int value, CandyType type, float delay = 0.05f)
    {
        Color col;

        switch (type)
        {
            case CandyType.Yellow:
                col = new Color(1f, 0.75f, 0.25f, 1f);
                break;
            case CandyType.Blue:
                col = new Color(0f, 0.5f, 1f, 1f);
                break;
            case CandyType.Green:
                col = new Color(0f, 0.75f, 0f, 1f);
                break;
            case CandyType.Orange:
                col = new Color(1f, 0.5f, 0f, 1f);
                break;
            default:
                col = new Color(1f, 0f, 0f, 1f);
                break;
        }

        Vector3 p0 = IndexToWorld(pos);

        GameObject score = new GameObject("score");
        UIText text = (UIText)score.AddComponent("UIText");
        FloatingScore data = (FloatingScore)score.AddComponent("FloatingScore");

        // Labels are parented under the third child of this object's transform.
        score.transform.parent = transform.GetChild(2);
        // The delay argument doubles as a vertical offset. With the default 0.05 the label starts
        // 0.05 world units above the cell centre.
        p0.y += delay;
        score.transform.position = p0;

        text.font = "_Fonts3/EstrogenComicSonsBigOutline";
        text.pixelSize = 0.4f;
        text.text = value.ToString();
        text.color = col;
        text.restColor = col;
        text.ResetRenderers("Gui2");

        data.score = value;
        data.color = col;
        data.restColor = col;
        data.delay = delay;
        // The label starts in WaitForCascade state with the given delay, and FloatingScore handles
        // it from there.
        data.state = FloatingScore.MainState.WaitForCascade;
        data.distanceAsNumberOfObjectWidth = 1.5f;
    }

    /// <summary>
    /// Picks a colour from the candy type, then lets the modifier override it. Blockers such as
    /// liquorice or paw prints come out black, and meringue, sugar cube or metal wall come out
    /// brown. Types not listed stay red.
    /// </summary>
    private Color CandyToColor(Int2 pos)
    {
        Color color = new Color(1f, 0f, 0f, 1f);

        switch (GetCandy(pos).type)
        {
            case CandyType.Red:
                color = new Color(1f, 0f, 0f, 1f);
                break;
            case CandyType.Orange:
                color = new Color(1f, 0.5f, 0f, 1f);
                break;
            case CandyType.Yellow:
                color = new Color(1f, 0.75f, 0.25f, 1f);
                break;
            case CandyType.Green:
                color = new Color(0f, 0.75f, 0f, 1f);
                break;
            case CandyType.Blue:
                color = new Color(0f, 0.5f, 1f, 1f);
                break;
            case CandyType.Purple:
                color = new Color(1f, 0.5f, 1f, 1f);
                break;
        }

        switch (GetCandy(pos).modifier)
        {
            case CandyModifier.PawPrint:
                color = new Color(0f, 0f, 0f, 1f);
                break;
            case CandyModifier.Liquorice:
                color = new Color(0f, 0f, 0f, 1f);
                break;
            case CandyModifier.Marshmallow:
                color = new Color(0f, 0f, 0f, 1f);
                break;
            case CandyModifier.BoardBomb:
                color = new Color(0f, 0f, 0f, 1f);
                break;
            case CandyModifier.Meringe:
                color = new Color(0.4f, 0.3f, 0.2f, 1f);
                break;
            case CandyModifier.Meringe2:
                color = new Color(0.4f, 0.3f, 0.2f, 1f);
                break;
            case CandyModifier.Meringe3:
                color = new Color(0.4f, 0.3f, 0.2f, 1f);
                break;
            case CandyModifier.SugarCube:
                color = new Color(0.4f, 0.3f, 0.2f, 1f);
                break;
            case CandyModifier.MetalWall:
                color = new Color(0.4f, 0.3f, 0.2f, 1f);
                break;
        }

        return color;
    }

    /// <summary>
    /// Per-frame input handler. It does nothing during bot runs or after the level ends. While a
    /// forced cascade is pending it only waits for that cascade and reads no mouse input.
    /// </summary>
    private void CheckInput()
    {
        if (isBot || slowBot || isLevelFinished || isLevelWonAnimation)
        {
            return;
        }

        // A pending forced cascade waits for waitUntilCascade. It starts once on the first frame
        // past that time, then clears the flag.
        if (forceCascadeNextMove)
        {
            if (Time.time > waitUntilCascade)
            {
                forceCascadeNextMove = false;
                StartCascade();
            }

            return;
        }

        // In the editor, the n key enters Powerup4 mode directly.
        if (Input.GetKeyDown("n") && Application.isEditor)
        {
            SetInputMode(InputMode.Powerup4);
        }

        // A right click logs the cell's candy, vertex scale and mask. With left shift held, it
        // also turns that candy into an IceBomb and rebuilds its model.
        if (Input.GetMouseButtonDown(1))
        {
            Int2 cheatPos = WorldToIndex(Camera.main.ScreenToWorldPoint(Input.mousePosition));

            if (IsValidIndex(cheatPos))
            {
                Debug.Log(GetCandy(cheatPos) + "\n" + cheatPos);
                Debug.Log(GetCandy(cheatPos).vertexScale);
                Debug.Log(GetMask(cheatPos));
            }

            if (Input.GetKey(KeyCode.LeftShift) && IsValidIndex(cheatPos))
            {
                GetCandy(cheatPos).modifier = CandyModifier.IceBomb;
                CreateCandyModel(cheatPos);
            }
        }

        switch (inputMode)
        {
            case InputMode.Default:

                // isCursorHot keeps this branch running on frames with no new press. A press that
                // lands off the board or on a fixed candy keeps retrying until the held pointer
                // moves onto a moveable candy.
                if (Input.GetMouseButtonDown(0) || isCursorHot)
                {
                    if (!cheatMode1 && !cheatMode2 && Time.time > nextInputAt && level.CanMakeMove() && isStripeCBombAnim == false)
                    {
                        Int2 pos = WorldToIndex(Camera.main.ScreenToWorldPoint(Input.mousePosition));

                        if (IsValidIndex(pos) && IsMoveable(pos))
                        {
                            isCursorHot = false;

                            CreateSelectedCandy(pos);

                            // If selection is locked because the board is still resolving, the tap
                            // is queued with its time instead of being dropped.
                            if (canSelect)
                            {
                                isQueuedSelection = false;
                                queuedPos = new Int2(-1, -1);
                                selected = pos;
                            }
                            else
                            {
                                isQueuedSelection = true;
                                queuedPos = pos;
                                queuedAt = Time.time;
                            }
                        }
                        else
                        {
                            isCursorHot = true;
                        }
                    }
                }

                // When selection unlocks, a tap queued less than MAX_QUEUE_TIME ago becomes the
                // selection. forceQueuedSelection makes the release branch below run in this same
                // frame. Older queued taps are thrown away.
                if (isQueuedSelection && canSelect)
                {
                    if (Time.time - queuedAt < MAX_QUEUE_TIME)
                    {
                        forceQueuedSelection = true;
                        selected = new Int2(queuedPos.x, queuedPos.y);
                    }

                    isQueuedSelection = false;
                    queuedPos = new Int2(-1, -1);
                }


                // On release, an allowed selection goes to CheckDrag, which reads the current
                // pointer position to choose the swap direction. If selection is locked, the candy
                // is snapped back to its own cell.
                if (Input.GetMouseButtonUp(0) || forceQueuedSelection)
                {
                    if (Time.time > nextInputAt)
                    {
                        isCursorHot = false;

                        if (canSelect)
                        {
                            if (IsValidIndex(selected))
                            {
                                CheckDrag();
                            }
                        }
                        else
                        {
                            if (IsValidIndex(selected))
                            {
                                SetCandyPos(selected, selected);
                            }
                        }

                        forceQueuedSelection = false;

                        // releasedAt is the later of now and selectedAt + glowLambda. With
                        // selectedAt 10.0, glowLambda 0.3 and a release at 10.1, it becomes 10.3.
                        releasedAt = Time.time > selectedAt + glowLambda ? Time.time : selectedAt + glowLambda;
                    }
                }

                break;

            case InputMode.Powerup1:

                // Escape cancels the powerup: the powerup buttons come back after 1.35 s, and the
                // board returns to normal input.
                if (Input.GetKeyDown(KeyCode.Escape) && Time.time > nextInputAt)
                {
                    inGameButtons.EnablePowerUps(1.35f);
                    inGameButtons.DisablePowerupButtons();
                    SetInputMode(InputMode.Default);
                }

                if (Input.GetMouseButtonUp(0) && Time.time > nextInputAt)
                {
                    Int2 pos = WorldToIndex(Camera.main.ScreenToWorldPoint(Input.mousePosition));

                    // The single-cell powerup needs a cell that is not invincible, not a boundary
                    // and not empty. Only then is it applied and one charge taken from the
                    // profile. Any other release just re-enables the buttons.
                    if (IsValidIndex(pos) && !IsInvincible(pos) && !IsBoundary(pos) && GetCandy(pos).modifier != CandyModifier.EmptyCell)
                    {
                        PremiumPowerUp1(pos);
                        PlayerProfile.AddPowerup(1, -1);
                    }
                    else
                    {
                        inGameButtons.EnablePowerUps(1.35f);
                    }

                    // Any release in this mode ends targeting, whether or not the powerup was
                    // used.
                    SetInputMode(InputMode.Default);
                }

                break;

            case InputMode.Powerup2:

                if (Input.GetKeyDown(KeyCode.Escape) && Time.time > nextInputAt)
                {
                    inGameButtons.EnablePowerUps(1.35f);
                    inGameButtons.DisablePowerupButtons();
                    SetInputMode(InputMode.Default);
                }

                if (Input.GetMouseButtonUp(0) && Time.time > nextInputAt)
                {
                    Int2 pos = WorldToIndex(Camera.main.ScreenToWorldPoint(Input.mousePosition));

                    // A release one cell past either edge is pulled back onto the board: -1
                    // becomes 0 and 9 becomes 8 on each axis.
                    if (pos.x == 9)
                    {
                        pos.x = 8;
                    }

                    if (pos.x == -1)
                    {
                        pos.x = 0;
                    }

                    if (pos.y == 9)
                    {
                        pos.y = 8;
                    }

                    if (pos.y == -1)
                    {
                        pos.y = 0;
                    }

                    if (IsValidIndex(pos))
                    {
                        bool valid = false;

                        // The column powerup is accepted only if at least one of rows 0 to 8 in
                        // that column holds a candy that is neither invincible nor empty.
                        // Otherwise no charge is spent.
                        for (int i = 0; i < 9; i++)
                        {
                            Int2 pos2 = new Int2(pos.x, i);

                            if (!IsInvincible(pos2) && GetCandy(pos2).modifier != CandyModifier.EmptyCell)
                            {
                                valid = true;
                                break;
                            }
                        }

                        if (valid)
                        {
                            PremiumPowerUp2(pos);
                            PlayerProfile.AddPowerup(2, -1);
                        }
                        else
                        {
                            inGameButtons.EnablePowerUps(1.35f);
                        }
                    }
                    else
                    {
                        inGameButtons.EnablePowerUps(1.35f);
                    }

                    SetInputMode(InputMode.Default);
                }

                break;

            case InputMode.Powerup3:

                if (Input.GetKeyDown(KeyCode.Escape) && Time.time > nextInputAt)
                {
                    inGameButtons.EnablePowerUps(1.35f);
                    inGameButtons.DisablePowerupButtons();
                    SetInputMode(InputMode.Default);
                }

                if (Input.GetMouseButtonUp(0) && Time.time > nextInputAt)
                {
                    Int2 pos = WorldToIndex(Camera.main.ScreenToWorldPoint(Input.mousePosition));

                    if (pos.x == 9)
                    {
                        pos.x = 8;
                    }

                    if (pos.x == -1)
                    {
                        pos.x = 0;
                    }

                    if (pos.y == 9)
                    {
                        pos.y = 8;
                    }

                    if (pos.y == -1)
                    {
                        pos.y = 0;
                    }

                    if (IsValidIndex(pos))
                    {
                        bool valid = false;

                        // Same rule as the column powerup, scanning columns 0 to 8 of the chosen
                        // row.
                        for (int i = 0; i < 9; i++)
                        {
                            Int2 pos2 = new Int2(i, pos.y);

                            if (!IsInvincible(pos2) && GetCandy(pos2).modifier != CandyModifier.EmptyCell)
                            {
                                valid = true;
                                break;
                            }
                        }

                        if (valid)
                        {
                            PremiumPowerUp3(pos);
                            PlayerProfile.AddPowerup(3, -1);
                        }
                        else
                        {
                            inGameButtons.EnablePowerUps(1.35f);
                        }
                    }
                    else
                    {
                        inGameButtons.EnablePowerUps(1.35f);
                    }

                    SetInputMode(InputMode.Default);
                }

                break;

            // Powerup4 selects and drags like Default mode, but it does not wait on
            // isStripeCBombAnim. The resulting pair is resolved in CheckArray, which may apply
            // PremiumPowerUp4 instead of needing a match.
            case InputMode.Powerup4:

                if (Input.GetKeyDown(KeyCode.Escape) && Time.time > nextInputAt)
                {
                    inGameButtons.EnablePowerUps(1.35f);
                    inGameButtons.DisablePowerupButtons();
                    SetInputMode(InputMode.Default);
                }

                if (Input.GetMouseButtonDown(0) || isCursorHot)
                {
                    if (!cheatMode1 && !cheatMode2 && Time.time > nextInputAt && level.CanMakeMove())
                    {
                        Int2 pos = WorldToIndex(Camera.main.ScreenToWorldPoint(Input.mousePosition));

                        if (IsValidIndex(pos) && IsMoveable(pos))
                        {
                            isCursorHot = false;

                            CreateSelectedCandy(pos);

                            if (canSelect)
                            {
                                isQueuedSelection = false;
                                queuedPos = new Int2(-1, -1);
                                selected = pos;
                            }
                            else
                            {
                                isQueuedSelection = true;
                                queuedPos = pos;
                                queuedAt = Time.time;
                            }
                        }
                        else
                        {
                            isCursorHot = true;
                        }
                    }
                }

                if (isQueuedSelection && canSelect)
                {
                    if (Time.time - queuedAt < MAX_QUEUE_TIME)
                    {
                        forceQueuedSelection = true;
                        selected = new Int2(queuedPos.x, queuedPos.y);
                    }

                    isQueuedSelection = false;
                    queuedPos = new Int2(-1, -1);
                }


                if (Input.GetMouseButtonUp(0) || forceQueuedSelection)
                {
                    if (Time.time > nextInputAt)
                    {
                        isCursorHot = false;

                        if (canSelect)
                        {
                            if (IsValidIndex(selected))
                            {
                                CheckDrag();
                            }
                        }
                        else
                        {
                            if (IsValidIndex(selected))
                            {
                                SetCandyPos(selected, selected);
                            }
                        }

                        forceQueuedSelection = false;

                        releasedAt = Time.time > selectedAt + glowLambda ? Time.time : selectedAt + glowLambda;

                        // A release that leaves no valid, moveable selection ends Powerup4 mode,
                        // so a missed tap does not keep the mode active.
                        if (!IsValidIndex(selected))
                        {
                            if (inputMode == InputMode.Powerup4)
                            {
                                SetInputMode(InputMode.Default);
                            }
                        }
                        else if (!IsMoveable(selected))
                        {
                            if (inputMode == InputMode.Powerup4)
                            {
                                SetInputMode(InputMode.Default);
                            }
                        }
                    }
                }

                break;
        }
    }
    /// <summary>
    /// Walks each column from the highest y index down to 0, passing fcn a per-column flag that
    /// starts false. Each true return toggles the flag for the cells after it. The result is the
    /// flag's value after the last toggle anywhere on the board.
    /// </summary>
    private bool TopArrayFcn(topdel fcn)
    {
        bool b = false;

        for (int x = 0; x < nX; x++)
        {
            bool c = false;

            for (int y = nY - 1; y > -1; y--)
            {
                Int2 pos = new Int2(x, y);

                if (fcn(pos, c))
                {
                    c = !c;
                    b = c;
                }
            }
        }

        return b;
    }

    /// <summary>
    /// Called by TopArrayFcn to write each candy's isBelowBlocker. A true return flips the flag
    /// carried down the column. Blockers and portal exits switch it on, and portal entries or spawn
    /// points with a real source switch it back off.
    /// </summary>
    private bool MarkCandiesBelowBlockers(Int2 pos, bool isBelowBlocker)
    {
        bool b = false;

        // With the flag off, a blocker or portal-below cell returns before writing its own candy.
        // Only the cells after it in the column get the flag turned on.
        if (IsBlocker(pos) || GetMask(pos).isPortalBelow)
        {
            if (isBelowBlocker == false)
            {
                b = true; // we want to set this position, but maintain data on the cell above
                return b;
            }
        }

        // A portal entry whose source cell holds a non-blocking, non-empty candy gets new candies
        // from there, so the flag is turned off at this cell.
        if (GetMask(pos).isPortalAbove && isBelowBlocker == true && IsBlocker(pos) == false && IsValidIndex(GetMask(pos).portalAbove) && IsBlocker(GetMask(pos).portalAbove) == false && GetCandy(GetMask(pos).portalAbove).modifier != CandyModifier.EmptyCell)
        {
            isBelowBlocker = false; // don't propigate isBelowBlocker to the cells above (since it comes from a portal)
            b = true;
        }

        if (GetMask(pos).isSpawnPoint && isBelowBlocker == true && IsBlocker(pos) == false)
        {
            isBelowBlocker = false; // don't propigate isBelowBlocker to the cells above (since it comes from a spawn point)
            b = true;
        }

        // For a fall-through boundary with the flag off, the flag is switched on when the cell
        // above is a blocker or lies off the board.
        if (GetMask(pos).type == MaskType.BoundaryFallThrough)
        {
            Int2 above = GetIndexAbove(pos);

            if (IsValidIndex(above))
            {
                if (IsBlocker(above))
                {
                    if (isBelowBlocker == false)
                    {
                        b = true;
                    }
                }
            }
            else
            {
                if (isBelowBlocker == false)
                {
                    b = true;
                }
            }
        }

        // With the flag off, a portal whose source is blocked or empty turns the flag on here.
        if (isBelowBlocker == false && GetMask(pos).isPortalAbove == true && IsValidIndex(GetMask(pos).portalAbove) == true)
        {
            if (IsBlocker(GetMask(pos).portalAbove) == true || GetCandy(GetMask(pos).portalAbove).modifier == CandyModifier.EmptyCell)
            {
                isBelowBlocker = true; // no candy is going to fall through so we can start by letting it fall here
                b = true;
            }
        }



        GetCandy(pos).isBelowBlocker = isBelowBlocker;

        return b;
    }

    /// <summary>
    /// A blocker is any candy that cannot move, other than an empty cell or one on a fall-through
    /// boundary.
    /// </summary>
    private bool IsBlocker(Int2 pos)
    {
        bool b;

        b = !IsMoveable(pos) && GetCandy(pos).modifier != CandyModifier.EmptyCell && GetMask(pos).type != MaskType.BoundaryFallThrough;

        return b;
    }

    /// <summary>
    /// Returns false for the collectable, ingredient, wildcard, egg, board bomb, fortune cookie and
    /// costume container modifiers, and true for every other modifier.
    /// </summary>
    private bool IsCandyOnMainAtlas(Int2 pos)
    {
        bool b = true;

        switch (GetCandy(pos).modifier)
        {
            case CandyModifier.Collectable:
                b = false;
                break;
            case CandyModifier.Collectable2:
                b = false;
                break;
            case CandyModifier.Ingredient:
                b = false;
                break;
            case CandyModifier.Wildcard:
                b = false;
                break;
            case CandyModifier.Egg:
                b = false;
                break;
            case CandyModifier.BoardBomb:
                b = false;
                break;
            case CandyModifier.BoardBombTriggered:
                b = false;
                break;
            case CandyModifier.FortuneCookie:
                b = false;
                break;
            case CandyModifier.CostumeContainer:
                b = false;
                break;
        }

        return b;
    }

    /// <summary>
    /// Allocates fresh nX by nY candy and mask grids and an nX-long splitterRow. It fills every
    /// cell before DebugLoadTestArray runs, so GetCandy and GetMask never see an unset cell
    /// afterwards.
    /// </summary>
    private void SetupArray()
    {
        array = new Candy[nX, nY];
        mask = new CandyMask[nX, nY];

        splitterRow = new bool[nX];

        ArrayFcn(CreateCandy);

        DebugLoadTestArray();
    }

    private void CreateCandy(Int2 pos)
    {
        array[pos.x, pos.y] = new Candy();
        mask[pos.x, pos.y] = new CandyMask();
    }

    /// <summary>
    /// Turns a cell into a special candy in place. Striped, wrapped and colour bomb candies animate
    /// on creation. The candy is kept from being destroyed, and the jelly and ice under it are
    /// cleared.
    /// </summary>
    private void CreateSpecialCandy(Int2 pos, CandyModifier modifier)
    {
        switch (modifier)
        {
            case CandyModifier.VStriped:
                GetCandy(pos).animateOnAwake = true;
                break;
            case CandyModifier.HStriped:
                GetCandy(pos).animateOnAwake = true;
                break;
            case CandyModifier.Wrapped:
                GetCandy(pos).animateOnAwake = true;
                break;
            case CandyModifier.ColourBomb:
                GetCandy(pos).animateOnAwake = true;
                break;
        }

        // The modifier is set before CreateCandyModel so the rebuilt model shows the new special.
        // UnFreeze runs last because it reaches into the new model to restart a wrapped candy's
        // pulse.
        GetCandy(pos).modifier = modifier;
        GetCandy(pos).destroyThis = false;
        GetCandy(pos).protectThis = true;
        // Marks the current move as having made a special candy. RunBot counts such moves in
        // nHumanMoves.
        isMoveHuman = true;
        CreateCandyModel(pos);

        RemoveJellyAt(pos, pos);

        UnFreeze(pos);
    }

    /// <summary>
    /// True when the candy is one of the listed blockers, is an empty cell, or sits under ice.
    /// </summary>
    private bool ProtectsJelly(Int2 pos)
    {
        bool b = false;

        switch (GetCandy(pos).modifier)
        {
            case CandyModifier.Meringe:
                b = true;
                break;
            case CandyModifier.Meringe2:
                b = true;
                break;
            case CandyModifier.Meringe3:
                b = true;
                break;
            case CandyModifier.SugarCube:
                b = true;
                break;
            case CandyModifier.Liquorice:
                b = true;
                break;
            case CandyModifier.Marshmallow:
                b = true;
                break;
            case CandyModifier.BoardBomb:
                b = true;
                break;
            case CandyModifier.Locked:
                b = true;
                break;
            case CandyModifier.PawPrint:
                b = true;
                break;
            case CandyModifier.IceBomb:
                b = true;
                break;
            case CandyModifier.EmptyCell:
                b = true;
                break;
        }

        if (IsIce(pos))
        {
            b = true;
        }

        return b;
    }

    /// <summary>
    /// Moves the next board check later but never earlier: with nextArrayCheck 5.0 and t 4.2 it
    /// stays 5.0. It starts CheckArray only from the idle state.
    /// </summary>
    private void SetNextArrayCheck(float t)
    {
        nextArrayCheck = (t > nextArrayCheck) ? t : nextArrayCheck;

        switch (state)
        {
            case MainState.None:
                state = MainState.CheckArray;
                break;
        }

        // Bots advance the state machine at once instead of waiting for the next frame, which lets
        // RunBot loop through moves in a single call.
        if (isBot)
        {
            UpdateState();
        }
    }

    private void ResetDeathDelay(Int2 pos)
    {
        GetCandy(pos).deathDelay = 0;
    }

    /// <summary>
    /// Turns the release into a swap. It measures the pointer's offset from the selected cell, and
    /// past SWAP_THRESH it picks the neighbour along the larger axis. Selection stays locked from
    /// here until the move is resolved or tidied up.
    /// </summary>
    private void CheckDrag()
    {
        isStripeCBombAnim = false;

        // Every candy's death delay is cleared so effects from this move are timed from zero.
        ArrayFcn(ResetDeathDelay);

        wasMoveMade = false;
        wasChocolateCleared = false;

        updateGobstoppers = false;

        canSelect = false;
        bool b = false;

        Vector3 p = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        Vector3 po = IndexToWorld(selected);


        // Only the x and y parts set the drag length. z is zeroed for the magnitude and then put
        // back.
        Vector3 dis = DispXY(p, po);

        float z = dis.z;

        dis.z = 0f;

        float mag = dis.magnitude;

        dis.z = z;

        swap = new Int2(selected.x, selected.y);

        if (mag > SWAP_THRESH)
        {
            // With an offset of (0.8, -0.3) the swap is horizontal and swap.x rises by 1, so the
            // neighbour on the positive-x side is the target.
            if (Mathf.Abs(dis.x) > Mathf.Abs(dis.y))
            {
                isSwapH = true;
                swap.x += Mathf.RoundToInt(Mathf.Sign(dis.x));
            }
            else
            {
                isSwapH = false;
                swap.y += Mathf.RoundToInt(Mathf.Sign(dis.y));
            }

            bool allowedMove = true;

            if (isTutorial)
            {
                // In a tutorial, the tutorial may refuse or rewrite the pair through the ref
                // arguments.
                allowedMove = tutorial.IsMoveAllowed(ref selected, ref swap);
            }

            if (IsValidIndex(swap) && IsMoveable(swap) && allowedMove)
            {
                if (PlayerProfile.soundVolume > 0)
                {
                    FXSoundManager.Instance.PlaySound("pu_swap");
                }

                //slow spring
                if (GetCandy(selected).obj != null)
                {
                    TranslateCandy tc = GetCandy(selected).obj.GetComponent<TranslateCandy>();

                    if (tc)
                    {
                        tc.SetSpringTightness(3f);
                    }
                }

                if (GetCandy(swap).obj != null)
                {
                    TranslateCandy tc = GetCandy(swap).obj.GetComponent<TranslateCandy>();

                    if (tc)
                    {
                        tc.SetSpringTightness(3f);
                    }
                }

                SwapElements(selected, swap);

                b = true;

                GetCandy(swap).isMoving = true;
                GetCandy(selected).isMoving = true;

                // The match check is scheduled a quarter of SWAP_DURATION after the swap starts.
                SetNextArrayCheck(Time.time + SWAP_DURATION * .25f);

                if (isTutorial)
                {
                    tutorial.MoveMade();
                }
            }

        }

        // With no swap, Powerup4 ends, the candy is snapped back to its cell and the phase is
        // tidied up.
        if (!b)
        {
            if (inputMode == InputMode.Powerup4)
            {
                SetInputMode(InputMode.Default);
            }

            if (IsValidIndex(selected))
            {
                SetCandyPos(selected, selected);
            }

            TidyUpPhase();
        }
    }

    /// <summary>
    /// Resolves the board after a swap. Protection is cleared, special swaps and matches are
    /// tagged, and then the board either cascades or swaps the pair back.
    /// </summary>
    private void CheckArray()
    {
        ArrayFcn(RemoveProtection);

        // Special swaps are checked before tagging, and their result counts as a match even when
        // no normal line is found.
        bool b = CheckSpecialSwap();

        ArrayFcn(UnTagArray);

        ReArrayFcn(TagArray);
        ArrayFcn(UnTagArrayVH);

        if (ReArrayFcn(CheckCandy) || b)
        {
            // The move is counted and both candies are marked as moved only when a real player
            // pair exists. Matches that come from cascades skip this block.
            if (IsValidIndex(swap) && IsValidIndex(selected))
            {
                wasMoveMade = true;

                DestroyGlowingCandy();

                updateGobstoppers = true;

                level.MoveCompleted();

                nMoves++;

                GetCandy(selected).hasMoved = true;
                GetCandy(swap).hasMoved = true;

                GetCandy(selected).hasEverMoved = true;
                GetCandy(swap).hasEverMoved = true;
            }

            SearchAndTrigger();
            InvArrayFcn(SearchAndDestroy);
            StartCascade();

            // When a swap took place, nextMoveToAt is pushed to at least 0.05 s from now.
            if (swap.x > -1)
            {
                if (Time.time + .05f > nextMoveToAt)
                {
                    nextMoveToAt = Time.time + .05f;
                }
            }

            ArrayFcn(AnimPause);

            if (inputMode == InputMode.Powerup4)
            {
                SetInputMode(InputMode.Default);
            }
        }
        else
        {
            bool madeMove = false;

            if (inputMode == InputMode.Powerup4)
            {
                if (IsValidIndex(swap) && IsValidIndex(selected))
                {
                    // In Powerup4 mode a pair of identical candies does nothing. Any other pair is
                    // triggered and cascaded, then handed to PremiumPowerUp4, even without a
                    // match.
                    if (GetCandy(selected).type == GetCandy(swap).type && GetCandy(selected).modifier == GetCandy(swap).modifier)
                    {
                        madeMove = false;
                    }
                    else
                    {
                        SearchAndTrigger();
                        InvArrayFcn(SearchAndDestroy);
                        StartCascade();

                        if (swap.x > -1)
                        {
                            if (Time.time + .05f > nextMoveToAt)
                            {
                                nextMoveToAt = Time.time + .05f;
                            }
                        }

                        ArrayFcn(AnimPause);

                        madeMove = true;

                        Int2 s = new Int2(selected.x, selected.y);
                        Int2 sw = new Int2(swap.x, swap.y);

                        PremiumPowerUp4(s, sw);
                    }
                }
            }

            if (!madeMove)
            {
                if (IsValidIndex(swap) && IsValidIndex(selected))
                {
                    if (PlayerProfile.soundVolume > 0)
                    {
                        FXSoundManager.Instance.PlaySound("pu_illegal_move");
                    }

                    // An illegal move calls SwapElements again on the same pair, which puts both
                    // candies back.
                    SwapElements(selected, swap);
                }

                // The bot and non-bot branches both call TidyUpPhase.
                if (bombTriggered)
                {
                    if (isBot)
                    {
                        TidyUpPhase();
                    }
                    else
                    {
                        TidyUpPhase();
                        return;
                    }
                }
                else
                {
                    TidyUpPhase();
                }
            }
        }
    }

    /// <summary>
    /// Runs the special swap check with true.
    /// </summary>
    private bool CheckSpecialSwap()
    {
        return CheckSpecialSwap(true);
    }

    /// <summary>
    /// Plays the colour bomb animation for a candy type, passing false for the second argument.
    /// </summary>
    private void PlayCBombAnim(CandyType type)
    {
        PlayCBombAnim(type, false);
    }
}
