/*
 * Interface for tool UI that exposes its panels as RectTransforms.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Jalvirel.VR.Tools
{
    public interface IImerseCreatorToolUI
    {
        RectTransform[] GetPanels();
    }
}
