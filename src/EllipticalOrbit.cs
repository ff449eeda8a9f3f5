using UnityEngine;

public class EllipticalOrbit : MonoBehaviour {
	private float a = 0.075f; // Semi-major axis.
	private float b = 0.0325f; // Semi-minor axis.
	private float frequency = 2.5f;
	
	private float phi = -0.7853982f; // Orientation of the ellipse.
	// Use this for initialization
	
	void Start () {	
	}
	
	// Update is called once per frame
	void Update () {
		float psi = -Time.time*frequency;
		
		Vector3 basisLongAxis = new Vector3(1 * Mathf.Cos(phi), 0, 1 * Mathf.Sin(phi));
		Vector3 basisShortAxis = new Vector3(-1 * Mathf.Sin(phi),0, 1 * Mathf.Cos(phi));		
		
		transform.localPosition = a * Mathf.Cos(psi)*basisLongAxis +b* Mathf.Sin(psi)*basisShortAxis; 
		
	}
}
