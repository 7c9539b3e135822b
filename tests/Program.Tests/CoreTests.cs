// Core systems, input modules, canvases, dialogs, fades and cameras.
using System.Collections.Generic;
using System.Linq;
using Jalvirel;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Each test builds its own scene objects, drives the engine one frame at a time through
    /// EngineHost.Step, and then checks scene state or the captured Log text. Inputs set through
    /// EngineHost are cleared explicitly by the same code that set them, as Click and PressEscape
    /// do, so a test that sets an axis or key owns resetting it.
    /// </summary>
    public class CoreTests : EngineTest
    {
        // ---- scene building, as the host does it

        static Camera MakeCamera(string name = "Main Camera", string tag = "MainCamera", Transform parent = null)
        {
            var go = new GameObject(name);
            // The object stays inactive while its tag, parent and Camera are set up. Unity delays
            // Awake and OnEnable of components on an inactive object, so code that reacts to the
            // camera's activation already sees the final tag and hierarchy.
            go.SetActive(false);
            // With worldPositionStays false, the camera keeps its local pose relative to the
            // parent. The player test depends on the camera sitting under the tagged rig before
            // activation.
            if (parent != null) go.transform.SetParent(parent, false);
            go.tag = tag;
            var cam = go.AddComponent<Camera>();
            go.SetActive(true);
            return cam;
        }

        static GameObject Cube(Vector3 position)
        {
            // CreatePrimitive gives a one-unit cube with a BoxCollider and a renderer, so physics
            // raycasts from the camera can hit it. At z 5, its near face is at z 4.5, which is
            // where the gaze cursor is expected to land.
            var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.transform.position = position;
            return go;
        }

        /// <summary>
        /// Builds an action that flips the active state of one object. Targets start active, so one
        /// run leaves them inactive and a second run turns them back on, as the icon-dimming test
        /// relies on.
        /// </summary>
        static JalvirelAction Toggle(GameObject target) =>
            new JalvirelAction(new JalvirelAction.ToggleObject { targetType = JalvirelAction.TargetType.SingleObject, visibilityObject = target });

        static void Click(int button = 0)
        {
            // Press and release happen on separate frames, so input modules see a frame with the
            // button down and then a frame with it up. Without the second Step, the release, and
            // with it the click, would not be processed before the caller's assertions.
            EngineHost.SetMouseButton(button, true);
            EngineHost.Step();
            EngineHost.SetMouseButton(button, false);
            EngineHost.Step();
        }

        /// <summary>
        /// Logs pointer callbacks in the order they arrive. Comparing the whole list checks both
        /// the order and that enter fires once, not again on press.
        /// </summary>
        class Recorder : MonoBehaviour, IPointerEnterHandler, IPointerDownHandler, IPointerClickHandler
        {
            public List<string> events = new List<string>();
            public void OnPointerEnter(PointerEventData e) => events.Add("enter");
            public void OnPointerDown(PointerEventData e) => events.Add("down");
            public void OnPointerClick(PointerEventData e) => events.Add("click");
        }

        // ---- core systems bootstrap

        [Fact]
        public void FirstUseOfAManagerBringsUpTheCoreSystemsOnce()
        {
            // The camera exists before any manager is touched, so the first frame finds it as the
            // main camera and gives it a PhysicsRaycaster.
            var cam = MakeCamera();

            // The first read of a manager instance is what creates the core systems root. Every
            // later read must return the same objects rather than a new root.
            var scene = JalvirelSceneManager.Instance;

            var root = GameObject.Find("Jalvirel Core Systems");
            Assert.NotNull(root);
            var children = Enumerable.Range(0, root.transform.childCount).Select(i => root.transform.GetChild(i).name).ToList();
            // Assert.Equal compares element by element, so this also fixes the order of the six
            // children.
            Assert.Equal(new[] { "Project Settings", "Scene Settings", "Player Settings", "Module Settings", "Serialization Settings", "Input Settings" }, children);
            Assert.Same(scene, root.transform.Find("Scene Settings").GetComponent<JalvirelSceneManager>());
            var input = root.transform.Find("Input Settings").gameObject;
            Assert.NotNull(input.GetComponent<EventSystem>());
            Assert.NotNull(input.GetComponent<StandaloneInputModule>());
            Assert.Same(JalvirelInputManager.Instance, input.GetComponent<JalvirelInputManager>());
            Assert.NotNull(JalvirelModuleManager.Instance);
            Assert.Same(JalvirelCoreSystems.Instance.PlayerManager, JalvirelPlayerManager.Instance);

            // One frame later, the scene manager instance is unchanged and only one
            // JalvirelCoreSystems exists, so the setup does not run a second time.
            EngineHost.Step();
            Assert.Same(scene, JalvirelSceneManager.Instance);
            Assert.Single(Object.FindObjectsOfType<JalvirelCoreSystems>());
            Assert.NotNull(cam.GetComponent<PhysicsRaycaster>());
            // The log names the camera that received the PhysicsRaycaster.
            Assert.Contains("on the 'Main Camera' camera", Log);
        }

        [Fact]
        public void AnExistingEventSystemIsAdoptedAndAPlacedSceneManagerHostsTheCore()
        {
            MakeCamera();
            // A user-made EventSystem and a scene manager placed by hand both exist before the
            // core is first asked for.
            var es = new GameObject("My Events");
            es.AddComponent<EventSystem>();
            var placed = new GameObject("Placed");
            var sceneManager = placed.AddComponent<JalvirelSceneManager>();

            // The core attaches to the placed scene manager's object instead of building its own
            // root, and it adopts the existing EventSystem.
            var core = JalvirelCoreSystems.Instance;

            Assert.Same(placed, core.gameObject);
            Assert.Same(sceneManager, core.SceneManager);
            Assert.Same(es, core.EventSystem);
            // The adopted EventSystem is renamed and moved under the core object. No
            // StandaloneInputModule is added to it, and the missing setup message shows that no
            // new root was built.
            Assert.Equal("Input Settings", es.name);
            Assert.Same(placed.transform, es.transform.parent);
            Assert.Null(es.GetComponent<StandaloneInputModule>());
            Assert.DoesNotContain("Setting up the core systems", Log);
        }

        // ---- main camera and player

        [Fact]
        public void PlayerIsTheTaggedRootAndACameraChangeIsAnnounced()
        {
            // The rig carries the Player tag two levels above the camera. Player resolves to this
            // tagged root, not to the camera's own object.
            var rig = new GameObject("Rig");
            rig.tag = "Player";
            var head = new GameObject("Head");
            head.transform.SetParent(rig.transform);
            var cam = MakeCamera(parent: head.transform);
            EngineHost.Step();
            Assert.Same(rig, JalvirelPlayerManager.Player);
            Assert.NotNull(cam.GetComponent<PhysicsRaycaster>());
            // int.MaxValue is 0x7FFFFFFF, so the raycaster's mask includes layers 0 through 30 and
            // only layer 31 is off.
            Assert.Equal(int.MaxValue, cam.GetComponent<PhysicsRaycaster>().eventMask.value);

            Camera announced = null;
            JalvirelPlayerManager.Instance.RegisterForChangedCameraEvent(c => announced = c);
            // Object.Destroy takes effect at the end of the frame, so a Step is needed before the
            // new camera is made. Otherwise the old camera would still count as main.
            Object.Destroy(cam.gameObject);
            EngineHost.Step();
            var next = MakeCamera("Second");
            EngineHost.Step();
            // Listeners get the new camera. The rig still has the Player tag but no longer holds
            // the camera, so Player becomes the new camera's own object.
            Assert.Same(next, announced);
            Assert.Same(next.gameObject, JalvirelPlayerManager.Player);
            Assert.NotNull(next.GetComponent<PhysicsRaycaster>());
        }

        [Fact]
        public void WithoutAMainCameraAnEyeCameraIsChosenThenAPlayerTaggedOne()
        {
            // No camera is tagged MainCamera here. An untagged camera is passed over in favour of
            // the Player-tagged one, and that choice is visible at once, with no Step.
            MakeCamera("Side", "Untagged");
            var player = MakeCamera("Body", "Player");
            Assert.Same(player, JalvirelPlayerManager.MainCamera);
            // A camera named CenterEyeAnchor takes precedence over the Player-tagged camera once a
            // frame has run.
            var eye = MakeCamera("CenterEyeAnchor", "Untagged");
            EngineHost.Step();
            Assert.Same(eye, JalvirelPlayerManager.MainCamera);
        }

        [Fact]
        public void TheResetCameraButtonTellsItsListeners()
        {
            MakeCamera();
            int resets = 0;
            JalvirelPlayerManager.Instance.RegisterForResetCameraEvent(() => resets++);
            // The ResetCamera button is held down for three frames and never released. The single
            // expected call shows that listeners are told once per press, not once per held frame.
            EngineHost.SetButton("ResetCamera", true);
            EngineHost.Step(3);
            Assert.Equal(1, resets);
        }

        // ---- gaze input module

        static GameObject CursorPrefab(string name, bool animated)
        {
            // Builds a cursor prefab with a hover-cursor component and a child object.
            var prefab = EngineHost.CreatePrefab(name);
            var child = new GameObject("Visual");
            child.transform.SetParent(prefab.transform);
            prefab.AddComponent<RectTransform>();
            var hover = prefab.AddComponent<JalvirelHoverCursor>();
            // Only the gaze-to-click variant gets an Animator and a clip, because Gaze passes
            // gazeToClick as the animated flag for the main cursor.
            if (animated)
            {
                hover.animator = prefab.AddComponent<Animator>();
                hover.animationClip = new AnimationClip();
            }
            return prefab;
        }

        static JalvirelGazeInputModule Gaze(bool gazeToClick)
        {
            var go = new GameObject("Gaze");
            // The gaze module's object stays inactive until both cursor prefabs and the
            // GazeToClick flag are assigned, so its activation code sees the finished setup. It
            // carries its own EventSystem next to the module.
            go.SetActive(false);
            go.AddComponent<EventSystem>();
            var gaze = go.AddComponent<JalvirelGazeInputModule>();
            gaze.cursorPrefab = CursorPrefab("Cursor", gazeToClick);
            gaze.secondaryCursorPrefab = CursorPrefab("Secondary", false);
            gaze.GazeToClick = gazeToClick;
            go.SetActive(true);
            return gaze;
        }

        [Fact]
        public void GazeAtTheScreenCentreSendsEnterDownAndClickToTheObjectAndListeners()
        {
            MakeCamera();
            var target = Cube(new Vector3(0, 0, 5));
            var rec = target.AddComponent<Recorder>();
            var gaze = Gaze(false);
            var heard = new List<string>();
            // Listeners registered on the input manager get the same enter event as the object,
            // with the raycast target set. The null-conditional covers an event that has no target
            // object.
            JalvirelInputManager.Instance.RegisterForInputEvent<IPointerEnterHandler>(e => heard.Add(e.pointerCurrentRaycast.gameObject?.name));

            // Two frames pass before any check. After them, the centre ray from the camera at the
            // origin hits the cube straight ahead.
            EngineHost.Step(2);
            Assert.Equal(new[] { "enter" }, rec.events);
            Assert.Contains(target.name, heard);
            Assert.True(gaze.Cursor.gameObject.activeSelf);
            // The unit cube centred at z 5 has its near face at z 4.5. The cursor is expected
            // exactly on that hit point, with x and y 0 on the centre line.
            Assert.Equal(new Vector3(0, 0, 4.5f), gaze.Cursor.position);

            Click();
            // The click adds down and then click, with no second enter, because the gaze never
            // left the cube.
            Assert.Equal(new[] { "enter", "down", "click" }, rec.events);
        }

        [Fact]
        public void GazeClicksAWorldSpaceUIButtonAndPutsTheCursorOnIt()
        {
            MakeCamera();
            var canvas = new GameObject("Panel");
            // The world-space canvas sits 2 units in front of the camera. The 0.01 scale shrinks
            // its canvas units to a small panel in world units.
            canvas.transform.position = new Vector3(0, 0, 2);
            canvas.transform.localScale = Vector3.one * 0.01f;
            canvas.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            canvas.AddComponent<GraphicRaycaster>();
            var go = new GameObject("Button");
            // The button stays inactive until its toggle action is in place. Its Image is what the
            // canvas's GraphicRaycaster hits.
            go.SetActive(false);
            go.transform.SetParent(canvas.transform, false);
            go.AddComponent<Image>();
            var button = go.AddComponent<JalvirelUIButton>();
            var target = new GameObject("Target");
            button.actionCollection.Add(Toggle(target));
            go.SetActive(true);
            var gaze = Gaze(false);

            EngineHost.Step(2);
            Click();
            Assert.False(target.activeSelf);
            Assert.True(gaze.Cursor.gameObject.activeSelf);
            // The cursor is placed on the canvas plane at z 2, checked to three decimals, rather
            // than on any physics surface.
            Assert.Equal(2f, gaze.Cursor.position.z, 3);
        }

        [Fact]
        public void AnObjectWithoutAClickHandlerShowsOnlyTheSecondaryCursorWhenTagged()
        {
            MakeCamera();
            var plain = Cube(new Vector3(0, 0, 5));
            // The plain cube has no click handler. This tag is what makes the module show the
            // secondary cursor instead of the main one.
            plain.tag = "Jalvirel Secondary Cursor";
            var gaze = Gaze(false);
            EngineHost.Step(2);
            Assert.False(gaze.Cursor.gameObject.activeSelf);
            Assert.True(gaze.secondaryCursor.gameObject.activeSelf);
            // Removing the tag hides the secondary cursor within one frame, so the tag is checked
            // again while the gaze rests on the object.
            plain.tag = "Untagged";
            EngineHost.Step();
            Assert.False(gaze.secondaryCursor.gameObject.activeSelf);
        }

        [Fact]
        public void GazeToClickClicksAfterTheDwellTime()
        {
            MakeCamera();
            var rec = Cube(new Vector3(0, 0, 5)).AddComponent<Recorder>();
            // The gaze-to-click module uses the animated cursor prefab.
            Gaze(true);

            // No click is expected after 60 steps. After 240 steps in all, exactly one click is
            // expected, so a steady gaze does not click again within that span.
            EngineHost.Step(60);
            Assert.DoesNotContain("click", rec.events);
            EngineHost.Step(3 * 60);
            Assert.Equal(1, rec.events.Count(e => e == "click"));
        }

        [Fact]
        public void AGazePressThatDoesNotMoveClicksA3DObjectButtonAndAnOrbitSurface()
        {
            // The orbit camera starts 20 units from an orbit point at the origin, looking at the
            // cube built there next.
            var cam = OrbitCamera(new GameObject("Point").AddComponent<JalvirelCameraOrbitPoint>(), 20);
            var cube = Cube(Vector3.zero);
            // The same cube carries both an orbit surface and an object button, so one click
            // reaches both.
            cube.AddComponent<JalvirelCameraOrbitSurface>();
            var target = new GameObject("3D target");
            cube.AddComponent<JalvirelObjectButton>().clickActions.Add(Toggle(target));
            Gaze(false);
            EngineHost.Step(2);
            Click();
            Assert.False(target.activeSelf);
            Assert.False(cam.userInputEnabled); // the camera is on its way to the gazed spot
        }

        class DragRecorder : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
        {
            public List<string> events = new List<string>();
            public List<Vector2> deltas = new List<Vector2>();
            public void OnBeginDrag(PointerEventData e) => events.Add("begin");
            public void OnDrag(PointerEventData e) { events.Add("drag"); deltas.Add(e.delta); }
            public void OnEndDrag(PointerEventData e) => events.Add("end");
        }

        [Fact]
        public void AGazeDragFollowsThePressedObjectWithSmallSteps()
        {
            var cam = MakeCamera();
            // The pressed cube is straight ahead. The other cube at x 3 lies about 31 degrees to
            // the right, inside the 40 degrees the camera turns while the button is held.
            var pressed = Cube(new Vector3(0, 0, 5)).AddComponent<DragRecorder>();
            var other = Cube(new Vector3(3, 0, 5)).AddComponent<DragRecorder>();
            Gaze(false);
            EngineHost.Step(2);

            EngineHost.SetMouseButton(0, true);
            EngineHost.Step();
            // The camera yaws 4 degrees per frame for 10 frames while the button is held, which
            // moves the gaze point across the other cube.
            for (int i = 1; i <= 10; i++) { cam.transform.rotation = Quaternion.Euler(0, 4 * i, 0); EngineHost.Step(); }
            EngineHost.SetMouseButton(0, false);
            EngineHost.Step();

            // Drag events stay with the object that was pressed, even when the gaze passes over
            // the other cube.
            Assert.Empty(other.events);
            Assert.Equal("begin", pressed.events.First());
            Assert.Equal("end", pressed.events.Last());
            // There is one OnDrag per turning frame. Each delta x must fall between -200 and -10,
            // so every frame moves by a bounded, non-zero amount in the same direction.
            Assert.Equal(10, pressed.deltas.Count);
            Assert.All(pressed.deltas, d => Assert.InRange(d.x, -200f, -10f));
        }

        // ---- several input modules

        class CountingModule : BaseInputModule
        {
            /// <summary>
            /// Counts the Process calls the event system routes to this module.
            /// </summary>
            public int processed;
            public override void Process() => processed++;
        }

        [Fact]
        public void MultipleInputSupportRunsEveryModuleEachFrame()
        {
            MakeCamera();
            var go = new GameObject("Events");
            // The object stays inactive until all three modules are added, so
            // MultipleInputSystemSupport is present when the EventSystem first picks its module.
            go.SetActive(false);
            var es = go.AddComponent<EventSystem>();
            go.AddComponent<StandaloneInputModule>();
            var counting = go.AddComponent<CountingModule>();
            var multi = go.AddComponent<MultipleInputSystemSupport>();
            go.SetActive(true);

            // The first frame is left out of the count, because the switch of the current module
            // happens then.
            EngineHost.Step();
            int before = counting.processed;
            EngineHost.Step(3);
            Assert.Same(multi, es.currentInputModule);
            // Three frames give exactly three Process calls, so the multi-module support runs this
            // module once per frame, even though it is not the EventSystem's current module.
            Assert.Equal(before + 3, counting.processed);
            Assert.Contains("Previous primary input module was", Log);
        }

        // ---- escape handlers and scroll

        [Fact]
        public void EscapeRunsTheLastPushedHandlerThenQuits()
        {
            MakeCamera();
            int ran = 0;
            // OnApplicationQuit on this listener reports when Escape ends the application.
            var quitter = new GameObject("Quit listener").AddComponent<QuitListener>();
            JalvirelInputManager.PushEscapeHandler(() => ran++);

            // The first Escape runs the only pushed handler and does not quit. The unchanged count
            // on the second press shows that the handler is removed once it has run.
            PressEscape();
            Assert.Equal(1, ran);
            Assert.False(quitter.quit);
            // With no handlers left, Escape quits the application.
            PressEscape();
            Assert.Equal(1, ran);
            Assert.True(quitter.quit);
        }

        /// <summary>
        /// Records Unity's OnApplicationQuit message on a plain flag.
        /// </summary>
        class QuitListener : MonoBehaviour
        {
            public bool quit;
            void OnApplicationQuit() => quit = true;
        }

        /// <summary>
        /// Uses the same down-frame then up-frame pattern as Click, so the key counts as one press.
        /// </summary>
        static void PressEscape()
        {
            EngineHost.SetKey(KeyCode.Escape, true);
            EngineHost.Step();
            EngineHost.SetKey(KeyCode.Escape, false);
            EngineHost.Step();
        }

        [Fact]
        public void ScrollIsSmoothedOverTheLastFiveFrames()
        {
            MakeCamera();
            var im = JalvirelInputManager.Instance;
            // Five frames with no scroll run before the scroll is set.
            EngineHost.Step(5);
            // The scroll value set on the host applies to one frame only. On the next frame, the
            // latest smoothed delta is back at 0 without a reset call.
            EngineHost.SetScroll(new Vector2(0, 1f));
            EngineHost.Step();
            Assert.Equal(1f, JalvirelInputManager.latestSmoothedScrollDelta, 3);
            // After a single frame of 1, the checks expect 0.5 from smoothedScrollDelta(0.5f). One
            // frame later they expect 0.25, so the smoothed value halves across that frame.
            Assert.Equal(0.5f, JalvirelInputManager.smoothedScrollDelta(0.5f), 3);
            EngineHost.Step();
            Assert.Equal(0f, JalvirelInputManager.latestSmoothedScrollDelta, 3);
            Assert.Equal(0.25f, JalvirelInputManager.smoothedScrollDelta(0.5f), 3);
        }
    
        // ---- canvases

        static JalvirelMenu Menu(Vector3 position, out GameObject expanded, out CanvasGroup fade)
        {
            // The canvas stays inactive so callers can add actions before activating it. The
            // expanded root sits under the fade object, so hiding the fade object also hides the
            // expanded UI.
            var go = new GameObject("Menu");
            go.SetActive(false);
            go.transform.position = position;
            go.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            go.AddComponent<GraphicRaycaster>();
            var fadeGo = new GameObject("Fade");
            fadeGo.transform.SetParent(go.transform, false);
            fade = fadeGo.AddComponent<CanvasGroup>();
            expanded = new GameObject("Expanded");
            expanded.transform.SetParent(fadeGo.transform, false);
            var menu = go.AddComponent<JalvirelMenu>();
            menu.canvasFadeGroup = fade;
            menu.expandedUIRoot = expanded;
            return menu;
        }

        [Fact]
        public void AWorldCanvasFacesThePlayerFadesWithDistanceAndTogglesWithItsActions()
        {
            MakeCamera();
            // The menu is 0.75 units to the right of the camera at the origin.
            var menu = Menu(new Vector3(0.75f, 0, 0), out var expanded, out var fade);
            var target = new GameObject("Off target");
            menu.toggleOffActions.Add(Toggle(target));
            menu.gameObject.SetActive(true);

            EngineHost.Step();
            // At 0.75 units, the expected fade alpha is 0.5. A yaw of 90 degrees is the rotation
            // whose forward axis points along +x, from the camera toward the canvas.
            Assert.Equal(0.5f, fade.alpha, 3);
            Assert.Equal(90f, menu.transform.eulerAngles.y, 2);

            // At 0.25 units, the fade object is switched off completely rather than given a low
            // alpha.
            menu.transform.position = new Vector3(0, 0, 0.25f);
            EngineHost.Step();
            Assert.False(fade.gameObject.activeSelf);

            // Toggling off hides the expanded root and runs the toggle-off actions in the same
            // call, with no Step in between.
            menu.Toggle(false);
            Assert.False(expanded.activeSelf);
            Assert.False(target.activeSelf);
        }

        [Fact]
        public void AHUDCanvasIsAScreenOverlayOnDesktopAndNeverFades()
        {
            MakeCamera();
            // The menu is placed 200 units away, far beyond the 0.75 that already gave half alpha,
            // so an alpha of 1 here comes only from the HUD mode.
            var menu = Menu(new Vector3(0, 0, 200), out _, out var fade);
            menu.gameObject.SetActive(true);
            menu.IsHUD = true;
            EngineHost.Step();
            Assert.Equal(RenderMode.ScreenSpaceOverlay, menu.canvas.renderMode);
            Assert.Equal(1f, fade.alpha);
            // Clearing IsHUD restores WorldSpace right away, with no Step in between.
            menu.IsHUD = false;
            Assert.Equal(RenderMode.WorldSpace, menu.canvas.renderMode);
        }

        [Fact]
        public void AClickedSceneButtonOpensItsCanvasAndHidesUntilItCloses()
        {
            MakeCamera();
            var core = JalvirelCoreSystems.Instance;
            var menu = Menu(new Vector3(0, 3, 2), out var expanded, out _);
            menu.gameObject.SetActive(true);
            // The menu starts closed, so the scene button's action has to open it.
            menu.Toggle(false);

            var go = new GameObject("Scene Button");
            go.SetActive(false);
            go.transform.position = new Vector3(0, 0, 2);
            // The scene button's canvas is 2 units ahead and shrunk to a small panel. The Image
            // child takes the raycast, and its Button forwards clicks to the scene button.
            go.transform.localScale = Vector3.one * 0.01f;
            go.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            go.AddComponent<GraphicRaycaster>();
            var img = new GameObject("Image");
            img.transform.SetParent(go.transform, false);
            img.AddComponent<Image>();
            var sceneButton = go.AddComponent<JalvirelSceneButton>();
            // ManageCanvas with a single target points the action at this one menu.
            sceneButton.actionCollection.Add(new JalvirelAction(new JalvirelAction.ManageCanvas { canvasTargetType = JalvirelAction.TargetType.SingleObject, canvas = menu }));
            img.AddComponent<Button>().onClick.AddListener(sceneButton.OnClick);
            go.SetActive(true);
            EngineHost.Step();

            EngineHost.SetMousePosition(new Vector3(Screen.width / 2, Screen.height / 2, 0));
            Click();
            Assert.True(expanded.activeSelf);
            // While the menu it opened is open, the scene button's own object is hidden. Closing
            // the menu brings it back.
            Assert.False(go.activeSelf);
            menu.Toggle(false);
            Assert.True(go.activeSelf);
        }

        [Fact]
        public void AnInfoPanelShowsTheClickedTabWithItsSound()
        {
            MakeCamera();
            var go = new GameObject("Info");
            go.SetActive(false);
            go.transform.position = new Vector3(0, 0, 2);
            go.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            go.AddComponent<GraphicRaycaster>();
            var panel = go.AddComponent<JalvirelInfoPanel>();
            panel.mainImage = new GameObject("Main Image").AddComponent<Image>();
            panel.mainText = new GameObject("Main Text").AddComponent<Text>();
            // 44100 samples at 44100 Hz make a one-second mono clip. Only tab 1 gets it; tab 0 has
            // no sound.
            var clip = AudioClip.Create("tab two", 44100, 1, 44100, false);
            for (int i = 0; i < 2; i++)
            {
                var b = new GameObject("Tab " + i);
                b.transform.SetParent(go.transform, false);
                b.AddComponent<Image>();
                var tabButton = b.AddComponent<JalvirelUIButton>();
                tabButton.ID = i;
                panel.tabs.Add(new JalvirelInfoPanel.Tab { tabButton = tabButton, text = "text " + i, audioClip = i == 1 ? clip : null });
            }
            // Activation shows tab 0's text before any click.
            go.SetActive(true);
            Assert.Equal("text 0", panel.mainText.text);

            // ClickOn sends the click straight to the tab's button object, so no raycasting or
            // layout is involved.
            ClickOn(panel.tabs[1].tabButton.gameObject);
            Assert.Equal("text 1", panel.mainText.text);
            // Clicking tab 1 swaps in its text and starts its clip.
            Assert.True(JalvirelAudioManager.IsPlaying(clip));
        }

        // ---- pop-ups

        static JalvirelSceneButton PopupButton(float seconds)
        {
            var go = new GameObject("Popup");
            go.SetActive(false);
            go.transform.position = new Vector3(0, 0, 2);
            go.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            go.AddComponent<GraphicRaycaster>();
            var img = new GameObject("Image");
            img.transform.SetParent(go.transform, false);
            img.AddComponent<Image>();
            var button = go.AddComponent<JalvirelSceneButton>();
            // The popup options sit on the same object as the scene button. Toggle on the button
            // is what starts and stops the popup's lifetime.
            var popup = go.AddComponent<JalvirelPopupOptions>();
            popup.ShouldHideAfterTime = BoolOrDefault.True;
            popup.HideAfterTimeSeconds = seconds;
            go.SetActive(true);
            return button;
        }

        [Fact]
        public void APopupClosesItselfAfterItsTime()
        {
            MakeCamera();
            var popup = PopupButton(2f);
            // The popup is closed and then opened, so its timing starts from this opening.
            popup.Toggle(false);
            popup.Toggle(true);
            // The popup must still be open after 110 steps and closed by 130. The two-second hide
            // time falls between these checks.
            EngineHost.Step(110);
            Assert.True(popup.gameObject.activeSelf);
            EngineHost.Step(20);
            Assert.False(popup.gameObject.activeSelf);
        }

        [Fact]
        public void APopupClosedByHandAndReopenedGetsItsFullTimeAgain()
        {
            MakeCamera();
            var popup = PopupButton(2f);
            popup.Toggle(false);
            popup.Toggle(true);
            EngineHost.Step(60);
            // The popup is closed by hand 60 steps in and reopened 30 steps later.
            popup.Toggle(false);
            EngineHost.Step(30);
            popup.Toggle(true);
            // If the timer carried over the first 60 steps, it would stand at 120 here, past the
            // 110 at which the first popup test still saw it open. The popup is expected open, so
            // the time restarts on reopening.
            EngineHost.Step(60);
            Assert.True(popup.gameObject.activeSelf);
            EngineHost.Step(70);
            Assert.False(popup.gameObject.activeSelf);
        }

        [Fact]
        public void APopupClosesWhenThePlayerMovesAway()
        {
            var cam = MakeCamera();
            var popup = PopupButton(0f);
            // With the timed hide back at its default, only the distance rule is left to close the
            // popup.
            popup.GetComponent<JalvirelPopupOptions>().ShouldHideAfterTime = BoolOrDefault.DefaultValue;
            popup.Toggle(false);
            popup.Toggle(true);
            EngineHost.Step(10);
            Assert.True(popup.gameObject.activeSelf);
            // The camera moves 1.5 units to the side of where it stood when the popup opened, and
            // the popup closes within 10 steps.
            cam.transform.position = new Vector3(1.5f, 0, 0);
            EngineHost.Step(10);
            Assert.False(popup.gameObject.activeSelf);
        }

        [Fact]
        public void APopupClosesWhenTheGazeLeavesIt()
        {
            var cam = MakeCamera();
            Gaze(false);
            var popup = PopupButton(0f);
            var options = popup.GetComponent<JalvirelPopupOptions>();
            options.ShouldHideAfterTime = BoolOrDefault.DefaultValue;
            // The timed hide is off and look-away hiding is on. The 0.01 scale makes the popup a
            // small target for the gaze.
            options.ShouldHideOnLookAway = BoolOrDefault.True;
            popup.transform.localScale = Vector3.one * 0.01f;
            popup.Toggle(false);
            popup.Toggle(true);
            EngineHost.Step(5);
            Assert.True(popup.gameObject.activeSelf);
            // Yawing 90 degrees moves the gaze off the popup, which closes within two steps.
            cam.transform.rotation = Quaternion.Euler(0, 90, 0);
            EngineHost.Step(2);
            Assert.False(popup.gameObject.activeSelf);
        }

        // ---- dialog box, fade to a scene

        static GameObject DialogPrefab()
        {
            var prefab = EngineHost.CreatePrefab("Dialog");
            var text = new GameObject("Text");
            text.transform.SetParent(prefab.transform);
            var root = new GameObject("Buttons");
            root.transform.SetParent(prefab.transform);
            var button = EngineHost.CreatePrefab("Dialog Button");
            button.AddComponent<RectTransform>();
            // Text and Button share one object, so labels are later read with GetComponent<Text>
            // on each button.
            button.AddComponent<Text>();
            button.AddComponent<Button>();
            // The dialog box type is looked up by name in the assembly of JalvirelSceneManager. If
            // the type or a field name changes, the lookup returns null and setup fails with an
            // exception.
            var box = prefab.AddComponent(typeof(JalvirelSceneManager).Assembly.GetType("Jalvirel.JalvirelDialogBox"));
            var t = box.GetType();
            // GetField with only a name finds public fields. Each field is assigned on the
            // component instance that AddComponent returned.
            t.GetField("DialogText").SetValue(box, text.AddComponent<Text>());
            t.GetField("DialogButtonsRoot").SetValue(box, root.transform);
            t.GetField("DialogButtonPrefab").SetValue(box, button);
            return prefab;
        }

        static void SceneManagerWithDialog()
        {
            var go = new GameObject("Scene Settings");
            // The scene manager is inactive while its dialog prefab is assigned, so it is present
            // when the manager's activation code runs.
            go.SetActive(false);
            go.AddComponent<JalvirelSceneManager>().DialogBoxPrefab = DialogPrefab();
            go.SetActive(true);
        }

        /// <summary>
        /// Sends a left click directly to the object through ExecuteEvents. This skips raycasts and
        /// the pointer down and up events, so only click handlers on that object run.
        /// </summary>
        static void ClickOn(GameObject go) =>
            ExecuteEvents.Execute(go, new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left }, ExecuteEvents.pointerClickHandler);

        [Fact]
        public void AJumpAskedInADialogFadesToTheSceneOnOkAndDoesNothingOnCancel()
        {
            bool built = false;
            // The registered builder for scene Next sets the flag and adds a camera. The flag
            // shows when the scene load actually happens.
            EngineHost.RegisterScene("Next", () => { built = true; MakeCamera(); });
            MakeCamera();
            SceneManagerWithDialog();
            var core = JalvirelCoreSystems.Instance;
            var cube = Cube(new Vector3(0, 0, 5));
            var objectButton = cube.AddComponent<JalvirelObjectButton>();
            // A LoadScene jump with askBeforeJump shows a dialog first, instead of loading at
            // once.
            objectButton.clickActions.Add(new JalvirelAction(new JalvirelAction.JumpToTarget
                { jumpType = JalvirelAction.JumpToTarget.JumpType.LoadScene, sceneNameTarget = "Next", askBeforeJump = true }));
            EngineHost.Step();

            EngineHost.SetMousePosition(new Vector3(Screen.width / 2, Screen.height / 2, 0));
            Click();
            var dialog = GameObject.Find("Dialog(Clone)");
            Assert.True(dialog.activeSelf);
            // The dialog is found by its instance name and shows the question, with OK first and
            // Cancel second.
            Assert.Equal("Jump to this location?", dialog.transform.Find("Text").GetComponent<Text>().text);
            var buttons = dialog.GetComponentsInChildren<Button>();
            Assert.Equal(new[] { "OK", "Cancel" }, buttons.Select(b => b.GetComponent<Text>().text));

            // Cancel hides the dialog. Over 60 steps, it starts no fade and loads no scene.
            ClickOn(buttons[1].gameObject);
            EngineHost.Step(60);
            Assert.False(dialog.activeSelf);
            Assert.False(JalvirelScreenFadeManager.isFading);
            Assert.False(built);

            Click();
            Assert.True(dialog.activeSelf);
            var ok = dialog.GetComponentsInChildren<Button>().Single(b => b.GetComponent<Text>().text == "OK");
            // Reopening still shows exactly two buttons, so buttons from the earlier showing are
            // not left behind.
            Assert.Equal(2, dialog.GetComponentsInChildren<Button>().Length);
            ClickOn(ok.gameObject);
            // OK starts the fade right away. The scene is built between 20 and 40 steps later,
            // while the screen is covered.
            Assert.True(JalvirelScreenFadeManager.isFading);
            EngineHost.Step(20);
            Assert.False(built);
            EngineHost.Step(20);
            Assert.True(built);
            EngineHost.Step(40);
            Assert.False(JalvirelScreenFadeManager.isFading);
            // Once the fade ends, no camera still carries the fader component. GetComponent with a
            // string finds the component by its type name.
            Assert.Empty(Object.FindObjectsOfType<Camera>().Where(c => c.GetComponent("JalvirelCameraFader") != null));
        }

        [Fact]
        public void ADialogShownOverAnOpenOneKeepsOnlyItsOwnButtons()
        {
            MakeCamera();
            SceneManagerWithDialog();
            var jump = new JalvirelAction(new JalvirelAction.JumpToTarget { jumpType = JalvirelAction.JumpToTarget.JumpType.LoadScene, sceneNameTarget = "Nowhere", askBeforeJump = true });
            // The same jump is asked twice while the first dialog is still open.
            jump.PerformAction();
            jump.PerformAction();
            var dialog = GameObject.Find("Dialog(Clone)");
            EngineHost.Step();
            // The second showing replaces the first one's buttons rather than adding to them, so
            // there are two, not four.
            Assert.Equal(2, dialog.GetComponentsInChildren<Button>().Length);
            ClickOn(dialog.GetComponentsInChildren<Button>()[1].gameObject);
            EngineHost.Step();
            Assert.False(dialog.activeSelf);
            // The inactive-inclusive search finds no buttons, so closing the dialog destroys its
            // buttons rather than hiding them.
            Assert.Empty(dialog.GetComponentsInChildren<Button>(true));

            // OK on a jump whose finished callback asks for the next jump leaves that dialog open with its buttons.
            var move = new JalvirelAction.JumpToTarget { jumpType = JalvirelAction.JumpToTarget.JumpType.MoveCurrentPlayer, fadeBeforeJump = false, askBeforeJump = true };
            // With fadeBeforeJump false, the move and its finished callback run as soon as OK is
            // clicked. The callback opens the LoadScene dialog on the same dialog box.
            new JalvirelAction(move).PerformAction(() => jump.PerformAction());
            EngineHost.Step();
            ClickOn(dialog.GetComponentsInChildren<Button>()[0].gameObject);
            EngineHost.Step();
            Assert.True(dialog.activeSelf);
            Assert.Equal(2, dialog.GetComponentsInChildren<Button>().Length);
        }

        [Fact]
        public void AFadeRunsItsCallbackAtBlackAndChainsACallMadeDuringIt()
        {
            var cam = MakeCamera();
            var calls = new List<string>();
            // A half-second fade adds the fader component to the main camera once a frame has run.
            JalvirelScreenFadeManager.FadeToCallback(() => calls.Add("first"), 0.5f);
            EngineHost.Step();
            Assert.True(JalvirelScreenFadeManager.isFading);
            Assert.NotNull(cam.GetComponent("JalvirelCameraFader"));
            // A second request while the first is running is logged as already running. Its
            // callback is still run after the first one.
            JalvirelScreenFadeManager.FadeToCallback(() => calls.Add("second"), 0.5f);
            Assert.Contains("already running", Log);
            EngineHost.Step(40);
            // Both callbacks run in request order within the next 40 steps. The following 40 steps
            // add no calls and end the fade.
            Assert.Equal(new[] { "first", "second" }, calls);
            EngineHost.Step(40);
            Assert.Equal(new[] { "first", "second" }, calls);
            Assert.False(JalvirelScreenFadeManager.isFading);
            Assert.True(cam.GetComponent("JalvirelCameraFader") == null);
        }

        // ---- UI sounds and 2D audio

        [Fact]
        public void A2DClipFadesInPlaysAndIsRemovedWhenStopped()
        {
            // 441000 samples at 44100 Hz make a ten-second clip, so it is still playing throughout
            // the checks.
            var clip = AudioClip.Create("chime", 44100 * 10, 1, 44100, false);
            var source = JalvirelAudioManager.PlayAudio2D(clip, 1f, 1f);
            EngineHost.Step(30);
            // Thirty steps in, the volume lies between 0.3 and 0.7. It reaches 1 by step 70, so
            // the clip fades in.
            Assert.InRange(source.volume, 0.3f, 0.7f);
            Assert.True(JalvirelAudioManager.IsPlaying(clip));
            EngineHost.Step(40);
            Assert.Equal(1f, source.volume);
            // The playing source's object is parented under the shared Jalvirel Tasks object.
            Assert.Same(source.transform.parent, GameObject.Find("Jalvirel Tasks").transform);

            // StopAll removes the clip's playing object within three steps, so it can no longer be
            // found by the clip's name.
            JalvirelAudioManager.StopAll(clip);
            EngineHost.Step(3);
            Assert.False(JalvirelAudioManager.IsPlaying(clip));
            Assert.Null(GameObject.Find("chime"));
        }

        [Fact]
        public void AClipThatEndsRunsItsCallbackAndAMissingClipIsReported()
        {
            // 4410 samples at 44100 Hz make a 0.1-second clip, so it ends well within the 12 steps
            // below.
            var clip = AudioClip.Create("short", 4410, 1, 44100, false);
            bool done = false;
            JalvirelAudioManager.PlayAudio2D(clip, OnAudioFinished: new GenericCallbackHolder(() => done = true));
            EngineHost.Step(12);
            // When the clip ends, the callback runs and the clip's object is removed.
            Assert.True(done);
            Assert.Null(GameObject.Find("short"));

            // A null clip returns null and logs a message instead of creating a source.
            Assert.Null(JalvirelAudioManager.PlayAudio2D(null));
            Assert.Contains("Attempting to play audio but no clip was passed.", Log);
        }

        [Fact]
        public void AUIButtonPlaysTheSceneClickSound()
        {
            MakeCamera();
            var sm = new GameObject("Scene Settings");
            sm.SetActive(false);
            var click = AudioClip.Create("click", 44100, 1, 44100, false);
            // The click sound is set while the scene manager is inactive, so it is present when
            // the manager activates.
            sm.AddComponent<JalvirelSceneManager>().DefaultClickSound = click;
            sm.SetActive(true);
            var button = OverlayButton(out _);
            // A plain UI button with no actions still plays the scene's default click sound. One
            // Step is needed before the check.
            ClickOn(button.gameObject);
            EngineHost.Step();
            Assert.True(JalvirelAudioManager.IsPlaying(click));
        }

        // ---- buttons that run actions, clicked with the mouse

        static JalvirelUIButton OverlayButton(out GameObject canvasGo)
        {
            canvasGo = new GameObject("HUD");
            // The overlay canvas covers the screen. A new RectTransform has its anchors at the
            // centre by default, so the 200 by 80 button sits under the screen-centre mouse
            // position.
            canvasGo.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            canvasGo.AddComponent<GraphicRaycaster>();
            var go = new GameObject("Button");
            go.SetActive(false);
            go.transform.SetParent(canvasGo.transform, false);
            go.AddComponent<RectTransform>().sizeDelta = new Vector2(200, 80);
            go.AddComponent<Image>();
            var button = go.AddComponent<JalvirelUIButton>();
            go.SetActive(true);
            return button;
        }

        [Fact]
        public void MouseClicksReachAUIButtonAndA3DObjectButton()
        {
            MakeCamera();
            var core = JalvirelCoreSystems.Instance;
            var uiTarget = new GameObject("UI target");
            var button = OverlayButton(out _);
            button.actionCollection.Add(Toggle(uiTarget));
            int clickedId = -1;
            button.ID = 3;
            // Click listeners get the button's ID, so 3 is expected here.
            button.RegisterForClickEvent(id => clickedId = id);
            EngineHost.Step();

            EngineHost.SetMousePosition(new Vector3(Screen.width / 2, Screen.height / 2, 0));
            Click();
            Assert.False(uiTarget.activeSelf);
            Assert.Equal(3, clickedId);

            // The button is hidden so that the next centre click reaches the cube rather than the
            // overlay.
            button.gameObject.SetActive(false);
            var cube = Cube(new Vector3(0, 0, 5));
            // Reading material gives the renderer its own instance. That instance is what
            // sharedMaterial has to return once the highlight is removed.
            var original = cube.GetComponent<Renderer>().material;
            var objectButton = cube.AddComponent<JalvirelObjectButton>();
            objectButton.highlightMaterial = new Material(Shader.Find("Standard"));
            var target = new GameObject("3D target");
            objectButton.clickActions.Add(Toggle(target));
            EngineHost.Step();
            // Hovering swaps in the highlight material after one frame.
            Assert.Same(objectButton.highlightMaterial, cube.GetComponent<Renderer>().sharedMaterial);
            Click();
            Assert.False(target.activeSelf);
            // Moving the mouse to a corner off the cube restores the renderer's own material.
            EngineHost.SetMousePosition(new Vector3(10, 10, 0));
            EngineHost.Step();
            Assert.Same(original, cube.GetComponent<Renderer>().sharedMaterial);
        }

        [Fact]
        public void AUIButtonDimsItsIconForAHiddenTargetAndClosesItsCanvas()
        {
            MakeCamera();
            var menu = Menu(new Vector3(0, 0, 2), out var expanded, out _);
            var target = new GameObject("Target");
            var go = new GameObject("Button");
            go.SetActive(false);
            // The button sits inside the menu's expanded root. That is the canvas
            // CloseCanvasAfterClick closes.
            go.transform.SetParent(expanded.transform, false);
            var icon = new GameObject("Icon");
            icon.transform.SetParent(go.transform, false);
            var iconImage = icon.AddComponent<Image>();
            var button = go.AddComponent<JalvirelUIButton>();
            button.actionCollection.Add(Toggle(target));
            go.SetActive(true);
            menu.gameObject.SetActive(true);

            // The first click hides the target and dims the icon to alpha 0.25. The second click
            // shows the target and restores alpha 1.
            button.OnClick();
            Assert.Equal(0.25f, iconImage.color.a);
            button.OnClick();
            Assert.Equal(1f, iconImage.color.a);
            Assert.True(expanded.activeSelf);
            // With CloseCanvasAfterClick set, the same click also closes the menu's expanded root.
            button.CloseCanvasAfterClick = true;
            button.OnClick();
            Assert.False(expanded.activeSelf);
        }

        // ---- orbit camera

        static JalvirelInertiaCam OrbitCamera(JalvirelCameraOrbitPoint point, float distance)
        {
            var go = new GameObject("Main Camera");
            go.SetActive(false);
            go.tag = "MainCamera";
            go.AddComponent<Camera>();
            var cam = go.AddComponent<JalvirelInertiaCam>();
            // The orbit point and distance are non-public fields, set by name through reflection
            // before the camera activates. A null point leaves the camera with no orbit point.
            typeof(JalvirelInertiaCam).GetField("orbitPoint", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(cam, point);
            typeof(JalvirelInertiaCam).GetField("_distance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(cam, distance);
            go.SetActive(true);
            return cam;
        }

        [Fact]
        public void TheOrbitCameraOrbitsWithAMouseDragAndMovesToAClickedSurfaceSpot()
        {
            var point = new GameObject("Point").AddComponent<JalvirelCameraOrbitPoint>();
            var cam = OrbitCamera(point, 20);
            // With the point at the origin and distance 20, the camera starts at (0, 0, -20).
            Assert.Equal(new Vector3(0, 0, -20), cam.transform.position);
            // Setting XAngle to 90 moves the camera round the point to x -20 right away, with no
            // Step.
            cam.XAngle = 90;
            Assert.Equal(-20f, cam.transform.position.x, 3);

            var surfaceGo = Cube(new Vector3(0, 0, 0));
            surfaceGo.transform.localScale = new Vector3(40, 40, 40);
            cam.XAngle = 0;
            var surface = surfaceGo.AddComponent<JalvirelCameraOrbitSurface>();
            // Equal press and current positions make this a click, not the end of a drag. The
            // raycast hit point (5, 0, 0) is where the camera should go.
            var data = new PointerEventData(EventSystem.current) { position = new Vector2(100, 100), pressPosition = new Vector2(100, 100) };
            data.pointerCurrentRaycast = new RaycastResult { worldPosition = new Vector3(5, 0, 0) };
            surface.OnPointerClick(data);
            // User input stays off while the camera travels and is back on after 62 steps.
            Assert.False(cam.userInputEnabled);
            EngineHost.Step(62);
            Assert.True(cam.userInputEnabled);
            // The camera ends at x 5 and z -20, the same offset as before but around the clicked
            // spot.
            Assert.Equal(5f, cam.transform.position.x, 1);
            Assert.Equal(-20f, cam.transform.position.z, 1);
        }

        [Fact]
        public void AMouseDragOrbitsTheCameraAtItsDistanceAndKeepsTurningAfterRelease()
        {
            var point = new GameObject("Point").AddComponent<JalvirelCameraOrbitPoint>();
            var cam = OrbitCamera(point, 20);
            EngineHost.SetMousePosition(new Vector3(960, 540, 0));
            EngineHost.Step();
            EngineHost.SetMouseButton(0, true);
            // The mouse moves right 5 pixels per frame for 10 frames, 50 pixels in all, with the
            // button held.
            for (int i = 1; i <= 10; i++) { EngineHost.SetMousePosition(new Vector3(960 + 5 * i, 540, 0)); EngineHost.Step(); }
            EngineHost.SetMouseButton(0, false);
            EngineHost.Step();
            float released = cam.XAngle;
            Assert.True(released > 0);
            EngineHost.Step(10);
            // XAngle keeps growing after release, so the turn carries on without input. YAngle
            // stays 0 because the mouse never moved vertically.
            Assert.True(cam.XAngle > released);
            Assert.Equal(0f, cam.YAngle);
            // The position is measured from the orbit point at the origin, so a magnitude of 20
            // means the distance was kept.
            Assert.Equal(20f, cam.transform.position.magnitude, 2);
        }

        [Fact]
        public void ClickingAnOrbitPointWhenTheCameraHasNoneMovesTheCameraToIt()
        {
            // The camera has no orbit point at the start.
            var cam = OrbitCamera(null, 20);
            var core = JalvirelCoreSystems.Instance;
            var point = Cube(new Vector3(0, 0, 5)).AddComponent<JalvirelCameraOrbitPoint>();
            EngineHost.SetMousePosition(new Vector3(Screen.width / 2, Screen.height / 2, 0));
            EngineHost.Step();
            Click();
            EngineHost.Step(62);
            Assert.Same(point, cam.OrbitPoint);
            // After the move, the clicked point becomes the orbit point. The camera sits 20 units
            // behind it: 5 - 20 gives z -15.
            Assert.Equal(new Vector3(0, 0, -15), cam.transform.position);
        }

        // ---- desktop first-person walking

        [Fact]
        public void TheFirstPersonControllerWalksForwardOnTheFloor()
        {
            var floor = Cube(new Vector3(0, -0.5f, 0));
            // The floor cube is centred at y -0.5 and is 1 unit tall, so its top is at y 0, below
            // the player's start height of 1.1.
            floor.transform.localScale = new Vector3(100, 1, 100);
            var player = new GameObject("Player");
            player.SetActive(false);
            player.tag = "Player";
            player.transform.position = new Vector3(0, 1.1f, 0);
            MakeCamera(parent: player.transform);
            var fpc = player.AddComponent<JalvirelSimpleFPC>();
            var f = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            // Sets the controller's non-public fields by name. A misspelt name makes GetField
            // return null, and SetValue then throws.
            void Set(string name, object v) => typeof(JalvirelSimpleFPC).GetField(name, f).SetValue(fpc, v);
            Set("m_WalkSpeed", 5f); Set("m_RunSpeed", 10f); Set("m_JumpSpeed", 10f); Set("m_StickToGroundForce", 10f);
            Set("m_GravityMultiplier", 2f); Set("m_StepInterval", 5f); Set("m_MouseLook", new JalvirelMouseLook());
            var step = AudioClip.Create("step", 4410, 1, 44100, false);
            Set("m_FootstepSounds", new[] { step, AudioClip.Create("step2", 4410, 1, 44100, false) });
            Set("m_LandSound", AudioClip.Create("land", 4410, 1, 44100, false));
            player.SetActive(true);
            // Thirty idle steps let the controller settle onto the floor before walking.
            EngineHost.Step(30);

            EngineHost.SetAxis("Vertical", 1f);
            EngineHost.Step(60);
            EngineHost.SetAxis("Vertical", 0f);
            EngineHost.Step();
            // With walk speed 5, the player is expected between z 4.5 and 5.5 and still at
            // standing height on the floor.
            Assert.InRange(player.transform.position.z, 4.5f, 5.5f);
            Assert.InRange(player.transform.position.y, 0.9f, 1.2f);
            // With a single footstep clip, walking for 60 more steps must not log an
            // index-out-of-range error from picking a step sound.
            Set("m_FootstepSounds", new[] { step }); // a single footstep sound
            EngineHost.SetAxis("Vertical", 1f);
            EngineHost.Step(60);
            Assert.DoesNotContain("IndexOutOfRange", Log);
        }

        [Fact]
        public void TheFirstPersonControllerJumpsAndLandsWithItsSounds()
        {
            var floor = Cube(new Vector3(0, -0.5f, 0));
            floor.transform.localScale = new Vector3(100, 1, 100);
            var player = new GameObject("Player");
            player.SetActive(false);
            // This player is not tagged Player. The controller works on its own object regardless.
            player.transform.position = new Vector3(0, 1.1f, 0);
            MakeCamera(parent: player.transform);
            var fpc = player.AddComponent<JalvirelSimpleFPC>();
            var f = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            void Set(string name, object v) => typeof(JalvirelSimpleFPC).GetField(name, f).SetValue(fpc, v);
            var jump = AudioClip.Create("jump", 44100, 1, 44100, false);
            var land = AudioClip.Create("land", 44100, 1, 44100, false);
            Set("m_JumpSpeed", 5f); Set("m_StickToGroundForce", 10f); Set("m_GravityMultiplier", 1f);
            Set("m_MouseLook", new JalvirelMouseLook()); Set("m_JumpSound", jump); Set("m_LandSound", land);
            player.SetActive(true);
            EngineHost.Step(30);
            // The controller plays its sounds through an AudioSource on the player object.
            var audio = player.GetComponent<AudioSource>();

            // Space is held for one frame only, which is enough to start a jump.
            EngineHost.SetKey(KeyCode.Space, true);
            EngineHost.Step();
            EngineHost.SetKey(KeyCode.Space, false);
            EngineHost.Step(10);
            Assert.Same(jump, audio.clip);
            // Ten steps later, the jump clip is loaded and the player is above 1.5.
            Assert.True(player.transform.position.y > 1.5f);
            EngineHost.Step(90);
            // After 90 more steps, the player is back on the floor and the land clip has replaced
            // the jump clip.
            Assert.Same(land, audio.clip);
            Assert.InRange(player.transform.position.y, 0.9f, 1.2f);
        }

        // ---- module loading

        [Fact]
        public void AModuleLoadedOnTheModuleManagerIsSetUpAndCanBeUnloaded()
        {
            MakeCamera();
            var core = JalvirelCoreSystems.Instance;
            // The comfort module is listed as available before it is loaded.
            Assert.Contains(typeof(Jalvirel.VR.JalvirelVRComfortMode), JalvirelModuleManager.AvailableModules);
            JalvirelModuleManager.Instance.LoadModule(typeof(Jalvirel.VR.JalvirelVRComfortMode));
            // Loading adds exactly one instance, and its jump action is already set up with a fade
            // time of 0.1.
            var comfort = Assert.IsType<Jalvirel.VR.JalvirelVRComfortMode>(Assert.Single(JalvirelModuleManager.Instance.loadedModules));
            Assert.NotNull(comfort.jumpAction);
            Assert.Equal(0.1f, comfort.jumpAction.fadeTimeBeforeJump);

            JalvirelModuleManager.Instance.UnloadModule(typeof(Jalvirel.VR.JalvirelVRComfortMode));
            Assert.Empty(JalvirelModuleManager.Instance.loadedModules);
            // Unloading twice logs a message the second time rather than throwing.
            JalvirelModuleManager.Instance.UnloadModule(typeof(Jalvirel.VR.JalvirelVRComfortMode));
            Assert.Contains("Can't delete the module", Log);
        }

        // ---- markup-line helpers

        [Fact]
        public void TheEraserDestroysTheMarkupLineItTouchesOnceTurnedOn()
        {
            MakeCamera();
            var line = Cube(new Vector3(0, 0, 0));
            line.tag = "MarkupLine";
            line.AddComponent<Jalvirel.Serialization.UniqueId>();
            var eraserGo = new GameObject("Eraser");
            eraserGo.transform.position = new Vector3(3, 0, 0);
            // A Rigidbody on the eraser is needed for Unity to report trigger contacts. Making it
            // kinematic keeps physics from moving it.
            eraserGo.AddComponent<SphereCollider>().isTrigger = true;
            eraserGo.AddComponent<Rigidbody>().isKinematic = true;
            var eraser = eraserGo.AddComponent<Jalvirel.VR.Tools.LinesEraser>();
            // The eraser starts 3 units away, out of contact, and is then moved in.
            EngineHost.Step();
            // The default sphere radius is 0.5, so at x 0.5 the eraser spans x 0 to 1 and overlaps
            // the cube, which reaches x 0.5.
            eraserGo.transform.position = new Vector3(0.5f, 0, 0);
            EngineHost.Step(2);
            // Contact while the eraser is off leaves the line in place. Unity's overloaded ==
            // treats a destroyed object as null.
            Assert.True(line != null);
            // Once it is switched on, the line it is touching is destroyed within two steps.
            eraser.SetOn();
            EngineHost.Step(2);
            Assert.True(line == null);
        }

        [Fact]
        public void EachLineGetsAColliderMeshBuiltFromItsOwnPoints()
        {
            var go = new GameObject("Line");
            var collider = go.AddComponent<MeshCollider>();
            var lineCollider = go.AddComponent<Jalvirel.VR.Tools.TaggerMarkupLineCollider>();
            // Three points give 5 vertices and 6 indices, which is two triangles. Two points give
            // 3 vertices and one triangle (0, 1, 2). That is 2n - 1 vertices and n - 1 triangles
            // for n points.
            lineCollider.CreateMesh(new List<Vector3> { Vector3.zero, Vector3.right, 2 * Vector3.right });
            Assert.Equal(5, collider.sharedMesh.vertices.Length);
            Assert.Equal(6, collider.sharedMesh.triangles.Length);
            // Each call replaces the collider's mesh with one built from the new points only.
            lineCollider.CreateMesh(new List<Vector3> { Vector3.zero, Vector3.up });
            Assert.Equal(3, collider.sharedMesh.vertices.Length);
            Assert.Equal(new[] { 0, 1, 2 }, collider.sharedMesh.triangles);
        }

        // ---- on-screen keyboard

        [Fact]
        public void TheKeyboardTypesIntoItsTargetAndSubmits()
        {
            var go = new GameObject("Keyboard");
            go.SetActive(false);
            var kb = go.AddComponent<Keyboard>();
            kb.userInputText = new GameObject("Input").AddComponent<Text>();
            // The events are created by hand while the keyboard is inactive, so listeners can be
            // added before it opens.
            kb.OnKeyboardOn = new Keyboard.KeyboardEvent();
            kb.OnKeyboardOff = new Keyboard.KeyboardEvent();
            kb.OnKeyboardSubmit = new Keyboard.KeyboardEvent();
            kb.SnapKeyboardToController = false;
            var events = new List<string>();
            kb.OnKeyboardOn.AddListener(() => events.Add("on"));
            kb.OnKeyboardSubmit.AddListener(() => events.Add("submit"));
            kb.OnKeyboardOff.AddListener(() => events.Add("off"));
            var target = new GameObject("Field").AddComponent<Text>();
            target.text = "ab";

            // The field starts as "ab". Adding c gives "abc", two deletes give "a", and adding x
            // gives "ax".
            kb.OpenKeyboard(target);
            kb.CharEntry("c");
            kb.Delete();
            kb.Delete();
            kb.CharEntry("x");
            Assert.Equal("ax", target.text);
            // Submit hides the keyboard and raises submit before off. The typed text stays in the
            // field.
            kb.SubmitEntry();
            Assert.False(go.activeSelf);
            Assert.Equal(new[] { "on", "submit", "off" }, events);
            Assert.Equal("ax", target.text);
        }

        // ---- parabolic arc

        [Fact]
        public void TheParabolicArcRunsFromStartToEndThroughItsRaisedPoint()
        {
            var go = new GameObject("Arc");
            // ParabolicLaser is looked up by name, and one Step lets it initialise before ShowFor
            // is invoked through reflection.
            var arc = go.AddComponent(typeof(JalvirelSceneManager).Assembly.GetType("Jalvirel.ParabolicLaser"));
            EngineHost.Step();
            arc.GetType().GetMethod("ShowFor").Invoke(arc, new object[] { Vector3.zero, new Vector3(10, 0, 0) });
            var line = go.GetComponent<LineRenderer>();
            // The arc from the origin to (10, 0, 0) has 30 points, with the ends exactly at start
            // and end.
            Assert.Equal(30, line.positionCount);
            Assert.Equal(Vector3.zero, line.GetPosition(0));
            Assert.Equal(new Vector3(10, 0, 0), line.GetPosition(29));
            var peak = line.GetPosition(3);
            // The fourth point, index 3, already rises above 0.9 although both ends are at y 0, so
            // the arc bulges upward between them.
            Assert.True(peak.y > 0.9f);
        }

        // ---- fit into a bounding box

        [Theory]
        [InlineData(ObjectSizer.ScaleMode.FromRootPosition, 0f)]
        [InlineData(ObjectSizer.ScaleMode.FromCenterOfObject, 1.5f)]
        public void AnObjectIsScaledToFitItsBox(ObjectSizer.ScaleMode mode, float x)
        {
            var root = new GameObject("Root");
            // The child cube at x 2 with scale (2, 1, 4) spans x 1 to 3 and z -2 to 2. Its largest
            // extent is 4.
            var child = Cube(new Vector3(2, 0, 0));
            child.transform.SetParent(root.transform);
            child.transform.localScale = new Vector3(2, 1, 4);
            // Fitting into a unit box scales the root by 1/4, which brings the z size from 4 down
            // to 1.
            ObjectSizer.ResizeObject(root, Vector3.one, mode);
            Assert.Equal(0.25f, root.transform.localScale.x, 3);
            // FromRootPosition leaves the root at x 0. FromCenterOfObject moves the root to x 1.5,
            // because 1.5 + 0.25 × 2 = 2 keeps the bounds centre at x 2.
            Assert.Equal(x, root.transform.position.x, 3);
            Assert.Equal(1f, ObjectSizer.GetTotalBounds(root).size.z, 3);
        }

        // ---- asset-widget group panel

        [Fact]
        public void AGroupPanelKeepsTheGroupItWasSetUpWith()
        {
            var panel = new GameObject("Panel").AddComponent<AssetWidgetGroupPanel>();
            var group = new Jalvirel.Assets.Group();
            // Setup keeps a reference to the group it was given, and Group returns that same
            // instance.
            panel.Setup(group);
            Assert.Same(group, panel.Group);
        }
}
}
