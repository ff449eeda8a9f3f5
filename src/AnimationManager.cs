/*
 * Plays a layered, frame-based animation by giving each layer its own quad mesh under this object
 * and moving that quad's four corners on every frame. Frame data comes from an AnimationType
 * loaded from a Resources path or a TextAsset, and UVs and material come from a PackedImage that
 * is found in the scene by tag or instantiated from a prefab. CompareHashCodes loads the animation
 * the first time a source is seen, and reapplies materials whenever the PackedImage object
 * changes. Update calls UpdateFrame, which builds any missing layer meshes, writes their vertices
 * and derives the next frame from elapsed time. With mergeMeshes set, all quads are combined into
 * one mesh and updating stops.
 */
using UnityEngine;
using System.IO;
using System;
using Object = UnityEngine.Object;

public class AnimationManager : MonoBehaviour {

	/// <summary>
	/// -1 means nothing is loaded yet. Once CompareHashCodes sets it, that method does not load
	/// again, so a new source needs SwitchAnimation or Jolt.
	/// </summary>
	private int fileHashCode = -1;
	/// <summary>
	/// Identity hash of the PackedImage GameObject whose material was last applied; when a
	/// different object appears, SetupMaterial runs again.
	/// </summary>
	private int packedHashCode = -1;
	public Object resourceFile;
	public TextAsset textAsset;
	public Object packedImage;
	public bool playOnAwake = true;
	public bool isLooping = true;
	public float frameRate = 30;
	public bool mirrorX;
	private PackedImage packedImageInstance;
	private float currentFrameRate = 30;
	private float MIN_FRAME_RATE = 0.01f;
	private AnimationType anim;
	/// <summary>
	/// Only its alpha changes (through SetAlpha), and it is multiplied into every layer's vertex
	/// colours.
	/// </summary>
	private Color baseColor = new Color(255f/255, 255f/255, 255f/255, 255f/255);
	private GameObject[] meshes;
	public int currentFrame;
	public bool isPlaying;
	public Color tintColor = new Color(255f/255, 255f/255, 255f/255, 255f/255);
	public Color tint1 = new Color(255f/255, 255f/255, 255f/255, 255f/255);
	/// <summary>
	/// Indices of the layers tinted by tint1. The default -1 matches no layer, because layers are
	/// numbered from 0. A layer listed in several arrays gets every matching tint multiplied in,
	/// e.g. layer 2 in layers1 and layers2 gets baseColor*tint1*tint2.
	/// </summary>
	public int[]layers1 = new int[]{-1,-1,-1};
	/// <summary>
	/// Defaults to black, so a layer listed in layers2 without changing tint2 is drawn with RGB 0.
	/// </summary>
	public Color tint2 = new Color(0,0,0, 255f/255);
	public int[]layers2 = new int[]{-1,-1,-1};
	public Color tint3 = new Color(0,0,0, 255f/255);
	public int[]layers3 = new int[]{-1,-1,-1};
	private bool isSetup = false;
	/// <summary>
	/// Time.time when playback last restarted; the frame number is derived from t minus this.
	/// </summary>
	private float startTime;
	// Global Pause flag so all animations can be simultaneously paused or played
	public bool overrideGlobalPause = false;
	/// <summary>
	/// Static, so one assignment stops Update in every instance except those with
	/// overrideGlobalPause.
	/// </summary>
	public static bool globalPause = false;
	public bool isPaused = false;
	public MeshFilter[] meshFilters;
	private Mesh[] meshList;
	public int totalFrames;
	/// <summary>
	/// Set when the upcoming frame reaches, or is about to reach, the last frame; Play and
	/// LoadAnimation clear it.
	/// </summary>
	public bool hasLooped;
	public bool clipAnim;
	public bool inheritScale;
	public bool clearDataAfterLoading;
	/// <summary>
	/// Merged mesh vertex colours, kept so SetMergedAlpha can edit their alpha and assign them
	/// back.
	/// </summary>
	private Color[] colors;
	private MeshFilter mergedMesh;
	public bool mergeMeshes;
	/// <summary>
	/// Prefab instantiated for each layer and for the merged mesh; it must carry a MeshFilter and a
	/// renderer.
	/// </summary>
	public Object meshSeed;
	public Material overrideMaterial;
	private float pauseTime;
	/// <summary>
	/// UpdateMesh recomputes vertex colours only while this is true; once set, nothing here clears
	/// it.
	/// </summary>
	public bool colorChanged = false;
	private bool meshesMerged = false;
	public bool scaleOnAwake;
	/// <summary>
	/// Running clock, advanced only inside UpdateFrame, so time spent paused or disabled does not
	/// move the animation.
	/// </summary>
	private float t = 0.0f;
	private Vector3[] tmpVertices;
	/// <summary>
	/// Clip half-extent before scaling, e.g. 0.3 with GetScale() 2 gives a limit of 0.6 on x and y.
	/// </summary>
	public float clipDist = 0.3f;

	#region Public Methods

	/// <summary>
	/// isPaused is captured first because FindPackedImage may autoplay through Play, which clears
	/// it. CompareHashCodes then loads the animation and applies materials. A component that awoke
	/// paused draws one frame so something is visible, then disables itself so Update stops.
	/// </summary>
	public void Start () {

		// Did this animation start paused or play
		bool awokePaused = isPaused;
		
		// Verify that a packed image and animation file resource was specified
		FindPackedImage();
		if (resourceFile==null && textAsset==null)
		{
			Debug.LogWarning ("Dat File Missing! Select an animation .dat file from the Resource folder");
		}
		
		CompareHashCodes();		
		
		// Flag that the animation has been previously setup
		isSetup = true;

		// If the animation was awoke in the paused state, perform a single
		// frame update so some mesh is visible then disable the animation component
		if (awokePaused)
		{
			// Update the frame buffer with the current frame, in this case frame 0
			UpdateFrame();
			enabled = false;
		}
	}
	
	// Compares the dat animation file passed to the script and the PackedImage
	// for changes. If detected, the resources are reloaded
	public void CheckForChanges () {
		CompareHashCodes();
	}
	
	// Play the animation from the beginning
	public void Play () {
		// Works only from the stopped state. isPlaying becomes true only when a PackedImage exists
		// and a source is assigned, or when clearDataAfterLoading has already emptied the sources.
		// Layer objects are reactivated either way.
		if (!isPlaying)
		{
			startTime = Time.time;
			t = startTime;
			currentFrame = 0;
			totalFrames = 0;
			hasLooped = false;
			if (resourceFile != null || textAsset != null || clearDataAfterLoading)
			{
				// Verify that we have a PackedImage
				if (packedImageInstance != null)
				{
					isPlaying = true; 
					isPaused = false;
				}
			}
			if (meshes != null)
			{
				foreach (GameObject g in meshes)
				{
					if (g != null)
					{
						g.SetActive(true);
					}
				}
			}
		}
	}

	/// <summary>
	/// Copies each layer's current quad into one mesh, with layer i using vertices 4i to 4i+3.
	/// Objects whose name contains "Level" are kept with their renderer off; all others are
	/// destroyed. The component is then disabled, and meshesMerged makes later UpdateFrame calls
	/// return at once.
	/// </summary>
	private void MergeAllLayers() {

		int layers = anim.GetLayers ();
		
		Vector3[] vertices = new Vector3[layers * 4];
		Vector2[] uvs = new Vector2[layers * 4];
		int[] triangles = new int[layers * 6];
		colors = new Color[layers * 4];
		
		print ("Merging " + layers + " layers");
		
		for (int i=0; i<meshFilters.Length; i++) {
			for (int v=0; v<4; v++) {
				vertices[(i*4) + v] = meshFilters[i].mesh.vertices[v];
				uvs[(i*4) + v] = meshFilters[i].mesh.uv[v];
				colors[(i*4) + v] = Color.white;
			}
			// Two triangles per quad, e.g. layer 1 gives 4,5,6 and 7,6,5.
			triangles[i*6 + 0] = 0 + i * 4;
			triangles[i*6 + 1] = 1 + i * 4;
			triangles[i*6 + 2] = 2 + i * 4;
			triangles[i*6 + 3] = 3 + i * 4;
			triangles[i*6 + 4] = 2 + i * 4;
			triangles[i*6 + 5] = 1 + i * 4;

			if (meshFilters[i].gameObject.name.Contains("Level")) {
				meshFilters[i].renderer.enabled = false;
			}
			else {
				Destroy(meshFilters[i].gameObject);
			}
		}

		
		Mesh mesh = new Mesh();
		mesh.MarkDynamic();
		mesh.RecalculateBounds();
		mesh.vertices = vertices;
		mesh.uv = uvs;
		mesh.triangles = triangles;
		mesh.colors = colors;
		GameObject meshObj = Instantiate(meshSeed, Vector3.zero, Quaternion.identity) as GameObject;
		mergedMesh = meshObj.GetComponent<MeshFilter>();
		mergedMesh.transform.parent = transform;
		mergedMesh.transform.localPosition = Vector3.zero;
		mergedMesh.mesh = mesh;

		meshesMerged = true;

		enabled = false;	// No more updating required

	}

	/// <summary>
	/// Has an effect only after a merge. The array is assigned back because editing the local copy
	/// alone does not change the mesh.
	/// </summary>
	public void SetMergedAlpha(float alpha) {
		if (colors != null && mergedMesh != null) {
			for (int i=0; i<colors.Length; i++) {
				colors[i].a = alpha;
			}
			mergedMesh.mesh.colors = colors;
		}
	}


	private void Update() {
		if (globalPause && !overrideGlobalPause) {
			return;
		}
		// Are we currently playing, Update the current frame
		if (isPlaying && !isPaused)
		{
			UpdateFrame();
		}
	}

	// Stop playback from current frame
	public void Stop() {
		if(isPlaying)
		{
			isPlaying = false;
			CancelInvoke();
		}
		if (meshes != null)
		{
			foreach (GameObject g in meshes)
			{
				if (g != null)
				{
					g.SetActive(false);
				}
			}
		}
	}
	
	// Resume animation playing
	public void Resume() {
		isPaused = false;
	}
	
	// Pause the current animation
	public void Pause() {
		isPaused = true;
		pauseTime = Time.time;
	}

	// Force the animation to stop on the specified frame
	public void FreezeAtFrame(int frame) {
		if (anim == null) {
			return;
		}
		SetFrame(frame);
		UpdateFrame();
		Pause();
	}

	// Reset the animation to the first frame
	public void Rewind() {
		// The next UpdateFrame draws frame 0, but then recomputes currentFrame from t and
		// startTime, which are left as they were.
		currentFrame = 0;
	}
	
	// Jump to a specific frame number
	public void SetFrame(int n) {
		if(anim != null)
		{
			// The clamp's upper bound is GetFrames() itself, not GetFrames()-1.
			currentFrame = Mathf.Clamp(n, 0, anim.GetFrames());
		}
	}

	// Load the animation file for playback
	public void LoadAnimation(string file) {
		DestroyMeshes();
		float scale = -1;
		if (anim != null) {
			scale = anim.GetScale();
			if (inheritScale) {
				scale = transform.lossyScale.x * vertexScale;
			}
		}
		if (textAsset != null) {
			anim = new AnimationType(ref textAsset);
		}
		else {
			anim = new AnimationType(file);
		}
		if (scale > 0) {
			anim.SetScale(scale);
		}
		meshArrayPopulated = false;
		hasLooped = false;
		meshFilters = new MeshFilter[anim.GetLayers()];
		meshList = new Mesh[anim.GetLayers()];
		meshes = new GameObject[anim.GetLayers()];
		// After this, CompareHashCodes and Jolt find no source to reload.
		if (clearDataAfterLoading) {
			resourceFile = null;
			textAsset = null;
		}
	}
	/// <summary>
	/// When newAsset is null the previous AnimationType stays, but its meshes are still destroyed
	/// and the arrays reallocated.
	/// </summary>
	public void LoadAnimation(ref TextAsset newAsset) {
		DestroyMeshes();
		float scale = -1;
		if (anim != null) {
			scale = anim.GetScale();
			if (inheritScale) {
				scale = transform.lossyScale.x * vertexScale;
			}
		}
		if (newAsset != null) {
			anim = new AnimationType(ref newAsset);
		}
		if (scale > 0) {
			anim.SetScale(scale);
		}
		meshArrayPopulated = false;
		hasLooped = false;
		meshFilters = new MeshFilter[anim.GetLayers()];
		meshList = new Mesh[anim.GetLayers()];
		meshes = new GameObject[anim.GetLayers()];
		if (clearDataAfterLoading) {
			resourceFile = null;
			textAsset = null;
		}
	}
	

	/// <summary>
	/// vertexScale keeps only the first scale set while it still equals 1: SetScale(2) sets it to
	/// 2, and a later SetScale(3) leaves it at 2.
	/// </summary>
	public void SetScale(float scale, bool forceRefresh = false) {
		if (anim != null) {
			if (vertexScale == 1) {
				vertexScale = scale;
			}
			anim.SetScale(scale);
			if (forceRefresh) {
				UpdateFrame();
			}
		}
	}

	public float GetScale() {
		if (anim == null) {
			print("AnimationManager::GetScale anim null");
			return -1;
		}
		return anim.GetScale();
	}
	
	
	// Set the alpha of the animation	
	public void SetAlpha(float alpha) {
		baseColor.a = alpha;
		if (alpha != 1)
		{
			colorChanged = true;
		}
		UpdateFrame();
	}

	/// <summary>
	/// Every layer gets the same array, which must match each quad's four vertices.
	/// </summary>
	public void SetColor(ref Color[] colors) {
		for (int i=0; i<meshFilters.Length; i++) {
			meshFilters[i].mesh.colors = colors;
		}
	}

	public void GetMeshFilters(ref MeshFilter[] meshesRef) {
		meshesRef = meshFilters;
	}

	/// <summary>
	/// Draws the frame held in currentFrame on entry, then computes the next one as round((t -
	/// startTime + deltaTime) * frameRate). For example, 0.5 s elapsed, a deltaTime of 0.02 and 30
	/// fps give round(15.6) = 16.
	/// </summary>
	public void UpdateFrame() {
		if(meshesMerged)
		{
			return;
		}

		CompareHashCodes();
		int frame = Mathf.Clamp(currentFrame, 0, anim.GetFrames());
		int layers = anim.GetLayers();
		int prevFrame = currentFrame;
		t += Time.deltaTime;
		currentFrame = Mathf.RoundToInt(((t - startTime + Time.deltaTime) * frameRate));
		for (int i = 0; i < layers; i++) {
			// An exception in one layer is ignored so the remaining layers still update.
			try {
				UpdateMesh(frame, i);
			}
			catch {
			}
		}
		
		if (mergeMeshes) {
			MergeAllLayers();
		}
		
		// Every layer mesh now exists, so later passes skip PopulateMeshArray until the next load.
		meshArrayPopulated = true;

		// Caps a forward jump at MAX_SKIP frames, e.g. previous 10 and computed 17 become 14.
		if (currentFrame - prevFrame > MAX_SKIP) {
			currentFrame = prevFrame + MAX_SKIP;
		}
		// Also flags a loop one step early: with 60 frames, going from 55 to 57 gives 57+2 ≥ 59.
		if (currentFrame >= anim.GetFrames()-1 || currentFrame + (currentFrame - prevFrame) >= anim.GetFrames() - 1)
		{
			hasLooped = true;
		}
		// Past the end, a looping animation resets its clock to frame 0; otherwise it holds the
		// last frame and Stop hides the layers.
		if (currentFrame > anim.GetFrames()-1) {
			hasLooped = true;
			if (isLooping) {
				// Start the animation over
				startTime = Time.time;
				t = startTime;
				prevFrame = 0;
				currentFrame = 0;
			} else {
				currentFrame = anim.GetFrames()-1;
				Stop();
			}
		}
		
		// Reached only when UpdateFrame is called before Start completes; that first call stops
		// playback.
		if (!isSetup) {
			isSetup = true;
			Stop ();
		}
	}
	
	/// <summary>
	/// Builds the layer on first use, refreshes colours only when colorChanged is set, and writes
	/// new corners. With clipAnim, if any corner lies beyond the scaled clip distance on x or y,
	/// the whole quad is moved 1000 units left. Bounds are then recalculated so culling follows the
	/// moved quad.
	/// </summary>
	private void UpdateMesh(int frame, int layer) {
		
		if (!meshArrayPopulated) {
			PopulateMeshArray(frame, layer);
		}
		MeshFilter mesh = meshFilters[layer];
		Mesh currentMesh = meshList[layer];
		if (currentMesh != null) {
			
			if (colorChanged)
			{
				currentMesh.colors = GetVertexColours(layer);
			}

			if (clipAnim) {
				tmpVertices = GetVertices(frame, layer);
				bool clip = false;
				float dist = clipDist * anim.GetScale();
				for (int i=0; i<tmpVertices.Length; i++) {
					if (Mathf.Abs(tmpVertices[i].x) > dist || Mathf.Abs(tmpVertices[i].y) > dist) {
						clip = true;
					}
				}
				if (clip) {
					for (int i=0; i<tmpVertices.Length; i++) {
						tmpVertices[i] = tmpVertices[i] + new Vector3(-1000,0,0);
					}
				}
				currentMesh.vertices = tmpVertices;
			}
			else
			{ 
				currentMesh.vertices = GetVertices(frame, layer);
			}
			currentMesh.RecalculateBounds();
		}
		else {
			print(gameObject.name + " currentMesh null");
		}
	}
	
	/// <summary>
	/// Computes the corners fresh from AnimationType.GetVertex rather than from its cached table.
	/// </summary>
	private Vector3[] GetVertices(int frame, int layer) {
		Vector3[] vertices = new Vector3[4];
		vertices[0] = anim.GetVertex(0, frame, layer, mirrorX);
		vertices[1] = anim.GetVertex(1, frame, layer, mirrorX);
		vertices[2] = anim.GetVertex(2, frame, layer, mirrorX);
		vertices[3] = anim.GetVertex(3, frame, layer, mirrorX);
		return vertices;
	}
	
	/// <summary>
	/// If the PackedImage is missing, it looks for one again before reading that layer's UVs.
	/// </summary>
	private Vector2[] GetUVs(int layer) {
		if (anim == null)
		{
			print("AnimationManager::GetUVs anim null in " + gameObject.name);
		}
		if (packedImageInstance == null)
		{
			print ("AnimationManager::GetUVs packedImageInstance null in " + gameObject.name);
			FindPackedImage();
		}
		int imageIndex = anim.GetImageIndex(layer);
		Vector2[] uvs = packedImageInstance.GetUVs(imageIndex);
		return uvs;
	}
	
	/// <summary>
	/// All three tint lists are checked only when layers1 is non-empty. The result is
	/// tintColor*baseColor*matching tints, repeated for the four corners.
	/// </summary>
	private Color[] GetVertexColours(int layer) {
		Color c = new Color(baseColor.r, baseColor.g, baseColor.b, baseColor.a);
		if (layers1.Length > 0) {
			foreach (int l in layers1) {
				if (l == layer) { c *= tint1; }
			}
			foreach (int l in layers2) {
				if (l == layer) { c *= tint2; }
			}
			foreach (int l in layers3) {
				if (l == layer) { c *= tint3; }
			}
		}
		
		Color[] colors = new Color[4];
		colors[0] = tintColor * c;
		colors[1] = tintColor * c;
		colors[2] = tintColor * c;
		colors[3] = tintColor * c;
		return colors;
	}

	/// <summary>
	/// If both sources are set, only the first branch runs, and LoadAnimation(string) itself reads
	/// textAsset when it is non-null.
	/// </summary>
	private void CompareHashCodes() {
		if (resourceFile != null && fileHashCode < 0) {
			fileHashCode = resourceFile.GetHashCode();
			LoadAnimation(resourceFile.name);
		}
		if (textAsset != null && fileHashCode < 0) {
			fileHashCode = textAsset.GetHashCode();
			LoadAnimation(ref textAsset);
		}
		if (packedImageInstance != null && packedImageInstance.gameObject.GetHashCode() != packedHashCode)
		{
			packedHashCode = packedImageInstance.gameObject.GetHashCode();
			SetupMaterial();
		}
	}
	/// <summary>
	/// False after each load until UpdateFrame has passed over every layer once.
	/// </summary>
	private bool meshArrayPopulated = false;
	public float vertexScale = 1.0f;
	private int oldFrame = -1;
	
	#endregion
	
	#region Private Methods

	/// <summary>
	/// Both windings of the quad's two triangles, so the quad is visible from either side.
	/// </summary>
	private int[] triangles = new int[]{ 0,1,2,3,2,1, 2,1,0,1,2,3 };
	/// <summary>
	/// Does nothing for a layer that already has an object; otherwise it creates the mesh,
	/// instance, filter and material for that layer.
	/// </summary>
	private void PopulateMeshArray(int frame, int layer) {
		if (meshes[layer] == null) {
			Mesh mesh = new Mesh();
			mesh.MarkDynamic();
			mesh.vertices = GetVertices(frame, layer);
			mesh.uv = GetUVs(layer);
			mesh.triangles = triangles;
			mesh.colors = GetVertexColours(layer);
			mesh.RecalculateBounds();
			meshes[layer] = Instantiate(meshSeed, Vector3.zero, Quaternion.identity) as GameObject;
			MeshFilter meshFilter = meshes[layer].GetComponent<MeshFilter>();
			meshFilters[layer] = meshFilter;
			meshFilter.mesh = mesh;
			meshList[layer] = mesh;
			meshes[layer].transform.parent = transform;
			meshes[layer].transform.localPosition = Vector3.zero;

			SetupLayerMaterial(layer);
		}
	}
	
	private void SetupMaterial() {
		if (packedImageInstance && meshes != null) {
			for (int i=0; i<meshes.Length; i++) {
				SetupLayerMaterial(i);
			}
		}
	}
	
	/// <summary>
	/// overrideMaterial takes precedence over the PackedImage material. Each object is named after
	/// its layer and its sub-image.
	/// </summary>
	private void SetupLayerMaterial(int layer) {
		if (meshes[layer] != null) {
			if (overrideMaterial == null) {
				meshes[layer].renderer.material = packedImageInstance.packedImageMaterial;
			} else {
				meshes[layer].renderer.material = overrideMaterial;
			}
			meshes[layer].name = "Layer " + layer + ": " + packedImageInstance.GetSubImage(anim.GetImageIndex(layer)).name;
		}
	}
	
	public GameObject[] GetMeshes() {
		return meshes;
	}
	
	/// <summary>
	/// Resets the clock before loading, so the redraw that follows starts from frame 0; isPlaying
	/// is left unchanged.
	/// </summary>
	public void SwitchAnimation(string newAnimation) {
		currentFrame = 0;
		startTime = Time.time;
		t = startTime;
		LoadAnimation(newAnimation);
		UpdateFrame();
	}
	public void SwitchAnimation(ref TextAsset newAnimation) {
		currentFrame = 0;
		startTime = Time.time;
		t = startTime;
		LoadAnimation(ref newAnimation);
		UpdateFrame();
	}
	
	/// <summary>
	/// Destroys every layer object and clears the layer arrays except meshList, which LoadAnimation
	/// reallocates.
	/// </summary>
	private void DestroyMeshes() {
		if (meshes != null) {
			foreach(GameObject obj in meshes) {
				if (obj != null) {
					Destroy(obj);
				}
			}
		}
		meshes = null;
		meshFilters = null;
		meshArrayPopulated = false;
	}
	
	/// <summary>
	/// Looks first for a tagged PackedImage with the prefab's name, then instantiates the prefab,
	/// then falls back to any tagged PackedImage, and finally autoplays if one was found.
	/// </summary>
	private void FindPackedImage() {

		// Search for our packedimage object in the scene
		if(packedImage != null)
		{

			// Search the scene for a prebuilt packed image
			GameObject[] scenePackedImages = GameObject.FindGameObjectsWithTag("PackedImage");
			if (scenePackedImages != null) {

				// Compare instance names with this gameObject name
				foreach(GameObject p in scenePackedImages) {
					PackedImage q = p.GetComponent<PackedImage>();
					// The loop does not break, so the last match wins.
					if (q && q.name == packedImage.name) {
						packedImageInstance = q;
					}
				}

			}
			
			// If still not found, create a new instance from the packedImage
			if(packedImageInstance == null)
			{	
				GameObject obj = Instantiate(packedImage, Vector3.zero, Quaternion.identity) as GameObject;
				PackedImage p = null;
				if (obj) {
					p = obj.GetComponent<PackedImage>();
				}

				if (p) {
					packedImageInstance = p;
					// The instance gets the prefab's name so later lookups by name find it instead
					// of creating another.
					p.name = packedImage.name;
				} else {
					Debug.LogWarning ("Packed Image Prefab Error: Packed Image prefab did not contain\nthe Packed Image class! This instance cannot be used!");	
					Destroy(obj);
				}
			}

		}

		// If we have no packed image instance, search for a packed image in the scene
		if (packedImageInstance == null) {
			GameObject result = GameObject.FindWithTag("PackedImage");
			PackedImage p = result != null ? result.GetComponent<PackedImage>() : null;
			if (p != null) {
				Debug.LogWarning ("No valid Packed Image prefab was specified! This is risky!\nUsing the 1st Packed Image instance found in the scene");
				packedImageInstance = p;
			} else {
				Debug.LogWarning ("Unable to start animation: No valid Packed Image prefab specified and no\nPacked Images found in the scene");
			}
		}

		// Autoplay if we have a valid packed image and set to play on awake
		if(packedImageInstance != null && playOnAwake)
		{
			Play();
		}
		
	}

	public PackedImage GetPackedImageInstance() {
		return packedImageInstance;
	}
	
	#endregion
	/// <summary>
	/// Largest number of frames UpdateFrame may advance in one call.
	/// </summary>
	private static int MAX_SKIP = 4;
	
	private void OnDisable() {
	
	}
	
	/// <summary>
	/// On first enable this runs before Start, when no PackedImage is known yet, so Play only
	/// resets timing; Start's FindPackedImage then starts playback.
	/// </summary>
	private void OnEnable() {
	
		if (playOnAwake) {
			Play ();
		}
		if (scaleOnAwake) {
			SetScale (vertexScale, false);
		}
	}

	/// <summary>
	/// Reloads the current source and restarts from frame 0, preferring textAsset; it does nothing
	/// while the object is inactive.
	/// </summary>
	public void Jolt() {
		if (!gameObject.activeInHierarchy) {
			return;
		}
		if (textAsset != null) {
			SwitchAnimation(ref textAsset);
		} else if (resourceFile != null) {
			SwitchAnimation(resourceFile.name);
		}

	}

}
