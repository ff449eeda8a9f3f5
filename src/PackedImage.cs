/*
 * Loads a packed-image description from a binary resource and turns its sub-image rectangles into
 * quad UVs and world-size vertices. Awake reads the UI scale, reloads the table when
 * resourceFile's hash differs from the stored one, then records the material texture size; that
 * size must be set before a MeshTable on the same object rebuilds its meshes, since GetUVs divides
 * by it. Unknown names map to index -1, which GetUVs turns into null.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System;

public class PackedImage : MonoBehaviour {

	public Material packedImageMaterial;
	public UnityEngine.Object resourceFile;
	private int nImages;
	public struct SubImage {
		public string name;
		public int x;
		public int y;
		public int w;
		public int h;
		public int paddingLeft;
		public int paddingTop;
		public int paddingRight;
		public int paddingBottom;

		public override string ToString () {
			return "SubImage: "+name+" x: "+x+" y: "+y+" w: "+w+" h: "+h+" pL: "+paddingLeft+" pT:"+paddingTop+" pR: "+paddingRight+" pB: "+paddingBottom;
		}
	}
	
	SubImage[] subImages;
	
	/// <summary>
	/// Hash of the last loaded resourceFile; a differing hash clears table and reloads.
	/// </summary>
	private int fileHashCode = -1;
	
	/// <summary>
	/// Maps sub-image name to its index; Hashtable.Add throws if the same name appears twice.
	/// </summary>
	Hashtable table = new Hashtable();
	
	float uiScale = 1f;
	
	void Awake () {
		uiScale = UI.GetUIScale();
		CompareHashCodes();
		width = packedImageMaterial.mainTexture.width;
		height = packedImageMaterial.mainTexture.height;
		if(gameObject.GetComponent<MeshTable>()){
			UI.SetupCamera();
			gameObject.GetComponent<MeshTable>().UpdateMeshes();
		}
	}

	private void CompareHashCodes () {
		if(resourceFile != null && resourceFile.GetHashCode() != fileHashCode){
			table.Clear ();
			fileHashCode = resourceFile.GetHashCode();
			LoadBin (resourceFile.name);
		}
	}
	
	/// <summary>
	/// Layout: one byte version, a short image count, then per image either, for version 2, a UTF
	/// name and eight shorts (x, y, w, h, then padding left, top, right, bottom), or for any other
	/// version only x, y, w, h with no name, so table stays empty and name lookups return -1.
	/// </summary>
	public void LoadBin (string filename) {
		TextAsset textAsset = Resources.Load(filename) as TextAsset;
		Stream stream = new MemoryStream(textAsset.bytes);
		BinaryReader reader = new BinaryReader(stream);
		
		int position = 0;
		
		int version = BinaryHelper.ReadByte(ref reader);
		
		string candies = "";
		nImages = BinaryHelper.ReadShort(ref reader);
		
		subImages = null;
		subImages = new SubImage[nImages];
		position = 1 + 2;
		for(int i=0; i<nImages; i++){
			switch(version){
				case 2:
				subImages[i].name = BinaryHelper.ReadUTF(ref reader);
				subImages[i].x = BinaryHelper.ReadShort(ref reader);
				subImages[i].y = BinaryHelper.ReadShort(ref reader);
				subImages[i].w = BinaryHelper.ReadShort(ref reader);
				subImages[i].h = BinaryHelper.ReadShort(ref reader);
				subImages[i].paddingLeft = BinaryHelper.ReadShort(ref reader);
				subImages[i].paddingTop = BinaryHelper.ReadShort(ref reader);
				subImages[i].paddingRight = BinaryHelper.ReadShort(ref reader);
				subImages[i].paddingBottom = BinaryHelper.ReadShort(ref reader);

				position += 2 + subImages[i].name.Length * 1 + 2*8;
				table.Add(subImages[i].name, i);
				candies = candies+subImages[i].name+" size: "+subImages[i].w+", "+subImages[i].h+" padding: "+subImages[i].paddingLeft+", "+subImages[i].paddingRight+", "+subImages[i].paddingTop+", "+subImages[i].paddingBottom+"\n";
				break;
				default:
				
				subImages[i].x = BinaryHelper.ReadShort(ref reader);
				subImages[i].y = BinaryHelper.ReadShort(ref reader);
				subImages[i].w = BinaryHelper.ReadShort(ref reader);
				subImages[i].h = BinaryHelper.ReadShort(ref reader);
				position += 2 * 4;
				break;
			}
		}
		
		// The parsed SubImage values outlive the reader, stream and unloaded TextAsset.
		reader.Close();
		stream.Close();
		Resources.UnloadAsset(textAsset);
	}
	
	public SubImage GetSubImage (int index) {
		return subImages[index];
	}
	
	public int GetIndexForImageName (string imageName) {
		int index = -1;
		if(table.ContainsKey(imageName)){
			index = (int)table[imageName];
		}
		return index;
	}
	
	int width;
	int height;



	public Vector2[] GetUVs (string imageName) {
		return GetUVs(GetIndexForImageName(imageName));
	}

	/// <summary>
	/// u is x over texture width and v is 1 minus y over height, so y counts from the top. In a
	/// 1024×1024 texture, x 256, y 0, w 128, h 64 gives TopLeft (0.25, 1) and BottomRight (0.375,
	/// 0.9375); both offsets are zero here.
	/// </summary>
	public Vector2[] GetUVs (int index) {
		Vector2[] uvs = null;
		if(index > -1){
			uvs = new Vector2[4];
			float paddingScale = 0f;
			float roundScale = 0f;
			uvs[(int)Coords.TopLeft] = new Vector2(1f / (float)width * ((float)subImages[index].x + paddingScale), 1f - 1f / (float)height * ((float)subImages[index].y + paddingScale));
			uvs[(int)Coords.TopRight] = new Vector2(1f / (float)width * ((float)subImages[index].x + (float)subImages[index].w+roundScale), 1f - 1f / (float)height * ((float)subImages[index].y + paddingScale));
			uvs[(int)Coords.BottomRight] = new Vector2(1f / (float)width * ((float)subImages[index].x + (float)subImages[index].w+roundScale), 1f - 1f / (float)height * ((float)subImages[index].y + (float)subImages[index].h+roundScale));
			uvs[(int)Coords.BottomLeft] = new Vector2(1f / (float)width * ((float)subImages[index].x + paddingScale), 1f - 1f / (float)height * ((float)subImages[index].y + (float)subImages[index].h+roundScale));
		}
		return uvs;
	}

	public Vector3[] GetVertices (string imageName) {
		Debug.Log("GetVertices( "+imageName+" )");
		return GetVertices(GetIndexForImageName(imageName), false);
	}

	/// <summary>
	/// ratio is world units per screen pixel: ortho size 5 at 1000 pixels high gives 0.01, so
	/// 128×64 pixels becomes 1.28×0.64. The quad lies in the XZ plane with z decreasing downward,
	/// centred by the offset, then scaled by uiScale.
	/// </summary>
	public Vector3[] GetVertices (int index, bool halfPixelCorrection = false) {
		float ratio = (Camera.main.orthographicSize * 2f / (float)Screen.height);
		float sizeX = ratio * (float)(subImages[index].w);
		float sizeY = ratio * (float)(subImages[index].h);
		float units9x = ratio * Mathf.Round((float)subImages[index].w / 2f);
		float units9y = ratio * Mathf.Round((float)subImages[index].h / 2f);
		Vector3 centerOffset;
		if(halfPixelCorrection){
			// Half sizes are rounded to whole pixels first: a width of 127 gives Round(63.5) = 64.
			centerOffset = new Vector3(-units9x, 0, units9y);
		}else{
			centerOffset = new Vector3(-sizeX / 2f, 0f, sizeY/2f);
		}
		Vector3[] vertices = new Vector3[4];
		vertices[0] = new Vector3(0,0,0);
		vertices[1] = new Vector3(0,0,-sizeY);
		vertices[2] = new Vector3(sizeX,0,0);
		vertices[3] = new Vector3(sizeX,0,-sizeY);
		vertices[0] += centerOffset;
		vertices[1] += centerOffset;
		vertices[2] += centerOffset;
		vertices[3] += centerOffset;
		vertices[0] *= uiScale;
		vertices[1] *= uiScale;
		vertices[2] *= uiScale;
		vertices[3] *= uiScale;
		return vertices;
	}

	/// <summary>
	/// Rounds x and y to the nearest pixel step measured from the camera position, with the step
	/// scaled by PlayerProfile.cameraScale; z passes through. With a step of 0.01 and the camera at
	/// 0, x 0.123 becomes 0.12.
	/// </summary>
	public static Vector3 SnapToPixel (Vector3 xyz) {
		float ratio = (Camera.main.orthographicSize * 2f / (float)Screen.height) * PlayerProfile.cameraScale;
		float x_pixel = Mathf.Round((xyz.x - Camera.main.transform.position.x )/ratio);
		float z_pixel = Mathf.Round((xyz.y - Camera.main.transform.position.y )/ratio);
		Vector3 pixelXYZ = new Vector3(ratio * x_pixel + Camera.main.transform.position.x,  ratio * z_pixel + Camera.main.transform.position.y, xyz.z);
		return pixelXYZ;
	}
}
