using UnityEngine;

namespace Assets.Packages.Utilities.Misc {
  public static class PlatformsTools {
    // Android's baseline density: a 320 dpi phone draws pixel sizes twice as large.
    private const float BASELINE_DPI = 160f;

    /// <summary>
    /// UI scale for sizes given in pixels: 1 on desktop; on mobile the screen density over the
    /// baseline, or 1 where the device reports no dpi.
    /// </summary>
    public static float GetScaleFactor() {
      return Application.isMobilePlatform && Screen.dpi > 0 ? Screen.dpi/BASELINE_DPI : 1f;
    }

    /// <summary>
    /// The platform part of bundle names, e.g. "Android" in "id_3_Android.bundle".
    /// </summary>
    public static string GetPlatformName() {
      switch (Application.platform) {
        case RuntimePlatform.Android:
          return "Android";
        case RuntimePlatform.IPhonePlayer:
          return "iOS";
        case RuntimePlatform.WindowsPlayer:
        case RuntimePlatform.WindowsEditor:
          return "Windows";
        case RuntimePlatform.OSXPlayer:
        case RuntimePlatform.OSXEditor:
          return "OSX";
        case RuntimePlatform.LinuxPlayer:
        case RuntimePlatform.LinuxEditor:
          return "Linux";
        default:
          return Application.platform.ToString();
      }
    }
  }
}
