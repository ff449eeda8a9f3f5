/*
 * Board generation and swap resolution for the match-3 grid. RandomizeArray seeds Unity's random
 * generator, assigns a random colour to every changeable cell, and ArrBreakMatches then recolours
 * cells until no ready-made runs of three remain. It also records each resulting colour as the
 * cell's seed type. CheckSpecialSwap tests, and when asked applies, the effect of swapping two
 * special candies held in the shared selected and swap fields. It hands the work to per-cell
 * callbacks such as ColourBombBlast, which read shared fields (targetType, colourBombPos,
 * splitter) that must be set before each pass. SwapElements and the Mark*Match helpers move
 * candies and flag runs for destruction.
 */
using UnityEngine;
using System;

public partial class Match3 : MonoBehaviour
{
	public void RandomizeArray()
	{
		// Default entry point: seeds from debugSeed and draws from all six colours that
		// RandomizeCandy can produce.
		RandomizeArray(debugSeed, 6);
	}
	
	public void RandomizeArray(int seed, int nColours)
	{
		// Operator precedence groups this as isBot || slowBot || (useRandomSeed && !isTutorial),
		// so bots always get the fixed seed, while human play gets it only with useRandomSeed set
		// outside the tutorial. Every other case reseeds from the clock.
		if(isBot || slowBot || useRandomSeed && !isTutorial)
			UnityEngine.Random.seed = seed;
		else
			RemoveSeed();
		
		// The seed is stored even when the clock seed was used instead, so trueSeed can differ
		// from the generator's actual seed.
		trueSeed = seed;
		nRandomColours = nColours;
		// nRandomColours must be set before this pass, because RandomizeCandy reads it for each
		// cell.
		ArrayFcn(RandomizeCandy);
	}
	
	void RemoveSeed()
	{
		// Whole seconds since the Unix epoch are cast to int, so two calls within the same second
		// give the same seed.
		DateTime epoch = new DateTime(1970, 1, 1);
		DateTime now = DateTime.UtcNow;
		
		TimeSpan span = now.Subtract(epoch);
		UnityEngine.Random.seed = (int)span.TotalSeconds;
	}
	
	/// <summary>
	/// Copies the current colour into seedType, but only for cells that randomisation is allowed to
	/// touch.
	/// </summary>
	void StoreStableSeed(Int2 pos)
	{
		if(CanRandomizeCandy(pos))
		{
			GetCandy(pos).seedType = GetCandy(pos).type;
		}
	}
	
	/// <summary>
	/// Returns false for blocker, collectable and wildcard-style modifiers, whose colour must stay
	/// fixed. Meringe blocks only when the cell has no colour; modifiers not listed here, such as
	/// None or the striped ones, allow a change.
	/// </summary>
	public bool CanChangeCandyType(Int2 pos)
	{
		bool result = true;
		
		switch(GetCandy(pos).modifier)
		{
		case CandyModifier.Ingredient:
			result = false;
			break;
		case CandyModifier.Wildcard:
			result = false;
			break;
		case CandyModifier.Egg:
			result = false;
			break;
		case CandyModifier.Collectable:
			result = false;
			break;
		case CandyModifier.Collectable2:
			result = false;
			break;
		case CandyModifier.Meringe:
			if(GetCandy(pos).type == CandyType.None)
				result = false;
			break;
		case CandyModifier.Meringe2:
			result = false;
			break;
		case CandyModifier.Meringe3:
			result = false;
			break;
		case CandyModifier.SugarCube:
			result = false;
			break;
		case CandyModifier.MetalWall:
			result = false;
			break;
		}
		
		return result;
	}
	
	/// <summary>
	/// Adds the per-cell overrideSeed flag on top of the modifier rules, so a designer-placed
	/// colour survives both randomising and match breaking.
	/// </summary>
	public bool CanRandomizeCandy(Int2 pos)
	{
		bool result = CanChangeCandyType(pos);
		
		if(GetCandy(pos).overrideSeed)
			result = false;
		
		return result;
	}
	
	void RandomizeCandy(Int2 pos)
	{
		if(CanRandomizeCandy(pos))
		{
			// Unity's integer Range excludes the maximum, so with nRandomColours 4 the index is 0
			// to 3 and only Red, Yellow, Green and Blue appear. Values above 6 can draw indices
			// with no case, leaving the type unchanged.
			int index = UnityEngine.Random.Range(0, nRandomColours);
			
			switch(index)
			{
			case 0:
				{
					GetCandy(pos).type = CandyType.Red;
					break;
				}
			case 1:
				{
					GetCandy(pos).type = CandyType.Yellow;
					break;
				}
			case 2:
				{
					GetCandy(pos).type = CandyType.Green;
					break;
				}
			case 3:
				{
					GetCandy(pos).type = CandyType.Blue;
					break;
				}
			case 4:
				{
					GetCandy(pos).type = CandyType.Orange;
					break;
				}
			case 5:
				{
					GetCandy(pos).type = CandyType.Purple;
					break;
				}
			}
		}
	}
	
	public void ArrBreakMatches()
	{
		bool result = true;
		int nLoops = 0;
		// The first ReArrayFcn call happens in the increment clause, after one empty pass with
		// result preset to true. The loop repeats while a pass returns true and stops after at
		// most 1000 calls, so a board that keeps producing matches still ends.
		for(;result && nLoops < 1000; nLoops++, result = ReArrayFcn(BreakMatches));
		// Runs once the board is final, so seedType holds the match-free colours rather than the
		// first random draw.
		ArrayFcn(StoreStableSeed);
	}
	
	bool BreakMatches(Int2 pos)
	{
		bool result = false;
		Int2 nextPos = new Int2(pos.x, pos.y);
		
		nextPos.x++;
		
		// Only cells that can take part in a match are examined. A protected cell returns false at
		// once, so it is never recoloured and never keeps the loop going.
		if(IsValidMatch(pos))
		{
			if(!CanRandomizeCandy(pos))
			{
				return false;
			}
			
			//check every run of three cells through this cell
			int nMatches = 0;
			// Each loop counts how many of three consecutive cells share pos's colour, including
			// pos itself at i = 0. This one covers pos, pos+1 and pos+2 along x; for example, Red
			// at x = 2, 3 and 4 gives a count of 3.
			for(int i = 0; i < 3; i++)
			{
				//check horizontal match
				nextPos.x = pos.x + i;
				nextPos.y = pos.y;
				
				if(IsValidIndex(nextPos) && IsValidMatch(nextPos) && GetCandy(pos).type == GetCandy(nextPos).type)
				{
					nMatches ++;
				}
			}
			// Only the cell at pos is recoloured, and the method returns straight away, so one
			// call fixes at most one cell. Later passes catch any run the new colour creates.
			if(nMatches >= 3)
			{
				GetCandy(pos).type = GetNewType(GetCandy(pos).type);
				return true;
			}
			
			nMatches = 0;
			// This window runs leftward, covering x-2 to x, so pos is the right end of the run.
			for(int i = 0; i < 3; i++)
			{
				//check horizontal match
				nextPos.x = pos.x - i;
				nextPos.y = pos.y;
				
				if(IsValidIndex(nextPos) && IsValidMatch(nextPos) && GetCandy(pos).type == GetCandy(nextPos).type)
				{
					nMatches ++;
				}
			}
			if(nMatches >= 3)
			{
				GetCandy(pos).type = GetNewType(GetCandy(pos).type);
				return true;
			}
			
			nMatches = 0;
			// This window covers x-1 to x+1, with pos in the middle. Together with the two before
			// it, every horizontal run of three that includes pos is checked.
			for(int i = 0; i < 3; i++)
			{
				//check horizontal match
				nextPos.x = pos.x - 1 + i;
				nextPos.y = pos.y;
				
				if(IsValidIndex(nextPos) && IsValidMatch(nextPos) && GetCandy(pos).type == GetCandy(nextPos).type)
				{
					nMatches ++;
				}
			}
			if(nMatches >= 3)
			{
				GetCandy(pos).type = GetNewType(GetCandy(pos).type);
				return true;
			}
			
			nMatches = 0;
			// The same three windows follow along y: upward from pos, downward to pos, and centred
			// on pos.
			for(int i = 0; i < 3; i++)
			{
				//check vertical match
				nextPos.x = pos.x;
				nextPos.y = pos.y + i;
				
				if(IsValidIndex(nextPos) && IsValidMatch(nextPos) && GetCandy(pos).type == GetCandy(nextPos).type)
				{
					nMatches ++;
				}
			}
			if(nMatches >= 3)
			{
				GetCandy(pos).type = GetNewType(GetCandy(pos).type);
				return true;
			}
			
			
			nMatches = 0;
			for(int i = 0; i < 3; i++)
			{
				//check vertical match
				nextPos.x = pos.x;
				nextPos.y = pos.y - i;
				
				if(IsValidIndex(nextPos) && IsValidMatch(nextPos) && GetCandy(pos).type == GetCandy(nextPos).type)
				{
					nMatches ++;
				}
			}
			if(nMatches >= 3)
			{
				GetCandy(pos).type = GetNewType(GetCandy(pos).type);
				return true;
			}
			
			nMatches = 0;
			for(int i = 0; i < 3; i++)
			{
				//check vertical match
				nextPos.x = pos.x;
				nextPos.y = pos.y - 1 + i;
				
				if(IsValidIndex(nextPos) && IsValidMatch(nextPos) && GetCandy(pos).type == GetCandy(nextPos).type)
				{
					nMatches ++;
				}
			}
			if(nMatches >= 3)
			{
				GetCandy(pos).type = GetNewType(GetCandy(pos).type);
				return true;
			}
		}
		
		
		// Reached only when no window held three of a kind, so result stays false.
		return result;
	}
	
	CandyType GetNewType(CandyType type)
	{
		// Colours are handled as indices through TypeToIndex and IndexToType. Any nRandomColours
		// other than 3 to 6 falls through the switch and returns the same type.
		int typeIndex = TypeToIndex(type);
		
		switch(nRandomColours)
		{
		case 6:
			typeIndex = TypeToIndex(type) + 1;
			// With 6 or 5 colours the index steps up by one and wraps. For example, with 5 colours
			// index 4 becomes 5, which is above 4, so it resets to 0.
			if(typeIndex > nRandomColours -1)
				typeIndex = 0;
			break;
			
		case 5:
			typeIndex = TypeToIndex(type) + 1;
			if(typeIndex > nRandomColours -1)
				typeIndex = 0;
			break;
		case 4:
			// With 4 colours the cycle is 0 to 2 to 3 to 4 and back to 0, and any other index,
			// including 1, maps to 0.
			switch(typeIndex)
			{
			case 0:
				typeIndex = 2; break;
			case 2:
				typeIndex = 3; break;
			case 3:
				typeIndex = 4; break;
			case 4:
				typeIndex = 0; break;
			default:
				typeIndex = 0; break;
			}
			break;
		case 3:
			// With 3 colours the cycle is 0 to 2 to 3 and back to 0, and any other index maps to
			// 0.
			switch(typeIndex)
			{
			case 0:
				typeIndex = 2; break;
			case 2:
				typeIndex = 3; break;
			case 3:
				typeIndex = 0; break;
			default:
				typeIndex = 0; break;
			}
			break;
		}
		
		
		CandyType newType = IndexToType(typeIndex);
		
		return newType;
	}
	
	CandyModifier GetNewModifier(CandyModifier modifier)
	{
		// Steps each listed modifier to the next one in a fixed ring that ends back at None. Any
		// modifier not listed, such as Wildcard or MetalWall, also yields None.
		CandyModifier result = CandyModifier.None;
		
		switch(modifier)
		{
		case CandyModifier.None:
			result = CandyModifier.VStriped;
			break;
		case CandyModifier.VStriped:
			result = CandyModifier.HStriped;
			break;
		case CandyModifier.HStriped:
			result = CandyModifier.Wrapped;
			break;
		case CandyModifier.Wrapped:
			result = CandyModifier.ColourBomb;
			break;
		case CandyModifier.ColourBomb:
			result = CandyModifier.Gobstopper;
			break;
		case CandyModifier.Gobstopper:
			result = CandyModifier.Locked;
			break;
		case CandyModifier.Locked:
			result = CandyModifier.Ingredient;
			break;
		case CandyModifier.Ingredient:
			result = CandyModifier.Collectable;
			break;
		case CandyModifier.Collectable:
			result = CandyModifier.Collectable2;
			break;
		case CandyModifier.Collectable2:
			result = CandyModifier.Meringe;
			break;
		case CandyModifier.Meringe:
			result = CandyModifier.PawPrint;
			break;
		case CandyModifier.PawPrint:
			result = CandyModifier.Liquorice;
			break;
		case CandyModifier.Liquorice:
			result = CandyModifier.None;
			break;
		}
		
		return result;
	}
	
	/// <summary>
	/// The first pair in this else-if chain that matches wins, so the order of the branches decides
	/// combined effects. With makeChanges false, most branches only report true without changing
	/// anything. The wildcard branches differ: they start their bounce animation either way.
	/// </summary>
	bool CheckSpecialSwap(bool makeChanges)
	{
		bool result = false;
		
		// Both swap endpoints must be on the board before any GetCandy call.
		if(IsValidIndex(selected) && IsValidIndex(swap))
		{
			// CBomb + plain candy
			if(GetCandy(selected).modifier == CandyModifier.ColourBomb
			    && (GetCandy(swap).modifier == CandyModifier.None || GetCandy(swap).modifier == CandyModifier.Gobstopper)
			    && IsValidMatch(swap))
			{
				result = true;
				
				if(makeChanges)
				{
					// targetType and colourBombPos must be set before the ColourBombBlast pass,
					// which reads them for every cell. The bomb cell is cleared only afterwards.
					targetType = GetCandy(swap).type;
					
					colourBombPos = new Int2(selected.x, selected.y);
					PlayCBombAnim(targetType, true);
					
					ReArrayFcn(ColourBombBlast);
					
					GetCandy(selected).modifier = CandyModifier.None;
					GetCandy(selected).type = CandyType.None;
					GetCandy(selected).destroyThis = true;
					
					level.SpecialCandyRemoved(2, -1);
					
					// SFXnextCollection throttles the collection sound to once every
					// SFXdurationCollection seconds, however many specials resolve in a burst.
					// Every branch below repeats this guard.
					if(Time.time > SFXnextCollection && PlayerProfile.soundVolume > 0)
					{
						SFXnextCollection = Time.time + SFXdurationCollection;
						FXSoundManager.Instance.PlaySound("pu_collection", 0.25f, 1);
					}
				}
			}
			else
			if(GetCandy(swap).modifier == CandyModifier.Wildcard && GetCandy(selected).modifier != CandyModifier.Wildcard
			    && IsMoveable(selected))
			{
				Debug.Log("CheckSpecialSwap from Wildcard!");
				result = true;
				
				// These wildcard branches only report the swap and play the animation; they make
				// no board changes here.
				if(!isBot)
				{
					GetCandy(swap).obj.transform.GetChild(0).GetComponent<BouncePopAnimation>().StartAnimation();
				}
			}
			else if(GetCandy(selected).modifier == CandyModifier.Wildcard && GetCandy(swap).modifier != CandyModifier.Wildcard
			    && IsMoveable(swap))
			{
				Debug.Log("CheckSpecialSwap with Wildcard!");
				result = true;
				
				if(!isBot)
				{
					GetCandy(selected).obj.transform.GetChild(0).GetComponent<BouncePopAnimationLossy>().StartAnimation();
				}
			}
			else
			// plain candy + CBomb
			if(GetCandy(swap).modifier == CandyModifier.ColourBomb
			    && (GetCandy(selected).modifier == CandyModifier.None || GetCandy(selected).modifier == CandyModifier.Gobstopper)
			    && IsValidMatch(selected))
			{
				result = true;
				
				if(makeChanges)
				{
					targetType = GetCandy(selected).type;
					
					colourBombPos = new Int2(swap.x, swap.y);
					PlayCBombAnim(targetType, true);
					
					ReArrayFcn(ColourBombBlast);
					GetCandy(swap).modifier = CandyModifier.None;
					GetCandy(swap).type = CandyType.None;
					GetCandy(swap).destroyThis = true;
					
					level.SpecialCandyRemoved(2, -1);
					
					if(Time.time > SFXnextCollection && PlayerProfile.soundVolume > 0)
					{
						SFXnextCollection = Time.time + SFXdurationCollection;
						FXSoundManager.Instance.PlaySound("pu_collection", 0.25f, 1);
					}
				}
			}
			// CBomb + Stripe = Colour Stripe
			// check both sides
			else
			if(GetCandy(selected).modifier == CandyModifier.ColourBomb && IsValidMatch(swap) && GetCandy(swap).modifier == CandyModifier.VStriped)
			{
				result = true;
				
				if(makeChanges)
				{
					// Bots resolve instantly: ColourBombStripe turns every plain candy of the
					// target colour into a stripe, then ColourBombBlast marks those same candies
					// for destruction. This order means the stripes exist before they are
					// destroyed. Human play instead hands off to CBombStripe with the striped
					// candy's colour.
					if(isBot || slowBot)
					{
						GetCandy(swap).modifier = CandyModifier.VStriped;
						GetCandy(swap).destroyThis = true;
						
						targetType = GetCandy(swap).type;
						colourBombPos = new Int2(selected.x, selected.y);
						ReArrayFcn(ColourBombStripe);
						GetCandy(selected).modifier = CandyModifier.None;
						GetCandy(selected).type = CandyType.None;
						GetCandy(selected).destroyThis = true;
						ReArrayFcn(ColourBombBlast);
						level.SpecialCandyRemoved(2, 0);
						
						if(Time.time > SFXnextCollection && PlayerProfile.soundVolume > 0)
						{
							SFXnextCollection = Time.time + SFXdurationCollection;
							FXSoundManager.Instance.PlaySound("pu_collection", 0.25f, 1);
						}
						
					}
					else
					{
						// Only the modifier is cleared on this side. The mirrored branches below
						// also clear the type.
						GetCandy(selected).modifier = CandyModifier.None;
						posCBomb = new Int2(selected.x, selected.y);
						
						colourBombPos = new Int2(selected.x, selected.y);
						
						CBombStripe(GetCandy (swap).type);
					}
				}
			}
			else
			if(GetCandy(swap).modifier == CandyModifier.ColourBomb && IsValidMatch(selected) && GetCandy(selected).modifier == CandyModifier.VStriped)
			{
				result = true;
				
				if(makeChanges)
				{
					if(isBot || slowBot)
					{
						GetCandy(selected).modifier = CandyModifier.VStriped;
						GetCandy(selected).destroyThis = true;
						
						targetType = GetCandy(selected).type;
						
						colourBombPos = new Int2(swap.x, swap.y);
						ReArrayFcn(ColourBombStripe);
						GetCandy(swap).modifier = CandyModifier.None;
						GetCandy(swap).type = CandyType.None;
						GetCandy(swap).destroyThis = true;
						ReArrayFcn(ColourBombBlast);
						level.SpecialCandyRemoved(0, 2);
						if(Time.time > SFXnextCollection && PlayerProfile.soundVolume > 0)
						{
							SFXnextCollection = Time.time + SFXdurationCollection;
							FXSoundManager.Instance.PlaySound("pu_collection", 0.25f, 1);
						}
					}
					else
					{
						// Mirror of the branch above with the roles of selected and swap
						// exchanged; posCBomb and colourBombPos point at the bomb's cell.
						GetCandy(swap).modifier = CandyModifier.None;
						GetCandy(swap).type = CandyType.None;
						posCBomb = new Int2(swap.x, swap.y);
						
						colourBombPos = new Int2(swap.x, swap.y);
						
						CBombStripe(GetCandy (selected).type);
					}
					
				}
			}
			else
			if(GetCandy(selected).modifier == CandyModifier.ColourBomb && IsValidMatch(swap) && GetCandy(swap).modifier == CandyModifier.HStriped)
			{
				result = true;
				
				if(makeChanges)
				{
					if(isBot || slowBot)
					{
						GetCandy(swap).modifier = CandyModifier.HStriped;
						GetCandy(swap).destroyThis = true;
						
						colourBombPos = new Int2(selected.x, selected.y);
						
						targetType = GetCandy(swap).type;
						ReArrayFcn(ColourBombStripe);
						GetCandy(selected).modifier = CandyModifier.None;
						GetCandy(selected).type = CandyType.None;
						GetCandy(selected).destroyThis = true;
						ReArrayFcn(ColourBombBlast);
						level.SpecialCandyRemoved(2, 0);
						if(Time.time > SFXnextCollection && PlayerProfile.soundVolume > 0)
						{
							SFXnextCollection = Time.time + SFXdurationCollection;
							FXSoundManager.Instance.PlaySound("pu_collection", 0.25f, 1);
						}
					}
					else
					{
						GetCandy(selected).modifier = CandyModifier.None;
						GetCandy(selected).type = CandyType.None;
						posCBomb = new Int2(selected.x, selected.y);
						
						colourBombPos = new Int2(selected.x, selected.y);
						
						CBombStripe(GetCandy (swap).type);
					}
					
				}
			}
			else
			if(GetCandy(swap).modifier == CandyModifier.ColourBomb && IsValidMatch(selected) && GetCandy(selected).modifier == CandyModifier.HStriped)
			{
				result = true;
				
				if(makeChanges)
				{
					if(isBot || slowBot)
					{
						GetCandy(selected).modifier = CandyModifier.HStriped;
						GetCandy(selected).destroyThis = true;
						
						targetType = GetCandy(selected).type;
						
						colourBombPos = new Int2(swap.x, swap.y);
						ReArrayFcn(ColourBombStripe);
						GetCandy(swap).modifier = CandyModifier.None;
						GetCandy(swap).type = CandyType.None;
						GetCandy(swap).destroyThis = true;
						ReArrayFcn(ColourBombBlast);
						level.SpecialCandyRemoved(0, 2);
						if(Time.time > SFXnextCollection && PlayerProfile.soundVolume > 0)
						{
							SFXnextCollection = Time.time + SFXdurationCollection;
							FXSoundManager.Instance.PlaySound("pu_collection", 0.25f, 1);
						}
					}
					else
					{
						GetCandy(swap).modifier = CandyModifier.None;
						GetCandy(swap).type = CandyType.None;
						posCBomb = new Int2(swap.x, swap.y);
						
						colourBombPos = new Int2(swap.x, swap.y);
						
						CBombStripe(GetCandy (selected).type);
					}
					
				}
			}
			
			else
			if(GetCandy(selected).modifier == CandyModifier.ColourBomb && IsValidMatch(swap) && GetCandy(swap).modifier == CandyModifier.Wrapped)
			{
				result = true;
				
				if(makeChanges)
				{
					// Colour Bomb with Wrapped - REPLACES WITH NEW Wrapped Colour Bomb
					DestructionFX(swap);
					
					targetType = GetCandy(swap).type;
					colourBombPos = new Int2(selected.x, selected.y);
					PlayCBombAnim(targetType);
					
					ReArrayFcn(ColourBombBlast);
					GetCandy(selected).modifier = CandyModifier.ColourBombWrapped;
					GetCandy(swap).modifier = CandyModifier.None;
					GetCandy(swap).destroyThis = true;
					
					CreateCandyModel(selected, 0f);
					
					level.SpecialCandyRemoved(2, 1);
					
					if(Time.time > SFXnextCollection && PlayerProfile.soundVolume > 0)
					{
						SFXnextCollection = Time.time + SFXdurationCollection;
						FXSoundManager.Instance.PlaySound("pu_collection", 0.25f, 1);
					}
				}
			}
			else
			if(GetCandy(swap).modifier == CandyModifier.ColourBomb && IsValidMatch(selected) && GetCandy(selected).modifier == CandyModifier.Wrapped)
			{
				result = true;
				
				if(makeChanges)
				{
					DestructionFX(selected);
					
					targetType = GetCandy(selected).type;
					colourBombPos = new Int2(swap.x, swap.y);
					PlayCBombAnim(targetType);
					
					ReArrayFcn(ColourBombBlast);
					GetCandy(swap).modifier = CandyModifier.ColourBombWrapped;
					GetCandy(selected).modifier = CandyModifier.None;
					GetCandy(selected).destroyThis = true;
					
					CreateCandyModel(swap, 0f);
					
					level.SpecialCandyRemoved(1, 2);
					
					if(Time.time > SFXnextCollection && PlayerProfile.soundVolume > 0)
					{
						SFXnextCollection = Time.time + SFXdurationCollection;
						FXSoundManager.Instance.PlaySound("pu_collection", 0.25f, 1);
					}
				}
			}
			else
			if(GetCandy(swap).modifier == CandyModifier.Wrapped && GetCandy(selected).modifier == CandyModifier.Wrapped)
			{
				result = true;
				
				if(makeChanges)
				{
					// The selected candy is consumed while the swap cell becomes a BigBomb. That
					// cell is kept alive with destroyThis false and protectThis true while
					// SquareBlast runs around it.
					GetCandy(selected).modifier = CandyModifier.None;
					GetCandy(selected).destroyThis = true;
					
					UnFreeze(swap);
					GetCandy(swap).modifier = CandyModifier.BigBomb;
					GetCandy(swap).destroyThis = false;
					GetCandy(swap).protectThis = true;
					CreateCandyModel(swap, 0f);
					SquareBlast(swap, 2);
					
					if(PlayerProfile.soundVolume > 0)
					{
						FXSoundManager.Instance.PlaySound("pu_popping", 0f, 1);
					}
					
					level.SpecialCandyRemoved(1, 1);
					
					if(Time.time > SFXnextCollection && PlayerProfile.soundVolume > 0)
					{
						SFXnextCollection = Time.time + SFXdurationCollection;
						FXSoundManager.Instance.PlaySound("pu_collection", 0.25f, 1);
					}
				}
				
			}
			else
			if((GetCandy(swap).modifier == CandyModifier.VStriped || GetCandy(swap).modifier == CandyModifier.HStriped)
			    && (GetCandy(selected).modifier == CandyModifier.VStriped || GetCandy(selected).modifier == CandyModifier.HStriped))
			{
				result = true;
				
				if(makeChanges)
				{
					// Any two stripes, whatever their direction, clear both the full column and
					// the full row through the swap cell.
					GetCandy(selected).modifier = CandyModifier.None;
					GetCandy(selected).destroyThis = true;
					
					GetCandy(swap).modifier = CandyModifier.None;
					GetCandy(swap).destroyThis = true;
					
					ColumnBlast(swap, false);
					ColumnBlastFX(swap);
					RowBlast(swap, false);
					RowBlastFX(swap);
					
					if(PlayerProfile.soundVolume > 0)
					{
						FXSoundManager.Instance.PlaySound("pu_stripe_stripe", 0f, 1);
					}
					
					level.SpecialCandyRemoved(0, 0);
					
					if(Time.time > SFXnextCollection && PlayerProfile.soundVolume > 0)
					{
						SFXnextCollection = Time.time + SFXdurationCollection;
						FXSoundManager.Instance.PlaySound("pu_collection", 0.25f, 1);
					}
				}
				
			}
			else
			if((GetCandy(swap).modifier == CandyModifier.VStriped || GetCandy(swap).modifier == CandyModifier.HStriped)
			    && (GetCandy(selected).modifier == CandyModifier.Wrapped))
			{
				result = true;
				
				if(makeChanges)
				{
					GetCandy(selected).modifier = CandyModifier.None;
					GetCandy(selected).destroyThis = true;
					
					GetCandy(swap).modifier = CandyModifier.None;
					GetCandy(swap).destroyThis = true;
					
					// A wrapped candy plus a stripe clears three columns and three rows centred on
					// the swap cell. The outer lines use the overloads with extra timing
					// arguments, and the centre lines use the plain call.
					Int2 t;
					
					t = new Int2(swap.x - 1, swap.y);
					ColumnBlast(t, 0.15f, false, 0.1f);
					
					t = new Int2(swap.x, swap.y);
					ColumnBlast(t, false);
					
					t = new Int2(swap.x + 1, swap.y);
					ColumnBlast(t, 0.15f, false, 0.05f);
					
					ColumnBlastFX2(swap);
					
					t = new Int2(swap.x, swap.y - 1);
					RowBlast(t, 0, 0.15f, false, 0.1f);
					
					t = new Int2(swap.x, swap.y);
					RowBlast(t, false);
					
					t = new Int2(swap.x, swap.y + 1);
					RowBlast(t, 0, 0.15f, false, 0.05f);
					
					RowBlastFX2(swap);
					
					if(PlayerProfile.soundVolume > 0)
					{
						FXSoundManager.Instance.PlaySound("pu_stripe_popping", 0f, 1);
					}
					
					level.SpecialCandyRemoved(0, 1);
					
					if(Time.time > SFXnextCollection && PlayerProfile.soundVolume > 0)
					{
						SFXnextCollection = Time.time + SFXdurationCollection;
						FXSoundManager.Instance.PlaySound("pu_collection", 0.25f, 1);
					}
				}
			}
			else
			if((GetCandy(selected).modifier == CandyModifier.VStriped || GetCandy(selected).modifier == CandyModifier.HStriped)
			    && (GetCandy(swap).modifier == CandyModifier.Wrapped))
			{
				result = true;
				
				if(makeChanges)
				{
					
					GetCandy(selected).modifier = CandyModifier.None;
					GetCandy(selected).destroyThis = true;
					
					GetCandy(swap).modifier = CandyModifier.None;
					GetCandy(swap).destroyThis = true;
					
					Int2 t;
					
					t = new Int2(swap.x - 1, swap.y);
					ColumnBlast(t, 0.15f, false, 0.1f);
					
					t = new Int2(swap.x, swap.y);
					ColumnBlast(t, false);
					
					t = new Int2(swap.x + 1, swap.y);
					ColumnBlast(t, 0.15f, false, 0.05f);
					
					ColumnBlastFX2(swap);
					
					t = new Int2(swap.x, swap.y - 1);
					RowBlast(t, 0, 0.15f, false, 0.1f);
					
					t = new Int2(swap.x, swap.y);
					RowBlast(t, false);
					
					t = new Int2(swap.x, swap.y + 1);
					RowBlast(t, 0, 0.15f, false, 0.05f);
					
					RowBlastFX2(swap);
					
					if(PlayerProfile.soundVolume > 0)
					{
						FXSoundManager.Instance.PlaySound("pu_stripe_popping", 0f, 1);
					}
					
					level.SpecialCandyRemoved(1, 0);
					
					if(Time.time > SFXnextCollection && PlayerProfile.soundVolume > 0)
					{
						SFXnextCollection = Time.time + SFXdurationCollection;
						FXSoundManager.Instance.PlaySound("pu_collection", 0.25f, 1);
					}
				}
			}
			else
			if(GetCandy(selected).modifier == CandyModifier.ColourBomb && GetCandy(swap).modifier  == CandyModifier.ColourBomb)
			{
				result = true;
				
				if(makeChanges)
				{
					// Two colour bombs run DestroyAll over the whole board. The next move is then
					// pushed 2.1 seconds ahead to let the animation finish.
					colourBombPos = new Int2(selected.x, selected.y);
					PlayCBombAnim(CandyType.Red, true);
					ReArrayFcn(DestroyAll);
					
					level.SpecialCandyRemoved(2, 2);
					
					if(Time.time > SFXnextCollection && PlayerProfile.soundVolume > 0)
					{
						SFXnextCollection = Time.time + SFXdurationCollection;
						FXSoundManager.Instance.PlaySound("pu_collection", 0.25f, 1);
					}
					
					SetNextMoveToAt(Time.time + 2.1f);
				}
			}
		}
		
		// Any recognised special pairing counts as a human move, including a test call made with
		// makeChanges false.
		if(result)
			isMoveHuman = true;
		
		return result;
	}
	
	bool ColourBombStripe(Int2 pos)
	{
		bool result = false;
		
		// Only plain candies of targetType are converted, so existing specials keep their
		// modifier. result is never set, so the method returns false.
		if(IsValidIndex(pos) && IsValidMatch(pos) && GetCandy(pos).type == targetType && GetCandy(pos).modifier == CandyModifier.None)
		{
			// splitter is a shared field that alternates on each conversion, so the stripes switch
			// between vertical and horizontal. The first direction depends on the value left over
			// from earlier passes.
			GetCandy(pos).modifier = splitter ? CandyModifier.VStriped : CandyModifier.HStriped;
			splitter = !splitter;
		}
		
		return result;
	}
	
	/// <summary>
	/// Works like ColourBombStripe but makes every plain candy of targetType wrapped, and likewise
	/// returns false.
	/// </summary>
	bool ColourBombWrapped(Int2 pos)
	{
		bool result = false;
		
		if(IsValidIndex(pos) && IsValidMatch(pos) && GetCandy(pos).type == targetType && GetCandy(pos).modifier == CandyModifier.None)
			GetCandy(pos).modifier = CandyModifier.Wrapped;
		
		return result;
	}
	
	bool ColourBombBlast(Int2 pos)
	{
		bool result = false;
		
		// This runs for every cell visited, and it only ever pushes nextMoveToAt later. For
		// example, with both delays 0, Time.time 10 and nextMoveToAt 11, it becomes 11.85. With
		// colourBombJelly set, the time is left alone.
		if(Time.time + 1.85f + cBombDelay > nextMoveToAt )
		{
			if(!colourBombJelly)
				nextMoveToAt = Time.time + 1.85f + colourBombDelay + cBombDelay;
		}
		
		if(IsValidIndex(pos))
		{
			// AnimPause is applied to every valid cell visited, not just the targets.
			AnimPause(pos);
			
			if(IsValidMatch(pos) && GetCandy(pos).type == targetType)
			{
				GetCandy(pos).destroyThis = true;
				// The delay grows by 0.1 s per column, so hits sweep left to right. For example,
				// with zero extra delays, x = 0 dies at 1.1 s and x = 5 at 1.6 s.
				GetCandy(pos).deathDelay = pos.x * 0.1f + 1.1f + colourBombDelay + cBombDelay;
				if(PlayerProfile.soundVolume > 0)
				{
					FXSoundManager.Instance.PlaySound("pu_rainbow_hit", GetCandy(pos).deathDelay, 1);
				}
				
				// The return value reports only whether DestroyedBySpecialCandy says so for a hit
				// cell; cells that are marked but not reported return false.
				if(DestroyedBySpecialCandy(pos))
					result = true;
				
				if(!isBot)
				{
					//trail
					Vector3 wpos = IndexToWorld(colourBombPos);
					wpos.z = -0.1f;
					GameObject trail = (GameObject)Instantiate(trailFX, wpos, Quaternion.identity);
					PolyTrailMoveTo ptm = trail.GetComponent<PolyTrailMoveTo>();
					
					if(ptm != null)
					{
						wpos = IndexToWorld(pos);
						wpos.z = -0.1f;
						
						// The trail is timed to start ptm.duration + 0.1 s before the candy's
						// death, so it arrives just before the hit. The fire sound uses the same
						// offset.
						ptm.SetTarget(wpos, Time.time + (GetCandy(pos).deathDelay - (ptm.duration + 0.1f)) );
						
						if(PlayerProfile.soundVolume > 0)
						{
							FXSoundManager.Instance.PlaySound("pu_rainbow_fire", (GetCandy(pos).deathDelay - (ptm.duration + 0.1f)), 1);
						}
					}
					
					// The trail object is destroyed 1.5 s after the candy's death delay, whether
					// or not it had a PolyTrailMoveTo.
					Destroy(trail, GetCandy(pos).deathDelay + 1.5f);
				}
				
			}
		}
		
		return result;
	}
	
	void ColourBombJellyCorrection()
	{
		// Gives the same wait as ColourBombBlast plus one extra second, set through
		// SetNextMoveToAt.
		SetNextMoveToAt(Time.time + 1.85f + colourBombDelay + 1f + cBombDelay);
	}
	
	void SwapElements(Int2 pos1, Int2 pos2)
	{
		// Swaps the two Candy references in the array. SetCandyPos is then called with each cell's
		// own index, after both entries have moved.
		Candy tempCandy = array[pos1.x, pos1.y];
		array[pos1.x, pos1.y] = array[pos2.x, pos2.y];
		array[pos2.x, pos2.y] = tempCandy;
		
		SetCandyPos(pos1, pos1);
		SetCandyPos(pos2, pos2);
	}
	
	/// <summary>
	/// Flags n cells rightward from pos. No bounds check is made, so the caller must ensure that
	/// pos.x + n - 1 is on the board. Passing false clears both the hMatch and destroyThis flags.
	/// </summary>
	void MarkHMatch(Int2 pos, int n, bool result)
	{
		Int2 pos2 = new Int2(pos.x, pos.y);
		for(int i = 0; i < n; i++)
		{
			GetCandy(pos2).hMatch = result;
			GetCandy(pos2).destroyThis = result;
			
			MarkNearbyCells(pos2);
			pos2.x++;
		}
	}
	
	/// <summary>
	/// Vertical counterpart of MarkHMatch, walking upward in y from pos. The same bounds rule
	/// applies to pos.y + n - 1.
	/// </summary>
	void MarkVMatch(Int2 pos, int n, bool result)
	{
		Int2 pos2 = new Int2(pos.x, pos.y);
		for(int i = 0; i < n; i++)
		{
			GetCandy(pos2).vMatch = result;
			GetCandy(pos2).destroyThis = result;
			
			MarkNearbyCells(pos2);
			pos2.y++;
		}
	}
}
