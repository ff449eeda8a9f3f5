/*
 * Parses a binary animation: frame and layer counts, eight colour-layer bytes, a default colour,
 * one image index per layer, then eight ReadShort values per layer per frame giving four x,y
 * corners. GetVertex turns one corner into a scaled position with y flipped and layers stepped
 * back on z. RefreshVertices fills a cache of the same values. Scale is stored divided by 20.
 */
using System.IO;
using UnityEngine;


public class AnimationType {
	
	private int[] m_colourLayer = new int[8];
	/// <summary>
	/// Four RGBA entries built from the default colour, e.g. 0x336699 becomes 51,102,153,255.
	/// </summary>
	private int[] m_colourArray = new int[16];
	private int m_frames;
	private int m_layers;
	private int m_defaultColour;
	private int m_flippedTextLayer;
	/// <summary>
	/// Indexed [frame, layer, k]: even k is x and odd k is y of corner k/2.
	/// </summary>
	private int[,,] m_animData;
	private int[] m_imageIndex;
	/// <summary>
	/// Stored divided by 20, so the default corresponds to GetScale() == 1.
	/// </summary>
	private float scale = 1.0f/20.0f;
	private Vector3[,][] vertices;
	private float oldUIScale = -1;
	private float oldScale = -1;
	private bool oldMirrorX;

	public AnimationType(string filename) {
		TextAsset asset = Resources.Load(filename) as TextAsset;
		Stream stream = new MemoryStream(asset.bytes);
		BinaryReader r = new BinaryReader (stream);
		
		m_frames = BinaryHelper.ReadShort (ref r);
		m_layers = BinaryHelper.ReadShort (ref r);
		
		for (int i = 0; i < 8; i++) {
			m_colourLayer [i] = BinaryHelper.ReadByte (ref r);
		}
		m_defaultColour = BinaryHelper.ReadInt32 (ref r);
		// Skips one byte between the default colour and the image indices.
		stream.Seek (1, SeekOrigin.Current);
		
		m_imageIndex = new int[m_layers];
		for (int i = 0; i < m_layers; i++) {
			m_imageIndex [i] = BinaryHelper.ReadShort (ref r);
		}
		
		int read = 0;
		bool stop = false;
		
		// If reading fails, a warning is logged and every remaining element stays 0.
		m_animData = new int[m_frames, m_layers, 8];
		for (int i = 0; i < m_frames; i++) {
			for (int j = 0; j < m_layers; j++) {
				for (int k = 0; k < 8; k++) {
					if (!stop) {
						try {
							m_animData [i, j, k] = BinaryHelper.ReadShort (ref r);
							read++;
						} catch {
							stop = true;
							Debug.LogWarning ("Warning: " + filename + " \nStopped at Element: (" + i + ", " + j + ", " + k + ")!");
						}
					}
				}
			}
		}
		r.Close();
		stream.Close();
		Debug.Log ("########## Unloading Unused Assets: " + filename + "    (This is expensive!)");
		Resources.UnloadUnusedAssets();
		
		
		for (int i = 0; i < 16; i+=4) {
			m_colourArray[i] = (int)(m_defaultColour & 0xFF0000)>>16;
			m_colourArray[i+1] = (int)(m_defaultColour & 0x00FF00)>>8;
			m_colourArray[i+2] = (int)(m_defaultColour & 0x0000FF);
			m_colourArray[i+3] = 0xFF;
		}
	}
	
	/// <summary>
	/// Same layout as the filename constructor, but a short read is not logged.
	/// </summary>
	public AnimationType(ref TextAsset binData) {
		Stream stream = new MemoryStream(binData.bytes);
		BinaryReader r = new BinaryReader (stream);
		
		m_frames = BinaryHelper.ReadShort (ref r);
		m_layers = BinaryHelper.ReadShort (ref r);
		
		for (int i = 0; i < 8; i++) {
			m_colourLayer [i] = BinaryHelper.ReadByte (ref r);
		}
		m_defaultColour = BinaryHelper.ReadInt32 (ref r);
		stream.Seek (1, SeekOrigin.Current);
		
		m_imageIndex = new int[m_layers];
		for (int i = 0; i < m_layers; i++) {
			m_imageIndex [i] = BinaryHelper.ReadShort (ref r);
		}
		
		int read = 0;
		bool stop = false;
		
		m_animData = new int[m_frames, m_layers, 8];
		for (int i = 0; i < m_frames; i++) {
			for (int j = 0; j < m_layers; j++) {
				for (int k = 0; k < 8; k++) {
					if (!stop) {
						try {
							m_animData [i, j, k] = BinaryHelper.ReadShort (ref r);
							read++;
						} catch {
							stop = true;
						}
					}
				}
			}
		}
		r.Close();
		stream.Close();
		
		Resources.UnloadUnusedAssets();

		for (int i = 0; i < 16; i+=4) {
			m_colourArray[i] = (int)(m_defaultColour & 0xFF0000)>>16;
			m_colourArray[i+1] = (int)(m_defaultColour & 0x00FF00)>>8;
			m_colourArray[i+2] = (int)(m_defaultColour & 0x0000FF);
			m_colourArray[i+3] = 0xFF;
		}
	}

	/// <summary>
	/// Allocates the cache on first use, and recomputes it only when the UI scale product, scale or
	/// mirroring has changed since the last fill.
	/// </summary>
	public void RefreshVertices(int frame, bool mirrorX) {
		if (vertices == null) {
			vertices = new Vector3[m_frames, m_layers][];
			for(int i=0;i<m_frames;i++)
			{
				for (int j=0; j<m_layers; j++) {
					vertices[i, j] = new Vector3[4];
				}
			}
		}
		float s = UI.GetScale() * UI.GetUIScale();
		if (s == oldUIScale && scale == oldScale && oldMirrorX == mirrorX) {
			return;
		}
		for (int i=0; i<m_frames; i++) {
			for (int j=0; j<m_layers; j++) {
				for (int k=0; k<4; k++) {
					// E.g. scale 1/20, stored values 40 and 40, s 1 and layer 3 give (2, -2,
					// -0.75).
					vertices[i,j][k] = new Vector3(
						scale * m_animData[i, j, 0+2*k] * s,
						-1 * scale * m_animData[i, j, 1+2*k] * s,
						-0.25f * j * s);
					if (mirrorX) {
						vertices[i,j][k].x = -vertices[i,j][k].x;
					}
				}
			}
		}
		
		oldUIScale = s;
		oldScale = scale;
		oldMirrorX = mirrorX;
	}

	/// <summary>
	/// Reads the cache, so RefreshVertices must have filled it first.
	/// </summary>
	public Vector3[] GetVertices(int frame, int layer, bool mirrorX) {
		Vector3[] v = vertices[frame, layer];
		return v;
	}

	public Vector3 GetVertex(int n, int frame, int layer, bool mirrorX) {
		float s = UI.GetScale () * UI.GetUIScale ();
		
		Vector3 v = new Vector3 (
			scale * m_animData [frame, layer, 0 + 2 * n] * s,
			-1 * scale * m_animData [frame, layer, 1 + 2 * n] * s,
			-0.25f * layer * s);
			
		if (mirrorX) {
			v.x = -v.x;
		}
		return v;
	}
	
	public int GetImageIndex(int layer) {
		return m_imageIndex[layer];
	}
	
	public int GetLayers() {
		return m_layers;
	}

	public int GetFrames() {
		return m_frames;
	}
	
	/// <summary>
	/// SetScale(2) stores 0.1, and GetScale then returns 2.
	/// </summary>
	public void SetScale(float scale) {
		this.scale = scale * 1.0f / 20.0f;
	}
	
	public float GetScale() {
		return scale * 20.0f;
	}
}
