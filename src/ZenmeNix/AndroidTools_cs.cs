/*
 * Reads device and app details on Android through Unity's JNI wrappers. Android's own classes
 * supply the package name, the OS release and the build fields, and a custom DeviceTools Java
 * class supplies version, locale, screen, memory and sharing. Each method opens its Java class
 * handle in a using block, so the JNI reference is released on return. Results are copied into
 * plain strings, a Vector2 or the two structs below, and nothing is cached here.
 */
using UnityEngine;

namespace ZenmeNix
{
	public class AndroidTools
	{
		public static string GetBundleIdentifier()
		{
			string result = string.Empty;
			using(AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				// The package name is read from the activity Unity is currently running, taken
				// from UnityPlayer.currentActivity.
				using(AndroidJavaObject unityActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					result = unityActivity.Call<string>("getPackageName");
				}
			}
			
			return result;
		}

		public static string GetBundleVersion()
		{
			string result = string.Empty;
			using(AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("ru.zenmenix.DeviceTools"))
			{
				result = cls_UnityPlayer.CallStatic<string>("getBundleVersion");
			}
			
			return result;
		}

		public static string GetSystemVersion()
		{
			string result = string.Empty;
			// The $ addresses the nested Java class Build.VERSION in JNI naming, and RELEASE is
			// its OS version string.
			using(AndroidJavaClass cls_Build_VERSION = new AndroidJavaClass("android.os.Build$VERSION"))
			{
				result = cls_Build_VERSION.GetStatic<string>("RELEASE");
			}
			
			return result;
		}

		public static string GetSystemLanguage()
		{
			string result = string.Empty;
			using(AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("ru.zenmenix.DeviceTools"))
			{
				result = cls_UnityPlayer.CallStatic<string>("getSystemLanguage");
			}
			
			return result;
		}

		public static string GetSystemCountry()
		{
			string result = string.Empty;
			using(AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("ru.zenmenix.DeviceTools"))
			{
				result = cls_UnityPlayer.CallStatic<string>("getSystemCountry");
			}
			
			return result;
		}

		public static void Share(string text, string pictureUri)
		{
			using(AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("ru.zenmenix.DeviceTools"))
			{
				// Passes the text, the picture URI and a null third argument to the Java share
				// method, while the overload below passes the text alone.
				cls_UnityPlayer.CallStatic("share", text, pictureUri, null);
			}
		}

		public static void Share(string text)
		{
			using(AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("ru.zenmenix.DeviceTools"))
			{
				cls_UnityPlayer.CallStatic("share", text);
			}
		}

		public static Vector2 GetScreenSize()
		{
			Vector2 screenSize = Vector2.zero;
			using(AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("ru.zenmenix.DeviceTools"))
			{
				AndroidJavaObject obj = cls_UnityPlayer.CallStatic<AndroidJavaObject>("getScreenSize");
				// The int fields x and y of the Java object are widened to float for the Vector2.
				screenSize.x = obj.Get<int>("x");
				screenSize.y = obj.Get<int>("y");
				// This returned object is not in a using block, so it is disposed explicitly to
				// free its JNI reference.
				obj.Dispose();
			}
			
			return screenSize;
		}

		public static MemoryInfo GetMemoryInfo()
		{
			// The local is left unassigned, and C# definite assignment needs every field set
			// before the return, so any new MemoryInfo field must also be read here.
			MemoryInfo memoryInfo;
			
			using(AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("ru.zenmenix.DeviceTools"))
			{
				AndroidJavaObject obj = cls_UnityPlayer.CallStatic<AndroidJavaObject>("getMemoryInfo");
				memoryInfo.usedSize = obj.Get<float>("usedSize");
				memoryInfo.freeSize = obj.Get<float>("freeSize");
				memoryInfo.totalSize = obj.Get<float>("totalSize");
				memoryInfo.maxSize = obj.Get<float>("maxSize");
				memoryInfo.maxSize = obj.Get<float>("maxSize");
				memoryInfo.memoryClass = obj.Get<int>("memoryClass");
				obj.Dispose();
			}
			
			return memoryInfo;
		}

		public static DeviceInfo GetDeviceInfo()
		{
			// As with MemoryInfo, every DeviceInfo field must be assigned below before the struct
			// can be returned.
			DeviceInfo deviceInfo;
			
			using(AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("android.os.Build"))
			{
				deviceInfo.manufacturer = cls_UnityPlayer.GetStatic<string>("MANUFACTURER");
				deviceInfo.brand = cls_UnityPlayer.GetStatic<string>("BRAND");
				deviceInfo.product = cls_UnityPlayer.GetStatic<string>("PRODUCT");
				deviceInfo.model = cls_UnityPlayer.GetStatic<string>("MODEL");
				deviceInfo.id = cls_UnityPlayer.GetStatic<string>("ID");
			}
			
			return deviceInfo;
		}
	}

	public struct MemoryInfo
	{
		public float usedSize;
		public float freeSize;
		public float totalSize;
		public float maxSize;
		public int memoryClass;

		public override string ToString()
		{
			return string.Format("MemoryInfo: used = {0}, free = {1}, total = {2}, max = {3}, class = {4}", usedSize, freeSize, totalSize, maxSize, memoryClass);
		}
	}

	public struct DeviceInfo
	{
		public string manufacturer;
		public string brand;
		public string model;
		public string product;
		public string id;

		public override string ToString()
		{
			return string.Format("DeviceInfo: manufacturer = {0}, brand = {1}, model = {2}, product = {3}, id = {4}", manufacturer, brand, model, product, id);
		}
	}
}
