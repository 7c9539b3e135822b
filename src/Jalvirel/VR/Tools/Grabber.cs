/*
 * Moves and scales a target transform with two tracked VR controllers. Press and release callbacks
 * on two virtual buttons only set per-hand flags, and Update reads those flags every frame to pick
 * one of three modes. Whenever the mode changes, Update records a fresh baseline of the target's
 * pose and the controllers' positions. Each later frame computes the result from that baseline
 * rather than from the previous frame, so errors do not build up. One hand translates the target
 * by that hand's displacement, and two hands scale it about the centre of its bounds by the change
 * in hand spacing.
 */
using Jalvirel.Serialization;
using System;
using System.Linq;
using UnityEngine;

namespace Jalvirel.VR.Tools
{
    public class Grabber : MonoBehaviour
    {
        /// <summary>
        /// Update rewrites this every frame from the two press flags. When it differs from what the
        /// flags now imply, Update captures a new baseline, so going from two hands to one restarts
        /// translation from where the object is now instead of jumping.
        /// </summary>
        public enum GrabberState
        {
            None,
            LeftGrabbing,
            RightGrabbing,
            BothGrabbing
        }

        public GrabberState CurrentGrabberState = GrabberState.None;

        public Transform LeftGrabber;
        public Transform RightGrabber;

        /// <summary>
        /// Must be assigned before either grab button is pressed, because both press handlers call
        /// GetComponent on it and every non-idle mode in Update reads its pose.
        /// </summary>
        public Transform GrabbedTransform;

        private Vector3 grabberPosition;
        private Vector3 originalGrabberPosition;
        private float grabberDistance;
        private float lastGrabberDistance;
        private float originalGrabberDistance;
        private Vector3 lastLeftGrabberPosition;
        private Vector3 lastRightGrabberPosition;
        private Vector3 grabberDirection;
        private Vector3 originalGrabberDirection;

        public float GrabberDeadZone = 0.1f;

        public float PositionSensitivity = 3f;
        private float MinimumPositionMovement = 0.1f;
        public float ScaleSensitivity = 3f;
        private float MinimumScaleMovement = 0.1f;
        public float RotationSensitivity = 6f;

        private Vector3 originalGrabbedTransformPosition;
        private Vector3 originalGrabbedTransformScale;
        private Vector3 originalGrabberPivotPositionOffset;
        private Quaternion originalGrabbedTransformRotation;

        /// <summary>
        /// Captured once when two-handed grabbing starts, as the world-space centre of the combined
        /// bounds of the target and its children. It stays the fixed point of scaling for that
        /// whole grab.
        /// </summary>
        public Vector3 GrabberPivot;

        /// <summary>
        /// Scratch transform on which the scaled pose is worked out before it is copied to the
        /// target. It is created lazily as a child of this object.
        /// </summary>
        [SerializeField]
        protected Transform tempTransform;

        private bool LeftGrabberDown;
        private bool RightGrabberDown;

        /// <summary>
        /// Reading this creates the scratch object on first use, and Update relies on that before
        /// it passes the backing field by ref.
        /// </summary>
        public Transform TempTransform
        {
            get
            {
                if (tempTransform == null)
                {
                    SetupTempTransform();
                }

                return tempTransform;
            }
            set
            {
                tempTransform = value;
            }
        }

        /// <summary>
        /// Returns at once when a scratch object already exists, so repeated calls create at most
        /// one. A failure to create it is logged and leaves the field null.
        /// </summary>
        public void SetupTempTransform()
        {
            if (tempTransform != null)
                return;
            try
            {
                GameObject tempTransformObject = new GameObject("Grabber Temp Transform");
                tempTransformObject.transform.SetParent(transform);

                tempTransform = tempTransformObject.transform;
            } catch (Exception e)
            {
                JalvirelDebug.LogException(e, "Couldn't create the Grabber Temp Transform", gameObject);
            }
        }

        private VirtualButton getDefaultLeftGrabberButton()
        {
            VirtualButton defaultLeftGrabberButton = new VirtualButton("Left Grabber (Built-In)");
            OculusTouchUserInput left1 = new OculusTouchUserInput(UserInput.Controller.Left, OculusTouchUserInput.TouchButton.SideTrigger);
            defaultLeftGrabberButton.AddUserInput<OculusTouchUserInput>(left1);
            ViveControllerUserInput left2 = new ViveControllerUserInput(UserInput.Controller.Left, ViveControllerUserInput.ViveButton.SideGrippers);
            defaultLeftGrabberButton.AddUserInput<ViveControllerUserInput>(left2);
            return defaultLeftGrabberButton;
        }

        private VirtualButton getDefaultRightGrabberButton()
        {
            VirtualButton defaultRightGrabberButton = new VirtualButton("Right Grabber (Built-In)");
            OculusTouchUserInput right1 = new OculusTouchUserInput(UserInput.Controller.Right, OculusTouchUserInput.TouchButton.SideTrigger);
            defaultRightGrabberButton.AddUserInput<OculusTouchUserInput>(right1);
            ViveControllerUserInput right2 = new ViveControllerUserInput(UserInput.Controller.Right, ViveControllerUserInput.ViveButton.SideGrippers);
            defaultRightGrabberButton.AddUserInput<ViveControllerUserInput>(right2);
            return defaultRightGrabberButton;
        }

        /// <summary>
        /// Looks the button up by its fixed name in the input module's managed list on every read.
        /// The built-in default is added only when no button has that name, so a button already
        /// registered under the name is used instead. Needs the input module instance to exist.
        /// </summary>
        public VirtualButton LeftGrabberButton
        {
            get
            {
                VirtualButton leftGrabberButton = JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance.ManagedVirtualButtons.FirstOrDefault(b => b.Name == "Left Grabber (Built-In)");
                if (leftGrabberButton == null)
                {
                    leftGrabberButton = getDefaultLeftGrabberButton();
                    JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance.ManagedVirtualButtons.Add(leftGrabberButton);
                }
                return leftGrabberButton;
            }
        }

        public VirtualButton RightGrabberButton
        {
            get
            {
                VirtualButton rightGrabberButton = JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance.ManagedVirtualButtons.FirstOrDefault(b => b.Name == "Right Grabber (Built-In)");
                if (rightGrabberButton == null)
                {
                    rightGrabberButton = getDefaultRightGrabberButton();
                    JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance.ManagedVirtualButtons.Add(rightGrabberButton);
                }
                return rightGrabberButton;
            }
        }

        /// <summary>
        /// Callbacks are registered only when the input module exists. Without it the flags stay
        /// false and Update stays in None.
        /// </summary>
        void Start()
        {
            if (JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance != null)
            {
                LeftGrabberButton.GetCallbackEventForButtonState(VirtualButton.ButtonState.OnPress).Register(new GenericDelegate(LeftGrabberClick));
                LeftGrabberButton.GetCallbackEventForButtonState(VirtualButton.ButtonState.OnRelease).Register(new GenericDelegate(LeftGrabberUnclick));
                RightGrabberButton.GetCallbackEventForButtonState(VirtualButton.ButtonState.OnPress).Register(new GenericDelegate(RightGrabberClick));
                RightGrabberButton.GetCallbackEventForButtonState(VirtualButton.ButtonState.OnRelease).Register(new GenericDelegate(RightGrabberUnclick));
            }
        }

        /// <summary>
        /// If the target carries a creator container, it is told to take control. The actual motion
        /// starts on the next Update, once the flag is seen.
        /// </summary>
        private void LeftGrabberClick()
        {
            JalvirelCreatorContainer creatorComponent = GrabbedTransform.GetComponent<JalvirelCreatorContainer>();
            if (creatorComponent != null)
            {
                creatorComponent.TakeControl();
            }

            LeftGrabberDown = true;
        }
        /// <summary>
        /// Only clears the flag. Update notices the change and then either drops to one-hand mode
        /// with a new baseline or goes idle.
        /// </summary>
        private void LeftGrabberUnclick()
        {
            LeftGrabberDown = false;
        }
        private void RightGrabberClick()
        {
            JalvirelCreatorContainer creatorComponent = GrabbedTransform.GetComponent<JalvirelCreatorContainer>();
            if (creatorComponent != null)
            {
                creatorComponent.TakeControl();
            }

            RightGrabberDown = true;
        }
        private void RightGrabberUnclick()
        {
            RightGrabberDown = false;
        }

        void Update()
        {
            if (LeftGrabberDown && RightGrabberDown)
            {
                if (CurrentGrabberState != GrabberState.BothGrabbing)
                {
                    CurrentGrabberState = GrabberState.BothGrabbing;
                    // Entering two-hand mode snapshots the pivot, pose and starting hand spacing,
                    // so every later frame is measured against this moment.
                    GrabberPivot = GrabbedTransform.GetBoundsOfObjectAndChildren().center;
                    originalGrabbedTransformPosition = GrabbedTransform.position;
                    originalGrabbedTransformRotation = GrabbedTransform.rotation;
                    originalGrabbedTransformScale = GrabbedTransform.localScale;
                    grabberDistance = Vector3.Distance(LeftGrabber.position, RightGrabber.position);
                    originalGrabberDistance = grabberDistance;
                    lastGrabberDistance = grabberDistance;
                }
                // Scale grows linearly with how much farther apart the hands are than at the
                // start, and the same amount is added to each axis. For example, with
                // ScaleSensitivity 3, a start spacing of 0.5 and a current spacing of 0.6,
                // scaleFactor is 0.3. An original scale of (1, 2, 1) then becomes (1.3, 2.3, 1.3),
                // so the per-axis ratio passed on is (1.3, 1.15, 1.3). Hands closer than at the
                // start give a negative factor and shrink the object.
                grabberDistance = Vector3.Distance(LeftGrabber.position, RightGrabber.position);

                float deltaMagnitude = grabberDistance - originalGrabberDistance;

                float scaleFactor = deltaMagnitude * ScaleSensitivity;

                Vector3 newScale = originalGrabbedTransformScale + Vector3.one * scaleFactor;
                Vector3 newScaleFactor = new Vector3(newScale.x / originalGrabbedTransformScale.x, newScale.y / originalGrabbedTransformScale.y, newScale.z / originalGrabbedTransformScale.z);

                // The scratch transform is reset to the recorded pose every frame, so the pivot
                // scaling is applied once to the original and is not compounded onto last frame's
                // result. Only scale and position are copied back to the target.
                TempTransform.position = originalGrabbedTransformPosition;
                TempTransform.rotation = originalGrabbedTransformRotation;
                TempTransform.localScale = originalGrabbedTransformScale;
                Utils.ScaleAroundPivot(ref tempTransform, GrabberPivot, newScaleFactor);
                GrabbedTransform.localScale = TempTransform.localScale;
                GrabbedTransform.position = TempTransform.position;
            }
            else if (LeftGrabberDown)
            {
                // Entering left-hand mode records the target's world position and the hand's
                // position as the zero point for displacement.
                if (CurrentGrabberState != GrabberState.LeftGrabbing)
                {
                    CurrentGrabberState = GrabberState.LeftGrabbing;
                    originalGrabbedTransformPosition = GrabbedTransform.position;
                    originalGrabbedTransformScale = GrabbedTransform.localScale;
                    grabberPosition = LeftGrabber.position;
                    originalGrabberPosition = grabberPosition;
                    lastLeftGrabberPosition = LeftGrabber.position;
                }
                grabberPosition = LeftGrabber.position;

                // This is the displacement since the grab began, amplified by PositionSensitivity.
                // With sensitivity 3, moving the hand 0.1 to the right moves the object 0.3 from
                // where it was at the start.
                Vector3 deltaPosition = grabberPosition - originalGrabberPosition;

                // The original is recorded as a world position and applied to the world position,
                // so a parent that is moved, rotated or scaled does not offset it.
                GrabbedTransform.position = originalGrabbedTransformPosition + deltaPosition * PositionSensitivity;
            }
            else if (RightGrabberDown)
            {
                // Reached only while the left flag is false, because the two-hand and left-hand
                // branches are tested first. Otherwise it works like left-hand mode, following the
                // right controller.
                if (CurrentGrabberState != GrabberState.RightGrabbing)
                {
                    CurrentGrabberState = GrabberState.RightGrabbing;
                    originalGrabbedTransformPosition = GrabbedTransform.position;
                    originalGrabbedTransformScale = GrabbedTransform.localScale;
                    grabberPosition = RightGrabber.position;
                    originalGrabberPosition = grabberPosition;
                    lastRightGrabberPosition = RightGrabber.position;
                }
                grabberPosition = RightGrabber.position;
                Vector3 deltaPosition = grabberPosition - originalGrabberPosition;
                lastRightGrabberPosition = RightGrabber.position;

                GrabbedTransform.position = originalGrabbedTransformPosition + deltaPosition * PositionSensitivity;
            }
            else
            {
                // With neither flag set nothing is moved. The next grab records a new baseline
                // because the state will differ.
                CurrentGrabberState = GrabberState.None;
            }
        }
    }
}
