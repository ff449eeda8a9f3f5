/*
 * Drives one level button on the map. The map lays it out through the scale, text, star and alpha
 * setters and feeds input through the touch tests and ToggleSelect. Selecting shrinks the button,
 * releasing starts a damped bounce animated in Update, and LaunchLevel writes the level into the
 * static level state. SetStars ends in SetFaces, which shows a friend's face on slot 3 of m_stars,
 * and Update rotates through several faces each second.
 */
using UnityEngine;
using System;

public class SelectLevel : LinkedObject {
	
	
	// Level I.D.
	public int level;
	public int trueLevelIndex;
	public string levelName;
	
	// Boolean to check if level is active
	public bool active;
	public bool selected;
	public bool lastLevel = false;
	
	// Link to Snoopy's linked Object
	public LinkedObject snoopyLO;
	
	// TextMesh
	public TextMesh m_textMesh;
	private TextMesh[] m_childrenTextMeshes;
	
	public float screenScale = 1f;
	
	public BitmapText m_bitmapText;
	
	public GameObject[] m_stars;
	public Vector2[] m_starsPositions;
	
	public bool m_hasFacebookIcon;
	public string facebookID = string.Empty;
	
	public int m_touchOffset;
	
	public UIButtonSound m_uiSound;
	
	// Use this for initialization
	void Awake () {
	
		baseScale = transform.localScale;
		
		if(m_bitmapText!=null)
		{
		}
		
		if(m_textMesh!=null)
			m_childrenTextMeshes = m_textMesh.transform.GetComponentsInChildren<TextMesh>();
		
		m_starsPositions = new Vector2[3];
		// Multipliers of the extent from the button's position to its bounds maximum, used by
		// SetStars; the middle star sits higher.
		m_starsPositions[0] = new Vector2(-0.60f, 0.9f);
		m_starsPositions[1] = new Vector2(0.00f, 1.1f);
		m_starsPositions[2] = new Vector2(0.60f, 0.9f);
		
		if(m_uiSound == null)
			m_uiSound = GetComponent<UIButtonSound>();
	}
	
	void Update()
	{
		if(bounceBack!=null)
			UpdateBounceBack();

		if(faces!=null)
			if(faces.Length > 1)
			{
				// Every second the next ID is shown, wrapping; e.g. three faces cycle 0, 1, 2, 0.
				// A single face never rotates.
				if(Time.time > nextFace)
				{
					if(indexFace >= faces.Length)
						indexFace = 0;
					
					nextFace = Time.time + 1.0f;
					
					facebookID = faces[indexFace];
					
					SetFaces();
					
					indexFace++;
					if(indexFace >= faces.Length)
						indexFace = 0;
					
				}
				
			}
		
	}
	
	
	
	public override void SetScale(float scale)
	{
		// Relative to the scale captured in Awake, so repeated calls do not compound.
		transform.localScale = baseScale*scale;
	}
	
	public void SetUIVertexScale(float scale)
	{
		UI.VertexScale(transform, new Vector3(scale, 1f, scale));
		
		// Face slots 3 and 4 follow the square root; e.g. scale 4 gives cloudsScale 2 and
		// lastScale 0.96 for SetFaces, and moves them by (2 + 4) / 2 = 3 while other slots move by
		// 4.
		float cloudsScale = Mathf.Pow(scale, 0.5f);
		lastScale = cloudsScale*0.48f;
		for(int i=0; i<m_stars.Length; i++)
		{
			Vector3 starPos = m_stars[i].gameObject.transform.localPosition;
			
			switch(i)
			{
				case 3:
				{
					UI.VertexScale(m_stars[i].transform, new Vector3(cloudsScale*0.48f, cloudsScale*0.48f, cloudsScale*0.48f));
					
					starPos.x *= (cloudsScale+scale)/2f;
					starPos.z *= (cloudsScale+scale)/2f;
					break;
				}
				case 4:
				{
					UI.VertexScale(m_stars[i].transform, new Vector3(cloudsScale*1.2f, cloudsScale*1.2f, cloudsScale*1.2f));
					
					starPos.x *= (cloudsScale+scale)/2f;
					starPos.z *= (cloudsScale+scale)/2f;
					break;
				}
				default:
				{
					UI.VertexScale(m_stars[i].transform, new Vector3(scale, scale, scale));
					
					starPos.x *= scale;
					starPos.z *= scale;
					break;
				}
			}
			
			
			m_stars[i].gameObject.transform.localPosition = starPos;
		}
	}
	
	public void SetTextScale(float scale)
	{
		if(m_textMesh != null)
		{
			// Multiplies the current size, so each call compounds; child meshes copy the parent
			// size and have their x and z offsets scaled likewise.
			m_textMesh.characterSize *= scale;
			
			if(m_childrenTextMeshes == null)
				m_childrenTextMeshes = m_textMesh.transform.GetComponentsInChildren<TextMesh>();
			
			if(m_childrenTextMeshes != null)
			{
				for(int i=0; i<m_childrenTextMeshes.Length; i++)
				{
					m_childrenTextMeshes[i].characterSize = m_textMesh.characterSize;
					
					Vector3 posTM = m_childrenTextMeshes[i].transform.localPosition;
					posTM.x *= scale;
					posTM.z *= scale;
					m_childrenTextMeshes[i].transform.localPosition = posTM;
				}
			}
		}
		else if (m_bitmapText != null)
		{
			m_bitmapText.characterSize *= scale;
			
			Vector3 posTM = m_bitmapText.transform.localPosition;
			posTM.z *= scale;
			m_bitmapText.transform.localPosition = posTM;
			
			m_bitmapText.RebuildText(false);
		}
		
	}
	
	public void SetText(string text)
	{
		if(m_textMesh != null)
		{
			UI.SetText(m_textMesh, text);
		}
		else if (m_bitmapText != null)
		{
			if (lastLevel)
			{
				m_bitmapText.font = MapManager.Instance.m_unlockedFont;
			}
			else
			{
				m_bitmapText.font = MapManager.Instance.m_finishedFont;
			}
			
			m_bitmapText.text = text;
			
			// One or two characters keep normal spacing; three or more are packed tighter.
			if(text.Length <= 2) // normal
				m_bitmapText.characterSpacing = 1.0f;
			else
				m_bitmapText.characterSpacing = 0.9f; // 3 digits  1 .. 999
			
			m_bitmapText.RebuildText(false);
		}
	}
	
	public void SetAlpha(float alpha)
	{
		UI.SetVertexAlpha(transform, alpha);
		
		if(m_textMesh != null)
		{
			m_textMesh.color = new Color(m_textMesh.color.r, m_textMesh.color.g, m_textMesh.color.b, alpha);
			
			if(m_childrenTextMeshes != null)
			{
				for(int i=0; i<m_childrenTextMeshes.Length; i++)
				{
					m_childrenTextMeshes[i].color = new Color(m_childrenTextMeshes[i].color.r, m_childrenTextMeshes[i].color.g, m_childrenTextMeshes[i].color.b, alpha);
				}
			}
		}
		
		if(lastLevel)
			MapManager.Instance.m_snoopy.SetAlpha(alpha);
	}
	
	public bool IsGettingTouch()
	{
		if(MapManager.Instance.m_autoDragging)
			return false;
		
		if(Input.GetMouseButtonDown(0))
			if(UI.IsMouseOverButton(renderer, 0+m_touchOffset, 1f))  //minor the better
				return true;
					
		// Once selected, the hit area gets 20 more padding and no fresh press is needed, so a held
		// touch stays on the button when it drifts.
		if(selected)
			if(UI.IsMouseOverButton(renderer, 20+m_touchOffset, 1f)) //minor the better
				return true;
		
		return false;
	}
	
	public float GetTouchDistance()
	{
		
		Vector3 v = Input.mousePosition - MapManager.Instance.m_mapCamera.WorldToScreenPoint(this.renderer.bounds.center);
		
		// z is dropped so only the on-screen distance between pointer and button centre counts.
		v.z = 0f;
		
		return v.magnitude;
		
	}
	
	public bool IsClicked()
	{
		if((selected) && (!MapManager.Instance.m_dragging))
		if(UI.IsMouseOverButton(renderer, 20+m_touchOffset, 1f)) //minor the better
				return true;
		
		return false;
	}
	
	public void SetTouchOffset(int offset)
	{
		m_touchOffset = offset;
	}
	
	public void LaunchLevel()
	{
		if(UISoundManager.Instance != null)
			UISoundManager.Instance.PlayActionSound(m_uiSound);
		
		// Only levels within progress set up a launch; each analytics call has its own try, so one
		// failing skips neither the other nor the launch.
		if (level <= (PlayerProfile.progress))
		{
			if (GALDETROAnalytics.Instance != null)
			{
				try
				{
					GALDETROAnalytics.Instance.SetCurrentPuzzleNumber(trueLevelIndex);
				}
				catch (Exception e)
				{		
					Debug.LogWarning("GALDETROAnalytics ERROR! " + e);
				}
				try
				{
					GALDETROAnalytics.Instance.SetCurrentPuzzleName(levelName);
				}
				catch (Exception e)
				{		
					Debug.LogWarning("GALDETROAnalytics ERROR! " + e);
				}
			}
			
			LevelStateMachine.levelIndex = trueLevelIndex;
			LevelStateMachine.levelID = ""+trueLevelIndex;
			// True when the chosen index equals progress, i.e. the newest unlocked level.
			PlayerProfile.isPlayingLastLevel = (trueLevelIndex == (PlayerProfile.progress));
			LevelStateMachine.levelFileName = levelName;
		}
	}
	
	public void ToggleSelect(bool select)
	{
		if(select)
		{
			transform.localScale = baseScale*0.9f;
			selected = true;
			
			bounceBack = null;
			
			if(UISoundManager.Instance != null)
				UISoundManager.Instance.PlayDownSound(m_uiSound);
			
		}
		else
		{
			// Only a selected button with no bounce running is released, so repeated deselects
			// don't restart it.
			if(selected == true)
				if(bounceBack == null)
					ReleaseButton();
		}
	}
	
	private void ReleaseButton()
	{
		if(bounceBack != null)
			bounceBack.localScale = baseScale;
		
		startBounceBack = Time.time;
		
		bounceBack = transform;
		
		if(UISoundManager.Instance != null)
			UISoundManager.Instance.PlayReleaseSound(m_uiSound);
	}
	
	private void UpdateBounceBack()
	{
		if(bounceBack!=null)
		{	
			float j = UI.bounceBack_frequency;
			float A = UI.bounceBack_amplitude;
			float lambda = UI.bounceBack_lambda;
			
			float t = Time.time - startBounceBack;
			// Damped cosine: at t = 0 the factor is 1 - A, then it oscillates around 1 under a
			// Gaussian envelope of width lambda; e.g. A = 0.1 starts at 0.9, matching the pressed
			// size.
			float f = 1 - A * Mathf.Cos(j*t) * Mathf.Exp(-Mathf.Pow(t,2f)/Mathf.Pow(lambda,2f));
			bounceBack.localScale = f*baseScale;
			
			// After 1.25 seconds the scale is snapped exactly to base and selected is cleared,
			// ending the enlarged hit area.
			if(t > 1.25f)
			{
				bounceBack.localScale = baseScale;
				bounceBack = null;
				
				selected = false;
			}
		}
	}
	
	public void SetStars(int stars)
	{
		Vector3 min = Vector3.zero;
		Vector3 max = Vector3.zero;
		if(renderer != null)
		{
			min = renderer.bounds.min;
			max = renderer.bounds.max;
		}
		
		Vector3 start = transform.position;
		
		for(int i=0; i<m_stars.Length; i++)
		{
			// The first stars slots are shown and the rest of slots 0 to 2 hidden; e.g. 2 stars
			// shows 0 and 1 and hides 2, leaving the face slots alone.
			if(i<=stars-1)
			{
				Vector3 pos = m_stars[i].transform.localPosition;
				
				m_stars[i].SetActive(true);
				
				// World x and y are the position plus the extent to bounds max times the
				// multiplier; e.g. position x 0 and max x 2 give -1.2, 0 and 1.2.
				m_stars[i].transform.position = new Vector3(start.x + (max.x - start.x) * m_starsPositions[i].x, start.y + (max.y - start.y) * m_starsPositions[i].y, m_stars[i].transform.position.y);

				Vector3 posZ = m_stars[i].transform.localPosition;
				
				posZ.y = pos.y;
				
				m_stars[i].transform.localPosition = posZ;
			}
			else
			if(i<3)
				m_stars[i].SetActive(false);
		}
		
		SetFaces();
		
	}
	
	public void SetFaces()
	{
		if(facebookID == string.Empty)
		{
			// The friend ID and list are looked up for the previous level index and fetched only
			// while empty, so the rotation set by Update is kept.
			facebookID = GameManager.Instance.GetFriendIDWithLevelMaxAt(trueLevelIndex - 1);
		}
		
		if(faces == null)
			faces = GameManager.Instance.GetFriendIDsWithLevelMaxAt(trueLevelIndex - 1);
		else if(faces.Length == 0)
			faces = GameManager.Instance.GetFriendIDsWithLevelMaxAt(trueLevelIndex - 1);
		
		if(facebookID != string.Empty)
		{
			FaceAtlas faceAtlas = SocialManager.Instance.GetComponent<FaceAtlas>();
			// Starts loading the face atlas when it is not yet loaded, without waiting for it to
			// finish, then maps the face onto slot 3 at the size from SetUIVertexScale.
			if(!faceAtlas.isAtlasLoaded)
			{
				Debug.Log("Atlas not loaded!");
				faceAtlas.PopulateAtlasIndex();
				GameManager.Instance.StartCoroutine(faceAtlas.LoadAtlas(null));
			}
			
			GameManager.Instance.faceAtlas.SetMesh(m_stars[3], facebookID, false);
			
			UI.VertexScale(m_stars[3].transform, new Vector3(lastScale, lastScale, lastScale));
			
			if((m_stars[3] != null)&&(m_stars[4] != null))
			{
				m_stars[3].SetActive(true);
				m_stars[4].SetActive(true);
			}
		}
		else
		if((m_stars[3] != null)&&(m_stars[4] != null))
		{
			m_stars[3].SetActive(false);
			m_stars[4].SetActive(false);
		}
		
		
	}
	
	private int indexFace = 0;
	private float nextFace = 0.0f;
	public string[] faces = null;
	
	private Transform bounceBack = null;
	private float startBounceBack;
	
	private Vector3 baseScale = Vector3.one;
	private float lastScale = 1f;
	
}
