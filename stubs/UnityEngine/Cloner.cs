// Stand-in for the Unity engine: Instantiate's copying (a GameObject hierarchy with serialized fields, refs inside remapped).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			GameObject srcRoot = original as GameObject ?? (original as Component)?.go;
			if (srcRoot == null)
			{
				Object copy = original.ShallowCopy();
				if (copy is Texture2D tex) tex.DetachPixels();
				copy.name = original.name + "(Clone)";
				return copy;
			}

			var map = new Dictionary<Object, Object>();
			GameObject root = CreateShells(srcRoot, map);
			root.name = srcRoot.name + "(Clone)";
			foreach (var pair in map.ToArray())
				if (pair.Key is Component sc) CopyComponent(sc, (Component)pair.Value, map);
			if (position.HasValue) root.tr.localPosition = position.Value;
			if (rotation.HasValue) root.tr.localRotation = rotation.Value;
			if (root.activeSelfFlag) Engine.Activate(root);
			return map[original];
		}

		static GameObject CreateShells(GameObject src, Dictionary<Object, Object> map)
		{
			var dst = new GameObject(src.name, false)
			{
				activeSelfFlag = src.activeSelfFlag,
				tag = src.tag,
				layer = src.layer,
				isStatic = src.isStatic,
				hideFlags = src.hideFlags
			};
			map[src] = dst;
			Transform st = src.tr, dt = dst.tr;
			dt.localPosition = st.localPosition;
			dt.localRotation = st.localRotation;
			dt.localScale = st.localScale;
			map[st] = dt;
			foreach (var c in src.components)
			{
				if (c is Transform || c.isDestroyed) continue;
				var dc = (Component)Activator.CreateInstance(c.GetType(), true);
				dc.go = dst;
				dc.hideFlags = c.hideFlags;
				dst.components.Add(dc);
				map[c] = dc;
			}
			foreach (var child in st.children)
			{
				if (child.go.isDestroyed) continue;
				GameObject dchild = CreateShells(child.go, map);
				dchild.tr.AttachTo(dt);
			}
			return dst;
		}

		static void CopyComponent(Component src, Component dst, Dictionary<Object, Object> map)
		{
			if (src is Transform) return;
			if (src is Behaviour sb) ((Behaviour)dst).enabledFlag = sb.enabledFlag;
			foreach (FieldInfo f in FieldsToCopy(src.GetType()))
				f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
		}

		// Scripts: their serialized fields. Engine components: all their own state.
		static FieldInfo[] FieldsToCopy(Type type)
		{
			if (fieldCache.TryGetValue(type, out var fields)) return fields;
			var list = new List<FieldInfo>();
			bool engineType = type.Assembly == typeof(Object).Assembly;
			for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != null; t = t.BaseType)
			{
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (engineType ? !f.IsInitOnly : SceneLoader.IsSerialized(f) && CanSerialize(f.FieldType)) list.Add(f);
				}
			}
			fields = list.ToArray();
			fieldCache[type] = fields;
			return fields;
		}

		// The kinds of values Unity's serializer keeps.
		static bool CanSerialize(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsValueType && t.Assembly == typeof(Object).Assembly) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && CanSerialize(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return CanSerialize(t.GetGenericArguments()[0]);
			if (t.IsGenericType || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			switch (v)
			{
				// A null field stays null in the copy, unlike Unity, whose serializer gives a null
				// array, List or [Serializable] class field a new empty value.
				case null: return null;
				case Object uo: return map.TryGetValue(uo, out Object mapped) ? mapped : uo;
				case string _: return v;
				case Array arr:
				{
					var copy = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
					for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map, depth), i);
					return copy;
				}
				case IList list when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
				{
					var copy = (IList)Activator.CreateInstance(v.GetType());
					foreach (var item in list) copy.Add(CopyValue(item, map, depth));
					return copy;
				}
			}
			Type t = v.GetType();
			// Engine-assembly values come back unchanged, so a reference-type one ends up shared
			// by the original and the copy, where Unity's serializer copies its data.
			if (t.IsPrimitive || t.IsEnum || t.Assembly == typeof(Object).Assembly) return v;
			// A nested [Serializable] class or struct (Unity stops at depth 7).
			if (depth > 7 || !CanSerialize(t)) return t.IsValueType ? v : null;
			object obj = Activator.CreateInstance(t, true);
			foreach (FieldInfo f in NestedFields(t))
				f.SetValue(obj, CopyValue(f.GetValue(v), map, depth + 1));
			return obj;
		}

		static FieldInfo[] NestedFields(Type type)
		{
			if (fieldCache.TryGetValue(type, out var fields)) return fields;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (SceneLoader.IsSerialized(f) && CanSerialize(f.FieldType)) list.Add(f);
			fields = list.ToArray();
			fieldCache[type] = fields;
			return fields;
		}
	}
}
