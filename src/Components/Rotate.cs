/*
 * Spins its object each frame about RotationAxis at RotationSpeed degrees per second, in self or
 * world space as Space selects.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Packages.Utilities.Components {
  public class Rotate : MonoBehaviour {
    [UsedImplicitly]
    public Vector3 RotationAxis = Vector3.up;

    [UsedImplicitly, Tooltip("°/s")] // a 360° rotation should thus be done each 36 seconds
    public float RotationSpeed = 10;

    [UsedImplicitly]
    public Space Space = Space.Self;

    [UsedImplicitly]
    private void Update() {
      // Scaling by deltaTime makes the speed per second rather than per frame.
      transform.Rotate(RotationAxis, RotationSpeed * Time.deltaTime, Space);
    }
  }
}
