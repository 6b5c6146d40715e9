/*
 * Returns a copy of a colour with only its alpha replaced.
 */
using UnityEngine;

namespace Assets.Packages.Utilities.Extensions {
  public static class ColorExtension {
    public static Color WithAlpha(this Color color, float alpha) {
      return new Color(color.r, color.g, color.b, alpha);
    }
  }
}
