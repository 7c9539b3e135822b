// Widgets and scene scripts. Each test builds the smallest scene its
// job needs, as the host would, and checks the result through the program's own code.
using System.Collections.Generic;
using System.Linq;
using Jalvirel;
using Jalvirel.VR.Tools;
using Jalvirel.Widgets;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Each test gets a fresh engine host, its own temporary data folder and the console captured
    /// into Log (the base class does this), and tests never run in parallel. That matters because
    /// many checks read shared static state: Camera.main, RenderSettings.skybox, the quality level
    /// and GameObject.Find.
    /// </summary>
    public class WidgetsTests : EngineTest
    {
        // An inactive GameObject, so fields can be set before Awake/OnEnable, optionally under a parent.
        static GameObject Inactive(string name, Transform parent = null)
        {
            // The object is switched off at once, before any component is added, so components
            // added later run Awake and OnEnable only when the test calls SetActive(true), after
            // their fields are filled in.
            var go = new GameObject(name);
            go.SetActive(false);
            // worldPositionStays is false, so the child keeps an identity local transform and sits
            // exactly at its parent's origin.
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// Components added to this live object start at once, since an active object runs Awake
        /// and OnEnable as each component is added.
        /// </summary>
        static GameObject Active(string name, Transform parent = null)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        static Camera MainCamera(Vector3 position)
        {
            var go = new GameObject("Main Camera");
            // The MainCamera tag is what makes Camera.main return this camera. Tests that move the
            // main camera transform later rely on this being the only tagged camera in the scene.
            go.tag = "MainCamera";
            go.transform.position = position;
            return go.AddComponent<Camera>();
        }

        /// <summary>
        /// Each material gets its own name and colour, so an assertion on sharedMaterial.color can
        /// tell which material the code under test put on a renderer.
        /// </summary>
        static Material Mat(string name, Color color) => new Material(Shader.Find("Standard")) { name = name, color = color };

        /// <summary>
        /// Rounds up to whole frames, so at least s seconds of simulated time pass. FrameDelta is
        /// read at each call, so a test that changes it (as the quality test sets 1/30) changes the
        /// frame count from then on. With 1/30, Seconds(0.5f) steps 15 frames.
        /// </summary>
        static void Seconds(float s) => EngineHost.Step(Mathf.CeilToInt(s / EngineHost.FrameDelta));

        /// <summary>
        /// Compares the Euclidean distance, not each axis, against eps (0.001 by default), and
        /// prints both vectors when it fails.
        /// </summary>
        static void AssertNear(Vector3 expected, Vector3 actual, float eps = 1e-3f) =>
            Assert.True((expected - actual).magnitude < eps, $"expected {expected} got {actual}");

        /// <summary>
        /// Adds up the absolute differences of all four channels, alpha included, so even a total
        /// drift of 0.0001 spread over several channels fails.
        /// </summary>
        static void AssertColor(Color expected, Color actual) =>
            Assert.True(Mathf.Abs(expected.r - actual.r) + Mathf.Abs(expected.g - actual.g) + Mathf.Abs(expected.b - actual.b) + Mathf.Abs(expected.a - actual.a) < 1e-4f, $"expected {expected} got {actual}");

        // ---- configurator swatches ----

        [Fact]
        public void ConfiguratorSwatchClickAppliesItsAlternateAndMovesTheHighlight()
        {
            // The target starts grey, which is none of the three alternates, so the first swap
            // shows a visible change.
            var target = Active("Target");
            target.AddComponent<MeshFilter>();
            var rend = target.AddComponent<MeshRenderer>();
            rend.material = Mat("start", Color.gray);
            // The alternates are indexed 0 to 2 in the same order as the swatches built below:
            // swatch 2 must give blue.
            var m = new[] { Mat("m0", Color.red), Mat("m1", Color.green), Mat("m2", Color.blue) };

            // The root stays inactive so the widget's Reset and field assignments happen before it
            // starts.
            var root = Inactive("Configurator");
            var canvasGo = Active("Canvas", root.transform);
            canvasGo.AddComponent<Canvas>();
            canvasGo.AddComponent<GraphicRaycaster>();
            var grid = Active("Grid", canvasGo.transform);
            var widget = root.AddComponent<JalvirelConfiguratorWidget>();
            // Reset is called by hand, as the editor would call it on adding the component, before
            // the swap action's targets and materials are set through it.
            widget.Reset();
            widget.buttonsGrid = grid.transform;
            widget.swapAlternatesAction.SwapAlternatesTargets.SingleObject = target;
            widget.swapAlternatesAction.alternateMaterials = m.ToList();
            var outlines = new List<Image>();
            var buttons = new List<Button>();
            // Swatches are children of the grid in index order. The test expects a swatch's
            // position in the grid to pick the alternate with the same index.
            for (int i = 0; i < 3; i++)
            {
                var swatch = Active("Swatch " + i, grid.transform);
                var button = swatch.AddComponent<Button>();
                // The lambda captures swatch, which is declared inside the loop, so each button
                // passes its own transform rather than the last one built.
                button.onClick.AddListener(() => widget.SwapAlternates(swatch.transform));
                buttons.Add(button);
                var outline = Active("Outline", swatch.transform).AddComponent<Image>();
                // This is the unselected outline colour. The test later expects it back on a
                // swatch that loses the selection.
                outline.color = new Color(0.2f, 0.4f, 1f, 1f);
                outlines.Add(outline);
            }
            root.SetActive(true);
            // Two frames let Awake, OnEnable and Start run before any click.
            EngineHost.Step(2);

            // Invoking onClick calls the listener directly, with no event system involved.
            buttons[2].onClick.Invoke();
            Assert.Equal(Color.blue, rend.sharedMaterial.color);
            // The clicked swatch's outline turns to the selected colour.
            AssertColor(new Color(0.8f, 0.6f, 0f, 1f), outlines[2].color);

            // Choosing another swatch must both apply its material and hand the selected colour
            // over: outline 2 returns to its original colour and outline 1 takes the selected one.
            buttons[1].onClick.Invoke();
            Assert.Equal(Color.green, rend.sharedMaterial.color);
            AssertColor(new Color(0.2f, 0.4f, 1f, 1f), outlines[2].color);
            AssertColor(new Color(0.8f, 0.6f, 0f, 1f), outlines[1].color);
            // Choosing the selected swatch again keeps its highlight.
            buttons[1].onClick.Invoke();
            AssertColor(new Color(0.8f, 0.6f, 0f, 1f), outlines[1].color);
            // The widget exposes its swap action through GetActions, and the check compares
            // against the same swapAlternatesAction object it was configured with.
            Assert.Contains(widget.GetActions(), a => a.swapAlternatesActionData == widget.swapAlternatesAction);
        }

        // ---- colour picker ----

        [Fact]
        public void ColorPickerHueClickTintsTargetAndSaturationImage()
        {
            var target = Active("Target");
            target.AddComponent<MeshFilter>();
            var rend = target.AddComponent<MeshRenderer>();
            rend.material = Mat("paint", Color.white);

            // As in the configurator test, the root is inactive until the picker's image
            // references are set.
            var root = Inactive("Picker");
            var canvasGo = Active("Canvas", root.transform);
            canvasGo.AddComponent<Canvas>();
            canvasGo.AddComponent<GraphicRaycaster>();
            var pickerRoot = Active("Picker root", canvasGo.transform);
            var hue = Active("Hue", pickerRoot.transform);
            hue.AddComponent<RectTransform>();
            hue.AddComponent<Image>();
            var sv = Active("SV", pickerRoot.transform);
            sv.AddComponent<RectTransform>();
            var svImage = sv.AddComponent<Image>();
            // The SV image gets its own material so the test can check that the hue tint reaches
            // that material.
            svImage.material = Mat("sv", Color.white);
            var widget = root.AddComponent<JalvirelColorPickerWidget>();
            widget.Reset();
            widget.swapAlternatesAction.SwapAlternatesTargets.SingleObject = target;
            widget.pickerRoot = pickerRoot.transform;
            widget.huePicker = hue;
            widget.saturationValuePicker = sv;
            root.SetActive(true);
            EngineHost.Step(2);

            // A mouse click on the overlay hue image (100x100 around (300,300)), a quarter of its height up.
            hue.transform.position = new Vector3(300, 300, 0);
            // A real EventSystem with a StandaloneInputModule sends the simulated mouse through UI
            // raycasting to the hue image. Later checks call the handlers directly.
            var es = Active("EventSystem");
            es.AddComponent<EventSystem>();
            es.AddComponent<StandaloneInputModule>();
            // The pointer is moved in its own frame, then pressed, then released, one step each,
            // so the input module sees the position before the button goes down.
            EngineHost.SetMousePosition(new Vector3(300, 275, 0));
            EngineHost.Step();
            EngineHost.SetMouseButton(0, true);
            EngineHost.Step();
            EngineHost.SetMouseButton(0, false);
            EngineHost.Step();
            Color expected = Utils.HSV2RGB(new Vector3(0.75f, 1, 1));
            Assert.Equal(expected, rend.sharedMaterial.color);
            // The SV image's colour and its material colour both take the picked hue, alongside
            // the target's material.
            Assert.Equal(expected, svImage.color);
            Assert.Equal(expected, svImage.material.color);

            // Saturation/value: x fraction 0.5, y fraction 0.75 on the SV image.
            var svScreen = (Vector2)sv.transform.position + new Vector2(0, 25);
            // svScreen lies 25 px above the SV image's centre. For a 100 px image that is x
            // fraction 0.5 and y fraction (25 + 50) / 100 = 0.75, hence saturation 0.5 and value
            // 0.75. The hue stays 0.75. rawPointerPress tells the widget which image is being
            // dragged.
            widget.OnDrag(new PointerEventData(null) { rawPointerPress = sv, position = svScreen });
            Assert.Equal(Utils.HSV2RGB(new Vector3(0.75f, 0.5f, 0.75f)), rend.sharedMaterial.color);

            // A picker scaled to zero counts as hidden and ignores presses.
            pickerRoot.transform.localScale = new Vector3(1, 0, 1);
            // Without the zero scale, this press at the hue image's centre would set hue 0.5. The
            // unchanged colour shows it was ignored.
            widget.OnPointerDown(new PointerEventData(null) { rawPointerPress = hue, position = (Vector2)hue.transform.position });
            Assert.Equal(Utils.HSV2RGB(new Vector3(0.75f, 0.5f, 0.75f)), rend.sharedMaterial.color);

            // With the default UI material, the hue tints the SV image alone, not the material every image shares.
            pickerRoot.transform.localScale = Vector3.one;
            // With no material of its own, the image falls back to the default UI material, which
            // other images share.
            svImage.material = null;
            widget.OnPointerDown(new PointerEventData(null) { rawPointerPress = hue, position = (Vector2)hue.transform.position });
            // The SV image colour carries the new hue 0.5 together with the saturation and value
            // from the earlier drag.
            Assert.Equal(Utils.HSV2RGB(new Vector3(0.5f, 0.5f, 0.75f)), svImage.color);
            // The hue image uses the same default material, and its colour stays white, so the
            // tint did not go onto the shared material.
            Assert.Equal(Color.white, hue.GetComponent<Image>().material.color);
        }

        // ---- automatic door ----

        [Fact]
        public void DoorOpensWhenThePlayerEntersAndClosesWhenTheyLeave()
        {
            // The trigger is a 2 × 2 × 2 box centred on the door, so it reaches one unit out in
            // each axis.
            var door = Inactive("Door");
            door.AddComponent<BoxCollider>().isTrigger = true;
            door.GetComponent<BoxCollider>().size = new Vector3(2, 2, 2);
            // The leaf is created before the door component, so that it exists when the door sets
            // itself up on activation.
            var leaf = Active("Leaf", door.transform);
            var jd = door.AddComponent<JalvirelDoor>();
            door.SetActive(true);

            var anim = jd.doorAnimator;
            // The door builds its own animator object with this name and moves the existing
            // children under it, so the leaf's parent becomes the animator.
            Assert.Equal("Door mesh(es) to animate", anim.name);
            Assert.Same(anim.transform, leaf.transform.parent);
            // Poses are recorded by posing the animator and calling the setters: the start is the
            // identity pose, and the end is one unit along x with a 90° yaw. It is then put back
            // at the start, so the door begins closed.
            anim.SetStartPositionAsCurrent();
            anim.transform.localPosition = new Vector3(1, 0, 0);
            anim.transform.localRotation = Quaternion.Euler(0, 90, 0);
            anim.SetEndPositionAsCurrent();
            anim.transform.localPosition = Vector3.zero;
            anim.transform.localRotation = Quaternion.identity;

            var player = Active("Player");
            player.tag = "Player";
            player.transform.position = new Vector3(10, 0, 0);
            player.AddComponent<SphereCollider>().radius = 0.3f;
            // The kinematic Rigidbody is what lets the player's sphere raise trigger events with
            // the door's box, while staying where the test puts it.
            player.AddComponent<Rigidbody>().isKinematic = true;
            // At x = 10 the player is far outside the box's one-unit half-extent, so the door
            // stays shut.
            EngineHost.Step(2);
            AssertNear(Vector3.zero, anim.transform.localPosition);

            player.transform.position = Vector3.zero;
            Seconds(0.5f);
            // Half a second in, x lies strictly between 0.3 and 0.7, so the door moves over time
            // rather than snapping open.
            Assert.InRange(anim.transform.localPosition.x, 0.3f, 0.7f);
            Seconds(0.7f);
            AssertNear(new Vector3(1, 0, 0), anim.transform.localPosition);
            // After 1.2 s in total both the position and the yaw have reached the end pose, the
            // yaw within 0.1°.
            Assert.True(Quaternion.Angle(Quaternion.Euler(0, 90, 0), anim.transform.localRotation) < 0.1f);

            // Leaving the trigger is enough to close the door. No tag check is needed on exit.
            player.transform.position = new Vector3(10, 0, 0);
            Seconds(1.2f);
            AssertNear(Vector3.zero, anim.transform.localPosition);
        }

        [Fact]
        public void DoorIgnoresOtherTagsAndReversesMidSwing()
        {
            // A default BoxCollider is a unit cube, so the crate placed at the origin below starts
            // inside the trigger.
            var door = Inactive("Door");
            door.AddComponent<BoxCollider>().isTrigger = true;
            var jd = door.AddComponent<JalvirelDoor>();
            door.SetActive(true);
            // The door builds an animator even with no child meshes. The end pose here is two
            // units along z.
            var anim = jd.doorAnimator;
            anim.SetStartPositionAsCurrent();
            anim.transform.localPosition = new Vector3(0, 0, 2);
            anim.SetEndPositionAsCurrent();
            anim.transform.localPosition = Vector3.zero;

            var box = Active("Crate");
            box.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
            box.AddComponent<Rigidbody>().isKinematic = true;
            // The crate is untagged, so half a second inside the trigger leaves the door shut.
            Seconds(0.5f);
            AssertNear(Vector3.zero, anim.transform.localPosition);

            // Open and Close are called directly, without any trigger.
            anim.Open();
            Seconds(0.5f);
            float halfway = anim.transform.localPosition.z;
            anim.Close();
            EngineHost.Step();
            // One frame after Close, z has dropped below the halfway value but by less than 0.2.
            // Closing starts from the current pose, with no jump to either end.
            Assert.True(anim.transform.localPosition.z < halfway && anim.transform.localPosition.z > halfway - 0.2f);
            // From halfway, 0.6 s is enough to close fully.
            Seconds(0.6f);
            AssertNear(Vector3.zero, anim.transform.localPosition);
        }

        // ---- hover outline ----

        [Fact]
        public void OutlineShellShowsOnlyWhileHovered()
        {
            // One triangle in the z = 0 plane, wound 0, 1, 2, with every normal pointing to −z.
            var mesh = new Mesh
            {
                vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0) },
                normals = new[] { Vector3.back, Vector3.back, Vector3.back },
                triangles = new[] { 0, 1, 2 },
            };
            var root = Inactive("Chair");
            var part = Active("Seat", root.transform);
            part.AddComponent<MeshFilter>().sharedMesh = mesh;
            part.AddComponent<MeshRenderer>();
            var outlineMat = Mat("outline", Color.yellow);
            // The outline goes on the root and must find mesh parts among its children.
            var outline = root.AddComponent<JalvirelOutline>();
            outline.outlineMaterial = outlineMat;
            root.SetActive(true);

            // Activation creates a shell child named after the part with " (Outline)" added, and
            // leaves it hidden until hovered.
            var shell = part.transform.Find("Seat (Outline)").gameObject;
            Assert.False(shell.activeSelf);
            var shellMesh = shell.GetComponent<MeshFilter>().sharedMesh;
            // Each vertex is pushed 0.015 along its normal: (1, 0, 0) + 0.015 × (0, 0, −1) = (1,
            // 0, −0.015).
            AssertNear(new Vector3(1, 0, -0.015f), shellMesh.vertices[1]);
            // The winding is reversed and the normals are flipped to +z, so the shell's faces
            // point the other way from the source mesh's.
            Assert.Equal(new[] { 2, 1, 0 }, shellMesh.triangles);
            Assert.Equal(Vector3.forward, shellMesh.normals[0]);
            Assert.Equal(Color.yellow, shell.GetComponent<MeshRenderer>().sharedMaterial.color);

            // Pointer enter and exit are sent straight to the root through ExecuteEvents, so no
            // raycaster is needed. Each one switches the shell's active state.
            ExecuteEvents.Execute(root, new PointerEventData(null), ExecuteEvents.pointerEnterHandler);
            Assert.True(shell.activeSelf);
            ExecuteEvents.Execute(root, new PointerEventData(null), ExecuteEvents.pointerExitHandler);
            Assert.False(shell.activeSelf);
        }

        // ---- turntable ----

        [Fact]
        public void TurntableRaisesScalesAndSpinsThenReturns()
        {
            var model = Inactive("Model");
            // The model rests one unit up, so the raise and the return below can be checked
            // against y = 2 and y = 1.
            model.transform.localPosition = new Vector3(0, 1, 0);
            var tt = model.AddComponent<JalvirelTurntable>();
            tt.hoverScale = Vector3.one * 2;
            model.SetActive(true);
            EngineHost.Step();

            // Space is held for a single frame and released right after. Activation must come from
            // that one frame.
            EngineHost.SetKey(KeyCode.Space, true);
            EngineHost.Step();
            EngineHost.SetKey(KeyCode.Space, false);
            Assert.True(tt.isActivated);
            Seconds(1.2f);
            // After 1.2 s the model has been raised one unit from its rest height and scaled to
            // hoverScale, 2.
            AssertNear(new Vector3(0, 2, 0), model.transform.localPosition);
            AssertNear(Vector3.one * 2, model.transform.localScale);
            float yaw = model.transform.localEulerAngles.y;
            Seconds(0.5f);
            // DeltaAngle takes the signed shortest difference, so wrapping from 359° to 1° counts
            // as +2°. Half a second at 45°/s is 22.5°, inside the 15 to 30 range.
            float turned = Mathf.DeltaAngle(yaw, model.transform.localEulerAngles.y);
            Assert.InRange(turned, 15f, 30f); // about yawSpeed/2 = 45 degrees a second

            // Stopping undoes the raise, the scale and the spin within the same 1.2 s.
            tt.StopTurntable();
            Seconds(1.2f);
            AssertNear(new Vector3(0, 1, 0), model.transform.localPosition);
            AssertNear(Vector3.one, model.transform.localScale);
            Assert.True(Quaternion.Angle(Quaternion.identity, model.transform.localRotation) < 0.1f);
        }

        [Fact]
        public void TurntableAxisInputTakesOverFromAutoRotate()
        {
            var model = Inactive("Model");
            var tt = model.AddComponent<JalvirelTurntable>();
            model.SetActive(true);
            EngineHost.Step();
            // The raise transition has to finish before axis input is expected to turn the model,
            // so the test waits 1.2 s.
            tt.StartTurntable();
            Seconds(1.2f);

            EngineHost.SetAxis("Horizontal", 1);
            float yaw = model.transform.localEulerAngles.y;
            Seconds(0.5f);
            EngineHost.SetAxis("Horizontal", 0);
            // Any axis input replaces auto-rotation: autoRotate goes from true to null.
            Assert.Null(tt.autoRotate);
            // A full axis held for 0.5 s turns 40 to 50°, about 90° a second.
            Assert.InRange(Mathf.DeltaAngle(yaw, model.transform.localEulerAngles.y), 40f, 50f);
            yaw = model.transform.localEulerAngles.y;
            Seconds(0.5f);
            // With the axis back at 0 and autoRotate null, the yaw stays put to two decimal
            // places: nothing keeps it spinning.
            Assert.Equal(yaw, model.transform.localEulerAngles.y, 2);
        }

        [Fact]
        public void TurntableDragTurnsAndScrollZoomsOnlyOnceRaised()
        {
            // The screen width is the scale for drag turning below, so it is fixed at 1000 px.
            EngineHost.SetScreenSize(1000, 500);
            // Reading Instance makes sure the input manager exists before any scroll is fed in.
            Assert.NotNull(JalvirelInputManager.Instance);   // the scene's core systems, which smooth the scroll
            var model = Inactive("Model");
            var tt = model.AddComponent<JalvirelTurntable>();
            // Scroll zoom is clamped to this range. The loop below checks the upper bound.
            tt.scaleRange = new Range(0.5f, 1.5f);
            model.SetActive(true);
            EngineHost.Step();
            var drag = new PointerEventData(null) { delta = new Vector2(10, 0) };
            tt.OnDrag(drag);
            // Before StartTurntable a drag has no effect.
            Assert.Equal(Quaternion.identity, model.transform.localRotation);

            tt.StartTurntable();
            EngineHost.Step();
            // Drags during the raise transition are dropped too, and do not cancel auto-rotation.
            tt.OnDrag(drag);   // ignored while the transition runs
            Assert.Equal(true, tt.autoRotate);
            Seconds(1.2f);
            // Auto-rotation is switched off so the only yaw change left comes from the drag.
            tt.autoRotate = false;
            EngineHost.Step(2);
            float yaw = model.transform.localEulerAngles.y;
            tt.OnDrag(drag);
            Assert.Null(tt.autoRotate);
            // A 10 px rightward drag on a 1000 px screen is 1% of the width: −10 × 360 / 1000 =
            // −3.6, times 90 and times the frame delta. At 1/60 s that would be −5.4°. The drag
            // also sets autoRotate to null.
            Assert.Equal(-10 * 360f / 1000 * 90 * EngineHost.FrameDelta, Mathf.DeltaAngle(yaw, model.transform.localEulerAngles.y), 2);

            // Each frame sets a scroll of 5 and sends a scroll event. Sixty frames of that push
            // the scale up to the range's top, 1.5, and no further.
            for (int i = 0; i < 60; i++)
            {
                EngineHost.SetScroll(new Vector2(0, 5));
                EngineHost.Step();
                ExecuteEvents.Execute(model, new PointerEventData(null), ExecuteEvents.scrollHandler);
            }
            AssertNear(Vector3.one * 1.5f, model.transform.localScale);
        }

        // ---- quality manager ----

        [Theory]
        [InlineData(5f, 1, new[] { true, false, false }, new[] { false, false, true })]
        [InlineData(0f, 2, new[] { true, true, false }, new[] { false, true, true })]   // radius 0: unlimited
        [InlineData(2f, 0, new[] { true, false, false }, new[] { false, false, true })]  // count 0: unlimited
        public void QualityManagerKeepsOnlyTheNearestTaggedModelsEnabled(float radius, int maxCount, bool[] atStart, bool[] afterMove)
        {
            MainCamera(Vector3.zero);
            // Cubes at z = 1, 3 and 10 from a camera at the origin. The renderers are returned,
            // since the manager is expected to switch their enabled flag.
            var cubes = new[] { 1f, 3f, 10f }.Select(z =>
            {
                var c = Active("Cube " + z);
                c.tag = "G";
                c.transform.position = new Vector3(0, 0, z);
                c.AddComponent<MeshFilter>();
                return c.AddComponent<MeshRenderer>();
            }).ToArray();
            var go = Inactive("Quality");
            var qm = go.AddComponent<JalvirelQualityManager>();
            // Only model control is switched on, so lights and quality levels are left alone.
            qm.AdjustmentsToMake = JalvirelQualityManager.Adjustment.Control3DModels;
            // With radius 5 and count 1, only z = 1 is on at the start. After the camera moves to
            // z = 10 the distances are 9, 7 and 0, so only the cube at z = 10 stays on. With
            // radius 0 and count 2 the nearest two win: z = 1 and z = 3, then z = 3 and z = 10.
            // With count 0 and radius 2 only the radius counts: z = 1, then z = 10.
            qm.RendererGroupsByTag.Add(new JalvirelQualityManager.ObjectGroup { Tag = "G", Radius = radius, MaxCount = maxCount });
            go.SetActive(true);
            EngineHost.Step(2);
            Assert.Equal(atStart, cubes.Select(r => r.enabled));

            // A single frame after the camera moves is enough for the enabled set to be
            // re-evaluated.
            JalvirelPlayerManager.MainCameraTrans.position = new Vector3(0, 0, 10);
            EngineHost.Step();
            Assert.Equal(afterMove, cubes.Select(r => r.enabled));
        }

        [Fact]
        public void QualityManagerFadesLightsInAndOutByDistance()
        {
            MainCamera(Vector3.zero);
            // Lamps at z = 1 and z = 8, both at intensity 2. With radius 5, only the first is in
            // range from the origin.
            var lights = new[] { 1f, 8f }.Select(z =>
            {
                var l = Active("Light " + z);
                l.tag = "Lamp";
                l.transform.position = new Vector3(0, 0, z);
                var light = l.AddComponent<Light>();
                light.intensity = 2;
                return light;
            }).ToArray();
            var go = Inactive("Quality");
            var qm = go.AddComponent<JalvirelQualityManager>();
            qm.AdjustmentsToMake = JalvirelQualityManager.Adjustment.ControlLights;
            qm.LightGroupsByTag.Add(new JalvirelQualityManager.ObjectGroup { Tag = "Lamp", Radius = 5, MaxCount = 4 });
            go.SetActive(true);
            EngineHost.Step(2);
            // The lamp out of range fades rather than switching off: half a second in, its
            // intensity sits between 0.6 and 1.4, and the near lamp stays at 2.
            Seconds(0.5f);
            Assert.Equal(2f, lights[0].intensity);
            Assert.InRange(lights[1].intensity, 0.6f, 1.4f);
            Seconds(0.6f);
            // Once the fade ends the far lamp is at 0 and also disabled.
            Assert.Equal(0f, lights[1].intensity);
            Assert.False(lights[1].enabled);

            // From z = 7 the distances become 6 and 1, which swaps the two. The far lamp is
            // enabled again and faded back up to 2, its starting intensity, while the near one
            // fades to 0.
            JalvirelPlayerManager.MainCameraTrans.position = new Vector3(0, 0, 7);
            Seconds(1.2f);
            Assert.True(lights[1].enabled);
            Assert.Equal(2f, lights[1].intensity);
            Assert.Equal(0f, lights[0].intensity);
        }

        [Fact]
        public void QualityManagerLowersTheLevelWhenFramesStaySlow()
        {
            MainCamera(Vector3.zero);
            var go = Inactive("Quality");
            var qm = go.AddComponent<JalvirelQualityManager>();
            qm.AdjustmentsToMake = JalvirelQualityManager.Adjustment.ControlQualitySettings;
            qm.TargetFPS = 90;
            qm.PercentageToLower = JalvirelQualityManager.Percentage.TenPercent;
            qm.PercentageToRaise = JalvirelQualityManager.Percentage.FiftyPercent;
            qm.FractionToLower = JalvirelQualityManager.Time.FiftyPercentOfFrames;
            go.SetActive(true);
            int level = QualitySettings.GetQualityLevel();
            // At 1/30 s per frame the game runs at 30 fps, a third of the 90 fps target, so every
            // frame counts as slow.
            EngineHost.FrameDelta = 1f / 30f;
            Seconds(3.5f);
            // After 3.5 s the level is still unchanged, so one slow stretch alone does not lower
            // it.
            Assert.Equal(level, QualitySettings.GetQualityLevel());
            Seconds(2f);
            // By 5.5 s the level has dropped by exactly one. The captured log names both levels,
            // and the test expects the scene to start at Ultra.
            Assert.Equal(level - 1, QualitySettings.GetQualityLevel());
            Assert.Contains("Lowering the quality settings because of low framerate from Ultra to Very High", Log);
        }

        // ---- connector line ----

        [Theory]
        [InlineData(JalvirelConnectorLine.Mode.FromThisToTarget)]
        [InlineData(JalvirelConnectorLine.Mode.BetweenTwoTargets)]
        public void ConnectorLineJoinsItsEnds(JalvirelConnectorLine.Mode mode)
        {
            var a = Active("A");
            a.transform.position = new Vector3(1, 2, 3);
            var b = Active("B");
            b.transform.position = new Vector3(-4, 0, 0);
            var go = Inactive("Line");
            // The line's own object sits at (0, 5, 0), which is its second end in FromThisToTarget
            // mode.
            go.transform.position = new Vector3(0, 5, 0);
            var line = go.AddComponent<JalvirelConnectorLine>();
            line.mode = mode;
            line.target1 = a.transform;
            line.target2 = b.transform;
            go.SetActive(true);
            EngineHost.Step();

            var lr = go.GetComponent<LineRenderer>();
            // The component adds its own LineRenderer with two points and a 0.1 start width. Point
            // 0 is target1 in both modes; point 1 is this object or target2, depending on the
            // mode.
            Assert.Equal(2, lr.positionCount);
            Assert.Equal(0.1f, lr.startWidth);
            Assert.Equal(new Vector3(1, 2, 3), lr.GetPosition(0));
            Assert.Equal(mode == JalvirelConnectorLine.Mode.FromThisToTarget ? new Vector3(0, 5, 0) : new Vector3(-4, 0, 0), lr.GetPosition(1));
            // The ends are followed every frame, so moving A shows up after one step.
            a.transform.position = Vector3.zero;
            EngineHost.Step();
            Assert.Equal(Vector3.zero, lr.GetPosition(0));
        }

        // ---- named-trigger UnityEvents ----

        [Fact]
        public void UIColliderFiresOnlyForTheNamedCollider()
        {
            var zone = Inactive("Zone");
            zone.AddComponent<BoxCollider>().isTrigger = true;
            var ui = zone.AddComponent<UICollider>();
            // Only a collider named like this one fires the events. The Elbow object below
            // overlaps the zone from the start and must fire nothing.
            ui.colliderName = "Fingertip";
            zone.SetActive(true);
            var log = new List<string>();
            ui.OnNamedCollision.AddListener(() => log.Add("enter"));
            ui.OnNamedExit.AddListener(() => log.Add("exit"));

            var other = Active("Elbow");
            other.AddComponent<SphereCollider>().radius = 0.1f;
            // Kinematic Rigidbodies on the visitors let their spheres raise trigger events with
            // the zone's box.
            other.AddComponent<Rigidbody>().isKinematic = true;
            var tip = Active("Fingertip");
            tip.transform.position = new Vector3(5, 0, 0);
            tip.AddComponent<SphereCollider>().radius = 0.1f;
            tip.AddComponent<Rigidbody>().isKinematic = true;
            EngineHost.Step(2);
            Assert.Empty(log);

            // Entering, staying two frames and leaving after one frame fires enter and exit
            // exactly once each, in that order.
            tip.transform.position = Vector3.zero;
            EngineHost.Step(2);
            tip.transform.position = new Vector3(5, 0, 0);
            EngineHost.Step();
            Assert.Equal(new[] { "enter", "exit" }, log);
        }
        // ---- carousel and turntable menus ----

        static LerpableObject Item(string name, Vector3 at)
        {
            var go = Active(name);
            go.transform.position = at;
            var item = go.AddComponent<LerpableObject>();
            // Each item uses the same movement settings, so the carousel tests time every glide
            // alike.
            item.power = 1;
            item.initialSpeed = 4;
            return item;
        }

        [Fact]
        public void CarouselGlidesItemsIntoTheirSlotsAndKeepsOnlyTheCentreClickable()
        {
            // Six items start below and behind the slots, so every move to a slot is a visible
            // glide.
            var items = Enumerable.Range(0, 6).Select(i => Item("Item " + i, new Vector3(i, -2, 0))).ToArray();
            // Five slots from x = −2 to 2: far left, left, main, right and far right.
            var slots = Enumerable.Range(0, 5).Select(i => { var t = Active("Slot " + i).transform; t.position = new Vector3(i - 2, 1, 2); return t; }).ToArray();
            // Every clickable starts disabled, so an enabled one can only have been enabled by the
            // menu.
            var clickables = items.Select(i => { var c = i.gameObject.AddComponent<VRClickableObject>(); c.enabled = false; return c; }).ToArray();
            var go = Inactive("Menu");
            var menu = go.AddComponent<MenuController>();
            menu.menuItems = items;
            menu.targetFarLeft = slots[0]; menu.targetLeft = slots[1]; menu.targetMain = slots[2]; menu.targetRight = slots[3]; menu.targetFarRight = slots[4];
            go.SetActive(true);
            EngineHost.Step();
            // Two seconds is enough for every item to reach its slot.
            Seconds(2f);

            // Centred on item 0: items 4,5,0,1,2 go far-left to far-right; item 3 stays put.
            int[] order = { 4, 5, 0, 1, 2 };
            for (int k = 0; k < 5; k++)
            {
                Assert.Same(slots[k], items[order[k]].transform.parent);
                AssertNear(slots[k].position, items[order[k]].transform.position);
            }
            // The item that gets no slot is left unparented where it was.
            Assert.Null(items[3].transform.parent);
            Assert.Equal(new[] { true, false, false, false, false, false }, clickables.Select(c => c.enabled));

            // MoveRight makes item 1 the centre: by the same formula the main slot gets item 1 and
            // the far-right slot gets (1 + 4 − 2) mod 6 = 3.
            menu.MoveRight();
            Seconds(1.5f);
            Assert.Same(slots[2], items[1].transform.parent);
            Assert.Same(slots[4], items[3].transform.parent);
            // Clickability moves with the centre: only item 1's clickable stays enabled.
            Assert.Equal(new[] { false, true, false, false, false, false }, clickables.Select(c => c.enabled));
        }

        [Fact]
        public void TurntableMenuStepsFortyFiveDegreesAndShowsTheFrontTargets()
        {
            // Nine items and nine targets. The targets are what the menu shows and scales around
            // the turntable.
            var items = Enumerable.Range(0, 9).Select(i => Item("Item " + i, Vector3.zero)).ToArray();
            var targets = Enumerable.Range(0, 9).Select(i => Active("Target " + i).transform).ToArray();
            var centreTarget = Active("Centre target").transform;
            var centre = Item("Centre", new Vector3(0, 0, 1));
            centre.matchRotation = true;
            var go = Inactive("Turntable");
            var menu = go.AddComponent<TurntableMenuController>();
            menu.menuItems = items;
            menu.targets = targets;
            menu.turntableCenterTarget = centreTarget;
            menu.turntableCenter = centre;
            go.SetActive(true);
            EngineHost.Step();
            // Only the front target (0) and its neighbours on each side (1 and 8, wrapping round)
            // are shown. Sizes are 1.1 at the front, 0.5 beside it and 0.2 elsewhere.
            Assert.Equal(new[] { true, true, false, false, false, false, false, false, true }, targets.Select(t => t.gameObject.activeSelf));
            Assert.Equal(Vector3.one * 1.1f, targets[0].localScale);
            Assert.Equal(Vector3.one * 0.5f, targets[8].localScale);
            Assert.Equal(Vector3.one * 0.2f, targets[2].localScale);

            // MoveRight moves the front to target 1 at once, with no frames stepped: targets 0 to
            // 2 are shown and target 1 becomes the large one.
            menu.MoveRight();
            Assert.Equal(new[] { true, true, true, false, false, false, false, false, false }, targets.Select(t => t.gameObject.activeSelf));
            Assert.Equal(Vector3.one * 1.1f, targets[1].localScale);
            Seconds(1f);
            // After a second the centre target has turned 45° for one step.
            Assert.Equal(45f, centreTarget.localEulerAngles.y, 3);
            Assert.Same(centreTarget, centre.transform.parent);
            // The centre item, set to match rotation, has been parented under the centre target
            // with zero local yaw, so it turns with it.
            Assert.Equal(0f, centre.transform.localEulerAngles.y, 3);
        }

        [Fact]
        public void LerpableObjectTeleportsAfterItsDelay()
        {
            var target = Active("Dock").transform;
            target.position = new Vector3(3, 0, 0);
            var item = Item("Item", Vector3.zero);
            // The Rigidbody is kinematic without gravity for the first frame, so the item does not
            // move before the test starts.
            var rb = item.gameObject.AddComponent<Rigidbody>();
            rb.isKinematic = true;
            rb.useGravity = false;
            item.teleportDelay = 0.5f;
            int teleported = 0;
            item.OnTeleport.AddListener(() => teleported++);
            EngineHost.Step();
            rb.isKinematic = false;
            item.WaitThenTeleport(target);
            // With a 0.5 s delay, nothing happens by 0.3 s and exactly one teleport has fired by
            // 0.7 s.
            Seconds(0.3f);
            Assert.Equal(0, teleported);
            Seconds(0.4f);
            Assert.Equal(1, teleported);
            Assert.True(rb.isKinematic);
            // A teleport parents the item to the target and zeroes its local position.
            Assert.Same(target, item.transform.parent);
            Assert.Equal(Vector3.zero, item.transform.localPosition);
        }

        // ---- desktop crosshair ----

        [Fact]
        public void CrosshairMarksHoveredObjectAndSelectsOnE()
        {
            MainCamera(Vector3.zero);
            // The reticle prefab is copied for each corner marker, and the test reads the copies'
            // material alpha.
            var reticle = EngineHost.CreatePrefab("Reticle");
            reticle.AddComponent<MeshFilter>();
            reticle.AddComponent<MeshRenderer>().material = Mat("reticle", Color.white);
            var box = Active("Box");
            box.layer = 8;
            box.transform.position = new Vector3(0, 0, 2);
            box.AddComponent<BoxCollider>();
            box.AddComponent<MeshFilter>();
            box.AddComponent<MeshRenderer>();
            // This second object has no collider, so only Box can be hit by the raycast.
            var far = Active("Far box");
            far.layer = 8;
            far.transform.position = new Vector3(0, 0, 2);
            var go = Inactive("Crosshair");
            var ch = go.AddComponent<Crosshair>();
            ch.reticle = reticle;
            // The mask 1 << 8 selects only layer 8, the layer both boxes are on.
            ch.selectableLayer = 1 << 8;
            ch.tagsToIgnore = new string[0];
            go.SetActive(true);
            EngineHost.Step(2);

            Assert.Same(box, ch.Hovered);
            var hover = GameObject.Find("Hover Reticles").transform;
            // A unit box centred at z = 2 has eight corners. Marker 0 sits at corner (0.5, 0.5,
            // 1.5), and hover markers have alpha 0.4.
            Assert.Equal(8, hover.childCount);
            Assert.All(hover.GetComponentsInChildren<Renderer>(), r => Assert.Equal(0.4f, r.material.color.a, 3));
            AssertNear(new Vector3(0.5f, 0.5f, 1.5f), hover.GetChild(0).position);

            // Pressing E on the hovered object selects it: eight opaque markers go under Selection
            // Reticles and the hover markers are removed.
            EngineHost.SetKey(KeyCode.E, true);
            EngineHost.Step();
            EngineHost.SetKey(KeyCode.E, false);
            EngineHost.Step();
            Assert.Same(box, ch.Selected);
            var selection = GameObject.Find("Selection Reticles").transform;
            Assert.Equal(8, selection.childCount);
            Assert.All(selection.GetComponentsInChildren<Renderer>(), r => Assert.Equal(1f, r.material.color.a, 3));
            Assert.Equal(0, hover.childCount);

            // Beyond rayDistance nothing is hovered, and E then clears the selection.
            box.transform.position = new Vector3(0, 0, 5);
            // With the box moved back to z = 5 nothing is hovered, and the next E press clears the
            // selection.
            EngineHost.Step();
            EngineHost.SetKey(KeyCode.E, true);
            EngineHost.Step();
            Assert.Null(ch.Selected);
        }

        [Fact]
        public void CrosshairClickCyclesTexturesOfASwitcher()
        {
            MainCamera(Vector3.zero);
            var reticle = EngineHost.CreatePrefab("Reticle");
            reticle.AddComponent<MeshFilter>();
            reticle.AddComponent<MeshRenderer>().material = Mat("reticle", Color.white);
            var wall = Active("Wall");
            wall.transform.position = new Vector3(0, 0, 2);
            wall.AddComponent<BoxCollider>();
            wall.AddComponent<MeshFilter>();
            wall.AddComponent<MeshRenderer>().material = Mat("wall", Color.white);
            var textures = new Texture[] { new Texture2D(2, 2) { name = "a" }, new Texture2D(2, 2) { name = "b" } };
            wall.AddComponent<TextureSwitcher>().textures = textures;
            var go = Inactive("Crosshair");
            var ch = go.AddComponent<Crosshair>();
            ch.reticle = reticle;
            // ~0 selects every layer, so the wall on the default layer can be hit.
            ch.selectableLayer = ~0;
            ch.tagsToIgnore = new string[0];
            go.SetActive(true);
            EngineHost.Step(2);

            Assert.Same(wall, ch.Hovered);
            var seen = new List<Texture>();
            // Each click (press frame, release frame) moves the wall's texture to the next one and
            // wraps round: a, b, then a again.
            for (int i = 0; i < 3; i++)
            {
                EngineHost.SetMouseButton(0, true);
                EngineHost.Step();
                EngineHost.SetMouseButton(0, false);
                EngineHost.Step();
                seen.Add(wall.GetComponent<Renderer>().material.GetTexture("_MainTex"));
            }
            Assert.Equal(new[] { textures[0], textures[1], textures[0] }, seen);
            // A click on a texture switcher changes its texture without selecting it.
            Assert.Null(ch.Selected);

            // L unlocks the cursor: the hover markers go and no raycast runs.
            EngineHost.SetKey(KeyCode.L, true);
            EngineHost.Step();
            Assert.Null(ch.Hovered);
            Assert.Equal(0, GameObject.Find("Hover Reticles").transform.childCount);
        }

        [Fact]
        public void CrosshairLookingBackAtTheSelectionDropsTheOldHover()
        {
            var cam = MainCamera(Vector3.zero);
            var reticle = EngineHost.CreatePrefab("Reticle");
            reticle.AddComponent<MeshFilter>();
            reticle.AddComponent<MeshRenderer>().material = Mat("reticle", Color.white);
            // Boxes here have only colliders: two along +z and +x from the camera, to be hit by
            // looking in each direction.
            GameObject Box(string name, Vector3 at)
            {
                var b = Active(name);
                b.transform.position = at;
                b.AddComponent<BoxCollider>();
                return b;
            }
            var a = Box("A", new Vector3(0, 0, 2));
            var b = Box("B", new Vector3(2, 0, 0));
            var go = Inactive("Crosshair");
            var ch = go.AddComponent<Crosshair>();
            ch.reticle = reticle;
            ch.selectableLayer = ~0;
            ch.tagsToIgnore = new string[0];
            go.SetActive(true);
            EngineHost.Step(2);
            // E while looking down +z selects A.
            EngineHost.SetKey(KeyCode.E, true);
            EngineHost.Step();
            EngineHost.SetKey(KeyCode.E, false);
            Assert.Same(a, ch.Selected);

            // A 90° yaw turns the camera's forward to +x, so B becomes hovered.
            cam.transform.rotation = Quaternion.Euler(0, 90, 0);
            EngineHost.Step();
            Assert.Same(b, ch.Hovered);
            // Looking back at A, which is already selected, leaves nothing hovered and removes B's
            // hover markers.
            cam.transform.rotation = Quaternion.identity;
            EngineHost.Step();
            Assert.Null(ch.Hovered);
            Assert.Equal(0, GameObject.Find("Hover Reticles").transform.childCount);
            // So E now cannot pick B from a stale hover, and the selection does not become B.
            EngineHost.SetKey(KeyCode.E, true);
            EngineHost.Step();
            Assert.NotSame(b, ch.Selected);
        }

        [Fact]
        public void ControlWindowClicksSwitchLightsCameraAndTexture()
        {
            var cameras = new[] { MainCamera(Vector3.zero).gameObject, Active("Camera B") };
            cameras[1].AddComponent<Camera>();
            // The lights are tagged "light" and start enabled, so the light switch can be checked
            // against all of them.
            var lights = new[] { Active("Lamp A"), Active("Lamp B") }.Select(g => { g.tag = "light"; return g.AddComponent<Light>(); }).ToArray();
            var crosshair = Active("Crosshair");
            crosshair.tag = "crosshair";
            var box = Active("Box");
            box.AddComponent<MeshRenderer>().material = Mat("box", Color.white);
            // The window reaches the selected box through the object tagged "crosshair" and its
            // Crosshair's Selected field.
            crosshair.AddComponent<Crosshair>().Selected = box;
            var textures = new Texture[] { new Texture2D(2, 2) { name = "a" }, new Texture2D(2, 2) { name = "b" } };
            var go = Inactive("Control GUI");
            var gui = go.AddComponent<ControlGUI>();
            gui.cameras = cameras;
            gui.textures = textures;
            go.SetActive(true);
            EngineHost.SetKey(KeyCode.L, true);   // unlocks the cursor, as a user does to reach the window
            EngineHost.Step(2);
            // GUI y runs down from the top; the window opens at (20, 20): title bar, "Light Switch", camera rows, "Change Texture".
            void Mouse(float x, float y, bool held)
            {
                // GUI y counts down from the top and screen y counts up, so y is flipped against
                // Screen.height.
                EngineHost.SetMousePosition(new Vector3(x, Screen.height - y));
                EngineHost.SetMouseButton(0, held);
                EngineHost.Step();
            }
            // A click is a press frame then a release frame at the same point.
            void Click(float x, float y) { Mouse(x, y, true); Mouse(x, y, false); }
            // Light Switch turns off every tagged light.
            Click(50, 50);
            Assert.All(lights, l => Assert.False(l.enabled));
            // Picking camera B makes it Camera.main and deactivates the first camera.
            Click(50, 90);
            Assert.Same(cameras[1], Camera.main.gameObject);
            Assert.False(cameras[0].activeSelf);
            Click(50, 130);
            Assert.Same(textures[0], box.GetComponent<Renderer>().material.GetTexture("_MainTex"));
            // Below it the texture list, 100 px of a 290 px grid: the wheel over it scrolls down to the second texture.
            EngineHost.SetScroll(new Vector2(0, -10));
            // The wheel is set, then a frame passes with the mouse over the list, so the list
            // scrolls before the click.
            Mouse(50, 150, false);
            Click(50, 150);
            Assert.Same(textures[1], box.GetComponent<Renderer>().material.GetTexture("_MainTex"));

            // Dragging the title bar moves the window: "Light Switch" follows it.
            Mouse(50, 30, true);
            Mouse(150, 130, true);
            Mouse(150, 130, false);
            Click(150, 150);
            Assert.All(lights, l => Assert.True(l.enabled));
        }

        // ---- sliding doors ----

        [Fact]
        public void SlidingDoorOpensForAVisitorAndClosesByItself()
        {
            var door = Inactive("Door");
            var trigger = door.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            // The trigger is long along z, so a visitor at z = 20 is well outside it.
            trigger.size = new Vector3(1, 1, 4);
            door.AddComponent<AudioSource>();
            var sd = door.AddComponent<SlidingDoor>();
            // A one-second mono clip at 44100 Hz, so the door has a sound to play while sliding.
            sd.slidingdoor = AudioClip.Create("slide", 44100, 1, 44100, false);
            sd.UseTriggers = true;
            sd.autoCloseDelay = 1;
            door.SetActive(true);
            EngineHost.Step();

            var visitor = Active("Visitor");
            visitor.AddComponent<SphereCollider>().radius = 0.2f;
            visitor.AddComponent<Rigidbody>().isKinematic = true;
            // The visitor at the origin is inside the trigger. Within 1.5 s the door is open, the
            // door object has moved to z = 1 and the slide sound is playing.
            Seconds(1.5f);
            Assert.True(sd.Opened);
            AssertNear(new Vector3(0, 0, 1), door.transform.position);
            Assert.True(door.GetComponent<AudioSource>().isPlaying);

            visitor.transform.position = new Vector3(0, 0, 20);
            // With the visitor gone and a one-second auto-close delay, 2.5 s is enough for the
            // door to close and return to the origin.
            Seconds(2.5f);
            Assert.False(sd.Opened);
            AssertNear(Vector3.zero, door.transform.position);
        }

        // ---- timed exhibit sequences ----

        static GameObject Tank()
        {
            var tank = Active("Tank");
            var clip = new AnimationClip { name = "Take 001" };
            // A four-second clip moving localPosition.x from 0 to 1, added under the name the
            // sequences play.
            clip.SetCurve("", typeof(Transform), "localPosition.x", AnimationCurve.Linear(0, 0, 4, 1));
            tank.AddComponent<Animation>().AddClip(clip, "Take 001");
            return tank;
        }

        [Fact]
        public void ExhibitSequenceRunsItsTimelineWhenAVisitorEnters()
        {
            var tank = Tank();
            var audio = Inactive("Audio");
            var labels = Active("Labels");
            var bubbles = Inactive("Bubbles");
            var arrows = Inactive("Arrows");
            // The zone's default unit box contains the visitor at the origin from the first frame.
            var go = Inactive("Zone");
            go.AddComponent<BoxCollider>().isTrigger = true;
            var tc = go.AddComponent<TeleportCollide>();
            tc.tank1 = tank; tc.AudioSourceGO = audio; tc.labels = labels; tc.otherstuff = bubbles; tc.otherstuff2 = arrows;
            tc.delayBetweenStartingAudioAndStartingAnimation = 1;
            tc.otherstuffstops = 2;
            tc.otherstuff2starts = 0.5f;
            tc.otherstuff2stops = 1;
            tc.longDelay = false;
            go.SetActive(true);
            var visitor = Active("Visitor");
            visitor.AddComponent<SphereCollider>().radius = 0.2f;
            visitor.AddComponent<Rigidbody>().isKinematic = true;

            // The checks fall at about 0.5, 1.2, 1.7, 2.7 and 3.2 s after the visitor appears.
            // Audio comes on at once, and with a one-second delay the animation has not started at
            // 0.5 s.
            Seconds(0.5f);
            Assert.True(audio.activeSelf);
            Assert.False(labels.activeSelf);
            Assert.False(tank.GetComponent<Animation>().isPlaying);
            Seconds(0.7f);
            // By 1.2 s the tank animation is playing and the bubbles are on, but the arrows are
            // not yet.
            Assert.True(tank.GetComponent<Animation>().IsPlaying("Take 001"));
            Assert.True(bubbles.activeSelf);
            Assert.False(arrows.activeSelf);
            Seconds(0.5f);
            // The arrows are on by 1.7 s and off again by 2.7 s.
            Assert.True(arrows.activeSelf);
            Seconds(1f);
            Assert.False(arrows.activeSelf);
            Seconds(0.5f);
            // By 3.2 s the labels are back, the audio object is off and switcher is false.
            Assert.True(labels.activeSelf);
            Assert.True(bubbles.activeSelf);
            Assert.False(audio.activeSelf);
            Assert.False(tc.switcher);
        }

        [Fact]
        public void CustomExhibitSequenceTurnsItsSecondEffectOffAgain()
        {
            var arrows = Inactive("Arrows");
            var go = Inactive("Zone");
            var tc = go.AddComponent<TeleportCollide_Custom>();
            tc.tank1 = Tank(); tc.labels = Active("Labels"); tc.otherstuff = Inactive("Bubbles"); tc.otherstuff2 = arrows;
            tc.otherstuffstops = 10;
            tc.otherstuff2starts = 1;
            tc.otherstuff2stops = 1;
            go.SetActive(true);
            // PlayAnimations is called directly, with no trigger or collider.
            tc.PlayAnimations();
            Seconds(1.5f);
            // With start and stop both 1, the arrows are on at 1.5 s and off again by 2.5 s.
            Assert.True(arrows.activeSelf);
            Seconds(1f);
            Assert.False(arrows.activeSelf);
        }

        // ---- timed and triggered effect toggles ----

        [Fact]
        public void SparksFollowTheirScheduleAndPooledEffectsReturnToTheirParent()
        {
            var sparks = Inactive("Sparks");
            var go = Inactive("Timer");
            go.AddComponent<sparkstartertimed>().sparky = sparks;
            go.SetActive(true);
            var seen = new List<bool>();
            // Intervals are added up, and the sparks are sampled at each running total. The
            // spacing around 4.4 and 4.6 s brackets the first switch-on.
            foreach (var t in new[] { 4.4f, 0.2f, 8f, 4.6f, 8.8f, 4f, 4.5f })
            {
                Seconds(t);
                seen.Add(sparks.activeSelf);
            }
            // 4.4 off, 4.6 on, 12.6 off, 17.2 on, 26.0 off, 30.0 off, 34.5 on (second cycle)
            Assert.Equal(new[] { false, true, false, true, false, false, true }, seen);

            var owner = Active("Owner");
            owner.transform.position = new Vector3(2, 0, 0);
            var effect = Inactive("Puff", owner.transform);
            effect.transform.localPosition = new Vector3(0, 1, 0);
            effect.AddComponent<TurnOffAfterTime>().delay = 0.5f;
            effect.SetActive(true);
            // On enable the effect leaves its parent and moves to the owner's position, (2, 0, 0),
            // not to its own offset world position (2, 1, 0).
            Assert.Null(effect.transform.parent);
            Assert.Equal(new Vector3(2, 0, 0), effect.transform.position);
            Seconds(0.6f);
            // After its 0.5 s delay it goes back under the owner and switches itself off.
            Assert.Same(owner.transform, effect.transform.parent);
            Assert.False(effect.activeSelf);
        }

        [Fact]
        public void SparkStarterShowsSparksWhileSomethingIsInside()
        {
            var sparks = Inactive("Sparks");
            var go = Inactive("Zone");
            go.AddComponent<BoxCollider>().isTrigger = true;
            go.AddComponent<sparkstarter>().sparks = sparks;
            go.SetActive(true);
            var tank = Active("Tank");
            tank.transform.position = new Vector3(5, 0, 0);
            tank.AddComponent<SphereCollider>().radius = 0.2f;
            tank.AddComponent<Rigidbody>().isKinematic = true;
            // Sparks show only while the tank is inside the zone's unit box: two frames outside,
            // inside, then outside again.
            EngineHost.Step(2);
            Assert.False(sparks.activeSelf);
            tank.transform.position = Vector3.zero;
            EngineHost.Step(2);
            Assert.True(sparks.activeSelf);
            tank.transform.position = new Vector3(5, 0, 0);
            EngineHost.Step(2);
            Assert.False(sparks.activeSelf);
        }
        // ---- continuous visual effects ----

        [Fact]
        public void EffectsFlickerScrollAndFaceTheCamera()
        {
            MainCamera(new Vector3(0, 0, -5));
            var lamp = Inactive("Lamp");
            var flicker = lamp.AddComponent<SimpleLightFlicker>();
            flicker.minIntensity = 0.5f;
            flicker.maxIntensity = 0.7f;
            flicker.flickerChangeSpeed = 50;
            // The Light is fetched after the flicker is added and is never added by the test, so
            // the test expects the flicker to bring one with it.
            var light = lamp.GetComponent<Light>();
            light.intensity = 0.6f;

            var water = Inactive("Water");
            water.transform.position = new Vector3(3, 0, 0);
            water.AddComponent<MeshFilter>();
            var rend = water.AddComponent<MeshRenderer>();
            rend.sharedMaterials = new[] { Mat("bed", Color.gray), Mat("surface", Color.blue) };
            var uvs = water.AddComponent<ScrollingUVs>();
            uvs.materialIndex = 1;
            uvs.uvAnimationRate = new Vector2(0.5f, 0.25f);
            water.AddComponent<FaceCam>();
            lamp.SetActive(true);
            water.SetActive(true);

            var seen = new HashSet<float>();
            for (int i = 0; i < 60; i++)
            {
                EngineHost.Step();
                // Every frame's intensity stays inside the 0.5 to 0.7 range.
                Assert.InRange(light.intensity, 0.5f, 0.7f);
                seen.Add(light.intensity);
            }
            // More than 10 distinct values over 60 frames shows the intensity keeps changing.
            Assert.True(seen.Count > 10);
            Vector2 offset = rend.sharedMaterials[1].GetTextureOffset("_MainTex");
            // Only material 1 scrolls, and its main texture offset equals the rate times
            // Time.time.
            Assert.Equal(0.5f * UnityEngine.Time.time, offset.x, 3);
            Assert.Equal(0.25f * UnityEngine.Time.time, offset.y, 3);
            // The face-camera component turns forward to point from the camera to the object: from
            // (0, 0, −5) to (3, 0, 0), so the direction is (3, 0, 5)/√34.
            AssertNear((water.transform.position - new Vector3(0, 0, -5)).normalized, water.transform.forward);
        }

        // ---- animation and audio helpers ----

        [Fact]
        public void MovieVolumeFollowsTheCustomRolloffCurve()
        {
            MainCamera(new Vector3(0, 0, 25));
            var go = Inactive("Screen");
            var source = go.AddComponent<AudioSource>();
            // The volume comes from the custom rolloff curve over distance / maxDistance, times
            // the multiplier. At 25 units that is 0.5 on the curve, times 0.8, so 0.4.
            source.maxDistance = 50;
            source.SetCustomCurve(AudioSourceCurveType.CustomRolloff, AnimationCurve.Linear(0, 1, 1, 0));
            // The class is internal: the scene sets its fields, as here by reflection.
            var type = typeof(SkyboxSwapper).Assembly.GetType("MovieAudioRolloffForcer");
            var forcer = go.AddComponent(type);
            type.GetField("audioSource").SetValue(forcer, source);
            type.GetField("volumeMultiplier").SetValue(forcer, 0.8f);
            go.SetActive(true);
            EngineHost.Step();
            Assert.Equal(0.4f, source.volume, 3);
            JalvirelPlayerManager.MainCameraTrans.position = new Vector3(0, 0, 10);
            EngineHost.Step();
            // At 10 units the fraction is 0.2, the curve gives 0.8, and 0.8 × 0.8 = 0.64.
            Assert.Equal(0.8f * 0.8f, source.volume, 3);
        }

        [Fact]
        public void AnimationHelpersPlayClipsAndKeepAudioInStep()
        {
            var clip = new AnimationClip { name = "Spin" };
            clip.SetCurve("", typeof(Transform), "localPosition.x", AnimationCurve.Linear(0, 0, 2, 1));
            var section = Active("Section");
            var sectionAnim = section.AddComponent<Animation>();
            sectionAnim.AddClip(clip, "Spin");
            // The helper plays a named clip on the Animation assigned to it, not on its own
            // object.
            var helper = Active("Helper").AddComponent<AnimationPlayHelper>();
            helper.animation = sectionAnim;
            helper.Play("Spin");
            Assert.True(sectionAnim.IsPlaying("Spin"));

            var narrator = Inactive("Narrator");
            var voice = AudioClip.Create("voice", 44100, 1, 44100, false);
            narrator.AddComponent<AudioSource>().clip = voice;
            var own = narrator.AddComponent<Animation>();
            var lips = new AnimationClip { name = "Lips" };
            lips.SetCurve("", typeof(Transform), "localPosition.y", AnimationCurve.Linear(0, 0, 3, 1));
            // Setting the default clip and adding it by name lets the narrator's animation start
            // by itself when the object activates.
            own.clip = lips;
            own.AddClip(lips, "Lips");
            narrator.AddComponent<Audio_Animation>().section = section;
            narrator.SetActive(true);
            EngineHost.Step();
            Assert.True(own.IsPlaying("Lips"));

            // The clip's animation event plays the audio.
            narrator.SendMessage("playsfx");
            Assert.True(narrator.GetComponent<AudioSource>().isPlaying);
        }

        // ---- bloom demo scripts ----

        [Fact]
        public void BloomDemoCameraOrbitsAndCubesPulseAgainstTheMainCubeColour()
        {
            var camGo = Inactive("Demo camera");
            camGo.AddComponent<SENBDLCameraAnimation>();
            var main = Inactive("Main cube");
            main.AddComponent<SENBDLMainCube>().glowColor = new Color(1, 0, 0, 1);
            var cube = Inactive("Orbiting cube");
            cube.AddComponent<MeshFilter>();
            cube.AddComponent<MeshRenderer>().material = Mat("glow", Color.white);
            var light = cube.AddComponent<Light>();
            cube.AddComponent<SENBDLGlowingOrbitingCube>();
            camGo.SetActive(true);
            main.SetActive(true);
            cube.SetActive(true);
            EngineHost.Step();

            // After one frame the orbiting camera is 49.5 to 50 units out and looking at the
            // origin.
            Assert.InRange(camGo.transform.position.magnitude, 49.5f, 50f);
            AssertNear(-camGo.transform.position.normalized, camGo.transform.forward);
            Assert.Equal(Vector3.one * 1.5f, cube.transform.localScale);
            Color c = light.color;
            Assert.True(c.g > 0);
            // The cube's light colour has green equal to blue and red a tenth of green, with the
            // main cube's glow set to pure red. The emission colour matches it.
            Assert.Equal(0.1f, c.r / c.g, 3);
            Assert.Equal(c.g, c.b, 4);
            AssertColor(c, cube.GetComponent<Renderer>().sharedMaterial.GetColor("_EmissionColor"));
            Seconds(15f);
            // After 15 s the orbit distance has come in to about 15 units.
            Assert.InRange(camGo.transform.position.magnitude, 14.99f, 15.1f);
        }

        // ---- player modes and simple locomotion ----

        [Fact]
        public void PlayerModesSwitchPlayersDoorsAndTourState()
        {
            var fpc = Active("FPC");
            fpc.transform.position = new Vector3(1, 0, 1);
            var animated = Active("Animated player");
            var video = Active("Video player");
            var animDoor = Active("Animated door");
            var plainDoor = Active("Door");
            var tourGo = Active("Tour");
            var tour = tourGo.AddComponent<Animator>();
            // The tour animator needs the parameter and both states the controller reads and sets.
            tour.AddParameter("FPC Mode", AnimatorControllerParameterType.Bool);
            tour.AddState("Waiting at Beginning");
            tour.AddState("Walking");
            var go = Inactive("Player controller");
            var pc = go.AddComponent<PlayerController>();
            pc.FPCPlayer = fpc; pc.AnimationPlayer = animated; pc.VideoPlayer = video;
            pc.AnimatedDoor = animDoor; pc.NonAnimatedDoor = plainDoor; pc.TourAnimation = tour;
            go.SetActive(true);

            pc.ToFPC();
            EngineHost.Step();
            // FPC mode turns on the FPC player and the plain door, and off the other three. The
            // tour's FPC Mode flag is set and it sits in Waiting at Beginning.
            Assert.Equal(new[] { true, false, false, false, true }, new[] { fpc, animated, video, animDoor, plainDoor }.Select(g => g.activeSelf));
            Assert.True(tour.GetBool("FPC Mode"));
            Assert.True(tour.GetCurrentAnimatorStateInfo(0).IsName("Waiting at Beginning"));

            fpc.transform.position = new Vector3(9, 0, 9);
            // Switching away from FPC puts the FPC back at (1, 0, 1), where it stood before, after
            // the test moved it to (9, 0, 9).
            pc.ToAnimatedPlayer();
            EngineHost.Step();
            Assert.Equal(new[] { false, true, false, true, false }, new[] { fpc, animated, video, animDoor, plainDoor }.Select(g => g.activeSelf));
            Assert.False(tour.GetBool("FPC Mode"));
            Assert.Equal(new Vector3(1, 0, 1), fpc.transform.position);

            // Video mode keeps the animated door on.
            pc.ToVideo();
            Assert.Equal(new[] { false, false, true, true, false }, new[] { fpc, animated, video, animDoor, plainDoor }.Select(g => g.activeSelf));
        }

        [Fact]
        public void SimpleLocomotionMovesOnTheGroundAndSnapTurns()
        {
            var head = Active("Head");
            // The head is pitched 30° about x and yawed 90°, so its forward points along +x and
            // tilts on y.
            head.transform.rotation = Quaternion.Euler(30, 90, 0);
            var rig = Active("Rig");
            var mover = rig.AddComponent<MovePlayer>();
            mover.facingTransform = head.transform;
            mover.StartMovingForward(2);
            Seconds(1f);
            // Movement keeps only the ground part of the facing direction without rescaling it: 2
            // units/s × 1 s × cos 30° ≈ 1.732 along x, and y stays 0.
            Assert.Equal(2 * Mathf.Cos(30 * Mathf.Deg2Rad), rig.transform.position.x, 2);
            Assert.Equal(0f, rig.transform.position.y, 4);
            mover.StartMovingBackward(2);
            Seconds(1f);
            mover.StopMoving();
            Seconds(0.5f);
            // Backward at the same speed undoes the forward move, and after StopMoving the rig
            // rests near the origin.
            AssertNear(Vector3.zero, rig.transform.position, 0.05f);

            var rotator = Active("Rotator").AddComponent<OVRRotator>();
            rotator.OVR = rig;
            rotator.RotateRight();
            rotator.RotateRight();
            rotator.RotateLeft();
            // Two right turns and one left leave one net step, so each snap is 15°.
            Assert.Equal(15f, rig.transform.localEulerAngles.y, 3);

            // The recenter count is cleared first so the ForceReset call can be counted alone.
            OVRManager.display.RecenterCount = 0;
            Active("Reset").AddComponent<ResetCamera>().ForceReset();
            Assert.Equal(1, OVRManager.display.RecenterCount);
        }

        // ---- environment toggles ----

        [Fact]
        public void SkyboxSwapsAndVisualsToggleByKey()
        {
            var day = Mat("day", Color.cyan);
            var night = Mat("night", Color.black);
            var sky = Active("Sky").AddComponent<SkyboxSwapper>();
            sky.sunOn = day;
            sky.sunOff = night;
            // The first swap from the scene's starting skybox gives night, and the next gives day.
            sky.SwapSkybox();
            Assert.Same(night, RenderSettings.skybox);
            sky.SwapSkybox();
            Assert.Same(day, RenderSettings.skybox);
            // After setting a skybox directly, the next swap still changes it.
            sky.SkyboxBlack();
            // After SkyboxBlack the swap gives day, and after SkyboxBlue it gives night.
            sky.SwapSkybox();
            Assert.Same(day, RenderSettings.skybox);
            sky.SkyboxBlue();
            sky.SwapSkybox();
            Assert.Same(night, RenderSettings.skybox);

            var walls = Enumerable.Range(0, 2).Select(i => { var w = Active("Wall " + i); w.AddComponent<MeshFilter>(); return (Renderer)w.AddComponent<MeshRenderer>(); }).ToArray();
            var go = Inactive("Toggle");
            var tv = go.AddComponent<ToggleVisuals>();
            tv.renderers = walls;
            tv.ToggleKeyCode = KeyCode.V;
            go.SetActive(true);
            // Holding V toggles the walls only on the frame the key goes down. A second held frame
            // leaves them off, and releasing then pressing again turns them back on.
            EngineHost.SetKey(KeyCode.V, true);
            EngineHost.Step();
            Assert.All(walls, w => Assert.False(w.enabled));
            EngineHost.Step();
            Assert.All(walls, w => Assert.False(w.enabled));
            EngineHost.SetKey(KeyCode.V, false);
            EngineHost.Step();
            EngineHost.SetKey(KeyCode.V, true);
            EngineHost.Step();
            Assert.All(walls, w => Assert.True(w.enabled));
        }

        // ---- library and metadata types ----

        [Fact]
        public void UnityStructsRoundTripThroughTheirJsonConverters()
        {
            var bounds = new Bounds(new Vector3(1, 2, 3), new Vector3(2, 4, 6));
            string json = JsonFx.Json.JsonWriter.Serialize(bounds);
            // Bounds with size (2, 4, 6) has extents (1, 2, 3), and the extents are written under
            // short keys such as ex.
            Assert.Contains("\"ex\":1", json.Replace(" ", ""));
            Assert.Equal(bounds, JsonFx.Json.JsonReader.Deserialize<Bounds>(json));
            var v = new Vector3(0.5f, -1, 7);
            Assert.Equal(v, JsonFx.Json.JsonReader.Deserialize<Vector3>(JsonFx.Json.JsonWriter.Serialize(v)));
            var v2 = new Vector2(3, 4);
            Assert.Equal(v2, JsonFx.Json.JsonReader.Deserialize<Vector2>(JsonFx.Json.JsonWriter.Serialize(v2)));
            // 1 << 8 | 1 is 257, layers 0 and 8. Only the value is compared after the round trip.
            LayerMask mask = 1 << 8 | 1;
            Assert.Equal(mask.value, JsonFx.Json.JsonReader.Deserialize<LayerMask>(JsonFx.Json.JsonWriter.Serialize(mask)).value);
        }

        [Fact]
        public void ActionMetadataGivesDisplayNamesAndOptionalTypes()
        {
            Assert.Contains("Create or Destroy", ActionDataGetter.ActionNiceNames);
            Assert.Contains("Scene Management", ActionDataGetter.ActionNiceNames);
            // The display names start with "None" at index 0, alongside entries such as "Create or
            // Destroy".
            Assert.Equal(0, ActionDataGetter.ActionNiceNames.IndexOf("None"));
            Assert.Equal(typeof(JalvirelSimpleFPC), JalvirelCompilerUtils.JalvirelSimpleFPCType);
            // Type discovery finds the configurator widget both as a subclass of the canvas base
            // class and as an implementation of IActionOriginator.
            Assert.Contains(typeof(JalvirelConfiguratorWidget), JalvirelCompilerUtils.GetAllChildClassesOfClass(typeof(JalvirelCanvas)));
            Assert.Contains(typeof(JalvirelConfiguratorWidget), JalvirelCompilerUtils.GetAllClassesThatImplementInterface(typeof(IActionOriginator)));
        }
    }
}
