/*
 * Runs a level-select map: at start it dims locked level buttons and shows earned stars, and a
 * level loads when the mouse is pressed and released on the same button. The chosen level is
 * passed through static fields before the loading scene is opened.
 */
using UnityEngine;

[System.Serializable]
public class LevelListItem
{
	public Object file;
	public Renderer button;
	public LevelEnum type;
}

public class DummyMap : MonoBehaviour {
    public MapUI mapUI;
	public bool			unlockAll;
	public LevelListItem[] levels;
	public Object levelScene;
	
	private Transform buttonDown;	
	private int buttonID = -1;
	
	private int margin = 40;
	
	void Awake()
	{
		if(!PlayerProfile.hasBeenLoaded)
		{
			PlayerProfile.Load();
		}
	}
	
	// Use this for initialization
	void Start () {
		margin = Mathf.RoundToInt(margin*UI.GetUIScale());
		
		for(int i = 0; i<levels.Length; i++)
		{
			// Levels past the progress index are locked unless unlockAll is set; only the first 36
			// can be locked, and their tint alpha is set to 0.5.
			if(i > PlayerProfile.progress && !unlockAll && i<36 && levels[i].button!=null)
			{
				VertexColour2 vc = levels[i].button.gameObject.GetComponent<VertexColour2>();
				
				if(vc)
				{
					Color temp = new Color(vc.tint.r, vc.tint.g, vc.tint.b, 0.5f);
					vc.tint = temp;
					vc.UpdateVertexColours();
				}
			}
			
			// Stars are looked up by the 1-based level number, and the star group's first three
			// children show the count; for example, 2 stars show the first two.
			int nStars = PlayerProfile.GetStars(i+1);
			
			if(levels[i].button!=null && levels[i].button.transform.childCount > 1)
			{
				Transform starGroup = levels[i].button.transform.GetChild(1);
				
				if(starGroup.childCount > 2)
				{
					for(int j = 0; j<3; j++)
					{
						starGroup.GetChild(j).renderer.enabled = j<nStars;
					}
				}
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(mapUI.gameState!=MapUI.GamePhase.ExitGame)
		{
			if(Input.GetMouseButtonDown(0))
			{
				for(int i = 0; i<levels.Length; i++)
				{
					if(levels[i].button!=null && UI.IsMouseOverButton(levels[i].button))
					{
						SelectButton(levels[i].button);
					}
				}
			}
			if(Input.GetMouseButtonUp(0))
			{
				for(int i = 0; i<levels.Length; i++)
				{
					// A release counts only over the same button that was pressed, compared by
					// instance ID, with the hit area widened by margin (40 scaled by UI scale, so
					// 60 at scale 1.5).
					if(levels[i].button!=null && UI.IsMouseOverButton(levels[i].button, margin, 1.0f) && levels[i].button.gameObject.GetInstanceID() == buttonID)
					{
						if(i <= PlayerProfile.progress || i >= 36 || unlockAll)
						{
							// The played level counts as the last one when its index equals
							// progress.
							PlayerProfile.isPlayingLastLevel = (i==PlayerProfile.progress);
							
							LevelStateMachine.levelFileName = levels[i].file.name;
							LevelStateMachine.levelID = (i+1)+"";
							LevelStateMachine.levelIndex = i+1;
							
							MemoryCleaner.targetScene = "BasicScene";
							// Level details go through LevelStateMachine's static fields, and the
							// game loads MemoryCleaningScene with BasicScene as its target.
							Application.LoadLevel("MemoryCleaningScene");
						}
						
						// The loop stops at the first matching button even if that level is
						// locked, and ReleaseButton then restores the pressed button's scale.
						break;
					}
				}
				
				ReleaseButton();
			}
		}
	}
	
	void SelectButton(Renderer button)
	{
		buttonID = button.gameObject.GetInstanceID();
		buttonDown = button.transform;
		buttonDown.localScale = new Vector3(0.8f, 0.8f, 0.8f);
	}
	
	void ReleaseButton()
	{
		if(buttonDown != null)
		{
			buttonDown.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		}
		buttonID = -1;
	}
}
