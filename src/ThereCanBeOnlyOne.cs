using UnityEngine;

// Used to prevent dupe instances of camera (destroy any instances after the first one)
// this comes up if a given scene has more than one camera.
public class ThereCanBeOnlyOne : MonoBehaviour {
	void Awake() {
		if (Camera.allCameras.Length > 1) {
			Destroy( gameObject );
		} else {
			DontDestroyOnLoad (gameObject);
		}
	}
}
