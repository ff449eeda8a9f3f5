/*
 * Setup schedules destruction after delay + duration and sets the start time. From that start,
 * Update shrinks the first child from scale 1 to 0 with an early pop and spawns candyBlast once.
 * If the first child has a MeshFilter its vertices are rescaled about their mean; otherwise its
 * transform scale is set.
 */
using UnityEngine;

public class ShrinkAndDestroy : MonoBehaviour {

	public Object candyBlast;
	
	private float startTime;
	Vector3 meanPos = Vector3.zero;
	bool hasLaunchedFX;
	
	Vector3[] vertices;
	Vector3[] newVertices;
	
	public float duration = 0.5f;
	public float delay = 0.25f;
	public float popAmplitude = 0.6f;
	
	bool hasChild;

	public void Setup () {
		Destroy(gameObject, duration + delay);
		startTime = Time.time + delay;
		
		// The Destroy call above has already used the unguarded duration.
		if (duration <= 0)
			duration = 1/60.0f;
		
		if (transform.childCount > 0) {
			if (transform.GetChild(0).gameObject.GetComponent<MeshFilter>()) {
				vertices = transform.GetChild(0).gameObject.GetComponent<MeshFilter>().mesh.vertices;
				newVertices = transform.GetChild(0).gameObject.GetComponent<MeshFilter>().mesh.vertices;
			
				foreach(Vector3 v in vertices) {
					meanPos += v;
				}
				meanPos /= vertices.Length * 1.0f;
			}
			
			UI.RecursiveMarkDynamic( transform );
			
			if (transform.GetChild(0).childCount > 0)
				hasChild = true;
		}
	}
	
	void Update() {
		if (Time.time >= startTime) {
			float dt = (Time.time - startTime) / duration;
			float scale;
			scale = Mathf.Lerp(1, 0, dt);
			
			// The pop applies only while the lerp is above 0.5, i.e. in the first half. Example at
			// dt 0.25: 0.75 + 0.6·sin(0.375π) ≈ 1.30. Past dt 1 the lerp clamps at 0.
			if (scale > 0.5f)
				scale += popAmplitude * Mathf.Sin (1.5f * dt * Mathf.PI);
			
			if (transform.childCount > 0) {
				if (vertices != null) {
				
					for (int i = 0; i < vertices.Length; i++) {
						newVertices[i] = (vertices[i] - meanPos) * scale + meanPos;
					}
			
					transform.GetChild(0).gameObject.GetComponent<MeshFilter>().mesh.vertices = newVertices;
			
					if (hasChild && transform.GetChild(0).childCount > 0) { // a "blurred" version of the candy
						// scaling kills everything for some reason
						try {
							transform.GetChild(0).GetChild(0).localScale = new Vector3( scale, scale, scale );
						} catch (System.Exception e) {
							Debug.LogWarning( e.Message );
						}
					}
				} else {
					transform.GetChild(0).localScale = new Vector3( scale, scale, scale );
				}
			}
			
			// The flag limits the blast to one spawn, placed 0.25 nearer the camera on z.
			if (!hasLaunchedFX) {
				hasLaunchedFX = true;
				// create blast effect
				Quaternion q = Quaternion.identity;
				
				Vector3 blastPos = new Vector3(transform.position.x, transform.position.y, transform.position.z - 0.25f);
				
				Instantiate (candyBlast, blastPos, q);
			}
		}
	}
}
