/*
 * Places its object on screen: an anchor given as a fraction of the screen (screenPos.x, .y from
 * 0 to 1, from the bottom left) plus a margin in design pixels, scaled by UI.GetUIScale(), with the
 * world z taken from screenPos.z. Landscape screens use the landscape anchor and margins. It places
 * itself in Start and again whenever the orientation watcher sees the screen turn.
 */
using UnityEngine;

public class UIElement : MonoBehaviour {
	
	// An anchor left unset is (0, 0): the bottom-left corner of the screen, the origin of screen
	// pixels, so the margins alone then place the element. Nothing falls back to the other
	// orientation's values; callers set both when both should agree.
	public Vector3 screenPos;
	public Vector3 landscapeScreenPos;
	
	public int marginX;
	public int marginY;
	public int landscapeMarginX;
	public int landscapeMarginY;
	
	public bool isInPosition;
	
	// Registered here rather than in Awake: the watcher's Awake empties its list.
	void Start () {
		OrientationWatcher.RegisterUI(this);
		UpdateUI();
	}
	
	public void UpdateUI() {
		bool isLandscape = Screen.width > Screen.height;
		
		Vector3 anchor = isLandscape ? landscapeScreenPos : screenPos;
		int x = isLandscape ? landscapeMarginX : marginX;
		int y = isLandscape ? landscapeMarginY : marginY;
		
		float uiScale = UI.GetUIScale();
		Vector3 pixel = new Vector3(anchor.x * Screen.width + x * uiScale, anchor.y * Screen.height + y * uiScale, anchor.z);
		
		transform.position = UI.PixelToWorld(pixel);
		
		isInPosition = true;
	}
}
