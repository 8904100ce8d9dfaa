// Stand-in for the Unity engine: SystemInfo, Handheld and QualitySettings for an Android device with no graphics.
using System;

namespace UnityEngine
{
	public enum DeviceType { Unknown, Handheld, Console, Desktop }

	public enum AndroidActivityIndicatorStyle { DontShow = -1, Large = 0, InversedLarge = 1, Small = 2, InversedSmall = 3 }

	public static class SystemInfo
	{
		public static string deviceModel => "Generic Android device";
		public static DeviceType deviceType => DeviceType.Handheld;
		public static string operatingSystem => "Android OS 4.4.2 / API-19";
		public static int processorCount => Environment.ProcessorCount;
		public static string processorType => System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
		public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));

		// Nothing is drawn: these are what Unity reports for its null graphics device.
		public static string graphicsDeviceName => "Null Device";
		public static string graphicsDeviceVendor => "Unity Technologies";
		public static string graphicsDeviceVersion => "NULL 1.0 [1.0]";
		public static int graphicsMemorySize => 0;
		public static int graphicsShaderLevel => 0;
		public static int maxTextureSize => 8192;
		public static NPOTSupport npotSupport => NPOTSupport.Full;
		public static int supportedRenderTargetCount => 1;
		public static bool supports3DTextures => false;
		public static bool supportsComputeShaders => false;
		public static bool supportsImageEffects => false;
		public static bool supportsInstancing => false;
		public static bool supportsRenderTextures => false;
		public static bool supportsShadows => false;

		// A device without the sensors.
		public static bool supportsAccelerometer => false;
		public static bool supportsGyroscope => false;
		public static bool supportsLocationService => false;
		public static bool supportsVibration => false;
	}

	public enum NPOTSupport { None, Restricted, Full }

	public static class Handheld
	{
		public static bool use32BitDisplayBuffer { get; set; } = true;

		// The spinner would be drawn by the device; nothing is drawn here.
		public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { }
		public static void StartActivityIndicator() { }
		public static void StopActivityIndicator() { }
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}
}
