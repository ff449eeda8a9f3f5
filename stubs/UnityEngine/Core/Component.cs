// Part of the stand-in of the Unity engine: components, behaviours and scripts (Invoke and coroutines).
using System;
using System.Collections;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject owner;

		public GameObject gameObject
		{
			get { return owner; }
		}

		public Transform transform
		{
			get { return owner == null ? null : owner.transform; }
		}

		public override string name
		{
			get { return owner == null ? base.name : owner.name; }
			set { if (owner == null) base.name = value; else owner.name = value; }
		}

		public string tag
		{
			get { return owner.tag; }
			set { owner.tag = value; }
		}

		public bool CompareTag(string tag)
		{
			return owner.CompareTag(tag);
		}

		public Component GetComponent(Type type) { return owner.GetComponent(type); }
		public T GetComponent<T>() where T : Component { return owner.GetComponent<T>(); }
		public Component GetComponent(string type) { return owner.GetComponent(type); }
		public T[] GetComponents<T>() where T : Component { return owner.GetComponents<T>(); }
		public T GetComponentInChildren<T>() where T : Component { return owner.GetComponentInChildren<T>(); }
		public Component GetComponentInChildren(Type type) { return owner.GetComponentInChildren(type); }
		public T[] GetComponentsInChildren<T>() where T : Component { return owner.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component { return owner.GetComponentsInChildren<T>(includeInactive); }

		public Renderer renderer
		{
			get { return owner.renderer; }
		}

		public AudioSource audio
		{
			get { return owner.audio; }
		}

		public ParticleSystem particleSystem
		{
			get { return owner.particleSystem; }
		}

		public Camera camera
		{
			get { return owner.camera; }
		}
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;

		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value)
					return;
				bool wasActive = Engine.IsActiveAndEnabled(this);
				isEnabled = value;
				Engine.EnabledChanged(this, wasActive);
			}
		}
	}

	public class YieldInstruction
	{
		internal virtual bool KeepWaiting
		{
			get { return false; }
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float until;

		public WaitForSeconds(float seconds)
		{
			// The end time is fixed here, when the object is made, so an instance that is kept and
			// yielded again later does not wait again; in Unity the wait starts when the instance
			// is yielded.
			until = Time.time + seconds;
		}

		internal override bool KeepWaiting
		{
			get { return Time.time < until; }
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal readonly string methodName;
		internal object waitingOn;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
			// a compiler-made iterator is named "<Method>d__N"
			string typeName = routine.GetType().Name;
			methodName = typeName.StartsWith("<") ? typeName.Substring(1, typeName.IndexOf('>') - 1) : typeName;
		}

		internal override bool KeepWaiting
		{
			get { return !done; }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;

		public bool useGUILayout = true;

		public void Invoke(string methodName, float time)
		{
			Engine.AddInvoke(this, methodName, time);
		}

		public void CancelInvoke()
		{
			Engine.CancelInvokes(this, null);
		}

		public void CancelInvoke(string methodName)
		{
			Engine.CancelInvokes(this, methodName);
		}

		public bool IsInvoking(string methodName)
		{
			return Engine.IsInvoking(this, methodName);
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine);
		}

		/// <summary>
		/// Unity stops by name only the coroutines started with a method name; here it stops any
		/// coroutine whose iterator method has that name, as the Coroutine constructor takes it
		/// from the iterator's type name.
		/// </summary>
		public void StopCoroutine(string methodName)
		{
			Engine.StopCoroutines(this, methodName);
		}

		public void StopAllCoroutines()
		{
			Engine.StopCoroutines(this, null);
		}

		public static void print(object message)
		{
			Debug.Log(message);
		}
	}
}
