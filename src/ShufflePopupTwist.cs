/*
 * Play runs a two-leg yaw swing with SmoothDamp, first from range.x to range.y and then back
 * toward range.x. Within 2° of the return target it snaps to range.x, re-arms target to range.y
 * and disables itself, ready for the next Play.
 */
using UnityEngine;

public class ShufflePopupTwist : MonoBehaviour {
	
	public float duration = 0.15f;
	public Vector2 range = new Vector2(-45.0f, 225);

	float yRot;
	float s;
	
	float target = 180.0f;

	// Use this for initialization
	void Start () {
		transform.localEulerAngles = new Vector3(0, range.x, 0);
		yRot = range.x;
		
		target = range.y;
	}
	
	// Update is called once per frame
	void Update () {
		yRot = Mathf.SmoothDamp(yRot, target, ref s, duration);

		transform.localEulerAngles = new Vector3(0, yRot, 0);
		if (Mathf.Abs(yRot - target) < 2) {
			if (target == range.y)
				target = range.x;
			else if (yRot < range.y + 2) {
				enabled = false;
				transform.localEulerAngles = new Vector3(0, range.x, 0);
				target = range.y;
			}
		}
	}
	
	public void Play() {
		enabled = true;
	}
}
