using UnityEngine;

public class SimpleRotate : MonoBehaviour {

	public Vector3 rotationRate = new Vector3(0, 10, 0);

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		transform.Rotate (rotationRate * Time.deltaTime);
	}
}
