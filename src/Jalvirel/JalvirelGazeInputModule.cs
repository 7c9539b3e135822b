using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace Jalvirel
{
    /// <summary>
    /// This is our own GazeInputModule, which can handle gaze input without the user needing GazeInputModule (which has scripts that we don't support).
    /// Instead of GameObject.SendMessage, which is slow, it uses the Jalvirel delegation and the Unity's less-known ExecuteEvents to achieve the same result.
    /// This uses our own JalvirelEventData mock (inherited from unity EventData), which enables passing customEventData (like PlaneCalculated event, etc) - 
    /// this isn't strictly useful in our mono-camera case, however we want to maintain full compatibility with VR so we can easily re-use our scripts there.
    /// </summary>
    public class JalvirelGazeInputModule : JalvirelInputModule<JalvirelGazeInputModule>
    {
        [SerializeField]
        private RectTransform cursor;

        /// <summary>
        /// The cursor, which is shown when we are looking at something that can directly (dragged, clicked) or indirectly (receives events down the hierarchy chain)
        /// </summary>
        public RectTransform Cursor
        {
            get
            {
                // Rebuilt on demand if the cursor was never set up or was destroyed.
                if (cursor == null)
                {
                    SetupCursor();
                }
                return cursor;
            }
            set
            {
                cursor = value;
            }
        }

        [FormerlySerializedAs("secondaryIndicatorCursor")]
        public RectTransform secondaryCursor;
        public GameObject cursorPrefab;
        public GameObject secondaryCursorPrefab;

        private bool deselectWhenLookAway;

        public GenericDelegate<JalvirelGazeInputModule> OnModuleFinishedProcessing;

        [FormerlySerializedAs("useSecondaryIndicatorCursor")]
        public bool useSecondaryCursor = true;
        public string secondaryCursorTag = "Jalvirel Secondary Cursor";

        [SerializeField]
        bool _gazeToClick = true;
        public string submitButtonName = "Submit";

        protected override void Awake()
        {
            SetupCursor();
        }

        public void SetupCursor()
        {
            cursor = JalvirelInputManager.CreateCursor(cursorPrefab, transform, "Gaze Cursor");
            cursor.GetComponent<JalvirelHoverCursor>().SetGazeToClick(GazeToClick);
            SetupSecondaryCursor();
        }

        private void SetupSecondaryCursor()
        {
            // An assigned secondary cursor is kept; the primary cursor is recreated on every call.
            if (secondaryCursor != null)
                return;
            secondaryCursor = JalvirelInputManager.CreateCursor(secondaryCursorPrefab, transform, "Secondary Gaze Cursor");
        }
      
        public bool GazeToClick
        {
            get
            {
                return _gazeToClick;
            }
            set
            {
                _gazeToClick = value;
                // The setting is pushed to the cursor right away, or applied when SetupCursor
                // later creates it.
                if (cursor != null)
                {
                    cursor.GetComponent<JalvirelHoverCursor>().SetGazeToClick(_gazeToClick);
                }
            }
        }

        private JalvirelEventData lookData;
        private GameObject _currentLook;
        private GameObject currentLook { get { return _currentLook; } }


        /// <summary>
        /// This handles passing EnterExit event to GameObjects that are looked at or were looked at and sets the current look on JalvirelEventData
        /// </summary>
        private void UpdateCurrentLook()
        {
            // Exit and enter are both sent with the same lookData whenever the looked-at object
            // changes, including to or from nothing.
            if (lookData.pointerCurrentRaycast.gameObject != _currentLook)
            {
                JalvirelInputManager.Instance.SendInputEventToListeners<IPointerExitHandler>(lookData);

                JalvirelInputManager.Instance.SendInputEventToListeners<IPointerEnterHandler>(lookData);
            }

            _currentLook = lookData.pointerCurrentRaycast.gameObject;
        }

        public JalvirelEventData LookData
        {
            get { return lookData; }
        }

        /// <summary>
        /// Create an eventData which would be sent from clicking with the mouse in the center of the screen
        /// </summary>
        private void UpdateLookPointerEventData()
        {
            if (lookData == null)
            {
                lookData = new JalvirelEventData(eventSystem);
            }

            // The event data object is reused each frame and reset, so press and drag fields
            // carried across frames are those the reset leaves.
            lookData.Reset();

            var screenCenter = new Vector2();
            // Integer halves of the pixel size, so the gaze point is the screen centre rounded
            // down.
            screenCenter.x = JalvirelPlayerManager.MainCamera.pixelWidth / 2;
            screenCenter.y = JalvirelPlayerManager.MainCamera.pixelHeight / 2;

            lookData.delta = Vector2.zero;
            lookData.position = screenCenter; //Look at center
            lookData.scrollDelta = Vector2.zero;

            try
            {
                // Look for RaycastResults at the current gaze position
                eventSystem.RaycastAll(lookData, m_RaycastResultCache);
                //Returns the first valid RaycastResult. Said another way - it returns the closest to the camera that has a ray casted against it
                RaycastResult firstResult = FindFirstRaycast(m_RaycastResultCache);

                // This is to accommodate for a change from "Screen.worldPosition to a set angle" to "Actual world position of the object raycasted"
                // There might be a better way to do this? The problem with using Screen.wp to angle is that it doesn't account for the difference
                // between the camera's position and the raycaster's position.
                if (firstResult.module is UnityEngine.UI.GraphicRaycaster)
                {
                    // This scales the distance correctly for any raycaster.
                    var newScreenPoint = new Vector3(firstResult.screenPosition.x, firstResult.screenPosition.y, firstResult.distance);
                    var newWorldPosition = JalvirelPlayerManager.MainCamera.ScreenToWorldPoint(newScreenPoint);
                    firstResult.worldPosition = newWorldPosition;
                }

                lookData.pointerCurrentRaycast = firstResult;
           
                //Handle Entering and Exiting of objects
                UpdateCurrentLook();

                // This is where we actually 'press' down and start the drag based on if we look at an object with an input listener
                if (HasPointerDown())
                {
                    lookData.pointerPressRaycast = lookData.pointerCurrentRaycast;
                    lookData.pointerPress = lookData.pointerPressRaycast.gameObject;
                    lookData.pressPosition = lookData.position;
                    if (lookData.pointerPressRaycast.isValid)
                        lookData.previousPressRelativePosition = JalvirelPlayerManager.MainCamera.WorldToScreenPoint(lookData.pressWorldPosition.Value);
                    OnPointerDown(startDrag:true);
                }

                //This check handles the actual 'drag' methods
                if (HasPointerHold())
                {
                    //This check just ensures that we are actually 'pressing and holding'
                    if (lookData.pointerPressRaycast.isValid)
                    {
                        var newPos = JalvirelPlayerManager.MainCamera.WorldToScreenPoint(lookData.pressWorldPosition.Value);
                        //Must have a move of at least 1 pixel to enter the drag code
                        if (lookData.previousPressRelativePosition != newPos)
                        {
                            lookData.delta = newPos - lookData.previousPressRelativePosition;
                            lookData.dragging = true;
                            JalvirelInputManager.ExecuteHierarchyAndSendInputEventToListeners(lookData.pointerPress, lookData, ExecuteEvents.dragHandler);
                        }
                        //This is needed so that we don't spam with drag events only every time we are actually dragging!
                        lookData.previousPressRelativePosition = newPos;
                    }
                }

                // PointerUp; this is coming from a trigger release, so also update the clickTime
                if (HasPointerUp())
                {
                    OnPointerClick();
                    OnPointerUp();
                }
            }
            catch (Exception e)
            {
                JalvirelDebug.LogException(e, "Couldn't update the Gaze event data");
            }
            // Cleared even after an exception so stale hits never leak into the next frame.
            m_RaycastResultCache.Clear();

        }

        /// <summary>
        /// Provide an interface for starting custom fake Jalvirel click events : used by GazeInputModule to support the clickOnGaze flag
        /// </summary>
        public void FakeOnClick(GameObject target)
        {
            lookData.pointerPressRaycast = lookData.pointerCurrentRaycast;
            lookData.pointerPress = target;

            OnPointerDown(startDrag:false);
            OnPointerClick();
            OnPointerUp();
        }

        private void OnPointerDown(bool startDrag)
        {
            if (startDrag)
            {
                // The drag target is set before pointer down so handlers already see it.
                lookData.pointerDrag = lookData.pointerPress;
            }

            JalvirelInputManager.ExecuteHierarchyAndSendInputEventToListeners(lookData.pointerPress, lookData, ExecuteEvents.pointerDownHandler);

            if (lookData.pointerPress != null && startDrag)
            {
                JalvirelInputManager.ExecuteHierarchyAndSendInputEventToListeners(lookData.pointerPress, lookData, ExecuteEvents.beginDragHandler);
            }
        }

        private void OnPointerClick()
        {
            var time = Time.unscaledTime;

            // Repeated clicks on the same object within 0.3 seconds raise the click count;
            // anything else restarts it at 1.
            if (lookData.pointerPress == lookData.lastPress)
            {
                var diffTime = time - lookData.clickTime;
                if (diffTime < 0.3f)
                {
                    ++lookData.clickCount;
                }
                else
                {
                    lookData.clickCount = 1;
                }

                lookData.clickTime = time;
            }
            else
            {
                lookData.clickCount = 1;
            }

            JalvirelInputManager.ExecuteHierarchyAndSendInputEventToListeners(lookData.pointerPress, lookData, ExecuteEvents.pointerClickHandler);
        }

        private void OnPointerUp()
        {
            JalvirelInputManager.ExecuteHierarchyAndSendInputEventToListeners(lookData.pointerPress, lookData, ExecuteEvents.pointerUpHandler);

            // End drag is only sent when the press moved, and dragging is cleared so it is not
            // sent twice.
            if (lookData.pointerPress != null && lookData.dragging)
            {
                JalvirelInputManager.ExecuteHierarchyAndSendInputEventToListeners(lookData.pointerPress, lookData, ExecuteEvents.endDragHandler);
                lookData.dragging = false;
            }
        }

        private void UpdateCursor()
        {
            if (cursor == null || lookData == null)
            {
                // Cursor is read through the property here, so a missing cursor is rebuilt before
                // being hidden.
                Cursor.gameObject.SetActive(false);
                return;
            }
            var eventReceiver = Utils.FindEventReceiverForGameObject<IPointerClickHandler>(lookData.pointerEnter);
            // The cursor receives the click callback only when gaze-to-click is on.
            Cursor.GetComponent<JalvirelHoverCursor>().ShowCursor(eventReceiver, GazeToClick ? FakeOnClick : (GenericDelegate<GameObject>)null);
           
            if (eventReceiver != null)
            {
                JalvirelInputManager.SetCursorPositionFromLookData(Cursor, lookData);
            }
            else
            {
                Cursor.gameObject.SetActive(false);
            }
            if (useSecondaryCursor && secondaryCursor != null)
            {
                // The secondary cursor only shows when the main cursor is hidden and the looked-at
                // object carries the secondary tag.
                if (Cursor.gameObject.activeSelf || !Utils.HasTag(LookData.pointerEnter, secondaryCursorTag, false))
                {
                    secondaryCursor.gameObject.SetActive(false);
                }
                else
                {
                    JalvirelInputManager.SetCursorPositionFromLookData(secondaryCursor, lookData);
                }
            }
        }

        public void ClearSelection()
        {
            if (eventSystem.currentSelectedGameObject)
            {
                eventSystem.SetSelectedGameObject(null);
            }
        }

        private void Select(GameObject go)
        {
            ClearSelection();

            // Only objects with a select handler up their hierarchy become selected; others just
            // clear the selection.
            if (ExecuteEvents.GetEventHandler<ISelectHandler>(go))
            {
                eventSystem.SetSelectedGameObject(go);
            }
        }

        #region Backward compat check methods
        //The following methods just ensure that it doesn't matter if the user is on older (4.3 and 4.5) or newer (4.6.*) Unity version, they'll still get the desired input behaviour

        /// <summary>
        /// Checks for PointerUp (the end of the gaze re-normalized for backward compat)
        /// </summary>
        private bool HasPointerUp()
        {
            return Input.GetMouseButtonUp(0) || Input.GetButtonUp(submitButtonName);
        }

        /// <summary>
        /// Checks for PointerDown (the start of the gaze re-normalized for backward compat)
        /// </summary>
        private bool HasPointerDown()
        {
            return Input.GetMouseButtonDown(0) || Input.GetButtonDown(submitButtonName);
        }

        /// <summary>
        /// Checks for PointerHold - is the gaze held (the period between PointerDown and PointerUp - re-normalized for backward compat)
        /// </summary>
        private bool HasPointerHold()
        {
            return Input.GetMouseButton(0) || Input.GetButton(submitButtonName);
        }
        #endregion

        /// <summary>
        /// Calls the IUpdateSelectedHandler method which ensures that objects receive events that they are currently 'selected'
        /// </summary>
        private bool SendUpdateEventToSelectedObject()
        {
            if (eventSystem.currentSelectedGameObject == null)
                return false;

            // data.used reports whether the selected object consumed the update.
            var data = GetBaseEventData();
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.updateSelectedHandler);
            return data.used;
        }

        /// <summary>
        /// This is used to process events for all our gaze stuff
        /// </summary>
        public override void Process()
        {
            //Prepare our raycasting system so it can know where to send stuff
            OnBeforeProcess(JalvirelPlayerManager.MainCamera);

            //First, update the data for each method - if user can use it's gaze to select objects (no particular event associated with that)
            SendUpdateEventToSelectedObject();

            //Send events for objects that user's mouse is over and are handled through its hierarchy
            UpdateLookPointerEventData();

            //Send events for gaze over (look at/click) stuff (pointer down, pointer up)
            if (deselectWhenLookAway && currentLook == null)
            {
                ClearSelection();
            }
            HandlePointerExitAndEnter(lookData, currentLook);

            //Update the Cursor position & state
            UpdateCursor();

            // Listeners run after all events and the cursor update, seeing this frame's final
            // state.
            OnAfterProcess();

            if (OnModuleFinishedProcessing != null)
            {
                OnModuleFinishedProcessing(this);
            }
        }
    }
}
