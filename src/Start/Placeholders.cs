/*
 * What the scene files would hold where the art is missing: blank quads, meshes, materials, textures,
 * clips and fonts. Fill() gives every null serialized field of a script such a placeholder, the way the
 * scene would have wired it, so a builder writes by hand only what the code needs in a shape.
 * Each field's placeholder is a child named after the field, set on a grid cell of its own, so that
 * buttons one screen shows together never overlap and a tap by name hits that one alone.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Placeholders {

	// The UI camera shows 100 pixels per world unit: 640x1136 pixels are 6.4x11.36 units.
	public const float orthographicSize = 5.68f;
	const int columns = 6;
	const int rows = 11;

	static readonly Dictionary<Transform, int> usedCells = new Dictionary<Transform, int>();

	static Mesh quad;
	static Material material;

	public static Mesh QuadMesh {
		get {
			if (quad == null)
				quad = Mesh.Quad(0.8f, 0.4f);
			return quad;
		}
	}

	public static Material BlankMaterial {
		get {
			if (material == null)
				material = new Material(Shader.Find("Unlit/Transparent"));
			return material;
		}
	}

	public static GameObject MainCamera(string name, float depth) {
		GameObject go = new GameObject(name, typeof(Camera));
		go.tag = "MainCamera";
		go.transform.position = new Vector3(0, 0, -10);
		Camera cam = go.camera;
		cam.orthographic = true;
		cam.orthographicSize = orthographicSize;
		cam.depth = depth;
		cam.farClipPlane = 15;
		return go;
	}

	// A blank quad on the next free grid cell of its parent.
	public static GameObject Quad(string name, Transform parent) {
		GameObject go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
		go.GetComponent<MeshFilter>().sharedMesh = QuadMesh;
		go.renderer.sharedMaterial = BlankMaterial;
		if (parent != null) {
			go.transform.parent = parent;
			go.transform.position = NextCell(parent);
		}
		return go;
	}

	static Vector3 NextCell(Transform parent) {
		int used;
		usedCells.TryGetValue(parent, out used);
		usedCells[parent] = used + 1;
		int cell = used % (columns * rows);
		float x = -2.5f + cell % columns;
		float y = 5.0f - cell / columns;
		return new Vector3(x, y, parent.position.z - 0.01f);
	}

	// A prefab: built out of the scene, copied by Instantiate.
	public static GameObject Prefab(string name, params Type[] scripts) {
		GameObject go = Quad(name, null);
		foreach (Type t in scripts)
			Add(go, t);
		return FrameDriver.MakePrefab(go);
	}

	public static T Add<T>(GameObject go) where T : Component {
		return (T)Add(go, typeof(T));
	}

	public static Component Add(GameObject go, Type type) {
		Component c = go.AddComponent(type);
		Fill(c);
		return c;
	}

	// The fields the scene file would hold for a script: its serialized fields, its base classes' too.
	public static IEnumerable<FieldInfo> SerializedFields(Component c) {
		for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
				if (!f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized
					&& (f.IsPublic || f.GetCustomAttributes(typeof(SerializeField), true).Length > 0))
					yield return f;
			}
		}
	}

	// Gives each null field of an engine type a placeholder; the game's own scripts stay for the builder to wire.
	public static void Fill(Component c) {
		foreach (FieldInfo f in SerializedFields(c)) {
			object value = f.GetValue(c);
			if (value is Object && (Object)value != null)
				continue;
			Object made = Make(f.FieldType, f.Name, c.transform);
			if (made != null)
				f.SetValue(c, made);
		}
	}

	public static Object Make(Type type, string name, Transform owner) {
		if (type == typeof(GameObject))
			return Quad(name, owner);
		if (type == typeof(Transform))
			return Quad(name, owner).transform;
		if (type == typeof(Renderer) || type == typeof(MeshRenderer))
			return Quad(name, owner).renderer;
		if (type == typeof(MeshFilter))
			return Quad(name, owner).GetComponent<MeshFilter>();
		if (type == typeof(TextMesh)) {
			GameObject go = new GameObject(name, typeof(MeshRenderer), typeof(TextMesh));
			go.transform.parent = owner;
			go.transform.position = NextCell(owner);
			go.GetComponent<TextMesh>().font = new Font();
			return go.GetComponent<TextMesh>();
		}
		if (type == typeof(AudioSource)) {
			GameObject go = new GameObject(name, typeof(AudioSource));
			go.transform.parent = owner;
			return go.audio;
		}
		if (type == typeof(Mesh))
			return QuadMesh;
		if (type == typeof(Material))
			return new Material(BlankMaterial);
		if (type == typeof(Texture) || type == typeof(Texture2D)) {
			Texture2D texture = new Texture2D(2, 2);
			texture.name = name;
			return texture;
		}
		if (type == typeof(AudioClip))
			return AudioClip.Create(name, 44100, 1, 44100, false);
		if (type == typeof(Font))
			return new Font();
		if (type == typeof(Object))
			return Prefab(name);
		return null;
	}
}
