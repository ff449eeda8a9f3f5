/*
 * Shows an ice overlay whose renderer was hidden until the blast reaches it (called through Invoke).
 */
using UnityEngine;

public class IceStaggerAppear : MonoBehaviour {
	
	public void Appear() {
		renderer.enabled = true;
	}
}
