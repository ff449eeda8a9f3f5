/*
 * Target app stores; TOTAL equals the number of stores before it.
 */
using UnityEngine;

public enum IAPStore
{
	IOS,
	GOOGLE_PLAY,
	AMAZON,
	WINDOWS_PHONE_8,
	WINDOWS_8,
	MAC_OS,
	TOTAL
}
