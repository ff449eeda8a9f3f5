/*
 * Keeps a gobstopper candy gently breathing: its scale swings a little around its rest scale. A scale
 * that other code sets meanwhile becomes the new rest scale. Turning the component off puts the rest
 * scale back; the glow copies of a gobstopper, children of the breathing candy, switch it off.
 */
using UnityEngine;

public class GobstopperAnimation : MonoBehaviour {
	
	private float amplitude = 0.04f;
	private float period = 1.5f;
	
	private bool isScaled = false;
	private Vector3 restScale;
	private Vector3 writtenScale;
	
	void Update () {
		if (!isScaled || transform.localScale != writtenScale)
			restScale = transform.localScale;
		
		float s = 1f + amplitude * Mathf.Sin(Time.time * 2f * Mathf.PI / period);
		writtenScale = restScale * s;
		transform.localScale = writtenScale;
		isScaled = true;
	}
	
	void OnDisable () {
		if (isScaled && transform.localScale == writtenScale)
			transform.localScale = restScale;
		isScaled = false;
	}
}
