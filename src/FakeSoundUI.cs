/*
 * Lists the sound names loaded by the FX and UI sound managers, and draws three stacked full-width
 * debug buttons that trigger game effects through GameManager.
 */
using System.Collections.Generic;
using UnityEngine;

public class FakeSoundUI : MonoBehaviour {
	public List<string> m_existingFXSounds = new List<string>();
	public List<string> m_existingUISounds = new List<string>();
	
	private float lineHeight = 35F;
	
	/// <summary>
	/// Both managers' Instance must already be set here; the managers set it in Awake, which runs
	/// before any Start.
	/// </summary>
	private void Start() {
		foreach(SoundItem a in FXSoundManager.Instance.m_audioClips) {
			m_existingFXSounds.Add(a.soundName);
		}
		foreach(SoundItem b in UISoundManager.Instance.m_audioClips) {
			m_existingUISounds.Add(b.soundName);
		}
	}

	private void OnGUI() {
		// Each button is 5 px shorter than the row spacing, so stacked buttons leave a 5 px gap
		// between them.
		Rect r = new Rect(10F, 10F, Screen.width - 20, lineHeight - 5F);
		if(GUI.Button(r, "Play Chili")) {
			GameManager.Instance.PlayChiliFX();
		}
		
		// Moves the same rectangle down one line, so a new button needs another increment of
		// lineHeight before it.
		r.y += lineHeight;
		if(GUI.Button(r, "Play Choco Layour")) {
			GameManager.Instance.PlayChocoLayourFX();
		}
		
		r.y += lineHeight;
		if(GUI.Button(r, "Play Egg Fall")) {
			GameManager.Instance.PlayEggFallFX();
		}
	}
}
