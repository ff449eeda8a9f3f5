// Part of the stand-in of the Unity engine: GUI styles, skins, contents and rectangle offsets, held as data (nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public class RectOffset
	{
		public int left;
		public int right;
		public int top;
		public int bottom;

		public RectOffset()
		{
		}

		public RectOffset(int left, int right, int top, int bottom)
		{
			this.left = left;
			this.right = right;
			this.top = top;
			this.bottom = bottom;
		}

		public int horizontal
		{
			get { return left + right; }
		}

		public int vertical
		{
			get { return top + bottom; }
		}

		public Rect Add(Rect rect)
		{
			return new Rect(rect.x - left, rect.y - top, rect.width + horizontal, rect.height + vertical);
		}

		public Rect Remove(Rect rect)
		{
			return new Rect(rect.x + left, rect.y + top, rect.width - horizontal, rect.height - vertical);
		}

		internal RectOffset Copy()
		{
			return new RectOffset(left, right, top, bottom);
		}

		public override string ToString()
		{
			return "RectOffset (l:" + left + " r:" + right + " t:" + top + " b:" + bottom + ")";
		}
	}

	[Serializable]
	public class GUIStyleState
	{
		public Texture2D background;
		public Color textColor = Color.black;

		internal GUIStyleState Copy()
		{
			return new GUIStyleState { background = background, textColor = textColor };
		}
	}

	[Serializable]
	public class GUIContent
	{
		public string text = "";
		public Texture image;
		public string tooltip = "";

		public static GUIContent none
		{
			// This stub builds a new empty content on each read, so a change made to one does not
			// carry over, unlike Unity, where none is one shared instance.
			get { return new GUIContent(""); }
		}

		public GUIContent()
		{
		}

		public GUIContent(string text)
		{
			this.text = text;
		}

		public GUIContent(Texture image)
		{
			this.image = image;
		}

		public GUIContent(string text, Texture image)
		{
			this.text = text;
			this.image = image;
		}

		public GUIContent(string text, string tooltip)
		{
			this.text = text;
			this.tooltip = tooltip;
		}

		public GUIContent(Texture image, string tooltip)
		{
			this.image = image;
			this.tooltip = tooltip;
		}

		public GUIContent(string text, Texture image, string tooltip)
		{
			this.text = text;
			this.image = image;
			this.tooltip = tooltip;
		}

		public GUIContent(GUIContent src)
		{
			// A null source leaves an empty content here, unlike Unity, which reads the source's
			// fields and so throws on null.
			if (src == null)
				return;
			text = src.text;
			image = src.image;
			tooltip = src.tooltip;
		}
	}

	[Serializable]
	public class GUIStyle
	{
		const float CharWidth = 7f;
		const float LineHeight = 20f;
		static GUIStyle noStyle;

		public string name = "";
		public GUIStyleState normal = new GUIStyleState();
		public GUIStyleState hover = new GUIStyleState();
		public GUIStyleState active = new GUIStyleState();
		public GUIStyleState focused = new GUIStyleState();
		public GUIStyleState onNormal = new GUIStyleState();
		public GUIStyleState onHover = new GUIStyleState();
		public GUIStyleState onActive = new GUIStyleState();
		public GUIStyleState onFocused = new GUIStyleState();
		public RectOffset border = new RectOffset();
		public RectOffset margin = new RectOffset();
		public RectOffset padding = new RectOffset();
		public RectOffset overflow = new RectOffset();
		public Font font;
		public int fontSize;
		public FontStyle fontStyle;
		public TextAnchor alignment;
		public bool wordWrap;
		public bool richText = true;
		public float fixedWidth;
		public float fixedHeight;
		public bool stretchWidth = true;
		public bool stretchHeight;
		public Vector2 contentOffset;

		public static GUIStyle none
		{
			get
			{
				if (noStyle == null)
					noStyle = new GUIStyle { name = "none" };
				return noStyle;
			}
		}

		public GUIStyle()
		{
		}

		public GUIStyle(GUIStyle other)
		{
			if (other == null)
				return;
			name = other.name;
			normal = other.normal.Copy();
			hover = other.hover.Copy();
			active = other.active.Copy();
			focused = other.focused.Copy();
			onNormal = other.onNormal.Copy();
			onHover = other.onHover.Copy();
			onActive = other.onActive.Copy();
			onFocused = other.onFocused.Copy();
			border = other.border.Copy();
			margin = other.margin.Copy();
			padding = other.padding.Copy();
			overflow = other.overflow.Copy();
			font = other.font;
			fontSize = other.fontSize;
			fontStyle = other.fontStyle;
			alignment = other.alignment;
			wordWrap = other.wordWrap;
			richText = other.richText;
			fixedWidth = other.fixedWidth;
			fixedHeight = other.fixedHeight;
			stretchWidth = other.stretchWidth;
			stretchHeight = other.stretchHeight;
			contentOffset = other.contentOffset;
		}

		// A simple text model: 7 pixels a character and 20 a line, plus the image and the padding; fixed sizes win.
		public Vector2 CalcSize(GUIContent content)
		{
			// The style's font, fontSize, fontStyle and wordWrap play no part in this size, unlike
			// Unity, which measures the text with the font.
			float w = 0f, h = 0f;
			if (content != null)
			{
				if (!string.IsNullOrEmpty(content.text))
				{
					string[] lines = content.text.Split('\n');
					foreach (string line in lines)
						w = Math.Max(w, line.Length * CharWidth);
					h = lines.Length * LineHeight;
				}
				if (content.image != null)
				{
					w += content.image.width;
					h = Math.Max(h, content.image.height);
				}
			}
			if (h == 0f)
				h = LineHeight;
			w += padding.horizontal;
			h += padding.vertical;
			if (fixedWidth > 0f)
				w = fixedWidth;
			if (fixedHeight > 0f)
				h = fixedHeight;
			return new Vector2(w, h);
		}

		public override string ToString()
		{
			return "GUIStyle '" + name + "'";
		}
	}

	public sealed class GUISkin : Object
	{
		public Font font;
		public GUIStyle box = Named("box");
		public GUIStyle button = Named("button");
		public GUIStyle toggle = Named("toggle");
		public GUIStyle label = Named("label");
		public GUIStyle textField = Named("textfield");
		public GUIStyle textArea = Named("textarea");
		public GUIStyle window = Named("window");
		public GUIStyle horizontalSlider = Named("horizontalslider");
		public GUIStyle horizontalSliderThumb = Named("horizontalsliderthumb");
		public GUIStyle verticalSlider = Named("verticalslider");
		public GUIStyle verticalSliderThumb = Named("verticalsliderthumb");
		public GUIStyle scrollView = Named("scrollview");
		public GUIStyle[] customStyles = new GUIStyle[0];

		static GUIStyle Named(string name)
		{
			return new GUIStyle { name = name };
		}

		IEnumerable<GUIStyle> Styles()
		{
			yield return box;
			yield return button;
			yield return toggle;
			yield return label;
			yield return textField;
			yield return textArea;
			yield return window;
			yield return horizontalSlider;
			yield return horizontalSliderThumb;
			yield return verticalSlider;
			yield return verticalSliderThumb;
			yield return scrollView;
			if (customStyles != null)
				foreach (GUIStyle s in customStyles)
					yield return s;
		}

		// The style of that name (ignoring case), or null.
		public GUIStyle FindStyle(string styleName)
		{
			// Only the twelve built-in styles above and customStyles are searched, so names from
			// the rest of Unity's skin, such as the scrollbar styles, give null here.
			foreach (GUIStyle s in Styles())
				if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase))
					return s;
			return null;
		}

		// As FindStyle, but a missing style is reported and answered with GUIStyle.none.
		public GUIStyle GetStyle(string styleName)
		{
			GUIStyle s = FindStyle(styleName);
			if (s != null)
				return s;
			Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
			return GUIStyle.none;
		}
	}
}
