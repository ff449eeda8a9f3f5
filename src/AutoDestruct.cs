/*
 * Destroys its GameObject after duration seconds, or after the particle system's duration if that
 * is longer.
 */
using UnityEngine;

public class AutoDestruct : MonoBehaviour {

	public float duration;

	// Use this for initialization
	public void Start () {		
		if (particleSystem && particleSystem.duration > duration) {
			duration = particleSystem.duration;
		}
		Destroy(gameObject, duration);
	}
}
