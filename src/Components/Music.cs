/*
 * Plays a looping clip on this GameObject's AudioSource, creating the source if none exists. It
 * fades the volume in from silence over FadeDuration seconds to a platform-specific maximum. Awake
 * prepares the source silent and not auto-playing; Start begins playback and launches the fade.
 */
using System.Collections;

using JetBrains.Annotations;

using UnityEngine;

namespace Assets.Packages.Utilities.Components
{
    public class Music : MonoBehaviour
    {
        #region Inspector Parameters

        [UsedImplicitly]
        public AudioClip AudioClip;

        [UsedImplicitly, Range(0, 15)]
        public float FadeDuration = 2.5f;

        [UsedImplicitly, Header("Max volumes"), Range(0, 1)]
        public float Desktop = 0.2f;

        [UsedImplicitly, Range(0, 1)]
        public float Mobile = 0.7f;

        #endregion

        #region Fields

        private AudioSource _audioSource;

        private IEnumerator _fadeIn;

        #endregion

        #region Messages

        [UsedImplicitly]
        private void Awake()
        {
            _audioSource = gameObject.GetComponent<AudioSource>();

            if (_audioSource == null)
                _audioSource = gameObject.AddComponent<AudioSource>();

            // playOnAwake is turned off and the volume starts at 0, so nothing is heard before the
            // fade begins.
            _audioSource.playOnAwake = false;
            _audioSource.clip = AudioClip;
            _audioSource.volume = 0;
            _audioSource.loop = true;
        }

        [UsedImplicitly]
        private void Start()
        {
            _audioSource.Play();
            StartCoroutine(FadeIn());
        }
        #endregion

        #region Methods

        private IEnumerator FadeIn()
        {
            var t = 0f;
            var max = Application.isMobilePlatform ? Mobile : Desktop;

            while (t < FadeDuration)
            {
                // Linear ramp: with FadeDuration 2.5 and a desktop maximum of 0.2, the volume is
                // 0.1 at t 1.25.
                _audioSource.volume = Mathf.Lerp(0, max, t / FadeDuration);

                yield return new WaitForEndOfFrame();
                // Time is added after the wait, so the first frame plays at volume 0.
                t += Time.deltaTime;
            }

            // The fade ends at max, also with a duration of 0.
            _audioSource.volume = max;
        }
        #endregion
    }
}
