/*
 * Outside the editor, shifts this transform each frame from device tilt. Gyro attitude is applied
 * to dummy, whose up and right vectors give pitch (offset by pitch0) and roll in degrees, clamped
 * to ±45 and mapped through a sine to ±amplitude; on Android, smoothed accelerometer readings
 * replace those values. The result is scaled by -2 and speed.
 */
using UnityEngine;

public class Parallax : MonoBehaviour {
	public Transform dummy;
	public Vector2 speed = Vector2.one;
	public float amplitude = 0.05f;
	public static float pitch0 = -45f;
	public static bool isCalibrated = false;
	private float accel_x;
	private float accel_y;
	// Use this for initialization
	void Start () {
		if (Application.platform == RuntimePlatform.Android) {
			// Seeds the smoothing with the current reading so the first frames do not ease in from
			// zero.
			accel_x = Input.acceleration.x;
			accel_y = Input.acceleration.y;
		}
	}
	
	// Update is called once per frame
	void Update () {

		if(!Application.isEditor){
			dummy.rotation = ConvertRotation( Input.gyro.attitude );
			float max = 45;
			// asin of the z component is the tilt angle: up.z of 0.5 gives 30 degrees, minus
			// pitch0 of -45 gives 75, clamped to 45, so lerpX reaches full amplitude.
			float pitch = Mathf.Asin(dummy.up.z/ 1) / Mathf.PI * 180 - pitch0;// in degrees (up vector assumed unit vector - it is the real normalized vector o quaternion representation)
			float roll = Mathf.Asin(dummy.right.z/ 1) / Mathf.PI * 180;;
			pitch = Mathf.Clamp(pitch, -max, max);
			roll = Mathf.Clamp(roll, -max, max);
			float lerpY = 0;
			float lerpX = 0;
			lerpY = amplitude * Mathf.Sin(roll / max * Mathf.PI / 2);
			lerpX = amplitude * Mathf.Sin(pitch / max * Mathf.PI / 2);
			if (Application.platform == RuntimePlatform.Android) {
				// Each frame moves 10 percent toward the new reading, so the smoothing depends on
				// frame rate; y is offset by 0.5, so a reading of 0.5 gives no vertical shift.
				accel_x = Mathf.Lerp(accel_x, Input.acceleration.x, 0.1f);
				accel_y = Mathf.Lerp(accel_y, Input.acceleration.y, 0.1f);
				lerpY = amplitude * 1.5f * accel_x;
				lerpX = amplitude * 1.5f * (accel_y - 0.5f);
			}
			transform.localPosition = new Vector3(-2 * lerpY * speed.x,-2 *lerpX * speed.y,0);
		}
	}
	
	private static Quaternion ConvertRotation(Quaternion q) {
		// Negates z and w of the gyro quaternion before it is applied to dummy.
		return new Quaternion(q.x, q.y, -q.z, -q.w);
	}
	
	/// <summary>
	/// Returns a Z rotation for the current orientation: identity for portrait, -90 for landscape
	/// left, 90 for landscape right, 180 upside down.
	/// </summary>
	private Quaternion GetRotFix(){
		if(Screen.orientation == ScreenOrientation.Portrait)
			return Quaternion.identity;
		if(Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeLeft)
			return Quaternion.Euler(0, 0, -90);
		if(Screen.orientation == ScreenOrientation.LandscapeRight)
			return Quaternion.Euler(0, 0, 90);
		if(Screen.orientation == ScreenOrientation.PortraitUpsideDown)
			return Quaternion.Euler(0, 0, 180);
		return Quaternion.identity;
	}
}
