/*
 * Holds one level's settings, such as board size, move and time limits, score thresholds and goal
 * counts. Fields ending in an underscore hold progress for the current attempt. The constructor
 * calls Reset, which restores the defaults and allocates every array, so the basin arrays read by
 * ToString are not null on a fresh object. ToString pairs each progress counter with its target as
 * a text report.
 */
using UnityEngine;

public class LevelData {
	public string filename = string.Empty;
	public int version = 0;
	
	public int nX = 9;
	public int nY = 9;
	
	public int nColours = 6;
	
	public int nSeeds = 1;
	/// <summary>
	/// Reset sets this to a single seed of 1, which matches nSeeds.
	/// </summary>
	public int[] seeds;
	
	public int nMoves = 50;
	public int nTime = 0;
	
	public int nItems = 3;
	public float nSpawn = 0.25f;
	
	/// <summary>
	/// There are three score thresholds, but ToString compares the score only against nScore1.
	/// </summary>
	public int nScore1 = 1000;
	public int nScore2 = 2000;
	public int nScore3 = 5000;
	
	public int nJelly = 0;
	
	public int nIngredient1 = 0;
	public int nIngredient2 = 0;
	public int nIngredient3 = 0;

	public int nEggs = 0;

	public int nRed = 0;
	public int nOrange = 0;
	public int nYellow = 0;
	public int nGreen = 0;
	public int nBlue = 0;
	public int nPurple = 0;
	
	// Basin1
	// Index 0 - item
	// Index 1 - basin type
	// Index 2 - max
	public int[] basin1;

	// Basin2
	// Index 0 - item
	// Index 1 - basin type
	// Index 2 - max
	public int[] basin2;

	// Basin3
	// Index 0 - item
	// Index 1 - basin type
	// Index 2 - max
	public int[] basin3;

	// Starting Point:
	// Ingredient & Eggs
	// Index 0 - MIN
	// Index 1 - MID
	// Index 2 - MAX
	public int[] spawnMin;
	
	// Ending Points:
	// Ingredient & Eggs
	// Index 0 - MAX
	// Index 1 - MID
	// Index 2 - END
	public int[] spawnMax;
	
	// Spawn Rate
	// Index 0 - START
	// Index 1 - MID
	// Index 2 - END
	public float[] spawnRate;
	
	// Current Level
	
	public int nMoves_ = 0;
	/// <summary>
	/// Reset does not touch this field, so it keeps its value across resets.
	/// </summary>
	public int nMovesEnd_ = 0;
	public int nTime_ = 0;
	public int nScore_ = 0;
	public int nJelly_ = 0;
	
	public int nIngredient1_ = 0;
	public int nIngredient2_ = 0;
	public int nIngredient3_ = 0;
	
	public int nEggs_ = 0;
	
	public int nRed_ = 0;
	public int nOrange_ = 0;
	public int nYellow_ = 0;
	public int nGreen_ = 0;
	public int nBlue_ = 0;
	public int nPurple_ = 0;
	
	public int nBasin1_ = 0;
	public int nBasin2_ = 0;
	public int nBasin3_ = 0;
	
	public int[] nCostume1_;
	public int[] nCostume2_;
	public int[] nCostume3_;
	
	/// <summary>
	/// Field initializers run before this body, so Reset overwrites them straight away. The arrays
	/// exist only after Reset has run.
	/// </summary>
	public LevelData(){
		Reset();
	}
	
	/// <summary>
	/// These flags are declared after the constructor but are still initialized before it runs, and
	/// Reset never changes them.
	/// </summary>
	public bool booster1 = true;
	public bool booster2 = true;
	public bool booster3 = true;
	
	/// <summary>
	/// Builds the report by concatenation, one line per goal in the form "progress / target". The
	/// spawn and costume arrays are not included.
	/// </summary>
	public override string ToString(){
		string str = "LEVEL DATA:\n";
		
		str += "Score: "				+ nScore_ 					+ " / " + nScore1;
		str += "\nJelly: "				+ nJelly_ 					+ " / " + nJelly;
		str += "\nMoves: "				+ nMoves_ 					+ " / " + nMoves;
		str += "\nTime: "				+ nTime_ 					+ " / " + nTime;
		
		str += "\nIngredient1: "		+ nIngredient1_				+ " / " + nIngredient1;
		str += "\nIngredient2: "		+ nIngredient2_				+ " / " + nIngredient2;
		str += "\nIngredient3: "		+ nIngredient3_				+ " / " + nIngredient3;
		
		str += "\nEggs: "				+ nEggs_ 					+ " / " + nEggs;
		
		// A basin whose item slot is -1, as Reset leaves it, is reported with a target of "0".
		// With basin1 = {2, 1, 15} and nBasin1_ = 4, the line reads "Basin1: 4 / 15".
		if(basin1[0] > -1){
		str += "\nBasin1: "				+ nBasin1_ 					+ " / " + basin1[2];
		} else {
		str += "\nBasin1: "				+ nBasin1_ 					+ " / " + "0";
		}
		
		if(basin2[0] > -1){
		str += "\nBasin2: "			+ nBasin2_ 					+ " / " + basin2[2];
		} else {
		str += "\nBasin2: "			+ nBasin2_ 					+ " / " + "0";
		}
		
		if(basin3[0] > -1){
		str += "\nBasin3: "			+ nBasin3_ 					+ " / " + basin3[2];
		} else {
		str += "\nBasin3: "			+ nBasin3_ 					+ " / " + "0";
		}
		
		str += "\nRed: "				+ nRed_ 					+ " / " + nRed;
		str += "\nOrange: "				+ nOrange_ 					+ " / " + nOrange;
		str += "\nYellow: "				+ nYellow_ 					+ " / " + nYellow;
		str += "\nGreen: "				+ nGreen_ 					+ " / " + nGreen;
		str += "\nBlue: "				+ nBlue_ 					+ " / " + nBlue;
		str += "\nPurple: "				+ nPurple_ 					+ " / " + nPurple;
		
		str += "\n";
		
		return str;
	}
	
	/// <summary>
	/// Restores each setting to its default and each counter to zero. Because it allocates new
	/// arrays, any array taken from this object earlier is not changed by later writes.
	/// </summary>
	public void Reset(){
		filename = string.Empty;
		version = 0;
	
		nX = 9;
		nY = 9;
		
		nColours = 6;
		
		nSeeds = 1;
		seeds = new int[1]{1};
		
		nMoves = 50;
		nTime = 0;
		
		nItems = 3;
		nSpawn = 0.25f;
		
		nScore1 = 1000;
		nScore2 = 2000;
		nScore3 = 5000;
		
		nJelly = 0;
		
		nIngredient1 = 0;
		nIngredient2 = 0;
		nIngredient3 = 0;
		
		nEggs = 0;
		
		nRed = 0;
		nOrange = 0;
		nYellow = 0;
		nGreen = 0;
		nBlue = 0;
		nPurple = 0;

		// Each basin starts disabled, with item and type at -1 and max at 0.
		basin1 = new int[3]{-1, -1, 0};
		basin2 = new int[3]{-1, -1, 0};
		basin3 = new int[3]{-1, -1, 0};
		
		spawnMin = new int[3]{1, 20, 40};
		spawnMax = new int[3]{3, 40, 80};
		spawnRate = new float[3]{1f, 0.4f, 0.25f};
		
		nMoves_ = 0;
		nTime_ = 0;
		nScore_ = 0;
		nJelly_ = 0;
		
		nIngredient1_ = 0;
		nIngredient2_ = 0;
		nIngredient3_ = 0;
		
		nEggs_ = 0;
		
		nRed_ = 0;
		nOrange_ = 0;
		nYellow_ = 0;
		nGreen_ = 0;
		nBlue_ = 0;
		nPurple_ = 0;
		
		nBasin1_ = 0;
		nBasin2_ = 0;
		nBasin3_ = 0;
		
		nCostume1_ = new int[3]{0, 0, 0};
		nCostume2_ = new int[3]{0, 0, 0};
		nCostume3_ = new int[3]{0, 0, 0};
	}
}
