/*
 * Pops a gift box open as its prize leaves (called through Invoke): the object swells and settles
 * back to its size in a quarter of a second.
 */
using UnityEngine;

public class GiftBoxAnimation : MonoBehaviour {
	
	private float duration = 0.25f;
	private float swell = 0.25f;
	
	private bool isPlaying = false;
	private float startTime;
	private Vector3 restScale;
	
	public void Play() {
		if (!isPlaying)
			restScale = transform.localScale;
		
		startTime = Time.time;
		isPlaying = true;
	}
	
	void Update () {
		if (!isPlaying)
			return;
		
		float t = (Time.time - startTime) / duration;
		
		if (t >= 1f) {
			transform.localScale = restScale;
			isPlaying = false;
			return;
		}
		
		transform.localScale = restScale * (1f + swell * Mathf.Sin(t * Mathf.PI));
	}
}
