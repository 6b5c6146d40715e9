using UnityEngine;

namespace Assets.Packages.Utilities.Extensions {
  public static class TransformExtension {
    public static void ResetGlobal(this Transform transform) {
      transform.position = Vector3.zero;
      transform.rotation = Quaternion.identity;
      transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Sets a GUITexture's transform so that its pixelInset alone places it: GUI position at the
    /// origin, depth as z (higher is drawn above), scale zero.
    /// </summary>
    public static void PrepareForGUI(this Transform transform, float depth) {
      transform.position = new Vector3(0, 0, depth);
      transform.rotation = Quaternion.identity;
      transform.localScale = Vector3.zero;
    }
  }
}
