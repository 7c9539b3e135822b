/*
 * Pointer click and enter handler interface that also carries the element's audio data.
 */
using Jalvirel.Widgets;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Jalvirel
{
    public interface IJalvirelAudioElement : IEventSystemHandler, IPointerClickHandler, IPointerEnterHandler
    {
        JalvirelAudioElementData audioElementData { get; set; }
    }

}
