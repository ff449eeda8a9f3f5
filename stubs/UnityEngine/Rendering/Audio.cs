// Part of the stand-in of the Unity engine: audio clips and sources, silent but keeping play state on the game clock.
using System;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		int clipSamples;
		int clipChannels;
		int clipFrequency;

		AudioClip()
		{
		}

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
		{
			var clip = new AudioClip();
			clip.name = name ?? "";
			clip.clipSamples = Math.Max(0, lengthSamples);
			clip.clipChannels = Math.Max(1, channels);
			clip.clipFrequency = Math.Max(1, frequency);
			return clip;
		}

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return Create(name, lengthSamples, channels, frequency, false, stream);
		}

		// In seconds: samples over frequency.
		public float length
		{
			get { return (float)clipSamples / clipFrequency; }
		}

		public int samples
		{
			get { return clipSamples; }
		}

		public int channels
		{
			get { return clipChannels; }
		}

		public int frequency
		{
			get { return clipFrequency; }
		}

		public bool isReadyToPlay
		{
			get { return true; }
		}
	}

	// Nothing is heard. The playback position runs with Time.time at pitch times real speed; a
	// source that is not looping stops at the end of its clip. A source whose component is disabled
	// or whose object is inactive does not play (and stops when found so).
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public bool mute;
		// Starts the source when it comes to an active object enabled (a scene's, a clone's, or on activation).
		public bool playOnAwake = true;
		public int priority = 128;

		float sourceVolume = 1f;
		float sourcePitch = 1f;

		bool playing;
		bool paused;
		// The position is anchorPosition at anchorTime (game time), moving on from there while playing.
		float anchorTime;
		float anchorPosition;
		// A position set while stopped, where the next Play starts.
		float startOffset;

		public float volume
		{
			get { return sourceVolume; }
			set { sourceVolume = Mathf.Clamp01(value); }
		}

		public float pitch
		{
			get { return sourcePitch; }
			set
			{
				Rebase();
				sourcePitch = Mathf.Clamp(value, -3f, 3f);
			}
		}

		// Moves the anchor to now, so a new pitch counts from here on.
		void Rebase()
		{
			if (playing && !paused && Time.time > anchorTime)
			{
				anchorPosition = Position();
				anchorTime = Time.time;
			}
		}

		float Length
		{
			get { return clip == null ? 0f : clip.length; }
		}

		// The position as it runs, without wrapping or stopping.
		float Position()
		{
			if (paused || !playing)
				return anchorPosition;
			return anchorPosition + Math.Max(0f, Time.time - anchorTime) * Math.Abs(sourcePitch);
		}

		bool CanPlay
		{
			get { return enabled && gameObject != null && gameObject.activeInHierarchy && clip != null; }
		}

		void Refresh()
		{
			if (!playing && !paused)
				return;
			if (!CanPlay || (!loop && !paused && Position() >= Length))
				Stop();
		}

		public bool isPlaying
		{
			get
			{
				Refresh();
				return playing && !paused;
			}
		}

		// The playback position in seconds; 0 when stopped.
		public float time
		{
			get
			{
				Refresh();
				if (!playing && !paused)
					return startOffset;
				float p = Position();
				float length = Length;
				return loop && length > 0f ? p % length : Math.Min(p, length);
			}
			set
			{
				float p = Math.Max(0f, value);
				if (playing || paused)
				{
					anchorPosition = p;
					if (!paused)
						anchorTime = Time.time;
				}
				else
					startOffset = p;
			}
		}

		public void Play()
		{
			Play(0UL);
		}

		// The delay counts samples at 44100 Hz, as in Unity. Play on a paused source resumes it;
		// on a playing one it starts again.
		public void Play(ulong delay)
		{
			if (!CanPlay)
				return;
			if (paused)
			{
				paused = false;
				anchorTime = Time.time + delay / 44100f;
				return;
			}
			playing = true;
			anchorPosition = startOffset;
			anchorTime = Time.time + delay / 44100f;
			startOffset = 0f;
		}

		// A one-shot plays over whatever the source plays and leaves its state alone.
		public void PlayOneShot(AudioClip clip)
		{
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
		}

		public void Stop()
		{
			playing = false;
			paused = false;
			anchorPosition = 0f;
			startOffset = 0f;
		}

		public void Pause()
		{
			if (!isPlaying)
				return;
			anchorPosition = Position();
			paused = true;
		}
	}
}
