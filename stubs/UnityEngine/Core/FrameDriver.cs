// Part of the stand-in of the Unity engine: the frame driver that the host and the tests use to run the game
// frame by frame, touch it, press keys, click OnGUI controls, answer native dialogs and dump the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public static class FrameDriver
	{
		class InputFrame
		{
			public Vector3 mouse;
			public bool pressed;
			public KeyCode[] keys = new KeyCode[0];
		}

		static readonly Queue<InputFrame> inputs = new Queue<InputFrame>();

		// Set by the stand-in of the Android side: answers the open native dialog with the named button.
		public static Func<string, bool> dialogAnswerer;

		// Raised by Reset, for stand-ins that keep state outside the scene.
		public static event Action reset;

		public static void RegisterScene(string name, Action builder)
		{
			Engine.sceneBuilders[name] = builder;
		}

		public static bool HasScene(string name)
		{
			return Engine.sceneBuilders.ContainsKey(name);
		}

		// Empties the scene and puts time, input, the screen and the GUI back to their start; the registered scenes stay.
		public static void Reset(string dataPath)
		{
			Engine.Reset();
			Time.Reset();
			Input.Reset();
			inputs.Clear();
			GUI.Reset();
			Screen.Reset();
			if (dataPath != null)
				Application.SetPersistentDataPath(dataPath);
			PlayerPrefs.Reset();
			Application.openedURLs.Clear();
			Application.hasQuit = false;
			Random.seed = 0;
			if (reset != null)
				reset();
		}

		// Loads a registered scene now; or, for the name of a MonoBehaviour class, a scene of that one script
		// on an object with a blank quad, in front of a camera.
		public static bool Start(string scene)
		{
			if (HasScene(scene))
			{
				Engine.LoadLevelNow(scene, false, true);
				return true;
			}
			Type type = Engine.FindComponentType(scene);
			if (type == null || !typeof(MonoBehaviour).IsAssignableFrom(type))
			{
				Debug.LogError("Level '" + scene + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return false;
			}
			Engine.loading++;
			try
			{
				var cameraObject = new GameObject("Main Camera", typeof(Camera));
				cameraObject.tag = "MainCamera";
				cameraObject.transform.position = new Vector3(0f, 0f, -10f);
				var go = new GameObject(type.Name, typeof(MeshFilter), typeof(MeshRenderer));
				go.GetComponent<MeshFilter>().sharedMesh = Mesh.Quad(1f, 1f);
				go.AddComponent(type);
			}
			finally
			{
				Engine.loading--;
			}
			Engine.loadedLevelName = scene;
			Engine.AwakenAll(Engine.SceneObjects());
			return true;
		}

		// Takes a built object out of the scene, as a prefab that Instantiate copies.
		public static GameObject MakePrefab(GameObject go)
		{
			foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
				t.gameObject.isAsset = true;
			Engine.SceneObjects().Where(o => o.isAsset).ToList().ForEach(Engine.Unregister);
			return go;
		}

		static readonly System.Diagnostics.Stopwatch frameClock = System.Diagnostics.Stopwatch.StartNew();

		// A frame runs at once, unless an HTTP request is in flight: then it lasts its real 1/60 s, as on a device,
		// so a reply comes after as many frames as it would there.
		public static void Frame()
		{
			double left = Time.step * 1000.0 - frameClock.Elapsed.TotalMilliseconds;
			if (WWW.inFlight > 0 && left > 0)
				System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(left));
			frameClock.Restart();
			Time.Advance();
			InputFrame input = inputs.Count > 0 ? inputs.Dequeue() : new InputFrame { mouse = Input.mouse };
			Input.SetFrame(input.mouse, input.pressed, input.keys, 0f);
			Engine.RunFrame();
		}

		public static void RunFrames(int frames)
		{
			for (int i = 0; i < frames && !Application.hasQuit; i++)
				Frame();
		}

		public static void RunSeconds(float seconds)
		{
			RunFrames(Mathf.CeilToInt(seconds / Time.step - 0.001f));
		}

		static void Run(IEnumerable<InputFrame> frames)
		{
			foreach (InputFrame f in frames)
				inputs.Enqueue(f);
			while (inputs.Count > 0 && !Application.hasQuit)
				Frame();
		}

		// Press and release at a screen pixel (origin at the bottom left), one frame each; the release also clicks the OnGUI control there.
		public static void Click(float x, float y)
		{
			var at = new Vector3(x, y, 0f);
			Run(new[] { new InputFrame { mouse = at, pressed = true } });
			GUI.QueueClickAt(new Vector2(x, Screen.height - y));
			Run(new[] { new InputFrame { mouse = at } });
		}

		public static void Drag(float x1, float y1, float x2, float y2)
		{
			const int steps = 10;
			var frames = new List<InputFrame>();
			for (int i = 0; i <= steps; i++)
				frames.Add(new InputFrame { mouse = Vector3.Lerp(new Vector3(x1, y1, 0f), new Vector3(x2, y2, 0f), i / (float)steps), pressed = true });
			frames.Add(new InputFrame { mouse = new Vector3(x2, y2, 0f) });
			Run(frames);
		}

		// Presses and releases at the centre of the named object's screen rectangle; false when none is shown.
		public static bool Tap(string name)
		{
			Rect? r = ScreenRect(name);
			if (r == null)
				return false;
			Click(r.Value.center.x, r.Value.center.y);
			return true;
		}

		public static void Key(string name)
		{
			KeyCode key = Input.KeyFromName(name);
			Run(new[] { new InputFrame { mouse = Input.mouse, keys = new[] { key } }, new InputFrame { mouse = Input.mouse } });
		}

		// Clicks the OnGUI control with that label in the next frame; false when no control took it.
		public static bool Gui(string label)
		{
			GUI.QueueClick(label);
			Frame();
			return GUI.lastClickHit;
		}

		public static void Type(string text)
		{
			GUI.QueueTyping(text);
			Frame();
		}

		public static bool Answer(string button)
		{
			return dialogAnswerer != null && dialogAnswerer(button);
		}

		public static void Pause(bool paused)
		{
			Engine.SendToAll("OnApplicationPause", paused);
		}

		public static GameObject Find(string name)
		{
			List<GameObject> named = Engine.SceneObjects().Where(go => go.activeInHierarchy && go.name == name).ToList();
			return named.FirstOrDefault(go => go.renderer != null && go.renderer.enabled) ?? named.FirstOrDefault();
		}

		static Camera CameraFor(GameObject go)
		{
			return Camera.allCameras.OrderByDescending(c => c.depth).FirstOrDefault(c => (c.cullingMask & (1 << go.layer)) != 0);
		}

		// The screen rectangle (origin at the bottom left) of what the named object shows.
		public static Rect? ScreenRect(string name)
		{
			GameObject go = Find(name);
			return go == null ? (Rect?)null : ScreenRect(go);
		}

		public static Rect? ScreenRect(GameObject go)
		{
			Camera cam = CameraFor(go);
			if (cam == null)
				return null;
			Bounds b = go.renderer != null ? go.renderer.bounds : new Bounds(go.transform.position, Vector3.zero);
			float xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue;
			for (int i = 0; i < 8; i++)
			{
				var corner = new Vector3((i & 1) == 0 ? b.min.x : b.max.x, (i & 2) == 0 ? b.min.y : b.max.y, (i & 4) == 0 ? b.min.z : b.max.z);
				Vector3 p = cam.WorldToScreenPoint(corner);
				xMin = Math.Min(xMin, p.x);
				yMin = Math.Min(yMin, p.y);
				xMax = Math.Max(xMax, p.x);
				yMax = Math.Max(yMax, p.y);
			}
			return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
		}

		static string F(float f)
		{
			return f.ToString("0.#", CultureInfo.InvariantCulture);
		}

		// What the screen shows: the visible renderers with their screen rectangles and texts, then the OnGUI controls;
		// then what is heard: the audio sources playing, with their clips and volumes.
		public static string Dump()
		{
			var sb = new StringBuilder();
			sb.AppendLine("level " + Application.loadedLevelName + ", frame " + Time.frameCount + ", time " + F(Time.time));
			var texts = new HashSet<Transform>();
			foreach (GameObject go in Engine.SceneObjects())
			{
				Renderer r = go.renderer;
				if (!go.activeInHierarchy || r == null || !r.enabled)
					continue;
				Rect? rect = ScreenRect(go);
				if (rect != null && (rect.Value.xMax < 0 || rect.Value.yMax < 0 || rect.Value.x > Screen.width || rect.Value.y > Screen.height))
					continue;
				// A script's text drawn as one mesh per letter on its children (the game's bitmap texts): one line, the script's public string text.
				Transform parent = go.transform.parent;
				string scriptText = null;
				if (go.GetComponent<TextMesh>() == null && parent != null && parent.renderer == null)
				{
					foreach (Component c in parent.GetComponents<Component>())
					{
						System.Reflection.FieldInfo f = c.GetType().GetField("text");
						if (f != null && f.FieldType == typeof(string) && !(c is TextMesh))
						{
							scriptText = (string)f.GetValue(c);
							break;
						}
					}
				}
				if (scriptText != null)
				{
					if (!texts.Add(parent))
						continue;
					for (int i = 0; i < parent.childCount; i++)
					{
						Transform letter = parent.GetChild(i);
						Rect? other = letter.gameObject.activeInHierarchy && letter.renderer != null ? ScreenRect(letter.gameObject) : null;
						if (rect != null && other != null)
						{
							float x = Math.Min(rect.Value.x, other.Value.x), y = Math.Min(rect.Value.y, other.Value.y);
							rect = new Rect(x, y, Math.Max(rect.Value.xMax, other.Value.xMax) - x, Math.Max(rect.Value.yMax, other.Value.yMax) - y);
						}
					}
				}
				sb.Append("  ").Append((scriptText != null ? parent : go.transform).Path());
				if (rect != null)
					sb.Append(" [" + F(rect.Value.x) + " " + F(rect.Value.y) + " " + F(rect.Value.width) + " " + F(rect.Value.height) + "]");
				Vector3 euler = go.transform.eulerAngles;
				if (euler != Vector3.zero)
					sb.Append(" rot (" + F(euler.x) + ", " + F(euler.y) + ", " + F(euler.z) + ")");
				TextMesh text = go.GetComponent<TextMesh>();
				if (text != null)
					sb.Append(" \"" + text.text + "\"");
				else if (scriptText != null)
					sb.Append(" \"" + scriptText + "\"");
				sb.AppendLine();
			}
			foreach (GUIControl c in GUI.drawn)
				sb.AppendLine("  " + c.kind + " \"" + c.label + "\" [" + F(c.rect.x) + " " + F(c.rect.y) + " " + F(c.rect.width) + " " + F(c.rect.height) + "]" + (c.enabled ? "" : " disabled"));
			foreach (GameObject go in Engine.SceneObjects())
				foreach (AudioSource a in go.GetComponents<AudioSource>())
					if (a.isPlaying)
						sb.AppendLine("  playing " + go.transform.Path() + " \"" + a.clip.name + "\" volume " + a.volume.ToString("0.##", CultureInfo.InvariantCulture));
			return sb.ToString();
		}
	}
}
