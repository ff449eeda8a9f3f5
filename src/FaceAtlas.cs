/*
 * Builds one texture that holds the Facebook friends' profile pictures in a grid, and gives out
 * texture coordinates that map a single friend's picture onto a quad. RebuildAtlas draws the
 * pictures into a new texture, saves it as a PNG under the persistent data path and puts it on the
 * material. LoadAtlas reads that PNG back in a coroutine. PopulateAtlasIndex gives each friend a
 * slot number, and GetUVs turns that number into a grid cell. Both walk the friends collection in
 * the order it enumerates, so a slot matches its cell only while that order stays the same.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class FaceAtlas : MonoBehaviour
{
	public Material faceAtlas;
	public Texture2D atlas;
	/// <summary>
	/// Maps a friend's Id to its slot number in the grid, which is its position in the friends
	/// enumeration.
	/// </summary>
	Dictionary<string, int> atlasIndex = new Dictionary<string, int>();
	public GameObject test;
	private int MIN_DIM = 128;
	private int MAX_DIM = 1024;
	private int MAX_COUNT = 81;
	/// <summary>
	/// Side of one picture cell in pixels; each cell is dim0 + padding = 80 pixels apart.
	/// </summary>
	private int dim0 = 75;
	private int padding = 5;
	private bool isIndexArrayPopulated;
	public bool isAtlasLoaded;

	/// <summary>
	/// Works out the side of a square texture large enough for a ceil(sqrt(n)) by ceil(sqrt(n))
	/// grid of 80-pixel cells. For 10 friends, sqrt gives 3.16, ceiling gives 4, 4 * 80 = 320, and
	/// NextPowerOfTwo gives 512. Callers clamp the result to 128..1024.
	/// </summary>
	int GetAtlasDim()
	{
		if (!isIndexArrayPopulated)
		{
			PopulateAtlasIndex();
		}

		Dictionary<string, SocialUserData> friends = SocialManager.Instance.GetFriends(SocialType.FACEBOOK);
		int dim = Mathf.NextPowerOfTwo(Mathf.CeilToInt(Mathf.Sqrt((friends.Count * 1f))) * (dim0 + padding));
		return dim;
	}

	public void RebuildAtlas()
	{
		Dictionary<string, SocialUserData> friends = SocialManager.Instance.GetFriends(SocialType.FACEBOOK);
		int dim = GetAtlasDim();
		dim = Mathf.Clamp(dim, MIN_DIM, MAX_DIM);
		atlas = new Texture2D(dim, dim);
		// With dim 512 this gives floor(512 / 80) = 6 columns, so the seventh picture starts the
		// second row.
		int MAX_COLUMNS = Mathf.FloorToInt(dim * 1f / (dim0 + padding));
		int MAX_ROWS = Mathf.FloorToInt(dim * 1f / dim0);

		int col = 0;
		int row = 0;
		int count = 0;
		string path = Application.persistentDataPath + "/Social/atlas.png";

		foreach (KeyValuePair<string, SocialUserData> user in friends)
		{
			// At most MAX_COUNT pictures are drawn; the rest of the friends are left out of the
			// texture.
			if (count < MAX_COUNT)
			{
				// Each picture is written at the lower-left corner of its cell at its own size, so
				// it fits the cell only if it is no larger than dim0.
				atlas.SetPixels(col * (dim0 + padding),
				                row * (dim0 + padding),
				                user.Value.m_picture.width,
				                user.Value.m_picture.height,
				                user.Value.m_picture.GetPixels());
				count++;
			}
			else
			{
				break;
			}

			col++;
			if (col > MAX_COLUMNS - 1)
			{
				col = 0;
				row++;
			}
		}

		// Encode texture into PNG
		byte[] bytes = atlas.EncodeToPNG();
		// FileMode.Create overwrites any atlas saved before. This is the same path that LoadAtlas
		// reads.
		FileStream file = File.Open(path, FileMode.Create);
		BinaryWriter binary = new BinaryWriter(file);
		binary.Write(bytes);
		binary.Close();
		file.Close();
		Resources.UnloadUnusedAssets();

		faceAtlas.mainTexture = atlas;

		Debug.Log("Atlas created (" + dim + "x" + dim + ") and saved to: " + path);
	}

	public void PopulateAtlasIndex()
	{
		if (atlasIndex != null)
		{
			atlasIndex.Clear();
		}

		Dictionary<string, SocialUserData> friends = SocialManager.Instance.GetFriends(SocialType.FACEBOOK);
		int count = 0;

		foreach (KeyValuePair<string, SocialUserData> user in friends)
		{
			// Add throws if two friends share the same Id.
			atlasIndex.Add(user.Value.Id, count);
			count++;
		}

		isIndexArrayPopulated = true;
	}

	public System.Collections.IEnumerator LoadAtlas(System.Action callback = null)
	{
		// The index is rebuilt before loading so that slot numbers follow the current friends list
		// and not the one the saved file was drawn from.
		PopulateAtlasIndex();

		string filename = "atlas.png";
		string picURL = "file://" + Path.Combine(Application.persistentDataPath, "Social/" + filename);
		Debug.Log("Loading atlas: " + picURL);

		if (Directory.Exists(Application.persistentDataPath + "/Social/") &&
		    File.Exists(Application.persistentDataPath + "/Social/" + filename))
		{
			WWW www = new WWW(picURL);

			// The coroutine waits here until the local file has been read.
			yield return www;

			if (www.error != null)
			{
				Debug.LogWarning("FaceAtlas LoadAltas error : " + www.error);
				atlas = null;
			}
			else
			{
				isAtlasLoaded = true;
				atlas = www.texture;
				atlas.wrapMode = TextureWrapMode.Clamp;
				atlas.filterMode = FilterMode.Bilinear;
				faceAtlas.mainTexture = atlas;

				Debug.Log("Face Atlas Loaded!");
				// The callback runs only after a successful load, not when the file is missing or
				// the read fails.
				if (callback != null)
				{
					callback.Invoke();
				}
			}
		}
		else
		{
			Debug.LogWarning("Face Atlas Missing!");
		}
	}

	/// <summary>
	/// Returns the four corners in the same order SetMesh uses for its vertices: bottom-left,
	/// bottom-right, top-right, top-left. An unknown Id returns four zero vectors.
	/// </summary>
	public Vector2[] GetUVs(string facebookID, bool isSkewed = false)
	{
		Vector2[] UVs = new Vector2[4];

		if (!isIndexArrayPopulated)
		{
			PopulateAtlasIndex();
		}

		int dim = GetAtlasDim();
		dim = Mathf.Clamp(dim, MIN_DIM, MAX_DIM);
		int imageWidth = dim;
		int imageHeight = dim;

		// Once a texture has been loaded, its real size is used in place of the size worked out
		// from the current friend count.
		if (isAtlasLoaded)
		{
			imageWidth = atlas.width;
			imageHeight = atlas.height;
		}

		if (atlasIndex.ContainsKey(facebookID))
		{
			int offset = atlasIndex[facebookID];

			int MAX_COLUMNS = Mathf.FloorToInt(imageWidth * 1f / (dim0 + padding));
			int MAX_ROWS = Mathf.FloorToInt(imageHeight * 1f / dim0);

			// For slot 7 with 6 columns, row = 1 and col = 1, so the cell starts at pixel (80,
			// 80).
			int row = Mathf.Clamp(Mathf.FloorToInt(offset / MAX_COLUMNS), 0, 100000);
			int col = offset - row * MAX_COLUMNS;

			float zero1 = 0.13119565f * dim0;
			float one1 = 0.96282613f * dim0;
			float two1 = 0.98880434f * dim0;
			float three1 = 0.0075f * dim0;

			float zero2 = 0.011195652f * dim0;
			float one2 = 0.05945652f * dim0;
			float two2 = 0.99249995f * dim0;
			float three2 = 0.89586955f * dim0;

			// Without skew the corners are the plain cell square. At 512 pixels, slot 7 gives
			// (80,80), (155,80), (155,155) and (80,155), each divided by 512.
			if (!isSkewed)
			{
				zero1 = 0;
				one1 = dim0;
				two1 = dim0;
				three1 = 0;

				zero2 = 0;
				one2 = 0;
				two2 = dim0;
				three2 = dim0;
			}

			UVs[0] = new Vector2(0 + col * (dim0 + padding) + zero1, 0 + row * (dim0 + padding) + zero2) / imageWidth;
			UVs[1] = new Vector2(0 + col * (dim0 + padding) + one1, 0 + row * (dim0 + padding) + one2) / imageWidth;
			UVs[2] = new Vector2(0 + col * (dim0 + padding) + two1, 0 + row * (dim0 + padding) + two2) / imageWidth;
			UVs[3] = new Vector2(0 + col * (dim0 + padding) + three1, 0 + row * (dim0 + padding) + three2) / imageWidth;
		}
		return UVs;
	}

	/// <summary>
	/// Replaces the object's mesh with a quad that shows this friend's cell of the atlas. The quad
	/// is 96 units across times both UI scale factors, halved, and it is tilted when isSkewed is
	/// set.
	/// </summary>
	public void SetMesh(GameObject obj, string facebookID, bool isSkewed = false)
	{
		MeshFilter face = obj.GetComponent<MeshFilter>();
		float scale = UI.GetUIScale();

		Vector3[] vert = new Vector3[4];
		vert[0] = new Vector3(-0.60860f, -0.85056f, 0f) * 96f * UI.GetScale() * scale * 0.5f;
		vert[1] = new Vector3(0.75449f, -0.76872f, 0f) * 96f * UI.GetScale() * scale * 0.5f;
		vert[2] = new Vector3(0.79719f, 0.81142f, 0f) * 96f * UI.GetScale() * scale * 0.5f;
		vert[3] = new Vector3(-0.81142f, 0.64774f, 0f) * 96f * UI.GetScale() * scale * 0.5f;

		if (!isSkewed)
		{
			vert[0] = new Vector3(-1f, -1f, 0f) * 96f * UI.GetScale() * scale * 0.5f;
			vert[1] = new Vector3(1f, -1f, 0f) * 96f * UI.GetScale() * scale * 0.5f;
			vert[2] = new Vector3(1f, 1f, 0f) * 96f * UI.GetScale() * scale * 0.5f;
			vert[3] = new Vector3(-1f, 1f, 0f) * 96f * UI.GetScale() * scale * 0.5f;
		}

		Color[] colors = new Color[4];
		colors[0] = new Color(1f, 1f, 1f, 1f);
		colors[1] = new Color(1f, 1f, 1f, 1f);
		colors[2] = new Color(1f, 1f, 1f, 1f);
		colors[3] = new Color(1f, 1f, 1f, 1f);

		// Two triangles that share the diagonal between vertex 0 and vertex 2.
		int[] tris = new int[]{0, 1, 2, 0, 3, 2};

		face.mesh.vertices = vert;
		face.mesh.uv = GetUVs(facebookID, isSkewed);
		face.mesh.colors = colors;
		face.mesh.triangles = tris;
	}
}
