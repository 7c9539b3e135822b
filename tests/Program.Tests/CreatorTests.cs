// The in-VR creator and its tools, driven as the host drives them: the "JalvirelCreator" scene that the host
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
    /// <summary>
    /// Each test gets a fresh creator scene from the constructor and drives it only through
    /// controller poses, trigger and button values, and frame steps. It then checks scene objects,
    /// recorded modifications, files under DataPath and the log. Online tests add a room server on
    /// the loopback address through GoOnline; Dispose stops that server and resets the static state
    /// it left.
    /// </summary>
    public class CreatorTests : EngineTest
    {
        // The menu buttons' row above the left hand (at -0.3, 1.2, 0): Lines, Shapes, Tags, Assets, Materials, Saver, Multiplayer,
        // Utilities, Settings, 0.075 m apart; a tool's own buttons sit in the row through the hand.
        const float MenuY = 1.4f;
        /// <summary>
        /// Buttons start at x = -0.6 and are 0.075 m apart. For example, MenuX(Saver) = -0.6 +
        /// 0.075 * 5 = -0.225, and MenuX(Settings) = -0.6 + 0.6 = 0.
        /// </summary>
        static float MenuX(int i) => -0.6f + 0.075f * i;
        /// <summary>
        /// Indexes into the menu row, in the order listed above. A few InlineData rows pass the
        /// bare numbers 3 and 6 instead, which are Assets and Multiplayer.
        /// </summary>
        const int Lines = 0, Shapes = 1, Tags = 2, Assets = 3, Materials = 4, Saver = 5, Multiplayer = 6, Utilities = 7, Settings = 8;

        /// <summary>
        /// The order matters here. Input and the static event are reset first, and the data files
        /// are copied before the materials database is built. The scene is registered before it is
        /// loaded, and five frames are then stepped so the creator's objects have started before
        /// any test touches them.
        /// </summary>
        public CreatorTests()
        {
            // OVRInput values are static, so trigger and button values set by the previous test
            // would otherwise still be held.
            OVRInput.ResetState();
            // A static event that the shapes tool never leaves: the previous test's destroyed tool would still be on it, as after a
            // scene reload in one process. Each test is a fresh start of the program.
            typeof(ShapableObject).GetField("OnSelected", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
                .SetValue(null, (SelectedEventHandler)delegate { });
            // The bundle and the materials database are copied from the build output into
            // DataPath, the place where the program reads them. File.Copy without overwrite throws
            // if the target exists, so each test needs a DataPath that does not yet hold these
            // files.
            Directory.CreateDirectory(Path.Combine(DataPath, "StreamingAssets"));
            File.Copy(Path.Combine(System.AppContext.BaseDirectory, "StreamingAssets", "standard"), Path.Combine(DataPath, "StreamingAssets", "standard"));
            Directory.CreateDirectory(Path.Combine(DataPath, "Resources"));
            File.Copy(Path.Combine(System.AppContext.BaseDirectory, "Resources", "Materials Database.json"), Path.Combine(DataPath, "Resources", "Materials Database.json"));
            SceneParts.MaterialsDatabase(); // as the host makes it at start
            // The builder must be registered under the scene's name before LoadScene can find it.
            EngineHost.RegisterScene(CreatorScene.Name, CreatorScene.Build);
            SceneManager.LoadScene(CreatorScene.Name);
            EngineHost.Step(5);
        }

        /// <summary>
        /// Both stay null in offline tests. Dispose calls into them with null-conditional calls,
        /// and it uses server == null to skip the online reset.
        /// </summary>
        MSServer.RoomServer server;
        MSServer.RoomServer.Client peer;

        /// <summary>
        /// Input is reset and the peer and server are shut down before the base disposal. The reset
        /// of statics below runs only for tests that went online.
        /// </summary>
        public override void Dispose()
        {
            OVRInput.ResetState();
            peer?.Disconnect();
            server?.Stop();
            base.Dispose();
            // Offline tests end here: only GoOnline sets server, and only online runs touch the
            // statics reset below.
            if (server == null) return;
            // Removes the address GoOnline published, so a later test does not see the stopped
            // server's port.
            System.Environment.SetEnvironmentVariable("MS_SERVER", null);
            // The static hooks the collaboration controller and the program keep between scenes, as a fresh run has them.
            foreach (var t in new[] { typeof(MSNetwork), typeof(MSNetworkDesignator), typeof(TourDispatcher),
                typeof(MS_Interfaces.MSClientConfiguration), typeof(MS_Client.MSBootstrap), typeof(MS_Interfaces.RoomData), typeof(JalvirelSceneManager) })
                foreach (var f in t.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                {
                    // Constants cannot be assigned through FieldInfo.SetValue, so they are
                    // skipped.
                    if (f.IsLiteral) continue;
                    var v = f.GetValue(null);
                    // Lists and dictionaries are emptied in place, which also covers readonly
                    // fields holding them. Arrays are excluded because IList.Clear throws on a
                    // fixed-size array. A non-readonly array falls through to the last branch and
                    // becomes null. Any other non-readonly field gets its type's default: a zeroed
                    // struct or null. Readonly fields that are not collections are left as they
                    // are.
                    if (v is System.Collections.IList l && !(v is System.Array)) l.Clear();
                    else if (v is System.Collections.IDictionary d) d.Clear();
                    else if (!f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? System.Activator.CreateInstance(f.FieldType) : null);
                }
        }

        /// <summary>Logs in to a room server on this machine through the collaboration controller, whose room scene is the creator;
        /// inRoom runs before, when the server has started.</summary>
        void GoOnline(string catalogue = null, System.Action inRoom = null)
        {
            // The catalogue path may be null, which is the default. The value Start(0) returns is
            // used as the port in the address published below.
            server = new MSServer.RoomServer(catalogue);
            // The loopback address and that port go into the MS_SERVER environment variable, which
            // Dispose clears.
            System.Environment.SetEnvironmentVariable("MS_SERVER", "127.0.0.1:" + server.Start(0));
            // Runs after the server is listening but before the Boot scene loads. Whatever it
            // sends to the server is therefore already in the room when this program logs in.
            inRoom?.Invoke();
            // The client library is copied from the directory named by the assembly's
            // "MSPluginDir" metadata into the collaborative Plugins folder, with both its .bytes
            // and .pdb files. First throws if the test assembly lacks that metadata.
            string plugins = Path.Combine(DataPath, "Jalvirel", "Jalvirel Collaborative", "Plugins");
            Directory.CreateDirectory(plugins);
            string built = System.Reflection.CustomAttributeExtensions.GetCustomAttributes<System.Reflection.AssemblyMetadataAttribute>(typeof(CreatorTests).Assembly)
                .First(a => a.Key == "MSPluginDir").Value;
            foreach (var ext in new[] { ".bytes", ".pdb" })
                File.Copy(Path.Combine(built, "MS_ClassLibrary" + ext), Path.Combine(plugins, "MS_ClassLibrary" + ext));
            // Boot keeps its root inactive while the components are added and their fields set.
            // Unity defers Awake and OnEnable of components on an inactive object until
            // SetActive(true), so the bootstrap starts with its definitions already in place.
            EngineHost.RegisterScene("Boot", () =>
            {
                var root = new GameObject("MSBootstrap");
                root.SetActive(false);
                var def = root.AddComponent<MS_Interfaces.MSSceneConfiguration>();
                // The only scene definition names the creator scene and the chatroom "creator".
                // The test peers join that same room name in their "join" messages.
                def.sceneName = CreatorScene.Name;
                def.chatroomName = "creator";
                var boot = root.AddComponent<MS_Client.MSBootstrap>();
                boot.sceneDefinitions = new[] { def };
                // The definition is both the only entry and the scene to load after login, so a
                // successful login ends in the creator scene.
                boot.sceneToLoadAfterLogin = def;
                // The stub controller gets two body prefabs. The multiplayer test expects their
                // instances as "Body 0(Clone)" and "Body 1(Clone)".
                var controller = EngineHost.CreatePrefab("Scene Controller").AddComponent<MSSceneControllerStub>();
                controller.avatarPrefabs = new[] { EngineHost.CreatePrefab("Body 0"), EngineHost.CreatePrefab("Body 1") };
                boot.sceneControllerPrefab = controller;
                root.SetActive(true);
            });
            SceneManager.LoadScene("Boot");
            // Waits for the creator scene to be active and for the avatar list to exist, within
            // StepUntil's deadline. Five more frames follow so the room scene's objects have
            // started.
            StepUntil(() => SceneManager.GetActiveScene().name == CreatorScene.Name && MSNetwork.avatarList != null);
            EngineHost.Step(5);
        }

        /// <summary>
        /// Steps frames until done() holds or five seconds of wall-clock time pass. The time bound
        /// is by clock, not by frame count, because the condition can depend on replies from the
        /// room server over the network.
        /// </summary>
        void StepUntil(System.Func<bool> done)
        {
            var until = System.DateTime.UtcNow.AddSeconds(5);
            while (!done() && System.DateTime.UtcNow < until)
            {
                EngineHost.Step();
                // A one-millisecond sleep between frames gives the server time to reply instead of
                // spinning.
                System.Threading.Thread.Sleep(1);
            }
            // done() is checked once more after the loop. If it still fails, the assertion fails
            // with the log as its message.
            Assert.True(done(), Log);
        }

        static JalvirelCreator Creator => JalvirelCreator.Instance;
        /// <summary>
        /// The current container's transform. It throws while there is no current container, so the
        /// later-visitor test waits on CurrentContainer itself rather than on this property.
        /// </summary>
        static Transform Container => Creator.ContainerManager.CurrentContainer.transform;

        /// <summary>
        /// The controller is found by name each call. Its world position is set, and its rotation
        /// is built from pitch and yaw with no roll. Yaw 0 points along +z; pitch 90 points
        /// straight down, so Track(..., 1, 1, 1, 90) aims at (1, 0, 1) on the floor.
        /// </summary>
        static void Track(string controller, float x, float y, float z, float pitch = 0, float yaw = 0)
        {
            var t = GameObject.Find(controller).transform;
            t.position = new Vector3(x, y, z);
            t.eulerAngles = new Vector3(pitch, yaw, 0);
        }

        static void Trigger(bool held)
        {
            // The right index trigger goes fully on or off. Two frames are then stepped, so each
            // press and release is seen before the next change.
            OVRInput.SetAxis1D(OVRInput.Axis1D.PrimaryIndexTrigger, OVRInput.Controller.RTouch, held ? 1f : 0f);
            EngineHost.Step(2);
        }

        /// <summary>Points the right controller at (x, y) from z (straight ahead, or pitched down) and pulls and releases its trigger.</summary>
        static void Click(float x, float y, float z = -0.5f, float pitch = 0)
        {
            // Two frames after moving let the pointer settle on its new target before the trigger
            // is pulled. With the default z of -0.5 and no pitch, the ray runs along +z to the
            // point (x, y) on the z = 0 plane where the menus sit.
            Track("controller_right", x, y, z, pitch);
            EngineHost.Step(2);
            Trigger(true);
            Trigger(false);
        }

        /// <summary>
        /// For example, Menu(Saver) clicks at (-0.225, 1.4, -0.5).
        /// </summary>
        static void Menu(int tool) => Click(MenuX(tool), MenuY);

        static GameObject PlaceCube()
        {
            // The first button in the hand's row at x -0.4 places a shape. The newest piece is
            // taken as the last ShapableObject under the container.
            Menu(Shapes);
            Click(-0.4f, 1.2f);
            return Container.GetComponentsInChildren<ShapableObject>().Last().gameObject;
        }

        /// <summary>Creates a note with the tags tool and opens it (the left hand moved out of the way).</summary>
        static void OpenNewNote()
        {
            Menu(Tags);
            Click(-0.3f, 1.2f); // Create Note
            // The left hand is moved to x = -2 so its menus no longer lie on the ray. The second
            // click at the same point then reaches the note behind them.
            Track("controller_left", -2, 1.2f, 0);
            Click(-0.3f, 1.2f); // the note itself
        }

        /// <summary>Saves the configuration as "My Scene" with the saver tool and loads it back (the menu held in front of
        /// what was placed at the hand's row).</summary>
        static void SaveAndLoad()
        {
            // The left hand is put at z = -0.2, so the menu is nearer the controller than pieces
            // placed in the hand's row.
            Track("controller_left", -0.3f, 1.2f, -0.2f);
            SaveThenOpenLoad();
            Click(-0.3f, 1.26f); // the file's button (the first row)
            // 150 frames are given for the loaded configuration to be applied.
            EngineHost.Step(150);
        }

        /// <summary>Saves the configuration as "My Scene" with the saver tool, then opens its load view.</summary>
        static void SaveThenOpenLoad()
        {
            // This sequence assumes the left hand is at the menu's place (-0.3, 1.2). All four
            // clicks land on the saver's buttons around it.
            Menu(Saver);
            Click(-0.4f, 1.2f); // Open Save
            Click(-0.3f, 1.1f); // Save
            Click(-0.2f, 1.1f); // Back
            Click(-0.2f, 1.2f); // Open Load
        }

        /// <summary>
        /// Filters the scene manager's recorded modifications by type and copies them to an array,
        /// so later changes do not alter the result.
        /// </summary>
        static T[] Recorded<T>() where T : ItemState => JalvirelSceneManager.Instance.GetSceneModifications().OfType<T>().ToArray();

        /// <summary>
        /// GameObject.Find returns only active objects, so this is false both for inactive objects
        /// and for absent ones.
        /// </summary>
        static bool Active(string name) => GameObject.Find(name) != null;

        /// <summary>
        /// Passes when the two points are within 1 mm of each other. The failure message shows
        /// both.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, expected + " != " + actual);

        // ---- creator start-up

        [Fact]
        public void CreatorBootsWithOneContainerAndTheSelectorEquipped()
        {
            // Finds the direct child named "Jalvirel Creator". Its children's names are compared
            // after sorting, so their order does not matter, but the set must be exactly these
            // six.
            var parent = Creator.transform.Find("Jalvirel Creator");
            Assert.Equal(new[] { "Jalvirel Creator Container Manager", "Jalvirel Creator Container Grabber", "Jalvirel Creator Tool Manager",
                "Jalvirel Creator Selection Manager", "Jalvirel Creator Drag Manager", "Jalvirel Creator UI" }.OrderBy(n => n),
                parent.Cast<Transform>().Select(t => t.name).OrderBy(n => n));
            // One container, with the first sequential name.
            Assert.Equal("Container 0001", Assert.Single(Creator.ContainerManager.Containers).name);
            // Both the lines tool and the grabber start on the current container.
            Assert.Same(Container, Creator.LinesTool.JalvirelCreatorContainer);
            Assert.Same(Container, Creator.ContainerGrabber.GrabbedTransform);
            Assert.True(Creator.SelectorTool.ToolEquipped);
            // At boot the selector's panel is shown, other tools' panels are hidden, and the menu
            // is in its collapsed form.
            Assert.True(Active("Selector Menu Panel"));
            Assert.False(Active("Lines Menu Panel"));
            Assert.True(Active("Collapsed Panel"));
        }

        [Fact]
        public void MenuButtonsEquipOneToolAtATime()
        {
            // Opening Shapes sets the animator flag, shows its panel and selected button, expands
            // the menu's bottom, and unequips the selector.
            Menu(Shapes);
            var shapesAnimator = GameObject.Find("Shapes Panel Animator").GetComponent<Animator>();
            Assert.True(shapesAnimator.GetBool("PanelOpen"));
            Assert.True(Active("Shapes Menu Panel"));
            Assert.True(Active("Shapes Button Selected"));
            Assert.True(Active("Full Panel Bottom"));
            Assert.False(Creator.SelectorTool.ToolEquipped);

            // Switching to Tags closes the Shapes panel and removes the Shapes cursor as well.
            Menu(Tags);
            Assert.False(shapesAnimator.GetBool("PanelOpen"));
            Assert.False(Active("Shapes Menu Panel"));
            Assert.False(Active("Shapes Cursor(Clone)"));
            Assert.True(Active("Tags Menu Panel"));

            // Settings shows its drag panel in place of the Tags panel.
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
            // "before" is equipped first so the test can check that it is hidden after the switch.
            // Only Shapes or Tags is used as "before", which is why the check below names just
            // those two panels.
            Menu(before);
            Menu(tool);
            Assert.True(Active(shown));
            // When tool is Shapes, "before" is Tags, so the Tags panel must be hidden.
            Assert.False(Active(before == Shapes ? "Shapes Menu Panel" : "Tags Menu Panel"));
            Assert.False(Creator.SelectorTool.ToolEquipped);
        }

        // ---- shapes tool

        [Fact]
        public void ShapeButtonPlacesAPieceInTheContainerAndSelectsIt()
        {
            // The placed piece gets the first sequential name, sits in the container, and has a
            // scale of 0.2. It is recorded as both a creation and a shape change, and it becomes
            // the selection.
            var piece = PlaceCube();
            Assert.Equal("ShapableObject0001", piece.name);
            Assert.Same(Container, piece.transform.parent);
            Assert.Equal(Vector3.one * 0.2f, piece.transform.localScale);
            Assert.Equal(new Vector3(-0.3f, 1.2f, 0.35f), piece.transform.position);
            Assert.Contains(Recorded<CreateDestroyState>(), s => s.guid == piece.GetUniqueId());
            Assert.Single(Recorded<ShapeState>());
            Assert.Same(piece, Creator.SelectionManager.selectedObject);
            Assert.Equal("ShapableObject0001", GameObject.Find("Name").GetComponent<Text>().text);
            // The selected-object panel shows the z position with three decimals: 0.35 appears as
            // "0.350".
            Assert.Equal("0.350", GameObject.Find("PositionZ").GetComponent<Text>().text);
        }

        [Fact]
        public void SelectedObjectPanelDuplicatesThenDeletesTheSelection()
        {
            var piece = PlaceCube();
            // The Duplicate and Delete buttons sit lower, at y 0.85, on the selected-object panel.
            Click(-0.4f, 0.85f); // Duplicate
            var copy = Creator.SelectionManager.selectedObject;
            Assert.NotSame(piece, copy);
            Assert.Same(Container, copy.transform.parent);
            // The copy is one step higher in creation priority and gets its own material instance,
            // not the original's shared one.
            Assert.Equal(piece.GetComponent<CreationPriority>().priority + 1, copy.GetComponent<CreationPriority>().priority);
            Assert.NotSame(piece.GetComponent<Renderer>().sharedMaterial, copy.GetComponent<Renderer>().sharedMaterial);

            Click(-0.2f, 0.85f); // Delete
            // Unity destroys objects at the end of a frame, so one more frame passes before the
            // check. copy == null then uses Unity's equality for destroyed objects.
            EngineHost.Step();
            Assert.True(copy == null);
            Assert.Single(Container.GetComponentsInChildren<ShapableObject>());
        }

        // ---- shape handles

        [Fact]
        public void DraggingAPositionHandleMovesTheShapeAlongItsAxis()
        {
            var piece = PlaceCube();
            // The left hand and its menus move out of the ray's path, leaving only the gizmo in
            // front of the controller.
            Track("controller_left", -2, 1.2f, 0);
            EngineHost.Step();
            var handle = Creator.ShapesTool.ShapesTransformBox.PositionGizmoXRight.transform;
            var start = handle.position;
            // The controller is put 0.5 m behind the X handle, aiming straight at it.
            Track("controller_right", start.x, start.y, start.z - 0.5f);
            EngineHost.Step(2);
            Trigger(true);
            // The drag moves the hand 0.1 in x and 0.05 in y. Only the x part moves the piece,
            // which goes from x -0.3 to -0.2 with y unchanged.
            Track("controller_right", start.x + 0.1f, start.y + 0.05f, start.z - 0.5f);
            EngineHost.Step(3);
            Trigger(false);
            Near(new Vector3(-0.2f, 1.2f, 0.35f), piece.transform.position);
        }

        [Fact]
        public void DraggingTheRightScaleHandleOutwardsGrowsTheShapeOnItsRightSide()
        {
            var piece = PlaceCube();
            Track("controller_left", -2, 1.2f, 0);
            EngineHost.Step();
            var start = Creator.ShapesTool.ShapesTransformBox.ScaleGizmoXRight.transform.position;
            // From 0.35 m right of and behind the handle, a yaw of -45 turns the ray toward -x and
            // +z, straight at the handle.
            Track("controller_right", start.x + 0.35f, start.y, start.z - 0.35f, 0, -45); // past the other handles on its axes
            EngineHost.Step(2);
            Trigger(true);
            // 0.1 m more in x widens the cube from 0.2 to 0.3. Its centre moves by half of that,
            // from -0.3 to -0.25, so the left face stays at -0.25 - 0.15 = -0.4.
            Track("controller_right", start.x + 0.45f, start.y, start.z - 0.35f, 0, -45);
            EngineHost.Step(5);
            Trigger(false);
            Near(new Vector3(0.3f, 0.2f, 0.2f), piece.transform.localScale);
            Near(new Vector3(-0.25f, 1.2f, 0.35f), piece.transform.position); // the left face stays at -0.4
        }

        // ---- selector

        [Fact]
        public void PressingAPieceWithTheSelectorSelectsIt()
        {
            var piece = PlaceCube();
            // A second press of the Shapes button closes its panel and re-equips the selector.
            // UnSelect clears the selection left by placing the cube.
            Menu(Shapes); // close the panel: the selector is equipped again
            Creator.SelectionManager.UnSelect();
            Track("controller_left", -2, 1.2f, 0); // the menus move away with the left hand
            // The ray now reaches the cube at (-0.3, 1.2, 0.35).
            Click(-0.3f, 1.2f);
            Assert.Same(piece, Creator.SelectionManager.selectedObject);

            // Nothing lies along this ray.
            Click(2f, 1.2f); // pressing on nothing unselects
            Assert.Null(Creator.SelectionManager.selectedObject);
        }

        // ---- lines tool

        [Fact]
        public void HoldingTheTriggerDrawsALineInTheContainer()
        {
            // The lines panel is open, and the pen is put to the right, away from the menu, before
            // the trigger is pulled.
            Menu(Lines);
            Track("controller_right", 0.3f, 1.2f, 0);
            Trigger(true);
            // A single LineRenderer appears in the container as soon as the trigger is pulled.
            var line = Assert.Single(Container.GetComponentsInChildren<LineRenderer>());
            EngineHost.Step(5); // a pen held still adds no points
            Assert.Equal(1, line.positionCount);
            Track("controller_right", 0.4f, 1.2f, 0);
            EngineHost.Step(5);
            // Moving 0.1 m adds a second point; the move to (0.5, 1.3) adds a third.
            Assert.Equal(2, line.positionCount);
            Track("controller_right", 0.5f, 1.3f, 0);
            EngineHost.Step(2);
            Trigger(false);

            Assert.Equal(3, line.positionCount);
            // The last point sits 0.05 m further along z than the tracked pose.
            Assert.Equal(new Vector3(0.5f, 1.3f, 0.05f), line.transform.TransformPoint(line.GetPosition(line.positionCount - 1)));
            // A finished line is blue by default, records one LineState, and gets a mesh collider.
            Assert.Equal(Color.blue, line.startColor);
            Assert.Single(Recorded<LineState>());
            Assert.NotNull(line.GetComponent<MeshCollider>().sharedMesh);
        }

        [Fact]
        public void EraserErasesTheTouchedLineAndTheMenuChoosesAnotherTool()
        {
            // The line is drawn from x 0.3 to 0.5 at y 1.2, with its points at z 0.05.
            Menu(Lines);
            Track("controller_right", 0.3f, 1.2f, 0); // out of the zone over the menu: the trigger draws
            Trigger(true);
            Track("controller_right", 0.5f, 1.2f, 0);
            EngineHost.Step(3);
            Trigger(false);
            var line = Assert.Single(Container.GetComponentsInChildren<LineRenderer>());
            Click(-0.2f, 1.2f); // Eraser, in the zone: the trigger clicks the menu
            // The eraser is put on the line's middle point, at the same z 0.05 as the points.
            Track("controller_right", 0.4f, 1.2f, 0.05f); // the eraser on the line
            EngineHost.Step(2);
            Trigger(true);
            Trigger(false);
            Assert.True(line == null);

            // After erasing, the menu still switches tools and no line is left in the container.
            Menu(Shapes);
            Assert.True(Active("Shapes Menu Panel"));
            Assert.Empty(Container.GetComponentsInChildren<LineRenderer>());
        }

        // ---- notes

        [Fact]
        public void NoteIsCreatedOpenedAndClosedWithItsText()
        {
            Menu(Tags);
            // Create Note adds exactly one TaggerNote to the container.
            Click(-0.3f, 1.2f); // Create Note
            var note = Assert.Single(Container.GetComponentsInChildren<TaggerNote>());
            Track("controller_left", -2, 1.2f, 0);
            Click(-0.3f, 1.2f); // the note itself
            var hud = GameObject.Find("Note Canvas");
            Assert.NotNull(hud);
            // The note's canvas is at z = -1, so the clicks on it are made from z -1.5.
            Assert.Equal(new Vector3(0, 1.6f, -1), hud.transform.position); // in front of the eyes

            // The text is set directly on the canvas's Text component. Closing copies it into the
            // note.
            hud.GetComponentInChildren<Text>().text = "Check the wiring behind this wall";
            Click(-0.1f, 1.4f, -1.5f); // Close
            Assert.False(Active("Note Canvas"));
            Assert.Equal("Check the wiring behind this wall", note.NoteText);
            // The title keeps the first 11 characters, "Check the w", and adds "...".
            Assert.Equal("Check the w...", note.noteTitle.text);
            // Closing records one TextState.
            Assert.Single(Recorded<TextState>());
        }

        [Fact]
        public void ADeletedNoteStaysDeletedWhenTheConfigurationLoads()
        {
            OpenNewNote();
            // Delete sits on the note canvas, 0.2 m to the right of Close.
            Click(0.1f, 1.4f, -1.5f); // Delete
            SaveAndLoad();
            // After saving and reloading, no note exists in the scene.
            Assert.Empty(Object.FindObjectsOfType<TaggerNote>());
        }

        [Fact]
        public void ASavedEmptyNoteLoadsBack()
        {
            OpenNewNote();
            Click(-0.1f, 1.4f, -1.5f); // Close
            SaveAndLoad();
            // The empty text comes back as "" and not null. The loading flag is cleared once the
            // load is done.
            Assert.Equal("", Assert.Single(Object.FindObjectsOfType<TaggerNote>()).NoteText);
            Assert.False(JalvirelSceneManager.IsLoadingScene);
        }

        [Fact]
        public void TheKeyboardTypesTheSaveNameAndTheNote()
        {
            Menu(Saver);
            Click(-0.4f, 1.2f); // Open Save
            // Pressing the file name field opens a keyboard below it. The four clicks that follow
            // hit keys on it.
            Click(-0.5f, 1.2f); // the file name: the keyboard opens below
            foreach (var (x, y) in new[] { (-0.0725f, 0.94f), (-0.5925f, 0.99f), (-0.3325f, 0.94f), (-0.0075f, 0.94f) }) Click(x, y); // Clear, A, B, Submit
            Click(-0.3f, 1.1f); // Save
            // Saves go to "Scene Configurations" under DataPath with the .ims extension, so the
            // typed "AB" becomes AB.ims.
            Assert.True(File.Exists(Path.Combine(DataPath, "Scene Configurations", "AB.ims")));

            Menu(Tags);
            Click(-0.3f, 1.2f); // Create Note
            // The note's keyboard is on its canvas, so these keys are clicked from z -1.5 like the
            // note's other buttons.
            var note = Container.GetComponentInChildren<TaggerNote>();
            Track("controller_left", -2, 1.2f, 0);
            Click(-0.3f, 1.2f); // the note
            foreach (var (x, y) in new[] { (0f, 1.6f), (0.0325f, 1.3f), (0.1625f, 1.35f), (0.2925f, 1.25f), (-0.1f, 1.4f) }) Click(x, y, -1.5f); // its text, H, I, Submit, Close
            Assert.Equal("HI", note.NoteText);
        }

        // ---- tape measure

        [Fact]
        public void TapeMeasureMeasuresBetweenTwoPointsOnTheFloor()
        {
            Menu(Utilities);
            Click(-0.4f, 1.2f); // New Measurement
            // Pitch 90 aims the left hand straight down at the floor, at (1, 0, 1).
            Track("controller_left", 1, 1, 1, 90); // the left hand's trigger on the floor is not the tape's
            EngineHost.Step(2);
            OVRInput.SetAxis1D(OVRInput.Axis1D.PrimaryIndexTrigger, OVRInput.Controller.LTouch, 1);
            EngineHost.Step(2);
            OVRInput.SetAxis1D(OVRInput.Axis1D.PrimaryIndexTrigger, OVRInput.Controller.LTouch, 0);
            EngineHost.Step(2);
            // No tape line comes from the left hand's trigger.
            Assert.Null(Object.FindObjectOfType<TapeMeasureLine>());
            // The left hand returns so its menus are back at their place. The right hand's click
            // then fixes the tape's start at (1, 0, 1).
            Track("controller_left", -0.3f, 1.2f, 0);
            Click(1, 1, 1, 90);
            // The pointer now hits the floor at (1.5, 0, 1.2). The span is sqrt(0.5² + 0.2²) =
            // sqrt(0.29) ≈ 0.5385 m, shown as "0.54 m". In feet it is 0.5385 / 0.3048 ≈ 1.767,
            // shown as "1.77 ft".
            Track("controller_right", 1.5f, 1, 1.2f, 90);
            EngineHost.Step(3);
            var utility = Creator.UtilitiesTool;
            Assert.Equal("Length:  0.54 m", utility.lengthDisplayMetric.text);
            Assert.Equal("Length: 1.77 ft", utility.lengthDisplayImperial.text);
            // The second click fixes the end. The line's text drops the space, and the hit
            // indicator is hidden while the end indicator shows.
            Click(1.5f, 1, 1.2f, 90);

            var line = Object.FindObjectOfType<TapeMeasureLine>();
            Assert.Single(Object.FindObjectsOfType<TapeMeasureLine>());
            Near(new Vector3(1.5f, 0, 1.2f), line.rend.GetPosition(1));
            Assert.Equal("0.54m", line.lengthTextMetric.text);
            Assert.True(line.endPointIndicator.activeSelf);
            Assert.False(utility.hitIndicator.activeSelf);
        }

        [Fact]
        public void TapeMeasureSnapsToVerticesAndAPressedEndMovesAgain()
        {
            Menu(Utilities);
            // Snap To Vertices is toggled first. The pointed floor points then snap to the floor's
            // nearest corner.
            Click(-0.4f, 1.14f); // Snap To Vertices
            Click(-0.4f, 1.2f); // New Measurement
            Click(2, 1, 2, 90); // the floor, nearest its corner (10, 0, 10)
            Click(-2, 1, 2, 90); // nearest (-10, 0, 10)
            var line = Object.FindObjectOfType<TapeMeasureLine>();
            Near(new Vector3(10, 0, 10), line.rend.GetPosition(0));
            Near(new Vector3(-10, 0, 10), line.rend.GetPosition(1));

            // Pressing on the end point picks it up again. The next click puts it down at the
            // corner nearest the new hit.
            Click(-10, 1, 10, 90); // the end point: it follows the pointer again
            Click(-2, 1, -2, 90); // nearest (-10, 0, -10)
            Near(new Vector3(-10, 0, -10), line.rend.GetPosition(1));
            // The span from (10, 0, 10) to (-10, 0, -10) is sqrt(20² + 20²) ≈ 28.28 m.
            Assert.Equal("28.28m", line.lengthTextMetric.text);
        }

        // ---- materials, undo/redo

        [Fact]
        public void PaintedShapeIsRestoredByOneUndoAndPaintedAgainByRedo()
        {
            var piece = PlaceCube();
            var renderer = piece.GetComponent<Renderer>();
            Menu(Materials);
            Track("controller_left", -2, 1.2f, 0);
            // The brush starts red, so the first paint turns the cube red and records one
            // MaterialState.
            Click(-0.3f, 1.2f); // the cube
            Assert.Equal(Color.red, renderer.sharedMaterial.color);
            Assert.Single(Recorded<MaterialState>());

            var orb = Object.FindObjectOfType<JalvirelPaintBrushOrb>().transform; // the brush rides on the right hand
            Assert.Equal("controller_right", orb.parent.name);
            Near(new Vector3(0, 0.02f, 0), orb.localPosition);

            // With the left hand at x = -2, the Undo and Redo buttons are at x -2.05 and -1.95.
            // One Undo brings the cube back to white; Redo paints it red again.
            Click(-2.05f, 1.2f); // Undo
            Assert.Equal(Color.white, renderer.sharedMaterial.color);
            Click(-1.95f, 1.2f); // Redo
            Assert.Equal(Color.red, renderer.sharedMaterial.color);

            // A second piece painted, then deleted: Undo passes over it and the next Undo restores the first.
            Track("controller_left", 0.2f, 1.2f, 0);
            // With the left hand at x 0.2, every menu button is 0.5 m to the right of its place at
            // the hand's usual x -0.3. This gives the shape button at -0.4 + 0.5 = 0.1 and Delete
            // at -0.2 + 0.5 = 0.3.
            Click(MenuX(Shapes) + 0.5f, MenuY);
            Click(0.1f, 1.2f);
            var second = Creator.SelectionManager.selectedObject;
            Click(MenuX(Materials) + 0.5f, MenuY);
            Track("controller_left", -2, 1.2f, 0);
            Click(0.2f, 1.2f); // the second piece
            Assert.Equal(Color.red, second.GetComponent<Renderer>().sharedMaterial.color);
            Track("controller_left", 0.2f, 1.2f, 0);
            Click(MenuX(Shapes) + 0.5f, MenuY);
            Click(0.3f, 0.85f); // Delete
            EngineHost.Step();
            Assert.True(second == null);
            Click(MenuX(Materials) + 0.5f, MenuY);
            Track("controller_left", -2, 1.2f, 0);
            // The first Undo passes over the deleted second piece's paint. The second restores the
            // first cube's white.
            Click(-2.05f, 1.2f); // Undo
            Click(-2.05f, 1.2f); // Undo
            Assert.Equal(Color.white, renderer.sharedMaterial.color);
        }

        [Fact]
        public void APaintedPieceComesBackPaintedWhenTheConfigurationLoads()
        {
            PlaceCube();
            Menu(Materials);
            Track("controller_left", -2, 1.2f, 0);
            // After saving and reloading, the one ShapableObject found has its red material back.
            Click(-0.3f, 1.2f); // the cube
            SaveAndLoad();
            Assert.Equal(Color.red, Object.FindObjectOfType<ShapableObject>().GetComponent<Renderer>().sharedMaterial.color);
        }

        [Fact]
        public void PressingAPaletteGivesTheBrushItsMaterial()
        {
            Menu(Materials);
            var ui = Object.FindObjectOfType<JalvirelMaterialsPainterUI>();
            var brush = Object.FindObjectOfType<JalvirelPaintBrushOrb>().ren;
            // Pressing the empty second palette gives the brush white and marks that palette's
            // swatch green. The first palette has kept the brush's earlier red.
            Click(-0.3f, 1.3f); // palette two, blank
            Assert.Equal(Color.white, brush.sharedMaterial.color);
            Assert.Equal(Color.green, ui.paletteTwo.GetComponentInChildren<RawImage>().color);
            Click(-0.4f, 1.3f); // palette one, which kept the brush's red
            Assert.Equal(Color.red, brush.sharedMaterial.color);
        }

        // ---- assets tool

        [Fact]
        public void GroupButtonFiltersTheBundleItemsAndTheClickedItemIsPlacedInTheContainer()
        {
            Menu(Assets);
            // Shown lists the names of the item buttons that are active, sorted.
            var buttons = Creator.AssetsTool.ItemPanelController.rootPanel.rootPanel.transform;
            string[] Shown() => buttons.Cast<Transform>().Where(b => b.gameObject.activeSelf).Select(b => b.name).OrderBy(n => n).ToArray();
            // With no group chosen, both items are listed.
            Assert.Equal(new[] { "Chair", "Table" }, Shown()); // "Show All"
            Click(-0.5f, 1.25f); // the "Furniture" group button opens its panel with "Chairs"
            Click(-0.5f, 1.2f); // the "Chairs" group button, under "Furniture"
            Assert.Equal(new[] { "Chair" }, Shown());
            var groupButtons = Creator.AssetsTool.GroupPanelController.GroupButtons;
            // Both the group and its subgroup show their arrow. The chosen subgroup's button is
            // red in its normal state.
            Assert.Equal(new[] { "Furniture", "Furniture/Chairs" }, groupButtons.Where(b => b.Value.arrow.activeSelf).Select(b => b.Key).OrderBy(k => k));
            Assert.Equal(Color.red, groupButtons["Furniture/Chairs"].button.colors.normalColor);

            Click(-0.3f, 1.2f); // the chair's button
            var chair = Assert.Single(Container.GetComponentsInChildren<ShapableAsset>()).gameObject;
            // The chair is placed with scale (0.5, 0.9, 0.5), selected, and recorded as a
            // creation.
            Assert.Equal(new Vector3(0.5f, 0.9f, 0.5f), chair.transform.localScale);
            Assert.Same(chair, Creator.SelectionManager.selectedObject);
            Assert.Contains(Recorded<CreateDestroyState>(), s => s.guid == chair.GetUniqueId());
        }

        // ---- asset store tabs

        [Fact]
        public void StoreTabShowsTheServersPacksAndTheInventoryTabTheItems()
        {
            // The default catalogue is used, which lists "Standard" then "Furniture", so the
            // second row's Get opens the confirm panel for "Furniture".
            GoOnline(MSServer.RoomServer.DefaultCataloguePath);
            Menu(Assets);
            Click(-0.125f, 1.35f); // Store
            Assert.False(Active("Item Panel"));
            Click(-0.15f, 1.225f); // Get, on the second row: the catalogue's "Furniture" after "Standard"
            Assert.Equal("Furniture", Object.FindObjectOfType<AssetWidgetUIConfirmPanel>().packName.text);
            // The Confirm button's place is read from the scene and clicked directly.
            var confirm = Object.FindObjectOfType<AssetWidgetUIConfirmPanel>().confirmButton.transform.position;
            Click(confirm.x, confirm.y); // Confirm: no bundle host answers
            // Either log line ends the wait, since no host serves the bundle.
            StepUntil(() => Log.Contains("AssetBundle:chairs") || Log.Contains("Couldn't download AssetBundle"));
            Assert.False(File.Exists(Path.Combine(DataPath, "StreamingAssets", "chairs"))); // nothing saved that would count as downloaded
            // The Inventory tab brings the item panel back and hides the store.
            Click(-0.2f, 1.35f); // Inventory
            Assert.True(Active("Item Panel"));
            Assert.False(Active("Store Panel"));
        }

        // ---- a component the scene author places, its Select and UnSelect wired to buttons' inspector events

        [Fact]
        public void SelectionBoxMovesItsOutlineOntoTheSelectedObjectAndTakesItBack()
        {
            var cube = GameObject.CreatePrimitive(PrimitiveType.Cube).transform;
            cube.position = new Vector3(1, 2, 3);
            cube.eulerAngles = new Vector3(0, 45, 0);
            var boxGo = new GameObject("Selection Box");
            // The object stays inactive while Outline is assigned, so the box starts with its
            // field set. The outline begins hidden.
            boxGo.SetActive(false);
            var outline = new GameObject("Outline").transform;
            outline.SetParent(boxGo.transform, false);
            var box = boxGo.AddComponent<SelectionBox>();
            box.Outline = outline;
            boxGo.SetActive(true);
            Assert.False(outline.gameObject.activeSelf);
            var select = new GameObject("Select").AddComponent<Button>();
            // Persistent listeners behave like events wired in the inspector. Select passes the
            // cube as its argument, and UnSelect takes none.
            UnityEditor.Events.UnityEventTools.AddObjectPersistentListener<Transform>(select.onClick, box.Select, cube);
            var unselect = new GameObject("UnSelect").AddComponent<Button>();
            UnityEditor.Events.UnityEventTools.AddPersistentListener(unselect.onClick, box.UnSelect);

            select.onClick.Invoke();
            // The outline is knocked off its place on purpose. One frame later it is back on the
            // cube.
            outline.localPosition = Vector3.one; // the box puts it back each frame
            EngineHost.Step();
            Assert.Same(cube, outline.parent);
            Assert.True(outline.gameObject.activeSelf);
            Near(cube.position, outline.position);
            // The outline sits on the cube at 1.01 times its size.
            Assert.Equal(Vector3.one * 1.01f, outline.localScale);

            unselect.onClick.Invoke();
            // UnSelect hands the outline back to the box, hides it and clears its rotation.
            Assert.Same(boxGo.transform, outline.parent);
            Assert.False(outline.gameObject.activeSelf);
            Assert.Equal(Quaternion.identity, outline.rotation);
        }

        // ---- placed by a scene author with its sibling set in the inspector. Only following the sibling runs: the
        // tinting needs Setup(GameObject, Vector3), which nothing calls and an inspector event cannot (two arguments).

        [Fact]
        public void PlacementIndicatorFollowsItsSiblingEveryFrame()
        {
            var sibling = GameObject.CreatePrimitive(PrimitiveType.Cube).transform;
            var go = new GameObject("Indicator");
            // The private field is set through reflection while the object is inactive, so the
            // indicator starts with its sibling known.
            go.SetActive(false);
            var indicator = go.AddComponent<JalvirelVRVisualIndicator>();
            typeof(JalvirelVRVisualIndicator).GetField("siblingGameObject", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(indicator, sibling.gameObject);
            go.SetActive(true);
            sibling.position = new Vector3(1, 0, 2);
            sibling.eulerAngles = new Vector3(0, 90, 0);
            // One frame is enough for the indicator to take the sibling's position and rotation.
            EngineHost.Step();
            Near(sibling.position, go.transform.position);
            Assert.Equal(sibling.rotation, go.transform.rotation);
        }

        // ---- multiplayer tool (online)

        [Fact]
        public void OnlineMultiplayerToolChoosesTheBodyListsAndMutesVisitorsAndTheMicrophone()
        {
            GoOnline();
            // The assets panel already lists both items at this point.
            Assert.Equal(2, Creator.AssetsTool.ItemPanelController.rootPanel.rootPanel.transform.childCount); // listed before the room's first container
            Menu(Multiplayer);
            var w = Object.FindObjectOfType<JalvirelMultiplayerWidget>();
            Assert.True(w.avatarTab.activeSelf && w.exitTab.activeSelf);
            Assert.False(w.enterTab.activeSelf);
            // The widget lists one body per avatar prefab given to the stub controller.
            Assert.Equal(new[] { "Body 0(Clone)", "Body 1(Clone)" }, w.avatarBodies.Select(b => b.name));
            // Next Body sets the local avatar's model index to 1. After 60 frames the chosen body
            // is closer to the selected spot than a fifth of its own marker's distance from it.
            Click(1.48f, 1.02f); // Next Body
            Assert.Equal(1, MSNetwork.LocalAvatar.ModelIndex);
            EngineHost.Step(60);
            var selected = w.selectedAvatarPosition.position;
            Assert.True((w.avatarBodies[1].transform.position - selected).magnitude < 0.2f * (w.bodyPositionMarkers[1].position - selected).magnitude);

            // A second client says hello and joins the same room, which brings the avatar list to
            // two.
            peer = server.Connect(_ => { });
            peer.Receive("{\"t\":\"hello\",\"name\":\"Ada\",\"oculus\":0}");
            peer.Receive("{\"t\":\"join\",\"room\":\"creator\",\"scene\":\"" + CreatorScene.Name + "\"}");
            StepUntil(() => MSNetwork.avatarList.Count == 2);
            Click(1.3f, 1.38f); // the visitors tab
            // The first "Button Name" is a blank template, so it is skipped. The rows after it are
            // the local user and the peer.
            var rows = w.visitorsTab.GetComponentsInChildren<Button>().Where(b => b.name == "Button Name").Skip(1) // after the blank template row
               .Select(b => b.GetComponentInChildren<Text>().text);
            Assert.Equal(new[] { MSNetwork.LocalAvatar.UserName, "Ada" }, rows);
            // Muting the peer sets Muted on the one non-local avatar, and the last mute button's
            // label becomes "U".
            Click(1.3f, 0.9f); // Mute, on Ada's row (the third, under the template's and the local user's)
            Assert.True(MSNetwork.avatarList.Single(a => !a.IsLocal).Muted);
            Assert.Equal("U", w.visitorsTab.transform.GetComponentsInChildren<Button>().Last(b => b.name == "Button Mute").GetComponentInChildren<Text>().text);

            Click(1.48f, 1.38f); // the settings tab
            // Turning the microphone off mutes the local avatar and shows the widget's off colour.
            Click(1.12f, 1.02f); // Microphone: off
            Assert.True(MSNetwork.LocalAvatar.Muted);
            Assert.Equal(w.micOffColor, w.micStatusTexture.color);
        }

        [Fact]
        public void OnlineTheFinishChosenWithTheMultiplayerToolReachesTheRoom()
        {
            GoOnline();
            var heard = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // Every line the server sends to the peer is queued in heard.
            peer = server.Connect(heard.Enqueue);
            peer.Receive("{\"t\":\"hello\",\"name\":\"Ada\",\"oculus\":0}");
            peer.Receive("{\"t\":\"join\",\"room\":\"creator\",\"scene\":\"" + CreatorScene.Name + "\"}");
            Menu(Multiplayer);
            Click(1.48f, 1.02f); // Next Body: the bodies after the first take the controller's finishes
            Click(1.48f, 0.39f); // Next Finish
            // Passes once any message to the peer carries a finish value of 1.
            StepUntil(() => heard.Any(l => l.Contains("\"finish\":1")));
        }

        // ---- online: a later visitor

        [Fact]
        public void AVisitorJoiningLaterGetsTheRoomsContainerAndTheToolsWorkOnIt()
        {
            // The container made here offline stands for the one Ada's program made and sent to the room before this one came.
            string id = Creator.ContainerManager.CurrentContainer.ContainerId;
            // Each modification is serialised and every "sender" value is rewritten to the same
            // id, so all of them appear to come from the peer.
            var changes = JalvirelSceneManager.Instance.GetSceneModifications()
                .Select(s => System.Text.RegularExpressions.Regex.Replace(new StateContainer(s).Serialize(), "\"sender\":\"[^\"]*\"", "\"sender\":\"ada\"")).ToList();
            GoOnline(inRoom: () =>
            {
                peer = server.Connect(_ => { });
                peer.Receive("{\"t\":\"hello\",\"name\":\"Ada\",\"oculus\":0}");
                peer.Receive("{\"t\":\"join\",\"room\":\"creator\",\"scene\":\"" + CreatorScene.Name + "\"}");
                // Each serialised change goes to the server as a "scene" message. This happens in
                // inRoom, before this program logs in.
                foreach (var data in changes) peer.Receive(new System.Text.Json.Nodes.JsonObject { ["t"] = "scene", ["data"] = data }.ToJsonString());
            });

            StepUntil(() => Creator.ContainerManager.CurrentContainer != null);
            // This program ends up with that single container, under the same id, and its tools
            // use it.
            Assert.Equal(id, Assert.Single(Creator.ContainerManager.Containers).ContainerId);
            Assert.Same(Container, Creator.ShapesTool.JalvirelCreatorContainer);
            Assert.Same(Container, Creator.ContainerGrabber.GrabbedTransform);
        }

        [Fact]
        public void OnlineTheColourBlocksShowTheRoomsColoursTheChosenOneLarger()
        {
            GoOnline();
            Menu(Multiplayer);
            var blocks = Object.FindObjectOfType<JalvirelMultiplayerWidget>().colorChoiceBlocks;
            EngineHost.Step();
            // The first colour is chosen at start, and its block is shown at scale 30.
            Assert.Equal(new Color(0.9f, 0.2f, 0.2f, 1f), blocks[0].GetComponent<Renderer>().material.color);
            Assert.Equal(Vector3.one * 30, blocks[0].localScale);
            // After Next Colour, the first block shrinks to 20 and the second grows to 30.
            Click(1.48f, 0.87f); // Next Colour
            Assert.Equal(Vector3.one * 20, blocks[0].localScale);
            Assert.Equal(Vector3.one * 30, blocks[1].localScale);
        }

        // ---- room container and saves (online)

        [Fact]
        public void OnlineTheGrabbedContainerIsTakenBackForTheRoomAndTheSaverKeepsItsSavesInTheRoom()
        {
            GoOnline();
            StepUntil(() => Container.GetComponent<ICNetworkedContainer>() != null);
            var shared = Container.GetComponent<ICNetworkedContainer>();
            // held matches the container id followed either by ":" and the user id, or by
            // ",\"id\":" and the user id, ending at a word boundary.
            string id = Container.gameObject.GetUniqueId(), held = id + "\"(,\"id\")?:" + MSNetwork.LocalAvatar.UserId + "\\b"; // as the room's owners list it
            var heard = new System.Collections.Concurrent.ConcurrentQueue<string>();
            peer = server.Connect(heard.Enqueue);
            peer.Receive("{\"t\":\"hello\",\"name\":\"Ada\",\"oculus\":0}");
            peer.Receive("{\"t\":\"join\",\"room\":\"creator\",\"scene\":\"" + CreatorScene.Name + "\"}");
            // Waits until a message to the peer shows the local user holding the container.
            StepUntil(() => heard.Any(l => System.Text.RegularExpressions.Regex.IsMatch(l, held))); // taken for the room when it was made
            peer.Receive("{\"t\":\"user\",\"name\":\"Bea\"}"); // reaches this program after that
            StepUntil(() => MSNetwork.avatarList.Any(a => a.UserName == "Bea"));
            // The peer's control message moves the container to Remote control. Holding the left
            // grip makes it Local again.
            peer.Receive("{\"t\":\"control\",\"obj\":\"" + id + "\",\"on\":true}"); // the other user takes it
            StepUntil(() => shared.controlState == ICNetworkedObject.ControlState.Remote);
            OVRInput.SetAxis1D(OVRInput.Axis1D.PrimaryHandTrigger, OVRInput.Controller.LTouch, 1);
            StepUntil(() => shared.controlState == ICNetworkedObject.ControlState.Local); // the grab takes it back
            OVRInput.SetAxis1D(OVRInput.Axis1D.PrimaryHandTrigger, OVRInput.Controller.LTouch, 0);

            Menu(Saver);
            Click(-0.4f, 1.2f); // Open Save
            Click(-0.3f, 1.1f); // Save, to the room
            // Saving online adds one row to the room's load list; the test waits for it.
            StepUntil(() => Creator.SaverTool.LoadFileButtonsRoot_Online.childCount == 1);
            Click(-0.2f, 1.1f); // Back
            Click(-0.2f, 1.2f); // Open Load
            // The room's file is on the left, at x -0.5.
            Click(-0.5f, 1.26f); // the room's file: loaded by everyone in the room
            StepUntil(() => Log.Contains("Received autoload data for named save: My Scene"));
            // The load must run without any NullReferenceException in the log.
            Assert.DoesNotContain("NullReferenceException", Log);
        }

        [Fact]
        public void OnlineTheRoomsLoadViewSetsTheRoomsNewFileAndEndsItsAutoload()
        {
            GoOnline();
            Menu(Saver);
            Click(-0.2f, 1.2f); // Open Load: the room's view
            Click(-0.1f, 1.18f); // Set New File: this scene
            // The room's new file is loaded here and sent to the room as its autoload. The wait
            // ends on the log line for the received load.
            Click(-0.1f, 1.14f); // New File: the room's, loaded here and sent to the room as its autoload
            StepUntil(() => Log.Contains("Received data load for"));
            EngineHost.Step(150);
            Menu(Saver); // the load put the tools away, the menu still showing the saver: closed,
            Menu(Saver); // then opened again
            Click(-0.1f, 1.22f); // Remove Auto Load
            var heard = new System.Collections.Concurrent.ConcurrentQueue<string>();
            peer = server.Connect(heard.Enqueue);
            // Each poll has the peer join again and reads the newest "joined" reply. The wait ends
            // when that reply's autoload is null.
            StepUntil(() =>
            {
                peer.Receive("{\"t\":\"join\",\"room\":\"creator\",\"scene\":\"" + CreatorScene.Name + "\"}");
                return heard.Last(l => l.Contains("\"joined\"")).Contains("\"autoload\":null");
            });
            Click(-0.1f, 1.1f); // Back
            // Back returns from the room's load view to the saver's main panel.
            Assert.True(Active("MainPanel"));
        }

        // ---- saver

        [Fact]
        public void SavedConfigurationIsListedAndLoadsBack()
        {
            var saved = PlaceCube().GetUniqueId();
            Menu(Saver);
            Click(-0.4f, 1.2f); // Open Save
            Click(-0.3f, 1.1f); // Save
            var file = Path.Combine(DataPath, "Scene Configurations", "My Scene.ims");
            // The saved file holds the shape modifications.
            Assert.Contains("shapeModifications", File.ReadAllText(file));

            Click(-0.2f, 1.1f); // Back
            PlaceCube();
            // A second cube is placed after saving, so the load has something to remove.
            Assert.Equal(2, Container.GetComponentsInChildren<ShapableObject>().Length);
            Menu(Saver);
            Click(-0.2f, 1.2f); // Open Load
            var button = Assert.Single(Object.FindObjectsOfType<Jalvirel.Widgets.JalvirelConfigurationLoadButton>());
            Assert.Equal("My Scene", button.LoadFileName.text);
            Click(-0.3f, 1.26f); // the file's button (the first row)
            EngineHost.Step(150);

            var pieces = Object.FindObjectsOfType<ShapableObject>();
            // After loading, only the saved cube remains, with the same id and scale.
            Assert.Equal(saved, Assert.Single(pieces).gameObject.GetUniqueId());
            Assert.Equal(Vector3.one * 0.2f, pieces[0].transform.localScale);
            Assert.Contains("successfully applied", Log);
        }

        [Fact]
        public void EachSavedFileHasItsOwnRowInTheLoadList()
        {
            Menu(Saver);
            Click(-0.4f, 1.2f); // Open Save
            Click(-0.3f, 1.1f); // Save: "My Scene"
            Click(-0.5f, 1.2f); // the file name
            foreach (var (x, y) in new[] { (-0.0725f, 0.94f), (-0.5925f, 0.99f), (-0.3325f, 0.94f), (-0.0075f, 0.94f) }) Click(x, y); // Clear, A, B, Submit
            // Four copies of "My Scene" are written straight into the folder. The next save
            // rebuilds the list with six rows: My Scene, AB, C, D, E and F.
            foreach (var name in new[] { "C", "D", "E", "F" }) // more saves, as files in the folder
                File.Copy(Path.Combine(DataPath, "Scene Configurations", "My Scene.ims"), Path.Combine(DataPath, "Scene Configurations", name + ".ims"));
            Click(-0.3f, 1.1f); // Save: "AB", the list made again
            Click(-0.2f, 1.1f); // Back
            Click(-0.2f, 1.2f); // Open Load
            var rows = Creator.SaverTool.LoadFileButtonsRoot;
            Assert.Equal(6, rows.childCount);
            Click(-0.1f, 1.1f); // Back, beside the rows
            Assert.True(Active("MainPanel"));
            Click(-0.2f, 1.2f); // Open Load
            // The fifth row's name is read from the list, since the row order is not known ahead
            // of time. From the first row at y 1.26 to the fifth at 1.1 is four steps of 0.04.
            var fifth = rows.GetChild(4).GetComponent<Jalvirel.Widgets.JalvirelConfigurationLoadButton>().LoadFileName.text;
            Click(-0.3f, 1.1f); // the fifth row's file
            Assert.Contains("Loading saved scene configuration: " + Path.Combine(DataPath, "Scene Configurations", fifth + ".ims"), Log);
        }

        [Fact]
        public void ASaveIsDeletedOnceTheDialogConfirmsIt()
        {
            SaveThenOpenLoad();
            // Delete sits beside the file's own button, at x -0.2 on the first row. It opens a
            // confirmation dialog.
            Click(-0.2f, 1.26f); // the file's Delete
            Assert.True(Active("Delete Dialog"));
            Click(-0.35f, 1.3f); // DeleteButton
            // Confirming deletes the file, closes the dialog and removes the row.
            Assert.False(File.Exists(Path.Combine(DataPath, "Scene Configurations", "My Scene.ims")));
            Assert.False(Active("Delete Dialog"));
            Assert.Null(Object.FindObjectOfType<Jalvirel.Widgets.JalvirelConfigurationLoadButton>());
        }

        [Fact]
        public void ALoadOfAFileGoneFromTheFolderEndsTheLoading()
        {
            SaveThenOpenLoad();
            // The file is removed after the list was built, so its row is still there to press.
            File.Delete(Path.Combine(DataPath, "Scene Configurations", "My Scene.ims"));
            Click(-0.3f, 1.26f); // the file's button
            EngineHost.Step(5);
            Assert.Contains("the save file wasn't found", Log);
            // The failed load is logged and the loading flag is cleared.
            Assert.False(JalvirelSceneManager.IsLoadingScene);
        }

        [Fact]
        public void NewFileLeavesTheBlankScenesOneEmptyContainer()
        {
            PlaceCube();
            Menu(Saver);
            // New File replaces the scene with the blank configuration.
            Click(-0.1f, 1.14f); // New File
            EngineHost.Step(150);
            var container = Assert.Single(Creator.ContainerManager.Containers);
            // The blank scene has exactly one container, with this fixed id and no pieces in it.
            Assert.Equal("3c4ba454-7718-4074-a5c5-dd3f2b703184", container.gameObject.GetUniqueId());
            Assert.Empty(container.GetComponentsInChildren<ShapableObject>());
        }

        // ---- container buttons

        [Fact]
        public void ContainerButtonsAddDuplicateAndRemoveContainers()
        {
            PlaceCube();
            // Add Container makes "Container 0002" current; the shapes tool follows it, and the UI
            // lists two entries.
            Click(0.2f, 0.95f); // Add Container
            EngineHost.Step(2);
            Assert.Equal(2, Creator.ContainerManager.Containers.Count);
            Assert.Equal("Container 0002", Container.name);
            Assert.Same(Container, Creator.ShapesTool.JalvirelCreatorContainer);
            Assert.Equal(2, Creator.UI.Containers.ContainerUIParent.childCount);

            // The first container, which holds the cube, is selected before duplicating. The copy
            // becomes current and holds one piece.
            Creator.ContainerManager.SetSelectedContainer(Creator.ContainerManager.Containers[0].ContainerId, true);
            Click(0.3f, 0.95f); // Duplicate Container
            EngineHost.Step(2);
            Assert.Equal(3, Creator.ContainerManager.Containers.Count);
            Assert.Single(Container.GetComponentsInChildren<ShapableObject>());

            var removed = Container.gameObject;
            // Remove Container removes the current container, the copy, and destroys it within
            // three frames.
            Click(0.4f, 0.95f); // Remove Container
            EngineHost.Step(3);
            Assert.Equal(2, Creator.ContainerManager.Containers.Count);
            Assert.True(removed == null);
        }

        [Fact]
        public void EachEntryOfTheContainerListChoosesItsContainer()
        {
            // The newest container is listed first, so the entry at x 0.2 is "Container 0002" and
            // the one at 0.3 is "Container 0001".
            Click(0.2f, 0.95f); // Add Container: "Container 0002", listed first, above the buttons
            EngineHost.Step(2);
            Click(0.3f, 1.4f); // the second entry
            Assert.Equal("Container 0001", Container.name);
            Click(0.2f, 1.4f); // the first
            Assert.Equal("Container 0002", Container.name);
        }

        [Fact]
        public void TheLastContainerIsNotRemoved()
        {
            var only = Container.gameObject;
            // With one container left, Remove keeps it; the count stays at one and the object is
            // not destroyed.
            Click(0.4f, 0.95f); // Remove Container
            EngineHost.Step(3);
            Assert.Single(Creator.ContainerManager.Containers);
            Assert.True(only != null);
        }

        // ---- drag settings

        [Fact]
        public void DragSettingsAreCopiedToTheNextSelectedObject()
        {
            Menu(Settings);
            Click(-0.375f, 1.3f); // the LimitPositionFreezeX toggle
            // The slider runs from 0.1 to 1. A fifth along is 0.1 + 0.2 × 0.9 = 0.28, and four
            // fifths is 0.1 + 0.8 × 0.9 = 0.82.
            Track("controller_right", -0.39f, 1.15f, -0.5f); // the position grid's slider (0.1 to 1), a fifth along: 0.28
            EngineHost.Step(2);
            Trigger(true);
            Track("controller_right", -0.21f, 1.15f, -0.5f); // dragged to four fifths: 0.82
            EngineHost.Step(2);
            Trigger(false);
            var dm = Creator.DragManager;
            Assert.True(dm.LimitPositionFreezeX);
            // The label shows "0.8", and the placed cube gets 0.8 to three decimals, not 0.82.
            Assert.Equal("0.8", dm.LimitPositionGridSizeValue.text);
            // The Settings panel is closed before placing, which brings the selector back.
            Menu(Settings);

            var limits = PlaceCube().GetComponent<JalvirelVRDraggableLimits>();
            // Only X was frozen, so Y stays unlimited.
            Assert.Equal(JalvirelVRDraggableLimits.AxisMode.Freeze, limits.XAxisMoveMode);
            Assert.Equal(JalvirelVRDraggableLimits.AxisMode.Unlimited, limits.YAxisMoveMode);
            Assert.Equal(0.8f, limits.PositionGridSize, 3);
        }

        // ---- laser pointer

        [Fact]
        public void RightLaserShowsWhereItPointsAndItsToggleButtonTurnsItOff()
        {
            var laser = GameObject.Find("controller_right").GetComponentInChildren<Laser>();
            Track("controller_right", MenuX(Shapes), MenuY, -0.5f);
            EngineHost.Step(2);
            // The laser ends within 0.15 m of the Shapes button it points at, and the right cursor
            // is shown.
            Assert.True((laser.EndPoint - new Vector3(MenuX(Shapes), MenuY, 0)).magnitude < 0.15f); // on the button it points at
            Assert.True(Active("Vive Primary Cursor (Right)"));
            // Pressing and releasing B turns off both the laser and its LineRenderer.
            OVRInput.SetButton(OVRInput.Button.Two, OVRInput.Controller.RTouch, true); // B
            EngineHost.Step(2);
            OVRInput.SetButton(OVRInput.Button.Two, OVRInput.Controller.RTouch, false);
            EngineHost.Step(2);
            Assert.False(laser.enabled);
            Assert.False(laser.GetComponent<LineRenderer>().enabled);
        }

        // ---- container grab

        [Fact]
        public void LeftGripDragsTheContainerThreeTimesTheHandMotion()
        {
            bool taken = false;
            // The container raises OnControlTaken when the grab starts.
            Container.GetComponent<JalvirelCreatorContainer>().OnControlTaken += () => taken = true;
            OVRInput.SetAxis1D(OVRInput.Axis1D.PrimaryHandTrigger, OVRInput.Controller.LTouch, 1);
            EngineHost.Step(2);
            // The hand moves 0.1 m in x while the grip is held. The container moves three times as
            // far, ending at (0.3, 0, 0).
            Track("controller_left", -0.2f, 1.2f, 0);
            EngineHost.Step(2);
            Near(new Vector3(0.3f, 0, 0), Container.position);
            Assert.True(taken); // the grab takes control of the container (for the shared room)
        }
    }
}
