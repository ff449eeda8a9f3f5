/*
 * Moves the object on each axis to startPos + amplitude·sin(frequency·dt + phase). Axes with zero
 * amplitude keep their current value. After duration seconds the component disables itself.
 */
using UnityEngine;

public class SineTranslate : MonoBehaviour {

	private float startTime;
	public float duration;
	
	bool isSetup;
	
	public Vector3 amplitude = Vector3.zero, frequency = Vector3.zero, phase = Vector3.zero;
	Vector3 startPos = Vector3.zero;
	

	// Use this for initialization
	void Start () {
		startTime = Time.time;
	}
	
	/// <summary>
	/// Play restarts time and captures the current position as the fixed centre of the motion.
	/// </summary>
	public void Play() {
		startTime = Time.time;
		startPos = transform.position;
		isSetup = true;
		enabled = true;
	}
	
	// Update is called once per frame
	void Update () {
		if (!isSetup)
			startPos = transform.position;
		// translates the object freely
		float dt = Time.time - startTime;
		
		Vector3 pos = transform.position;
		if (amplitude.x != 0) {
			pos.x = startPos.x + amplitude.x * Mathf.Sin(frequency.x * dt + phase.x);
		}
		if (amplitude.y != 0) {
			pos.y = startPos.y + amplitude.y * Mathf.Sin(frequency.y * dt + phase.y);
		}
		if (amplitude.z != 0) {
			pos.z = startPos.z + amplitude.z * Mathf.Sin(frequency.z * dt + phase.z);
		}
		
		transform.position = pos;
		
		// With the default duration of 0, it disables after its first Update.
		if (dt >= duration)
			enabled = false;
	}
}
