/*
 * Checks each left click against the buttons' screen-space bounds in a fixed priority order and
 * passes the first hit to Match3. The two cheat toggles use their glow renderers as state and are
 * mutually exclusive, and moving to the previous or next level clears both.
 */
using UnityEngine;

public class ButtonManager : MonoBehaviour {
	public Match3 mainState;
	public Renderer quitButton;
	
	public Renderer reloadButton;
	
	public Renderer cheat1;
	public Renderer cheat1Glow;
	
	public Renderer cheat2;
	public Renderer cheat2Glow;
	
	public Renderer prevButton;
	public Renderer nextButton;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if(Input.GetMouseButtonDown(0))
		{
			// Only the first button in this chain that contains the mouse handles the click.
			if(IsMouseOverRoundButton(quitButton))
			{
				QuitButton();
			}
			else if(IsMouseOverButton(reloadButton))
			{
				ReloadButton();
			}
			else if(IsMouseOverRoundButton(cheat1, 1.75f))
			{
				Cheat1Button();
			}
			else if(IsMouseOverRoundButton(cheat2, 1.75f))
			{
				Cheat2Button();
			}
			else if(IsMouseOverButton(prevButton))
			{
				PrevButton();
			}
			else if(IsMouseOverButton(nextButton))
			{
				NextButton();
			}
		}
	}
	
	void QuitButton()
	{
		Application.Quit();
	}
	
	void ReloadButton()
	{
		mainState.ReloadButton();
	}
	
	void Cheat1Button()
	{
		// The glow's enabled flag is the toggle state, and turning one cheat on switches the other
		// glow off.
		if(cheat1Glow.enabled)
		{
			cheat1Glow.enabled = false;
			mainState.DebugCheatMode1(false);
		}
		else
		{
			cheat1Glow.enabled = true;
			cheat2Glow.enabled = false;
			mainState.DebugCheatMode1(true);
		}
	}
	
	void Cheat2Button()
	{
		if(cheat2Glow.enabled)
		{
			cheat2Glow.enabled = false;
			mainState.DebugCheatMode2(false);
		}
		else
		{
			cheat2Glow.enabled = true;
			cheat1Glow.enabled = false;
			mainState.DebugCheatMode2(true);
		}
	}
	
	void NextButton()
	{
		cheat1Glow.enabled = false;
		cheat2Glow.enabled = false;
		mainState.NextButton();
	}
	
	void PrevButton()
	{
		cheat1Glow.enabled = false;
		cheat2Glow.enabled = false;
		mainState.PrevButton();
	}
	
	public static bool IsMouseOverRoundButton(Renderer obj)
	{
		return IsMouseOverRoundButton(obj, 1.0f);
	}
	
		public static bool IsMouseOverRoundButton(Renderer obj, float scale)
	{
		bool result = false;
		
		// The radius is the horizontal screen distance from the bounds centre to bounds.max, times
		// scale; for example, a centre x of 100 and a max x of 130 with scale 1.75 give 52.5
		// pixels.
		Vector3 center = Camera.main.WorldToScreenPoint(obj.bounds.center);
		center.z = 0.0f;
		Vector3 corner = Camera.main.WorldToScreenPoint(obj.bounds.max);
		// Matching y and zeroing z keep the radius horizontal and make the mouse distance
		// two-dimensional.
		corner.y = center.y;
		corner.z = 0.0f;
		
		float buttonWidth = ((corner) - center).magnitude * scale;
		
		if  (((Input.mousePosition) - center).magnitude<buttonWidth)
		{
			result = true;
		}
		
		return result;
	}
	
	public static bool IsMouseOverButton(Renderer obj)
	{
		bool result = false;
		
		// Unlike the round test, this test accepts a null renderer and returns false for it.
		if(obj != null)
		{
			Vector3 min = Camera.main.WorldToScreenPoint(obj.bounds.min);
			Vector3 max = Camera.main.WorldToScreenPoint(obj.bounds.max);
			
			// The comparisons are strict, so a click exactly on an edge does not count.
			if(Input.mousePosition.x > min.x)
			{  
				if(Input.mousePosition.y > min.y)
				{
					if(Input.mousePosition.x < max.x)
					{
						if(Input.mousePosition.y < max.y)
						{
							result = true;
						}
					}
				}
			}
		}
		
		return result;
	}
}
