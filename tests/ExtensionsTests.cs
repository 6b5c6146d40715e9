/*
 * Tests the extension methods for animation curves, arrays, colors, numbers and enum attributes,
 * and the gizmo file naming, without an engine. CameraExtensionsTests does use the engine,
 * checking frustum tests on a new camera with Unity's defaults.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Assets.Packages.Utilities.Attributes;
using Assets.Packages.Utilities.Extensions;
using UnityEngine;
using Xunit;

namespace Tests {
  /// <summary>
  /// Apple carries both attributes, and Pear has none, so it serves as the failing case.
  /// </summary>
  enum Fruit { [Description("Red"), Category("Tree")] Apple, Pear }

  public class ExtensionsTests {
    [Fact]
    public void CurveCloneAndCopyToCopyKeysAndWrapModes() {
      var keys = new[] { new Keyframe(0, 1), new Keyframe(2, 3) };
      var src = new AnimationCurve(keys) { preWrapMode = WrapMode.Loop, postWrapMode = WrapMode.PingPong };
      var dst = new AnimationCurve();
      src.CopyTo(dst);
      var copies = new[] { src.Clone(), dst };
      // Replacing the source's keys after copying shows that both copies keep the two original
      // keys.
      src.keys = new[] { new Keyframe(5, 5) };
      foreach (var c in copies) {
        Assert.Equal(keys, c.keys);
        Assert.Equal(WrapMode.Loop, c.preWrapMode);
        Assert.Equal(WrapMode.PingPong, c.postWrapMode);
      }
    }

    [Fact]
    public void GetRandomItemReachesEveryItemAndThrowsOnEmpty() {
      var items = new[] { 1, 2, 3 };
      // With 300 draws from three items, the chance that one item never appears is about 3 ×
      // (2/3)^300, which is negligible.
      var seen = Enumerable.Range(0, 300).Select(_ => items.GetRandomItem()).Distinct().OrderBy(i => i);
      Assert.Equal(items, seen);
      Assert.Throws<IndexOutOfRangeException>(() => new int[0].GetRandomItem());
    }

    [Fact]
    public void WithAlphaAndClamp() {
      Assert.Equal(new Color(.1f, .2f, .3f, .4f), new Color(.1f, .2f, .3f).WithAlpha(.4f));
      // Each value is clamped to [1, 2]: 0 becomes 1, 1.5 is kept and 3 becomes 2.
      Assert.Equal(new[] { 1, 1.5, 2 }, new[] { 0, 1.5, 3 }.Select(v => v.Clamp(1, 2)));
    }

    [Fact]
    public void EnumAttributeAndDescription() {
      Assert.Equal("Tree", Fruit.Apple.GetAttribute<CategoryAttribute>().Category);
      Assert.Equal("Red", Fruit.Apple.GetDescription());
      // Pear has no Description attribute, so GetDescription throws instead of returning a
      // default.
      Assert.Throws<InvalidEnumArgumentException>(() => Fruit.Pear.GetDescription());
    }

    [Fact]
    public void GizmoFileNameIsFullTypeName() {
      // The name is the full type name, namespace included, followed by ".gizmo".
      Assert.Equal("Tests.ExtensionsTests.gizmo", GizmoAttribute.GetGizmoFileName(typeof(ExtensionsTests)));
    }
  }

  public class CameraExtensionsTests : EngineTest {
    static Vector3 V(float x, float y, float z) => new Vector3(x, y, z);
    readonly Camera _cam;
    /// <summary>
    /// A new camera sits at the origin looking along +z, with Unity's default 60° vertical field of
    /// view, 0.3 near plane and 1000 far plane.
    /// </summary>
    public CameraExtensionsTests() => _cam = new GameObject().AddComponent<Camera>();

    [Fact]
    public void FrustrumContains() {
      Assert.True(_cam.FrustrumContains(V(7, 5, 10)));
      // At depth 10 the half-height is tan 30° × 10 ≈ 5.77, so y = 6 is outside and y = 5 inside;
      // on a 4:3 screen the half-width is ≈ 7.7, so x = ±8 is outside and x = 7 inside. Depths 0.2
      // and 1001 fall outside the near and far planes.
      foreach (var p in new[] { V(8, 0, 10), V(-8, 0, 10), V(0, 6, 10), V(0, -6, 10), V(0, 0, .2f), V(0, 0, 1001) })
        Assert.False(_cam.FrustrumContains(p));
      var high = V(0, 1000, 10);
      // With true the vertical bound is ignored, so a point 1000 units up still counts.
      Assert.True(_cam.FrustrumContains(high, true));
      Assert.True(_cam.HorizontalFrustrumContains(high));
      Assert.False(_cam.FrustrumContains(V(8, 0, 10), true));
      Assert.False(_cam.HorizontalFrustrumContains(V(-8, 0, 10)));
    }

    [Fact]
    public void FrustrumContainsFollowsTurnsAndMoves() {
      Assert.True(_cam.FrustrumContains(V(0, 0, 10)));
      // Turned 180° about y, the camera looks along −z.
      _cam.transform.rotation = Quaternion.Euler(0, 180, 0);
      Assert.False(_cam.FrustrumContains(V(0, 0, 10)));
      Assert.True(_cam.FrustrumContains(V(0, 0, -10)));
      // From z = −20, still facing −z, the point at z = −10 lies 10 units behind the camera.
      _cam.transform.position = V(0, 0, -20);
      Assert.False(_cam.FrustrumContains(V(0, 0, -10)));
    }
  }
}
