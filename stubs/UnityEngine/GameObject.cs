// Stand-in for the Unity engine: GameObject, a named node holding components, with activation and lookup.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfFlag = true;
		// A prefab template (Resources): not in the scene, gets no messages.
		internal bool isTemplate;
		internal bool keepOnLoad;
		internal bool beingDestroyed;

		public bool isStatic { get; set; }
		/// <summary>
		/// Any string is kept as the tag here, unlike Unity, which throws when the tag is not
		/// defined in the project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is stored here, unlike Unity, which accepts only layers 0 to 31 and logs an
		/// error for other values.
		/// </summary>
		public int layer { get; set; }

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, false) { }

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (var t in components) AddComponent(t);
		}

		internal GameObject(string name, bool template)
		{
			this.name = name;
			isTemplate = template;
			var tr = new Transform();
			tr.go = this;
			components.Add(tr);
			if (!template) Engine.AddSceneObject(this);
		}

		public Transform transform
		{
			get { CheckAlive(); return tr; }
		}

		internal Transform tr => (Transform)components[0];
		public GameObject gameObject => this;

		public Renderer renderer => GetComponent<Renderer>();
		public AudioSource audio => GetComponent<AudioSource>();
		public Camera camera => GetComponent<Camera>();

		public bool activeSelf => activeSelfFlag;

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = tr; t != null; t = t.parentTransform)
					if (!t.go.activeSelfFlag) return false;
				return true;
			}
		}

		// Unity 3 name for activeSelf/SetActive, still present in Unity 4.
		public bool active
		{
			get => activeInHierarchy;
			set => SetActive(value);
		}

		public void SetActive(bool value)
		{
			CheckAlive();
			if (activeSelfFlag == value) return;
			bool wasActive = activeInHierarchy;
			activeSelfFlag = value;
			bool nowActive = activeInHierarchy;
			if (isTemplate || wasActive == nowActive) return;
			if (nowActive) Engine.Activate(this);
			else Engine.Deactivate(this);
		}

		// ---- components ----

		public Component AddComponent(Type componentType)
		{
			CheckAlive();
			if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
			{
				Debug.LogError("AddComponent asking for invalid type " + componentType);
				return null;
			}
			if (componentType == typeof(Transform)) return null;
			foreach (Type req in Required(componentType))
				if (GetComponent(req) == null) AddComponent(req);
			var c = (Component)Activator.CreateInstance(componentType, true);
			c.go = this;
			components.Add(c);
			if (!isTemplate && activeInHierarchy) Engine.AwakeAndEnable(c);
			return c;
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		// Adds without running Awake/OnEnable (scene and prefab loading, copying).
		internal Component AddComponentSilently(Type componentType)
		{
			if (componentType == typeof(Transform)) return tr;
			foreach (Type req in Required(componentType))
				if (GetComponent(req) == null) AddComponentSilently(req);
			var c = (Component)Activator.CreateInstance(componentType, true);
			c.go = this;
			components.Add(c);
			return c;
		}

		// Components named by [RequireComponent] on the type or its bases.
		static IEnumerable<Type> Required(Type type) =>
			type.GetCustomAttributes(typeof(RequireComponent), true).Cast<RequireComponent>()
				.SelectMany(r => new[] { r.m_Type0, r.m_Type1, r.m_Type2 }).Where(t => t != null);

		public Component GetComponent(Type type)
		{
			CheckAlive();
			foreach (var c in components)
				if (!c.isDestroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>() where T : Component => GetComponent(typeof(T)) as T;

		public Component GetComponent(string type)
		{
			CheckAlive();
			foreach (var c in components)
				if (!c.isDestroyed && c.GetType().Name == type) return c;
			return null;
		}

		public Component[] GetComponents(Type type) => components.Where(c => !c.isDestroyed && type.IsInstanceOfType(c)).ToArray();

		public T[] GetComponents<T>() where T : Component => components.Where(c => !c.isDestroyed).OfType<T>().ToArray();

		// ---- finding ----

		// Active scene objects only; "a/b" paths go down from a root, as in Unity.
		public static GameObject Find(string name)
		{
			if (name == null) return null;
			bool fromRoot = name.StartsWith("/");
			string[] parts = name.TrimStart('/').Split('/');
			foreach (var go in Engine.SceneObjectsSnapshot())
			{
				if (go.isDestroyed || go.name != parts[parts.Length - 1] || !go.activeInHierarchy) continue;
				Transform cur = go.tr;
				bool ok = true;
				for (int i = parts.Length - 2; ok && i >= 0; i--)
				{
					cur = cur.parentTransform;
					ok = cur != null && cur.go.name == parts[i];
				}
				if (ok && (!fromRoot || cur.parentTransform == null)) return go;
			}
			return null;
		}

		internal override void OnEngineDestroy() => Engine.DestroyGameObject(this);
	}
}
