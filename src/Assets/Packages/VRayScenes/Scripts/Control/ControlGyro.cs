using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Packages.VRayScenes.Scripts.Control
{
    /// <summary>
    /// While enabled on a device with a gyroscope, the camera follows the device's attitude; on a
    /// device without one it does nothing.
    /// </summary>
    public class ControlGyro : MonoBehaviour
    {
        public static bool DeviceHasGyro
        {
            get { return SystemInfo.supportsGyroscope; }
        }

        [UsedImplicitly]
        private void OnEnable()
        {
            if (DeviceHasGyro)
                Input.gyro.enabled = true;
        }

        [UsedImplicitly]
        private void Update()
        {
            if (!DeviceHasGyro)
                return;

            // The gyroscope is right-handed and Unity left-handed; the base turn makes a device held
            // upright look at the horizon.
            var attitude = Input.gyro.attitude;
            transform.rotation = Quaternion.Euler(90, 0, 0) * new Quaternion(attitude.x, attitude.y, -attitude.z, -attitude.w);
        }
    }
}
