using System;
using UnityEngine;
using Jalvirel.VR;

namespace Jalvirel.VR
{
    /// <summary>
    /// Constrains a dragged item by hooking the drag events of the JalvirelVRDraggableObject on the
    /// same GameObject and rewriting the target transform before it is applied.
    /// </summary>
    public class JalvirelVRDraggableLimits : JalvirelComponent
    {

        private JalvirelVRDraggableObject draggableItem;

        // Translation


            // Axis

            /// <summary>
            /// What axis mode we should apply to the item when it's being dragged.
            /// Unlimited = the item will have freedom
            /// Freeze = the axis will be locked from modification
            /// Range = the axis will only move along the specified range
            /// </summary>
            public AxisMode XAxisMoveMode;
            public AxisMode YAxisMoveMode;
            public AxisMode ZAxisMoveMode;


            // Rotation


            /// <summary>
            /// What axis mode we should apply to the item when it's being dragged.
            /// Unlimited = the item will have freedom
            /// Freeze = the axis will be locked from modification
            /// Range = the axis will only move along the specified range
            /// </summary>
            public AxisMode XAxisRotateMode;
            public AxisMode YAxisRotateMode;
            public AxisMode ZAxisRotateMode;

            /// <summary>
            /// Should we use the parent objects transform range, or should we use global range definitions
            /// (false will default to using global)
            /// </summary>
            public bool useLocalAxes = false;

        // Translation limits
        public Range XLimits;
        public Range YLimits;
        public Range ZLimits;


        // Rotation limits
        public Range XRotationLimits;
        public Range YRotationLimits;
        public Range ZRotationLimits;


        // Distance limits

        // Sperical radius limit
        public bool limitDistanceFromPoint = false;
        public Transform targetPoint;
        public float maxDistanceFromTarget = 1f;

        // Dead zone limits
        public bool limitDeadZone = true;
        public float deadZoneThreshold = 0.5f;
        bool deadZoneThresholdMet = false;


        // Grid limits
        public bool limitPositionToGrid = false;
        public float PositionGridSize = 0.1f;
        public Vector3 PositionGridOffset = Vector3.zero;
        public bool LimitPositionUseLocalGrid = false;
        public bool limitRotationToGrid = false;
        public bool LimitRotationUseLocalGrid = true;
        public float RotationGridSize = 0.1f;
        public Vector3 RotationGridOffset = Vector3.zero;

        // Where the item was when the player initiated the grab.
        Vector3 originalPosition = Vector3.zero;
        Quaternion originalRotation = Quaternion.identity;

        void OnEnable()
        {
            draggableItem = GetComponent<JalvirelVRDraggableObject>();
            if (draggableItem == null)
            {
                JalvirelDebug.LogWarning("A " + typeof(JalvirelVRDraggableLimits).Name + " script is attached to a GameObject that is not draggable.  It will be ignored.", null);
                this.enabled = false;
                return;
            }
            // Movement priority 100 versus 50 for the raycast limits component, so both run on
            // each drag move; the ordering rule lives in ImprovedEvent.
            draggableItem.OnDragMove.Register(LimitMovement, 100);
            draggableItem.OnDragRotate.Register(LimitRotation, 0);
            draggableItem.OnDragBegin.Register(InitGrab, 0);
            // Begin and end both reset the grab origin, so the dead zone is re-armed and the grid
            // origin is refreshed after every drag.
            draggableItem.OnDragEnd.Register(InitGrab, 0);
        }

        void OnDisable()
        {

            // If OnEnable disabled this component because no draggable was found, draggableItem is
            // null here.
            draggableItem.OnDragMove.Unregister(LimitMovement);
            draggableItem.OnDragRotate.Unregister(LimitRotation);
            draggableItem.OnDragBegin.Unregister(InitGrab);
            draggableItem.OnDragEnd.Unregister(InitGrab);
        }

        // Check the current position and clamp it to the limits
        public void LimitMovement(TransformValues prev, TransformValues target, JalvirelVRControllerEventData controllerData)
        {

            if (limitDistanceFromPoint)
            {
                if (targetPoint == null)
                {
                    JalvirelDebug.LogError("Trying to clamp an object to a target point, but no target point has been defined.", null);
                }
                else if (Vector3.Distance(targetPoint.position,target.worldPosition) > maxDistanceFromTarget)
                {
                    // Clamp to maximum distance
                    Vector3 direction = (target.worldPosition - targetPoint.position).normalized;

                    target.worldPosition = targetPoint.position + (direction * maxDistanceFromTarget);
                }

            }

            // The item stays pinned to its grab pose until it moves more than deadZoneThreshold
            // from it, for example 0.5 units. After that the dead zone stays off until the next
            // InitGrab.
            if (limitDeadZone && !deadZoneThresholdMet)
            {
                if(Vector3.Distance(originalPosition, target.worldPosition) > deadZoneThreshold)
                {
                    deadZoneThresholdMet = true;
                }
                else
                {
                    // Resetting rotation here has no lasting effect if the rotate handlers later
                    // recompute the rotation from the target.
                    target.worldPosition = originalPosition;
                    target.worldRotation = originalRotation;
                }
            }

            // Remember original position
            var prevValue = (useLocalAxes && prev.parent != null) ? prev.parent.InverseTransformPoint(prev.worldPosition) : prev.worldPosition;
            var targetPosition = (useLocalAxes && target.parent != null) ? target.parent.InverseTransformPoint(target.worldPosition) : target.worldPosition;

            // Check each movement mode
            if (XAxisMoveMode == AxisMode.Range)
            {
                targetPosition.x = Mathf.Clamp(targetPosition.x, XLimits.Min, XLimits.Max);
            }

            if (YAxisMoveMode == AxisMode.Range)
            {
                targetPosition.y = Mathf.Clamp(targetPosition.y, YLimits.Min, YLimits.Max);
            }

            if (ZAxisMoveMode == AxisMode.Range)
            {
                targetPosition.z = Mathf.Clamp(targetPosition.z, ZLimits.Min, ZLimits.Max);
            }

            // Check to cancel movement
            if (XAxisMoveMode == AxisMode.Freeze)
            {
                targetPosition.x = prevValue.x;
            }

            if (YAxisMoveMode == AxisMode.Freeze)
            {
                targetPosition.y = prevValue.y;
            }

            if (ZAxisMoveMode == AxisMode.Freeze)
            {
                targetPosition.z = prevValue.z;
            }

            // The grid is snapped per axis: subtract the offset, divide by the size, round, then
            // reverse. With size 0.1 and no offset, 0.234 becomes 2.34, rounds to 2, and ends as
            // 0.2. A size of zero divides by zero.
            if (limitPositionToGrid)
            {
                Vector3 posTemp = targetPosition;
                // The local grid is anchored on the grab position, expressed in the same space as
                // targetPosition.
                Vector3 gridOrigin = (useLocalAxes && target.parent != null) ? target.parent.InverseTransformPoint(originalPosition) : originalPosition;
                posTemp -= PositionGridOffset + (LimitPositionUseLocalGrid ? gridOrigin : Vector3.zero);
                posTemp /= PositionGridSize;
                posTemp = new Vector3(Mathf.Round(posTemp.x), Mathf.Round(posTemp.y), Mathf.Round(posTemp.z));
                posTemp *= PositionGridSize;
                posTemp += PositionGridOffset + (LimitPositionUseLocalGrid ? gridOrigin : Vector3.zero);


                targetPosition = posTemp;
            }

            // Assign new position
            if (useLocalAxes)
            {
                target.SetLocalPosition(targetPosition);
            }
            else
            {
                target.worldPosition = targetPosition;
            }
        }

        // Check the current rotation and clamp it to the limits
        public void LimitRotation(TransformValues prev, TransformValues target, JalvirelVRControllerEventData controllerData)
        {

            // Remember original rotation before we clamp it
            var prevRotation = (useLocalAxes && prev.parent != null) ? Quaternion.Inverse(prev.parent.rotation) * prev.worldRotation : prev.worldRotation;
            Vector3 prevEulers = prevRotation.eulerAngles;
            var newRotation = (useLocalAxes && target.parent != null) ? Quaternion.Inverse(target.parent.rotation) * target.worldRotation : target.worldRotation; ;
            Vector3 newEulers = newRotation.eulerAngles;

            // Check each movement mode
            if (XAxisRotateMode == AxisMode.Range)
            {
                newEulers.x = Utils.ClampAngle(newEulers.x, XRotationLimits.Min, XRotationLimits.Max);
            }

            if (YAxisRotateMode == AxisMode.Range)
            {
                newEulers.y = Utils.ClampAngle(newEulers.y, YRotationLimits.Min, YRotationLimits.Max);
            }

            if (ZAxisRotateMode == AxisMode.Range)
            {
                newEulers.z = Utils.ClampAngle(newEulers.z, ZRotationLimits.Min, ZRotationLimits.Max);
            }

            // Check to cancel movement
            if (XAxisRotateMode == AxisMode.Freeze)
            {
                newEulers.x = prevEulers.x;
            }

            if (YAxisRotateMode == AxisMode.Freeze)
            {
                newEulers.y = prevEulers.y;
            }

            if (ZAxisRotateMode == AxisMode.Freeze)
            {
                newEulers.z = prevEulers.z;
            }

            // Same round-to-grid scheme as for position, applied to Euler degrees. The default
            // size of 0.1 means a step of a tenth of a degree. The local grid is anchored on the
            // Euler angles from the grab, expressed in the same space as newEulers.
            if (limitRotationToGrid)
            {
                Vector3 rotTemp = newEulers;

                Vector3 gridEulers = ((useLocalAxes && target.parent != null) ? Quaternion.Inverse(target.parent.rotation) * originalRotation : originalRotation).eulerAngles;
                rotTemp -= RotationGridOffset + (LimitRotationUseLocalGrid ? gridEulers : Vector3.zero);
                rotTemp /= RotationGridSize;
                rotTemp = new Vector3(Mathf.Round(rotTemp.x), Mathf.Round(rotTemp.y), Mathf.Round(rotTemp.z));
                rotTemp *= RotationGridSize;
                rotTemp += RotationGridOffset + (LimitRotationUseLocalGrid ? gridEulers : Vector3.zero);

                newEulers = rotTemp;
            }

            // Assign new rotation
            if (useLocalAxes)
            {
                target.SetLocalRotation(Quaternion.Euler(newEulers));
            }
            else
            {
                target.worldRotation = Quaternion.Euler(newEulers);
            }          
        }

        /// <summary>
        /// Runs on both drag begin and drag end, and records the item's world pose at that moment.
        /// </summary>
        void InitGrab(Transform origin)
        {
            deadZoneThresholdMet = false;
            originalPosition = origin.position;
            originalRotation = origin.rotation;
        }

        public enum AxisMode
        {
            Unlimited,
            Freeze,
            Range
        }
    }

}
