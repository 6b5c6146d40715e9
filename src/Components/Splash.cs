/*
 * Shows a full-screen overlay splash with a bottom progress bar and one of three status images,
 * run as a singleton through static methods that all need Awake to have run first. Awake keeps the
 * first instance and builds the UI children in code, with the loading and error elements
 * transparent. PrepareForLoading picks limited or indefinite mode; then UpdateLoadingProgress
 * sizes the bar, or Start/StopIndefiniteLoadingAnimation slide a fixed-width bar across. ShowError
 * swaps in the error image and colour, while FadeOut and Hide clear the splash and loading
 * elements and stop any running animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Packages.Utilities.Attributes;
using Assets.Packages.Utilities.Extensions;
using Assets.Packages.Utilities.Misc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Packages.Utilities.Components {
  [RequireComponent(typeof(Canvas))]
  public class Splash : MonoBehaviour {
    [UsedImplicitly, SerializeField]
    private bool _showOnAwake = true;

    [UsedImplicitly, SerializeField]
    private bool _fadeOutOnAwake = true;

    [UsedImplicitly, SerializeField]
    private float _fadeDuration = .8f;


    [UsedImplicitly, AutoFill("Packages/ExportTextures/Splashs/2048x1536.psd"), SerializeField, Header("Splash")]
    private Texture2D _splashTexture;


    [UsedImplicitly, SerializeField]
    private Color _progressBarBgColor = new Color32(181, 181, 181, 255);
    [UsedImplicitly, SerializeField]
    private Color _progressBarFgColor = new Color32(116, 175, 39, 255);
    [UsedImplicitly, SerializeField]
    private Color _progressBarErrorFgColor = new Color32(200, 000, 000, 255);
    [UsedImplicitly, SerializeField, Tooltip("px")]
    private int _progressBarHeight = 20;
    [UsedImplicitly, SerializeField, Tooltip("px")]
    private int _progressBarIndefiniteWidth = 100;
    [UsedImplicitly, SerializeField, Tooltip("s")]
    private float _progressBarIndefiniteCycleDuration = 2f;
    [UsedImplicitly, SerializeField, Tooltip("px")]
    private int _labelBottomOffset = 30;


    [UsedImplicitly, SerializeField, Header("Loading"), AutoFill("Packages/LoadingTextures/update.psd")]
    private Texture2D _limitedLoadingTexture;

    [UsedImplicitly, SerializeField, AutoFill("Packages/LoadingTextures/loading.psd")]
    private Texture2D _indefiniteLoadingTexture;

    [UsedImplicitly, SerializeField, AutoFill("Packages/LoadingTextures/error.psd")]
    private Texture2D _errorTexture;


    /// <summary>
    /// The first Splash to wake; all static methods work through it.
    /// </summary>
    private static Splash _instance;

    private RawImage _splash;

    private Image _progressBg;
    private Image _progress;
    private RawImage _indefiniteLoading;
    private RawImage _limitedLoading;
    private RawImage _error;
    /// <summary>
    /// Faded or hidden together by FadeOut and Hide; the error image is not listed, so those calls
    /// leave its opacity as it was.
    /// </summary>
    private List<Graphic> _loadingElements;
    /// <summary>
    /// Handle of the running animation, or null; Start and Stop check it to refuse a double start
    /// or a stop with nothing running.
    /// </summary>
    private Coroutine _indefiniteLoadingAnimation;


    [UsedImplicitly]
    private void Awake() {
      if (null != _instance) {
        Debug.LogWarning("[Splash] Trying to duplicate 'singleton'.");
        // Removes only this component, not its GameObject.
        Destroy(this);
        return;
      }

      _instance = this;

      Initialize();
    }

    private void Initialize() {
      DontDestroyOnLoad(gameObject);
      transform.ResetGlobal();

      var canvas = GetComponent<Canvas>();
      canvas.renderMode = RenderMode.ScreenSpaceOverlay;
      canvas.sortingOrder = 1000;



      _splash = new GameObject("img").AddComponent<RawImage>();
      _splash.transform.SetParent(transform);
      // Fits the splash to the screen width, keeping its aspect: a 2048x1536 texture on a
      // 1024-pixel-wide screen gives ratio 0.5 and a 1024x768 image.
      var ratio = (float)Screen.width/_splashTexture.width;
      _splash.rectTransform.sizeDelta = _splashTexture.GetSize()*ratio;
      _splash.rectTransform.anchoredPosition = Vector2.zero;
      if (!_showOnAwake) {
        _splash.SetOpacity(0);
      }
      _splash.texture = _splashTexture;


      // Pixel sizes below are multiplied by this factor: a 20 px bar with factor 2 is 40 high.
      var scale = PlatformsTools.GetScaleFactor();

      _progressBg = new GameObject("progress bg").AddComponent<Image>();
      _progressBg.transform.SetParent(transform);
      // Anchors span the bottom edge with the pivot at its middle, so the background stretches
      // full width at the height set next.
      _progressBg.rectTransform.anchorMin = Vector2.zero;
      _progressBg.rectTransform.anchorMax = new Vector2(1, 0);
      _progressBg.rectTransform.pivot = new Vector2(.5f, 0);
      _progressBg.rectTransform.anchoredPosition = Vector2.zero;
      _progressBg.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _progressBarHeight*scale);
      _progressBg.color = _progressBarBgColor.WithAlpha(0);


      _progress = new GameObject("progress fg").AddComponent<Image>();
      _progress.transform.SetParent(transform);
      // Anchors, pivot and position at the bottom-left corner, so the bar grows rightwards from
      // the left edge; its width starts at zero.
      _progress.rectTransform.anchorMax = _progress.rectTransform.anchorMin = _progress.rectTransform.pivot = _progress.rectTransform.anchoredPosition = Vector2.zero;
      _progress.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _progressBarHeight*scale);
      _progress.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0);
      _progress.color = _progressBarFgColor.WithAlpha(0);


      _indefiniteLoading = new GameObject("loading label").AddComponent<RawImage>();
      _indefiniteLoading.transform.SetParent(transform);
      // Bottom-centre anchors and pivot, raised by the label offset, sized to the texture times
      // the scale factor; the limited and error images are laid out the same way.
      _indefiniteLoading.rectTransform.pivot = _indefiniteLoading.rectTransform.anchorMax = _indefiniteLoading.rectTransform.anchorMin = new Vector2(.5f, 0);
      _indefiniteLoading.rectTransform.anchoredPosition = Vector2.up*_labelBottomOffset*scale;
      var sideSize = _indefiniteLoadingTexture.GetSize()*scale;
      _indefiniteLoading.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, sideSize.x);
      _indefiniteLoading.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, sideSize.y);
      _indefiniteLoading.SetOpacity(0);
      _indefiniteLoading.texture = _indefiniteLoadingTexture;


      _limitedLoading = new GameObject("loading label").AddComponent<RawImage>();
      _limitedLoading.transform.SetParent(transform);
      _limitedLoading.rectTransform.pivot = _limitedLoading.rectTransform.anchorMax = _limitedLoading.rectTransform.anchorMin = new Vector2(.5f, 0);
      _limitedLoading.rectTransform.anchoredPosition = Vector2.up*_labelBottomOffset*scale;
      sideSize = _limitedLoadingTexture.GetSize()*scale;
      _limitedLoading.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, sideSize.x);
      _limitedLoading.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, sideSize.y);
      _limitedLoading.SetOpacity(0);
      _limitedLoading.texture = _limitedLoadingTexture;


      _error = new GameObject("error").AddComponent<RawImage>();
      _error.transform.SetParent(transform);
      _error.rectTransform.pivot = _error.rectTransform.anchorMax = _error.rectTransform.anchorMin = new Vector2(.5f, 0);
      _error.rectTransform.anchoredPosition = Vector2.up*_labelBottomOffset*scale;
      sideSize = _errorTexture.GetSize()*scale;
      _error.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, sideSize.x);
      _error.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, sideSize.y);
      _error.SetOpacity(0);
      _error.texture = _errorTexture;



      _loadingElements = new List<Graphic> { _progressBg, _progress, _limitedLoading, _indefiniteLoading };
    }

    [UsedImplicitly]
    private void Start() {
      // Runs in Start, after Initialize has built the splash in Awake.
      if (_fadeOutOnAwake) {
        _splash.FadeOut(_fadeDuration, false);
      }
    }

    public static float FadeIn() {
      _instance._splash.FadeIn(_instance._fadeDuration);
      return _instance._fadeDuration;
    }

    public static void FadeIn(float fadeDuration) {
      _instance._splash.FadeIn(fadeDuration);
    }

    public static float FadeOut() {
      // Loading elements fade in a quarter of the splash fade time, e.g. 0.2 s for the default 0.8
      // s.
      _instance._loadingElements.ForEach(g => g.FadeOut(_instance._fadeDuration/4f, false));
      _instance._splash.FadeOut(_instance._fadeDuration, false);
      // Once the fade is done, any indefinite animation is stopped; the null check matters because
      // StopIndefiniteLoadingAnimation throws when none runs.
      _instance.WaitAndExecute(_instance._fadeDuration, () => {
        if (null != _instance._indefiniteLoadingAnimation) {
          StopIndefiniteLoadingAnimation();
        }
      });
      return _instance._fadeDuration;
    }

    public static void FadeOut(float fadeDuration) {
      // Same sequence as the parameterless FadeOut, using the given duration and returning
      // nothing.
      _instance._loadingElements.ForEach(g => g.FadeOut(fadeDuration/4f, false));
      _instance._splash.FadeOut(fadeDuration, false);
      _instance.WaitAndExecute(fadeDuration, () => {
        if (null != _instance._indefiniteLoadingAnimation) {
          StopIndefiniteLoadingAnimation();
        }
      });
    }

    public static void Show() {
      _instance._splash.SetOpacity(1);
    }

    public static void Hide() {
      _instance._loadingElements.ForEach(g => g.SetOpacity(0));
      _instance._splash.SetOpacity(0);
      if (null != _instance._indefiniteLoadingAnimation) {
        StopIndefiniteLoadingAnimation();
      }
    }






    public static void ShowError() {
      _instance._indefiniteLoading.SetOpacity(0);
      _instance._limitedLoading.SetOpacity(0);
      _instance._error.SetOpacity(1);
      // Assigning the whole colour also sets its alpha, so the bar shows in the error colour even
      // if it was transparent.
      _instance._progress.color = _instance._progressBarErrorFgColor;
    }

    public enum ELoadingType {
      Limited,
      Indefinite
    }

    public static void PrepareForLoading(ELoadingType loadingType) {
      _instance._progressBg.SetOpacity(1);
      _instance._progress.SetOpacity(1);
      _instance._error.SetOpacity(0);
      _instance._progress.color = _instance._progressBarFgColor;
      switch (loadingType) {
        case ELoadingType.Limited:
          // The indefinite animation moves the bar off zero, so limited mode returns it to the
          // left edge; UpdateLoadingProgress then sets its width.
          _instance._progress.rectTransform.anchoredPosition = Vector2.zero;
          _instance._indefiniteLoading.SetOpacity(0);
          _instance._limitedLoading.SetOpacity(1);
          break;
        case ELoadingType.Indefinite:
          _instance._limitedLoading.SetOpacity(0);
          _instance._indefiniteLoading.SetOpacity(1);
          break;
      }
    }
     
    public static void UpdateLoadingProgress(float progress) {
      // progress is a fraction of screen width and is not clamped: 0.5 on a 1920-pixel screen
      // gives a 960-wide bar.
      _instance._progress.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, progress*Screen.width);
    }

    public static void StartIndefiniteLoadingAnimation() {
      if (null != _instance._indefiniteLoadingAnimation) {
        // Only one animation may run at a time; a second start throws instead of starting another
        // coroutine.
        throw new Exception("[Splash] AnimateIndefiniteLoading is already running");
      }

      _instance._indefiniteLoadingAnimation = _instance.StartCoroutine(_instance.AnimateIndefiniteLoading());
    }

    public static void StopIndefiniteLoadingAnimation() {
      if (null == _instance._indefiniteLoadingAnimation) {
        throw new Exception("[Splash] AnimateIndefiniteLoading is not running");
      }

      _instance.StopCoroutine(_instance._indefiniteLoadingAnimation);
      _instance._indefiniteLoadingAnimation = null;
    }

    private IEnumerator AnimateIndefiniteLoading() {
      // The bar takes the fixed indefinite width times the scale factor, replacing any width from
      // UpdateLoadingProgress.
      _instance._progress.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _progressBarIndefiniteWidth*PlatformsTools.GetScaleFactor());
      // basePos puts the bar's right edge at the screen's left edge, just out of view, using the
      // width set on the line above.
      var basePos = Vector2.right*-_progress.rectTransform.rect.width;
      _instance._progress.rectTransform.anchoredPosition = basePos;
      // Speed covers screen width plus bar width in one cycle: a 1900-pixel screen, a 100-wide bar
      // and a 2 s cycle give 1000 px/s.
      var speed = (Screen.width + _instance._progress.rectTransform.rect.width)/_progressBarIndefiniteCycleDuration;
      // Loops until StopCoroutine; each pass slides the bar from basePos until its left edge
      // passes the screen's right edge, then restarts.
      while (true) {
        _instance._progress.rectTransform.anchoredPosition = basePos;
        while (_instance._progress.rectTransform.anchoredPosition.x < Screen.width) {
          yield return new WaitForEndOfFrame();
          _instance._progress.rectTransform.anchoredPosition += Vector2.right*speed*Time.deltaTime;
        }
      }
    }
  }
}
