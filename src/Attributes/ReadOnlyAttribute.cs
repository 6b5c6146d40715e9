/*
 * Marker field attribute with no data; unlike the other attributes here, it is inherited.
 */
using System;
using UnityEngine;

namespace Assets.Packages.Utilities.Attributes
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class ReadOnlyAttribute : PropertyAttribute {}
}
