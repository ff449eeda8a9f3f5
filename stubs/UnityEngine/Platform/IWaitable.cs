// Part of the stand-in of the Unity engine: something a coroutine can yield and wait on until it is done.

namespace UnityEngine
{
	internal interface IWaitable
	{
		bool IsDone { get; }
	}
}
