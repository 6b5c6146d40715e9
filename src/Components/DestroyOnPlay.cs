/*
 * Removes either a chosen object or its whole GameObject as soon as play starts.
 */
using JetBrains.Annotations;

using UnityEngine;

namespace Assets.Packages.Utilities.Components
{
    public class DestroyOnPlay : MonoBehaviour
    {
        #region Inspector Parameters

        [Tooltip("Destroy the whole GameObject if left empty"), UsedImplicitly]
        public Object Target;

        #endregion

        #region Messages

        [UsedImplicitly]
        private void Awake()
        {
            // With no Target, the GameObject is destroyed; otherwise the Target is destroyed and
            // this component removes itself, leaving the GameObject in place.
            if (Target == null)
                Destroy(gameObject);
            else
            {
                Destroy(Target);
                Destroy(this);
            }
        }

        #endregion
    }
}
