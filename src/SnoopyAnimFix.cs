using UnityEngine;

public class SnoopyAnimFix : MonoBehaviour {

	// Use this for initialization
	void Start () {
		PlayAnim();
	}
	
	void PlayAnim() {
		gameObject.GetComponent<AnimationManager>().enabled = true;
	}

}
