/*
 * Field attribute carrying a gizmo target type, with a static helper that derives a gizmo file
 * name from any type.
 */
using System;
using UnityEngine;

namespace Assets.Packages.Utilities.Attributes
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class GizmoAttribute : PropertyAttribute
    {
        #region Constructors

        public GizmoAttribute(Type gizmoTargetType)
        {
            GizmoTargetType = gizmoTargetType;
        }

        #endregion

        #region Properties

        public Type GizmoTargetType { get; private set; }

        #endregion

        #region Static Methods

        public static string GetGizmoFileName(Type type)
        {
            // Uses the namespace-qualified name, so a type Foo in namespace Bar gives
            // "Bar.Foo.gizmo"; a null type throws NullReferenceException.
            return string.Format("{0}.gizmo", type.FullName);
        }

        #endregion
    }
}
