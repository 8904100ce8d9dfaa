// Stand-in for the native share plug-in (SharePlugin): prints what would be shared.
using System.IO;
using UnityEngine;

public class SharePlugin : MonoBehaviour
{
	public static void Share(string text, string imagePath)
	{
		string image = string.IsNullOrEmpty(imagePath) ? "(no image)"
			: File.Exists(imagePath) ? imagePath + " (" + new FileInfo(imagePath).Length + " bytes)"
			: imagePath + " (missing)";
		Debug.Log("Share: " + text + " | " + image);
	}
}
