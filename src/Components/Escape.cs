/*
 * Quits a desktop application on a key press or on a quick series of clicks in the screen's
 * top-right corner. Awake keeps one instance, and Initialize removes the component on mobile
 * platforms or when both exit modes are off. OnGUI counts clicks in the exit zone using one-shot
 * timers that clear the count; any other event is checked for the exit key.
 */
using System.Threading;

using JetBrains.Annotations;

using UnityEngine;

namespace Assets.Packages.Utilities.Components
{
    public class Escape : MonoBehaviour
    {
        #region Fields

        private static Escape _instance;

        /// <summary>
        /// Shared between OnGUI and the timer callbacks, so it is only changed through Interlocked.
        /// </summary>
        private int _exitClicks;

        private Rect _exitZone;

        #endregion

        #region Inspector Parameters

        [UsedImplicitly, Header(" "), Tooltip("If checked, this script will remain accross scenes")]
        public bool MakePermanent = true;

        [UsedImplicitly, Header("Click")]
        public bool EnableClickExit;

        [UsedImplicitly]
        public float ZoneSize = 50;

        [UsedImplicitly]
        public int ClicksCount = 5;

        [UsedImplicitly]
        public float Delay = 1.5f;

        [UsedImplicitly, Header("Keyboard")]
        public bool EnableKeyboardExit = true;

        [UsedImplicitly]
        public KeyCode ExitKey = KeyCode.Escape;

        #endregion

        #region Messages

        [UsedImplicitly]
        private void Awake()
        {
            if (null != _instance)
            {
                Debug.LogWarning("[Escape] Trying to duplicate 'singleton'.");
                Destroy(this);
                return;
            }

            _instance = this;

            Initialize();
        }

        [UsedImplicitly]
        private void Initialize()
        {
            if (Application.isMobilePlatform || (!EnableClickExit && !EnableKeyboardExit) )
            {
                Destroy(this);
                return;
            }

            if (MakePermanent)
                DontDestroyOnLoad(gameObject);

            // GUI coordinates start at the top-left, so with Screen.width 1920 and ZoneSize 50 the
            // zone is the 50 by 50 square at x 1870, y 0; it is computed once, so a later window
            // resize does not move it.
            if (EnableClickExit)
                _exitZone = new Rect(Screen.width - ZoneSize, 0, ZoneSize, ZoneSize);
        }

        [UsedImplicitly]
        private void OnGUI()
        {
            if (EnableClickExit && Event.current.type == EventType.MouseDown && _exitZone.Contains(Event.current.mousePosition))
            {
                // The app quits only when the count equals ClicksCount exactly.
                if (Interlocked.Increment(ref _exitClicks) == ClicksCount)
                    Exit();

                // Every click starts its own timer, and any of them resets the whole count: with
                // ClicksCount 5 and Delay 1.5, all five clicks must land within 1.5 s of the
                // first, because the first click's timer clears the count at 1500 ms.
                var timer =
                    new System.Timers.Timer
                    {
                        AutoReset = false,
                        Enabled = true,
                        Interval = Delay * 1000f
                    };
                // The timer fires on a thread-pool thread, not Unity's main thread, so the count is
                // changed atomically on both sides.
                timer.Elapsed +=
                    (sender, args) =>
                    {
                        ((System.IDisposable)sender).Dispose();
                        Interlocked.Exchange(ref _exitClicks, 0);
                    };
                timer.Start();
                // A handled click never reaches the keyboard check below.
                return;
            }

            if (!EnableKeyboardExit || Event.current.type != EventType.KeyDown || Event.current.keyCode != ExitKey)
                return;

            Exit();
        }

        #endregion

        #region Methods

        private static void Exit()
        {
            // Quits through Unity's normal shutdown, so OnApplicationQuit and the like still run.
            Application.Quit();
        }

        #endregion
    }
}
