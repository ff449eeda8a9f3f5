/*
 * Snaps the position via PackedImage.SnapToPixel on Start and on every enable.
 */
using UnityEngine;

public class SnapToPixel : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// OnEnable runs before Start, so the first activation snaps twice.
		if (enabled)
			Snap ();
	}
	
	void OnEnable() {
		Snap ();
	}
	
	public void Snap() {
        transform.position = PackedImage.SnapToPixel(transform.position);
	}
}
