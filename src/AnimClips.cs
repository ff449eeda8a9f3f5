/*
 * Switches the sibling AnimationManager to a chosen clip, either at once, after a delay, or for a
 * set time before it goes back to clip 0.
 */
using UnityEngine;

public class AnimClips : MonoBehaviour {
	public UnityEngine.Object[] animClips;
	public TextAsset[] textAssets;
	public int currentClip = 0;
	private AnimationManager animationManager;
	private MapItem mapItem;

	// Use this for initialization
	public void Start () {
		animationManager = gameObject.GetComponent<AnimationManager>();
		mapItem = transform.parent.GetComponent<MapItem>();
	}
	
	/// <summary>
	/// For example, delay 1 and duration 2 switch the clip at 1 s and go back to clip 0 at 3 s;
	/// CancelInvoke drops any earlier pending switch or revert.
	/// </summary>
	public void Play(int index , float delay , float duration) {
		currentClip = index;
		CancelInvoke();
		if(delay == 0) {
			Play();
		}
		else {
			Invoke("Play" , delay);
		}
		Invoke("Play0" , delay + duration);
	}
	
	public void Play0() {
		currentClip = 0;
		Play();
	}

	public void Play(int index ,  float delay) {
		currentClip = index;
		CancelInvoke();
		Invoke("Play" , delay);
	}
	
	public void Play(int index) {
		currentClip = index;
		Play();
	}
	
	public void Play() {
		if(animationManager != null) {
			animationManager.Stop();
			animationManager.currentFrame = 0;
			// Indexes covered by textAssets use the text asset, and higher ones fall back to the
			// animClips entry's name; with two text assets, clip 3 uses animClips[3].
			if(textAssets.Length - 1 >= currentClip ) {
				animationManager.SwitchAnimation(ref textAssets[currentClip]);
			}
			else {
				animationManager.SwitchAnimation(animClips[currentClip].name);
			}
			animationManager.Play();
		}
	}
}
