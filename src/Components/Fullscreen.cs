/*
 * Puts an Android app into sticky immersive mode and enables a target object once the system
 * reports both flags set. Every call on the decor view is posted to the Android UI thread through
 * the current activity. Awake and each regained focus request the mode. A coroutine started in
 * Start polls the view's flags every 0.05 s, then enables the target and releases the cached Java
 * objects.
 */
using System.Collections;

using JetBrains.Annotations;

using UnityEngine;

namespace Assets.Packages.Utilities.Components
{
    public class Fullscreen : MonoBehaviour
    {
        #region Constants

        /// <summary>
        /// Values of Android's View flags with the same names, combined with bitwise OR when the
        /// mode is requested.
        /// </summary>
        private const int SYSTEM_UI_FLAG_HIDE_NAVIGATION = 2;
        private const int SYSTEM_UI_FLAG_IMMERSIVE_STICKY = 4096;

        #endregion

        #region Inspector Parameters

        [UsedImplicitly, SerializeField, Tooltip("Object that will be enabled once fullscreen is acquired")]
        private GameObject _target;

        #endregion

        #region Fields

        /// <summary>
        /// Written by CheckFullscreen on the UI thread and read by the polling coroutine.
        /// </summary>
        private bool _fullscreenEnabled;

        private AndroidJavaObject _activity;
        private AndroidJavaObject _view;

        #endregion

        #region Messages

        [UsedImplicitly]
        private void Awake()
        {
            RunOnUIThread(AskForFullscreen);
        }

        [UsedImplicitly]
        private void OnApplicationFocus(bool focus)
        {
            if (focus)
                RunOnUIThread(AskForFullscreen);
        }

        [UsedImplicitly]
        private void Start()
        {
            StartCoroutine(WaitForFullscreen());
        }

        #endregion

        #region Methods

        private IEnumerator WaitForFullscreen()
        {
            while (!_fullscreenEnabled)
            {
                RunOnUIThread(CheckFullscreen);

                yield return new WaitForSeconds(0.05f);
            }

            _target.SetActive(true);

            // Disposed objects are dropped, so later focus requests fetch them anew.
            _activity.Dispose();
            _view.Dispose();
            _activity = null;
            _view = null;
        }

        private void RunOnUIThread(System.Action action)
        {
            // The activity reference is fetched lazily and kept until WaitForFullscreen releases
            // it.
            if (_activity == null)
            {
                using (var activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                    _activity = activityClass.GetStatic<AndroidJavaObject>("currentActivity");
            }

            _activity.Call("runOnUiThread", new AndroidJavaRunnable(action));
        }

        private static AndroidJavaObject GetCurrentView()
        {
            // The class, activity and window proxies are disposed here, while the returned decor
            // view is kept by the caller in _view.
            using (var activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (AndroidJavaObject activity = activityClass.GetStatic<AndroidJavaObject>("currentActivity"))
                    using (AndroidJavaObject window = activity.Call<AndroidJavaObject>("getWindow"))
                        return window.Call<AndroidJavaObject>("getDecorView");
        }

        public void CheckFullscreen()
        {
            int systemUiVisibility = (_view ?? (_view = GetCurrentView())).Call<int>("getSystemUiVisibility");
            // Both bits must be set: 4098 (4096 plus 2) passes, while 2 alone does not.
            _fullscreenEnabled = (systemUiVisibility & SYSTEM_UI_FLAG_HIDE_NAVIGATION) > 0 && (systemUiVisibility & SYSTEM_UI_FLAG_IMMERSIVE_STICKY) > 0;
        }

        public void AskForFullscreen()
        {
            (_view ?? (_view = GetCurrentView())).Call("setSystemUiVisibility", SYSTEM_UI_FLAG_HIDE_NAVIGATION | SYSTEM_UI_FLAG_IMMERSIVE_STICKY);
        }

        #endregion
    }
}
