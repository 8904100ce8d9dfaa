// Stand-in for the Unity engine: MonoBehaviour (script base: coroutines, Invoke) and the yield instructions.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	// A running coroutine; yielding it waits until it has finished.
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal object waitingOn;
		internal double resumeAt;
		internal int steppedFrame;
		internal bool done;
		internal Coroutine() { }
	}

	// Background work (level loads, asset unloads) that finishes on a later frame.
	public class AsyncOperation : YieldInstruction
	{
		internal Action onComplete;
		internal int readyFrame;
		bool done;
		public bool isDone => done;
		/// <summary>
		/// Progress is fixed here at 0.5 while waiting to finish, 0.9 while allowSceneActivation is
		/// false, and 1 once done. Unity reports the actual loading progress, which stops at 0.9
		/// while allowSceneActivation is false.
		/// </summary>
		public float progress => done ? 1f : allowSceneActivation ? 0.5f : 0.9f;
		public bool allowSceneActivation { get; set; } = true;

		internal bool TryFinish()
		{
			if (done || Time.frameCount < readyFrame || !allowSceneActivation) return done;
			done = true;
			onComplete?.Invoke();
			return true;
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) { Debug.LogError("Coroutine is null"); return null; }
			return Engine.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Engine.FindMethod(GetType(), methodName, value == null ? 0 : 1);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			IEnumerator routine;
			try
			{
				routine = (IEnumerator)m.Invoke(this, value == null ? null : new[] { value });
			}
			catch (TargetInvocationException e)
			{
				Engine.LogException(e.InnerException ?? e);
				return null;
			}
			return Engine.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(string methodName) => Engine.StopCoroutines(this, c => c.methodName == methodName);
		public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(this, c => c.routine == routine);
		public void StopCoroutine(Coroutine routine) => Engine.StopCoroutines(this, c => c == routine);
		public void StopAllCoroutines() => Engine.StopCoroutines(this, c => true);

		public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time, -1f);
		public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.AddInvoke(this, methodName, time, repeatRate);
		public void CancelInvoke() => Engine.CancelInvokes(this, null);
		public void CancelInvoke(string methodName) => Engine.CancelInvokes(this, methodName);
		public bool IsInvoking() => Engine.IsInvoking(this, null);
		public bool IsInvoking(string methodName) => Engine.IsInvoking(this, methodName);

		public static void print(object message) => Debug.Log(message);
	}
}
