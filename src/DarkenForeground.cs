/*
 * Shows this renderer and starts VertexColorFade.FadeOut2 whenever the screen width changes or the
 * application pause state changes.
 */
using UnityEngine;

public class DarkenForeground : MonoBehaviour {
	private int width;
	
	private VertexColorFade fade;
	
	private bool showPlane;
	private bool hidePlane;
	
	private float hidePlaneAt;
	// Use this for initialization
	void Start () {
		width = Screen.width;
		fade = GetComponent<VertexColorFade>();
	}
	
	// Update is called once per frame
	void Update () {
		// A change is only flagged in this frame, so the plane appears at the start of the
		// following Update.
		if(showPlane)
		{
			renderer.enabled = true;
			
			showPlane = false;
			hidePlane = true;
			
			hidePlaneAt = Time.time + 0.25f;
			
			fade.FadeOut2();
		}
		
		if(width != Screen.width)
		{
			width = Screen.width;
			showPlane = true;
			hidePlane = false;
		}
	}
	
	void OnApplicationPause(bool result)
	{
		showPlane = true;
		hidePlane = false;
	}
}
