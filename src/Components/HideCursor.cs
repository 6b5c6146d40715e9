/*
 * Hides the cursor in built players, leaves it visible in the editor, and then removes the
 * component at once.
 */
using JetBrains.Annotations;

using UnityEngine;

namespace Assets.Packages.Utilities.Components
{
    public class HideCursor : MonoBehaviour
    {
        #region Messages

        [UsedImplicitly]
        private void Awake()
        {
            if (!Application.isEditor)
                Cursor.visible = false;

            Destroy(this);
        }
        #endregion
    }
}
