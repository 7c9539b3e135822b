using UnityEngine;
using Jalvirel.VR;

namespace Jalvirel.VR
{
    /// <summary>
    /// Pulls the dragged item onto the first raycast hit that lies within range and is not part of
    /// the item itself.
    /// </summary>
    public class JalvirelVRDraggableRaycastLimits : JalvirelComponent
    {
        public float MaxMovableDistanceFromPlayer = 100f;
        public LayerMask ValidTargetsLayers;
        private JalvirelVRDraggableObject draggableItem;
        private bool _IsValidDrag;
        public bool IsValidDrag
        {
            get { return _IsValidDrag; }
        }

        Vector3 originPosition;

        void OnEnable()
        {
            draggableItem = GetComponent<JalvirelVRDraggableObject>();
            if (draggableItem == null)
            {
                JalvirelDebug.LogWarning("A " + typeof(JalvirelVRDraggableRaycastLimits).Name + " script is attached to a GameObject that is not draggable.  It will be ignored.", null);
                this.enabled = false;
                return;
            }
            // Priority 50 against 100 for JalvirelVRDraggableLimits; both handlers run on each
            // move.
            draggableItem.OnDragMove.Register(LimitMovement, 50);
            draggableItem.OnDragBegin.Register(InitDeadZone,0);
            draggableItem.OnDragEnd.Register(InitDeadZone,0);
        }

        /// <summary>
        /// Only the move handler is removed, so begin and end stay registered on the draggable.
        /// </summary>
        void OnDisable()
        {
            draggableItem.OnDragMove.Unregister(LimitMovement);
        }



        // Check the current position and clamp it to the limits
        public void LimitMovement(TransformValues from, TransformValues to, JalvirelVRControllerEventData controllerData)
        {

            // Move the item as deep as possible in the raycast so we allow the item being dragged to be pulled back to it's original place
            // Also, allow the 'to' position to match the raycast hit for similar reasons.

            // Don't do this if the item hasn't traveled 
            if(originPosition != transform.position)
            {
                JalvirelEventData eventData = controllerData.Controller.EventData;
                foreach (var r in eventData.lastRaycastResults)
                {
                    // Skip things that are further than where we want to pull the enity to
                    // Also, check if this object is part of the hierachy of the thing we are checking against
                    if (r.distance > MaxMovableDistanceFromPlayer || Utils.HasParent(r.gameObject.transform, transform))
                    {
                        continue;
                    }
                    if (Utils.ContainsLayer(ValidTargetsLayers, r.gameObject.layer))
                    {
                        {
                            // Pull to raycast hit level?
                            _IsValidDrag = true;
                            to.worldPosition = r.worldPosition;


                        }
                    }
                    // The loop breaks after the first eligible hit, whether or not that hit is on
                    // a valid layer. Later hits are never considered.
                    break;
                }
            }

        }

        void InitDeadZone(Transform origin)
        {
            originPosition = origin.position;
        }

    }

}
