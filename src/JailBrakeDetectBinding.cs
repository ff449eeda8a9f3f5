/*
 * Stub binding: every check reports false, initialization does nothing, and the crack-name list is
 * an empty string.
 */
using UnityEngine;

public class JailBrakeDetectBinding
{
	public static bool isDeviceCracked() { return false; }
	public static bool isHaveCydia() { return false; }
	public static bool isHaveEvasion() { return false; }
	public static bool isHaveAdBlocker() { return false; }
	public static bool isHaveAppCake() { return false; }
	
	public static void InitJailBreakDetect() { }
	public static string GetAviableCrackNames() { return string.Empty; }
}
