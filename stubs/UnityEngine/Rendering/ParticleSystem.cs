// Part of the stand-in of the Unity engine: particle systems as play state on the game clock (Time.time).
using System;

namespace UnityEngine
{
	// Particles are counted, not simulated. Play starts a run: after startDelay the system emits
	// emissionRate particles a second, for duration seconds, or until stopped when looping; a
	// non-looping run stops playing then. Emit adds bursts. Each particle lives startLifetime
	// seconds. Pause freezes everything until Play resumes.
	public class ParticleSystem : Component
	{
		public float startDelay;
		public Color startColor = Color.white;
		public float startSize = 1f;
		public float startSpeed = 5f;
		public float startLifetime = 5f;
		public float emissionRate = 10f;
		public bool enableEmission = true;
		public bool loop = true;
		// Stored only: nothing starts a system when its object wakes.
		public bool playOnAwake = true;

		float systemDuration = 5f;

		bool playing;
		bool paused;
		// All in game time: when the run started, when it was paused, the span in which emission was
		// on (to infinity while it is), and the bursts from Emit.
		float startedAt;
		float pausedAt;
		float emitFrom;
		float emitTo = float.NegativeInfinity;
		float[] burstTimes = new float[0];
		int[] burstCounts = new int[0];

		// The length of one cycle, in seconds (read-only in Unity, where it is set in the editor).
		public float duration
		{
			get { return systemDuration; }
			set { systemDuration = Math.Max(0.05f, value); }
		}

		float Now
		{
			get { return paused ? pausedAt : Time.time; }
		}

		float RunEnd
		{
			get { return startedAt + startDelay + systemDuration; }
		}

		// Ends a non-looping run whose time is up.
		void Refresh()
		{
			if (playing && !paused && !loop && Time.time >= RunEnd)
			{
				playing = false;
				emitTo = Math.Min(emitTo, RunEnd);
			}
		}

		public bool isPlaying
		{
			get
			{
				Refresh();
				return playing && !paused;
			}
		}

		public bool isPaused
		{
			get { return paused; }
		}

		public bool isStopped
		{
			get
			{
				Refresh();
				return !playing && !paused;
			}
		}

		// The playback position within the current cycle, after the start delay; 0 when stopped.
		public float time
		{
			get
			{
				Refresh();
				if (!playing && !paused)
					return 0f;
				float t = Math.Max(0f, Now - startedAt - startDelay);
				return loop ? t % systemDuration : Math.Min(t, systemDuration);
			}
			set
			{
				if (!playing && !paused)
					return;
				startedAt = Now - startDelay - Math.Max(0f, value);
				if (!loop)
					emitTo = RunEnd;
			}
		}

		public int particleCount
		{
			get
			{
				Refresh();
				float now = Now;
				int count = 0;
				if (enableEmission)
				{
					float from = Math.Max(emitFrom, now - startLifetime);
					float to = Math.Min(emitTo, now);
					if (to > from)
						count += (int)Math.Floor((to - from) * emissionRate);
				}
				for (int i = 0; i < burstTimes.Length; i++)
					if (burstTimes[i] <= now && now - burstTimes[i] < startLifetime)
						count += burstCounts[i];
				return count;
			}
		}

		public bool IsAlive()
		{
			return isPlaying || particleCount > 0;
		}

		public void Play()
		{
			Play(true);
		}

		public void Play(bool withChildren)
		{
			if (paused)
				Resume();
			else if (!isPlaying)
			{
				startedAt = Time.time;
				emitFrom = startedAt + startDelay;
				emitTo = loop ? float.PositiveInfinity : RunEnd;
				playing = true;
			}
			if (withChildren)
				ForChildren(p => p.Play(false));
		}

		void Resume()
		{
			float gap = Time.time - pausedAt;
			startedAt += gap;
			emitFrom += gap;
			emitTo += gap;
			// a new array: a clone made by Instantiate shares this one
			var times = new float[burstTimes.Length];
			for (int i = 0; i < times.Length; i++)
				times[i] = burstTimes[i] + gap;
			burstTimes = times;
			paused = false;
		}

		public void Stop()
		{
			Stop(true);
		}

		// Stops emitting; the particles already out live on.
		public void Stop(bool withChildren)
		{
			if (paused)
				Resume();
			Refresh();
			if (playing)
			{
				emitTo = Math.Min(emitTo, Time.time);
				playing = false;
			}
			if (withChildren)
				ForChildren(p => p.Stop(false));
		}

		public void Pause()
		{
			Pause(true);
		}

		public void Pause(bool withChildren)
		{
			if (isPlaying)
			{
				pausedAt = Time.time;
				paused = true;
			}
			if (withChildren)
				ForChildren(p => p.Pause(false));
		}

		public void Clear()
		{
			Clear(true);
		}

		// Removes the particles that are out; a playing system goes on emitting.
		public void Clear(bool withChildren)
		{
			emitFrom = Math.Max(emitFrom, Now);
			burstTimes = new float[0];
			burstCounts = new int[0];
			if (withChildren)
				ForChildren(p => p.Clear(false));
		}

		public void Emit(int count)
		{
			if (count <= 0)
				return;
			var times = new float[burstTimes.Length + 1];
			var counts = new int[burstCounts.Length + 1];
			Array.Copy(burstTimes, times, burstTimes.Length);
			Array.Copy(burstCounts, counts, burstCounts.Length);
			times[burstTimes.Length] = Now;
			counts[burstCounts.Length] = count;
			burstTimes = times;
			burstCounts = counts;
		}

		void ForChildren(Action<ParticleSystem> action)
		{
			if (gameObject == null)
				return;
			foreach (ParticleSystem p in gameObject.GetComponentsInChildren<ParticleSystem>(true))
				if (p != this)
					action(p);
		}
	}
}
