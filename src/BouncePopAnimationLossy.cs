/*
 * Runs the same damped-cosine pop as a uniform scale of this transform instead of editing
 * vertices, and shows or hides either target or this object with SetActive. lastFac keeps the last
 * pop factor so that a hide shrinks from the current size. hideOnAwake makes StartAnimation
 * schedule AnimateHide after the stored hide delay.
 */
using UnityEngine;

public class BouncePopAnimationLossy : MonoBehaviour {
	public float amplitude = 0.5f;
	public float frequency = 7.0f;
	public float duration = 0.3f;	
	public float hideDuration = 1.0f;
	
	public float startTime;
	public bool animateOnAwake;
	public bool hideUntilDelay;
	public bool hideOnAwake;
	
	public float delay;
	public float hideDelay;
	
	public GameObject target;
	
	private Vector3[] vertices;
	private Vector3[] newVertices;
	private Vector3 pos;
	
	private bool isHidden;
	private bool animateHide;
	
	private float hideDelay0;
	
	private bool wait;
	private float lastFac = 1.0f;
	
	// Use this for initialization
	void Start () {
		if(animateOnAwake)
		{
			StartAnimation();
		}
	}
	
	public void StartAnimation()
	{
		// hideDelay is saved before hideOnAwake zeroes it, so the scheduled AnimateHide waits
		// hideDelay0 and then starts its shrink at once.
		hideDelay0 = hideDelay;
		startTime = Time.time + delay;
		enabled = true;
		
		if(hideUntilDelay)
		{
			if(target!=null)
			{
				// Before the target is deactivated, its AnimationManager is taken through Start,
				// Play and one UpdateFrame.
				if(target.GetComponent<AnimationManager>())
				{
					target.GetComponent<AnimationManager>().Start();
					target.GetComponent<AnimationManager>().Play();
					target.GetComponent<AnimationManager>().UpdateFrame();
				}
				
				target.SetActive(false);
			}
			else
			{
				// Without a target the object is hidden by zero scale instead of being
				// deactivated, because an inactive object gets no LateUpdate.
				transform.localScale = Vector3.zero;
				gameObject.SetActive(true);
			}
			
			isHidden = true;
		}
		else if(target!=null)
		{
			target.SetActive(true);
		}
		else
		{
			gameObject.SetActive(true);
		}
		
		if(hideOnAwake)
		{
			Invoke("AnimateHide", hideDelay0);
			hideDelay = 0.0f;
		}
		
		animateHide = false;
	}
	
	public void AnimateHide()
	{
		startTime = Time.time + hideDelay;
		enabled = true;
		animateHide = true;
		isHidden = false;
		
		if(target!=null)
		{
			target.SetActive(true);
		}
		else
		{
			gameObject.SetActive(true);
		}

		wait = false;
	}
		
	void LateUpdate () {
		float relTime = (Time.time - startTime)/duration;
		
		if(relTime>0 && !wait)
		{
			float factor = lastFac;
			
			if(hideUntilDelay)
			{
				if(isHidden && !animateHide)
				{
					if(target!=null)
					{
						target.SetActive(true);
					}
					else
					{
						gameObject.SetActive(true);
					}
					isHidden = false;
				}
			}
			
			if(!animateHide)
			{
				factor = 1.0f - amplitude*Mathf.Cos(relTime*frequency)*Mathf.Exp(-relTime);
				lastFac = factor;
			}
			
			if(animateHide)
			{
				if(!isHidden && relTime>(2*hideDuration))
				{
					isHidden = true;
					if(target!=null)
					{
						target.SetActive(false);
					}
					else
					{
						gameObject.SetActive(false);
					}
				}
			}
			
			if(animateHide)
			{
				// The ramp is capped at lastFac and then multiplied by it; for example, with
				// lastFac 1 and relTime 1 the factor is 0.5.
				factor *= Mathf.Clamp(1.5f - (relTime*1.0f), 0.0f, lastFac);
				if(isHidden)
				{
					// Once hidden, the scale goes back to 1.
					factor = 1.0f;
				}
			}
			else
			{
				if(relTime > 3.0f)
				{
					factor = 1.0f;
					enabled = false;
					animateHide = false;
				}
			}
			
			// Only this transform is scaled, even when a target is set.
			transform.localScale = new Vector3(factor, factor, factor);
		}
	}
	
	public void InvokeHide(float invokeTime)
	{
		Invoke("AnimateHide", invokeTime);
	}
	
	public void InvokePlay(float invokeTime)
	{
		Invoke("StartAnimation", invokeTime);
	}
}
