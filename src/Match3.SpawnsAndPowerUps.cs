/*
 * Refills the board from its spawn points, decides which special pieces appear as they spawn,
 * removes pieces that reach the exit cells, and runs the costume power-ups and the paid boosters.
 * Repopulate moves each new candy in from above the grid, then picks at most one special modifier
 * for it. CheckExitCells feeds collectables into CollectableRemoved, which fills the
 * powerUp1–powerUp4 counters and fires a power-up once a set of three is complete. Several fields
 * link calls: mask spawnOffset, nIngredients, ingredientsSpawned, the powerUp counters, and
 * powerUpPos/powerUpPos2/premiumPos1, which carry a cell to phase methods that Invoke calls by
 * name after a delay. Each board-changing power-up sets a move lock with SetNextMoveToAt and ends
 * with SearchAndTrigger, InvArrayFcn(SearchAndDestroy) and StartCascade, in that order.
 */
using UnityEngine;
using I2.Loc;
public partial class Match3 : MonoBehaviour
{	
	/// <summary>
	/// Called when the counter on levelState tells us there are too few moves left.
	/// Replenishes the board with new random candies.
	/// </summary>
	/// <returns>True if board state changed.</returns>
	private bool Repopulate()
	{	
		// Clear-all levels never refill, and the caller gets false, meaning no change.
		if (isClearAllLevel) return false;
		// Before the first move, nothing spawns when the level data's spawnMax[2] holds 999.
		if ((!LevelStateMachine.firstMoveMade)&&(level.data.spawnMax[2]==999)) return false;
		
		// Becomes true as soon as any spawn point gets a candy.
		bool state=false;
		foreach (Int2 pos in spawnPoints)
		{		
			// The first special choice sets this flag, and every later check except the cookie
			// check tests it. Only one special modifier can win per spawned candy, in the order
			// written.
			bool spawnTapped=false;

			// The candy starts above the grid at nY plus the column's spawnOffset. With nY=9 and
			// spawnOffset=1 it starts at y=10, and the next spawn in that column starts at y=11.
			Int2 pos2=new Int2(pos.x,nY+GetMask(pos).spawnOffset);
			if (isTutorial)
			{
				// Tutorials start the candy just above its own cell, capped at nY. For pos.y=3 and
				// spawnOffset=1, the start is min(4,9)+1 = 5.
				int tutorial_spawnOffset=Mathf.Min(pos.y+1,nY);
				pos2=new Int2(pos.x,tutorial_spawnOffset+GetMask(pos).spawnOffset);
			}

			// Only empty cells are filled. Occupied spawn points leave state unchanged.
			if (GetCandy(pos).modifier==CandyModifier.EmptyCell)
			{
				// The offset grows after pos2 has been computed, so it affects only the next spawn
				// into this column. ResetSpawnOffset sets it back to 1.
				GetMask(pos).spawnOffset++;
				state=true;
				
				// The candy is placed off the grid first. The loop below then steps it down one
				// row at a time, so it slides into view.
				TeleportCandy(pos,pos2);
				
				//Animate slide: spring movement to emphasize spawning out of the grid
				while(pos2.y>pos.y)
				{
					// The last step brings pos2 onto pos itself, which leaves the candy's final
					// target at its real cell.
					pos2.y--;
					SetCandyPos(pos,pos2);
					if (GetCandy(pos).obj!=null)
					{
						TranslateCandy translateScript=GetCandy(pos).obj.GetComponent<TranslateCandy>();
						if (translateScript)
							translateScript.SetSpringTightness(1);//Don't vary the spring rate with gravity distance as it looks weird
					}
				}
				
				// Resetting before RandomizeCandy stops any leftover properties of the emptied
				// cell from carrying over to the new candy.
				GetCandy(pos).ResetProperties();//Initialize candy with default values
				RandomizeCandy(pos);
	            // A fortune cookie is spawned once per board at most, because
	            // hasSpawnedFortuneCookie is set here. It never spawns for bots or slow bots. At
	            // the cookie cap, the flag is left false, so ReachedCookieCap is called again at
	            // the next qualifying spawn.
	            if (PlayerProfile.movesUntilNextCookie<=0 && !isBot && !slowBot && level.CanSpawnGifts() && hasSpawnedFortuneCookie==false)
	            {
	                if (PlayerProfile.nCookiesCollected < PlayerProfile.MAX_COOKIES)
	                {
	                    hasSpawnedFortuneCookie=true;
	                    GetCandy(pos).modifier = CandyModifier.FortuneCookie;
	                    PlayerProfile.FortuneCookieSpawned();
	                    spawnTapped=true;
	                }
	                else
	                {
	                    PlayerProfile.ReachedCookieCap();
	                }
	            }

				// A costume box needs costumeProgress below 3, no cookie on this candy, and no
				// earlier box on this board.
				if (PlayerProfile.movesUntilNextCostume <= 0 && !isBot && !slowBot && PlayerProfile.costumeProgress < 3 && level.CanSpawnGifts() && hasSpawnedCostumeBox == false && spawnTapped == false)
				{
					hasSpawnedCostumeBox = true;
					GetCandy(pos).modifier = CandyModifier.CostumeContainer;
					PlayerProfile.CostumeSpawned();
					spawnTapped = true;
				}


				// Each blocker check draws its own Random.value against nSpawn. With nSpawn=0.1
				// and two enabled types, the first wins 10% of the time and the second 9% (0.9 ×
				// 0.1).
				if (GetMask(pos).canSpawnCookies&&spawnTapped==false&&Random.value<level.data.nSpawn)
				{
					GetCandy(pos).modifier=CandyModifier.Liquorice;
					// Liquorice has no colour, so its type is cleared.
					GetCandy(pos).type=CandyType.None;
					spawnTapped=true;
				}
				if (GetMask(pos).canSpawnMarshmallows&&spawnTapped==false&&Random.value<level.data.nSpawn)
				{
					GetCandy(pos).modifier=CandyModifier.Marshmallow;
					spawnTapped=true;
				}
				// Eggs are held back after a vertical stripe fires. nEggs_ counts eggs spawned so
				// far against the level's nEggs cap.
				if (GetMask(pos).canSpawnEggs&&spawnTapped==false&&wasVStripeFired==false&& Random.value<level.data.nSpawn && level.data.nEggs_<level.data.nEggs)
				{
					level.data.nEggs_++;
					GetCandy(pos).modifier=CandyModifier.Egg;
					spawnTapped=true;
				}
				// Board bombs use the same nEggs_ counter and cap as eggs, so the two together
				// stay within nEggs.
				if (GetMask(pos).canSpawnBombs&&spawnTapped==false&&Random.value<level.data.nSpawn && level.data.nEggs_<level.data.nEggs)
				{
					level.data.nEggs_++;
					GetCandy(pos).modifier=CandyModifier.BoardBomb;
					spawnTapped=true;
				}
				// The chance comes from GetSpawnProbability with the number of ingredients
				// currently on the board. Cells that force gobstoppers never get ingredients.
				if (GetMask(pos).canSpawnIngredients&&GetMask(pos).canSpawnGobstoppers100==false&&spawnTapped==false&&Random.value<level.GetSpawnProbability(nIngredients))
				{
					// After a vertical stripe has fired, passed rolls are throttled. Starting from
					// candyCount=0, six rolls only increment it, and the seventh (candyCount 6 >
					// 5) spawns and resets it to 0.
					if (wasVStripeFired==false||candyCount>5)
					{
						candyCount=0;
						// SpawnRandomIngredient may place nothing when every colour quota is met,
						// but spawnTapped is still set, so the gobstopper roll is skipped.
						SpawnRandomIngredient(pos);
						spawnTapped=true;
					}
					else
					{
						candyCount++;
					}
				}
				if (GetMask(pos).canSpawnGobstoppers&&GetMask(pos).canSpawnGobstoppers100==false&&spawnTapped==false&&Random.value<level.data.nSpawn)
				{
					GetCandy(pos).modifier=CandyModifier.Gobstopper;
					spawnTapped=true;
				}

				// Cells marked canSpawnGobstoppers100 get a gobstopper whenever no earlier choice
				// was made.
				if (GetMask(pos).canSpawnGobstoppers100&&spawnTapped==false)
				{
					GetCandy(pos).modifier=CandyModifier.Gobstopper;
					spawnTapped=true;
				}
				
				// Marking the candy as moved before CreateCandyModel means later type or modifier
				// changes don't replay the spawn animation.
				GetCandy(pos).hasEverMoved=true;//Subsequent modifications of candy type don't require play of spawn animation
				
				// The model is built only after every modifier choice, so it shows the final
				// special piece.
				CreateCandyModel(pos,0);	
			}			
		}
		return state;
	}

    /// <summary>
    /// When there are no more valid swaps, spawn counter starts from the begining
    /// </summary>
	private void ResetSpawnOffset()
	{
		foreach (Int2 pos in spawnPoints)
		{
			// 1 is the base offset, so the first spawn after a reset starts at nY+1.
			GetMask(pos).spawnOffset=1;
		}
	}
	
	/// <summary>
	/// Picks a random ingredient and adds it to the spawn position
	/// </summary>
	/// <param name="pos">Position in the grid to place the ingredient</param>
	private void SpawnRandomIngredient(Int2 pos)
	{
		// RoundToInt(value*5) gives 0 to 5. The end values 0 and 5 are each about half as likely
		// as 1 to 4.
		int ingredientType=Mathf.RoundToInt(Random.value*5);//Index which determines the candy colour of ingredient, cycles round incrementally

		// Costume levels never spawn ingredients here, so the cell keeps what RandomizeCandy gave
		// it.
		if (level.SpawnCostumes()==false)
		{
		// Tries all six colours once, starting at the random index and wrapping. Starting at 4,
		// the order is 4, 5, then at ic=2 ingredientType becomes -2, giving index 0, then 1, 2, 3.
		for (int ic=0; ic<6; ic++)
		{
			if (ingredientType+ic>5)
				ingredientType=-ic;//Gradually iterate down the green/red/yellow line for subsequently more difficult ingredients
			
			// The first colour whose spawned count is still below the level's count for that
			// colour gets the ingredient.
			if (ingredientsSpawned[ingredientType+ic]<level.GetIngredientCount(ingredientType+ic))
			{
				ingredientsSpawned[ingredientType+ic]++;
				// nIngredients counts ingredients on the board. CheckExitCells decrements it when
				// one is collected.
				nIngredients++;
				GetCandy(pos).type=IndexToType(ingredientType+ic);
				GetCandy(pos).modifier=CandyModifier.Ingredient;
				break;
			}
		}
		}
	}
	
	/// <summary>
	/// Swap number to introduce some entropy into the ingredient path colour choice
	/// </summary>
	private void RandomizeCostumeSet()
	{
		// Picks a set in 0..2 that differs from the current one, redrawing until it does. After a
		// power-up sets costumeSet to -1, the first draw always differs.
		int set=costumeSet;
		while( set==costumeSet)
		{
			set=Mathf.RoundToInt(Random.value*2);
		}		
		costumeSet=set;
		
		// The costume order starts again from its first entry whenever the set changes.
		costumeIndex=0;

		// Six values select the six orderings of the three tmpTable entries. As with the
		// ingredient index, 0 and 5 come up half as often as the others.
		int value=Mathf.RoundToInt(Random.value*5);

		switch (value)
		{
		case 0:
			costumes[0]=tmpTable[0];
			costumes[1]=tmpTable[1];
			costumes[2]=tmpTable[2];
			break;
		case 1:
			costumes[0]=tmpTable[2];
			costumes[1]=tmpTable[1];
			costumes[2]=tmpTable[0];
			break;
		case 2:
			costumes[0]=tmpTable[0];
			costumes[1]=tmpTable[2];
			costumes[2]=tmpTable[1];
			break;
		case 3:
			costumes[0]=tmpTable[1];
			costumes[1]=tmpTable[0];
			costumes[2]=tmpTable[2];
			break;
		case 4:
			costumes[0]=tmpTable[2];
			costumes[1]=tmpTable[0];
			costumes[2]=tmpTable[1];
			break;
		case 5:
			costumes[0]=tmpTable[1];
			costumes[1]=tmpTable[2];
			costumes[2]=tmpTable[0];
			break;
		}
	}
	/// <summary>
	/// Convert the index of an ingredient back into a CandyType that can be read by GetCandy()
	/// This swapping between indexes gives a bit more flexibility when changing the spawn pattern of ingredients
	/// </summary>
	/// <returns>The candy type of ingredient</returns>
	/// <param name="index">Index of ingredient</param>
	private CandyType IndexToType(int index)
	{
		// Indices outside 0..5 fall through and return None. The order 0=Red to 5=Purple must
		// match TypeToIndex, which CheckExitCells and CollectableRemoved use to map back.
		CandyType tmpColour = CandyType.None;
		switch (index)
		{
		case 0:
			tmpColour=CandyType.Red;
			break;
		case 1:
			tmpColour=CandyType.Orange;
			break;
		case 2:
			tmpColour=CandyType.Yellow;
			break;
		case 3:
			tmpColour=CandyType.Green;
			break;
		case 4:
			tmpColour=CandyType.Blue;
			break;
		case 5:
			tmpColour=CandyType.Purple;
			break;
		}
		
		return tmpColour;
	}
	
	/// <summary>
	/// Checks the cells at the base of the board and destroys ingredients that end there,
	/// decrementing nIngredients by 1 for each ingredient destroyed
	/// </summary>
	/// <returns>True if board state has changed.</returns>
	private bool CheckExitCells()
	{
		bool state=false;
		foreach (Int2 pos in exitPoints)
		{

			// Exit cells are checked for ingredients and collectables first. Eggs get their own
			// pass below.
			if (GetCandy(pos).modifier==CandyModifier.Ingredient)
			{
				// The colour index is read from the cell before the candy is destroyed, because
				// DestroyCandy follows.
				level.IngredientCollected(TypeToIndex(GetCandy(pos).type));
				nIngredients--;

				// deathDelay is set before DestructionFX and DestroyCandy. The same value also
				// delays the collection sound.
				GetCandy(pos).deathDelay=1.25f;//Used to control when in the candy animation the blocker count will decrement, player will want to see candy shrink before seeing stack shrink

				DestructionFX(pos);
				// The modifier is cleared before DestroyCandy, so the destroyed cell no longer
				// counts as an ingredient.
				GetCandy(pos).modifier=CandyModifier.None;
				DestroyCandy(pos);
				state=true;
				
				// SFXnextCollection throttles the sound: however many exit cells collect at once,
				// at most one sound plays per SFXdurationCollection window.
				if (Time.time>SFXnextCollection&&PlayerProfile.soundVolume>0)
				{	
					SFXnextCollection=Time.time+SFXdurationCollection;
					FXSoundManager.Instance.PlaySound("pu_collection",GetCandy(pos).deathDelay);
				}
			}
			else if (GetCandy(pos).modifier==CandyModifier.Collectable || GetCandy(pos).modifier==CandyModifier.Collectable2)
			{

				// This must run while the modifier is still Collectable or Collectable2, because
				// CollectableRemoved switches on it.
				CollectableRemoved(pos);
				
				GetCandy(pos).deathDelay=0.5f;//Used to control when in the candy animation the blocker count will decrement, player will want to see candy shrink before seeing stack shrink
				
				DestructionFX(pos);
				GetCandy(pos).modifier=CandyModifier.None;
				DestroyCandy(pos);
				state=true;
				// Collectables also decrement nIngredients, the same as ingredients.
				nIngredients--;
				
				if (Time.time>SFXnextCollection&&PlayerProfile.soundVolume>0)
				{	
					SFXnextCollection=Time.time+SFXdurationCollection;
					FXSoundManager.Instance.PlaySound("pu_collection",GetCandy(pos).deathDelay);
				}
			}
		}

		foreach (Int2 pos in exitPoints)
		{
			// Eggs are removed only while no win animation is playing and the victory conditions
			// are not yet met.
			if (GetCandy(pos).modifier==CandyModifier.Egg&&isLevelWonAnimation==false&&level.CheckVictoryConditions()==false)
			{
				GetCandy(pos).deathDelay=0.3f;//Used to control when in the candy animation the blocker count will decrement, player will want to see candy shrink before seeing stack shrink
				
				DestructionFX(pos);
				GetCandy(pos).modifier=CandyModifier.None;
				DestroyCandy(pos);
				state=true;

				if (Time.time>SFXnextCollection&&PlayerProfile.soundVolume>0)
				{	
					SFXnextCollection=Time.time+SFXdurationCollection;
					FXSoundManager.Instance.PlaySound("pu_collection",GetCandy(pos).deathDelay);
				}
				
				// Players see EggDropped 1.5 s later through Invoke. Bots call it at once, with no
				// wait.
				if (isBot==false)
				{
					level.Invoke("EggDropped",1.5f);
				}
				else
				{
					level.EggDropped();
				}
			}
		}


		return state;
	}
	
	/// <summary>
	/// Called when collectable reaches the bottom of the board, decrements the corresponding counter for the powerup
	/// collectable type: 0=Flying Ace cookie, 1=Joe Cool, 2=Super Snoop, 3=Ice Cream
	/// </summary>
	/// <param name="pos">Position of the collectable candy.</param>
	private void CollectableRemoved(Int2 pos)
	{
		// The colour index 0..5 is split into two triples: 0–2 and 3–5.
		int type = TypeToIndex(GetCandy(pos).type);
		
		switch (GetCandy(pos).modifier)
		{
		case CandyModifier.Collectable:
			// A Collectable with index 0–2 adds to powerUp1, and one with 3–5 adds to powerUp2 at
			// index minus 3. For example, index 4 increments powerUp2[1]. Collectable2 feeds
			// powerUp3 and powerUp4 the same way.
			if (type<3)
			{
				powerUp1[type]++;
			}
			else
			{
				type-=3;
				powerUp2[type]++;
			}
			break;
		case CandyModifier.Collectable2:
			if (type<3)
			{
				powerUp3[type]++;
			}
			else
			{
				type-=3;
				powerUp4[type]++;
			}
			break;
		}

		// A set fires when each of its three slots holds at least 1. One is taken from each slot,
		// so extras carry over. The four checks run in sequence, so more than one set can fire in
		// a single call.
		bool allGathered=true;
		for (int i=0; i<3; i++)
		{
			if (powerUp1[i]<1)
			{
				allGathered=false;
			}
		}
		if (allGathered)
		{
			powerUp1[0]--;
			powerUp1[1]--;
			powerUp1[2]--;

			ActivatePowerUp1();
			// -1 matches no set, so RandomizeCostumeSet may choose any set next.
			costumeSet=-1;
		}

		allGathered=true;
		for (int i=0; i<3; i++)
		{
			if (powerUp2[i]<1)
			{
				allGathered=false;
			}
		}
		if (allGathered)
		{
			powerUp2[0]--;
			powerUp2[1]--;
			powerUp2[2]--;
			
			ActivatePowerUp2();
			costumeSet=-1;
		}
		
		allGathered=true;
		for (int i=0; i<3; i++)
		{
			if (powerUp3[i]<1)
			{
				allGathered=false;
			}
		}
		if (allGathered)
		{
			powerUp3[0]--;
			powerUp3[1]--;
			powerUp3[2]--;
			
			ActivatePowerUp3();
			costumeSet=-1;
		}
		
		allGathered=true;
		for (int i=0; i<3; i++)
		{
			if (powerUp4[i]<1)
			{
				allGathered=false;
			}
		}
		if (allGathered)
		{
			powerUp4[0]--;
			powerUp4[1]--;
			powerUp4[2]--;
			
			ActivatePowerUp3();
			costumeSet=-1;
		}
	}
	
	/// <summary>
	/// Cookie Cut: Scan the board to find the row with the highest weighting then remove it
	/// </summary>
	public void ActivatePowerUp1()
	{
		wasMoveMade = true;
		int row=-1;
		// Weights can be negative. Row stays -1 only if every row sums to -100 or less.
		float weightMax=-100;
		Int2 pos=new Int2(-1,-1);
		//Determine which row is most valuable
		for (int j=0; j<nY; j++)
		{
			float weight=0;
			for (int i=0; i<nX; i++)
			{
				pos.x=i;
				pos.y=j;
				weight+=GetCellWeight(pos);
			}
			// The strict > keeps the lowest row index when two rows tie.
			if (weight>weightMax)
			{
				row=j;
				weightMax=weight;
			}
		}
		
		if (row>-1)
		{
			//Remove candies
			pos.x=0;
			pos.y=row;
			
			float pause=0.2f;
			// The move lock is 0.2 s per column plus 0.5 s, so nX=9 gives 2.3 s.
			SetNextMoveToAt(Time.time+pause*nX+0.5f);
			RowBlast(pos,0.05f,1.75f,true);
			
			pos.x=-1;

			if (isBot==false)
			{
				animFlyingAce.Play();
				
				if (PlayerProfile.soundVolume>0)
				{
					FXSoundManager.Instance.PlaySound("pu_cost_skate",0f);
				}
			}
		}
		
		// These three calls run after every power-up board change, in this order, to resolve
		// chains and start refilling.
		SearchAndTrigger();
		InvArrayFcn(SearchAndDestroy);
		StartCascade();				
	}
	
	/// <summary>
	/// Bon Bon Bonanza: Choose random location on the grid and create a colourbomb
	/// </summary>
	public void ActivatePowerUp2()
	{
		wasMoveMade = true;
		bool posFound=false;
		int attempts=0;
		Int2 pos=new Int2(-1,-1);
		Int2 pos2=new Int2(-1,-1);

		// Up to 200 random tries within the central half of the board. For nX=9,
		// Random.value×3.5+2.25 rounds to a column from 2 to 6.
		while (posFound==false&&attempts<200)
		{
			attempts++;
			pos.x=Mathf.RoundToInt(((Random.value*(nX*0.5f-1f))+(nX*0.25f)));
			pos.y=Mathf.RoundToInt(((Random.value*(nY*0.5f-1f))+(nY*0.25f)));
			// A candidate is rejected if any orthogonal neighbour is already a colour bomb.
			// Off-board neighbours are skipped by IsValidIndex.
			if (CanBeShuffled(pos))
			{
				posFound=true;

				pos2.x=pos.x-1;
				pos2.y=pos.y;
				if (IsValidIndex(pos2)&&ShouldJoeCoolAvoid(pos2)==true){posFound=false;}
				pos2.x=pos.x+1;
				pos2.y=pos.y;
				if (IsValidIndex(pos2)&&ShouldJoeCoolAvoid(pos2)==true){posFound=false;}
				pos2.x=pos.x;
				pos2.y=pos.y-1;
				if (IsValidIndex(pos2)&&ShouldJoeCoolAvoid(pos2)==true){posFound=false;}
				pos2.x=pos.x;
				pos2.y=pos.y+1;
				if (IsValidIndex(pos2)&&ShouldJoeCoolAvoid(pos2)==true){posFound=false;}
			}

		}
		
		// If all 200 tries fail, nothing is placed, but wasMoveMade has already been set.
		if (posFound)
		{
			// The chosen cell is stored in a field because the phase methods, started by Invoke,
			// take no arguments.
			powerUpPos2=new Int2(pos.x,pos.y);

			float flySpeed=1.75f;
			SetNextMoveToAt(Time.time+flySpeed+0.75f);

			if (isBot==false)
			{
				animJoeCool.Play();
				// Phase3 (particles and cascade) runs at 1.5 s, before Phase2 (bomb creation) at
				// 1.75 s.
				Invoke("ActivatePowerUp2_Phase3",flySpeed-0.25f);
				Invoke("ActivatePowerUp2_Phase2",flySpeed);

				if (PlayerProfile.soundVolume>0)
				{
					FXSoundManager.Instance.PlaySound("pu_cost_joe_cool",0f);
				}
			}
			else
			{
				// Bots get the bomb immediately, with no animation and no cascade.
				GetCandy(powerUpPos2).modifier=CandyModifier.ColourBomb;
				CreateCandyModel(powerUpPos2,0);
			}
		}
		
	}
	private void ActivatePowerUp2_Phase2()
	{
		BlastAnimation(powerUpPos2,false);

		// A colour bomb needs a colour, so a cell with type None is given Red.
		if (GetCandy(powerUpPos2).type==CandyType.None)
			GetCandy(powerUpPos2).type=CandyType.Red;
		
		GetCandy(powerUpPos2).modifier=CandyModifier.ColourBomb;
		CreateCandyModel(powerUpPos2,0);
	}
	private void ActivatePowerUp2_Phase3()
	{
		// Moving the particles 0.5 toward the camera on z draws them in front of the candy.
		Vector3 tmpDisplayPos=new Vector3(IndexToWorld(powerUpPos2).x,IndexToWorld(powerUpPos2).y,IndexToWorld(powerUpPos2).z-0.5f);
		Object.Instantiate (joeCoolParticles,tmpDisplayPos,Quaternion.identity);
		
		SearchAndTrigger();
		InvArrayFcn(SearchAndDestroy);
		StartCascade();		
	}

	private bool ShouldJoeCoolAvoid(Int2 pos)
	{
		if (GetCandy(pos).modifier==CandyModifier.ColourBomb)
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Snoopy: Choose column to clear
	/// </summary>
	public void ActivatePowerUp3()
	{	
		wasMoveMade = true;
		int column=-1;
		// The column search uses the vertical weighting: eggs count -100 and ingredients +8, which
		// steers the blast toward ingredient columns and away from egg columns.
		float weightMax=-100;
		Int2 pos=new Int2(-1,-1);
		//Determine which column is most valuable
		for (int i=0; i<nX; i++)
		{
			float weight=0;
			for (int j=0; j<nY; j++)
			{
				pos.x=i;
				pos.y=j;
				weight+=GetCellWeight(pos,true);
			}
			if (weight>weightMax)
			{
				column=i;
				weightMax=weight;
			}
		}
		
		if (column>-1)
		{
			//Remove candies
			pos.x=column;
			pos.y=0;
			
			float pause=0.085f;
			// The column lock is 0.085 s per column (nX), unlike the row power-up's 0.2 s plus 0.5
			// s.
			SetNextMoveToAt(Time.time+pause*nX);
			
			ColumnBlast(pos,true);

			pos.y=-6;

			if (isBot==false)			
			{	
				animSuperSnoopy.Play();
			
				if (PlayerProfile.soundVolume>0)
				{
					FXSoundManager.Instance.PlaySound("pu_cost_super",0f);
				}
			}
			
			SearchAndTrigger();
			InvArrayFcn(SearchAndDestroy);
			StartCascade();

		}
	}
	
	/// <summary>
	/// Ice Cream: Not yet implemented
	/// </summary>
	private void ActivatePowerUp4()
	{
		
	}
	
	/// <summary>
	/// Weight function for candies, used to determine which route to take for cookies and which row/column to remove
	/// for FlyingAce and Super Snoopy powerups
	/// </summary>
	/// <returns>The cell weight.</returns>
	/// <param name="pos">Position.</param>
	private float GetCellWeight(Int2 pos,bool isVertical=false)
	{
		// For example, a Jelly1 cell at x=4, y=3 that is not on the boundary and holds a Wrapped
		// candy weighs 10+0.25−4+0.1+0.02 = 6.37.
		float weight = 0;

		switch (GetMask(pos).type)
		{
		case MaskType.Jelly1:
			weight+=10;
			break;
		case MaskType.Jelly2:
			weight+=10;
			break;		
		}
		
		// A boundary cell drops its jelly bonus to 0, but the modifier and ice adjustments below
		// still apply to it.
		if (IsBoundary(pos))
		{
			weight = 0;
		}
		else
		{
			weight += 0.25f;
		}
		
		switch (GetCandy(pos).modifier)
		{
		case CandyModifier.ColourBomb:			
			weight -= 8;
			break;
		case CandyModifier.Wrapped:
			weight -= 4;
			break;
		case CandyModifier.HStriped:
			weight -= 2;
			break;
		case CandyModifier.VStriped:
			weight -= 2;
			break;
		case CandyModifier.Meringe:
			weight +=1;
			break;		
		case CandyModifier.Meringe2:
			weight +=1;
			break;	
		case CandyModifier.Meringe3:
			weight +=1;
			break;	
		case CandyModifier.SugarCube:
			weight +=1;
			break;
		case CandyModifier.Liquorice:
			weight+=0.5f;
			break;		
		case CandyModifier.Marshmallow:
			weight+=0.5f;
			break;			
		case CandyModifier.BoardBomb:
			weight-=2;
			break;
		case CandyModifier.IceBomb:			
			weight -= 8;
			break;
		case CandyModifier.PawPrint:			
			weight+=1;
			break;
		case CandyModifier.Locked:			
			weight+=1;
			break;

		case CandyModifier.Egg:			
			if (isVertical)
			{
				weight-=100;
			}
			break;
		case CandyModifier.Ingredient:
			if (isVertical)
			{
				weight+=8;
			}
			break;
		}

		if (IsIce(pos))
			weight+=1f;

		// A small centre bias favours column and row 4 (0.1) over 3 and 5 (0.02), so near-ties go
		// to the middle.
		if (pos.x==4)
			weight += 0.1f;
		
		if (pos.x==3)
			weight += 0.02f;
		
		if (pos.x==5)
			weight += 0.02f;
		
		if (pos.y==4)
			weight += 0.1f;
		
		if (pos.y==3)
			weight += 0.02f;
			
		if (pos.y==5)
			weight += 0.02f;
		
		
		return weight;
	}
	
	
	public void PremiumPowerUp1(Int2 pos)
	{
		wasMoveMade = true;
		level.PowerupUsed();

		premiumPos1=new Int2(pos.x,pos.y);
		SetNextMoveToAt(Time.time+2.75f);

		// The three ifs run one after another. A Meringe3 steps to Meringe2, then Meringe, then
		// loses its type, all in one call.
		if (GetCandy (pos).modifier == CandyModifier.Meringe3) {
			GetCandy (pos).modifier = CandyModifier.Meringe2;
		}
		if (GetCandy (pos).modifier == CandyModifier.Meringe2) {
			GetCandy (pos).modifier = CandyModifier.Meringe;
		}
		if (GetCandy (pos).modifier == CandyModifier.Meringe) {
			GetCandy (pos).type=CandyType.None;
		}

		// This only marks the cell for destruction. SearchAndDestroy in Phase2 removes it.
		GetCandy(pos).destroyThis=true;
		GetCandy(pos).destroySpecial=true;
		GetCandy(pos).deathDelay=0;

		ShakeCandy(pos,0,true);


		if (isBot==false)
		{
			animLucyPounder.Play();
			
			if (PlayerProfile.soundVolume>0)
			{
				wobbleSound.Play();
				FXSoundManager.Instance.PlaySound("pu_b_lucy_pounder",0f);
			}
		}

		// Phase2 runs at 1.6 s, inside the 2.75 s move lock set above.
		Invoke("PremiumPowerUp1_Phase2",1.6f);
	}
	
	private void PremiumPowerUp1_Phase2()
	{
		wobbleSound.Stop();
		
		if (PlayerProfile.soundVolume>0)
		{
			FXSoundManager.Instance.PlaySound("pu_candy_removed_booster",0.08f);
		}

		// Ice on the target is thawed before the blast animation.
		if (IsIce(premiumPos1))
		{
			UnFreeze(premiumPos1);
		}


		ShakeCandy(premiumPos1,0,false);	
		BlastAnimation(premiumPos1,false);

		SearchAndTrigger();
		InvArrayFcn(SearchAndDestroy);
		StartCascade();		
	}
	
	private void StopShakingCandies(Int2 pos)
	{
		GetCandy(pos).obj.gameObject.GetComponent<RotateCandy>().Stop();
	}

	/// <summary>
	/// result true starts the RotateCandy shake and false stops it. A positive delay schedules the
	/// call by name with Invoke. The whole branch is skipped when the candy has no object, but
	/// areCandiesShaking is still set.
	/// </summary>
	private void ShakeCandy(Int2 pos,float delay,bool result)
	{
		areCandiesShaking=true;
		if (GetCandy(pos).obj!=null)
		if (delay>0)
		{
			if (result)
			{
				if (CanShake(pos))
					GetCandy(pos).obj.gameObject.GetComponent<RotateCandy>().Invoke("Play",delay);
			}
			else
				GetCandy(pos).obj.gameObject.GetComponent<RotateCandy>().Invoke("Stop",delay);
		}
		else
		{
			if (result)
			{
				if (CanShake(pos))
				GetCandy(pos).obj.gameObject.GetComponent<RotateCandy>().Play();
			}
			else
			{
				GetCandy(pos).obj.gameObject.GetComponent<RotateCandy>().Stop();
			}
		}
	}

	private bool CanShake(Int2 pos)
	{		
		bool result=true;
		return result;
	}
	
	private void PremiumPowerUp2(Int2 pos)
	{				
		wasMoveMade = true;
		level.PowerupUsed();

		float pause=0.085f;
		SetNextMoveToAt(Time.time+pause*nX+2.25f);
		
		if (isBot==false)
		{
			animLinusBlanket.Invoke("Play",0.75f);
			
			if (PlayerProfile.soundVolume>0)
			{
			
				wobbleSound.Play();
				FXSoundManager.Instance.PlaySound("pu_b_snoopy_snatch",0.75f);
			}
		}

		Int2 pos2=new Int2(pos.x,0);
		for (int j=0; j<nY; j++)
		{
			pos2.y=j;
			// The shake ripples out from the tapped row at 0.1 s per row of distance. With row 3
			// tapped, row 0 starts at 0.3 s.
			float delay=Mathf.Abs(j-pos.y)*0.1f;
			ShakeCandy(pos2,delay,true);
		}

		// y=0 is stored so that ColumnBlast in Phase2 starts from the column's first row.
		powerUpPos=new Int2(pos.x,0);
		Invoke("PremiumPowerUp2_Phase2",2.25f);
	}
	
	private void PremiumPowerUp2_Phase2()
	{
		wobbleSound.Stop();
		
		Int2 pos2=new Int2(powerUpPos.x,0);
		for (int j=0; j<nY; j++)
		{
			pos2.y=j;
			if (PlayerProfile.soundVolume>0&&IsBoundary(pos2)==false)
			{
				// Non-boundary cells each get a removal sound, staggered 0.08 s per row index and
				// starting at 0.08 s.
				FXSoundManager.Instance.PlaySound("pu_candy_removed_booster",j*0.08f+0.08f);
			}
			ShakeCandy(pos2,0,false);
		}

		ColumnBlast(powerUpPos,true);
	
		SearchAndTrigger();
		InvArrayFcn(SearchAndDestroy);
		StartCascade();		
	}
	
	public void PremiumPowerUp3(Int2 pos)
	{
		wasMoveMade = true;
		level.PowerupUsed();

		float pause=0.085f;
		SetNextMoveToAt(Time.time+pause*nX+2.25f);
		
		if (isBot==false)
		{
			animCBFastball.Invoke("Play",0.75f);
			
			if (PlayerProfile.soundVolume>0)
			{
				wobbleSound.Play();
				FXSoundManager.Instance.PlaySound("pu_b_fastball",0.75f);
			}
		}

		Int2 pos2=new Int2(0,pos.y);
		for (int i=0; i<nX; i++)
		{
			pos2.x=i;
			// Horizontal version of the ripple: 0.1 s per column of distance from the tapped
			// column.
			float delay=Mathf.Abs(i-pos.x)*0.1f;
			ShakeCandy(pos2,delay,true);
		}

		powerUpPos=new Int2(0,pos.y);
		// The row phase waits 2.55 s, longer than the column phase's 2.25 s and longer than the
		// 2.25 s part of the move lock.
		Invoke("PremiumPowerUp3_Phase2",2.55f);
	}
	
	private void PremiumPowerUp3_Phase2()
	{
		wobbleSound.Stop();
		
		Int2 pos2=new Int2(0,powerUpPos.y);
		for (int i=0; i<nX; i++)
		{
			pos2.x=i;
			if (IsBoundary(pos2)==false&&PlayerProfile.soundVolume>0)
			{
				FXSoundManager.Instance.PlaySound("pu_candy_removed_booster",i*0.08f+0.08f);
			}
			ShakeCandy(pos2,0,false);
		}
		
		RowBlast(powerUpPos,true);
		
		SearchAndTrigger();
		InvArrayFcn(SearchAndDestroy);
		StartCascade();		
	}
	
	private void PremiumPowerUp4(Int2 pos,Int2 pos2)
	{
		wasMoveMade = true;
		level.PowerupUsed();
		// This power-up changes no cells. It only records use, takes one from the profile and
		// restores default input.
		PlayerProfile.AddPowerup(4,-1);
		SetInputMode(InputMode.Default);
	}
	
	/// <summary>
	/// A location needs a coloured candy, either plain or a gobstopper, that is not under ice.
	/// Unless placementRule2 is set, the right, left, upper and lower neighbours must also pass
	/// CanBeNextToBooster.
	/// </summary>
	private bool IsValidBoosterLocation(Int2 pos,bool placementRule2=false)
	{
		bool result=true;
		
		if (GetCandy(pos).type==CandyType.None)
		{
			result=false;
		}
		else
		{
		switch (GetCandy(pos).modifier)
		{
		case CandyModifier.None:
			break;
		case CandyModifier.Gobstopper:
			break;
		default:
			result=false;
			break;
		}
		
		if (IsIce(pos))
		{
			result=false;
		}
		
		if ((result==true)&&(placementRule2==false))
			{
			Int2 pos2=new Int2(pos.x+1,pos.y);
			if (CanBeNextToBooster(pos2)==false)
			{
				result=false;
			}
			else
			{
				pos2.x-=2;
				if (CanBeNextToBooster(pos2)==false)
				{
					result=false;
				}
				else
				{
					pos2.x+=1;
					pos2.y+=1;
					if (CanBeNextToBooster(pos2)==false)
					{
						result=false;
					}
					else
					{
						pos2.y-=2;
						if (CanBeNextToBooster(pos2)==false)
						{
							result=false;
						}
					}
				}
			}
			}
		}
		return result;
	}
	
	private bool CanBeNextToBooster(Int2 pos)
	{
		bool result=true;
		
		// Positions off the board count as acceptable neighbours.
		if (IsValidIndex(pos))
		{	
			switch (GetCandy(pos).modifier)
			{
			case CandyModifier.ColourBomb:
				result=false;
				break;
			case CandyModifier.VStriped:
				result=false;
				break;
			case CandyModifier.HStriped:
				result=false;
				break;
			case CandyModifier.Wrapped:
				result=false;
				break;
			}
		}
		return result;
	}
	
	public void PremiumBooster1(float delay=0)
	{		
		// Bots and slow bots never receive this booster.
		if (isBot||slowBot) return;

		int count=0;
		int attempts=0;
		
		//Ensure that seeded level placement doesn't break serialisation
		RemoveSeed();

		// The first 100 random tries use the strict neighbour rule. Only if none succeeds, a
		// second 100 tries relax it with placementRule2.
		while (count<1&&attempts<100)
		{
			attempts++;
			// Rounding Random.value*(nX-1) covers 0 to nX-1, with the edge indices half as likely.
			// Boundary cells are then rejected.
			Int2 pos=new Int2(Mathf.RoundToInt(Random.value*(nX-1)),Mathf.RoundToInt(Random.value*(nY-1)));
			
			if (IsValidIndex(pos) && IsBoundary(pos)==false && IsValidBoosterLocation(pos)==true)
			{
				count++;
				GetCandy(pos).modifier=CandyModifier.ColourBomb;
				GetCandy(pos).animateOnAwake=true;
				GetCandy(pos).isBooster=true;
				CreateCandyModel(pos,delay);
			}
		}
		
		if (count>0)
		{
			// The booster is deducted only when a candy was placed.
			PlayerProfile.AddBooster(1,-1);
			FastBot();
		}
		else
		{
			attempts=0;
			
			while (count<1&&attempts<100)
			{
				attempts++;
				Int2 pos=new Int2(Mathf.RoundToInt(Random.value*(nX-1)),Mathf.RoundToInt(Random.value*(nY-1)));
				
				if (IsValidIndex(pos) && IsBoundary(pos)==false && IsValidBoosterLocation(pos,true)==true)
				{
					count++;
					GetCandy(pos).modifier=CandyModifier.ColourBomb;
					GetCandy(pos).animateOnAwake=true;
					GetCandy(pos).isBooster=true;
					CreateCandyModel(pos,delay);
				}
			}
			
			if (count>0)
			{
				PlayerProfile.AddBooster(1,-1);
				FastBot();
			}//else sorry - can't be done
			else
			{
				// On failure, no booster is deducted and the level's stopBoosterText1 flag is set.
				level.stopBoosterText1=true;
				Debug.LogWarning("Unable to place the booster candy on the board! No valid locations found.");
			}
		}
	}
	
	public void PremiumBooster2(float delay=0)
	{
		int count=0;
		int attempts=0;
		
		//Ensure that seeded level placement doesn't break serialisation
		RemoveSeed();

		// This booster aims for two candies. If the first pass places only one, the relaxed pass
		// is skipped and one candy is accepted.
		while (count<2&&attempts<100)
		{
			attempts++;
			Int2 pos=new Int2(Mathf.RoundToInt(Random.value*(nX-1)),Mathf.RoundToInt(Random.value*(nY-1)));
			
			if (IsValidIndex(pos) && IsBoundary(pos)==false && IsValidBoosterLocation(pos)==true)
			{
				count++;
				// Each placed candy gets horizontal or vertical stripes with equal chance.
				if (Random.value>0.5)
				GetCandy(pos).modifier=CandyModifier.HStriped;
				else
				GetCandy(pos).modifier=CandyModifier.VStriped;
				GetCandy(pos).animateOnAwake=true;
				GetCandy(pos).isBooster=true;
				CreateCandyModel(pos,delay);

				
			}
		}
		
		if (count>0)
		{
			// One booster is deducted whether one or two candies were placed.
			PlayerProfile.AddBooster(2,-1);
			FastBot();
		}
		else
		{
			attempts=0;
			
			while (count<2&&attempts<100)
			{
				attempts++;
				Int2 pos=new Int2(Mathf.RoundToInt(Random.value*(nX-1)),Mathf.RoundToInt(Random.value*(nY-1)));
				
				if (IsValidIndex(pos) && IsBoundary(pos)==false && IsValidBoosterLocation(pos,true)==true)
				{
					count++;
					if (Random.value>0.5)
						GetCandy(pos).modifier=CandyModifier.HStriped;
					else
						GetCandy(pos).modifier=CandyModifier.VStriped;
					GetCandy(pos).animateOnAwake=true;
					GetCandy(pos).isBooster=true;
					CreateCandyModel(pos,delay);
					
				}
			}
			
			if (count>0)
			{
				PlayerProfile.AddBooster(2,-1);
				FastBot();
			}//else sorry - can't be done
			else
			{
				// The failure path mirrors booster 1 but sets stopBoosterText2.
				level.stopBoosterText2=true;
				Debug.LogWarning("Unable to place the booster candy on the board! No valid locations found.");
			}
		}
	}
	
	public void PremiumBooster3(float delay =0)
	{
		int count=0;
		int attempts=0;
		
		//Ensure that seeded level placement doesn't break serialisation
		RemoveSeed();

		// Same two-candy target as booster 2, but each placed candy is wrapped.
		while (count<2&&attempts<100)
		{
			attempts++;
			Int2 pos=new Int2(Mathf.RoundToInt(Random.value*(nX-1)),Mathf.RoundToInt(Random.value*(nY-1)));
			
			if (IsValidIndex(pos) && IsBoundary(pos)==false && IsValidBoosterLocation(pos)==true)
			{
				count++;
				GetCandy(pos).modifier=CandyModifier.Wrapped;
				GetCandy(pos).animateOnAwake=true;
				GetCandy(pos).isBooster=true;
				CreateCandyModel(pos,delay);

			}
		}
		
		if (count>0)
		{
			// One booster is deducted whether one or two wrapped candies were placed.
			PlayerProfile.AddBooster(3,-1);
			FastBot();
		}
		else
		{
			attempts=0;
			
			while (count<2&&attempts<100)
			{
				attempts++;
				Int2 pos=new Int2(Mathf.RoundToInt(Random.value*(nX-1)),Mathf.RoundToInt(Random.value*(nY-1)));
				
				if (IsValidIndex(pos) && IsBoundary(pos)==false && IsValidBoosterLocation(pos,true)==true)
				{
					count++;
					GetCandy(pos).modifier=CandyModifier.Wrapped;
					GetCandy(pos).animateOnAwake=true;
					GetCandy(pos).isBooster=true;
					CreateCandyModel(pos,delay);
					
				}
			}
			
			if (count>0)
			{
				PlayerProfile.AddBooster(3,-1);
				FastBot();
			}//else sorry - can't be done
			else
			{
				// The failure path mirrors the other boosters but sets stopBoosterText3.
				level.stopBoosterText3=true;
				Debug.LogWarning("Unable to place the booster candy on the board! No valid locations found.");
			}
		}
	}
}
