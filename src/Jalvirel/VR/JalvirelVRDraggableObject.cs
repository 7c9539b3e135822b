using System;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

namespace Jalvirel.VR
{
    /// <summary>
    /// Moves the object to follow the controller while it is dragged. Listeners registered on
    /// OnDragMove and OnDragRotate may rewrite the proposed pose before it is applied.
    /// </summary>
    public class JalvirelVRDraggableObject : JalvirelComponent,
                                IActionOriginator,
                                IPointerDownHandler,
                                IPointerUpHandler,
                                IPointerEnterHandler,
                                IPointerExitHandler,
                                IDragHandler,
                                IBeginDragHandler,
                                IEndDragHandler,
                                IInitializePotentialDragHandler
    {

        private Material baseMaterial;

        private bool _IsBeingDragged;
        public bool IsBeingDragged
        {
            get
            {
                return _IsBeingDragged;
            }
        }

        // Hover?
        private bool _IsHoveredOn;
        public bool IsBeingHoveredOn
        {
            get
            {
                return _IsHoveredOn;
            }
        }


        // Not every item can be dragged all the way until it can reach the controller.
        // The draggable raycast limits component allows us to limit the maximum distance that the item can be draggd by raycasting
        // ahead by the distance traveled by the controller, and moving us along the raytrace line by the amount traveled.  This way
        // if we grab a surface, we can still 'pull' the item closer.  We store a reference to the component here on-awake.  If
        // we don't find a component, we don't worry about this.
        private JalvirelVRDraggableRaycastLimits raycastLimits;

        public bool IsTracked = true;

        private bool _IsDraggingLocked = false;
        public bool IsDraggingLocked
        {
            get { return _IsDraggingLocked; }
            set
            {
                _IsDraggingLocked = value;
            }
        }


        // We can allow this object to have a visual indicator that updates when dragged.
        // This is intended as a sort of 'local axis feedback'.  For example, we don't want to have an icon appear in the center of
        // the scene often, but we might want to show off the axis when we grab it, so we do.
        public GameObject visualIndicator;

        // Offset from center of transformed dectected by collider
        Vector3 startOffsetControllerSpace;

        // Offset from center of transformed dectected by collider
        Quaternion startRotationControllerSpace;

        // When we grab an object, we store those bits in these properties
        bool kinematicPhysics;

        JalvirelAction moveAction;

        public ImprovedEvent<TransformValues, TransformValues, JalvirelVRControllerEventData> OnDragMove = new ImprovedEvent<TransformValues, TransformValues, JalvirelVRControllerEventData>();
        public ImprovedEvent<TransformValues, TransformValues, JalvirelVRControllerEventData> OnDragRotate = new ImprovedEvent<TransformValues, TransformValues, JalvirelVRControllerEventData>();
        public ImprovedEvent<Transform> OnDragBegin = new ImprovedEvent<Transform>();
        public ImprovedEvent<Transform> OnDragEnd = new ImprovedEvent<Transform>();
        public GenericDelegate OnTakeControl = null;

        // The action data object
        JalvirelAction.MoveRotateScale moveActionData = new JalvirelAction.MoveRotateScale();

        // Object has been removed from being controlled locally
        public bool IsRemotelyControlled = false;

        // Cached for speed
        Transform localTransform;

        void Awake()
        {
            localTransform = transform;
            raycastLimits = GetComponent<JalvirelVRDraggableRaycastLimits>();
            setupMoveAction();
        }

        void setupMoveAction()
        {
            moveActionData.targetType = JalvirelAction.TargetType.SingleObject;
            moveActionData.MoveRotateScaleTargets = new TransformCollection() { SingleObject = transform };
            moveActionData.changeType = JalvirelAction.MoveRotateScale.ChangeType.SetDirectly;
            moveActionData.changePosition = true;
            moveActionData.changeRotation = true;
            moveActionData.changeScale = true;
            moveAction = new JalvirelAction(moveActionData);
        }

        public IEnumerable<JalvirelAction> GetActions()
        {
            if (moveAction == null)
            {
                setupMoveAction();
            }
            // Returns a single null element, not an empty sequence, when IsTracked is false.
            return new[] { (IsTracked) ? moveAction : null };
        }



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

        // Handle the dragging of the object
        // Here, we assume that a drag event was called with valid custom event data of the type JalvirelVRControllerEventData
        // Otherwise, we assume this will work only in VR, and therefore nothing will happen
        public void OnDrag(PointerEventData eventData)
        {
            if (!enabled || _IsDraggingLocked)
            {
                return;
            }
            if (IsRemotelyControlled)
            {
                return;
            }

            // Otherwise, we just call thedefault drag event
            JalvirelEventData jalvirelEventData = eventData as JalvirelEventData;
            if (jalvirelEventData == null)
            {
                return;
            }
            JalvirelVRControllerEventData controllerData = jalvirelEventData.GetCustomVREventData<JalvirelVRControllerEventData>();
            if (controllerData != null)
            {
                // We have some VR controller data, so now we can treat this like a VR drag operation
                Transform controller = controllerData.Controller.Transform;

                // Before: from - to
                TransformValues to = transform;
                TransformValues from = transform;

                // After we snap earlier, we figure out the new proper position
                to.worldPosition = controller.TransformPoint(startOffsetControllerSpace);
                to.worldRotation = controller.rotation * startRotationControllerSpace;

                
                // Move handlers run before rotate handlers, so the rotation limits see any
                // rotation reset made by the dead zone.
                OnDragMove.Invoke(from, to, controllerData);
                OnDragRotate.Invoke(from, to, controllerData);




                // Check to see if we moved or rotated
                if(to.worldPosition != from.worldPosition || to.worldRotation != from.worldRotation)
                {
                    transform.position = to.worldPosition;
                    transform.rotation = to.worldRotation;


                    moveActionData.positionParameter = to.worldPosition;
                    moveActionData.rotationParameter = to.worldRotation;
                }
            }
        }

        public void OnInitializePotentialDrag(PointerEventData eventData)
        {
            // So this is used by Unity UI to make scroll rect desnt snap back after starting drag too early.
            // We set it for whatever 'pointer' is telling us to initialize a drag as a fix
            eventData.dragging = true;
            // The pointer is marked as dragging this object right away, so the EventSystem does
            // not wait for its drag threshold.
            eventData.pointerDrag = gameObject;

        }
        public void TakeControl()
        {
            if (OnTakeControl != null)
            {
                OnTakeControl();
            }
        }

        /// <summary>
        /// The begin, drag and end paths all return early when the component is disabled or
        /// dragging is locked. A lock that changes mid-drag can leave the Rigidbody kinematic and
        /// IsBeingDragged set.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            if (!enabled || _IsDraggingLocked)
            {
                return;
            }


            // Clear hover (used for front-end rendering)
            _IsHoveredOn = false;

            // Set dragging on
            _IsBeingDragged = true;

            // Take control of the object if we can
            if (OnTakeControl != null)
            {
                OnTakeControl();
            }

            // Get the rigidibody if we can and make it kinematic so we don't mess it up while dragging
            Rigidbody rb = GetComponent<Rigidbody>();
            if (rb != null)
            {
                // The previous kinematic state is saved here and restored in OnEndDrag.
                kinematicPhysics = rb.isKinematic;
                rb.isKinematic = true;
            }



            // Figure out where it was before for snapping
            JalvirelVRControllerEventData controllerData = (eventData is JalvirelEventData) ? (eventData as JalvirelEventData).GetCustomVREventData<JalvirelVRControllerEventData>() : null;
            if (controllerData != null)
            {
                Transform controller = controllerData.Controller.Transform;
                // Store the position and rotation offset from world to controller space?
                
                // The trouble is figuring out how the transform comes out where it is during the drag updates.
                // For now, we can assume it's at the same location at the moment we decide to grab it

                JalvirelDebug.LogVerbose("New offset is " + controller.InverseTransformPoint(transform.position) + " for " + transform.position + " from controller " + controller.name);
                // The offsets are taken at grab time. Without controller data they keep their
                // values from the last grab.
                startOffsetControllerSpace = controller.InverseTransformPoint(transform.position);
                startRotationControllerSpace = Quaternion.Inverse(controller.rotation) * transform.rotation;
            }

            OnDragBegin.Invoke(localTransform);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!enabled || _IsDraggingLocked)
            {
                return;
            }


            // Give back kinematics
            if (GetComponent<Rigidbody>() != null)
            {
                GetComponent<Rigidbody>().isKinematic = kinematicPhysics;
            }


            OnDragEnd.Invoke(localTransform);

            _IsBeingDragged = false;
        }
    }

}
