/*
 * Scrolls a texture on the renderer's material over time. It adds an elapsed-time offset to the
 * offset the material had at startup, on U, V or both.
 */
using JetBrains.Annotations;

using UnityEngine;

namespace Assets.Packages.Utilities.Components
{
    [RequireComponent(typeof (MeshRenderer))]
    public class AnimationOffsetUV : MonoBehaviour
    {
        #region Fields

        private Material _material;

        private Vector2 _baseOffset;

        #endregion

        #region Inspector Parameters

        [UsedImplicitly]
        public bool U = true;

        [UsedImplicitly]
        public bool V = true;

        [UsedImplicitly]
        public float ScrollSpeed = 0.05f;

        [UsedImplicitly]
        public string PropertyName = "_MainTex";

        #endregion

        #region Messages

        [UsedImplicitly]
        private void Awake()
        {
            // Renderer.material returns this renderer's own material instance, so the scrolling
            // leaves the shared asset unchanged.
            _material = GetComponent<MeshRenderer>().material;
            _baseOffset = _material.GetTextureOffset(PropertyName);
        }

        [UsedImplicitly]
        private void Update()
        {
            // The offset is recomputed from Time.time each frame rather than accumulated: with
            // ScrollSpeed 0.05, after 10 s each enabled axis sits 0.5 past its base value.
            Vector2 offset = _baseOffset;

            if (U)
                offset.x += Time.time * ScrollSpeed;
            if (V)
                offset.y += Time.time * ScrollSpeed;

            _material.SetTextureOffset(PropertyName, offset);
        }

        #endregion
    }
}
