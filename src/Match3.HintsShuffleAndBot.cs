/*
 * Finds swaps that would make a match, highlights a suggested move with pulsing glow copies of
 * candies, reshuffles the board when no move exists, animates the dragged and selected candy, and
 * drives an automated player. FastBot runs its search passes through ReArrayFcn or ReArrayFlipFcn
 * in an order that cycles every four calls. It then either spawns glow copies for the cells in
 * suggestedSwap2 or falls back to Reshuffle, which permutes the shuffleable cells and probes each
 * result with FastBot(false). The FindAll methods append moves to the shared allMoves list, and
 * BotMove picks from allMoves after calling FindAllMoves, indexing it with a pre-seeded list of
 * random values. UpdateDragCandy and UpdateGlowCandy are per-frame animations that read the
 * timestamps and objects left by FastBot and CreateSelectedCandy.
 */
using System;
using System.Xml.Serialization;
using U3DXT;
using U3DXT.Collections;
using U3DXT.IAP;
using UnityEngine;

public partial class Match3 : MonoBehaviour {
	
	/// <summary>
	/// Looks for a horizontal pair made of the candy at pos and the nearest same-type candy to its
	/// right, either adjacent or with one cell between, and appends each swap that would extend it
	/// to three. The scan ends at the second same-type candy, at a blocker or empty cell, or at a
	/// second non-matching cell. So whenever moves are searched for, nMatch is 2 and nInvalid is 0
	/// or 1. The cells of the pair are also written into suggestedSwap from index 0.
	/// </summary>
	private void FindAllHMatch (Int2 pos)
    {
        bool foundMatch = false;

        // nMatch counts same-type candies from pos rightward, nInvalid counts non-matching cells
        // crossed, validLimit holds the x of the single gap cell, and validInd is the next free
        // slot in suggestedSwap.
        int nMatch = 1;
        int nInvalid = 0;
        int validLimit = -1;
        int validInd = 0;

        // A cell that cannot take part in a match yields no moves, because nMatch stays 1.
        if(IsValidMatch(pos))
        {
            suggestedSwap[validInd] = new Int2(pos.x, pos.y);
            validInd++;

            if (IsValidMatch(pos))
            {
                bool xBool = true;
                Int2 testPos = new Int2(pos.x, pos.y);
                testPos.x++;
                // Scans right from pos.x+1. For example, types A B A starting at pos give nInvalid
                // 1, validLimit pos.x+1 and then nMatch 2; types A B B stop on the second B with
                // nMatch still 1.
                while (xBool && testPos.x < nX)
                {
                    if (IsValidMatch(testPos))
                    {
                        if(GetCandy(pos).type == GetCandy(testPos).type)
                        {
                            suggestedSwap[validInd] = new Int2(testPos.x, testPos.y);
                            validInd++;

                            nMatch++;
                        }
                        else
                        {
                            nInvalid ++;
                            
                            if(nInvalid > 1)
                            {
                                xBool = false;
                            }
                            else
                            {
                                validLimit = testPos.x;
                            }
                        }
                    }
                    else if(IsBlocker(testPos) || GetCandy(testPos).modifier == CandyModifier.EmptyCell)
                    {
                        // Blockers and empty cells end the scan without counting as a gap, so a
                        // pair is never bridged across them.
                        xBool = false;
                    }
                    else
                    {   
                        // A cell that is neither matchable nor a blocker counts as a gap, the same
                        // as a candy of a different type.
                        nInvalid++;

                        if(nInvalid > 1)
                        {
                            xBool = false;
                        }
                        else
                        {
                            validLimit = testPos.x;
                        }
                    }
                    
                    testPos.x++;

                    // Setting testPos.x to nX ends the loop as soon as the pair is complete, so
                    // only the nearest pair is considered.
                    if(nMatch == 2)
                    {
                        testPos.x = nX;
                    }
                }
            }
        }

        // Here nMatch >= 2 means exactly 2, because the scan stops at the second same-type candy.
        if(nMatch >= 2)
        {
            Int2 move1 = new Int2(pos.x, pos.y);
            Int2 move2 = new Int2(pos.x, pos.y);

            // For an adjacent pair at pos.x and pos.x+1, a third candy can come from row y+1 or
            // y-1 into column pos.x-1 or pos.x+2, or slide along the row from two cells past
            // either end.
            if(nInvalid == 0)
            {
                // Columns pos.x-1 to pos.x+2 are tried. In the pair's own columns the test that
                // move2 differs in type from pos fails, so only the two flanking columns can
                // succeed. Example: with a pair at x 3 and 4 on row 5 and a same-type candy at
                // (2,6), swapping (2,6) with (2,5) gives three in a row at x 2 to 4. The first hit
                // in this row ends the loop.
                for(int x = pos.x - 1; x < pos.x + 3; x++)
                {
                    move1.x = x;
                    move1.y = pos.y + 1;

                    move2.x = x;
                    move2.y = pos.y;

                    if(IsValidIndex(move1) && GetCandy(pos).type == GetCandy(move1).type && GetCandy(pos).type != GetCandy(move2).type && IsValidMatch(move1) && IsMoveable(move2) && IsMoveable(move1))
                    {
                        Swap swap = new Swap(move1, move2);

                        allMoves.Add(swap);

                        break;
                    }
                }    
                
                if(!foundMatch)
                {
                    // Same search, using row y-1 instead.
                    for(int x = pos.x - 1; x < pos.x + 3; x++)
                    {
                        move1.x = x;
                        move1.y = pos.y - 1;

                        move2.x = x;
                        move2.y = pos.y;

                        if(IsValidIndex(move1) && GetCandy(pos).type == GetCandy(move1).type && GetCandy(pos).type != GetCandy(move2).type && IsValidMatch(move1) && IsMoveable(move2) && IsMoveable(move1))
                        {
                            Swap swap = new Swap(move1, move2);
                        
                            allMoves.Add(swap);

                            break;
                        }
                    }    
                }
                
                if(!foundMatch)
                {
                    // Left end: the candy at pos.x-2 swaps into pos.x-1, next to the pair.
                    move1.x = pos.x - 2;
                    move1.y = pos.y;

                    move2.x = pos.x - 1;
                    move2.y = pos.y;

                    if(IsValidIndex(move1) && GetCandy(pos).type == GetCandy(move1).type && GetCandy(pos).type != GetCandy(move2).type && IsValidMatch(move1) && IsMoveable(move2) && IsMoveable(move1))
                    {
                        Swap swap = new Swap(move1, move2);
                        
                        allMoves.Add(swap);
                    }
                    
                    if(!foundMatch)
                    {
                        // Right end: with nMatch 2 this moves the candy at pos.x+3 into pos.x+2.
                        move1.x = pos.x + nMatch + 1;
                        move1.y = pos.y;

                        move2.x = pos.x + nMatch;
                        move2.y = pos.y;
                     
                        if(IsValidIndex(move1) && GetCandy(pos).type == GetCandy(move1).type && IsValidMatch(move1) && IsMoveable(move2) && IsMoveable(move1)) 
                        {
                            Swap swap = new Swap(move1, move2);
                            
                            allMoves.Add(swap);
                        }
                    }       
                }
            }
            else
            {
                // Split pair such as A ? A: validLimit is the gap column pos.x+1, and a same-type
                // candy directly beside the gap in row y+1 or y-1, swapped into it, completes the
                // line.
                move1.x = validLimit;
                move1.y = pos.y + 1;

                move2.x = validLimit;
                move2.y = pos.y;

                if(IsValidIndex(move1) && GetCandy(pos).type == GetCandy(move1).type && IsValidMatch(move1) && IsMoveable(move2) && IsMoveable(move1))
                {
                    Swap swap = new Swap(move1, move2);
                        
                    allMoves.Add(swap);
                }
                
                if(!foundMatch)
                {
                    move1.x = validLimit;
                    move1.y = pos.y - 1;

                    move2.x = validLimit;
                    move2.y = pos.y;

                    if(IsValidIndex(move1) && GetCandy(pos).type == GetCandy(move1).type && IsValidMatch(move1) && IsMoveable(move2) && IsMoveable(move1))
                    {
                        Swap swap = new Swap(move1, move2);
                        
                        allMoves.Add(swap);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Column version of FindAllHMatch. It scans toward higher y from pos for the nearest same-type
    /// candy, adjacent or across one gap, and appends swaps from columns x+1 and x-1, or from two
    /// cells past either end of the pair. Only IsBlocker ends the scan early here; there is no
    /// separate empty-cell stop, so any other non-matchable cell counts as a gap. Unlike the
    /// horizontal version, the far-end check also requires the cell being swapped out to differ in
    /// type from pos.
    /// </summary>
    private void FindAllVMatch (Int2 pos)
    {
        bool foundMatch = false;

        int nMatch = 1;
        int nInvalid = 0;
        int validLimit = -1;
        int validInd = 0;

        if(IsValidMatch(pos))
        {
            suggestedSwap[validInd] = new Int2(pos.x, pos.y);
            validInd++;

            if (IsValidMatch(pos))
            {
                bool xBool = true;
                Int2 testPos = new Int2(pos.x, pos.y);
                testPos.y++;
                while (xBool && testPos.y < nY)
                {
                    if (IsValidMatch(testPos))
                    {
                        if(GetCandy(pos).type == GetCandy(testPos).type)
                        {
                            suggestedSwap[validInd] = new Int2(testPos.x, testPos.y);
                            validInd++;

                            nMatch++;
                        }
                        else
                        {
                            nInvalid ++;
                            
                            if(nInvalid > 1)
                            {
                                xBool = false;
                            }
                            else
                            {
                                validLimit = testPos.y;
                            }
                        }
                    }
                    else if(IsBlocker(testPos))
                    {
                        xBool = false;
                    }
                    else
                    {   
                        nInvalid++;

                        if(nInvalid > 1)
                        {
                            xBool = false;
                        }
                        else
                        {
                            validLimit = testPos.y;
                        }
                    }
                    
                    testPos.y++;

                    // Ends the loop once the pair is found, as in the horizontal scan.
                    if(nMatch == 2)
                    {
                        testPos.y = nY;
                    }
                }
            }
        }

        if(nMatch >= 2)
        {
            Int2 move1 = new Int2(pos.x, pos.y);
            Int2 move2 = new Int2(pos.x, pos.y);

            if(nInvalid == 0)
            {
                // Rows pos.y-1 to pos.y+2 in column x+1 are tried; only the rows just outside the
                // pair can pass the type-differs test.
                for(int y = pos.y - 1; y < pos.y + 3; y++)
                {
                    move1.y = y;
                    move1.x = pos.x + 1;

                    move2.y = y;
                    move2.x = pos.x;

                    if(IsValidIndex(move1) && GetCandy(pos).type == GetCandy(move1).type && GetCandy(pos).type != GetCandy(move2).type && IsValidMatch(move1) && IsMoveable(move2) && IsMoveable(move1))
                    {
                        Swap swap = new Swap(move1, move2);

                        allMoves.Add(swap);

                        break;
                    }
                }    
                
                if(!foundMatch)
                {
                    // Same search in column x-1.
                    for(int y = pos.y - 1; y < pos.y + 3; y++)
                    {
                        move1.y = y;
                        move1.x = pos.x - 1;

                        move2.y = y;
                        move2.x = pos.x;

                        if(IsValidIndex(move1) && GetCandy(pos).type == GetCandy(move1).type && GetCandy(pos).type != GetCandy(move2).type && IsValidMatch(move1) && IsMoveable(move2) && IsMoveable(move1))
                        {
                            Swap swap = new Swap(move1, move2);
                        
                            allMoves.Add(swap);

                            break;
                        }
                    }    
                }
                
                if(!foundMatch)
                {
                    // Low end: moves the candy at pos.y-2 into pos.y-1.
                    move1.y = pos.y - 2;
                    move1.x = pos.x;

                    move2.y = pos.y - 1;
                    move2.x = pos.x;

                    if(IsValidIndex(move1) && GetCandy(pos).type == GetCandy(move1).type && GetCandy(pos).type != GetCandy(move2).type && IsValidMatch(move1) && IsMoveable(move2) && IsMoveable(move1))
                    {
                        Swap matchSwap = new Swap(move1, move2);
                        
                        allMoves.Add(matchSwap);
                    }
                    
                    if(!foundMatch)
                    {
                        // High end: with nMatch 2 this moves the candy at pos.y+3 into pos.y+2.
                        move1.y = pos.y + nMatch + 1;
                        move1.x = pos.x;

                        move2.y = pos.y + nMatch;
                        move2.x = pos.x;
                     
                        if(IsValidIndex(move1) && GetCandy(pos).type == GetCandy(move1).type && GetCandy(pos).type != GetCandy(move2).type && IsValidMatch(move1) && IsMoveable(move2) && IsMoveable(move1)) 
                        {
                            Swap matchSwap = new Swap(move1, move2);
                            
                            allMoves.Add(matchSwap);
                        }
                    }       
                }
            }
            else
            {   
                // Gap case: validLimit is row pos.y+1, between the pair, and a same-type candy in
                // column x+1 or x-1 of that row is swapped in.
                move1.y = validLimit;
                move1.x = pos.x + 1;

                move2.y = validLimit;
                move2.x = pos.x;

                if(IsValidIndex(move1) && GetCandy(pos).type == GetCandy(move1).type && IsValidMatch(move1) && IsMoveable(move2) && IsMoveable(move1))
                {
                    Swap swap = new Swap(move1, move2);
                        
                    allMoves.Add(swap);
                }
                
                if(!foundMatch)
                {
                    move1.y = validLimit;
                    move1.x = pos.x - 1;

                    move2.y = validLimit;
                    move2.x = pos.x;

                    if(IsValidIndex(move1) && GetCandy(pos).type == GetCandy(move1).type && IsValidMatch(move1) && IsMoveable(move2) && IsMoveable(move1))
                    {
                        Swap swap = new Swap(move1, move2);
                        
                        allMoves.Add(swap);
                    }
                }
            }
        }
    }

    /// <summary>
    /// For a colour bomb, striped or wrapped candy, tries the four neighbours in the order y+1,
    /// y-1, x-1, x+1. It appends the first swap for which CheckSpecialSwap(false) reports true, so
    /// at most one move per cell is added. Each trial writes the candidate pair into the shared
    /// selected and swap fields and sets isMoving on both candies before the check; this method
    /// does not restore them.
    /// </summary>
    private void FindAllSpecial(Int2 pos)
    {
		if(GetCandy(pos).modifier == CandyModifier.ColourBomb || GetCandy(pos).modifier == CandyModifier.HStriped || GetCandy(pos).modifier == CandyModifier.VStriped || GetCandy(pos).modifier == CandyModifier.Wrapped)
		{
			Int2 nPos = new Int2(pos.x, pos.y);

			for(int i = 0; i < 4; i ++)
			{
				switch(i)
				{					
					case 0:
						nPos.x = pos.x;
						nPos.y = pos.y + 1;
						break;
					case 1:
						nPos.x = pos.x;
						nPos.y = pos.y - 1;
						break;
					case 2:
						nPos.x = pos.x - 1;
						nPos.y = pos.y;
						break;
					case 3:
						nPos.x = pos.x + 1;
						nPos.y = pos.y;
						break;
						
				}

				if(IsValidIndex(pos) && IsValidIndex(nPos) && IsMoveable(pos) && IsMoveable(nPos))
				{
					selected = pos;
					swap = nPos;
					
					GetCandy(selected).isMoving = true;
					GetCandy(swap).isMoving = true;
					
					bool swapMatch = CheckSpecialSwap(false);

					if(swapMatch)
					{
						Swap move = new Swap(pos, nPos);
						allMoves.Add(move);

						break;
					}
				}
			}
		}
    }

    /// <summary>
    /// Builds the hint glow for one cell: a copy of the candy model using glowMaterial, parented to
    /// the candy's object, plus an extra glow from AddExtraGlow. It returns null in the level
    /// editor, or in a tutorial when the tutorial does not allow tips. Each existing child of the
    /// candy is nudged 0.025 along its local y, which DestroyGlowingCandy undoes with -0.025, so
    /// each glow created here needs that cleanup or the children drift.
    /// </summary>
    private GameObject CreateGlowingCandy(Int2 pos)
    {		
        if(isLevelEditor) return null;
        if(isTutorial && !tutorial.ShowTip()) return null;

		Vector3 candyRotation = new Vector3(90, 180, 0);
		Quaternion candyQuat = Quaternion.Euler(candyRotation);
		
		int lookupIndex = GetLookupIndex(GetCandy(pos));
		for(int x = 0; x < GetCandy(pos).obj.transform.childCount; x ++) {
			GetCandy(pos).obj.transform.GetChild(x).Translate(new Vector3(0, 0.025f, 0));
		}

		// The copy is then placed 0.05 below its parent on z, so it sits at a fixed depth offset
		// from the real candy.
		GameObject glowCandy = Instantiate(candyModels[lookupIndex], (Vector3) IndexToWorld(pos), candyQuat) as GameObject;
		glowCandy.transform.parent = GetCandy(pos).obj.transform;
		Vector3 paretPos = new Vector3(glowCandy.transform.parent.position.x, glowCandy.transform.parent.position.y, glowCandy.transform.parent.position.z - 0.05f);
		glowCandy.transform.position = paretPos;
		glowCandy.renderer.material = glowMaterial;
		
		// Gobstopper copies have their animation disabled and their first child destroyed;
		// liquorice copies also lose their first child.
		switch(GetCandy(pos).modifier)
		{
			case CandyModifier.Gobstopper:
				GobstopperAnimation candyAnim = glowCandy.GetComponent<GobstopperAnimation>();
				
				if(candyAnim)
				{
					candyAnim.enabled = false;
				}
				
				if(glowCandy.transform.childCount > 0)
				{			
					Destroy(glowCandy.transform.GetChild(0).gameObject);
				}

				break;
            case CandyModifier.Liquorice:
                if (glowCandy.transform.childCount > 0)
                {
                    Destroy(glowCandy.transform.GetChild(0).gameObject);
                }

                break;
        }

		AddExtraGlow(pos, glowCandy.transform);

		return glowCandy;
	}
	
    /// <summary>
    /// Adds a second glow model under parent. Plain, striped and wrapped candies use the model
    /// chosen by TypeToIndex of the candy type; gobstopper, colour bomb and liquorice use the fixed
    /// index 6. Type 0 and any other modifier add nothing. The model is placed at the position of
    /// parent's parent, the candy object, 0.05 higher on z, scaled to a quarter, and tinted white
    /// at 0.75 alpha through its vertex colours.
    /// </summary>
    private void AddExtraGlow(Int2 pos, Transform parent)
    {
        int extraGlowModelInd = -1;

        if (GetCandy(pos).type != 0)
        {
            switch (GetCandy(pos).modifier)
            {
                case CandyModifier.None:
                    extraGlowModelInd = TypeToIndex(GetCandy(pos).type);
                    break;
                case CandyModifier.HStriped:
                    extraGlowModelInd = TypeToIndex(GetCandy(pos).type);
                    break;
                case CandyModifier.VStriped:
                    extraGlowModelInd = TypeToIndex(GetCandy(pos).type);
                    break;
                case CandyModifier.Wrapped:
                    extraGlowModelInd = TypeToIndex(GetCandy(pos).type);
                    break;
                case CandyModifier.Gobstopper:
                    extraGlowModelInd = 6;
                    break;
                case CandyModifier.ColourBomb:
                    extraGlowModelInd = 6;
                    break;
                case CandyModifier.Liquorice:
                    extraGlowModelInd = 6;
                    break;
            }
        }

        if (extraGlowModelInd > -1)
        {
            GameObject extraGlow = Instantiate(extraGlowModels[extraGlowModelInd], (Vector3)IndexToWorld(pos), Quaternion.Euler(90.0f, 180.0f, 0.0f)) as GameObject;
            Vector3 extraPos = new Vector3(parent.parent.position.x, parent.parent.position.y, parent.parent.position.z + 0.05f);
            extraGlow.transform.position = extraPos;
            extraGlow.transform.parent = parent;
            extraGlow.transform.localScale = Vector3.one * 0.25f;

            // Reading MeshFilter.mesh gives this object its own mesh instance, so changing its
            // vertex colours leaves the shared model asset untouched.
            Color[] extraColors = extraGlow.GetComponent<MeshFilter>().mesh.colors;

            for (int i = 0; i < extraColors.Length; ++i)
                extraColors[i] = new Color(1.0f, 1.0f, 1.0f, 0.75f);

            extraGlow.GetComponent<MeshFilter>().mesh.colors = extraColors;
        }
    }

    /// <summary>
    /// Variant of CreateGlowingCandy with no level editor or tutorial check and no nudge of the
    /// candy's children. For a gobstopper the first child's renderer is hidden rather than
    /// destroyed, and liquorice gets no special handling.
    /// </summary>
    public GameObject CreateGlowingCandy2 (Int2 pos)
    {
        Vector3 candyRotation = new Vector3 (90, 180, 0);
		Quaternion candyQuat = Quaternion.Euler (candyRotation);
		
		int lookupIndex = GetLookupIndex (GetCandy (pos));

		GameObject glowCandy = Instantiate (candyModels [lookupIndex], (Vector3)IndexToWorld (pos), candyQuat) as GameObject;

		glowCandy.transform.parent = GetCandy(pos).obj.transform;
		Vector3 paretPos = new Vector3 (glowCandy.transform.parent.position.x, glowCandy.transform.parent.position.y, glowCandy.transform.parent.position.z - 0.05f);
		glowCandy.transform.position = paretPos;
		glowCandy.renderer.material = glowMaterial;

		CandyModifier candyMod = GetCandy (pos).modifier;
		
		switch (candyMod)
		{
			case CandyModifier.Gobstopper:
				GobstopperAnimation candyAnim = glowCandy.GetComponent<GobstopperAnimation>();
				
				if(candyAnim)
				{
					candyAnim.enabled = false;
				}
				
				if(glowCandy.transform.childCount > 0)
				{
					//Do this so I don't make serialized stash to empty gameobject...
					glowCandy.transform.GetChild (0).renderer.enabled = false;
				}

				break;
		}          
        	
		AddExtraGlow(pos, glowCandy.transform);

        return glowCandy;
    }

	
	/// <summary>
	/// Replaces the highlight on the selected candy with a copy of its model using
	/// selectedCandyMaterial, kept in selectedCandyModel. Setting selectedAt to now and releasedAt
	/// to 0 restarts the grow-in tween that UpdateGlowCandy runs. This reset happens even when no
	/// copy is made because the candy is not on the main atlas or is a costume container.
	/// </summary>
	private void CreateSelectedCandy(Int2 pos)
	{	
		if(selectedCandyModel)
		{
			Destroy(selectedCandyModel);
		}
		
		selectedAt = Time.time;
		releasedAt = 0.0f;
	
		if(IsCandyOnMainAtlas(pos) && GetCandy(pos).modifier != CandyModifier.CostumeContainer)
		{
			Vector3 candyRotation = new Vector3(90, 180, 0);
			Quaternion candyQuat = Quaternion.Euler(candyRotation);
		
			int lookupIndex = GetLookupIndex(GetCandy(pos));
						
			GameObject selectedCandy = Instantiate(candyModels[lookupIndex], (Vector3) IndexToWorld(pos), candyQuat) as GameObject;
			
			// If the candy has no object, reading its transform throws; the copy is destroyed and
			// the method returns without a highlight.
			try {
				selectedCandy.transform.parent = GetCandy(pos).obj.transform;
			} catch {
				Destroy(selectedCandy);
				return;
			}
			
			Vector3 paretPos = new Vector3(selectedCandy.transform.parent.position.x, selectedCandy.transform.parent.position.y, selectedCandy.transform.parent.position.z - 0.05f);
			selectedCandy.transform.position = paretPos;
			selectedCandy.renderer.material = selectedCandyMaterial;			
			selectedCandyModel = selectedCandy;
			
			switch(GetCandy(pos).modifier)
			{
				case CandyModifier.Gobstopper:
					GobstopperAnimation candyAnim = selectedCandy.GetComponent<GobstopperAnimation>();
					
					if(candyAnim)
					{
						candyAnim.enabled = false;
					}
					
					if(selectedCandy.transform.childCount > 0 && selectedCandy.transform.GetChild(0).gameObject.renderer)
					{			
						//Do this so I don't make serialized stash to empty gameobject...
						selectedCandy.transform.GetChild( 0 ).gameObject.renderer.enabled = false;
					}

					break;
                case CandyModifier.Liquorice:
                    if (selectedCandy.transform.childCount > 0 && selectedCandy.transform.GetChild(0).gameObject.renderer)
                    {
                        //Do this so I don't make serialized stash to empty gameobject...
                        selectedCandy.transform.GetChild(0).gameObject.renderer.enabled = false;
                    }

                    break;
            }

			AddExtraGlow(pos, selectedCandy.transform);
		}
	}
	
	/// <summary>
	/// Removes every hint glow and undoes what the glow code did to its parent candy. The scale
	/// goes back to 1 after UpdateGlowCandy's pulsing, and each child moves back by 0.025 to cancel
	/// CreateGlowingCandy's nudge. Entries that are null or already destroyed are skipped.
	/// </summary>
	private void DestroyGlowingCandy()
	{
		foreach (GameObject glowingCandy in glowCandies) {
			if (glowingCandy) {
				if (glowingCandy.transform.parent != null) {
					glowingCandy.transform.parent.localScale = new Vector3 (1, 1, 1);
					
					for (int x = 0; x < glowingCandy.transform.parent.childCount; x ++)
					{
						glowingCandy.transform.parent.GetChild(x).Translate(new Vector3(0, -0.025f, 0));
					}
				}
				
				Destroy(glowingCandy);
			}
		}
	}
	
	/// <summary>
	/// Public form that searches and, when a move exists, shows the hint; otherwise it leads to a
	/// reshuffle.
	/// </summary>
	public bool FastBot()
	{
		return FastBot (true);
	}
	
	/// <summary>
	/// Searches for any valid move and returns whether one exists. With makeChanges false it only
	/// probes, as Reshuffle does, and touches neither the glows nor the shuffle. In both modes it
	/// clears allMoves, advances the search-order cycle and clears selected.
	/// </summary>
	private bool FastBot (bool makeChanges)
	{
		bool foundSuggestion = true;
		bool foundExtra = true;
		
		allMoves.Clear ();
		
		// The two flags pick the scan function and the pass order. reverseSearch2 flips on every
		// call and reverseSearch on every second call, so starting from (true, true) the calls
		// run: ReArrayFcn H then V, ReArrayFcn V then H, ReArrayFlipFcn H then V, ReArrayFlipFcn V
		// then H, then repeat. A true result from a pass skips the later passes, and the
		// special-candy pass runs only when both line passes fail.
		if (reverseSearch)
		{	
			if(reverseSearch2)
			{
				if(!ReArrayFcn(new redel(FindValidHMatch)))
				{
					if(!ReArrayFcn(new redel(FindValidVMatch)))
					{
						// No line match was found, so only a special-candy move can remain.
						foundExtra = false;
					
						if(!ReArrayFcn(new redel(FindValidSpecial)))
						{
							foundSuggestion = false;
						}
					}
				}
			}
			else
			{
				if(!ReArrayFcn(new redel(FindValidVMatch)))
				{
					if(!ReArrayFcn(new redel(FindValidHMatch)))
					{
						foundExtra = false;

						if(!ReArrayFcn(new redel(FindValidSpecial)))
						{
							foundSuggestion = false;
						}
					}
				}
				
				reverseSearch = !reverseSearch;
			}			
		}
		else
		{
			if(reverseSearch2)
			{
				if(!ReArrayFlipFcn(new redel(FindValidHMatch)))
				{
					if(!ReArrayFlipFcn(new redel(FindValidVMatch)))
					{
						foundExtra = false;

						if(!ReArrayFlipFcn(new redel(FindValidSpecial)))
						{
							foundSuggestion = false;
						}
					}
				}
			}
			else
			{
				if(!ReArrayFlipFcn(new redel(FindValidVMatch)))
				{
					if(!ReArrayFlipFcn(new redel(FindValidHMatch)))
					{
						foundExtra = false;

						if(!ReArrayFlipFcn(new redel(FindValidSpecial)))
						{
							foundSuggestion = false;
						}
					}
				}
				
				reverseSearch = !reverseSearch;
			}
		}
		
		reverseSearch2 = !reverseSearch2;

		// Clearing the selection stops UpdateDragCandy from moving a candy.
		selected.x = -1;
		selected.y = -1;

		// Three glow cells are created after a line match, and two after a special-candy match.
		int limit = foundExtra ? 3 : 2;
		
		if(makeChanges)
		{
			if(foundSuggestion)
			{			
				moveSuggestionFound = true;
				// The glow stays dark until glowTipDelay seconds have passed, because
				// UpdateGlowCandy only lights it once Time.time exceeds glowStart.
				glowStart = Time.time + glowTipDelay;

				DestroyGlowingCandy();							
				
				for (int i = 0; i < limit; i ++)
				{
					glowCandies [i] = CreateGlowingCandy (suggestedSwap2 [i]);
				}		
				
			}
			else
			{

				moveSuggestionFound =false;

				// When a person is playing and has made the first move, the shuffle prompt shows
				// and Reshuffle runs 1.25 s later; Invoke finds it by name, so renaming Reshuffle
				// breaks this call. The bot, clear-all levels, the editor and a board before the
				// first move reshuffle at once.
				if(!isBot && !isClearAllLevel && !isLevelEditor && LevelStateMachine.firstMoveMade) {
					level.ShufflePrompt();
					Invoke("Reshuffle", 1.25f);
				} else {
					Reshuffle();
				}
			}
		}

		return foundSuggestion;
	}
	
	/// <summary>
	/// Randomly rearranges the shuffleable cells until the board has a move, trying at most 200
	/// arrangements. Each arrangement is applied to the real board, so a failed attempt becomes the
	/// starting point of the next. Clear-all levels are never shuffled: the level is lost unless
	/// its victory conditions already hold. Afterwards the destroy flags are cleared on every cell,
	/// except when no arrangement works before the first move, where the method returns early.
	/// </summary>
	void Reshuffle() {
		hasShuffled = true;
		
		if(isClearAllLevel)
		{
			if(!level.CheckVictoryConditions(false))
			{
				level.Lose();
			}
			
			return;
		}
		
		bool foundMoves = false;
		
		int shuffleCountLimit = 200;
		int shuffleCount = 0;
		while(!foundMoves && shuffleCount < shuffleCountLimit)
		{
			shuffleCount ++;
			
			// shuffledPosition starts as the identity in row-major order at index y*nX+x; on a 9
			// by 9 board, cell (3,2) is at index 21.
			Int2[] shuffledPosition = new Int2[nX * nY];		
			
			for(int y = 0; y < nY; y ++)
			{		
				for(int x = 0; x < nX; x ++)
				{
					shuffledPosition[y * nX + x] = new Int2(x,y);
				}
			}
			
			// Walks the entries from last to first, swapping each shuffleable one with a random
			// shuffleable entry at or below it, with up to 200 draws. Entries for cells that fail
			// CanBeShuffled are never picked, so they keep their own position and are later
			// swapped with themselves.
			int i = nX * nY - 1;
			
			for(; i > 0; i --)
			{	
				if(CanBeShuffled(shuffledPosition[i]))
				{				
					bool randomSwap = false;
					
					int nShuffle = 0;
					while(!randomSwap && nShuffle < shuffleCountLimit)
					{
						nShuffle ++;
						
						// Random.value lies in [0,1], so rounding value*i picks an index from 0 to
						// i inclusive.
						int radnomIndex = Mathf.RoundToInt(UnityEngine.Random.value * i);

						if(CanBeShuffled(shuffledPosition[radnomIndex]))
						{
							Int2 tempPos = new Int2(shuffledPosition[i].x, shuffledPosition[i].y);
							shuffledPosition[i] = new Int2(shuffledPosition[radnomIndex].x, shuffledPosition[radnomIndex].y);
							shuffledPosition[radnomIndex] = tempPos;
							
							randomSwap = true;
						}
					}
				}
			}
			
			
			i = 0;
			
			for(int y = 0; y < nY; y ++)
			{		
				for(int x = 0; x < nX; x ++)
				{
					// Swaps each cell with the position drawn for its index, clearing the
					// waypoints on both first.
					Int2 pos = new Int2(x,y);
					ClearWaypoints(pos);
					ClearWaypoints(shuffledPosition[i]);
					
					SwapElements(pos, shuffledPosition[i]);
					i++;
				}
			}
			
			ArrayFcn(new del(UnTagArray));

			// An arrangement is kept only when the TagArray pass over the untagged board returns
			// false and FastBot(false) finds a move. The probe form is needed because
			// FastBot(true) would start another reshuffle on failure.
			if(!ReArrayFcn(new redel(TagArray)) && FastBot(false))
			{
				foundMoves = true;
			}
			
			shuffledPosition = null;
		}
		
		if(!foundMoves)
		{
			// Before the first move, a board with no solution is left as it is, without the
			// failure call or the warning.
			if(!LevelStateMachine.firstMoveMade)
				return;
			
			level.CantShuffle();
			Debug.LogWarning("Impossible to reshuffle board!");
		}
		else
		{
			// Runs the full search again to show the hint for the new board.
			FastBot();

			if(shuffleCount > 50)
			{
				Debug.LogWarning("Required " + shuffleCount + " to stabilise!");
			}
		}
		
		ArrayFcn(new del(UnMarkDestroyThis));	
	}
	
	void UnMarkDestroyThis(Int2 pos)
	{
		GetCandy(pos).destroySpecial = false;
		GetCandy (pos).destroyThis = false;
	}
	
	/// <summary>
	/// Decides whether a cell may take part in a reshuffle. Striped and wrapped candies qualify
	/// only while level.data.nMoves_ is at least 2, liquorice only once its hasMoved flag is set,
	/// and the other listed modifiers never. Plain candies and unlisted modifiers qualify. Boundary
	/// masks and ice exclude the cell whatever its candy.
	/// </summary>
	bool CanBeShuffled(Int2 pos)
	{
		bool shuffleable = true;
		
		switch (GetCandy(pos).modifier)
        {
            case CandyModifier.HStriped:
                if (level.data.nMoves_ < 2)
                    shuffleable = false;
                break;

            case CandyModifier.VStriped:
                if (level.data.nMoves_ < 2)
                    shuffleable = false;
                break;

            case CandyModifier.Wrapped:
                if (level.data.nMoves_ < 2)
                    shuffleable = false;
                break;
			
			case CandyModifier.ColourBomb:
				shuffleable = false;
				break;

			case CandyModifier.Locked:
				shuffleable = false;
				break;

			case CandyModifier.Meringe:
				shuffleable = false;
				break;
				
			case CandyModifier.Meringe2:
				shuffleable = false;
				break;
			
			case CandyModifier.Meringe3:
				shuffleable = false;
				break;
				
			case CandyModifier.SugarCube:
				shuffleable = false;
				break;

			case CandyModifier.MetalWall:
				shuffleable = false;
				break;
			
			case CandyModifier.Ingredient:
				shuffleable = false;
				break;

			case CandyModifier.Wildcard:
				shuffleable = false;
				break;
				
			case CandyModifier.Egg:
				shuffleable = false;
				break;
			
			case CandyModifier.Collectable:
				shuffleable = false;
				break;
				
			case CandyModifier.Collectable2:
				shuffleable = false;
				break;
				
			case CandyModifier.Gobstopper:
				shuffleable = false;
				break;
				
			case CandyModifier.PawPrint:
				shuffleable = false;
				break;
				
			case CandyModifier.Liquorice:
				shuffleable = GetCandy(pos).hasMoved;
				break;
				
			case CandyModifier.Marshmallow:
				shuffleable = false;
				break;
				
			case CandyModifier.BoardBomb:
				shuffleable = false;
				break;
				
			case CandyModifier.EmptyCell:
				shuffleable = false;
				break;
				
			case CandyModifier.IceBomb:
				shuffleable = false;
				break;
				
			case CandyModifier.IceBombTriggered:
				shuffleable = false;
				break;
        }
		
		switch(GetMask(pos).type)
		{
			case MaskType.Boundary:
				shuffleable = false;
				break;
				
			case MaskType.BoundaryFallThrough:
				shuffleable = false;
				break;
		}
		
		if(IsIce(pos))
		{
			shuffleable = false;
		}

		return shuffleable;
	}
	
	/// <summary>
	/// While a candy is selected and input is allowed, moves its object from its grid position
	/// toward the pointer, clamped to MAX_DISP: a longer drag leaves it MAX_DISP along the drag
	/// direction. The object's z is kept, so its depth does not change.
	/// </summary>
	private void UpdateDragCandy()
	{
        if (canSelect && selected.x >= 0)
        {			
		    Vector3 mousePosition = Camera.main.ScreenToWorldPoint (Input.mousePosition);
		    Vector3 selectedPosition = IndexToWorld (selected);
		    Vector3 d = DispXY (mousePosition, selectedPosition);
		    
		    float mag = Mathf.Clamp (d.magnitude, 0.0f, MAX_DISP);
		    
		    Vector3 newPosition = selectedPosition;
		    if (mag > 0.0f)
			    newPosition += d.normalized * mag;
		    if (GetCandy (selected).obj) 
			    GetCandy (selected).obj.transform.position = new Vector3 (newPosition.x, newPosition.y, GetCandy(selected).obj.transform.position.z);
        }
	}
	
	/// <summary>
	/// Per-frame animation of the hint glow and of the selected-candy highlight. The hint pulses on
	/// a timeline anchored at glowStart; the selection highlight tweens in from selectedAt and out
	/// from releasedAt.
	/// </summary>
	private void UpdateGlowCandy()
	{
		float glowIntensity = 0.0f;
		// glowPeriod spans two pulses: with glowFrequency 1 it is 2 s. Once a period has elapsed,
		// glowStart jumps 1.875 s ahead, so intensity is 0 until then.
		float glowPeriod = 1.0f / glowFrequency * 2.0f;
		
		if(Time.time - glowStart > 0.0f)
		{
			glowIntensity = 1.0f;
			
			if(Time.time - glowStart >= glowPeriod)
			{
		        glowStart = Time.time + 1.875f; /* Pause in between blinks */
				glowIntensity = 0.0f;
			}
		}
		
		// While input is blocked, a non-default input mode is active, or the next suggestion time
		// has not come, glowStart follows the clock, which keeps the elapsed time at 0 and the
		// glow off.
		if(!canSelect || inputMode != InputMode.Default || Time.time < nextSuggestion)
		{
			glowStart = Time.time;
		}

		// deltaGlow = (1 - cos^4(t*f*pi)) * 0.85 peaks at 0.85 whenever t*f is a half-integer.
		// With f = 1 it peaks at 0.5 s and 1.5 s and is 0 at 0, 1 and 2 s, giving two blinks per
		// period.
		float deltaGlow = (1.0f - Mathf.Pow(Mathf.Cos((Time.time - glowStart) * glowFrequency * Mathf.PI), 4.0f)) * 0.85f * glowIntensity;
		
		float glowScale = 0.85f + 0.25f * deltaGlow;
		
		glowMaterial.SetColor("_TintColor", glowCol * deltaGlow * 0.65f);
		
		foreach(GameObject glow in glowCandies)
		{
			if(!(glow == null) && !(glow.transform.parent == null))
			{
				// At the peak the candy grows to 1.085 in x and y.
				glow.transform.parent.localScale = new Vector3(1.0f + 0.1f * deltaGlow, 1.0f + 0.1f * deltaGlow, 1.0f);
			
				if(glow.transform.childCount > 0)
				{
					Transform glowChild = glow.transform.GetChild(0);
				
					// Children are visible only above 0.1 and scale from 0.5 up to about 0.925.
					if(deltaGlow > 0.1)
					{
						if(!glowChild.renderer.enabled)
						{
							glowChild.renderer.enabled = true;
						}
					}
					else
					{
						if(glowChild.renderer.enabled)
						{
							glowChild.renderer.enabled = false;
						}
					}
				
					glowChild.localScale = new Vector3(0.5f + 0.5f * deltaGlow, 0.5f + 0.5f * deltaGlow, 0.5f + 0.5f * deltaGlow);
				}
			
				if(glow.transform.childCount > 1)
				{
					Transform glowChild = glow.transform.GetChild(1);

					if(deltaGlow > 0.1)
					{
						if(!glowChild.renderer.enabled)
						{
							glowChild.renderer.enabled = true;
						}
					}
					else
					{
						if(glowChild.renderer.enabled)
						{
							glowChild.renderer.enabled = false;
						}
					}

					glowChild.localScale = new Vector3(0.5f + 0.5f * deltaGlow, 0.5f + 0.5f * deltaGlow, 0.5f + 0.5f * deltaGlow);
				}
			}
		}
		
		lastGlowScale = glowScale;
		
		// The glow copies are hidden whenever deltaGlow is 0 and shown otherwise. Only the first
		// entry's renderer is checked, so the whole set switches together.
		if(deltaGlow <= 0.0f)
		{
			if(glowCandies.Length > 0 && glowCandies[0] != null && glowCandies[0].renderer.enabled)
			{
				foreach(GameObject glow in glowCandies)
				{
					if(glow != null)
					{
						glow.renderer.enabled = false;
					}
				}
			}
		}
		else
		{
			if(glowCandies.Length > 0 && glowCandies[0] != null && !glowCandies[0].renderer.enabled)
			{
				foreach(GameObject glow in glowCandies)
				{
					if(glow != null)
					{
						glow.renderer.enabled = true;
					}
				}
			}
		}
		
		if(selectedCandyModel)
		{
			float selectedDelta = 1.0f;

			float animTime = glowLambda;
	
			
			// tweenTime counts time since selection in units of glowLambda. Below 1 the highlight
			// grows as sin^2(t*pi/2), for example 0.5 at t = 0.5.
			float tweenTime = (Time.time - selectedAt) / animTime;
			
			if(tweenTime < 1.0f)
			{
				selectedDelta = 1.0f - Mathf.Pow(Mathf.Cos(tweenTime * Mathf.PI / 2.0f), 2.0f);
			}
			else if(Time.time > releasedAt && releasedAt > 0.0f)
			{
				// After release the value continues from 1 toward 2, so sin^2 falls back to 0: at
				// 1.5 it is 0.5, and from 2 on it stays 0.
				tweenTime = (Time.time - releasedAt) / animTime + 1.0f;
				
				if(tweenTime < 2.0f)
				{
					selectedDelta = 1.0f - Mathf.Pow(Mathf.Cos(tweenTime * Mathf.PI / 2.0f), 2.0f);
				}
				else
				{
					selectedDelta = 0.0f;
				}
			}
			else
			{
				selectedDelta = 1.0f;
			}

			if(selectedCandyModel.transform.childCount > 0)
			{
				Transform selectedChild = selectedCandyModel.transform.GetChild(0);
				
				// Children scale from 0.25 at rest to 1 when fully selected.
				float selectedScale = 0.25f + selectedDelta * 0.75f;

				selectedChild.localScale = Vector3.one * selectedScale;
			}

			if(selectedCandyModel.transform.childCount > 1)
			{
				Transform selectedChild = selectedCandyModel.transform.GetChild(1);
				
				float selectedScale = 0.25f + selectedDelta * 0.75f;
				
				selectedChild.localScale = Vector3.one * selectedScale;
			}

			selectedCandyMaterial.SetColor("_TintColor", glowCol * selectedDelta);
			

			// The highlight object is destroyed once it has been released, has faded below 0.1,
			// and tweenTime exceeds 3*glowLambda; both timestamps then return to 0.
			if(tweenTime > 3f *animTime && releasedAt > 0.0f && selectedDelta < 0.1f)
			{
				releasedAt = 0;
				selectedAt = 0;
				Destroy(selectedCandyModel);	
			}
		}
	}


	/// <summary>
	/// Clears isPainted on every cell.
	/// </summary>
	public void ResetBrush()
	{
		ArrayFcn(new del(ResetBrushFcn));
	}
	
	private void ResetBrushFcn (Int2 pos)
	{
		GetCandy (pos).isPainted = false;
	}
    
    /// <summary>
    /// Stores moveNumber in botData_winAt; ResetBotData sets it to 0 and StopBot to -1.
    /// </summary>
    public void SetBotDataWin(int moveNumber)
    {
        botData_winAt = moveNumber;
    }

    private void ResetBotData()
    {
        botData_winAt = 0;
    }
	
	/// <summary>
	/// Plays one bot move: refreshes allMoves through FindAllMoves, picks one with the next
	/// pre-drawn value from botMoves, swaps the pair and runs the board update. The index scales
	/// the value to the list: value 0.4 with 6 moves gives round(0.4*5) = 2. When allMoves is empty
	/// the counter does not advance, so the same value is used on the next call.
	/// </summary>
	private void BotMove ()
	{
		if(botStop)
        {
			return;
        }
		FindAllMoves ();

		int index = Mathf.RoundToInt(botMoves [nBotMoves] * (allMoves.Count - 1));
	
		if (allMoves.Count > 0) {
			nBotMoves++;
	
			Swap swapPair = (Swap)allMoves [index];
	
			selected = new Int2 (swapPair.pos1.x, swapPair.pos1.y); 
			swap = new Int2 (swapPair.pos2.x, swapPair.pos2.y);
			
			SwapElements (selected, swap);
	
			GetCandy (swap).isMoving = true;
			GetCandy (selected).isMoving = true;
			
			CheckArray ();
			UpdateState ();
			
			// slowBot is switched off once nBotMoves reaches nBotMoves0.
			if(nBotMoves >= nBotMoves0 && slowBot)
            {
				slowBot = false;
            }
		}
	}
	
	public int GetBotMove()
    {
        return nBotMoves;
    }
	
	/// <summary>
	/// Prepares N random values for BotMove, drawn after seeding Unity's global random generator
	/// with botSeed, so the same seed replays the same choices on the same boards. Reseeding also
	/// sets the global generator state that later Random calls, such as those in Reshuffle, draw
	/// from.
	/// </summary>
	public void SetupBotMoves(int N, int botSeed)
    {		
         botDebugStr = string.Empty;
	    ResetBotData();
	
	    botMoves = null;
	    botMoves = new float[N];
	
	    currentBotSeed = botSeed;
	    UnityEngine.Random.seed = botSeed;
	
	    for (int cItr = 0; cItr < N; cItr++)
	    {
		    botMoves[cItr] = UnityEngine.Random.value;
	    }
    }

   /// <summary>
   /// Uses lastSeed and then increments it, so after ResetBotSeed successive runs use seeds 0, 1, 2
   /// and so on.
   /// </summary>
   public void SetupBotMoves(int N)
	{
		SetupBotMoves(N, lastSeed++);
	}
	
	public void ResetBotSeed()
    {
        lastSeed = 0;
    }
    
    /// <summary>
    /// Ends bot play and its slow mode.
    /// </summary>
    public void StopBot()
    {
        botData_winAt = -1;
        isBot = false;
        slowBot = false;
    }
	
    public void RunBot(int N)
    {
        RunBot(N, false);
    }
}
