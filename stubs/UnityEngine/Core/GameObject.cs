// Part of the stand-in of the Unity engine: game objects, their components, activation and tags.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool isAsset;
		internal bool dontDestroyOnLoad;
		internal bool selfActive = true;
		Transform ownTransform;

		public int layer;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, new Type[0])
		{
		}

		public GameObject(string name, params Type[] componentTypes)
		{
			this.name = name;
			isAsset = Engine.creatingAssets > 0;
			ownTransform = new Transform();
			Attach(ownTransform);
			Engine.Register(this);
			foreach (Type t in componentTypes)
				AddComponent(t);
		}

		public Transform transform
		{
			get { return ownTransform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf
		{
			get { return selfActive; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (isAsset || destroyed || !selfActive)
					return false;
				Transform parent = ownTransform.parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			if (selfActive == value)
				return;
			List<Behaviour> before = Engine.ActiveBehaviours(this);
			selfActive = value;
			Engine.ActivationChanged(this, before);
		}

		public bool CompareTag(string tag)
		{
			// A tag that is not defined simply gives false here, unlike Unity, which logs an error
			// for it.
			return this.tag == tag;
		}

		internal void Attach(Component c)
		{
			c.owner = this;
			components.Add(c);
		}

		public Component AddComponent(Type componentType)
		{
			var c = (Component)Activator.CreateInstance(componentType, true);
			Serializer.FillNullFields(c);
			Attach(c);
			Engine.ComponentAdded(c);
			return c;
		}

		public Component AddComponent(string className)
		{
			Type t = Engine.FindComponentType(className);
			if (t == null)
			{
				Debug.LogError("AddComponent: no component class named '" + className + "'");
				return null;
			}
			return AddComponent(t);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c) && !c.destroyed)
					return c;
			return null;
		}

		public T GetComponent<T>() where T : Component
		{
			return (T)GetComponent(typeof(T));
		}

		public Component GetComponent(string type)
		{
			Type t = Engine.FindComponentType(type);
			return t == null ? null : GetComponent(t);
		}

		public Component[] GetComponents(Type type)
		{
			return components.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray();
		}

		public T[] GetComponents<T>() where T : Component
		{
			return GetComponents(typeof(T)).Cast<T>().ToArray();
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			var found = new List<Component>();
			CollectInChildren(type, includeInactive, found);
			return found.ToArray();
		}

		void CollectInChildren(Type type, bool includeInactive, List<Component> found)
		{
			if (!includeInactive && !activeInHierarchy && !isAsset)
				return;
			found.AddRange(GetComponents(type));
			for (int i = 0; i < ownTransform.childCount; i++)
				ownTransform.GetChild(i).gameObject.CollectInChildren(type, includeInactive, found);
		}

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
		{
			return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
		}

		public Component GetComponentInChildren(Type type)
		{
			return GetComponentsInChildren(type, false).FirstOrDefault();
		}

		public T GetComponentInChildren<T>() where T : Component
		{
			return (T)GetComponentInChildren(typeof(T));
		}

		// Calls the named method on every script of the object (disabled ones too), with the value when the
		// method takes one parameter; a method that returns an IEnumerator starts as a coroutine.
		public void SendMessage(string methodName, object value)
		{
			bool received = false;
			foreach (MonoBehaviour mb in components.OfType<MonoBehaviour>().Where(b => !b.destroyed).ToList())
			{
				MethodInfo m = FindReceiver(mb.GetType(), methodName, value);
				if (m == null)
					continue;
				received = true;
				try
				{
					object result = m.Invoke(mb, m.GetParameters().Length == 0 ? new object[0] : new[] { value });
					if (result is IEnumerator)
						mb.StartCoroutine((IEnumerator)result);
				}
				catch (TargetInvocationException e)
				{
					Debug.LogException(e.InnerException);
				}
			}
			if (!received)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		static MethodInfo FindReceiver(Type type, string name, object value)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo[] named = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name).ToArray();
				MethodInfo withValue = named.FirstOrDefault(m => m.GetParameters().Length == 1
					&& (value == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(value)));
				MethodInfo found = withValue ?? named.FirstOrDefault(m => m.GetParameters().Length == 0);
				if (found != null)
					return found;
			}
			return null;
		}

		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}

		public AudioSource audio
		{
			get { return GetComponent<AudioSource>(); }
		}

		public ParticleSystem particleSystem
		{
			get { return GetComponent<ParticleSystem>(); }
		}

		public Camera camera
		{
			get { return GetComponent<Camera>(); }
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in Engine.SceneObjects())
				if (go.activeInHierarchy && (go.name == name || go.transform.Path() == name.TrimStart('/')))
					return go;
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			return FindGameObjectsWithTag(tag).FirstOrDefault();
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			return FindWithTag(tag);
		}

		/// <summary>
		/// Any tag string is accepted here and an unknown one gives an empty array, unlike Unity,
		/// which throws for a tag that is not defined.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return Engine.SceneObjects().Where(go => go.activeInHierarchy && go.tag == tag).ToArray();
		}
	}
}
