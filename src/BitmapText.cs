/*
 * Lays out a string as one quad mesh per drawable character, each on its own child object cloned
 * from meshSeed, using the font's glyph advances and kerning. RebuildText first measures every
 * line's width, then walks the text again placing quads so that each line is centred on local x =
 * 0, bends the vertices with the warp list and gathers the overall bounds into extents. When the
 * text length changes or a full rebuild is asked for, the old children are destroyed and new ones
 * are made; otherwise the existing meshes are rewritten in place. Start sets the scale factors
 * before the first full rebuild, and OnValidate repeats the rebuild when inspector values change
 * during play.
 */
using UnityEngine;

public class BitmapText : MonoBehaviour {
	public ImportFNT font;
	public Warp[] warp;
	public Object meshSeed;
	public bool correctYPos;
	public bool autoWrap;
	
	private GameObject[] meshes;
	private int stringLength;
	
	public string text = "Hello World";
	public float characterSize = 1.0f;
	public float lineSpacing = 1.0f;
	public float characterSpacing = 1.0f;
	public Color color = Color.white;
	
	private float uiScale = 1.0f;
	private float uiScale2 = 1.0f;
	
	private Vector2 extents = Vector2.zero;
	
	// Use this for initialization
	void Start () {
		// Outside the editor RebuildText replaces uiScale with UI.GetScale() alone, which is why
		// uiScale2 is multiplied separately into every size term.
		uiScale = UI.GetScale()*UI.GetUIScale();
		uiScale2 = UI.GetUIScale();
		RebuildText(true);
		
		if(gameObject.GetComponent<AutoWrap>() && autoWrap)
		{
			gameObject.GetComponent<AutoWrap>().Apply(false);
		}
	}
	
	void OnEnable () {
		if(autoWrap && gameObject.GetComponent<AutoWrap>())
		{
			gameObject.GetComponent<AutoWrap>().Apply(false);
		}
	}
	
	public void RebuildText(bool isFullRebuild = false)
	{
		// meshes is indexed by character position, so a length change forces a full rebuild;
		// setting isFullRebuild makes the later steps create new meshes instead of reading
		// meshes[i].
		if(stringLength != text.Length || isFullRebuild)
		{
			isFullRebuild = true;
			DestroyMeshes();
		}
		
		if(font == null)
		{
			Debug.LogWarning("No Bitmap font specified!");
			return;
		}
		
		if(!Application.isEditor)
		{
			uiScale = UI.GetScale();
		}
		
		int lineCount = 1;
		for(int i = 0; i<text.Length; i++)
		{
			if(text[i] == '\n')
			{
				lineCount++;
			}
		}
		
		// Width of each line, used to centre it horizontally.
		float[] lineWidths = new float[lineCount];
		int line = 0;
		
		for(int i = 0; i<text.Length; i++)
		{
			if(text[i] == '\n')
			{
				line++;
			}
			else
			{
				ImportFNT.FNTChar glyph = font.Get(text[i]);
				// Each line's width is its scaled advances plus kerning with the next character,
				// and that pair can include a following newline.
				lineWidths[line] += glyph.xadvance*uiScale*characterSize*characterSpacing*uiScale2;
				
				if(i < text.Length-1)
				{
					lineWidths[line] += font.GetKerning(text[i], text[i+1])*uiScale*characterSize*uiScale2;
				}
			}
		}
		
		float minX = 0.0f;
		float maxX = 0.0f;
		float minY = 0.0f;
		float maxY = 0.0f;
		
		line = 0;
		float x = -lineWidths[line]/2.0f;
		float y = -font.size*characterSize*uiScale*lineSpacing*uiScale2;
		
		// With h = font.size*characterSize*uiScale*uiScale2, this centres the block vertically as
		// y = h*0.5 + h*lineSpacing*(lineCount-1)*0.5; for example, 3 lines with lineSpacing 1 and
		// h = 10 give y = 15.
		if(correctYPos)
		{
			y = font.size*characterSize*uiScale*uiScale2*0.5f + font.size*characterSize*uiScale*lineSpacing*(lineCount-1)*0.5f*uiScale2;
		}
		
		for(int i = 0; i<text.Length; i++)
		{
			if(text[i] == '\n')
			{
				y -= font.size*characterSize*uiScale*lineSpacing*uiScale2;
				line++;
				x = -lineWidths[line]/2.0f;
				continue;
			}
			
			ImportFNT.FNTChar glyph = font.Get(text[i]);
			
			// A glyph with no UVs gets no mesh, so meshes[i] stays null at that index, and x is
			// not advanced for it here.
			if(glyph.uvs == null)
			{
				continue;
			}
			
			Vector2[] uvs = glyph.uvs;
			Vector3[] verts = new Vector3[4];
			Color[] colours = new Color[4];
			// Two triangles share the diagonal between vertices 0 and 2.
			int[] triangles = new int[]{0, 3, 2, 1, 0, 2};
			
			for(int k = 0; k<verts.Length; k++)
			{
				verts[k] = new Vector3(glyph.vertices[k].x, glyph.vertices[k].y, glyph.vertices[k].z)*uiScale*characterSize*uiScale2;
				verts[k] += new Vector3(x, y, 0.0f);
				colours[k] = color;
				
				for(int w = 0; w<warp.Length; w++)
				{
					if(warp[w].wavelength != 0.0f)
					{
						// Phase is converted from degrees to radians, and the wave depends on the
						// vertex x so it ripples along the text; each warp adds to the previous
						// ones, and a zero wavelength is skipped to avoid dividing by zero.
						float wave = Mathf.Sin(verts[k].x/warp[w].wavelength + warp[w].phase/180.0f*Mathf.PI);
						
						switch(warp[w].warpType)
						{
						case WarpType.VerticalDisplacement:
							verts[k].y += warp[w].amplitude*wave;
							break;
						case WarpType.VerticalStretch:
							float stretch = warp[w].amplitude*0.5f*wave;
							// Bottom vertices move down, top vertices move up.
							verts[k].y += (k < 2) ? -stretch : stretch;
							break;
						case WarpType.VerticalStretchClamp:
							// Only the positive half of the wave counts, and raising it to the
							// 10th power makes the peaks sharp (0.5 becomes about 0.001); the sign
							// is the reverse of VerticalStretch, so a positive amplitude pulls the
							// top and bottom together.
							float clampedStretch = -warp[w].amplitude*0.5f*Mathf.Pow(Mathf.Clamp01(wave), 10.0f);
							verts[k].y += (k < 2) ? -clampedStretch : clampedStretch;
							break;
						}
					}
				}
			}
			
			Mesh mesh;
			
			if(isFullRebuild)
			{
				mesh = new Mesh();
				mesh.MarkDynamic();
			}
			else
			{
				// An in-place rebuild reuses the mesh that the last full rebuild made for the same
				// index.
				mesh = meshes[i].GetComponent<MeshFilter>().mesh;
			}
			
			mesh.vertices = verts;
			mesh.uv = uvs;
			mesh.triangles = triangles;
			mesh.colors = colours;
			mesh.RecalculateBounds();
			
			x += glyph.xadvance*uiScale*characterSize*characterSpacing*uiScale2;
			
			if(i < text.Length-1)
			{
				x += font.GetKerning(text[i], text[i+1])*uiScale*characterSize*uiScale2;
			}
			
			// If the first character is a newline or has no UVs, the bounds start from zero, so
			// extents then also include the local origin.
			if(i == 0)
			{
				minX = mesh.bounds.min.x;
				minY = mesh.bounds.min.y;
				maxX = mesh.bounds.max.x;
				maxY = mesh.bounds.max.y;
			}
			else
			{
				minX = Mathf.Min(mesh.bounds.min.x, minX);
				minY = Mathf.Min(mesh.bounds.min.y, minY);
				maxX = Mathf.Max(mesh.bounds.max.x, maxX);
				maxY = Mathf.Max(mesh.bounds.max.y, maxY);
			}
			
			if(isFullRebuild)
			{
				// Glyph vertices already carry their position, so each clone is parented at the
				// local origin with the font material applied.
				GameObject charObject = Instantiate(meshSeed, Vector3.zero, Quaternion.identity) as GameObject;
				charObject.renderer.material = font.fontMaterial;
				charObject.GetComponent<MeshFilter>().mesh = mesh;
				charObject.transform.parent = transform;
				charObject.transform.localPosition = Vector3.zero;
				meshes[i] = charObject;
			}
			
			meshes[i].gameObject.name = "" + i + ":" + text[i].ToString();
		}
		
		for(int i = 0; i<meshes.Length; i++)
		{
			if(meshes[i] != null)
			{
				// Both offset terms are multiplied by zero, so every child is placed at the local
				// origin.
				Vector3 offset = new Vector3(-(maxX - minX)*0.0f, (maxY - minY)*0.0f, 0.0f);
				meshes[i].transform.localPosition = offset;
			}
		}
		
		extents = new Vector2(maxX - minX, maxY - minY);
		stringLength = text.Length;
	}
	
	public Vector2 GetExtents()
	{
		return extents;
	}
	
	void DestroyMeshes()
	{
		if(meshes != null)
		{
			foreach(GameObject charObject in meshes)
			{
				if(charObject != null)
				{
					Destroy(charObject);
				}
			}
		}
		
		// There is one slot per character, including newlines, whose slots stay null.
		meshes = new GameObject[text.Length];
	}
	
	void OnValidate()
	{
		// OnValidate only acts during play, after 1.5 seconds and once meshes exist; RebuildText
		// still switches to a full rebuild if the length has changed.
		if(Application.isPlaying && Time.time > 1.5f && meshes != null)
		{
			RebuildText(false);
		}
	}
}
