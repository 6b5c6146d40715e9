/*
 * In Awake, places and scales its object to span the reference camera's whole viewport at a depth
 * measured from the near or far clip plane.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Packages.Utilities.Components {
  [RequireComponent(typeof(MeshFilter))]
  internal class ViewportQuad : MonoBehaviour {
    [UsedImplicitly]
    public Camera ReferenceCamera;

    [UsedImplicitly]
    public float Z;

    [UsedImplicitly]
    public bool FromNearClipPlane;

    [UsedImplicitly]
    private void Awake() {
      if (ReferenceCamera == null) {
        ReferenceCamera = transform.parent.GetComponent<Camera>();
      }


      // Depth from the camera is the near plane plus Z or the far plane minus Z; e.g. near 0.3 and
      // Z 1 give 1.3.
      var viewPointZ = FromNearClipPlane ? ReferenceCamera.nearClipPlane + Z : ReferenceCamera.farClipPlane - Z;
      var bottomLeft = ReferenceCamera.ViewportToWorldPoint(new Vector3(0, 0, viewPointZ));
      var topRight = ReferenceCamera.ViewportToWorldPoint(new Vector3(1, 1, viewPointZ));

      var parentBak = transform.parent;
      // Detaching makes the position and scale below world values; re-parenting afterwards keeps
      // that world result.
      transform.parent = null;

      transform.position = (bottomLeft + topRight)/2;
      transform.rotation = Quaternion.identity;
      transform.localScale = new Vector3((topRight - bottomLeft).x, (topRight - bottomLeft).y, 1);

      transform.parent = parentBak;
    }
  }
}
