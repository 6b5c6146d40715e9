/*
 * Copies the keys and both wrap modes from one AnimationCurve to another, and clones a curve by
 * copying into a fresh one.
 */
using UnityEngine;

namespace Assets.Packages.Utilities.Extensions {
  public static class AnimationCurveExtension {
    public static void CopyTo(this AnimationCurve src, AnimationCurve dst) {
      dst.keys = src.keys;
      dst.preWrapMode = src.preWrapMode;
      dst.postWrapMode = src.postWrapMode;
    }

    public static AnimationCurve Clone(this AnimationCurve src) {
      var res = new AnimationCurve();
      src.CopyTo(res);
      return res;
    }
  }
}
