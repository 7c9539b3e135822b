// VR input and interaction. Controllers are driven through the device state of the
// Oculus and SteamVR stand-ins (OVRInput, SteamVR_Controller), which is static: it is cleared before and after each test.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jalvirel;
using Jalvirel.VR;
using UnityEngine;
using UnityEngine.EventSystems;
using Valve.VR;
using Xunit;

namespace Program.Tests
{
    public class VRTests : EngineTest
    {
        /// <summary>
        /// Both controller input states are static, so they are reset here and again in Dispose.
        /// Without that, an axis or button set by one test would still read as held in the next.
        /// </summary>
        public VRTests()
        {
            OVRInput.ResetState();
            SteamVR_Controller.ResetState();
            UnityEngine.VR.VRSettings.LoadDeviceByName("");
        }

        /// <summary>
        /// Clears the same state as the constructor, then lets EngineTest tear down the rest.
        /// </summary>
        public override void Dispose()
        {
            OVRInput.ResetState();
            SteamVR_Controller.ResetState();
            UnityEngine.VR.VRSettings.LoadDeviceByName("");
            base.Dispose();
        }

        /// <summary>
        /// Compares positions within a distance of 0.001, since physics and rotation results carry
        /// float error. The message prints both vectors to four decimals.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual) =>
            Assert.True(Vector3.Distance(expected, actual) < 1e-3f, "expected " + expected.ToString("F4") + ", got " + actual.ToString("F4"));

        // ---- scene building, as the host does it

        class Recorder : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
        {
            /// <summary>
            /// Each pointer callback appends its name, so a test can check the exact order in which
            /// the event system delivered them, such as enter, down, click, up.
            /// </summary>
            public List<string> events = new List<string>();
            public void OnPointerEnter(PointerEventData e) => events.Add("enter");
            public void OnPointerExit(PointerEventData e) => events.Add("exit");
            public void OnPointerDown(PointerEventData e) => events.Add("down");
            public void OnPointerUp(PointerEventData e) => events.Add("up");
            public void OnPointerClick(PointerEventData e) => events.Add("click");
        }

        /// <summary>
        /// Primitive cubes come with a BoxCollider, so raycasts and trigger checks in these tests
        /// can hit them. The size scales all three axes equally.
        /// </summary>
        static GameObject Cube(Vector3 position, float size = 1f)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.transform.position = position;
            go.transform.localScale = Vector3.one * size;
            return go;
        }

        /// <summary>
        /// Builds the Player-tagged root with a MainCamera child. The child stays inactive until it
        /// is parented and tagged, so Camera first enables with both already in place. Tests move
        /// the root and the camera separately, and that head offset shows up in the teleport
        /// results.
        /// </summary>
        static Camera PlayerWithCamera(Vector3 position)
        {
            var player = new GameObject("Player");
            player.tag = "Player";
            player.transform.position = position;
            var go = new GameObject("Main Camera");
            go.SetActive(false);
            go.transform.SetParent(player.transform, false);
            go.tag = "MainCamera";
            var cam = go.AddComponent<Camera>();
            go.SetActive(true);
            return cam;
        }

        /// <summary>
        /// Builds the cursor prefab the input modules instantiate: a child named Visual, a
        /// RectTransform and the hover cursor component.
        /// </summary>
        static GameObject CursorPrefab(string name)
        {
            var prefab = EngineHost.CreatePrefab(name);
            new GameObject("Visual").transform.SetParent(prefab.transform);
            prefab.AddComponent<RectTransform>();
            prefab.AddComponent<JalvirelHoverCursor>();
            return prefab;
        }

        /// <summary>
        /// Builds a laser prefab with a mid-grey colour, from which the controller module spawns a
        /// laser per hand.
        /// </summary>
        static GameObject LaserPrefab()
        {
            var prefab = EngineHost.CreatePrefab("Laser");
            prefab.AddComponent<Laser>().color = new Color(0.4f, 0.4f, 0.4f);
            return prefab;
        }

        /// <summary>The two tracked controllers under a rig: SteamVR's controller manager, or the Oculus avatar.</summary>
        static (Transform left, Transform right) Controllers(bool steam)
        {
            // On the SteamVR path the rig stays inactive until the manager's left and right fields
            // are set, so the manager first runs with both controllers already assigned. On the
            // Oculus path the avatar component supplies its own controller objects.
            var rig = new GameObject("Rig");
            if (steam)
            {
                var left = new GameObject("Controller (left)");
                var right = new GameObject("Controller (right)");
                left.transform.SetParent(rig.transform);
                right.transform.SetParent(rig.transform);
                left.AddComponent<SteamVR_TrackedObject>();
                right.AddComponent<SteamVR_TrackedObject>();
                rig.SetActive(false);
                var mgr = rig.AddComponent<SteamVR_ControllerManager>();
                mgr.left = left;
                mgr.right = right;
                rig.SetActive(true);
                return (left.transform, right.transform);
            }
            var avatar = rig.AddComponent<OvrAvatar>();
            return (avatar.ControllerLeft.transform, avatar.ControllerRight.transform);
        }

        /// <summary>An EventSystem with the input manager, the multiple-module support and the VR controller module (and the
        /// virtual-button module it requires), as the core systems hold them.</summary>
        static JalvirelVRControllerInputModule EventSystemWithVR(bool laserVisuals = true)
        {
            // The object is built while inactive so that every component exists before any of them
            // is enabled. The private showLaserPointerVisuals field has no public setter here, so
            // it is written through reflection.
            var es = new GameObject("Input Settings");
            es.SetActive(false);
            es.AddComponent<EventSystem>();
            es.AddComponent<JalvirelInputManager>();
            es.AddComponent<MultipleInputSystemSupport>();
            var vr = es.AddComponent<JalvirelVRControllerInputModule>();
            vr.cursorPrefab = CursorPrefab("Cursor");
            vr.secondaryCursorPrefab = CursorPrefab("Secondary Cursor");
            vr.LaserPointerPrefab = LaserPrefab();
            typeof(JalvirelVRControllerInputModule).GetField("showLaserPointerVisuals", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(vr, laserVisuals);
            es.SetActive(true);
            return vr;
        }

        static void Trigger(bool steam, bool right, float value)
        {
            // For SteamVR the right hand is device index 2 and the left is 1, and the trigger
            // value goes in rAxis1.x. For Oculus the value goes to the primary index trigger of
            // the matching Touch controller.
            if (steam)
                SteamVR_Controller.SetState(right ? 2 : 1, new VRControllerState_t { rAxis1 = new VRControllerAxis_t { x = value } });
            else
                OVRInput.SetAxis1D(OVRInput.Axis1D.PrimaryIndexTrigger, right ? OVRInput.Controller.RTouch : OVRInput.Controller.LTouch, value);
        }

        // ---- virtual buttons

        static JalvirelVirtualButtonInputModule ButtonModule(VirtualButton button)
        {
            // Builds an EventSystem with only the virtual-button module. The button is added
            // before activation, so the module holds it from its first frame.
            var es = new GameObject("Events");
            es.SetActive(false);
            es.AddComponent<EventSystem>();
            var module = es.AddComponent<JalvirelVirtualButtonInputModule>();
            module.UserCustomVirtualButtons.Add(button);
            es.SetActive(true);
            EngineHost.Step(); // the EventSystem picks its module; Process runs from the next frame
            return module;
        }

        [Fact]
        public void AKeyHeldThroughAVirtualButtonFiresPressThenRelease()
        {
            var jump = new VirtualButton("Jump");
            jump.AddUserInput(new GenericUserInput(KeyCode.Space));
            var heard = new List<string>();
            jump.GetCallbackEventForButtonState(VirtualButton.ButtonState.OnPress).Register(() => heard.Add("press"));
            jump.GetCallbackEventForButtonState(VirtualButton.ButtonState.Pressed).Register(() => heard.Add("held"));
            jump.GetCallbackEventForButtonState(VirtualButton.ButtonState.OnRelease).Register(() => heard.Add("release"));
            var module = ButtonModule(jump);

            // The first frame with Space down fires OnPress and Pressed together, and the second
            // fires only Pressed, hence press, held, held after two steps.
            EngineHost.SetKey(KeyCode.Space, true);
            EngineHost.Step(2);
            Assert.Equal(new[] { "press", "held", "held" }, heard);
            // The module finds the button by the name given to its constructor.
            Assert.Equal(VirtualButton.ButtonState.Pressed, module.GetVirtualButtonByName("Jump").State);
            // Releasing fires OnRelease once. By the second frame the state is back to None, with
            // no further callbacks.
            EngineHost.SetKey(KeyCode.Space, false);
            EngineHost.Step(2);
            Assert.Equal(new[] { "press", "held", "held", "release" }, heard);
            Assert.Equal(VirtualButton.ButtonState.None, jump.State);
        }

        [Fact]
        public void AKeyPressedWhileAnotherInputIsOnlyTouchedPressesTheButton()
        {
            var button = new VirtualButton("Mixed");
            button.AddUserInput(new OculusTouchUserInput(UserInput.Controller.Right, OculusTouchUserInput.TouchButton.XorA));
            button.AddUserInput(new GenericUserInput(KeyCode.Space));
            int presses = 0, releases = 0;
            button.GetCallbackEventForButtonState(VirtualButton.ButtonState.OnPress).Register(() => presses++);
            button.GetCallbackEventForButtonState(VirtualButton.ButtonState.OnRelease).Register(() => releases++);
            ButtonModule(button);

            // Touching the Touch button only sets the touch flags. The key press then has to raise
            // Pressed on its own while the touch stays.
            OVRInput.SetTouch(OVRInput.Touch.One, OVRInput.Controller.RTouch, true);
            EngineHost.Step();
            Assert.Equal(VirtualButton.ButtonState.OnTouch | VirtualButton.ButtonState.Touched, button.State);
            EngineHost.SetKey(KeyCode.Space, true);
            EngineHost.Step(2);
            // One press after two frames with the key held: a held key does not fire OnPress
            // again.
            Assert.Equal((1, 0), (presses, releases));
            EngineHost.SetKey(KeyCode.Space, false);
            EngineHost.Step();
            Assert.Equal((1, 1), (presses, releases));
            // After the key is up the button goes back to merely touched. The OnRelease bit is
            // masked out because it is still set on the release frame.
            Assert.Equal(VirtualButton.ButtonState.Touched, button.State & ~VirtualButton.ButtonState.OnRelease);
        }

        [Fact]
        public void AThrowingListenerIsLoggedAndADeactivatedButtonIsSilent()
        {
            var button = new VirtualButton("Fire");
            // Binds mouse button 0, which SetMouseButton(0) below drives.
            button.AddUserInput(new GenericUserInput(0));
            int heard = 0, released = 0;
            button.GetCallbackEventForButtonState(VirtualButton.ButtonState.OnPress).Register(() => throw new System.InvalidOperationException("boom"));
            button.GetCallbackEventForButtonState(VirtualButton.ButtonState.Pressed).Register(() => heard++);
            button.GetCallbackEventForButtonState(VirtualButton.ButtonState.OnRelease).Register(() => released++);
            var module = ButtonModule(button);

            // The OnPress listener throws, yet the Pressed listener on the same frame still runs
            // once. The exception ends up in the log with the event and the button name.
            EngineHost.SetMouseButton(0, true);
            EngineHost.Step();
            Assert.Equal(1, heard);
            Assert.Contains("Exception while sending button event: OnPress for Fire", Log);

            // Turning it off while held releases it once; then it stays silent.
            module.ToggleVirtualButton("Fire", false);
            // Deactivating sets OnRelease at once, before any frame runs. The next frames deliver
            // that release a single time, with no more Pressed.
            Assert.Equal(VirtualButton.ButtonState.OnRelease, button.State);
            EngineHost.Step(2);
            Assert.Equal((1, 1), (heard, released));
            // An unknown name changes nothing and is only logged.
            module.ToggleVirtualButton("Nothing", false);
            Assert.Contains("no button found", Log);
        }

        [Theory]
        [InlineData("remote back", VirtualButton.ButtonState.Pressed)]
        [InlineData("touch trigger half", VirtualButton.ButtonState.Touched)]
        [InlineData("touch trigger full", VirtualButton.ButtonState.Pressed)]
        [InlineData("touch thumbstick up", VirtualButton.ButtonState.Pressed)]
        [InlineData("touch thumbstick right", VirtualButton.ButtonState.Touched)]
        [InlineData("touch thumbstick resting", VirtualButton.ButtonState.Touched)]
        [InlineData("generic axis", VirtualButton.ButtonState.Pressed)]
        [InlineData("generic axis low", VirtualButton.ButtonState.None)]
        public void EachDeviceInputGivesItsLevel(string input, VirtualButton.ButtonState expected)
        {
            // Each case binds one input and sets the device. After one frame, only the Pressed and
            // Touched bits are compared.
            var button = new VirtualButton("Any");
            var left = OVRInput.Controller.LTouch;
            switch (input)
            {
                case "remote back":
                    button.AddUserInput(new OculusRemoteUserInput(OculusRemoteUserInput.RemoteButton.BackButton));
                    OVRInput.SetButton(OVRInput.Button.Two, OVRInput.Controller.Remote, true);
                    break;
                case "touch trigger half":
                case "touch trigger full":
                    button.AddUserInput(new OculusTouchUserInput(UserInput.Controller.Left, OculusTouchUserInput.TouchButton.FrontTrigger));
                    // A trigger at 0.5 counts only as a touch, and at 0.95 as a press.
                    OVRInput.SetAxis1D(OVRInput.Axis1D.PrimaryIndexTrigger, left, input.EndsWith("half") ? 0.5f : 0.95f);
                    OVRInput.SetAxis1D(OVRInput.Axis1D.PrimaryIndexTrigger, OVRInput.Controller.RTouch, 1f); // the other hand
                    break;
                case "touch thumbstick up":
                case "touch thumbstick right":
                case "touch thumbstick resting":
                    // The thumbstick input is bound to a 90 degree direction. A stick at (0.1,
                    // 0.9) presses it, a stick at (0.9, 0) only touches it, and a resting thumb
                    // touching the stick gives Touched.
                    button.AddUserInput(new OculusTouchUserInput(UserInput.Controller.Left, 90f));
                    if (input.EndsWith("resting")) OVRInput.SetTouch(OVRInput.Touch.PrimaryThumbstick, left, true);
                    else OVRInput.SetAxis2D(OVRInput.RawAxis2D.LThumbstick, left, input.EndsWith("up") ? new Vector2(0.1f, 0.9f) : new Vector2(0.9f, 0));
                    break;
                case "generic axis":
                case "generic axis low":
                    // The axis presses the button only inside the 0.3 to 1 range, so 0.5 gives
                    // Pressed and 0.2 gives None.
                    button.AddUserInput(new GenericUserInput("Throttle", new Range(0.3f, 1f)));
                    EngineHost.SetAxis("Throttle", input.EndsWith("low") ? 0.2f : 0.5f);
                    break;
            }
            ButtonModule(button);
            EngineHost.Step();
            Assert.Equal(expected, button.State & (VirtualButton.ButtonState.Pressed | VirtualButton.ButtonState.Touched));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ViveTouchpadGesturesPressWhenTheFingerMatches(bool swipe)
        {
            // The virtual-button module here is the one on the VR event system. Two frames let
            // both modules start before the pad is touched.
            Controllers(true);
            var vr = EventSystemWithVR(false);
            var button = new VirtualButton("Pad");
            if (swipe) button.AddUserInput(new ViveControllerUserInput(UserInput.Controller.Right, new ViveControllerUserInput.SwipeData(Vector2.up)));
            else button.AddUserInput(new ViveControllerUserInput(UserInput.Controller.Right, new ViveControllerUserInput.PressData(new Vector2(1, 0))));
            vr.GetComponent<JalvirelVirtualButtonInputModule>().UserCustomVirtualButtons.Add(button);
            EngineHost.Step(2);

            void Pad(float x, float y, bool press)
            {
                // Writes the right controller's pad state and steps one frame. The same bit mask
                // is set as touched, and also as pressed when press is true, while rAxis0 holds
                // the finger position.
                SteamVR_Controller.SetState(2, new VRControllerState_t
                {
                    ulButtonTouched = 1ul << 32,
                    ulButtonPressed = press ? 1ul << 32 : 0,
                    rAxis0 = new VRControllerAxis_t { x = x, y = y },
                });
                EngineHost.Step();
            }
            var level = VirtualButton.ButtonState.Pressed | VirtualButton.ButtonState.Touched;
            // The swipe moves the finger up the pad. The first two positions only touch, and the
            // third, after about 0.8 of travel in y from -0.4, presses.
            if (swipe)
            {
                Pad(0, -0.4f, false);
                Assert.Equal(VirtualButton.ButtonState.Touched, button.State & level);
                Pad(0.2f, -0.2f, false);
                Assert.Equal(VirtualButton.ButtonState.Touched, button.State & level);
                Pad(0.1f, 0.4f, false);
                Assert.True(button.State.HasFlag(VirtualButton.ButtonState.Pressed)); // touched, then pressed
                Assert.NotNull(button.GetUserInputByType<ViveControllerUserInput>().GetTouchPadSmoothedSwipeVelocity());
            }
            else
            {
                // The press case needs the pad clicked at a point matching the (1, 0) direction.
                // Touching alone gives Touched, clicking at (0.9, 0.1) presses, and clicking on
                // the far side at (-0.9, 0) clears both bits.
                Pad(0.9f, 0.1f, false);
                Assert.Equal(VirtualButton.ButtonState.Touched, button.State & level);
                Pad(0.9f, 0.1f, true);
                Assert.True(button.State.HasFlag(VirtualButton.ButtonState.Pressed)); // touched, then pressed
                Pad(-0.9f, 0, true);
                Assert.Equal(VirtualButton.ButtonState.None, button.State & level);
            }
            // An empty state lifts the finger, leaving neither bit set.
            SteamVR_Controller.SetState(2, new VRControllerState_t());
            EngineHost.Step();
            Assert.Equal(VirtualButton.ButtonState.None, button.State & level);
        }

        [Fact]
        public void AButtonSecondInputOfTheSameTypeIsRefused()
        {
            var button = new VirtualButton("Twice");
            // The second GenericUserInput is refused, so the first key stays bound and a message
            // names the type.
            button.AddUserInput(new GenericUserInput(KeyCode.A));
            button.AddUserInput(new GenericUserInput(KeyCode.B));
            Assert.Equal(1, button.UserInputMappingsCount);
            Assert.Equal(KeyCode.A, button.GetUserInputByType<GenericUserInput>().Key);
            Assert.Contains("already has data for this controller type (GenericUserInput)", Log);
        }

        // ---- bindings kept as JSON

        [Fact]
        public void BindingsSurviveTheSerializerRoundTrip()
        {
            var saved = new VirtualButton("Grab");
            saved.AddUserInput(new GenericUserInput(KeyCode.G));
            saved.AddUserInput(new OculusTouchUserInput(UserInput.Controller.Right, OculusTouchUserInput.TouchButton.SideTrigger));
            saved.AddUserInput(new ViveControllerUserInput(UserInput.Controller.Left, new ViveControllerUserInput.SwipeData(Vector2.right)));
            // OnBeforeSerialize packs the inputs into the private serializedJson string. Copying
            // that string into a new button and calling OnAfterDeserialize rebuilds all three
            // inputs, which are checked by count, key, mode, equality and swipe settings.
            saved.OnBeforeSerialize();

            var field = typeof(VirtualButton).GetField("serializedJson", BindingFlags.NonPublic | BindingFlags.Instance);
            var loaded = new VirtualButton("Grab");
            field.SetValue(loaded, field.GetValue(saved));
            loaded.OnAfterDeserialize();

            Assert.Equal(3, loaded.UserInputMappingsCount);
            Assert.Equal(KeyCode.G, loaded.GetUserInputByType<GenericUserInput>().Key);
            Assert.Equal(GenericUserInput.GenericMode.Key, loaded.GetUserInputByType<GenericUserInput>().Mode);
            Assert.Equal(saved.GetUserInputByType<OculusTouchUserInput>(), loaded.GetUserInputByType<OculusTouchUserInput>());
            var vive = loaded.GetUserInputByType<ViveControllerUserInput>();
            Assert.Equal(ViveControllerUserInput.TouchpadGestureType.Movement, vive.GestureType);
            Assert.Equal(Vector2.right, vive.SwipeGestureData.swipeDirection);

            // The rebuilt key binding must also work live: one frame with G down gives Pressed and
            // OnPress.
            ButtonModule(loaded);
            EngineHost.SetKey(KeyCode.G, true);
            EngineHost.Step();
            Assert.Equal(VirtualButton.ButtonState.Pressed | VirtualButton.ButtonState.OnPress, loaded.State);
        }

        // ---- controller as a pointer

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TheRightTriggerClicksWhatTheRightControllerPointsAt(bool steam)
        {
            // The right controller sits at (0,1,0) facing +z toward a unit cube at (0,1,3), and
            // the left one at x -2 has nothing ahead of it.
            var (left, right) = Controllers(steam);
            left.position = new Vector3(-2, 1, 0);
            right.position = new Vector3(0, 1, 0);
            var target = Cube(new Vector3(0, 1, 3));
            var rec = target.AddComponent<Recorder>();
            var vr = EventSystemWithVR();
            EngineHost.Step();
            // The module stays enabled and logs which backend it found from the controllers built
            // above.
            Assert.True(vr.enabled);
            Assert.Contains(steam ? "for SteamVR" : "for OculusVR", Log);

            // A full trigger for one frame, released on the next, produces the recorded enter,
            // down, click, up order.
            Trigger(steam, true, 1f);
            EngineHost.Step();
            Trigger(steam, true, 0f);
            EngineHost.Step();

            Assert.Equal(new[] { "enter", "down", "click", "up" }, rec.events);
            Assert.Same(target, vr.RightHandController.EventData.pointerCurrentRaycast.gameObject);
            // The laser stops at the hit point: the cube centre at z 3 minus half its size of 1
            // gives z 2.5.
            Assert.Equal(new Vector3(0, 1, 2.5f), vr.RightHandController.LaserPointer.EndPoint);
            // Only the hand that is pointing at something shows its cursor.
            Assert.True(vr.RightHandController.Cursor.gameObject.activeSelf);
            Assert.False(vr.LeftHandController.Cursor.gameObject.activeSelf);
            // Nothing ahead of the left controller: its laser runs out ahead of it.
            Assert.Equal(new Vector3(-2, 1, 1000), vr.LeftHandController.LaserPointer.EndPoint);
        }

        [Fact]
        public void TheTriggerClicksAWorldSpaceUIButtonTheLaserPointsAt()
        {
            // A world-space canvas scaled to 0.01 sits at z 2 with one Button, and the
            // GraphicRaycaster lets the laser hit it.
            var (_, right) = Controllers(true);
            right.position = new Vector3(0, 1, 0);
            var canvasGo = new GameObject("Panel");
            canvasGo.transform.position = new Vector3(0, 1, 2);
            canvasGo.transform.localScale = Vector3.one * 0.01f;
            var canvas = canvasGo.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.WorldSpace;
            canvasGo.AddComponent<UnityEngine.UI.GraphicRaycaster>();
            var go = new GameObject("Button");
            go.SetActive(false);
            go.transform.SetParent(canvasGo.transform, false);
            go.AddComponent<UnityEngine.UI.Image>();
            var button = go.AddComponent<UnityEngine.UI.Button>();
            go.SetActive(true);
            int clicks = 0;
            button.onClick.AddListener(() => clicks++);
            var vr = EventSystemWithVR();
            EngineHost.Step(2);

            // The hovered object is the button's own object, not the canvas.
            Assert.Same(go, vr.RightHandController.HoveredObject);
            Assert.InRange(vr.RightHandController.LaserPointer.EndPoint.z, 1.9f, 2f); // on the panel, less the camera's near plane
            Assert.Null(canvas.worldCamera);
            // Pressing and releasing the trigger on consecutive frames fires onClick once.
            Trigger(true, true, 1f);
            EngineHost.Step();
            Trigger(true, true, 0f);
            EngineHost.Step();
            Assert.Equal(1, clicks);
        }

        [Fact]
        public void WithNeitherSteamVRNorAnAvatarTheModuleTurnsItselfOff()
        {
            // With neither a SteamVR controller manager nor an Oculus avatar in the scene, two
            // frames are enough for the module to log the missing avatar manager, disable itself
            // and leave ControllerCamera null.
            var vr = EventSystemWithVR();
            EngineHost.Step(2);
            Assert.False(vr.enabled);
            Assert.Contains("No OVR Avatar Manager is found in the scene", Log);
            Assert.Null(vr.ControllerCamera);
        }

        [Fact]
        public void YOrBReleasedTogglesThatHandsLaser()
        {
            // Oculus controllers are used, and Button.Two on the left Touch controller is the
            // button pressed here.
            Controllers(false);
            var vr = EventSystemWithVR();
            EngineHost.Step();
            Assert.True(vr.LeftHandController.LaserPointer.enabled);

            // The laser flips on release, not on press. Pass 0 keeps it on while the button is
            // down and turns it off on release, and pass 1 keeps it off while down and turns it
            // back on. The LineRenderer follows the laser's flag, and the right hand's laser is
            // never touched.
            for (int i = 0; i < 2; i++)
            {
                OVRInput.SetButton(OVRInput.Button.Two, OVRInput.Controller.LTouch, true);
                EngineHost.Step();
                Assert.Equal(i == 0, vr.LeftHandController.LaserPointer.enabled);
                OVRInput.SetButton(OVRInput.Button.Two, OVRInput.Controller.LTouch, false);
                EngineHost.Step();
                Assert.Equal(i != 0, vr.LeftHandController.LaserPointer.enabled);
                Assert.Equal(i != 0, vr.LeftHandController.LaserPointer.GetComponent<LineRenderer>().enabled);
            }
            Assert.True(vr.RightHandController.LaserPointer.enabled);
        }

        [Fact]
        public void AHandAskedForBeforeTheModuleStartedIsSetUpOnce()
        {
            var (left, _) = Controllers(false);
            var vr = EventSystemWithVR();
            Assert.NotNull(vr.LeftHandController); // as MSBootstrap's WaitForHand or PasscodeEntry may ask first
            // After Start the left controller has one Laser among its children and the scene has
            // one controller UI camera, so the early access and Start did not each set up the
            // hand.
            EngineHost.Step(2);
            Assert.Single(left.GetComponentsInChildren<Laser>(true));
            Assert.Single(Object.FindObjectsOfType<Camera>(), c => c.name == "Controller UI Camera");
        }

        [Fact]
        public void WithoutLaserVisualsOrPrimaryCursorTheModuleStartsAndYOrBDoesNoHarm()
        {
            // With laser visuals off and no primary cursor, a press and release of Button.Two must
            // run without an exception. The log check looks for a stack frame from the module.
            Controllers(false);
            var vr = EventSystemWithVR(false);
            vr.usePrimaryCursor = false;
            EngineHost.Step();
            OVRInput.SetButton(OVRInput.Button.Two, OVRInput.Controller.LTouch, true);
            EngineHost.Step();
            OVRInput.SetButton(OVRInput.Button.Two, OVRInput.Controller.LTouch, false);
            EngineHost.Step();
            // The secondary cursor is still created when the primary one is off.
            Assert.NotNull(vr.RightHandController.SecondaryCursor);
            Assert.DoesNotContain("at Jalvirel.VR.JalvirelVRControllerInputModule", Log);
        }

        [Fact]
        public void ObjectsOnInvisibleLayersLetThePointerThrough()
        {
            // The glass cube on layer 9 stands between the right controller and the target at z 4.
            var (_, right) = Controllers(true);
            var glass = Cube(new Vector3(0, 0, 2));
            glass.layer = 9;
            var target = Cube(new Vector3(0, 0, 4));
            var vr = EventSystemWithVR();
            // Marking layer 9 invisible lets the ray pass the glass and hover the target behind
            // it.
            vr.InvisibleLayerMask = 1 << 9;
            EngineHost.Step(2);
            Assert.Same(target, vr.RightHandController.HoveredObject);

            // With the glass no longer invisible but left out of the interaction mask, it still
            // blocks the ray yet cannot be hovered, so nothing is hovered.
            vr.InvisibleLayerMask = 0;
            vr.InteractionLayerMask = ~(1 << 9);
            EngineHost.Step();
            Assert.Null(vr.RightHandController.HoveredObject);
        }

        // ---- attach to a controller

        [Fact]
        public void AnObjectAttachedToTheLeftControllerFollowsIt()
        {
            // The left controller is at (-1,1,0), and the tool is attached with an up offset and a
            // scale of 2.
            var (left, _) = Controllers(true);
            left.position = new Vector3(-1, 1, 0);
            EventSystemWithVR(false);
            var tool = new GameObject("Tool").transform;
            EngineHost.Step();

            JalvirelVRUtils.AttachToVRController(tool, VRControllerHand.Left, Vector3.up, null, Vector3.one * 2);
            // The tool becomes a child of the controller one unit above it. Moving the controller
            // then moves the tool with no frame step.
            Assert.Same(left, tool.parent);
            Assert.Equal(new Vector3(-1, 2, 0), tool.position);
            Assert.Equal(Vector3.one * 2, tool.localScale);
            left.position = new Vector3(0, 1, 0);
            Assert.Equal(new Vector3(0, 2, 0), tool.position);
        }

        [Fact]
        public void WithoutTheControllerModuleNothingIsAttached()
        {
            // No controller module exists, so the call leaves the tool unparented at the origin
            // and logs the refusal.
            var tool = new GameObject("Tool").transform;
            JalvirelVRUtils.AttachToVRController(tool, VRControllerHand.Right, Vector3.up);
            Assert.Null(tool.parent);
            Assert.Equal(Vector3.zero, tool.position);
            Assert.Contains("Cannot attach!", Log);
        }

        // ---- controller click-to-teleport

        const int FloorLayer = 8;

        static GameObject Floor()
        {
            // Builds a 40 by 40 slab centred at y -0.5 with height 1, so its top face, where
            // teleport targets land, is at y 0.
            var floor = Cube(new Vector3(0, -0.5f, 0));
            floor.transform.localScale = new Vector3(40, 1, 40);
            floor.layer = FloorLayer;
            return floor;
        }

        static JalvirelClickToTeleportController TeleportController()
        {
            // Built inactive so the prefabs and floor layer are set before the component starts.
            // fadeBeforeJump is off, so a jump completes on the release frame.
            var go = new GameObject("Click To Teleport");
            go.SetActive(false);
            var tp = go.AddComponent<JalvirelClickToTeleportController>();
            tp.CursorPrefab = EngineHost.CreatePrefab("Teleport Cursor");
            var arc = EngineHost.CreatePrefab("Teleport Arc");
            arc.AddComponent(typeof(Laser).Assembly.GetType("Jalvirel.ParabolicLaser")); // internal to the program
            tp.ArcPrefab = arc;
            tp.FloorLayer = FloorLayer;
            tp.teleportAction.fadeBeforeJump = false;
            go.SetActive(true);
            return tp;
        }

        [Fact]
        public void HoldingXShowsTheCursorOnTheFloorAndReleasingJumpsThere()
        {
            // The camera sits 0.5 to the right of the player root, which later shifts where the
            // root lands.
            var cam = PlayerWithCamera(Vector3.zero);
            cam.transform.localPosition = new Vector3(0.5f, 1.6f, 0);
            var (left, _) = Controllers(false);
            // The left controller at height 1.5, pitched 45 degrees down, meets the floor 1.5
            // ahead at (0,0,1.5).
            left.position = new Vector3(0, 1.5f, 0);
            left.rotation = Quaternion.Euler(45, 0, 0);
            Floor();
            EventSystemWithVR(false);
            var tp = TeleportController();
            EngineHost.Step(2);

            // Holding Button.One on the left Touch controller for two frames shows the cursor and
            // the left arc.
            OVRInput.SetButton(OVRInput.Button.One, OVRInput.Controller.LTouch, true);
            EngineHost.Step(2);
            var cursor = tp.transform.GetChild(0);
            Assert.True(cursor.gameObject.activeSelf);
            Near(new Vector3(0, 0, 1.5f), cursor.position);
            Assert.True(tp.currentTargetIsValidSurface);
            Assert.True(tp.transform.GetChild(2).gameObject.activeSelf); // the left arc

            // On release the cursor hides and the jump puts the camera, not the root, over the
            // target. The root ends at (-0.5,0,1.5), cancelling the camera's 0.5 offset.
            OVRInput.SetButton(OVRInput.Button.One, OVRInput.Controller.LTouch, false);
            EngineHost.Step();
            Assert.False(cursor.gameObject.activeSelf);
            Near(new Vector3(-0.5f, 0, 1.5f), JalvirelPlayerManager.Player.transform.position);
        }

        [Fact]
        public void ATargetTooFarOrOffTheFloorIsNoJump()
        {
            var cam = PlayerWithCamera(Vector3.zero);
            var (_, right) = Controllers(true);
            right.position = new Vector3(0, 1.5f, 0);
            right.rotation = Quaternion.Euler(5, 0, 0); // reaches the floor ~17 m away
            Floor();
            EventSystemWithVR(false);
            var tp = TeleportController();
            EngineHost.Step(2);

            // The default maximum distance rejects that far hit. The target is invalid, the right
            // arc (child 1) stays hidden, and releasing leaves the player at the origin.
            var touchpad = new VRControllerState_t { ulButtonPressed = 1ul << 32, ulButtonTouched = 1ul << 32 };
            SteamVR_Controller.SetState(2, touchpad);
            EngineHost.Step(2);
            Assert.False(tp.currentTargetIsValidSurface);
            Assert.False(tp.transform.GetChild(1).gameObject.activeSelf);
            SteamVR_Controller.SetState(2, new VRControllerState_t());
            EngineHost.Step();
            Assert.Equal(Vector3.zero, JalvirelPlayerManager.Player.transform.position);

            // A limit of 20 covers the same hit, so the arc shows and the release moves the player
            // past z 15.
            tp.MaxTeleportDistance = 20;
            SteamVR_Controller.SetState(2, touchpad);
            EngineHost.Step(2);
            Assert.True(tp.transform.GetChild(1).gameObject.activeSelf);
            SteamVR_Controller.SetState(2, new VRControllerState_t());
            EngineHost.Step();
            Assert.True(JalvirelPlayerManager.Player.transform.position.z > 15);
        }

        [Fact]
        public void WithoutTheControllerModuleTheTeleporterTurnsItselfOff()
        {
            // A player exists but there is no VR controller module, so one frame is enough for the
            // teleporter to disable itself and log why.
            PlayerWithCamera(Vector3.zero);
            var tp = TeleportController();
            EngineHost.Step();
            Assert.False(tp.enabled);
            Assert.Contains("The Controller Click to Teleport can't run without the JalvirelVRControllerInputModule", Log);
        }

        // ---- VR state and tracking-space bridge

        [Fact]
        public void AJumpThatTurnsThePlayerTakesOffTheTrackingSpaceTurn()
        {
            // The tracking space under the player is turned 90 degrees about y.
            var cam = PlayerWithCamera(Vector3.zero);
            var player = cam.transform.parent.gameObject;
            var rigGo = new GameObject("OVRCameraRig");
            rigGo.transform.SetParent(player.transform);
            var rig = rigGo.AddComponent<OVRCameraRig>();
            rig.trackingSpace.localRotation = Quaternion.Euler(0, 90, 0);

            var jump = new JalvirelAction.JumpToTarget
            {
                jumpType = JalvirelAction.JumpToTarget.JumpType.MoveAndRotateCurrentPlayer,
                jumpTargetPosition = new Vector3(2, 0, 2),
                jumpTargetRotation = Quaternion.Euler(0, 30, 0),
                fadeBeforeJump = false,
            };
            // The jump asks for a yaw of 30, and the root ends at 30 - 90 = -60, read back as 300.
            // With the tracking-space turn added, the view faces the requested 30.
            jump.PerformAction();
            Assert.Equal(new Vector3(2, 0, 2), player.transform.position);
            Assert.Equal(300f, player.transform.eulerAngles.y, 3);

            rig.trackingSpace.localRotation = Quaternion.identity;
            // An object with no camera rig gives the identity rotation.
            Assert.Equal(Quaternion.identity, Bridge.GetTrackingSpaceRotation(new GameObject("No rig")));
        }

        // ---- gaze click-to-teleport

        static JalvirelClickToTeleportGaze GazeTeleport(out Animator arrow)
        {
            // The gaze module and the teleport cursor are both assembled before activation. The
            // cursor's animator gets an Amount float parameter, which the drag test reads back.
            var es = new GameObject("Gaze");
            es.SetActive(false);
            es.AddComponent<EventSystem>();
            var gaze = es.AddComponent<JalvirelGazeInputModule>();
            gaze.cursorPrefab = CursorPrefab("Cursor");
            gaze.secondaryCursorPrefab = CursorPrefab("Secondary");
            es.SetActive(true);

            var prefab = EngineHost.CreatePrefab("Teleport Cursor");
            var indicator = new GameObject("Arrow");
            indicator.transform.SetParent(prefab.transform);
            var cursor = prefab.AddComponent<JalvirelClickToTeleportCursor>();
            cursor.directionIndicatorTransform = indicator.transform;
            cursor.directionIndicatorAnimator = prefab.AddComponent<Animator>();
            cursor.directionIndicatorAnimator.AddParameter("Amount", AnimatorControllerParameterType.Float);
            cursor.directionIndicatorAnimatorParameter = "Amount";

            var go = new GameObject("Gaze Teleport");
            go.SetActive(false);
            var tp = go.AddComponent<JalvirelClickToTeleportGaze>();
            tp.CursorPrefab = prefab;
            tp.FloorLayer = FloorLayer;
            tp.WallsLayer = 9;
            go.SetActive(true);
            // The returned animator is the one the teleporter's cursor controller holds, so tests
            // can read it directly.
            arrow = tp.cursorController.directionIndicatorAnimator;
            return tp;
        }

        [Fact]
        public void GazingAtTheFloorAndClickingJumpsThere()
        {
            // The camera is 1.6 above the root and pitched 45 degrees, so its gaze meets the floor
            // 1.6 ahead.
            var cam = PlayerWithCamera(Vector3.zero);
            cam.transform.localPosition = new Vector3(0, 1.6f, 0);
            cam.transform.localRotation = Quaternion.Euler(45, 0, 0);
            Floor();
            var tp = GazeTeleport(out _);
            EngineHost.Step(2);
            Assert.True(tp.Cursor.gameObject.activeSelf);
            Near(new Vector3(0, 0, 1.6f), tp.Cursor.position);
            Assert.True(tp.currentTargetIsValidLocation);

            // This teleporter keeps its default fade, so the jump only completes within the steps
            // that follow the release.
            EngineHost.SetMouseButton(0, true);
            EngineHost.Step();
            EngineHost.SetMouseButton(0, false);
            EngineHost.Step(60); // through the fade
            Near(new Vector3(0, 0, 1.6f), JalvirelPlayerManager.Player.transform.position);
        }

        [Fact]
        public void DraggingTheGazeWhileClickingPicksTheDirectionToFace()
        {
            var cam = PlayerWithCamera(Vector3.zero);
            cam.transform.localPosition = new Vector3(0, 1.6f, 0);
            cam.transform.localRotation = Quaternion.Euler(45, 0, 0);
            Floor();
            var tp = GazeTeleport(out var arrow);
            EngineHost.Step(2);

            // Pressing fixes the target. Turning the head 45 degrees about y while held drives the
            // arrow's Amount above 1 and sets the direction to face.
            EngineHost.SetMouseButton(0, true);
            EngineHost.Step();
            cam.transform.localRotation = Quaternion.Euler(45, 45, 0);
            EngineHost.Step();
            Assert.True(arrow.GetFloat("Amount") > 1f);
            var facing = tp.cursorController.TeleportDirection;
            EngineHost.SetMouseButton(0, false);
            EngineHost.Step(60);

            var player = JalvirelPlayerManager.Player.transform;
            Near(new Vector3(0, 0, 1.6f), player.position);
            // The player ends facing the cursor's horizontal direction, between 100 and 125
            // degrees, and the arrow's Amount is back to 0 after the jump.
            Assert.Equal(Quaternion.LookRotation(new Vector3(facing.x, 0, facing.z)).eulerAngles.y, player.eulerAngles.y, 2);
            Assert.InRange(player.eulerAngles.y, 100f, 125f);
            Assert.Equal(0f, arrow.GetFloat("Amount"));
        }

        [Fact]
        public void AWallIsATargetOnlyWhenAllowedAndJumpsToTheFloorInFrontFacingAway()
        {
            // The camera looks straight at a wall on layer 9 whose near face is at z 5. With
            // canSelectWalls off, that hit gives no cursor and no valid target.
            var cam = PlayerWithCamera(Vector3.zero);
            cam.transform.localPosition = new Vector3(0, 1.6f, 0);
            Floor();
            var wall = Cube(new Vector3(0, 1.5f, 5.5f));
            wall.transform.localScale = new Vector3(10, 3, 1);
            wall.layer = 9;
            var tp = GazeTeleport(out _);
            EngineHost.Step(2);
            Assert.False(tp.Cursor.gameObject.activeSelf);
            Assert.False(tp.currentTargetIsValidLocation);

            // Once walls are allowed, the gaze leaves for the floor for one frame and returns, so
            // the target is computed afresh.
            tp.canSelectWalls = true;
            cam.transform.localRotation = Quaternion.Euler(45, 0, 0); // at the floor, then back at the wall
            EngineHost.Step();
            cam.transform.localRotation = Quaternion.identity;
            EngineHost.Step(2);
            Assert.True(tp.currentTargetIsValidLocation);
            EngineHost.SetMouseButton(0, true);
            EngineHost.Step();
            EngineHost.SetMouseButton(0, false);
            EngineHost.Step(60);
            var player = JalvirelPlayerManager.Player.transform;
            // Jumping at a wall lands on the floor (y 0) in front of it, between z 4 and 5, and
            // turns the player to 180 degrees, facing away from the wall.
            Assert.Equal(0f, player.position.y, 3);
            Assert.InRange(player.position.z, 4f, 5f);
            Assert.Equal(180f, player.eulerAngles.y, 3);
        }

        // ---- comfort mode

        static JalvirelVRComfortMode Comfort()
        {
            // Built inactive so the floor layer, strafing, turn axis name and instant jumps are in
            // place before the component starts.
            var go = new GameObject("Comfort");
            go.SetActive(false);
            var comfort = go.AddComponent<JalvirelVRComfortMode>();
            comfort.FloorLayer = FloorLayer;
            comfort.StrafingComfortModeOn = true;
            comfort.turningAxis = "Turn";
            comfort.jumpAction.fadeBeforeJump = false;
            go.SetActive(true);
            return comfort;
        }

        [Fact]
        public void TheArrowKeysStepThePlayerAndTheTurnButtonSnapsIt()
        {
            var cam = PlayerWithCamera(Vector3.zero);
            cam.transform.localPosition = new Vector3(0, 1.6f, 0);
            Floor();
            Comfort();
            EngineHost.Step();

            // Holding the up arrow for three frames and releasing moves the player 0.2 forward in
            // all, not 0.2 per frame.
            EngineHost.SetKey(KeyCode.UpArrow, true);
            EngineHost.Step(3);
            EngineHost.SetKey(KeyCode.UpArrow, false);
            EngineHost.Step();
            var player = JalvirelPlayerManager.Player.transform;
            Near(new Vector3(0, 0, 0.2f), player.position);
            // A tap of A strafes 0.2 to the left.
            EngineHost.SetKey(KeyCode.A, true);
            EngineHost.Step();
            EngineHost.SetKey(KeyCode.A, false);
            EngineHost.Step();
            Near(new Vector3(-0.2f, 0, 0.2f), player.position);

            // The Turn button with its axis at -1 snaps the yaw to 345, a 15 degree turn to the
            // left.
            EngineHost.SetButton("Turn", true);
            EngineHost.SetAxis("Turn", -1);
            EngineHost.Step();
            Assert.Equal(345f, player.eulerAngles.y, 3);
        }

        [Fact]
        public void AStepIntoAWallIsRefused()
        {
            var cam = PlayerWithCamera(Vector3.zero);
            cam.transform.localPosition = new Vector3(0, 1.6f, 0);
            Floor();
            // A thin wall centred at z 0.6 has its near face 0.55 ahead of the player.
            Cube(new Vector3(0, 1.5f, 0.6f)).transform.localScale = new Vector3(4, 3, 0.1f);
            var comfort = Comfort();
            EngineHost.Step();

            // The forward step of 0.2 would enter the wall and is refused. The backward step is
            // taken, leaving the player at z -0.2.
            comfort.ShortTeleport(Vector3.forward, 0.2f);
            comfort.ShortTeleport(Vector3.back, 0.2f);
            Near(new Vector3(0, 0, -0.2f), JalvirelPlayerManager.Player.transform.position);
        }

        // ---- drag with the controller

        [Fact]
        public void ADraggedObjectKeepsItsOffsetFromTheMovingController()
        {
            // The box starts 3 ahead of the right controller, with gravity off so it stays put
            // until dragged.
            var (_, right) = Controllers(true);
            right.position = new Vector3(0, 1, 0);
            var box = Cube(new Vector3(0, 1, 3));
            var body = box.AddComponent<Rigidbody>();
            body.useGravity = false;
            var drag = box.AddComponent<JalvirelVRDraggableObject>();
            var heard = new List<string>();
            drag.OnDragBegin.Register(t => heard.Add("begin"));
            drag.OnDragEnd.Register(t => heard.Add("end"));
            EventSystemWithVR(false);
            EngineHost.Step();
            Assert.True(drag.IsBeingHoveredOn);

            // Starting the drag makes the body kinematic while it is held.
            Trigger(true, true, 1f);
            EngineHost.Step();
            Assert.True(drag.IsBeingDragged);
            Assert.True(body.isKinematic);
            // Moving the controller 1 along x carries the box by the same amount.
            right.position = new Vector3(1, 1, 0);
            EngineHost.Step();
            Assert.Equal(new Vector3(1, 1, 3), box.transform.position);
            // Turning the controller 90 degrees about y swings the 3-unit forward offset onto +x
            // around the controller at (1,1,0), giving (4,1,0), and the box turns 90 degrees with
            // it.
            right.rotation = Quaternion.Euler(0, 90, 0);
            EngineHost.Step();
            Near(new Vector3(4, 1, 0), box.transform.position);
            Assert.Equal(90f, box.transform.eulerAngles.y, 3);

            // Releasing makes the body non-kinematic again and fires OnDragEnd once, after the
            // single OnDragBegin.
            Trigger(true, true, 0f);
            EngineHost.Step();
            Assert.False(drag.IsBeingDragged);
            Assert.False(body.isKinematic);
            Assert.Equal(new[] { "begin", "end" }, heard);
        }

        // ---- hover flag

        [Fact]
        public void TheHoverFlagFollowsTheControllerPointer()
        {
            var (_, right) = Controllers(true);
            // The selectable cube lies straight ahead. Turning the controller 90 degrees aims
            // away, which clears the hover flag, and nothing becomes selected.
            right.position = new Vector3(0, 1, 0);
            var selectable = Cube(new Vector3(0, 1, 3)).AddComponent<JalvirelVRSelectableObject>();
            EventSystemWithVR(false);
            EngineHost.Step();
            Assert.True(selectable.IsBeingHoveredOn);
            right.rotation = Quaternion.Euler(0, 90, 0);
            EngineHost.Step();
            Assert.False(selectable.IsBeingHoveredOn);
            Assert.False(selectable.IsSelected);
        }

        // ---- Gear VR swipe

        [Theory]
        [InlineData(1000f, 720f, JalvirelGearVREventData.SwipeDirection.Forward)]
        [InlineData(1500f, 700f, JalvirelGearVREventData.SwipeDirection.Backward)]
        [InlineData(1300f, 900f, JalvirelGearVREventData.SwipeDirection.Up)]
        [InlineData(1260f, 500f, JalvirelGearVREventData.SwipeDirection.Down)]
        public void ATouchpadSwipeIsToldToSwipeListeners(float x, float y, JalvirelGearVREventData.SwipeDirection expected)
        {
            // Gear VR input is read from the mouse: a press and release with motion between them
            // is judged a swipe or not.
            PlayerWithCamera(Vector3.zero);
            var es = new GameObject("Input Settings");
            es.SetActive(false);
            es.AddComponent<EventSystem>();
            es.AddComponent<JalvirelInputManager>();
            es.AddComponent<MultipleInputSystemSupport>();
            var gaze = es.AddComponent<JalvirelGazeInputModule>();
            gaze.cursorPrefab = CursorPrefab("Cursor");
            gaze.secondaryCursorPrefab = CursorPrefab("Secondary");
            es.AddComponent<JalvirelGearVRInputModule>();
            es.SetActive(true);
            var heard = new List<JalvirelGearVREventData.SwipeDirection>();
            // Listeners register with the input manager for IGearVRSwipe and read the direction
            // from the event's custom data.
            JalvirelInputManager.Instance.RegisterForInputEvent<IGearVRSwipe>(e => heard.Add(e.GetCustomVREventData<JalvirelGearVREventData>().swipeDirection));
            EngineHost.Step(2);

            EngineHost.SetMousePosition(new Vector3(1280, 720));
            EngineHost.SetMouseButton(0, true);
            EngineHost.Step();
            EngineHost.SetMousePosition(new Vector3(1270, 730)); // a tap, not a swipe
            EngineHost.SetMouseButton(0, false);
            EngineHost.Step();
            Assert.Empty(heard);

            // This press starts where the tap ended, at (1270,730). The cases therefore travel
            // -270 in x (Forward), +230 in x (Backward), +170 in y (Up) and -230 in y (Down), each
            // far past the tap's 10 pixels.
            EngineHost.SetMouseButton(0, true);
            EngineHost.Step();
            EngineHost.SetMousePosition(new Vector3(x, y));
            EngineHost.SetMouseButton(0, false);
            EngineHost.Step();
            Assert.Equal(new[] { expected }, heard);
        }

        // ---- VR menu toggle and vignette fader

        [Fact]
        public void KeyOneTogglesTheMenuAndGazingAwayClosesIt()
        {
            // Gaze-only input: the camera at the origin looks along +z, while the menu sits behind
            // it at z -5.
            var cam = PlayerWithCamera(Vector3.zero);
            var es = new GameObject("Input Settings");
            es.SetActive(false);
            es.AddComponent<EventSystem>();
            es.AddComponent<JalvirelInputManager>();
            var gaze = es.AddComponent<JalvirelGazeInputModule>();
            gaze.cursorPrefab = CursorPrefab("Cursor");
            gaze.secondaryCursorPrefab = CursorPrefab("Secondary");
            es.SetActive(true);

            var go = new GameObject("VR Menu");
            go.SetActive(false);
            go.transform.position = new Vector3(0, 0, -5);
            go.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            var expanded = new GameObject("Expanded");
            expanded.transform.SetParent(go.transform, false);
            expanded.SetActive(false);
            var menu = go.AddComponent<JalvirelMenu>();
            menu.expandedUIRoot = expanded;
            var vrMenu = go.AddComponent<JalvirelVRMenu>();
            vrMenu.menu = menu;
            vrMenu.toggleButton = new GameObject("Toggle");
            // With showToggleMenuButton off, the toggle button object is hidden after start.
            vrMenu.showToggleMenuButton = false;
            go.SetActive(true);
            EngineHost.Step(2);
            Assert.False(vrMenu.toggleButton.activeSelf);

            // Each tap of the 1 key flips the expanded root: open, closed, open.
            foreach (var open in new[] { true, false, true })
            {
                EngineHost.SetKey(KeyCode.Alpha1, true);
                EngineHost.Step();
                EngineHost.SetKey(KeyCode.Alpha1, false);
                EngineHost.Step();
                Assert.Equal(open, expanded.activeSelf);
            }

            // The menu stayed open while the gaze hit nothing. A cube placed in view gives the
            // gaze a hit elsewhere, and the menu closes.
            Cube(new Vector3(0, 0, 3));
            EngineHost.Step(2);
            Assert.False(expanded.activeSelf);
        }

        [Fact]
        public void TheVignetteFadesInWhenShownAndHidesWhenHidden()
        {
            // The fader gets its image before activation. Activation leaves the image enabled, and
            // alpha rises from there.
            var go = new GameObject("Vignette");
            go.SetActive(false);
            var image = go.AddComponent<UnityEngine.UI.Image>();
            var fader = go.AddComponent<JalvirelVRMainMenuFader>();
            fader.faderImage = image;
            go.SetActive(true);
            var cr = go.GetComponent<CanvasRenderer>();
            Assert.True(image.enabled);
            // After 30 frames alpha is between 0.3 and 0.45, and after 61 it has settled at 0.75.
            EngineHost.Step(30);
            Assert.InRange(cr.GetAlpha(), 0.3f, 0.45f);
            EngineHost.Step(31);
            Assert.Equal(0.75f, cr.GetAlpha(), 3);

            // Disabling the fader turns the image off at once.
            fader.enabled = false;
            Assert.False(image.enabled);
        }

        // ---- laser-pointer line

        [Fact]
        public void TheLaserDrawsItsLineScrollsItAndHidesItWhenOff()
        {
            // The laser is created inactive so its LineRenderer gets a material before the laser
            // starts.
            var go = new GameObject("Laser");
            go.SetActive(false);
            var laser = go.AddComponent<Laser>();
            var line = go.GetComponent<LineRenderer>();
            line.sharedMaterial = new Material(Shader.Find("Standard"));
            go.SetActive(true);
            EngineHost.Step();

            // Setting start, end and colour updates the line straight away: two points, the given
            // end point and the end colour.
            laser.StartPoint = new Vector3(0, 1, 0);
            laser.EndPoint = new Vector3(0, 1, 5);
            laser.color = Color.red;
            Assert.Equal(2, line.numPositions);
            Assert.Equal(new Vector3(0, 1, 5), line.GetPosition(1));
            Assert.Equal(Color.red, line.endColor);
            // The texture offset scrolls 0.1 per second. With the earlier step, 61 frames of 1/60
            // s give 0.1 × 61 / 60.
            EngineHost.Step(60);
            Assert.Equal(0.1f * 61 / 60, line.material.mainTextureOffset.x, 3);

            // Disabling the laser hides the line, and Setup(true, 3) shows it again with three
            // points.
            laser.enabled = false;
            Assert.False(line.enabled);
            laser.Setup(true, 3);
            Assert.True(line.enabled);
            Assert.Equal(3, line.numPositions);
        }

        // ---- hand click, grab and trigger zone

        static VirtualButton GripButton(JalvirelVRControllerInputModule vr, string name, UserInput.Controller hand)
        {
            // Binds the given hand's Touch side trigger into a button of the given name on the VR
            // module's virtual-button module.
            var button = new VirtualButton(name);
            button.AddUserInput(new OculusTouchUserInput(hand, OculusTouchUserInput.TouchButton.SideTrigger));
            vr.GetComponent<JalvirelVirtualButtonInputModule>().UserCustomVirtualButtons.Add(button);
            return button;
        }

        static GameObject TriggerBox(Vector3 at)
        {
            // Makes a 0.3 trigger cube, returned inactive so components can be added and
            // configured before it starts.
            var box = Cube(at, 0.3f);
            box.GetComponent<Collider>().isTrigger = true;
            box.SetActive(false);
            return box;
        }

        /// <summary>
        /// Sets the hand-trigger (grip) axis of one Touch controller.
        /// </summary>
        static void Grip(bool right, float value) =>
            OVRInput.SetAxis1D(OVRInput.Axis1D.PrimaryHandTrigger, right ? OVRInput.Controller.RTouch : OVRInput.Controller.LTouch, value);

        [Fact]
        public void GrippingInsideAClickableClicksItForAnAllowedHand()
        {
            // Both hands get small sphere colliders so they can touch trigger boxes, and both
            // start 2 units in front of the box.
            var (left, right) = Controllers(false);
            right.gameObject.AddComponent<SphereCollider>().radius = 0.05f;
            left.gameObject.AddComponent<SphereCollider>().radius = 0.05f;
            left.position = right.position = new Vector3(0, 1, -2);
            var vr = EventSystemWithVR(false);
            GripButton(vr, "RightGrab", UserInput.Controller.Right);
            GripButton(vr, "LeftGrab2", UserInput.Controller.Left);
            var box = TriggerBox(new Vector3(0, 1, 0));
            var clickable = box.AddComponent<VRClickableObject>();
            clickable.rightController = true;
            clickable.leftController = true;
            // Both hands are allowed as controllers, but with clickState RightOnly a left grip
            // inside the box does not click.
            clickable.clickState = VRClickableObject.ClickableState.RightOnly;
            var heard = new List<string>();
            box.SetActive(true);
            clickable.OnBeginClick.AddListener(() => heard.Add("begin"));
            clickable.OnReleaseClick.AddListener(() => heard.Add("release"));
            EngineHost.Step(2);

            // A grip press and release outside the box does nothing.
            Grip(true, 1f);
            EngineHost.Step();
            Grip(true, 0f);
            EngineHost.Step();
            Assert.Empty(heard); // the hand is outside

            // Both hands move into the box. The left grip is ignored, the right grip begins the
            // click, and its release ends it.
            left.position = right.position = new Vector3(0, 1, 0);
            EngineHost.Step();
            Grip(false, 1f);
            EngineHost.Step();
            Assert.Empty(heard); // the left hand is not allowed
            Grip(true, 1f);
            EngineHost.Step();
            Assert.Equal(new[] { "begin" }, heard);
            Grip(true, 0f);
            EngineHost.Step();
            Assert.Equal(new[] { "begin", "release" }, heard);

            // Disabling the clickable while the right grip is still held fires the release
            // straight away.
            Grip(true, 1f);
            EngineHost.Step();
            clickable.enabled = false;
            Assert.Equal(new[] { "begin", "release", "begin", "release" }, heard);
        }

        [Fact]
        public void TriggerInsideAGrabbableCarriesItAndHidesTheAvatarHand()
        {
            // The avatar keeps a hand_right object beside the right controller, and the grab hides
            // it.
            var (_, right) = Controllers(false);
            right.gameObject.AddComponent<SphereCollider>().radius = 0.05f;
            right.position = new Vector3(0, 1, -2);
            var hand = right.parent.Find("hand_right").gameObject;
            EventSystemWithVR(false);
            var shelf = new GameObject("Shelf").transform;
            var box = TriggerBox(new Vector3(0, 1, 0));
            // The box starts under a shelf parent, which it must return to after release.
            box.transform.SetParent(shelf, true);
            var grabbable = box.AddComponent<VRGrabbableObject>();
            box.SetActive(true);
            int grabs = 0, releases = 0;
            grabbable.OnBeginGrab.AddListener(() => grabs++);
            grabbable.OnReleaseGrab.AddListener(() => releases++);
            EngineHost.Step(2);

            // The hand moves 0.1 past the box centre before the index trigger grabs, so the box is
            // carried at -0.1 in z. A hand at (1,2,0.1) puts it at (1,2,0) with no frame step,
            // since the box is the hand's child.
            right.position = new Vector3(0, 1, 0.1f);
            EngineHost.Step();
            Trigger(false, true, 1f);
            EngineHost.Step();
            Assert.Same(right, box.transform.parent);
            Assert.False(hand.activeSelf);
            right.position = new Vector3(1, 2, 0.1f);
            Near(new Vector3(1, 2, 0), box.transform.position);

            // Release puts the box back under the shelf and shows the hand again, with one grab
            // and one release counted.
            Trigger(false, true, 0f);
            EngineHost.Step();
            Assert.Same(shelf, box.transform.parent);
            Assert.True(hand.activeSelf);
            Assert.Equal((1, 1), (grabs, releases));
        }

        [Fact]
        public void EachHandEnteringOrLeavingAZoneIsTold()
        {
            var (left, right) = Controllers(true);
            right.gameObject.AddComponent<SphereCollider>().radius = 0.05f;
            left.gameObject.AddComponent<SphereCollider>().radius = 0.05f;
            left.position = right.position = new Vector3(0, 1, -2);
            // The stranger cube belongs to no controller, so moving it into the zone must not
            // count.
            var stranger = Cube(new Vector3(0, 1, -2), 0.1f);
            EventSystemWithVR(false);
            var box = TriggerBox(new Vector3(0, 1, 0));
            var zone = box.AddComponent<VRTriggerZoneObject>();
            box.SetActive(true);
            var heard = new List<string>();
            zone.OnEnter.AddListener(() => heard.Add("enter"));
            zone.OnExit.AddListener(() => heard.Add("exit"));
            EngineHost.Step(2);

            // Right enters, left enters, right leaves: two enters and one exit.
            stranger.transform.position = new Vector3(0, 1, 0);
            right.position = new Vector3(0, 1, 0);
            EngineHost.Step(2);
            left.position = new Vector3(0, 1, 0);
            EngineHost.Step(2);
            right.position = new Vector3(0, 1, -2);
            EngineHost.Step(2);
            Assert.Equal(new[] { "enter", "enter", "exit" }, heard);
            // Deactivating the zone while the left hand is still inside reports that hand's exit
            // at once.
            box.SetActive(false);
            Assert.Equal(new[] { "enter", "enter", "exit", "exit" }, heard);
        }

        // ---- drag limits and snapping

        static (Transform right, GameObject box) DragScene(Vector3 boxAt, float size = 1f)
        {
            // Puts the right controller at (0,1,0) and returns a draggable box inactive, so limit
            // components can be added and set before it starts.
            var (_, right) = Controllers(true);
            right.position = new Vector3(0, 1, 0);
            var box = Cube(boxAt, size);
            box.SetActive(false);
            box.AddComponent<JalvirelVRDraggableObject>();
            return (right, box);
        }

        [Fact]
        public void AFrozenAxisAndARangeHoldTheDraggedObject()
        {
            var (right, box) = DragScene(new Vector3(0, 1, 3));
            var limits = box.AddComponent<JalvirelVRDraggableLimits>();
            // The dead zone is off so the first movement applies at once.
            limits.limitDeadZone = false;
            limits.XAxisMoveMode = JalvirelVRDraggableLimits.AxisMode.Freeze;
            limits.YAxisMoveMode = JalvirelVRDraggableLimits.AxisMode.Range;
            limits.YLimits = new Range(0.5f, 1.5f);
            box.SetActive(true);
            EventSystemWithVR(false);
            EngineHost.Step();

            // The drag starts with the box at (0,1,3), and moving the controller by (1,2,1)
            // proposes (1,3,4). X is frozen at 0, y is clamped to the top of 0.5..1.5 and z is
            // free, giving (0,1.5,4).
            Trigger(true, true, 1f);
            EngineHost.Step();
            right.position = new Vector3(1, 3, 1);
            EngineHost.Step();
            Near(new Vector3(0, 1.5f, 4), box.transform.position);
        }

        [Fact]
        public void ARaycastLimitPullsTheObjectOntoTheSurfaceBehindIt()
        {
            // The box starts one unit along the controller's 45 degree downward ray from (0,2,0),
            // at about (0, 2 - 0.707, 0.707).
            var (right, box) = DragScene(new Vector3(0, 1.293f, 0.707f), 0.2f);
            right.position = new Vector3(0, 2, 0);
            right.rotation = Quaternion.Euler(45, 0, 0);
            var pull = box.AddComponent<JalvirelVRDraggableRaycastLimits>();
            pull.ValidTargetsLayers = 1 << FloorLayer;
            box.SetActive(true);
            Floor();
            EventSystemWithVR(false);
            EngineHost.Step();

            // Just after grabbing, the drag is not yet valid. Once the controller has moved
            // forward to z 0.2, the ray meets the floor at z 0.2 + 2 = 2.2 and the box is pulled
            // there.
            Trigger(true, true, 1f);
            EngineHost.Step();
            Assert.False(pull.IsValidDrag);
            right.position = new Vector3(0, 2, 0.1f);
            EngineHost.Step();
            right.position = new Vector3(0, 2, 0.2f);
            EngineHost.Step();
            Assert.True(pull.IsValidDrag);
            Near(new Vector3(0, 0, 2.2f), box.transform.position);
        }

        [Theory]
        [InlineData("grid", 0.3f, 0.9f, -0.1f, 0.25f, 1f, 0f)]
        [InlineData("radius", 3f, 0f, 4f, 0.6f, 0f, 0.8f)]
        public void PositionRulesRewriteTheProposedPose(string rule, float x, float y, float z, float ex, float ey, float ez)
        {
            // Limits are applied directly to a proposed pose, with no drag. The grid rule snaps
            // each axis to the nearest multiple of 0.25, so (0.3,0.9,-0.1) becomes (0.25,1,0). The
            // radius rule pulls (3,0,4), which is 5 from the anchor at the origin, back to
            // distance 1 on the same line: (0.6,0,0.8).
            var box = new GameObject("Box");
            box.SetActive(false);
            box.AddComponent<JalvirelVRDraggableObject>();
            var limits = box.AddComponent<JalvirelVRDraggableLimits>();
            limits.limitDeadZone = false;
            limits.limitPositionToGrid = rule == "grid";
            limits.PositionGridSize = 0.25f;
            limits.limitDistanceFromPoint = rule == "radius";
            limits.targetPoint = new GameObject("Anchor").transform;
            box.SetActive(true);

            // TransformValues is built from the transform, and LimitMovement rewrites its
            // worldPosition in place.
            TransformValues to = box.transform;
            to.worldPosition = new Vector3(x, y, z);
            limits.LimitMovement(box.transform, to, null);
            Near(new Vector3(ex, ey, ez), to.worldPosition);
        }

        [Fact]
        public void TheDeadZoneHoldsTheObjectUntilTheDragPassesIt()
        {
            var box = new GameObject("Box");
            var drag = box.AddComponent<JalvirelVRDraggableObject>();
            var limits = box.AddComponent<JalvirelVRDraggableLimits>();
            box.transform.position = new Vector3(1, 0, 0);
            // Invoking OnDragBegin directly records (1,0,0) as the drag start for the dead zone.
            drag.OnDragBegin.Invoke(box.transform);

            // A 0.3 move stays inside the dead zone and is held at the start, while a 0.6 move
            // passes it and is taken. Going back to 0.3 afterwards is accepted, so the dead zone
            // only holds the object until it has once been passed.
            TransformValues to = box.transform;
            to.worldPosition = new Vector3(1.3f, 0, 0);
            limits.LimitMovement(box.transform, to, null);
            Assert.Equal(new Vector3(1, 0, 0), to.worldPosition);
            to.worldPosition = new Vector3(1.6f, 0, 0);
            limits.LimitMovement(box.transform, to, null);
            Assert.Equal(new Vector3(1.6f, 0, 0), to.worldPosition);
            to.worldPosition = new Vector3(1.3f, 0, 0);
            limits.LimitMovement(box.transform, to, null);
            Assert.Equal(new Vector3(1.3f, 0, 0), to.worldPosition);
        }

        [Fact]
        public void RotationIsClampedToItsRangeAndSnappedToItsGrid()
        {
            var box = new GameObject("Box");
            box.AddComponent<JalvirelVRDraggableObject>();
            var limits = box.AddComponent<JalvirelVRDraggableLimits>();
            limits.YAxisRotateMode = JalvirelVRDraggableLimits.AxisMode.Range;
            limits.YRotationLimits = new Range(-30, 30);
            limits.XAxisRotateMode = JalvirelVRDraggableLimits.AxisMode.Freeze;
            limits.limitRotationToGrid = true;
            limits.RotationGridSize = 10;

            // For Euler (20,90,14), X is frozen to 0, Y is clamped from 90 to 30, and the 10
            // degree grid takes Z from 14 to 10.
            TransformValues to = box.transform;
            to.worldRotation = Quaternion.Euler(20, 90, 14);
            limits.LimitRotation(box.transform, to, null);
            var e = to.worldRotation.eulerAngles;
            Assert.Equal((0f, 30f, 10f), (Mathf.Round(e.x), Mathf.Round(e.y), Mathf.Round(e.z)));
        }

        [Fact]
        public void ALimitOnAnObjectThatCannotBeDraggedTurnsItselfOff()
        {
            // The object has no draggable component, so each limit disables itself when added and
            // logs why. A frame is then stepped with both limits off.
            var go = new GameObject("Static");
            var limits = go.AddComponent<JalvirelVRDraggableLimits>();
            var pull = go.AddComponent<JalvirelVRDraggableRaycastLimits>();
            Assert.False(limits.enabled);
            Assert.False(pull.enabled);
            Assert.Contains("is attached to a GameObject that is not draggable", Log);
            EngineHost.Step();
        }

        [Fact]
        public void SnappingNodesLightUpWhileDraggedAndHoldTheObjectAtAnotherNode()
        {
            // The node prefab has a small sphere collider, a renderer with a material, and colours
            // for the inactive, active and snapping states.
            var nodePrefab = EngineHost.CreatePrefab("Node");
            nodePrefab.AddComponent<SphereCollider>().radius = 0.02f;
            var node = nodePrefab.AddComponent<JalvirelVRSnappingNode>();
            node.NodeRenderer = nodePrefab.AddComponent<MeshRenderer>();
            node.NodeRenderer.sharedMaterial = new Material(Shader.Find("Standard"));
            node.ActiveColor = Color.green;
            node.InActiveColor = Color.grey;
            node.SnappingColor = Color.yellow;
            var (right, a) = DragScene(new Vector3(0, 1, 3), 0.5f);
            // A 0.5 cube at (0,1,3) gets nodes from the prefab, one of them on the corner at
            // (0.25,1.25,3.25).
            a.AddComponent<JalvirelVRSnapableObject>().VertexNodePrefab = nodePrefab;
            a.SetActive(true);
            // A second node, 0.15 further along z and given a thin box collider 1 wide, serves as
            // the snap target.
            var other = Object.Instantiate(nodePrefab, new Vector3(0.25f, 1.25f, 3.4f), Quaternion.identity);
            Object.Destroy(other.GetComponent<SphereCollider>());
            other.AddComponent<BoxCollider>().size = new Vector3(1, 1, 0.02f);
            EventSystemWithVR(false);
            EngineHost.Step(2);
            var aNode = a.GetComponentInChildren<JalvirelVRSnappingNode>();
            Near(new Vector3(0.25f, 1.25f, 3.25f), aNode.transform.position);
            Assert.Equal(Color.grey, aNode.NodeRenderer.material.color);

            // Dragging turns the box's nodes green. Moving the controller 0.1 forward brings the
            // corner node to z 3.35, close enough to the other node to turn it yellow.
            Trigger(true, true, 1f);
            EngineHost.Step(2);
            Assert.Equal(Color.green, aNode.NodeRenderer.material.color);
            right.position = new Vector3(0, 1, 0.1f);
            EngineHost.Step(2);
            Assert.Equal(Color.yellow, aNode.NodeRenderer.material.color);
            // Moving on to z 1 would put the box at z 4, but it is held at 3.15, where its corner
            // node lies on the other node at z 3.4. After release the node is no longer activated.
            right.position = new Vector3(0, 1, 1);
            EngineHost.Step(2);
            Near(new Vector3(0, 1, 3.15f), a.transform.position); // held with its node on the other node
            Trigger(true, true, 0f);
            EngineHost.Step(2);
            Assert.False(aNode.Activated);
        }
    }
}
