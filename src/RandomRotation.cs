/*
 * Gives the object a random Y rotation of 1 to 361 degrees at start.
 */
using UnityEngine;
 
public class RandomRotation : MonoBehaviour {
	
	void Start () {
		transform.localRotation = Quaternion.Euler(0.0f, 36.0f*Random.value*10.0f+1.0f, 0.0f);
	}
}
