/*
 * Picks a uniformly random element of an array.
 */
using UnityEngine;

namespace Assets.Packages.Utilities.Extensions {
  public static class ArrayExtension {
    public static T GetRandomItem<T>(this T[] list) {
      // The int Range excludes Length, so every index is in range; an empty array throws.
      return list[Random.Range(0, list.Length)];
    }
  }
}
