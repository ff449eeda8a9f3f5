/*
 * Gates the QA menu behind a password prompt. Start locks the profile once per cycle, using
 * PlayerProfile.wasLocked. It then finds QAMenu and its MapButtons on this object, and CheckLock
 * turns both on or off to match PlayerProfile.isLocked. OnGUI draws the prompt while locked, and
 * resuming the app locks it again.
 */
using UnityEngine;
 
public class QALock : MonoBehaviour {
	
	private MapButtons mapButtons;
	private QAMenu qaMenu;
	
	private int failCount;
	private string pwd =string.Empty;
	
	void Start () {
        if (enabled && PlayerProfile.wasLocked == false)
		{
			PlayerProfile.isLocked = true;
			PlayerProfile.wasLocked =true;
		}
		
		qaMenu = (QAMenu)gameObject.GetComponent<QAMenu>();
		mapButtons = (MapButtons)gameObject.GetComponent<QAMenu>().mapButtons;
		CheckLock();
	}
		
		
	private void CheckLock()
	{
		if (qaMenu != null && mapButtons != null)
		{
			if (PlayerProfile.isLocked == true)
			{
				qaMenu.enabled  = false;
				mapButtons.enabled  = false;
			}
			else
			{
				qaMenu.enabled  = true;
				mapButtons.enabled  = true;
			}
		}
	}
	
	void OnGUI () {
		
		if (PlayerProfile.isLocked == true)
		{			
			GUI.skin = qaMenu.skin;

			// The panel is as wide as the shorter screen side less a 40 px margin, centred, and
			// 240 px tall.
			int w = Mathf.Min(Screen.width, Screen.height) - 40;

			Rect locPos = new Rect(Screen.width/2 - w/2, Screen.height/2 - 120, w, 240);
			
			GUI.color = new Color(0.65f, 0.9f, 1.0f, 1.0f);
			
			GUI.DrawTexture(locPos, qaMenu.white);
			
			GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			
			locPos.x -= 1;
			locPos.y -= 1;
			locPos.width += 2;
			locPos.height += 2;
			
			GUI.Box(locPos, string.Empty);
		
		
			
			locPos = new Rect(Screen.width/2-150, Screen.height/2-60, 300, 60);
				
			// After three wrong entries the field is replaced by a red LOCKED! text. Each submit
			// clears pwd, so from then on the button has no text to check.
			if (failCount < 3)
			{
				pwd = GUI.PasswordField(locPos, pwd, '*');
			}
			else
			{
				GUI.color = new Color(1.0f, 0.0f, 0.0f, 1.0f);
				GUI.TextField(locPos, "LOCKED!");
				GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			}
			
			
			locPos.y += locPos.height + 10;
			
			GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			
			// The submit button is drawn half transparent while nothing is typed.
			if (pwd.Length < 1)
			{
				GUI.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
			}
				
			
			if (failCount > 3)
			{
				GUI.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
				
				if ((GUI.Button (locPos, "SUBMIT")))
				{
				}
			}
			else
			if ((GUI.Button (locPos, "SUBMIT")) && pwd.Length > 0)
			{
				// A match unlocks the profile and turns the menus back on. Every submit, right or
				// wrong, clears the typed text.
				if (pwd == "QA_PASSWORD_PLACEHOLDER")
				{
					PlayerProfile.isLocked = false;
					CheckLock();
				}
				else
				{
					failCount++;
				}
				
				pwd = string.Empty;
			}
			
			
			
			GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		}
	}
	
	
	void OnApplicationPause(bool result)	// bool: true or false if its pausing or not
	{
		// False means the app is resuming, so the lock is forced back on and the prompt starts
		// empty.
		if (result == false)
		{
                pwd = string.Empty;
				PlayerProfile.wasLocked = false;
				PlayerProfile.isLocked = true;
				CheckLock();
		}	
	}
		

	void Update () {
	}
}
