// Part of the stand-in of the Unity engine: an asynchronous operation such as an additive level load.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal bool done;

		public bool allowSceneActivation = true;
		public int priority;

		internal AsyncOperation()
		{
		}

		public bool isDone
		{
			get { return done; }
		}

		public float progress
		{
			get { return done ? 1f : 0f; }
		}

		internal override bool KeepWaiting
		{
			get { return !done; }
		}
	}
}
