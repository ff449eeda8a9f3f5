/*
 * Shakes an ice overlay: a short, fading wobble about its local y axis (the axis facing the camera
 * for the board's meshes), after which it is back at the rotation it had when the shake was asked for.
 */
using UnityEngine;

public class IceVibrate : MonoBehaviour {
	
	private float duration = 0.35f;
	private float angle = 8f;
	private float frequency = 10f;
	
	private bool isShaking = false;
	private float startTime;
	private float strength = 1f;
	private Quaternion restRotation;
	
	public void Play() {
		Play(1f, 0f);
	}
	
	/// <summary>
	/// Shakes strength times as far as Play(), starting delay seconds from now.
	/// </summary>
	public void Play(float strength, float delay) {
		if (!isShaking)
			restRotation = transform.localRotation;
		
		this.strength = strength;
		startTime = Time.time + delay;
		isShaking = true;
	}
	
	void Update () {
		if (!isShaking)
			return;
		
		float t = Time.time - startTime;
		if (t < 0)
			return;
		
		if (t >= duration) {
			transform.localRotation = restRotation;
			isShaking = false;
			return;
		}
		
		float a = angle * strength * Mathf.Sin(t * frequency * 2f * Mathf.PI) * (1f - t / duration);
		transform.localRotation = restRotation * Quaternion.Euler(0, a, 0);
	}
}
