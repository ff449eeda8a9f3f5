// Part of the stand-in of the Unity engine: materials and shaders, holding named colours, floats and textures.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> loaded = new Dictionary<string, Shader>();

		Shader(string name)
		{
			this.name = name;
		}

		// There are no shader files: every name finds a shader, the same object for the same name.
		public static Shader Find(string name)
		{
			if (name == null)
				return null;
			Shader found;
			if (!loaded.TryGetValue(name, out found) || found.destroyed)
			{
				found = new Shader(name);
				loaded[name] = found;
			}
			return found;
		}

		// The queue a material with this shader draws in: transparent and particle shaders after the opaque ones.
		internal int defaultQueue
		{
			get
			{
				string n = name ?? "";
				if (n.IndexOf("Transparent", StringComparison.OrdinalIgnoreCase) >= 0 || n.IndexOf("Particles", StringComparison.OrdinalIgnoreCase) >= 0)
					return 3000;
				return 2000;
			}
		}
	}

	public class Material : Object
	{
		enum Kind
		{
			Color,
			Float,
			Texture
		}

		// One named property. Kept in an array of structs so a copy of the material
		// (new Material(m), or Instantiate, which copies arrays) never shares them.
		struct Property
		{
			public string name;
			public Kind kind;
			public Color color;
			public float value;
			public Texture texture;
		}

		Property[] properties = new Property[0];
		Shader materialShader;
		int queue = -1;

		// The renderer that made this material as its own instance (see Renderer.material).
		internal Renderer instanceOwner;

		public Material(Shader shader)
		{
			materialShader = shader;
		}

		public Material(Material source)
		{
			if ((object)source == null)
				throw new ArgumentNullException("source");
			name = source.name;
			materialShader = source.materialShader;
			properties = (Property[])source.properties.Clone();
			queue = source.queue;
		}

		public Shader shader
		{
			get { return materialShader; }
			set { materialShader = value; }
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		// -1 means the shader's own queue, as in Unity.
		public int renderQueue
		{
			get { return queue >= 0 ? queue : (materialShader == null ? 2000 : materialShader.defaultQueue); }
			set { queue = value; }
		}

		int Find(string propertyName, Kind kind)
		{
			for (int i = 0; i < properties.Length; i++)
				if (properties[i].kind == kind && properties[i].name == propertyName)
					return i;
			return -1;
		}

		int FindOrAdd(string propertyName, Kind kind)
		{
			int i = Find(propertyName, kind);
			if (i >= 0)
				return i;
			var grown = new Property[properties.Length + 1];
			Array.Copy(properties, grown, properties.Length);
			grown[properties.Length].name = propertyName;
			grown[properties.Length].kind = kind;
			properties = grown;
			return properties.Length - 1;
		}

		public void SetColor(string propertyName, Color color)
		{
			int i = FindOrAdd(propertyName, Kind.Color);
			properties[i].color = color;
		}

		// A colour never set reads as white for "_Color" (the default of Unity's shaders) and as clear otherwise.
		public Color GetColor(string propertyName)
		{
			int i = Find(propertyName, Kind.Color);
			if (i >= 0)
				return properties[i].color;
			return propertyName == "_Color" ? Color.white : Color.clear;
		}

		public void SetFloat(string propertyName, float value)
		{
			int i = FindOrAdd(propertyName, Kind.Float);
			properties[i].value = value;
		}

		public float GetFloat(string propertyName)
		{
			int i = Find(propertyName, Kind.Float);
			return i >= 0 ? properties[i].value : 0f;
		}

		public void SetTexture(string propertyName, Texture texture)
		{
			int i = FindOrAdd(propertyName, Kind.Texture);
			properties[i].texture = texture;
		}

		public Texture GetTexture(string propertyName)
		{
			int i = Find(propertyName, Kind.Texture);
			return i >= 0 ? properties[i].texture : null;
		}

		// Shaders have no property lists here: a material has "_Color", "_MainTex" and whatever was set on it.
		public bool HasProperty(string propertyName)
		{
			if (propertyName == "_Color" || propertyName == "_MainTex")
				return true;
			foreach (Property p in properties)
				if (p.name == propertyName)
					return true;
			return false;
		}
	}
}
