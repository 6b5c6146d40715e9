/*
 * Turns an object about the vertical axis to face a camera. At Awake it inserts a parent
 * container, and each frame it rotates that container toward the camera's horizontal position.
 */
using JetBrains.Annotations;

using UnityEngine;

namespace Assets.Packages.Utilities.Components
{
    public class Billboard : MonoBehaviour
    {
        #region Inspector Parameters

        [Tooltip("If false, main cam will be selected continuously, otherwise assign field below"), UsedImplicitly]
        public bool FixedCam;

        [UsedImplicitly]
        public Camera Camera;

        #endregion

        #region Fields

        private Transform _container;

        #endregion

        #region Messages

        [UsedImplicitly]
        private void Awake()
        {
            if (FixedCam && Camera == null)
                Debug.LogError("[Billboard] FixedCam is checked and no cam is assigned");

            // The container takes the object's place in the hierarchy at the object's position,
            // and the object becomes its child, so the rotation is applied to the container and
            // not to the object's own transform.
            _container = new GameObject {name = string.Format("{0} container", transform.gameObject.name)}.transform;
            _container.position = transform.position;
            _container.parent = transform.parent;

            transform.parent = _container;
        }

        [UsedImplicitly]
        private void Update()
        {
            // Without a main camera, the method returns early.
            if (!FixedCam && Camera != Camera.main)
                Camera = Camera.main;

            // This also covers a FixedCam setup with no camera assigned.
            if (Camera == null)
                return;

            // Keep y component looking at target and set it to zero in order to keep it pointed forward
            Vector3 forward = Camera.transform.position - _container.position;
            // Dropping the height difference keeps the rotation purely around world up, so the
            // object never tilts toward a camera above or below it.
            forward.y = 0;

            // Get rotation and apply
            Quaternion rotation = Quaternion.LookRotation(forward, Vector3.up);

            _container.rotation = rotation;
        }

        #endregion
    }
}
