// Area 5: the in-VR creator and its tools, driven as the host drives them: the "JalvirelCreator" scene that the host
// registers (Host/CreatorScene.cs), frames, and the tracked right controller's pose and front trigger.
using System.IO;
using System.Linq;
using Host;
using Jalvirel;
using Jalvirel.Serialization;
using Jalvirel.VR;
using Jalvirel.VR.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests
{
    public class CreatorTests : EngineTest
    {
        // The menu buttons' row above the left hand (at -0.3, 1.2, 0): Lines, Shapes, Tags, Assets, Materials, Saver, Multiplayer,
        // Utilities, Settings, 0.075 m apart; a tool's own buttons sit in the row through the hand.
        const float MenuY = 1.4f;
        static float MenuX(int i) => -0.6f + 0.075f * i;
        const int Lines = 0, Shapes = 1, Tags = 2, Materials = 4, Saver = 5, Utilities = 7, Settings = 8;

        public CreatorTests()
        {
            OVRInput.ResetState();
            // A static event that the shapes tool never leaves: the previous test's destroyed tool would still be on it, as after a
            // scene reload in one process. Each test is a fresh start of the program.
            typeof(ShapableObject).GetField("OnSelected", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
                .SetValue(null, (SelectedEventHandler)delegate { });
            EngineHost.RegisterScene(CreatorScene.Name, CreatorScene.Build);
            SceneManager.LoadScene(CreatorScene.Name);
            EngineHost.Step(5);
        }

        public override void Dispose()
        {
            OVRInput.ResetState();
            base.Dispose();
        }

        static JalvirelCreator Creator => JalvirelCreator.Instance;
        static Transform Container => Creator.ContainerManager.CurrentContainer.transform;

        static void Track(string controller, float x, float y, float z, float pitch = 0)
        {
            var t = GameObject.Find(controller).transform;
            t.position = new Vector3(x, y, z);
            t.eulerAngles = new Vector3(pitch, 0, 0);
        }

        static void Trigger(bool held)
        {
            OVRInput.SetAxis1D(OVRInput.Axis1D.PrimaryIndexTrigger, OVRInput.Controller.RTouch, held ? 1f : 0f);
            EngineHost.Step(2);
        }

        /// <summary>Points the right controller at (x, y) from z (straight ahead, or pitched down) and pulls and releases its trigger.</summary>
        static void Click(float x, float y, float z = -0.5f, float pitch = 0)
        {
            Track("controller_right", x, y, z, pitch);
            EngineHost.Step(2);
            Trigger(true);
            Trigger(false);
        }

        static void Menu(int tool) => Click(MenuX(tool), MenuY);

        static GameObject PlaceCube()
        {
            Menu(Shapes);
            Click(-0.4f, 1.2f);
            return Container.GetComponentsInChildren<ShapableObject>().Last().gameObject;
        }

        static T[] Recorded<T>() where T : ItemState => JalvirelSceneManager.Instance.GetSceneModifications().OfType<T>().ToArray();

        static bool Active(string name) => GameObject.Find(name) != null;

        static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, expected + " != " + actual);

        // ---- vr J13, J13b, tools J1

        [Fact]
        public void CreatorBootsWithOneContainerAndTheSelectorEquipped()
        {
            var parent = Creator.transform.Find("Jalvirel Creator");
            Assert.Equal(new[] { "Jalvirel Creator Container Manager", "Jalvirel Creator Container Grabber", "Jalvirel Creator Tool Manager",
                "Jalvirel Creator Selection Manager", "Jalvirel Creator Drag Manager", "Jalvirel Creator UI" }.OrderBy(n => n),
                parent.Cast<Transform>().Select(t => t.name).OrderBy(n => n));
            Assert.Equal("Container 0001", Assert.Single(Creator.ContainerManager.Containers).name);
            Assert.Same(Container, Creator.LinesTool.JalvirelCreatorContainer);
            Assert.Same(Container, Creator.ContainerGrabber.GrabbedTransform);
            Assert.True(Creator.SelectorTool.ToolEquipped);
            Assert.True(Active("Selector Menu Panel"));
            Assert.False(Active("Lines Menu Panel"));
            Assert.True(Active("Collapsed Panel"));
        }

        [Fact]
        public void MenuButtonsEquipOneToolAtATime()
        {
            Menu(Shapes);
            var shapesAnimator = GameObject.Find("Shapes Panel Animator").GetComponent<Animator>();
            Assert.True(shapesAnimator.GetBool("PanelOpen"));
            Assert.True(Active("Shapes Menu Panel"));
            Assert.True(Active("Shapes Button Selected"));
            Assert.True(Active("Full Panel Bottom"));
            Assert.False(Creator.SelectorTool.ToolEquipped);

            Menu(Tags);
            Assert.False(shapesAnimator.GetBool("PanelOpen"));
            Assert.False(Active("Shapes Menu Panel"));
            Assert.False(Active("Shapes Cursor(Clone)"));
            Assert.True(Active("Tags Menu Panel"));

            Menu(Settings);
            Assert.False(Active("Tags Menu Panel"));
            Assert.True(Active("Drag Settings Panel"));

            Click(MenuX(Settings), MenuY); // the selected button closes the panel: back to the selector
            Assert.False(Active("Drag Settings Panel"));
            Assert.True(Creator.SelectorTool.ToolEquipped);
        }

        [Theory]
        [InlineData(Lines, "Lines Menu Panel", Shapes)]
        [InlineData(Shapes, "Shapes Menu Panel", Tags)]
        [InlineData(Tags, "Tags Menu Panel", Shapes)]
        [InlineData(3, "Item Panel", Shapes)]           // Assets: the inventory view
        [InlineData(Materials, "Paint Brush", Shapes)]
        [InlineData(Saver, "Saver UI", Shapes)]
        [InlineData(6, "enterTab", Shapes)]             // Multiplayer, offline: the tab to enter a room
        [InlineData(Utilities, "Utilities Menu Panel", Shapes)]
        public void EachMenuButtonShowsItsOwnToolAndHidesTheOneBefore(int tool, string shown, int before)
        {
            Menu(before);
            Menu(tool);
            Assert.True(Active(shown));
            Assert.False(Active(before == Shapes ? "Shapes Menu Panel" : "Tags Menu Panel"));
            Assert.False(Creator.SelectorTool.ToolEquipped);
        }

        // ---- tools J4, vr J13d

        [Fact]
        public void ShapeButtonPlacesAPieceInTheContainerAndSelectsIt()
        {
            var piece = PlaceCube();
            Assert.Equal("ShapableObject0001", piece.name);
            Assert.Same(Container, piece.transform.parent);
            Assert.Equal(Vector3.one * 0.2f, piece.transform.localScale);
            Assert.Equal(new Vector3(-0.3f, 1.2f, 0.35f), piece.transform.position);
            Assert.Contains(Recorded<CreateDestroyState>(), s => s.guid == piece.GetUniqueId());
            Assert.Single(Recorded<ShapeState>());
            Assert.Same(piece, Creator.SelectionManager.selectedObject);
            Assert.Equal("ShapableObject0001", GameObject.Find("Name").GetComponent<Text>().text);
            Assert.Equal("0.350", GameObject.Find("PositionZ").GetComponent<Text>().text);
        }

        [Fact]
        public void SelectedObjectPanelDuplicatesThenDeletesTheSelection()
        {
            var piece = PlaceCube();
            Click(-0.4f, 0.85f); // Duplicate
            var copy = Creator.SelectionManager.selectedObject;
            Assert.NotSame(piece, copy);
            Assert.Same(Container, copy.transform.parent);
            Assert.Equal(piece.GetComponent<CreationPriority>().priority + 1, copy.GetComponent<CreationPriority>().priority);
            Assert.NotSame(piece.GetComponent<Renderer>().sharedMaterial, copy.GetComponent<Renderer>().sharedMaterial);

            Click(-0.2f, 0.85f); // Delete
            EngineHost.Step();
            Assert.True(copy == null);
            Assert.Single(Container.GetComponentsInChildren<ShapableObject>());
        }

        // ---- tools J5

        [Fact]
        public void DraggingAPositionHandleMovesTheShapeAlongItsAxis()
        {
            var piece = PlaceCube();
            Track("controller_left", -2, 1.2f, 0);
            EngineHost.Step();
            var handle = Creator.ShapesTool.ShapesTransformBox.PositionGizmoXRight.transform;
            var start = handle.position;
            Track("controller_right", start.x, start.y, start.z - 0.5f);
            EngineHost.Step(2);
            Trigger(true);
            Track("controller_right", start.x + 0.1f, start.y + 0.05f, start.z - 0.5f);
            EngineHost.Step(3);
            Trigger(false);
            Near(new Vector3(-0.2f, 1.2f, 0.35f), piece.transform.position);
        }

        // ---- tools J2 (selector)

        [Fact]
        public void PressingAPieceWithTheSelectorSelectsIt()
        {
            var piece = PlaceCube();
            Menu(Shapes); // close the panel: the selector is equipped again
            Creator.SelectionManager.UnSelect();
            Track("controller_left", -2, 1.2f, 0); // the menus move away with the left hand
            Click(-0.3f, 1.2f);
            Assert.Same(piece, Creator.SelectionManager.selectedObject);

            Click(2f, 1.2f); // pressing on nothing unselects
            Assert.Null(Creator.SelectionManager.selectedObject);
        }

        // ---- tools J7

        [Fact]
        public void HoldingTheTriggerDrawsALineInTheContainer()
        {
            Menu(Lines);
            Track("controller_right", 0.3f, 1.2f, 0);
            Trigger(true);
            var line = Assert.Single(Container.GetComponentsInChildren<LineRenderer>());
            EngineHost.Step(5); // a pen held still adds no points
            Assert.Equal(1, line.positionCount);
            Track("controller_right", 0.4f, 1.2f, 0);
            EngineHost.Step(5);
            Assert.Equal(2, line.positionCount);
            Track("controller_right", 0.5f, 1.3f, 0);
            EngineHost.Step(2);
            Trigger(false);

            Assert.Equal(3, line.positionCount);
            Assert.Equal(new Vector3(0.5f, 1.3f, 0.05f), line.transform.TransformPoint(line.GetPosition(line.positionCount - 1)));
            Assert.Equal(Color.blue, line.startColor);
            Assert.Single(Recorded<LineState>());
            Assert.NotNull(line.GetComponent<MeshCollider>().sharedMesh);
        }

        // ---- tools J8

        [Fact]
        public void NoteIsCreatedOpenedAndClosedWithItsText()
        {
            Menu(Tags);
            Click(-0.3f, 1.2f); // Create Note
            var note = Assert.Single(Container.GetComponentsInChildren<TaggerNote>());
            Track("controller_left", -2, 1.2f, 0);
            Click(-0.3f, 1.2f); // the note itself
            var hud = GameObject.Find("Note Canvas");
            Assert.NotNull(hud);
            Assert.Equal(new Vector3(0, 1.6f, -1), hud.transform.position); // in front of the eyes

            hud.GetComponentInChildren<Text>().text = "Check the wiring behind this wall";
            Click(-0.1f, 1.4f, -1.5f); // Close
            Assert.False(Active("Note Canvas"));
            Assert.Equal("Check the wiring behind this wall", note.NoteText);
            Assert.Equal("Check the w...", note.noteTitle.text);
            Assert.Single(Recorded<TextState>());
        }

        // ---- tools J9

        [Fact]
        public void TapeMeasureMeasuresBetweenTwoPointsOnTheFloor()
        {
            Menu(Utilities);
            Click(-0.4f, 1.2f); // New Measurement
            Track("controller_left", 1, 1, 1, 90); // the left hand's trigger on the floor is not the tape's
            EngineHost.Step(2);
            OVRInput.SetAxis1D(OVRInput.Axis1D.PrimaryIndexTrigger, OVRInput.Controller.LTouch, 1);
            EngineHost.Step(2);
            OVRInput.SetAxis1D(OVRInput.Axis1D.PrimaryIndexTrigger, OVRInput.Controller.LTouch, 0);
            EngineHost.Step(2);
            Assert.Null(Object.FindObjectOfType<TapeMeasureLine>());
            Track("controller_left", -0.3f, 1.2f, 0);
            Click(1, 1, 1, 90);
            Track("controller_right", 1.5f, 1, 1.2f, 90);
            EngineHost.Step(3);
            var utility = Creator.UtilitiesTool;
            Assert.Equal("Length:  0.54 m", utility.lengthDisplayMetric.text);
            Assert.Equal("Length: 1.77 ft", utility.lengthDisplayImperial.text);
            Click(1.5f, 1, 1.2f, 90);

            var line = Object.FindObjectOfType<TapeMeasureLine>();
            Assert.Single(Object.FindObjectsOfType<TapeMeasureLine>());
            Near(new Vector3(1.5f, 0, 1.2f), line.rend.GetPosition(1));
            Assert.Equal("0.54m", line.lengthTextMetric.text);
            Assert.True(line.endPointIndicator.activeSelf);
            Assert.False(utility.hitIndicator.activeSelf);
        }

        // ---- tools J10

        [Fact]
        public void PaintedShapeIsRestoredByOneUndoAndPaintedAgainByRedo()
        {
            var piece = PlaceCube();
            var renderer = piece.GetComponent<Renderer>();
            Menu(Materials);
            Track("controller_left", -2, 1.2f, 0);
            Click(-0.3f, 1.2f); // the cube
            Assert.Equal(Color.red, renderer.sharedMaterial.color);
            Assert.Single(Recorded<MaterialState>());

            var orb = Object.FindObjectOfType<JalvirelPaintBrushOrb>().transform; // the brush rides on the right hand
            Assert.Equal("controller_right", orb.parent.name);
            Near(new Vector3(0, 0.02f, 0), orb.localPosition);

            Click(-2.05f, 1.2f); // Undo
            Assert.Equal(Color.white, renderer.sharedMaterial.color);
            Click(-1.95f, 1.2f); // Redo
            Assert.Equal(Color.red, renderer.sharedMaterial.color);
        }

        // ---- tools J13, top J3

        [Fact]
        public void SavedConfigurationIsListedAndLoadsBack()
        {
            var saved = PlaceCube().GetUniqueId();
            Menu(Saver);
            Click(-0.4f, 1.2f); // Open Save
            Click(-0.3f, 1.1f); // Save
            var file = Path.Combine(DataPath, "Scene Configurations", "My Scene.ims");
            Assert.Contains("shapeModifications", File.ReadAllText(file));

            Click(-0.2f, 1.1f); // Back
            PlaceCube();
            Assert.Equal(2, Container.GetComponentsInChildren<ShapableObject>().Length);
            Menu(Saver);
            Click(-0.2f, 1.2f); // Open Load
            var button = Assert.Single(Object.FindObjectsOfType<Jalvirel.Widgets.JalvirelConfigurationLoadButton>());
            Assert.Equal("My Scene", button.LoadFileName.text);
            Click(-0.3f, 1.2f); // the file's button
            EngineHost.Step(150);

            var pieces = Object.FindObjectsOfType<ShapableObject>();
            Assert.Equal(saved, Assert.Single(pieces).gameObject.GetUniqueId());
            Assert.Equal(Vector3.one * 0.2f, pieces[0].transform.localScale);
            Assert.Contains("successfully applied", Log);
        }

        // ---- vr J13c

        [Fact]
        public void ContainerButtonsAddDuplicateAndRemoveContainers()
        {
            PlaceCube();
            Click(0.2f, 0.95f); // Add Container
            EngineHost.Step(2);
            Assert.Equal(2, Creator.ContainerManager.Containers.Count);
            Assert.Equal("Container 0002", Container.name);
            Assert.Same(Container, Creator.ShapesTool.JalvirelCreatorContainer);
            Assert.Equal(2, Creator.UI.Containers.ContainerUIParent.childCount);

            Creator.ContainerManager.SetSelectedContainer(Creator.ContainerManager.Containers[0].ContainerId, true);
            Click(0.3f, 0.95f); // Duplicate Container
            EngineHost.Step(2);
            Assert.Equal(3, Creator.ContainerManager.Containers.Count);
            Assert.Single(Container.GetComponentsInChildren<ShapableObject>());

            var removed = Container.gameObject;
            Click(0.4f, 0.95f); // Remove Container
            EngineHost.Step(3);
            Assert.Equal(2, Creator.ContainerManager.Containers.Count);
            Assert.True(removed == null);
        }

        [Fact]
        public void TheLastContainerIsNotRemoved()
        {
            var only = Container.gameObject;
            Click(0.4f, 0.95f); // Remove Container
            EngineHost.Step(3);
            Assert.Single(Creator.ContainerManager.Containers);
            Assert.True(only != null);
        }

        // ---- vr J13e

        [Fact]
        public void DragSettingsAreCopiedToTheNextSelectedObject()
        {
            Menu(Settings);
            var dm = Creator.DragManager;
            dm.LimitPositionFreezeXToggle.isOn = true;
            dm.LimitPositionGridSizeSlider.value = 0.26f;
            Assert.True(dm.LimitPositionFreezeX);
            Assert.Equal(0.3f, dm.LimitPositionGridSize, 3);
            Menu(Settings);

            var limits = PlaceCube().GetComponent<JalvirelVRDraggableLimits>();
            Assert.Equal(JalvirelVRDraggableLimits.AxisMode.Freeze, limits.XAxisMoveMode);
            Assert.Equal(JalvirelVRDraggableLimits.AxisMode.Unlimited, limits.YAxisMoveMode);
            Assert.Equal(0.3f, limits.PositionGridSize, 3);
        }

        // ---- tools J6

        [Fact]
        public void LeftGripDragsTheContainerThreeTimesTheHandMotion()
        {
            bool taken = false;
            Container.GetComponent<JalvirelCreatorContainer>().OnControlTaken += () => taken = true;
            OVRInput.SetAxis1D(OVRInput.Axis1D.PrimaryHandTrigger, OVRInput.Controller.LTouch, 1);
            EngineHost.Step(2);
            Track("controller_left", -0.2f, 1.2f, 0);
            EngineHost.Step(2);
            Near(new Vector3(0.3f, 0, 0), Container.position);
            Assert.True(taken); // the grab takes control of the container (for the shared room)
        }
    }
}
