/*
 * Drives a loading screen: Start collects garbage, unloads unused assets and begins loading the
 * static targetScene additively, which must be set beforehand. While loading, a wheel steps 30
 * degrees every 0.1 s; once the load reports done, vertex colours and material tint fade out, then
 * autorotation is restored and this object and vColor's object are destroyed.
 */
using UnityEngine;

public class MemoryCleaner : MonoBehaviour {
	public static string targetScene = string.Empty;
	private int pipIndex;
	private float nextPip;
	private bool fadeBackground;
	private float startFade;
	private float fadeTime = .75f;
	public VertexColour2 vColor;
	private string str = string.Empty;
	private float pipDeltaT = 0.1f;
	public Transform spinningWheel;
	public Transform wheelBackground;
	public Material material;
	Color c1;
	Color c2;
	private bool isWheelSet;
	/// <summary>
	/// Autorotation is held off for the whole load; UnlockScreen restores it at the end of the
	/// fade.
	/// </summary>
	void Awake () {
		Screen.autorotateToLandscapeLeft = false;
		Screen.autorotateToLandscapeRight = false;
		Screen.autorotateToPortraitUpsideDown = false;
		Screen.autorotateToPortrait = false;

	}

	/// <summary>
	/// Each orientation is re-enabled only when its PlayerProfile flag is set and GameManager does
	/// not report the rotation lock.
	/// </summary>
	private void UnlockScreen () {
		bool rotationIsLocked = GameManager.IsRotationLocked();
		Screen.autorotateToLandscapeLeft = PlayerProfile.ol && !rotationIsLocked;
		Screen.autorotateToLandscapeRight = PlayerProfile.or && !rotationIsLocked;
		Screen.autorotateToPortraitUpsideDown = PlayerProfile.od && !rotationIsLocked;
		Screen.autorotateToPortrait = PlayerProfile.ou && !rotationIsLocked;
		GameManager.SetOrientation(ScreenOrientation.AutoRotation);
	}

	AsyncOperation a;
	void Start () {
		System.GC.Collect();
		Resources.UnloadUnusedAssets();	
		nextPip = Time.time + pipDeltaT;
		if(targetScene != string.Empty){
			LoadLevel();
		}else{
			Debug.LogError("Arrived at a memory cleaning scene with no target scene set!");
		}
		// Working copies of both tints; the fade rewrites only their alpha and pushes them back to
		// vColor.
		c1 = vColor.tint;
		c2 = vColor.tint2;
		Color startColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		material.SetColor("_TintColor",startColor);

	}

	// Update is called once per frame
	void Update () {
		if (!isWheelSet) {
			isWheelSet = true;
			// Done once, on the first frame: background children are spaced 30 degrees apart
			// around Z, so child 3 sits at 90.
			for(int i=0; i<wheelBackground.childCount; i++) {
				wheelBackground.GetChild(i).localRotation = Quaternion.Euler(0,0,30 * i);
			}
		}

		if (Input.GetKeyDown(KeyCode.Escape)) {

		}

		if (!fadeBackground) {
			if(Time.time >= nextPip) {
				// nextPip advances by a fixed step rather than from the current time, so after a
				// slow frame the wheel steps once per frame until it catches up; twelve steps make
				// a full turn in 1.2 s.
				nextPip += pipDeltaT;
				pipIndex++;
				if(pipIndex > 4) {
					pipIndex = 0;
				}
				float newY = spinningWheel.localEulerAngles.y + 30;
				spinningWheel.localRotation = Quaternion.Euler(0,newY, 0);
			}
		}else{
			// Alpha runs from 1.1 down to 0 over fadeTime: at 0.375 s it is 0.55. The material
			// tint uses half that alpha.
			float alpha = Mathf.Lerp(1.1f, 0, (Time.time - startFade) / fadeTime);
			c1.a = alpha;
			c2.a = alpha;
			vColor.tint = c1;
			vColor.tint2 = c2;
			Color newTint = new Color(0.5f, 0.5f, 0.5f, alpha * 0.5f);
			material.SetColor("_TintColor",newTint);
			vColor.UpdateVertexColours();
			// Teardown waits one extra second after alpha reaches 0; disabling first stops any
			// further Update before the destroys take effect.
			if(Time.time > fadeTime+startFade+1f){
				this.enabled = false;
				UnlockScreen();
				Destroy(vColor.gameObject);
				Destroy(gameObject);
			}
		}
		if(a.isDone && !fadeBackground) {

			fadeBackground = true;
			startFade = Time.time;
		}
	}

	void LoadLevel () {
		a = Application.LoadLevelAdditiveAsync(targetScene);
	}
}
