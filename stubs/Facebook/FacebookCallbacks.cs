// Part of the stand-in of the Facebook Unity SDK: a hidden script on a kept object that hands the SDK's answers
// back on a later frame, as the SDK's callbacks come.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook
{
	internal sealed class FacebookCallbacks : MonoBehaviour
	{
		static FacebookCallbacks runner;

		readonly List<KeyValuePair<int, Action>> pending = new List<KeyValuePair<int, Action>>();

		internal static void Later(Action answer)
		{
			if (runner == null || runner.gameObject == null)
			{
				var go = new GameObject("Facebook SDK");
				DontDestroyOnLoad(go);
				runner = go.AddComponent<FacebookCallbacks>();
			}
			runner.pending.Add(new KeyValuePair<int, Action>(Time.frameCount, answer));
		}

		void Update()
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
}
