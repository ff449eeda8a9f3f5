using UnityEngine;

public class RotateCandy : MonoBehaviour {

	private float startTime;
	private float frequency = 55;
	private float amplitude = 12.5f;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		transform.rotation = Quaternion.Euler(0, 0, amplitude * Mathf.Sin ((Time.time - startTime) * frequency) );
	}
	
	public void Play() {
		startTime = Time.time;
		enabled = true;
	}
	
	public void Stop() {
		transform.rotation = Quaternion.Euler (0, 0, 0);
		enabled = false;
	}
}
