/*
 * Once at Start, scales the mesh's vertices about their mean by nPixels times UI.GetScale() times
 * UI.GetUIScale(). The mean therefore stays in place while the size is set by nPixels.
 */
using UnityEngine;

public class ScreenScale : MonoBehaviour {
	
	public int nPixels = 500;

	// Use this for initialization
	void Start () {
		float scale = UI.GetScale() * UI.GetUIScale();
		
		// average mesh center is zero, no exceptions
		Vector3[] vertices = gameObject.GetComponent<MeshFilter>().mesh.vertices;
		Vector3 meanVertex = Vector3.zero;
		for (int i = 0; i < vertices.Length; i++) {
			meanVertex += vertices[i];
		}
		meanVertex = meanVertex / (float) vertices.Length;
		
		
		for (int i = 0; i < vertices.Length; i++) {
			vertices[i] = (vertices[i] - meanVertex) * scale * nPixels + meanVertex;
		}
		gameObject.GetComponent<MeshFilter>().mesh.vertices = vertices;
	}
}
