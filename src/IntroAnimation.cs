/*
 * Plays the intro. Start frees memory, marks the intro as watched, scales the letterbox margins
 * and starts the music if the volume is above zero. LateUpdate rescales the animation whenever the
 * screen width changes. It calls Exit on a short tap once the skip time has passed, or as soon as
 * the auto-load time passes.
 */
using UnityEngine;

public class IntroAnimation : MonoBehaviour {
	
	public AnimationManager anim;
	public UIElement letterBoxTop;
	public UIElement letterBoxBottom;
	
	private Vector3 mouseDownOn = Vector3.zero;
	private float mouseDownTime = 0;
	private float duration = 27.5f;
	private float canSkipAfter = 27.5f;
	private float autoLoadAfter = 27.5f;
	private bool isSetup = false;
	
	private int screenWidth;
	
	private float startTime;
	
	// Use this for initialization
	void Start() {
		System.GC.Collect();
		Resources.UnloadUnusedAssets();
		
		PlayerProfile.WatchedIntro(true);
		
		screenWidth = Screen.width;
		// Landscape margins scale by the longer side over 1136 and portrait margins by the shorter
		// side over 640. On a 2272x1280 screen both ratios are 2, so a margin of 10 becomes 20.
		float ratio = Mathf.Max(Screen.width*1f, Screen.height*1f)/1136;
		float ratio2 = Mathf.Min(Screen.width*1f, Screen.height*1f)/640;
		letterBoxTop.marginY = Mathf.RoundToInt(ratio2 * letterBoxTop.marginY);
	    letterBoxTop.landscapeMarginY = Mathf.RoundToInt(ratio * letterBoxTop.landscapeMarginY);
		letterBoxBottom.marginY = Mathf.RoundToInt(ratio2 * letterBoxBottom.marginY);
		letterBoxBottom.landscapeMarginY = Mathf.RoundToInt(ratio * letterBoxBottom.landscapeMarginY);
		
		startTime = Time.time;
		
		if(PlayerProfile.musicVolume>0){
			audio.enabled = true;
			audio.Play();
		}
		
	}
	
	void LateUpdate() {
		float curTime = Time.time - startTime;
		
		if(screenWidth != Screen.width){
			screenWidth = Screen.width;
			isSetup = false;
		}
		
		if (!isSetup) {
			isSetup = true;
			float ratio = (Screen.width*1f)/1136;
			ratio = ratio / UI.GetUIScale();
			anim.transform.localScale = Vector3.one * ratio;
		}
		
		if (Input.GetMouseButtonDown(0)) {
			mouseDownOn = Input.mousePosition;
			mouseDownTime = Time.time;
		}
		
		if (Input.GetMouseButtonUp(0)) {
			// A tap counts only if the pointer moved less than 5% of the screen width and was
			// released within half a second of pressing.
			if ((Input.mousePosition - mouseDownOn).magnitude < Screen.width*0.05f) {
				if(Time.time - mouseDownTime < 0.5f) {
					if (curTime > canSkipAfter) {
						Exit();
					}
				}
			}
		}
		
		if (curTime > autoLoadAfter) {
			Exit();
		}
	}
	
	void Exit(){
		MemoryCleaner.targetScene = "map";
		Application.LoadLevel("MemoryCleaningScene");
	}
	
}
