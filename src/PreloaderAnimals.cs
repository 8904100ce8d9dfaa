/*
 * Preloads the textures of animal storage SWFs. It does this either for the listed names all at
 * once in Start, or for every animal, one per frame, in a coroutine. isPreloadCompleted turns true
 * when preloading is done.
 */
using pumpkin.swf;
using System.Collections;
using UnityEngine;

public class PreloaderAnimals : MonoBehaviour
{
	public string[] names;
	public bool isPreloadAll = false;
	public bool isPreloadCompleted = false;

	public string path = "Flash/Animals/Storage/AnimalsStorage_{0}.swf";

	void Start()
	{
		isPreloadCompleted = false;

		if (isPreloadAll)
		{
			this.StartCoroutine("_Start");
		}
		else
		{
			foreach (var name in names)
			{
				MovieClipPlayer.preloadSWFTextures(string.Format(path, name));
			}

			isPreloadCompleted = true;
		}
	}

	IEnumerator _Start()
	{
		foreach (var animal in R.animals.animals)
		{
			MovieClipPlayer.preloadSWFTextures(string.Format(path, animal.name));
			// Spreads the preloading over frames, one SWF each.
			yield return 0;
		}

		isPreloadCompleted = true;
	}


}
