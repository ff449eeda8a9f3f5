/*
 * Drives a level map built from a stack of MapItem pages that the player moves through vertically.
 * Init lays the pages out in depth, gives each one its first level number, finds the page that
 * holds the player's progress and shows it through SetMap. Update turns vertical pointer drags, or
 * calls to DragForward and DragBackward, into an animated m_dragValue; once that value passes
 * m_dragThreshold, SetMap moves to the neighbouring page. LateUpdate snaps the pages back to their
 * resting layout after each switch, and SetOrientation fits the camera and levels root to the
 * screen aspect whenever the width changes.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapManager : Manager<MapItem>
{
	public Object mapPackedImage;
	public MapButtons mapButtons;
	public Camera m_mapCamera;
	public float m_lastWidth;
	public MapOrientationValues m_landscapeValues;
	public MapOrientationValues m_portraitValues;
	
	public UIElement bkgHills;
	
	/// <summary>
	/// Depth gap between pages: Init places page i at z = i * m_levelDistance, and the drag
	/// animation keeps each neighbour exactly this far in front of or behind the moving page.
	/// </summary>
	public float m_levelDistance = 2.0f;
	public bool m_dragEnabled = true;
	/// <summary>
	/// Magnitude that m_dragValue must pass to finish an automatic page move; the animation easing
	/// is |m_dragValue| divided by this value.
	/// </summary>
	public float m_dragThreshold = 100;
	/// <summary>
	/// Minimum pointer travel in pixels before a manual drag becomes a page move. Init replaces it
	/// with 5% of the longer screen side, so a 1920x1080 screen gives 96.
	/// </summary>
	public float m_touchThreshold = 10;
	
	public bool m_dragging;
	public bool m_autoDragging;
	public float m_autoDragSpeed = 1f;
	
	/// <summary>
	/// A negative value means moving forward to the next page and a positive value means moving
	/// back. Zero means the pages are at rest.
	/// </summary>
	public float m_dragValue;
	/// <summary>
	/// Value seen in the previous frame, so the interpolation in Update only runs on frames where
	/// the drag actually changed.
	/// </summary>
	public float m_oldDragValue;
	public Vector3 m_dragOrigin = Vector3.zero;
	
	/// <summary>
	/// When set, LateUpdate restores the resting scales and positions, but only while m_dragValue
	/// is zero.
	/// </summary>
	private bool m_resetScales;
	
	public int m_currentMap;
	/// <summary>
	/// Index of the page that holds the player's current progress, as found by Init. It can differ
	/// from the page on show.
	/// </summary>
	public int m_snoopyMap;
	public float m_nextMapScale = 0.5f;
	public float m_nextNextMapScale = 0.5f;
	public float m_previousMapScale = 0.25f;
	public Vector3 m_currentMapPosition = Vector3.zero;
	public Vector3 m_previousMapPosition = Vector3.zero;
	public Vector3 m_nextMapPosition = Vector3.zero;
	public Vector3 m_nextNextMapPosition = Vector3.zero;

	public Transform m_levelsRoot;
	
	public GameObject m_unlockedLevelPrefab;
	public GameObject m_finishedLevelPrefab;
	public GameObject m_facebookIconPrefab;
	public GameObject m_aheadLevelPrefab;
	
	public AnimationManager m_snoopy;
	public AnimationManager m_woodstock;
	public AnimationManager m_spike;
	
	//Clouds
	
	public float m_cloudsMaxSpeed = 1f;
	
	public float m_cloudsMinAltitude = 0.5f;
	public float m_cloudsMaxAltitude = 1.5f;
	
	public SelectLevel m_lastLevel;
	
	public ImportFNT m_finishedFont;
	public ImportFNT m_unlockedFont;
	
	public DetectiveAnimations m_snoopyAnimations;
	public DetectiveAnimations m_spikeAnimations;

	public static new MapManager Instance{
		get{ return instance as MapManager; }
	}

	private bool hasBeenInit = false;

	private bool isFading;

	/// <summary>
	/// Per-instance flag, so the map blocker flag survives the first Init call and is cleared only
	/// from the second call onward.
	/// </summary>
	private bool firstInitCall = true;

	/// <summary>
	/// Called by name through Invoke half a second after Init, and checks each character for null
	/// before jolting it.
	/// </summary>
	public void JoltCharacters() {
		if (m_woodstock != null) {
			m_woodstock.Jolt();
		}
		if (m_snoopy != null) {
			m_snoopy.Jolt();
		}
		if (m_spike != null) {
			m_spike.Jolt();
		}
	}
	
	public override void Init ()
	{	
		base.Init ();

		// Invoke looks the method up by name, so renaming JoltCharacters would silently stop this
		// call.
		Invoke ("JoltCharacters", .5f);
		
		Debug.Log("MapManager::Init");
		if (GameManager.Instance != null && GameManager.Instance.IsConnected ()) {
			GameManager.Instance.GetHelpRequests ();
			GameManager.Instance.GetValidatedHelpRequests ();
			GameManager.Instance.SaveGameOnServer (false);
		}
		if (m_woodstock != null) {
			m_woodstock.gameObject.SetActive((PlayerProfile.itemWoodstock > 0));
			
		}

		m_mapCamera = Camera.main;
		
		// With no root assigned, the parent of the first page's transform is used; SetOrientation
		// then moves that root and its grandparent.
		if (m_levelsRoot == null && m_items != null && m_items.Count > 0)
		{
			m_levelsRoot = m_items[0].transform.parent;
		}
		
		// Progress is raised from 0 to at least 1 and saved, so the page search below and the
		// level range maths in SetMap never start from level 0.
		if (PlayerProfile.progress == 0)
		{
			PlayerProfile.progress = 1;
			PlayerProfile.Save ();
		}
		
		int currentLevelIndex = PlayerProfile.progress;

		int currentMapIndex = 0;

		List<int> levelsToRemove = new List<int>();


		// Each page whose last level slot, (i + 1) * LEVELS_PER_MAP, is past MAX_LEVEL is queued
		// for removal. The test grows with i, so the removed pages always form the tail of the
		// list, and later pages never read offsets from a removed one.
		for(int i = 0; i < m_items.Count; i++)
		{
			if(((i + 1) * PlayerProfile.LEVELS_PER_MAP) > PlayerProfile.MAX_LEVEL)
			{
				levelsToRemove.Add(i);
				continue;
			} else {
				//position Maps
				m_items[i].gameObject.transform.position = new Vector3(m_items[i].gameObject.transform.position.x, m_items[i].gameObject.transform.position.y, m_levelDistance * i);
				m_items[i].SetPath();
				m_items[i].m_mapID = i;
				m_items[i].m_unlockedLevel = currentLevelIndex;

				// Running sum of the level counts of earlier pages, where each count is the larger
				// of the two file lists. With 15 levels per page the offsets are 0, 15, 30 and so
				// on.
				m_items[i].levelIndexOffset = (i == 0) ? 0 : (m_items [i - 1].levelIndexOffset + Mathf.Max(m_items [i - 1].m_levelFiles.Length , m_items [i - 1].m_levelFilesStr.Length));

				//find the map the player is on
				if(PlayerProfile.progress > m_items[i].levelIndexOffset && PlayerProfile.progress <= (m_items[i].levelIndexOffset + Mathf.Max(m_items[i].m_levelFiles.Length , m_items[i].m_levelFilesStr.Length ))){
					currentMapIndex = i;
				}

				// m_unlockedLevel counts down across pages. With progress 20 and 15 levels per
				// page, page 0 gets 20, page 1 gets 5, and every later page gets 0 because of the
				// clamp.
				currentLevelIndex -= m_items[i].m_maxLevels;
				if(currentLevelIndex < 0)
				{
					currentLevelIndex = 0;
				}
			}
		}
		
		m_snoopyMap = currentMapIndex;

		// Removing from the highest index down keeps the lower indices still waiting in the list
		// valid.
		levelsToRemove.Reverse ();
		foreach (int rmv in levelsToRemove) {
			Destroy(m_items[rmv].gameObject);
			m_items[rmv] = null;
			m_items.RemoveAt(rmv);
		}

		// After a blocker is cleared, the page before the current one is shown first and then
		// animated forward, after a longer 1.75 s delay when progress is exactly 16.
		if (PlayerProfile.mapBlockerCleared) {
			
			currentMapIndex--;
			if (currentMapIndex < 0) currentMapIndex = 0;
			SetMap(currentMapIndex);
			if (PlayerProfile.progress == 16) {
				Invoke ("DragForward", 1.75f);
			} else {
				Invoke ("DragForward", 0.4f);
			}

			if (firstInitCall) {
				firstInitCall = false;
			} else {
				PlayerProfile.mapBlockerCleared = false;
			}
				

		} else {
			// Otherwise the page of the last played level is reopened when MapButtons recorded one
			// (index 0 or more); if not, the progress page is shown.
			currentMapIndex = (MapButtons.lastPlayedMapIndex >= 0) ? MapButtons.lastPlayedMapIndex : currentMapIndex;
			SetMap(currentMapIndex);
		}
		
		m_lastWidth = Screen.width;
		
		SetOrientation();
		
		Application.targetFrameRate = 60;
		
		m_touchThreshold = (Screen.width >= Screen.height) ? Screen.width * 0.05f : Screen.height * 0.05f;
		if(m_snoopy != null && m_spike != null) {
			m_snoopy.gameObject.SetActive(true);
			m_spike.gameObject.SetActive(true);
			//if spike is enabled and lives are 3 or less auto switch to spike theme
			if(PlayerProfile.nLives <=3 && PlayerProfile.itemSpike > 0 ) {
				SetDetective(DetectiveCharacter.SPIKE);
			} else {
				SetDetective(DetectiveCharacter.SNOOPY);
			}
		}
	}
	
	public void AddFaceToMap(int level, string id)
	{
		isFaceOnMap = true;
		Debug.Log("Adding face to map at level: "+level);
		// Page index is level / 15 rounded down, and the button index is the remainder computed
		// with LEVELS_PER_MAP. For level 17 with 15 per page that is page 1, button 2. Levels
		// outside the page list or the button list are ignored.
		int index = Mathf.FloorToInt(level * 1f / 15);

		int buttonIndex = level - (index * PlayerProfile.LEVELS_PER_MAP);
		if(index < m_items.Count)
		{
			if(buttonIndex < m_items[index].m_buttons.Count)
			{
				m_items[index].m_buttons[buttonIndex].facebookID = id;
				m_items[index].m_buttons[buttonIndex].faces = null;
				m_items[index].m_buttons[buttonIndex].SetFaces();
			}
		}
	}
	
	//clears all faces on map
	public void ClearAllFacesOnMap()
	{
		for(int i = 0; i < m_items.Count; i++)
		{
			for(int j = 0; j < m_items[i].m_buttons.Count; j++)
			{
				// Clearing the id and the cached faces before SetFaces makes each button rebuild
				// its face display from an empty id.
				m_items[i].m_buttons[j].facebookID = string.Empty;
				m_items[i].m_buttons[j].faces = null;
				m_items[i].m_buttons[j].SetFaces();
			}
		}
	}
	
	private bool isFaceOnMap = false;
	
	private int m_elapsedFrames = 0;
	
	public void SetMap(int map)
	{
		// Page of the player's progress, found by integer division. For example, progress 16 with
		// 15 per page gives (16 - 1) / 15 = 1. The characters only jolt when the requested page is
		// that page.
		int nCurMap = (int)Mathf.Floor((Mathf.Min (PlayerProfile.progress, PlayerProfile.MAX_LEVEL) -1)/PlayerProfile.LEVELS_PER_MAP);
		if (map == nCurMap)
		{
			m_spike.gameObject.SetActive(true);
			if(m_snoopy != null)
			{
				m_snoopy.Jolt();
			}
			if(m_woodstock != null)
			{
				m_woodstock.Jolt();
			}
			if(m_spike != null)
			{
				m_spike.Jolt();
			}
		}
		if(enabled)
		{
			if(m_items[map].m_character != null)
			{
				m_items[map].m_character.Jolt();				
			}
		}
		
		isFading = false;

		if (m_items == null) return;
		
		// Activates the page and the two after it at full alpha, but marks only the requested page
		// as current. SetDefaultMapScales later positions these pages and deactivates the rest.
		if(m_items != null && m_items.Count > map && m_items[map] != null)
		{
			m_items[map].gameObject.SetActive(true);
			m_items[map].SetCurrent(true);
			m_items[map].SetAlpha(1.0f);
		}
		if(m_items != null && m_items.Count > map+1 && m_items[map+1] != null)
		{
			m_items[map+1].gameObject.SetActive(true);
			m_items[map+1].SetCurrent(false);
			m_items[map+1].SetAlpha(1.0f);
		}
		if(m_items != null && m_items.Count > map+2 && m_items[map+2] != null)
		{
			m_items[map+2].gameObject.SetActive(true);
			m_items[map+2].SetCurrent(false);
			m_items[map+2].SetAlpha(1.0f);
		}
		
		m_currentMap = map;
		// Resetting the frame counter makes LateUpdate apply the resting layout on at least the
		// next two frames.
		m_resetScales = true;
		m_elapsedFrames = 0;

		if (mapButtons != null) {
			if (mapButtons.default_nextText != null && mapButtons.default_prevText != null) {
	
				// The Next label shows the level range of the following page. For page 1 with 15
				// per page, that is "31 - 45". Once the first level reaches 100 the spaces around
				// the dash are dropped. On the last page the label is blank and the button is
				// drawn at half alpha.
				if (m_currentMap < m_items.Count - 1) {
					if ((m_currentMap + 1) * PlayerProfile.LEVELS_PER_MAP < 100) {
						mapButtons.default_nextText.text = string.Empty + ((PlayerProfile.LEVELS_PER_MAP * (m_currentMap + 1)) + 1) + " - " + ((PlayerProfile.LEVELS_PER_MAP * (m_currentMap + 2)));
					} else {
						mapButtons.default_nextText.text = string.Empty + ((PlayerProfile.LEVELS_PER_MAP * (m_currentMap + 1)) + 1) + "-" + ((PlayerProfile.LEVELS_PER_MAP * (m_currentMap + 2)));
					}
					UI.SetVertexAlpha (mapButtons.default_Next.transform, 1);
					mapButtons.nextOn = true;
				} else {
					mapButtons.default_nextText.text = " ";
					UI.SetVertexAlpha (mapButtons.default_Next.transform, 0.5f);
					mapButtons.nextOn = false;
				}
	
				// The Prev label works the same way for the page before. For page 1 it reads "1 -
				// 15"; page 0 gets a blank, half-alpha button.
				if (m_currentMap > 0) {
					if ((m_currentMap - 1) * PlayerProfile.LEVELS_PER_MAP < 100) {
						mapButtons.default_prevText.text = string.Empty + ((PlayerProfile.LEVELS_PER_MAP * (m_currentMap - 1)) + 1) + " - " + (PlayerProfile.LEVELS_PER_MAP * m_currentMap);
					} else {
						mapButtons.default_prevText.text = string.Empty + ((PlayerProfile.LEVELS_PER_MAP * (m_currentMap - 1)) + 1) + "-" + (PlayerProfile.LEVELS_PER_MAP * m_currentMap);
					}
					UI.SetVertexAlpha (mapButtons.default_Prev.transform, 1);
					mapButtons.prevOn = true;
				} else {
					mapButtons.default_prevText.text = " ";
					UI.SetVertexAlpha (mapButtons.default_Prev.transform, 0.5f);
					mapButtons.prevOn = false;
				}
				// Text meshes are rebuilt after a short 0.125 s delay instead of straight away.
				Invoke ("RebuildText", 0.125f);
			}
		}
		
	}

	void RebuildText() {
		mapButtons.default_nextText.RebuildText (false);
		mapButtons.default_prevText.RebuildText (false);
	}
	
	/// <summary>
	/// In landscape the viewport size is 0.9 * height / width, so 1920x1080 gives 0.50625 with an
	/// aspect of 1.78. In portrait it is 0.9 and the aspect is height / width. An aspect above 1.5
	/// picks the 16:9 values, below 1.5 the 4:3 values, and exactly 1.5 the 3:2 values. The
	/// background hill margin is set the same way.
	/// </summary>
	public void SetOrientation()
	{
		Vector3 newPos = m_levelsRoot.position;
		
		float viewportSize = 1;
		
		float refAspect = 1;
		float currentAspect = 1;

		MapOrientationValues values = m_landscapeValues;

		int offsetBkg = 90;
		if (Screen.width > Screen.height)
		{
			viewportSize = 0.9f * Screen.height / Screen.width;
			
			currentAspect = (Screen.width * 1f / Screen.height) * 1f;
			
			if (currentAspect > 1.5f)
			{
				//16:9
				newPos.y = m_landscapeValues.m_16_9_YPosition;
				bkgHills.marginY = -222;
			}
			else if (currentAspect < 1.5f)
			{
				//4:3
				newPos.y = m_landscapeValues.m_4_3_YPosition;
				bkgHills.marginY = -57 - offsetBkg;
				
			}
			else
			{
				//3:2
				newPos.y = m_landscapeValues.m_3_2_YPosition;
				bkgHills.marginY = -57 - offsetBkg;
			}
			bkgHills.UpdateUI();
		}
		else
		{
			viewportSize = 0.9f;
			
			currentAspect = (Screen.height * 1f / Screen.width) * 1f;
			
			values = m_portraitValues;
			
			if (currentAspect > 1.5f)
			{
				//16:9
				newPos.y = m_portraitValues.m_16_9_YPosition;
				bkgHills.marginY = -222;
			}
			else if (currentAspect < 1.5f)
			{
				//4:3
				newPos.y = m_portraitValues.m_4_3_YPosition;
				bkgHills.marginY = -57 - offsetBkg;
				
			}
			else
			{
				//3:2
				newPos.y = m_portraitValues.m_3_2_YPosition;
				bkgHills.marginY = -57 - offsetBkg;
			}
			bkgHills.UpdateUI();

		}
		
		Debug.Log("MapManager::Init ScreenRatio: "+ScreenUtils.GetAspectRatio().ToString());
		
		// When ScreenUtils reports one of the listed ratios, its y value replaces the one chosen
		// above; the hill margin chosen above is kept.
		switch(ScreenUtils.GetAspectRatio())
		{
		case ScreenUtils.AspectRatio.RATIO_3_2:
			newPos.y = values.m_3_2_YPosition;
			break;
		case ScreenUtils.AspectRatio.RATIO_4_3:
			newPos.y = values.m_4_3_YPosition;
			break;
		case ScreenUtils.AspectRatio.RATIO_16_9:
			newPos.y = values.m_16_9_YPosition;
			break;
		case ScreenUtils.AspectRatio.RATIO_16_10:
			newPos.y = values.m_16_10_YPosition;
			break;
		case ScreenUtils.AspectRatio.RATIO_15_9:
			newPos.y = values.m_15_9_YPosition;
			break;
		}
		
		// Storing the width here lets Update call SetOrientation again only when the width
		// changes.
		m_lastWidth = Screen.width;
		
		if(m_mapCamera.isOrthoGraphic) {
			m_mapCamera.orthographicSize = viewportSize;
			// Only the second assignment lasts: the viewport size scaled by the profile's camera
			// scale.
			m_mapCamera.orthographicSize = viewportSize * PlayerProfile.cameraScale;
		}
		else {
			m_mapCamera.depth = viewportSize;
		}
		
		// The root's grandparent is moved back to the origin before the root is placed, so newPos
		// is not offset by any earlier movement of the parent chain.
		m_levelsRoot.parent.parent.position = Vector3.zero;
		m_levelsRoot.position = newPos;
	}
	
	private void SetDrag(bool drag)
	{
		if(m_autoDragging == drag)
		{
			return;
		}
		
		m_autoDragging = drag;
	}
	
	private float lastMultiTouch = 0;
	
	void Update()
	{
		// Any frame with two or more touches cancels the drag. The drag handling below then stays
		// off until 0.25 s after the last such frame.
		if(Input.touchCount > 1) {
			lastMultiTouch = Time.time;
			m_dragging = false;
		}
		
		if(Screen.width != m_lastWidth)
		{
			SetOrientation();
		}

		if(m_dragEnabled && Time.time > lastMultiTouch + 0.25f)
		{
			if(m_autoDragging)
			{
				// The step keeps the sign of m_dragValue, which is why DragForward and
				// DragBackward seed it at -0.01 and 0.01. With a threshold of 100, speed 1 and 60
				// fps, each step is about 1.67, so a page move takes about one second.
				float dragDir = (m_dragValue >= 0) ? 1f : -1f;
				float add = Time.deltaTime * m_dragThreshold * m_autoDragSpeed * dragDir;
				
				// The move ends when the next step would pass the threshold or land on the other
				// side of zero. A non-positive value then advances a page and a positive one goes
				// back, each clamped to the ends of the list.
				if(Mathf.Abs(m_dragValue + add) > m_dragThreshold
					|| m_dragValue <= 0 && m_dragValue + add >= 0
						|| m_dragValue >= 0 && m_dragValue + add <= 0)
				{
					//stop autoDrag
					m_autoDragging = false;
					m_dragging = false;
					AnimationManager.globalPause = false;
					if(m_dragValue <= 0)
					{
						SetMap((m_currentMap < (m_items.Count - 1)) ? m_currentMap + 1 : m_currentMap);
					}
					else
					{
						SetMap((m_currentMap > 0) ? m_currentMap - 1 : m_currentMap);
					}
					m_dragValue = 0;
					m_resetScales = true;
					m_elapsedFrames = 0;
				}
				else
				{
					m_dragValue += add;
				}
			}
			else if(mapButtons != null && mapButtons.GetState() == MapButtons.GameState.Default)
			{
				// On release, a drag that has travelled at least the touch threshold is still
				// turned into a page move; then the drag ends and animations resume.
				if(Input.GetMouseButtonUp(0))
				{
					if(m_dragging)
					{
						if(Mathf.Abs(m_dragValue) >= m_touchThreshold)
						{
							if(m_dragValue > 0)
							{
								DragBackward();
							}
							else
							{
								DragForward();
							}
						}				
					}
					
					
					m_dragging = false;
					AnimationManager.globalPause = false;
				}
				
				if(Input.GetMouseButtonDown(0))
				{ 	
					// A new drag only starts when nothing is already dragging and no map button is
					// held down. The press point becomes the origin for the vertical offset.
					if(!m_dragging && !m_autoDragging) {
						if(mapButtons == null || mapButtons.isButtonDown == false) {
							if(!m_dragging) {
								m_dragging = true;
								AnimationManager.globalPause = true;
							}
							m_dragOrigin = Input.mousePosition;
						}
						else {
							Debug.Log("mapButtons.isButtonDown");
						}
					}
					else {
						Debug.Log("Can't drag!");
					}
				}
				
				if(m_dragging && !m_autoDragging)
				{
					if(mapButtons.isButtonDown)
					{
						m_dragging = false;
						AnimationManager.globalPause = false;
					}
					float newDragValue = Input.mousePosition.y - m_dragOrigin.y;
					
					// Upward travel is only accepted when a previous page exists, and downward
					// travel only when a next page exists. Once past the touch threshold it starts
					// the matching automatic move, which takes over from the pointer.
					if((newDragValue > 0 && m_currentMap > 0) || (newDragValue < 0 && m_currentMap < (m_items.Count - 1)))
					{
						
						m_dragValue = newDragValue;
						if(Mathf.Abs(m_dragValue) >= m_touchThreshold && !mapButtons.isButtonDown)
						{
							if(m_dragValue > 0)
							{
								DragBackward();
							}
							else
							{
								DragForward();
							}
						}
					}
				}
			}
			
			if(m_dragValue != m_oldDragValue && m_autoDragging)
			{
				// SmoothStep eases the fraction |m_dragValue| / threshold. The extra lift, sin(pi
				// * easing) * 0.1, is zero at both ends and peaks at 0.1 halfway.
				float easing = Mathf.SmoothStep(0f,1f, Mathf.Abs(m_dragValue) / m_dragThreshold);
				Vector3 newMapVector = m_nextMapPosition;
				Vector3 oldMapVector = m_previousMapPosition;
				Vector3 newNewMapVector = m_nextNextMapPosition;
										
				float appearOffset = Mathf.Abs(Mathf.Sin(Mathf.PI * easing)) * 0.1f;
				
				if(m_dragValue < 0)
				{
					// Neighbouring slots alternate left and right, so x is mirrored according to
					// whether the current page index is odd or even.
					if(m_currentMap % 2 == 1)
					{
						newMapVector.x *= -1;
						oldMapVector.x *= -1;
					}else{
						newNewMapVector.x *= -1;
					}
					
					// Moving forward, the current page shrinks from 1 toward m_previousMapScale
					// and slides toward the previous slot with twice the lift.
					float scale = 1f + (m_previousMapScale - 1f)*easing;
					m_items[m_currentMap].SetScale(scale);
					Vector3 newCurrentMapPosition = m_currentMapPosition + (oldMapVector - m_currentMapPosition) * easing;
					newCurrentMapPosition.y += appearOffset*2;
					m_items[m_currentMap].transform.localPosition = newCurrentMapPosition;
					
					float alpha = 1;
					// The current page only fades past the halfway point: alpha is 2 - 2 * easing,
					// so easing 0.75 gives 0.5.
					if(m_dragValue < m_dragThreshold*-0.5f)
					{
						alpha = (-2f*easing) + 2f;
						if(alpha < 1)
							m_items[m_currentMap].SetAlphaFast(alpha);
					}
					
					if(m_currentMap < m_items.Count - 1)
					{
						// The next page grows from m_nextMapScale to 1 into the current slot and
						// stays one m_levelDistance in front of the current page.
						float newScale = m_nextMapScale + (1f - m_nextMapScale)*easing;
						m_items[m_currentMap + 1].SetScale(newScale);
						Vector3 newNextMapPosition =  newMapVector + ((m_currentMapPosition - newMapVector) * easing);
						newNextMapPosition.y += appearOffset;
						newNextMapPosition.z = newCurrentMapPosition.z + m_levelDistance;
						m_items[m_currentMap + 1].transform.localPosition = newNextMapPosition;
						
						if(m_currentMap < m_items.Count - 2) {
							// The page two ahead moves from its resting slot into the next slot
							// and scales from m_nextNextMapScale to m_nextMapScale.
							float newNewScale = m_nextNextMapScale + (m_nextMapScale - m_nextNextMapScale)*easing;
							m_items[m_currentMap + 2].SetScale(newNewScale);
							Vector3 newNewMapPosition =  newNewMapVector + ((m_nextMapPosition - newNewMapVector) * easing);
							newNewMapPosition.y += appearOffset;
							newNewMapPosition.z = newNextMapPosition.z + m_levelDistance;
							if(m_currentMap % 2 == 0)
							{	
								newNewMapPosition.x *= -1;
							}
							m_items[m_currentMap + 2].transform.localPosition = newNewMapPosition;
						}
					}
					// The previous page is hidden while moving forward.
					if(m_currentMap > 0 && m_items[m_currentMap - 1].gameObject.activeSelf)
					{
						m_items[m_currentMap - 1].gameObject.SetActive(false);	
					}
				}
				else if(m_dragValue > 0)
				{
					if(m_currentMap % 2 == 1)
					{
						newMapVector.x *= -1;
						oldMapVector.x *= -1;
					}
					
					
					// Moving back, the current page takes the next page's scale and slot, with x
					// mirrored, and the next page moves toward the slot two ahead.
					float scale = 1f + (m_nextMapScale - 1f)*easing;
					m_items[m_currentMap].SetScale(scale);
					Vector3 newCurrentMapPosition = m_currentMapPosition + (newMapVector - m_currentMapPosition) * easing;
					newCurrentMapPosition.y += appearOffset;
					newCurrentMapPosition.x *= -1;
					m_items[m_currentMap].transform.localPosition = newCurrentMapPosition;

					if(m_currentMap < m_items.Count - 1)
					{
						float newScale = m_nextMapScale + (m_nextNextMapScale - m_nextMapScale)*easing;
						m_items[m_currentMap + 1].SetScale(newScale);
						Vector3 newNextMapPosition =  newMapVector + ((newNewMapVector - newMapVector) * easing);
						newNextMapPosition.y += appearOffset;
						newNextMapPosition.z = newCurrentMapPosition.z + m_levelDistance;
						m_items[m_currentMap + 1].transform.localPosition = newNextMapPosition;
					}
					
					if(m_currentMap > 0)
					{
						// The previous page is shown again and grows from m_previousMapScale to 1.
						// It fades in over the first half of the move: alpha 2 * easing, so easing
						// 0.25 gives 0.5, and after that it stays at 1.
						if(!m_items[m_currentMap - 1].gameObject.activeSelf)
						{
							m_items[m_currentMap - 1].gameObject.SetActive(true);
						}
						
						float newScale = m_previousMapScale + (1f - m_previousMapScale)*easing;
						m_items[m_currentMap - 1].SetScale(newScale);
						Vector3 oldMapPos = oldMapVector + ((m_currentMapPosition - oldMapVector) * easing);
						oldMapPos.y += appearOffset;
						oldMapPos.z = newCurrentMapPosition.z - m_levelDistance;
						oldMapPos.x *= -1;
						m_items[m_currentMap - 1].transform.localPosition = oldMapPos;
						
						float alpha = 1;
						if(m_dragValue < m_dragThreshold*0.5f)
						{
							alpha = 2f*easing;
						}
						m_items[m_currentMap - 1].SetAlphaFast(alpha);
					}
				}
			}
			
			m_oldDragValue = m_dragValue;
		}



	}

	/// <summary>
	/// DragForward only starts the animation, and the page switch happens in a later Update, so
	/// m_currentMap + 1 here is still the page being unlocked.
	/// </summary>
	public void UnlockNextMap() {		
		DragForward();
		ResetMap(m_currentMap, false);
		ResetMap (m_currentMap + 1, true);
		EnableCharacterOnMap (m_currentMap + 1, true);
		Invoke ("Jolt2", 0.5f);
		Invoke ("Jolt2", 0.75f);
		GameManager.Instance.SaveGameOnServer (false);
	}

	void Jolt2() {
		if(m_snoopy != null)
		{
			m_snoopy.Jolt();
		}
		if(m_woodstock != null)
		{
			m_woodstock.Jolt();
		}
		if(m_spike != null)
		{
			m_spike.Jolt();
		}
		if(m_items [m_currentMap].m_character != null)
		{
			m_items [m_currentMap].m_character.Jolt();
		}
	
	}
	
	/// <summary>
	/// Indices at or past the page count are ignored.
	/// </summary>
	public void ResetMap(int i, bool resetButtons = false)
	{
		if(i < m_items.Count)
		{
			m_items[i].ResetMap(resetButtons);
		}
	}
	
	void LateUpdate()
	{
		//Force default positions when there's no interaction
		if((m_dragValue == 0 && m_resetScales) || m_elapsedFrames < 2)
		{
			SetDefaultMapScales();
			m_resetScales = false;
			m_elapsedFrames++;
		}
		// While not dragging, the Next and Prev buttons are kept at full alpha when a neighbour
		// exists and at half alpha when it does not.
		if(!m_dragging && mapButtons != null && mapButtons.default_nextText != null && mapButtons.default_prevText != null)
		{
			if(m_currentMap < m_items.Count - 1)
			{
				UI.SetVertexAlpha(mapButtons.default_Next.transform, 1);
				mapButtons.nextOn = true;
			}
			else
			{
				UI.SetVertexAlpha(mapButtons.default_Next.transform, 0.5f);
				mapButtons.nextOn = false;
			}
			
			if(m_currentMap > 0)
			{
				UI.SetVertexAlpha(mapButtons.default_Prev.transform, 1);
				mapButtons.prevOn = true;
			}
			else
			{
				UI.SetVertexAlpha(mapButtons.default_Prev.transform, 0.5f);
				mapButtons.prevOn = false;
			}
		}
	}
	
	private void SetDefaultMapScales()
	{
		// Only pages that are active are positioned. The next page and the one two ahead get their
		// mirrored resting slots, and the one two ahead is pushed one extra m_levelDistance back.
		if(m_items != null && m_items.Count > m_currentMap && m_items[m_currentMap] != null && m_items[m_currentMap].gameObject.activeSelf)
		{
			m_items[m_currentMap].SetScale(1f);
			m_items[m_currentMap].transform.localPosition = m_currentMapPosition;
		}
		
		if(m_items != null && m_items.Count > m_currentMap + 1 && m_items[m_currentMap + 1] != null && m_items[m_currentMap + 1].gameObject.activeSelf)
		{
			m_items[m_currentMap + 1].SetScale(m_nextMapScale);
			Vector3 newMapVector = m_nextMapPosition;
			if(m_currentMap % 2 == 1)
			{
				newMapVector.x *= -1;
			}

			m_items[m_currentMap + 1].transform.localPosition = newMapVector;
		}
		
		if(m_items != null && m_items.Count > m_currentMap + 2 && m_items[m_currentMap + 2] != null && m_items[m_currentMap + 2].gameObject.activeSelf)
		{
			m_items[m_currentMap + 2].SetScale(m_nextNextMapScale);
			Vector3 newMapVector = m_nextNextMapPosition;
			if(m_currentMap % 2 == 1)
			{
				newMapVector.x *= -1;
			}
			newMapVector.z += m_levelDistance;
			m_items[m_currentMap + 2].transform.localPosition = newMapVector;
		}

		// Every page except the current one and the next one ends up inactive, including the page
		// two ahead that was just positioned; DragForward activates it again when a forward move
		// starts. The next page keeps showing but has its path hidden.
		for(int i = 0; i < m_items.Count; i++)
		{
			if(i == m_currentMap)
			{
				continue;
			}

			if (i == m_currentMap+1)
			{
				m_items[i].ShowPath(false);
			}
			else
			{
				m_items[i].gameObject.SetActive(false);
			}
		}
	}
		
	public void DragForward()
	{
		// Does nothing on the last page or while a move is already running. The -0.01 seed sets
		// the direction for Update, and the page two ahead is activated so it can slide into view.
		if(m_currentMap == m_items.Count - 1 || m_autoDragging)
		{
			return;
		}
		
		m_autoDragging = true;
		
		if(!m_dragging)
		{
			m_dragging = true;
			AnimationManager.globalPause = true;
		}
		
		m_dragValue = -0.01f;
		
		if(m_currentMap + 2 < m_items.Count)
		{
			m_items[m_currentMap + 2].gameObject.SetActive(true);
		}
		
		ShowPath();
	}
	
	public void DragBackward()
	{
		// Mirror of DragForward: does nothing on the first page or during a move, and seeds +0.01.
		if(m_currentMap == 0 || m_autoDragging)
		{
			return;
		}
		
		m_autoDragging = true;
		
		if(!m_dragging)
		{
			m_dragging = true;
			AnimationManager.globalPause = true;
		}
		
		m_dragValue = 0.01f;
		
		ShowPath();
	}
	
	private void ShowPath()
	{
		// Shows the path of the page being moved onto, chosen by the sign of m_dragValue.
		if(m_dragValue < 0 && m_currentMap < m_items.Count - 1)
		{
			m_items[m_currentMap + 1].ShowPath(true);
			
		}
		else if(m_dragValue > 0 && m_currentMap > 0)
		{
			m_items[m_currentMap - 1].ShowPath(true);
		}
	}
	
	public void PlayLastLevel()
	{
		if(m_lastLevel != null)
		{
			m_lastLevel.LaunchLevel();
			if(PlayerProfile.blockerLevel > PlayerProfile.progress)
			{
				LevelStateMachine.levelIndex = PlayerProfile.progress;
			}
			else
			{
				LevelStateMachine.levelIndex = PlayerProfile.progress;
			}
			LevelStateMachine.levelID = string.Empty + LevelStateMachine.levelIndex;
			
			// Finds the level inside its page: page = (level - 1) / 15 rounded down, and index =
			// level - page * LEVELS_PER_MAP - 1. Level 17 with 15 per page gives page 1, index 1.
			// The file name comes from the string list when the index fits it, and otherwise from
			// the asset list.
			int mapIndex = Mathf.FloorToInt((LevelStateMachine.levelIndex - 1) * 1f / 15);
			
			Debug.Log("mapIndex: "+mapIndex);
			
			int index = LevelStateMachine.levelIndex - mapIndex * PlayerProfile.LEVELS_PER_MAP - 1;
			
			Debug.Log("index: " + index);
			
			if(index < Instance.m_items[mapIndex].m_levelFilesStr.Length)
				LevelStateMachine.levelFileName = Instance.m_items[mapIndex].m_levelFilesStr[index];
			else
				LevelStateMachine.levelFileName = Instance.m_items[mapIndex].m_levelFiles[index].name;
			mapButtons.SetState(MapButtons.GameState.PreGame2);
		}
	}

	/// <summary>
	/// Out-of-range ids and null pages are ignored.
	/// </summary>
	public void EnableCharacterOnMap(int mapID, bool enabled) {
		if(mapID >= 0 && mapID < m_items.Count) {
			if (m_items[mapID] != null) {
				m_items[mapID].EnableCharacter(enabled);
				return;
			} else {
				return;
			}
		} else {
			return;
		}
	}

	public void ShowWoodstockOrSpike() {
		Debug.Log ("MapManager::ShowWoodstockOrSpike");
		// Reloads the scene named "map" whenever the item count is positive.
		if(PlayerProfile.itemSpike > 0) {
				Application.LoadLevel("map");
		}
	}

	/// <summary>
	/// Gives the animator on m_snoopy the chosen set's base and random animations, and gives
	/// m_spike the other set's idle asset. Each character only switches animation at once if it is
	/// active in the hierarchy. Any exception, such as a null reference when a component or field
	/// is missing, is logged and swallowed, keeping whatever assignments had already run.
	/// </summary>
	public void SetDetective(DetectiveCharacter character)
	{
		try {
			RandomAnim anim = m_snoopy.GetComponent<RandomAnim>();
			switch(character)
			{
			case DetectiveCharacter.SNOOPY:
				anim.m_baseAnimation = m_snoopyAnimations.m_baseAnimation;
				anim.m_randomAnimations = m_snoopyAnimations.m_randomAnimations;
				m_snoopy.textAsset = m_snoopyAnimations.m_baseTextAsset;
				anim.m_baseTextAsset = m_snoopyAnimations.m_baseTextAsset;
				anim.m_randomTextAssets = m_snoopyAnimations.m_randomTextAssets;
				m_spike.textAsset = m_spikeAnimations.m_idleTextAsset;
				if(m_snoopy.gameObject.activeInHierarchy){
					m_snoopy.SwitchAnimation(ref m_snoopy.textAsset);
				}
				if(m_spike.gameObject.activeInHierarchy) {
					m_spike.SwitchAnimation(ref m_spike.textAsset);
				}
				break;
			case DetectiveCharacter.SPIKE:
				anim.m_baseAnimation = m_spikeAnimations.m_baseAnimation;
				anim.m_randomAnimations = m_spikeAnimations.m_randomAnimations;
				m_snoopy.textAsset = m_spikeAnimations.m_baseTextAsset;
				anim.m_baseTextAsset = m_spikeAnimations.m_baseTextAsset;
				anim.m_randomTextAssets = m_spikeAnimations.m_randomTextAssets;
				m_spike.textAsset = m_snoopyAnimations.m_idleTextAsset;
				
				if(m_snoopy.gameObject.activeInHierarchy){
					m_snoopy.SwitchAnimation(ref m_snoopy.textAsset);
				}
				if(m_spike.gameObject.activeInHierarchy) {
					m_spike.SwitchAnimation(ref m_spike.textAsset);
				}
				break;
			}		
		}
		catch (System.Exception e) {
			Debug.Log ("MapManager::SetDetective " + character.ToString() + " error: " + e.Message);
		}
	}
}
