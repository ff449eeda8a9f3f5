/*
 * A bitmap font read from an AngelCode BMFont text file (.fnt). Each char line becomes a glyph quad in
 * font pixels, relative to the pen at the bottom of a line of height size: corners bottom-left,
 * bottom-right, top-right, top-left, with uvs in the same order (v up). Glyphs without an image (space)
 * have no quad. Kerning lines give the extra advance between two characters. The file is read on first
 * use, since a font on a prefab never wakes. With no file (the game's font art is missing) the blank
 * placeholder font in Resources/Fonts stands in.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

public class ImportFNT : MonoBehaviour {
	public TextAsset fntFile;
	public Material fontMaterial;
	
	public class FNTChar {
		public float xadvance;
		public Vector2[] uvs;
		public Vector3[] vertices;
	}
	
	private const string placeholderFont = "Fonts/Placeholder";
	
	private Dictionary<int, FNTChar> chars;
	private Dictionary<long, float> kerning;
	private TextAsset readFile;
	private float lineHeight;
	private FNTChar unknown;
	
	// Height of a line in font pixels, also the distance between lines.
	public float size {
		get {
			Read();
			return lineHeight;
		}
	}
	
	// Never null: a character the font lacks gets '?' (or an empty glyph).
	public FNTChar Get(char c)
	{
		Read();
		FNTChar glyph;
		if(chars.TryGetValue(c, out glyph))
		{
			return glyph;
		}
		return unknown;
	}
	
	public float GetKerning(char first, char second)
	{
		Read();
		float amount;
		if(kerning.TryGetValue(((long)first << 16) | second, out amount))
		{
			return amount;
		}
		return 0.0f;
	}
	
	void Read()
	{
		if(chars != null && readFile == fntFile)
		{
			return;
		}
		
		readFile = fntFile;
		chars = new Dictionary<int, FNTChar>();
		kerning = new Dictionary<long, float>();
		lineHeight = 0.0f;
		
		TextAsset file = fntFile;
		if(file == null)
		{
			file = Resources.Load(placeholderFont, typeof(TextAsset)) as TextAsset;
		}
		
		if(fontMaterial == null)
		{
			fontMaterial = new Material(Shader.Find("Unlit/Transparent"));
			fontMaterial.name = file != null ? file.name : "Font";
		}
		
		float scaleW = 1.0f;
		float scaleH = 1.0f;
		
		if(file != null)
		{
			foreach(string line in file.text.Split('\n'))
			{
				Dictionary<string, string> values = new Dictionary<string, string>();
				string tag = ParseLine(line, values);
				
				switch(tag)
				{
				case "info":
					if(lineHeight == 0.0f)
					{
						lineHeight = Number(values, "size");
					}
					break;
				case "common":
					lineHeight = Number(values, "lineHeight");
					scaleW = Mathf.Max(1.0f, Number(values, "scaleW"));
					scaleH = Mathf.Max(1.0f, Number(values, "scaleH"));
					break;
				case "char":
					chars[(int)Number(values, "id")] = MakeChar(values, scaleW, scaleH);
					break;
				case "kerning":
					kerning[((long)Number(values, "first") << 16) | (long)Number(values, "second")] = Number(values, "amount");
					break;
				}
			}
		}
		
		if(!chars.TryGetValue('?', out unknown))
		{
			unknown = new FNTChar();
		}
	}
	
	FNTChar MakeChar(Dictionary<string, string> values, float scaleW, float scaleH)
	{
		FNTChar glyph = new FNTChar();
		glyph.xadvance = Number(values, "xadvance");
		
		float width = Number(values, "width");
		float height = Number(values, "height");
		
		if(width > 0.0f && height > 0.0f)
		{
			float x = Number(values, "x");
			float y = Number(values, "y");
			float left = Number(values, "xoffset");
			float top = lineHeight - Number(values, "yoffset");
			
			glyph.vertices = new Vector3[]{
				new Vector3(left, top - height, 0.0f),
				new Vector3(left + width, top - height, 0.0f),
				new Vector3(left + width, top, 0.0f),
				new Vector3(left, top, 0.0f)};
			
			glyph.uvs = new Vector2[]{
				new Vector2(x/scaleW, 1.0f - (y + height)/scaleH),
				new Vector2((x + width)/scaleW, 1.0f - (y + height)/scaleH),
				new Vector2((x + width)/scaleW, 1.0f - y/scaleH),
				new Vector2(x/scaleW, 1.0f - y/scaleH)};
		}
		
		return glyph;
	}
	
	// Splits 'tag key=value key="quoted value" ...' and returns the tag.
	static string ParseLine(string line, Dictionary<string, string> values)
	{
		int i = 0;
		string tag = ReadWord(line, ref i);
		
		while(i < line.Length)
		{
			string key = ReadWord(line, ref i);
			if(i < line.Length && line[i] == '=')
			{
				i++;
				if(i < line.Length && line[i] == '"')
				{
					int end = line.IndexOf('"', i + 1);
					if(end < 0)
					{
						end = line.Length;
					}
					values[key] = line.Substring(i + 1, end - i - 1);
					i = end + 1;
				}
				else
				{
					values[key] = ReadWord(line, ref i);
				}
			}
			else if(key.Length == 0)
			{
				i++;
			}
		}
		
		return tag;
	}
	
	static string ReadWord(string line, ref int i)
	{
		while(i < line.Length && char.IsWhiteSpace(line[i]))
		{
			i++;
		}
		int start = i;
		while(i < line.Length && !char.IsWhiteSpace(line[i]) && line[i] != '=')
		{
			i++;
		}
		return line.Substring(start, i - start);
	}
	
	static float Number(Dictionary<string, string> values, string key)
	{
		string s;
		float f;
		if(values.TryGetValue(key, out s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
		{
			return f;
		}
		return 0.0f;
	}
}
