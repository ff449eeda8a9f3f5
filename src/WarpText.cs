/*
 * Rebuilds a TextMesh's string as one quad mesh per character, so vertices can be bent by stacked
 * sine waves. The parent text renderer is hidden. A first pass sums each line's advance width so
 * that lines can be centred. A second pass builds each glyph quad, applies every Warp to its
 * vertex heights, and creates child objects from meshSeed or reuses them. Child meshes are reused
 * while the text length stays the same, so callers can change warp phases and call RebuildText
 * every frame without reallocating.
 */
using UnityEngine;

public enum WarpType {
	VerticalDisplacement,
	VerticalStretch,
	VerticalStretchClamp,
}

[System.Serializable]
public class Warp {
	public WarpType warpType;
	/// <summary>
	/// One sine term: each vertex y gains amplitude*sin(x/wavelength + phase in radians), with
	/// phase given in degrees.
	/// </summary>
	[Range(0,0.25f)] public float amplitude;
	[Range(0.001f,0.3f)] public float wavelength = 0.1f;
	[Range(-360,360)] public float phase;
}

public class WarpText : MonoBehaviour {
	
	public bool updateNow;
	
	public Warp[] warp;
	
	/// <summary>
	/// Instantiated once per character; it needs a renderer and a MeshFilter for the glyph mesh.
	/// </summary>
	public UnityEngine.Object meshSeed;
	
	/// <summary>
	/// Indexed by character position; entries at newline positions stay null.
	/// </summary>
	private GameObject[] meshes;
	private TextMesh textMesh;
	/// <summary>
	/// Text length at the last rebuild; a different length forces fresh child meshes.
	/// </summary>
	private int stringLength;
	private bool splitter;
	private int w;
	
	void Start() {
		w = Screen.width;
		
		textMesh = gameObject.GetComponent<TextMesh>();
		RebuildText();
	}

	/// <summary>
	/// Unity's Destroy is deferred, so old children vanish at frame end; the array is resized to
	/// the current text length.
	/// </summary>
	void DestroyMeshes() {
		
		textMesh = gameObject.GetComponent<TextMesh>();
		if (meshes != null) {
			foreach (GameObject go in meshes) {
				if (go != null) {
					Destroy(go.GetComponent<MeshFilter>().sharedMesh);
					Destroy(go);
				}
			}
		}

		meshes = new GameObject[textMesh.text.Length];

	}
	
	public void RebuildText() {
		
		bool newMeshes = false;
		if ( meshes == null || textMesh.text.Length != stringLength ) {
			newMeshes = true;
			DestroyMeshes();
		}
		
		// Reset text values
		Font f = textMesh.font;
		int fSize = textMesh.fontSize;
		// Converts font pixel units to local units, e.g. characterSize 0.1 gives 0.01 per pixel.
		float size = textMesh.characterSize * 0.1f;
		FontStyle fStyle = FontStyle.Normal;
		
		float cx = 0;
		float cy = 0;
		float min_x = 0;
		float min_y = 0;
		float max_x = 0;
		float max_y = 0;
		
		// Calculate text layout widths for multiline strings
		int lineCount = 1;
		for (int j=0; j<textMesh.text.Length; j++) {
			if (textMesh.text[j] == '\n')
				lineCount += 1;
		}
		
		float[] lineWidths = new float[lineCount];
		
		int line = 0;
		// First pass: sums advance widths per line, skipping newlines, so each line can be
		// centred.
		for (int i=0; i<textMesh.text.Length; i++) {			
			
			if (textMesh.text[i] == '\n') {
				line += 1;
				continue;
			}
			
			CharacterInfo info = new CharacterInfo();
			bool found = f.GetCharacterInfo(textMesh.text[i], out info, fSize, fStyle);
			Rect vert = info.vert;
			vert.height *= -1;
			if (info.flipped) {
				// Flipped glyphs advance by width scaled by the height/width ratio of their rect.
				lineWidths[line] += info.width * size * vert.height/vert.width;
			}
			else {
				lineWidths[line] += info.width * size;	
			}			
		}
		
		// Recalculate text meshes
		line = 0;
		// Each line starts at minus half its width, centring it on the origin; with fontSize 20,
		// size 0.01 and lineSpacing 1, the first baseline sits at y = -0.2.
		cx = -lineWidths[line]/2;
		cy = -fSize * size * textMesh.lineSpacing;
		for (int i=0; i<textMesh.text.Length; i++) {
		
			// Reset at newline
			if (textMesh.text[i] == '\n') {
				if (meshes[i] != null) {
					Destroy(meshes[i].GetComponent<MeshFilter>().sharedMesh);
					Destroy(meshes[i]);
					meshes[i] = null;
				}
				cx = 0;
				cy -= fSize * size * textMesh.lineSpacing;
				line += 1;
				cx = -lineWidths[line]/2;
				continue;
			}
			
			CharacterInfo info = new CharacterInfo();
			bool found = f.GetCharacterInfo(textMesh.text[i], out info, fSize, fStyle);
			Rect vert = info.vert;
			Rect uv = info.uv;
			vert.height *= -1;
			
			// Make and calc array
			Vector3[] verts = new Vector3[4];
			Vector2[] uvs = new Vector2[4];
			Color[] colours = new Color[4];
			// Two triangles over corners 0–3 form the glyph quad.
			int[] tris = new int[6]{0,3,2,1,0,2};
			// Moves the rect's y to its lower edge now that height has been made positive.
			vert.y -= vert.height;
			vert = new Rect(vert.x*size,vert.y*size,vert.width*size,vert.height*size);
			
			float offset = cy;
			
			// Deal with UV flips
			// (Some fonts, ie Arial, have flipped UVs on some characters)
			// Don't ask why it works, just deal with it! :D
			if (info.flipped) {
				verts[0] = new Vector3( vert.width*1.0f - 1.0f*vert.x + cx, vert.y + offset, 0.0f );
				verts[1] = new Vector3( vert.width*1.0f - 1.0f*(vert.x+vert.width) + cx, vert.y + offset, 0.0f );
				verts[2] = new Vector3( vert.width*1.0f - 1.0f*(vert.x+vert.width) + cx, vert.y+vert.height + offset, 0.0f );
				verts[3] = new Vector3( vert.width*1.0f - 1.0f*vert.x + cx, vert.y+vert.height + offset, 0.0f );
			}
			else {
				verts[0] = new Vector3( vert.x + cx, vert.y + offset, 0.0f );
				verts[1] = new Vector3( vert.x + cx + vert.width, vert.y + offset, 0.0f );
				verts[2] = new Vector3( vert.x + cx + vert.width, vert.y+vert.height + offset, 0.0f );
				verts[3] = new Vector3( vert.x + cx, vert.y+vert.height + offset, 0.0f );
			}
			
			colours[0] = textMesh.color;
			colours[1] = textMesh.color;
			colours[2] = textMesh.color;
			colours[3] = textMesh.color;
			
			// Warps stack: x never changes, so each sine adds to y; amplitude 0.1, wavelength 0.1
			// and phase 90 lift a vertex at x=0 by 0.1. Zero wavelength is skipped to avoid
			// dividing by zero.
			for (int j=0; j<warp.Length; j++) {
				if (warp[j].wavelength != 0) {
					for (int k=0; k<verts.Length; k++) {
						verts[k] = new Vector3(verts[k].x,verts[k].y+warp[j].amplitude*Mathf.Sin(verts[k].x/warp[j].wavelength+warp[j].phase/180f*Mathf.PI),verts[k].z);
					}
				}
			}

			// Deal with UV flips
			if (info.flipped) {
				uvs[1] = new Vector2(uv.x,uv.y);
				uvs[2] = new Vector2(uv.x + uv.width,uv.y);
				uvs[3] = new Vector2(uv.x + uv.width,uv.y + uv.height);
				uvs[0] = new Vector2(uv.x,uv.y + uv.height);
			}
			else {
				uvs[0] = new Vector2(uv.x,uv.y);
				uvs[1] = new Vector2(uv.x + uv.width,uv.y);
				uvs[2] = new Vector2(uv.x + uv.width,uv.y + uv.height);
				uvs[3] = new Vector2(uv.x,uv.y + uv.height);
			}
			
			Mesh theMesh;
			if (newMeshes || meshes[i] == null) {
				theMesh = new Mesh();
				theMesh.MarkDynamic();	// Reduces mesh overhead... should do the same in normal meshes
			}
			else {
				// Same length as before: this character's existing child mesh is overwritten in
				// place.
				theMesh = meshes[i].GetComponent<MeshFilter>().mesh;
			}
			theMesh.vertices = verts;
			theMesh.uv = uvs;
			theMesh.triangles = tris;
			theMesh.colors = colours;
			theMesh.RecalculateBounds();		
			
			// Alter spacing for next character
			// Handles spacing strangeness with flipped UVs
			if (info.flipped) {
				cx += info.width * size * vert.height/vert.width;
			}
			else {
				cx += info.width * size;	
			}
			
			// Store/calculate text bounding box
			if (i==0) {
				min_x = theMesh.bounds.min.x;
				min_y = theMesh.bounds.min.y;
				max_x = theMesh.bounds.max.x;
				max_y = theMesh.bounds.max.y;
			}
			else {
				min_x = Mathf.Min(theMesh.bounds.min.x,min_x);
				min_y = Mathf.Min(theMesh.bounds.min.y,min_y);
				max_x = Mathf.Max(theMesh.bounds.max.x,max_x);
				max_y = Mathf.Max(theMesh.bounds.max.y,max_y);
			}
			
			// Create required mesh object
			if (newMeshes || meshes[i] == null) {
				
				// New children take the font's material and are parented here, so they move with
				// this object.
				GameObject meshObject = Instantiate(meshSeed, Vector3.zero, Quaternion.identity) as GameObject;
				meshObject.renderer.material = f.material;
				meshObject.GetComponent<MeshFilter>().mesh = theMesh;
				meshObject.transform.parent = this.transform;
				
				meshes[i] = meshObject;
			}
		}
		
		// Hides the original TextMesh so only the per-character meshes show.
		renderer.enabled = false; // Disable parent text
		
		// Calculate and apply offsets based on text bounding box
		// Doesn't handle vertically positioned text.
		for (int i=0; i<meshes.Length; i++) {
			if (meshes[i] != null) {
				// Children are raised by half the text's total height; the x term evaluates to
				// zero.
				Vector3 pos = new Vector3(-(max_x-min_x)*0,(max_y-min_y)*0.5f,0);
				meshes[i].transform.localPosition = pos;
			}
		}
		
		stringLength = textMesh.text.Length;
		
	}
	
	void OnEnable() { 
		SetEnable(true);
	}
	
	void OnDisable() { 
		SetEnable(false);
	}
	
	/// <summary>
	/// Parent renderer and children always take opposite states: enabled shows the warped meshes,
	/// disabled shows the plain TextMesh.
	/// </summary>
	void SetEnable( bool result ) {

		renderer.enabled = !result;

		if (meshes != null) {
			for (int i=0; i<meshes.Length; i++) {
				if (meshes[i] != null) {
					meshes[i].renderer.enabled = result;
				}
			}
		}
	}
}
