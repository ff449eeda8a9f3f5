using UnityEngine;

public class SawtoothTranslate : MonoBehaviour {
	
	public float speed = 1.0f;
	public float offset = 1.0f;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void LateUpdate () {
		transform.localPosition += new Vector3(Time.deltaTime * speed, 0, 0);
		if (transform.position.x < -0.7f)
			transform.position = new Vector3(1.54f, transform.position.y, transform.position.z);
	}
}
