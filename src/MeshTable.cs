/*
 * Rebuilds each mesh in meshes as a quad from the PackedImage sub-image named at the same index of
 * imageNames, using its vertices mirrored on x and its UVs. Names not found are skipped and any
 * exception for one mesh is swallowed; UpdateNextFrame defers the rebuild through Invoke with zero
 * delay.
 */
using UnityEngine;

public class MeshTable : MonoBehaviour {
	public PackedImage packedImage;
	public Mesh[] meshes;
	public string[] imageNames;

	public void UpdateMeshes () {
		for(int i=0; i<meshes.Length; i++){
			UpdateMesh(i);
		}
	}

	public void UpdateNextFrame () {
		Invoke("UpdateMeshes",0f);
	}

	private void UpdateMesh (int i) {
		int index = packedImage.GetIndexForImageName(imageNames[i]);
		if(index < 0){
			return;
		}
		try{
			Vector3[] n_vertices = packedImage.GetVertices(index);
			for(int j=0; j<n_vertices.Length; j++){
				n_vertices[j] = new Vector3(n_vertices[j].x * -1f , n_vertices[j].y, n_vertices[j].z);
			}
			Vector2[] n_uvs = packedImage.GetUVs(index);
			// Two triangles, {0,1,2} and {3,2,1}, over the four corners in the order GetVertices
			// returns them.
			int[] n_triangles = new int[6]{0,1,2,3,2,1};
			
			meshes[i].vertices = n_vertices;
			meshes[i].uv = n_uvs;
			meshes[i].triangles = n_triangles;
			
			meshes[i].RecalculateBounds();
			meshes[i].Optimize();
	}catch{
	}
	}
}
