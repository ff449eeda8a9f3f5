/*
 * Pulses the renderer's _TintColor each frame as col times sin² of elapsed time, so frequency 2.5
 * gives 2.5 flashes per second from black to col.
 */
using UnityEngine;

public class MaterialFlash : MonoBehaviour {
	public Color col = new Color(111/255f, 104/255f, 48/255f, 0.375f);
	public float frequency = 2.5f;
	private float startTime;

	void Start () {
		startTime = Time.time;
	}
	
	void Update () {
		renderer.material.SetColor("_TintColor", col * (1- Mathf.Pow(Mathf.Cos( (Time.time - startTime) * frequency * Mathf.PI) ,2)));
	}

}
