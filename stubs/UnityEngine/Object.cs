// Stand-in for the Unity engine: Object, the base of every engine object (names, flags, destroy, copy, find).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61
	}

	public class MissingReferenceException : Exception
	{
		public MissingReferenceException(string message) : base(message) { }
	}

	public class Object
	{
		static int nextInstanceId;
		// Every object ever made, weakly held, for Resources.FindObjectsOfTypeAll.
		static readonly List<WeakReference<Object>> registry = new List<WeakReference<Object>>();

		int instanceId;
		string objectName = "";
		internal bool isDestroyed;

		public HideFlags hideFlags { get; set; }

		public Object()
		{
			instanceId = --nextInstanceId;
			lock (registry)
			{
				if (registry.Count > 1024 && (registry.Count & 1023) == 0)
					registry.RemoveAll(w => !w.TryGetTarget(out Object o) || o.isDestroyed);
				registry.Add(new WeakReference<Object>(this));
			}
		}

		public virtual string name
		{
			get => objectName;
			set => objectName = value ?? "";
		}

		public int GetInstanceID() => instanceId;

		internal static List<Object> AllLiveObjects()
		{
			var list = new List<Object>();
			lock (registry)
			{
				registry.RemoveAll(w => !w.TryGetTarget(out Object o) || o.isDestroyed);
				foreach (var w in registry)
					if (w.TryGetTarget(out Object o)) list.Add(o);
			}
			return list;
		}

		// A destroyed object compares equal to null, as in Unity.
		static bool IsNull(Object o) => ReferenceEquals(o, null) || o.isDestroyed;

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) => !(a == b);

		public static implicit operator bool(Object exists) => !IsNull(exists);

		public override bool Equals(object other)
		{
			if (other is Object o) return this == o;
			return other == null && isDestroyed;
		}

		public override int GetHashCode() => instanceId;

		// Unity throws this when a destroyed object is used.
		internal void CheckAlive()
		{
			if (isDestroyed)
				throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.\nYour script should either check if it is null or you should not destroy the object.");
		}

		public override string ToString() => (isDestroyed ? "null" : name) + " (" + GetType().FullName + ")";

		// ---- destroying ----

		public static void Destroy(Object obj) => Destroy(obj, 0f);

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			Engine.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

		/// <summary>
		/// This stub ignores allowDestroyingAssets and destroys any object passed. Unity refuses to
		/// destroy an asset unless the flag is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj)) return;
			Engine.DestroyNow(obj);
		}

		// What a destroy does to this kind of object; GameObject and Component override it.
		internal virtual void OnEngineDestroy() => isDestroyed = true;

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.go;
			if (IsNull(go)) return;
			go.tr.root.go.keepOnLoad = true;
		}

		// ---- copying ----

		public static Object Instantiate(Object original)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			return Cloner.Clone(original, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			return Cloner.Clone(original, position, rotation);
		}

		// Used by Cloner for objects that are not GameObjects or Components (assets).
		internal Object ShallowCopy()
		{
			var copy = (Object)MemberwiseClone();
			copy.instanceId = --nextInstanceId;
			lock (registry) registry.Add(new WeakReference<Object>(copy));
			return copy;
		}

		// ---- finding ----

		// Active scene objects (and enabled-or-not components on active objects) of a type.
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (var go in Engine.SceneObjectsSnapshot())
			{
				if (go.isDestroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (var c in go.components)
					if (!c.isDestroyed && type.IsInstanceOfType(c)) found.Add(c);
			}
			return found.ToArray();
		}

		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
	}
}
