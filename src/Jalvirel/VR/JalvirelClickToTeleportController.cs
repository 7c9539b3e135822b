/*
 * Shows a cursor and a parabolic arc where a VR controller points while its teleport button is
 * held, and moves the player there when the button is released. OnEnable creates one cursor and
 * one arc per hand from the prefabs. It then registers WhileButtonIsPressed for the Pressed state
 * and OnClick for the OnRelease state of the left and right teleport buttons. Those buttons are
 * looked up by name in the virtual button input module and added there if missing, and OnDisable
 * unregisters the same handlers. Both handlers read the hand's current pointer raycast from the
 * controller input module and check it with CheckIfValid, which accepts only hits on FloorLayer
 * nearer than MaxTeleportDistance. On a valid release the indicators are hidden, the optional
 * sound and the simultaneous actions run, and teleportAction jumps to the hit point, shifted so
 * that the camera rather than the player root lands above it.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace Jalvirel.VR
{
    /// <summary>
    /// Click to Teleport controller.
    /// Uses JalvirelActions to trigger the jump and any other actions set.
    /// </summary>
    public class JalvirelClickToTeleportController : JalvirelModule
    {

        /// <summary>
        /// Set in Awake to the controller that woke most recently.
        /// </summary>
        public static JalvirelClickToTeleportController Instance;
        public GameObject CursorPrefab;
        public GameObject ArcPrefab;

        /// <summary>
        /// Per-hand cursor instances made from CursorPrefab in OnEnable; they stay null until
        /// OnEnable gets past the input module check.
        /// </summary>
        private Transform leftCursor;
        private Transform rightCursor;

        /// <summary>
        /// Per-hand arcs; either can stay null when ArcPrefab fails to instantiate, so every use
        /// checks for null first.
        /// </summary>
        private ParabolicLaser leftArc;
        private ParabolicLaser rightArc;

        public AudioClip audioClip;
        private JalvirelAction playAudioAction;
        /// <summary>
        /// Filled in by setupPlayAudioAction during Awake; OnClick plays it only if audioClip was
        /// assigned by then.
        /// </summary>
        private JalvirelAction.PlayAudio playAudioActionData = new JalvirelAction.PlayAudio();

        //Our jump action so we can set our collections of things to do (like start a transition animation, max time before the jump, etc).
        public JalvirelAction.JumpToTarget teleportAction = new JalvirelAction.JumpToTarget();
        /// <summary>
        /// Run in OnClick just before the jump; if they throw, the exception is logged and the jump
        /// still happens.
        /// </summary>
        public JalvirelActionCollection teleportSimultaneousActions = new JalvirelActionCollection();

        /// <summary>
        /// Compared with the raycast distance in CheckIfValid; a hit at exactly this distance is
        /// rejected.
        /// </summary>
        public float MaxTeleportDistance = 10;

		/// <summary>
		/// A single layer index, not a mask, that the hovered object must be on to count as a
		/// teleport surface.
		/// </summary>
		public int FloorLayer;

		/// <summary>
		/// Becomes true after Start runs or once OnEnable finds the input module; it decides
		/// whether a missing module disables the component or is skipped quietly.
		/// </summary>
		private bool isSetup;


		/// <summary>
		/// Binds the left Oculus Touch X/A button and the left Vive touchpad; the name has to match
		/// the lookup in LeftControllerTeleportButton.
		/// </summary>
		VirtualButton getDefaultLeftTeleportButton()
        {
            VirtualButton v = new VirtualButton("Left Teleport (Built-In)");
            OculusTouchUserInput oculusTouchInput = new OculusTouchUserInput(UserInput.Controller.Left, OculusTouchUserInput.TouchButton.XorA);
            ViveControllerUserInput viveInput = new ViveControllerUserInput(UserInput.Controller.Left, ViveControllerUserInput.ViveButton.Touchpad);
            v.AddUserInput(oculusTouchInput);
            v.AddUserInput(viveInput);

            return v;
        }

        VirtualButton getDefaultRightTeleportButton()
        {
            VirtualButton v = new VirtualButton("Right Teleport (Built-In)");
            OculusTouchUserInput oculusTouchInput = new OculusTouchUserInput(UserInput.Controller.Right, OculusTouchUserInput.TouchButton.XorA);
            ViveControllerUserInput viveInput = new ViveControllerUserInput(UserInput.Controller.Right, ViveControllerUserInput.ViveButton.Touchpad);
            v.AddUserInput(oculusTouchInput);
            v.AddUserInput(viveInput);

            return v;
        }

        /// <summary>
        /// Finds the left button by exact name in the input module's managed list and adds a
        /// default one the first time. Later reads therefore return the same object, so registering
        /// in OnEnable and unregistering in OnDisable act on one button. Requires
        /// JalvirelVirtualButtonInputModule.Instance to be set.
        /// </summary>
        public VirtualButton LeftControllerTeleportButton
        {
            get
            {
                VirtualButton b = JalvirelVirtualButtonInputModule.Instance.ManagedVirtualButtons.FirstOrDefault(v => v.Name == "Left Teleport (Built-In)");
                if (b == null)
                {
                    b = getDefaultLeftTeleportButton();
                    JalvirelVirtualButtonInputModule.Instance.ManagedVirtualButtons.Add(b);
                }
                return b;
            }
        }

        /// <summary>
        /// Same lookup and on-demand creation as the left button, keyed by the right-hand name.
        /// </summary>
        public VirtualButton RightControllerTeleportButton
        {
            get
            {
                VirtualButton b = JalvirelVirtualButtonInputModule.Instance.ManagedVirtualButtons.FirstOrDefault(v => v.Name == "Right Teleport (Built-In)");
                if (b == null)
                {
                    b = getDefaultRightTeleportButton();
                    JalvirelVirtualButtonInputModule.Instance.ManagedVirtualButtons.Add(b);
                }
                return b;
            }
        }

        /// <summary>
        /// Copies audioClip into a non-looping action that won't restart a clip already playing;
        /// assigning audioClip after Awake does not change it.
        /// </summary>
        private void setupPlayAudioAction()
        {
            playAudioActionData.audioClip = audioClip;
            playAudioActionData.loop = false;
            playAudioActionData.audioMode = JalvirelAction.PlayAudio.AudioMode.PlayIfNotAlreadyPlaying;
            playAudioAction = new JalvirelAction(playAudioActionData);
        }

        #region Monobehaviour Functions

        /// <summary>
        /// Result of the latest CheckIfValid call, whichever hand or handler made it.
        /// </summary>
        public bool currentTargetIsValidSurface
        {
            get;
            protected set;
        }

        public bool currentTargetIsValidLocation
        {
            get;
            protected set;
        }

        /// <summary>
        /// Layer of the object hovered at the latest check, or -1 when the ray hit nothing.
        /// </summary>
        public int playerLookingAtLayer
        {
            get;
            protected set;
        }

        /// <summary>
        /// Creates the cursor from the cursor prefab.
        /// </summary>
        /// <returns>A Tranform containing all the components of the Cursor.</returns>
        private Transform SetupCursor()
        {
            // Any failure is logged and null returned; OnEnable then disables the component.
            try
            {
                GameObject c = Instantiate(CursorPrefab);
                c.transform.SetParent(transform);
                c.SetActive(false);
                return c.GetComponent<Transform>();
            }
            catch (Exception e)
            {
                JalvirelDebug.LogException(e, "Couldn't create the Click-to-Teleport cursor", gameObject);
            }
            return null;
        }

        /// <summary>
        /// A failed arc is only a warning: the arc stays null and teleporting still works without
        /// it. Setup is called on the ParabolicLaser before it is handed back.
        /// </summary>
        private ParabolicLaser SetupIndicatorArc()
        {
            try
            {
                GameObject c = Instantiate(ArcPrefab);
                c.transform.SetParent(transform);
                c.SetActive(false);
                ParabolicLaser p = c.GetComponent<ParabolicLaser>();
                p.Setup();
                return p;
            }
            catch (Exception)
            {
                JalvirelDebug.LogWarning("Couldn't create the Click-to-Teleport arc", gameObject);
            }
            return null;
        }

        /// <summary>
        /// Unity runs Awake before the first OnEnable, so the audio action exists before any button
        /// callback can fire.
        /// </summary>
        private void Awake()
		{
			Instance = this;
			setupPlayAudioAction();
		}

		/// <summary>
		/// Unity calls OnEnable before Start. If the input module was missing then, isSetup is
		/// still false and OnEnable returned quietly, so this calls it once more; if the module is
		/// still missing, that second call warns and disables the component.
		/// </summary>
		public override void Start()
		{
			base.Start();
			if (!isSetup)
			{
				isSetup = true;
				OnEnable();
			}
		}

		public override void OnEnable()
        {

            // Before setup a missing module just returns so Start can retry; after setup it warns
            // and disables instead.
            if (JalvirelVRControllerInputModule.Instance == null)
            {
				if (isSetup)
				{
					Debug.LogWarning("The Controller Click to Teleport can't run without the " + typeof(JalvirelVRControllerInputModule).Name + ".  Please go to the core systems and enable it.");
					enabled = false;
				}
                return;
            }
			isSetup = true;

            //Setup cursor pool via prefab
            leftCursor = SetupCursor();
            rightCursor = SetupCursor();
            if (leftCursor == null || rightCursor == null)
            {
                JalvirelDebug.LogError("Cursor is not set for " + typeof(JalvirelClickToTeleportController).Name + ".  " + typeof(JalvirelClickToTeleportController).Name + " will not work correctly.", gameObject);
                enabled = false;
                return;
            }

            leftArc = SetupIndicatorArc();
            rightArc = SetupIndicatorArc();

            leftCursor.gameObject.SetActive(false);
            rightCursor.gameObject.SetActive(false);

            // Pressed callbacks move the indicators while the button is held and OnRelease
            // triggers the jump. Both hands share these handlers, which tell the hands apart from
            // the input that fired.
            LeftControllerTeleportButton.GetCallbackEventForButtonState(VirtualButton.ButtonState.Pressed).Register(WhileButtonIsPressed);
            RightControllerTeleportButton.GetCallbackEventForButtonState(VirtualButton.ButtonState.Pressed).Register(WhileButtonIsPressed);
            LeftControllerTeleportButton.GetCallbackEventForButtonState(VirtualButton.ButtonState.OnRelease).Register(OnClick);
            RightControllerTeleportButton.GetCallbackEventForButtonState(VirtualButton.ButtonState.OnRelease).Register(OnClick);

		}

		/// <summary>
		/// Runs OnDisable to unregister the callbacks and hide the cursors, then destroys the
		/// cursor objects: Destroy in play mode, DestroyImmediate in the editor, where deferred
		/// destruction doesn't run.
		/// </summary>
		public override void OnDestroy()
        {
            OnDisable();
            if (leftCursor != null)
            {
                if (Application.isPlaying)
                {
                    Destroy(leftCursor.gameObject);
                }
                else
                {
                    DestroyImmediate(leftCursor.gameObject);
                }
            }
            if (rightCursor != null)
            {
                if (Application.isPlaying)
                {
                    Destroy(rightCursor.gameObject);
                }
                else
                {
                    DestroyImmediate(rightCursor.gameObject);
                }
            }
        }

        /// <summary>
        /// Reads the button properties, so the virtual button input module's Instance has to exist
        /// when this runs.
        /// </summary>
        public override void OnDisable()
        {
            LeftControllerTeleportButton.GetCallbackEventForButtonState(VirtualButton.ButtonState.Pressed).Unregister(WhileButtonIsPressed);
            RightControllerTeleportButton.GetCallbackEventForButtonState(VirtualButton.ButtonState.Pressed).Unregister(WhileButtonIsPressed);
            LeftControllerTeleportButton.GetCallbackEventForButtonState(VirtualButton.ButtonState.OnRelease).Unregister(OnClick);
            RightControllerTeleportButton.GetCallbackEventForButtonState(VirtualButton.ButtonState.OnRelease).Unregister(OnClick);
            if (leftCursor != null)
            {
                leftCursor.gameObject.SetActive(false);
            }
            if (rightCursor != null)
            {
                rightCursor.gameObject.SetActive(false);
            }
        }

        #endregion

        /// <summary>
        /// Callback while button is pressed.
        /// </summary>
        /// <param name="button">Button.</param>
        private void WhileButtonIsPressed(VirtualButton button)
        {
            if (JalvirelVRControllerInputModule.Instance == null)
            {
                JalvirelDebug.LogWarning("The " + typeof(JalvirelClickToTeleportController).Name + " relies on the " + typeof(JalvirelVRControllerInputModule).Name + ", which is not set up.");
                return;
            }

            // Each pressed input that is an IVRController is mapped to its hand's pointer data,
            // cursor and arc.
            foreach (UserInput i in button.GetUserInputsByState(VirtualButton.ButtonState.Pressed))
            {
                if (!(i is IVRController))
                {
                    continue;
                }
                UserInput.Controller controller = (i as IVRController).Controller;
                bool left = controller == UserInput.Controller.Left;
                JalvirelVRControllerData controllerData = left ? JalvirelVRControllerInputModule.Instance.LeftHandController : JalvirelVRControllerInputModule.Instance.RightHandController;
                JalvirelEventData eventData = controllerData.EventData;
                GameObject hoveredObject = eventData.pointerCurrentRaycast.gameObject;

                Transform cursor = left ? leftCursor : rightCursor;
                ParabolicLaser laser = left ? leftArc : rightArc;

                // An invalid target hides this hand's indicators and returns from the whole
                // method, which also ends the loop.
                if (!CheckIfValid(hoveredObject, eventData))
                {
                    cursor.gameObject.SetActive(false);
                    if (laser != null)
                    {
                        laser.gameObject.SetActive(false);
                    }
                    return;
                }

                cursor.gameObject.SetActive(true);
                if (laser != null)
                {
                    laser.gameObject.SetActive(true);
                }
                // The cursor sits on the hit point and is turned to face along the surface normal.
                cursor.position = eventData.pointerCurrentRaycast.worldPosition;
                Vector3 normal = eventData.pointerCurrentRaycast.worldNormal;
                // A zero normal gives LookRotation no direction, so the cursor is turned to face
                // the camera instead.
                if (normal == Vector3.zero)
                {
                    //due to an annoying quirk in a few libraries
                    normal = (JalvirelPlayerManager.MainCameraTrans.position - cursor.position).normalized;
                }

                cursor.rotation = Quaternion.LookRotation(normal);
                if (laser != null)
                {
                    // The arc is drawn from the controller's transform to the hit point.
                    laser.ShowFor(controllerData.Transform.position, eventData.pointerCurrentRaycast.worldPosition);
                }
            }
        }

        /// <summary>
        /// Callback when button is clicked.
        /// </summary>
        /// <param name="button">Button.</param>
        private void OnClick(VirtualButton button)
        {
            if (JalvirelVRControllerInputModule.Instance == null)
            {
                JalvirelDebug.LogWarning("The " + typeof(JalvirelClickToTeleportController).Name + " relies on the " + typeof(JalvirelVRControllerInputModule).Name + ", which is not set up.");
                return;
            }
            // The input that was released is searched for among inputs in state None; the first
            // IVRController found decides which hand's raycast is used.
            UserInput input = button.GetUserInputsByState(VirtualButton.ButtonState.None).FirstOrDefault(i => i is IVRController);
            if (input == null)
            {
                return;
            }

            UserInput.Controller controller = (input as IVRController).Controller;
            bool left = controller == UserInput.Controller.Left;
            JalvirelVRControllerData controllerData = left ? JalvirelVRControllerInputModule.Instance.LeftHandController : JalvirelVRControllerInputModule.Instance.RightHandController;
            JalvirelEventData eventData = controllerData.EventData;
            GameObject hoveredObject = eventData.pointerCurrentRaycast.gameObject;

            if (!CheckIfValid(hoveredObject, eventData))
            {
                return;
            }

            // Worked example: hit (5,0,5), camera (1,1.7,0.5), player root (0,0,0) gives
            // correction (1,0,0.5) and target (4,0,4.5). With the root placed at the target, the
            // camera ends up at (5,1.7,5), over the hit point.
            Vector3 target = eventData.pointerCurrentRaycast.worldPosition;
            Vector3 correction = JalvirelPlayerManager.MainCameraTrans.position - JalvirelPlayerManager.Player.transform.position;
            // Only the horizontal offset is removed, so the target keeps the floor height of the
            // hit.
            correction.y = 0;
            target -= correction;

            // Errors while hiding indicators, playing audio or running the extra actions are
            // logged and don't stop the jump below.
            try
            {
                leftCursor.gameObject.SetActive(false);
                rightCursor.gameObject.SetActive(false);
                if (leftArc != null)
                {
                    leftArc.gameObject.SetActive(false);
                }
                if (rightArc != null)
                {
                    rightArc.gameObject.SetActive(false);
                }

                if (playAudioActionData.audioClip != null)
                {
                    playAudioActionData.PerformAction();
                }

                teleportSimultaneousActions.PerformActions();
            }
            catch (Exception e)
            {
                JalvirelDebug.LogException(e, "Error when trying to run pre-teleport actions", gameObject);
            }

			teleportAction.jumpTargetPosition = target;
            // OnJumpFinished is passed as the completion callback; its body is empty.
            teleportAction.PerformAction(new GenericCallbackHolder(OnJumpFinished));
        }

		void OnJumpFinished()
		{

		}

		private bool isValidLayer(int layer)
        {

            return layer == FloorLayer;
        }

        /// <summary>
        /// Checks if the hovered target is a valid teleport location.
        /// </summary>
        /// <returns><c>true</c>, if if valid was checked, <c>false</c> otherwise.</returns>
        /// <param name="hoveredObject">Hovered object.</param>
        /// <param name="eventData">Event data.</param>
        private bool CheckIfValid(GameObject hoveredObject, JalvirelEventData eventData)
        {

            JalvirelDebug.LogVerbose("Hovered on " + hoveredObject + ", " + (hoveredObject == null ? "null" : hoveredObject.layer.ToString()));

            // A null hover, a different layer or a hit too far away each make this false.
            currentTargetIsValidSurface = hoveredObject != null && isValidLayer(hoveredObject.layer) && eventData.pointerCurrentRaycast.distance < MaxTeleportDistance;
            playerLookingAtLayer = hoveredObject != null ? hoveredObject.layer : -1;

            return currentTargetIsValidSurface;
        }

    }
}
