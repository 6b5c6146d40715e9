using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Packages.Utilities.Extensions {
  public static class GraphicExtension {
    /// <summary>
    /// Like every fade below, it stops a fade still running on the element: the latest call wins.
    /// </summary>
    public static void SetOpacity(this Graphic graphic, float opacity) {
      graphic.StopAllCoroutines();
      graphic.color = graphic.color.WithAlpha(opacity);
    }

    /// <summary>
    /// fromZero starts at alpha 0; false starts from the current alpha.
    /// </summary>
    public static void FadeIn(this Graphic graphic, float duration, bool fromZero = true, float opacity = 1f) {
      graphic.Fade(fromZero ? 0f : graphic.color.a, opacity, duration);
    }

    /// <summary>
    /// fromFull starts at alpha 1; false starts from the current alpha.
    /// </summary>
    public static void FadeOut(this Graphic graphic, float duration, bool fromFull = true) {
      graphic.Fade(fromFull ? 1f : graphic.color.a, 0f, duration);
    }

    private static void Fade(this Graphic graphic, float from, float to, float duration) {
      graphic.StopAllCoroutines();
      graphic.StartCoroutine(FadeAlpha(() => graphic.color, c => graphic.color = c, from, to, duration));
    }

    /// <summary>
    /// Moves the alpha from one value to the other over scaled time, ending exactly on the last.
    /// </summary>
    internal static IEnumerator FadeAlpha(Func<Color> get, Action<Color> set, float from, float to, float duration) {
      for (var t = 0f; t < duration; t += Time.deltaTime) {
        set(get().WithAlpha(Mathf.Lerp(from, to, t/duration)));
        yield return null;
      }
      set(get().WithAlpha(to));
    }
  }
}
