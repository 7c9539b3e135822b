// Actions, triggers, sequences, tasks and scene state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jalvirel;
using Jalvirel.Serialization;
using JsonFx.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Tests that build small scenes from plain GameObjects and drive them by stepping frames
    /// through EngineHost. They run actions, triggers, sequences, cycles and tasks, then check
    /// three things: the objects themselves, the scene modifications read through Mods, and the
    /// text gathered in Log.
    /// </summary>
    public class ActionsTests : EngineTest
    {
        // An object built as a scene holds it: inactive while its components and fields are set, then activated.
        static GameObject Make(string name, Transform parent = null, bool active = true, Action<GameObject> setup = null)
        {
            var go = new GameObject(name);
            // The object is switched off first so that setup can add components and fill their
            // fields before the object is activated. The final SetActive(active) then switches it
            // on with everything in place, or leaves it off when active is false.
            go.SetActive(false);
            // With worldPositionStays false the local transform is kept, so a new child sits at
            // its parent's position.
            if (parent != null) go.transform.SetParent(parent, false);
            setup?.Invoke(go);
            go.SetActive(active);
            return go;
        }

        /// <summary>
        /// Takes the GameObject itself, or the GameObject of a component, and gives it a UniqueId.
        /// It returns the argument unchanged, so a call can wrap the line that makes the object.
        /// </summary>
        static T WithId<T>(T go) where T : UnityEngine.Object
        {
            var g = go as GameObject ?? (go as Component).gameObject;
            // An object that already has a UniqueId, such as one given by Setup, keeps it rather
            // than getting another.
            if (g.GetComponent<UniqueId>() == null) g.AddComponent<UniqueId>();
            return go;
        }

        /// <summary>
        /// Read again on each use, so a check made after some frames sees what the scene manager
        /// holds at that moment.
        /// </summary>
        static HashSet<ItemState> Mods => JalvirelSceneManager.Instance.GetSceneModifications();

        /// <summary>
        /// Each case builds its scene and sets two checks. check is the result expected once the
        /// run is over. during is what must hold two frames after the start, for actions that last
        /// over several frames; otherwise it stays true.
        /// </summary>
        [Theory]
        [InlineData("Animate")]
        [InlineData("CallMethod")]
        [InlineData("CreateOrDestroy")]
        [InlineData("Empty")]
        [InlineData("JumpToTarget")]
        [InlineData("ManageCanvas")]
        [InlineData("MoveRotateScale")]
        [InlineData("PlayAudio")]
        [InlineData("PlayVideo")]
        [InlineData("SceneManagement")]
        [InlineData("SwapAlternates")]
        [InlineData("ToggleObject")]
        public void EachActionTypeRunsThroughTheWrapperItsCallerBuilds(string type)
        {
            // Counts calls of the completion callback given to PerformAction; every case expects
            // exactly one by the end.
            int finished = 0;
            Func<bool> check, during = () => true;
            JalvirelAction action;
            switch (type)
            {
                case "Animate":
                {
                    Animator animator = null;
                    // The Bool parameter Open and a state must exist on the animator before
                    // SetParameter can set Open to true.
                    Make("Door", setup: go =>
                    {
                        animator = go.AddComponent<Animator>();
                        animator.AddParameter("Open", AnimatorControllerParameterType.Bool);
                        animator.AddState("Closed");
                    });
                    action = new JalvirelAction(new JalvirelAction.Animate
                    {
                        animator = animator, actionToPerform = JalvirelAction.Animate.ActionType.SetParameter,
                        parameterType = AnimatorControllerParameterType.Bool, parameterName = "Open", boolVal = JalvirelAction.ToggleType.SetOn
                    });
                    check = () => animator.GetBool("Open");
                    break;
                }
                case "CallMethod":
                {
                    int calls = 0;
                    var data = new JalvirelAction.CallMethod();
                    // The listener added to m_OnAction is what the action calls; a count of
                    // exactly one shows it ran once.
                    data.m_OnAction.AddListener(() => calls++);
                    action = new JalvirelAction(data);
                    check = () => calls == 1;
                    break;
                }
                case "CreateOrDestroy":
                {
                    // The prefab gets an id so that the recorded CreateDestroyState can refer to
                    // its source.
                    var prefab = WithId(EngineHost.CreatePrefab("Chair"));
                    var room = WithId(Make("Room")).transform;
                    // The room is moved to (5,0,0) so that the check can tell the clone was placed
                    // at its parent's position and not at the origin.
                    room.position = new Vector3(5, 0, 0);
                    var data = new JalvirelAction.CreateOrDestroy { parentTransform = room };
                    data.PrefabCollection.SingleObject = prefab;
                    action = new JalvirelAction(data);
                    // The clone must be the room's only child, carry its own UniqueId and sit at
                    // the room's world position (5,0,0). It must also be the clone named by the
                    // one CreateDestroyState recorded.
                    check = () => room.childCount == 1 && room.GetChild(0).GetComponent<UniqueId>() != null
                        && room.GetChild(0).position == new Vector3(5, 0, 0)
                        && Mods.OfType<CreateDestroyState>().Single().cloneId == room.GetChild(0).gameObject.GetUniqueId();
                    break;
                }
                case "Empty":
                    // An action made without data is of type Empty, and it is still expected to
                    // call back exactly once.
                    action = new JalvirelAction();
                    check = () => action.ActionType == typeof(JalvirelAction.Empty);
                    break;
                case "JumpToTarget":
                {
                    // The jump needs a Player-tagged object with a MainCamera-tagged camera below
                    // it; this builds that pair.
                    var player = Make("Player", setup: go => go.tag = "Player");
                    Make("Main Camera", player.transform, setup: go => { go.tag = "MainCamera"; go.AddComponent<Camera>(); });
                    var target = Make("Spot").transform;
                    target.position = new Vector3(1, 0, 2);
                    target.rotation = Quaternion.Euler(0, 90, 0);
                    action = new JalvirelAction(new JalvirelAction.JumpToTarget
                    {
                        jumpType = JalvirelAction.JumpToTarget.JumpType.MoveAndRotateCurrentPlayer, jumpTarget = target, fadeBeforeJump = false
                    });
                    // With fadeBeforeJump false the player must end exactly at (1,0,2). Its
                    // rotation must be within 0.01 degrees of the target's 90-degree turn about Y.
                    check = () => player.transform.position == new Vector3(1, 0, 2) && Quaternion.Angle(player.transform.rotation, target.rotation) < 0.01f;
                    break;
                }
                case "ManageCanvas":
                {
                    Make("Main Camera", setup: go => { go.tag = "MainCamera"; go.AddComponent<Camera>(); });
                    JalvirelMenu menu = null;
                    // menu is filled in by the setup callback, which Make runs before it returns,
                    // so the next line can already use it.
                    var menuObject = Make("Menu", setup: go => { go.AddComponent<Canvas>(); go.AddComponent<UnityEngine.UI.GraphicRaycaster>(); menu = go.AddComponent<JalvirelMenu>(); });
                    // The expanded root is made inactive under the menu object, so its activeSelf
                    // in the check shows that SetOn switched it on.
                    menu.expandedUIRoot = Make("Expanded", menuObject.transform, active: false);
                    var data = new JalvirelAction.ManageCanvas { canvasToggleType = JalvirelAction.ToggleType.SetOn };
                    data.ManageCanvasTargets.SingleObject = menu;
                    action = new JalvirelAction(data);
                    check = () => menu.expandedUIRoot.activeSelf;
                    break;
                }
                case "MoveRotateScale":
                {
                    // targetType is None and only Position is listed in parametersToChange, so
                    // only the world position is set to (1,2,3). The check also expects exactly
                    // one TransformState, recorded under the box's id.
                    var box = WithId(Make("Box")).transform;
                    var data = new JalvirelAction.MoveRotateScale
                    {
                        targetType = JalvirelAction.TargetType.None, positionParameter = new Vector3(1, 2, 3),
                        parametersToChange = JalvirelAction.MoveRotateScale.ChangeParameter.Position, Space = Space.World
                    };
                    data.MoveRotateScaleTargets.SingleObject = box;
                    action = new JalvirelAction(data);
                    check = () => box.position == new Vector3(1, 2, 3) && Mods.OfType<TransformState>().Single().guid == box.gameObject.GetUniqueId();
                    break;
                }
                case "PlayAudio":
                {
                    // 4410 samples at 44100 Hz make a 0.1 second clip. It is still playing two
                    // frames in and has ended before the run is over.
                    var clip = AudioClip.Create("Chime", 4410, 1, 44100, false);
                    action = new JalvirelAction(new JalvirelAction.PlayAudio { audioClip = clip, audioMode = JalvirelAction.PlayAudio.AudioMode.PlayEveryTime });
                    // Two frames in, some AudioSource must be playing this clip while the callback
                    // has not yet run; this shows the action waits for the clip before it reports
                    // done.
                    during = () => UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(s => s.clip == clip && s.isPlaying) && finished == 0;
                    check = () => UnityEngine.Object.FindObjectsOfType<AudioSource>().All(s => !s.isPlaying);
                    break;
                }
                case "PlayVideo":
                {
                    // A 0.2 second movie. While it plays it must be the screen material's main
                    // texture. Afterwards the check expects playback stopped and the texture
                    // cleared.
                    var movie = new MovieTexture(0.2f);
                    Renderer screen = null;
                    Make("Screen", setup: go => { screen = go.AddComponent<MeshRenderer>(); screen.material = new Material(Shader.Find("Standard")); });
                    var data = new JalvirelAction.PlayVideo { videoClip = movie, videoMode = JalvirelAction.PlayVideo.VideoMode.PlayEveryTime, videoTargetType = JalvirelAction.TargetType.None };
                    data.VideoTargets.SingleObject = screen;
                    action = new JalvirelAction(data);
                    during = () => movie.isPlaying && screen.material.mainTexture == movie && finished == 0;
                    check = () => !movie.isPlaying && screen.material.mainTexture == null;
                    break;
                }
                case "SceneManagement":
                {
                    // Registering Gallery lets it be loaded by name. Loading it runs the builder,
                    // which makes the Gallery floor object the check looks for.
                    EngineHost.RegisterScene("Gallery", () => new GameObject("Gallery floor"));
                    var field = new SceneField();
                    // The scene name is a private field of SceneField, so it is set by reflection,
                    // in the form a saved scene would hold it.
                    typeof(SceneField).GetField("m_SceneName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(field, "Gallery");
                    action = new JalvirelAction(new JalvirelAction.SceneManagement { SceneToLoad = field });
                    check = () => SceneManager.GetActiveScene().name == "Gallery" && GameObject.Find("Gallery floor") != null;
                    break;
                }
                case "SwapAlternates":
                {
                    var a = WithId(Make("Sofa A"));
                    var b = WithId(Make("Sofa B", active: false));
                    // Sofa A starts on and Sofa B starts off. The swap must turn A off and B on,
                    // and record one ToggleState for each of them, two in all.
                    action = new JalvirelAction(new JalvirelAction.SwapAlternates { alternateObjects = { a, b } });
                    check = () => !a.activeSelf && b.activeSelf && Mods.OfType<ToggleState>().Count() == 2;
                    break;
                }
                default:
                {
                    var lamp = WithId(Make("Lamp"));
                    var data = new JalvirelAction.ToggleObject();
                    data.ToggleVisibilityTargets.SingleObject = lamp;
                    // With its default settings the action is expected to switch the active lamp
                    // off and record a single ToggleState with isOn false.
                    action = new JalvirelAction(data);
                    check = () => !lamp.activeSelf && Mods.OfType<ToggleState>().Single().isOn == false;
                    break;
                }
            }

            // After the start, two frames pass before during is checked. Thirty more frames then
            // give actions that last, such as audio and video, time to end before check runs.
            action.PerformAction(() => finished++);
            EngineHost.Step(2);
            Assert.True(during(), type + " did not start");
            EngineHost.Step(30);

            Assert.True(check(), type + " did not give its result");
            Assert.Equal(1, finished);
            // Log is searched for any exception text, so an action that throws inside a frame
            // callback still fails the test.
            Assert.True(!Log.Contains("Exception"), Log);
        }

        [Fact]
        public void ActivatingADifferentPlayerPutsItAtTheTarget()
        {
            var player = Make("Player", setup: go => go.tag = "Player");
            Make("Main Camera", player.transform, setup: go => { go.tag = "MainCamera"; go.AddComponent<Camera>(); });
            var other = Make("Other Player", active: false);
            var target = Make("Spot").transform;
            target.position = new Vector3(1, 0, 2);
            new JalvirelAction(new JalvirelAction.JumpToTarget
            {
                jumpType = JalvirelAction.JumpToTarget.JumpType.ActivateDifferentPlayer, playerToActivate = other, jumpTarget = target, fadeBeforeJump = false
            }).PerformAction();
            // ActivateDifferentPlayer switches off the tagged player and places the other player
            // at the target, (1,0,2).
            Assert.False(player.activeSelf);
            Assert.Equal(new Vector3(1, 0, 2), other.transform.position);
        }

        // The saved configuration the saver widget carries for a new file, read from the widget as the program holds it.
        static Dictionary<string, object> SavedConfiguration()
        {
            // The widget is added to a holder that stays inactive. Its private SinglePlayerNewFile
            // text is read by reflection and parsed as the JSON of a saved configuration.
            var holder = Make("Saver", active: false, setup: go => go.AddComponent<Jalvirel.Widgets.JalvirelConfigurationSaverWidget>());
            var saver = holder.GetComponent<Jalvirel.Widgets.JalvirelConfigurationSaverWidget>();
            var text = (string)saver.GetType().GetField("SinglePlayerNewFile", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(saver);
            return JsonReader.Deserialize<Dictionary<string, object>>(text);
        }

        /// <summary>
        /// Writes one entry of the named list of a saved configuration back to JSON. For example,
        /// Entry(file, "toggleModifications", 1) is the JSON of the second toggle entry.
        /// </summary>
        static string Entry(Dictionary<string, object> file, string list, int index) => JsonWriter.Serialize(((object[])file[list])[index]);

        /// <summary>
        /// The sorted top-level keys of a JSON object. This lets two states be compared by which
        /// members they write, whatever their values.
        /// </summary>
        static string[] Keys(string json) => JsonReader.Deserialize<Dictionary<string, object>>(json).Keys.OrderBy(k => k).ToArray();

        [Fact]
        public void RecordedStatesTravelAsJsonAndRestoreOntoTheScene()
        {
            var lamp = WithId(Make("Lamp"));
            var box = WithId(Make("Box")).transform;
            var room = WithId(Make("Room")).transform;
            room.position = new Vector3(0, 0, 4);
            var chair = WithId(EngineHost.CreatePrefab("Chair"));
            // A child added to the prefab at run time. After the clone is restored, the test
            // checks that the clone's child can be found by the id it had before.
            new GameObject("Cushion").transform.SetParent(chair.transform);
            var toggle = new JalvirelAction.ToggleObject();
            toggle.ToggleVisibilityTargets.SingleObject = lamp;
            // SetDirectly sets position, rotation and scale to exactly these values; the checks
            // after the restore expect the same three.
            var move = new JalvirelAction.MoveRotateScale { targetType = JalvirelAction.TargetType.None, changeType = JalvirelAction.MoveRotateScale.ChangeType.SetDirectly, positionParameter = new Vector3(1, 2, 3), rotationParameter = Quaternion.Euler(0, 45, 0), scaleParameter = new Vector3(2, 2, 2) };
            move.MoveRotateScaleTargets.SingleObject = box;
            var create = new JalvirelAction.CreateOrDestroy { parentTransform = room };
            create.PrefabCollection.SingleObject = chair;
            var actions = new JalvirelActionCollection();
            actions.Add(toggle);
            actions.Add(move);
            actions.Add(create);
            // Running the three actions records one modification each, a ToggleState, a
            // TransformState and a CreateDestroyState: the three packets counted below.
            actions.PerformActions();
            var clone = room.GetChild(0).gameObject;
            // Both ids are taken before the clone is destroyed. After the restore, the new clone
            // must carry cloneId, and cushionId must find its child.
            string cloneId = clone.GetUniqueId(), cushionId = clone.transform.GetChild(0).gameObject.GetUniqueId();

            // Each state is wrapped in a StateContainer and serialized, the form in which it goes
            // to other devices.
            var packets = Mods.Select(m => new StateContainer(m).Serialize()).ToList();
            Assert.Equal(3, packets.Count);
            var file = SavedConfiguration();
            // Each state is written with the members the saved configurations carry; a switched-off toggle is its guid alone.
            Assert.Equal("{\"guid\":\"" + lamp.GetUniqueId() + "\"}", Mods.OfType<ToggleState>().Single().Serialize());
            // Only member names are compared: each recorded state must write exactly the keys of
            // the first entry in the matching list of the saved configuration.
            Assert.Equal(Keys(Entry(file, "transformModifications", 0)), Keys(Mods.OfType<TransformState>().Single().Serialize()));
            Assert.Equal(Keys(Entry(file, "createDestroyModifications", 0)), Keys(Mods.OfType<CreateDestroyState>().Single().Serialize()));

            // The scene goes back to how it was, then the packets come in from another device.
            lamp.SetActive(true);
            box.position = Vector3.zero;
            box.rotation = Quaternion.identity;
            box.localScale = Vector3.one;
            UnityEngine.Object.Destroy(clone);
            // Destroy takes effect at the end of the frame, so one step is needed before the room
            // shows no children.
            EngineHost.Step();
            Assert.Equal(0, room.childCount);
            foreach (var packet in packets)
            {
                var received = JsonReader.Deserialize<StateContainer>(packet);
                // With a sender that is not this device, the container is not skipped as the
                // test's own packet; the later test shows what happens when no sender is set.
                received.sender = "another device";
                received.ApplyModificationBackToTarget();
            }
            EngineHost.Step(3);

            Assert.False(lamp.activeSelf);
            Assert.Equal(new Vector3(1, 2, 3), box.position);
            Assert.True(Quaternion.Angle(Quaternion.Euler(0, 45, 0), box.rotation) < 0.01f);
            Assert.Equal(new Vector3(2, 2, 2), box.localScale);
            // The clone is made again under the room, with its recorded id and at the room's
            // position (0,0,4).
            Assert.Equal(1, room.childCount);
            Assert.Equal(cloneId, room.GetChild(0).gameObject.GetUniqueId());
            Assert.Equal(new Vector3(0, 0, 4), room.GetChild(0).position);
            // Assert.Same checks that the cushion's old id now finds the child of the restored
            // clone, so the ids of children come back along with the clone.
            Assert.Same(room.GetChild(0).GetChild(0).gameObject, SerializationUtils.FindInSceneById(cushionId));
        }

        [Fact]
        public void SavedConfigurationEntriesRestoreAndMissingTargetsWaitForTheirCreation()
        {
            var file = SavedConfiguration();
            // Each object gets an id that entries of the saved configuration name. Shown starts
            // inactive and Hidden active, so the two toggle entries visibly change them.
            var shown = Make("Shown", active: false, setup: go => go.AddComponent<UniqueId>().Setup("d657ead2-4d15-476b-a29a-820ea17e7f28"));
            var hidden = Make("Hidden", setup: go => go.AddComponent<UniqueId>().Setup("31aa5296-fb5f-4a76-9ced-0f29e181938e"));
            // The wall's renderer gets a material of its own for the material entry to change.
            var wall = Make("Wall", setup: go => { go.AddComponent<UniqueId>().Setup("7abda2c2-313d-4706-8d9e-51e28721c37d"); go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard")); });
            var room = Make("Room", setup: go => go.AddComponent<UniqueId>().Setup("7d7d51e2-aa51-4753-95e7-b7cfc3ad1d75")).transform;
            room.position = new Vector3(0, 0, 4);
            // The prefab that the create entry clones, found by its id.
            EngineHost.CreatePrefab("Container").AddComponent<UniqueId>().Setup("b40322f1-1431-4752-a358-2aa83448e546");
            const string cloneId = "3c4ba454-7718-4074-a5c5-dd3f2b703184";
            // The fourth transform entry is pointed at cloneId, the id the first create entry
            // gives its clone, as the checks below on the clone show.
            var tilted = JsonReader.Deserialize<TransformState>(Entry(file, "transformModifications", 3).Replace("4eb35f9d-fb69-40d1-a087-3c94d260e9d9", cloneId));
            EngineHost.Step();

            // The clone's transform arrives before the clone: it waits under the clone's id.
            Assert.False(tilted.ApplyModificationBackToTarget());
            Assert.Single(JalvirelSerializationManager.Instance.FailedAppliedItemStates[cloneId]);

            // Creating the clone is also expected to apply the waiting transform: the checks below
            // see the clone turned by it and the clone id gone from the waiting list.
            Assert.True(JsonReader.Deserialize<CreateDestroyState>(Entry(file, "createDestroyModifications", 0)).ApplyModificationBackToTarget());
            Assert.True(JsonReader.Deserialize<ToggleState>(Entry(file, "toggleModifications", 0)).ApplyModificationBackToTarget());
            Assert.True(JsonReader.Deserialize<ToggleState>(Entry(file, "toggleModifications", 1)).ApplyModificationBackToTarget());
            Assert.True(JsonReader.Deserialize<MaterialState>(Entry(file, "materialModifications", 0)).ApplyModificationBackToTarget());

            var clone = room.GetChild(0);
            Assert.Equal(cloneId, clone.gameObject.GetUniqueId());
            // The clone's position equals the room's position, so it was placed at its parent.
            Assert.Equal(room.position, clone.position);
            // Compared within 0.01 degrees against the rotation that the transform entry carries.
            Assert.True(Quaternion.Angle(new Quaternion(-0.00132644176f, 0.021291256f, -0.0014424324f, 0.9997714f), clone.rotation) < 0.01f);
            Assert.False(JalvirelSerializationManager.Instance.FailedAppliedItemStates.ContainsKey(cloneId));
            Assert.True(shown.activeSelf);
            Assert.False(hidden.activeSelf);
            // sharedMaterial is read, not material, so the check sees the material the entry left
            // on the wall without another clone being made on reading.
            var material = wall.GetComponent<Renderer>().sharedMaterial;
            Assert.Equal("Sherwin_Williams_Spare_White_SW_6203 (Instance) (Instance)", material.name);
            Assert.Equal(new Color(0, 0, 0, 1), material.GetColor("_EmissionColor"));
            Assert.Equal(0.02f, material.GetFloat("_Parallax"));
            Assert.True(material.IsKeywordEnabled("_EMISSION"));
        }

        [Fact]
        public void SceneObjectsGetStableIdsWhenTheSceneIsBuilt()
        {
            var prefab = EngineHost.CreatePrefab("Lamp prefab");
            GameObject lamp = null, shade = null, spare = null;
            // As the host builds a scene: its objects, then the ids the editor gives them when the scene is saved.
            EngineHost.RegisterScene("Room", () =>
            {
                lamp = Make("Lamp");
                shade = Make("Shade", lamp.transform);
                spare = Make("Spare", active: false);
                // The ids are given only after all three objects exist, including the inactive
                // Spare.
                JalvirelSerializationManager.CheckUniqueIdsOnAllObjectsInScene();
            });
            SceneManager.LoadScene("Room");
            EngineHost.Step();

            var ids = new[] { lamp, shade, spare }.Select(go => go.GetUniqueId()).ToArray();
            // Each id must parse as a GUID, and no two of the three may be equal.
            Assert.All(ids, id => Assert.True(Guid.TryParse(id, out _)));
            Assert.Equal(3, ids.Distinct().Count());
            // The prefab is not part of the loaded scene and is left without an id.
            Assert.Null(prefab.GetComponent<UniqueId>());
            Assert.Same(shade, SerializationUtils.FindInSceneById(ids[1]));
            Assert.Same(spare, SerializationUtils.FindInSceneById(ids[2]));

            // A second pass keeps every id as it was, so ids stay stable across calls.
            JalvirelSerializationManager.CheckUniqueIdsOnAllObjectsInScene();
            Assert.Equal(ids, new[] { lamp, shade, spare }.Select(go => go.GetUniqueId()));
            JalvirelGameObject.Destroy(shade);
            // Destroying through JalvirelGameObject and stepping a frame removes the object from
            // lookup by id; its parent Lamp stays findable.
            EngineHost.Step();
            Assert.Null(SerializationUtils.FindInSceneById(ids[1]));
            Assert.Same(lamp, SerializationUtils.FindInSceneById(ids[0]));
            var box = new GameObject("Box"); // made at run time: no id of its own
            spare.transform.SetParent(box.transform);
            // Destroying a parent that has no id also drops its child Spare from lookup.
            JalvirelGameObject.Destroy(box);
            EngineHost.Step();
            Assert.Null(SerializationUtils.FindInSceneById(ids[2]));
        }

        /// <summary>
        /// Wraps a ToggleObject with one target in an action; type is Toggle unless given.
        /// </summary>
        static JalvirelAction Toggle(GameObject target, JalvirelAction.ToggleType type = JalvirelAction.ToggleType.Toggle)
        {
            var data = new JalvirelAction.ToggleObject { toggleType = type };
            data.ToggleVisibilityTargets.SingleObject = target;
            return new JalvirelAction(data);
        }

        [Fact]
        public void ZoneRunsItsActionsWhenThePlayerEntersAndLeaves()
        {
            var lamp = WithId(Make("Lamp"));
            Make("Zone", setup: go =>
            {
                var zone = JalvirelTriggerZone.Create(go);
                zone.onEnterActions.Add(Toggle(lamp, JalvirelAction.ToggleType.SetOff));
                zone.onExitActions.Add(Toggle(lamp, JalvirelAction.ToggleType.SetOn));
            });
            var visitor = Make("Cart", setup: go => go.AddComponent<BoxCollider>());
            // The cart has a collider but no Player tag, so it must not set off the zone. The
            // player also carries a kinematic Rigidbody, as Unity sends trigger events only when
            // one of the pair has a Rigidbody.
            var player = Make("Player", setup: go => { go.tag = "Player"; go.AddComponent<BoxCollider>(); go.AddComponent<Rigidbody>().isKinematic = true; });
            // Both start at z 5, away from the zone, and one step registers them there before they
            // move.
            visitor.transform.position = player.transform.position = new Vector3(0, 0, 5);
            EngineHost.Step();

            visitor.transform.position = Vector3.zero;
            EngineHost.Step();
            // The cart's entry leaves the lamp on.
            Assert.True(lamp.activeSelf);
            player.transform.position = Vector3.zero;
            EngineHost.Step();
            // The player's entry runs the enter action, SetOff.
            Assert.False(lamp.activeSelf);
            player.transform.position = new Vector3(0, 0, 5);
            EngineHost.Step();
            // The player's exit runs the exit action, SetOn.
            Assert.True(lamp.activeSelf);
        }

        [Fact]
        public void StandaloneActionRunsOnItsKeyAfterItsDelay()
        {
            var lamp = WithId(Make("Lamp"));
            Make("Switch", setup: go =>
            {
                var sw = go.AddComponent<JalvirelStandaloneAction>();
                // With runAutomatically off, the action waits for its key, L. After the press,
                // delay holds the toggle for 0.5 seconds.
                sw.runAutomatically = false;
                sw.activationType = JalvirelStandaloneAction.ActivationType.KeyCode;
                sw.activationKeycode = KeyCode.L;
                sw.delay = 0.5f;
                sw.actions = new JalvirelActionCollection();
                sw.actions.Add(Toggle(lamp));
            });
            EngineHost.Step();
            // L is held down for a single step, as one press.
            EngineHost.SetKey(KeyCode.L, true);
            EngineHost.Step();
            EngineHost.SetKey(KeyCode.L, false);
            EngineHost.Step(20);
            // Twenty frames after the press the delay has not yet run out; fifteen frames later
            // the lamp has been switched off.
            Assert.True(lamp.activeSelf);
            EngineHost.Step(15);
            Assert.False(lamp.activeSelf);
        }

        [Fact]
        public void SequenceWaitsForEachActionToFinishAndForItsDelay()
        {
            var lamp = WithId(Make("Lamp"));
            var fan = WithId(Make("Fan"));
            var clip = AudioClip.Create("Announcement", 22050, 1, 44100, false);
            // Builds an instruction whose action holds data under its own type, with the given
            // wait behaviour and the delay before the next instruction.
            JalvirelActionSequence.ActionInstruction Step(JalvirelBaseActionType data, JalvirelActionSequence.ActionInstruction.WaitBehaviour wait, float delay)
            {
                var instruction = new JalvirelActionSequence.ActionInstruction { waitType = wait, delayUntilNextAction = delay };
                instruction.action.SetCurrentAction(data.GetType(), data);
                return instruction;
            }
            var lampOff = new JalvirelAction.ToggleObject();
            lampOff.ToggleVisibilityTargets.SingleObject = lamp;
            var fanOff = new JalvirelAction.ToggleObject();
            fanOff.ToggleVisibilityTargets.SingleObject = fan;
            JalvirelActionSequence show = null;
            Make("Show", setup: go =>
            {
                var sequence = show = go.AddComponent<JalvirelActionSequence>();
                sequence.sequenceName = "Show";
                sequence.loop = false;
                sequence.playAutomatically = true;
                sequence.actionInstructions.Add(Step(new JalvirelAction.PlayAudio { audioClip = clip, audioMode = JalvirelAction.PlayAudio.AudioMode.PlayEveryTime }, JalvirelActionSequence.ActionInstruction.WaitBehaviour.WaitToFinish, 0));
                sequence.actionInstructions.Add(Step(lampOff, JalvirelActionSequence.ActionInstruction.WaitBehaviour.ContinueImmediately, 0.5f));
                sequence.actionInstructions.Add(Step(fanOff, JalvirelActionSequence.ActionInstruction.WaitBehaviour.ContinueImmediately, 0));
            });

            // 22050 samples at 44100 Hz make half a second of audio, and the sequence waits for
            // it. So the lamp is still on after 24 frames and off after 36, while lampOff's 0.5
            // second delay keeps the fan on until later.
            EngineHost.Step(24);
            Assert.True(lamp.activeSelf);
            EngineHost.Step(12);
            Assert.False(lamp.activeSelf);
            Assert.True(fan.activeSelf);
            EngineHost.Step(33);
            Assert.False(fan.activeSelf);
            // The sequence logs when it ends; this line shows it finished by itself and was not
            // cancelled.
            Assert.Contains("Jalvirel Action Sequence (Show): Finished (Was cancelled: False)", Log);

            // A pause left from the last playback doesn't hold up a new one.
            show.Pause();
            // Play after Pause must start a new run: after 36 frames the lamp, off since the first
            // run, has been toggled back on.
            show.Play();
            EngineHost.Step(36);
            Assert.True(lamp.activeSelf);
        }

        [Fact]
        public void CycleRunsItsSetsInTurn()
        {
            var rooms = new[] { WithId(Make("Hall")), WithId(Make("Kitchen")), WithId(Make("Study")) };
            JalvirelActionCycle cycle = null;
            Make("Cycle", setup: go =>
            {
                cycle = go.AddComponent<JalvirelActionCycle>();
                foreach (var room in rooms)
                {
                    var set = new JalvirelActionCollection();
                    set.Add(Toggle(room));
                    cycle.actionCollections.Add(set);
                }
            });

            cycle.PerformNextActionsInCycle();
            cycle.PerformNextActionsInCycle();
            // Two calls run the first two sets, switching Hall and Kitchen off while Study stays
            // on.
            Assert.Equal(new[] { false, false, true }, rooms.Select(r => r.activeSelf));
            cycle.PerformNextActionsInCycle();
            // The third call runs Study's set, and the index wraps back to 0.
            Assert.Equal(0, cycle.index);
            cycle.PerformActionsInCycle(1);
            Assert.Equal(new[] { false, true, false }, rooms.Select(r => r.activeSelf));
            // PerformActionsInCycle(1) runs Kitchen's set, switching it on again, and leaves the
            // index at 2, the set after it.
            Assert.Equal(2, cycle.index);
        }

        /// <summary>
        /// Records the frame number at each of five steps, yielding one frame between steps, so the
        /// list's length shows how many steps ran.
        /// </summary>
        static System.Collections.IEnumerator Count(List<int> steps)
        {
            for (int i = 0; i < 5; i++)
            {
                steps.Add(Time.frameCount);
                yield return null;
            }
        }

        [Fact]
        public void TaskStepsPausesAndReportsHowItEnded()
        {
            var steps = new List<int>();
            var ends = new List<bool>();
            // true starts the task at once. Its callback receives whether the task was ended by
            // hand: false when it runs to the end, true after Stop.
            var task = new Task(Count(steps), true, manual => ends.Add(manual));
            EngineHost.Step(3);
            task.Pause();
            int counted = steps.Count;
            EngineHost.Step(3);
            // No step runs while the task is paused, so the count taken at the pause is unchanged
            // after three frames.
            Assert.Equal(counted, steps.Count);
            task.Unpause();
            EngineHost.Step(10);
            // After ten more frames all five steps have run, and the task ended by itself.
            Assert.Equal(5, steps.Count);
            Assert.Equal(new[] { false }, ends);
            Assert.False(task.Running);

            var stopped = new Task(Count(new List<int>()), true, manual => ends.Add(manual));
            EngineHost.Step(2);
            // Stopping the task after two frames makes the callback report true.
            stopped.Stop();
            EngineHost.Step(2);
            Assert.Equal(new[] { false, true }, ends);
        }

        [Theory]
        [InlineData(JalvirelAction.ToggleType.Toggle, 2, false)]
        [InlineData(JalvirelAction.ToggleType.SetOn, 2, true)]
        [InlineData(JalvirelAction.ToggleType.SetOff, 1, false)]
        public void ToggleOfSeveralObjectsSetsThemAllAndReportsTheirState(JalvirelAction.ToggleType type, int startOn, bool endOn)
        {
            // Lamps 0 to startOn-1 start on and the rest start off. For example, startOn 2 makes
            // lamps 0 and 1 on and lamp 2 off, and Toggle must then leave all three off.
            var lamps = Enumerable.Range(0, 3).Select(i => WithId(Make("Lamp " + i, active: i < startOn))).ToList();
            var data = new JalvirelAction.ToggleObject { toggleType = type };
            data.ToggleVisibilityTargets.targetType = ObjectCollection.TargetType.List;
            data.ToggleVisibilityTargets.Objects = lamps.Append(null).ToList(); // an unassigned entry is passed over

            new JalvirelAction(data).PerformAction();

            Assert.All(lamps, l => Assert.Equal(endOn, l.activeSelf));
            // TargetIsVisible reports the state the targets were set to.
            Assert.Equal(endOn, data.TargetIsVisible);
            // One ToggleState per lamp, three in all; none is recorded for the null entry.
            Assert.Equal(3, Mods.OfType<ToggleState>().Count(t => t.isOn == endOn));
        }

        [Fact]
        public void RecordingKeepsTheLatestStatePerObjectAndADelayedDestroyDropsIt()
        {
            var lamp = WithId(Make("Lamp"));
            var heard = new List<ItemState>();
            // heard gets every state sent through the scene-changed event, and the two toggles
            // send two.
            JalvirelSceneManager.Instance.RegisterForSceneChangedEvent(heard.Add);
            var toggle = Toggle(lamp);
            toggle.PerformAction();
            toggle.PerformAction();
            Assert.Equal(2, heard.Count);
            // Mods keeps only the latest state of each object: after two toggles there is one
            // ToggleState, and it says on.
            Assert.True(Mods.OfType<ToggleState>().Single().isOn);

            var destroy = new JalvirelAction.CreateOrDestroy { Type = JalvirelAction.CreateOrDestroy.CreateOrDestroyType.Destroy, delayToDestroy = 0.5f };
            destroy.ToDestroyCollection.SingleObject = lamp;
            string id = lamp.GetUniqueId();
            new JalvirelAction(destroy).PerformAction();

            // The destroy replaces the lamp's ToggleState, so it is the only modification, and it
            // names the lamp by its id.
            var state = Mods.Single() as CreateDestroyState;
            Assert.Equal(CreateDestroyState.CreateDestroyType.Destroy, state.type);
            Assert.Equal(new[] { id }, state.targetIds);
            EngineHost.Step(20);
            Assert.Contains("Destroying Object: Lamp Delay: 0.5", Log);
            Assert.True(lamp != null);
            EngineHost.Step(20);
            // Twenty frames in, the destroy is logged with its 0.5 second delay but the lamp still
            // exists. After twenty more it is gone: == null uses Unity's equality for destroyed
            // objects. It is no longer found by id either.
            Assert.True(lamp == null);
            Assert.Null(SerializationUtils.FindInSceneById(id));
        }

        [Fact]
        public void ADelayedDestroyReceivedElsewhereWaitsItsDelay()
        {
            var lamp = WithId(Make("Lamp"));
            var destroy = new JalvirelAction.CreateOrDestroy { Type = JalvirelAction.CreateOrDestroy.CreateOrDestroyType.Destroy, delayToDestroy = 3 };
            destroy.ToDestroyCollection.SingleObject = lamp;
            new JalvirelAction(destroy).PerformAction();

            // The recorded destroy is applied again as if received. The lamp is expected to still
            // exist 60 frames later, under the 3 second delay.
            JsonReader.Deserialize<CreateDestroyState>(Mods.OfType<CreateDestroyState>().Single().Serialize()).ApplyModificationBackToTarget();
            EngineHost.Step(60);
            Assert.True(lamp != null);
        }

        [Fact]
        public void ReceivedStatesSkipOwnPacketsAndRepeatedCreatesAndRetryWhenTheSourceArrives()
        {
            var lamp = WithId(Make("Lamp"));
            var own = new StateContainer(new ToggleState(lamp, false));
            // This container has no sender set, so it counts as this device's own packet: it is
            // skipped with a log line and the lamp stays on.
            own.ApplyModificationBackToTarget();
            EngineHost.Step(3);
            Assert.True(lamp.activeSelf);
            Assert.Contains("Got own packet back from server!", Log);

            // A create whose source the scene does not have yet (an asset still to come) waits under the source's id.
            var create = new CreateDestroyState { cloneId = "clone-1", guid = "clone-1", targetIds = { "sofa" }, priority = 2,
                localPos = new CreateDestroyState.Vector3Serializable { x = 1 }, localRot = new CreateDestroyState.QuaternionSerializable { w = 1 },
                localScale = new CreateDestroyState.Vector3Serializable { x = 1, y = 1, z = 1 } };
            var received = JsonReader.Deserialize<CreateDestroyState>(create.Serialize());
            // The source id sofa is not in the scene, so applying returns false and the state
            // waits under sofa.
            Assert.False(received.ApplyModificationBackToTarget());
            Assert.Single(JalvirelSerializationManager.Instance.FailedAppliedItemStates["sofa"]);

            EngineHost.CreatePrefab("Sofa").AddComponent<UniqueId>().Setup("sofa");
            // Once a prefab with id sofa exists, retrying that id makes the clone at localPos
            // (1,0,0), with Unity's (Clone) name, and empties the waiting list.
            JalvirelSerializationManager.Instance.RetryFailedItemStatesWithIds(new List<string> { "sofa" });
            var clone = SerializationUtils.FindInSceneById("clone-1");
            Assert.Equal("Sofa(Clone)", clone.name);
            Assert.Equal(new Vector3(1, 0, 0), clone.transform.position);
            Assert.Empty(JalvirelSerializationManager.Instance.FailedAppliedItemStates);

            // Receiving the same create again returns false and leaves a single object with id
            // clone-1.
            Assert.False(JsonReader.Deserialize<CreateDestroyState>(create.Serialize()).ApplyModificationBackToTarget());
            EngineHost.Step();
            Assert.Single(UnityEngine.Object.FindObjectsOfType<UniqueId>(), u => u.GUID == "clone-1");
        }

        [Theory]
        [InlineData(JalvirelAction.PlayAudio.AudioMode.PlayOnceOnly)]
        [InlineData(JalvirelAction.PlayAudio.AudioMode.StopIfPlaying)]
        public void LoopingSequenceGoesOnPastAnAudioStepThatDoesNotPlay(JalvirelAction.PlayAudio.AudioMode mode)
        {
            var lamp = WithId(Make("Lamp"));
            var clip = AudioClip.Create("Intro", 4410, 1, 44100, false);
            int toggles = 0;
            // Counts every state sent through the scene-changed event; each toggle of the lamp
            // sends one.
            JalvirelSceneManager.Instance.RegisterForSceneChangedEvent(state => toggles++);
            Make("Show", setup: go =>
            {
                var sequence = go.AddComponent<JalvirelActionSequence>();
                sequence.playAutomatically = true;
                var intro = new JalvirelActionSequence.ActionInstruction { waitType = JalvirelActionSequence.ActionInstruction.WaitBehaviour.WaitToFinish };
                intro.action.SetCurrentAction(typeof(JalvirelAction.PlayAudio), new JalvirelAction.PlayAudio { audioClip = clip, audioMode = mode });
                var blink = new JalvirelActionSequence.ActionInstruction { delayUntilNextAction = 0.1f };
                blink.action = Toggle(lamp);
                sequence.actionInstructions.Add(intro);
                sequence.actionInstructions.Add(blink);
            });

            EngineHost.Step(60);

            // At least four toggles in 60 frames show that an audio step which does not play does
            // not hold the sequence at its WaitToFinish.
            Assert.True(toggles >= 4, "the lamp blinked " + toggles + " times");
        }

        [Fact]
        public void CreatedObjectsJoinTheirGroupAndAGroupToggleReachesThem()
        {
            var chair = WithId(EngineHost.CreatePrefab("Chair"));
            var create = new JalvirelAction.CreateOrDestroy { group = "Furniture/Chairs" };
            create.PrefabCollection.targetType = ObjectCollection.TargetType.List;
            create.PrefabCollection.Objects = new List<GameObject> { chair, chair };
            // The same prefab listed twice gives two clones, and both join the group named by the
            // create action.
            var clones = create.PerformCreateAction();
            EngineHost.Step();

            var hide = new JalvirelAction.ToggleObject { toggleType = JalvirelAction.ToggleType.SetOff };
            // ByGroup targets every object in Furniture/Chairs, here the two clones.
            hide.ToggleVisibilityTargets.targetType = ObjectCollection.TargetType.ByGroup;
            hide.ToggleVisibilityTargets.Group = "Furniture/Chairs";
            new JalvirelAction(hide).PerformAction();

            Assert.All(clones, c => Assert.False(c.activeSelf));
            Assert.Equal("Furniture/Chairs", Mods.OfType<CreateDestroyState>().First().group);
            // Two ToggleStates with isOn false, one for each clone.
            Assert.Equal(2, Mods.OfType<ToggleState>().Count(t => !t.isOn));
        }

        [Fact]
        public void SwappedColourIsRecordedWithTheShadersPropertiesAndRestoredElsewhere()
        {
            // Registers _Color and _Glossiness for the Standard shader; these are the two
            // properties the recorded state is expected to carry.
            MaterialsDatabase.databaseInstance.MaterialPropertiesPerShader["Standard"] = new[]
            {
                new MaterialProperty { Name = "_Color", Type = MaterialPropertyType.Color },
                new MaterialProperty { Name = "_Glossiness", Type = MaterialPropertyType.Float },
            };
            Renderer sofa = null;
            Make("Sofa", setup: go => { go.AddComponent<UniqueId>().Setup("sofa"); sofa = go.AddComponent<MeshRenderer>(); sofa.material = new Material(Shader.Find("Standard")) { name = "Fabric" }; });
            sofa.sharedMaterial.SetFloat("_Glossiness", 0.25f);
            // alternateColors holds white and then red; a single swap gives red.
            var swap = new JalvirelAction.SwapAlternates { swapTarget = JalvirelAction.SwapAlternates.SwapTarget.Color, alternateColors = { Color.white, Color.red }, targetType = JalvirelAction.TargetType.None };
            swap.SwapAlternatesTargets.SingleObject = sofa.gameObject;

            new JalvirelAction(swap).PerformAction();
            string json = Mods.OfType<MaterialState>().Single().Serialize();

            Assert.Equal(Color.red, sofa.material.color);
            // Colours are written as RGBA hex under name|C and floats under name|F, each inside a
            // list.
            Assert.Contains("\"_Color|C\":[\"FF0000FF\"]", json);
            Assert.Contains("\"_Glossiness|F\":[0.25]", json);
            // A fresh material replaces the swapped one before the state is applied, so the red
            // colour and the 0.25 glossiness must come from the JSON.
            sofa.material = new Material(Shader.Find("Standard"));
            Assert.True(JsonReader.Deserialize<MaterialState>(json).ApplyModificationBackToTarget());
            Assert.Equal(Color.red, sofa.sharedMaterial.color);
            Assert.Equal(0.25f, sofa.sharedMaterial.GetFloat("_Glossiness"));
        }

        [Fact]
        public void StatefulAnimatorKeepsItsParametersAndStateAcrossDisable()
        {
            Animator animator = null;
            var door = Make("Door", setup: go =>
            {
                animator = go.AddComponent<Animator>();
                animator.AddParameter("Open", AnimatorControllerParameterType.Bool);
                animator.AddParameter("Speed", AnimatorControllerParameterType.Float);
                animator.AddState("Closed");
                animator.AddState("Opening", 2f);
                go.AddComponent<StatefulAnimator>();
            });
            EngineHost.Step();
            animator.SetBool("Open", true);
            animator.SetFloat("Speed", 0.5f);
            animator.Play("Opening");
            // The parameters and the Opening state are set after a first frame, then left to run
            // for 30 frames so the state has made progress.
            EngineHost.Step(30);

            door.SetActive(false);
            EngineHost.Step();
            door.SetActive(true);
            // Each side of the deactivation gets a frame. The parameters, the Opening state and
            // its progress past 0.2 must all survive it.
            EngineHost.Step();

            Assert.True(animator.GetBool("Open"));
            Assert.Equal(0.5f, animator.GetFloat("Speed"));
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Opening"));
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.2f);
        }

        [Fact]
        public void TextureAnimationBlendsThroughItsTextures()
        {
            var textures = new[] { new Texture2D(2, 2) { name = "Dawn" }, new Texture2D(2, 2) { name = "Noon" }, new Texture2D(2, 2) { name = "Dusk" } };
            Material sky = new Material(Shader.Find("Standard"));
            Make("Sky", setup: go =>
            {
                go.AddComponent<MeshRenderer>().sharedMaterial = sky;
                var anim = go.AddComponent<TextureAnimation>();
                anim.textures = textures;
                anim.delay = 0;
                // No delay, and one second in total across the three textures.
                anim.totalTime = 1;
            });
            EngineHost.Step(16);
            Assert.Same(textures[0], sky.mainTexture);
            Assert.Same(textures[1], sky.GetTexture("_BlendTex"));
            // Sixteen frames in, Dawn is the main texture and Noon the blend texture, blended
            // about halfway.
            Assert.InRange(sky.GetFloat("_BlendAmt"), 0.4f, 0.6f);
            EngineHost.Step(60);
            Assert.Same(textures[2], sky.mainTexture);
            // By the end Dusk is the main texture, with no blend.
            Assert.Equal(0f, sky.GetFloat("_BlendAmt"));
        }

        [Fact]
        public void OrderedEventsCallLowestOrderFirstAndOnce()
        {
            var calls = new List<string>();
            var e = new ImprovedEvent<int>();
            GenericDelegate<int> late = v => calls.Add("late " + v);
            e.Register(late, 5);
            // A delegate without a parameter is accepted as well; it ignores the value.
            e.Register(() => calls.Add("early"), -1);
            e.Register(late, 5);
            e.Invoke(3);
            // The same delegate registered twice at the same order runs once, and order -1 runs
            // before order 5.
            Assert.Equal(new[] { "early", "late 3" }, calls);
        }

        [Theory]
        [InlineData("Toggle Object")]
        [InlineData("Toggle Visibility")]
        public void ActionKeptUnderItsStoredTypeNameRuns(string storedName)
        {
            var lamp = WithId(Make("Lamp"));
            // As a scene holds the action: its data fields and the name of its type.
            var action = new JalvirelAction();
            action.toggleObjectActionData.ToggleVisibilityTargets.SingleObject = lamp;
            // The private stored type name is set by reflection, as a saved scene holds it. Both
            // names must resolve to ToggleObject, which runs with the data in
            // toggleObjectActionData.
            typeof(JalvirelAction).GetField("_currentActionType", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(action, storedName);

            action.PerformAction();

            Assert.False(lamp.activeSelf);
            Assert.Equal(typeof(JalvirelAction.ToggleObject), action.ActionType);
        }
    }
}
