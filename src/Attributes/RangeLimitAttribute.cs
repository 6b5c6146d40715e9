/*
 * Field attribute that holds a float minimum and maximum for limiting a range in the inspector.
 */
using System;
using UnityEngine;

namespace Assets.Packages.Utilities.Attributes
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class RangeLimitAttribute : PropertyAttribute
    {
        #region Constructors

        /// <summary>
        /// Arguments come min first, then max, and both are stored unchanged.
        /// </summary>
        public RangeLimitAttribute(float min, float max)
        {
            Max = max;
            Min = min;
        }

        #endregion

        #region Properties

        public float Min { get; private set; }

        public float Max { get; private set; }

        #endregion
    }
}
