/*
 * Plays a timed banner: two words slide in from the sides, bounce, ripple, then grow, rise and
 * fade before the object hides itself. Play resets the state and starts the clock. Update then
 * derives every position, scale, phase and alpha from time elapsed in units of duration. Four text
 * objects, two per word, share one font material whose tint alpha drives the fade. SetStrings and
 * SetScale set content and size before a run.
 */
using UnityEngine;

public class WordArt : MonoBehaviour {

	/// <summary>
	/// Time unit of the animation: at 0.2 s, the ripple runs from 0.3 s to 0.77 s, the fade from
	/// 0.92 s to 1.12 s, and the banner hides after 1.52 s.
	/// </summary>
	private float duration = 0.2f;
		
	public Transform left;
	public Transform right;
	
	/// <summary>
	/// How far each word starts outside its rest position before sliding in.
	/// </summary>
	private float xOffset = 0.2f;
	private float yOffset = 0.2f;
	
	public BitmapText leftText;
	public BitmapText leftText2;
	public BitmapText rightText;
	public BitmapText rightText2;
	
	public ParticleSystem particles1;
	public ParticleSystem particles2;
	
	public Material fontMaterial;
		
	private float startTime;
	private bool isSetup;
	
	private float left0;
	private float right0;
	private float leftY0;
	private float rightY0;
	
	private Color color = new Color(0.5f, 0.5f, 0.5f, 0);
	
	/// <summary>
	/// Resting phase for each text's first warp; every text needs at least one warp entry.
	/// </summary>
	private float phase0 = -100;
	
	private float originalSize = 1;

	private float currentScale = 1;

	/// <summary>
	/// Extra x offsets added every frame; SetStrings clears them.
	/// </summary>
	private float lCorr = 0;
	private float rCorr = 0;
	
	private bool rippleFinished;

	void Start () {
		float scale = 1;
		leftText.characterSize *= scale;
		leftText2.characterSize *= scale;
		rightText.characterSize *= scale;
		rightText2.characterSize *= scale;
		leftText.RebuildText();
		leftText2.RebuildText();
		rightText.RebuildText();
		rightText2.RebuildText();
		if (!isSetup) {
			originalSize = leftText.characterSize;
			ResetPositions();
		}
	}
	
	/// <summary>
	/// Size is always taken from originalSize, captured once, so calls don't compound: fac 0.8 and
	/// then 0.5 leaves characterSize at 0.5, not 0.4.
	/// </summary>
	public void SetScale (float fac, float lCorr0=0, float rCorr0=0) {
		lCorr = lCorr0;
		rCorr = rCorr0;
		if (!isSetup) {
			originalSize = leftText.characterSize;
			ResetPositions();
		}
		leftText.characterSize = originalSize*fac;
		leftText2.characterSize = originalSize*fac;
		rightText.characterSize = originalSize*fac;
		rightText2.characterSize = originalSize*fac;
		leftText.RebuildText();
		leftText2.RebuildText();
		rightText.RebuildText();
		rightText2.RebuildText();
		if (!isSetup) {
			ResetPositions();
		}
		currentScale = fac;
	}
	
	public void SetupUI() {
		leftText.GetComponent<UIElement>().UpdateUI();
		leftText2.GetComponent<UIElement>().UpdateUI();
		rightText.GetComponent<UIElement>().UpdateUI();
		rightText2.GetComponent<UIElement>().UpdateUI();
	}
	
	void Update () {
		
		float omega = 2.0f*Mathf.PI;
		float xi = 0.5f;
		float amp = 0.02f;
		
		// Work out how far through the animation we are (0 at start, 1 at end)
		float timesofar = (Time.time - startTime)/duration;
				
		// Placement: out from and back to center
		float t = (1.0f-Mathf.Cos(Mathf.Clamp01(timesofar)*Mathf.PI/2.0f));
		
		// Opacity
		float fade1 = 0.75f;
		float alpha;
		
		// Alpha rises to 0.5 over 0.75 units; at 0.375 it is 0.25.
		if (timesofar<fade1) {
			alpha = (1.0f-Mathf.Cos(timesofar/fade1*Mathf.PI))*0.25f;
		}
		else {
			alpha = 0.5f;
		}
		
		// Placement
		float leftx = Mathf.Lerp(left0-xOffset,left0,t)+lCorr;
		float rightx = Mathf.Lerp(right0+xOffset,right0,t)+rCorr;
		
		// Bounce
		if (timesofar > 1) {
			float boom = amp*Mathf.Sin(omega*timesofar)*Mathf.Exp(-(timesofar-1.0f)/xi);
			leftx += boom;
			rightx -= boom;
		}
		
		// Ripple effect!
		float rippleStart = 1.5f;
		float rippleEnd = 3.85f;
		float offsetSpeed = 150;
		// Shrink and fade?
		float warpStart = rippleEnd+0.75f;
		float warpEnd = rippleEnd+1.75f;
		float stretch = 1.0f;
		
		// During the ripple, phases scroll 150 degrees per unit in opposite directions for each
		// word. One extra rebuild after it ends is guarded by rippleFinished.
		if (timesofar > rippleStart) {

			// While rippling
			if (timesofar <= rippleEnd) {
				leftText.warp[0].phase = phase0 - (timesofar-rippleStart)*offsetSpeed;
				leftText2.warp[0].phase = phase0 - (timesofar-rippleStart)*offsetSpeed;
				rightText.warp[0].phase = phase0 + (timesofar-rippleStart)*offsetSpeed;
				rightText2.warp[0].phase = phase0 + (timesofar-rippleStart)*offsetSpeed;
				leftText.RebuildText();
				leftText2.RebuildText();
				rightText.RebuildText();
				rightText2.RebuildText();
			}
			// Cleanup
			else if (!rippleFinished) {
				rippleFinished = true;

				leftText.RebuildText();
				leftText2.RebuildText();
				rightText.RebuildText();
				rightText2.RebuildText();
			}
			
		}			
		
		float boomHeight = 0;
		// Between warpStart and warpEnd, alpha falls from 0.5 to 0 and the words rise by up to
		// 0.05.
		if (timesofar > warpStart) {
			// Warp effect
			float warpTime = 1.0f+stretch-stretch*Mathf.Cos(Mathf.Clamp01((timesofar-warpStart)/(warpEnd-warpStart)));
			alpha = (1.0f+Mathf.Cos(Mathf.Clamp01((timesofar-warpStart)/(warpEnd-warpStart))*Mathf.PI))*0.25f;
			
			// Scale
			left.transform.localScale = new Vector3(warpTime,warpTime,1);
			right.transform.localScale = new Vector3(warpTime,warpTime,1);
			boomHeight = Mathf.Clamp01((timesofar-warpStart)/(warpEnd-warpStart))*0.05f;
			if (alpha <= 0) {
				boomHeight = 0;
			}
		}
		
		left.localPosition = new Vector3(leftx,leftY0+boomHeight,left.localPosition.z);
		right.localPosition = new Vector3(rightx,rightY0+boomHeight,right.localPosition.z);
		
		color.a = alpha;
		fontMaterial.SetColor("_TintColor", color);
		
		// Two units after the fade, restores phases, scale and positions, then deactivates the
		// object and component so Update stops until Play runs again.
		if (timesofar > warpEnd+2) {
			leftText.warp[0].phase = phase0;
			leftText2.warp[0].phase = phase0;
			rightText.warp[0].phase = phase0;
			rightText2.warp[0].phase = phase0;
			left.transform.localScale = Vector3.one;
			right.transform.localScale = Vector3.one;
			left.localPosition = new Vector3(left0,leftY0+boomHeight,left.localPosition.z);
			right.localPosition = new Vector3(right0,rightY0+boomHeight,right.localPosition.z);
			gameObject.SetActive(false);
			enabled = false;
		}
		
	}
	
	/// <summary>
	/// Rest positions are read once from the local positions on the first call, and both words are
	/// pushed outward from them by xOffset.
	/// </summary>
	void ResetPositions() {
		left.transform.localScale = Vector3.one;
		right.transform.localScale = Vector3.one;
		if (!isSetup) {
			left0 = left.localPosition.x;
			right0 = right.localPosition.x;
			leftY0 = left.localPosition.y;
			rightY0 = right.localPosition.y;
		}
		isSetup = true;
		left.localPosition = new Vector3(left0-xOffset,leftY0,left.localPosition.z);
		right.localPosition = new Vector3(right0+xOffset,rightY0,right.localPosition.z);
		leftText.warp[0].phase = phase0;
		leftText2.warp[0].phase = phase0;
		rightText.warp[0].phase = phase0;
		rightText2.warp[0].phase = phase0;

		leftText.RebuildText();
		leftText2.RebuildText();
		rightText.RebuildText();
		rightText2.RebuildText();
	}
	
	/// <summary>
	/// Clock, zero alpha and positions are set before activation so that the first frame starts
	/// transparent. The sound plays only when the volume is above zero.
	/// </summary>
	public void Play () {
		leftText.gameObject.SetActive(true);
		rightText.gameObject.SetActive(true);

		if(PlayerProfile.soundVolume > 0)
		{
			FXSoundManager.Instance.PlaySound("pu_word_art");
		}
		rippleFinished = false;
		startTime = Time.time;
		enabled = true;
		color.a = 0;
		fontMaterial.SetColor("_TintColor", color);
		ResetPositions();
		gameObject.SetActive(true);
		particles1.Play();
		particles2.Play();
	}
	
	/// <summary>
	/// The left pair shows str and the right pair shows str2; corrections are reset for the new
	/// words.
	/// </summary>
	public void SetStrings(string str, string str2) {
		lCorr = 0;
		rCorr = 0;
		
		leftText.text = str;
		leftText2.text = str;
		rightText.text = str2;
		rightText2.text = str2;
		leftText.RebuildText(true);
		leftText2.RebuildText(true);
		rightText.RebuildText(true);
		rightText2.RebuildText(true);
	}

}
