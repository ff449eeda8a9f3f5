/*
 * Pulses the mesh by scaling its vertices about their mean by offset + amplitude·sin(frequency·t).
 * The defaults vary between 0.9 and 1.1 with a period of about 4.19s.
 */
using UnityEngine;

public class SineScaleCandy : MonoBehaviour {
	
	Vector3[] vertices;
	Vector3[] newVertices;
	
	public float amplitude = -0.1f;
	public float frequency = 1.5f;
	public float offset = 1;
	
	float startTime;
	
	Vector3 meanPos = Vector3.zero;
	
	// Use this for initialization
	void Start () {
		// With startTime fixed at 0, the phase follows Time.time, so every instance pulses in
		// step.
		startTime = 0;
		
		vertices = gameObject.GetComponent<MeshFilter>().mesh.vertices;
		newVertices = gameObject.GetComponent<MeshFilter>().mesh.vertices;
		gameObject.GetComponent<MeshFilter>().mesh.MarkDynamic();
		
		foreach(Vector3 v in vertices) {
			meanPos += v;
		}
		if (vertices.Length > 0)
			meanPos /= vertices.Length * 1.0f;
	}
	
	// Update is called once per frame
	void Update () {
		float dt = Time.time - startTime;
		// Raising to the power 1 leaves the sine unchanged.
		float scale = amplitude * Mathf.Pow(Mathf.Sin(frequency * dt), 1) + offset;
		
		// same scaling as shrink and pop
		for (int i = 0; i < vertices.Length; i++) {
			newVertices[i] = (vertices[i] - meanPos) * scale + meanPos;
		}

		gameObject.GetComponent<MeshFilter>().mesh.vertices = newVertices;
	}
}
