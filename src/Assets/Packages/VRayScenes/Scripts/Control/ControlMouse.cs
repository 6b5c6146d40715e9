using System.Linq;
using Assets.Packages.VRayScenes.Scripts.UI;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Packages.VRayScenes.Scripts.Control
{
    /// <summary>
    /// Looks around by dragging, with the mouse or a touch as Unity reports it through the mouse:
    /// yaw about the world's up, pitch about the camera's right. A drag that starts on an overlay is
    /// left to that overlay.
    /// </summary>
    public class ControlMouse : MonoBehaviour
    {
        [UsedImplicitly, Tooltip("degrees per pixel")]
        public float Sensitivity = .2f;

        private bool _dragging;
        private Vector3 _lastMousePosition;

        [UsedImplicitly]
        private void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                _dragging = !FindObjectsOfType<AGUIProvider>().Any(gui => gui.IsMouseOnGUI());
                _lastMousePosition = Input.mousePosition;
            }

            if (!_dragging || !Input.GetMouseButton(0))
                return;

            var delta = Input.mousePosition - _lastMousePosition;
            _lastMousePosition = Input.mousePosition;

            transform.Rotate(Vector3.up, delta.x * Sensitivity, Space.World);
            transform.Rotate(Vector3.right, -delta.y * Sensitivity, Space.Self);
        }
    }
}
