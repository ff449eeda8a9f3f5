/*
 * Runs the end-of-turn tidy-up for a match-three board, spreads chocolate one cell per turn, and
 * supplies the cell predicates, coordinate conversion, candy-movement and grid-walking helpers
 * that the rest of Match3 builds on. After a cascade, TidyUpPhase either restarts play for
 * triggered bombs, or re-rolls gobstoppers and calls CheckChocolate, or resets selection so the
 * player can move again. CheckChocolate first trims chocolatePath back to a live paw print with
 * FindLastChocolatePos, then scores every cell with CalcChocolateWeights through ArrayFcn, then
 * converts the winner with SpawnChocolateV2. These steps share bestChocolatePos,
 * bestChocolateWeight, bestNearbyChocolate, lastChocolatePos and chocolatePath, and they must run
 * in that order.
 */
using UnityEngine;

public partial class Match3 : MonoBehaviour {

	/// <summary>
	/// Marks the candy at pos for destruction by a special. It returns true only when at least one
	/// of destroyThis and destroySpecial was still unset and the candy's modifier is something
	/// other than None, SmallBomb, BigBomb or ColourBombWrapped. Once both flags are set, later
	/// calls for the same cell change nothing and return false.
	/// </summary>
	bool DestroyedBySpecialCandy (Match3.Int2 pos)
	{
		bool isSpecial = false;
		if (!GetCandy(pos).destroyThis || !GetCandy(pos).destroySpecial) {
			GetCandy(pos).destroyThis = true;
			GetCandy(pos).destroySpecial = true;
			isSpecial = GetCandy(pos).modifier != Match3.CandyModifier.None && GetCandy(pos).modifier != Match3.CandyModifier.SmallBomb && GetCandy(pos).modifier != Match3.CandyModifier.BigBomb && GetCandy(pos).modifier != Match3.CandyModifier.ColourBombWrapped;
		}
		return isSpecial;
	}

	void TidyUpPhase ()
	{
		// Cleared before the bomb scan so that the scan's result reflects only this pass.
		bombTriggered = false;
		ArrayFcn(CascadeFinished);
		// When any bomb was triggered, a new search, destroy and cascade round starts, and the
		// turn does not end here.
		if (ReArrayFlipFcn(TriggerBombs)) {
			SearchAndTrigger();
			InvArrayFcn(SearchAndDestroy);
			StartCascade();
		} else if (updateGobstoppers && !isStripeCBombAnim) {
			updateGobstoppers = false;
			// If any gobstopper changed, the next board check is pushed one second ahead.
			// Otherwise the recursive call, with updateGobstoppers now false, falls through to the
			// bomb branch or the final branch.
			if (ReArrayFcn(ChangeGobstoppers)) {
				SetNextArrayCheck(Time.time + 1.0f);
			} else {
				TidyUpPhase();
			}
			// Chocolate spreads after the gobstopper step in both cases, including after the
			// recursive call.
			CheckChocolate();
		} else {
			if (wasMoveMade && !isStripeCBombAnim) {
				// The call is made only on a move-limited level (nTime <= 0) with nMoves_ below
				// nMoves, or on a timed level with nTime_ below nTime.
				if ((level.data.nMoves_ < level.data.nMoves && level.data.nTime <= 0) || (level.data.nTime > 0 && level.data.nTime_ < level.data.nTime)) {
					cleanUpCount++;
					// cleanUpCount is incremented before this test, so assets are unloaded on
					// every fifth qualifying pass: the count goes 1 to 5, and the pass that
					// reaches 5 resets it to 0.
					if (cleanUpCount > 4) {
						cleanUpCount = 0;
						Resources.UnloadUnusedAssets();
					}
					FastBot();
				}
			}
			inGameButtons.EnablePowerUps(0.0f);
			// (-1, -1) is the "nothing selected" value used throughout.
			selected = new Match3.Int2(-1, -1);
			canSelect = true;
			wasVStripeFired = false;
			cBombDelay = 0;
			nextCBombDelay = 0;
			candyCount = 0;
			// The next move is announced only when no striped colour-bomb animation is still
			// playing.
			if (!isStripeCBombAnim) {
				if (!moveSuggestionFound && !LevelStateMachine.firstMoveMade) {
					FastBot();
				}
				level.OnNextMoveBegin();
			}
			if (isLevelWonAnimation) {
				LevelWonCascadeFinished();
			}
		}
	}

	void CheckChocolate ()
	{
		// Runs only while chocolate exists on the board and none was cleared this turn.
		if (nChocolate > 0 && !wasChocolateCleared) {
			// Selection is blocked while the chocolate spreads, and the saved value is restored
			// afterwards.
			bool canSelect_ = canSelect;
			canSelect = false;
			FindLastChocolatePos();
			// The search state is reset so that ArrayFcn starts fresh. A weight of 0 means no
			// candidate, because only cells next to a live paw print receive a positive weight.
			bestChocolatePos = new Match3.Int2(-1, -1);
			bestChocolateWeight = 0;
			ArrayFcn(CalcChocolateWeights);
			// At most one cell turns into chocolate per call.
			if (bestChocolateWeight > 0) {
				SpawnChocolateV2();
				Resources.UnloadUnusedAssets();
			}
			// Any queued or current selection is dropped, because the board may have changed under
			// it.
			isQueuedSelection = false;
			queuedPos = new Match3.Int2(-1, -1);
			selected = new Match3.Int2(-1, -1);
			canSelect = canSelect_;
			if (canSelect) {
				wasVStripeFired = false;
				candyCount = 0;
			}
			FastBot();
		}
	}

	/// <summary>
	/// Turns bestChocolatePos into a PawPrint, rebuilds its model, and turns the footprint child so
	/// that it points away from a neighbouring paw print.
	/// </summary>
	void SpawnChocolateV2 ()
	{
		Match3.Int2 from = new Match3.Int2(bestChocolatePos.x, bestChocolatePos.y);
		GetCandy(from).modifier = Match3.CandyModifier.PawPrint;
		// The previous head is pushed before it is overwritten below, so that FindLastChocolatePos
		// can backtrack along the path.
		chocolatePath.Add(lastChocolatePos);
		CreateCandyModel(from, 0);
		Match3.Int2 footPos = new Match3.Int2(trueLastChocolatePos.x, trueLastChocolatePos.y);
		bool sameRot = true;
		// The foot cell is the first of trueLastChocolatePos, lastChocolatePos and
		// bestNearbyChocolate that lies on the board and is at most one cell away on each axis, so
		// a diagonal neighbour counts as adjacent.
		if (Mathf.Abs(footPos.x - from.x) > 1 || Mathf.Abs(footPos.y - from.y) > 1 || (IsValidIndex(footPos) == false)) {
			footPos = new Match3.Int2(lastChocolatePos.x, lastChocolatePos.y);
			if (Mathf.Abs(footPos.x - from.x) > 1 || Mathf.Abs(footPos.y - from.y) > 1 || (IsValidIndex(footPos) == false)) {
				footPos = new Match3.Int2(bestNearbyChocolate.x, bestNearbyChocolate.y);
			}
			sameRot = false;
		}
		// dir points from the foot cell to the new cell. Its x sign decides the angle first, and
		// its y sign is tested only when x is zero.
		Vector3 dir = IndexToWorld(from) - IndexToWorld(footPos);
		float angle = 0;
		if (dir.x < 0) {
			angle = -90;
		} else if (dir.x > 0) {
			angle = 270 + 180;
		} else if (dir.y < 0) {
			angle = 180;
		} else if (dir.y < 0) {
			angle = 0;
		}
		// The footDir toggle makes successive footprints lean alternately up to 25 degrees one way
		// and then the other.
		if (footDir) {
			angle = angle + Random.value * 25;
		} else {
			angle = angle - Random.value * 25;
		}
		footDir = !footDir;
		// The rotation is applied only when the model has a second child to receive it.
		if (GetCandy(from).obj.transform.childCount > 1) {
			GetCandy(from).obj.transform.GetChild(1).localRotation = Quaternion.Euler(90.0f-angle, -90, -90);
		}
		lastChocolatePos = new Match3.Int2(bestChocolatePos.x, bestChocolatePos.y);
		trueLastChocolatePos = new Match3.Int2(bestChocolatePos.x, bestChocolatePos.y);
	}

	bool IsAngleNear (Quaternion rot, Quaternion target)
	{
		// True when the two rotations are less than 5 degrees apart.
		return Quaternion.Angle(rot, target) < 5.0f;
	}

	/// <summary>
	/// Converts bestChocolatePos into a PawPrint and lays a trail of up to five paw-print objects
	/// from the foot cell to the new cell, alternating sides of the line.
	/// </summary>
	void SpawnChocolate ()
	{
		GetCandy(bestChocolatePos).modifier = Match3.CandyModifier.PawPrint;
		chocolatePath.Add(lastChocolatePos);
		Match3.Int2 footPos = new Match3.Int2(lastChocolatePos.x, lastChocolatePos.y);
		float offset = 10.0f;
		bool changeSide = false;
		// Falls back to bestNearbyChocolate when the previous head is off the board or not
		// adjacent, and records the side change.
		if (Mathf.Abs(footPos.x - bestChocolatePos.x) > 1 || Mathf.Abs(footPos.y - bestChocolatePos.y) > 1 || (IsValidIndex(footPos) == false)) {
			footPos = new Match3.Int2(bestNearbyChocolate.x, bestNearbyChocolate.y);
			changeSide = true;
		}
		Vector3 dir = IndexToWorld(bestChocolatePos) - IndexToWorld(footPos);
		// side is the direction perpendicular to dir in the XY plane, used to offset paws to the
		// left or right.
		Vector3 side = Vector3.Cross(Vector3.forward, dir).normalized;
		int nPaws = 5;
		float angle = 0;
		if (dir.x < 0) {
			angle = 90;
		} else if (dir.x > 0) {
			angle = 270;
		} else if (dir.y < 0) {
			angle = 180;
		} else if (dir.y < 0) {
			angle = 0;
		}
		int startIndex = 0;
		float noise = 35;
		// On a heading change or a fallback, the first paw is skipped, jitter is switched off, and
		// the starting side flips.
		if ((angle != pawTheta || changeSide)) {
			startIndex = 1;
			pawSplit = !pawSplit;
			noise = 0;
		}
		for (int i = startIndex; i < nPaws; i++) {
			// t runs over 0.2, 0.4, 0.6, 0.8 and 1.0, so the last paw sits on the new cell. With
			// startIndex 1 the trail starts at 0.4.
			float t = 1.0f * (i + 1) / nPaws;
			Vector3 posn = Vector3.Lerp(IndexToWorld(footPos), IndexToWorld(bestChocolatePos), t);
			// The heading blends from the previous pawTheta to the new angle, plus up to plus or
			// minus noise degrees of jitter.
			float rot_ = Mathf.LerpAngle(pawTheta, angle, t) + noise * (Random.value - 0.5f) * 2;
			if (pawSplit) {
				posn = posn + 0.02f * side * Random.Range(0.75f, 1.1f);
			} else {
				posn = posn - 0.02f * side * Random.Range(0.75f, 1.1f);
			}
			pawSplit = !pawSplit;
			GameObject pawObj = Instantiate(pawPrint, posn, Quaternion.Euler(0, 0, rot_)) as GameObject;
			// Scale is sqrt(2/5), about 0.63, for five paws.
			pawObj.transform.localScale = Vector3.one * Mathf.Sqrt(2.0f / nPaws);
			RenderDelay delayScript = pawObj.GetComponent<RenderDelay>();
			if (delayScript) {
				// Paws appear one after another, i/10 seconds apart, so paw 4 shows 0.4 s after
				// the first.
				delayScript.renderAt = Time.time + 1.0f * i / offset;
			}
			// nPaws / 2 is 2 by integer division, so paws 0 and 1 are parented to the foot cell
			// and paws 2 to 4 to the new cell.
			if (i < nPaws / 2) {
				pawObj.transform.parent = GetCandy(footPos).obj.transform;
			} else {
				pawObj.transform.parent = GetCandy(bestChocolatePos).obj.transform;
			}
		}
		pawTheta = angle;
		lastChocolatePos = new Match3.Int2(bestChocolatePos.x, bestChocolatePos.y);
	}

	void FindLastChocolatePos ()
	{
		// Does nothing when there is no head, for example at (-1, -1). It also does nothing when
		// the head is still a paw print without ice.
		if (IsValidIndex(lastChocolatePos) == true) {
			if (GetCandy(lastChocolatePos).modifier != Match3.CandyModifier.PawPrint || IsIce(lastChocolatePos)) {
				bool lcpFound = false;
				// Pops entries from the end of the path until one is an on-board paw print without
				// ice. If the path empties first, the head becomes (-1, -1).
				while (chocolatePath.Count > 0 && !lcpFound) {
					Match3.Int2 pos = chocolatePath[chocolatePath.Count - 1] as Match3.Int2;
					if (IsValidIndex(pos) == true) {
						if (GetCandy(pos).modifier == Match3.CandyModifier.PawPrint && !IsIce(pos)) {
							lcpFound = true;
							lastChocolatePos = new Match3.Int2(pos.x, pos.y);
						} else {
							chocolatePath.RemoveAt(chocolatePath.Count - 1);
						}
					} else {
						chocolatePath.RemoveAt(chocolatePath.Count - 1);
					}
				}
				if (!lcpFound) {
					lastChocolatePos = new Match3.Int2(-1, -1);
				}
			}
		}
	}

	/// <summary>
	/// Called once per cell through ArrayFcn. A cell that CanBecomeChocolate accepts and that has a
	/// paw print without ice directly above, below, right or left of it is scored, and the best
	/// score seen so far is kept.
	/// </summary>
	void CalcChocolateWeights (Match3.Int2 pos)
	{
		float candyWeight = 0;
		bool neighbourChocolate = false;
		Match3.Int2 neighbourPos = new Match3.Int2(pos.x, pos.y + 1);
		Match3.Int2 nearbyChocolatePos = new Match3.Int2(-1, -1);
		if (CanBecomeChocolate(pos) == true) {
			if (IsValidIndex(neighbourPos) == true) {
				if (GetCandy(neighbourPos).modifier == Match3.CandyModifier.PawPrint && !IsIce(neighbourPos)) {
					nearbyChocolatePos = new Match3.Int2(neighbourPos.x, neighbourPos.y);
					neighbourChocolate = true;
				}
			}
			// neighbourPos steps through (x, y+1), (x, y-1), (x+1, y) and (x-1, y). The last match
			// in that order becomes nearbyChocolatePos.
			neighbourPos.y -= 2;
			if (IsValidIndex(neighbourPos) == true) {
				if (GetCandy(neighbourPos).modifier == Match3.CandyModifier.PawPrint && !IsIce(neighbourPos)) {
					nearbyChocolatePos = new Match3.Int2(neighbourPos.x, neighbourPos.y);
					neighbourChocolate = true;
				}
			}
			neighbourPos.y += 1;
			neighbourPos.x += 1;
			if (IsValidIndex(neighbourPos) == true) {
				if (GetCandy(neighbourPos).modifier == Match3.CandyModifier.PawPrint && !IsIce(neighbourPos)) {
					nearbyChocolatePos = new Match3.Int2(neighbourPos.x, neighbourPos.y);
					neighbourChocolate = true;
				}
			}
			neighbourPos.x -= 2;
			if (IsValidIndex(neighbourPos) == true) {
				if (GetCandy(neighbourPos).modifier == Match3.CandyModifier.PawPrint && !IsIce(neighbourPos)) {
					nearbyChocolatePos = new Match3.Int2(neighbourPos.x, neighbourPos.y);
					neighbourChocolate = true;
				}
			}
			if (neighbourChocolate == true) {
				// Empty cells score highest. For example, a plain candy next to the head scores at
				// most 1.0 + 0.2 + 0.15 = 1.35, which is still below the 1.5 minimum of an empty
				// cell.
				switch (GetCandy(pos).modifier) {
				case Match3.CandyModifier.EmptyCell:
					candyWeight = 1.5f;
					break;
				case Match3.CandyModifier.None:
					candyWeight = 1.0f;
					break;
				case Match3.CandyModifier.VStriped:
					candyWeight = 0.4f;
					break;
				case Match3.CandyModifier.HStriped:
					candyWeight = 0.4f;
					break;
				case Match3.CandyModifier.Wrapped:
					candyWeight = 0.2f;
					break;
				case Match3.CandyModifier.ColourBomb:
					candyWeight = 0.1f;
					break;
				}
				// The bonus applies only to orthogonal neighbours of the head, so the chocolate
				// tends to keep growing from its latest cell.
				if (lastChocolatePos.x > -1) {
					if (Mathf.Abs(lastChocolatePos.x - pos.x) == 1 && Mathf.Abs(lastChocolatePos.y - pos.y) == 0) {
						candyWeight = candyWeight + 0.2f;
					} else if (Mathf.Abs(lastChocolatePos.x - pos.x) == 0 && Mathf.Abs(lastChocolatePos.y - pos.y) == 1) {
						candyWeight = candyWeight + 0.2f;
					}
				}
				// Add a little bit of noise to break any ties //
				candyWeight = candyWeight + Random.value * 0.15f;
				// The comparison is strict, so between equal weights the cell scanned first, in
				// row-major order from y = 0, is kept.
				if (candyWeight > bestChocolateWeight) {
					bestNearbyChocolate = nearbyChocolatePos;
					bestChocolateWeight = candyWeight;
					bestChocolatePos = new Match3.Int2(pos.x, pos.y);
				}
			}
		}
	}

	bool CanBecomeChocolate (Match3.Int2 pos)
	{
		// Plain candies with a colour, striped, wrapped and colour-bomb candies, and empty cells
		// qualify. Ice or a boundary overrides them all.
		bool success = false;
		switch (GetCandy(pos).modifier) {
		case Match3.CandyModifier.None:
			if (GetCandy(pos).type != Match3.CandyType.None) {
				success = true;
			}
			break;
		case Match3.CandyModifier.VStriped:
			success = true;
			break;
		case Match3.CandyModifier.HStriped:
			success = true;
			break;
		case Match3.CandyModifier.Wrapped:
			success = true;
			break;
		case Match3.CandyModifier.ColourBomb:
			success = true;
			break;
		case Match3.CandyModifier.EmptyCell:
			success = true;
			break;
		}
		if (IsIce(pos)) {
			success = false;
		}
		if (IsBoundary(pos)) {
			success = false;
		}
		return success;
	}

	bool ChangeGobstoppers (Match3.Int2 pos)
	{
		bool changedSomething = false;
		// Each gobstopper gets a new type from GetNewType and a rebuilt model. The return value
		// reports whether this cell was changed.
		if (GetCandy(pos).modifier == Match3.CandyModifier.Gobstopper) {
			changedSomething = true;
			GetCandy(pos).type = GetNewType(GetCandy(pos).type);
			CreateCandyModel(pos, 0);
		}
		return changedSomething;
	}

	bool CanStopStripes (Match3.Int2 pos)
	{
		bool stopsStripes = false;
		// Liquorice and every modifier not listed leave stripes running through.
		switch (GetCandy(pos).modifier) {
		case Match3.CandyModifier.MetalWall:
			stopsStripes = true;
			break;
		case Match3.CandyModifier.Liquorice:
			break;
		case Match3.CandyModifier.Marshmallow:
			stopsStripes = true;
			break;
		case Match3.CandyModifier.MarshmallowTriggered:
			stopsStripes = true;
			break;
		case Match3.CandyModifier.SugarCube:
			stopsStripes = true;
			break;
		case Match3.CandyModifier.Wildcard:
			stopsStripes = true;
			break;
		}
		return stopsStripes;
	}

	bool IsInvincible (Match3.Int2 pos)
	{
		bool immune = false;
		// Bombs, colour-bomb wrapped candies, empty cells, ingredients, wildcards, eggs,
		// collectables, triggered cells and metal walls are immune. A boundary mask makes any cell
		// immune, and a PawPrint is explicitly not.
		switch (GetCandy(pos).modifier) {
		case Match3.CandyModifier.BigBomb:
			immune = true;
			break;
		case Match3.CandyModifier.SmallBomb:
			immune = true;
			break;
		case Match3.CandyModifier.ColourBombWrapped:
			immune = true;
			break;
		case Match3.CandyModifier.EmptyCell:
			immune = true;
			break;
		case Match3.CandyModifier.PawPrint:
			break;
		case Match3.CandyModifier.Ingredient:
			immune = true;
			break;
		case Match3.CandyModifier.Wildcard:
			immune = true;
			break;
		case Match3.CandyModifier.Egg:
			immune = true;
			break;
		case Match3.CandyModifier.Collectable:
			immune = true;
			break;
		case Match3.CandyModifier.Collectable2:
			immune = true;
			break;
		case Match3.CandyModifier.IceBombTriggered:
			immune = true;
			break;
		case Match3.CandyModifier.BoardBombTriggered:
			immune = true;
			break;
		case Match3.CandyModifier.MarshmallowTriggered:
			immune = true;
			break;
		case Match3.CandyModifier.MetalWall:
			immune = true;
			break;
		}
		switch (GetMask(pos).type) {
		case Match3.MaskType.Boundary:
			immune = true;
			break;
		case Match3.MaskType.BoundaryFallThrough:
			immune = true;
			break;
		}
		return immune;
	}

	bool IsMoveable (Match3.Int2 pos)
	{
		// Cells are moveable by default. Listed blockers, ice and boundary masks make them fixed.
		bool moveable = true;
		switch (GetCandy(pos).modifier) {
		case Match3.CandyModifier.PawPrint:
			moveable = false;
			break;
		case Match3.CandyModifier.Meringe:
			moveable = false;
			break;
		case Match3.CandyModifier.Meringe2:
			moveable = false;
			break;
		case Match3.CandyModifier.Meringe3:
			moveable = false;
			break;
		case Match3.CandyModifier.SugarCube:
			moveable = false;
			break;
		case Match3.CandyModifier.MetalWall:
			moveable = false;
			break;
		case Match3.CandyModifier.Locked:
			moveable = false;
			break;
		case Match3.CandyModifier.EmptyCell:
			moveable = false;
			break;
		case Match3.CandyModifier.IceBomb:
			moveable = false;
			break;
		case Match3.CandyModifier.IceBombTriggered:
			moveable = false;
			break;
		}
		if (IsIce(pos)) {
			moveable = false;
		}
		switch (GetMask(pos).type) {
		case Match3.MaskType.Boundary:
			moveable = false;
			break;
		case Match3.MaskType.BoundaryFallThrough:
			moveable = false;
			break;
		}
		return moveable;
	}

	public Match3.Candy GetCandy (Match3.Int2 pos)
	{
		// Performs no bounds check itself, so callers test IsValidIndex first.
		return array[pos.x, pos.y];
	}

	public Match3.CandyMask GetMask (Match3.Int2 pos)
	{
		return mask[pos.x, pos.y];
	}

	public Vector3 IndexToWorld (Match3.Int2 pos)
	{
		// The pixel position is cellSize times the index plus cellOffset, with z taken from
		// cellOffset.z. In portrait mode vOffset is then added to the world y.
		Vector3 pixel = new Vector3(cellSize.x * pos.x + cellOffset.x, cellSize.y * pos.y + cellOffset.y, cellOffset.z);
		Vector3 xyz = UI.PixelToWorld(pixel);
		if (isPortrait) {
			xyz.y = xyz.y + vOffset;
		}
		return xyz;
	}

	public Match3.Int2 WorldToIndex (Vector3 xyz)
	{
		// Inverse of IndexToWorld. vOffset is removed first and the result is rounded to the
		// nearest cell: with cellSize.x 80, cellOffset.x 40 and pixel x 210, (210 - 40) / 80 =
		// 2.125 rounds to column 2. The result may lie off the board.
		if (isPortrait) {
			xyz.y = xyz.y - vOffset;
		}
		Vector3 pixel = UI.WorldToPixel(xyz);
		Match3.Int2 retval = new Match3.Int2(Mathf.RoundToInt((pixel.x - cellOffset.x) / cellSize.x), Mathf.RoundToInt((pixel.y - cellOffset.y) / cellSize.y));
		return retval;
	}

	int GetLookupIndex (Match3.Candy candy)
	{
		int lookUpIndex = 0;
		// The colour gives a base from 0 for None to 6 for Purple.
		switch (candy.type) {
		case Match3.CandyType.None:
			lookUpIndex = 0;
			break;
		case Match3.CandyType.Red:
			lookUpIndex = 1;
			break;
		case Match3.CandyType.Orange:
			lookUpIndex = 2;
			break;
		case Match3.CandyType.Yellow:
			lookUpIndex = 3;
			break;
		case Match3.CandyType.Green:
			lookUpIndex = 4;
			break;
		case Match3.CandyType.Blue:
			lookUpIndex = 5;
			break;
		case Match3.CandyType.Purple:
			lookUpIndex = 6;
			break;
		}
		// Colour-dependent modifiers add multiples of 6 to the base, for example Blue (5) plus
		// Wrapped (18) gives 23. Other modifiers replace the base with a fixed index, and Egg
		// picks one of three indices from pairs of colours.
		switch (candy.modifier) {
		case Match3.CandyModifier.HStriped:
			lookUpIndex = lookUpIndex + 6;
			break;
		case Match3.CandyModifier.VStriped:
			lookUpIndex = lookUpIndex + 2 * 6;
			break;
		case Match3.CandyModifier.Wrapped:
			lookUpIndex = lookUpIndex + 3 * 6;
			break;
		case Match3.CandyModifier.ColourBomb:
			lookUpIndex = lookUpIndex + 4 * 6;
			break;
		case Match3.CandyModifier.Gobstopper:
			lookUpIndex = lookUpIndex + 5 * 6;
			break;
		case Match3.CandyModifier.Ingredient:
			lookUpIndex = lookUpIndex + 6 * 6;
			break;
		case Match3.CandyModifier.Locked:
			lookUpIndex = lookUpIndex + 7 * 6;
			break;
		case Match3.CandyModifier.PawPrint:
			lookUpIndex = 49;
			break;
		case Match3.CandyModifier.Meringe:
			lookUpIndex = 50;
			break;
		case Match3.CandyModifier.EmptyCell:
			lookUpIndex = 51;
			break;
		case Match3.CandyModifier.Liquorice:
			lookUpIndex = 58;
			break;
		case Match3.CandyModifier.Collectable:
			lookUpIndex = lookUpIndex + 58;
			break;
		case Match3.CandyModifier.Collectable2:
			lookUpIndex = lookUpIndex + 64;
			break;
		case Match3.CandyModifier.SmallBomb:
			lookUpIndex = lookUpIndex + 70;
			break;
		case Match3.CandyModifier.BigBomb:
			lookUpIndex = lookUpIndex + 70;
			break;
		case Match3.CandyModifier.ColourBombWrapped:
			lookUpIndex = 77;
			break;
		case Match3.CandyModifier.FortuneCookie:
			lookUpIndex = 78;
			break;
		case Match3.CandyModifier.CostumeContainer:
			lookUpIndex = 79;
			break;
		case Match3.CandyModifier.IceBomb:
			lookUpIndex = 81;
			break;
		case Match3.CandyModifier.IceBombTriggered:
			lookUpIndex = 82;
			break;
		case Match3.CandyModifier.Egg:
			switch (candy.type) {
			case Match3.CandyType.Red:
			case Match3.CandyType.Orange:
				lookUpIndex = 83;
				break;
			case Match3.CandyType.Yellow:
			case Match3.CandyType.Purple:
				lookUpIndex = 88;
				break;
			default:
				lookUpIndex = 89;
				break;
			}
			break;
		case Match3.CandyModifier.Meringe2:
			lookUpIndex = 84;
			break;
		case Match3.CandyModifier.Meringe3:
			lookUpIndex = 91;
			break;
		case Match3.CandyModifier.BoardBomb:
			lookUpIndex = 85;
			break;
		case Match3.CandyModifier.BoardBombTriggered:
			lookUpIndex = 86;
			break;
		case Match3.CandyModifier.Wildcard:
			lookUpIndex = 87;
			break;
		case Match3.CandyModifier.MetalWall:
			lookUpIndex = 90;
			break;
		case Match3.CandyModifier.Marshmallow:
			lookUpIndex = 92;
			break;
		case Match3.CandyModifier.MarshmallowTriggered:
			lookUpIndex = 94;
			break;
		case Match3.CandyModifier.SugarCube:
			lookUpIndex = 93;
			break;
		}
		return lookUpIndex;
	}

	public void EnableInput (bool result)
	{
		EnableInput(result, false);
	}

	public void EnableInput (bool result, bool newIsEditorGame)
	{
		// Enabling clears isLevelFinished. Disabling leaves it as it was and switches to
		// level-editor mode.
		if (result) {
			isLevelFinished = !result;
		}
		// Input is held off for a quarter second after the switch.
		nextInputAt = Time.time + 0.25f;
		isLevelEditor = !result;
		if (!result) {
			// Pending Invoke calls on this object and on the in-game buttons are cancelled, so
			// scheduled game steps cannot run in editor mode.
			base.CancelInvoke();
			inGameButtons.CancelInvoke();
		}
		isEditorGame = newIsEditorGame;
		// The screen is set up and the candies re-anchored before selection is reset and the level
		// is told about the new load.
		SetupScreen();
		ReAnchorCandies();
		canSelect = result;
		isQueuedSelection = false;
		selected = new Match3.Int2(-1, -1);
		swap = new Match3.Int2(-1, -1);
		level.NewLevelLoaded();
	}

	public void LevelFinished ()
	{
		LevelFinished(true);
	}

	public void LevelFinished (bool result)
	{
		// Input is held off for an eighth of a second. A false result also stops any level-won
		// animation and resets its phase.
		nextInputAt = Time.time + 0.125f;
		isLevelFinished = result;
		if (!result) {
			isLevelWonAnimation = false;
			levelWonPhase = 0;
		}
	}

	public bool IsValidIndex (Match3.Int2 pos)
	{
		bool success = false;
		// Null-safe. Valid x runs from 0 to nX - 1 and valid y from 0 to nY - 1.
		if (pos != null && pos.x >= 0 && pos.y >= 0 && pos.x < nX && pos.y < nY) {
			success = true;
		}
		return success;
	}

	void ClearWaypoints (Match3.Int2 pos)
	{
		if (GetCandy(pos).obj) {
			TranslateCandy mover = GetCandy(pos).obj.GetComponent<TranslateCandy>();
			// Skipped in bot mode.
			if (mover && !isBot) {
				mover.ClearWaypoints();
			}
		}
	}

	void SetCandyPos (Match3.Int2 pos, Vector3 xyz)
	{
		SetCandyPos(pos, xyz, false);
	}

	void SetCandyPos (Match3.Int2 pos, Vector3 xyz, bool isTeleport)
	{
		if (GetCandy(pos).obj) {
			TranslateCandy mover = GetCandy(pos).obj.GetComponent<TranslateCandy>();
			// Without an object or a TranslateCandy component nothing happens. A bot snaps the
			// candy at once, while a player game passes the target and the teleport flag to
			// SetTargetPosition.
			if (mover) {
				if (!isBot) {
					mover.SetTargetPosition(xyz, isTeleport);
				} else {
					mover.SnapToPosition(xyz);
				}
			}
		}
	}

	void SetCandyPos (Match3.Int2 pos, Match3.Int2 newPos)
	{
		SetCandyPos(pos, newPos, false);
	}

	void SetCandyPos (Match3.Int2 pos, Match3.Int2 newPos, bool isTeleport)
	{
		// The editor always snaps, even outside bot mode.
		if (isLevelEditor) {
			Vector3 xyz_ = IndexToWorld(newPos);
			if (GetCandy(pos).obj) {
				TranslateCandy mover = GetCandy(pos).obj.GetComponent<TranslateCandy>();
				if (mover) {
					mover.SnapToPosition(xyz_);
				}
			}
		} else {
			Vector3 xyz = IndexToWorld(newPos);
			// In a tutorial the candy keeps its current z instead of the grid's z.
			if (isTutorial && IsValidIndex(pos) && GetCandy(pos).obj != null) {
				xyz.z = GetCandy(pos).obj.transform.position.z;
			}
			SetCandyPos(pos, xyz, isTeleport);
		}
	}

	void SetCandyPos2 (Match3.Int2 pos, Match3.Int2 newPos)
	{
		if (isLevelEditor) {
			Vector3 xyz_ = IndexToWorld(newPos);
			if (GetCandy(pos).obj) {
				TranslateCandy mover = GetCandy(pos).obj.GetComponent("TranslateCandy") as TranslateCandy;
				if (mover) {
					mover.SnapToPosition(xyz_);
				}
			}
		} else {
			Vector3 xyz = IndexToWorld(newPos);
			// The target z is forced to 0.
			xyz.z = 0;
			SetCandyPos(pos, xyz, false);
		}
	}

	void SetCandyPos3 (Match3.Int2 pos, Match3.Int2 newPos)
	{
		if (isLevelEditor) {
			Vector3 xyz_ = IndexToWorld(newPos);
			if (GetCandy(pos).obj) {
				TranslateCandy mover = GetCandy(pos).obj.GetComponent("TranslateCandy") as TranslateCandy;
				if (mover) {
					mover.SnapToPosition(xyz_);
				}
			}
		} else {
			Vector3 xyz = IndexToWorld(newPos);
			// The object's z is set to -0.4 immediately, before the target, which has the same z,
			// is handed to SetCandyPos.
			xyz.z = -0.4f;
			GetCandy(pos).obj.transform.position = new Vector3(GetCandy(pos).obj.transform.position.x, GetCandy(pos).obj.transform.position.y, xyz.z);
			SetCandyPos(pos, xyz);
		}
	}

	void TeleportCandy (Match3.Int2 pos, Match3.Int2 newPos)
	{
		// Always snaps, whatever the editor or bot mode, using the z from IndexToWorld.
		Vector3 xyz = IndexToWorld(newPos);
		if (GetCandy(pos).obj) {
			TranslateCandy mover = GetCandy(pos).obj.GetComponent<TranslateCandy>();
			if (mover) {
				mover.SnapToPosition(xyz);
			}
		}
	}

	float DistXY (Vector3 a, Vector3 b)
	{
		// Distance in the XY plane only, ignoring z.
		return DispXY(a, b).magnitude;
	}

	Vector3 DispXY (Vector3 a, Vector3 b)
	{
		Vector3 XY = new Vector3(a.x - b.x, a.y - b.y, 0);
		return XY;
	}

	void ArrayFcn (Match3.del fcn)
	{
		// Row-major order: y from 0 upwards on the outside, x across on the inside.
		for (int y = 0; y < nY; y++) {
			for (int x = 0; x < nX; x++) {
				Match3.Int2 pos = new Match3.Int2(x, y);
				fcn(pos);
			}
		}
	}

	bool InvArrayFcn (Match3.redel fcn)
	{
		bool result = false;
		// Column by column, each from the top row down to y = 0. Every cell is visited even after
		// a true, and the result is true if any call returned true.
		for (int x = 0; x < nX; x++) {
			for (int y = nY - 1; y >= 0; y--) {
				Match3.Int2 pos = new Match3.Int2(x, y);
				if (fcn(pos)) {
					result = true;
				}
			}
		}
		return result;
	}

	bool Cascade (Match3.Int2 pos)
	{
		bool foundSomething = false;
		Match3.Int2 toPos = new Match3.Int2(pos.x, pos.y);
		// Only an empty cell pulls a candy down, from the cell that GetIndexAbove finds, provided
		// that cell is on the board and IsBlocker does not reject it.
		if (GetCandy(pos).modifier == Match3.CandyModifier.EmptyCell) {
			toPos = GetIndexAbove(pos);
			if (IsValidIndex(toPos) && !IsBlocker(toPos)) {
				foundSomething = true;
				GetCandy(toPos).isMoving = true;
				GetCandy(toPos).hasMoved = true;
				// Through a portal, the candy's target is first set one cell below the portal's
				// source, then, with teleport, to the cell just above pos, before the swap moves
				// it to pos.
				if (GetMask(pos).isPortalAbove) {
					Match3.Int2 tempPos = new Match3.Int2(pos.x, pos.y + 1);
					Match3.Int2 tempFromPos = new Match3.Int2(GetMask(pos).portalAbove.x, GetMask(pos).portalAbove.y - 1);
					SetCandyPos(toPos, tempFromPos);
					SetCandyPos(toPos, tempPos, true);
				}
				if (GetCandy(toPos).modifier == Match3.CandyModifier.Ingredient) {
					isMoveHuman = true;
				}
				if (GetCandy(toPos).modifier == Match3.CandyModifier.Egg) {
					isMoveHuman = false;
				}
				SwapElements(pos, toPos);
			}
		}
		// IsMoveable is checked at pos after SwapElements, and a cell that is not moveable turns a
		// found move into false.
		if (foundSomething && !IsMoveable(pos)) {
			foundSomething = false;
		}
		return foundSomething;
	}

	Match3.Int2 GetIndexAbove (Match3.Int2 pos)
	{
		Match3.Int2 toPos = new Match3.Int2(pos.x, pos.y);
		toPos.y++;
		// A portal above jumps straight to its source cell. Otherwise the search climbs past
		// BoundaryFallThrough cells, so with (3, 3) fall-through and (3, 4) normal, a pos of (3,
		// 2) gives (3, 4).
		if (GetMask(pos).isPortalAbove) {
			toPos = new Match3.Int2(GetMask(pos).portalAbove.x, GetMask(pos).portalAbove.y);
		} else {
			bool found = false;
			// The loop can stop at y == nY, off the board, which is why callers check
			// IsValidIndex.
			while (!found && toPos.y < nY) {
				if (GetMask(toPos).type != Match3.MaskType.BoundaryFallThrough) {
					found = true;
				} else {
					toPos.y++;
				}
			}
		}
		return toPos;
	}
}
