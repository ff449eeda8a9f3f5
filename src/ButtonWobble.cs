/*
 * Wobbles the x and z scale around the starting scale with a sine while y stays fixed; Play
 * restarts the phase and re-enables the component.
 */
using UnityEngine;

public class ButtonWobble : MonoBehaviour {
	public float amplitude = 0.03f;
	public float frequency = 4.0f;
	
	private Vector3 scale;
	private VertexColour2 glowLayer;
	
	private float startTime;
	// Use this for initialization
	void Start () {
		scale = transform.localScale;
		glowLayer = transform.GetChild(0).GetComponent<VertexColour2>();
	}
	
	// Update is called once per frame
	void Update () {
		
		float dt = (Time.time - startTime)*frequency;
		
		// With amplitude 0.03, x and z move between 0.97 and 1.03 times their original values.
		transform.localScale = new Vector3(scale.x*(1.0f+amplitude*Mathf.Sin(dt)), scale.y, scale.z*(1.0f+amplitude*Mathf.Sin(dt)));
	}
	
	public void Play()
	{
		startTime = Time.time;
		enabled = true;
	}
}
