/*
 * Recolours this object's mesh vertices: indices in the first array get a glow-brightened tint and
 * all others white. Indices in the second array are then multiplied by a second brightened tint,
 * so a vertex in both lists gets the product of the two.
 */
using UnityEngine;

public class VertexColour2 : MonoBehaviour {
		
	public float glow;
	public float glow2;

	public bool sharedMesh;

	public Color tint = new Color(1,1,1,0);
	/// <summary>
	/// An index of -1 matches no vertex, so the defaults tint nothing.
	/// </summary>
	public int[] vertices = new int[]{-1,-1};
	
	public Color tint2 = new Color(1,1,1,0);
	public int[] vertices2 = new int[]{-1,-1};
	
	private Color white = new Color(1,1,1,1);
	
	// Use this for initialization
	void Start () {
		UpdateVertexColours();
	}
	
	void OnValidate() {
		if (sharedMesh) {
			UpdateVertexColours();
		}
	}
	
	public void UpdateVertexColours() {
				
		int vertexCount = gameObject.GetComponent<MeshFilter>().sharedMesh.vertices.Length;
		Color[] newColours = new Color[vertexCount];
		
		for (int i=0; i<vertexCount; i+=1) {
			bool found = false;
			
			foreach (int j in vertices) {
				if (i==j)
					found = true;
			}
			
			if (found) {
				// Colour multiplication scales every channel, alpha included: tint (1,0,0,1) with
				// glow 0.5 gives (1.5,0,0,1.5).
				newColours[i] = tint*(1+glow);
			}
			else {
				newColours[i] = white;
			}
			
			found = false;
			foreach (int j in vertices2) {
				if (i==j)
					found = true;
			}
			
			if (found) {
				newColours[i] = newColours[i] * tint2*(1+glow2);
			}			
		}
		
		// At play time the per-object mesh is written; in the editor the shared asset changes only
		// when sharedMesh is set.
		if (Application.isPlaying) {
			gameObject.GetComponent<MeshFilter>().mesh.colors = newColours;
		}
		else {
			if (sharedMesh) {
				gameObject.GetComponent<MeshFilter>().sharedMesh.colors = newColours;
			}
		}
	}

}
