using ClassType = System.Type;

using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Resolves dotted expressions such as "root.Prop.Method(1)" at runtime, starting from objects
/// registered by name.
/// </summary>
public class JavaBridge
{
	Dictionary<string, object> _innerPoint;

	
	public JavaBridge() {
		_innerPoint = new Dictionary<string, object>();
	}

	public object GetInnerPoint( string name )
	{
		object obj;
		if( _innerPoint.TryGetValue( name, out obj ) )
		{
			return obj;
		}

		return null;
	}

	public void AddInnerPoint( string name, object obj )
	{
		// The first registration wins; later adds under the same name are silently ignored.
		if( !_innerPoint.ContainsKey( name ) )
		{
			_innerPoint.Add( name, obj );
		}
	}


	// ---- property ---- generic

	// Обнволяет полключать сразу значение нужного типа
	public T GetValueProperty<T>( object unknowClass, string memberName )
	{
		return ( T )GetValueProperty( unknowClass, memberName );
	}

	// ---- property ---- object

	// Возвращает значение свойства по его имени
	public object GetValueProperty( object unknowClass, string memberName )
	{
		// A null target throws NullReferenceException here before the null check is reached.
		ClassType t = unknowClass.GetType();
		if( t != null )
		{
			PropertyInfo info = t.GetProperty( memberName );
			if( info != null )
			{
				try
				{
					return info.GetValue( unknowClass, null );
				}
				catch( Exception e )
				{
					DebugConsole.LogConsole( e );
				}
			}
		}

		return null;
	}

	// Устанавливает значение свойству по его имени. Оно может быть не строгим по типу. 
	// Лучше использовать SetValueProperty<t>, чтобы избежать возможных ошибок
	public void SetValueProperty( object unknowClass, string memberName, object val )
	{
		this.SetValueProperty<object>( unknowClass, memberName, val );
	}

	// Устанавливает значение свойству по его имени.
	public void SetValueProperty<T>( object unknowClass, string memberName, object val )
	{
		ClassType t = unknowClass.GetType();
		if( t != null )
		{
			PropertyInfo info = t.GetProperty( memberName );
			if( info != null )
			{
				try
				{
					// The cast to T happens inside the try, so a type mismatch is logged, not
					// thrown to the caller.
					info.SetValue( unknowClass, ( T )val, null );
				}
				catch( Exception e )
				{
					DebugConsole.LogConsole( e );
				}
			}
		}
	}


	// ---- method ---- object

	// Запускает функцию по имени
	public object InvokeMethod( object unknowClass, string memberName )
	{
		return InvokeMethod( unknowClass, memberName, null );
	}

	// Запускает функцию по имени с передачей параметров. 
	public object InvokeMethod( object unknowClass, string memberName, object[] param )
	{
		ClassType t = unknowClass.GetType();
		if( t != null )
		{
			// Overloads are told apart by their number of parameters.
			MethodInfo info = Array.Find( t.GetMethods(), m => m.Name == memberName && m.GetParameters().Length == ( param == null ? 0 : param.Length ) );
			if( info != null )
			{
				try
				{
					return info.Invoke( unknowClass, param );
				}
				catch( Exception e )
				{
					DebugConsole.LogConsole( e );
				}
			}
		}

		return null;
	}

	public void Invoke( string name )
	{
		this.Invoke<object>( name );
	}

	public T Invoke<T>( string name )
	{
		try
		{
			// Each dotted segment is applied to the result of the previous one; e.g. "a.B.C()"
			// reads B on object "a", then calls C on it. A dot before a digit is a decimal point.
			string[] subs = System.Text.RegularExpressions.Regex.Split( name, @"\.(?!\d)" );

			for( int i = 0; i < subs.Length; i++ )
				subs[i] = subs[i].Trim();

			if( subs.Length > 0 )
			{
				object obj = GetInnerPoint( subs[0] );
				// ищем есть ли такой параметр в словаре
				if( obj != null )
				{
					for( int i = 1; i < subs.Length; i++ )
					{
						// Once a segment yields null the remaining segments are skipped and null
						// is cast to T.
						if( obj != null )
						{
							obj = _InvokeFromString<T>( obj, subs[i] );
						}
					}

					return ( T )obj;
				}
			}
		}
		catch( Exception e )
		{
			DebugConsole.LogConsole( e );
			return default( T );
		}

		return default( T );
	}


	private object _InvokeFromString<T>( object class_, string str )
	{
		// Form of a segment: "Prop" reads, "Prop = 5" writes, "Method(1, x)" calls.
		if( str.IndexOf( '(' ) == -1 )
		{
			// нету скобок, значит это свойство
			if( str.IndexOf( '=' ) == -1 )
			{
				// нету равно.
				return GetValueProperty( class_, str );
			}
			else
			{
				string[] param = str.Split( new char[]{'='} );
				for( int j = 0; j < param.Length; j++ )
					param[j] = param[j].Trim();

				if( param.Length > 1 )
				{
					// T decides how the right side of "=" is parsed; other types get the raw
					// string.
					Type type = typeof( T );

					if( type == typeof( uint ) )
					{
						uint val;
						if( uint.TryParse( param[1], out val ) )
							this.SetValueProperty<uint>( class_, param[0], val );
					}
					else if( type == typeof( int ) )
					{
						int val;
						if( int.TryParse( param[1], out val ) )
							this.SetValueProperty<T>( class_, param[0], val );
					}
					else if( type == typeof( float ) )
					{
						float val;
						if( float.TryParse( param[1], out val ) )
							this.SetValueProperty<T>( class_, param[0], val );
					}
					else
						this.SetValueProperty<T>( class_, param[0], param[1] );

					// An assignment always yields null, so no segment can follow it in the chain.
					return null;
				}

				return GetValueProperty( class_, param[0] );
			}
		}
		else
		{
			// есть скобки, это метод
			string[] param = str.Split( new char[]{'(', ')', ','} );
			List<string> tmp = new List<string>();
			for( int j = 0; j < param.Length; j++ )
			{
				param[j] = param[j].Trim();
				if( !string.IsNullOrEmpty( param[j] ) )
					tmp.Add( param[j] );
			}

			param = tmp.ToArray();

			if( param.Length > 1 )
			{
				int val;
				object[] args = new object[param.Length - 1];
				for( int i = 1; i < param.Length; i++ )
				{
					// Integer-looking arguments are passed as int, others as string; e.g. "F(3,
					// a)" gives args {3, "a"}.
					if( int.TryParse( param[i], out val ) )
					{
						args[i - 1] = val;
					}
					else
					{
						args[i - 1] = param[i];
					}
				}

				return InvokeMethod( class_, param[0], args );
			}

			return InvokeMethod( class_, param[0] );
		}
	}
}
