/*
 * Fades the materials of one renderer according to its distance from a target object. Each frame
 * it maps a distance range onto an alpha range.
 */
using System.Collections.Generic;
using System.Linq;

using Assets.Packages.Utilities.Attributes;
using Assets.Packages.Utilities.Misc;

using JetBrains.Annotations;

using UnityEngine;

namespace Assets.Packages.Utilities.Components
{
    public class FadeAlongDistance : MonoBehaviour
    {
        #region Inspector Parameters

        [UsedImplicitly]
        public GameObject Target;

        [UsedImplicitly, RangeLimit(0, 1)]
        public Range Alpha = new Range(0, 0.4f);

        [UsedImplicitly, RangeLimit(0, 1000)]
        public Range Distance = new Range(30, 50);

        #endregion

        #region Fields

        private List<Material> _materials;

        #endregion

        #region Messages

        [UsedImplicitly]
        private void Awake()
        {
            // GetComponentInChildren checks this object first, then its children, and takes only
            // the first renderer it finds; .materials returns that renderer's own material
            // instances.
            _materials = GetComponentInChildren<Renderer>().materials.ToList();
        }

        [UsedImplicitly]
        private void Update()
        {
            // An inactive target is treated as being at Distance.Max, which gives Alpha.Max.
            float dist = Distance.Max;
            
            if (Target.activeInHierarchy)
                dist = Vector3.Distance(Target.transform.position, transform.position);

            foreach (Material material in _materials)
            {
                Color color = material.color;
                // Lerp clamps its factor: with Distance 30 to 50 and Alpha 0 to 0.4, a distance of
                // 40 gives an alpha of 0.2, and any distance under 30 gives 0.
                color.a = Mathf.Lerp(Alpha.Min, Alpha.Max, (dist - Distance.Min) / (Distance.Max - Distance.Min));

                material.SetColor("_Color", color);
            }
        }
        #endregion
    }
}
