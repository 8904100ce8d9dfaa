// Stand-in for the Unity engine: the player loop (scene list, lifecycle messages, coroutines, invokes, destroys, level loads).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Engine
	{
		static readonly List<GameObject> sceneObjects = new List<GameObject>();
		static GameObject[] sceneSnapshot;
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly List<AsyncOperation> asyncOps = new List<AsyncOperation>();
		static readonly List<(Object obj, double at)> pendingDestroys = new List<(Object, double)>();
		static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();
		static string pendingLevel;
		static bool quitMessageSent;
		internal static bool inFrame;

		sealed class InvokeEntry
		{
			public MonoBehaviour owner;
			public string name;
			public double due;
			public float repeat;
		}

		// ---- scene list ----

		internal static void AddSceneObject(GameObject go)
		{
			sceneObjects.Add(go);
			sceneSnapshot = null;
		}

		internal static GameObject[] SceneObjectsSnapshot() => sceneSnapshot ??= sceneObjects.ToArray();

		// ---- messages ----

		// A message method by name on the script's own class or its bases, public or not.
		internal static MethodInfo FindMethod(Type type, string name, int paramCount)
		{
			var key = (type, name, paramCount);
			if (methodCache.TryGetValue(key, out var found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name && m.GetParameters().Length == paramCount && !m.ContainsGenericParameters)
					{
						found = m;
						break;
					}
				}
				if (found != null) break;
			}
			methodCache[key] = found;
			return found;
		}

		internal static void Send(Component c, string message, params object[] args)
		{
			if (!(c is MonoBehaviour)) return;
			MethodInfo m = FindMethod(c.GetType(), message, args.Length);
			if (m == null) return;
			// The return value is dropped, so a Start or other message written as an IEnumerator
			// never runs its body, unlike Unity, which runs such a Start as a coroutine.
			Call(c, m, args);
		}

		static object Call(object target, MethodInfo m, object[] args)
		{
			try
			{
				return m.Invoke(target, args.Length == 0 ? null : args);
			}
			catch (TargetInvocationException e)
			{
				LogException(e.InnerException ?? e);
			}
			catch (Exception e)
			{
				LogException(e);
			}
			return null;
		}

		internal static void LogException(Exception e) => Debug.LogException(e);

		// ---- activation ----

		internal static void AwakeAndEnable(Component c)
		{
			if (!(c is Behaviour b) || b.isDestroyed) return;
			if (!b.awoken)
			{
				b.awoken = true;
				Send(b, "Awake");
			}
			if (!b.isDestroyed && b.enabledFlag && !b.enableCalled && b.go.activeInHierarchy) CallOnEnable(b);
		}

		internal static void CallOnEnable(Behaviour b)
		{
			b.enableCalled = true;
			Send(b, "OnEnable");
		}

		internal static void CallOnDisable(Behaviour b)
		{
			if (!b.enableCalled) return;
			b.enableCalled = false;
			Send(b, "OnDisable");
		}

		// The object has just become active in the hierarchy: wake and enable it and its active children.
		internal static void Activate(GameObject go)
		{
			foreach (var c in go.components.ToArray())
			{
				if (!go.activeInHierarchy || go.isDestroyed) return;
				AwakeAndEnable(c);
			}
			foreach (var child in go.tr.children.ToArray())
				if (child.go.activeSelfFlag && go.activeInHierarchy) Activate(child.go);
		}

		// The object has just become inactive: disable its scripts, stop their coroutines, same for children.
		internal static void Deactivate(GameObject go)
		{
			foreach (var c in go.components.ToArray())
			{
				if (c is Behaviour b) CallOnDisable(b);
				if (c is MonoBehaviour mb) StopCoroutines(mb, co => true);
			}
			foreach (var child in go.tr.children.ToArray())
				if (child.go.activeSelfFlag) Deactivate(child.go);
		}

		// ---- destroying ----

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			pendingDestroys.Add((obj, Time.timeD + Math.Max(0f, delay)));
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.isDestroyed) return;
			obj.OnEngineDestroy();
		}

		internal static void DestroyGameObject(GameObject go)
		{
			if (go.beingDestroyed) return;
			MarkBeingDestroyed(go);
			if (!go.isTemplate && go.activeInHierarchy) Deactivate(go);
			SendOnDestroy(go);
			Transform tr = go.tr;
			if (tr.parentTransform != null && !tr.parentTransform.go.beingDestroyed) tr.AttachTo(null);
			Remove(go);
		}

		static void MarkBeingDestroyed(GameObject go)
		{
			go.beingDestroyed = true;
			foreach (var child in go.tr.children) MarkBeingDestroyed(child.go);
		}

		static void SendOnDestroy(GameObject go)
		{
			if (!go.isTemplate)
				foreach (var c in go.components.ToArray())
					if (c is Behaviour b && b.awoken && !b.isDestroyed) Send(b, "OnDestroy");
			foreach (var child in go.tr.children.ToArray()) SendOnDestroy(child.go);
		}

		static void Remove(GameObject go)
		{
			foreach (var child in go.tr.children.ToArray()) Remove(child.go);
			foreach (var c in go.components)
			{
				if (c is MonoBehaviour mb) ForgetScript(mb);
				c.isDestroyed = true;
			}
			go.isDestroyed = true;
			if (sceneObjects.Remove(go)) sceneSnapshot = null;
		}

		internal static void DestroyComponent(Component c)
		{
			GameObject go = c.go;
			if (go == null) { c.isDestroyed = true; return; }
			if (go.beingDestroyed) return;
			if (c is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
				return;
			}
			if (c is Behaviour b && !go.isTemplate)
			{
				if (go.activeInHierarchy) CallOnDisable(b);
				if (b.awoken) Send(b, "OnDestroy");
			}
			if (c is MonoBehaviour mb) ForgetScript(mb);
			go.components.Remove(c);
			c.isDestroyed = true;
		}

		static void ForgetScript(MonoBehaviour mb)
		{
			StopCoroutines(mb, co => true);
			invokes.RemoveAll(i => i.owner == (object)mb);
		}

		static void ProcessDestroys()
		{
			if (pendingDestroys.Count == 0) return;
			var due = pendingDestroys.Where(p => p.at <= Time.timeD + 1e-9).ToList();
			pendingDestroys.RemoveAll(p => p.at <= Time.timeD + 1e-9);
			foreach (var p in due) DestroyNow(p.obj);
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (owner.isDestroyed || owner.go == null || !owner.go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			Advance(co);
			if (!co.done) coroutines.Add(co);
			return co;
		}

		static void Advance(Coroutine co)
		{
			co.steppedFrame = Time.frameCount;
			bool more;
			try
			{
				more = co.routine.MoveNext();
			}
			catch (Exception e)
			{
				LogException(e);
				more = false;
			}
			if (!more || co.done)
			{
				co.done = true;
				// Whoever waits on this coroutine goes on at once, in the same frame.
				foreach (var waiter in coroutines.ToArray())
					if (!waiter.done && waiter.waitingOn == (object)co) Advance(waiter);
				return;
			}
			co.waitingOn = co.routine.Current;
			if (co.waitingOn is WaitForSeconds w) co.resumeAt = Time.timeD + w.seconds;
		}

		static bool Ready(Coroutine co)
		{
			switch (co.waitingOn)
			{
				case WaitForSeconds _: return Time.timeD + 1e-9 >= co.resumeAt && Time.frameCount > co.steppedFrame;
				case AsyncOperation op: return op.isDone;
				case Coroutine other: return other.done;
				default: return Time.frameCount > co.steppedFrame;
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (var co in coroutines.ToArray())
			{
				if (co.done) continue;
				if (co.owner.isDestroyed || !co.owner.go.activeInHierarchy) { co.done = true; continue; }
				if (endOfFrame != co.waitingOn is WaitForEndOfFrame) continue;
				if (endOfFrame || Ready(co)) Advance(co);
			}
			coroutines.RemoveAll(c => c.done);
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			foreach (var co in coroutines)
				if (co.owner == (object)owner && which(co)) co.done = true;
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour owner, string name, float time, float repeat)
		{
			if (owner.isDestroyed) return;
			invokes.Add(new InvokeEntry { owner = owner, name = name, due = Time.timeD + time, repeat = repeat });
		}

		internal static void CancelInvokes(MonoBehaviour owner, string name) =>
			invokes.RemoveAll(i => i.owner == (object)owner && (name == null || i.name == name));

		internal static bool IsInvoking(MonoBehaviour owner, string name) =>
			invokes.Any(i => i.owner == (object)owner && (name == null || i.name == name));

		static void RunInvokes()
		{
			foreach (var inv in invokes.ToArray())
			{
				if (!invokes.Contains(inv)) continue;
				if (inv.owner.isDestroyed) { invokes.Remove(inv); continue; }
				if (Time.timeD + 1e-9 < inv.due) continue;
				if (inv.repeat > 0f) inv.due += inv.repeat;
				else invokes.Remove(inv);
				MethodInfo m = FindMethod(inv.owner.GetType(), inv.name, 0);
				if (m == null)
					Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.name + " couldn't be called.");
				else
					Call(inv.owner, m, Array.Empty<object>());
			}
		}

		// ---- async operations ----

		internal static void AddAsync(AsyncOperation op)
		{
			op.readyFrame = Time.frameCount + 1;
			asyncOps.Add(op);
		}

		static void RunAsyncOps()
		{
			foreach (var op in asyncOps.ToArray())
			{
				try
				{
					if (op.TryFinish()) asyncOps.Remove(op);
				}
				catch (Exception e)
				{
					asyncOps.Remove(op);
					LogException(e);
				}
			}
		}

		// ---- levels ----

		// Inside a frame, or while a level is being built, the load waits for the end of the frame, as in Unity.
		internal static void RequestLevel(string name)
		{
			if (inFrame || loadingLevel) pendingLevel = name;
			else LoadLevelNow(name);
		}

		static bool loadingLevel;

		internal static void LoadLevelNow(string name)
		{
			if (!SceneLoader.SceneExists(name))
			{
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			loadingLevel = true;
			try
			{
				foreach (var go in SceneObjectsSnapshot())
					if (!go.isDestroyed && go.tr.parentTransform == null && !go.keepOnLoad) DestroyNow(go);
				Application.loadedLevelNameValue = name;
				SceneLoader.LoadScene(name);
			}
			finally
			{
				loadingLevel = false;
			}
		}

		internal static AsyncOperation LoadLevelAdditiveAsync(string name)
		{
			if (!SceneLoader.SceneExists(name))
			{
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return null;
			}
			var op = new AsyncOperation();
			op.onComplete = () =>
			{
				Application.loadedLevelNameValue = name;
				SceneLoader.LoadScene(name);
			};
			AddAsync(op);
			return op;
		}

		// ---- the frame ----

		internal static void Step(float step)
		{
			inFrame = true;
			try
			{
				Time.BeginFrame(step);
				Input.BeginFrame();
				Host.RaiseBeforeUpdate();

				// The frame sends no FixedUpdate or OnGUI, both of which Unity's loop sends.
				var objs = SceneObjectsSnapshot();
				foreach (var go in objs)
					ForScripts(go, mb =>
					{
						if (!mb.started) { mb.started = true; Send(mb, "Start"); }
					});
				foreach (var go in objs)
					ForScripts(go, mb => { if (mb.started) Send(mb, "Update"); });
				RunInvokes();
				RunCoroutines(false);
				foreach (var go in SceneObjectsSnapshot())
					ForScripts(go, mb => { if (mb.started) Send(mb, "LateUpdate"); });
				RunAsyncOps();
				// Destroyed after the update loop, before rendering.
				ProcessDestroys();
				foreach (var go in SceneObjectsSnapshot())
				{
					Camera cam = go.isDestroyed ? null : go.GetComponent<Camera>();
					if (cam != null && cam.enabled && go.activeInHierarchy)
						ForScripts(go, mb => Send(mb, "OnPostRender"));
				}
				RunCoroutines(true);
				ProcessDestroys();
				if (Host.QuitRequested && !quitMessageSent)
				{
					quitMessageSent = true;
					foreach (var go in SceneObjectsSnapshot())
						ForScripts(go, mb => Send(mb, "OnApplicationQuit"));
				}
				if (pendingLevel != null)
				{
					string level = pendingLevel;
					pendingLevel = null;
					LoadLevelNow(level);
				}
			}
			finally
			{
				inFrame = false;
			}
		}

		// Runs an action on each enabled, awake script of an active object.
		static void ForScripts(GameObject go, Action<MonoBehaviour> action)
		{
			if (go.isDestroyed || !go.activeInHierarchy) return;
			foreach (var c in go.components.ToArray())
			{
				if (c is MonoBehaviour mb && mb.enabledFlag && mb.awoken && !mb.isDestroyed)
				{
					action(mb);
					if (go.isDestroyed || !go.activeInHierarchy) return;
				}
			}
		}

		// Everything goes: objects (with their OnDisable/OnDestroy), coroutines, invokes, pending work.
		internal static void Reset()
		{
			// OnDestroy handlers may make new objects; those go too.
			for (int pass = 0; pass < 3 && sceneObjects.Count > 0; pass++)
				foreach (var go in SceneObjectsSnapshot())
					if (!go.isDestroyed && go.tr.parentTransform == null) DestroyNow(go);
			sceneObjects.Clear();
			sceneSnapshot = null;
			coroutines.Clear();
			invokes.Clear();
			asyncOps.Clear();
			pendingDestroys.Clear();
			pendingLevel = null;
			quitMessageSent = false;
		}
	}
}
