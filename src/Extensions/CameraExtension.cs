/*
 * Tests whether a world point lies inside a camera's view frustum, or only between its left and
 * right planes, recomputing the planes on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Packages.Utilities.Extensions {
  public static class CameraExtension {
    /// <summary>
    /// Planes are computed anew on each call, for the camera as it is now.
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

      _frustrumPlanes[cam] = GeometryUtility.CalculateFrustumPlanes(cam);

      // CalculateFrustumPlanes orders planes left, right, bottom, top, near, far, so Take(2)
      // checks just the side planes; GetSide is true on the inward side.
      return horizontalFrustrumOnly
        ? _frustrumPlanes[cam].Take(2).All(p => p.GetSide(point))
        : _frustrumPlanes[cam].All(p => p.GetSide(point));
    }
  }
}
