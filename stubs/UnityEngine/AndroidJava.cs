// Stand-in for the Unity engine: AndroidJavaObject/AndroidJavaClass, handing each call to the C# class marked [JavaClass("<java name>")].
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public sealed class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message) { }
	}

	public class AndroidJavaObject : IDisposable
	{
		static Dictionary<string, Type> javaClasses;

		// The stand-in class, and for objects the C# instance calls go to.
		internal readonly Type standIn;
		internal readonly object instance;

		public AndroidJavaObject(string className, params object[] args)
		{
			standIn = FindClass(className);
			var ctors = standIn.GetConstructors(BindingFlags.Public | BindingFlags.Instance);
			var (ctor, callArgs) = Choose(ctors, args ?? new object[] { null });
			if (ctor == null) throw new AndroidJavaException("java.lang.NoSuchMethodError: no constructor of " + className + " takes " + Describe(args));
			instance = Invoke(() => ((ConstructorInfo)ctor).Invoke(callArgs));
		}

		protected AndroidJavaObject(Type standIn, object instance)
		{
			this.standIn = standIn;
			this.instance = instance;
		}

		// Wraps a C# object that a stand-in returned.
		internal static AndroidJavaObject Wrap(object o) => o == null ? null : o as AndroidJavaObject ?? new AndroidJavaObject(o.GetType(), o);

		internal static Type FindClass(string className)
		{
			if (javaClasses == null)
			{
				SceneLoader.EnsureAssemblies();
				javaClasses = new Dictionary<string, Type>();
				foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
				{
					Type[] types;
					try { types = asm.GetTypes(); }
					catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
					foreach (var t in types)
						foreach (JavaClassAttribute a in t.GetCustomAttributes(typeof(JavaClassAttribute), false))
							javaClasses[a.ClassName] = t;
				}
			}
			if (className != null && javaClasses.TryGetValue(className.Replace('/', '.'), out Type type)) return type;
			throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
		}

		public void Call(string methodName, params object[] args) => CallMethod(methodName, false, args);
		public ReturnType Call<ReturnType>(string methodName, params object[] args) => Result<ReturnType>(CallMethod(methodName, false, args));
		public void CallStatic(string methodName, params object[] args) => CallMethod(methodName, true, args);
		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) => Result<ReturnType>(CallMethod(methodName, true, args));

		public FieldType Get<FieldType>(string fieldName) => Result<FieldType>(GetMember(fieldName, false));
		public FieldType GetStatic<FieldType>(string fieldName) => Result<FieldType>(GetMember(fieldName, true));
		public void Set<FieldType>(string fieldName, FieldType val) => SetMember(fieldName, false, val);
		public void SetStatic<FieldType>(string fieldName, FieldType val) => SetMember(fieldName, true, val);

		/// <summary>
		/// Does nothing, as there is no Java reference to release, unlike Unity, where Dispose
		/// frees the object's reference into Java.
		/// </summary>
		public void Dispose() { }

		BindingFlags Flags(bool isStatic)
		{
			if (!isStatic && instance == null) throw new AndroidJavaException("java.lang.NullPointerException: instance call on class " + standIn.Name);
			return BindingFlags.Public | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
		}

		object CallMethod(string name, bool isStatic, object[] args)
		{
			args ??= new object[] { null };
			var methods = standIn.GetMethods(Flags(isStatic)).Where(m => m.Name == name).ToArray();
			var (method, callArgs) = Choose(methods, args);
			if (method == null)
				throw new AndroidJavaException("java.lang.NoSuchMethodError: no " + (isStatic ? "static " : "") + "method '" + name + "' taking " + Describe(args) + " in " + standIn.Name);
			return Invoke(() => method.Invoke(isStatic ? null : instance, callArgs));
		}

		object GetMember(string name, bool isStatic)
		{
			BindingFlags f = Flags(isStatic);
			object target = isStatic ? null : instance;
			FieldInfo field = standIn.GetField(name, f);
			if (field != null) return field.GetValue(target);
			PropertyInfo prop = standIn.GetProperty(name, f);
			if (prop != null && prop.CanRead) return Invoke(() => prop.GetValue(target));
			throw new AndroidJavaException("java.lang.NoSuchFieldError: no " + (isStatic ? "static " : "") + "field '" + name + "' in " + standIn.Name);
		}

		void SetMember(string name, bool isStatic, object value)
		{
			BindingFlags f = Flags(isStatic);
			object target = isStatic ? null : instance;
			FieldInfo field = standIn.GetField(name, f);
			if (field != null) { field.SetValue(target, Arg(value, field.FieldType)); return; }
			PropertyInfo prop = standIn.GetProperty(name, f);
			if (prop != null && prop.CanWrite) { Invoke(() => { prop.SetValue(target, Arg(value, prop.PropertyType)); return null; }); return; }
			throw new AndroidJavaException("java.lang.NoSuchFieldError: no " + (isStatic ? "static " : "") + "field '" + name + "' in " + standIn.Name);
		}

		static object Invoke(Func<object> call)
		{
			try { return call(); }
			catch (TargetInvocationException e) when (e.InnerException != null)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}

		// The first overload whose parameters take the arguments (same count; numbers convert, null fits references).
		static (MethodBase, object[]) Choose(IEnumerable<MethodBase> candidates, object[] args)
		{
			foreach (var m in candidates.OrderBy(c => c.GetParameters().Length != args.Length))
			{
				var ps = m.GetParameters();
				if (ps.Length != args.Length) continue;
				var callArgs = new object[ps.Length];
				bool ok = true;
				for (int i = 0; ok && i < ps.Length; i++) ok = TryArg(args[i], ps[i].ParameterType, out callArgs[i]);
				if (ok) return (m, callArgs);
			}
			return (null, null);
		}

		static bool TryArg(object a, Type p, out object value)
		{
			value = null;
			if (a == null) return !p.IsValueType || Nullable.GetUnderlyingType(p) != null;
			if (p.IsInstanceOfType(a)) { value = a; return true; }
			if (a is AndroidJavaObject jo && jo.instance != null && p.IsInstanceOfType(jo.instance)) { value = jo.instance; return true; }
			// Here any number converts to any numeric parameter, whereas Unity builds the JNI
			// signature from each argument's exact type, so an int passed for a long parameter
			// finds no method there.
			if (IsNumber(a.GetType()) && IsNumber(p)) { value = Convert.ChangeType(a, p); return true; }
			return false;
		}

		static object Arg(object a, Type p) => TryArg(a, p, out object v) ? v : throw new AndroidJavaException("java.lang.IllegalArgumentException: " + a?.GetType().Name + " for " + p.Name);

		static bool IsNumber(Type t) => t.IsPrimitive && t != typeof(bool) && t != typeof(char) && t != typeof(IntPtr);

		static string Describe(object[] args) => "(" + string.Join(", ", (args ?? new object[0]).Select(a => a?.GetType().Name ?? "null")) + ")";

		// Converts what a stand-in returned to what the caller asked for.
		static T Result<T>(object r)
		{
			if (r == null) return default;
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)Wrap(r);
			if (r is T t) return t;
			if (typeof(T) == typeof(string)) return (T)(object)r.ToString();
			if (IsNumber(typeof(T)) && IsNumber(r.GetType())) return (T)Convert.ChangeType(r, typeof(T));
			throw new AndroidJavaException("java.lang.ClassCastException: " + r.GetType().Name + " cannot be cast to " + typeof(T).Name);
		}
	}

	// Static access to a Java class.
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(FindClass(className), null) { }
	}
}
