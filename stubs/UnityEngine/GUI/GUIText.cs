// Part of the stand-in of the Unity engine: the GUIText component, a plain holder of its settings (nothing is drawn).
using System;

namespace UnityEngine
{
	public class GUIText : Behaviour
	{
		public string text = "";
		public Font font;
		public Material material;
		public Color color = Color.white;
		public TextAnchor anchor;
		public TextAlignment alignment;
		public Vector2 pixelOffset;
		public int fontSize;
		public FontStyle fontStyle;
		public float lineSpacing = 1f;
		public float tabSize = 4f;
		public bool richText = true;
	}
}
