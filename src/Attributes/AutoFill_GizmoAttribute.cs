/*
 * Extends the asset-path attribute with a gizmo target type, so one field attribute carries both
 * the normalized path and the type.
 */
using System;
using UnityEngine;

namespace Assets.Packages.Utilities.Attributes
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class AutoFill_GizmoAttribute : AutoFillAttribute
    {
        #region Constructors

        public AutoFill_GizmoAttribute(string assetPath, Type gizmoTargetType) : base(assetPath)
        {
            // The type is stored as given, and null is not rejected here.
            GizmoTargetType = gizmoTargetType;
        }

        #endregion

        #region Properties

        public Type GizmoTargetType { get; private set; }

        #endregion
    }
}
