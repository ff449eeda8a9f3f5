/*
 * Builds border models around board cells, turns runs of three or more matching candies into
 * special candies, plays the end-of-level sequence, and resets per-level counters when a level
 * loads or is redrawn. CheckCandy scans right and down from one cell, marks the run, then hands a
 * run index to FindEmptyHSlot or FindEmptyVSlot, which use IsMoreValuable to choose the cell that
 * receives the new modifier. The win sequence is driven by the shared levelWonPhase counter:
 * LevelWonAnimation starts phase 1, LevelWonCascadeFinished re-enters the step for the current
 * phase after each cascade, and phases 2 and 3 lead to LevelWonPhase4. Each phase method checks
 * levelWonPhase before it advances, so the steps must run in that order. Bot play skips the Invoke
 * delays and calls the next step at once.
 */
using UnityEngine;
using System;
using System.Collections.Generic; // Import namespace so we can use Lists e.g. List<int>

public partial class Match3 : MonoBehaviour
{
    /// <summary>
    /// Each flag here is true when that cell is not boundary; off-grid cells count as boundary
    /// through IsBoundary. North is y-1 and south is y+1. A playable centre gets a type 0 piece,
    /// plus a type 2 corner piece on a diagonal whose three surrounding cells are all boundary, and
    /// a type 1 edge piece on a side whose cell and both flanking diagonals are boundary. A
    /// boundary centre gets a type 3, 4 or 5 piece chosen by which orthogonal neighbours are
    /// playable.
    /// </summary>
    private void CreateEdgeOld2(Int2 pos)
    {
        // A separate scratch coordinate, so moving i around the eight neighbours never changes
        // pos.
        Int2 i = new Int2(pos.x, pos.y);

        bool c = !IsBoundary(i);

        i.x = pos.x-1;
        i.y = pos.y;
        bool w = !IsBoundary(i);

        i.x = pos.x+1;
        i.y = pos.y;
        bool e = !IsBoundary(i);

        i.x = pos.x;
        i.y = pos.y-1;
        bool n = !IsBoundary(i);

        i.x = pos.x;
        i.y = pos.y+1;
        bool s = !IsBoundary(i);

        i.x = pos.x-1;
        i.y = pos.y-1;
        bool nw = !IsBoundary(i);

        i.x = pos.x+1;
        i.y = pos.y-1;
        bool ne = !IsBoundary(i);

        i.x = pos.x-1;
        i.y = pos.y+1;
        bool sw = !IsBoundary(i);

        i.x = pos.x+1;
        i.y = pos.y+1;
        bool se = !IsBoundary(i);

        // Example: with a playable centre and e, ne and se all boundary, a type 1 piece is spawned
        // at (x+1, y) with rotation 0.
        if(c)
        {
            // Area is closed off
            SpawnBorderModelOld(pos,pos,0,0);

            // +135 /-45/ -135/ +45
            if(!se && !s && !e)
            {
                i.x = pos.x+1;
                i.y = pos.y+1;
                SpawnBorderModelOld(i,pos,2,0);
            }

            // +45/ +135/ -45/ -135
            if(!sw && !s && !w)
            {
                i.x = pos.x-1;
                i.y = pos.y+1;
                SpawnBorderModelOld(i,pos,2,-90);
            }

            // -135/ -45/ +135/ +45
            if(!ne && !n && !e)
            {
                i.x = pos.x+1;
                i.y = pos.y-1;
                SpawnBorderModelOld(i,pos,2,90);
            }

            // -45/ -135/ +45/ +135
            if(!nw && !n && !w)
            {
                i.x = pos.x-1;
                i.y = pos.y-1;
                SpawnBorderModelOld(i,pos,2,180);
            }

            // -90/ +90/ +90/ +90
            if(!e && !se && !ne)
            {
                i.x = pos.x+1;
                i.y = pos.y;
                SpawnBorderModelOld(i,pos,1,0);
            }

            // +90/ -90/ -90/ -90
            if(!w && !sw && !nw)
            {
                i.x = pos.x-1;
                i.y = pos.y;
                SpawnBorderModelOld(i,pos,1,180);
            }

            // -180/ 0/ 0/ 0
            if(!s && !sw && !se)
            {
                i.x = pos.x;
                i.y = pos.y+1;
                SpawnBorderModelOld(i,pos,1,-90);
            }

            // 0/ -180/ 180/ 180
            if(!n && !nw && !ne)
            {
                i.x = pos.x;
                i.y = pos.y-1;
                SpawnBorderModelOld(i,pos,1,90);
            }
        }
        else
        {
            // 0/ -90/ +90/ 0
            if(w && n && !e && !s)
            {
                SpawnBorderModelOld(pos,pos,3,0);
            }

            // +90/ 0/ 0/ +90;
            if(e && n && !w && !s)
            {
                SpawnBorderModelOld(pos,pos,3,-90);
            }

            // -90/ 180/ -180/ -90
            if(w && s && !e && !n)
            {
                SpawnBorderModelOld(pos,pos,3,90);
            }

            // 180/ +90/ -90/ 180
            if(e && s && !w && !n)
            {
                SpawnBorderModelOld(pos,pos,3,180);
            }

            // 90/ 0/ +90/ +90
            if(w && e && n && !s)
            {
                SpawnBorderModelOld(pos,pos,4,180);
            }

            // +90/ +90/ 180/ +90
            if(w && e && s && !n)
            {
                SpawnBorderModelOld(pos,pos,4,0);
            }

            // +90/ +90/ -90/ 0
            if(e && s && n && !w)
            {
                SpawnBorderModelOld(pos,pos,4,90);
            }

            // -90/ 0/ -90/ -90
            if(w && s && n && !e)
            {
                SpawnBorderModelOld(pos,pos,4,-90);
            }

            // 0/ -90/ 0/ 90
            if(w && s && n && e)
            {
                SpawnBorderModelOld(pos,pos,5,0);
            }
        }
    }

    /// <summary>
    /// The flags here are true when a cell is boundary, the reverse of CreateEdgeOld2. Each of the
    /// four corners of the cell picks one of seven variants from the centre, its two adjacent sides
    /// and the diagonal between them. The offsets 0, 7, 14 and 21 select a block of gridModels, so
    /// the array needs at least 28 entries. Each model is parented under the cell's mask object, so
    /// GetMask(pos).obj must be set first, for example by CreateMaskDummy.
    /// </summary>
    private void CreateEdgeOld(Int2 pos)
    {
        // Every model is laid flat with a 90 degree turn about X, the same rotation
        // CreateMaskDummy uses.
        Vector3 rotation = new Vector3(90,0,0);
        Quaternion rot = Quaternion.Euler(rotation);

        Int2 temp = new Int2(pos.x, pos.y);

        int index = -1;

        bool c = IsBoundary(temp);

        temp.x = pos.x-1;
        temp.y = pos.y;
        bool w = IsBoundary(temp);

        temp.x = pos.x+1;
        temp.y = pos.y;
        bool e = IsBoundary(temp);

        temp.x = pos.x;
        temp.y = pos.y-1;
        bool n = IsBoundary(temp);

        temp.x = pos.x;
        temp.y = pos.y+1;
        bool s = IsBoundary(temp);

        temp.x = pos.x-1;
        temp.y = pos.y-1;
        bool nw = IsBoundary(temp);

        temp.x = pos.x+1;
        temp.y = pos.y-1;
        bool ne = IsBoundary(temp);

        temp.x = pos.x-1;
        temp.y = pos.y+1;
        bool sw = IsBoundary(temp);

        temp.x = pos.x+1;
        temp.y = pos.y+1;
        bool se = IsBoundary(temp);

        // Top Left Corner
        index = -1;

        // Example: a playable centre with w and n both boundary gives index 1; a boundary centre
        // whose w, nw and n are all playable gives index 6. Any other boundary-centre pattern
        // leaves index at -1 and nothing is spawned for this corner.
        if(!c && !w && !n)          index = 0;
        else if(!c && w && n)       index = 1;
        else if(!c && w && nw&& !n) index = 2;
        else if(!c && w && !nw&& !n)index = 3;
        else if(!c && !w && nw && n)index = 4;
        else if(!c && !w && !nw && n)index = 5;
        else if(c && !w && !nw && !n)index = 6;

        if(index > -1)
        {
            GameObject bg = Instantiate(gridModels[index],IndexToWorld(pos),rot) as GameObject;
            bg.transform.position = IndexToWorld(pos);
            bg.transform.parent = GetMask(pos).obj.transform;
        }

        // Top Right Corner
        index = -1;

        if(!c && !e && !n)              index = 0;
        else if(!c && e && n)           index = 1;
        else if(!c && e && ne && !n)    index = 2;
        else if(!c && e && !ne && !n)   index = 3;
        else if(!c && !e && ne && n)    index = 4;
        else if(!c && !e && !ne && n)   index = 5;
        else if(c && !e && !ne && !n)   index = 6;

        if(index > -1)
        {
            index += 7;     // this is the start offset
            GameObject bg = Instantiate(gridModels[index],IndexToWorld(pos),rot) as GameObject;
            bg.transform.position = IndexToWorld(pos);
            bg.transform.parent = GetMask(pos).obj.transform;
        }

        // Bottom Left Corner
        index = -1;

        if(!c && !w && !s)          index = 0;
        else if(!c && w && s)       index = 1;
        else if(!c && w && sw&& !s) index = 2;
        else if(!c && w && !sw&& !s)index = 3;
        else if(!c && !w && sw && s)index = 4;
        else if(!c && !w && !sw && s)index = 5;
        else if(c && !w && !sw && !s)index = 6;

        if(index > -1)
        {
            index += 14;     // this is the start offset
            GameObject bg = Instantiate(gridModels[index],IndexToWorld(pos),rot) as GameObject;
            bg.transform.position = IndexToWorld(pos);
            bg.transform.parent = GetMask(pos).obj.transform;
        }

        // Bottom Right Corner
        index = -1;

        // The tests are written with s and e swapped, but the pattern matches the other corners:
        // index 2 still means the horizontal side and the diagonal are boundary while the vertical
        // side is not, and index 4 is the vertical case.
        if(!c && !s && !e)              index = 0;
        else if(!c && s && e)           index = 1;
        else if(!c && !s && se && e)    index = 2;
        else if(!c && !s && !se && e)   index = 3;
        else if(!c && s && se && !e)    index = 4;
        else if(!c && s && !se && !e)   index = 5;
        else if(c && !s && !se && !e)   index = 6;

        if(index > -1)
        {
            index += 21;     // this is the start offset
            GameObject bg = Instantiate(gridModels[index],IndexToWorld(pos),rot) as GameObject;
            bg.transform.position = IndexToWorld(pos);
            bg.transform.parent = GetMask(pos).obj.transform;
        }
    }

    /// <summary>
    /// Positions outside the grid count as boundary, so cells on the grid's outer rows see a
    /// boundary beyond them. Both Boundary and BoundaryFallThrough mask types count.
    /// </summary>
    public bool IsBoundary(Int2 pos)
    {
        bool result = true;

        if(IsValidIndex(pos))
        {
            result = (GetMask(pos).type == MaskType.Boundary || GetMask(pos).type == MaskType.BoundaryFallThrough);
        }

        return result;
    }

    /// <summary>
    /// Adds a placeholder object to a cell only when it has none, so repeated calls never stack
    /// duplicates. The object is parented under levelObjects.
    /// </summary>
    private void CreateMaskDummy(Int2 pos)
    {
        Vector3 rotation = new Vector3(90,0,0);
        Quaternion rot = Quaternion.Euler(rotation);

        if(!GetMask(pos).obj)
        {
            GetMask(pos).obj = Instantiate(candyDummy,IndexToWorld(pos),rot) as GameObject;
            GetMask(pos).obj.transform.parent = levelObjects;
        }
    }

    /// <summary>
    /// Scans only rightward and downward from pos, so a run is counted in full only from its
    /// leftmost or topmost cell. A direction whose hMatch or vMatch flag is already set on pos is
    /// skipped and its count stays 0. Returns true when either run reaches three. Example: pos
    /// (2,5) with (3,5) and (4,5) of the same type and (5,5) different gives nH = 3 and
    /// MarkHMatch(pos, 3, true).
    /// </summary>
    private bool CheckCandy(Int2 pos)
    {
        int nH = 0;
        int nV = 0;

        if(IsValidMatch(pos))
        {
            if(!GetCandy(pos).hMatch)
            {
                // Check Horizontal
                bool wtf = true;
                Int2 t = new Int2(pos.x+1,pos.y);
                nH = 1;

                // The loop ends at the first cell that is not a valid match or differs in type, or
                // at the grid edge nX.
                while(wtf && t.x < nX)
                {
                    if(IsValidMatch(t) && (GetCandy(pos).type == GetCandy(t).type))
                        nH++;
                    else
                        wtf = false;

                    t.x++;
                }

                if(nH > 2)
                    MarkHMatch(pos,nH,true);
            }

            if(!GetCandy(pos).vMatch)
            {
                // Check Vertical
                bool wtf = true;
                Int2 t = new Int2(pos.x,pos.y+1);
                nV = 1;

                while(wtf && t.y < nY)
                {
                    if(IsValidMatch(t) && (GetCandy(pos).type == GetCandy(t).type))
                        nV++;
                    else
                        wtf = false;

                    t.y++;
                }

                if(nV > 2)
                    MarkVMatch(pos,nV,true);
            }

            // Run length picks the reward: five or more gives a ColourBomb, a run that contains an
            // lMatch cell gives a Wrapped candy, and exactly four without an L gives a striped
            // candy. A run of exactly three with no lMatch cell gives no special candy.
            if(nH > 2)  // Create 4 Match or ColorBomb
            {
                if(nH > 4)
                {
                    // The bomb goes to the first moving candy in the run, then to the first
                    // Gobstopper, and otherwise to the run's first cell (index 0).
                    Int2 t = new Int2(pos.x,pos.y);
                    bool found = false;
                    for(int i=0;i<nH;i++)
                    {
                        if(GetCandy(t).isMoving)
                        {
                            found = true;
                            FindEmptyHSlot(t,i,nH,CandyModifier.ColourBomb);
                            break;
                        }
                        t.x++;
                    }

                    // Support Gobstopper
                    if(!found)
                    {
                        t = new Int2(pos.x,pos.y);
                        for(int i=0;i<nH;i++)
                        {
                            if(GetCandy(t).modifier == CandyModifier.Gobstopper)
                            {
                                found = true;
                                FindEmptyHSlot(t,i,nH,CandyModifier.ColourBomb);
                                break;
                            }
                            t.x++;
                        }
                    }

                    if(!found)
                        FindEmptyHSlot(pos,0,nH,CandyModifier.ColourBomb);
                }
                else
                {
                    // Wrapped Candy will override these
                    bool foundLMatch = false;
                    Int2 t = new Int2(pos.x,pos.y);
                    for(int i=0;i<nH;i++)
                    {
                        if(GetCandy(t).lMatch)
                        {
                            foundLMatch = true;

                            // lMatchSet is set only when the placement succeeds, so one L-shaped
                            // match does not produce a second Wrapped candy from the crossing run.
                            if(!GetCandy(t).lMatchSet)
                            {
                                if(FindEmptyHSlot(t,i,nH,CandyModifier.Wrapped))
                                {
                                    // Set to TL Candy
                                    GetCandy(t).lMatchSet = true;

                                    // Sound throttle: the clip plays only when the volume is above
                                    // zero and the current time has passed SFXnextMatchTL, which
                                    // is then pushed forward by SFXmatchTLduration. Several
                                    // matches resolved together therefore play it once.
                                    if(PlayerProfile.soundVolume > 0 && Time.time > SFXnextMatchTL)
                                    {
                                        SFXnextMatchTL = Time.time + SFXmatchTLduration;

                                        FXSoundManager.Instance.PlaySound("pu_matchTL",0f,1);
                                    }
                                }
                            }
                            // Stops at the first lMatch cell even when its lMatchSet was already
                            // true, so a run yields at most one Wrapped candy per call.
                            break;
                        }
                        t.x++;
                    }

                    t = new Int2(pos.x,pos.y);

                    // Stripper Candy
                    if(nH == 4 && !foundLMatch)
                    {
                        bool found = false;
                        for(int i=0;i<nH;i++)
                        {
                            if(GetCandy(t).isMoving)
                            {
                                found = true;
                                // The stripe direction comes from isSwapH, not from the run's own
                                // direction.
                                if(isSwapH)
                                    FindEmptyHSlot(t,i,nH,CandyModifier.HStriped);
                                else
                                    FindEmptyHSlot(t,i,nH,CandyModifier.VStriped);
                                break;
                            }
                            t.x++;
                        }

                        // Support Gobstopper
                        if(!found)
                        {
                            t = new Int2(pos.x,pos.y);
                            for(int i=0;i<nH;i++)
                            {
                                if(GetCandy(t).modifier == CandyModifier.Gobstopper)
                                {
                                    found = true;
                                    if(isSwapH)
                                        FindEmptyHSlot(t,i,nH,CandyModifier.HStriped);
                                    else
                                        FindEmptyHSlot(t,i,nH,CandyModifier.VStriped);
                                    break;
                                }
                                t.x++;
                            }
                        }

                        // With neither a moving candy nor a Gobstopper in the run, the candy goes
                        // to the second cell (index 1) as VStriped.
                        if(!found)
                            FindEmptyHSlot(pos,1,nH,CandyModifier.VStriped);
                    }
                }
            }

            // Mirrors the horizontal branch along y, using FindEmptyVSlot and nV with the same
            // placement order and the same isSwapH stripe choice.
            if(nV > 2)  // Create 4 Horizontal Match or ColorBomb
            {
                if(nV > 4)
                {
                    Int2 t = new Int2(pos.x,pos.y);
                    bool found = false;
                    for(int i=0;i<nV;i++)
                    {
                        if(GetCandy(t).isMoving)
                        {
                            found = true;
                            FindEmptyVSlot(t,i,nV,CandyModifier.ColourBomb);
                            break;
                        }
                        t.y++;
                    }

                    // Support Gobstopper
                    if(!found)
                    {
                        t = new Int2(pos.x,pos.y);
                        for(int i=0;i<nV;i++)
                        {
                            if(GetCandy(t).modifier == CandyModifier.Gobstopper)
                            {
                                found = true;
                                FindEmptyVSlot(t,i,nV,CandyModifier.ColourBomb);
                                break;
                            }
                            t.y++;
                        }
                    }

                    if(!found)
                        FindEmptyVSlot(pos,0,nV,CandyModifier.ColourBomb);
                }
                else
                {
                    // Wrapped Candy will override these
                    bool foundLMatch = false;
                    Int2 t = new Int2(pos.x,pos.y);
                    for(int i=0;i<nV;i++)
                    {
                        if(GetCandy(t).lMatch)
                        {
                            foundLMatch = true;

                            if(!GetCandy(t).lMatchSet)
                            {
                                if(FindEmptyVSlot(t,i,nV,CandyModifier.Wrapped))
                                {
                                    // Set to TL Candy
                                    GetCandy(t).lMatchSet = true;

                                    if(PlayerProfile.soundVolume > 0 && Time.time > SFXnextMatchTL)
                                    {
                                        SFXnextMatchTL = Time.time + SFXmatchTLduration;

                                        FXSoundManager.Instance.PlaySound("pu_matchTL",0f,1);
                                    }
                                }
                            }
                            break;
                        }
                        t.y++;
                    }

                    t = new Int2(pos.x,pos.y);

                    // Stripper Candy
                    if(nV == 4 && !foundLMatch)
                    {
                        bool found = false;
                        for(int i=0;i<nV;i++)
                        {
                            if(GetCandy(t).isMoving)
                            {
                                found = true;
                                if(isSwapH)
                                    FindEmptyVSlot(t,i,nV,CandyModifier.HStriped);
                                else
                                    FindEmptyVSlot(t,i,nV,CandyModifier.VStriped);
                                break;
                            }
                            t.y++;
                        }

                        // Support Gobstopper
                        if(!found)
                        {
                            t = new Int2(pos.x,pos.y);
                            for(int i=0;i<nV;i++)
                            {
                                if(GetCandy(t).modifier == CandyModifier.Gobstopper)
                                {
                                    found = true;
                                    if(isSwapH)
                                        FindEmptyVSlot(t,i,nV,CandyModifier.HStriped);
                                    else
                                        FindEmptyVSlot(t,i,nV,CandyModifier.VStriped);
                                    break;
                                }
                                t.y++;
                            }
                        }

                        if(!found)
                            FindEmptyVSlot(pos,1,nV,CandyModifier.VStriped);
                    }
                }
            }
        }

        // Only one match sound plays per call. A length of three is tested first, so nH = 3 with
        // nV = 5 plays pu_match3. Each length has its own throttle time.
        if(nH == 3 || nV == 3)
        {
            if(PlayerProfile.soundVolume > 0 && Time.time > SFXnextMatch3)
            {
                SFXnextMatch3 = Time.time + SFXmatch3duration;

                FXSoundManager.Instance.PlaySound("pu_match3",0f,1);
            }
        }
        else if(nH == 4 || nV == 4)
        {
            if(PlayerProfile.soundVolume > 0 && Time.time > SFXnextMatch4)
            {
                SFXnextMatch4 = Time.time + SFXmatch4duration;

                FXSoundManager.Instance.PlaySound("pu_match4",0f,1);
            }
        }
        else if(nH >= 5 || nV >= 5)
        {
            if(PlayerProfile.soundVolume > 0 && Time.time > SFXnextMatch5)
            {
                SFXnextMatch5 = Time.time + SFXmatch5duration;

                FXSoundManager.Instance.PlaySound("pu_match5",0f,1);
            }
        }

        return (nH > 2 || nV > 2);
    }

    /// <summary>
    /// pos is the cell at index i of a run of n cells that begins at pos.x - i. An unmodified cell
    /// takes newMod at once. Otherwise a leftward pass tests cells i down to 1 and a rightward pass
    /// then tests i+1 to n-1, each stopping at the first cell that IsMoreValuable says newMod may
    /// replace. Example: run of four from x = 3 with a VStriped candy at x = 5 (i = 2) and newMod
    /// HStriped fails there and moves to x = 4; if that cell is unmodified, the candy is placed
    /// there. With no such cell, returns false and spawns nothing.
    /// </summary>
    private bool FindEmptyHSlot(Int2 pos,int i,int n, CandyModifier newMod)
    {
        bool SPAWN_CANDY = false;
        Int2 p = new Int2(pos.x,pos.y);

        if(GetCandy(p).modifier != CandyModifier.None)
        {
            int j = i;
            // Remembers the starting column so the rightward pass can restart from index i after
            // the leftward pass has moved p.
            int p2 = p.x;

            bool found = false;

            while(j > 0 && !found)
            {
                if(IsMoreValuable(newMod,GetCandy(p).modifier))
                {
                    found = true;
                }
                else
                {
                    j--;
                    p.x--;
                }
            }

            if(!found)
            {
                j = i;
                p.x = p2;

                while(j < n-1 && !found)
                {
                    j++;
                    p.x++;
                    if(IsMoreValuable(newMod,GetCandy(p).modifier))
                    {
                        found = true;
                    }
                }
            }

            if(found)
            {
                SPAWN_CANDY = true;
            }
        }
        else
        {
            SPAWN_CANDY = true;
        }

        // Spawn Special Candy
        if(SPAWN_CANDY)
        {
            // MarkNearbyCells2 runs before CreateSpecialCandy, on the chosen cell p, not on the
            // original pos.
            MarkNearbyCells2(p);

            CreateSpecialCandy(p,newMod);
        }

        return SPAWN_CANDY;
    }

    /// <summary>
    /// Same search as FindEmptyHSlot along the column: the run starts at pos.y - i, the first pass
    /// walks up toward index 1 and the second walks down to n-1.
    /// </summary>
    private bool FindEmptyVSlot(Int2 pos,int i,int n, CandyModifier newMod)
    {
        bool SPAWN_CANDY = false;
        Int2 p = new Int2(pos.x,pos.y);

        if(GetCandy(p).modifier != CandyModifier.None)
        {
            int j = i;
            int p2 = p.y;

            bool found = false;

            while(j > 0 && !found)
            {
                if(IsMoreValuable(newMod,GetCandy(p).modifier))
                {
                    found = true;
                }
                else
                {
                    j--;
                    p.y--;
                }
            }

            if(!found)
            {
                j = i;
                p.y = p2;

                while(j < n-1 && !found)
                {
                    j++;
                    p.y++;
                    if(IsMoreValuable(newMod,GetCandy(p).modifier))
                    {
                        found = true;
                    }
                }
            }

            if(found)
            {
                SPAWN_CANDY = true;
            }
        }
        else
        {
            SPAWN_CANDY = true;
        }

        // Spawn Special Candy
        if(SPAWN_CANDY)
        {
            MarkNearbyCells2(p);

            CreateSpecialCandy(p,newMod);
        }

        return SPAWN_CANDY;
    }

    /// <summary>
    /// True when mod1 may replace mod2. None and Gobstopper are replaced by anything, either
    /// striped kind only by Wrapped or ColourBomb, Wrapped only by ColourBomb, and ColourBomb or
    /// any unlisted modifier by nothing. This gives the order None and Gobstopper, then striped,
    /// then Wrapped, then ColourBomb.
    /// </summary>
    private bool IsMoreValuable(CandyModifier mod1, CandyModifier mod2)
    {
        bool result = false;

        switch(mod2)
        {
        case CandyModifier.None:
            result = true;
            break;
        case CandyModifier.Gobstopper:
            result = true;
            break;
        case CandyModifier.VStriped:
            if(mod1 == CandyModifier.Wrapped || mod1 == CandyModifier.ColourBomb)
                result = true;
            break;
        case CandyModifier.HStriped:
            if(mod1 == CandyModifier.Wrapped || mod1 == CandyModifier.ColourBomb)
                result = true;
            break;
        case CandyModifier.Wrapped:
            if(mod1 == CandyModifier.ColourBomb)
                result = true;
            break;
        }

        return result;
    }

    /// <summary>
    /// Adds one to the nCandies slot for the candy's colour, in the same order as TypeToIndex.
    /// Candies already flagged destroyThis and types outside the six colours are not counted.
    /// </summary>
    private void CountCandies(Int2 pos)
    {
        if(IsValidIndex(pos) && IsValidMatch(pos) && !GetCandy(pos).destroyThis)
        {
            switch(GetCandy(pos).type)
            {
            case CandyType.Red:
                nCandies[0]++;
                break;
            case CandyType.Orange:
                nCandies[1]++;
                break;
            case CandyType.Yellow:
                nCandies[2]++;
                break;
            case CandyType.Green:
                nCandies[3]++;
                break;
            case CandyType.Blue:
                nCandies[4]++;
                break;
            case CandyType.Purple:
                nCandies[5]++;
                break;
            }
        }
    }

    /// <summary>
    /// isLevelWonAnimation lets this run once per level; FinishLoadingLevel clears it. Levels
    /// flagged isClearAllLevel never enter the sequence. A human player starts phase 0 and reaches
    /// phase 1 after 0.5 seconds. A bot skips the phases and asks the level to check victory and
    /// complete the move directly.
    /// </summary>
    public void LevelWonAnimation()
    {
        if(isClearAllLevel) return;

        if(!isLevelWonAnimation)
        {
            LevelFinished(true);

            if(!isBot)
            {
                levelWonPhase = 0;

                // Prevent AI share set
                isLevelWonAnimation = true;

                if(isBot)
                    LevelWonPhase1();
                else
                    Invoke("LevelWonPhase1",0.5f);
            }
            else
            {
                isLevelWonAnimation = true;

                level.CheckVictoryConditions(false);
                level.MoveCompleted();
            }
        }
    }

    /// <summary>
    /// Phase 0 becomes 1, but a re-entry keeps the current phase. TriggerFirstSpecialCandy fires at
    /// most one special candy per pass. The cascade it starts ends in LevelWonCascadeFinished,
    /// which calls this again while the phase is 1, so specials are set off one at a time until
    /// none remain; then phase 2 follows after 0.25 seconds.
    /// </summary>
    private void LevelWonPhase1()
    {
        if(levelWonPhase == 0)
            levelWonPhase = 1;

        specialCandyFound = false;

        ArrayFcn(new del(TriggerFirstSpecialCandy));

        if(!specialCandyFound)
        {
            // No special candy found, wait and try score counter
            if(isBot)
                LevelWonPhase2();
            else
                Invoke("LevelWonPhase2",0.25f);
        }
    }

    /// <summary>
    /// Advances only from phase 2; from phase 0 or 1 neither this nor LevelWonPhase4 does anything,
    /// and from phase 3 it goes straight to LevelWonPhase4.
    /// </summary>
    private void LevelWonPhase3()
    {
        if(levelWonPhase == 2)
            levelWonPhase = 3;

        LevelWonPhase4();
    }

    /// <summary>
    /// Resumes the win sequence after a cascade, based on the phase that is current. Phase 1 looks
    /// for another special candy, phase 2 moves to the end step, and phase 3 retries the end step
    /// after 0.5 seconds. Phases 0 and 4 do nothing.
    /// </summary>
    private void LevelWonCascadeFinished()
    {
        switch(levelWonPhase)
        {
        case 0: // Randomize columns
            break;
        case 1: // Try trigger special candy
            if(isBot)
                LevelWonPhase1();
            else
                Invoke("LevelWonPhase1",0.5f);
            break;
        case 2: // Conver moves in Paws and Lips
            LevelWonPhase3();
            break;
        case 3: // End you win
            if(isBot)
                LevelWonPhase3();
            else
                Invoke("LevelWonPhase3",0.5f);
            break;
        case 4: // End you win
            break;
        }
    }

    /// <summary>
    /// A plain candy qualifies only when it has a type; Gobstopper, both striped kinds, ColourBomb
    /// and Wrapped always qualify, and any other modifier never does. Boundary cells are then
    /// excluded even if their candy passed.
    /// </summary>
    private bool IsValidWoodstockTarget(Int2 pos)
    {
        bool result = false;

        switch(GetCandy(pos).modifier)
        {
        case CandyModifier.None:
            result = (GetCandy(pos).type != CandyType.None);
            break;
        case CandyModifier.Gobstopper:
            result = true;
            break;
        case CandyModifier.VStriped:
            result = true;
            break;
        case CandyModifier.HStriped:
            result = true;
            break;
        case CandyModifier.ColourBomb:
            result = true;
            break;
        case CandyModifier.Wrapped:
            result = true;
            break;
        }

        if(result)
        {
            if(IsBoundary(pos))
                result = false;
        }

        return result;
    }

    /// <summary>
    /// Runs only in phase 1 while nMoves_ is below nMoves; in any other case it jumps to phase 3
    /// with no moves left. Each three leftover moves become one target. Example: nMoves 20 and
    /// nMoves_ 13 give 7 / 3 = 2.33, rounded to 2 targets, while a single leftover move gives 0
    /// targets and ends the level at once.
    /// </summary>
    private void LevelWonPhase2()
    {
        if(levelWonPhase == 1 && level.data.nMoves_ < level.data.nMoves)
        {
            if(PlayerProfile.soundVolume > 0)
            {
                FXSoundManager.Instance.PlaySound("pu_end_woodstocks",0f,1);
            }

            animSuperYellow.Play();
            levelWonPhase = 2;

            int nW = Mathf.RoundToInt((level.data.nMoves - level.data.nMoves_)*1f/3f);    // Covert 3 moves to 1 Woodstock
            // Timed levels use the time difference instead and copy the time values into the move
            // fields, so later move-based checks read the time figures.
            if(level.data.nTime > 0)
            {
                nW = Mathf.RoundToInt((level.data.nTime - level.data.nTime_)*1f/3f);    // Covert 3 moves to 1 Woodstock
                level.data.nMoves = level.data.nTime;
                level.data.nMoves_ = level.data.nTime_;
            }

            int n = 0;
            Int2[] pos = new Int2[nW];
            int[] posIndex = new int[nW];
            for(int i=0;i<nW;i++)
            {
                posIndex[i] = -1;
            }

            for(int i=0;i<nW;i++)
            {
                bool wtf = false;
                int tries = 0;
                Int2 t = new Int2(-1,-1);
                int p = -1;

                // Up to ten random tries per target. The flat index p in [0, nX*nY) is split into
                // row and column, e.g. nX = 9 and p = 40 give y = 4 and x = 4. A cell is rejected
                // when it is invalid, not a valid target, or equal to an earlier pick in posIndex.
                while(!wtf && tries < 10)
                {
                    tries++;
                    p = UnityEngine.Random.Range(0,nX*nY);
                    int y = (int)Mathf.Floor(p*1f/nX);
                    int x = p - y*nX;
                    t = new Int2(x,y);
                    if(IsValidIndex(t) && IsValidWoodstockTarget(t))
                    {
                        wtf = true;
                    }

                    if(i > 0 && wtf)
                    {
                        for(int j=0;j<i;j++)
                        {
                            if(posIndex[j] == p)
                                wtf = false;
                        }
                    }
                }

                // A failed search leaves posIndex[i] at -1 and pos[i] unset, and the target is
                // skipped below.
                if(wtf)
                {
                    n++;
                    posIndex[i] = p;
                    pos[i] = t;
                }
                else
                {
                    Debug.LogWarning("Unable to find valid woodstock position after " + tries + " attempts!");
                }
            }

            // Each picked cell is flagged for special destruction after a random delay of 0.75 to
            // 1.5 seconds, and its sound and score bonus are scheduled for the same moment. An
            // unset slot takes its bonus at once, so the bonus is added once for every target
            // counted in nW.
            if(n > 0)
            {
                for(int i=0;i<nW;i++)
                {
                    if(pos[i] != null)
                    {
                        GetCandy(pos[i]).destroyThis = true;
                        GetCandy(pos[i]).destroySpecial = true;
                        GetCandy(pos[i]).deathDelay = UnityEngine.Random.value*0.75f + 0.75f;

                        if(PlayerProfile.soundVolume > 0)
                        {
                            FXSoundManager.Instance.PlaySound("pu_candy_removed_end",GetCandy(pos[i]).deathDelay,1);
                        }

                        if(isBot)
                            AddWoodstockScoreBonus();
                        else
                            Invoke("AddWoodstockScoreBonus",GetCandy(pos[i]).deathDelay);
                    }
                    else
                    {
                        AddWoodstockScoreBonus();
                    }
                }

                // Holds off the next move for two seconds. The cascade that follows ends in
                // LevelWonCascadeFinished with phase 2, which leads to LevelWonPhase3.
                SetNextMoveToAt(Time.time + 2);

                SearchAndTrigger();
                InvArrayFcn(new redel(SearchAndDestroy));
                StartCascade();   // Cascade will end when level [won]
            }
            else
            {
                levelWonPhase = 3;

                level.SetMovesLeft(0);

                LevelWonPhase4();
            }
        }
        else
        {
            levelWonPhase = 3;

            level.SetMovesLeft(0);

            LevelWonPhase4();
        }
    }

    /// <summary>
    /// targetScore holds the running total and the level receives it rounded. At three moves or
    /// fewer the moves left drop straight to zero; above that WoodstockSubtractMoves is called.
    /// </summary>
    private void AddWoodstockScoreBonus()
    {
        targetScore += woodstockScoreBonus;
        level.SetScore(Mathf.RoundToInt(targetScore));

        if(level.GetMoves() <= 3)
        {
            level.SetMovesLeft(0);
        }
        else
        {
            level.WoodstockSubtractMoves();
        }
    }

    /// <summary>
    /// Runs once, moving phase 3 to 4. Timed levels win directly; otherwise MoveCompleted is called
    /// only when CheckVictoryConditions(true) returns false.
    /// </summary>
    private void LevelWonPhase4()
    {
        if(levelWonPhase == 3)
        {
            levelWonPhase = 4;

            level.SetMovesLeft(0);  // To end level immediatly

            if(level.data.nTime > 0)
            {
                level.Win();
            }
            else if(!level.CheckVictoryConditions(true))
            {
                level.MoveCompleted();
            }
        }
    }

    /// <summary>
    /// Only striped, Wrapped and ColourBomb candies count; Gobstoppers do not. The first match sets
    /// specialCandyFound, and every later cell in the same ArrayFcn pass is skipped. The matched
    /// candy is then flagged, triggered, destroyed and cascaded while the pass is still running.
    /// </summary>
    private void TriggerFirstSpecialCandy(Int2 pos)
    {
        if(!specialCandyFound)
        {
            switch(GetCandy(pos).modifier)
            {
            case CandyModifier.VStriped:
                specialCandyFound = true;
                break;
            case CandyModifier.HStriped:
                specialCandyFound = true;
                break;
            case CandyModifier.Wrapped:
                specialCandyFound = true;
                break;
            case CandyModifier.ColourBomb:
                specialCandyFound = true;
                break;
            }

            if(specialCandyFound)
            {
                GetCandy(pos).destroyThis = true;
                GetCandy(pos).destroySpecial = true;

                SearchAndTrigger();
                InvArrayFcn(new redel(SearchAndDestroy));
                StartCascade();
            }
        }
    }

    /// <summary>
    /// Clears the glowing candy and the splitter flag, then runs ResetArray on every cell.
    /// </summary>
    public void ResetLevel()    // Called whenever the player runs out of time or moves
    {

        DestroyGlowingCandy();
        splitter = false;

        ArrayFcn(new del(ResetArray));
    }

    private void DebugLoadTestArray()
    {
    }

    /// <summary>
    /// Clears per-level counters and costume tables, and clears isLevelWonAnimation so a new win
    /// sequence can start. It then counts ingredients and empty cells, rebuilds models and lists
    /// through ReDrawLevel, and runs FastBot. The random seed is set only after ReDrawLevel and
    /// FastBot, so any random draws they make do not shift the sequence that follows.
    /// </summary>
    public void FinishLoadingLevel()
    {
        // Reset Score on pregame
        targetScore = 0;

        // Ingredient_InLevel
        ingredientsSpawned = new int[6];

        // Gamecenter
        powerUp1 = new int[3];
        powerUp2 = new int[3];
        powerUp3 = new int[3];
        powerUp4 = new int[3];

        costumeSet = -1;

        // costumes and tmpTable go back to the identity order 0, 1, 2.
        costumes[0] = 0;
        costumes[1] = 1;
        costumes[2] = 2;

        tmpTable[0] = 0;    // 0 = bow
        tmpTable[1] = 1;    // 1 = striped
        tmpTable[2] = 2;    // 2 = mustache

        costumeIndex = 0;

        isLevelWonAnimation = false;

        ArrayFcn(new del(CountCandyTypesOnLoad));

        chocolatePath.Clear();

        ReDrawLevel();
        FastBot();

        // Reset random seed for checking random board at start
        UnityEngine.Random.seed = trueSeed;

        hasShuffled = false;

        if(isTutorial)
        {
            DestroyGlowingCandy();

            // The tutorial sets up its pieces 0.2 seconds later, after the glowing candy has been
            // removed.
            tutorial.Invoke("SetupPieces",0.2f);
        }
    }

    public void ReDrawLevel()
    {
        ReDrawLevel(true);
    }

    /// <summary>
    /// Rebuilds candy and mask models for every cell. When result is true, it also clears the spawn
    /// and exit lists and the ingredient and chocolate counters before recounting, since
    /// CountCandyTypes only ever adds to them.
    /// </summary>
    public void ReDrawLevel(bool result)
    {
        ArrayFcn(pos => CreateCandyModel(pos));
        ArrayFcn(new del(CreateMaskModel));

        if(result)
        {
            spawnPoints.Clear();
            exitPoints.Clear();
            nIngredients = 0;
            nChocolate = 0;

            ArrayFcn(new del(CountCandyTypes));
        }
    }

    /// <summary>
    /// Gives every TranslateCandy on the grid the same lerp speed of 0.4; speed is set once per
    /// column and no step varies it.
    /// </summary>
    private void RandomizeColumnSpeed()
    {
        for(int i=0;i<nX;i++)
        {
            float speed = 0.4f;

            for(int j=0;j<nY;j++)
            {
                if(array[i,j].obj)
                {
                    TranslateCandy tc = array[i,j].obj.GetComponent<TranslateCandy>();

                    if(tc)
                    {
                        tc.SetLerpSpeed(speed);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Exit and spawn points are recorded only on cells that are not boundary, each as a fresh Int2
    /// so the list entry is separate from pos. Ingredient and PawPrint counts include every cell,
    /// boundary or not.
    /// </summary>
    private void CountCandyTypes(Int2 pos)
    {
        if(GetMask(pos).type != MaskType.Boundary && GetMask(pos).type != MaskType.BoundaryFallThrough)
        {
            if(GetMask(pos).isExit)
            {
                Int2 i = new Int2(pos.x,pos.y);
                exitPoints.Add(i);
            }

            if(GetMask(pos).isSpawnPoint)
            {
                Int2 i = new Int2(pos.x,pos.y);
                spawnPoints.Add(i);
            }
        }

        // Check for ingredients
        if(GetCandy(pos).modifier == CandyModifier.Ingredient || GetCandy(pos).modifier == CandyModifier.Collectable
            || GetCandy(pos).modifier == CandyModifier.Collectable2)
        {
            nIngredients++;
        }

        // Check for chocolate
        if(GetCandy(pos).modifier == CandyModifier.PawPrint)
        {
            nChocolate++;
        }
    }

    // Ingredient_InLevel
    private void CountCandyTypesOnLoad(Int2 pos)
    {
        // Relies on the collectable's type being one of the six colours, since TypeToIndex returns
        // -1 for any other type.
        if(GetCandy(pos).modifier == CandyModifier.Ingredient || GetCandy(pos).modifier == CandyModifier.Collectable
            || GetCandy(pos).modifier == CandyModifier.Collectable2)
        {
            ingredientsSpawned[TypeToIndex(GetCandy(pos).type)]++;
        }

        // Only the first EmptyCell found sets the flag and a cascade wait of 0.5 seconds; later
        // empty cells leave that time unchanged.
        if(!forceCascadeNextMove && GetCandy(pos).modifier == CandyModifier.EmptyCell)
        {
            forceCascadeNextMove = true;
            waitUntilCascade = Time.time + 0.5f;
        }
    }

    /// <summary>
    /// Maps Red to Purple onto 0 to 5, the order nCandies and ingredientsSpawned use; any other
    /// type gives -1.
    /// </summary>
    public static int TypeToIndex(CandyType type)
    {
        int result = -1;

        switch(type)
        {
        case CandyType.Red:
            result = 0;
            break;
        case CandyType.Orange:
            result = 1;
            break;
        case CandyType.Yellow:
            result = 2;
            break;
        case CandyType.Green:
            result = 3;
            break;
        case CandyType.Blue:
            result = 4;
            break;
        case CandyType.Purple:
            result = 5;
            break;
        }

        return result;
    }

    private void DebugDelay()
    {
    }

    private void DebugMessage(String str)
    {
    }

    private void DebugFcn(Int2 pos)
    {
    }

    /// <summary>
    /// The two cheat modes exclude each other: turning one on turns the other off, while turning
    /// one off leaves the other unchanged.
    /// </summary>
    public void DebugCheatMode1(bool result)
    {
        cheatMode1 = result;

        if(result)
            cheatMode2 = false;
    }

    public void DebugCheatMode2(bool result)
    {
        cheatMode2 = result;

        if(result)
            cheatMode1 = false;
    }

    /// <summary>
    /// Clears both cheat modes and steps debugInt forward, wrapping within 1 to MAX_TEST_ARRAYS;
    /// e.g. stepping past MAX_TEST_ARRAYS returns to 1.
    /// </summary>
    public void NextButton()
    {
        cheatMode1 = false;
        cheatMode2 = false;

        debugInt++;

        if(debugInt > MAX_TEST_ARRAYS)
            debugInt = 1;
        else if(debugInt < 1)
            debugInt = MAX_TEST_ARRAYS;

        DebugLoadTestArray();
    }

    /// <summary>
    /// Steps debugInt back with the same wrap, so stepping below 1 goes to MAX_TEST_ARRAYS.
    /// </summary>
    public void PrevButton()
    {
        cheatMode1 = false;
        cheatMode2 = false;

        debugInt--;

        if(debugInt > MAX_TEST_ARRAYS)
            debugInt = 1;
        else if(debugInt < 1)
            debugInt = MAX_TEST_ARRAYS;

        DebugLoadTestArray();
    }

    public void ReloadButton()
    {
        DebugLoadTestArray();
    }
}
