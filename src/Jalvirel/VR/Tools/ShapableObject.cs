/*
 * Marks an object as selectable and transformable. While the component is enabled, a pointer press
 * on it sets its selected flag and raises the static OnSelected event with itself. The other
 * pointer and drag handlers are empty, and UnSelect only clears the flag without raising any
 * event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ActionArguments = System.Collections.Generic.IDictionary<System.Type, object>;


using UnityEngine.EventSystems;

namespace Jalvirel.VR.Tools
{
    public class ShapableObject : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IDragHandler, IBeginDragHandler, IEndDragHandler, IInitializePotentialDragHandler
    {

        Transform localTransform;

        public int Id;
        /// <summary>
        /// Per-axis factor by which the transform box multiplies its half box size when it places
        /// gizmo anchors.
        /// </summary>
        public Vector3 AspectRatio = Vector3.one;
        public JalvirelVRDraggableLimits DraggableLimits;

        public string PieceName
        {
            // Pads Id to four digits, so Id 7 gives ShapableObject0007.
            get { return "ShapableObject" + Id.ToString("0000"); }
        }

		bool _IsSelected = false;

		public bool IsSelected {
			get{ return _IsSelected; }
		}

        void Awake()
        {
            localTransform = this.transform;
        }

        /// <summary>
        /// The event is static, so one subscription hears selections from every instance. The empty
        /// delegate lets it be invoked without a null check.
        /// </summary>
        public static event SelectedEventHandler OnSelected = delegate { };

        public void Select()
        {
            _IsSelected = true;

            OnSelected(this);
        }

        public void UnSelect()
        {
            _IsSelected = false;
        }

        #region UIEventHandlers

        public void OnPointerEnter(PointerEventData eventData)
        {

        }

        public void OnPointerExit(PointerEventData eventData)
        {

        }

        public void OnPointerUp(PointerEventData eventData)
        {

        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!enabled)
                return;

            Select();
        }

        public void OnDrag(PointerEventData eventData)
        {

        }

        public void OnInitializePotentialDrag(PointerEventData eventData)
        {

        }

        public void OnBeginDrag(PointerEventData eventData)
        {
        }

        public void OnEndDrag(PointerEventData eventData)
        {
        }

        #endregion
    }
}
