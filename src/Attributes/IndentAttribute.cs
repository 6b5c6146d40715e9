/*
 * Field attribute that holds an indent offset for inspector drawing.
 */
using System;
using UnityEngine;

namespace Assets.Packages.Utilities.Attributes
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class IndentAttribute : PropertyAttribute
    {
        #region Constructors

        /// <summary>
        /// With no argument the offset is 1; any value, including zero or a negative number, is
        /// stored as given.
        /// </summary>
        public IndentAttribute(int indentOffset = 1)
        {
            IndentOffset = indentOffset;
        }

        #endregion

        #region Properties

        public int IndentOffset { get; private set; }

        #endregion
    }
}
