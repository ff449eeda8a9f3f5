/*
 * Moves candies down the board, tags 3-in-a-row matches, and fires special candies, including the
 * timing and effects of a vertical stripe blast. Each cell is addressed by an Int2 and holds a
 * candy (GetCandy) and a mask (GetMask); y = 0 is the exit row and y = nY - 1 the spawn row.
 * ReArrayFcn and ReArrayFlipFcn sweep a per-cell predicate over the whole board, which is how
 * cascade and colour-bomb passes run. TriggerCandies decides whether a tagged candy fires;
 * TriggerCandy then runs the effect and rewrites the candy's modifier. Effects tag cells with
 * destroyThis plus a staggered deathDelay, and delay the next move through SetNextMoveToAt.
 */
using System.Xml.Serialization;
using U3DXT.iOS.Native.SocialNetworking;

using UnityEngine;

public partial class Match3 : MonoBehaviour {
	
	/// <summary>
	/// Fills an EmptyCell at pos, first from the cell GetIndexAbove returns, then diagonally from
	/// either side of it. Returns true if a candy was moved in; the caller keeps re-running passes
	/// while any call returns true.
	/// </summary>
	private bool CascadeV2(Int2 pos) {
		bool cascaded = false;
		Int2 nextPos = new Int2(pos.x, pos.y);
		if(GetCandy(pos).modifier == CandyModifier.EmptyCell) {			
			nextPos = GetIndexAbove(pos);
		
			if(IsValidIndex(nextPos) && IsMoveable(nextPos) ) {
				cascaded = true;
			
				GetCandy(nextPos).isMoving = true;
				GetCandy(nextPos).hasMoved = true;	
				
				// When a portal feeds this cell, the candy is placed twice: first at the cell just
				// below the portal target (portalAbove.y - 1), then at the cell directly above pos
				// with the extra flag.
				if( GetMask(pos).isPortalAbove) {
					Int2 old = new Int2( pos.x, pos.y + 1);
					Int2 newPos = new Int2( GetMask(pos).portalAbove.x, GetMask(pos).portalAbove.y -1);
					SetCandyPos( nextPos, newPos );
					SetCandyPos( nextPos, old, true);
				}
				
				SwapElements(pos, nextPos);
				
				if(GetCandy(nextPos).modifier == CandyModifier.Ingredient) {
					isMoveHuman = true;
				}
				if(GetCandy(nextPos).modifier == CandyModifier.Egg) {
					isMoveHuman = false;
				}
			}
			
			////////// spread to sides
			int dir = ( (pos.x < nX/2) ? -1 : 1);
			// dir points toward the nearer side edge and splitterRow flips it, so the first
			// diagonal tried alternates per column. Example with nX = 9: x = 2 gives dir = -1;
			// with splitterRow[2] false, lft = -1 and x = 1 is tried first; once set, x = 3 is
			// tried first.
			int lft = ( ( splitterRow[ pos.x ] ) ? -1 : 1);
			lft*=dir;
			
			if(!cascaded) 
			{
				
				// When the straight drop failed and the cell just above is a fall-through
				// boundary, the diagonals are taken from that cell's row rather than from
				// GetIndexAbove's result.
				Int2 nextPos2 = new Int2(pos.x, pos.y+1);
				if(IsValidIndex(nextPos2) && GetMask(nextPos2).type == MaskType.BoundaryFallThrough) {
					nextPos = new Int2(pos.x, pos.y+1);
				}				
			}
			
			if( !cascaded ) 
			{
				// First diagonal: one column over in the lft direction, in the row nextPos already
				// holds.
				nextPos.x = nextPos.x + lft;
				if(IsValidIndex(nextPos) && IsMoveable(nextPos) ) 
				{
					// An egg on the preferred side is only used as a last resort: the opposite
					// diagonal is tried first, and the egg is pulled only if that fails.
					if(GetCandy(nextPos).modifier == CandyModifier.Egg) 
					{
						nextPos.x = nextPos.x - 2*lft;
						if(IsValidIndex(nextPos) && IsMoveable(nextPos) && GetCandy(nextPos).modifier != CandyModifier.Egg) 
						{
							GetCandy(nextPos).isMoving = true;
							GetCandy(nextPos).hasMoved = true;
							// Every sideways fill toggles this column's splitter, so the next fill
							// into it comes from the other side.
							splitterRow[ pos.x ] = ! splitterRow[ pos.x ];
						
							cascaded = true;
							
							if( GetMask(pos).isPortalAbove ) 
							{
								Int2 old = new Int2( pos.x, pos.y + 1);
								Int2 newPos = new Int2( GetMask(pos).portalAbove.x, GetMask(pos).portalAbove.y -1);
								SetCandyPos( nextPos, newPos );
								SetCandyPos( nextPos, old, true);
							}
							
							SwapElements(pos, nextPos);		
						}
						if(!cascaded) 
						{
							// Restores x to the egg's column after the opposite side failed, so
							// the egg itself can be moved in.
							nextPos.x = nextPos.x + 2*lft;
							if(IsValidIndex(nextPos) && IsMoveable(nextPos) ) 
							{
								GetCandy(nextPos).isMoving = true;
								GetCandy(nextPos).hasMoved = true;
								splitterRow[ pos.x ] = ! splitterRow[ pos.x ];
							
								cascaded = true;
								
								if( GetMask(pos).isPortalAbove ) 
								{
									Int2 old = new Int2( pos.x, pos.y + 1);
									Int2 newPos = new Int2( GetMask(pos).portalAbove.x, GetMask(pos).portalAbove.y -1);
									SetCandyPos( nextPos, newPos );
									SetCandyPos( nextPos, old, true);
								}
								
								SwapElements(pos, nextPos);	
							}
						}
					}
					else 
					{
						GetCandy(nextPos).isMoving = true;
						GetCandy(nextPos).hasMoved = true;
						
						splitterRow[ pos.x ] = ! splitterRow[ pos.x ];				
						cascaded = true;
						
						if( GetMask(pos).isPortalAbove ) 
						{
							Int2 old = new Int2( pos.x, pos.y + 1);
							Int2 newPos = new Int2( GetMask(pos).portalAbove.x, GetMask(pos).portalAbove.y -1);
							SetCandyPos( nextPos, newPos );
							SetCandyPos( nextPos, old, true);
						}
						
						SwapElements(pos, nextPos);
					
					}
				}
			}
			if(!cascaded) 
			{
				// Second diagonal. Both paths leave nextPos.x at base + lft when they fail, so
				// subtracting 2*lft always lands on base - lft.
				nextPos.x = nextPos.x - 2*lft;
				if(IsValidIndex(nextPos) && IsMoveable(nextPos) ) 
				{
					GetCandy(nextPos).isMoving = true;
					GetCandy(nextPos).hasMoved = true;
					
						splitterRow[ pos.x ] = ! splitterRow[ pos.x ];
					
					cascaded = true;
					
					if( GetMask(pos).isPortalAbove ) 
					{
						Int2 old = new Int2( pos.x, pos.y + 1);
						Int2 newPos = new Int2( GetMask(pos).portalAbove.x, GetMask(pos).portalAbove.y -1);
						SetCandyPos( nextPos, newPos );
						SetCandyPos( nextPos, old, true);
					}
					
					SwapElements(pos, nextPos);	
				}
			}
		}
		return cascaded;
	}

	/// <summary>
	/// Boundary and fall-through cells never receive candies. Cells flagged isBelowBlocker use the
	/// straight-plus-diagonal fill in CascadeV2; all other cells use Cascade.
	/// </summary>
	private bool CascadeV3(Int2 pos) {
		bool cascaded = false;
		if(GetMask(pos).type != MaskType.Boundary && GetMask(pos).type != MaskType.BoundaryFallThrough) {
			if(GetCandy(pos).isBelowBlocker) {
				cascaded = CascadeV2(pos);
			} else {
				cascaded = Cascade(pos);
			}
		}
		return cascaded;
	}
	

	/// <summary>
	/// Calls fcn on every cell, row by row starting at y = 0 (the exit row), and returns whether
	/// any call returned true. Cells are not skipped after the first true result.
	/// </summary>
	private bool ReArrayFcn(redel fcn) {
		bool cascaded = false;
		for(int j = 0; j < nY; j++) {
			for(int i = 0; i < nX; i++) {
				Int2 searchPos = new Int2(i, j);
				if(fcn(searchPos)) { // loop through function fcn
					cascaded = true;
				}			
			}
		}
		return cascaded;		
	}
	
	/// <summary>
	/// Same as ReArrayFcn but starts at the spawn row (y = nY - 1) and works down toward row 0.
	/// </summary>
	private bool ReArrayFlipFcn(redel fcn) {
		bool cascaded = false;
		for(int j = nY - 1; j > -1; j--) {
			for(int i = 0; i < nX; i++) {
				Int2 searchPos = new Int2(i, j);
				if(fcn(searchPos)) { // loop through function fcn
					cascaded = true;
				}			
			}
		}
		return cascaded;		
	}
	
	/// <summary>
	/// A protected candy loses both protection and its pending destruction. destroySpecial is
	/// cleared whether or not the candy was protected.
	/// </summary>
	void RemoveProtection(Int2 pos) {
		
		if(GetCandy(pos).protectThis) {
			GetCandy(pos).protectThis = false;
			GetCandy(pos).destroyThis = false;
		}
		GetCandy(pos).destroySpecial = false;
	}
	
	/// <summary>
	/// Clears the candy and mask, then marks the top row as spawn points and row 0 as exits. With
	/// nY = 1 the single row only gets spawn points.
	/// </summary>
	private void ResetArray(Int2 pos) {
		GetCandy(pos).ResetProperties();
		GetMask(pos).ResetProperties();		
		
		if(pos.y == nY - 1) {
			GetMask(pos).isSpawnPoint = true;
		} 
		
		else if(pos.y == 0) {
			GetMask(pos).isExit = true;
		}				
	}
	
	private void CascadeFinished(Int2 pos) {
		GetCandy(pos).isMoving = false;
	}
	
	/// <summary>
	/// Full reset of match flags, including lMatch and the nearby-match and nearby-blast flags.
	/// </summary>
	private void UnTagArray(Int2 pos) {
		GetCandy(pos).hMatch = false;
		GetCandy(pos).vMatch = false;
		GetCandy(pos).lMatch = false;
		GetCandy(pos).lMatchSet = false;
		GetCandy(pos).matchNearby = false;
		GetCandy(pos).blastNearby = false;
	}
	
	/// <summary>
	/// Lighter reset than UnTagArray: lMatch, matchNearby and blastNearby are kept.
	/// </summary>
	private void UnTagArrayVH(Int2 pos) {
		GetCandy(pos).vMatch = false;
		GetCandy(pos).hMatch = false;
		GetCandy(pos).lMatchSet = false;
	}
	
	/// <summary>
	/// Counts same-type runs only rightward and upward from pos, so a run is measured from its
	/// leftmost or lowest cell. Example: pos.x = 2, cells 3 and 4 match and cell 5 differs, so hRun
	/// = 3 and MarkHMatch(pos, 3, true) runs. Runs of 2 or less tag nothing.
	/// </summary>
	private bool TagArray(Int2 pos) {
		bool foundMatch = false;
		int hRun = 1;
		int vRun = 1;
		if ( IsValidMatch( pos ) ) {		//! hMatch vMatch

			
			// A cell that already carries the horizontal flag is not re-measured.
			if(!GetCandy(pos).hMatch) {
				bool searchUntilMismatch = true;
				Int2 searchPos = new Int2(pos.x, pos.y);
				searchPos.x++;
				while(searchUntilMismatch && searchPos.x < nX) {
					if(IsValidMatch(searchPos) && GetCandy(pos).type == GetCandy(searchPos).type) {
						hRun++;
					} else {
						searchUntilMismatch = false;
					}
					searchPos.x++;
				}
				if(hRun > 2) {
					foundMatch = true;
					MarkHMatch(pos, hRun, true);
				}
			}
			if(!GetCandy(pos).vMatch) {
				bool searchUntilMismatch = true;
				Int2 searchPos = new Int2(pos.x, pos.y);
				searchPos.y++;
				while(searchUntilMismatch && searchPos.y < nY) {
					if(IsValidMatch(searchPos) && GetCandy(pos).type == GetCandy(searchPos).type) {
						vRun++;
					} else {
						searchUntilMismatch = false;
					}
					searchPos.y++;
				}
				if(vRun > 2) {
					foundMatch = true;
					MarkVMatch(pos, vRun, true);
				}
			}
			// A cell in both a horizontal and a vertical run is flagged as an L or T shape.
			GetCandy(pos).lMatch = (GetCandy(pos).vMatch && GetCandy(pos).hMatch);
		}
		return foundMatch;
	}
	
	/// <summary>
	/// Only plain, wrapped, striped, gobstopper and locked candies with a real colour can match.
	/// Any other modifier, or a None type, is rejected.
	/// </summary>
	private bool IsValidMatch(Int2 pos) {
		bool isValid = false;
		
		if((GetCandy(pos).type) != CandyType.None) {
			switch(GetCandy(pos).modifier) {
				case CandyModifier.None:
					isValid = true;
					break;					
				case CandyModifier.Wrapped:
					isValid = true;
					break;
				case CandyModifier.HStriped:
					isValid = true;
					break;
				case CandyModifier.VStriped:
					isValid = true;
					break;
				case CandyModifier.Gobstopper:
					isValid = true;
					break;
				case CandyModifier.Locked:
					isValid = true;
					break;
			}
		}
		// Boundary masks override the candy check, so nothing on a boundary cell ever matches.
		switch(GetMask(pos).type) {
			case MaskType.Boundary:
				isValid = false;
				break;
			case MaskType.BoundaryFallThrough:
				isValid = false;
				break;
		}
		return isValid;
	}
	
	/// <summary>
	/// Iced cells are skipped entirely here. Returns true only when TriggerCandy reports that its
	/// effect destroyed something.
	/// </summary>
	bool TriggerCandies(Int2 pos) {
		
		bool result = false;
		
		if(!IsIce(pos)) {
		
			// Read as (protected and not hit by a special) or invincible: such candies have their
			// pending destruction cancelled.
			if(GetCandy(pos).protectThis && !GetCandy(pos).destroySpecial || IsInvincible(pos)) {	//! dont destroy invincible candies
				GetCandy(pos).destroyThis = false;
			} 
	
			
			
			else if(GetCandy(pos).destroyThis) {
				GetCandy(pos).protectThis = false;
			
				// Plain candies, bombs and already-triggered candies are only destroyed, never
				// fired again. Because of short-circuiting, TriggerCandy runs only after every
				// exclusion has passed.
				if(
			   	GetCandy(pos).modifier != CandyModifier.None &&
			   	GetCandy(pos).modifier != CandyModifier.SmallBomb &&
					GetCandy(pos).modifier != CandyModifier.BigBomb &&
					GetCandy(pos).modifier != CandyModifier.ColourBombWrapped &&
					GetCandy(pos).modifier != CandyModifier.IceBombTriggered &&
					GetCandy(pos).modifier != CandyModifier.BoardBombTriggered &&
					GetCandy(pos).modifier != CandyModifier.MarshmallowTriggered &&  
					TriggerCandy(pos)) 
				{
				
					result = true;
				}
					
			}
		}
		return result;
	}
	
	/// <summary>
	/// First switch runs the modifier's effect; second switch then rewrites the modifier. For every
	/// modifier not listed there (e.g. striped, colour bomb, liquorice), the default case clears it
	/// to None.
	/// </summary>
	bool TriggerCandy(Int2 pos) {
		
		bool destroyedSomething = false;
		
		switch(GetCandy(pos).modifier) {
			
			case CandyModifier.VStriped:
				
				if(ColumnBlast(pos)) {
				 	destroyedSomething = true; 
				}
				
				level.SpecialCandyRemoved(0, -1);
				// Each sound is throttled: it plays only once its next-allowed time has passed,
				// and that time is pushed forward by its duration.
				if(Time.time > SFXnextCollection) {
					if(PlayerProfile.soundVolume > 0) {
						SFXnextCollection = Time.time + SFXdurationCollection;
						FXSoundManager.Instance.PlaySound("pu_collection", GetCandy(pos).deathDelay + 0.25F);
					}
				}
				if(Time.time > SFXnextStriped) {
					if(PlayerProfile.soundVolume > 0) {
						SFXnextStriped = Time.time + SFXdurationStriped;
						FXSoundManager.Instance.PlaySound("pu_striped");
					}
				}
							
				ColumnBlastFX(pos);
				
				break;
			case CandyModifier.HStriped:
				if(RowBlast(pos)) {
					destroyedSomething = true;
				}
				
				level.SpecialCandyRemoved(0, -1);
				if(Time.time > SFXnextCollection) {
					if(PlayerProfile.soundVolume > 0) {
						SFXnextCollection = Time.time + SFXdurationCollection;
						FXSoundManager.Instance.PlaySound("pu_collection", GetCandy(pos).deathDelay + 0.25F);
					}
				}
				if(Time.time > SFXnextStriped) {
					if(PlayerProfile.soundVolume > 0) {
						SFXnextStriped = Time.time + SFXdurationStriped;
						FXSoundManager.Instance.PlaySound("pu_striped");
					}
				}
				RowBlastFX(pos);
				break;
			case CandyModifier.Wrapped:
				if(SquareBlast(pos, 1)) {
				 	destroyedSomething = true; 
				}
				// A wrapped candy survives its first blast. It is kept alive here, and the second
				// switch turns it into a SmallBomb.
				GetCandy(pos).destroyThis = false;
				GetCandy(pos).protectThis = true;	
				
				if( Time.time > SFXnextPopping ) {
					if( PlayerProfile.soundVolume > 0 ) {
						SFXnextPopping = Time.time + SFXdurationPopping;
						FXSoundManager.Instance.PlaySound("pu_popping");
					}
				}
				
				level.SpecialCandyRemoved(1, -1);
				if(Time.time > SFXnextCollection) {
					if(PlayerProfile.soundVolume > 0) {
						SFXnextCollection = Time.time + SFXdurationCollection;
						FXSoundManager.Instance.PlaySound("pu_collection", GetCandy(pos).deathDelay + 0.25F);
					}
				}
				break;
			// The modifier changes right here, so the second switch sees IceBombTriggered and
			// leaves it alone. BoardBomb follows the same pattern.
			case CandyModifier.IceBomb:
				GetCandy(pos).modifier = CandyModifier.IceBombTriggered;
				CreateCandyModel(pos, 0);
				GetCandy(pos).destroyThis = false;
				GetCandy(pos).protectThis = true;
				
				break;
			case CandyModifier.BoardBomb:
				GetCandy(pos).modifier = CandyModifier.BoardBombTriggered;
				CreateCandyModel(pos, 0);
				GetCandy(pos).destroyThis = false;
				GetCandy(pos).protectThis = true;
				
				break;
			case CandyModifier.MarshmallowTriggered:
				GetCandy(pos).destroyThis = false;
				GetCandy(pos).protectThis = true;
				
				break;
			// Picks the majority colour as the target and stores the bomb's cell before
			// ColourBombBlast sweeps every cell of the board.
			case CandyModifier.ColourBomb:
				SetMajorityTarget();
				colourBombPos = new Int2(pos.x, pos.y);
				PlayCBombAnim(targetType, true);
				if(ReArrayFcn(ColourBombBlast)) {
					destroyedSomething = true;
				}
				level.SpecialCandyRemoved(2, -1);
				if(Time.time > SFXnextCollection) {
					if(PlayerProfile.soundVolume > 0) {
						SFXnextCollection = Time.time + SFXdurationCollection;
						FXSoundManager.Instance.PlaySound("pu_collection", GetCandy(pos).deathDelay + 0.25F);
					}
				}
				break;
			case CandyModifier.Gobstopper:
				break;
			case CandyModifier.Locked:
				destroyedSomething = false;	//! lock candy should not do antyhing specail
				break;
			case CandyModifier.Liquorice:
				destroyedSomething = true;
				break;
			case CandyModifier.Marshmallow:
				destroyedSomething = true;
				break;
			case CandyModifier.Meringe: break;
			
			case CandyModifier.Meringe2: break;
			
			case CandyModifier.Meringe3: break;
			case CandyModifier.SugarCube: break;
				
			// On an unfrozen cookie the extra 0.5 s delays its removal, leaving time for the
			// opening effect.
			case CandyModifier.FortuneCookie:
				if(!IsIce(pos)) {
					GetCandy(pos).deathDelay += 0.5f;
				}
				FortuneCookieOpened(pos);
				break;
				
			// An unfrozen container loses its colour and is destroyed 1.5 s later than planned.
			// CostumeContainerOpened builds its animation from that longer delay.
			case CandyModifier.CostumeContainer:
				if(!IsIce(pos)) {
					GetCandy(pos).type = CandyType.None;
					GetCandy(pos).destroyThis = true;
					GetCandy(pos).protectThis = false;
					GetCandy(pos).deathDelay += 1.5f;
				}
				CostumeContainerOpened(pos);
				break;
			default:
				break;
		}
		
		switch(GetCandy(pos).modifier) {
			case CandyModifier.Wrapped:
				UnFreeze(pos);
				GetCandy(pos).modifier = CandyModifier.SmallBomb;
				CreateCandyModel(pos, 0);
				break;
			case CandyModifier.IceBomb:
				UnFreeze(pos);
				GetCandy(pos).modifier = CandyModifier.IceBombTriggered;
				CreateCandyModel(pos, 0.0f);
				break;
			case CandyModifier.IceBombTriggered:	//! ice bombs dont trigger instantly
				break;
			case CandyModifier.BoardBomb:
				UnFreeze(pos);
				GetCandy(pos).modifier = CandyModifier.BoardBombTriggered;
				CreateCandyModel(pos, 0.0f);
				break;
			case CandyModifier.Marshmallow:
				UnFreeze(pos);
				GetCandy(pos).modifier = CandyModifier.MarshmallowTriggered;
				CreateCandyModel(pos, 0.0f);
				break;
			case CandyModifier.BoardBombTriggered:
				break;
			case CandyModifier.MarshmallowTriggered:
				break;
			case CandyModifier.Locked:					//! lock candies dont trigger instatnly
				break;
			case CandyModifier.PawPrint:
				break;
			case CandyModifier.Meringe: 
				break;
				
			case CandyModifier.Meringe2: 
				break;
				
			case CandyModifier.Meringe3: 
				break;
				
			case CandyModifier.SugarCube: 
				break;
			case CandyModifier.Gobstopper:
				break;
			default:
				GetCandy(pos).modifier = CandyModifier.None;
				break;
		}
		return destroyedSomething;
	}
	/// <summary>
	/// On an iced cell the hit only breaks the ice and the container stays. Otherwise it spawns the
	/// costume model, schedules its flight, hide and self-destruct timings, advances costume
	/// progress, empties the cell and starts a cascade.
	/// </summary>
	void CostumeContainerOpened(Int2 pos) 
	{
		
		if(IsIce(pos)) 
		{
			
			UnFreeze(pos);
			GetCandy(pos).destroyThis = false;
			GetCandy(pos).destroySpecial = false;
			
		}
		else 
		{

			// Blocks the next move until the whole present animation has finished.
			SetNextMoveToAt( Time.time + (GetCandy(pos).deathDelay + 2.5f) );
			
			Vector3 newPos = IndexToWorld(pos);
			newPos.z = -0.077f;
			
			// Screen-pixel destination of the flying costume, with a separate point for landscape;
			// UI.PixelToWorld converts it to world space.
			Vector3 endPos2 = new Vector3(40.0f, 75.0f, -0.5f);
			if( Screen.width > Screen.height ) {
				endPos2 = new Vector3(110.0f, 15.0f, -0.5f);
			}
			Vector3 endPos1 = UI.PixelToWorld( endPos2 );

			GameObject costume = Instantiate( costumeModels[ PlayerProfile.GetCostumeModelIndex() ], newPos, Quaternion.Euler(90.0f, 180.0f, 0.0f) ) as GameObject;
			PolyTrailMoveTo pt = costume.GetComponent<PolyTrailMoveTo>();
			BouncePopAnimation popAnim = costume.GetComponent<BouncePopAnimation>();
			AutoDestruct autoDestruct = costume.GetComponent<AutoDestruct>();
			
			GiftBoxAnimation giftBoxAnim = GetCandy(pos).obj.GetComponentInChildren<GiftBoxAnimation>() as GiftBoxAnimation;
			// Equals deathDelay - 1.0, clamped to be non-negative. Example: deathDelay 0.3 + the
			// 1.5 added in TriggerCandy = 1.8, which gives 0.8 s.
			float delayTimeStart = ( Mathf.Clamp( GetCandy(pos).deathDelay + 0.3f - 1.3f, 0, 10000 ) ); // rationing out the animation properly
			
			if( pt ) {
				pt.landscapeFlip = true;
				pt.SetTarget( endPos1, Time.time + 0.5f + delayTimeStart );
			}
			
			if( popAnim ) {
				popAnim.delay = delayTimeStart;
				popAnim.InvokeHide( 1.75f + delayTimeStart );
			}
			
			if( autoDestruct ) {
				autoDestruct.duration =  2.35f + delayTimeStart;
				autoDestruct.enabled = true;
			}
			
			if( giftBoxAnim ) {
				giftBoxAnim.Invoke( "Play", delayTimeStart - 0.3f );
			}
			
			PlayerProfile.CostumeCollected();
			
			// At a progress of 3 the signpost spins, and the tutorial is shown once while the
			// costume has never been watched. The tutorial runs through Invoke by method name, so
			// renaming SignpostTutorial breaks it.
			if( PlayerProfile.costumeProgress == 3 ) {
				inGameButtons.Invoke( "SpinSignpost2", 2.5f + delayTimeStart );
				if( PlayerProfile.hasWatchedCostume < 1 ) {
					Invoke( "SignpostTutorial", 3.25f + delayTimeStart );
					PlayerProfile.WatchedCostume( true );
				}
			} else {
				inGameButtons.Invoke( "UpdateSignpost", 2 + delayTimeStart );
			}
			
			// Emptying the cell before StartCascade lets the cascade pass refill it.
			GetCandy(pos).modifier = CandyModifier.EmptyCell;
			StartCascade();
			
			if( PlayerProfile.soundVolume > 0 ) {
				FXSoundManager.Instance.PlaySound("pu_open_present", delayTimeStart + 0.4f);
			}
		}
	}
	
	/// <summary>
	/// Lowers the costume button's z in both orientations and locks input for tutorial 13.
	/// EndSignpostTutorial must undo the z change by exactly one step.
	/// </summary>
	private void SignpostTutorial() {
		
		SetInputMode( InputMode.PreGame );
		UIElement uiElement = inGameButtons.costumePowerUpButton.gameObject.GetComponent<UIElement>();
		uiElement.screenPos.z--;
		uiElement.landscapeScreenPos.z--;
		uiElement.UpdateUI();
		tutorial.PlayTutorial( 13 );
	}
	
	/// <summary>
	/// Reverses SignpostTutorial: restores default input and raises the button's z back by one.
	/// </summary>
	public void EndSignpostTutorial() {
		
		SetInputMode( InputMode.Default );
		UIElement uiElement = inGameButtons.costumePowerUpButton.gameObject.GetComponent<UIElement>();
		uiElement.screenPos.z++;
		uiElement.landscapeScreenPos.z++;
		uiElement.UpdateUI();
	}
	
	/// <summary>
	/// Iced cookies only lose their ice. Otherwise the reward is granted and every effect is timed
	/// from the cookie's deathDelay: particles and popup at +0.5 s, popup hidden at +1.75 s,
	/// message UI at +2.0 s, moves blocked until +1.85 s.
	/// </summary>
	void FortuneCookieOpened(Int2 pos) {
		
		if(IsIce(pos)) {
			UnFreeze(pos);
			GetCandy(pos).destroyThis = false;
			GetCandy(pos).destroySpecial = false;
			
		} 
		
		else {
			
			PlayerProfile.FortuneCookieOpened();
			SetNextMoveToAt( Time.time + (GetCandy(pos).deathDelay + 1.85f) );
			Vector3 newPos = IndexToWorld(pos);
			newPos.z -= 0.2f;
			GameObject fx = Instantiate(fortuneCookieFX, newPos, Quaternion.identity) as GameObject;
			fx.particleSystem.startDelay = GetCandy(pos).deathDelay + 0.5f ;
			fx.particleSystem.Play();
			 
			fx.transform.GetChild(0).gameObject.SetActive(false);
			
			fx.transform.GetChild(0).GetComponent<BouncePopAnimationLossy>().delay = 0;
			fx.transform.GetChild(0).GetComponent<BouncePopAnimationLossy>().InvokePlay(GetCandy(pos).deathDelay + 0.5f);
			fx.transform.GetChild(0).GetComponent<BouncePopAnimationLossy>().InvokeHide(GetCandy(pos).deathDelay+1.75f);
			
			fx.transform.GetChild(1).particleSystem.startDelay = (GetCandy(pos).deathDelay+0.5f);
			fx.transform.GetChild(1).particleSystem.Play();		
						
			
			inGameButtons.InvokeFortuneCookie( GetCandy(pos).deathDelay + 2.0f  );	
			// Nudges the surrounding candies 0.25 s after the cookie's death delay.
			CookieBlast(pos, GetCandy(pos).deathDelay + 0.25f);
			PlayerProfile.AddReward( PlayerProfile.GetCookieReward() );
			
			if(PlayerProfile.soundVolume > 0) {
				FXSoundManager.Instance.PlaySound("pu_fortune_cookie", GetCandy(pos).deathDelay + 0.5f);
				FXSoundManager.Instance.PlaySound("pu_fortune_message", GetCandy(pos).deathDelay + 2.125f);
			}
		}
	}
	
	

	
	/// <summary>
	/// Gives nearby candies a short spring kick toward blastPos; bots skip it. Candies are anchored
	/// first, and bombTriggered is set for the rest of the turn logic.
	/// </summary>
	void CookieBlast(Int2 blastPos, float delay) {
		if(isBot) {
			return;
		}
		ArrayFcn(AnchorCandies);
		bombTriggered = true;
		Int2 pos = new Int2(-1, -1);

		for(int j = 0; j < nY; j++) {
			for(int i = 0; i < nX; i++) {
				pos.x = i;
				pos.y = j;
				if(IsMoveable(pos) && GetTranslator(pos)) {
					float timeScale = -2.50f;
					float ampl2 = -0.65f;
					float span = 0.9f;
					
					Vector3 dir = IndexToWorld(pos) - IndexToWorld(blastPos);
					float magn = dir.magnitude;
					dir = magn > 0 ? dir.normalized : dir;
					// Gaussian falloff: magnitude 0.65 * exp(-d² / 0.81) along the unit direction,
					// and the negative amplitude points it toward the blast. Example: d = 1 gives
					// about 0.19.
					Vector3 perturbUD = ampl2 * dir * Mathf.Exp(-Mathf.Pow(magn, 2.0f) / Mathf.Pow(span, 2.0f));
					// Cells closer than about 1.62 units pass this threshold. The blast cell
					// itself has zero direction and is skipped.
					if(perturbUD.magnitude > 0.025f) {
						GetTranslator(pos).SetSpringTightness(1.0f);
						// The start time is delay - d / 2.5, so farther candies are scheduled
						// earlier. Example: d = 1 starts 0.4 s before delay.
						GetTranslator(pos).AddVelocity(perturbUD, magn / timeScale + delay);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Uses waveDelay 0, so the delay is picked from the row.
	/// </summary>
	bool ColumnBlast(Int2 pos, bool bypassStripeBlockers=false) {
		return ColumnBlast(pos, 0, bypassStripeBlockers);
	}
	/// <summary>
	/// Tags the striped candy's column for destruction, spreading up from pos (pos itself included)
	/// and down from the row below. Each direction stops at the first stripe-stopping cell unless
	/// bypassStripeBlockers is set. Returns true if any tagged cell counted as destroyed by a
	/// special candy.
	/// </summary>
	bool ColumnBlast(Int2 pos, float waveDelay, bool bypassStripeBlockers=false, float extraDelay=0) {
		wasVStripeFired = true;
		bool destroyedSomething = false;
		Int2 nextPos = new Int2(pos.x, pos.y);
		if(waveDelay <= 0) {
			// Rows in the outer quarters use a faster wave. Example with nY = 9: rows 0-2 and 7-8
			// get 0.08 s per row, rows 3-6 get 0.15 s.
			waveDelay = (pos.y < nY * 0.25f || pos.y > nY * 0.75) ? 0.08f : 0.15f;
		}
		// Invalid cells are skipped without stopping the wave; only a stopper ends it.
		for(int i = pos.y; i < nY; i++) {		
			nextPos.y = i ;

			if(IsValidIndex(nextPos)) {
				if(!CanStopStripes(nextPos) || bypassStripeBlockers) { // stripe candy destroy tag
					if(GetCandy(nextPos).modifier == CandyModifier.PawPrint) {
						wasChocolateCleared = true;
					}
					
					GetCandy(nextPos).destroyThis = true;
					// Delay grows with distance from pos, so the column clears as a wave moving
					// outward.
					GetCandy(nextPos).deathDelay = waveDelay * Mathf.Abs(nextPos.y - pos.y);
					
					if(DestroyedBySpecialCandy(nextPos)) {
						destroyedSomething = true;
					}
				} else {
					// The stopping cell is still destroyed 0.2 s ahead of its place in the wave
					// unless it is invincible, and a moveable one is bounced away from the blast.
					if(!IsInvincible(nextPos)) {
						GetCandy(nextPos).destroyThis = true;
						GetCandy(nextPos).deathDelay = (waveDelay * Mathf.Abs(nextPos.y - pos.y)) - 0.2f;
						
						if(DestroyedBySpecialCandy(nextPos)) {
							destroyedSomething = true;
						}
					}
					if(IsMoveable(nextPos)) {
						GetTranslator(nextPos).SetSpringTightness(2.0f);
						GetTranslator(nextPos).AddVelocity(new Vector3(0.0f, +0.75f , 0.0f), waveDelay * Mathf.Abs(nextPos.y - pos.y) + extraDelay); //! stripe bounce
					}
					break; // stop func
				}
			}
		}
		
		// Downward half of the wave, mirroring the upward loop with a downward bounce.
		for(int i = pos.y - 1; i > -1; i--) {
			nextPos.y = i ;
			
			if(IsValidIndex(nextPos)) {
				if(!CanStopStripes(nextPos) || bypassStripeBlockers) { // stripe candy destroy tag
					if(GetCandy(nextPos).modifier == CandyModifier.PawPrint) {
						wasChocolateCleared = true;
					}
					
					GetCandy(nextPos).destroyThis = true;
					GetCandy(nextPos).deathDelay = waveDelay * Mathf.Abs(nextPos.y - pos.y);
					
					if(DestroyedBySpecialCandy(nextPos)) {
						destroyedSomething = true;
					}
				} else {
					if(!IsInvincible(nextPos)) {
						GetCandy(nextPos).destroyThis = true;
						GetCandy(nextPos).deathDelay = (waveDelay * Mathf.Abs(nextPos.y - pos.y)) - 0.2f;
						
						if(DestroyedBySpecialCandy(nextPos)) {
							destroyedSomething = true;
						}
					}
					if(IsMoveable(nextPos)) {
						GetTranslator(nextPos).SetSpringTightness(2.0f);
						GetTranslator(nextPos).AddVelocity(new Vector3(0.0f, -0.75f , 0.0f), waveDelay * Mathf.Abs(nextPos.y - pos.y) + extraDelay);
					}
					break; // stop func
				}
			}
		}
		// Holds the next move for one second after the blast.
		SetNextMoveToAt( Time.time + 1.0f );
		return destroyedSomething;
	}
	
	/// <summary>
	/// Shows the stripe visually; bots skip it. Two flame jets leave the cell, each stopping where
	/// ColumnBlast's wave stops, with a hit flash at each stopper timed by stripeSpeed.
	/// </summary>
	void ColumnBlastFX(Int2 pos) {
		if(isBot) {
			return;
		}
		Vector3 offset = new Vector3(0, 0, -0.05f);
		GameObject fxBousUp = (GameObject) Instantiate(flameJet, IndexToWorld(pos) + offset, Quaternion.Euler(0, 0, 0));
		GameObject fxBousDown = (GameObject) Instantiate(flameJet, IndexToWorld(pos) + offset, Quaternion.Euler(0, 0, 180));
		
		int tPos = pos.y;
		// Scans one past the top row. With no stopper, tPos ends at nY, one cell beyond the board,
		// so the jet runs off the edge.
		for(int i = pos.y + 1; i < nY+1; i++) {
			Int2 pos2 = new Int2(pos.x, i);
			if(IsValidIndex(pos2) && CanStopStripes(pos2)) {
				
				
				Int2 pos3 = new Int2(pos.x, tPos);
				Vector3 newPos3 = IndexToWorld(pos3);
				newPos3.y += 0.05f;
				GameObject fxHitUp = (GameObject) Instantiate(flameJetHit, newPos3 + offset, Quaternion.Euler(0, 0, 0));
				// tPos is the cell just below the stopper. Example: pos.y = 4 and a stopper at y =
				// 7 give tPos = 6 and a delay of 1 / stripeSpeed.
				fxHitUp.particleSystem.startDelay = ((tPos - (1)) - (pos.y)) * (1 / stripeSpeed);	//! matched
				fxHitUp.particleSystem.Play();
				break;
			}
			tPos = i;
		}
		int tPos2 = pos.y;
		// Mirror scan downward. With no stopper, tPos2 ends at -1, below row 0.
		for(int i = pos.y - 1; i > -2; i--) {
			Int2 pos2 = new Int2(pos.x, i);
			if(IsValidIndex(pos2) && CanStopStripes(pos2)) {
				
				
				Int2 pos3 = new Int2(pos.x, tPos2);
				Vector3 newPos3 = IndexToWorld(pos3);
				newPos3.y -= 0.05f;
				GameObject fxHitDown = (GameObject) Instantiate(flameJetHit, newPos3 + offset, Quaternion.Euler(0, 0, 0));
				fxHitDown.particleSystem.startDelay = ((pos.y) - (tPos2)) * (1 / stripeSpeed);		//! matched
				fxHitDown.particleSystem.Play();
				break;
			}
			tPos2 = i;
		}
		
		// flamePos is the lower end and flamePos2 the upper end. The jet rotated 0 is sent to the
		// lower one and the jet rotated 180 to the upper one.
		Int2 flamePos = new Int2(pos.x, tPos2);
		Int2 flamePos2 = new Int2(pos.x, tPos);
		
		Vector3 flamePosWorld = IndexToWorld(flamePos);
		Vector3 flamePosWorld2 = IndexToWorld(flamePos2);
		
		flamePosWorld.y -= 0.05f;
		flamePosWorld2.y +=0.05f;
			
		// Each jet's travel time is its distance in rows divided by stripeSpeed, so the jet
		// reaches the end of the wave when the hit flash fires.
		float time1 = ((pos.y - tPos2)/stripeSpeed);
		float time2 = ((tPos-1 - pos.y)/stripeSpeed);
			
			
		fxBousUp.GetComponent<PolyTrailMoveTo>().duration = time1;
		fxBousDown.GetComponent<PolyTrailMoveTo>().duration = time2;

		
		fxBousUp.GetComponent<PolyTrailMoveTo>().SetTarget(flamePosWorld, Time.time);
		
		fxBousDown.GetComponent<PolyTrailMoveTo>().SetTarget(flamePosWorld2, Time.time);
		fxBousUp.GetComponent<PolyTrailMoveTo>().ignoreX = true;
		fxBousDown.GetComponent<PolyTrailMoveTo>().ignoreX = true;
		
		// Opposite x wobbles on the two jets. ignoreX above keeps the move along the column's y
		// axis.
		fxBousUp.GetComponent<SineTranslate>().duration = time1;
		fxBousUp.GetComponent<SineTranslate>().amplitude = new Vector3(0.03f, 0.0f, 0.0f);
		fxBousUp.GetComponent<SineTranslate>().Play();
		
		fxBousDown.GetComponent<SineTranslate>().duration = time2;
		fxBousDown.GetComponent<SineTranslate>().amplitude = new Vector3(-0.03f, 0.0f, 0.0f);
		fxBousDown.GetComponent<SineTranslate>().Play();
		
	}
	
	void ColumnBlastFX2(Int2 pos) {
		if(isBot) {
			return;
		}
	}
}
