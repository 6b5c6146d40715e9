/*
 * Clamps a double into [min, max]: 5 with bounds 0 and 3 gives 3.
 */
using JetBrains.Annotations;

namespace Assets.Packages.Utilities.Extensions {
  public static class DoubleExtension {
    public static double Clamp(this double val, double min, double max) {
      return val < min ? min : val > max ? max : val;
    }
  }
}
