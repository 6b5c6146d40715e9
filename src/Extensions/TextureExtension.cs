using UnityEngine;

namespace Assets.Packages.Utilities.Extensions {
  public static class TextureExtension {
    /// <summary>
    /// Pixel size as floats: a 256x128 texture gives (256, 128).
    /// </summary>
    public static Vector2 GetSize(this Texture texture) {
      return new Vector2(texture.width, texture.height);
    }
  }
}
