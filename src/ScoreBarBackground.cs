/*
 * Shrinks a bar mesh horizontally by the fraction fac. Vertices 0 and 1 move left and their UVs
 * move right by fac times the original span, always measured from copies taken in Start.
 */
using UnityEngine;

public class ScoreBarBackground : MonoBehaviour {
	
	[Range(0,1)]
	public float fac = 0;
	float fac0 = 0; // this is to keep track of changes in fac
	
	Vector3[] vertices0;
	Vector3[] vertices;
	
	Vector2[] uv0;
	Vector2[] uv;
	
	Mesh mesh;
	bool isSetup;

	// Use this for initialization
	void Start () {
		// isSetup lets UpdateBar run Start itself when it is called before Unity has started this
		// component.
		if (!isSetup) {
			// reference
			mesh = gameObject.GetComponent<MeshFilter>().mesh;
			vertices0 = mesh.vertices;
			vertices = mesh.vertices;
			
			uv0 = mesh.uv;
			uv = mesh.uv;
			isSetup = true;
			UpdateBar();
		}
	}
	
	public void UpdateBar() {
		if (!isSetup)
			Start();
		else if (fac != fac0) {
			fac = Mathf.Clamp01(fac);
			fac0 = fac;
			float dif = Mathf.Abs ( vertices0[0].x - vertices0[2].x ) * fac;
			float uvdif = Mathf.Abs ( uv0[0].x - uv0[2].x ) * fac;
			vertices[0] = new Vector3( vertices0[0].x - dif, vertices0[0].y, vertices0[0].z );
			vertices[1] = new Vector3( vertices0[1].x - dif, vertices0[1].y, vertices0[1].z );
			uv[0] = new Vector2( uv0[0].x + uvdif, uv0[0].y );
			uv[1] = new Vector2( uv0[1].x + uvdif, uv0[1].y );
			
			// assign back
			mesh.vertices = vertices;
			mesh.uv = uv;
		}
	}
}
