using UnityEngine;

public class SineScaleCandyLossy : MonoBehaviour {
	
	public float amplitude = -0.1f;
	public float frequency = 1.5f;
	public float offset = 1;
	
	float startTime;

	// Use this for initialization
	void Start () {
		startTime = 0;
	}
	
	public void Play() {
		startTime = Time.time;
		enabled = true;
	}
	
	// Update is called once per frame
	void Update () {
		// could have been made to be one-time only, but i wanted this to be reusable
		float dt = Time.time - startTime;
		float scale = amplitude * Mathf.Pow(Mathf.Sin(frequency * dt), 1) + offset;

		transform.localScale = new Vector3( scale, scale, scale );
	}
}
