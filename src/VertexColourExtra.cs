/*
 * Paints this object's mesh vertices: listed indices take tint, the rest white, and indices in the
 * second list are multiplied by tint2. A vertex listed in both lists ends up as tint times tint2.
 */
using UnityEngine;

public class VertexColourExtra : MonoBehaviour {
		
	public bool sharedMesh;

	public Color tint = new Color(1,1,1,0);
	/// <summary>
	/// -1 matches no vertex index, so the defaults leave every vertex white.
	/// </summary>
	public int[] vertices = new int[]{-1,-1};
	
	public Color tint2 = new Color(1,1,1,0);
	public int[] vertices2 = new int[]{-1,-1};
	
	private Color white = new Color(1,1,1,1);
	
	// Use this for initialization
	void Start () {
		UpdateVertexColours();
	}
	
	/// <summary>
	/// Inspector edits repaint in the editor only for shared meshes, which changes every object
	/// using that asset.
	/// </summary>
	void OnValidate() {
		if (sharedMesh) {
			UpdateVertexColours();
		}
	}
	
	void UpdateVertexColours() {
				
		int vertexCount = gameObject.GetComponent<MeshFilter>().sharedMesh.vertices.Length;
		Color[] newColours = new Color[vertexCount];
		
		for (int i=0; i<vertexCount; i+=1) {
			bool found = false;
			
			foreach (int j in vertices) {
				if (i==j)
					found = true;
			}
			
			if (found) {
				newColours[i] = tint;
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
				newColours[i] = newColours[i] * tint2;
			}			
		}
		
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
