/*
 * Draws a debug panel with immediate-mode GUI that edits PlayerProfile values and PlayerPrefs
 * directly. Until it is opened, OnGUI shows only a QA button, and opening it sets MapButtons to
 * GameState.None. The X button returns to the title screen. If an edit set reloadRequired, X
 * instead saves progress locally and on the server and reloads the map scene. Most controls are
 * placed by moving one Rect down by its height plus rowGap, under a GUI matrix scaled by uiScale.
 * The matrix is put back at the end of every OnGUI call.
 */
using UnityEngine;
using ServerNamespace;
 
public class QAMenu : MonoBehaviour {
	
	public Texture2D white;
	
	public MapButtons mapButtons;
	
	public GUISkin skin;
	
	/// <summary>
	/// Next Time.time at which the Facebook name label is refreshed, so the lookup runs at most
	/// every 1.5 s.
	/// </summary>
	private float nextNameCheck;
	
	/// <summary>
	/// On/off state of the Spawn Box toggle, shown by a green tint.
	/// </summary>
	private bool spawnBox;
	
	private bool spawnCookie;
	
	/// <summary>
	/// Set by edits whose effect needs the map scene reloaded; it changes what the X button does.
	/// </summary>
	private bool reloadRequired;
	
	private bool isOpen;
	
	/// <summary>
	/// Factor from UI.GetUIScale, used for the panel height and the GUI matrix.
	/// </summary>
	private float uiScale =1.0f;
	
	void Start () {
		uiScale = UI.GetUIScale();
	}
	
	/// <summary>
	/// Reapplies the current progress value through PlayerProfile.SetProgress after it changes.
	/// </summary>
	private void SetNewLevel()
	{
		PlayerProfile.SetProgress(PlayerProfile.progress);
	}
	
	void OnGUI () {
		// Saved so the scaled matrix set below doesn't carry over into later GUI drawing.
		Matrix4x4 svMat = GUI.matrix;
		
		// QA Test
		
		float buttonW = Screen.width;
		
		float buttonH = 75.0f;
		
		float buttonWd = 75.0f;
		
		float buttonHd = 75.0f;
		
		// A 75x75 button in the top-right corner, 25 px from the edges.
		Rect pos = new Rect(buttonW - buttonWd - 25.0f, 25.0f, buttonWd, buttonHd);
		
		GUI.skin = skin;
		
		if (isOpen == false)
		{			
			if ( GUI.Button (pos, "QA"))
			{			
				isOpen = true;
				mapButtons.SetState(MapButtons.GameState.None);
			}
		}
		else
		{
			
			buttonW = 200.0f;
			buttonH = 50.0f;
			
			// Panel height in screen pixels: 920*uiScale in portrait and 600*uiScale in landscape.
			// It is drawn before the matrix is scaled, so it is scaled here by hand.
			if (Screen.height > Screen.width)
			{
				pos = new Rect(20, 20, Screen.width - 40, (855.0f + 25.0f + 40.0f)*uiScale);
			}
			else
			{
				pos = new Rect(20, 20, Screen.width - 40, 600.0f*uiScale);
			}
			
			GUI.color = new Color(0.65f, 0.9f, 1.0f, 1.0f);
			
			GUI.DrawTexture(pos, white);
			
			GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			
			// The border box is grown by 1 px on each side around the tinted texture.
			pos.x -= 1;
			pos.y -= 1;
			pos.width += 2;
			pos.height += 2;
			
			GUI.Box(pos, string.Empty);
		
		
			buttonW = 75.0f;
			buttonH = 75.0f;
			
			pos = new Rect(Screen.width - buttonWd - 25.0f, 25.0f, buttonWd, buttonHd);
					
			if ( GUI.Button (pos, "X"))
			{			
				// Level-state edits need a full reload of the map scene. Other edits only refresh
				// the buttons and go back to the title screen.
				if (reloadRequired == true)
				{
					PlayerPrefs.SetInt("Progress", PlayerProfile.progress);
					GameManager.Instance.SaveGameOnServer(true);
					MapButtons.firstLoadedGame = true;
					Application.LoadLevel("map");
				}
				else
				{
				
				mapButtons.RefreshDefault();
				mapButtons.SetState(MapButtons.GameState.TitleScreen);
				isOpen = false;
				}
			}
			
			
			
			buttonW = 200.0f;
			buttonH = 50.0f;
			
			if (Screen.height > Screen.width)
			{
				pos = new Rect(190, 10, 200, 50);
			}
			else
			{
				pos = new Rect(190, 10, 200, 50);
			}
			
			// cX and cY are zero, so the matrix scales about the top-left corner. Every Rect after
			// this is in unscaled units that end up multiplied by uiScale.
			float cX = Screen.width/2 * 0;
			float cY = Screen.height/2 * 0;
			
			Vector3 vScale = new Vector3(uiScale, uiScale, 1.0f);

			GUI.matrix = Matrix4x4.TRS(new Vector3(cX - cX*(uiScale),
				cY - cY*(uiScale), 0), Quaternion.identity, vScale);
			
			GUI.Label(pos, "v" + PlayerProfile.CURRENT_VERSION + " (" + PlayerProfile.vDLC + ") " + ServerNamespace.Server.Connection.Environment.ToString());				
			
			buttonW = 200.0f;
			buttonH = 50.0f;
			
			pos = new Rect(50, 50, buttonW, buttonH);
			
			float rowGap = 7;
			
			// The LEVELS header sits at y = 50 - 35 = 15, and the first button at 15 + 50 - 10.5 =
			// 54.5. Each later row moves down 57 (height 50 plus rowGap 7).
			pos.y -= rowGap*5;
			GUI.Label(pos, "LEVELS");
			
			pos.y += pos.height - rowGap*1.5f;
			if ( GUI.Button (pos, "Reset Game"))
			{
				reloadRequired = true;
				
				PlayerProfile.ResetGame();
			}
			
			
			pos.y += pos.height + rowGap;
			if ( GUI.Button (pos, "Unlock All"))
			{
				reloadRequired = true;
				
				PlayerProfile.UnlockAll();
				SetNewLevel();
			}
			
			pos.y += pos.height + rowGap;
			if ( GUI.Button (pos, "Lock All"))
			{
				reloadRequired = true;
				
				PlayerProfile.LockAll();
				SetNewLevel();
			}
			
			
			pos.y += pos.height + rowGap;
			pos.x += 10;
			
			// Stepper row: the width goes to 50 for "-", 75 for the value and 50 for "+". The
			// final *4 brings it back to 200 for the next row.
			pos.width *= 0.25f;
			
			if ( GUI.Button (pos, "-"))
			{
				reloadRequired = true;
				
				PlayerProfile.progress--;
				// Progress is kept within 1..MAX_LEVEL, and each step reapplies it and marks a
				// reload.
				if (PlayerProfile.progress < 1)
				{
					PlayerProfile.progress = 1;
				}
				
				SetNewLevel();	
			}
			
			pos.x += pos.width;
			
			pos.width *= 1.5f;
			
			GUI.Label (pos, string.Empty+ PlayerProfile.progress);
			
			pos.x += pos.width;
			
			pos.width /= 1.5f;
			
			if ( GUI.Button (pos, "+"))
			{
				reloadRequired = true;
				
				PlayerProfile.progress++;
				if (PlayerProfile.progress > PlayerProfile.MAX_LEVEL)
				{
					PlayerProfile.progress = PlayerProfile.MAX_LEVEL;
				}
				
				SetNewLevel();	
			}
			
			pos.width *= 4.0f;
			
			
			
			
			
			pos.y += pos.height + rowGap;
			pos.x = 50;
			
			GUI.Label(pos, "CURRENCY");
			
			pos.width *= 0.25f;
			
			pos.x += 10;
			
			pos.y += pos.height;
			
			if (GUI.Button(pos, "-"))
			{
				// Currency steps by 100 through AddCurrency, with no local lower bound.
				PlayerProfile.AddCurrency(-100);
			}
			
			pos.x += pos.width;
			
			pos.width *= 1.5f;
			
			GUI.Label (pos, string.Empty+ PlayerProfile.premiumCurrency);
			
			pos.x += pos.width;
			
			pos.width /= 1.5f;
			
			if (GUI.Button(pos, "+"))
			{
				PlayerProfile.AddCurrency(100);
			}
			
			pos.width *= 4.0f;
			
			
			
			
			pos.y += pos.height + rowGap;
			pos.x = 50;
			GUI.Label(pos, "GAMEPLAY");
			
			// auto win
			pos.y += pos.height;
			
			if (GUI.Button(pos, "Auto Win"))
			{
				// Auto Win and Auto Lose exclude each other: turning one on turns the other off.
				PlayerProfile.autoWin = !PlayerProfile.autoWin;

				if (PlayerProfile.autoWin)
				{
					PlayerProfile.autoLose =false;
				}
			}
			
			
			pos.x += pos.width;
			
			// The ON/OFF label sits to the right of the button at a third of its width, and the
			// width is restored afterwards.
			pos.width /= 3.0f;
			
			if (PlayerProfile.autoWin)
			{
				GUI.color = new Color (0, 1, 0, 1);
				
				GUI.Label(pos, "<b>ON</b>");
			}
			else
			{
				GUI.color = new Color (0.4f, 0, 0, 1);
				
				GUI.Label(pos, "<b>OFF</b>");
			}
			
			GUI.color = new Color (1,1,1,1);
			
			pos.width *= 3.0f;
			
			
			
			
			
			pos.y += pos.height + rowGap;
			pos.x = 50;
			
			// auto lose
			if (GUI.Button(pos, "Auto Lose"))
			{
				PlayerProfile.autoLose = !PlayerProfile.autoLose;
				
				if (PlayerProfile.autoLose)
				{
					PlayerProfile.autoWin = false;
				}
			}
			
			
			pos.x += pos.width;
			
			pos.width /= 3.0f;
			
			if (PlayerProfile.autoLose)
			{
				GUI.color = new Color (0, 1, 0, 1);
				
				GUI.Label(pos, "<b>ON</b>");
			}
			else
			{
				GUI.color = new Color (0.4f, 0, 0, 1);
				
				GUI.Label(pos, "<b>OFF</b>");
			}
			
			GUI.color = new Color (1,1,1,1);
			
			pos.width *= 3.0f;
			
			
			
			
			
			pos.y += pos.height + rowGap;
			pos.x = 50;
			
			// lives
			if (GUI.Button(pos, "Lose Lives"))
			{
				// Lives are set to 2 before LifeLost runs, so the outcome starts from that count.
				PlayerProfile.nLives = 2;
				PlayerProfile.LifeLost();
			}

			
			
			buttonW = 200.0f;
			buttonH = 50.0f;
			
			// The GIFTS column starts at x = 330 in scaled coordinates.
			pos = new Rect(330, 15, buttonW, buttonH);
			
			GUI.Label(pos, "GIFTS");
			
			pos.y += pos.height - rowGap*1.5f;
			
			if ( GUI.Button (pos, "Clear"))
			{				
				// Every cookie count edit is written to PlayerPrefs at once. The steppers keep the
				// value within 0..MAX_COOKIES.
				PlayerProfile.nCookiesCollected =0;
				
				PlayerPrefs.SetInt("nCookiesCollected", PlayerProfile.nCookiesCollected);
			}
				
			pos.y += pos.height+rowGap;
			
			if ( GUI.Button (pos, "Max Out"))
			{			
				PlayerProfile.nCookiesCollected = PlayerProfile.MAX_COOKIES;
				
				PlayerPrefs.SetInt("nCookiesCollected", PlayerProfile.nCookiesCollected);
			}
			
			
			pos.width *= 0.25f;
			
			pos.x += 10;

			pos.y += pos.height+rowGap;
				
			if ( GUI.Button (pos, "-"))
			{				
				PlayerProfile.nCookiesCollected--;
				
				if (PlayerProfile.nCookiesCollected < 0)
				{
					PlayerProfile.nCookiesCollected = 0;
				}
				
				PlayerPrefs.SetInt("nCookiesCollected", PlayerProfile.nCookiesCollected);
			}
			

			
			pos.x += pos.width;
			
			pos.width *= 1.5f;
			
			// At the maximum, the count is shown bold and dark red using rich-text tags.
			if (PlayerProfile.nCookiesCollected < PlayerProfile.MAX_COOKIES)
			{
				GUI.Label (pos, string.Empty+ PlayerProfile.nCookiesCollected);
			}
			else
			{
				GUI.Label (pos, "<color=#aa0000>" + "<b>" + PlayerProfile.nCookiesCollected + "</b>" + "</color>");
			}
			
			
			pos.x += pos.width;
			
			pos.width /= 1.5f;
			
			if ( GUI.Button (pos, "+"))
			{				
				PlayerProfile.nCookiesCollected++;
				
				if (PlayerProfile.nCookiesCollected > PlayerProfile.MAX_COOKIES)
				{
					PlayerProfile.nCookiesCollected = PlayerProfile.MAX_COOKIES;
				}
				
				PlayerPrefs.SetInt("nCookiesCollected", PlayerProfile.nCookiesCollected);
			}
			
			
			
			pos.width *= 4.0f;
			
			
			
			
			
			pos.x = 330;
			
			pos.y += pos.height+rowGap*2;
			
			
			// Spawn toggles: on sets the move countdown to 0, off sets it to 50, and each change
			// is saved to PlayerPrefs.
			if (spawnCookie == true)
			{
				GUI.color = new Color(0.5f, 1.0f, 0.5f, 1.0f);
			}
				
			if ( GUI.Button (pos, "Spawn Cookie"))
			{
				if (spawnCookie == false)
				{
					spawnCookie = true;
					PlayerProfile.movesUntilNextCookie = 0;
					
					PlayerPrefs.SetInt("movesUntilNextCookie", PlayerProfile.movesUntilNextCookie);
				}
				else
				{
						spawnCookie = false;
						PlayerProfile.movesUntilNextCookie = 50;
					
					PlayerPrefs.SetInt("movesUntilNextCookie", PlayerProfile.movesUntilNextCookie);
				}
				
			}
			
			GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			
			rowGap = 7;
			
			if (spawnBox == true)
			{
				GUI.color = new Color(0.5f, 1.0f, 0.5f, 1.0f);
			}
			
			pos.y += pos.height+rowGap;
			
			if ( GUI.Button (pos, "Spawn Box"))
			{
				if (spawnBox == false)
				{
					spawnBox = true;
					PlayerProfile.movesUntilNextCostume = 0;
					
					PlayerPrefs.SetInt("movesUntilNextCostume", PlayerProfile.movesUntilNextCostume);
				}
				else
				{
						spawnBox = false;
						PlayerProfile.movesUntilNextCostume = 50;
					
					PlayerPrefs.SetInt("movesUntilNextCostume", PlayerProfile.movesUntilNextCostume);
				}
				
			}
			
			GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			
			pos.y += pos.height+rowGap;
		
		
		
			if ( GUI.Button (pos, "Reset Proverbs"))
			{				
				// Sets the proverb index back to 0 and saves it.
				PlayerProfile.proverbIndex = 0;
				PlayerPrefs.SetInt("proverbIndex", PlayerProfile.proverbIndex);
			}
			
			pos.y += pos.height;

			GUI.Label(pos, "MISC");	
				
			pos.y += pos.height - rowGap;
			
			if (GUI.Button(pos, "Get DLC"))
			{
				GameManager.Instance.GetDLC();
			}
			
			pos.y += pos.height + rowGap;
			
			if (GUI.Button(pos, "To Blocker"))
			{			
				// Jumps progress to blockerLevel, resets blocker progress with the last value set
				// to -1, and picks the first clue. All four keys are saved, and a reload is
				// marked.
				PlayerProfile.progress = PlayerProfile.blockerLevel;
				PlayerProfile.blockerProgress = 0;
				PlayerProfile.lastBlockerProgress = -1;
				PlayerProfile.SetFirstClue();
				
		
				PlayerPrefs.SetInt("Progress", PlayerProfile.progress);
				PlayerPrefs.SetInt("blockerLevel", PlayerProfile.blockerLevel);
				PlayerPrefs.SetInt("blockerProgress", PlayerProfile.blockerProgress);
				PlayerPrefs.SetInt("lastBlockerProgress", PlayerProfile.lastBlockerProgress);
	
				reloadRequired = true;
			}
		
			pos.y += pos.height*1 + rowGap;
			
			if (GUI.Button(pos, "Row / Col Assist"))
			{
				PlayerProfile.isAssistActivated = !PlayerProfile.isAssistActivated;
			}
			
			
			pos.x += pos.width;
			
			pos.width /= 3.0f;
			
			if (PlayerProfile.isAssistActivated)
			{
				GUI.color = new Color (0, 1, 0, 1);
				
				GUI.Label(pos, "<b>ON</b>");
			}
			else
			{
				GUI.color = new Color (0.4f, 0, 0, 1);
				
				GUI.Label(pos, "<b>OFF</b>");
			}
			
			GUI.color = new Color (1,1,1,1);
		
		
		
		
		
		
		
		
		
			
			buttonW = 200.0f;
			buttonH = 50.0f;
			// The FACEBOOK column sits at x = 610 in landscape, and below the other columns at y =
			// 610 in portrait.
			if (Screen.width > Screen.height)
			{
				pos = new Rect(610, 10, buttonW, buttonH);
			}
			else
			{
					pos = new Rect(50,610, buttonW, buttonH);
			}
			
			Rect facebookHeaderPos = pos;
				
			GUI.Label(pos, "FACEBOOK");
			
			pos.y += pos.height*0.5f;
			
			
			// name here is this GameObject's own name, so assigning it renames the object. It
			// holds the first and last name shown below.
			if (Time.time > nextNameCheck)
			{
				nextNameCheck = Time.time + 1.5f;
				name = string.Empty + SocialManager.Instance.GetUserData(SocialType.FACEBOOK).m_firstName + " "	 + SocialManager.Instance.GetUserData(SocialType.FACEBOOK).m_lastName;
			}
			
			GUI.Label(pos, "[ "+name + " ]");	
			
			
			pos.y += pos.height*0.75f + rowGap*0.5f;
			
			if ( GUI.Button (pos, "Get Help"))
			{
				// Finds the social test UI component by type name on SocialManager and fakes three
				// requests.
				SSDSocialTestUI socialTestUI = (SSDSocialTestUI)SocialManager.Instance.GetComponent("SSDSocialTestUI");
				
				socialTestUI.FakeValidatedRequests(3);
			}
			
			pos.y += pos.height + rowGap*0.75f;
			
			if ( GUI.Button (pos, "Send Help"))
			{
				SSDSocialTestUI socialTestUI = (SSDSocialTestUI)SocialManager.Instance.GetComponent("SSDSocialTestUI");
				
				socialTestUI.FakeHelpRequests(3);
			} 
			
			pos.y += pos.height + rowGap*0.75f;
			
			if ( GUI.Button (pos, "Fake Friends"))
			{
				PlayerProfile.useFakeFriends = !PlayerProfile.useFakeFriends;
			}
			
			// buttonX keeps the column x so it can be restored after the ON/OFF label shifts pos.
			float buttonX = pos.x;
			
			pos.x += pos.width;
			
			pos.width /= 3.0f;
			
			if (PlayerProfile.useFakeFriends)
			{
				GUI.color = new Color (0, 1, 0, 1);
				
				GUI.Label(pos, "<b>ON</b>");
			}
			else
			{
				GUI.color = new Color (0.4f, 0, 0, 1);
				
				GUI.Label(pos, "<b>OFF</b>");
			}		
			
			GUI.color = new Color (1,1,1,1);
			
			pos.width *= 3.0f;
			
			pos.x = buttonX;

			
			// In portrait the header moves under GIFTS: y = 610 - (59.5 - 60) = 610.5 and x = 330.
			// In landscape it stays in the Facebook column at y = 50 + 240 - 60 = 230.
			if (Screen.height > Screen.width)
			{
				pos = facebookHeaderPos;
				pos.y -= pos.height*1.19f-60;
				pos.x =330;
			}
			else
			{
					pos.y = pos.height+240-60;
			}
			
			GUI.Label(pos, "LOCALIZATION");
			
			pos.y += pos.height*0.65f + rowGap;
			
			if ( GUI.Button (pos, "Localization"))
			{
				PlayerProfile.isLocalizationEnabled = !PlayerProfile.isLocalizationEnabled;
				reloadRequired = true;
			}
			
			buttonX = pos.x;
			
			pos.x += pos.width;
			
			pos.width /= 3.0f;
			
			if (PlayerProfile.isLocalizationEnabled)
			{
				GUI.color = new Color (0, 1, 0, 1);
				
				GUI.Label(pos, "<b>ON</b>");
			}
			else
			{
				GUI.color = new Color (0.4f, 0, 0, 1);
				
				GUI.Label(pos, "<b>OFF</b>");
			}		
			
			GUI.color = new Color (1,1,1,1);
			
			pos.width *= 3.0f;
			
			pos.x = buttonX;
			
			
			pos.y += pos.height - rowGap*0.5f; 
			GUI.Label(pos, "AB TESTING");
		
			
			pos.y += rowGap*0.75f;
			
			// site holds the AB TESTING header position, and each stepper row below is placed from
			// it.
			Rect site = pos;
			
			pos.y += pos.height;
			pos.y -= rowGap*1.85f;
			pos.x += 10;
			
			pos.width *= 0.25f;
			
			// The button is drawn first and the range checked after, so the "-" and "+" buttons
			// always show. abTestingGroup stays within -1..3.
			if (GUI.Button(pos, "-") && PlayerProfile.abTestingGroup >-1)
			{
				PlayerProfile.abTestingGroup --;
				PlayerPrefs.SetInt("abTestingGroup", PlayerProfile.abTestingGroup );	
			}
			
			pos.x += pos.width;
			
			pos.width *= 1.5f;
			
			GUI.Label (pos, string.Empty + PlayerProfile.abTestingGroup);
			
			
			pos.x += pos.width;
			
			pos.width /= 1.5f;
			
			if (GUI.Button(pos, "+") && PlayerProfile.abTestingGroup <3)
			{
				PlayerProfile.abTestingGroup ++;
				PlayerPrefs.SetInt("abTestingGroup", PlayerProfile.abTestingGroup );	
			}
			
			pos = site;
			
			
			site = pos;
			
			pos.y += 2*pos.height-rowGap*2;
			pos.x += 10;
			
			pos.width *= 0.25f;
			
			// abTestingGroup2 stays within -1..1. Values 0 and 1 also set monetizationModel to the
			// same number; -1 leaves it as it was.
			if (GUI.Button(pos, "-") && PlayerProfile.abTestingGroup2 >-1)
			{
				PlayerProfile.abTestingGroup2 --;
				PlayerPrefs.SetInt("abTestingGroup2", PlayerProfile.abTestingGroup2 );
				
				
				switch(PlayerProfile.abTestingGroup2)
				{
				case 0:
					PlayerProfile.monetizationModel = 0;
					break;
				case 1:
					PlayerProfile.monetizationModel = 1;
					break;
				}
			}
			
			pos.x += pos.width;
			
			pos.width *= 1.5f;
			
			GUI.Label (pos, string.Empty + PlayerProfile.abTestingGroup2);
			
			
			pos.x += pos.width;
			
			pos.width /= 1.5f;
			
			if (GUI.Button(pos, "+") && PlayerProfile.abTestingGroup2 <1)
			{
				PlayerProfile.abTestingGroup2 ++;
				PlayerPrefs.SetInt("abTestingGroup2", PlayerProfile.abTestingGroup2 );
				
				switch(PlayerProfile.abTestingGroup2)
				{
				case 0:
					PlayerProfile.monetizationModel = 0;
					break;
				case 1:
					PlayerProfile.monetizationModel = 1;
					break;
				}
			}
			
			
			
			pos = site;
			
			pos.y += pos.height*2.5f +rowGap*2;
				
			GUI.Label(pos, "UPGRADES");
			
			GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			
			// Discard and Get All swap places depending on whether either upgrade is owned.
			// Discard zeroes both items and caps lives and MAX_LIVES at 5. Get All sets both items
			// to 1, sets lives and MAX_LIVES to 8, and marks a reload. Both hide MapManager's
			// m_woodstock object.
			if (PlayerProfile.itemSpike > 0 || PlayerProfile.itemWoodstock > 0)
			{
				pos.y += pos.height-rowGap*1.0f;
				
				if ( GUI.Button (pos, "Discard"))
				{
					if (PlayerProfile.itemSpike > 0 || PlayerProfile.itemWoodstock > 0)
					{
						PlayerProfile.itemSpike = 0;
						PlayerProfile.itemWoodstock = 0;
						
						PlayerPrefs.SetInt("itemSpike", 0);
						PlayerPrefs.SetInt("itemWoodstock", 0);
						
						if (PlayerProfile.nLives > 5)
						{
							PlayerProfile.nLives = 5;
						}
						
						PlayerProfile.MAX_LIVES = 5;
						
						MapManager.Instance.m_woodstock.gameObject.SetActive(false);
					}
				}
			}
			else
			{
					pos.y += pos.height-rowGap*1.0f;
				
					if ( GUI.Button (pos, "Get All"))
					{
						PlayerProfile.itemSpike = 1;
						PlayerProfile.itemWoodstock = 1;
						
						PlayerPrefs.SetInt("itemSpike", 1);
						PlayerPrefs.SetInt("itemWoodstock", 1);
						
						PlayerProfile.nLives = 8;
						PlayerProfile.MAX_LIVES = 8;
						MapManager.Instance.m_woodstock.gameObject.SetActive(false);
						
						reloadRequired = true;
					}
			}
			
			GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			
			// The device info label moves left by 1.4 widths in portrait, and down below the
			// upgrade button in landscape.
			if (Screen.width < Screen.height)
			{
				pos.y += pos.height*0 - rowGap*0.5f;
				
				pos.x -= pos.width*1.4f;
			}
			else
			{
					pos.y += pos.height*1.25f - rowGap*0.5f;
			}
			
			pos.y -= pos.height*0.25f;
			
			pos.x -= pos.height*0.5f;
			
			pos.width *= 2f;
			pos.height *= 1.4f;
			
			// The label is 400 wide and 70 tall (width doubled, height x1.4), which fits its three
			// lines.
			GUI.Label(pos, "Model: " + SystemInfo.deviceModel + "\nScreen: "
				+ Screen.currentResolution.width + "x" + Screen.currentResolution.height + "\nSize: " + PlayerProfile.screenDim);
				
				
		}
		
		// Restores the matrix saved at the start, whether or not the panel was open.
		GUI.matrix = svMat;
			
	}
			
		
	
}
