using System.Collections;
using UnityEngine;

// a floating translate class, waypoints
// set with "SetTargetPosition(Vector3 target, bool isTeleport)"
// just call this multiple times to add additional waypoints
public class TranslateCandy : MonoBehaviour {
	public static bool isAnyCandyMoving;
	private bool stoppingMovement = false;
	private float stoppedAt = 0f;
	
	public float tightness = 1f; // how snappy
	private bool resetTightnessOnEnd = true;
	// spring constant: kx = F
	// dampening: bv = F
	// F = ma
	// where m = mass of the candy, 1
	public float springConstant = 125f;
	private float springDamping = 9f;
	// dt: change in time (frame length)
	// a: acceleration
	private float MAX_DELTA_T = 0.05f;
	private float MAX_V = 1.75f;
	
	private float velocityTime = -1f;
	Vector3 moveDir = new Vector3 (0f, -1f, 0f);
	Vector3 target = Vector3.zero;
	Vector3 queuedTarget = Vector3.zero;
	public Vector3 v = Vector3.zero;
	Vector3 queuedVelocity = Vector3.zero;
	
	public ArrayList waypoints = new ArrayList();
	public ArrayList teleport = new ArrayList();
	
	public float startTime = 0.0f;
	public float moveDist = 0.0f;
	private float queuedTime = 0.0f;
	private bool isQueuedV = false;
	private bool hasBounced = false;
	
	private float lastMoveTime = 0f;
	
	
	
	private bool positionSet = false;
	
	private static float MIN_DIST = 0.01f; // how close it gets before considered done
	private static float NEXT_DIST = 0.05f; // how close it gets before going to next point
	private static float MAX_DIST = 0.1f; // let each point attract a little bit more
	
	void Start() {
		// if it gets attached before the position is actually set
		if (!positionSet) {
			target = transform.position;
			enabled = false;
		}
	}

	// Update is called once per frame
	void LateUpdate () {
		if (isQueuedV) {
			CheckQueueV();
		}
		
		SpringWaypointTranslate();
	}
	
	void CheckQueue () {
		if (Time.time > queuedTime) {
			SetTargetPosition(queuedTarget);
		}
	}
	
	void CheckQueueV () {
		if (Time.time > velocityTime) {
			isQueuedV = false;
			v = queuedVelocity;
			queuedVelocity *= 0f;

			if (v.magnitude > MAX_V) {
				v = v.normalized * MAX_V;
			}
		}
	}
	
	void SpringWaypointTranslate () {
		float delta_t = Mathf.Clamp(Time.deltaTime, 0f, MAX_DELTA_T);
		Vector3 nextPos = new Vector3 (transform.position.x, transform.position.y, transform.position.z);
		// figure out translate vector
		Vector3 within = target - transform.position;
		
		// z component
		float vz = within.z;
		
		// the desired position
		within.z = 0;
		float waypointDist = within.magnitude;
		
		if (waypointDist > MAX_DIST) {
			within = within.normalized * MAX_DIST;
		}
		
		within.z = vz;

		
		// take into account vector
		Vector3 useV = new Vector3(v.x, v.y, v.z);
		
		float teleportFact = 1f;
		
		if (teleport.Count > 0) {
			bool teleportCurnt = (bool) teleport[0];
			
			if (teleportCurnt) {
				teleportFact = 2.25f;
				useV.x *= 2f;
				if (Mathf.Abs(nextPos.x - target.x) < 0.15f) { // if it's a vertical line
					useV.x *= 2.5f;
				}
				useV.y *= 1.75f;
			}
		}
		
		// update velocity
		v += ((within * springConstant * (tightness * 2f + 1f) / 3f * teleportFact)
					- (useV) * springDamping * tightness) * delta_t;
		
		// update position
		nextPos += v * delta_t * teleportFact;
	
		float dist = waypointDist;
		if (Time.time > startTime) {
			// time to move on
			if (dist < MIN_DIST || Vector3.Dot(within, moveDir) < -0.001f || dist < NEXT_DIST && waypoints.Count > 0) {
				if (waypoints.Count > 0) {
					// still more waypoints
					waypoints.RemoveAt(0);
					teleport.RemoveAt(0);
					
					lastMoveTime = Time.time;
					nextPos = SetNextWaypoint(nextPos);
				} else {
					if (v.magnitude < 0.01f && 
						Time.time > lastMoveTime + 1f && 
						Time.time > velocityTime + 2f) {
						enabled = false;
						
						v *= 0f;
					}
				}
			}
		}
		
		// mark as moving if any candies are
		if (waypoints.Count > 0 || dist > MIN_DIST) {
			isAnyCandyMoving = true;
			stoppingMovement = false;
		}
		// start a check 
		else if (!stoppingMovement) {
			stoppingMovement = true;
			stoppedAt = Time.time;
			
			if (tightness != 1f) {
				nextPos = target;
				v *= 0f;
			}
		}
		// wait for X seconds, if it still hasn't moved, we done!
		else {
			if (Time.time - stoppedAt >= 0.125f || tightness != 1f) {
				if (resetTightnessOnEnd) {
					tightness = 1f;
				}
			}
		}
		
		// if away from target and going wrong way, bounce it back
		if (Vector3.Dot(within, moveDir) < -0.001f && waypoints.Count == 0) {
			if (!hasBounced) {
				nextPos = target;
				v *= -0.5f;
				
				hasBounced = true;
			}
		} else {
			hasBounced = false;
		}
		
		transform.position = nextPos;
	}
	
	void WaypointTranslate () {
		// LINEAR MOTION CODE, THIS JUST LERPS IT
		// figure out translate vector
		Vector3 pos = new Vector3(target.x, target.y, target.z) - transform.position;
		
		float dist = pos.magnitude;
		if (Time.time > startTime) {
			// time to move on
			if (dist < MIN_DIST) {
				if (waypoints.Count > 0) {
					// still more waypoints
					waypoints.RemoveAt(0);
					teleport.RemoveAt(0);
					
					SetNextWaypoint(pos);
				}
			} 
			// lerp to the position
			else {
				// normalize position
				pos = pos.normalized;
				transform.position += pos * 1.25f * Time.deltaTime;
			}
		}
	}
	
	Vector3 SetNextWaypoint (Vector3 pos) {
		if (waypoints.Count > 0) {
			Vector3 newPos = (Vector3) waypoints[0];
			
			target = newPos;
			moveDir = (target - transform.position).normalized;
			moveDist = (target - transform.position).magnitude;
			
			// if teleporting, pull the target and position forward in z
			if ((bool) teleport[0]) {
				target.z -= 0.25f;
				target.y += 0.02f; // NEW hacky shit, from launching stuff to another candyfield cuz i'm lazy
				pos.z -= 0.25f;
			}
		}
		
		return pos;
	}
	
	public void SnapToPosition (Vector3 pos) {
		waypoints.Clear();
		teleport.Clear();
		transform.position = pos;
		ResetParams();
	}
	
	public void SetTargetPosition (Vector3 pos) {
		SetTargetPosition(pos, false);
	}
	
	public void SetTargetPosition (Vector3 pos, bool isTeleport) {
		positionSet = true;
		
		if (waypoints.Count == 0) {
			target = pos;
			moveDir = (target - transform.position).normalized;
			moveDist = (target - transform.position).magnitude;
			
			// if teleporting, jump straight to the target
			if (isTeleport) {
				transform.position = target;
			}
		}
		
		waypoints.Add (pos);
		teleport.Add (isTeleport);
		
		enabled = true;
	}
	
	// SetDelay
	public void SetDelay (float newDelay) {
		velocityTime = Time.time + newDelay;
	}
	
	// SetStartTime
	// for delaying movement... can only do this once (tho now we're doing it as we move) - so dropping boosters when
	// already moving, it's ok.
	public void SetStartTime (float newStartTime) {
		if (Time.time > startTime + 0.5f) {
			startTime = newStartTime;
		}
	}
	
	// GetStartTime
	public float GetStartTime () {
		return startTime;
	}
	
	public void AddVelocity (Vector3 newVelocity, float delay) {
		queuedVelocity += newVelocity;
		velocityTime = Time.time + delay;
		isQueuedV = true;
		
		enabled = true;
	}
	
	public Vector3 GetVelocity () {
		return v;
	}
	
	void ResetParams () {
		moveDist = 0f;
		moveDir = new Vector3 (0f, -1f, 0f);
		v *= 0f;
		hasBounced = false;
		
		waypoints.Clear();
		teleport.Clear();
		enabled = false;
	}
	
	public void SetLerpSpeed (float newSpeed) {
	}
	
	public void SetSpringTightness (float newTightness) {
		tightness = newTightness;
	}
	
	// removes all queued waypoints
	public void ClearWaypoints () {
		waypoints.Clear();
		teleport.Clear();
	}
	
	// copies the shit
	public void CopyWaypoints (TranslateCandy ctc) {
		if (ctc.waypoints.Count > 0) {
			for (int i = 0; i < ctc.waypoints.Count; i++) {
				Vector3 cWaypoints = (Vector3) ctc.waypoints[i];
				bool cTeleport = (bool) ctc.teleport[i];
				
				Vector3 pos = new Vector3(cWaypoints.x, cWaypoints.y, cWaypoints.z);
				
				waypoints.Add (pos);
				teleport.Add (cTeleport);
			}
			
			SetNextWaypoint (transform.position);
			
			positionSet = true;
			
			enabled = true;
		}
	}
}
