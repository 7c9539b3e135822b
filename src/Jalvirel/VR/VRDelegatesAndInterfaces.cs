/*
 * Delegates for picking a menu tool and for snapping with an original position and an offset. Also
 * interfaces that expose a controller or receive swipe events through the event system.
 */
using Jalvirel.VR.Tools;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Jalvirel.VR
{
    public delegate void MenuItemSelectedHandler(Tool tool);

    public delegate void SnapHandler(Vector3 originalPosition, Vector3 offset);

    public interface IVRController
    {
        UserInput.Controller Controller { get; }
    }

    public interface IGearVRSwipe : IEventSystemHandler
    {
        void OnSwipe(JalvirelEventData eventData);
    }


}
