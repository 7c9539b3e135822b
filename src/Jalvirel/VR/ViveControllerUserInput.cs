/*
 * Maps a Vive controller's SteamVR state to a virtual button state, either from one physical
 * button or from a touchpad gesture matched by finger position or swipe direction. Update reads
 * the left or right controller held by the JalvirelVRControllerInputModule instance, skips packets
 * it has already seen, and hands the state to the button or touchpad routine, storing the result
 * in State. Between calls, the touchpad routine keeps the finger position, the time, the swipe
 * start and a smoothed velocity, which GetTouchPadTouchPosition and
 * GetTouchPadSmoothedSwipeVelocity report. Equality compares controller, mode and the button or
 * gesture target, applying gesture tolerances.
 */
using UnityEngine;

namespace Jalvirel.VR
{
    public class ViveControllerUserInput : UserInput, IVRController, System.IEquatable<ViveControllerUserInput>
    {
        /// <summary>
        /// SteamVR mask values, ANDed against the pressed and touched masks of the controller
        /// state; they are reached only through GetSteamSDKValueForButton.
        /// </summary>
        private enum ButtonValueInSteamVRSDK: ulong
        {
            TopMenu = 2ul,
            Touchpad = 4294967296ul,
            SideGrippers = 4ul,
            BottomTrigger = 8589934592ul
        }
        /// <summary>
        /// The SteamVR value for a button is chosen by exact match, so GetSteamSDKValueForButton
        /// throws for any value outside these five, including OR-ed combinations.
        /// </summary>
        public enum ViveButton
        {
            TopMenu = 1,
            Touchpad = 2,
            SideGrippers = 4,
            BottomTrigger = 8,
            None = 0
        }

        /// <summary>
        /// This determines whether the control's state is dependent on physical touchpad press/touch, or if they were influenced using position/movement gestures
        /// </summary>
        public enum ViveMode
        {
            Button,
            TouchpadGesture
        }

        public ViveMode Mode = ViveMode.Button;

        public ViveButton Button = ViveButton.None;

        /// <summary>
        /// Selects which module controller ControllerData reads; any value other than Left selects
        /// the right-hand controller.
        /// </summary>
        public UserInput.Controller AppliesToController = Controller.Left;

        public ViveControllerUserInput()
        {
        }

        /// <summary>
        /// Sets up the user input for a button press
        /// </summary>
        /// <param name="ForController"></param>
        /// <param name="Button"></param>
        public ViveControllerUserInput(UserInput.Controller ForController, ViveButton Button)
        {
            // With ViveButton.None, Update returns null without reading the device.
            AppliesToController = ForController;

            this.Button = Button;
            Mode = ViveMode.Button;
        }

        /// <summary>
        /// Sets up the user input for a touchpad position gesture
        /// </summary>
        /// <param name="ForController"></param>
        /// <param name="PressGesture"></param>
        public ViveControllerUserInput(UserInput.Controller ForController, PressData PressGesture)
        {
            AppliesToController = ForController;
            Mode = ViveMode.TouchpadGesture;
            GestureType = TouchpadGestureType.Position;
            PressGestureData = PressGesture;
        }

        /// <summary>
        /// Sets up the user input for a touchpad swipe gesture
        /// </summary>
        /// <param name="ForController"></param>
        /// <param name="SwipeGesture"></param>
        public ViveControllerUserInput(UserInput.Controller ForController, SwipeData SwipeGesture)
        {
            AppliesToController = ForController;
            Mode = ViveMode.TouchpadGesture;
            GestureType = TouchpadGestureType.Movement;
            SwipeGestureData = SwipeGesture;
        }

        public Controller Controller { get { return AppliesToController; } }

        /// <summary>
        /// Returns the analog strength of the bottom trigger, or 0 if it fails
        /// </summary>
        /// <returns></returns>
        public float GetTriggerPressValue()
        {
            // Checked here because ControllerData dereferences the instance. A missing module, a
            // missing device and a released trigger all return 0, so callers cannot tell them
            // apart.
            if (JalvirelVRControllerInputModule.Instance == null)
                return 0.0f;

            JalvirelViveControllerData controllerData = ControllerData;

            if (controllerData == null || controllerData.Device == null)
                return 0.0f;

            var state = controllerData.Device.GetState();

            // This is the same axis updatePhysicalButtonState compares with the press and touch
            // fractions for BottomTrigger; it is read fresh on each call, whatever the Mode and
            // whether or not Update ran.
            return state.rAxis1.x;
        }

        /// <summary>
        /// Returns the x and y coordinates of the finger on the touchpad. If the finger is not touching the touchpad, null is returned.
        /// </summary>
        /// <returns></returns>
        public Vector2? GetTouchPadTouchPosition()
        {
            // Values come from the last Update that saw a new packet, not from the device, so they
            // go stale if Update is not called.
            if (Mode == ViveMode.Button)
            {
                JalvirelDebug.LogWarning("Touchpad information is not update when the " + typeof(ViveControllerUserInput).Name + " is in " + ViveMode.Button + " mode.");
                return null;
            }

            // Null also covers a lifted finger: currentTouchpadFingerPos keeps its last value but
            // is hidden once isTouchingTouchpad turns false.
            if (isTouchingTouchpad)
                return currentTouchpadFingerPos;
            else
                return null;
        }

        /// <summary>
        /// Will return the smoothed output of (change in position)/(change in time).
        /// This should only be used to get the velocity of the finger while swiping and not used outside of this context.
        /// While in 'TouchpadGesture' mode, <see cref="ViveControllerUserInput.Update"/> should be called, so this function can update accordingly.
        /// </summary>
        /// <returns></returns>
        public Vector2? GetTouchPadSmoothedSwipeVelocity()
        {
            if (Mode == ViveMode.Button)
            {
                JalvirelDebug.LogWarning("Touchpad information is not update when the " + typeof(ViveControllerUserInput).Name + " is in " + ViveMode.Button + " mode.");
                return null;
            }

            // The units are touchpad coordinates per second of Time.time, and the value is zero on
            // the first packet of each touch.
            if (isTouchingTouchpad)
                return smoothedSwipeVelocity;
            else
                return null;
        }

        #region TOUCHPAD GESTURES

        public struct PressData
        {
            public Vector2 position;
            public float allowedTolerance;

            /// <summary>
            /// allowedTolerance is a radius in touchpad coordinates around position; a finger
            /// strictly inside it matches.
            /// </summary>
            public PressData(Vector2 position, float allowedTolerance = 0.3f)
            {
                this.position = position;
                this.allowedTolerance = allowedTolerance;
            }
        }

        public struct SwipeData
        {
            public Vector2 swipeDirection;
            public float allowedToleranceDeg;
            public float minDistanceForSwipe;

            /// <summary>
            /// Only the angle of swipeDirection is used, so its length is ignored;
            /// minDistanceForSwipe is measured from where the touch began.
            /// </summary>
            public SwipeData(Vector2 swipeDirection, float allowedToleranceDeg = 45.0f, float minDistanceForSwipe = 0.5f)
            {
                this.swipeDirection = swipeDirection;
                this.allowedToleranceDeg = allowedToleranceDeg;
                this.minDistanceForSwipe = minDistanceForSwipe;
            }
        }

        public enum TouchpadGestureType
        {
            None,
            Position,
            Movement
        }

        /// <summary>
        /// Set by the gesture constructors; if it is left as None in TouchpadGesture mode, Update
        /// returns null.
        /// </summary>
        public TouchpadGestureType GestureType = TouchpadGestureType.None;
        bool isTouchingTouchpad = false;

        public PressData PressGestureData = new PressData(Vector2.zero, 0.3f);
        public SwipeData SwipeGestureData = new SwipeData(Vector2.up, 45.0f, 0.5f);

        /// <summary>
        /// The finger position on the first packet of a touch in Movement mode; the swipe vector is
        /// measured from here.
        /// </summary>
        Vector2 startSwipePos;

        Vector2 currentTouchpadFingerPos;
        float currentTouchpadTime;

        Vector2 smoothedSwipeVelocity;

        #endregion

        /// <summary>
        /// Packet number of the last state processed, so repeated Update calls on an unchanged
        /// state do nothing.
        /// </summary>
        uint lastPacketNum = 0;

        public JalvirelViveControllerData ControllerData
        {
            get
            {
                // The module instance is read here without a null check, so this throws when
                // JalvirelVRControllerInputModule.Instance is null. Update checks for that first.
                return (AppliesToController == Controller.Left) ? JalvirelVRControllerInputModule.Instance.LeftHandController as JalvirelViveControllerData : JalvirelVRControllerInputModule.Instance.RightHandController as JalvirelViveControllerData;
            }
        }

        #region Updating/Input

        /// <summary>
        /// Returns null for a missing module, an unset button or gesture, a missing device, or an
        /// unchanged packet; in those cases State keeps its previous value.
        /// </summary>
        public override VirtualButton.ButtonState? Update()
        {
            if (JalvirelVRControllerInputModule.Instance == null)
            {
                JalvirelDebug.LogWarning("Attempting to update button state for '" + parentButtonName + "': " + typeof(JalvirelVRControllerInputModule).Name + " hasn't been set up");
                return null;
            }

            if ((Mode == ViveMode.Button && Button == ViveButton.None) || (Mode == ViveMode.TouchpadGesture && GestureType == TouchpadGestureType.None))
                return null;

            var controllerData = ControllerData;

            if (controllerData == null || controllerData.Device == null)
                return null;

            var state = controllerData.Device.GetState();

            if (lastPacketNum == state.unPacketNum)
                return null;

            lastPacketNum = state.unPacketNum;

            if (Mode == ViveMode.Button)
                State = updatePhysicalButtonState(state);
            else
                State = updatePhysicalTouchpadState(state);

            return State;
        }

        VirtualButton.ButtonState updatePhysicalButtonState(Valve.VR.VRControllerState_t controllerState)
        {
            if (Button == ViveButton.BottomTrigger)
            {
                // The trigger is analog, and press is tested before touch, so a value above both
                // fractions gives Pressed.
                if (controllerState.rAxis1.x > fractionToBeConsideredPress)
                    return VirtualButton.ButtonState.Pressed;
                else if (controllerState.rAxis1.x > fractionToBeConsideredTouch)
                    return VirtualButton.ButtonState.Touched;
                else
                    return VirtualButton.ButtonState.None;
            }

            // Pressed wins when both the pressed and touched masks contain the button.
            if (steamVRButtonMaskContains(controllerState.ulButtonPressed, GetSteamSDKValueForButton(Button)))
                return VirtualButton.ButtonState.Pressed;
            else if (steamVRButtonMaskContains(controllerState.ulButtonTouched, GetSteamSDKValueForButton(Button)))
                return VirtualButton.ButtonState.Touched;

            return VirtualButton.ButtonState.None;
        }

        VirtualButton.ButtonState updatePhysicalTouchpadState(Valve.VR.VRControllerState_t controllerState)
        {
            // Touch and press are read separately, and either one counts as contact.
            bool touching = steamVRButtonMaskContains(controllerState.ulButtonTouched, GetSteamSDKValueForButton(ViveButton.Touchpad));
            bool pressing = steamVRButtonMaskContains(controllerState.ulButtonPressed, GetSteamSDKValueForButton(ViveButton.Touchpad));
            
            isTouchingTouchpad = touching || pressing;

            // Lifting the finger stores None in State, so the next touch resets the velocity and,
            // in Movement mode, the swipe start.
            if (!isTouchingTouchpad)
                return VirtualButton.ButtonState.None;
            
            // Update the analog information regardless of whether an input mode like position or movement is used
            Vector2 lastFingerPos = currentTouchpadFingerPos;
            currentTouchpadFingerPos = new Vector2(controllerState.rAxis0.x, controllerState.rAxis0.y);

            // This won't be updated if the user first touches the touchpad
            if (State == VirtualButton.ButtonState.None)
                smoothedSwipeVelocity = Vector2.zero;
            else
                smoothedSwipeVelocity = (smoothedSwipeVelocity + (currentTouchpadFingerPos - lastFingerPos) / (Time.time - currentTouchpadTime)) / 2.0f;

            // The velocity averages the previous smoothed value with the newest displacement over
            // elapsed time. From zero, moving from (0,0) to (0.1,0) in 0.05 s gives an instant
            // (2,0) and a smoothed (1,0). The time stored here is the base for the next packet's
            // divisor.
            currentTouchpadTime = Time.time;

            if (GestureType == TouchpadGestureType.Position)
            {
                // With the default target (0,0) and tolerance 0.3, a finger at (0.1,0.2) is about
                // 0.224 away and matches, while one at (0.3,0) does not, because the test is
                // strict.
                float difference = Vector2.Distance(PressGestureData.position, currentTouchpadFingerPos);
                if (difference < PressGestureData.allowedTolerance)
                {
                    if (pressing)
                        return VirtualButton.ButtonState.Pressed;
                    else if (touching)
                        return VirtualButton.ButtonState.Touched;
                }
                // Contact outside the tolerance gives None, so sliding off the target releases the
                // button while the finger is still down.
                return VirtualButton.ButtonState.None;
            }
            else
            {
                // This assumes the user has pressed the button already, so we begin tracking the start of the swipe
                if (State == VirtualButton.ButtonState.None)
                {
                    // First contact only starts tracking and reports Touched, so a swipe cannot
                    // complete on the same packet.
                    startSwipePos = currentTouchpadFingerPos;
                    return VirtualButton.ButtonState.Touched;
                }

                // Example: a start of (0,-0.4) and a current (0,0.3) give (0,0.7), length 0.7 >
                // 0.5, at 90 degrees, which matches the default upward direction exactly.
                Vector2 currentVector = currentTouchpadFingerPos - startSwipePos;
                if (currentVector.magnitude > SwipeGestureData.minDistanceForSwipe)
                {
                    float angle = 180.0f * Mathf.Atan2(currentVector.y, currentVector.x) / Mathf.PI;
                    float desiredAngle = 180.0f * Mathf.Atan2(SwipeGestureData.swipeDirection.y, SwipeGestureData.swipeDirection.x) / Mathf.PI;

                    // DeltaAngle wraps around, so 170 and -170 degrees differ by 20, not 340.
                    if (Mathf.Abs(Mathf.DeltaAngle(angle, desiredAngle)) < SwipeGestureData.allowedToleranceDeg)
                        return VirtualButton.ButtonState.Pressed;
                }
            }

            // Falls back to the previous State: a short or off-angle movement keeps Touched, and
            // once Pressed the swipe stays Pressed until the finger lifts, even if it turns back.
            return State;
        }

        #endregion

        /// <summary>
        /// A nonzero AND means the mask contains the value; a value of 0, as returned for None,
        /// never matches.
        /// </summary>
        bool steamVRButtonMaskContains(ulong buttonMask, ulong buttonValue) { return ((buttonValue & buttonMask) == 0) ? false : true; }

        ulong GetSteamSDKValueForButton(ViveButton button)
        {
            switch (button)
            {
                default:
                    // Reached for any value not listed below, such as combined flags.
                    throw new System.Exception("Jalvirel: Unimplemented Vive Button value");

                case ViveButton.TopMenu: return (ulong)ButtonValueInSteamVRSDK.TopMenu;
                case ViveButton.Touchpad: return (ulong)ButtonValueInSteamVRSDK.Touchpad;
                case ViveButton.SideGrippers: return (ulong)ButtonValueInSteamVRSDK.SideGrippers;
                case ViveButton.BottomTrigger: return (ulong)ButtonValueInSteamVRSDK.BottomTrigger;

                case ViveButton.None: return 0;
            }
        }

        #region Equality Testing

        /// <summary>
        /// Objects of other types become null through as, and the typed overload reports them as
        /// unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as ViveControllerUserInput);
        }
        public override bool Equals(UserInput other)
        {
            return Equals(other as ViveControllerUserInput);
        }

        public bool Equals(ViveControllerUserInput other)
        {
            if (other == null)
                return false;

            // Mode is compared before the mode-specific fields, so a button input never equals a
            // gesture input.
            if (other.AppliesToController != AppliesToController || other.Mode != Mode)
                return false;

            // In Button mode the gesture data is ignored, even if set.
            if (Mode == ViveMode.Button)
                return other.Button == Button;
            else
            {
                // For two gestures of the same type, equality compares only their target position or their
                // direction, and each side's tolerance is enough on its own. Because of this the
                // relation is not transitive. Two TouchpadGesture inputs whose GestureType is None
                // are never equal.
                if (other.GestureType != GestureType)
                    return false;

                if (GestureType == TouchpadGestureType.Position)
                {
                    float difference = Vector2.Distance(other.PressGestureData.position, PressGestureData.position);
                    // Example: targets (0,0) with tolerance 0.3 and (0.25,0) with tolerance 0.1
                    // are 0.25 apart; that is below 0.3, so they are equal.
                    return difference < other.PressGestureData.allowedTolerance || difference < PressGestureData.allowedTolerance;
                }
                else if (GestureType == TouchpadGestureType.Movement)
                {
                    // Convert to an angle between -180 and 180
                    float difference = 180.0f * Mathf.Atan2(SwipeGestureData.swipeDirection.y, SwipeGestureData.swipeDirection.x) / Mathf.PI;
                    float otherDifference = 180.0f * Mathf.Atan2(other.SwipeGestureData.swipeDirection.y, other.SwipeGestureData.swipeDirection.x) / Mathf.PI;
                    // Example: up (0,1) is 90 degrees and right (1,0) is 0 degrees, a delta of 90,
                    // which fails the default 45-degree tolerance on both sides.
                    float deltaVector = Mathf.Abs(Mathf.DeltaAngle(difference, otherDifference));

                    return deltaVector < other.SwipeGestureData.allowedToleranceDeg || deltaVector < SwipeGestureData.allowedToleranceDeg;
                }
            }

            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Two nulls are equal and a null never equals a non-null; otherwise this defers to the
        /// tolerance-based Equals.
        /// </summary>
        public static bool operator ==(ViveControllerUserInput A, ViveControllerUserInput B)
        {
            if (ReferenceEquals(A, null))
                return ReferenceEquals(B, null);

            return A.Equals(B);
        }
        public static bool operator !=(ViveControllerUserInput A, ViveControllerUserInput B)
        {
            if (ReferenceEquals(A, null))
                return !ReferenceEquals(B, null);

            return !A.Equals(B);
        }

        #endregion
    }
}
