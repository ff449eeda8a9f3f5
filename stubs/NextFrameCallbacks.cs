// Shared by the SDK stand-ins (Facebook, Chartboost, the billing store): the answers an SDK gives on a later frame.
// Each runs in the first Update of its stand-in after the frame that queued it; one that throws is logged.
using System;
using System.Collections.Generic;
using UnityEngine;

sealed class NextFrameCallbacks
{
	readonly List<KeyValuePair<int, Action>> pending = new List<KeyValuePair<int, Action>>();

	public void Add(Action action)
	{
		pending.Add(new KeyValuePair<int, Action>(Time.frameCount, action));
	}

	public void Clear()
	{
		pending.Clear();
	}

	public void RunDue()
	{
		List<KeyValuePair<int, Action>> due = pending.FindAll(p => p.Key < Time.frameCount);
		pending.RemoveAll(p => p.Key < Time.frameCount);
		foreach (KeyValuePair<int, Action> p in due)
		{
			try
			{
				p.Value();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}
}
