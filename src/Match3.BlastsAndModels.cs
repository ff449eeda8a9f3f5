/*
 * Handles bomb blasts, jelly clearing, blocker removal and the building of candy and editor models
 * for the board, and works out which colour a wrapped colour bomb targets. TriggerBombs reads a
 * cell's modifier and sends it to SquareBlast, the colour-bomb path, or the ice, board and
 * marshmallow paths. SquareBlast marks every cell in a square for destruction, peels jelly through
 * RemoveJellyAt, and then calls BlastAnimation to push nearby candies outward. When the board runs
 * as a bot, the game state still changes, but every visual step (particles, pushes, GameObjects)
 * is skipped. CreateCandyModel rebuilds one cell's visual from its candy and mask data.
 */
using System;
using System.Linq;
using UnityEngine;

public partial class Match3 : MonoBehaviour
{

    private void SetMajorityTarget()
    {
        // ArrayFcn(CountCandies) runs first, and afterwards nCandies is read as six counts, one
        // per colour, indexed in the Red..Purple order of the switch below.
        ArrayFcn(CountCandies);
        int index = 0;
        int currentCount = 0;
        for (int i = 0; i < 6; i++)
        {
            // The strict greater-than keeps the earliest colour on a tie. For example, counts
            // {3,5,5,0,0,0} give index 1 (Orange). If every count is zero, index stays 0 and the
            // target is Red.
            if (nCandies[i] > currentCount)
            {
                currentCount = nCandies[i];
                index = i;
            }
        }

        // Index can only be 0 to 5 here, so the default branch is never reached and targetType is
        // always reassigned.
        switch (index)
        {
            case 0:
                targetType = Match3.CandyType.Red;
                break;
            case 1:
                targetType = Match3.CandyType.Orange;
                break;
            case 2:
                targetType = Match3.CandyType.Yellow;
                break;
            case 3:
                targetType = Match3.CandyType.Green;
                break;
            case 4:
                targetType = Match3.CandyType.Blue;
                break;
            case 5:
                targetType = Match3.CandyType.Purple;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Flags every valid cell in a square of side 2*radius+1 around pos. Radius 1 covers 3x3 and
    /// radius 2 covers 5x5. Returns true if DestroyedBySpecialCandy reported a reaction for any
    /// cell.
    /// </summary>
    private bool SquareBlast(Match3.Int2 pos, int radius)
    {
        bool previousReaction = false;
        Match3.Int2 toCheck = new Match3.Int2(pos.x, pos.y);

        for (int j = pos.y - radius; j < pos.y + radius + 1; j++)
        {
            for (int i = pos.x - radius; i < pos.x + radius + 1; i++)
            {
                toCheck.x = i;
                toCheck.y = j;
                // Cells that fall off the board near edges and corners are skipped, so a blast at
                // (0,0) with radius 1 touches only 4 cells.
                if (IsValidIndex(toCheck))
                {
                    if (GetCandy(toCheck).modifier == CandyModifier.PawPrint)
                    {
                        wasChocolateCleared = true;
                    }

                    // The blast centre is passed together with the cell, because two-layer jelly
                    // is only peeled at the centre while single jelly clears anywhere in the
                    // square.
                    RemoveJellyAt(pos, toCheck);

                    // EmptyCell is never flagged, so holes in the board stay as they are.
                    if (GetCandy(toCheck).modifier != CandyModifier.EmptyCell)
                    {
                        GetCandy(toCheck).destroyThis = true;
                    }
                    if (DestroyedBySpecialCandy(toCheck))
                    {
                        previousReaction = true;
                    }
                }
            }
        }

        // Radius above 1 selects the big-blast strength and particles.
        BlastAnimation(pos, radius > 1);

        return previousReaction;
    }

    /// <summary>
    /// pos is the blast centre and pos2 is the cell being checked. Returns true only when a Jelly1
    /// layer is removed completely. Downgrading Jelly2 to Jelly1 returns false.
    /// </summary>
    private bool RemoveJellyAt(Match3.Int2 pos, Match3.Int2 pos2)
    {
        bool jellyCleared = false;
        if (!ProtectsJelly(pos2))
        {
            if (GetMask(pos2).type == Match3.MaskType.Jelly1)
            {
                jellyCleared = true;
                // Pushes the next allowed move 0.9 s into the future so the clearing effect can
                // play out.
                SetNextMoveToAt(Time.time + 0.9f);
                GetMask(pos2).type = Match3.MaskType.None;
                this.level.JellyCleared(pos2);
                CreateMaskModel(pos2);
                if (!isBot)
                {
                    Vector3 position = IndexToWorld(pos2);
                    position.z -= 0.2f;
                    GameObject obj = (GameObject)Instantiate(this.silverFoilFX, position, Quaternion.identity);
                    // The effect waits for the centre candy's death delay plus 0.4 s. AutoDestruct
                    // on the child receives the same value as its duration.
                    float effectDelay = GetCandy(pos).deathDelay + 0.4f;
                    obj.particleSystem.startDelay = effectDelay;
                    obj.particleSystem.Play();
                    if (obj.transform.childCount > 0)
                    {
                        obj.transform.GetChild(0).GetComponent<AutoDestruct>().duration = effectDelay;
                        obj.transform.GetChild(0).GetComponent<AutoDestruct>().enabled = true;
                    }
                }
            }
            else if ((GetMask(pos2).type == Match3.MaskType.Jelly2) && ((pos.x == pos2.x) && (pos.y == pos2.y)))
            {
                GetMask(pos).type = Match3.MaskType.Jelly1;
                CreateMaskModel(pos);
                if (!isBot)
                {
                    Vector3 position = IndexToWorld(pos2);
                    position.z -= 0.2f;
                    GameObject obj = (GameObject)Instantiate(this.goldFoilFX, position, Quaternion.identity);
                    // Unlike silver foil, gold foil starts right at the centre candy's death
                    // delay, with no extra 0.4 s.
                    float effectDelay = GetCandy(pos).deathDelay;
                    obj.particleSystem.startDelay = effectDelay;
                    obj.particleSystem.Play();
                    if (obj.transform.childCount > 0)
                    {
                        obj.transform.GetChild(0).GetComponent<AutoDestruct>().duration = effectDelay;
                        obj.transform.GetChild(0).GetComponent<AutoDestruct>().enabled = true;
                    }
                }
            }
        }
        return jellyCleared;
    }

    private void AnchorCandies(Match3.Int2 pos)
    {
        SetCandyPos(pos, pos);
    }

    private void AnchorCandies2(Match3.Int2 pos)
    {
        SetCandyPos2(pos, pos);
    }

    /// <summary>
    /// Calls AnchorCandies on each cell through ArrayFcn. ReAnchorCandies2 does the same with
    /// SetCandyPos2.
    /// </summary>
    public void ReAnchorCandies()
    {
        ArrayFcn(AnchorCandies);
    }

    public void ReAnchorCandies2()
    {
        ArrayFcn(AnchorCandies2);
    }

    /// <summary>
    /// All existing highlights are cleared first, so only the positions passed in stay highlighted.
    /// Each one is pulled to local z -1, in front of the unhighlighted z 0, and placed through
    /// SetCandyPos3. A null array throws at Length.
    /// </summary>
    public void HighlightCells(Match3.Int2[] positions)
    {
        UnHighlightCells();
        for (int i = 0; i < positions.Length; i++)
        {
            Match3.Int2 pos = positions[i];
            GetCandy(pos).obj.transform.localPosition = new Vector3(GetCandy(pos).obj.transform.localPosition.x, GetCandy(pos).obj.transform.localPosition.y, -1f);
            GetMask(pos).isHighlighted = true;
            CreateMaskModel(pos);
            SetCandyPos3(pos, pos);
        }
    }

    public void UnHighlightCells()
    {
        ArrayFcn(UnHighlightCell);
    }

    /// <summary>
    /// Reverses HighlightCells for one cell: z returns to 0, the mask flag is cleared and rebuilt,
    /// and the candy is placed through SetCandyPos2.
    /// </summary>
    private void UnHighlightCell(Match3.Int2 pos)
    {
        GetCandy(pos).obj.transform.localPosition = new Vector3(GetCandy(pos).obj.transform.localPosition.x, GetCandy(pos).obj.transform.localPosition.y, 0f);
        GetMask(pos).isHighlighted = false;
        CreateMaskModel(pos);
        SetCandyPos2(pos, pos);
    }

    private void BlastAnimation(Match3.Int2 blastPos, bool isBigBlast)
    {
        this.BlastAnimation(blastPos, isBigBlast, true);
    }

    /// <summary>
    /// Bots return before anything happens, so bombTriggered is only set on the visual path.
    /// </summary>
    private void BlastAnimation(Match3.Int2 blastPos, bool isBigBlast, bool showBlastParticles)
    {
        if (isBot)
        {
            return;
        }

        ArrayFcn(AnchorCandies);
        bombTriggered = true;
        Match3.Int2 toCheck = new Match3.Int2(-1, -1);

        for (int j = 0; j < nY; j++)
        {
            for (int i = 0; i < nX; i++)
            {
                toCheck.x = i;
                toCheck.y = j;
                // Only moveable cells that have a TranslateCandy component are pushed. AnimPause
                // below still runs for every cell.
                if (IsMoveable(toCheck) && GetTranslator(toCheck))
                {
                    float delayDivisor = 1.25f;
                    float pushStrength = 2.5f;
                    float falloffRadius = 0.4f;

                    if (isBigBlast)
                    {
                        pushStrength *= 1.25f;
                        falloffRadius *= 1.25f;
                    }

                    Vector3 direction = IndexToWorld(toCheck) - IndexToWorld(blastPos);
                    float magnitude = direction.magnitude;
                    direction = (magnitude > 0f) ? direction.normalized : direction;
                    // The push has a Gaussian falloff: strength * exp(-d²/r²) along the direction
                    // away from the blast. For a small blast with d=0.4 the push is 2.5*e^-1 ≈
                    // 0.92, and with d=0.8 it is 2.5*e^-4 ≈ 0.046. A big blast uses strength 3.125
                    // and r 0.5.
                    Vector3 push = pushStrength * direction * Mathf.Exp(-Mathf.Pow(magnitude, 2f) / Mathf.Pow(falloffRadius, 2f));
                    // Pushes at or below 0.025 are dropped. A small blast at d=1.0 gives about
                    // 0.005 and is ignored. The centre cell, at d=0, gets a zero vector and is
                    // never pushed.
                    if (push.magnitude > 0.025f)
                    {
                        // The delay grows with distance, d/1.25, so the push spreads outward as a
                        // wave.
                        GetTranslator(toCheck).AddVelocity(push, magnitude / delayDivisor);
                    }
                }
                // The blast cell itself pauses for only 0.4 s when its candy has a modifier. Every
                // other cell pauses for 0.75 s.
                if ((i == blastPos.x) && (j == blastPos.y) && (GetCandy(blastPos).modifier != CandyModifier.None))
                {
                    AnimPause(toCheck, Time.time + 0.4f);
                }
                else
                {
                    AnimPause(toCheck, Time.time + 0.75f);
                }
            }
        }

        Quaternion rotation = Quaternion.identity;
        // The particles spawn 0.5 units off the blast cell along z, so they draw apart from the
        // candies.
        Vector3 position = new Vector3(IndexToWorld(blastPos).x, IndexToWorld(blastPos).y, IndexToWorld(blastPos).z - 0.5f);


        if (showBlastParticles)
        {
            if (isBigBlast)
            {
                Instantiate(squareBlastBig, position, rotation);
            }
            else
            {
                GameObject blast = (GameObject)Instantiate(squareBlast, position, rotation);
                // Only the small blast is tinted, using the centre candy's colour. Other candy
                // types keep the prefab's own colour.
                switch (GetCandy(blastPos).type)
                {
                    case Match3.CandyType.Red:
                        blast.particleSystem.startColor = new Color(1, 0, 0, 1);
                        break;
                    case Match3.CandyType.Orange:
                        blast.particleSystem.startColor = new Color(1, 0.5f, 0, 1);
                        break;
                    case Match3.CandyType.Yellow:
                        blast.particleSystem.startColor = new Color(1, 1, 0, 1);
                        break;
                    case Match3.CandyType.Green:
                        blast.particleSystem.startColor = new Color(0, 1, 0, 1);
                        break;
                    case Match3.CandyType.Blue:
                        blast.particleSystem.startColor = new Color(0, 0.5f, 1, 1);
                        break;
                    case Match3.CandyType.Purple:
                        blast.particleSystem.startColor = new Color(1, 0, 1, 1);
                        break;
                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Returns null when the cell has no GameObject (Unity's bool conversion also treats a
    /// destroyed object as absent) or when the object has no TranslateCandy.
    /// </summary>
    private TranslateCandy GetTranslator(Match3.Int2 pos)
    {
        TranslateCandy result = null;
        if (GetCandy(pos).obj)
        {
            result = GetCandy(pos).obj.GetComponent<TranslateCandy>();
        }
        return result;
    }

    /// <summary>
    /// Fires the bomb behaviour that matches the cell's modifier and returns true for any of the
    /// six bomb modifiers handled here. For any other modifier it returns false and changes
    /// nothing.
    /// </summary>
    private bool TriggerBombs(Match3.Int2 pos)
    {
        bool triggered = false;
        if (GetCandy(pos).modifier == Match3.CandyModifier.SmallBomb)
        {
            triggered = true;
            // The modifier is cleared before the blast, so a later pass over this cell finds no
            // bomb left to trigger.
            GetCandy(pos).modifier = Match3.CandyModifier.None;
            SquareBlast(pos, 1);
            GetCandy(pos).destroyThis = true;
            GetCandy(pos).destroySpecial = true;
            GetCandy(pos).deathDelay = 0.25f;
            // The sound is throttled: it plays only after SFXnextPopping2 has passed and only when
            // the volume is above zero, and then the next allowed time moves forward.
            if ((Time.time > this.SFXnextPopping2) && PlayerProfile.soundVolume > 0)
            {
                this.SFXnextPopping2 = Time.time + this.SFXdurationPopping2;
                FXSoundManager.Instance.PlaySound("pu_popping_2nd", 0f, 1);
            }
        }
        else if (GetCandy(pos).modifier == Match3.CandyModifier.BigBomb)
        {
            UnFreeze(pos);
            triggered = true;
            GetCandy(pos).modifier = Match3.CandyModifier.None;
            // Radius 2 gives a 5x5 square, compared with 3x3 for the small bomb.
            SquareBlast(pos, 2);
            GetCandy(pos).destroyThis = true;
            GetCandy(pos).destroySpecial = true;
            GetCandy(pos).deathDelay = 0.25f;
            if ((Time.time > this.SFXnextPopping2) && PlayerProfile.soundVolume > 0)
            {
                this.SFXnextPopping2 = Time.time + this.SFXdurationPopping2;
                FXSoundManager.Instance.PlaySound("pu_popping_2nd", 0f, 1);
            }
        }
        else if (GetCandy(pos).modifier == Match3.CandyModifier.ColourBombWrapped)
        {
            UnFreeze(pos);
            this.nextCBombDelay = 0f;
            this.cBombDelay = 0f;
            triggered = true;
            // The target colour has to be chosen before PlayCBombAnim uses targetType. Counting
            // happens while this candy is still on the board, because DestroyCandy only runs
            // afterwards.
            SetMajorityTarget();
            PlayCBombAnim(targetType);
            // The blast centre is stored in colourBombPos before ReArrayFcn runs ColourBombBlast
            // over the board.
            colourBombPos = new Match3.Int2(pos.x, pos.y);
            GetCandy(pos).modifier = CandyModifier.None;
            DestroyCandy(pos);
            ReArrayFcn(ColourBombBlast);
        }
        else if ((GetCandy(pos).modifier == Match3.CandyModifier.IceBombTriggered))
        {
            UnFreeze(pos);
            triggered = true;
            GetCandy(pos).modifier = Match3.CandyModifier.None;
            IceBombBlast(pos);
            UnFreeze(pos);
            DestroyCandy(pos);
        }
        else if (GetCandy(pos).modifier == Match3.CandyModifier.BoardBombTriggered)
        {
            UnFreeze(pos);
            triggered = true;
            GetCandy(pos).modifier = Match3.CandyModifier.None;
            BoardBombBlast(pos);
            UnFreeze(pos);
            DestroyCandy(pos);
        }
        else if (GetCandy(pos).modifier == Match3.CandyModifier.MarshmallowTriggered)
        {
            UnFreeze(pos);
            triggered = true;
            GetCandy(pos).modifier = Match3.CandyModifier.None;
            GetCandy(pos).deathDelay = 0;
            SetNextMoveToAt(Time.time + 0.5f);
            MarshmallowFX(pos);
            UnFreeze(pos);
            DestroyCandy(pos);
        }
        return triggered;
    }

    private void MarshmallowFX(Match3.Int2 pos)
    {
    }

    /// <summary>
    /// Runs in two stages, and both can act on the same cell. The first destroys any candy flagged
    /// destroyThis unless protectThis is set. The second destroys blocker modifiers once a nearby
    /// match or a special candy has marked them.
    /// </summary>
    private bool SearchAndDestroy(Match3.Int2 pos)
    {
        bool result = false;
        if (!GetCandy(pos).protectThis && GetCandy(pos).destroyThis)
        {
            DestroyCandy(pos);
            result = true;
        }
        if (IsDestroyedByNearbyMatch(pos))
        {
            if ((GetCandy(pos).matchNearby) || (GetCandy(pos).destroySpecial))
            {
                if (GetCandy(pos).modifier == Match3.CandyModifier.PawPrint)
                {
                    wasChocolateCleared = true;
                    nChocolate--;
                }

                DestroyCandy(pos);
                // Destroying a blocker here marks the move as a human move.
                isMoveHuman = true;
                result = true;
            }
        }
        return result;
    }

    /// <summary>
    /// Returns true for the ten blocker modifiers listed, which break when a match lands next to
    /// them. Every other modifier gives false.
    /// </summary>
    private bool IsDestroyedByNearbyMatch(Match3.Int2 pos)
    {
        bool result = false;
        switch (GetCandy(pos).modifier)
        {
            case Match3.CandyModifier.Meringe:
                result = true;
                break;
            case Match3.CandyModifier.Meringe2:
                result = true;
                break;
            case Match3.CandyModifier.Meringe3:
                result = true;
                break;
            case Match3.CandyModifier.SugarCube:
                result = true;
                break;
            case Match3.CandyModifier.Liquorice:
                result = true;
                break;
            case Match3.CandyModifier.Marshmallow:
                result = true;
                break;
            case Match3.CandyModifier.BoardBomb:
                result = true;
                break;
            case Match3.CandyModifier.IceBomb:
                result = true;
                break;
            case Match3.CandyModifier.FortuneCookie:
                result = true;
                break;
            case Match3.CandyModifier.CostumeContainer:
                result = true;
                break;
        }
        return result;
    }

    /// <summary>
    /// Only PawPrint counts as destroyed by a nearby blast.
    /// </summary>
    private bool IsDestroyedByNearbyBlast(Match3.Int2 pos)
    {
        bool result = false;
        CandyModifier modifier = GetCandy(pos).modifier;
        if (modifier == Match3.CandyModifier.PawPrint)
        {
            result = true;
        }
        return result;
    }

    public void SetNextSuggestion(float newTime)
    {
        nextSuggestion = newTime;
    }

    /// <summary>
    /// Rebuilds the visual for one cell from its candy and mask data. The scale and vertexScale
    /// resets and the suggestion timer still apply for bots, which return before any GameObject
    /// work.
    /// </summary>
    private void CreateCandyModel(Match3.Int2 pos, float delay = 0f)
    {
        BouncePopAnimation animation;
        if (GetCandy(pos).obj != null)
        {
            GetCandy(pos).obj.transform.localScale = new Vector3(1f, 1f, 1f);
        }
        GetCandy(pos).vertexScale = new Vector3(1f, 1f, 1f);

        if (delay > 0)
        {
            // A delayed model holds back the next hint until 1.75 s after the delay ends. For
            // example, a delay of 0.5 sets nextSuggestion to Time.time + 2.25.
            nextSuggestion = Time.time + delay + 1.75f;
        }

        if (this.isBot)
        {
            return;
        }

        // An empty dummy container is created the first time and kept afterwards. Models are
        // attached to it as children.
        if (!GetCandy(pos).obj)
        {
            GetCandy(pos).obj = (GameObject)Instantiate(candyDummy, IndexToWorld(pos), Quaternion.Euler(0, 0, 0));
            GetCandy(pos).obj.transform.parent = levelObjects;
        }
        if (GetCandy(pos).obj.transform.childCount > 0)
        {
            for (int i = 0; i < GetCandy(pos).obj.transform.childCount; i++)
            {
                // A PawPrint cell that already has a child named with "Paw" keeps its model, and
                // the method returns at once. Children at lower indices have already been
                // destroyed by then.
                if (
                    GetCandy(pos).modifier == CandyModifier.PawPrint
                    &&
                    GetCandy(pos).obj.transform.GetChild(i).gameObject.name.Contains("Paw")
                    )
                {
                    return;
                }
                // Unity's Destroy is deferred to the end of the frame, so childCount does not
                // shrink while this loop runs.
                UnityEngine.Object.Destroy(GetCandy(pos).obj.transform.GetChild(i).gameObject);
            }
        }

        bool isLevelEditorModel = false;

        if (isLevelEditor)
        {
            int ind = GetLookupIndex(GetCandy(pos));
            int i = 0;

            // In the editor the model index is TypeToIndex(type) plus an offset: 0 for Meringe, 6
            // for an overridden seed whose lookup index is 0 to 6, and 21 for Gobstopper. A later
            // check overrides an earlier one. Boundary cells are excluded.
            if (GetCandy(pos).type != Match3.CandyType.None && GetCandy(pos).modifier == Match3.CandyModifier.Meringe && !IsBoundary(pos))
            {
                isLevelEditorModel = true;
            }
            if (GetCandy(pos).overrideSeed && ind < 7 && ind >= 0 && !IsBoundary(pos))
            {
                i = 6;
                isLevelEditorModel = true;
            }
            if (GetCandy(pos).type != Match3.CandyType.None && GetCandy(pos).modifier == Match3.CandyModifier.Gobstopper && !IsBoundary(pos))
            {
                i = 21;
                isLevelEditorModel = true;
            }

            if(isLevelEditorModel)
            {
                GameObject editorObj = (GameObject)Instantiate(levelEditorModels[TypeToIndex(GetCandy(pos).type) + i], IndexToWorld(pos), Quaternion.Euler(90.0f, 180.0f, 0.0f));
                editorObj.transform.position = IndexToWorld(pos);
                editorObj.transform.parent = GetCandy(pos).obj.transform;
                editorObj.transform.localPosition = new Vector3(0, 0, 0);
            }
        }

        bool isAtTutorialEnd = false;
       
        if (PlayerProfile.isTutorial)
        {
            switch (GetCandy(pos).modifier)
            {
                case CandyModifier.Wildcard:
                    // Only the Wildcard at tutorial step 16 of level 151 defers its bounce, and it
                    // does so through tutorial.itemsToBounceAtEnd.
                    if (Tutorial.tutorialIndex == 16 && LevelStateMachine.levelIndex == 151)
                    {
                        isAtTutorialEnd = true;
                    }
                    break;
                default:
                    break;
            }
        }

        // The normal model is skipped when an editor model was built and on both boundary mask
        // types.
        if ((!isLevelEditorModel) && (GetMask(pos).type != Match3.MaskType.BoundaryFallThrough) && (GetMask(pos).type != Match3.MaskType.Boundary))
        {
            int index = GetLookupIndex(GetCandy(pos));
           
            GameObject obj = (GameObject)Instantiate(candyModels[index], IndexToWorld(pos), Quaternion.Euler(90.0f, 180.0f, 0.0f));
            obj.transform.parent = GetCandy(pos).obj.transform;

            if (IsCandyOnMainAtlas(pos))
            {
                obj.transform.localPosition = new Vector3(0, 0, 0);
            }
            else
            {
                // Candies that are not on the main atlas sit 0.08 further along -z inside the
                // container.
                obj.transform.localPosition = new Vector3(0, 0, -0.08f);
            }

            if (GetCandy(pos).animateOnAwake || isAtTutorialEnd)
            {
                animation = obj.GetComponent<BouncePopAnimation>();
                if (animation != null)
                {
                    if (isAtTutorialEnd)
                    {
                        tutorial.itemsToBounceAtEnd.Add(animation);

                    }
                    else
                    {
                        GetCandy(pos).animateOnAwake = false;
                        if (!GetCandy(pos).isBooster)
                        {
                            animation.StartAnimation();
                        }
                        else
                        {
                            animation.delay = delay;
                            animation.startTime = Time.time + delay;
                            animation.StartAnimation();
                            animation.enabled = true;
                        }
                    }
                }

                BouncePopAnimationLossy lossyAnimation = obj.GetComponent<BouncePopAnimationLossy>();
                if (lossyAnimation != null)
                {
                    GetCandy(pos).animateOnAwake = false;
                    if (!GetCandy(pos).isBooster)
                    {
                        lossyAnimation.StartAnimation();
                    }
                    else
                    {
                        lossyAnimation.Invoke("StartAnimation", delay);
                    }
                }
            }

            if (GetCandy(pos).modifier == Match3.CandyModifier.Wrapped)
            {
                SineScaleCandy scaleCandy = obj.GetComponent<SineScaleCandy>();
                if (scaleCandy != null)
                {
                    // A wrapped candy stops its sine pulse while the cell is iced.
                    if (IsIce(pos))
                    {
                        scaleCandy.enabled = false;
                    }
                    else
                    {
                        scaleCandy.enabled = true;
                    }
                }
            }
            else if (GetCandy(pos).modifier == Match3.CandyModifier.Meringe)
            {
                obj.transform.GetChild(1).localRotation = GetCookieRotation(pos);

                // On screens no taller than 700*uiScale, Meringe depth is squashed to 0.9189189.
                // Dividing by the stored vertexScale undoes the previous scale, and since
                // vertexScale was reset to (1,1,1) at the top of the method, the divisors are 1
                // here.
                if (Screen.height <= 700 * uiScale)
                {
                    UI.VertexScale(GetCandy(pos).obj.transform.GetChild(0).GetChild(0), 1 / GetCandy(pos).vertexScale.x, 1 / GetCandy(pos).vertexScale.y, 0.9189189f / GetCandy(pos).vertexScale.z);
                    UI.VertexScale(GetCandy(pos).obj.transform.GetChild(0).GetChild(1), 1 / GetCandy(pos).vertexScale.x, 1 / GetCandy(pos).vertexScale.y, 0.9189189f / GetCandy(pos).vertexScale.z);
                    GetCandy(pos).vertexScale = new Vector3(1f, 1f, 0.9189189f);
                }
                else
                {
                    UI.VertexScale(GetCandy(pos).obj.transform.GetChild(0), 1 / GetCandy(pos).vertexScale.x, 1 / GetCandy(pos).vertexScale.y, 1 / GetCandy(pos).vertexScale.z);
                    GetCandy(pos).vertexScale = new Vector3(1f, 1f, 1f);
                }
            }
            else if (GetCandy(pos).modifier == Match3.CandyModifier.MetalWall)
            {
                if (Screen.height <= 700 * uiScale)
                {
                    UI.VertexScale(GetCandy(pos).obj.transform.GetChild(0), 1 / GetCandy(pos).vertexScale.x, 1 / GetCandy(pos).vertexScale.y, 0.9189189f / GetCandy(pos).vertexScale.z);
                    GetCandy(pos).vertexScale = new Vector3(1f, 1f, 0.9189189f);
                }
                else
                {
                    UI.VertexScale(GetCandy(pos).obj.transform.GetChild(0), 1 / GetCandy(pos).vertexScale.x, 1 / GetCandy(pos).vertexScale.y, 1 / GetCandy(pos).vertexScale.z);
                    GetCandy(pos).vertexScale = new Vector3(1f, 1f, 1f);
                }
            }
            else if (GetCandy(pos).modifier == Match3.CandyModifier.BoardBombTriggered)
            {
                // The offset is 0.05 per column along -z, so column 4 moves by -0.2 and each
                // column's model sits at a different depth.
                obj.transform.position += new Vector3(0, 0, -0.05f * pos.x);
            }
        }
    }

    /// <summary>
    /// Picks one of nine preset rotations for a cookie from its column, shifted by a per-row
    /// offset, so neighbouring cookies look varied. pos.y must be 0 to 8 or ind throws.
    /// </summary>
    Quaternion GetCookieRotation(Match3.Int2 pos)
    {
        float[] pitch = new float[9];
        float[] roll = new float[9];
        int[] ind = new int[9];

        pitch[0] = 10.0f;
        pitch[1] = 20.0f;
        pitch[2] = 75.0f;
        pitch[3] = -13.0f;
        pitch[4] = -25.0f;
        pitch[5] = 170.0f;
        pitch[6] = 200.0f;
        pitch[7] = 44.0f;
        pitch[8] = -44.0f;

        roll[0] = 0;
        roll[1] = 0;
        roll[2] = 0;
        roll[3] = 180;
        roll[4] = 180;
        roll[5] = 0;
        roll[6] = 180;
        roll[7] = 0;
        roll[8] = 0;

        ind[0] = 0;
        ind[1] = 5;
        ind[2] = -1;
        ind[3] = 3;
        ind[4] = 4;
        ind[5] = 2;
        ind[6] = -2;
        ind[7] = 6;
        ind[8] = -8;

        // The wrap steps by 8 and leaves pt in 0..8. For example, x=2, y=8 gives 2-8=-6, which
        // becomes 2 (pitch 75, roll 0), and x=7, y=1 gives 12, which becomes 4 (pitch -25, roll
        // 180).
        int pt = pos.x + ind[pos.y];
        if (pt < 0)
        {
            while (pt < 0)
            {
                pt += 8;
            }
        }
        else
        {
            while (pt > 8)
            {
                pt -= 8;
            }
        }

        // The roll table feeds the x angle and the pitch table feeds the y angle.
        return Quaternion.Euler(roll[pt], pitch[pt], 0.0f);
    }
}
