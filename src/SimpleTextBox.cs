/*
 * Draws localized text in a GUILayout scroll box scaled by the UI scale around the screen centre.
 * While the button is held after a press inside the box, vertical mouse movement scrolls it.
 */
using UnityEngine;

public class SimpleTextBox : MonoBehaviour {
	
	public GUIStyle sty;

	public string text;
	
	public float offsetY;
	float lastClick;
	bool isScrolling;
	
	public float maxOffset = 100;
	
	float scrollSpeed = 20f;
	
	float uiScale = 1;
	
	// Use this for initialization
	void Start () {
		uiScale = UI.GetUIScale();
	}
	
	void OnEnable() {
		Localize();
	}
	
	/// <summary>
	/// Rebuilds text from localization keys and fixed lines. OnEnable calls it, so it is refreshed
	/// each time the box is shown.
	/// </summary>
	public void Localize() {
		text = "\n" + 
			"<b>" + Localization.Get("responsible_for_this_game") + ":</b>\n\n" +
			Localization.Get("mirerel_interactive") + "\n" + 
			"100 Example Street, Suite 100\n" +
			"Example City, EX 00000\n" +
			"USA\n\n" +
			"<b>" +Localization.Get("california_operation") + "</b>\n" +
			"CEO: Jane Doe\n" +
			"legal@publisher.example\n" +
			"Tel:	+1 (555) 010-0100 (" + Localization.Get("not_for_game_support") + ")\n" +
			"Fax:	+1 (555) 010-0199\n\n" +
			"<b>" + Localization.Get("youth_protection_officer") + "</b>\n" +
          	"John Roe\n" +
          	"Example Law Office, Example City, USA\n" +
          	"youthprotection@publisher.example\n\n";
	}
	
	
	void OnGUI() {
        float maxWidth = 200;
        float scrollBarWidth = 30;
        float yOffset = 10;

        float cx = Screen.width / 2;
        float cy = Screen.height / 2;
        Vector3 CurScreen;
        Vector3 NeededScreen;
        CurScreen = new Vector3(uiScale, uiScale, 1);
        Matrix4x4 restore = GUI.matrix;
        // Translating by c − c·s keeps the screen centre fixed under the scale. Example: width
        // 1000 and scale 2 give a translation of −500, so x 500 maps to 1000 − 500 = 500.
        NeededScreen = new Vector3(cx - cx * uiScale, cy - cy * uiScale, 0);
        GUI.matrix = Matrix4x4.TRS(NeededScreen, Quaternion.identity, CurScreen);  

		// In unscaled GUI units the area is 430 wide and 300 high, with its left edge 200 left of
		// centre and its top 210 above centre.
		Rect r = new Rect(Screen.width/2 - (maxWidth), Screen.height/2 - (maxWidth)-yOffset, maxWidth*2 + scrollBarWidth, maxWidth*1.5f);
		GUILayout.BeginArea(r);
		
		Vector2 scrollPos = new Vector2(Screen.width/2 - (maxWidth), offsetY);
		
		// Only offsetY drives the vertical position; the returned scroll position is not stored.
		scrollPos = GUILayout.BeginScrollView(scrollPos, GUILayout.Width((maxWidth)*2 + scrollBarWidth), GUILayout.Height((maxWidth)*1.5f));

		GUI.skin.box.wordWrap = true;

        GUILayout.Box(text, sty);
		
		GUILayout.EndScrollView();

		GUILayout.EndArea();
		
		
		// Applies the same matrix to r to get its rectangle in screen pixels. The mouse tests
		// below flip y because Input.mousePosition counts from the bottom.
		Rect sr = new Rect(NeededScreen.x + r.x * uiScale, NeededScreen.y + r.y * uiScale, r.width * uiScale, r.height * uiScale);
		if (Input.GetMouseButtonDown(0)) {
			lastClick = Time.time;
			if (Input.mousePosition.x > sr.x) {
				// Allows 15 extra scaled pixels on the right.
				if (Input.mousePosition.x < sr.x + (sr.width+15*uiScale)) {
					if (Input.mousePosition.y < Screen.height - sr.y) {
						if (Input.mousePosition.y > Screen.height - (sr.y + sr.height))
							isScrolling = true;
					}
				}
			}
		}
		
		if (Input.GetMouseButtonUp(0))
			isScrolling = false;
		
		// Repaint runs once per frame, so the offset changes once per frame, and only after 0.1s
		// past the press.
		if (isScrolling && Event.current.type == EventType.Repaint && Time.time > lastClick + 0.1f) {
			offsetY += Input.GetAxis("Mouse Y") * scrollSpeed;
			offsetY = Mathf.Clamp(offsetY, 0, maxOffset);
		}
		
     	// Restores the matrix so later OnGUI code is not scaled.
     	GUI.matrix = restore;
	}
}
