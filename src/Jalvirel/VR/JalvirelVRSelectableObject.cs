/*
 * Tracks whether a pointer is over this object, setting a hover flag on pointer enter and clearing
 * it on exit. Both flags are exposed read-only through properties, so outside code can poll them
 * but not change them.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Jalvirel.VR
{
    public class JalvirelVRSelectableObject : JalvirelComponent,
                                IPointerDownHandler,
                                IPointerUpHandler,
                                IPointerEnterHandler,
                                IPointerExitHandler
    {

        private Material baseMaterial;

        private bool _IsSelected;
        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
        }

        // Hover?
        private bool _IsHoveredOn;
        /// <summary>
        /// Changed only by the enter and exit handlers below, so it reflects whichever of those two
        /// events arrived last.
        /// </summary>
        public bool IsBeingHoveredOn
        {
            get
            {
                return _IsHoveredOn;
            }
        }

        // Cached for speed
        Transform localTransform;

        void Awake()
        {
            localTransform = transform;
        }

        /// <summary>
        /// Called through the EventSystem because the class implements IPointerEnterHandler; the
        /// event data is not used.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            _IsHoveredOn = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _IsHoveredOn = false;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
        }

        public void OnPointerDown(PointerEventData eventData)
        {
        }
    }
}
