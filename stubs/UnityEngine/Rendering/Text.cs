// Part of the stand-in of the Unity engine: 3D text, fonts and the text-size model that gives text its bounds.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8
	}

	public enum TextAlignment
	{
		Left = 0,
		Center = 1,
		Right = 2
	}

	// One glyph, in the Unity 4 shape: vert is the glyph's quad in font pixels relative to the pen on
	// the baseline (y up, height negative: the top edge and the way down), width the advance.
	public struct CharacterInfo
	{
		public int index;
		public Rect uv;
		public Rect vert;
		public float width;
		public int size;
		public FontStyle style;
		public bool flipped;
	}

	public sealed class Font : Object
	{
		CharacterInfo[] glyphs = new CharacterInfo[0];

		public Material material;

		public Font()
		{
		}

		public Font(string name)
		{
			this.name = name;
		}

		// A font with glyphs listed here (a bitmap font) knows only those; with none it is a dynamic
		// font that has every printable character, laid out by TextLayout's model.
		public CharacterInfo[] characterInfo
		{
			get { return glyphs; }
			set { glyphs = value ?? new CharacterInfo[0]; }
		}

		public bool HasCharacter(char c)
		{
			if (glyphs.Length == 0)
				return !char.IsControl(c);
			foreach (CharacterInfo g in glyphs)
				if (g.index == c)
					return true;
			return false;
		}

		public bool GetCharacterInfo(char ch, out CharacterInfo info)
		{
			return GetCharacterInfo(ch, out info, 0, FontStyle.Normal);
		}

		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size)
		{
			return GetCharacterInfo(ch, out info, size, FontStyle.Normal);
		}

		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
		{
			if (glyphs.Length > 0)
			{
				foreach (CharacterInfo g in glyphs)
					if (g.index == ch)
					{
						info = g;
						return true;
					}
				info = new CharacterInfo();
				return false;
			}
			if (char.IsControl(ch))
			{
				info = new CharacterInfo();
				return false;
			}
			info = TextLayout.Glyph(ch, size, style);
			return true;
		}

		// Glyph textures are not made here.
		public void RequestCharactersInTexture(string characters)
		{
		}

		public void RequestCharactersInTexture(string characters, int size)
		{
		}

		public void RequestCharactersInTexture(string characters, int size, FontStyle style)
		{
		}
	}

	public class TextMesh : Component
	{
		public string text = "";
		public Font font;
		public int fontSize;
		public FontStyle fontStyle = FontStyle.Normal;
		public float characterSize = 1f;
		public float lineSpacing = 1f;
		public TextAnchor anchor = TextAnchor.UpperLeft;
		public TextAlignment alignment = TextAlignment.Left;
		public float offsetZ;
		public float tabSize = 4f;
		public bool richText = true;
		public Color color = Color.white;
	}

	// The text-size model (nothing is drawn, but layout code and button hit tests read text bounds):
	//  - the size in font pixels is fontSize, or DefaultSize when fontSize is 0;
	//  - one font pixel is 0.1 * characterSize local units (Unity's TextMesh scale);
	//  - a dynamic font's glyph is size/2 pixels wide and size pixels tall, standing on the baseline;
	//    a bitmap font's glyphs use their own advances; a tab is tabSize spaces;
	//  - a line is size pixels tall and each further line adds lineSpacing * size;
	//  - lines split on '\n' and rich-text tags (<b>, <i>, <size=..>, <color=..>, ...) take no room;
	//  - the box of the widest line by all lines sits at the transform by the anchor (UpperLeft: the
	//    box's top-left corner at the position), in the XY plane at z = offsetZ, and the transform
	//    (scale, rotation) takes it to the world.
	internal static class TextLayout
	{
		internal const int DefaultSize = 13;
		internal const float UnitsPerPixel = 0.1f;

		internal static CharacterInfo Glyph(char ch, int size, FontStyle style)
		{
			int s = size > 0 ? size : DefaultSize;
			var info = new CharacterInfo();
			info.index = ch;
			info.size = size;
			info.style = style;
			info.width = s * 0.5f;
			info.vert = new Rect(0f, s, s * 0.5f, -s);
			info.uv = new Rect(0f, 0f, 1f, 1f);
			info.flipped = false;
			return info;
		}

		static readonly string[] tags = { "b", "i", "size", "color", "material", "quad" };

		static int TagLength(string text, int at)
		{
			int close = text.IndexOf('>', at);
			if (close < 0)
				return 0;
			string inner = text.Substring(at + 1, close - at - 1);
			if (inner.StartsWith("/"))
				inner = inner.Substring(1);
			int eq = inner.IndexOf('=');
			string tagName = eq >= 0 ? inner.Substring(0, eq) : inner;
			foreach (string t in tags)
				if (tagName == t)
					return close - at + 1;
			return 0;
		}

		internal static List<string> Lines(TextMesh mesh)
		{
			string text = mesh.text ?? "";
			var lines = new List<string>();
			var line = new StringBuilder();
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '\n')
				{
					lines.Add(line.ToString());
					line.Length = 0;
					continue;
				}
				if (c == '<' && mesh.richText)
				{
					int skip = TagLength(text, i);
					if (skip > 0)
					{
						i += skip - 1;
						continue;
					}
				}
				if (c != '\r')
					line.Append(c);
			}
			lines.Add(line.ToString());
			return lines;
		}

		static float Advance(Font font, char c, int size, FontStyle style)
		{
			CharacterInfo info;
			if (font != null)
				return font.GetCharacterInfo(c, out info, size, style) ? info.width : 0f;
			return char.IsControl(c) ? 0f : Glyph(c, size, style).width;
		}

		// The text's box in the object's local space; false for empty text.
		internal static bool LocalBox(TextMesh mesh, out Bounds box)
		{
			box = new Bounds(Vector3.zero, Vector3.zero);
			if (string.IsNullOrEmpty(mesh.text))
				return false;
			int size = mesh.fontSize > 0 ? mesh.fontSize : DefaultSize;
			float unit = UnitsPerPixel * mesh.characterSize;
			float widest = 0f;
			List<string> lines = Lines(mesh);
			foreach (string line in lines)
			{
				float w = 0f;
				foreach (char c in line)
					w += c == '\t' ? mesh.tabSize * Advance(mesh.font, ' ', mesh.fontSize, mesh.fontStyle) : Advance(mesh.font, c, mesh.fontSize, mesh.fontStyle);
				if (w > widest)
					widest = w;
			}
			float width = widest * unit;
			float height = size * (1f + (lines.Count - 1) * mesh.lineSpacing) * unit;
			int column = (int)mesh.anchor % 3, row = (int)mesh.anchor / 3;
			float left = column == 0 ? 0f : (column == 1 ? -width * 0.5f : -width);
			float top = row == 0 ? 0f : (row == 1 ? height * 0.5f : height);
			box = new Bounds(new Vector3(left + width * 0.5f, top - height * 0.5f, mesh.offsetZ), new Vector3(width, height, 0f));
			return true;
		}
	}
}
