// Part of the stand-in of the Unity engine: automatic GUI layout, as a simple column: each control takes the area's width and the next line down.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GUILayoutOption
	{
		internal enum Kind
		{
			Width,
			Height
		}

		internal readonly Kind kind;
		internal readonly float value;

		internal GUILayoutOption(Kind kind, float value)
		{
			this.kind = kind;
			this.value = value;
		}
	}

	public static class GUILayout
	{
		const float LineHeight = 20f;

		class Area
		{
			public float width;
			public float height;
			public float y;
			public bool fixedHeight;
		}

		static readonly List<Area> areas = new List<Area>();

		internal static void ResetAreas()
		{
			areas.Clear();
		}

		// Outside any area the layout fills the screen.
		static void EnsureRoot()
		{
			if (areas.Count == 0)
				areas.Add(new Area { width = Screen.width, height = Screen.height, fixedHeight = true });
		}

		static Area Current
		{
			get
			{
				EnsureRoot();
				return areas[areas.Count - 1];
			}
		}

		static float Option(GUILayoutOption[] options, GUILayoutOption.Kind kind, float otherwise)
		{
			if (options != null)
				foreach (GUILayoutOption o in options)
					if (o != null && o.kind == kind)
						return o.value;
			return otherwise;
		}

		// The rectangle of the next control, relative to the innermost area.
		static Rect NextRect(GUILayoutOption[] options)
		{
			Area a = Current;
			var r = new Rect(0f, a.y, Option(options, GUILayoutOption.Kind.Width, a.width), Option(options, GUILayoutOption.Kind.Height, LineHeight));
			a.y += r.height;
			return r;
		}

		public static GUILayoutOption Width(float width)
		{
			return new GUILayoutOption(GUILayoutOption.Kind.Width, width);
		}

		public static GUILayoutOption Height(float height)
		{
			return new GUILayoutOption(GUILayoutOption.Kind.Height, height);
		}

		public static void BeginArea(Rect screenRect)
		{
			EnsureRoot();
			GUI.PushGroup(screenRect);
			areas.Add(new Area { width = screenRect.width, height = screenRect.height, fixedHeight = true });
		}

		public static void EndArea()
		{
			if (areas.Count > 1)
			{
				areas.RemoveAt(areas.Count - 1);
				GUI.PopGroup();
			}
		}

		// The view is placed at the next line; its content is not scrolled, and the position comes back unchanged.
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
		{
			Area parent = Current;
			float width = Option(options, GUILayoutOption.Kind.Width, parent.width);
			float height = Option(options, GUILayoutOption.Kind.Height, -1f);
			GUI.PushGroup(new Rect(0f, parent.y, width, Math.Max(0f, height)));
			areas.Add(new Area { width = width, height = Math.Max(0f, height), fixedHeight = height >= 0f });
			return scrollPosition;
		}

		public static void EndScrollView()
		{
			if (areas.Count > 1)
			{
				Area view = areas[areas.Count - 1];
				areas.RemoveAt(areas.Count - 1);
				GUI.PopGroup();
				Current.y += view.fixedHeight ? view.height : view.y;
			}
		}

		public static void Box(string text, params GUILayoutOption[] options)
		{
			GUI.Box(NextRect(options), text);
		}

		public static void Box(string text, GUIStyle style, params GUILayoutOption[] options)
		{
			GUI.Box(NextRect(options), text, style);
		}
	}
}
