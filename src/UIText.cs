/*
 * HUD text (moves, score, counters, floating scores): the string drawn as one mesh on a child object,
 * laid out with the bitmap font (ImportFNT) read from the Resources path in font; each line is centred
 * on the object and the block of lines is centred vertically. One font pixel is pixelSize*scale
 * design pixels. Set text and call UpdateString, or call SetString; SetScale resizes (PopUIText's
 * jolt); ResetRenderers makes the child renderer afresh under the given name. Vertex colours are color.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIText : MonoBehaviour {
	public string text = "";
	public string font = "";
	public float pixelSize = 1.0f;
	public float scale = 1.0f;
	public Color color = Color.white;
	public Color restColor = Color.white;
	
	[SerializeField]
	private GameObject textObject;
	private ImportFNT fnt;
	private string fntPath;
	
	void Start () {
		UpdateString();
	}
	
	public void SetString(string s)
	{
		text = s;
		UpdateString();
	}
	
	public void SetScale(float s)
	{
		scale = s;
		UpdateString();
	}
	
	public void ResetRenderers(string rendererName)
	{
		if(textObject != null)
		{
			Destroy(textObject);
		}
		
		MakeRenderer(rendererName);
		UpdateString();
	}
	
	void MakeRenderer(string rendererName)
	{
		textObject = new GameObject(rendererName, typeof(MeshFilter), typeof(MeshRenderer));
		textObject.layer = gameObject.layer;
		textObject.transform.parent = transform;
		textObject.transform.localPosition = Vector3.zero;
		textObject.transform.localRotation = Quaternion.identity;
		textObject.transform.localScale = Vector3.one;
	}
	
	public void UpdateString()
	{
		if(fnt == null)
		{
			fnt = GetComponent<ImportFNT>();
			if(fnt == null)
			{
				fnt = gameObject.AddComponent<ImportFNT>();
			}
			fntPath = null;
		}
		
		// A font whose file is missing is left without one, so it reads the placeholder.
		if(fntPath != font)
		{
			fntPath = font;
			fnt.fntFile = Resources.Load(font, typeof(TextAsset)) as TextAsset;
		}
		
		if(textObject == null)
		{
			MakeRenderer("text");
		}
		
		string s = text ?? "";
		string[] lines = s.Split('\n');
		float unit = pixelSize*scale*UI.GetScale()*UI.GetUIScale();
		float lineHeight = fnt.size;
		float y = lineHeight*lines.Length*0.5f;
		
		List<Vector3> verts = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		List<int> triangles = new List<int>();
		
		for(int l = 0; l<lines.Length; l++)
		{
			string line = lines[l].TrimEnd('\r');
			y -= lineHeight;
			
			float width = 0.0f;
			for(int i = 0; i<line.Length; i++)
			{
				width += fnt.Get(line[i]).xadvance;
				if(i < line.Length-1)
				{
					width += fnt.GetKerning(line[i], line[i+1]);
				}
			}
			
			float x = -width*0.5f;
			for(int i = 0; i<line.Length; i++)
			{
				ImportFNT.FNTChar glyph = fnt.Get(line[i]);
				
				if(glyph.uvs != null)
				{
					int first = verts.Count;
					for(int k = 0; k<4; k++)
					{
						verts.Add((glyph.vertices[k] + new Vector3(x, y, 0.0f))*unit);
						uvs.Add(glyph.uvs[k]);
					}
					triangles.AddRange(new int[]{first, first+3, first+2, first+1, first, first+2});
				}
				
				x += glyph.xadvance;
				if(i < line.Length-1)
				{
					x += fnt.GetKerning(line[i], line[i+1]);
				}
			}
		}
		
		Color[] colours = new Color[verts.Count];
		for(int i = 0; i<colours.Length; i++)
		{
			colours[i] = color;
		}
		
		Mesh mesh = textObject.GetComponent<MeshFilter>().mesh;
		mesh.Clear();
		mesh.vertices = verts.ToArray();
		mesh.uv = uvs.ToArray();
		mesh.colors = colours;
		mesh.triangles = triangles.ToArray();
		mesh.RecalculateBounds();
		
		textObject.renderer.sharedMaterial = fnt.fontMaterial;
	}
}
