/*
 * Applies hits and blasts to board cells. DestroyCandy is the central step. It lets ice, fortune
 * cookies and costume containers absorb a hit and peels layered blockers one layer at a time. It
 * also turns bombs into their triggered forms, scores ordinary candies and empties their cells.
 * Through MarkNearbyCells2 it spreads blasts to the four neighbours in steps of 0.05 s.
 * DestructionFX moves the visible model onto a copy that shrinks or flies off and may lengthen
 * deathDelay, so it runs before anything reads that delay. IceBombBlast and BoardBombBlast carry
 * out the two board bombs, DestroyAll schedules cells for a random-delay clear, and
 * SearchAndTrigger repeats the trigger pass until nothing new fires.
 */
using UnityEngine;

public partial class Match3 : MonoBehaviour
{
    /// <summary>
    /// Sets matchNearby on the four orthogonal neighbours of pos, skipping invalid cells. When pos
    /// itself is iced, a Marshmallow neighbour is left unmarked.
    /// </summary>
    private void MarkNearbyCells(Int2 pos)
    {
        // tempPos moves to (x - 1, y), then (x, y + 1), then (x + 1, y), then (x, y - 1). Each
        // step undoes the previous offset, so the order of the increments matters.
        Int2 tempPos = new Int2(pos.x, pos.y);

        //left
        --tempPos.x;
        bool wasIce = false;
        if (IsIce(pos))
        {
            wasIce = true;
        }
        if (IsValidIndex(tempPos))
        {
            if (!(GetCandy(tempPos).modifier == CandyModifier.Marshmallow && wasIce))
            {
                GetCandy(tempPos).matchNearby = true;
            }
        }
        //up
        ++tempPos.x; ++tempPos.y;
        if (IsValidIndex(tempPos))
        {
            if (!(GetCandy(tempPos).modifier == CandyModifier.Marshmallow && wasIce))
            {
                GetCandy(tempPos).matchNearby = true;
            }
        }
        //right
        ++tempPos.x; --tempPos.y;
        if (IsValidIndex(tempPos))
        {
            if (!(GetCandy(tempPos).modifier == CandyModifier.Marshmallow && wasIce))
            {
                GetCandy(tempPos).matchNearby = true;
            }
        }
        //down
        --tempPos.x; --tempPos.y;
        if (IsValidIndex(tempPos))
        {
            if (!(GetCandy(tempPos).modifier == CandyModifier.Marshmallow && wasIce))
            {
                GetCandy(tempPos).matchNearby = true;
            }
        }
    }

    /// <summary>
    /// Spreads a blast from pos to its four orthogonal neighbours, but only when
    /// DestructionTriggersNearbyCandies allows it. Every valid neighbour gets blastNearby. A
    /// neighbour that IsDestroyedByNearbyBlast accepts, and whose deathDelay is below pos's delay
    /// plus 0.05 s, loses its ice if iced; otherwise it is destroyed through DestroyCandy at that
    /// later time. DestroyCandy can call back into this method, so the blast can chain: a source at
    /// 0.30 s schedules neighbours at 0.35 s, and they can schedule theirs at 0.40 s.
    /// </summary>
    private void MarkNearbyCells2(Int2 pos)
    {
        Int2 tempPos = new Int2(pos.x, pos.y);

        //left
        --tempPos.x;
        float deathDelayOffset = 0.0f;
        if (DestructionTriggersNearbyCandies(pos))
        {
            deathDelayOffset = GetCandy(pos).deathDelay + 0.05f;
            if (IsValidIndex(tempPos))
            {
                GetCandy(tempPos).blastNearby = true;
                if (GetCandy(tempPos).deathDelay < deathDelayOffset && IsDestroyedByNearbyBlast(tempPos))
                {
                    if (IsIce(tempPos))
                    {
                        UnFreeze(tempPos);
                    }
                    else
                    {
                        GetCandy(tempPos).destroyThis = true;
                        GetCandy(tempPos).deathDelay = deathDelayOffset;
                        DestroyCandy(tempPos);
                    }
                }
            }
            //up
            ++tempPos.x; ++tempPos.y;
            if (IsValidIndex(tempPos))
            {
                GetCandy(tempPos).blastNearby = true;
                if (GetCandy(tempPos).deathDelay < deathDelayOffset && IsDestroyedByNearbyBlast(tempPos))
                {
                    if (IsIce(tempPos))
                    {
                        UnFreeze(tempPos);
                    }
                    else
                    {
                        GetCandy(tempPos).destroyThis = true;
                        GetCandy(tempPos).deathDelay = deathDelayOffset;
                        DestroyCandy(tempPos);
                    }
                }
            }
            //right
            ++tempPos.x; --tempPos.y;
            if (IsValidIndex(tempPos))
            {
                GetCandy(tempPos).blastNearby = true;
                if (GetCandy(tempPos).deathDelay < deathDelayOffset && IsDestroyedByNearbyBlast(tempPos))
                {
                    if (IsIce(tempPos))
                    {
                        UnFreeze(tempPos);
                    }
                    else
                    {
                        GetCandy(tempPos).destroyThis = true;
                        GetCandy(tempPos).deathDelay = deathDelayOffset;
                        DestroyCandy(tempPos);
                    }
                }
            }
            //down
            --tempPos.x; --tempPos.y;
            if (IsValidIndex(tempPos))
            {
                GetCandy(tempPos).blastNearby = true;
                if (GetCandy(tempPos).deathDelay < deathDelayOffset && IsDestroyedByNearbyBlast(tempPos))
                {
                    if (IsIce(tempPos))
                    {
                        UnFreeze(tempPos);
                    }
                    else
                    {
                        GetCandy(tempPos).destroyThis = true;
                        GetCandy(tempPos).deathDelay = deathDelayOffset;
                        DestroyCandy(tempPos);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns false when pos carries one of the eleven modifiers listed below or is iced, so
    /// destroying such a cell never blasts its neighbours through MarkNearbyCells2. Every other
    /// modifier returns true.
    /// </summary>
    private bool DestructionTriggersNearbyCandies(Int2 pos)
    {
        bool destructionTriggersNearby = true;

        switch (GetCandy(pos).modifier)
        {
            case CandyModifier.PawPrint:
                {
                    destructionTriggersNearby = false;
                    break;
                }
            case CandyModifier.Meringe:
                {
                    destructionTriggersNearby = false;
                    break;
                }
            case CandyModifier.Meringe2:
                {
                    destructionTriggersNearby = false;
                    break;
                }
            case CandyModifier.Meringe3:
                {
                    destructionTriggersNearby = false;
                    break;
                }
            case CandyModifier.SugarCube:
                {
                    destructionTriggersNearby = false;
                    break;
                }
            case CandyModifier.MetalWall:
                {
                    destructionTriggersNearby = false;
                    break;
                }
            case CandyModifier.Liquorice:
                {
                    destructionTriggersNearby = false;
                    break;
                }
            case CandyModifier.Marshmallow:
                {
                    destructionTriggersNearby = false;
                    break;
                }
            case CandyModifier.BoardBomb:
                {
                    destructionTriggersNearby = false;
                    break;
                }
            case CandyModifier.Locked:
                {
                    destructionTriggersNearby = false;
                    break;
                }
            case CandyModifier.IceBomb:
                {
                    destructionTriggersNearby = false;
                    break;
                }
        }
        if (IsIce(pos))
        {
            destructionTriggersNearby = false;
        }
        return destructionTriggersNearby;
    }

    /// <summary>
    /// Runs the TriggerCandies pass over the board again for as long as ReArrayFcn returns true, so
    /// specials set off in one pass get a pass of their own. It stops at the first pass that
    /// returns false. Each repeat is a recursive call, so the call depth equals the number of
    /// passes.
    /// </summary>
    private void SearchAndTrigger()
    {
        if (ReArrayFcn(TriggerCandies))
        {
            SearchAndTrigger();
        }
    }

    /// <summary>
    /// Marks one cell for a board-wide clear and returns whether DestroyedBySpecialCandy reported a
    /// special. Every cell except a ColourBomb gets a random deathDelay from 0 to 2 s, because
    /// Random.value lies between 0 and 1 inclusive; a ColourBomb keeps its current delay. For a
    /// non-bot game and a cell that is not invincible, a trail starts at colourBombPos and
    /// SetTarget is given deathDelay minus (duration + 0.1) s from now. The trail object is
    /// destroyed 1.5 s after the delay.
    /// </summary>
    private bool DestroyAll(Int2 pos)
    {
        bool triggeredSpecial = false;
        if (IsValidIndex(pos))
        {
            GetCandy(pos).destroyThis = true;
            if (GetCandy(pos).modifier != CandyModifier.ColourBomb)
            {
                GetCandy(pos).deathDelay = Random.value * 2.0f;
            }

            if (DestroyedBySpecialCandy(pos))
            {
                triggeredSpecial = true;
            }

            if (!isBot && !IsInvincible(pos))
            {
                Vector3 pos2 = IndexToWorld(colourBombPos);
                pos2.z = -0.1f;
                GameObject trailTemp = (GameObject)Instantiate(trailFX, pos2, Quaternion.identity);
                PolyTrailMoveTo trail = trailTemp.GetComponent<PolyTrailMoveTo>();
                if (trail)
                {
                    pos2 = IndexToWorld(pos);
                    pos2.z = -0.1f;
                    trail.SetTarget(pos2, Time.time + GetCandy(pos).deathDelay - (trail.duration + 0.1f));
                }
                Object.Destroy(trailTemp, GetCandy(pos).deathDelay + 1.5f);
            }
        }
        return triggeredSpecial;
    }

    /// <summary>
    /// Applies one hit to the cell at pos. For any valid pos, destroyThis and destroySpecial end up
    /// cleared, including on the two early returns. On an invincible cell, ice is melted and
    /// nothing else changes. A fortune cookie or costume container under ice only loses the ice;
    /// otherwise its opening routine runs with deathDelay raised by 0.5 s or 1.5 s. For any other
    /// cell that is not invincible, the modifier chosen below decides what the cell becomes.
    /// </summary>
    private void DestroyCandy(Int2 pos)
    {
        if (IsValidIndex(pos))
        {
            if (IsInvincible(pos) && IsIce(pos))
            {
                UnFreeze(pos);
            }
            if (GetCandy(pos).modifier == CandyModifier.FortuneCookie)
            {
                if (IsIce(pos))
                {
                    UnFreeze(pos);
                    GetCandy(pos).destroyThis = false;
                    GetCandy(pos).destroySpecial = false;
                    return;
                }
                GetCandy(pos).deathDelay += 0.5f;
                FortuneCookieOpened(pos);
            }

            if (GetCandy(pos).modifier == CandyModifier.CostumeContainer)
            {
                if (IsIce(pos))
                {
                    UnFreeze(pos);
                    GetCandy(pos).destroyThis = false;
                    GetCandy(pos).destroySpecial = false;
                    return;
                }
                GetCandy(pos).deathDelay += 0.5f + 1.0f;
                CostumeContainerOpened(pos);
            }

            if (!IsInvincible(pos))
            {
                bool chainBlockerCleared = false;

                // An iced cell takes the hit on its ice alone: the candy, modifier and score stay
                // as they are, and isMoveHuman is set.
                if (IsIce(pos))
                {
                    UnFreeze(pos);
                    isMoveHuman = true;
                }
                else
                {
                    // DestructionFX runs before the steps below read deathDelay, because it can
                    // raise that delay for candies with several waypoints and for Locked candies.
                    DestructionFX(pos);
                    RemoveJellyAt(pos, pos);
                    if (chainBlockerCleared)
                    {
                        CreateMaskModel(pos);
                    }
                    // The neighbour blast runs for cells not destroyed by a nearby match, and for
                    // any cell hit by a special even if a match was also nearby.
                    if (!IsDestroyedByNearbyMatch(pos) || GetCandy(pos).destroySpecial)
                    {
                        MarkNearbyCells2(pos);
                    }

                    if (GetCandy(pos).modifier == CandyModifier.PawPrint)
                    {
                       wasChocolateCleared = true; //used to paw candies, not just chocobush
                    }

                    // Meringe is the final layer. A cell with no candy type becomes an empty cell;
                    // otherwise only the modifier is dropped and the candy underneath stays. The
                    // sound is throttled against the time the hit lands (now plus deathDelay), and
                    // both sound and particles are delayed by deathDelay.
                    if (GetCandy(pos).modifier == CandyModifier.Meringe)
                    {
                        if (GetCandy(pos).type == CandyType.None)
                        {
                            GetCandy(pos).type = CandyType.None;
                            GetCandy(pos).modifier = CandyModifier.EmptyCell;
                        }
                        else
                        {
                            GetCandy(pos).modifier = CandyModifier.None;
                        }
                        //play pop sound
                        if (Time.time + GetCandy(pos).deathDelay > SFXnextDough && PlayerProfile.soundVolume > 0)
                        {
                            SFXnextDough = Time.time + SFXdurationDough;
                            FXSoundManager.Instance.PlaySound("pu_cookie", GetCandy(pos).deathDelay, 1);
                        }

                        Vector3 tempPos2 = IndexToWorld(pos);
                        tempPos2.z -= 0.2f;
                        if (!isBot)
                        {
                            GameObject cookieTemp = (GameObject)Instantiate(cookieFX, tempPos2, Quaternion.identity);
                            float deathDelay = GetCandy(pos).deathDelay;
                            cookieTemp.particleSystem.startDelay = deathDelay;
                            cookieTemp.particleSystem.Play();
                        }
                    }
                    else
                    if (GetCandy(pos).modifier == CandyModifier.Meringe2)
                    {
                        // Meringe3 and Meringe2 each lose one layer per hit, so a three-layer
                        // blocker takes three hits before the Meringe branch above clears it.
                        GetCandy(pos).modifier = CandyModifier.Meringe;
                        //play pop sound
                        if (Time.time + GetCandy(pos).deathDelay > SFXnextDough && PlayerProfile.soundVolume > 0)
                        {
                            SFXnextDough = Time.time + SFXdurationDough;
                            FXSoundManager.Instance.PlaySound("pu_choco_layour", GetCandy(pos).deathDelay, 1);
                        }
                        Vector3 tempPos2 = IndexToWorld(pos);
                        tempPos2.z -= 0.2f;
                        if (!isBot)
                        {
                            GameObject cookieTemp = (GameObject)Instantiate(cookieFX2, tempPos2, Quaternion.identity);
                            float deathDelay = GetCandy(pos).deathDelay;
                            cookieTemp.particleSystem.startDelay = deathDelay;
                            cookieTemp.particleSystem.Play();
                        }
                    }
                    else
                    if (GetCandy(pos).modifier == CandyModifier.Meringe3)
                    {
                        GetCandy(pos).modifier = CandyModifier.Meringe2;
                        //play pop sound
                        if (Time.time + GetCandy(pos).deathDelay > SFXnextDough && PlayerProfile.soundVolume > 0)
                        {
                            SFXnextDough = Time.time + SFXdurationDough;
                            FXSoundManager.Instance.PlaySound("pu_choco_layour", GetCandy(pos).deathDelay, 1);
                        }
                        Vector3 tempPos2 = IndexToWorld(pos);
                        tempPos2.z -= 0.2f;
                        if (!isBot)
                        {
                            GameObject cookieTemp = (GameObject)Instantiate(cookieFX2, tempPos2, Quaternion.identity);
                            float deathDelay = GetCandy(pos).deathDelay;
                            cookieTemp.particleSystem.startDelay = deathDelay;
                            cookieTemp.particleSystem.Play();
                        }
                    }
                    else
                    if (GetCandy(pos).modifier == CandyModifier.SugarCube)
                    {
                        // SugarCube and Liquorice are cleared by a single hit and leave an empty
                        // cell; Liquorice also plays both cookie effects.
                        GetCandy(pos).type = CandyType.None;
                        GetCandy(pos).modifier = CandyModifier.EmptyCell;
                        //play pop sound
                        if (Time.time + GetCandy(pos).deathDelay > SFXnextDough && PlayerProfile.soundVolume > 0)
                        {
                            SFXnextDough = Time.time + SFXdurationDough;
                            FXSoundManager.Instance.PlaySound("pu_choco_layour", GetCandy(pos).deathDelay, 1);
                        }
                        Vector3 tempPos2 = IndexToWorld(pos);
                        tempPos2.z -= 0.2f;
                        if (!isBot)
                        {
                            GameObject cookieTemp = (GameObject)Instantiate(cookieFX2, tempPos2, Quaternion.identity);
                            float deathDelay = GetCandy(pos).deathDelay;
                            cookieTemp.particleSystem.startDelay = deathDelay;
                            cookieTemp.particleSystem.Play();
                        }
                    }
                    else
                    if (GetCandy(pos).modifier == CandyModifier.Liquorice)
                    {
                        GetCandy(pos).type = CandyType.None;
                        GetCandy(pos).modifier = CandyModifier.EmptyCell;
                        //play pop sound
                        if (Time.time + GetCandy(pos).deathDelay > SFXnextDough && PlayerProfile.soundVolume > 0)
                        {
                            Debug.Log("Playing cookie sound!");
                            SFXnextDough = Time.time + SFXdurationDough;
                            FXSoundManager.Instance.PlaySound("pu_cookie", GetCandy(pos).deathDelay, 1);
                        }
                        Vector3 tempPos2 = IndexToWorld(pos);
                        tempPos2.z -= 0.2f;
                        if (!isBot)
                        {
                            GameObject cookieTemp = (GameObject)Instantiate(cookieFX2, tempPos2, Quaternion.identity);
                            float deathDelay = GetCandy(pos).deathDelay;
                            cookieTemp.particleSystem.startDelay = deathDelay;
                            cookieTemp.particleSystem.Play();
                            //Also make a small cookie.
                            GameObject cookieTemp2 = (GameObject)Instantiate(cookieFX, tempPos2, Quaternion.identity);
                            float deathDelay2 = GetCandy(pos).deathDelay;
                            cookieTemp2.particleSystem.startDelay = deathDelay2;
                            cookieTemp2.particleSystem.Play();
                        }
                    }
                    else
                    if (GetCandy(pos).modifier == CandyModifier.BoardBomb)
                    {
                        // BoardBomb and IceBomb are not emptied here: they switch to their
                        // triggered modifier and get a new model.
                        GetCandy(pos).modifier = CandyModifier.BoardBombTriggered;
                        CreateCandyModel(pos, 0.0f);
                    }
                    else
                    if (GetCandy(pos).modifier == CandyModifier.Marshmallow)
                    {
                        // A hit from a special turns Marshmallow into MarshmallowTriggered; any
                        // other hit empties the cell.
                        if (GetCandy(pos).destroySpecial)
                        {
                            GetCandy(pos).modifier = CandyModifier.MarshmallowTriggered;
                        }
                        else
                        {
                            GetCandy(pos).type = CandyType.None;
                            GetCandy(pos).modifier = CandyModifier.EmptyCell;
                        }
                    }
                    else
                    if (GetCandy(pos).modifier == CandyModifier.FortuneCookie)
                    {
                        // The cell is emptied and its delay lengthened by a further 0.5 s on top
                        // of whatever the opening block added.
                        GetCandy(pos).deathDelay += 0.5f;
                        GetCandy(pos).type = CandyType.None;
                        GetCandy(pos).modifier = CandyModifier.EmptyCell;
                    }
                    else
                    if (GetCandy(pos).modifier == CandyModifier.CostumeContainer)
                    {
                        GetCandy(pos).deathDelay += 0.5f + 1.0f;
                        GetCandy(pos).type = CandyType.None;
                        GetCandy(pos).modifier = CandyModifier.EmptyCell;
                    }
                    else
                    if (GetCandy(pos).modifier == CandyModifier.Locked)
                    {
                        // A Locked candy loses only its lock. The ice effect starts 0.15 s after
                        // deathDelay, its first child's AutoDestruct gets that same duration and
                        // is enabled, and the candy stays on the board with modifier None.
                        if (!isBot)
                        {
                            Vector3 tempPos2 = IndexToWorld(pos);
                            tempPos2.z -= 0.2f;
                            GameObject iceTemp = (GameObject)Instantiate(iceFX, tempPos2, Quaternion.identity);
                            float deathDelay = GetCandy(pos).deathDelay + 0.15f;
                            iceTemp.particleSystem.startDelay = deathDelay;
                            iceTemp.particleSystem.Play();
                            //destroy ice model after delay
                            if (iceTemp.transform.childCount > 0)
                            {
                                iceTemp.transform.GetChild(0).GetComponent<AutoDestruct>().duration = deathDelay;
                                iceTemp.transform.GetChild(0).GetComponent<AutoDestruct>().enabled = true;
                            }
                        }
                        GetCandy(pos).modifier = CandyModifier.None;
                        isMoveHuman = true;
                    }
                    else
                    if (GetCandy(pos).modifier == CandyModifier.IceBomb)
                    {
                        GetCandy(pos).modifier = CandyModifier.IceBombTriggered;
                        CreateCandyModel(pos, 0.0f);
                    }
                    else
                    {
                        // Every remaining modifier scores. The floating score is shown, score is
                        // added to targetScore, and the rounded total is sent to level. Only
                        // plain, striped and wrapped candies are reported to level.CandyRemoved by
                        // colour index. The cell is then emptied.
                        CreateFloatingScore(pos, Mathf.RoundToInt(GetCandy(pos).score), GetCandy(pos).type, GetCandy(pos).deathDelay);
                        targetScore += GetCandy(pos).score;
                        level.SetScore(Mathf.RoundToInt(targetScore));
                        if (GetCandy(pos).modifier == CandyModifier.None
                              || GetCandy(pos).modifier == CandyModifier.VStriped
                              || GetCandy(pos).modifier == CandyModifier.HStriped
                              || GetCandy(pos).modifier == CandyModifier.Wrapped)
                        {
                            level.CandyRemoved(TypeToIndex(GetCandy(pos).type));
                        }

                        GetCandy(pos).type = CandyType.None;
                        GetCandy(pos).modifier = CandyModifier.EmptyCell;
                    }
                    // The model is rebuilt for every destroyed cell, so emptied, peeled and
                    // triggered cells show their new state.
                    CreateCandyModel(pos, 0.0f);
                }
            }
            GetCandy(pos).destroyThis = false;
            GetCandy(pos).destroySpecial = false;
        }
    }

    /// <summary>
    /// Freezes the 3 by 3 area around pos, leaving pos itself alone. counter numbers the nine
    /// positions in row order starting at (x - 1, y - 1), and the switch gives each surrounding
    /// position its own step, so the ice appears at 0.5 + step * 0.055 s. For example, counter 1
    /// maps to step 4, which gives 0.72 s. Cells already iced get IceVibrate.Play with 2.0 and the
    /// same offset instead. The snowflake sound plays at most once per 0.25 s.
    /// </summary>
    private void IceBombBlast(Int2 pos)
    {
        int counter = 0;
        Int2 blastPos = new Int2(pos.x, pos.y);
        int blastSize = 1;
        if (PlayerProfile.soundVolume > 0 && Time.time > SFXnextSnowflake)
        {
            SFXnextSnowflake = Time.time + 0.25f;
            FXSoundManager.Instance.PlaySound("pu_snowflake", 0.5f, -1);
        }
        for (int jj = pos.y - blastSize; jj < pos.y + blastSize + 1; ++jj)
        {
            for (int ii = pos.x - blastSize; ii < pos.x + blastSize + 1; ++ii)
            {
                ++counter;
                blastPos.x = ii; blastPos.y = jj;
                // counter is incremented before this skip, so the centre still uses number 5 and
                // the numbering stays lined up with the positions.
                if (ii == pos.x && jj == pos.y)
                    continue;
                if (IsValidIndex(blastPos))
                {
                    float seed = 0.0f;
                    switch (counter)
                    {
                        case 1: seed = 4; break;
                        case 2: seed = 8; break;
                        case 3: seed = 2; break;
                        case 4: seed = 6; break;
                        case 5: seed = 0; break;
                        case 6: seed = 7; break;
                        case 7: seed = 1; break;
                        case 8: seed = 3; break;
                        case 9: seed = 5; break;
                    }
                    seed = 0.5f + (seed * 0.0550f);
                    if (!IsIce(blastPos))
                    {
                        Freeze(blastPos);
                        // The new ice renderer is hidden and IceStaggerAppear.Appear is invoked
                        // after the offset, so each cell's ice shows up at its own time.
                        IceStaggerAppear iceShake = GetMask(blastPos).obj.gameObject.GetComponentInChildren<IceStaggerAppear>();
                        if (iceShake)
                        {
                            iceShake.Invoke("Appear", seed);
                            iceShake.gameObject.renderer.enabled = false;
                        }
                    }
                    else
                    {
                        IceVibrate iceShake = GetMask(blastPos).obj.transform.GetComponentInChildren<IceVibrate>();
                        if (iceShake)
                        {

                            iceShake.Play(2.0f, seed);
                        }
                    }
                }
                // For a non-bot game, a burst effect plays at once on each of the eight
                // surrounding positions, and its first child is destroyed straight away.
                if (!isBot)
                {
                    Vector3 tempPos2 = IndexToWorld(blastPos);
                    tempPos2.z -= 0.2f;
                    GameObject iceTemp = (GameObject)Instantiate(iceFX, tempPos2, Quaternion.identity);
                    iceTemp.particleSystem.startDelay = 0f;
                    iceTemp.particleSystem.Play();
                    //destroy blast effect irrelevant of water drop
                    if (iceTemp.transform.childCount > 0)
                    {
                        Destroy(iceTemp.transform.GetChild(0).gameObject);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Turns the cell at pos into a boundary cell. First its jelly is reported cleared, its spawn
    /// abilities are merged into the cell at y - 1, its exit moves to the first non-boundary cell
    /// above it, and its portal links are cut on both ends. Only then does the cell become Boundary
    /// (if it was a spawn point) or BoundaryFallThrough, and all its spawn and exit flags are
    /// cleared. The checks must therefore stay before that final reset.
    /// </summary>
    private void BoardBombBlast(Int2 pos)
    {
        int blastSize = 1;
        Int2 blastPos = new Int2(pos.x, pos.y);
        int counter = 0;
        if (GetMask(pos).type == MaskType.IceJelly1 ||
            GetMask(pos).type == MaskType.IceJelly2 ||
            GetMask(pos).type == MaskType.Jelly1 ||
            GetMask(pos).type == MaskType.Jelly2)
        {
            SetNextMoveToAt(Time.time + 0.9f); //delay so it isn't counting that PillBug/Fly landing here as clearing the Jelly
            level.JellyCleared(blastPos);
        }
        if (GetMask(pos).isSpawnPoint)
        {
            blastPos = new Int2(pos.x, pos.y - 1);
            if (IsValidIndex(blastPos))
            {
                // Flags are OR-ed, so the receiving cell keeps the abilities it already had. Since
                // pos is a spawn point here, the merge always makes the receiver one, and it is
                // added to spawnPoints.
                GetMask(blastPos).isSpawnPoint = GetMask(blastPos).isSpawnPoint || GetMask(pos).isSpawnPoint;
                GetMask(blastPos).canSpawnIngredients = GetMask(blastPos).canSpawnIngredients || GetMask(pos).canSpawnIngredients;
                GetMask(blastPos).canSpawnGobstoppers = GetMask(blastPos).canSpawnGobstoppers || GetMask(pos).canSpawnGobstoppers;
                GetMask(blastPos).canSpawnGobstoppers100 = GetMask(blastPos).canSpawnGobstoppers100 || GetMask(pos).canSpawnGobstoppers100;
                GetMask(blastPos).canSpawnCookies = GetMask(blastPos).canSpawnCookies || GetMask(pos).canSpawnCookies;
                GetMask(blastPos).canSpawnEggs = GetMask(blastPos).canSpawnEggs || GetMask(pos).canSpawnEggs;
                GetMask(blastPos).canSpawnBombs = GetMask(blastPos).canSpawnBombs || GetMask(pos).canSpawnBombs;
                if (GetMask(blastPos).isSpawnPoint)
                {
                    Int2 pos2 = new Int2(blastPos.x, blastPos.y);
                    spawnPoints.Add(pos2);
                }
            }
        }

        if (!isBot)
        {
            GetCandy(pos).obj.transform.GetChild(0).gameObject.GetComponent<BurstFX>().mainState = this;
            GetCandy(pos).obj.transform.GetChild(0).gameObject.GetComponent<BurstFX>().Play();
        }
        blastPos = new Int2(pos.x, pos.y + 1);
        bool foundValid = false;
        // Searching from y + 1, the first valid non-boundary cell becomes an exit and is added to
        // exitPoints. The OR with pos's flag always sets it, so the loop stops there; if an
        // invalid index comes first, no exit is moved. The next array check also waits 1.15 s.
        if (GetMask(pos).isExit)
        {
            SetNextMoveToAt(Time.time + 1.15f); //delay so it isn't counting that PillBug/Fly landing here as clearing the Jelly
            SetNextArrayCheck(Time.time + 1.15f);
            while (IsValidIndex(blastPos) && !foundValid)
            {
                if (IsValidIndex(blastPos) && !IsBoundary(blastPos))
                {
                    GetMask(blastPos).isExit = GetMask(blastPos).isExit || GetMask(pos).isExit;
                    if (GetMask(blastPos).isExit)
                    {
                        Int2 pos2 = new Int2(blastPos.x, blastPos.y);
                        exitPoints.Add(pos2);
                        foundValid = true;
                    }
                }
                if (!foundValid)
                    blastPos.y += 1;
            }
        }
        // Clearing both ends of a portal leaves no cell still pointing at this one.
        if (GetMask(pos).isPortalAbove)
        {
            GetMask(GetMask(pos).portalAbove).isPortalBelow = false;
            GetMask(pos).isPortalAbove = false;
        }
        if (GetMask(pos).isPortalBelow)
        {
            GetMask(GetMask(pos).portalBelow).isPortalAbove = false;
            GetMask(pos).isPortalBelow = false;
        }
        // This reads isSpawnPoint before the lines below clear it.
        if (GetMask(pos).isSpawnPoint)
        {
            GetMask(pos).type = MaskType.Boundary;
        }
        else
        {
            GetMask(pos).type = MaskType.BoundaryFallThrough;
        }
        GetCandy(pos).type = CandyType.Red;
        GetCandy(pos).modifier = CandyModifier.None;
        GetMask(pos).isSpawnPoint = false;
        GetMask(pos).canSpawnIngredients = false;
        GetMask(pos).canSpawnGobstoppers = false;
        GetMask(pos).canSpawnGobstoppers100 = false;
        GetMask(pos).canSpawnCookies = false;
        GetMask(pos).canSpawnEggs = false;
        GetMask(pos).canSpawnBombs = false;
        GetMask(pos).isExit = false;
    }

    /// <summary>
    /// Rebuilds every cell's mask model through ArrayFcn, at most once per 0.5 s. Calls within 0.5
    /// s of the last redraw do nothing and are not queued.
    /// </summary>
    public void RedrawBoard()
    {
        if (Time.time > lastBoardRedraw + 0.5f)
        {
            lastBoardRedraw = Time.time;
            ArrayFcn(CreateMaskModel);
        }
    }

    /// <summary>
    /// Spawns a candyDestroyer copy at the candy's current position and moves the candy's visible
    /// children onto it, so the removal effect plays on the copy. It may raise the cell's
    /// deathDelay: by 0.1 s for every waypoint past the first (three waypoints add 0.2 s), and to
    /// at least 0.35 s for Locked candies. Nothing happens for bot games or when dontDestroyThings
    /// is set.
    /// </summary>
    private void DestructionFX(Int2 pos)
    {
        if (isBot || dontDestroyThings)
            return;
        Quaternion rot = new Quaternion();
        rot = Quaternion.identity;
        Vector3 pos2 = new Vector3(GetCandy(pos).obj.transform.position.x, GetCandy(pos).obj.transform.position.y, GetCandy(pos).obj.transform.position.z);
        GameObject candyTemp = (GameObject)Instantiate(candyDestroyer, pos2, Quaternion.Euler(0.0f, 0.0f, 0.0f));
        ShrinkAndDestroy shrink = candyTemp.GetComponent<ShrinkAndDestroy>();
        TranslateCandy translate = candyTemp.GetComponent<TranslateCandy>();
        translate.CopyWaypoints(GetCandy(pos).obj.GetComponent<TranslateCandy>());
        if (translate.waypoints.Count > 1)
        {
            GetCandy(pos).deathDelay += (translate.waypoints.Count - 1.0f) * 0.1f;
        }
        if (GetCandy(pos).obj)
        {
            int childCount = GetCandy(pos).obj.transform.childCount;
            // childCount is read once and GetChild(0) is taken every time, because reparenting
            // removes that child and the next one moves into index 0.
            for (int ii = 0; ii < childCount; ++ii)
            {
                if (GetCandy(pos).modifier != CandyModifier.Locked)
                {
                    GetCandy(pos).obj.transform.GetChild(0).parent = candyTemp.transform;
                }
                else
                {
                    // For a Locked candy only the first child's first child moves to the copy. Its
                    // IceVibrate is started 0.35 s before deathDelay.
                    SetNextMoveToAt(Time.time + 0.5f); //somehow the PillBug is landing here as clearing the Jelly, so delay
                    if (GetCandy(pos).obj.transform.childCount > 0 && GetCandy(pos).obj.transform.GetChild(0).childCount > 0)
                    {
                        IceVibrate iceShake = GetCandy(pos).obj.transform.GetChild(0).GetChild(0).gameObject.GetComponent<IceVibrate>();
                        if (iceShake)
                        {
                            iceShake.Invoke("Play", GetCandy(pos).deathDelay - 0.35f);
                        }
                        GetCandy(pos).obj.transform.GetChild(0).GetChild(0).parent = candyTemp.transform;
                        //Gives it a little delay so it swings when obliterated
                        if (GetCandy(pos).deathDelay < 0.35f)
                            GetCandy(pos).deathDelay = 0.35f;
                    }
                }
            }
        }

        // shrink.delay uses deathDelay after the waypoint and Locked adjustments above. BoardBomb,
        // and Marshmallow or MarshmallowTriggered hit by a special, get no pop and return here.
        // For them, Setup, the translate motion and the selectedCandyModel cleanup are skipped.
        if (shrink)
        {
            shrink.delay = GetCandy(pos).deathDelay;
            if (GetCandy(pos).modifier == CandyModifier.Gobstopper)
                shrink.popAmplitude = 0.3f;
            if (GetCandy(pos).modifier == CandyModifier.BoardBomb)
            {
                shrink.popAmplitude = 0.0f;
                return;
            }
            else
            if (GetCandy(pos).modifier == CandyModifier.Marshmallow && GetCandy(pos).destroySpecial)
            {
                shrink.popAmplitude = 0.0f;
                return;
            }
            else
            if (GetCandy(pos).modifier == CandyModifier.MarshmallowTriggered && GetCandy(pos).destroySpecial)
            {
                shrink.popAmplitude = 0.0f;
                return;
            }
            shrink.Setup();
        }
        if (translate)
        {
            // The copy keeps its current velocity, starts moving 0.005 s from now, and heads for
            // the cell's world position.
            translate.AddVelocity(translate.GetVelocity(), 0.0f);
            translate.SetStartTime(Time.time + 0.005f);

            pos2 = new Vector3(IndexToWorld(pos).x, IndexToWorld(pos).y, pos2.z);
            // Ingredients drop 0.15 below the cell, and a trail on the copy's first child flies to
            // the objective slot. Red, Orange and Yellow use slots 0, 1 and 2, and any other type
            // uses 0. The time is deathDelay - 0.6 s clamped to between 0.25 and 10 s from now: a
            // 0.5 s delay gives 0.25 s and a 2.0 s delay gives 1.4 s.
            if (GetCandy(pos).modifier == CandyModifier.Ingredient)
            {
                pos2.y -= 0.15f;
                translate.SetTargetPosition(pos2);
                Transform trailTemp = candyTemp.transform.GetChild(0);
                PolyTrailMoveTo trail = trailTemp.GetComponent<PolyTrailMoveTo>();
                if (trail)
                {
                    int idForPos = 0;
                    switch (GetCandy(pos).type)
                    {
                        case CandyType.Red: idForPos = 0; break;
                        case CandyType.Orange: idForPos = 1; break;
                        case CandyType.Yellow: idForPos = 2; break;
                    }
                    pos2 = level.GetObjectivePosForIngredient(idForPos);
                    pos2.x += 0.1f;
                    pos2.y = pos2.y;
                    pos2.z -= 0.1f;
                    trail.SetTarget(pos2, Time.time + Mathf.Clamp(GetCandy(pos).deathDelay - 0.6f, 0.25f, 10.0f));

                    //play ingredient sound
                    if (Time.time > SFXnextIngredientDrop && PlayerProfile.soundVolume > 0)
                    {
                        SFXnextIngredientDrop = Time.time + SFXdurationIngredientDrop;
                        FXSoundManager.Instance.PlaySound("pu_ingredient_drop", 0.65f, 1);
                    }
                }
            }
            else
            if (GetCandy(pos).modifier == CandyModifier.Egg)
            {
                // Eggs also drop 0.15, and an egg particle starts when deathDelay ends and is
                // removed 1 s after that.
                pos2.y -= 0.15f;
                translate.SetTargetPosition(pos2);
                pos2.z -= 0.2f;
                GameObject eggTemp = (GameObject)Instantiate(eggFX, pos2, Quaternion.identity);
                eggTemp.particleSystem.startDelay = GetCandy(pos).deathDelay;
                eggTemp.particleSystem.Play();
                Object.Destroy(eggTemp, GetCandy(pos).deathDelay + 1.0f);
            }
            else
            if (GetCandy(pos).modifier == CandyModifier.Collectable)
            {
                pos2.y -= 0.15f;
                translate.SetTargetPosition(pos2);
            }
            else
            if (GetCandy(pos).modifier == CandyModifier.Collectable2)
            {
                pos2.y -= 0.15f;
                translate.SetTargetPosition(pos2);
            }
        }
        // Every path that reaches this point removes the selection model, if one exists.
        if (selectedCandyModel != null)
        {
            Destroy(selectedCandyModel);
        }
    }
}
