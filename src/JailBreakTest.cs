/*
 * Debug overlay that initializes the detection binding in Awake. On every GUI pass it draws one
 * label per check, stacked in 30-pixel rows from the top-left corner, with a taller last row for
 * the crack-name list.
 */
using System.Xml.Serialization;
using UnityEngine;

public class JailBreakTest : MonoBehaviour
{
	void Awake()
	{
		JailBrakeDetectBinding.InitJailBreakDetect();
	}

	void OnGUI()
	{
		GUI.Label(new Rect(0, 0, 200, 30), "Device jail braked? " + JailBrakeDetectBinding.isDeviceCracked());
		GUI.Label(new Rect(0, 30, 200, 30), "Cydia detected? " + JailBrakeDetectBinding.isHaveCydia());
		GUI.Label(new Rect(0, 60, 200, 30), "Evasi0n detected? " + JailBrakeDetectBinding.isHaveEvasion());
		GUI.Label(new Rect(0, 90, 200, 30), "AppCake3 detected? " + JailBrakeDetectBinding.isHaveAppCake());
		GUI.Label(new Rect(0, 120, 200, 30), "AdBlocker detected? " + JailBrakeDetectBinding.isHaveAdBlocker());
		GUI.Label(new Rect(0, 150, 200, 90), "Aviable crack names? " + JailBrakeDetectBinding.GetAviableCrackNames());
	}
}
