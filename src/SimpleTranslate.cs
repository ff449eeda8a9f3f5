/*
 * SetTargetPosition records the current position and time. Update then lerps linearly to the
 * target over duration and holds the target afterwards.
 */
using UnityEngine;

public class SimpleTranslate : MonoBehaviour {
	Vector3 target;
	Vector3 startPos;
	float startTime;
	float duration;
	bool isTargetSet;

	void Update () {
		if (isTargetSet) {
			float dt = Mathf.Clamp01( (Time.time - startTime) / duration );
			transform.position = Vector3.Lerp ( startPos, target, dt );
		}
	}
	
	public void SetTargetPosition(Vector3 newTarget, float newDuration) {
		// A non-positive duration becomes 0.01 so the division in Update never divides by zero.
		if (newDuration <= 0)
			newDuration = 0.01f;

		startPos = transform.position;
		startTime = Time.time;
		target = newTarget;
		duration = newDuration;
		isTargetSet = true;

	}
}
