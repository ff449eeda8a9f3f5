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

		readonly NextFrameCallbacks pending = new NextFrameCallbacks();

		internal static void Later(Action answer)
		{
			if (runner == null || runner.gameObject == null)
			{
				var go = new GameObject("Facebook SDK");
				DontDestroyOnLoad(go);
				runner = go.AddComponent<FacebookCallbacks>();
			}
			runner.pending.Add(answer);
		}

		void Update()
		{
			pending.RunDue();
		}
	}
}
