/*
 * Holds volume and wait settings, and takes its AudioSource from its own GameObject at Awake when
 * none is assigned.
 */
using UnityEngine;

public class StopMusicInBG : MonoBehaviour {
	public AudioSource m_audioSource;
	public float m_lastVolume = 1F;
	public float m_waitTimeInSeconds = 3F;
	private float m_waitTimer = 0;
	private bool m_waiting = false;
	
	void Awake() {
		if (m_audioSource == null) {
			m_audioSource = GetComponent<AudioSource>();
		}
	}
}
