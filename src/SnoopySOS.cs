/*
 * Play runs a three-phase local move timed in units of 0.25s. It thrusts from x −0.22 to 0 with a
 * z arc, makes a damped z oscillation, then thrusts back to −0.22. It stops after 1.25s.
 */
using UnityEngine;

public class SnoopySOS : MonoBehaviour {
	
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

		if (dt <= 1) {
			// Thrust forward
			transform.localPosition = new Vector3 ( -0.22f + 0.22f*dt, 0, -0.1f * Mathf.Sin(dt*Mathf.PI) );
		} else if (dt > 1 && dt < 4) {
			// Oscillate
			float dt2 = dt-1;
			// The sine uses dt while the decay uses dt2. At dt 1, sin(5π) is 0, so this phase
			// starts where the thrust ended.
			transform.localPosition = new Vector3 ( 0, 0, -0.02f * Mathf.Sin(dt*Mathf.PI*5) * Mathf.Exp (-dt2*2) );
		} else if (dt <= 5) {
			// Thrust back
			float dt2 = dt-4;
			transform.localPosition = new Vector3 ( -0.22f*dt2, 0, -0.1f * Mathf.Sin(dt2*Mathf.PI) );
		} else {
			enabled = false;
		}
	}
}
