/*
 * Draws an uppercase text field centred on screen and scaled by the UI scale read at Start.
 */
using UnityEngine;

public class SupportCode : MonoBehaviour {
	public MapButtons mapButtons;
	public GUISkin sty;
	private TouchScreenKeyboard keyboard;
	private bool isKeyboardOpen = false;
	public string str = string.Empty;
	private float uiScale = 1F;

	private void Start() {
		uiScale = UI.GetUIScale();
	}

	private void OnGUI() {
		// These are integer halves of the screen, which is the point the scaling keeps fixed.
		float w = Screen.width/2;
		float h = Screen.height/2;
		Vector3 scale = new Vector3(uiScale, uiScale, 1);
		Matrix4x4 oldMatrix = GUI.matrix;
		// The translation keeps the screen centre fixed. With uiScale 2 and w 400, x 400 maps to
		// 400*2-400 = 400.
		GUI.matrix = Matrix4x4.TRS(new Vector3( w - w*uiScale, h - h*uiScale, 0), Quaternion.identity, scale);
		int width = 275;
		int height = 50;
		Rect rect = new Rect(Screen.width/2-width/2, Screen.height/2-height/2 - 50, width, height);
		GUI.skin = sty;
		str = GUI.TextField(rect, str);
		// Uppercasing the whole string every frame means typed lowercase letters appear in
		// capitals at once.
		str = str.ToUpper();
		rect = new Rect(Screen.width/2-width/2*0.45F, Screen.height/2-height/2*0.75F + 50, width*0.45F, height*0.75F);
		if(str.Length > 1) {
			GUI.color = new Color(1, 1, 1, 1F);
		} else {
			GUI.color = new Color(1, 1, 1, 0.5F);
		}
		GUI.color = new Color(1F, 1F, 1F, 1);
		// Restores the matrix so GUI code drawn after this is not scaled.
		GUI.matrix = oldMatrix;
	}
}
