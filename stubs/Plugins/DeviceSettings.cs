// Stand-in for the Android device's own answers (locale, memory, package): settings the host and tests set; the Java stand-ins read them at call time.
using System;
using System.Globalization;
using UnityEngine;

namespace Stubs
{
	public static class DeviceSettings
	{
		public static string Language { get; set; }
		public static string Country { get; set; }
		public static int MemoryClass { get; set; }
		public static string BundleId { get; set; }
		public static string BundleVersion { get; set; }
		public static string SystemVersion { get; set; }
		// android.os.Build fields
		public static string Manufacturer { get; set; }
		public static string Brand { get; set; }
		public static string Product { get; set; }
		public static string Model { get; set; }
		public static string BuildId { get; set; }

		static DeviceSettings()
		{
			Host.DeviceLanguage = () => Language;
			Reset();
		}

		// Restores the defaults, taken from this machine where it has an answer.
		public static void Reset()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			bool invariant = culture.Equals(CultureInfo.InvariantCulture) || culture.TwoLetterISOLanguageName == "iv";
			Language = invariant ? "en" : culture.TwoLetterISOLanguageName.ToLowerInvariant();
			Country = "US";
			if(!invariant)
			{
				try
				{
					string region = new RegionInfo(culture.Name).TwoLetterISORegionName;
					if(region.Length == 2 && region != "IV")
						Country = region.ToUpperInvariant();
				}
				catch(ArgumentException)
				{
					// a neutral culture such as "en" has no region
				}
			}
			MemoryClass = 256;
			BundleId = "com.example.animals";
			BundleVersion = "1.2.6";
			SystemVersion = "4.4.2";
			Manufacturer = "host";
			Brand = "host";
			Product = "host";
			Model = Environment.MachineName;
			BuildId = Environment.OSVersion.VersionString;
		}
	}
}
