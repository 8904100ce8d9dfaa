/*
 * Wraps one shared GoogleUniversalAnalytics object in static methods for sending analytics hits
 * from a Unity scene. Awake stores the component in a static field, and StartSession passes that
 * component to initialize, so a component must have woken before the session starts. StartSession
 * runs only once: it loads or creates a persisted client id, applies the saved on/off setting and,
 * when active, sends an opening screenview plus a once-per-device batch of hardware events. The
 * Active property gates every later send and stores its value in PlayerPrefs, and OnDisable closes
 * the offline cache file.
 */
using UnityEngine;
using System;
namespace ZenmeNix
{
    public class GoogleAnalyticsPlugin : MonoBehaviour
    {
        /// <summary>
        /// Set by Awake; it stays null until a component has woken, and StartSession then passes
        /// null to initialize.
        /// </summary>
        private static GoogleAnalyticsPlugin instance = null;
        private const string guaActivePrefKey = "GoogleUniversalAnalytics/active";
        /// <summary>
        /// Stays null until StartSession runs, so a null value means no session has started and
        /// Active reads false.
        /// </summary>
        private static GoogleUniversalAnalytics gua;
        private void Awake()
        {
            instance = this;
        }
        /// <summary>
        /// Unity calls this when the component is disabled or destroyed, including on quit; gua is
        /// not cleared here, so Active still reports its flag afterwards.
        /// </summary>
        private void OnDisable()
        {
            // 游戏退出时，关闭离线缓存文件
            if (gua != null)
                gua.closeOfflineCacheFile();
        }
        public static bool Active
        {
            // Before StartSession this is always false, whatever setting was saved.
            get { return gua != null ? !gua.analyticsDisabled : false; }
            // Before StartSession the value is only saved; StartSession reads it back.
            set
            {
                // 设置gua的状态
                if (gua != null)
                {
                    // The stored flag means disabled, so the value is inverted: setting Active to
                    // true clears analyticsDisabled.
                    gua.analyticsDisabled = !value;
                }

                // 将结果保存到本地
                PlayerPrefs.SetInt(guaActivePrefKey, value ? 1 : 0);
                // Save writes the setting to disk now rather than waiting for a normal quit.
                PlayerPrefs.Save();
            }
        }
        /// <summary>
        /// Any call after the first returns early, so later trackingId or appName values are
        /// ignored.
        /// </summary>
        public static void StartSession(string trackingId, string appName, string appId,
                                        string appVersion, bool useHTTPS = false)
        {
            // 判断插件是否实例化，避免重复实例化
            if (gua != null)
                return;

            // 初始化clientId
            string clientId = string.Empty;
            // A new Guid is built on every call but is returned only when no id is stored yet;
            // otherwise the stored id is used.
            clientId = PlayerPrefs.GetString("GoogleUniversalAnalytics/clientId", System.Guid.NewGuid().ToString());

            // 将clientID保存到本地
            if (!PlayerPrefs.HasKey("GoogleUniversalAnalytics/clientId"))
            {
                // The id is written only the first time, so every later session on this device
                // reports the same client id.
                PlayerPrefs.SetString("GoogleUniversalAnalytics/clientId", clientId);
                PlayerPrefs.Save();
            }

            gua = GoogleUniversalAnalytics.Instance;
            gua.initialize(instance, trackingId, clientId, appName, appVersion, useHTTPS, string.Empty);
            // Default 1 means analytics stays on when no setting was ever saved; only a stored 0
            // disables it.
            gua.analyticsDisabled = PlayerPrefs.GetInt(guaActivePrefKey, 1) == 0;

            // Active now reflects the setting just loaded, so a disabled session sends nothing at
            // startup.
            if (GoogleAnalyticsPlugin.Active)
            {
                gua.beginHit(GoogleUniversalAnalytics.HitType.Screenview);

                // screen resolution
                gua.addScreenResolution(Screen.currentResolution.width, Screen.currentResolution.height);

                // viewport size
                gua.addViewportSize(Screen.width, Screen.height);

                // Determine display color depth based on use32BitDisplayBuffer.
                gua.addScreenColors(Handheld.use32BitDisplayBuffer ? 32 : 16);


                // Language and country are joined with a dash, so "zh" and "CN" give "zh-CN"; an
                // empty language falls back to the Unity enum name, such as "Chinese".
                string systemLanguage = DeviceTools.GetSystemLanguage();
                string systemCountry = DeviceTools.GetSystemCountry();

                D.Log(String.Format("[GA plugin] systemLanguage={0}, lang={1}, country={2}", Application.systemLanguage.ToString(), systemLanguage, systemCountry));
                if (!string.IsNullOrEmpty(systemLanguage) && systemLanguage.Length > 0)
                {
                    if (!string.IsNullOrEmpty(systemCountry) && systemCountry.Length > 0)
                    {
                        gua.addUserLanguage(String.Format("{0}-{1}", systemLanguage, systemCountry));
                    }
                    else
                    {
                        gua.addUserLanguage(systemLanguage);
                    }
                }
                else
                {
                    gua.addUserLanguage(Application.systemLanguage.ToString());
                }

                gua.setApplicationID(appId);

                // The name of the scene loaded at startup becomes the screen name of the opening
                // hit.
                gua.addScreenName(Application.loadedLevelName);

                // Sends the screenview begun above, with every parameter added since beginHit.
                gua.sendHit();

                // Send these hits only once per device, and only when there is an internet connection
                if (Application.internetReachability != NetworkReachability.NotReachable && !PlayerPrefs.HasKey("GoogleUniversalAnalytics/SystemInfo"))
                {
                    // Each property goes out as its own event with category SystemInfo, the
                    // property name as action and its value as label.
                    gua.sendEventHit("SystemInfo", "deviceModel", SystemInfo.deviceModel);
                    gua.sendEventHit("SystemInfo", "deviceType", SystemInfo.deviceType.ToString());

                    gua.sendEventHit("SystemInfo", "graphicsDeviceName", SystemInfo.graphicsDeviceName);
                    gua.sendEventHit("SystemInfo", "graphicsDeviceVendor", SystemInfo.graphicsDeviceVendor);
                    gua.sendEventHit("SystemInfo", "graphicsDeviceVersion", SystemInfo.graphicsDeviceVersion);
                    gua.sendEventHit("SystemInfo", "graphicsMemorySize", SystemInfo.graphicsMemorySize.ToString());
                    gua.sendEventHit("SystemInfo", "graphicsShaderLevel", SystemInfo.graphicsShaderLevel.ToString());

                    gua.sendEventHit("SystemInfo", "maxTextureSize", SystemInfo.maxTextureSize.ToString());

                    gua.sendEventHit("SystemInfo", "npotSupport", SystemInfo.npotSupport.ToString());

                    gua.sendEventHit("SystemInfo", "operatingSystem", SystemInfo.operatingSystem);

                    gua.sendEventHit("SystemInfo", "processorCount", SystemInfo.processorCount.ToString());
                    gua.sendEventHit("SystemInfo", "processorType", SystemInfo.processorType);

                    // The DPI is rounded to a whole number before sending, so 326.4 is sent as
                    // "326".
                    gua.sendEventHit("SystemInfo", "screenDPI", Mathf.Round(Screen.dpi).ToString());

                    gua.sendEventHit("SystemInfo", "supportedRenderTargetCount", SystemInfo.supportedRenderTargetCount.ToString());
                    gua.sendEventHit("SystemInfo", "supports3DTextures", SystemInfo.supports3DTextures ? "yes" : "no");
                    gua.sendEventHit("SystemInfo", "supportsAccelerometer", SystemInfo.supportsAccelerometer ? "yes" : "no");
                    gua.sendEventHit("SystemInfo", "supportsComputeShaders", SystemInfo.supportsComputeShaders ? "yes" : "no");
                    gua.sendEventHit("SystemInfo", "supportsGyroscope", SystemInfo.supportsGyroscope ? "yes" : "no");
                    gua.sendEventHit("SystemInfo", "supportsImageEffects", SystemInfo.supportsImageEffects ? "yes" : "no");
                    gua.sendEventHit("SystemInfo", "supportsInstancing", SystemInfo.supportsInstancing ? "yes" : "no");
                    gua.sendEventHit("SystemInfo", "supportsLocationService", SystemInfo.supportsLocationService ? "yes" : "no");
                    gua.sendEventHit("SystemInfo", "supportsRenderTextures", SystemInfo.supportsRenderTextures ? "yes" : "no");
                    gua.sendEventHit("SystemInfo", "supportsShadows", SystemInfo.supportsShadows ? "yes" : "no");
                    gua.sendEventHit("SystemInfo", "supportsVibration", SystemInfo.supportsVibration ? "yes" : "no");
                    gua.sendEventHit("SystemInfo", "systemMemorySize", SystemInfo.systemMemorySize.ToString());

                    // 保存首次发送这些硬件信息的时间
                    PlayerPrefs.SetString("GoogleUniversalAnalytics/SystemInfo", GetEpochTime().ToString());
                    // The stored key is what blocks this batch in later sessions, so removing it
                    // sends the batch again.
                    PlayerPrefs.Save();
                }
            }
        }
        /// <summary>
        /// Only logs; gua is left set, so hits still send afterwards and a later StartSession still
        /// returns early.
        /// </summary>
        public static void EndSession()
        {
            // do nothing.
            D.Log("[GA plugin] dummy: session ended");
        }
        public static void SendAppScreenHit(string screenName)
        {
            // The Active check also guards against a null gua when StartSession has not yet run.
            if (GoogleAnalyticsPlugin.Active)
            {
                gua.sendAppScreenHit(screenName);
                D.Log(String.Format("[GA plugin] screen hit logged: {0}", screenName));
            }
        }
        /// <summary>
        /// A null label and a value of -1 are passed on unchanged; the log shows a null label as
        /// empty text.
        /// </summary>
        public static void SendEventHit(string category, string action, string label = null, int value = -1)
        {
            if (GoogleAnalyticsPlugin.Active)
            {
                gua.sendEventHit(category, action, label, value);
                D.Log(String.Format("[GA plugin] event hit logged: {0} -> {1} -> {2} -> {3}", category, action, label, value));
            }
        }
        private static double GetEpochTime()
        {
            // Returns seconds since 1970-01-01 as a double with a fractional part, so one and a
            // half days after the epoch gives 129600.
            return (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        }
    }
}
