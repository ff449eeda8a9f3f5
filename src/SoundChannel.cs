/*
 * Pairs an AudioSource with the priority of the sound it last played.
 */
using UnityEngine;

public class SoundChannel : MonoBehaviour {
	public int soundPriority = -1;
	public AudioSource audioSource;  
	
	void Awake() {
		if (audioSource == null) {
			audioSource = gameObject.GetComponent<AudioSource>();
		}
	}
}
