/*
 * While enabled, shows its own renderer instead of uiMesh and spins yaw by nTurns full turns with
 * SmoothDamp. On finishing it disables itself, and OnDisable swaps visibility back.
 */
using UnityEngine;

public class SmoothDampRotate : MonoBehaviour {
	
	public Renderer uiMesh;
	
	float s;
	public float duration = 0.15f;
	
	float yRot;
	float target;
	
	public float nTurns = 1;
	
	float delta = 360.0f;

	// Use this for initialization
	void Start () {
		yRot = transform.localEulerAngles.y;
		target = yRot + delta*nTurns;
	}
	
	void OnEnable() {
		uiMesh.enabled = false;
		renderer.enabled = true;
	}
	
	void OnDisable() {
		uiMesh.enabled = true;
		renderer.enabled = false;
	}
	
	// Update is called once per frame
	void Update () {
		yRot = Mathf.SmoothDamp(yRot, target, ref s, duration);
		transform.localEulerAngles = new Vector3(0, yRot, 0);
		if (Mathf.Abs(yRot - target) < 2) {
			// Rewinding by the same number of whole turns leaves the orientation unchanged. The
			// next enable then spins toward the same target again.
			yRot = target - delta*nTurns;
			enabled = false;
		}
	}
}
