// Part of the stand-in of the Unity engine: renderers, which draw nothing but hold materials and give world bounds.
namespace UnityEngine
{
	public class Renderer : Component
	{
		bool rendererEnabled = true;
		Material shared;

		// Not a Behaviour in Unity: a renderer has its own switch and sends no messages.
		public bool enabled
		{
			get { return rendererEnabled; }
			set { rendererEnabled = value; }
		}

		public bool isVisible
		{
			get { return rendererEnabled && gameObject != null && gameObject.activeInHierarchy; }
		}

		public Material sharedMaterial
		{
			get { return shared; }
			set { shared = value; }
		}

		// The first read makes this renderer its own copy of the shared material, named "... (Instance)",
		// and uses it from then on, so changing it changes this object only. Assigning a material
		// uses it as the shared one: the next read copies it again.
		public Material material
		{
			get
			{
				if (shared == null)
					return null;
				if (shared.instanceOwner != this)
				{
					var copy = new Material(shared);
					copy.name = shared.name + " (Instance)";
					copy.instanceOwner = this;
					shared = copy;
				}
				return shared;
			}
			set { shared = value; }
		}

		// The world-space box around what the renderer draws: the mesh's local bounds, or the text's box,
		// with its corners taken through the transform. With nothing to draw, an empty box at the position.
		public Bounds bounds
		{
			get
			{
				Transform t = transform;
				if (t == null)
					return new Bounds(Vector3.zero, Vector3.zero);
				var filter = GetComponent<MeshFilter>();
				if (filter != null)
				{
					Mesh mesh = filter.sharedMesh;
					if (mesh != null)
						return WorldBox(t, mesh.bounds);
				}
				else
				{
					var text = GetComponent<TextMesh>();
					if (text != null)
					{
						Bounds box;
						if (TextLayout.LocalBox(text, out box))
							return WorldBox(t, box);
					}
				}
				return new Bounds(t.position, Vector3.zero);
			}
		}

		internal static Bounds WorldBox(Transform t, Bounds local)
		{
			Vector3 lo = local.min, hi = local.max;
			var world = new Bounds(t.TransformPoint(lo), Vector3.zero);
			for (int i = 1; i < 8; i++)
			{
				var corner = new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, (i & 4) == 0 ? lo.z : hi.z);
				world.Encapsulate(t.TransformPoint(corner));
			}
			return world;
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class TrailRenderer : Renderer
	{
		public float time = 5f;
		public float startWidth = 1f;
		public float endWidth = 1f;
	}
}
