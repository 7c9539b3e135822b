using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Jalvirel.VR;

namespace Jalvirel.VR
{
    /// <summary>
    /// An object that we'll receive in events IGearVRPrevious/IGearVRNext/etc
    /// </summary>
    public class JalvirelGearVREventData : JalvirelCustomVREventData
    {
        public Vector3 fingerPosition;
        public SwipeDirection swipeDirection;

        public enum SwipeDirection
        {
            /// <summary>
            /// Values are not in direction order; Forward is 0 and Up is 2.
            /// </summary>
            None = -1,
            Up = 2,
            Forward = 0,
            Backward = 1,
            Down = 3,
        }
    }

    /// <summary>
    /// This works on Gear VR
    /// </summary>
    public class JalvirelGearVRInputModule : JalvirelInputModule<JalvirelGearVRInputModule>
    {
        /// <summary>
        /// In pixels of mouse position; the touchpad is read as the mouse.
        /// </summary>
        public float minimumSwipeDistance = 100f;
        //The data used for GearVR stuff (created as needed)
        JalvirelGearVREventData gearVRData;

        public JalvirelGearVREventData GearVRData
        {
            get { return gearVRData; }
        }

        //The position of the tap
        [SerializeField]
        Vector2 tapPos;
        public Vector2 TapPos
        {
            get { return tapPos; }
            set { tapPos = value; }
        }

        //This is the point at which we check whether a swipe occured
        [SerializeField]
        Vector2 tapOrigin = new Vector2(1280, 720);
        public Vector2 TapOrigin
        {
            get { return tapOrigin; }
        }

        //We need the general JalvirelEventData that will say that we care about GazeInputModule (raycast origin in this case) when the 'click' was being performed ('submit')
        //This way we can replicate the exact same behaviour as GearVR has (sends events to UI objects that user's gaze pointed at when the user 'clicked' with his VR).
        //
        //Keep in mind that it also has pointerEnter and similar properties so you can know what object is being hovered while you're performing the swipe right or left gesture.
        JalvirelEventData tapData;

        void UpdateData()
        {
            try
            {
                if (gearVRData == null)
                {
                    // Cached once; this relies on the same lookData object being reused across
                    // frames.
                    gearVRData = tapData.GetCustomVREventData<JalvirelGearVREventData>();
                }
                TapPos = gearVRData.fingerPosition = Input.mousePosition;
                // A swipe is only detected on release, using the release position.
                if(isSwipe(gearVRData.fingerPosition))
                {
                    float swipeDistX = Mathf.Abs(gearVRData.fingerPosition.x);
                    float swipeDistY = Mathf.Abs(gearVRData.fingerPosition.y);
                    var swipeDirection = JalvirelGearVREventData.SwipeDirection.None;
                    // Horizontal when the X offset from the origin exceeds the Y offset; ties
                    // count as vertical.
                    var horizontal = Mathf.Abs(swipeDistY - TapOrigin.y) < Mathf.Abs(swipeDistX - TapOrigin.x);
                    // Left of the origin is Forward and right is Backward; Up and Down follow Y,
                    // which grows upward in mouse coordinates.
                    if (swipeDistX < TapOrigin.x && horizontal)
                    {
                        swipeDirection = JalvirelGearVREventData.SwipeDirection.Forward;
                    }
                    if (swipeDistX > TapOrigin.x && horizontal)
                    {
                        swipeDirection = JalvirelGearVREventData.SwipeDirection.Backward;
                    }
                    if (swipeDistY > TapOrigin.y && !horizontal)
                    {
                        swipeDirection = JalvirelGearVREventData.SwipeDirection.Up;
                    }
                    if (swipeDistY < TapOrigin.y && !horizontal)
                    {
                        swipeDirection = JalvirelGearVREventData.SwipeDirection.Down;
                    }
                    gearVRData.swipeDirection = swipeDirection;
                    JalvirelInputManager.Instance.SendInputEventToListeners<IGearVRSwipe>(tapData);
                }

            }
            catch (Exception e)
            {
                JalvirelDebug.LogException(e, "Couldn't update the VR event data");
            }
        }

        private bool isSwipe(Vector3 fingerPosition)
        {
            return Input.GetMouseButtonUp(0) && movedFingerMinDistance(fingerPosition) ? true : false;
        }

        private bool movedFingerMinDistance(Vector3 fingerPosition)
        {
            // Either axis past the threshold counts; with 100 and origin (1280,720), a release at
            // (1150,720) is a swipe.
            return Mathf.Abs(fingerPosition.x - TapOrigin.x) > minimumSwipeDistance || Mathf.Abs(fingerPosition.y - TapOrigin.y) > minimumSwipeDistance ? true : false;
        }

        public override void Process()
        {
            // This module only adds swipe data to the gaze module's lookData, so it does nothing
            // without that module running.
            if (JalvirelInputModule<JalvirelGazeInputModule>.Instance == null || !JalvirelInputModule<JalvirelGazeInputModule>.Instance.enabled)
            {
                JalvirelDebug.LogWarning("The " + GetType().Name + " needs the " + typeof(JalvirelGazeInputModule).Name + " to be active in order to work properly.");
                return;
            }
            //Get the look data that has been previously calculated
            if (JalvirelInputModule<JalvirelGazeInputModule>.Instance.LookData != null)
            {
                tapData = JalvirelInputModule<JalvirelGazeInputModule>.Instance.LookData;
                if(tapData != null)
                {
                    // The Gear VR entry is added once and then reused by later frames.
                    if (!tapData.customVREventData.Any((data) => data is JalvirelGearVREventData))
                    {
                        tapData.customVREventData.Add(new JalvirelGearVREventData());
                    }
                    UpdateData();
                }
            }
        }
    }
}
