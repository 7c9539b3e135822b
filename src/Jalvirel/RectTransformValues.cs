using System;
using UnityEngine;

namespace Jalvirel
{
    /// <summary>
    /// The layout values of a RectTransform, kept so they can be put back later (a canvas caches its
    /// 3D values while it is shown as a HUD and restores them afterwards).
    /// </summary>
    [Serializable]
    public class RectTransformValues
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        public Vector2 sizeDelta;

        public RectTransformValues(RectTransform rectTransform)
        {
            if (rectTransform == null)
            {
                return;
            }

            localPosition = rectTransform.localPosition;
            localRotation = rectTransform.localRotation;
            localScale = rectTransform.localScale;
            sizeDelta = rectTransform.sizeDelta;
        }

        public void ApplyTo(RectTransform rectTransform)
        {
            if (rectTransform == null)
            {
                return;
            }

            rectTransform.sizeDelta = sizeDelta;
            rectTransform.localPosition = localPosition;
            rectTransform.localRotation = localRotation;
            rectTransform.localScale = localScale;
        }
    }
}
