/*
 * Pulses obj1 until Play picks a burst time that lines up with the pulse, then swaps to obj2 and
 * grows it over lambda seconds. When the growth ends it plays no further, asks mainState to redraw
 * the board, destroys itself and spawns blastFX.
 */
using UnityEngine;

public class BurstFX : MonoBehaviour {
	public Renderer obj1;
	public Renderer obj2;
	public Object blastFX;
	public Match3 mainState;
	
	private float startTime;
	
	private bool hasBurst;
	private bool hasBurst2;
	private bool canBurst;
	
	private float burstAt = -1.0f;
	private float lambda = 0.75f;
	
	private float frequency = 3.5f;
	
	public float scaleFac = 1.0f;
	// Use this for initialization
	void Start () {
		startTime = Time.time;
	}
	
	public void Play()
	{
		// Elapsed phase is rounded up to the next multiple of 1.5 and turned back into a time; for
		// example, 0.5 s at frequency 3.5 gives dphi ≈ 5.50, which rounds to 6.0, so burstAt ≈
		// startTime + 0.546 s.
		float dphi = ((Time.time - startTime)*frequency)*Mathf.PI;
		dphi = Mathf.Ceil(dphi/1.5f)*1.5f;
		burstAt = dphi/(frequency*Mathf.PI) + startTime;
	}
	// Update is called once per frame
	void Update () {
		// The pulse scale is 1 + 0.1*sin, so its minimum is 0.9; the burst only goes ahead while
		// scaleFac is below 0.905, near that low point, and otherwise the pulse keeps running.
		if(burstAt>0 && scaleFac<0.905f)
		{
			float relTime = Mathf.Clamp01((Time.time - burstAt)/lambda);
			
			if(relTime>0.0f)
			{
				if(relTime>0.0f && !hasBurst)
				{
					if(PlayerProfile.soundVolume>0)
					FXSoundManager.Instance.PlaySound("pu_chili", 0.0f, -1);
					
					// burstAt is reset to now so obj2's growth counts from the swap.
					burstAt = Time.time;
					hasBurst = true;
					
					obj1.enabled = false;
					obj2.enabled = true;
				}
				
				relTime = Mathf.Clamp01((Time.time - burstAt)/lambda);
				
				float factor = 1.0f + (1.0f - Mathf.Cos(relTime*Mathf.PI)/2.0f)*0.45f;
		
				float factor2 = 0.375f*scaleFac + (1.0f - Mathf.Cos(relTime*Mathf.PI)/2.0f)*0.45f;
				
				obj2.transform.localScale = new Vector3(factor2, factor2, factor2);
				
				if(relTime>=1.0f && !hasBurst2)
				{
					obj2.enabled = false;
					hasBurst2 = true;
					mainState.RedrawBoard();
					// Destroy with zero delay takes effect at the end of the frame, so the next
					// line still reads this transform's position.
					Destroy(gameObject, 0.0f);
					Instantiate(blastFX, transform.position + new Vector3(0, 0, -0.5f), Quaternion.Euler(90, 180, 0));	
				}
			}
		}
		else
		{
			float dt = (Time.time - startTime)*frequency;
		
			float factor = 1.0f + 0.1f*Mathf.Sin(dt*Mathf.PI);
			scaleFac = factor;
			obj1.transform.localScale = new Vector3(factor, factor, factor);
		}
	}
}
