/*
 * Play starts a decaying yaw wobble of 20° · sin(4π·dt) · e^−dt, with dt counted in units of
 * 0.25s. After dt 3 (0.75s) it resets rotation and disables itself.
 */
using UnityEngine;

public class ShakeButton : MonoBehaviour {
	
	private float startTime;
	private float duration = 0.25f;

	// Use this for initialization
	void Start () {
	
	}
	
	public void Play() {
		startTime = Time.time;
		enabled = true;
	}
	
	void Update() {
		float dt = (Time.time - startTime) / duration;
		
		if (dt <= 3) {
			transform.localRotation = Quaternion.Euler(0, 20 * Mathf.Sin(dt * Mathf.PI * 4) * Mathf.Exp (-dt*1), 0);
		} else {
			transform.localRotation = Quaternion.identity;
			enabled = false;
		}

	}
}
