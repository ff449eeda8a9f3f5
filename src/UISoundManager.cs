/// <summary>
/// Keeps the first UISoundManager set up by Awake across scene loads, and each later one destroys
/// its own GameObject. Every Play method uses a given UIButtonSound's own names, delays and
/// priority, or plays the default sound after 0.1 s at priority -1. The default release sound is
/// empty, so a release without a button is silent, because PlaySound returns on empty names.
/// </summary>
public class UISoundManager : SoundManager {
	public string m_defaultDownSound = "ui_button_down";
	public float m_defaultDownSoundDelay = 0.1F;
	public string m_defaultReleaseSound = string.Empty;
	public float m_defaultReleaseSoundDelay = 0.1F;
	public string m_defaultActionSound = "ui_dialogue_open";
	public float m_defaultActionSoundDelay = 0.1F;
	private static UISoundManager instance = null;
	public static UISoundManager Instance {
		get {
			return instance;
		}
	}
	
	public override void SetInstance() {
	    if (instance == null) {
	        instance = this;
			DontDestroyOnLoad(gameObject);
	    } else {
			Destroy(gameObject);
		}
	}
	
	public void PlayDownSound(UIButtonSound uiSound = null) {
		if (uiSound != null) {
			uiSound.PlayDownSound();
		} else {
			PlaySound(m_defaultDownSound, m_defaultDownSoundDelay);
		}
	}
	
	public void PlayReleaseSound(UIButtonSound uiSound = null) {
		if (uiSound != null) {
			uiSound.PlayReleaseSound();
		} else {
			PlaySound(m_defaultReleaseSound, m_defaultReleaseSoundDelay);
		}
	}
	
	public void PlayActionSound(UIButtonSound uiSound = null) {
		if (uiSound != null) {
			uiSound.PlayActionSound();
		} else {
			PlaySound(m_defaultActionSound, m_defaultActionSoundDelay);
		}
	}
}
