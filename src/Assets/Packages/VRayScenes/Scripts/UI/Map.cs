/*
 * Draws a clickable mini-map with legacy GUITexture objects in the top-right corner. Each room
 * texture's name is the scene it loads. Start sizes a background and one overlay per room to the
 * same box, hides the rooms and loads FirstSceneName. OnGUI maps a left click to texture pixels
 * and loads the room whose pixel there is fully opaque. LoadScene switches scenes behind the
 * splash and sets _inTransition to block clicks. On fade-in only the background and the current
 * room are shown.
 */
using Assets.Packages.Utilities.Components;
using Assets.Packages.Utilities.Extensions;
using Assets.Packages.Utilities.Misc;
using JetBrains.Annotations;
using System.Linq;
using UnityEngine;

namespace Assets.Packages.VRayScenes.Scripts.UI
{
    public class Map : AGUIProvider
    {
        [UnityEngine.HideInInspector][UnityEngine.Header("Custom inspector")] public string FirstSceneName;

        [UsedImplicitly] public Texture2D MapBackground;
        [UsedImplicitly] public Texture2D[] Rooms;

        private float _mapScale;
        private GUITexture _map;
        private System.Collections.Generic.List<GUITexture> _rooms;
        private string _currentScene;
        private bool _inTransition;

        [UsedImplicitly][UnityEngine.SerializeField, Range(.1f, 2f)][UnityEngine.Header("Splash")] private float _fadeDuration = .5f;
        [UsedImplicitly][UnityEngine.SerializeField][UnityEngine.Header("Map")] private float _margin = 20f;
                
        [UsedImplicitly]
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);

            EventShouldFadeIn += OnShouldFadeIn;
            EventShouldFadeOut += OnShouldFadeOut;
        }

        [UsedImplicitly]
        private void Start()
        {
            var scaleFactor = PlatformsTools.GetScaleFactor();
            // The map takes a fixed share of the screen width. Example: Screen.width 1400, margin
            // 20 and scale 1 give 380. A 760 px wide background then gets a _mapScale of 0.5, and
            // a height of 400 becomes 200.
            var maxMapWidth = Screen.width / 3.5f - _margin * scaleFactor;
            _mapScale = maxMapWidth / MapBackground.width;
            var toFitSize = new Vector2(maxMapWidth, MapBackground.height * _mapScale);

            _map = new GameObject("background").AddComponent<GUITexture>();
            _map.transform.PrepareForGUI(1f);
            _map.PrepareForAlignment(MapBackground, GUITextureExtension.EAlignment.TopRight, _margin * scaleFactor, toFitSize);
            _map.color = new Color32(50, 50, 50, 255);
            // Every created GUITexture survives scene loads like this component, and is destroyed
            // explicitly in OnDestroy.
            DontDestroyOnLoad(_map.gameObject);

            _rooms = new System.Collections.Generic.List<GUITexture>(Rooms.Length);
            foreach (var room in Rooms)
            {
                var r = new GameObject(room.name).AddComponent<GUITexture>();
                r.transform.PrepareForGUI(2f);
                r.PrepareForAlignment(room, GUITextureExtension.EAlignment.TopRight, _margin * scaleFactor, toFitSize);
                // Rooms start invisible; the fade-in handler reveals only the current scene's
                // room.
                r.SetOpacity(0f);
                DontDestroyOnLoad(r.gameObject);
                _rooms.Add(r);
            }

            StartCoroutine(LoadScene(FirstSceneName));
        }

        [UsedImplicitly]
        private void OnDestroy()
        {
            EventShouldFadeIn -= OnShouldFadeIn;
            EventShouldFadeOut -= OnShouldFadeOut;

            // A MissingReferenceException from an already destroyed texture object is ignored.
            try
            {
                Destroy(_map.gameObject);
                _rooms.ForEach(r => Destroy(r.gameObject));
            }
            catch (MissingReferenceException) { }
        }

        public override bool IsMouseOnGUI()
        {
            return _map.HitTest(Input.mousePosition);
        }

        private void OnShouldFadeOut()
        {
            _map.FadeOut(_fadeDuration / 2);
            _rooms.ForEach(r => r.FadeOut(_fadeDuration / 2));
        }

        private void OnShouldFadeIn()
        {
            _map.FadeIn(_fadeDuration / 2f, false, .5f);
            // First throws when no room texture is named like _currentScene, so every loaded scene
            // needs a matching room texture.
            _rooms.First(r => r.texture.name == _currentScene).FadeIn(_fadeDuration / 2f, false, .5f);
        }

        [UsedImplicitly]
        private void OnGUI()
        {
            if (_inTransition)
                return;

            // Clicks outside the background are ignored before any pixel lookup.
            if (!_map.HitTest(Input.mousePosition))
                return;

            // Maps the pointer to texture pixels by subtracting the inset origin and dividing by
            // _mapScale. Example: mouse x 1100, inset x 1000 and scale 0.5 give pixel 200.
            var x = Mathf.RoundToInt((Input.mousePosition.x - _map.pixelInset.x) / _mapScale);
            var y = Mathf.RoundToInt((Input.mousePosition.y - _map.pixelInset.y) / _mapScale);

            // OnGUI runs several times per frame, so only a MouseDown event with the left button
            // down counts.
            if (Event.current.type != EventType.MouseDown || !Input.GetMouseButtonDown(0))
                return;

            // All rooms share the background's box, so one pixel coordinate applies to each of
            // them. The first room whose alpha there is exactly 1 wins, and the room textures must
            // be readable for GetPixel.
            var clickedRoom = _rooms.FirstOrDefault(r => System.Math.Abs(((Texture2D)r.texture).GetPixel(x, y).a - 1) < float.Epsilon);
            if (null == clickedRoom)
                return;

            var sceneName = clickedRoom.texture.name;

            if (sceneName == _currentScene)
                return;

            StartCoroutine(LoadScene(sceneName));
        }

        private System.Collections.IEnumerator LoadScene(string sceneName)
        {
            // This stays true until the coroutine ends, and OnGUI ignores clicks meanwhile.
            _inTransition = true;
            RaiseShouldFadeOutEvent();
            // Here the splash fades in at the same time as the UI fades out, rather than after it.
            Splash.FadeIn(_fadeDuration);
            yield return new WaitForSeconds(_fadeDuration);

            if (!string.IsNullOrEmpty(_currentScene))
            {
                // The previous room is hidden at once so it does not appear with the next one.
                _rooms.First(r => r.texture.name == _currentScene).SetOpacity(0f);

                UnityEngine.SceneManagement.SceneManager.LoadScene(1);
                yield return new WaitForSeconds(.1f);
                Resources.UnloadUnusedAssets();
                yield return new WaitForSeconds(.1f);
            }

            UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);

            // _currentScene is set before the fade-in event, so OnShouldFadeIn reveals the new
            // room.
            _currentScene = sceneName;
            Splash.FadeOut(_fadeDuration);

            yield return new WaitForSeconds(_fadeDuration);
            RaiseShouldFadeInEvent();
            _inTransition = false;
        }
    }
}
