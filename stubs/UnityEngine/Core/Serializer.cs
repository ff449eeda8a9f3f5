// Part of the stand-in of the Unity engine: what Unity's serializer does to scripts' fields, for AddComponent
// (null serializable fields filled) and Instantiate (serialized fields copied, references inside the clone remapped).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Serializer
	{
		const int MaxDepth = 7;
		const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Assembly engine = typeof(Object).Assembly;

		static IEnumerable<FieldInfo> AllFields(Type type, Type stopAt)
		{
			for (Type t = type; t != null && t != stopAt && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(InstanceFields))
					yield return f;
		}

		static bool IsSerializableType(Type t)
		{
			if (t.IsArray)
				return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializableElement(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerializableElement(t.GetGenericArguments()[0]);
			return IsSerializableElement(t);
		}

		static bool IsSerializableElement(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			if (t.IsValueType)
				return t.Assembly == engine || t.IsSerializable;
			return IsSerializableClass(t);
		}

		static bool IsSerializableClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && !t.IsGenericType && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t)
				&& t.Assembly != typeof(object).Assembly && !t.IsArray;
		}

		static bool IsSerializedField(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
				return false;
			if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
				return false;
			return IsSerializableType(f.FieldType);
		}

		static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			return AllFields(type, typeof(MonoBehaviour)).Where(IsSerializedField);
		}

		internal static void FillNullFields(object target)
		{
			FillNullFields(target, 0);
		}

		static void FillNullFields(object target, int depth)
		{
			if (depth > MaxDepth || target.GetType().Assembly == engine)
				return;
			foreach (FieldInfo f in SerializedFields(target.GetType()))
			{
				if (f.GetValue(target) != null)
					continue;
				Type t = f.FieldType;
				if (t == typeof(string))
					f.SetValue(target, "");
				else if (t.IsArray)
					f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
				else if (t.IsGenericType)
					f.SetValue(target, Activator.CreateInstance(t));
				else if (IsSerializableClass(t))
				{
					// Unity makes one without a constructor call when the class has no parameterless constructor.
					object value = t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
					FillNullFields(value, depth + 1);
					f.SetValue(target, value);
				}
			}
		}

		// ---- Instantiate ----

		internal static GameObject CloneHierarchy(GameObject source)
		{
			var map = new Dictionary<Object, Object>();
			var pairs = new List<KeyValuePair<Component, Component>>();
			GameObject clone = CloneObjects(source, map, pairs);
			foreach (KeyValuePair<Component, Component> pair in pairs)
				CopyFields(pair.Key, pair.Value, map);
			return clone;
		}

		static GameObject CloneObjects(GameObject source, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			var clone = new GameObject(source.name);
			clone.tag = source.tag;
			clone.layer = source.layer;
			clone.selfActive = source.selfActive;
			map[source] = clone;
			map[source.transform] = clone.transform;
			clone.transform.localPosition = source.transform.localPosition;
			clone.transform.localRotation = source.transform.localRotation;
			clone.transform.localScale = source.transform.localScale;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed)
					continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				clone.Attach(copy);
				map[c] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			foreach (Transform child in source.transform.children)
				CloneObjects(child.gameObject, map, pairs).transform.SetParentKeepingLocal(clone.transform);
			return clone;
		}

		static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
		{
			var behaviour = source as Behaviour;
			if (behaviour != null)
				((Behaviour)target).enabled = behaviour.enabled;
			if (source.GetType().Assembly == engine)
			{
				// the engine's own components: their whole state is what Unity serializes
				foreach (FieldInfo f in AllFields(source.GetType(), typeof(Component)).Where(f => !f.IsInitOnly))
					f.SetValue(target, Remap(f.GetValue(source), map));
				return;
			}
			foreach (FieldInfo f in SerializedFields(source.GetType()))
				f.SetValue(target, CopyValue(f.GetValue(source), map, 0));
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			var o = value as Object;
			Object mapped;
			if ((object)o != null && map.TryGetValue(o, out mapped))
				return mapped;
			return value;
		}

		static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null || value is string || value.GetType().IsValueType)
				return value;
			if (value is Object)
				return Remap(value, map);
			var array = value as Array;
			if (array != null)
			{
				Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
					copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
				return copy;
			}
			var list = value as IList;
			if (list != null)
			{
				var copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list)
					copy.Add(CopyValue(item, map, depth + 1));
				return copy;
			}
			if (depth >= MaxDepth)
				return null;
			object result = Activator.CreateInstance(value.GetType(), true);
			foreach (FieldInfo f in SerializedFields(value.GetType()))
				f.SetValue(result, CopyValue(f.GetValue(value), map, depth + 1));
			return result;
		}

		// Instantiate of an asset such as a Material or a Mesh: a copy with its own arrays.
		internal static Object CloneAsset(Object original)
		{
			var copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
			copy.NewIdentity();
			foreach (FieldInfo f in AllFields(copy.GetType(), typeof(Object)).Where(f => !f.IsInitOnly))
			{
				var array = f.GetValue(copy) as Array;
				if (array != null)
					f.SetValue(copy, array.Clone());
			}
			return copy;
		}
	}
}
