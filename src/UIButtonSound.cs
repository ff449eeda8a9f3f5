/*
 * Per-button UI sound names and delays. Each plays through UISoundManager with this component's
 * priority, and a release sound is suppressed after an action sound.
 */
using UnityEngine;

public class UIButtonSound : GameSound {
	public string m_downSound = "ui_button_down";
	public string m_releaseSound = "ui_button_release";
	public string m_actionSound = "ui_dialogue_open";
	/// <summary>
	/// A delay of 0 makes SoundManager play at once instead of starting a delayed coroutine.
	/// </summary>
	public float m_downSoundDelay = 0.0F;
	public float m_releaseSoundDelay = 0.0F;
	public float m_actionSoundDelay = 0.0F;
	/// <summary>
	/// Cleared by each down press. For the sequence down, action, release, the release is silent.
	/// </summary>
	private bool m_actionSoundPlaying = false; // is only used when an action happens
	
	public void PlayDownSound() {
		if (UISoundManager.Instance != null) {
			// Unlike the other two methods, this one does not check for an empty name.
			// SoundManager.PlaySound returns on an empty name.
			UISoundManager.Instance.PlaySound(m_downSound, m_downSoundDelay, m_priority);
		}
		m_actionSoundPlaying = false;
	}
	
	public void PlayReleaseSound() {
		if (UISoundManager.Instance != null && m_releaseSound != string.Empty && !m_actionSoundPlaying) {
			UISoundManager.Instance.PlaySound(m_releaseSound, m_releaseSoundDelay, m_priority);
		}
	}

	public void PlayActionSound() {
		if (UISoundManager.Instance != null && m_actionSound != string.Empty) {
			UISoundManager.Instance.PlaySound(m_actionSound, m_actionSoundDelay, m_priority);
			m_actionSoundPlaying = true;
		}
	}
}
