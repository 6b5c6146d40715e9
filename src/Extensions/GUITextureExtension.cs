using Assets.Packages.Utilities.Components;
using UnityEngine;

namespace Assets.Packages.Utilities.Extensions {
  public static class GUITextureExtension {
    public enum EAlignment {
      TopLeft,
      TopRight,
      BottomLeft,
      BottomRight
    }

    // A GUITexture's normal colour has alpha .5, so that is where its fades out start from.
    private const float FULL_OPACITY = .5f;

    /// <summary>
    /// Places the texture at that corner of the screen, margin pixels away from both its edges;
    /// meant for a transform prepared with PrepareForGUI, so the inset alone places it.
    /// </summary>
    public static void PrepareForAlignment(this GUITexture guiTexture, Texture texture, EAlignment alignment, float margin, Vector2 size) {
      guiTexture.texture = texture;
      var left = alignment == EAlignment.TopLeft || alignment == EAlignment.BottomLeft;
      var bottom = alignment == EAlignment.BottomLeft || alignment == EAlignment.BottomRight;
      guiTexture.pixelInset = new Rect(left ? margin : Screen.width - margin - size.x,
                                       bottom ? margin : Screen.height - margin - size.y,
                                       size.x, size.y);
    }

    public static void SetOpacity(this GUITexture guiTexture, float opacity) {
      Runner(guiTexture).StopAllCoroutines();
      guiTexture.color = guiTexture.color.WithAlpha(opacity);
    }

    public static void FadeIn(this GUITexture guiTexture, float duration, bool fromZero = true, float opacity = 1f) {
      guiTexture.Fade(fromZero ? 0f : guiTexture.color.a, opacity, duration);
    }

    public static void FadeOut(this GUITexture guiTexture, float duration, bool fromFull = true) {
      guiTexture.Fade(fromFull ? FULL_OPACITY : guiTexture.color.a, 0f, duration);
    }

    private static void Fade(this GUITexture guiTexture, float from, float to, float duration) {
      var runner = Runner(guiTexture);
      runner.StopAllCoroutines();
      runner.StartCoroutine(GraphicExtension.FadeAlpha(() => guiTexture.color, c => guiTexture.color = c, from, to, duration));
    }

    /// <summary>
    /// A GUITexture is no MonoBehaviour, so its fades run on an empty behaviour of its GameObject.
    /// </summary>
    private static MonoBehaviour Runner(GUITexture guiTexture) {
      return guiTexture.GetComponent<DummyBehaviour>() ?? guiTexture.gameObject.AddComponent<DummyBehaviour>();
    }
  }
}
