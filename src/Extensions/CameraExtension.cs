using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Packages.Utilities.Extensions {
  public static class CameraExtension {
    /// <summary>
    /// Planes are cached per camera once and never refreshed, so results go stale after that camera
    /// moves or changes.
    /// </summary>
    private static Dictionary<Camera, Plane[]> _frustrumPlanes;

    [Obsolete("Use FrustrumContains(cam, point, true) instead.")]
    public static bool HorizontalFrustrumContains(this Camera cam, Vector3 point) {
      return FrustrumContains(cam, point, true);
    }

    public static bool FrustrumContains(this Camera cam, Vector3 point, bool horizontalFrustrumOnly = false) {
      if (null == _frustrumPlanes) {
        _frustrumPlanes = new Dictionary<Camera, Plane[]>();
      }

      if (!_frustrumPlanes.ContainsKey(cam)) {
        _frustrumPlanes.Add(cam, GeometryUtility.CalculateFrustumPlanes(cam).ToArray());
      }

      return horizontalFrustrumOnly
        ? _frustrumPlanes[cam].Take(2).All(p => p.GetSide(point))
        : _frustrumPlanes[cam].All(p => p.GetSide(point));
    }
  }
}
