// Part of the stand-in of the Unity engine: cameras and their real projection between world, viewport and screen.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	// The camera sits at transform.position, looks along transform.forward with transform.up as up
	// (its scale plays no part). Screen points are in pixels from the bottom-left of the screen, with
	// z the distance in front of the camera along its forward axis; viewport points are 0..1 over the
	// camera's rect.
	public class Camera : Behaviour
	{
		// Orthographic by default here: the game is a 2D game drawn by orthographic cameras.
		public bool orthographic = true;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float depth;
		public Color backgroundColor = new Color(49f / 255f, 77f / 255f, 121f / 255f, 5f / 255f);
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public int cullingMask = -1;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);

		float fixedAspect;
		bool aspectSet;

		public static Camera current
		{
			get { return null; }
		}

		public bool isOrthoGraphic
		{
			get { return orthographic; }
			set { orthographic = value; }
		}

		// Width over height of the camera's pixel rect unless set; ResetAspect goes back to that.
		public float aspect
		{
			get
			{
				if (aspectSet)
					return fixedAspect;
				Rect r = pixelRect;
				return r.height == 0f ? 1f : r.width / r.height;
			}
			set
			{
				fixedAspect = value;
				aspectSet = true;
			}
		}

		public void ResetAspect()
		{
			aspectSet = false;
		}

		// The camera's rect in screen pixels.
		public Rect pixelRect
		{
			get
			{
				float w = Screen.width, h = Screen.height;
				float x0 = Mathf.Clamp01(rect.x), y0 = Mathf.Clamp01(rect.y);
				float x1 = Mathf.Clamp01(rect.x + rect.width), y1 = Mathf.Clamp01(rect.y + rect.height);
				return new Rect(x0 * w, y0 * h, (x1 - x0) * w, (y1 - y0) * h);
			}
			set
			{
				float w = Screen.width, h = Screen.height;
				rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
			}
		}

		public float pixelWidth
		{
			get { return pixelRect.width; }
		}

		public float pixelHeight
		{
			get { return pixelRect.height; }
		}

		// ---- finding cameras ----

		static List<Camera> Enabled()
		{
			var found = new List<Camera>();
			foreach (Object o in FindObjectsOfType(typeof(Camera)))
			{
				var c = (Camera)o;
				if (c.enabled)
					found.Add(c);
			}
			return found;
		}

		// The first enabled camera in an active object tagged "MainCamera"; null when there is none.
		public static Camera main
		{
			get
			{
				foreach (Camera c in Enabled())
					if (c.gameObject.CompareTag("MainCamera"))
						return c;
				return null;
			}
		}

		// The enabled cameras in active objects, by depth (ties in scene order).
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> cameras = Enabled();
				var ordered = new List<KeyValuePair<int, Camera>>();
				for (int i = 0; i < cameras.Count; i++)
					ordered.Add(new KeyValuePair<int, Camera>(i, cameras[i]));
				ordered.Sort((a, b) => a.Value.depth != b.Value.depth ? a.Value.depth.CompareTo(b.Value.depth) : a.Key.CompareTo(b.Key));
				var result = new Camera[ordered.Count];
				for (int i = 0; i < result.Length; i++)
					result[i] = ordered[i].Value;
				return result;
			}
		}

		public static int allCamerasCount
		{
			get { return Enabled().Count; }
		}

		// ---- projection ----

		// Half the view's width and height at distance z in front of the camera.
		void HalfExtents(float z, out float halfWidth, out float halfHeight)
		{
			if (orthographic)
				halfHeight = orthographicSize;
			else
				halfHeight = z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			halfWidth = halfHeight * aspect;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
			float halfWidth, halfHeight;
			HalfExtents(local.z, out halfWidth, out halfHeight);
			return new Vector3(0.5f + 0.5f * local.x / halfWidth, 0.5f + 0.5f * local.y / halfHeight, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float halfWidth, halfHeight;
			HalfExtents(position.z, out halfWidth, out halfHeight);
			var local = new Vector3((position.x * 2f - 1f) * halfWidth, (position.y * 2f - 1f) * halfHeight, position.z);
			Transform t = transform;
			return t.position + t.rotation * local;
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}
	}
}
