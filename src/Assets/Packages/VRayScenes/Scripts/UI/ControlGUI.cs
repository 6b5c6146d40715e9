/*
 * Drives a small overlay that lets the user switch between the ControlMouse and ControlGyro
 * components. Awake finds the child canvas, background and two buttons, makes every graphic fully
 * transparent, wires the button clicks, finds both control components, subscribes to the fade
 * events and adds an event system if the scene has none. Start removes the whole overlay when the
 * device reports no gyro; otherwise it scales and places the background and selects mouse control.
 * The fade handlers then fade every cached graphic in or out over half of _fadeDuration.
 */
using System.Linq;
using Assets.Packages.Utilities.Extensions;
using Assets.Packages.VRayScenes.Scripts.Control;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Packages.VRayScenes.Scripts.UI
{
    public class ControlGUI : AGUIProvider
    {
        [UsedImplicitly]
        [UnityEngine.SerializeField, Range(.1f, 2f)]
        private float _fadeDuration = .5f;
        [UsedImplicitly]
        [UnityEngine.SerializeField] private int _backgroundMargin = 20;

        private const string BACKGROUND_PATH = "Assets/Packages/NavigationTextures/background.psd";
        private const string CONTROL_BUTTON_PATH = "Assets/Packages/NavigationTextures/control.psd";
        private const string BUTTON_SPRITE_MOUSE_NORMAL = "touch_normal";
        private const string BUTTON_SPRITE_MOUSE_ENABLED = "touch_enabled";
        private const string BUTTON_SPRITE_GYRO_NORMAL = "gyro_normal";
        private const string BUTTON_SPRITE_GYRO_ENABLED = "gyro_enabled";
        private ControlMouse _mouseControl;
        private ControlGyro _gyroControl;
        private Canvas _uiRoot;
        private Image _uiBackground;

        private Button _mouseButton;
        private Button _gyroButton;
        private Rect _backgroundScreenRect;
        private System.Collections.Generic.List<Graphic> _uiElements;

        [UsedImplicitly]
        private void Awake()
        {
            _uiRoot = transform.Find("UI").GetComponent<Canvas>();
            _uiBackground = _uiRoot.transform.Find("Background").GetComponent<Image>();
            _mouseButton = _uiBackground.transform.Find("Touch Button").GetComponent<Button>();
            _gyroButton = _uiBackground.transform.Find("Gyro Button").GetComponent<Button>();
            _uiElements = _uiRoot.GetComponentsInChildren<Graphic>().ToList();
            // Every graphic starts at zero alpha, so the overlay shows up only once the fade-in
            // handler runs.
            _uiElements.ForEach(uie => uie.color = uie.color.WithAlpha(0f));

            _mouseButton.onClick.AddListener(OnTouchButtonClicked);
            _gyroButton.onClick.AddListener(OnGyroButtonClicked);

            _mouseControl = FindObjectOfType<ControlMouse>();
            _gyroControl = FindObjectOfType<ControlGyro>();

            EventShouldFadeIn += OnShouldFadeIn;
            EventShouldFadeOut += OnShouldFadeOut;

            // Button clicks need an EventSystem, so one and a StandaloneInputModule are added to
            // the canvas only when the scene has none; this avoids a second event system.
            if (null != FindObjectOfType<EventSystem>())
                return;

            _uiRoot.gameObject.AddComponent<EventSystem>();
            _uiRoot.gameObject.AddComponent<StandaloneInputModule>();
        }

        [UsedImplicitly]
        private void Start()
        {
            // With no gyro the canvas is destroyed and _uiRoot is set to null, so IsMouseOnGUI
            // returns false; clearing _uiElements turns the fade handlers into no-ops instead of
            // touching destroyed graphics.
            if (!ControlGyro.DeviceHasGyro)
            {
                Destroy(_uiRoot.gameObject);
                _uiRoot = null;
                _uiElements.Clear();
            }
            else
            {
                var scaleFactor = Utilities.Misc.PlatformsTools.GetScaleFactor();
                _uiRoot.GetComponent<CanvasScaler>().scaleFactor = scaleFactor;
                var vrayBackground = GameObject.Find("floors/UI/Background");
                // The background is placed below the object found at "floors/UI/Background" and
                // keeps its own height. For example, offsetMin.y = -100 and a margin of 20 give an
                // inset of 100 + 10 = 110 from the parent's top edge.
                if (null != vrayBackground)
                    _uiBackground.rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top,
                        -vrayBackground.GetComponent<RectTransform>().offsetMin.y + _backgroundMargin / 2f,
                        _uiBackground.rectTransform.sizeDelta.y);

                // The screen rect is computed once here and IsMouseOnGUI tests against it, so
                // later layout changes are not picked up.
                _backgroundScreenRect = _uiBackground.rectTransform.GetScreenRect();
                // Mouse control is the default mode.
                OnTouchButtonClicked();
            }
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
            // Returns true only while the overlay exists and the pointer lies inside the cached
            // background rect.
            return null != _uiRoot && _backgroundScreenRect.Contains(Input.mousePosition);
        }

        private void OnShouldFadeIn()
        {
            // Each half of a fade takes half the duration. For example, 0.5 s gives 0.25 s.
            _uiElements.ForEach(uie => uie.FadeIn(_fadeDuration / 2f));
        }

        private void OnShouldFadeOut()
        {
            _uiElements.ForEach(uie => uie.FadeOut(_fadeDuration / 2f));
        }

        private void OnTouchButtonClicked()
        {
            // The sprite is set directly on the image. The active mode's button shows its pressed
            // sprite and the other button shows its disabled sprite.
            _gyroButton.image.sprite = _gyroButton.spriteState.disabledSprite;
            _mouseButton.image.sprite = _mouseButton.spriteState.pressedSprite;
            // After either click, one control component is enabled and the other is disabled.
            _gyroControl.enabled = false;
            _mouseControl.enabled = true;
        }

        private void OnGyroButtonClicked()
        {
            _mouseButton.image.sprite = _mouseButton.spriteState.disabledSprite;
            _gyroButton.image.sprite = _gyroButton.spriteState.pressedSprite;
            _mouseControl.enabled = false;
            _gyroControl.enabled = true;
        }
    }
}
