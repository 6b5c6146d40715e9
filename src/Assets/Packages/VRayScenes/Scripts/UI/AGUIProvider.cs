using System;
using UnityEngine;

namespace Assets.Packages.VRayScenes.Scripts.UI
{
    /// <summary>
    /// Base of every overlay. The fade events are static, so one raise fades all overlays together;
    /// IsMouseOnGUI lets the camera controls ignore drags that start on an overlay.
    /// </summary>
    public abstract class AGUIProvider : MonoBehaviour
    {
        public static event Action EventShouldFadeIn;
        public static event Action EventShouldFadeOut;

        public static void RaiseShouldFadeInEvent()
        {
            if (null != EventShouldFadeIn)
                EventShouldFadeIn();
        }

        public static void RaiseShouldFadeOutEvent()
        {
            if (null != EventShouldFadeOut)
                EventShouldFadeOut();
        }

        public abstract bool IsMouseOnGUI();
    }
}
