/*
 * A serializable pairing of a clip with the name used to play it.
 */
using System;
using UnityEngine;

[Serializable()]
public class SoundItem {
	public AudioClip soundFile;
	public string soundName;
}
