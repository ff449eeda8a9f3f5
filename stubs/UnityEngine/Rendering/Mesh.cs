// Part of the stand-in of the Unity engine: meshes (vertex data and bounds) and the mesh filters that hold them.
using System;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] meshVertices = new Vector3[0];
		Vector3[] meshNormals = new Vector3[0];
		Vector2[] meshUv = new Vector2[0];
		Color[] meshColors = new Color[0];
		int[] meshTriangles = new int[0];
		Bounds meshBounds;

		// The filters that own this mesh, and may write to it through MeshFilter.mesh without copying it.
		MeshFilter[] owners = new MeshFilter[0];

		public Mesh()
		{
		}

		// A w x h quad centred on the origin in the XY plane, facing -Z (towards a default camera),
		// with uv 0..1: vertices bottom-left, bottom-right, top-left, top-right.
		public static Mesh Quad(float width, float height)
		{
			float x = width * 0.5f, y = height * 0.5f;
			var mesh = new Mesh();
			mesh.name = "Quad";
			mesh.vertices = new[] { new Vector3(-x, -y, 0f), new Vector3(x, -y, 0f), new Vector3(-x, y, 0f), new Vector3(x, y, 0f) };
			mesh.uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
			mesh.normals = new[] { Vector3.back, Vector3.back, Vector3.back, Vector3.back };
			mesh.triangles = new[] { 0, 2, 3, 0, 3, 1 };
			return mesh;
		}

		internal Mesh Copy()
		{
			var copy = new Mesh();
			copy.name = name;
			copy.meshVertices = (Vector3[])meshVertices.Clone();
			copy.meshNormals = (Vector3[])meshNormals.Clone();
			copy.meshUv = (Vector2[])meshUv.Clone();
			copy.meshColors = (Color[])meshColors.Clone();
			copy.meshTriangles = (int[])meshTriangles.Clone();
			copy.meshBounds = meshBounds;
			return copy;
		}

		internal bool IsOwnedBy(MeshFilter filter)
		{
			return Array.IndexOf(owners, filter) >= 0;
		}

		internal void AddOwner(MeshFilter filter)
		{
			if (IsOwnedBy(filter))
				return;
			var grown = new MeshFilter[owners.Length + 1];
			Array.Copy(owners, grown, owners.Length);
			grown[owners.Length] = filter;
			owners = grown;
		}

		public int vertexCount
		{
			get { return meshVertices.Length; }
		}

		// Every array property reads and writes copies, as in Unity.
		// Giving vertices of another count resizes the other vertex arrays that have data; the
		// bounds are computed automatically only when the mesh had no vertices before (otherwise
		// RecalculateBounds does it), and vertices fewer than the triangles use are refused.
		public Vector3[] vertices
		{
			get { return (Vector3[])meshVertices.Clone(); }
			set
			{
				Vector3[] v = value == null ? new Vector3[0] : (Vector3[])value.Clone();
				foreach (int index in meshTriangles)
					if (index >= v.Length)
					{
						Debug.LogError("Mesh.vertices is too small: the triangles use more vertices than the " + v.Length + " given.");
						return;
					}
				bool hadNone = meshVertices.Length == 0;
				if (v.Length != meshVertices.Length)
				{
					meshNormals = Resized(meshNormals, v.Length);
					meshUv = Resized(meshUv, v.Length);
					meshColors = Resized(meshColors, v.Length);
				}
				meshVertices = v;
				if (hadNone)
					RecalculateBounds();
			}
		}

		static T[] Resized<T>(T[] array, int length)
		{
			if (array.Length == 0)
				return array;
			var resized = new T[length];
			Array.Copy(array, resized, Math.Min(array.Length, length));
			return resized;
		}

		bool FitsVertices(int length, string what)
		{
			if (length == 0 || length == meshVertices.Length)
				return true;
			Debug.LogError("Mesh." + what + " is out of bounds: it must have as many elements as Mesh.vertices (" + meshVertices.Length + "), not " + length + ".");
			return false;
		}

		public Vector3[] normals
		{
			get { return (Vector3[])meshNormals.Clone(); }
			set
			{
				Vector3[] v = value ?? new Vector3[0];
				if (FitsVertices(v.Length, "normals"))
					meshNormals = (Vector3[])v.Clone();
			}
		}

		public Vector2[] uv
		{
			get { return (Vector2[])meshUv.Clone(); }
			set
			{
				Vector2[] v = value ?? new Vector2[0];
				if (FitsVertices(v.Length, "uv"))
					meshUv = (Vector2[])v.Clone();
			}
		}

		public Color[] colors
		{
			get { return (Color[])meshColors.Clone(); }
			set
			{
				Color[] v = value ?? new Color[0];
				if (FitsVertices(v.Length, "colors"))
					meshColors = (Color[])v.Clone();
			}
		}

		// Assigning triangles recalculates the bounds, as in Unity; indices past the vertices are refused.
		public int[] triangles
		{
			get { return (int[])meshTriangles.Clone(); }
			set
			{
				int[] v = value ?? new int[0];
				if (v.Length % 3 != 0)
				{
					Debug.LogError("Failed setting triangles: the number of indices must be a multiple of 3.");
					return;
				}
				foreach (int index in v)
					if (index < 0 || index >= meshVertices.Length)
					{
						Debug.LogError("Failed setting triangles: some indices refer to vertices past the " + meshVertices.Length + " the mesh has.");
						return;
					}
				meshTriangles = (int[])v.Clone();
				RecalculateBounds();
			}
		}

		// The local box around the vertices.
		public Bounds bounds
		{
			get { return meshBounds; }
			set { meshBounds = value; }
		}

		public void RecalculateBounds()
		{
			if (meshVertices.Length == 0)
			{
				meshBounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			var box = new Bounds(meshVertices[0], Vector3.zero);
			for (int i = 1; i < meshVertices.Length; i++)
				box.Encapsulate(meshVertices[i]);
			meshBounds = box;
		}

		// Each vertex gets the normalised sum of the (area-weighted) normals of the triangles that use it;
		// the front of a triangle is the side its vertices turn clockwise on.
		public void RecalculateNormals()
		{
			var sums = new Vector3[meshVertices.Length];
			for (int i = 0; i + 2 < meshTriangles.Length; i += 3)
			{
				int a = meshTriangles[i], b = meshTriangles[i + 1], c = meshTriangles[i + 2];
				Vector3 n = Vector3.Cross(meshVertices[b] - meshVertices[a], meshVertices[c] - meshVertices[a]);
				sums[a] += n;
				sums[b] += n;
				sums[c] += n;
			}
			for (int i = 0; i < sums.Length; i++)
				sums[i] = sums[i].normalized;
			meshNormals = sums;
		}

		public void Clear()
		{
			meshVertices = new Vector3[0];
			meshNormals = new Vector3[0];
			meshUv = new Vector2[0];
			meshColors = new Color[0];
			meshTriangles = new int[0];
			meshBounds = new Bounds(Vector3.zero, Vector3.zero);
		}

		// Hints for the graphics driver: nothing to do here.
		public void MarkDynamic()
		{
		}

		public void Optimize()
		{
		}
	}

	public class MeshFilter : Component
	{
		Mesh current;

		public Mesh sharedMesh
		{
			get { return current; }
			set { current = value; }
		}

		// The first read gives this filter its own copy of the shared mesh (named "... Instance") and
		// uses it from then on, so clones of one prefab never write to one mesh; with no mesh a new
		// empty one is made. An assigned mesh becomes this filter's own (shared with any other filter it was assigned to).
		public Mesh mesh
		{
			get
			{
				if (current == null)
				{
					current = new Mesh();
					current.AddOwner(this);
				}
				else if (!current.IsOwnedBy(this))
				{
					Mesh copy = current.Copy();
					copy.name = current.name + " Instance";
					copy.AddOwner(this);
					current = copy;
				}
				return current;
			}
			set
			{
				current = value;
				if (value != null)
					value.AddOwner(this);
			}
		}
	}
}
