/*
 * Declares the nested types a match-three board works with: enums for the main loop state, input
 * mode, candy colour, candy modifier and cell mask, a Swap pair of positions, per-cell Candy and
 * CandyMask records, an Int2 integer coordinate, and delegate signatures that take a position.
 * Candy and CandyMask constructors both call ResetProperties, so a newly built object and a reset
 * one hold the same defaults.
 */
using UnityEngine;

public partial class Match3 : MonoBehaviour {
	public enum MainState {
		None,
		CheckArray,
		Cascade,
	}
	public enum InputMode {
		Default,
		Powerup1,
		Powerup2,
		Powerup3,
		Powerup4,
		PreGame,
	}
	/// <summary>
	/// None is 0 and the colours follow as 1 to 6, as the trailing comments show; reordering the
	/// members changes those underlying int values.
	/// </summary>
	public enum CandyType {
		None, 
		Red, //1
		Orange, //2
		Yellow,	//3
		Green, //4
		Blue, //5
		Purple,	//6
	}
	public enum CandyModifier {
		None,
		HStriped,
		VStriped,
		Wrapped,
		SmallBomb,
		BigBomb,
		JellyFish,
		ColourBomb,
		ColourBombWrapped,
		Gobstopper,
		PawPrint,
		Ingredient,
		Meringe,
		Locked,
		Liquorice,
		Collectable,
		Collectable2,
		EmptyCell,
		FortuneCookie,
		CostumeContainer,
		IceBomb,
		IceBombTriggered,
		Egg,
		Meringe2,
		Meringe3,
		BoardBomb,
		BoardBombTriggered,
		Wildcard,
		MetalWall,
		Marshmallow,
		MarshmallowTriggered,
		SugarCube,
	}

	public enum MaskType {
		None,
		Jelly1,
		Jelly2,
		Boundary,
		BoundaryFallThrough,
		Ice,
		IceJelly1,
		IceJelly2,
	}

	public struct Swap {
		public Int2 pos1;
		public Int2 pos2;
		/// <summary>
		/// Int2 is a class, so the swap copies both coordinates into new objects; later changes to
		/// a or b do not alter the stored swap.
		/// </summary>
		public Swap(Int2 a, Int2 b){
			pos1 = new Int2(a.x, a.y);
			pos2 = new Int2(b.x, b.y);
		}
	}

	public class Candy {
		public CandyType type;
		public CandyType seedType;
		public CandyModifier modifier;
		public bool hMatch;
		public bool vMatch;
		public bool lMatch;
		public bool destroyThis;
		public bool destroySpecial;
		public bool protectThis;
		public GameObject obj;
		public float score;
		public bool isMoving;
		public bool lMatchSet;
		public bool isBelowBlocker;
		public bool matchNearby;
		public bool blastNearby;
		public bool hasMoved;
		public bool hasSwapped;
		public bool hasEverMoved;
		public float deathDelay;
		public bool overrideSeed;
		public bool isPainted;//means candy has been animated from a state change curretnly
		public bool animateOnAwake;// when candy is awaken, shake it
		public bool isBooster;
		public UnityEngine.Vector3 vertexScale;

		public Candy(){
			ResetProperties();
		}
		/// <summary>
		/// Resets every field except seedType and obj, so the candy keeps its GameObject link and
		/// seed colour; score goes back to 20 and vertexScale to one.
		/// </summary>
		public void ResetProperties () {
			type = CandyType.None;
			modifier = CandyModifier.None;
			hMatch = false;
			vMatch = false;
			lMatch = false;
			score = 20;
			isMoving = false;
			destroyThis = false;
			protectThis = false;
			destroySpecial = false;
			lMatchSet = false;
			isBelowBlocker = false;
			hasMoved = false;
			hasSwapped = false;
			hasEverMoved = false;
			deathDelay = 0f;
			overrideSeed = false;
			isPainted = false;
			animateOnAwake = false;
			isBooster = false;
			matchNearby = false;
			blastNearby = false;
			vertexScale = Vector3.one;
			// During construction obj is still null, so this branch only runs when an already
			// bound candy is reset, stopping any RotateCandy on its object.
			if (obj != null) {
				RotateCandy rc = obj.gameObject.GetComponent<RotateCandy>();
				if(rc != null){
					rc.Stop();
				}
			}
		}

		public override string ToString () {
			return "" + type +":"+modifier+"\noverrideSeed: "+overrideSeed+"\nisBelowBlocker: "+isBelowBlocker+"\nhasEverMoved: "+hasEverMoved;
		}
	}

	public class CandyMask {
		public MaskType type;
		public GameObject obj;
		public bool isPortalAbove;
		public Int2 portalAbove;
		public bool isPortalBelow;
		public Int2 portalBelow;
		public bool isExit;
		public bool isSpawnPoint;
		public bool canSpawnIngredients;
		public bool canSpawnGobstoppers;
		public bool canSpawnGobstoppers100;
		public bool canSpawnCookies;
		public bool canSpawnMarshmallows;
		public bool canSpawnEggs;
		public bool canSpawnBombs;
		public bool isHighlighted;
		public int spawnOffset;

		public CandyMask(){
			ResetProperties();
		}
		/// <summary>
		/// canSpawnIngredients defaults to true while every other spawn flag defaults to false, and
		/// spawnOffset to 1; portalAbove, portalBelow and obj are left as they are, only the
		/// isPortal flags are cleared.
		/// </summary>
		public void ResetProperties () {
			type = MaskType.None;
			isPortalAbove = false;
			isPortalBelow = false;
			isExit = false;

			isSpawnPoint = false;
			canSpawnIngredients = true;
			canSpawnGobstoppers = false;
			canSpawnGobstoppers100 = false;
			canSpawnCookies = false;
			canSpawnMarshmallows = false;
			canSpawnEggs = false;
			canSpawnBombs = false;
			spawnOffset = 1;

			isHighlighted = false;
	
		}

		public override string ToString () {
			string s = "" + type +":"+type+"\nisPortalAbove: "+isPortalAbove+"\nisPortalBelow: "+isPortalBelow+"\nisExit: "+isExit;
			s+= "\nisSpawnPoint: "+isSpawnPoint+"\ncanSpawnIngredients: "+canSpawnIngredients+"\ncanSpawnGobstoppers: "+canSpawnGobstoppers+"\ncanSpawnGobstoppers100: "+canSpawnGobstoppers100;
			return s;
		}
	}

	/// <summary>
	/// Being a class, Int2 is shared on assignment and compared by reference. The float constructor
	/// rounds each coordinate with Mathf.RoundToInt, so (2.6f, -0.4f) becomes (3, 0).
	/// </summary>
	public class Int2 {
		public int x;
		public int y;
		public Int2(int i, int j){
			x = i;
			y = j;
		}
		public Int2 (float a, float b) {
			x = Mathf.RoundToInt(a);
			y = Mathf.RoundToInt(b);
		}
		public override string ToString () {
			return "(" + x+ ", " + y + ")";
		}
	}

	/// <summary>
	/// redel and topdel return a bool for a position, topdel also taking a bool; del returns
	/// nothing.
	/// </summary>
	private delegate bool redel(Int2 pos);
	private delegate bool topdel(Int2 pos, bool result);
	
	private delegate void del(Int2 pos);
}
