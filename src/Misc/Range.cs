using System;

namespace Assets.Packages.Utilities.Misc {
  [Serializable]
  public class Range {
    public float Min;
    public float Max;

    public Range(float min, float max) {
      Min = min;
      Max = max;
    }
  }
}
