// Stand-in for the Unity engine: Component (attached to a GameObject) and Behaviour (can be enabled or disabled).
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject
		{
			get { CheckAlive(); return go; }
		}

		public Transform transform
		{
			get { CheckAlive(); return go?.tr; }
		}
		public Renderer renderer => go?.GetComponent<Renderer>();
		public AudioSource audio => go?.GetComponent<AudioSource>();
		public Camera camera => go?.GetComponent<Camera>();

		// A component's name is its GameObject's name.
		public override string name
		{
			get => go != null ? go.name : base.name;
			set { if (go != null) go.name = value; else base.name = value; }
		}

		public Component GetComponent(Type type) => go.GetComponent(type);
		public T GetComponent<T>() where T : Component => go.GetComponent<T>();
		public Component GetComponent(string type) => go.GetComponent(type);
		public Component[] GetComponents(Type type) => go.GetComponents(type);
		public T[] GetComponents<T>() where T : Component => go.GetComponents<T>();

		internal override void OnEngineDestroy() => Engine.DestroyComponent(this);
	}

	public class Behaviour : Component
	{
		internal bool enabledFlag = true;
		internal bool awoken;
		internal bool started;
		internal bool enableCalled;

		public bool enabled
		{
			get => enabledFlag;
			set
			{
				if (enabledFlag == value) return;
				enabledFlag = value;
				if (isDestroyed || go == null || go.isTemplate || !go.activeInHierarchy || !awoken) return;
				if (value) Engine.CallOnEnable(this);
				else Engine.CallOnDisable(this);
			}
		}
	}
}
