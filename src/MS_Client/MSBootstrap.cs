/*
 * Sets up the networked client once per run and feeds it input. Awake checks the scene settings
 * and makes sure an MSBridge object exists. Start runs only for the first valid bootstrap: it
 * publishes the scene list to MSClientConfiguration, waits for its Initialize coroutine, and hands
 * callbacks and settings to the MSControllerInterface on the same object. It then takes one of
 * three paths: VR controllers, headset only, or 2D. Local Jalvirel state changes are serialized
 * and sent out, and remote ones are applied back. VR button callbacks set one-shot flags that
 * GetButton reports once and clears, on top of gamepad and keyboard input.
 */
using UnityEngine;
using UnityEngine.VR;
using System.Collections;
using MS_Interfaces;
using static MS_Interfaces.MSInterfaceTypes;
using XInputDotNetPure;

namespace MS_Client
{
    public class MSBootstrap : MonoBehaviour
    {
        public delegate void RecenterViewDelegate();

        public string customerId;
        public VoiceMode voiceMode;
        public Camera standardCamera = null;
        bool forceNoVRInIDE = false;
        public MSSceneControllerStub sceneControllerPrefab;
        /// <summary>
        /// Start copies these into MSClientConfiguration.sceneDefinitions, adding
        /// sceneToLoadAfterLogin when no entry matches it.
        /// </summary>
        public MSSceneConfiguration[] sceneDefinitions;
        public MSSceneConfiguration sceneToLoadAfterLogin = null;

        /// <summary>
        /// Set in Start only after the configuration checks pass and no earlier bootstrap has
        /// filled MSClientConfiguration.sceneDefinitions; until then MSBridge.Update relays
        /// nothing.
        /// </summary>
        public static MSBootstrap instance = null;

        public bool useVRControllers = false;
        public MSOVRAvatarBridge remoteOVRAvatarPrefab;
        public bool disableAvatarNames = false;

        /// <summary>
        /// Result of the Awake check; Start stops early when it is false and leaves instance unset.
        /// </summary>
        bool configurationOK = false;

        void Awake()
        {
            if (transform.parent != null)
            {
                transform.SetParent(null);
            }

            // Fails when there are no scene definitions, or when a login scene is set but cannot
            // be loaded from the build; a null login scene passes as long as the list is
            // non-empty.
            if (sceneDefinitions == null || sceneDefinitions.Length == 0 || (sceneToLoadAfterLogin != null && Application.CanStreamedLevelBeLoaded(sceneToLoadAfterLogin.sceneName) == false))
            {
                Debug.LogError("Can't find scene to load after login is complete.  Make sure it is defined in \"Scene Definitions\" and that it is added to the build settings", gameObject);
            }
            else
            {
                configurationOK = true;
            }

            // MSBridge marks its own object to survive loads, so a bootstrap in a later scene
            // finds the existing one and does not add a second.
            MSBridge br = FindObjectOfType<MSBridge>();
            if (br == null)
            {
                GameObject br_obj = new GameObject("MSBridge");
                br_obj.AddComponent<MSBridge>();
            }
        }

        IEnumerator Start()
        {
            // MSClientConfiguration.sceneDefinitions is only filled further down, so a non-null
            // value means an earlier bootstrap already got that far; this one then exits without
            // touching instance or the controller.
            if (configurationOK == false || MSClientConfiguration.sceneDefinitions != null)
            {
                if (configurationOK == false)
                {
                    Debug.LogWarning("MSBootstrap configuration is invalid", gameObject);
                }
                else
                {
                    Debug.Log("IC Bootstrap already completed...");
                }
                yield break;
            }

            instance = this;

            // The login scene is appended only when no entry matches both its chatroomName and its
            // sceneName. Example: three definitions with none matching gives a four-slot array
            // with the login scene at index 3, while a match in any slot keeps the array at three.
            bool addOneMore = true;
            if (sceneToLoadAfterLogin != null)
            {
                for (int s = 0; s < sceneDefinitions.Length; ++s)
                {
                    if (sceneDefinitions[s].chatroomName == sceneToLoadAfterLogin.chatroomName
                        && sceneDefinitions[s].sceneName == sceneToLoadAfterLogin.sceneName)
                    {
                        addOneMore = false;
                    }
                }
            }
            else
            {
                addOneMore = false;
            }

            MSNetwork.DisableAvatarNames = disableAvatarNames;

            // The array is one longer than the definitions only when the login scene must be
            // appended; the copy loop then fills every slot but the last.
            int arrayCount = (addOneMore) ? sceneDefinitions.Length + 1 : sceneDefinitions.Length;
            MSSceneConfiguration[] newArray = new MSSceneConfiguration[arrayCount];
            for (int s = 0; s < sceneDefinitions.Length; ++s)
            {
                newArray[s] = sceneDefinitions[s];
            }
            if (addOneMore)
            {
                newArray[arrayCount - 1] = sceneToLoadAfterLogin;
            }
            
            MSClientConfiguration.sceneDefinitions = newArray;    
            bool vrEnabled = VRDevice.isPresent;
  
            if (Application.isEditor && forceNoVRInIDE)
            {
                vrEnabled = false;
            }

            // Waiting here means SetVREnabled and all the controller setup below run only after
            // Initialize has finished.
            yield return StartCoroutine(MSClientConfiguration.Initialize(gameObject));
            // SendMessage calls SetVREnabled on every component of this object that defines it,
            // and SetVRWarningDisplaying below reaches them the same way.
            gameObject.SendMessage("SetVREnabled", vrEnabled);

            Debug.Log("Register for jalvirel scene changes");
            Jalvirel.JalvirelSceneManager.Instance.RegisterForSceneChangedEvent(SceneChanged);

            MSControllerInterface cont = gameObject.GetComponent<MSControllerInterface>();
            // RemoteSceneChanged is how state received from other users reaches Jalvirel; GetAxis
            // and GetButton are handed over next as the controller's input source.
            cont.SetRemoteSceneChangedCallback(RemoteSceneChanged);
            cont.SetCustomerId(customerId);
            cont.SetInputAxisDelegate(GetAxis);
            cont.SetInputButtonDelegate(GetButton);
            cont.SetVoiceMode(voiceMode);
            cont.JumpToSceneOnLogin(sceneToLoadAfterLogin);
            if (remoteOVRAvatarPrefab)
            {
                cont.SetOVRRemoteAvatarPrefab(remoteOVRAvatarPrefab.gameObject);
            }

            if (sceneControllerPrefab != null)
            {
                cont.SetSceneController(sceneControllerPrefab);
            }



            // VR controller path: SetVREnabled is sent as true whatever VRDevice reported, the
            // platform is asked for the logged-in user (answered later in OnGetUser), and the
            // button callbacks are registered.
            if (useVRControllers)
            {
                Debug.Log("Using VR controllers");

                gameObject.SendMessage("SetVREnabled", true);

                // RoomScale copies useVRControllers, which is true on this path.
                cont.UseVRControllers = true;
                cont.RoomScale = useVRControllers;

                Oculus.Platform.Core.Initialize("YOUR_OCULUS_APP_ID");
                Oculus.Platform.Users.GetLoggedInUser().OnComplete(OnGetUser);
                SetupJalvirelVRControls();

            }
            else
            {
                // Headset-only path: the recenter delegate is handed over, and a warning is shown
                // for five seconds of Time.time, checked once per frame, before it is hidden.
                if (vrEnabled)
                {
                    Debug.Log("VR Enabled");
                    if (useVRControllers == false)
                    {
                        // Recentering goes to Unity's InputTracking.Recenter through the
                        // controller.
                        cont.SetRecenterDelegate(InputTracking.Recenter);
                    }

                    gameObject.SendMessage("SetVRWarningDisplaying", vrEnabled);

                    Debug.Log("VR Enabled, waiting for warning...");
                    float timerOver = Time.time + 5.0f;
                    while (Time.time < timerOver)
                    {
                        yield return 0;
                    }

                    Debug.Log("VR Warning dismissable...");
                    gameObject.SendMessage("SetVRWarningDisplaying", false);
                }
                else
                {
                    // Without a headset, the controller gets SetSceneButton2DMode, which switches
                    // the menu toggle button to HUD use.
                    Debug.LogWarning("No supported and active VR device detected, activating traditional FPC");
                    cont.Set2DModeDelegate(SetSceneButton2DMode);
                }
            }

            // Reached by all three paths, but not by the early exits at the top of Start.
            SetupSceneExit();
        }

        /// <summary>
        /// Adds a cleanup step to scene buttons that load another scene, and does nothing when the
        /// scene has no TourDispatcher. A button qualifies if any of its actions is a JumpToTarget
        /// of type LoadScene. It then gets a CallMethod action appended that sends scene_exit to
        /// the dispatcher's object.
        /// </summary>
        void SetupSceneExit()
        {
            var td = FindObjectOfType<TourDispatcher>();
            if (td == null)
            {
                return;
            }

            var sceneButtons = FindObjectsOfType<Jalvirel.JalvirelSceneButton>();
            foreach (Jalvirel.JalvirelSceneButton sceneButton in sceneButtons)
            {
                // Null buttons and buttons with no actions are skipped.
                if (sceneButton != null && sceneButton.actionCollection.Count > 0)
                {
                    bool needExit = false;
                    foreach (Jalvirel.JalvirelAction action in sceneButton.actionCollection)
                    {
                        if (action.IsType<Jalvirel.JalvirelAction.JumpToTarget>() == true)
                        {
                            if (action.jumpToTargetActionData.jumpType == Jalvirel.JalvirelAction.JumpToTarget.JumpType.LoadScene)
                            {
                                needExit = true;
                            }
                        }
                    }

                    if (needExit)
                    {
                        Debug.LogWarning("Add scene_exit to load scene button");
                        Jalvirel.JalvirelAction.CallMethod cleanupAction = new Jalvirel.JalvirelAction.CallMethod();
                        // The listener captures td, the dispatcher found in this call.
                        cleanupAction.m_OnAction.AddListener(()=>{
                            td.gameObject.SendMessage("scene_exit");
                        });
                        sceneButton.actionCollection.Add(cleanupAction);
                    }
                }
            }
        }

        /// <summary>
        /// Scene loads replace the Jalvirel objects, so buttons, the scene-change handler and VR
        /// controls are all set up again for the new scene.
        /// </summary>
        void OnLevelWasLoaded(int idx)
        {
            SetupSceneExit();

            Debug.Log("Re-register for jalvirel scene changes");
            Jalvirel.JalvirelSceneManager.Instance.RegisterForSceneChangedEvent(new Jalvirel.GenericDelegate<Jalvirel.Serialization.ItemState>(SceneChanged));
            SetupJalvirelVRControls();
        }

        /// <summary>
        /// Serializes a local Jalvirel state change and sends it, keyed by item guid, to other
        /// users. With no controller component the change is dropped.
        /// </summary>
        void SceneChanged(Jalvirel.Serialization.ItemState stateChange)
        {
            Jalvirel.Serialization.StateContainer stateContainer = new Jalvirel.Serialization.StateContainer(stateChange);

            MSControllerInterface cont = gameObject.GetComponent<MSControllerInterface>();
            if (cont != null)
            {
                cont.SendRemoteSceneChange(stateChange.guid, stateContainer.Serialize());
            }
        }

        void RemoteSceneChanged(string serializedChange)
        {
            Debug.Log("Received remote Jalvirel scene configuration at " + Time.time + ": " + serializedChange);

            // The JSON from another user is read back into a StateContainer, and a null result is
            // ignored.
            Jalvirel.Serialization.StateContainer change = JsonFx.Json.JsonReader.Deserialize<Jalvirel.Serialization.StateContainer>(serializedChange);
            if (change != null)
            {
                change.ApplyModificationBackToTarget();
            }
        }

        /// <summary>
        /// Called when the platform's logged-in-user request completes. The controller is given id
        /// 0 when the message or its data is null, so every call still passes an id on.
        /// </summary>
        private void OnGetUser(Oculus.Platform.Message<Oculus.Platform.Models.User> message)
        {
            ulong id = 0;
            if(message != null && message.Data != null)
            {
                Debug.Log("Got Oculus User ID: " + message.Data.ID);
                id = message.Data.ID;
            }

            MSControllerInterface cont = gameObject.GetComponent<MSControllerInterface>();
            cont.SetMyOculusUserId(id);
        }


        /// <summary>
        /// Does nothing unless VR controllers are on and the virtual button input module exists.
        /// Both laser flags start from laserStartsActive, and each laser toggle button passes its
        /// hand to ToggleLaserPointer on release. The PTT, avatar colour and auxiliary buttons are
        /// looked up by name and hooked up only when present; their callbacks just set the flags
        /// that GetButton reads.
        /// </summary>
        void SetupJalvirelVRControls()
        {
            if (useVRControllers && Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVirtualButtonInputModule>.Instance != null)
            {
                // When the lasers start active, both flags are true, so GetButton reports
                // LEFT_SHOULDER and B as pressed once each.
                toggleLaserPointer = toggleRightLaserPointer = Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVRControllerInputModule>.Instance.laserStartsActive;

                Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVRControllerInputModule>.Instance.LeftLaserPointerToggleButton.GetCallbackEventForButtonState(Jalvirel.VR.VirtualButton.ButtonState.OnRelease).Register(() =>
                {
                    ToggleLaserPointer(Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVRControllerInputModule>.Instance.LeftHandController);
                }, Jalvirel.Rendering.RenderPriority.Immediate);

                Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVRControllerInputModule>.Instance.RightLaserPointerToggleButton.GetCallbackEventForButtonState(Jalvirel.VR.VirtualButton.ButtonState.OnRelease).Register(() =>
                {
                    ToggleLaserPointer(Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVRControllerInputModule>.Instance.RightHandController);
                }, Jalvirel.Rendering.RenderPriority.Immediate);

                if (Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVirtualButtonInputModule>.Instance.GetVirtualButtonByName("IC PTT") != null)
                {
                    Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVirtualButtonInputModule>.Instance.GetVirtualButtonByName("IC PTT").GetCallbackEventForButtonState(Jalvirel.VR.VirtualButton.ButtonState.OnRelease).Register(TogglePTT, Jalvirel.Rendering.RenderPriority.Immediate);
                }

                if (Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVirtualButtonInputModule>.Instance.GetVirtualButtonByName("IC Increment Avatar Color") != null)
                {
                    Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVirtualButtonInputModule>.Instance.GetVirtualButtonByName("IC Increment Avatar Color").GetCallbackEventForButtonState(Jalvirel.VR.VirtualButton.ButtonState.OnRelease).Register(ToggleIncrementAvatar, Jalvirel.Rendering.RenderPriority.Immediate);
                }

                if (Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVirtualButtonInputModule>.Instance.GetVirtualButtonByName("IC Decrement Avatar Color") != null)
                {
                    Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVirtualButtonInputModule>.Instance.GetVirtualButtonByName("IC Decrement Avatar Color").GetCallbackEventForButtonState(Jalvirel.VR.VirtualButton.ButtonState.OnRelease).Register(ToggleDecrementAvatar, Jalvirel.Rendering.RenderPriority.Immediate);
                }

                if (Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVirtualButtonInputModule>.Instance.GetVirtualButtonByName("IC Auxiliary") != null)
                {
                    Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVirtualButtonInputModule>.Instance.GetVirtualButtonByName("IC Auxiliary").GetCallbackEventForButtonState(Jalvirel.VR.VirtualButton.ButtonState.OnRelease).Register(() =>
                    {
                        // The auxiliary button always passes the left hand, whichever controller
                        // pressed it.
                        ToggleAuxiliary(Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVRControllerInputModule>.Instance.LeftHandController);
                    }, Jalvirel.Rendering.RenderPriority.Immediate);
                }

                // The hands may not exist yet, so WaitForHand applies the initial laser state once
                // the left one appears.
                if (toggleLaserPointer == true)
                {
                    StartCoroutine(WaitForHand());
                }
            }
        }

        /// <summary>
        /// Polls once per frame, logging each time, until the left hand controller exists; the
        /// right hand is used only if it is already present by then.
        /// </summary>
        IEnumerator WaitForHand()
        {
            while (Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVRControllerInputModule>.Instance.LeftHandController == null)
            {
                Debug.Log("Still no hand at " + Time.time);
                yield return 0;
            }

            ToggleLaserPointer(Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVRControllerInputModule>.Instance.LeftHandController);

            if (Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVRControllerInputModule>.Instance.RightHandController != null)
            {
                ToggleLaserPointer(Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVRControllerInputModule>.Instance.RightHandController);
            }
        }


        /// <summary>
        /// One-shot flag pattern shared by the fields below: a VR callback sets the flag, and
        /// GetButton returns true on its next call for the matching button and clears it. Example:
        /// one release of the auxiliary button makes one GetButton(Buttons.Y) call true and later
        /// calls false.
        /// </summary>
        bool toggleAuxiliary = false;
        void ToggleAuxiliary(Jalvirel.VR.JalvirelVRControllerData value)
        {
            toggleAuxiliary = true;
            MSControllerInterface cont = gameObject.GetComponent<MSControllerInterface>();
            // The auxiliary button also hands the left controller's transform to the controller
            // interface.
            cont.SetHandControllerTransform(value.Transform);
        }


        bool toggleIncrementAvatarColor = false;
        void ToggleIncrementAvatar(Jalvirel.VR.VirtualButton value)
        {
            toggleIncrementAvatarColor = true;
        }


        bool toggleDecrementAvatarColor = false;
        void ToggleDecrementAvatar(Jalvirel.VR.VirtualButton value)
        {
            toggleDecrementAvatarColor = true;

        }

        bool toggleLaserPointer = false;
        bool toggleRightLaserPointer = false;
        /// <summary>
        /// Does nothing when the controller or the controller interface is missing. The left hand
        /// sets toggleLaserPointer and the left transform, and the right hand sets
        /// toggleRightLaserPointer and the right transform; any other Hand value changes nothing.
        /// </summary>
        void ToggleLaserPointer(Jalvirel.VR.JalvirelVRControllerData controller)
        {
            MSControllerInterface cont = gameObject.GetComponent<MSControllerInterface>();
            if (controller == null || cont == null)
            {
                return;
            }

            if (controller.Hand == Jalvirel.VR.JalvirelVRControllerEventData.Hand.Left)
            {
                toggleLaserPointer = true;
                cont.SetHandControllerTransform(controller.Transform);
            }
            else if (controller.Hand == Jalvirel.VR.JalvirelVRControllerEventData.Hand.Right)
            {
                toggleRightLaserPointer = true;
                cont.SetHandControllerTransformRight(controller.Transform);
            }

        }

        bool togglePushToTalk = false;
        void TogglePTT(Jalvirel.VR.VirtualButton button)
        {
            togglePushToTalk = true;
        }

        void SetSceneButton2DMode()
        {
            Debug.LogWarning("Set Toggle Button to 2D mode...");

            Transform buttonTransform = transform.Find("/Jalvirel Menu/Toggle Button");
            if (buttonTransform != null)
            {
                Debug.LogWarning("Set Toggle Button to 2D mode...");
                Jalvirel.JalvirelSceneButton sButton = buttonTransform.GetComponent<Jalvirel.JalvirelSceneButton>();
                sButton.IsHUD = true;
            }
            else
            {
                Debug.LogWarning("Can't find Toggle Button for 2D mode setting.");
            }
        }

        /// <summary>
        /// Reads player one's gamepad thumbsticks first and falls back to the keyboard only when
        /// the stick reads exactly zero, so any nonzero stick value wins. Only LEFT_STICK_Y (W/S or
        /// up/down) and RIGHT_STICK_X (A/D or left/right) have keyboard keys. Example: a centred
        /// stick with W held gives 1, and W and S held together also give 1, since W is checked
        /// first.
        /// </summary>
        float GetAxis(Axes axis)
        {
            float value = 0.0f;

            GamePadState state = GamePad.GetState(PlayerIndex.One);
            switch (axis)
            {
                case Axes.LEFT_STICK_X:
                    value = state.ThumbSticks.Left.X;
                    break;
                case Axes.LEFT_STICK_Y:
                    value = state.ThumbSticks.Left.Y;
                    break;
                case Axes.RIGHT_STICK_X:
                    value = state.ThumbSticks.Right.X;
                    break;
                case Axes.RIGHT_STICK_Y:
                    value = state.ThumbSticks.Right.Y;
                    break;
            }

            if (useVRControllers)
            {
                switch (axis)
                {
                    case Axes.LEFT_STICK_X:
                        break;
                    case Axes.LEFT_STICK_Y:
                        break;
                    case Axes.RIGHT_STICK_X:
                        break;
                    case Axes.RIGHT_STICK_Y:
                        break;
                }
            }

            if (value == 0.0f)
            {
                switch (axis)
                {
                    case Axes.LEFT_STICK_X:
                        {
                            break;
                        }
                    case Axes.LEFT_STICK_Y:
                        {
                            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
                            {
                                value = 1.0f;
                            }
                            else if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
                            {
                                value = -1.0f;
                            }
                            break;
                        }
                    case Axes.RIGHT_STICK_X:
                        {
                            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
                            {
                                value = -1.0f;
                            }
                            else if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
                            {
                                value = 1.0f;
                            }
                            break;
                        }
                    case Axes.RIGHT_STICK_Y:
                        {
                            break;
                        }
                }

            }

            return value;
        }

        /// <summary>
        /// Builds the result in three layers. First comes the gamepad reading. With VR controllers
        /// on, the one-shot VR flags come next and replace the gamepad value for every button they
        /// list. Keyboard keys apply last, when the value is still false. B and Y have no gamepad
        /// or keyboard key, so they come only from the VR flags.
        /// </summary>
        bool GetButton(Buttons button)
        {
            bool value = false;

            GamePadState state = GamePad.GetState(PlayerIndex.One);
            switch (button)
            {
                case Buttons.LEFT_SHOULDER:
                    value = state.Buttons.LeftShoulder == ButtonState.Pressed;
                    break;
                case Buttons.START:
                    value = state.Buttons.Start == ButtonState.Pressed;
                    break;
                case Buttons.RIGHT_SHOULDER:
                    value = state.Buttons.RightShoulder == ButtonState.Pressed;
                    break;
                case Buttons.X:
                    value = state.Buttons.Y == ButtonState.Pressed;
                    break;
                case Buttons.A:
                    value = state.Buttons.B == ButtonState.Pressed;
                    break;
            }

            if (useVRControllers)
            {
                switch (button)
                {
                    case Buttons.LEFT_SHOULDER:
                        {
                            // Reading the flag consumes it, so a toggle is reported on one call
                            // only.
                            value = toggleLaserPointer;
                            if (value)
                            {
                                toggleLaserPointer = false;
                            }
                            break;
                        }

                    case Buttons.B:
                       {
                            value = toggleRightLaserPointer;
                            if (value)
                            {
                                toggleRightLaserPointer = false;
                            }
                            break;
                            
                      }
                    case Buttons.Y:
                        {
                            value = toggleAuxiliary;
                            if (value == true)
                            {
                                toggleAuxiliary = false;
                            }

                            break;
                        }
                    case Buttons.START:
                        {
                            // START is forced false here, but the Space key below can still make
                            // it true.
                            value = false;
                            break;
                        }
                    case Buttons.RIGHT_SHOULDER:
                        {
                            value = togglePushToTalk;
                            if (value == true)
                            {
                                togglePushToTalk = false;
                            }

                            break;
                        }
                    case Buttons.X:
                        {
                            value = toggleDecrementAvatarColor;
                            if (value == true)
                            {
                                toggleDecrementAvatarColor = false;
                            }
                            break;
                        }
                    case Buttons.A:
                        {
                            value = toggleIncrementAvatarColor;
                            if (value == true)
                            {
                                toggleIncrementAvatarColor = false;
                            }
                            break;
                        }
                }
            }

            // Example: with VR controllers on, no flag set and C held, RIGHT_SHOULDER is true from
            // the keyboard.
            if (value == false)
            {
                switch (button)
                {
                    case Buttons.LEFT_SHOULDER:
                        {
                            value = Input.GetKey(KeyCode.X);
                            break;
                        }
                    case Buttons.START:
                        {
                            value = Input.GetKey(KeyCode.Space);
                            break;
                        }
                    case Buttons.RIGHT_SHOULDER:
                        {
                            value = Input.GetKey(KeyCode.C);
                            break;
                        }
                    case Buttons.X:
                        {
                            value = Input.GetKey(KeyCode.B);
                            break;
                        }
                    case Buttons.A:
                        {
                            value = Input.GetKey(KeyCode.N);
                            break;
                        }
                }

            }

            return value;
        }
    }
}
