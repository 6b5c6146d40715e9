/*
 * Draws a frame-rate label near the bottom of the screen, in the editor and optionally in builds.
 * LateUpdate samples 1/deltaTime into a fixed-size queue and keeps a whole-number average of it.
 * OnGUI shows that average together with the current rate and frame time.
 */
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

using UnityEngine;

namespace Assets.Packages.Utilities.Components
{
    public class FPSCounter : MonoBehaviour
    {
        #region Inspector Parameters

        [UsedImplicitly]
        public bool DisableForBuild = true;

        [UsedImplicitly, Range(1, 1000)]
        public int HistorySize = 300;

        [UsedImplicitly]
        public Color Color = Color.white;

        #endregion

        #region Fields

        private static FPSCounter _instance;

        private float _deltaTime;

        private int _historySize;

        private Queue<float> _history;

        private int _average;

        #endregion

        #region Messages

        [UsedImplicitly]
        private void Awake()
        {
            if (null != _instance)
            {
                Debug.LogWarning("[FPSCounter] Trying to duplicate 'singleton'.");
                Destroy(this);
                return;
            }

            _instance = this;

            Initialize();
        }

        private void Initialize()
        {
            if (!Application.isEditor && DisableForBuild)
            {
                Destroy(this);
                return;
            }

            // HistorySize is copied once, so editing it in play mode does not resize the queue.
            _historySize = HistorySize;
            _history = new Queue<float>(_historySize);
        }

        [UsedImplicitly]
        private void LateUpdate()
        {
            _deltaTime = Time.deltaTime;

            // The average updates only once the queue is full; until then it shows 0.
            if (_history.Count == _historySize)
            {
                _history.Dequeue();
                _history.Enqueue(1f / _deltaTime);
                // Floor of the mean: 300 samples of 50 FPS give 15000 / 300 = 50.
                _average = Mathf.FloorToInt(_history.Sum() / _historySize);
            }
            else
                _history.Enqueue(1f / _deltaTime);
        }

        [UsedImplicitly]
        private void OnGUI()
        {
            // Pushes the label down to 20 pixels above the bottom of the screen.
            GUILayout.Space(Screen.height - 20);
            GUI.color = Color;
            // With deltaTime 0.016 and a full history averaging 60, this shows "Avg : 60 - 62.5
            // FPS (0.016s)".
            GUILayout.Label(
                string.Format("Avg : {2} - {0:0.0} FPS ({1:0.000}s)", 1f / _deltaTime, _deltaTime, _average));
        }
        #endregion
    }
}
