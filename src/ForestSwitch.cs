/*
 * Picks the low or high forest prefab by quality setting, instantiates it, then removes itself.
 */
using UnityEngine;

public class ForestSwitch : MyMonoBeh
{

    public GameObject high;
    public GameObject low;

    // Use this for initialization
    void Start()
    {
        var quality = ZenmeNix.Helpers.GetQuality();
        switch (quality)
        {
            case "Low":
                Instantiate (low);
                Destroy (gameObject);
                break;
            default:
                // For any quality but Low, a preloader set to preload all animals is given to the
                // high prefab's Forest before that prefab is copied.
                GameObject prl = new GameObject("Preloader");
                PreloaderAnimals pr = prl.AddComponent<PreloaderAnimals>();
                pr.isPreloadAll = true;
                high.GetComponent<Forest>()._preloader = pr;

                Instantiate (high);
                Destroy (gameObject);
                break;
        }
    }
}
