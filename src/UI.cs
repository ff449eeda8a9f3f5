/*
 * Screen helpers for the UI: button hit tests against the mouse, the design scale of the 640x1136
 * layout, conversions between screen pixels (origin bottom left, like Input.mousePosition) and world
 * space through the main camera, and edits of the vertices and vertex colours of UI meshes.
 */
using UnityEngine;

public static class UI {
	
	// Button release bounce: scale = 1 - amplitude*cos(frequency*t)*exp(-t^2/lambda^2). Buttons are
	// pressed to 0.8, so the amplitude 0.2 starts the bounce where the press left off; the envelope
	// has died out (exp(-25)) when callers snap the scale back to one at 1.25 s = 5*lambda.
	public const float bounceBack_frequency = 20f;
	public const float bounceBack_amplitude = 0.2f;
	public const float bounceBack_lambda = 0.25f;
	
	private static Camera uiCamera;
	
	public static Camera MainCamera {
		get {
			if (uiCamera == null)
				return Camera.main;
			return uiCamera;
		}
	}
	
	public static void SetupCamera() {
		uiCamera = Camera.main;
	}
	
	/// <summary>
	/// Device pixels per pixel of the 640x1136 design, fitting both sides whatever the orientation.
	/// </summary>
	public static float GetUIScale() {
		float shortSide = Mathf.Min(Screen.width, Screen.height);
		float longSide = Mathf.Max(Screen.width, Screen.height);
		return Mathf.Min(shortSide / 640f, longSide / 1136f);
	}
	
	/// <summary>
	/// World units per screen pixel of the main camera.
	/// </summary>
	public static float GetScale() {
		return MainCamera.orthographicSize * 2f / Screen.height;
	}
	
	/// <summary>
	/// Screen pixel to world point; the pixel's z is the world z.
	/// </summary>
	public static Vector3 PixelToWorld(Vector3 pixel) {
		Camera cam = MainCamera;
		Vector3 world = cam.ScreenToWorldPoint(new Vector3(pixel.x, pixel.y, pixel.z - cam.transform.position.z));
		world.z = pixel.z;
		return world;
	}
	
	/// <summary>
	/// World point to screen pixel; the world z is kept as the pixel's z.
	/// </summary>
	public static Vector3 WorldToPixel(Vector3 world) {
		Vector3 pixel = MainCamera.WorldToScreenPoint(world);
		pixel.z = world.z;
		return pixel;
	}
	
	public static bool IsMouseOverButton(Renderer obj) {
		return ButtonManager.IsMouseOverButton(obj);
	}
	
	public static bool IsMouseOverButton(Renderer obj, int margin) {
		return IsMouseOverButton(obj, margin, 1f);
	}
	
	/// <summary>
	/// The renderer's screen rectangle, grown by margin pixels on each side and then scaled about its
	/// centre, holds the mouse.
	/// </summary>
	public static bool IsMouseOverButton(Renderer obj, int margin, float scale) {
		if (obj == null)
			return false;
		
		// The same camera as the one-argument test, so a press and its release agree.
		Vector3 min = Camera.main.WorldToScreenPoint(obj.bounds.min);
		Vector3 max = Camera.main.WorldToScreenPoint(obj.bounds.max);
		
		Vector2 centre = new Vector2((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f);
		Vector2 halfSize = new Vector2((Mathf.Abs(max.x - min.x) * 0.5f + margin) * scale, (Mathf.Abs(max.y - min.y) * 0.5f + margin) * scale);
		
		return IsMouseInBox(centre, halfSize);
	}
	
	/// <summary>
	/// A box of size pixels centred offset pixels from the transform's screen position, grown by
	/// margin pixels on each side, holds the mouse.
	/// </summary>
	public static bool IsMouseOverButton(Transform obj, int margin, Vector2 size, Vector3 offset) {
		if (obj == null)
			return false;
		
		Vector3 screenPos = Camera.main.WorldToScreenPoint(obj.position) + offset;
		
		Vector2 centre = new Vector2(screenPos.x, screenPos.y);
		Vector2 halfSize = new Vector2(size.x * 0.5f + margin, size.y * 0.5f + margin);
		
		return IsMouseInBox(centre, halfSize);
	}
	
	private static bool IsMouseInBox(Vector2 centre, Vector2 halfSize) {
		Vector3 mouse = Input.mousePosition;
		return mouse.x > centre.x - halfSize.x && mouse.x < centre.x + halfSize.x
			&& mouse.y > centre.y - halfSize.y && mouse.y < centre.y + halfSize.y;
	}
	
	/// <summary>
	/// Multiplies the vertices of the mesh on this transform only (not its localScale, not its children).
	/// </summary>
	public static void VertexScale(Transform t, float x, float y, float z) {
		MeshFilter meshFilter = t.GetComponent<MeshFilter>();
		if (meshFilter == null || meshFilter.sharedMesh == null)
			return;
		
		Mesh mesh = meshFilter.mesh;
		Vector3[] vertices = mesh.vertices;
		for (int i = 0; i < vertices.Length; i++) {
			vertices[i] = new Vector3(vertices[i].x * x, vertices[i].y * y, vertices[i].z * z);
		}
		mesh.vertices = vertices;
		mesh.RecalculateBounds();
	}
	
	public static void VertexScale(Transform t, Vector3 scale) {
		VertexScale(t, scale.x, scale.y, scale.z);
	}
	
	public static void SetText(BitmapText bitmapText, string text) {
		bitmapText.text = text;
		bitmapText.RebuildText();
	}
	
	public static void SetText(TextMesh textMesh, string text) {
		textMesh.text = text;
	}
	
	/// <summary>
	/// Sets the alpha of every vertex colour of this transform's mesh, keeping the colour; a mesh
	/// without vertex colours gets white ones.
	/// </summary>
	public static void SetVertexAlpha(Transform t, float alpha) {
		MeshFilter meshFilter = t.GetComponent<MeshFilter>();
		if (meshFilter == null || meshFilter.sharedMesh == null)
			return;
		
		Mesh mesh = meshFilter.mesh;
		Color[] colours = mesh.colors;
		if (colours.Length != mesh.vertexCount) {
			colours = new Color[mesh.vertexCount];
			for (int i = 0; i < colours.Length; i++) {
				colours[i] = Color.white;
			}
		}
		for (int i = 0; i < colours.Length; i++) {
			colours[i].a = alpha;
		}
		mesh.colors = colours;
	}
	
	public static void ChildrenSetVertexAlpha(Transform t, float alpha) {
		for (int i = 0; i < t.childCount; i++) {
			SetVertexAlpha(t.GetChild(i), alpha);
		}
	}
	
	public static void RecursiveSetVertexAlpha(Transform t, float alpha) {
		SetVertexAlpha(t, alpha);
		for (int i = 0; i < t.childCount; i++) {
			RecursiveSetVertexAlpha(t.GetChild(i), alpha);
		}
	}
	
	public static void RecursiveMarkDynamic(Transform t) {
		MeshFilter meshFilter = t.GetComponent<MeshFilter>();
		if (meshFilter != null && meshFilter.sharedMesh != null)
			meshFilter.mesh.MarkDynamic();
		for (int i = 0; i < t.childCount; i++) {
			RecursiveMarkDynamic(t.GetChild(i));
		}
	}
}
