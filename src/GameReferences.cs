/*
 * Static hub that, on Awake, picks and loads a language, then creates the shared managers from
 * Resources and keeps them across scene loads. Other code reads those managers, the current game
 * state and the screen scale values through these static members. Awake drops the old references
 * and runs a garbage collection before creating new instances.
 */
using System;
using UnityEngine;

[AddComponentMenu("Game Tools/System/Reference")]
public class GameReferences : MonoBehaviour {
    /// <summary>
    /// The design size that all SWF content is laid out for; the scale values below divide the
    /// screen size by it.
    /// </summary>
    public static readonly Vector2 targetSwfResolution = new Vector2(1024.0f, 768.0f);

	public static float targetSwfAspect{ get { return targetSwfResolution.x/targetSwfResolution.y; } }

	public static AnimalBase currentAnimal = null;
	public static string currentLocationName = String.Empty;
	public static string currentLevel;
	public static string nextLoadLevel;
	[Obsolete("use currentLocationName")]
	public static int currLoc = 0;
	public static AnimalBase.AreaENum	currentArea;
	
	public static AppManager appManager { get; private set ;}
	public static AnimalsStorageScript animals { get; private set ;}
	public static ButtonsStorageScript buttons { get; private set ;}
	public static MySoundManager soundManager { get; private set ;}
    public static NamePlatesManager nameplatesManager { get; private set; }

	/// <summary>
	/// Width ratio only, e.g. a 2048-wide screen gives 2. Reading it also sets the overlay camera
	/// name as a side effect.
	/// </summary>
	public static float scale {get{
		MovieClipOverlayCameraBehaviour.overlayCameraName = "MainCamera";
		return Screen.width / targetSwfResolution.x;
	} private set{
		
	}}

	/// <summary>
	/// Per-axis ratios, e.g. a 1920 x 1080 screen gives (1.875, 1.40625).
	/// </summary>
	public static Vector2 fitScale {get{
        MovieClipOverlayCameraBehaviour.overlayCameraName = "MainCamera";
        return new Vector2(Screen.width/targetSwfResolution.x,Screen.height/targetSwfResolution.y);
	} private set{
		
	}}

	public static float interScreenScale {get{
		// Screen height-to-width divided by the design's, e.g. 1920 x 1080 gives 0.5625 / 0.75 =
		// 0.75, and any 4:3 screen gives 1.
		return (float)Screen.height / (float)Screen.width / (targetSwfResolution.y / targetSwfResolution.x);
	}}
	/// <summary>
	/// Unlike scale, this reads the overlay camera's pixel height, so that camera's instance must
	/// already exist.
	/// </summary>
	public static float screenHeight {get{
		MovieClipOverlayCameraBehaviour.overlayCameraName = "MainCamera";
		return MovieClipOverlayCameraBehaviour.instance.camera.pixelHeight;
	} private set{ } }
	
	public static float screenWidth {get{
		MovieClipOverlayCameraBehaviour.overlayCameraName = "MainCamera";
		return MovieClipOverlayCameraBehaviour.instance.camera.pixelWidth;
	} private set{ } }

    public static int storeSavingsPercent = 0;

	public static GameSettings settings { get { return GameSettings.instance; } }

    public static bool skipTouchBlocker = false;

	void Awake() {
        string lang = String.Empty;
        // A saved choice wins; otherwise the device language and country pick one of en, en-gb,
        // ru, es or fr.
        if (String.IsNullOrEmpty(settings.selectedLanguage))
        {
            if (ZenmeNix.DeviceTools.GetSystemLanguage().ToLower() == "en".ToLower())
            {
                // English with country GB or AU, in any letter case, gives en-gb; every other
                // English country gives en.
                if(ZenmeNix.DeviceTools.GetSystemCountry().ToLower() == "gb".ToLower() || ZenmeNix.DeviceTools.GetSystemCountry().ToLower() == "au".ToLower())
                {
                    lang = "en-gb";
                }
                else
                {
                    lang = "en";
                }
                
            }
            else
            {
                // Exact codes are matched here: ru, uk, be, kk and ky all map to ru, es and fr map
                // to themselves, and any other code falls back to en.
                switch (ZenmeNix.DeviceTools.GetSystemLanguage())
                {
                    case "ru":
                    case "uk":
                    case "be":
                    case "kk":
                    case "ky":
                        lang = "ru";
                        break;
                    case "es":
                        lang = "es";
                        break;
                    case "fr":
                        lang = "fr";
                        break;
                    default:
                        lang = "en";
                        break;
                }
            }
            

        }
        else
        {
            lang = settings.selectedLanguage;
        }
        Localization.LoadLanguage(lang);

		// Dropping the old references first means the collection below runs with none of them held
		// from here.
		appManager = null;
		soundManager = null;
        nameplatesManager = null;
		animals = null;
		buttons = null;
		GC.Collect();

		appManager = ZenmeNix.Helpers.InstantiateFromResources("AppManager").GetComponent<AppManager>();
		soundManager = ZenmeNix.Helpers.InstantiateFromResources("SoundManager").GetComponent<MySoundManager>();
        nameplatesManager = ZenmeNix.Helpers.InstantiateFromResources("NamePlatesManager").GetComponent<NamePlatesManager>();
		animals = ZenmeNix.Helpers.InstantiateFromResources("AnimalStorage").GetComponent<AnimalsStorageScript>();
		buttons = ZenmeNix.Helpers.InstantiateFromResources("ButtonsStorage").GetComponent<ButtonsStorageScript>();

		// The app manager is left out of DontDestroyOnLoad, so a scene change can destroy it;
		// Update then creates a new one once Unity reports the old one as null.
		DontDestroyOnLoad(gameObject);
		DontDestroyOnLoad(soundManager.gameObject);
        DontDestroyOnLoad(nameplatesManager.gameObject);
		DontDestroyOnLoad(animals.gameObject);
	    DontDestroyOnLoad(buttons.gameObject);
	}

	void Update() {
        if (appManager == null)
        {
            appManager = ZenmeNix.Helpers.InstantiateFromResources("AppManager").GetComponent<AppManager>();
        }
	}

	[Obsolete("use Helpres.InstantiateFromResources")]
	T AddToScene<T>(String name) where T : Component {
		GameObject go = GameObject.Find(name);
		if (go == null) {
			UnityEngine.Object o = Resources.Load(name);
			if(o!=null)
				go = Instantiate(o) as GameObject;
			if (go == null) {
				Debug.Log(String.Format("{0} object not found", name));
				return null;
			}
			go.name = name;
			Debug.Log(String.Format("{0} object instantiated", name));
		}
		return go.GetComponent<T>();
	}
}
