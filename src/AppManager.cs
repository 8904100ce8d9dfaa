/*
 * Central scene component that starts the store, analytics and quality settings in Awake, records
 * version upgrades in Start and polls the back key in Update. Process-wide state lives in static
 * properties such as IsAnalyticsActivated, IsQualityLevelDetected and IsPromoBlockShowned, so each
 * one-time step runs once per app session even if the component is created again.
 * HandleApplicationUpdate compares the stored version with the bundle version. On chosen upgrades
 * it sets ribbon flags and resets IsPromoBlockShowned to false, which is what lets InitPromoBlock
 * run later. Intro.FinishedEvent schedules the review prompt, and the many Log methods forward
 * gameplay events to Flurry and Google Analytics with names normalized by UppercaseFirst or
 * ToLower.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BaseConvensions;
using ZenmeNix;
using U3DXT.iOS.Social;
using UnityEngine;

public class AppManager : MonoBehaviour
{
	[Serializable]
	public class FlurryIOS
	{
		public string fingerprintKey;
		
		public string testKey;
		
		public string prodKey;
		
		/// <summary>
		/// Returns prodKey; testKey and fingerprintKey are not consulted here.
		/// </summary>
		public string GetKey()
		{
			return prodKey;
		}
	}
	
	[Serializable]
	public class FlurryAndroid
	{
		public string testKey;
		
		public string prodKey;
		
		public string GetKey()
		{
			return prodKey;
		}
	}
	
	[Serializable]
	public class TrackIdentifier
	{
		public string test;
		
		public string prod;
		
		public string GetKey()
		{
            return prod;
		}
	}
	
	[Serializable]
	public class AppleIdentifier
	{
		public string fingerprint;
		
		public string full;
		
		public string lite;
	}

   /// <summary>
   /// Set in the Inspector; only the lite identifier is read, through AppleId, and it is handed to
   /// the review prompt.
   /// </summary>
   [SerializeField] private AppManager.AppleIdentifier appleId;

    /// <summary>
    /// Google Analytics tracking ids; InitAnalytics passes the prod value through GetKey.
    /// </summary>
    [SerializeField] private AppManager.TrackIdentifier trackId;
	
	[SerializeField] private AppManager.FlurryIOS flurryIOS;
	
	/// <summary>
	/// InitAnalytics starts Flurry with this prod key; flurryIOS is not read anywhere in this
	/// class.
	/// </summary>
	[SerializeField] private AppManager.FlurryAndroid flurryAndroid;
    
    private string currentLevel;

    /// <summary>
    /// launchCount and hoursBetweenPrompts are passed unchanged as the first two arguments of
    /// AskForReview.
    /// </summary>
    [SerializeField] private int launchCount;

    [SerializeField] private int hoursBetweenPrompts;

	/// <summary>
	/// Holds the music setting as it was when the fingerprint UI opened, before music is switched
	/// off.
	/// </summary>
	private static bool isMusicTmp;

	[SerializeField] private GameObject snowFlakes;

	/// <summary>
	/// Filled in Awake with nine minigame names. Review counting and the game promo block both read
	/// it, so they depend on Awake having run.
	/// </summary>
	private List<string> minigames;

	public static bool? IsPlaygroundPromoShowed;

    /// <summary>
    /// Static event raised from Update on each Escape key release. It outlives any instance, so
    /// subscribers must remove themselves.
    /// </summary>
    public static event EventHandler<HardBackClickedEventArgs> HardBackClickedEvent;

    public string AppleId
    {
        get { return appleId.lite; }
    }

	private string LogPrefix
	{
		get { return "[AppManager]"; }
	}

	public string StoreURL
	{
		get
		{
			return "store.example/app";
		}
	}
	
	public string PublicKey
	{
		get { return "YOUR_GOOGLE_PLAY_LICENSE_KEY"; }
	}
	
	public string ActualVersion
	{
		get { return DeviceTools.GetBundleVersion(); }
	}

	public string CurrentVersion
	{
		// Falls back to ActualVersion when no version has been stored, so a first install looks
		// like no upgrade.
		get { return PlayerPrefs.GetString("Update/currentVersion", ActualVersion); }
	}

	public static GameObject Snowflakes { get; private set; }

	/// <summary>
	/// Nullable: null means no promo is due. Only false lets InitPromoBlock show one, after which
	/// it becomes true.
	/// </summary>
	public static bool? IsPromoBlockShowned { get; private set; }

	public static bool IsGameBlockShowned { get; private set; }

	public static bool IsQualityLevelDetected { get; private set; }

	public static bool IsAnalyticsActivated { get; private set; }

	public static bool IsReviewAppDialogShowned { get; private set; }

	public static bool IsFingerprintActivated { get; private set; }

	public static bool IsPremiumFingerprinter { get; private set; }

	public static bool IsFingerprintPartner { get; private set; }

	public static bool IsGameFingerprinted
	{
		get {
			return false;
		}
	}

    public static string ChannelType
    {
        get
        {
			return "Google Play";
        }
    }

	/// <summary>
	/// Returns xmas_ while IsXmas holds and an empty string otherwise, for prefixing seasonal
	/// names.
	/// </summary>
	public static string SeasonPrefix
	{
		get
		{
			if(IsXmas)
			{
				return "xmas_";
			}

			return string.Empty;
		}
	}

	public static bool IsXmas
	{
		get
		{
			DateTime now = DateTime.Now;

			// && binds tighter than ||, so this is true for all of December and January and for 1
			// February only: Feb 1 gives true, Feb 2 gives false. Uses local device time.
			return ((now.Month == 12) || ((now.Month == 1) || (now.Month == 2) && !(now.Day > 1)));
		}
	}

    void Awake()
    {
		// Starts the store service with every purchase key and the license key before anything
		// else in Awake.
		StorePlugin.Instance.StartService(Purchases.GetAllKeys(), PublicKey);

        // Parent object that groups plugin wrapper objects such as SharePlugin.
        Transform pluginsRoot = new GameObject("_PluginWrappers").transform;
		
		GameObject sharePlugin = Helpers.CreateGameObject("SharePlugin", typeof(SharePlugin));
		sharePlugin.transform.parent = pluginsRoot;

		// Analytics starts before quality detection. Both are guarded by static flags, so a
		// re-created manager skips them.
		InitAnalytics();
		InitQualityLevel();

        Console.Init(true);

		// Capacity matches the nine names added below. These names build the PlayerPrefs keys read
		// in InitReviewAppDialog.
		minigames = new List<string>(9);
		minigames.Add("Arials");
		minigames.Add("Coloring");
		minigames.Add("Feeding");
		minigames.Add("Homes");
		minigames.Add("Memory");
		minigames.Add("Puzzle");
		minigames.Add("Searching");
		minigames.Add("ABC");
		minigames.Add("Digits");
    }

    private void Start()
    {
		HandleApplicationUpdate();
	}

	private void Update()
	{
		HandleHardBackButton();
	}

	private void HandleHardBackButton()
	{
		// On Android the hardware back button arrives as Escape.
		if (Input.GetKeyUp(KeyCode.Escape))
		{
            // The null check avoids throwing when nobody has subscribed. Subscribers run before
            // the quit dialog is considered.
            if (HardBackClickedEvent != null)
            {
                var eventArgs = new HardBackClickedEventArgs();

                HardBackClickedEvent(this, eventArgs);
            }

            // Only the menu offers to quit; the answer comes back through OnAlertButtonClicked.
            if (R.currentLevel == "Menu")
			{
				EtceteraPlugin.ShowAlert(string.Empty, "want_to_quit".Localize(), "yes".Localize(), "no".Localize());
            }
		}
	}

	public void UpdateSnowflakes(string currentScene)
	{
		// Created lazily once per session and kept in the static Snowflakes, so later calls only
		// toggle its visibility.
		if (IsXmas && snowFlakes != null && Snowflakes == null)
		{
			Snowflakes = Instantiate(snowFlakes, Vector3.zero, Quaternion.identity) as GameObject;
		}

		if (Snowflakes != null)
		{
			// Active for an empty scene name or any name containing playground or polar, and
			// inactive for every other scene.
			Snowflakes.SetActive(
				currentScene == string.Empty
	         	|| currentScene.Contains("playground")
				|| currentScene.Contains("polar"));
		}
	}

	/// <summary>
	/// Static so it can run without an instance. Memory class picks the first setting, and each
	/// later check can only lower it.
	/// </summary>
	public static void InitQualityLevel()
	{
		if (!IsQualityLevelDetected)
		{
			// Example: memoryClass 64 gives Low and 80 gives Normal, which the next check may
			// still downgrade.
			if (AndroidTools.GetMemoryInfo().memoryClass <= 64)
			{
				Helpers.SetQuality("Low", true);
			}
			else
			{
				Helpers.SetQuality("Normal", true);
			}
			
			if (AndroidTools.GetMemoryInfo().memoryClass <= 96)
			{
				// For memoryClass up to 96, a five-character bundle version such as 1.2.5, or one
				// containing etc2, forces Low.
				if (AndroidTools.GetBundleVersion().Length == 5
				    || AndroidTools.GetBundleVersion().Contains("etc2"))
				{
					Debug.Log("Hey, player! Sorry for that, but game thinks that your device has not enough resources to play in Normal quality. Force Low quality mode");
					Helpers.SetQuality("Low", true);
				}
			}
			
			// A device reporting product rk3188 gets Low whatever its memory.
			if (AndroidTools.GetDeviceInfo().product == "rk3188")
			{
				Debug.Log("Hey, player! Sorry for that, but game thinks that your device has not enough resources to play in Normal quality. Force Low quality mode");
				Helpers.SetQuality("Low", true);
			}

			// Set after the checks, so later calls keep whatever quality was chosen here.
			IsQualityLevelDetected = true;
		}
	}

	private void InitAnalytics()
	{
		if (!IsAnalyticsActivated)
		{
			FlurryPlugin.SetCaptureUncaughtExceptions(true);
			// Uses the Android key. Exception capture is switched on before the session starts.
			FlurryPlugin.StartSession(flurryAndroid.GetKey());

			var demo = false;

			// The bundle identifier is passed for two arguments, followed by the bundle version
			// and demo set to false.
			GoogleAnalyticsPlugin.StartSession(trackId.GetKey(), DeviceTools.GetBundleIdentifier(), DeviceTools.GetBundleIdentifier(), DeviceTools.GetBundleVersion(), demo);

			// These events need the two sessions started just above.
			LogChannel();
			LogMemoryClass();

			IsAnalyticsActivated = true;
		}
	}

	private void InitReviewAppDialog()
	{
		// Runs only on the menu scene. Elsewhere it returns without setting the flag, so a later
		// call may still prompt.
		if (R.currentLevel != "Menu")
		{
			return;
		}

        int minigameCounter = 0;

        foreach (var item in minigames)
        {
            var key = String.Format("game_was_opened_{0}", item);

            // A minigame counts when its game_was_opened_ counter is positive. Example: Coloring=3
            // and Puzzle=1 with the rest unset gives 2, which is enough to prompt.
            if (PlayerPrefs.HasKey(key) && PlayerPrefs.GetInt(key) > 0)
            {
                D.Log(String.Format("{0} {1} minigame was played {2} times", LogPrefix, item, PlayerPrefs.GetInt(key)));
                minigameCounter++;
            }
        }

        D.Log(String.Format("{0} total minigames played: {1}", LogPrefix, minigameCounter));

        // The static flag limits the call to once per session; AskForReview still receives its own
        // launch and hours arguments.
        if (minigameCounter >= 2 && !IsReviewAppDialogShowned)
        {
            ZenmeNix.EtceteraPlugin.AskForReview(this.launchCount, this.hoursBetweenPrompts,
                "do_you_like_game".Localize(), "please_review".Localize(), this.AppleId);
            D.Log(LogPrefix + " 'review app dialog' function called.");

            IsReviewAppDialogShowned = true;
        }
    }

	/// <summary>
	/// Exact string match against each listed version; an empty array returns false.
	/// </summary>
	public bool TestActualVersions(string[] versions)
	{
		foreach (var version in versions)
		{
			if (ActualVersion.Equals(version))
			{
				return true;
			}
		}

		return false;
	}

	public void InitPromoBlock()
	{
		// Runs only when the flag is false rather than null, so nothing shows unless
		// HandleApplicationUpdate reset it this session.
		if ((IsPromoBlockShowned != null) && (!((bool) IsPromoBlockShowned)))
		{
			// On 1.2.1 or 1.2.2, non-full users get the Coloring promo with a title and
			// full-version users get ABC without one. On 1.2.5 or 1.2.6, only full-version users
			// get Digits.
			if (TestActualVersions(new [] { "1.2.1", "1.2.2" }))
			{
                if (!Purchases.IsFullVersion())
				{
					new PromoBlock("Coloring", "ng_promo_title".Localize());
				}
				else
				{
					new PromoBlock("ABC", string.Empty);
				}
			}
            else if (TestActualVersions(new[] { "1.2.5", "1.2.6" }))
            {
                if (Purchases.IsFullVersion())
                {
                    new PromoBlock("Digits", "ng_promo_title".Localize());
                }
            }

			// Set even when no block was created, so the check happens only once.
			IsPromoBlockShowned = true;
		}
	}

    public void InitGameBlock(float hideTimer)
    {
        // Shown once per session with the whole minigame list; hideTimer is passed on to
        // PromoBlock.
        if (!IsGameBlockShowned)
        {
            new PromoBlock(minigames, "try_this_game".Localize(), hideTimer);
            IsGameBlockShowned = true;
        }
    }

	public void InitFingerprint()
	{
        if (!IsFingerprintActivated)
        {
            IsFingerprintActivated = true;
        }
	}

	public void ReportFingerprintProgress(string level, bool isLevelUp = false)
	{
    }

	private void SendFingerprintProgress(string level, string postfix)
	{
		
	}

    private void OnEnable()
    {
        // Static event subscriptions paired with OnDisable. Without the removal, the static events
        // would keep calling this component after it is disabled or destroyed.
        StorePlugin.ProductListRecievedEvent += OnProductListRecieved;
		Intro.FinishedEvent += OnIntroFinished;
		EtceteraAndroidManager.alertButtonClickedEvent += OnAlertButtonClicked;
    }

    private void OnDisable()
    {
        StorePlugin.ProductListRecievedEvent -= OnProductListRecieved;
		Intro.FinishedEvent -= OnIntroFinished;
		EtceteraAndroidManager.alertButtonClickedEvent -= OnAlertButtonClicked;
    }

    private void OnProductListRecieved(List<StoreProduct> productList)
	{
		// Savings percent is the full-unlock price over the sum of all other product prices.
		// Example: an unlock at 2.99 and separate items summing to 5.98 give 50. An empty list
		// gives 0.
		if (productList.Count > 0)
		{
			float separatePrice = 0f;
			float fullPrice = 0f;
			
			foreach (var product in productList)
			{
				if (product.ProductId.Contains("unlock_full_game"))
				{
					fullPrice = product.Price;
				}
				else
				{
					separatePrice += product.Price;
				}
			}
			
			R.storeSavingsPercent = Mathf.RoundToInt((fullPrice / separatePrice) * 100f);
		}
		else
		{
			R.storeSavingsPercent = 0;
		}
	}

    private void OnShareCompleted(object sender, ShareCompletedEventArgs e)
    {
    }

	private void OnIntroFinished(object sender, FinishedEventArgs e)
	{
		// Invoke finds the method by name, so renaming InitReviewAppDialog silently stops the
		// prompt. The 1.5 second delay follows the end of the intro.
		Invoke("InitReviewAppDialog", 1.5f);
	}
	
	private void OnApplicationQuit()
	{
		D.Log(String.Format("{0} Quit event catched on {1}  second since startup", LogPrefix, Time.realtimeSinceStartup));
		
		// Closes both analytics sessions opened in InitAnalytics.
		FlurryPlugin.EndSession();
		GoogleAnalyticsPlugin.EndSession();
	}
	
	private void OnAlertButtonClicked(string buttonText)
	{
		// Compares against the localized yes text, which must match the button label shown in
		// HandleHardBackButton. The menu check is repeated because the scene may have changed
		// while the alert was open.
		if (R.currentLevel == "Menu" && buttonText == "yes".Localize())
		{
			Application.Quit();
		}
	}

	private void OnFingerprintUIOpenedEvent(string param)
	{
		// Remembers the music state, turns music off if it was on, marks the sound state as
		// changed and persists the settings.
		isMusicTmp = R.settings.isMusic;
		
		if (isMusicTmp)
		{
			R.settings.isMusic = !R.settings.isMusic;
		}
		
		MySoundManager.isStateChange = true;
		
		R.settings.Save();
	}
	
	private void OnFingerprintUICompletedEvent(string param)
	{
	}
	
	private void OnFingerprintUserInfoLoadedEvent(Hashtable info)
	{
	}

	/// <summary>
	/// Sends one aggregate event with animal and bubble parameters, one per-animal event with the
	/// bubble flag, and a Google Analytics hit. Example: bear gives forest_feedingClicked_Bear.
	/// </summary>
	public void LogForestFeedingClicked(string animalName, bool bubbleClicked)
	{
		animalName = animalName.UppercaseFirst();

		// bool.ToString gives True or False, so ToLower yields true or false.
		var logPrms = new Dictionary<string, string> {{"animal", animalName}, {"bubble_clicked", bubbleClicked.ToString().ToLower()}};

		FlurryPlugin.LogEventWithParameters("forest_feedingClickedTotal", logPrms, false);

		logPrms = new Dictionary<string, string> {{"bubble_clicked", bubbleClicked.ToString().ToLower()}};

		FlurryPlugin.LogEventWithParameters(string.Format("forest_feedingClicked_{0}", animalName), logPrms, false);

		GoogleAnalyticsPlugin.SendEventHit("Forest", "feedinglClicked", animalName);
	}

	public void LogForestAnimalClicked(string animalName)
	{
		animalName = animalName.UppercaseFirst();

		var logPrms = new Dictionary<string, string> {{"animal", animalName}};
		
		FlurryPlugin.LogEventWithParameters("forest_animalClicked", logPrms, false);
	}

	public void LogAnimalDetailsAnimalClicked(string animalName)
	{
		animalName = animalName.UppercaseFirst();

		var logPrms = new Dictionary<string, string> {{"animal", animalName}};
		
		FlurryPlugin.LogEventWithParameters("animalDetails_animalClicked", logPrms, false);
	}

	public void LogAnimalDetailsAnimalFed(string animalName, int clicks)
	{
		animalName = animalName.UppercaseFirst();

		// Example: Bear with 3 clicks gives animal_fed_tries "Bear - 3".
		var logPrms = new Dictionary<string, string> {{"animal", animalName}, {"animal_fed_tries", string.Format("{0} - {1}", animalName, clicks)}};
		
		FlurryPlugin.LogEventWithParameters("animalDetails_animalFed", logPrms, false);
	}

	public void LogFeedingAnimalClicked(string animalName)
	{
		animalName = animalName.UppercaseFirst();

		var logPrms = new Dictionary<string, string> {{"animal", animalName}};
		
		FlurryPlugin.LogEventWithParameters("feeding_animalClicked", logPrms, false);
	}

	public void LogFeedingAnimalFed(string animalName, int clicks)
	{
		animalName = animalName.UppercaseFirst();

		var logPrms = new Dictionary<string, string> {{"animal", animalName}, {"animal_fed_tries", string.Format("{0} - {1}", animalName, clicks)}};
		
		FlurryPlugin.LogEventWithParameters("feeding_animalFed", logPrms, false);
	}

	public void LogAboutButtonClicked(string name)
	{
		name = name.ToLower();

		// Example: Credits becomes about_creditsClicked.
		FlurryPlugin.LogEvent(string.Format("about_{0}Clicked", name), false);
	}

	public void LogSettingsLanguageClicked()
	{
		FlurryPlugin.LogEvent("settings_langClicked", false);
	}

	public void LogSettingsLanguageChanged(string lang)
	{
		lang = lang.UppercaseFirst();

		var logPrms = new Dictionary<string, string> {{"language", lang}};

		FlurryPlugin.LogEventWithParameters("settings_langChanged", logPrms, false);
	}

	public void LogSettingsPreferenceButtonClicked(string prefName)
	{
		prefName = prefName.ToLower();

		// Example: prefName Music gives settings_musicClicked.
		FlurryPlugin.LogEvent(string.Format("settings_{0}Clicked", prefName), false);
	}

	public void LogSettingsPreferenceChanged(string prefName, bool prefValue)
	{
		prefName = prefName.ToLower();

		var logPrms = new Dictionary<string, string> {{"value", prefValue.ToString().ToLower()}};

		FlurryPlugin.LogEventWithParameters(string.Format("settings_{0}Changed", prefName), logPrms, false);
	}

	public void LogPuzzleAreaClicked(string areaName)
	{
		areaName = areaName.UppercaseFirst();

		var logPrms = new Dictionary<string, string> {{"area", areaName}};

		// The total event carries the area as a parameter, while the second event encodes it in
		// the name.
		FlurryPlugin.LogEventWithParameters("puzzle_areaClickedTotal", logPrms, false);

		FlurryPlugin.LogEvent(string.Format("puzzle_areaClicked_{0}", areaName), false);
	}

	public void LogPuzzlePreviewAnimalClicked(string animalName)
	{
		animalName = animalName.UppercaseFirst();

		var logPrms = new Dictionary<string, string> {{"animal", animalName}};

		FlurryPlugin.LogEventWithParameters("puzzlePreview_animalClickedTotal", logPrms, false);

		FlurryPlugin.LogEvent(string.Format("puzzlePreview_animalClicked_{0}", animalName), false);
	}

	public void LogColoringAreaClicked(string areaName)
	{
		areaName = areaName.UppercaseFirst();

		var logPrms = new Dictionary<string, string> {{"area", areaName}};

		FlurryPlugin.LogEventWithParameters("coloring_areaClickedTotal", logPrms, false);

		FlurryPlugin.LogEvent(string.Format("coloring_areaClicked_{0}", areaName), false);
	}

	public void LogColoringPreviewAnimalClicked(string animalName)
	{
		animalName = animalName.UppercaseFirst();

		var logPrms = new Dictionary<string, string> {{"animal", animalName}};

		FlurryPlugin.LogEventWithParameters("coloringPreview_animalClickedTotal", logPrms, false);

		FlurryPlugin.LogEvent(string.Format("coloringPreview_animalClicked_{0}", animalName), false);
	}

	public void LogColoringDoColorChanged(string color)
	{
		color = color.UppercaseFirst();

		var logPrms = new Dictionary<string, string> {{"color", color}};
		
		FlurryPlugin.LogEventWithParameters("coloringDo_colorChanged", logPrms, false);
	}
    
	private void HandleApplicationUpdate()
	{
		// Both are read before any PlayerPrefs write below, so oldVersion is the version stored by
		// the previous run.
		string actualVersion = this.ActualVersion;
		string oldVersion = this.CurrentVersion;

		// Example: stored 1.2.0 with actual 1.2.1 resets both promo flags and sets the ABC ribbon,
		// plus the Coloring ribbon for non-full users.
		if (oldVersion != actualVersion && TestActualVersions(new [] { "1.2.1", "1.2.2" }))
		{
			IsPromoBlockShowned = false;

			IsPlaygroundPromoShowed = false;

			GameSettings.instance.SetBoolean("Ribbons/ABC", true);

			if (!Purchases.IsFullVersion())
			{
				GameSettings.instance.SetBoolean("Ribbons/Coloring", true);
			}
		}

        if (oldVersion != actualVersion && TestActualVersions(new[] { "1.2.5", "1.2.6" }))
        {
            IsPromoBlockShowned = false;

            IsPlaygroundPromoShowed = false;

            GameSettings.instance.SetBoolean("Ribbons/Digits", true);
        }

		// Example: 1.2.4 to 1.2.5 stores previousVersion 1.2.4 and currentVersion 1.2.5, then logs
		// upgradePerformed with "1.2.4 -> 1.2.5".
		if (oldVersion != actualVersion)
		{
			PlayerPrefs.SetString("Update/previousVersion", oldVersion);
			PlayerPrefs.SetString("Update/currentVersion", actualVersion);

			var logPrms = new Dictionary<string, string> {{"version", String.Format("{0} -> {1}", oldVersion, actualVersion)}};

			FlurryPlugin.LogEventWithParameters("upgradePerformed", logPrms, false);
		}
        else if (actualVersion == oldVersion && !PlayerPrefs.HasKey("Update/currentVersion")
                 && !PlayerPrefs.HasKey("Update/previousVersion"))
        {
            // First run with no stored keys: both are seeded with the same version, so the next
            // upgrade is detected.
            PlayerPrefs.SetString("Update/previousVersion", oldVersion);

            PlayerPrefs.SetString("Update/currentVersion", actualVersion);
        }
    }

	public void LogRestorePurchasesSuccessful()
	{
		FlurryPlugin.LogEvent("restorePurchasesSuccessful", false);
	}

    public void LogRestorePurchasesFailed()
	{
		FlurryPlugin.LogEvent("restorePurchasesFailed", false);
	}

    public void LogPurchaseSuccessful(string productId, string levelName)
	{
		// Flurry gets product and level in one event; Google Analytics gets them as two separate
		// hits.
		levelName = levelName.UppercaseFirst();

		var logPrms = new Dictionary<string, string> {{"product", productId}, {"level", levelName}};

		FlurryPlugin.LogEventWithParameters("purchaseSuccessful", logPrms, false);

		GoogleAnalyticsPlugin.SendEventHit("Purchases", "purchaseSuccessful", productId);
		GoogleAnalyticsPlugin.SendEventHit("Purchases", "purchaseSuccessfulLevel", levelName);
	}

    public void LogPurchaseFailed(string levelName)
	{
		levelName = levelName.UppercaseFirst();

		var logPrms = new Dictionary<string, string> {{"level", levelName}};

		FlurryPlugin.LogEventWithParameters("purchaseFailed", logPrms, false);

		GoogleAnalyticsPlugin.SendEventHit("Purchases", "purchaseFailedLevel", levelName);
	}

    public void LogPurchaseCanceled(string levelName)
	{
		levelName = levelName.UppercaseFirst();

		var logPrms = new Dictionary<string, string> {{"level", levelName}};

		FlurryPlugin.LogEventWithParameters("purchaseCanceled", logPrms, false);

		GoogleAnalyticsPlugin.SendEventHit("Purchases", "purchaseCanceledLevel", levelName);
	}

	private void LogShare(string channel, bool completed)
	{
		channel = channel.UppercaseFirst();

		var logPrms = new Dictionary<string, string> {{"channel", channel}};

		if (completed)
		{
			FlurryPlugin.LogEventWithParameters("shareSuccessful", logPrms, false);
		}
		else
		{
			FlurryPlugin.LogEventWithParameters("shareCanceled", logPrms, false);
		}
	}

	private void LogChannel()
	{
		var logPrms = new Dictionary<string, string> {{"type", ChannelType}, {"package", DeviceTools.GetBundleIdentifier()} };
		
		FlurryPlugin.LogEventWithParameters("channel", logPrms, false);
	}

	private void LogMemoryClass()
	{
		var deviceInfo = AndroidTools.GetDeviceInfo();
		var memoryInfo = AndroidTools.GetMemoryInfo();

		// The key looks like "Brand Model (product)", using Unknown or Noname when brand or model
		// is empty.
		var key = string.Format("{0} {1} ({2})", deviceInfo.brand != string.Empty ? deviceInfo.brand : "Unknown",
			deviceInfo.model != string.Empty ? deviceInfo.model : "Noname", deviceInfo.product);

		// Sent twice with category and label swapped, so results can be grouped by device or by
		// memory value.
		GoogleAnalyticsPlugin.SendEventHit("MemoryClassByDevice", key, memoryInfo.memoryClass.ToString());
		GoogleAnalyticsPlugin.SendEventHit("MemoryClassByValue", memoryInfo.memoryClass.ToString(), key);
	}

	public void StartLogLocations(string levelName)
	{
		levelName = levelName.UppercaseFirst();

		var logPrms = new Dictionary<string, string> {{"level", levelName}};

		FlurryPlugin.LogEventWithParameters("locationLoadedTotal", logPrms, false);

		// Opened with true and closed by EndLogLocations through EndTimedEvent under the same
		// formatted name, which needs the same UppercaseFirst form.
		FlurryPlugin.LogEvent(string.Format("locationLoaded_{0}", levelName), true);

		GoogleAnalyticsPlugin.SendAppScreenHit(levelName);
	}

	public void EndLogLocations(string levelName)
	{
		levelName = levelName.UppercaseFirst();

		FlurryPlugin.EndTimedEvent(string.Format("locationLoaded_{0}", levelName));
	}

	public void LogLocation(string levelName)
	{
		// Ends the event named by R.currentLevel, so this must be called before R.currentLevel
		// changes to the new level.
		EndLogLocations(R.currentLevel);

		StartLogLocations(levelName);
	}

	public void LogLocationReloadClicked(string levelName)
	{
		levelName = levelName.UppercaseFirst();

		var logPrms = new Dictionary<string, string> {{"level", levelName}};

		FlurryPlugin.LogEventWithParameters("locationReloadClicked", logPrms, false);
	}

	public void LogLocationTipClicked(string levelName)
	{
		levelName = levelName.UppercaseFirst();

		var logPrms = new Dictionary<string, string> {{"level", levelName}};

		FlurryPlugin.LogEventWithParameters("locationTipClicked", logPrms, false);
	}

	public void LogLocationWon(string levelName, bool isBought)
	{
		levelName = levelName.UppercaseFirst();

		if (!isBought)
		{
			// Example: Forest not bought is logged as "Forest (demo)".
			levelName += " (demo)";
		}

		var logPrms = new Dictionary<string, string> {{"level", levelName}};

		FlurryPlugin.LogEventWithParameters("locationWon", logPrms, false);
	}

	public void LogNameplateClicked(string name)
	{
		name = name.UppercaseFirst();

		// The event name comes from the current scene. Example: level Forest gives
		// forest_nameplateClicked.
		var parentLevelName = R.currentLevel.LowercaseFirst();

		var logPrms = new Dictionary<string, string> {{"name", name}};

		FlurryPlugin.LogEventWithParameters(string.Format("{0}_nameplateClicked", parentLevelName), logPrms, false);
	}

	public void LogPromoClicked(string levelName)
	{
		levelName = levelName.UppercaseFirst();

		var logPrms = new Dictionary<string, string> {{"level", levelName}};

		FlurryPlugin.LogEventWithParameters("promoClicked", logPrms, false);
	}
}
