/*
 * An empty component type with no fields and no message handlers.
 */
using JetBrains.Annotations;

using UnityEngine;

namespace Assets.Packages.Utilities.Components
{
    [UsedImplicitly]
    public class DummyBehaviour : MonoBehaviour {}
}
