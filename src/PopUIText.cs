/*
 * Springs a UIText's scale above its resting value. AddImpulse adds velocity and turns Update on;
 * Update integrates a damped spring, bounces off the rest scale at half speed, and turns itself
 * off once velocity is nearly zero.
 */
using UnityEngine;
 
public class PopUIText : MonoBehaviour {
	
	public float frequency = 8.0f;
		
	public float amplitude = 0.2f;		
	
	public float x0;
	
	public float x;
	
	public float v;
	
	private float springConstant = 200.0f;
	private float springDamping = 2.0f;
	
	private UIText uiStr;
	
	void Start () {
		uiStr = gameObject.GetComponent<UIText>();
		x0 = uiStr.scale;
		x = x0;
		enabled = false;
	}
	
	// Update is called once per frame
	void Update () {
		v += ((x0 - x) * springConstant) * Time.deltaTime;
		v -= (v * springDamping) * Time.deltaTime;
		
		x += v * Time.deltaTime;
		
		if (x < x0)
		{
			x = x0;
			v *= -0.5f;
		}
		
		uiStr.SetScale(x);
		
		if (Mathf.Abs(v) < 0.0001f)
		{
			uiStr.SetScale(x0);
			enabled = false;
		}
	}
	
	public void AddImpulse(float impulse)
	{
		v += impulse;
		enabled = true;
	}
	
	void Jolt()
	{
		AddImpulse(10.0f);
	}
	
	public void DelayedJolt(float t)
	{
		// Jolt runs after t seconds and adds a fixed impulse of 10.
		Invoke("Jolt", t);
	}
}
