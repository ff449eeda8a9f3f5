/// <summary>
/// Keeps the first FXSoundManager that runs Awake as a singleton, separate from SoundManager's own
/// static instance.
/// </summary>
public class FXSoundManager : SoundManager {
	private static FXSoundManager instance = null;
	public static FXSoundManager Instance {
		get {
			return instance;
		}
	}
	
	public override void SetInstance() {
	    // Later managers are ignored, so Instance stays the first one registered.
	    if (instance == null) {
	        instance = this;
	    }
	}
}
