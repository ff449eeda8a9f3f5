/*
 * Shared serializable types: an event property with a string flag, difficulty levels, and playable
 * characters.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;


[Serializable]
public struct MirerelAnalyticsEventProp
{
	public string propValue;
	public bool isPropString;
}

[Serializable]
public enum LevelEnum
{
	None,
	Easy,
	Challenging,
	Difficult,
	Insane
}

[Serializable]
public enum DetectiveCharacter
{
	SNOOPY,
	SPIKE
}
