/*
 * Builds and runs one page of a level-select map. While m_setup is false, Update creates one
 * SelectLevel button over each background mesh and places the shared characters held by
 * MapManager.Instance (m_snoopy, m_woodstock, m_spike) at the level matching
 * PlayerProfile.progress. After that it runs a one-time character position pass, freezes the path
 * and background animations every frame, and routes taps to buttons only when this map is current
 * and mapButtons is in the Default state. ResetMap takes the shared characters back, clears
 * m_charSetup and, for a map that is not current, clears m_setup so the next Update rebuilds it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MapItem : ManagedItem {
    public MapButtons mapButtons;
    [SerializeField]
    public List<SelectLevel>	m_buttons = new List<SelectLevel>();
    /// <summary>
    /// Added to the map-local index i to get the global level, e.g. an offset of 15 gives button i
    /// = 0 the trueLevelIndex and label 16 and reads its stars from index 15.
    /// </summary>
    public int levelIndexOffset;
    public AnimationManager m_background;
    Transform trBackground;
    public AnimationManager m_path;
    Transform trPath;
    /// <summary>
    /// The level count is Mathf.Max of both array lengths; a level takes its name from
    /// m_levelFilesStr when that array is long enough, otherwise from m_levelFiles.
    /// </summary>
    public UnityEngine.Object[]		m_levelFiles;
    public string[]		m_levelFilesStr;
    /// <summary>
    /// One-based: during the build, buttons below m_unlockedLevel-1 are finished, the one at
    /// m_unlockedLevel-1 is the current one, and those at or above m_unlockedLevel are ahead.
    /// </summary>
    public int				m_unlockedLevel;
    public int 				m_maxLevels = 15;
    public AnimationManager m_character;
    Transform trCharacter;
    /// <summary>
    /// Set by the build pass; ResetMap clears it only when this map is not MapManager's current
    /// map.
    /// </summary>
    public bool				m_setup;
    public bool				m_charSetup;
    /// <summary>
    /// Compared with MapManager.Instance.m_currentMap to gate input and character placement; its
    /// parity also picks m_snoopy's facing on the first and last level.
    /// </summary>
    public int				m_mapID = -1;
    int						m_elapsedFrames;
    bool 					m_showCharacter = true;
    public GameObject		m_sidekickPos;
    float 					characterScale 	= 0.7f;
    public float			m_sidekickScale = 0.85f;
    public bool				isCharacterFadeRequired	= true;
    public bool				isFullFadeRequired		= true;

	/// <summary>
	/// Read once in Start; the build divides every screenScale by it before sizing button text,
	/// vertices and m_snoopy.
	/// </summary>
	float uiScale = 1;
    /// <summary>
    /// True only after this map placed m_snoopy on its current button; ShowPath and ResetMap move
    /// the shared characters only then.
    /// </summary>
    bool hasSnoopy = false;
    bool forceSnoopy;
    public ClickableAnimation m_snoopyButton;
    public SelectLevel		m_lastButton; // last level button

	float m_scale = 1f;

	/// <summary>
	/// The computed m_snoopy scale before the level-1 override to 1; m_woodstock is offset sideways
	/// by 0.130 times this value.
	/// </summary>
	float lastSnoopyScale = 1f;

    float lastAlpha = 1f;

	public bool m_fbIconsPlaced;

	/// <summary>
	/// Static, so it is shared by every MapItem; nothing in this class sets it back to false, so
	/// the offset in the character pass is done once.
	/// </summary>
	static bool woodstockOffset = false;

	/// <summary>
	/// Falls back to MapManager's mapButtons when none was assigned; it may still stay null.
	/// </summary>
	void Start() {
		this.uiScale = UI.GetUIScale();
				
		if(this.mapButtons == null && MapManager.Instance != null) {
			this.mapButtons = MapManager.Instance.mapButtons;
		}
	}	
	
	/// <summary>
	/// The build pass calls this once per button; each call sets the background to frame -1.
	/// </summary>
	public void SetPath(){
        
        if (m_path != null && !m_path.gameObject.activeSelf) {
            int tFrame = 0;
            if ( m_unlockedLevel > 1 ) {
                tFrame = 4*(Mathf.Min(m_unlockedLevel,Mathf.Max(m_levelFiles.Length, m_levelFilesStr.Length)) - 1);
			}
        }

	    if(m_background != null) m_background.SetFrame(-1);
	 }
	
	public void ClearPath() {
	}
			
    /// <summary>
    /// Undoes the character placement done by the build: m_snoopy goes back under MapManager
    /// hidden, m_spike back to m_sidekickPos at unit local scale and hidden, and m_woodstock under
    /// m_snoopy hidden when the item is owned.
    /// </summary>
    public void ResetMap(bool resetButtons = false){

		if(hasSnoopy||m_snoopyButton!=null){
			RandomAnim ra = MapManager.Instance.m_snoopy.gameObject.GetComponent<RandomAnim>();
			float sscale = 1f;
            // Scales go back to 1 because the build sets them from the button's screen scale.
            MapManager.Instance.m_snoopy.SetScale(sscale, true);
            MapManager.Instance.m_woodstock.SetScale(sscale, true);

			if(ra!=null) {
				ra.Reset();
			} else {
				Debug.Log( "No random anim!" );
			}
						
			// The build parented m_snoopy to one of this map's background meshes; this returns it
			// to the MapManager transform.
			MapManager.Instance.m_snoopy.transform.parent = MapManager.Instance.transform;
			MapManager.Instance.m_snoopy.gameObject.SetActive(false);

			if(MapManager.Instance.m_spike!=null && m_sidekickPos!=null){
				MapManager.Instance.m_spike.transform.parent = m_sidekickPos.transform;
				MapManager.Instance.m_spike.transform.localScale = Vector3.one;
				MapManager.Instance.m_spike.SetScale( m_sidekickScale, true );
				
				MapManager.Instance.m_spike.gameObject.SetActive(false);
			}

			if(PlayerProfile.itemWoodstock>0 && MapManager.Instance.m_woodstock!=null) {
				MapManager.Instance.m_woodstock.transform.parent = MapManager.Instance.m_snoopy.transform;
				MapManager.Instance.m_woodstock.gameObject.SetActive(false);
			}
		}
		hasSnoopy = false;
		m_snoopyButton = null;
		m_lastButton = null;
		m_charSetup = false;

		// Emptying m_buttons is what lets Update's build pass create the buttons again.
		if(resetButtons) {
			foreach (SelectLevel sl in m_buttons) {
				GameObject.Destroy(sl.gameObject);
			}
			m_buttons.Clear();
		}
		
		// The current map keeps its buttons and only reruns the character pass, because
		// m_charSetup is cleared above.
		if(m_mapID!=MapManager.Instance.m_currentMap){
			m_setup = false;
		}
							
	}

    void Update() {
		
		// Runs once per setup, after the build and never while the map is being dragged.
		if(m_setup && !m_charSetup && !MapManager.Instance.m_dragging){			
			if(MapManager.Instance.m_currentMap==m_mapID && m_character != null){
	
				Vector3 pos = m_character.gameObject.transform.position;

				m_character.transform.position = pos;
				
				m_character.gameObject.SetActive(m_showCharacter);
			}
						
			if( MapManager.Instance.m_currentMap==m_mapID && MapManager.Instance.m_snoopy!=null ){				
				Vector3 pos 	= MapManager.Instance.m_snoopy.gameObject.transform.position;
				
				MapManager.Instance.m_snoopy.gameObject.transform.position = pos;
			}
			
			if(MapManager.Instance.m_currentMap==m_mapID && MapManager.Instance.m_spike!=null && m_sidekickPos!=null){
				MapManager.Instance.m_spike.transform.localPosition = Vector3.zero;
			}

			// Puts m_woodstock 0.130 * lastSnoopyScale world units to the side of m_snoopy, to the
			// left when m_snoopy is mirrored; e.g. a scale of 0.8 gives 0.104.
			if(MapManager.Instance.m_currentMap==m_mapID && MapManager.Instance.m_woodstock!=null && !woodstockOffset) {
				woodstockOffset = true;

				Vector3 pos = MapManager.Instance.m_snoopy.gameObject.transform.position;
			
				if(MapManager.Instance.m_snoopy.mirrorX) {
					pos.x -= 0.130f * this.lastSnoopyScale;
				} else {
					pos.x += 0.130f * this.lastSnoopyScale;
				}

				MapManager.Instance.m_woodstock.gameObject.transform.position = pos;
			}
			
			m_charSetup = true;
		}

		// The build pass retries each frame until m_setup is true, and waits while dragging.
		if(!m_setup && !MapManager.Instance.m_dragging) {
			if(trBackground == null && m_background != null) {
				trBackground = m_background.transform;
			}
			
			if(trPath == null && m_path != null) {
				trPath = m_path.transform;
			}

			if(trCharacter == null && m_character != null) {
				trCharacter = m_character.transform;
			}
			GameObject[] backgroundMeshes = m_background.GetMeshes();

			if(m_buttons.Count==0 && m_background != null && m_background.GetMeshes() != null && backgroundMeshes.Length > 0) {
				float myScaleX = 1.0f;
				int screenCenter_x = 0;

				int currentProgress = m_unlockedLevel;

                // Meshes are used from the end: with 20 meshes and 15 levels, level 0 gets mesh 19
                // and level 14 gets mesh 5.
                for( int i = 0; i<Mathf.Max(m_levelFiles.Length, m_levelFilesStr.Length); i++ ) {
                    int index = backgroundMeshes.Length - i - 1;
										
                        GameObject tGO = backgroundMeshes[index];

						if( tGO != null ) {
                            // The sub-image name is the trimmed text after the first ':' in the
                            // mesh name; a name with no ':' throws IndexOutOfRangeException.
                            string fileWithoutPath  = tGO.name.Split(new char[] { ':' })[1].Trim();
							int imageIndex			= m_background.GetPackedImageInstance().GetIndexForImageName(fileWithoutPath);
							
							// calculate level button position
                            Vector3 pos = tGO.renderer.bounds.center;
                            pos = new Vector3(pos.x, pos.y, transform.position.z-0.2f );
                
							// screenScale is the mesh's on-screen pixel width over its sub-image
							// width, e.g. 120 px shown for a 200 px image gives 0.6.
							Vector3 size = MapManager.Instance.m_mapCamera.WorldToScreenPoint( backgroundMeshes[index].renderer.bounds.max ) - MapManager.Instance.m_mapCamera.WorldToScreenPoint( backgroundMeshes[index].renderer.bounds.min );
							float screenScale = size.x/(float)m_background.GetPackedImageInstance().GetSubImage(imageIndex).w;
							
							GameObject tLevelGO = null;
							
                            // currentProgress is captured before the loop, so this raises
                            // m_unlockedLevel once, on the first level only, e.g. from 5 to 6.
                            if(PlayerProfile.blockerProgress > -1) {
                                if(m_unlockedLevel == currentProgress) {
                                    m_unlockedLevel++;
                                }
                            }

							// With m_unlockedLevel 6: levels 0–4 use the finished prefab, level 5
							// the unlocked prefab (or the ahead prefab when blockerProgress is not
							// -1), and level 6 on the ahead prefab.
							if(i >= m_unlockedLevel) { // ahead of unlocked level
								tLevelGO = Instantiate(MapManager.Instance.m_aheadLevelPrefab, pos, MapManager.Instance.m_aheadLevelPrefab.transform.rotation) as GameObject;
							} else if( i < m_unlockedLevel-1) {
								tLevelGO = Instantiate(MapManager.Instance.m_finishedLevelPrefab, pos, MapManager.Instance.m_finishedLevelPrefab.transform.rotation) as GameObject;
							} else {
                                if(PlayerProfile.blockerProgress == -1) {
								    tLevelGO = Instantiate(MapManager.Instance.m_unlockedLevelPrefab, pos, MapManager.Instance.m_unlockedLevelPrefab.transform.rotation) as GameObject;
                                } else {
                                    tLevelGO = Instantiate(MapManager.Instance.m_aheadLevelPrefab, pos, MapManager.Instance.m_aheadLevelPrefab.transform.rotation) as GameObject;
                                }
							}
                            
                            if(PlayerProfile.blockerProgress > -1) {
                            }
                            

							Vector3 tSize = Vector3.one;
							if( tLevelGO.renderer != null ) {
							    tSize = MapManager.Instance.m_mapCamera.WorldToScreenPoint( tLevelGO.renderer.bounds.max ) - MapManager.Instance.m_mapCamera.WorldToScreenPoint( tLevelGO.renderer.bounds.min );
							}
							
							// The first level is the reference: later buttons get a touch offset
							// of its half-width minus their own half-width, in screen pixels.
							if( i == 0 ) {
								myScaleX = screenScale;
								screenCenter_x = (int)(tSize.x*0.5f);
							}
                                
							SelectLevel tSelectButton = tLevelGO.GetComponent<SelectLevel>();
							if( tSelectButton != null ) {
                                tSelectButton.level = i+1;
								tSelectButton.trueLevelIndex = i+1+levelIndexOffset;
								// Buttons below PlayerProfile.MIN_LEVEL are hidden but are still
								// set up and added to m_buttons.
								if(tSelectButton.trueLevelIndex<PlayerProfile.MIN_LEVEL){
									tSelectButton.gameObject.SetActive(false);
								}
								tSelectButton.active = true;
	                            if(i<m_levelFilesStr.Length) {
							        tSelectButton.levelName = m_levelFilesStr[i];
                                } else {
                                    tSelectButton.levelName = m_levelFiles[i].name;
                                }
                                
                                // The current button is also stored in
                                // MapManager.Instance.m_lastLevel.
                                if(i==m_unlockedLevel-1){
                                    tSelectButton.lastLevel = true;
									MapManager.Instance.m_lastLevel = tSelectButton;
                                }
                                
                                tSelectButton.screenScale = screenScale;

								// Stars are read by zero-based global index, while the label is
								// one-based.
								int levelIndex = levelIndexOffset+i;
								int starCount = PlayerProfile.GetStars(levelIndex);

								tSelectButton.SetStars(starCount);

								tSelectButton.SetText((levelIndexOffset+i+1).ToString());

                                tSelectButton.SetTextScale(screenScale/uiScale);

								tSelectButton.SetUIVertexScale(screenScale/uiScale);
								
								tSelectButton.SetTouchOffset( screenCenter_x-(int)(tSize.x*0.5f) );
                                m_buttons.Add(tSelectButton);
                            }
                            
                            TextMesh tLevelTextMesh = tLevelGO.GetComponentInChildren<TextMesh>();
                            if( tLevelTextMesh != null ) {
                            }
                            // Parenting to the mesh makes the button move with the background.
                            tLevelGO.transform.parent = backgroundMeshes[index].transform;
                            
                            SetPath(); 
                            
                            // progress is one-based, so m_snoopy goes on the button whose global
                            // index equals progress - 1.
                            if(i+levelIndexOffset == (int)PlayerProfile.progress - 1 && MapManager.Instance.m_snoopy != null) {
                                // With screenScale/uiScale = 0.74: 1 - 0.26 * 0.632 / 0.52 =
                                // 0.684; a ratio of 1 gives 1.
                                float snoopyScale = 1.0f - ((1.0f - (screenScale/uiScale)) * 0.632f / 0.52f);
								lastSnoopyScale = snoopyScale;
                                if( m_unlockedLevel == 1 ) {
                                    snoopyScale = 1.0f;
								}
														
                                
                                MapManager.Instance.m_snoopy.gameObject.SetActive(true);
                                MapManager.Instance.m_snoopy.SetScale(snoopyScale, true);
                                if(MapManager.Instance.m_woodstock!=null) {
                                    MapManager.Instance.m_woodstock.SetScale(snoopyScale, true);
                                }

                                MapManager.Instance.m_snoopy.gameObject.transform.position = new Vector3(tLevelGO.transform.position.x, tLevelGO.transform.position.y, tLevelGO.transform.position.z-0.25f);
                                MapManager.Instance.m_snoopy.gameObject.transform.parent = backgroundMeshes[index].transform;
                                
                                // Because mesh index falls as i rises, backgroundMeshes[index-1]
                                // is the next level's mesh; m_snoopy is mirrored when its own mesh
                                // lies to the right of that one.
                                if( i == Mathf.Max(m_levelFiles.Length,m_levelFilesStr.Length) - 1 || i == 0) {
                                    if(m_mapID % 2 == 1) {
                                        MapManager.Instance.m_snoopy.mirrorX = true;
                                    } else {
                                        MapManager.Instance.m_snoopy.mirrorX = false;
                                    }

                                } else { // In the middle
                                    if( backgroundMeshes[index].renderer.bounds.center.x > backgroundMeshes[index-1].renderer.bounds.center.x) {
                                        MapManager.Instance.m_snoopy.mirrorX = true;
                                    } else {
                                        MapManager.Instance.m_snoopy.mirrorX = false;
                                    }
                                }							

                                if(MapManager.Instance.m_woodstock!=null){
                                    MapManager.Instance.m_woodstock.mirrorX = MapManager.Instance.m_snoopy.mirrorX;
                                }

                                MapManager.Instance.m_snoopy.UpdateFrame();

                                MapManager.Instance.m_snoopy.gameObject.transform.parent = backgroundMeshes[index].transform;
                                Vector3 snoopyPosition 	= MapManager.Instance.m_snoopy.gameObject.transform.position;
                                MapManager.Instance.m_snoopy.gameObject.transform.position = snoopyPosition;
                                hasSnoopy = true;
                                
                                m_snoopyButton = MapManager.Instance.m_snoopy.gameObject.GetComponent<ClickableAnimation>();
                                if( m_snoopyButton!= null ) {
                                    // The clickable margin is scaled and truncated, e.g. 40 at
                                    // 0.684 becomes 27.
                                    m_snoopyButton.m_margin = (int)((float)m_snoopyButton.m_margin * (float)snoopyScale);
                                }
                                
                                // A tap on m_snoopy launches this button's level.
                                m_lastButton = tSelectButton;

                                //Character stuff
                                
                                if(	MapManager.Instance.m_spike != null && m_sidekickPos!= null ) {			

                                    Debug.Log("################ Arrived here: "+m_sidekickScale);
                                    
                                    Debug.Log(""+m_sidekickPos.GetComponent<MapScreenItem>());
								
									// m_spike takes its facing from the MapScreenItem on
									// m_sidekickPos and sits at that object's local origin at
									// m_sidekickScale.
									MapManager.Instance.m_spike.mirrorX = m_sidekickPos.GetComponent<MapScreenItem>().m_mirrorX;
                                    MapManager.Instance.m_spike.SetScale( m_sidekickScale, true );
									MapManager.Instance.m_spike.vertexScale = m_sidekickScale;
									
                                    MapManager.Instance.m_spike.transform.parent = m_sidekickPos.transform;
                                    MapManager.Instance.m_spike.transform.localScale = Vector3.one;
                                    
                                    MapManager.Instance.m_spike.transform.localPosition = Vector3.zero;
                                    
                                    MapManager.Instance.m_spike.Jolt();
                                }

                                if(MapManager.Instance.m_snoopy.mirrorX) {
                                    snoopyPosition.x -= 0.130f * this.lastSnoopyScale;
                                } else {
                                    snoopyPosition.x += 0.130f * this.lastSnoopyScale;
                                }

                                MapManager.Instance.m_woodstock.gameObject.transform.position = snoopyPosition;
                                MapManager.Instance.m_woodstock.gameObject.transform.parent = MapManager.Instance.m_snoopy.transform;

                                // m_woodstock is shown only when the item is owned; its size comes
                                // from vertexScale set to snoopyScale, with SetScale kept at 1.
                                if(PlayerProfile.itemWoodstock>0){
                                    MapManager.Instance.m_woodstock.gameObject.SetActive(true);
									MapManager.Instance.m_woodstock.vertexScale = snoopyScale;
                                    MapManager.Instance.m_woodstock.SetScale(1.0f, false);                                    
									MapManager.Instance.m_woodstock.Jolt();
                                }
                            }
                                                        
                            // m_setup ends as set by the last mesh visited: true if it was
                            // non-null, false if null.
                            m_setup = true;
                        } else {
						    m_setup = false;
					    }
				}
			}

			// The character goes on mesh Length - levelCount, which is the last level's mesh (mesh
			// 5 with 20 meshes and 15 levels), 0.01 above its center.
			if( m_character != null ) {
				m_character.SetScale(characterScale, true);
				
				if(backgroundMeshes != null && backgroundMeshes.Length>0) {
					int tIndex = backgroundMeshes.Length - Mathf.Max(m_levelFiles.Length,m_levelFilesStr.Length);
                    GameObject tGO = backgroundMeshes[tIndex];
                    if(tGO != null) {
                        string fileWithoutPath  = tGO.name.Split(new char[] { ':' })[1].Trim();
					    int imageIndex			= m_background.GetPackedImageInstance().GetIndexForImageName(fileWithoutPath);
						
					    m_character.transform.position = new Vector3(m_character.transform.position.x, backgroundMeshes[tIndex].renderer.bounds.center.y + 0.01f, m_character.transform.position.z);
                        m_character.transform.parent = backgroundMeshes[tIndex].transform;
                    
                        if(m_unlockedLevel == 0) { // If its a new subworld then setup is complete
                           m_setup = true;
                        }
                    }
				}
				
                if(MapManager.Instance.m_currentMap == m_mapID) {
                    Vector3 pos = m_character.gameObject.transform.position;
				    m_character.gameObject.transform.position = pos; 
                }
            }
						
			foundAllMeshes = true;
		}
		
		// Called every frame, whether or not setup has finished.
		FreezePath();
		
		// Input is ignored while mapButtons is in any state other than Default.
		if(mapButtons!=null && mapButtons.GetState() != MapButtons.GameState.Default) {
			return;
		}
		
        if(m_mapID == MapManager.Instance.m_currentMap && !MapManager.Instance.m_autoDragging) {
			bool goingToLevel = false;
            // Where buttons overlap, on press only the touched, active button with the smallest
            // touch distance is selected, and all others are deselected.
            if(Input.GetMouseButtonDown(0)) {
                int closestSelectButtonIndex = -1;
                float dist = 99999f;
                for(int i = 0 ; i<m_buttons.Count; i++){
				    if(m_buttons[i].IsGettingTouch() && m_buttons[i].gameObject.activeInHierarchy) {
                        float testDist = m_buttons[i].GetTouchDistance();
                        if(testDist < dist){
                            dist = testDist;
                            closestSelectButtonIndex = i;
                        }
                    }
                }
                if(closestSelectButtonIndex >=0 ){
                    for(int i = 0 ; i<m_buttons.Count; i++){
                        if(i == closestSelectButtonIndex) {
						    m_buttons[i].ToggleSelect( true );
                        } else {
							m_buttons[i].ToggleSelect( false );
						}
                    }
                }
			}
			if(Input.GetMouseButtonUp(0)) {
				for(int i = 0 ; i<m_buttons.Count; i++){				
					if( m_buttons[i].IsClicked() ) {
                        // The level just after PlayerProfile.blockerLevel, if already within
                        // progress, opens the MapBlocker state instead of launching.
                        if(m_buttons[i].trueLevelIndex == PlayerProfile.blockerLevel + 1 && m_buttons[i].trueLevelIndex <= PlayerProfile.progress) {
                            if(mapButtons != null) {
                                mapButtons.SetState(MapButtons.GameState.MapBlocker);
                            }
                        } else {
			                m_buttons[i].LaunchLevel();
			                if(mapButtons != null) {
								mapButtons.SetState(MapButtons.GameState.PreGame2);
			                }
							goingToLevel = true;
                        }						
					}
					// Every button is deselected on release, clicked or not.
					m_buttons[i].ToggleSelect(false);
				}
			}
			
            if(m_snoopyButton != null) {
                if(Input.GetMouseButtonDown(0)) {
                    // The return value is discarded here; the click is checked on release.
                    m_snoopyButton.IsGettingTouch();
                }			
                // goingToLevel stops a tap on m_snoopy from launching a second level on the same
                // release.
                if(Input.GetMouseButtonUp(0) && m_snoopyButton.IsClicked() && !goingToLevel) {
                    Debug.Log("SNOOPY CLICKED");
                    if(m_lastButton != null) {
                        m_lastButton.LaunchLevel();
                        mapButtons.SetState(MapButtons.GameState.PreGame2);
                    }
                }		
            }
        }
    }
	
		bool foundAllMeshes 		= false;
    MeshFilter[] meshFilters;
    public MeshFilter[] meshFilters2;

	/// <summary>
	/// Caches every child MeshFilter of this object into meshFilters.
	/// </summary>
	public void RefindMeshes() {
		meshFilters = gameObject.GetComponentsInChildren<MeshFilter>();
	}		

    void WakeUpMeshes(){
       
    }
        
    /// <summary>
    /// The path frame is 4 * (min(m_unlockedLevel, levelCount) - 1), or 0 when m_unlockedLevel is 1
    /// or less; e.g. 6 unlocked of 15 gives frame 20.
    /// </summary>
    public void FreezePath() {

        if(m_path!=null && !m_path.isPaused) {
            int tFrame = 0;
            if( m_unlockedLevel > 1 ) {
                tFrame = 4*(Mathf.Min(m_unlockedLevel,Mathf.Max(m_levelFiles.Length, m_levelFilesStr.Length)) - 1);
            }
            
            m_path.Play();
            m_path.FreezeAtFrame( tFrame );
		}

            // The background frame is set to 0 on every call; the stop, play and freeze happen
            // only while it reports not paused.
            m_background.SetFrame(0);
            if(!m_background.isPaused) {
                m_background.Stop();
                m_background.Play();
                m_background.FreezeAtFrame( 0 );
            }
    }
    /// <summary>
    /// Only x and y are scaled; z keeps its current value.
    /// </summary>
    public void SetScale( float scale ) {
		float vertexScale = 1f;
        transform.localScale = new Vector3( scale*vertexScale, scale*vertexScale, transform.localScale.z );
		m_scale = scale;
    }

	public float GetScale() {
		return m_scale;
	}

	/// <summary>
	/// Skips the work when alpha has not changed; SetAlphaFast always applies it.
	/// </summary>
	public void SetAlpha( float alpha ) {
		if(this.lastAlpha != alpha) {
			this.SetAlphaFast(alpha);
		}
	}

	public void SetAlphaFast(float alpha) {
		this.lastAlpha = alpha;
		
        // White vertex colors carrying only the alpha, for the character's four entries.
        Color[] vertexColors = new Color[4];
        vertexColors[0] = new Color( 1f, 1f, 1f, alpha );
        vertexColors[1] = new Color( 1f, 1f, 1f, alpha );
        vertexColors[2] = new Color( 1f, 1f, 1f, alpha );
        vertexColors[3] = new Color( 1f, 1f, 1f, alpha );
		
		if(m_character != null) {
            // The character is faded only when isCharacterFadeRequired is set or the screen is
            // wider than it is tall; the background is always faded.
            if(this.isCharacterFadeRequired || Screen.width > Screen.height) {
                m_character.SetColor(ref vertexColors);
            }
		}

		this.m_background.SetMergedAlpha(alpha);
	}

    /// <summary>
    /// Sets per-child vertex alpha on the background and path, and alpha on each button and the
    /// character.
    /// </summary>
    void SetAlphaOld( float alpha ) {
		if( trBackground != null ) {
			UI.ChildrenSetVertexAlpha( trBackground, alpha );
		}
		
		if( trPath != null ) {
			UI.ChildrenSetVertexAlpha( trPath, alpha );
		}
		
		foreach( SelectLevel button in m_buttons ) {
			button.SetAlpha(alpha);
		}
		
		if( trCharacter != null ) {
			m_character.SetAlpha( alpha );
		}
		
	}
	
	/// <summary>
	/// True as soon as any button reports a touch.
	/// </summary>
	public bool IsGettingTouch() {
		foreach( SelectLevel button in m_buttons ) {
			if(button.IsGettingTouch()) {
				return true;
			}
		}
		return false;
	}	
    
    
    public void SetCurrent( bool current ) {
    }
    
    
    /// <summary>
    /// Shows or hides the buttons after deselecting them; the shared characters are toggled only if
    /// this map holds them, and the character is shown only when show and m_showCharacter are both
    /// true.
    /// </summary>
    public void ShowPath(bool show) {
		foreach( SelectLevel button in m_buttons ) {
            button.ToggleSelect(false);
            button.gameObject.SetActive(show);
		}
        
        if(hasSnoopy) {
            MapManager.Instance.m_snoopy.gameObject.SetActive(show);
			MapManager.Instance.m_spike.gameObject.SetActive(show);
            if(show) {
                Debug.Log("Setting sidekickScale: "+m_sidekickScale);
                MapManager.Instance.m_spike.SetScale( m_sidekickScale, true );
            }
        }
		
		
		if(m_character != null) {
			m_character.gameObject.SetActive( show && m_showCharacter );
		}
		
		if(show){
			if(!m_fbIconsPlaced) {
			}
		}
	}
	
    public void EnableCharacter(bool enabled) {
        
        // Takes effect at the next character pass in Update or the next ShowPath call.
        m_showCharacter = enabled;
        
        Debug.Log("########## ENABLE CHARACTER");
    }
}

/// <summary>
/// Serializable y positions per screen aspect ratio, with the iOS device entries defaulting to 0.5.
/// </summary>
[System.Serializable]
public class MapOrientationValues 
{
	public float m_3_2_YPosition;
	public float m_4_3_YPosition;
	public float m_16_10_YPosition;
	public float m_16_9_YPosition;
	public float m_15_9_YPosition;
	

	// iOS-specific values
	public float m_iPhoneYPosition = 0.5f;
    public float m_iPadYPosition = 0.5f;
	public float m_iPhone5YPosition = 0.5f;

}

/// <summary>
/// Serializable set of a DetectiveCharacter with its base, random and idle animations, the matching
/// text assets and a frame rate defaulting to 30.
/// </summary>
[System.Serializable]
public class DetectiveAnimations 
{ 
    public DetectiveCharacter m_character;
    public UnityEngine.Object	 m_baseAnimation;
    public UnityEngine.Object[] m_randomAnimations;
    public UnityEngine.Object	 m_idleanimation;
    public UnityEngine.TextAsset m_baseTextAsset;
    public UnityEngine.TextAsset[] m_randomTextAssets;
    public UnityEngine.TextAsset m_idleTextAsset;
    public int m_fps = 30;
}
