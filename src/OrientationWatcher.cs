/*
 * Keeps UI elements in step with the screen: each frame it compares Screen.width with the last
 * width seen, and on a change it re-sets the camera and calls UpdateUI on every registered
 * element.
 */
using UnityEngine;
using System.Collections;

public class OrientationWatcher : MonoBehaviour {

	static ArrayList uiElements = new ArrayList();
	static int width = 0;
	static bool isPortrait = true;
	
	static UnityEngine.ScreenOrientation  orientation = UnityEngine.ScreenOrientation.Portrait;

	private UnityEngine.ScreenOrientation oldOrientation;
	
    void Awake() {
		width = Screen.width;
		if (Screen.orientation == UnityEngine.ScreenOrientation.Portrait || Screen.orientation == UnityEngine.ScreenOrientation.PortraitUpsideDown)
			isPortrait = true;
		else
			isPortrait = false;
		
		// Registrations made before this Awake are dropped.
		uiElements.Clear();
	}
	
	public static void RegisterUI(UIElement uiElement) {
		uiElements.Add(uiElement);
	}

	void LateUpdate () {
    	if (Screen.width != width)
			ChangeOrientation();
	}
	
	void FixOrientation() {

	}
	
	void ChangeOrientation() {
		width = Screen.width;
		
		UI.SetupCamera();
		
		for (int i = 0; i < uiElements.Count; i++) {
			UIElement ui = (UIElement) uiElements[i];
			// Destroyed elements compare equal to null in Unity and are skipped.
			if (ui != null)
				ui.UpdateUI();
		}
	}
}
