/*
 * Field attribute for Unity property drawers that stores an asset path, normalized so that it
 * always begins with "Assets/".
 */
using System;
using UnityEngine;

namespace Assets.Packages.Utilities.Attributes
{    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class AutoFillAttribute : PropertyAttribute
    {
        #region Fields

        private readonly string _assetPath;

        #endregion

        #region Constructors

        public AutoFillAttribute(string assetPath)
        {
            // A path such as "Art/x.png" becomes "Assets/Art/x.png", and a path already starting
            // with "Assets/" is kept as it is; a null path throws NullReferenceException.
            _assetPath = (assetPath.StartsWith("Assets/") ? string.Empty : "Assets/") + assetPath;
        }

        #endregion
    }
}
