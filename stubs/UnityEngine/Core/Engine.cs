// Part of the stand-in of the Unity engine: the scene, the message loop, Invoke, coroutines, Destroy,
// Instantiate and level loading. The frame driver (FrameDriver.cs) runs it one frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Engine
	{
		class PendingInvoke
		{
			public MonoBehaviour target;
			public string method;
			public float due;
			public long order;
		}

		internal class PendingLevel
		{
			public string name;
			public bool additive;
			public AsyncOperation operation;
		}

		class PendingDestroy
		{
			public Object target;
			public float due;
		}

		static readonly List<GameObject> scene = new List<GameObject>();
		static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<PendingDestroy> destroys = new List<PendingDestroy>();
		static readonly Dictionary<string, Type> componentTypes = new Dictionary<string, Type>();
		static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();
		static long invokeOrder;

		internal static int creatingAssets;
		internal static int loading;
		internal static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);
		internal static readonly List<PendingLevel> pendingLevels = new List<PendingLevel>();
		internal static string loadedLevelName = "";

		internal static void Reset()
		{
			foreach (GameObject go in scene.ToList())
			{
				go.destroyed = true;
				foreach (Component c in go.components)
					c.destroyed = true;
			}
			scene.Clear();
			invokes.Clear();
			coroutines.Clear();
			destroys.Clear();
			creatingAssets = 0;
			loading = 0;
			pendingLevels.Clear();
			loadedLevelName = "";
		}

		internal static void Register(GameObject go)
		{
			if (!go.isAsset)
				scene.Add(go);
		}

		internal static void Unregister(GameObject go)
		{
			scene.Remove(go);
		}

		internal static List<GameObject> SceneObjects()
		{
			return scene.Where(go => !go.destroyed).ToList();
		}

		// ---- messages ----

		static MethodInfo FindMessage(Type type, string name, Type[] args)
		{
			string key = type.FullName + ":" + name + ":" + args.Length;
			MethodInfo found;
			if (messages.TryGetValue(key, out found))
				return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(args));
				if (found != null)
					break;
			}
			messages[key] = found;
			return found;
		}

		internal static bool HasMessage(MonoBehaviour b, string name)
		{
			return FindMessage(b.GetType(), name, Type.EmptyTypes) != null;
		}

		internal static void Send(MonoBehaviour b, string name, params object[] args)
		{
			MethodInfo m = FindMessage(b.GetType(), name, args.Select(a => a.GetType()).ToArray());
			if (m == null)
				return;
			try
			{
				object result = m.Invoke(b, args);
				// Here any message whose method returns IEnumerator is started as a coroutine,
				// Update and Awake included; Unity does this only for some messages, such as
				// Start.
				if (result is IEnumerator)
					StartCoroutine(b, (IEnumerator)result);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}

		static void SendLevelWasLoaded(MonoBehaviour b, int level)
		{
			if (FindMessage(b.GetType(), "OnLevelWasLoaded", new[] { typeof(int) }) != null)
				Send(b, "OnLevelWasLoaded", level);
			else
				Send(b, "OnLevelWasLoaded");
		}

		// ---- activation ----

		internal static bool IsActiveAndEnabled(Behaviour b)
		{
			return b.enabled && b.gameObject != null && b.gameObject.activeInHierarchy && !b.destroyed;
		}

		static IEnumerable<GameObject> Subtree(GameObject go)
		{
			yield return go;
			foreach (Transform child in go.transform.children.ToList())
				foreach (GameObject g in Subtree(child.gameObject))
					yield return g;
		}

		internal static List<Behaviour> ActiveBehaviours(GameObject root)
		{
			var found = new List<Behaviour>();
			foreach (GameObject go in Subtree(root))
				if (go.activeInHierarchy)
					found.AddRange(go.components.OfType<Behaviour>().Where(b => b.enabled && !b.destroyed));
			return found;
		}

		internal static void ActivationChanged(GameObject root, List<Behaviour> before)
		{
			if (loading > 0 || root.isAsset)
				return;
			var wasActive = new HashSet<Behaviour>(before);
			foreach (GameObject go in Subtree(root))
			{
				bool active = go.activeInHierarchy;
				foreach (Component c in go.components.ToList())
				{
					if (active && c is AudioSource && !wasActive.Contains((Behaviour)c))
						PlayOnAwake((AudioSource)c);
					var mb = c as MonoBehaviour;
					if (mb == null || mb.destroyed)
						continue;
					if (active)
					{
						Awaken(mb);
						if (mb.enabled && !wasActive.Contains(mb))
							Send(mb, "OnEnable");
					}
					else if (wasActive.Contains(mb))
					{
						Send(mb, "OnDisable");
						StopCoroutines(mb, null);
					}
				}
			}
		}

		// A source set to play on awake starts when it comes to an active object enabled.
		static void PlayOnAwake(AudioSource a)
		{
			if (a.playOnAwake && a.enabled && a.gameObject.activeInHierarchy && !a.destroyed && !a.isPlaying)
				a.Play();
		}

		static void Awaken(MonoBehaviour mb)
		{
			if (mb.awoken)
				return;
			mb.awoken = true;
			Send(mb, "Awake");
		}

		internal static void ComponentAdded(Component c)
		{
			var mb = c as MonoBehaviour;
			if (mb == null || loading > 0 || !c.gameObject.activeInHierarchy)
				return;
			Awaken(mb);
			if (mb.enabled && !mb.destroyed)
				Send(mb, "OnEnable");
		}

		internal static void EnabledChanged(Behaviour b, bool wasActive)
		{
			if (b is AudioSource && loading == 0 && !wasActive)
				PlayOnAwake((AudioSource)b);
			var mb = b as MonoBehaviour;
			if (mb == null || loading > 0 || !b.gameObject.activeInHierarchy)
				return;
			Awaken(mb);
			bool active = IsActiveAndEnabled(b);
			if (active && !wasActive)
				Send(mb, "OnEnable");
			else if (!active && wasActive)
				Send(mb, "OnDisable");
		}

		// Runs Awake and OnEnable for what a scene build or a clone created, in hierarchy order.
		internal static void AwakenAll(IEnumerable<GameObject> objects)
		{
			foreach (GameObject go in objects.ToList())
				foreach (AudioSource a in go.components.OfType<AudioSource>().ToList())
					PlayOnAwake(a);
			foreach (GameObject go in objects.ToList())
				foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
					if (!mb.awoken && !mb.destroyed && go.activeInHierarchy)
					{
						Awaken(mb);
						if (mb.enabled && !mb.destroyed)
							Send(mb, "OnEnable");
					}
		}

		internal static Type FindComponentType(string name)
		{
			Type found;
			if (componentTypes.TryGetValue(name, out found))
				return found;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = a.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				found = types.FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract);
				if (found != null)
					break;
			}
			componentTypes[name] = found;
			return found;
		}

		// ---- the frame ----

		static List<MonoBehaviour> LiveScripts()
		{
			var list = new List<MonoBehaviour>();
			foreach (GameObject go in scene.ToList())
				if (!go.destroyed && go.activeInHierarchy)
					foreach (Component c in go.components)
					{
						var mb = c as MonoBehaviour;
						if (mb != null && mb.enabled && !mb.destroyed)
							list.Add(mb);
					}
			return list;
		}

		internal static void RunFrame()
		{
			foreach (MonoBehaviour mb in LiveScripts())
				if (!mb.started && IsActiveAndEnabled(mb))
				{
					mb.started = true;
					Send(mb, "Start");
				}
			foreach (MonoBehaviour mb in LiveScripts())
				if (mb.started && IsActiveAndEnabled(mb))
					Send(mb, "Update");
			RunInvokes();
			RunCoroutines();
			foreach (MonoBehaviour mb in LiveScripts())
				if (mb.started && IsActiveAndEnabled(mb))
					Send(mb, "LateUpdate");
			GUI.BeginFrame();
			foreach (MonoBehaviour mb in LiveScripts())
				if (IsActiveAndEnabled(mb))
				{
					GUI.BeginScript();
					// Each live script gets OnGUI once a frame here, while Unity sends it at least
					// twice a frame (layout and repaint) and once more for each input event.
					Send(mb, "OnGUI");
				}
			GUI.EndFrame();
			RunDestroys();
			LoadPendingLevels();
		}

		internal static void SendToAll(string message, params object[] args)
		{
			foreach (MonoBehaviour mb in LiveScripts())
				Send(mb, message, args);
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour target, string method, float delay)
		{
			invokes.Add(new PendingInvoke { target = target, method = method, due = Time.time + delay, order = ++invokeOrder });
		}

		internal static void CancelInvokes(MonoBehaviour target, string method)
		{
			invokes.RemoveAll(i => i.target == (object)target && (method == null || i.method == method));
		}

		internal static bool IsInvoking(MonoBehaviour target, string method)
		{
			return invokes.Any(i => i.target == (object)target && (method == null || i.method == method));
		}

		static void RunInvokes()
		{
			while (true)
			{
				PendingInvoke next = invokes.Where(i => i.due <= Time.time).OrderBy(i => i.due).ThenBy(i => i.order).FirstOrDefault();
				if (next == null)
					return;
				invokes.Remove(next);
				if (next.target.destroyed)
					continue;
				MethodInfo m = FindMessage(next.target.GetType(), next.method, Type.EmptyTypes);
				if (m == null)
				{
					Debug.LogError("Trying to Invoke method: " + next.target.GetType().Name + "." + next.method + " couldn't be called.");
					continue;
				}
				Send(next.target, next.method);
			}
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine(owner, routine);
			if (Step(co))
				coroutines.Add(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine co in coroutines.Where(c => c.owner == (object)owner && (methodName == null || c.methodName == methodName)).ToList())
			{
				co.done = true;
				coroutines.Remove(co);
			}
		}

		// Runs a coroutine to its next yield; false when it has ended.
		static bool Step(Coroutine co)
		{
			bool more;
			try
			{
				more = co.routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (!more)
			{
				co.done = true;
				return false;
			}
			co.waitingOn = co.routine.Current;
			return true;
		}

		static bool Waiting(object on)
		{
			var yi = on as YieldInstruction;
			if (yi != null)
				return yi.KeepWaiting;
			var w = on as IWaitable;
			if (w != null)
				return !w.IsDone;
			return false;
		}

		static void RunCoroutines()
		{
			foreach (Coroutine co in coroutines.ToList())
			{
				if (co.done || co.owner.destroyed)
				{
					coroutines.Remove(co);
					continue;
				}
				// A coroutine that yields null or a WaitForEndOfFrame goes on in the next pass
				// through this loop. So a coroutine started during Start or Update resumes later
				// in the same frame, before LateUpdate. Unity resumes a yielded null in the next
				// frame after Update, and a WaitForEndOfFrame after the frame is drawn.
				if (Waiting(co.waitingOn))
					continue;
				if (!Step(co))
					coroutines.Remove(co);
			}
		}

		internal static bool HasRunningCoroutines()
		{
			return coroutines.Count > 0;
		}

		// ---- Destroy ----

		internal static void ScheduleDestroy(Object target, float delay)
		{
			destroys.Add(new PendingDestroy { target = target, due = Time.time + delay });
		}

		static void RunDestroys()
		{
			foreach (PendingDestroy d in destroys.Where(d => d.due <= Time.time).ToList())
			{
				destroys.Remove(d);
				if (!d.target.destroyed)
					DestroyNow(d.target);
			}
		}

		internal static void DestroyNow(Object target)
		{
			var go = target as GameObject;
			if (go != null)
			{
				foreach (Transform child in go.transform.children.ToList())
					DestroyNow(child.gameObject);
				foreach (Component c in go.components.ToList())
					DestroyComponent(c, go.activeInHierarchy);
				if (go.transform.parent != null)
					go.transform.parent.children.Remove(go.transform);
				go.destroyed = true;
				scene.Remove(go);
				return;
			}
			var comp = target as Component;
			if (comp != null)
			{
				if (comp is Transform)
				{
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					return;
				}
				DestroyComponent(comp, comp.gameObject.activeInHierarchy);
				comp.gameObject.components.Remove(comp);
				return;
			}
			target.destroyed = true;
		}

		static void DestroyComponent(Component c, bool active)
		{
			if (c.destroyed)
				return;
			var mb = c as MonoBehaviour;
			if (mb != null)
			{
				if (active && mb.enabled && mb.awoken)
					Send(mb, "OnDisable");
				if (mb.awoken)
					Send(mb, "OnDestroy");
				CancelInvokes(mb, null);
				StopCoroutines(mb, null);
			}
			c.destroyed = true;
		}

		// ---- Instantiate ----

		internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			var sourceGo = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (sourceGo == null)
			{
				Object copy = Serializer.CloneAsset(original);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject clone;
			creatingAssets++;
			try
			{
				clone = Serializer.CloneHierarchy(sourceGo);
			}
			finally
			{
				creatingAssets--;
			}
			clone.name = sourceGo.name + "(Clone)";
			foreach (GameObject go in Subtree(clone))
			{
				go.isAsset = false;
				scene.Add(go);
			}
			clone.transform.SetParentKeepingLocal(null);
			if (position.HasValue)
				clone.transform.localPosition = position.Value;
			if (rotation.HasValue)
				clone.transform.localRotation = rotation.Value;
			if (loading == 0)
				AwakenAll(Subtree(clone));
			if (original is Component)
				return clone.GetComponent(original.GetType());
			return clone;
		}

		// ---- levels ----

		// A level loads at the end of the frame that asks for it; an additive load carries an operation. A load
		// asked for while a level loads (in an Awake) waits for the next frame's end, after the loaded scripts' Start.
		internal static void RequestLevel(string name, bool additive, AsyncOperation operation)
		{
			pendingLevels.Add(new PendingLevel { name = name, additive = additive, operation = operation });
		}

		static void LoadPendingLevels()
		{
			List<PendingLevel> now = pendingLevels.ToList();
			pendingLevels.Clear();
			foreach (PendingLevel next in now)
			{
				LoadLevelNow(next.name, next.additive);
				if (next.operation != null)
					next.operation.done = true;
			}
		}

		internal static void LoadLevelNow(string name, bool additive, bool firstLevel = false)
		{
			Action builder;
			if (!sceneBuilders.TryGetValue(name, out builder))
			{
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			if (!additive)
			{
				foreach (GameObject go in scene.Where(g => g.transform.parent == null && !g.dontDestroyOnLoad).ToList())
					if (!go.destroyed)
						DestroyNow(go);
				invokes.RemoveAll(i => i.target.destroyed);
				destroys.RemoveAll(d => d.target.destroyed);
			}
			var existing = new HashSet<GameObject>(scene);
			loading++;
			try
			{
				builder();
			}
			finally
			{
				loading--;
			}
			if (!additive)
			{
				loadedLevelName = name;
				Time.timeSinceLevelLoad = 0f;
			}
			AwakenAll(scene.Where(go => !existing.Contains(go)));
			if (firstLevel)
				return; // Unity sends no OnLevelWasLoaded for the level the game starts in
			// The number passed to OnLevelWasLoaded is the name's position among the registered
			// scene builders, not a build-settings index as in Unity.
			int level = sceneBuilders.Keys.ToList().FindIndex(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase));
			foreach (MonoBehaviour mb in LiveScripts())
				SendLevelWasLoaded(mb, level);
		}
	}
}
