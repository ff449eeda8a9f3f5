/*
 * Runs the colour-bomb-plus-stripe combo as a chain of Unity Invoke callbacks. CBombStripe starts
 * the colour animation and uses FindStripes to gather candies of the target colour into the shared
 * stripes list. CBombStripePhase1 then turns them into stripes one at a time, alternating
 * horizontal and vertical. CBombStripePhase2 rescans the board, and CBombStripePhase3 fires each
 * stripe through RowBlastCBomb or ColumnBlastCBomb and resolves the chain it sets off.
 * CBombStripePhase4 then removes the bomb and calls StartCascade. stripes, targetType and splitter
 * are shared between the phases, and canSelect stays false until the chain ends, so the phases
 * must run in this order.
 */
using UnityEngine;

public partial class Match3 : MonoBehaviour
{
    #region Main Methods
    /// <summary>
    /// Starts the colour animation and sound for one colour bomb, delayed by cBombDelay. The delay
    /// is read from nextCBombDelay, which grows by 2.5 s after every call, so each later bomb
    /// starts 2.5 s after the one before it; a value of 1.0 s becomes 3.5 s for the next call. When
    /// isBot is set, no model, animation or sound is made, but the delay still advances.
    /// </summary>
    private void PlayCBombAnim(CandyType type, bool spawnFX)
    {
        this.cBombDelay = this.nextCBombDelay;
        this.colourBombJelly = false;
        if (!this.isBot)
        {
            // The bomb cell gets the ColourBombWrapped modifier only while its model is built,
            // then goes back to None. Its deathDelay of 1.5 s past the animation delay is set
            // after the model is created.
            if (spawnFX && this.IsValidIndex(this.colourBombPos))
            {
                this.GetCandy(this.colourBombPos).modifier = CandyModifier.ColourBombWrapped;
                this.CreateCandyModel(this.colourBombPos, 0f);
                this.GetCandy(this.colourBombPos).deathDelay = 1.5f + this.cBombDelay;
                this.GetCandy(this.colourBombPos).modifier = CandyModifier.None;
            }

            // Each colour has its own animation object, started by Invoke after cBombDelay
            // seconds, and its own sound with the same delay. Red and yellow set colourBombDelay
            // to 0, orange sets it to 0.5 s and green to 0.6 s.
            switch (type)
            {
                case CandyType.Red:
                    this.animSuperRed.Invoke("Play", this.cBombDelay);
                    this.colourBombDelay = 0f;
                    if (PlayerProfile.soundVolume > 0)
                    {
                        FXSoundManager.Instance.PlaySound("pu_rs_doghouse", this.cBombDelay, 1);
                    }

                    break;

                case CandyType.Orange:
                    this.animSuperOrange.Invoke("Play", this.cBombDelay);
                    this.colourBombDelay = 0.5f;
                    if (PlayerProfile.soundVolume > 0)
                    {
                        FXSoundManager.Instance.PlaySound("pu_rs_mitt", this.cBombDelay, 1);
                    }

                    break;

                case CandyType.Yellow:
                    this.animSuperYellow.Invoke("Play", this.cBombDelay);
                    this.colourBombDelay = 0f;
                    if (PlayerProfile.soundVolume > 0)
                    {
                        FXSoundManager.Instance.PlaySound("pu_rs_woodstock", this.cBombDelay, 1);
                    }

                    break;

                case CandyType.Green:
                    this.animSuperGreen.Invoke("Play", this.cBombDelay);
                    this.colourBombDelay = 0.6f;
                    if (PlayerProfile.soundVolume > 0)
                    {
                        FXSoundManager.Instance.PlaySound("pu_rs_football", this.cBombDelay, 1);
                    }

                    break;

                case CandyType.Blue:
                    this.animSuperBlue.Invoke("Play", this.cBombDelay);
                    if (PlayerProfile.soundVolume > 0)
                    {
                        FXSoundManager.Instance.PlaySound("pu_rs_kite", this.cBombDelay, 1);
                    }

                    break;

                case CandyType.Purple:
                    this.animSuperPurple.Invoke("Play", this.cBombDelay);
                    if (PlayerProfile.soundVolume > 0)
                    {
                        FXSoundManager.Instance.PlaySound("pu_rs_piano", this.cBombDelay, 1);
                    }

                    break;
            }
        }

        // This is advanced after the effects are scheduled, so the current call uses the old value
        // and only later calls are pushed back.
        this.nextCBombDelay += 2.5f;
    }

    /// <summary>
    /// Entry point of the combo for the chosen colour. It reports the removed special to level,
    /// blocks selection, and clears splitter so the first converted candy becomes HStriped. The
    /// chosen type is stored in targetType, which FindStripes and phase 1 read.
    /// </summary>
    private void CBombStripe(CandyType type)
    {
        this.level.SpecialCandyRemoved(0, 2);
        this.isStripeCBombAnim = true;
        this.canSelect = false;
        this.splitter = false;
        this.targetType = type;
        this.PlayCBombAnim(type, true);
        this.DestructionFX(this.colourBombPos);
        this.stripes.Clear();
        // stripes is cleared first because FindStripes only appends to it. When ReArrayFcn returns
        // false, there is no candidate and the combo ends at once: wasVStripeFired and candyCount
        // are reset and selection is allowed again.
        if (this.ReArrayFcn(FindStripes))
        {
            this.Invoke("CBombStripePhase1", 0.75f);
        }
        else
        {
            this.wasVStripeFired = false;
            this.candyCount = 0;
            this.canSelect = true;
        }
    }

    /// <summary>
    /// Handles one random entry of stripes per call and reschedules itself every 0.075 s until the
    /// list is empty, then goes straight on to phase 2. An entry is converted only if it is still
    /// valid, still has modifier value 0 or Gobstopper, and still has the target colour. Entries
    /// that were already striped when the scan ran are dropped here without change; the rescan in
    /// phase 2 collects them again.
    /// </summary>
    private void CBombStripePhase1()
    {
        if (this.stripes.Count > 0)
        {
            int index = 0;
            // The int overload of Random.Range excludes its upper bound, so index always falls
            // inside the list; with one entry it stays 0.
            if (this.stripes.Count > 1)
            {
                index = Random.Range(0, this.stripes.Count);
            }

            Int2 candy = (Int2)this.stripes[index];
            if (this.IsValidIndex(candy) && ((int)this.GetCandy(candy).modifier == 0 || this.GetCandy(candy).modifier == CandyModifier.Gobstopper) && this.GetCandy(candy).type == this.targetType)
            {
                // splitter flips only after a successful conversion, so converted candies go
                // HStriped, VStriped, HStriped and so on, whatever entries were skipped in
                // between.
                if (this.splitter)
                {
                    this.GetCandy(candy).modifier = CandyModifier.VStriped;
                }
                else
                {
                    this.GetCandy(candy).modifier = CandyModifier.HStriped;
                }

                this.GetCandy(candy).animateOnAwake = true;
                this.CreateCandyModel(candy, 0f);
                this.UnFreeze(candy);
                // The trail starts at the bomb cell. SetTarget is given deathDelay minus (duration
                // + 0.2) s from now: for a deathDelay of 2.0 and a duration of 0.5 that is 1.3 s.
                // The fire sound uses (duration + 0.1) s instead, and the trail object is
                // destroyed 1.5 s after the deathDelay.
                if (!this.isBot)
                {
                    Vector3 pos = this.IndexToWorld(this.colourBombPos);
                    pos.z = -0.1f;
                    GameObject gameObject = Instantiate(this.trailFX, pos, Quaternion.identity) as GameObject;
                    PolyTrailMoveTo component = gameObject.GetComponent<PolyTrailMoveTo>();
                    if (component)
                    {
                        pos = this.IndexToWorld(candy);
                        pos.z = -0.1f;
                        component.SetTarget(pos, Time.time + this.GetCandy(candy).deathDelay - (component.duration + 0.2f));
                        if (PlayerProfile.soundVolume > 0)
                        {
                            FXSoundManager.Instance.PlaySound("pu_rainbow_fire", this.GetCandy(candy).deathDelay - (component.duration + 0.1f), 1);
                        }
                    }

                    Destroy(gameObject, this.GetCandy(candy).deathDelay + 1.5f);
                }

                this.splitter = !this.splitter;
            }

            // The entry is removed whether or not it was converted, so each call shortens the list
            // by one and phase 2 is always reached.
            this.stripes.RemoveAt(index);
            this.Invoke("CBombStripePhase1", 0.075f);
        }
        else
        {
            this.CBombStripePhase2();
        }
    }

    /// <summary>
    /// Rescans the board after phase 1 has emptied stripes. This time FindStripes also collects the
    /// newly striped candies of the target colour as well as any that were already striped. If none
    /// are found, the combo ends with the same reset as in CBombStripe.
    /// </summary>
    private void CBombStripePhase2()
    {
        if (this.ReArrayFcn(FindStripes))
        {
            this.Invoke("CBombStripePhase3", 0.1f);
        }
        else
        {
            this.wasVStripeFired = false;
            this.candyCount = 0;
            this.canSelect = true;
        }
    }

    /// <summary>
    /// Fires one random entry every 0.1 s until the list is empty, then calls phase 4. VStriped
    /// entries clear their column and HStriped entries their row; any other modifier, such as a
    /// plain candy that was never converted, causes no blast. The striped sound is throttled to at
    /// most one per SFXdurationStriped.
    /// </summary>
    private void CBombStripePhase3()
    {
        if (this.stripes.Count > 0)
        {
            int index = 0;
            if (this.stripes.Count > 1)
            {
                index = Random.Range(0, this.stripes.Count);
            }

            Int2 candy = (Int2)this.stripes[index];
            if (this.IsValidIndex(candy))
            {
                switch (this.GetCandy(candy).modifier)
                {
                    case CandyModifier.VStriped:
                        this.ColumnBlastCBomb(candy, 0f);
                        this.ColumnBlastFX(candy);
                        if (PlayerProfile.soundVolume > 0 && Time.time > this.SFXnextStriped)
                        {
                            this.SFXnextStriped = Time.time + this.SFXdurationStriped;
                            FXSoundManager.Instance.PlaySound("pu_striped", 0f, 1);
                        }

                        break;

                    case CandyModifier.HStriped:
                        this.RowBlastCBomb(candy, 0f);
                        this.RowBlastFX(candy);
                        if (PlayerProfile.soundVolume > 0 && Time.time > this.SFXnextStriped)
                        {
                            this.SFXnextStriped = Time.time + this.SFXdurationStriped;
                            FXSoundManager.Instance.PlaySound("pu_striped", 0f, 1);
                        }

                        break;
                }

                if ((int)this.GetCandy(candy).type != 0)
                {
                    this.GetCandy(candy).modifier = CandyModifier.None;
                }

                // Each blast is resolved before the next entry is fired. SearchAndTrigger repeats
                // TriggerCandies until a pass sets off nothing new, then SearchAndDestroy runs
                // over the board.
                this.SearchAndTrigger();
                this.InvArrayFcn(SearchAndDestroy);
            }

            this.stripes.RemoveAt(index);
            this.Invoke("CBombStripePhase3", 0.1f);
        }
        else
        {
            this.CBombStripePhase4();
        }
    }

    /// <summary>
    /// Ends the combo. The cell at posCBomb is marked for destruction, the next move waits 0.25 s,
    /// and one last trigger and destroy pass runs. StartCascade is called before isStripeCBombAnim
    /// is cleared.
    /// </summary>
    private void CBombStripePhase4()
    {
        if (this.IsValidIndex(this.posCBomb))
        {
            this.GetCandy(this.posCBomb).destroyThis = true;
        }

        this.SetNextMoveToAt(Time.time + 0.25f);
        this.SearchAndTrigger();
        this.InvArrayFcn(SearchAndDestroy);
        this.StartCascade();
        this.isStripeCBombAnim = false;
    }

    /// <summary>
    /// Marks the column through pos for destruction, spreading out both ways until it meets a cell
    /// where CanStopStripes is true, and returns whether DestroyedBySpecialCandy reported true for
    /// any marked cell. deathDelay grows with distance from pos: waveDelay is 0.08 s when pos.y
    /// lies in the lowest or highest quarter of nY, otherwise 0.15 s. With nY = 9 the bounds are
    /// 2.25 and 6.75, so pos.y = 4 uses 0.15 s, and a cell three rows away dies 0.45 s after the
    /// given deathDelay.
    /// </summary>
    private bool ColumnBlastCBomb(Int2 pos, float deathDelay)
    {
        bool result = false;
        Int2 index = new Int2(pos.x, pos.y);
        float waveDelay = pos.y < this.nY * 0.25f || pos.y > this.nY * 0.75 ? 0.08f : 0.15f;
        // The first loop starts at pos itself (distance 0) and goes toward higher y. The second
        // starts at pos.y - 1 so pos is not handled twice. Cells that fail IsValidIndex are
        // skipped without stopping the wave.
        for (int i = pos.y; i < this.nY; i++)
        {
            index.y = i;
            if (this.IsValidIndex(index))
            {
                if (!this.CanStopStripes(index))
                {
                    if (this.GetCandy(index).modifier == CandyModifier.PawPrint)
                    {
                        this.wasChocolateCleared = true;
                    }

                    this.UnFreeze(index);
                    this.RemoveJellyAt(index, index);
                    this.GetCandy(index).destroyThis = true;
                    this.GetCandy(index).destroySpecial = true;
                    this.GetCandy(index).deathDelay = (waveDelay * Mathf.Abs(index.y - pos.y)) + deathDelay;
                    if (this.DestroyedBySpecialCandy(index))
                    {
                        result = true;
                    }
                }
                else
                {
                    // A stopping cell ends the wave in this direction. Unless it is invincible, it
                    // is still destroyed, 0.2 s sooner than its distance would give. If it can
                    // move, its translator gets a tighter spring and a 0.75 push along the blast
                    // direction, timed to when the wave reaches it.
                    if (!this.IsInvincible(index))
                    {
                        this.UnFreeze(index);
                        this.RemoveJellyAt(index, index);
                        this.GetCandy(index).destroyThis = true;
                        this.GetCandy(index).destroySpecial = true;
                        this.GetCandy(index).deathDelay = (waveDelay * Mathf.Abs(index.y - pos.y)) + deathDelay - 0.2f;
                        if (this.DestroyedBySpecialCandy(index))
                        {
                            result = true;
                        }
                    }

                    if (this.IsMoveable(index))
                    {
                        this.GetTranslator(index).SetSpringTightness(2f);
                        this.GetTranslator(index).AddVelocity(new Vector3(0f, 0.75f, 0f), (waveDelay * Mathf.Abs(index.y - pos.y)) + deathDelay);
                    }

                    break;
                }
            }
        }

        for (int j = pos.y - 1; j > -1; j--)
        {
            index.y = j;
            if (this.IsValidIndex(index))
            {
                if (!this.CanStopStripes(index))
                {
                    if (this.GetCandy(index).modifier == CandyModifier.PawPrint)
                    {
                        this.wasChocolateCleared = true;
                    }

                    this.UnFreeze(index);
                    this.RemoveJellyAt(index, index);
                    this.GetCandy(index).destroyThis = true;
                    this.GetCandy(index).destroySpecial = true;
                    this.GetCandy(index).deathDelay = (waveDelay * Mathf.Abs(index.y - pos.y)) + deathDelay;
                    if (this.DestroyedBySpecialCandy(index))
                    {
                        result = true;
                    }
                }
                else
                {
                    if (!this.IsInvincible(index))
                    {
                        this.UnFreeze(index);
                        this.RemoveJellyAt(index, index);
                        this.GetCandy(index).destroyThis = true;
                        this.GetCandy(index).destroySpecial = true;
                        this.GetCandy(index).deathDelay = (waveDelay * Mathf.Abs(index.y - pos.y)) + deathDelay - 0.2f;
                        if (this.DestroyedBySpecialCandy(index))
                        {
                            result = true;
                        }
                    }

                    if (this.IsMoveable(index))
                    {
                        this.GetTranslator(index).SetSpringTightness(2f);
                        this.GetTranslator(index).AddVelocity(new Vector3(0f, -0.75f, 0f), (waveDelay * Mathf.Abs(index.y - pos.y)) + deathDelay);
                    }

                    break;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Same wave as ColumnBlastCBomb, but along the row through pos, using nX for the quarter test
    /// and x for the distance. Here the push given to a stopping cell is also timed 0.2 s sooner,
    /// matching that cell's own earlier deathDelay.
    /// </summary>
    private bool RowBlastCBomb(Int2 pos, float deathDelay)
    {
        bool result = false;
        Int2 index = new Int2(pos.x, pos.y);
        float waveDelay = pos.x < this.nX * 0.25f || pos.x > this.nX * 0.75 ? 0.08f : 0.15f;
        for (int i = pos.x; i < this.nX; i++)
        {
            index.x = i;
            if (this.IsValidIndex(index))
            {
                if (!this.CanStopStripes(index))
                {
                    if (this.GetCandy(index).modifier == CandyModifier.PawPrint)
                    {
                        this.wasChocolateCleared = true;
                    }

                    this.UnFreeze(index);
                    this.RemoveJellyAt(index, index);
                    this.GetCandy(index).destroyThis = true;
                    this.GetCandy(index).destroySpecial = true;
                    this.GetCandy(index).deathDelay = (waveDelay * Mathf.Abs(index.x - pos.x)) + deathDelay;
                    if (this.DestroyedBySpecialCandy(index))
                    {
                        result = true;
                    }
                }
                else
                {
                    if (!this.IsInvincible(index))
                    {
                        this.UnFreeze(index);
                        this.RemoveJellyAt(index, index);
                        this.GetCandy(index).destroyThis = true;
                        this.GetCandy(index).destroySpecial = true;
                        this.GetCandy(index).deathDelay = (waveDelay * Mathf.Abs(index.x - pos.x)) + deathDelay - 0.2f;
                        if (this.DestroyedBySpecialCandy(index))
                        {
                            result = true;
                        }
                    }

                    if (this.IsMoveable(index))
                    {
                        this.GetTranslator(index).SetSpringTightness(2f);
                        this.GetTranslator(index).AddVelocity(new Vector3(0.75f, 0f, 0f), (waveDelay * Mathf.Abs(index.x - pos.x)) + deathDelay - 0.2f);
                    }

                    break;
                }
            }
        }

        for (int j = pos.x - 1; j > -1; j--)
        {
            index.x = j;
            if (this.IsValidIndex(index))
            {
                if (!this.CanStopStripes(index))
                {
                    if (this.GetCandy(index).modifier == CandyModifier.PawPrint)
                    {
                        this.wasChocolateCleared = true;
                    }

                    this.UnFreeze(index);
                    this.RemoveJellyAt(index, index);
                    this.GetCandy(index).destroyThis = true;
                    this.GetCandy(index).destroySpecial = true;
                    this.GetCandy(index).deathDelay = (waveDelay * Mathf.Abs(index.x - pos.x)) + deathDelay;
                    if (this.DestroyedBySpecialCandy(index))
                    {
                        result = true;
                    }
                }
                else
                {
                    if (!this.IsInvincible(index))
                    {
                        this.UnFreeze(index);
                        this.RemoveJellyAt(index, index);
                        this.GetCandy(index).destroyThis = true;
                        this.GetCandy(index).destroySpecial = true;
                        this.GetCandy(index).deathDelay = (waveDelay * Mathf.Abs(index.x - pos.x)) + deathDelay - 0.2f;
                        if (this.DestroyedBySpecialCandy(index))
                        {
                            result = true;
                        }
                    }

                    if (this.IsMoveable(index))
                    {
                        this.GetTranslator(index).SetSpringTightness(2f);
                        this.GetTranslator(index).AddVelocity(new Vector3(-0.75f, 0f, 0f), (waveDelay * Mathf.Abs(index.x - pos.x)) + deathDelay - 0.2f);
                    }

                    break;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Callback passed to ReArrayFcn. A non-boundary candy of targetType is appended to stripes,
    /// and true is returned, when it is plain (modifier value 0), a Gobstopper, or already striped.
    /// A wrapped candy of that colour is not collected; it only gets destroyThis and destroySpecial
    /// set. Every other case returns false.
    /// </summary>
    private bool FindStripes(Int2 pos)
    {
        bool result = false;
        if (!this.IsBoundary(pos))
        {
            if (this.GetCandy(pos).modifier == CandyModifier.VStriped || this.GetCandy(pos).modifier == CandyModifier.HStriped || (int)this.GetCandy(pos).modifier == 0 || this.GetCandy(pos).modifier == CandyModifier.Gobstopper)
            {
                if (this.GetCandy(pos).type == this.targetType)
                {
                    result = true;
                    Int2 item = new Int2(pos.x, pos.y);
                    this.stripes.Add(item);
                }
            }
            else if (this.GetCandy(pos).modifier == CandyModifier.Wrapped && this.GetCandy(pos).type == this.targetType)
            {
                this.GetCandy(pos).destroyThis = true;
                this.GetCandy(pos).destroySpecial = true;
            }
        }

        return result;
    }
    #endregion
}
