public class FXSound : GameSound {
	public string m_sound = string.Empty;  // used to trigger non positional sound
	public float m_delay = 0.1f;
	
	public void PlaySound() {
		if(m_sound == string.Empty || FXSoundManager.Instance == null) {
			return;	
		}
		FXSoundManager.Instance.PlaySound(m_sound, m_delay, m_priority);
	}
}
