/*
 * Caches the bundle and system strings from AndroidTools in static fields, so each Java query
 * normally runs once per process. It also keeps two obsolete store flags that forward to Helpers.
 */
using UnityEngine;

namespace ZenmeNix
{
	public class DeviceTools
	{
		/// <summary>
		/// An empty string means not fetched yet, so a value that comes back empty from Java is
		/// queried again on every call.
		/// </summary>
		static string bundleId = string.Empty;
		static string bundleVersion = string.Empty;
		static string systemVersion = string.Empty;
		static string systemLanguage = string.Empty;
		static string systemCountry = string.Empty;

		public static string GetBundleIdentifier()
		{
			if(!bundleId.Equals(string.Empty))
				return bundleId;
			
			bundleId = AndroidTools.GetBundleIdentifier();
			
			return bundleId;
		}
		
		public static string GetBundleVersion()
		{
			if(!bundleVersion.Equals(string.Empty))
				return bundleVersion;
			
			bundleVersion = AndroidTools.GetBundleVersion();
			
			return bundleVersion;
		}
		
		public static string GetSystemVersion()
		{
			if(!systemVersion.Equals(string.Empty))
				return systemVersion;
			
			systemVersion = AndroidTools.GetSystemVersion();
			
			return systemVersion;
		}
		
		public static string GetSystemLanguage()
		{
			if(!systemLanguage.Equals(string.Empty))
				return systemLanguage;
			
			systemLanguage = AndroidTools.GetSystemLanguage();
			
			return systemLanguage;
		}
		
		public static string GetSystemCountry()
		{
			if(!systemCountry.Equals(string.Empty))
				return systemCountry;
			
			systemCountry = AndroidTools.GetSystemCountry();
			
			return systemCountry;
		}
		
		/// <summary>
		/// Both properties return the Helpers flags unchanged, and the Obsolete attribute makes the
		/// compiler warn callers to use Helpers directly.
		/// </summary>
		[System.Obsolete("use ZenmeNix.Helpers.IsGoogleApp")]
		public static bool isGoogleApp { get { return Helpers.IsGoogleApp; } }
		[System.Obsolete("use ZenmeNix.Helpers.IsAmazonApp")]
		public static bool isAmazonApp { get { return Helpers.IsAmazonApp; } }
	}
}
