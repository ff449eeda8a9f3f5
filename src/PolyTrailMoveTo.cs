/*
 * Moves an object to a target point, beginning at a start time given through SetTarget, and can
 * first rise out of a box with a short scale pop. Each frame after that time, Update turns on the
 * renderer, the trail and the particle system once. With riseOutOfBox it rises for 0.2 s, then
 * wobbles and moves; without it the move starts at once. The move uses either eased Lerp or
 * SmoothDamp, plus a vertical arc offset scaled by speed. Start uses startTarget as the target,
 * and leaves the component off unless playOnAwake is set or SetTarget already ran.
 */
using UnityEngine;
 
public class PolyTrailMoveTo : MonoBehaviour {
	public bool playOnAwake;
		
	public bool riseOutOfBox;
		
	public bool lerp;
		
	public bool ignoreX;	
		
	public bool ignoreY;	
		
	public bool ignoreZ;	
		
	private bool isTargetSet;
		
	private float startTime;	
		
	public Vector3 startTarget = Vector3.zero;	
		
	public float duration =0.25f;	
		
	public float arc = 0.05f;
	
	public bool landscapeFlip =true;
	
	
	private bool isFXRunning;
	private bool finishedRisingOutOfBox;
	
	
	private TrailRenderer trail;

	/// <summary>
	/// Position being driven toward target. SmoothDamp reads it back each frame, so it has to start
	/// at the object's position.
	/// </summary>
	Vector3 pos = Vector3.zero;

	void Start () {
		if (isTargetSet == false)
		{
			target = startTarget;
			
			pos = transform.position;
			
			startPos = pos;
		}
		
		// Without playOnAwake the component stays off until SetTarget turns it on.
		if (playOnAwake == false && isTargetSet == false)
		{
			enabled = false;
		}
		
		trail = gameObject.GetComponent<TrailRenderer>();
	}
	
	Vector3 target = Vector3.zero;

	Vector3 v = Vector3.zero;

	Vector3 startPos = Vector3.zero;

	void Update () {
		
		if (Time.time >= startTime)
		{			
			if ((renderer.enabled == false))
			{
				renderer.enabled = true;
			}
			
			
			if (((trail.enabled == false)))
			{
				trail.enabled = true;
			}
			
		
			if (isFXRunning == false)
			{
				isFXRunning = true;		
				if (particleSystem)
				{
					particleSystem.Play();
				}
			}			
			
						
			float riseT= 0.2f;
			
			// Elapsed time in units of riseT: 0.1 s after startTime gives u = 0.5.
			float u = (Time.time - startTime) / riseT;
			
			if (u < 1.0f && riseOutOfBox)
			{
				if (trail.enabled == true)
				{
					trail.enabled = false;
				}

				// This local shadows the target field and holds only the upward offset, which goes
				// from 0 to 0.12 over the rise.
				Vector3 target = new Vector3(0.0f, Mathf.Lerp(0.0f, 0.12f, u), 0.0f);
				
				transform.position = startPos + target;
				
				
				
				// Scale holds at 0.75 for the first half of the rise, then grows to 1.0. For
				// example, u = 0.75 gives 0.75 + 0.25*0.25*2 = 0.875.
				float scale = 0.75f + 0.25f*Mathf.Clamp01(u - 0.5f)*2.0f;
				
				transform.localScale = new Vector3(scale, scale, scale);
			}
			else
			{			
				if (u < 3.0f)
				{
					// For u between 1 and 3, scale makes one full sine cycle per riseT with a ±0.2
					// swing, so u = 1.25 gives 1.2.
					float scale = 1.0f + 0.2f*Mathf.Sin((u - 1.0f)*3.14159f*2.0f);
					transform.localScale = new Vector3(scale, scale, scale);
				}
				
				
				// Runs once, when the rise ends: it steps z back by 0.1 and turns the trail on
				// again.
				if (finishedRisingOutOfBox == false && riseOutOfBox)
				{
					finishedRisingOutOfBox = true;
					
					transform.position += new Vector3(0.0f, 0.0f,-0.1f);
					
						trail.enabled = true;
				}
				
				if (u > 3.0f || riseOutOfBox == false)
				{
				
					if (lerp)
					{
						// When rising, Lerp time starts 3 rise units (0.6 s) after startTime. Sine
						// easing makes the move fast at first and slow at the end.
						float t = Mathf.Clamp01((Time.time - startTime - (riseOutOfBox ? 3.0f*riseT : 0.0f))/duration);
											
						t = Mathf.Sin(t*Mathf.PI*0.5f);
						
						pos = Vector3.Lerp(startPos, target, t);
						
						if (ignoreX)
						{
							pos.x = transform.position.x;
						}
						
						if (ignoreY)
						{
							pos.y = transform.position.y;
						}
						
						if (ignoreZ)
						{
							pos.z = transform.position.z;
						}
					}
					else
					{
						// v keeps the velocity between frames, and duration is the smoothing time.
						// v starts at zero and changes only here, so in lerp mode the arc offset
						// is zero.
						pos = Vector3.SmoothDamp(pos, target, ref v, duration);
					}
					
					Vector3 offset = new Vector3(0.0f, v.magnitude*arc, 0.0f);
					
					if (Screen.width > Screen.height && landscapeFlip == true)
					{
						offset = new Vector3(0.0f, -v.magnitude*arc, 0.0f);
					}
					
					transform.position = pos + offset;
				}
			}
		}
	}
	
	/// <summary>
	/// Clears velocity, records the start time in Time.time units and restarts from the current
	/// position. A later newStartTime delays the launch. With riseOutOfBox, scale starts at 0.75 to
	/// match the start of the rise.
	/// </summary>
	public void SetTarget(Vector3 newTarget, float newStartTime)
	{
		v *= 0;
		
		startTime = newStartTime;
		
		target = newTarget;

		pos = transform.position;
		
		startPos = pos;
		
		enabled = true;
		
		isTargetSet = true;		
		
		
		if (riseOutOfBox)
		{
			transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);			
		}
	}
}
