using UnityEngine;

public class RenderDelay : MonoBehaviour {
	
	public float renderAt = 100000000f;
	
	// Update is called once per frame
	void Update () {
		if (Time.time > renderAt) {
			renderer.enabled = true;
			enabled = false;
		}
	}
}
