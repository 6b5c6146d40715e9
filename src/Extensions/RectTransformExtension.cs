using UnityEngine;

namespace Assets.Packages.Utilities.Extensions {
  public static class RectTransformExtension {
    /// <summary>
    /// The rect in screen pixels, y up, from the world corners of an overlay canvas's element.
    /// </summary>
    public static Rect GetScreenRect(this RectTransform rectTransform) {
      var corners = new Vector3[4];
      rectTransform.GetWorldCorners(corners);
      return new Rect(corners[0], corners[2] - corners[0]);
    }
  }
}
