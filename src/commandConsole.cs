/*
 * Runs text commands for an in-game debug console. Public methods tagged with the CommandConsole
 * attribute are found by reflection when the control is built and stored under their name and any
 * alias, and quick commands are also kept in a separate table. DoCommand takes an already split
 * command line, looks up its first word and invokes the matching method with the whole array.
 * Handlers act on the owning Console or print diagnostics through DebugConsole.LogConsole.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using Object = System.Object;
using Type = System.Type;


/// <summary>
/// Marks a public method as a console command. The constructor lowercases the name, while alias and
/// the other options come from named attribute arguments and are stored as written.
/// </summary>
public class CommandConsole : System.Attribute
{
	public string name = string.Empty;
	public string alias;
	public bool isQuick;
	public string[] quickParam;
	public string description;
	public bool isSaveKey;

	public CommandConsole(string name)
	{
		this.name = name.ToLower();
	}
}

public class CommandConsoleControl
{
	/// <summary>
	/// Pairs a command method with its attribute, and isAlias is true for the extra entry
	/// registered under the alias.
	/// </summary>
	public struct DetailCommand
	{
		public MethodInfo fun;
		public CommandConsole attr;
		public bool isAlias;

		public DetailCommand( MethodInfo fun, CommandConsole attr, bool isAlias )
		{
			this.attr = attr;
			this.fun = fun;

			this.isAlias = isAlias;
		}
	}

	/// <summary>
	/// _commands holds every name and alias, while _commandsQuick holds only isQuick commands,
	/// keyed by name.
	/// </summary>
	Dictionary<string, DetailCommand> _commands;
	Dictionary<string, DetailCommand> _commandsQuick;

	Console _console;

	public CommandConsoleControl( Console console )
	{
		_console = console;

		_commands = new Dictionary<string, DetailCommand>();
		_commandsQuick = new Dictionary<string, DetailCommand>();

		// GetType returns the runtime type and GetMethods lists its public methods, so the
		// attributed public methods of a subclass are registered too.
		Type type =  this.GetType();
		MethodInfo[] methods = type.GetMethods( );

		for( int i = 0; i < methods.Length; i++ )
		{
			object[] attributes = methods[i].GetCustomAttributes(typeof(CommandConsole), false);

			if( attributes.Length > 0 )
			{
				CommandConsole at = ( CommandConsole )attributes[0];

				// Dictionary.Add throws on a repeated key, so two commands sharing a name or alias
				// make the constructor fail.
				_commands.Add( at.name, new DetailCommand( methods[i], at, false ) );

				if( at.isQuick )
					_commandsQuick.Add( at.name, new DetailCommand( methods[i], at, false ) );

				// An alias equal to the name is skipped so it does not collide with the name
				// entry. Aliases are not lowercased, so an alias with capitals matches only input
				// typed the same way.
				if( !string.IsNullOrEmpty( at.alias ) && at.alias != at.name )
					_commands.Add( at.alias, new DetailCommand( methods[i], at, true ) );
			}
		}
	}

	public void DoCommand( string[] str )
	{
		DetailCommand dc;
		// str[0] is the command word and the key lookup is case-sensitive, so input must match the
		// lowercased name or the alias exactly. The whole array becomes the handler's one
		// parameter, so handlers read their first argument from param[1].
		if( _commands.TryGetValue( str[0], out dc ) )
		{
			try
			{
				// An exception thrown inside the handler reaches the caller wrapped in a
				// TargetInvocationException by MethodInfo.Invoke.
				dc.fun.Invoke( this, new object[]{str} );
			}
			catch( Exception )
			{
				throw;
			}
		}
		else
			throw new Exception("bad command");
	}

	public string[] GetQuickNames()
	{
		// Copies the quick command names in dictionary enumeration order.
		string[] names = new string[_commandsQuick.Keys.Count];
		int idex = 0;
		foreach( var key in _commandsQuick.Keys )
		{
			names[idex] = key;
			idex++;
		}

		return names;
	}

	/// <summary>
	/// Returns null for an unknown word, and an alias returns its command's entry with isAlias set.
	/// </summary>
	public DetailCommand? GetDetailCommand( string name )
	{
		DetailCommand dc;
		if( _commands.TryGetValue( name, out dc ) )
			return dc;

		return null;
	}

	[CommandConsole("close", alias = "cl", description = "Close console")]
	public void Close( string[] param )
	{
		_console.Close();
	}

	[CommandConsole("virtualkey", alias = "vk", description = "Set mini/max virtual key -param[0] = 0/1", isSaveKey = true)]
	public void VirtualKey( string[] param )
	{
		// With only the command word the call does nothing. An argument of 1 or true selects Max,
		// 0 or false selects Mini, and any other non-empty text is ignored.
		if( param.Length > 1 )
		{
			if( !string.IsNullOrEmpty(param[1]) )
			{
				if( IsParapmToBool( param[1] ) )
				{
					if( ParapmToBool( param[1] ) )
						_console.SetKeyBoardState( Console.VirtualKeyboardState.Max );
					else
						_console.SetKeyBoardState( Console.VirtualKeyboardState.Mini );
				}
			}
			else
			{
				if( _console.GetKeyBoardState() == Console.VirtualKeyboardState.Mini)
					_console.SetKeyBoardState( Console.VirtualKeyboardState.Mini );
				else
					_console.SetKeyBoardState( Console.VirtualKeyboardState.Max );
			}
		}
	}
	/// <summary>
	/// Accepts exactly 1, true, 0 or false, and the comparison is case-sensitive, so True is
	/// rejected.
	/// </summary>
	public bool IsParapmToBool( string str )
	{
		if( str == "1" || str == "true" || str == "0" || str == "false" )
			return true;
		
		return false;
	}
	/// <summary>
	/// Only 1 and true give true, and every other string, including True or yes, gives false.
	/// </summary>
	public bool ParapmToBool( string str )
	{
		if( str == "1" || str == "true" )
			return true;
		
		return false;
	}

	[CommandConsole("help", alias = "h", isQuick = true, description = "Show all console command")]
	public void ShowAllCommand( string[] param )
	{
		// Alias entries are skipped so each command is printed once. For example, close prints
		// close -alias = cl -des = Close console, and help adds -quick after its alias.
		foreach( var pare in _commands )
		{
			if( pare.Value.isAlias == false )
			{
				string str = pare.Value.attr.name;

				if( !string.IsNullOrEmpty( pare.Value.attr.alias ) )
					str += " -alias = " + pare.Value.attr.alias;

				if( pare.Value.attr.isQuick )
					str += " -quick";

				if( pare.Value.attr.quickParam != null )
				{
					if( pare.Value.attr.quickParam.Length > 0 )
					{
						str += " -quickParam ";
						foreach( string s in pare.Value.attr.quickParam )
						str += s + " ";
					}
				}

				if( !string.IsNullOrEmpty( pare.Value.attr.description ) )
				{
					str += " -des = "; 
					str += pare.Value.attr.description;
				}

				if( pare.Value.attr.isSaveKey )
					str += " -isSaveKey";

				DebugConsole.LogConsole( str );
			}
		}
	}

	[CommandConsole("clearlog", alias = "cll", description = "Clear log")]
	public void ClearLog( string[] param )
	{
		DebugConsole.Clear();
	}

	[CommandConsole("startonload", alias = "sol", description = "Start console on load game -param[0] = 0/1", isSaveKey = true)]
	public void StartOnLoad( string[] param )
	{
		// Reads param[1] with no length check, so the command needs an argument. Any value other
		// than 1 or true stores false, so sol yes stores false.
		_console.SetOptKey( "StartOnLoad", ParapmToBool( param[1] ) );
	}

	[CommandConsole("pauseapp", alias = "papp", description = "When open console all application paused -param[0] = 0/1", isSaveKey = true)]
	public void PauseApp( string[] param )
	{
		// Follows the same argument rules as startonload: papp 1 stores true, and papp 0 or any
		// other text stores false.
		_console.SetOptKey( "IsPaused", ParapmToBool( param[1] ) );
	}

	[CommandConsole("setlowquality", alias="ql", description="Set low quality")]
	public void SetLowQuality(string[] param)
	{
		DebugConsole.LogConsole("[Console] Set low quality");

		ZenmeNix.Helpers.SetQuality("Low", true);
	}

	[CommandConsole("setnormalquality", alias="qn", description="Set normal quality")]
	public void SetNormalQuality(string[] param)
	{
		DebugConsole.LogConsole("[Console] Set normal quality");

		ZenmeNix.Helpers.SetQuality("Normal", true);
	}

	[CommandConsole("getquality", alias="gq", description="Get quality")]
	public void GetQuality(string[] param)
	{
		DebugConsole.LogConsole("[Console] Current quality level is " + ZenmeNix.Helpers.GetQuality());
	}

	[CommandConsole("openreview", alias="ord", description="Open review dialog")]
	public void OpenReviewDialog(string[] param)
	{
		ZenmeNix.EtceteraPlugin.AskForReview("Test title", "Test message", "Test iTunesAppId");

		DebugConsole.LogConsole("[Console] Open review dialog");
	}

	[CommandConsole("resetdata", alias="rd", description="Resets all player's data")]
	public void ResetData(string[] param)
	{
		DebugConsole.LogConsole("[Console] Resets all player's data");

		// DeleteAll clears every PlayerPrefs key, including the Update/ keys that the lu command
		// reads.
		UnityEngine.PlayerPrefs.DeleteAll();
	}

	[CommandConsole("indicatorstyle", alias="is", description="Sets activity indicator style")]
	public void IndicatorStyle(string[] param)
	{
		// A value that fails to parse stays 0 and matches no case, so the style is left as is;
		// parsed values are clamped to 1..4.
		int value = 0;
		// For example, 7 clamps to 4 (InversedSmall) and -3 clamps to 1 (InversedLarge). As with
		// sol, the argument is read from param[1] without a length check.
		if(int.TryParse(param[1], out value))
			value = Mathf.Clamp(value, 1, 4);

		switch(value)
		{
			case 1:
				Handheld.SetActivityIndicatorStyle(UnityEngine.AndroidActivityIndicatorStyle.InversedLarge);
				break;
			case 2:
				Handheld.SetActivityIndicatorStyle(UnityEngine.AndroidActivityIndicatorStyle.Large);
				break;
			case 3:
				Handheld.SetActivityIndicatorStyle(UnityEngine.AndroidActivityIndicatorStyle.Small);
				break;
			case 4:
				Handheld.SetActivityIndicatorStyle(UnityEngine.AndroidActivityIndicatorStyle.InversedSmall);
				break;
		}

		DebugConsole.LogConsole("[Console] Activity indicator style changed");
	}

	[CommandConsole("bi", description="Prints current bundle information")]
	public void ShowBundleInformation(string[] param)
	{
		DebugConsole.LogConsole(string.Format("[Console] id = {0}, version = {1}", ZenmeNix.DeviceTools.GetBundleIdentifier(), ZenmeNix.DeviceTools.GetBundleVersion()));
	}

	[CommandConsole("di", description="Prints device information")]
	public void ShowDeviceInformation(string[] param)
	{
		DebugConsole.LogConsole(string.Format("[Console] {0}", ZenmeNix.AndroidTools.GetDeviceInfo().ToString()));
	}

	[CommandConsole("lu", description="Prints information about last update")]
	public void ShowLastUpdate(string[] param)
	{
		// GetString returns an empty string for a key that was never saved, so with no saved keys
		// both sides of the arrow are blank.
		DebugConsole.LogConsole(string.Format("[Console] last update was: {0} -> {1}", PlayerPrefs.GetString("Update/previousVersion"), PlayerPrefs.GetString("Update/currentVersion")));
	}

	[CommandConsole("sv", description="Prints system version")]
	public void ShowSystemVersion(string[] param)
	{
		DebugConsole.LogConsole("[Console] System version is " + ZenmeNix.DeviceTools.GetSystemVersion());
	}

	[CommandConsole("sl", description="Prints system language code")]
	public void ShowSystemLanguage(string[] param)
	{
		// Uses the cached DeviceTools value from Java, unlike lng below, which prints the name of
		// Unity's Application.systemLanguage enum.
		DebugConsole.LogConsole("[Console] System language is " + ZenmeNix.DeviceTools.GetSystemLanguage());
	}

	[CommandConsole("sc", description="Prints system country code")]
	public void ShowSystemCountry(string[] param)
	{
		DebugConsole.LogConsole("[Console] System country is " + ZenmeNix.DeviceTools.GetSystemCountry());
	}

	[CommandConsole("pp", description="Print useful application paths")]
	public void PrintPaths(string[] param)
	{
		DebugConsole.LogConsole(string.Format("[Console] data path = {0}", Application.dataPath));
		DebugConsole.LogConsole(string.Format("[Console] streaming path = {0}", Application.streamingAssetsPath));
		DebugConsole.LogConsole(string.Format("[Console] persistent data path = {0}", Application.persistentDataPath));
		DebugConsole.LogConsole(string.Format("[Console] temporary cache path = {0}", Application.temporaryCachePath));
	}

	[CommandConsole("ms", description="Prints RAM and VRAM")]
	public void PrintsMemorySize(string[] param)
	{
		// Unity reports both sizes in megabytes.
		DebugConsole.LogConsole(string.Format("[Console] RAM: {0}, VRAM: {1}", SystemInfo.systemMemorySize, SystemInfo.graphicsMemorySize));
	}

	[CommandConsole("mi", description="Get memory info")]
	public void GetMemoryInfo(string[] param)
	{
		DebugConsole.LogConsole(string.Format("[Console] {0}", ZenmeNix.AndroidTools.GetMemoryInfo().ToString()));
	}

	[CommandConsole("os", description="Prints SystemInfo.operatingSystem")]
	public void PrintsOperatingSystem(string[] param)
	{
		DebugConsole.LogConsole("[Console] Operating System: " + SystemInfo.operatingSystem);
	}

	[CommandConsole("lng", description="Get system language")] 
	public void GetSystemLanguage(string[] param)
	{
		DebugConsole.LogConsole("[Console] System language is " + Application.systemLanguage.ToString());
	}

	[CommandConsole("dpi", description="Get Screen dpi")]
	public void GetDpi(string[] param)
	{
		DebugConsole.LogConsole("[Console] Screen dpi is " + Screen.dpi);
	}

	[CommandConsole("ds", description="Prints define symbols")]
	public void PrintDefineSymbols(string[] param)
	{
		string delimiter = ", ";
		List<string> buffer = new List<string>();
		// The listed symbols are fixed strings and are not read from the build's define settings.
		buffer.Add("UNLOCKABLE_FULL_GAME");
		buffer.Add("GOOGLE_STORE");
		buffer.Add("PRODUCTION");

		DebugConsole.LogConsole("[Console] Scripting Define Symbols: " + string.Join(delimiter, buffer.ToArray()));
	}

	[CommandConsole("testpurchase", alias="tp", description="Purchase android test product")]
	public void TestPurchaseProduct(string[] param)
	{
		// Buys a fixed test product ID through StorePlugin's normal purchase path.
		ZenmeNix.StorePlugin.Instance.PurchaseProduct("android.test.purchased");

		DebugConsole.LogConsole("[Console] Purchase android test product");
	}

	[CommandConsole("testrefund", alias="tr", description="Refund android test products")]
	public void TestRefundedProduct(string[] param)
	{
		// Also goes through PurchaseProduct, with the refunded test product ID, and no separate
		// refund call is made.
		ZenmeNix.StorePlugin.Instance.PurchaseProduct("android.test.refunded");

		DebugConsole.LogConsole("[Console] Refund android test products");
	}
}
