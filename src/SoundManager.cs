using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class SoundManager : MonoBehaviour {
	public AudioSource[] m_audioSources;
	public SoundChannel[] m_soundChannels;   // this is how  many channels are available
	public SoundItem[] m_audioClips;
	public Dictionary<string, AudioClip> m_soundMap = new Dictionary<string, AudioClip>();
	public bool m_toggleSound = true;
	protected static SoundManager instance = null; 
	void Awake() { 
		SetInstance(); 
	} 

	public virtual void SetInstance() {
	    if (instance == null) {
	        instance = this;
	    }
	}
	
	void Start () {
		// insure we have the audio sources
		if (m_audioSources == null || m_audioSources.Length == 0) {
			m_audioSources = GetComponentsInChildren<AudioSource>();
		}

		// insure we have the sound channels
		if (m_soundChannels == null || m_soundChannels.Length == 0) {
			m_soundChannels = GetComponentsInChildren<SoundChannel>();
		}

		// make sure we have audio
		if (m_audioSources != null && m_audioSources.Length > 0 && m_audioClips != null && m_audioClips.Length > 0) {
			for(int i = 0; i < m_audioClips.Length; i++) {
				if (m_audioClips[i].soundName == string.Empty && m_audioClips[i].soundFile != null) {
					m_audioClips[i].soundName = m_audioClips[i].soundFile.name.Split('.')[0]; // get the name of the file
				}

				if (!m_soundMap.ContainsKey(m_audioClips[i].soundName)) {
					// map the sounds to the audio clips
					m_soundMap.Add(m_audioClips[i].soundName, m_audioClips[i].soundFile); 	
				}
			}
		}
	}
	
	public void PlaySound(string name, float delay = 0.1F, int priority = -1) {
		if (name == string.Empty || !m_toggleSound) {
			return;	
		}

		if (m_soundMap.ContainsKey(name)) {
			if (delay > 0) {
				StartCoroutine(PlayDelayedSound(name, delay, priority));
			} else {
				PlayInstantSound(name, priority);
			}
		}
	}

	private void PlayInstantSound(string name, int priority) {
		int idleChannelIndex = -1;  // find the first idle channel
		int lowestAudioChannelIndex = -1;  // find if there is a sound to be overridden
		int lowestPriorityChannelIndex = -1;  // find if there is a sound override using priority
		bool idleChannelFound = false;
		for (int i = 0; i < m_soundChannels.Length && !idleChannelFound; i++) {
			if (!m_soundChannels[i].audioSource.isPlaying) { // we have an idle channel
				idleChannelIndex = i;
				idleChannelFound = true;
			} else {
				// find the audio chanel that is making the smallest amount of noise
				if (lowestAudioChannelIndex == -1 || (m_soundChannels[i].audioSource.clip.length - m_soundChannels[i].audioSource.time) < (m_soundChannels[lowestAudioChannelIndex].audioSource.clip.length - m_soundChannels[lowestAudioChannelIndex].audioSource.time)) {
					lowestAudioChannelIndex = i;
				}
				
				// if the sound has a priority set we will try and override the channel with the lowest priority value
				if (priority != -1) {
					if (lowestPriorityChannelIndex == -1) {
						lowestPriorityChannelIndex = i;
					} else if (m_soundChannels[lowestPriorityChannelIndex].soundPriority > m_soundChannels[i].soundPriority) {
						lowestPriorityChannelIndex = i;
					}
				}
			}
		}
		
		int channelToUseIndex = -1;
		if (idleChannelFound) {
			channelToUseIndex = idleChannelIndex;
		}  else if (priority != -1) {
			channelToUseIndex = lowestPriorityChannelIndex;
		} else {
			// we will overwrite the lowest audio chanel
			channelToUseIndex = lowestAudioChannelIndex;
		}
		
		// if nothing is found play it on the first channel
		if (channelToUseIndex == -1) {
			channelToUseIndex = 0;
		}

		// play the sound
		m_soundChannels[channelToUseIndex].soundPriority = priority;
		m_soundChannels[channelToUseIndex].audioSource.clip = m_soundMap[name];
		m_soundChannels[channelToUseIndex].audioSource.Play();
	}

	private IEnumerator PlayDelayedSound(string name, float delay, int priority) {
	    yield return new WaitForSeconds(delay);

		PlayInstantSound(name, priority);
	}
	
	public void ToggleSound(bool toggle) {
		m_toggleSound = toggle;
	}
}
