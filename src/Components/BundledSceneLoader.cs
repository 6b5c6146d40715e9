/*
 * Shows a splash screen and, outside the editor, asks a remote repository for the latest version
 * number of a named asset bundle. It then loads that bundle from Unity's cache or downloads it
 * before enabling a target object. Awake keeps a single persistent instance, and Start launches
 * CheckVersion, which runs a timed request guarded by a watchdog coroutine; the two share the
 * _noConnection flag. On a failed or non-numeric reply, the last cached version stored in
 * PlayerPrefs is used instead. When nothing usable exists, the splash shows an error and
 * CheckVersion restarts itself.
 */
using System.Collections;

using Assets.Packages.Utilities.Extensions;
using Assets.Packages.Utilities.Misc;

using JetBrains.Annotations;

using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Packages.Utilities.Components
{
    public class BundledSceneLoader : MonoBehaviour
    {
        /// <summary>
        /// PlayerPrefs key for the version of the last bundle found in the cache after a download;
        /// it is read when the version check fails.
        /// </summary>
        private const string PLAYER_PREFS_LAST_CACHED_VERSION = "LastCachedVersion";

        #region Inspector Parameters

        [UsedImplicitly]
        public string BundleIdentifier;

        [UsedImplicitly, SerializeField, Tooltip("Object that will be enabled once bundle is loaded")]
        private GameObject _target;

        [UsedImplicitly, SerializeField]
        private string _bundlesRepositoryURL = "https://www.bundles.example/apps/bundles/";

        [UsedImplicitly, SerializeField, Tooltip("seconds")]
        private float _versionCheckTimeout = 5;

        [UsedImplicitly, SerializeField, Header("Debug")]
        private bool _forceDownload;

        [UsedImplicitly, SerializeField]
        private bool _forceTimeout;

        #endregion

        #region Fields

        private static BundledSceneLoader _instance;

        /// <summary>
        /// Set by CheckVersion on errors and by TimeoutWatchdog on a timeout, and reset at the
        /// start of each check.
        /// </summary>
        private bool _noConnection;

        /// <summary>
        /// True only while DownloadBundle is polling progress; if focus is lost during that time,
        /// OnApplicationFocus quits the app.
        /// </summary>
        private bool _downloading;

        #endregion

        #region Messages

        [UsedImplicitly]
        private void Awake()
        {
            // A second loader destroys only its own component and leaves its GameObject in place.
            if (null != _instance)
            {
                Debug.LogWarning("[BundledSceneLoader] Trying to duplicate 'singleton'.");
                Destroy(this);
                return;
            }

            _instance = this;

            Initialize();
        }

        private void Initialize()
        {
            DontDestroyOnLoad(gameObject);

            transform.ResetGlobal();

            Splash.PrepareForLoading(Splash.ELoadingType.Indefinite);
            Splash.StartIndefiniteLoadingAnimation();
        }

        [UsedImplicitly]
        private void Start()
        {
            // In the editor the bundle step is skipped unless _forceDownload is set, and the
            // target is enabled straight away.
            if (Application.isEditor && !_forceDownload)
                _target.SetActive(true);
            else
                StartCoroutine(CheckVersion());
        }

        [UsedImplicitly]
        private void OnApplicationFocus(bool focus)
        {
            if (!focus && _downloading)
                Application.Quit();
        }

        #endregion

        #region Methods

        private IEnumerator CheckVersion()
        {
            // Keeps the screen awake through the check and any load or download that follows;
            // LoadBundle and DownloadBundle restore the system setting when they succeed.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            _noConnection = false;
            // With BundleIdentifier "demo", the URL is the repository URL followed by "last/demo/"
            // and the platform name. "?forceTimeout" is appended only in the editor, and only when
            // _forceTimeout is set.
            string url = string.Concat(
                    _bundlesRepositoryURL,
                    "last/",
                    BundleIdentifier,
                    "/",
                    PlatformsTools.GetPlatformName(),
                    Application.isEditor && _forceTimeout ? "?forceTimeout" : string.Empty
                );
            WWW versionChecker = new WWW(url);

            // Waits for the request while TimeoutWatchdog may dispose it and set _noConnection
            // once _versionCheckTimeout seconds have passed.
            yield return StartCoroutine(RequestWithTimeout(versionChecker, _versionCheckTimeout));

            if (!string.IsNullOrEmpty(versionChecker.error))
                _noConnection = true;

            int version;

            // The server reply must be a plain integer; any other text, such as a portal's login
            // page, counts as no connection.
            if (_noConnection || !int.TryParse(versionChecker.text, out version))
            {
                _noConnection = true;
                versionChecker.Dispose();

                // On an offline start, the version recorded by the last successful download is
                // reused; without one there is nothing to load, so the check is retried.
                if (PlayerPrefs.HasKey(PLAYER_PREFS_LAST_CACHED_VERSION))
                    version = PlayerPrefs.GetInt(PLAYER_PREFS_LAST_CACHED_VERSION);
                else
                {
                    Splash.ShowError();
                    StartCoroutine(CheckVersion());
                    yield break;
                }
            }
            else
            {
                versionChecker.Dispose();
            }

            // For identifier "demo" and version 12, this gives "demo_12_" followed by the platform
            // name and ".bundle".
            string bundleName = GetBundleName(version);

            // Every cache lookup and load uses version 0, so bundles are told apart only by the
            // version number inside their names.
            if (Caching.IsVersionCached(bundleName, 0))
                StartCoroutine(LoadBundle(bundleName));
            else if (_noConnection)
            {
                Splash.ShowError();
                StartCoroutine(CheckVersion());
            }
            else
                StartCoroutine(DownloadBundle(bundleName, version));
        }

        private IEnumerator LoadBundle(string bundleName)
        {
            using (WWW cacheLoader = WWW.LoadFromCacheOrDownload(bundleName, 0))
            {
                yield return cacheLoader;

                Debug.Log(string.Format("[BundledSceneLoader] Loading {0}", cacheLoader.assetBundle));
            }

            // The splash animation stops only after the cached bundle request has completed.
            Splash.StopIndefiniteLoadingAnimation();
            _target.SetActive(true);

            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }

        private IEnumerator DownloadBundle(string bundleName, int version)
        {
            Splash.StopIndefiniteLoadingAnimation();
            Splash.PrepareForLoading(Splash.ELoadingType.Limited);

            // Downloads from the repository URL plus the bundle name, and the result is cached
            // under version 0.
            using (WWW downloader = WWW.LoadFromCacheOrDownload(string.Concat(_bundlesRepositoryURL, bundleName), 0))
            {
                _downloading = true;

                // Progress is pushed to the splash every 0.05 s until the download reports done;
                // the do-while guarantees at least one update.
                do
                {
                    Splash.UpdateLoadingProgress(downloader.progress);

                    yield return new WaitForSeconds(0.05f);
                }
                while (!downloader.isDone);

                _downloading = false;

                // On error, the splash returns to its indefinite state and a fresh version check
                // starts.
                if (!string.IsNullOrEmpty(downloader.error))
                {
                    Splash.ShowError();
                    Splash.PrepareForLoading(Splash.ELoadingType.Indefinite);
                    Splash.StartIndefiniteLoadingAnimation();
                    StartCoroutine(CheckVersion());
                    yield break;
                }

                // PlayerPrefs follows the cache: the version is saved when the bundle is cached,
                // and the stored key is removed when it is not, so an offline start never reuses a
                // version whose bundle is absent.
                if (Caching.IsVersionCached(bundleName, 0))
                {
                    PlayerPrefs.SetInt(PLAYER_PREFS_LAST_CACHED_VERSION, version);
                    PlayerPrefs.Save();
                }
                else if (PlayerPrefs.HasKey(PLAYER_PREFS_LAST_CACHED_VERSION))
                {
                    PlayerPrefs.DeleteKey(PLAYER_PREFS_LAST_CACHED_VERSION);
                    PlayerPrefs.Save();
                }

                Debug.Log(string.Format("[BundledSceneLoader] Loading {0}", downloader.assetBundle));
            }

            _target.SetActive(true);

            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }

        private IEnumerator RequestWithTimeout(WWW request, float timeout)
        {
            StartCoroutine(TimeoutWatchdog(request, timeout));
            yield return request;
        }

        private IEnumerator TimeoutWatchdog(WWW request, float timeout)
        {
            // Runs alongside the request; if the request is already done when the timeout expires,
            // it is left untouched.
            yield return new WaitForSeconds(timeout);

            // A NullReferenceException thrown while checking or disposing the request is
            // swallowed.
            try
            {
                if (request.isDone)
                    yield break;

                request.Dispose();
                _noConnection = true;
            }
            catch (System.NullReferenceException) {}
        }

        private string GetBundleName(int version)
        {
            return string.Format("{0}_{1}_{2}.bundle", BundleIdentifier, version, PlatformsTools.GetPlatformName());
        }

        #endregion
    }
}
