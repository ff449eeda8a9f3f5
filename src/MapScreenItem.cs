/*
 * Positions the object at startup from m_reference, scaled by 1000 over the longer screen side and
 * by the UI scale, keeping its z; e.g. reference (300, 150) on a 1500-pixel-long screen at scale 1
 * gives (200, 100).
 */
using UnityEngine;

public class MapScreenItem : MonoBehaviour {
	
	public bool m_mirrorX = false;
	
	public Vector2 m_reference; //at 3:2
	
	public Vector2 m_3_2;
	public Vector2 m_4_3;
	public Vector2 m_16_9;
	public Vector2 m_16_10;
	
	// Use this for initialization
	void Start () {
		
		
		int width = Screen.width;
		int height = Screen.height;
		
		// Swaps so width is the shorter side, making the ratio independent of orientation.
		if (width > height)
		{
			width = Screen.height;
			height = Screen.width;
		}
		
		
		
		float ratio = height * 1f / (width*1f);
		
		Vector2 offset = m_3_2;
		
		if (ratio < 1.5f) //4 3
		{
			offset = m_4_3;
		}
		else if (ratio > 1.5f)
		{
			offset = m_16_9;
		}
		else
		{
			offset = m_3_2;
		}
		
		offset.x = m_reference.x * 1000f / (float)Mathf.Max(Screen.width, Screen.height) * 1f * UI.GetUIScale();
		offset.y = m_reference.y * 1000f / (float)Mathf.Max(Screen.width, Screen.height) * 1f * UI.GetUIScale();
			
		transform.localPosition = new Vector3(offset.x, offset.y, transform.localPosition.z);
		
	}
}
