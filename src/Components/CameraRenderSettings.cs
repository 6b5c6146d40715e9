/*
 * Gives one camera its own fog, flare, ambient light, halo and skybox settings on top of the
 * global RenderSettings. Reset fills the public fields from the current globals, so the component
 * starts out matching the scene. On each render, OnPreRender saves every global value into the
 * private fields and applies this camera's values. OnPostRender then writes the saved values back,
 * so other cameras see the scene settings unchanged. The two callbacks must run as a pair, because
 * the private fields hold meaningful values only between them.
 */
using JetBrains.Annotations;

using UnityEngine;

namespace Assets.Packages.Utilities.Components
{
    /// <summary>
    /// RequireComponent guarantees a Camera on this GameObject, and only scripts on a camera
    /// receive OnPreRender and OnPostRender.
    /// </summary>
    [RequireComponent(typeof(Camera)), AddComponentMenu("Rendering/Per camera render settings")]
    public class CameraRenderSettings : MonoBehaviour
    {
        #region Inspector Parameters

        [UsedImplicitly, Header("Fog")]
        public bool Enable;

        [UsedImplicitly]
        public Color Color;

        [UsedImplicitly]
        public float Density;

        [UsedImplicitly]
        public float StartDistance;

        [UsedImplicitly]
        public float EndDistance;

        [UsedImplicitly]
        public FogMode Mode;

        [UsedImplicitly, Header("Flare")]
        public float FadeSpeed;

        [UsedImplicitly]
        public float Strength;

        [UsedImplicitly, Header("Other")]
        public Color AmbientLight;

        [UsedImplicitly]
        public float HaloStrength;

        [UsedImplicitly]
        public Material Skybox;

        #endregion

        #region Fields

        /// <summary>
        /// Snapshot of the global settings, filled in OnPreRender and consumed in OnPostRender.
        /// </summary>
        private bool _enable;

        private Color _color;

        private float _density;

        private float _startDistance;

        private float _endDistance;

        private FogMode _mode;

        private float _fadeSpeed;

        private float _strength;

        private Color _ambientLight;

        private float _haloStrength;

        private Material _skybox;

        #endregion

        #region Messages

        [UsedImplicitly]
        private void Reset()
        {
            // Unity calls Reset when the component is added or reset in the editor, so the
            // overrides begin equal to the scene's current values.
            Enable = RenderSettings.fog;
            Color = RenderSettings.fogColor;
            Density = RenderSettings.fogDensity;
            StartDistance = RenderSettings.fogStartDistance;
            EndDistance = RenderSettings.fogEndDistance;
            Mode = RenderSettings.fogMode;

            FadeSpeed = RenderSettings.flareFadeSpeed;
            Strength = RenderSettings.flareStrength;

            AmbientLight = RenderSettings.ambientLight;
            HaloStrength = RenderSettings.haloStrength;
            Skybox = RenderSettings.skybox;
        }

        [UsedImplicitly]
        private void OnPreRender()
        {
            // Saving must come before applying; if these blocks were swapped, this camera's values
            // would be stored and then left in place after rendering.
            _enable = RenderSettings.fog;
            _color = RenderSettings.fogColor;
            _density = RenderSettings.fogDensity;
            _startDistance = RenderSettings.fogStartDistance;
            _endDistance = RenderSettings.fogEndDistance;
            _mode = RenderSettings.fogMode;

            _fadeSpeed = RenderSettings.flareFadeSpeed;
            _strength = RenderSettings.flareStrength;

            _ambientLight = RenderSettings.ambientLight;
            _haloStrength = RenderSettings.haloStrength;
            _skybox = RenderSettings.skybox;

            RenderSettings.fog = Enable;
            RenderSettings.fogColor = Color;
            RenderSettings.fogDensity = Density;
            RenderSettings.fogStartDistance = StartDistance;
            RenderSettings.fogEndDistance = EndDistance;
            RenderSettings.fogMode = Mode;

            RenderSettings.flareFadeSpeed = FadeSpeed;
            RenderSettings.flareStrength = Strength;

            RenderSettings.ambientLight = AmbientLight;
            RenderSettings.haloStrength = HaloStrength;
            RenderSettings.skybox = Skybox;
        }

        [UsedImplicitly]
        private void OnPostRender()
        {
            // Restores exactly what OnPreRender saved, including a null skybox.
            RenderSettings.fog = _enable;
            RenderSettings.fogColor = _color;
            RenderSettings.fogDensity = _density;
            RenderSettings.fogStartDistance = _startDistance;
            RenderSettings.fogEndDistance = _endDistance;
            RenderSettings.fogMode = _mode;

            RenderSettings.flareFadeSpeed = _fadeSpeed;
            RenderSettings.flareStrength = _strength;

            RenderSettings.ambientLight = _ambientLight;
            RenderSettings.haloStrength = _haloStrength;
            RenderSettings.skybox = _skybox;
        }

        [UsedImplicitly]
        private void Update() {}

        #endregion
    }
}
