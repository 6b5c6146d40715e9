/*
 * Provides a floor selector that outlives scene loads and moves between floor scenes behind a
 * splash fade. Awake hides every graphic on the child canvas and turns each Button under it into a
 * floor button that loads the scene named like the button. It can also make the logo a
 * double-click exit button. Start keeps or removes the menu and starts loading the scene "f" plus
 * StartFloor. LoadScene fades the UI out and the splash in, swaps scenes, updates the button
 * sprites, and then fades the splash out and the UI back in.
 */
using Assets.Packages.Utilities.Components;
using Assets.Packages.Utilities.Extensions;
using Assets.Packages.Utilities.Misc;
using JetBrains.Annotations;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Assets.Packages.VRayScenes.Scripts.UI
{
    public class FloorsGUI : AGUIProvider
    {
        [UsedImplicitly]
        [UnityEngine.Header("Splash")]
        [UnityEngine.SerializeField, Range(.1f, 2f)]
        private float _fadeDuration = .5f;

        [UnityEngine.Header("Floors")]
        public int[] Floors;
        public int StartFloor;
        [UnityEngine.Header("Menu")]
        [UsedImplicitly] [UnityEngine.SerializeField] private bool _showLogoIfLoneFloor = true;

        [UnityEngine.Header("Exit")]
        [UsedImplicitly]
        [UnityEngine.SerializeField]
        private bool _exitOnLogoClick;
        [UsedImplicitly]
        [UnityEngine.SerializeField]
        private int _logoExitClicksCount = 2;
        [UsedImplicitly]
        [UnityEngine.SerializeField]
        private float _logoExitDelay = .75f;

        private const string BACKGROUND_PATH = "Assets/Packages/NavigationTextures/background.psd";
        private const string FLOORS_BUTTON_PATH = "Assets/Packages/NavigationTextures/levels.psd";
        private const string NAV_LOGO_PATH = "Assets/Packages/NavigationTextures/nav_logo.psd";

        private const string BUTTON_SPRITE_NORMAL_SUFFIX = "_n";
        private const string BUTTON_SPRITE_ENABLED_SUFFIX = "_e";

        private string _currentScene;
        private int _logoClicks;

        private Canvas _uiRoot;
        private Image _uiBackground;
        private System.Collections.Generic.List<Button> _floorsButtons;
        private Rect _backgroundScreenRect;
        private Button _exitButton;
        private System.Collections.Generic.List<Graphic> _uiElements;

        [UsedImplicitly]
        private void Awake()
        {
            _uiRoot = transform.Find("UI").GetComponent<Canvas>();
            _uiBackground = _uiRoot.transform.Find("Background").GetComponent<Image>();
            _uiElements = _uiRoot.GetComponentsInChildren<Graphic>().ToList();
            _uiElements.ForEach(uie => uie.color = uie.color.WithAlpha(0));

            // The Buttons are collected before the logo Button is added below, so the exit button
            // never acts as a floor. Each button's name is the scene it loads: a button named "f2"
            // loads scene "f2".
            _floorsButtons = _uiRoot.transform.GetComponentsInChildren<Button>().ToList();
            _floorsButtons.ForEach(floorButton => floorButton.onClick.AddListener(() => OnFloorButtonClicked(floorButton.name)));

            if (_exitOnLogoClick)
            {
                _exitButton = _uiBackground.transform.Find("Logo").gameObject.AddComponent<Button>();
                _exitButton.transition = Selectable.Transition.None;
                _exitButton.navigation = new Navigation() { mode = Navigation.Mode.None };
                _exitButton.onClick.AddListener(OnLogoClicked);
            }

            // This object and its canvas child survive the single-mode LoadScene calls made in
            // LoadScene.
            DontDestroyOnLoad(gameObject);

            EventShouldFadeIn += OnShouldFadeIn;
            EventShouldFadeOut += OnShouldFadeOut;
        }    

        [UsedImplicitly]
        private void Start()
        {
            // The menu is removed only when there is exactly one floor and _showLogoIfLoneFloor is
            // false. The start scene still loads in that case.
            if (Floors.Length == 1 && !_showLogoIfLoneFloor)
            {
                Destroy(_uiRoot.gameObject);
                _uiRoot = null;
                _uiElements.Clear();
            }
            else
            {
                _uiRoot.GetComponent<CanvasScaler>().scaleFactor = PlatformsTools.GetScaleFactor();
                _backgroundScreenRect = _uiBackground.rectTransform.GetScreenRect();
            }

            // For example, StartFloor 3 loads the scene "f3".
            StartCoroutine(LoadScene($"f{StartFloor}"));
        }

        [UsedImplicitly]
        private void OnDestroy()
        {
            EventShouldFadeIn -= OnShouldFadeIn;
            EventShouldFadeOut -= OnShouldFadeOut;

            if (null != _uiRoot)
                Destroy(_uiRoot.gameObject);
        }

        public override bool IsMouseOnGUI()
        {
            return null != _uiRoot && _backgroundScreenRect.Contains(Input.mousePosition);
        }

        private void OnShouldFadeIn()
        {
            _uiElements.ForEach(uie => uie.FadeIn(_fadeDuration / 2f));
        }

        private void OnShouldFadeOut()
        {
            _uiElements.ForEach(uie => uie.FadeOut(_fadeDuration / 2f));
        }

        private void OnFloorButtonClicked(string floorName)
        {
            // A click on the floor that is already loaded is ignored.
            if (_currentScene == floorName)
                return;
            
            StartCoroutine(LoadScene(floorName));
        }

        private void OnLogoClicked()
        {
            // Mobile platforms ignore logo clicks, so they never quit this way.
            if (Application.isMobilePlatform)
                return;

            // Each click raises the counter and schedules a decrement after _logoExitDelay, so the
            // threshold is reached only by clicks close together. With a count of 2 and a delay of
            // 0.75 s, clicks at 0 s and 0.5 s quit. Clicks at 0 s and 1.0 s do not, because the
            // first one is already taken back.
            if (++_logoClicks == _logoExitClicksCount)
                Application.Quit();

            this.WaitAndExecute(_logoExitDelay, () => { _logoClicks--; });
        }

        /// <summary>
        /// The UI fades out for half the duration, then the splash fades in for the full duration
        /// before any scene work. With 0.5 s that is 0.25 s plus 0.5 s.
        /// </summary>
        private IEnumerator LoadScene(string sceneName)
        {
            RaiseShouldFadeOutEvent();

            yield return new WaitForSeconds(_fadeDuration / 2f);

            Splash.FadeIn(_fadeDuration);
            yield return new WaitForSeconds(_fadeDuration);

            if (!string.IsNullOrEmpty(_currentScene))
            {
                // On every load after the first, build index 1 is loaded first and unused assets
                // are released with short pauses, so the previous floor is gone before the target
                // scene loads.
                SceneManager.LoadScene(1);

                // FindGameObjectsWithTag throws for an undefined tag, so a tag named like each
                // floor scene must exist.
                foreach (var go in GameObject.FindGameObjectsWithTag(_currentScene))
                    Destroy(go);

                yield return new WaitForSeconds(.1f);
                Resources.UnloadUnusedAssets();
                yield return new WaitForSeconds(.1f);
            }
            SceneManager.LoadScene(sceneName);

            _currentScene = sceneName;

            // Only the current floor's button shows its pressed sprite; every other floor button
            // shows its disabled sprite.
            _floorsButtons.ForEach(b => b.image.sprite = b.name == _currentScene ? b.spriteState.pressedSprite : b.spriteState.disabledSprite);

            Splash.FadeOut(_fadeDuration);
            yield return new WaitForSeconds(_fadeDuration);
            // The UI fades back in only after the splash has fully faded out.
            RaiseShouldFadeInEvent();
        }
    }
}
