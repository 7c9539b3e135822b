// The shared-tour client. As the host does it: a bootstrap scene with MSBootstrap,
// whose MSClientConfiguration loads the collaboration controller from the MS_ClassLibrary.bytes the build makes (copied
// into the test's data path), then the tour scene. The room server runs in-process on a free port; a second user of the
// room is a plain client of that server (Peer), speaking its protocol.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using Jalvirel;
using Jalvirel.Serialization;
using MS_Client;
using MS_Interfaces;
using MSServer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using XInputDotNetPure;
using Xunit;
using static MS_Interfaces.MSInterfaceTypes;

namespace Program.Tests
{
    /// <summary>
    /// Each test builds the scenes it needs on the test engine, runs frames with EngineHost.Step
    /// and checks what reaches the room through Peer clients; peers keeps each Peer made through
    /// Join, so Dispose can disconnect them while the server still runs. Tests that pass online:
    /// false, or never call Start, have no server, so Join and Peer work only after an online
    /// Start.
    /// </summary>
    public class MSTests : EngineTest
    {
        /// <summary>
        /// Names of the two scenes Start registers; Tour is also the scene each Peer names in its
        /// join message, so peers land in the scene the controller reaches after login.
        /// </summary>
        const string Boot = "Boot", Tour = "Tour";
        RoomServer server;
        readonly List<Peer> peers = new List<Peer>();

        /// <summary>
        /// StepUntil and Peer are static and can't reach an instance's Log, so each constructor
        /// points this at its own test's captured log, which StepUntil appends to its failure
        /// message.
        /// </summary>
        static Func<string> logNow;

        public MSTests()
        {
            // Cleared on the way in as well as on the way out, so a test starts with the statics a
            // fresh run has even when an earlier test ended early.
            ResetStatics();
            logNow = () => Log;
        }

        public override void Dispose()
        {
            // Peers are disconnected before the server stops, and base.Dispose resets the engine
            // before the statics are cleared once more, so anything written to them while the
            // engine's objects were torn down is dropped as well.
            foreach (var p in peers) p.Client.Disconnect();
            server?.Stop();
            base.Dispose();
            ResetStatics();
            // Gamepad state, the headset flag, the loaded VR device and MS_SERVER are process-wide
            // and set by some tests; putting each back leaves the next test with no pad input, no
            // headset and no server address.
            GamePad.ResetState();
            OVRManager.isHmdPresent = false;
            UnityEngine.VR.VRSettings.LoadDeviceByName("");
            Environment.SetEnvironmentVariable("MS_SERVER", null);
        }

        /// <summary>The static hooks the controller and the program keep between scenes, as a fresh run has them.</summary>
        static void ResetStatics()
        {
            // Every static field of these six types, public or not, is put back: a list or
            // dictionary is emptied where it stands, and anything else is set to its type's
            // default unless it is readonly. For example, a static List<T> is cleared even when
            // readonly, a static int goes to 0 and a static reference to null, while a readonly
            // array keeps its contents.
            foreach (var t in new[] { typeof(MSNetwork), typeof(MSNetworkDesignator), typeof(TourDispatcher), typeof(MSClientConfiguration), typeof(MSBootstrap), typeof(RoomData) })
                foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    // Constants can't be written, so they are passed over.
                    if (f.IsLiteral) continue;
                    var v = f.GetValue(null);
                    // Arrays are kept out of this branch, so an array field is replaced by null,
                    // unless it is readonly, instead of having its elements touched.
                    if (v is System.Collections.IList l && !(v is Array)) l.Clear();
                    else if (v is System.Collections.IDictionary d) d.Clear();
                    else if (!f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
                }
        }

        // ---------------------------------------------------------------- the host's part

        /// <summary>Registers the bootstrap and tour scenes, loads the bootstrap and runs until the controller is in the tour's room.</summary>
        void Start(Action tour = null, bool online = true, Action<MSBootstrap> setup = null)
        {
            if (online)
            {
                server = new RoomServer(Path.Combine(AppContext.BaseDirectory, "catalogue.json"));
                Environment.SetEnvironmentVariable("MS_SERVER", "127.0.0.1:" + server.Start(0));
            }
            else Environment.SetEnvironmentVariable("MS_SERVER", "off");
            // The plugin file must be in the data path before the bootstrap scene loads, since
            // MSClientConfiguration loads the controller from there.
            CopyController();

            // The tour scene gets a tagged main camera first, then whatever the test adds, so a
            // tour callback can rely on Camera.main.
            EngineHost.RegisterScene(Tour, () => { MainCamera(); tour?.Invoke(); });
            // The bootstrap's root stays inactive while its components are added and filled in, so
            // they start up only at SetActive(true), with the scene definition, the scene to load
            // after login and any test setup already in place.
            EngineHost.RegisterScene(Boot, () =>
            {
                var root = new GameObject("MSBootstrap");
                root.SetActive(false);
                var def = root.AddComponent<MSSceneConfiguration>();
                def.sceneName = Tour;
                def.chatroomName = "tour";
                var boot = root.AddComponent<MSBootstrap>();
                boot.sceneDefinitions = new[] { def };
                boot.sceneToLoadAfterLogin = def;
                // Tests use this hook to give the bootstrap prefabs or extra components before it
                // starts.
                setup?.Invoke(boot);
                root.SetActive(true);
            });
            SceneManager.LoadScene(Boot);
            // Arrival means both that the tour is the active scene and that the controller has an
            // avatar list, which the tests take as being in the room; two more frames then run
            // before the test goes on.
            StepUntil(() => SceneManager.GetActiveScene().name == Tour && MSNetwork.avatarList != null, "in the tour's room");
            EngineHost.Step(2);
        }

        /// <summary>The controller's plugin file the build makes, in the data path where MSClientConfiguration looks for it.</summary>
        void CopyController()
        {
            // The folder under the data path where the configuration looks for the plugin.
            string plugins = Path.Combine(DataPath, "Jalvirel", "Jalvirel Collaborative", "Plugins");
            Directory.CreateDirectory(plugins);
            // The build records the folder of the built plugin as the MSPluginDir assembly
            // metadata; First throws if that attribute is missing.
            string built = typeof(MSTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "MSPluginDir").Value;
            // File.Copy doesn't overwrite, so a second call within one test would throw; each test
            // has a fresh data path, so the first call finds the folder empty.
            foreach (var ext in new[] { ".bytes", ".pdb" })
                File.Copy(Path.Combine(built, "MS_ClassLibrary" + ext), Path.Combine(plugins, "MS_ClassLibrary" + ext));
        }

        static Camera MainCamera()
        {
            var go = new GameObject("Main Camera");
            // Tagged so that Camera.main finds it.
            go.tag = "MainCamera";
            return go.AddComponent<Camera>();
        }

        /// <summary>
        /// Null until the bootstrap has loaded the controller, as the unregistered-scene test
        /// checks.
        /// </summary>
        static MSControllerInterface Controller => MSNetwork.ControllerInterface;

        /// <summary>Runs frames (the controller's network I/O is on its own threads) until the condition holds.</summary>
        static void StepUntil(Func<bool> done, string what, int ms = 5000)
        {
            // The deadline is wall-clock time, 5 s by default, not a frame count, because the
            // condition may wait on the controller's network threads; each pass runs one frame and
            // sleeps 1 ms.
            var until = DateTime.UtcNow.AddMilliseconds(ms);
            while (!done() && DateTime.UtcNow < until)
            {
                EngineHost.Step();
                Thread.Sleep(1);
            }
            // done() is checked once more after the loop, so a condition that turns true on the
            // last frame still passes; on failure the message carries the whole captured log.
            Assert.True(done(), "not reached: " + what + "\n" + logNow());
        }

        static void Press(KeyCode key)
        {
            // The key is held for exactly one frame and released on the next, so code that reacts
            // to a key going down sees one press.
            EngineHost.SetKey(key, true);
            EngineHost.Step();
            EngineHost.SetKey(key, false);
            EngineHost.Step();
        }

        static T Make<T>(string name, Action<T> set = null, Transform parent = null) where T : Component
        {
            // The object is inactive while the component is added and set, so the component's
            // start-up code sees the test's values; the parent is set without keeping world
            // position, so a child sits at its parent's origin.
            var go = new GameObject(name);
            go.SetActive(false);
            if (parent != null) go.transform.SetParent(parent, false);
            var c = go.AddComponent<T>();
            set?.Invoke(c);
            go.SetActive(true);
            return c;
        }

        /// <summary>A Jalvirel scene button with the canvas, image and text its code looks up.</summary>
        static JalvirelSceneButton SceneButton(string name, Transform parent = null, JalvirelAction action = null)
        {
            // Built inactive, as in Make, with a world-space canvas, a raycaster and child objects
            // named Image and Text; the action, if any, is in actionCollection before the button
            // starts.
            var go = new GameObject(name);
            go.SetActive(false);
            if (parent != null) go.transform.SetParent(parent, false);
            go.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            go.AddComponent<GraphicRaycaster>();
            new GameObject("Image").AddComponent<Image>().transform.SetParent(go.transform, false);
            new GameObject("Text").AddComponent<Text>().transform.SetParent(go.transform, false);
            var b = go.AddComponent<JalvirelSceneButton>();
            if (action != null) b.actionCollection.Add(action);
            go.SetActive(true);
            return b;
        }

        static GameObject WithId(GameObject go, string id)
        {
            // A fixed id lets the test and the peer name the object in room messages, such as
            // tour-lamp below.
            go.AddComponent<UniqueId>().Setup(id);
            return go;
        }

        static JalvirelStandaloneAction KeyAction(KeyCode key, JalvirelAction action) => Make<JalvirelStandaloneAction>(key + " action", s =>
        {
            // Not run at start; the action runs when the key is pressed.
            s.runAutomatically = false;
            s.activationType = JalvirelStandaloneAction.ActivationType.KeyCode;
            s.activationKeycode = key;
            s.actions = new JalvirelActionCollection { action };
        });

        /// <summary>
        /// A single-object ToggleObject action with no toggleType set; the secret-combination test
        /// shows such an action switching its target off and then on again.
        /// </summary>
        static JalvirelAction Toggle(GameObject target) =>
            new JalvirelAction(new JalvirelAction.ToggleObject { targetType = JalvirelAction.TargetType.SingleObject, visibilityObject = target });

        static Button UIButton(Transform parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            // The Image goes on before the Button, so Selectable.Awake finds it with
            // GetComponent<Graphic> and makes it the target graphic; the label's Text is on a
            // child and is not picked.
            go.AddComponent<Image>();
            var label = new GameObject("Label").AddComponent<Text>();
            label.transform.SetParent(go.transform, false);
            label.text = name;
            return go.AddComponent<Button>();
        }

        /// <summary>Another user of the room: a client of the room server.</summary>
        sealed class Peer
        {
            /// <summary>
            /// Client is this user's connection; Joined holds the server's joined reply, from which
            /// the late-joiner check reads the room's scene list.
            /// </summary>
            public RoomServer.Client Client;
            public JsonObject Joined;
            readonly ConcurrentQueue<JsonObject> inbox = new ConcurrentQueue<JsonObject>();

            public Peer(RoomServer server, string name, ulong oculus, string room)
            {
                // The server calls this back with one JSON line per message; the queue is
                // concurrent because those calls may come from another thread while the test
                // thread reads.
                Client = server.Connect(line => inbox.Enqueue(JsonNode.Parse(line).AsObject()));
                // The handshake runs in order: hello with the name and Oculus id, wait for
                // welcome, join the room naming the Tour scene, wait for joined; each wait runs
                // frames, so the controller keeps working meanwhile.
                Send(new JsonObject { ["t"] = "hello", ["name"] = name, ["oculus"] = oculus });
                Next("welcome");
                Send(new JsonObject { ["t"] = "join", ["room"] = room, ["scene"] = Tour });
                Joined = Next("joined");
            }

            /// <summary>
            /// Hands the message to the server as if this client had sent it.
            /// </summary>
            public void Send(JsonObject m) => Client.Receive(m.ToJsonString());

            /// <summary>The next message of this type (others are passed over), running frames meanwhile.</summary>
            public JsonObject Next(string type, Func<JsonObject, bool> match = null)
            {
                // Messages are taken off the queue one at a time until one has the wanted t and
                // passes match; those passed over are dropped for good, while those behind the
                // match stay queued. So asking first for a user message discards any scene message
                // that arrived before it.
                JsonObject found = null;
                StepUntil(() =>
                {
                    while (found == null && inbox.TryDequeue(out var m))
                        if ((string)m["t"] == type && (match == null || match(m))) found = m;
                    return found != null;
                }, "a '" + type + "' message");
                return found;
            }
        }

        Peer Join(string name = "peer", ulong oculus = 0, string room = "tour")
        {
            // Joined peers are kept so that Dispose disconnects them.
            var p = new Peer(server, name, oculus, room);
            peers.Add(p);
            // Counts the local user plus every peer joined so far: the first Join waits for 2
            // avatars, a second for 3. Peers made directly with new Peer don't count.
            StepUntil(() => MSNetwork.avatarList?.Count == peers.Count + 1, "the peer in the avatar list");
            return p;
        }

        // ---------------------------------------------------------------- bootstrap and loading the controller

        [Fact]
        public void BootstrapLoadsTheControllerFromThePluginFileAndGoesToTheSceneAfterLogin()
        {
            Start();

            // The controller is reached through its interface; the cast gives access to its
            // runtime type, assembly and GameObject.
            var controller = (Component)Controller;
            Assert.Equal("JalvirelCollaborative.MSController", controller.GetType().FullName);
            Assert.Equal("MS_ClassLibrary", controller.GetType().Assembly.GetName().Name);
            Assert.Same(MSBootstrap.instance.gameObject, controller.gameObject);
            Assert.Equal(MSClientConfiguration.LoadType.LocalRaw, MSClientConfiguration.loadType);
            Assert.Single(MSClientConfiguration.sceneDefinitions);
            Assert.NotNull(GameObject.Find("MSBridge"));
            Assert.True(MSNetwork.IsOnline);
            Assert.Equal(Tour, SceneManager.GetActiveScene().name);
            Assert.Contains("Collaborative controller found", Log);
        }

        [Fact]
        public void TheHostsStartLogsNoErrorButTheEnginesAssetBundleMessage()
        {
            // Unlike Start, this uses the program's own scene registration and bootstrap scene,
            // offline, so it checks what the host itself logs when it starts.
            Environment.SetEnvironmentVariable("MS_SERVER", "off");
            CopyController();
            Host.Scenes.Register();
            SceneManager.LoadScene(Host.Scenes.Bootstrap);
            StepUntil(() => SceneManager.GetActiveScene().name == Tour && MSNetwork.avatarList != null, "in the tour's room");
            // Every line starting with [Error] must be the AssetBundle message; a log with no
            // error lines passes too.
            Assert.All(Log.Split('\n').Where(l => l.StartsWith("[Error]")), l => Assert.StartsWith("[Error] The AssetBundle", l));
            // OnLevelWasLoaded comes for the tour, not for the bootstrap the player starts with.
            Assert.Single(Regex.Matches(Log, "Re-register for jalvirel scene changes"));
        }

        [Fact]
        public void BootstrapWithAnUnregisteredSceneAfterLoginStopsBeforeLoadingTheController()
        {
            // Offline and with no plugin copied; the scene to load after login names a scene that
            // was never registered.
            Environment.SetEnvironmentVariable("MS_SERVER", "off");
            EngineHost.RegisterScene(Boot, () =>
            {
                var root = new GameObject("MSBootstrap");
                root.SetActive(false);
                var def = root.AddComponent<MSSceneConfiguration>();
                def.sceneName = "Nowhere";
                var boot = root.AddComponent<MSBootstrap>();
                boot.sceneDefinitions = new[] { def };
                boot.sceneToLoadAfterLogin = def;
                root.SetActive(true);
            });
            SceneManager.LoadScene(Boot);
            // There is nothing to wait for, so a fixed 30 frames run before the checks.
            EngineHost.Step(30);

            // The bootstrap reports the bad configuration, and neither its instance nor the
            // controller exists.
            Assert.Contains("MSBootstrap configuration is invalid", Log);
            Assert.Null(MSBootstrap.instance);
            Assert.Null(Controller);
        }

        // ---------------------------------------------------------------- input source for the controller

        [Fact]
        public void GamepadButtonsReachTheControllerAndTheMenuButtonGoesToHudModeOnAFlatScreen()
        {
            JalvirelSceneButton toggle = null;
            // Offline, so the controller runs without a server; the menu holds the scene button
            // the test checks.
            Start(() =>
            {
                var menu = new GameObject("Jalvirel Menu");
                toggle = SceneButton("Toggle Button", menu.transform);
            }, online: false);

            // No headset is present in this test, so the button is in HUD mode.
            Assert.True(toggle.IsHUD);
            int colour = MSNetwork.LocalAvatar.ColorIndex;
            // The pad's B button is the A request, which the controller takes as the next avatar colour.
            GamePad.SetState(PlayerIndex.One, new GamePadState { Buttons = new GamePadButtons { B = XInputDotNetPure.ButtonState.Pressed } });
            // Two frames let the pad state be read and the controller act on it.
            EngineHost.Step(2);
            Assert.True(Controller.GetInputButton(Buttons.IncAvatarColor));
            Assert.Equal(colour + 1, MSNetwork.LocalAvatar.ColorIndex);
        }

        [Fact]
        public void OnAFlatScreenTheKeysTurnAndWalkThePlayer()
        {
            Start(online: false);
            var player = Camera.main.transform;
            // D first, then W, each held for 60 frames: the turn to 90° yaw puts forward along +x,
            // so the walk ends near (1.5, 0, 0); with W first the player would walk along +z
            // instead.
            foreach (var key in new[] { KeyCode.D, KeyCode.W })
            {
                EngineHost.SetKey(key, true);
                EngineHost.Step(60);
                EngineHost.SetKey(key, false);
            }
            // The yaw is checked to one decimal place, the position to within 5 cm.
            Assert.Equal(90f, player.eulerAngles.y, 1);
            Assert.True((player.position - new Vector3(1.5f, 0, 0)).magnitude < 0.05f, player.position.ToString());
        }

        // ---------------------------------------------------------------- scene-state sync and the scene_exit hook

        [Fact]
        public void JalvirelSceneChangesGoToTheRoomAndTheRoomsComeBack()
        {
            GameObject lamp = null;
            Start(() =>
            {
                // The lamp's fixed id is the id the room's scene message names.
                lamp = WithId(GameObject.CreatePrimitive(PrimitiveType.Cube), "tour-lamp");
                KeyAction(KeyCode.T, Toggle(lamp));
            });
            var peer = Join();

            // Toggling through the standalone action hides the lamp at once and sends the change
            // to the room as a scene message.
            Press(KeyCode.T);
            Assert.False(lamp.activeSelf);
            string data = (string)peer.Next("scene")["data"];
            Assert.Contains("tour-lamp", data);

            // The other user switches the lamp on again.
            string on = new StateContainer(new ToggleState(lamp, true)).Serialize();
            // The serialized state carries this process's sender id; a fresh Guid makes it look
            // like another user's state, as FromOtherUser does.
            on = Regex.Replace(on, "\"sender\":\"[^\"]*\"", "\"sender\":\"" + Guid.NewGuid() + "\"");
            // The peer sends the switched-on state under the lamp's id, and the test waits for the
            // lamp to become active.
            peer.Send(new JsonObject { ["t"] = "scene", ["id"] = "tour-lamp", ["data"] = on });
            StepUntil(() => lamp.activeSelf, "the lamp switched on by the room");
        }

        [Fact]
        public void TheTourScenesObjectsHaveTheSameIdsInEveryProcess()
        {
            string[] Ids()
            {
                Host.Scenes.Register();
                SceneManager.LoadScene(Host.Scenes.Tour);
                // Finds inactive objects as well, in the order the engine returns them.
                return Resources.FindObjectsOfTypeAll<UniqueId>().Select(u => u.GUID).ToArray();
            }
            var first = Ids();
            EngineHost.Reset();   // another run of the program
            // Equal compares the arrays element by element, so the same ids must come back in the
            // same order after the reset.
            Assert.Equal(first, Ids());
        }

        [Fact]
        public void SceneButtonsThatLoadAScenePutTheSceneExitCallOnTheTourDispatcher()
        {
            JalvirelSceneButton button = null;
            Start(() =>
            {
                // A tour dispatcher with no room buttons is in the tour scene before the scene
                // button starts.
                Make<TourDispatcher>("Tour Dispatcher", t => t.toggleableLoadSceneButtons = new TourDispatcher.ButtonToSceneMap[0]);
                button = SceneButton("Scene Button", null, new JalvirelAction(new JalvirelAction.JumpToTarget
                {
                    jumpType = JalvirelAction.JumpToTarget.JumpType.LoadScene, sceneNameTarget = "Nowhere",
                }));
            }, online: false);

            // After Start, the button's action list ends with a CallMethod; running it writes the
            // tour's scene-exit line to the log.
            var exit = button.actionCollection.Last();
            Assert.True(exit.IsType<JalvirelAction.CallMethod>());
            exit.PerformAction();
            Assert.Contains("tour scene exit", Log);
        }

        // ---------------------------------------------------------------- fade relay and fade-then-load

        [Fact]
        public void TheBridgeFadesThenLoadsTheSceneAndTheRoomFollows()
        {
            Start();
            // Registered after arrival, so only the fade-then-load path can reach it.
            EngineHost.RegisterScene("Gallery", () => MainCamera());

            // SendMessage calls FadeAndLoadScene on the bridge by name.
            GameObject.Find("MSBridge").SendMessage("FadeAndLoadScene", "Gallery");
            EngineHost.Step(30);
            // Thirty frames in, the fade is still running and the tour is still active, so the
            // load waits for the fade.
            Assert.True(JalvirelScreenFadeManager.isFading);
            Assert.Equal(Tour, SceneManager.GetActiveScene().name);
            StepUntil(() => SceneManager.GetActiveScene().name == "Gallery", "the scene loaded after the fade");
            // The peer joins a room named Gallery; the avatar list reaching two, with the peer
            // last, shows that the local user is now in that room.
            var peer = Join(room: "Gallery");
            Assert.Equal("peer", MSNetwork.avatarList.Last().UserName);
        }

        // ---------------------------------------------------------------- networked objects

        [Fact]
        public void NetworkInstantiateKeepsTheSceneIdAndTheRoomsSpawnsAppearHere()
        {
            Start();
            // The prefab carries a network designator and is registered under the alias Ball, the
            // name both sides use in spawn messages.
            var prefab = EngineHost.CreatePrefab("Ball");
            prefab.AddComponent<MSNetworkDesignator>();
            MSNetwork.RegisterPrefab(prefab, "Ball");
            var peer = Join();

            // The scene id given here is kept on the instance and sent as the spawn's sid.
            var ball = MSNetwork.Instantiate("Ball", new Vector3(1, 2, 3), Quaternion.identity, "ball-1");
            Assert.Equal("ball-1", ball.sceneId);
            Assert.Equal(new Vector3(1, 2, 3), ball.transform.position);
            Assert.Equal("ball-1", (string)peer.Next("spawn")["sid"]);

            // pos is x, y, z and rot is x, y, z, w, so (0, 0, 0, 1) means no rotation.
            peer.Send(new JsonObject { ["t"] = "spawn", ["alias"] = "Ball", ["sid"] = "ball-2", ["pos"] = new JsonArray(4f, 0f, 0f), ["rot"] = new JsonArray(0f, 0f, 0f, 1f) });
            StepUntil(() => MSNetworkDesignator.activeDesignators.Any(d => d.sceneId == "ball-2"), "the room's ball");
            Assert.Equal(new Vector3(4, 0, 0), MSNetworkDesignator.activeDesignators.First(d => d.sceneId == "ball-2").transform.position);
        }

        // ---------------------------------------------------------------- networked lines

        [Fact]
        public void LinesOfTheRoomReachTheLineListenerAndDeletesComeBackWithoutPoints()
        {
            Start();
            var got = new List<(int id, string name, Vector3[] points)>();
            // The listener records the id, name and points; the colour is left out.
            MSNetwork.RegisterForLineUpdates((id, name, points, color) => got.Add((id, name, points)));
            var peer = Join();

            // Two points, (0, 0, 0) and (0, 1, 0), with an RGBA colour of red.
            peer.Send(new JsonObject { ["t"] = "line_add", ["name"] = "Path", ["pts"] = new JsonArray(new JsonArray(0f, 0f, 0f), new JsonArray(0f, 1f, 0f)), ["color"] = new JsonArray(1f, 0f, 0f, 1f) });
            StepUntil(() => got.Count == 1, "the peer's line");
            Assert.Equal("Path", got[0].name);
            Assert.Equal(new Vector3(0, 1, 0), got[0].points[1]);

            // Deleting by name returns true for a known line; the deletion comes back to the
            // listener under the same id with null points.
            Assert.True(MSNetwork.DeleteLineByName("Path"));
            StepUntil(() => got.Count == 2, "the deletion");
            Assert.Equal(got[0].id, got[1].id);
            Assert.Null(got[1].points);
        }

        // ---------------------------------------------------------------- avatar selection, mic, avatar list

        [Fact]
        public void AvatarKeysAndMicChangesReachTheOtherUser()
        {
            // A scene controller prefab with three avatar bodies is given to the bootstrap; the
            // avatar selector is added in the tour scene.
            Start(() => new GameObject("Avatar Selector").AddComponent<AvatarTestSelector>(), setup: boot =>
            {
                var stub = EngineHost.CreatePrefab("Scene Controller").AddComponent<MSSceneControllerStub>();
                stub.avatarPrefabs = new[] { new GameObject("Body 0"), new GameObject("Body 1"), new GameObject("Body 2") };
                boot.sceneControllerPrefab = stub;
            });
            var peer = Join("Ann");
            Assert.Contains(MSNetwork.avatarList, a => a.UserName == "Ann" && !a.IsLocal);

            Press(KeyCode.Keypad4);
            // User messages whose model is still 0 are passed over; the first with another model
            // must say 2.
            Assert.Equal(2, (int)peer.Next("user", m => (int)m["user"]["model"] != 0)["user"]["model"]);

            bool? micOn = null;
            // The callback reports the mic's state, and Muted should end with false; the peer then
            // waits for a user message with muted true.
            MSNetwork.SetMicStatus(MSNetwork.DesiredMicStatus.Muted, on => micOn = on);
            StepUntil(() => micOn == false, "the mic reported off");
            Assert.True((bool)peer.Next("user", m => (bool)m["user"]["muted"])["user"]["muted"]);
        }

        [Fact]
        public void TheTourMenusColourButtonOpensTheScenesPaletteAndTheColourChosenReachesTheRoom()
        {
            // Built with the program's own tour scene and scene controller, so the named objects
            // come from there.
            Start(Host.TourScene.Build, setup: boot => boot.sceneControllerPrefab = Host.TourScene.SceneController());
            var peer = Join();
            // Sends a pointer click straight to the named object, with no raycast, then runs two
            // frames.
            void Click(string name)
            {
                ExecuteEvents.Execute(GameObject.Find(name), new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
                EngineHost.Step(2);
            }

            Click("Colour");
            // GameObject.Find returns only active objects, so after the Colour click the
            // collaboration menu is hidden or gone.
            Assert.Null(GameObject.Find("Collaboration Menu"));
            Click("Colour 2");
            // Choosing Colour 2 sends colour 2 to the room, brings the menu back and leaves no
            // palette clone.
            Assert.Equal(2, (int)peer.Next("user", m => (int)m["user"]["color"] != 0)["user"]["color"]);
            Assert.NotNull(GameObject.Find("Collaboration Menu"));
            Assert.Null(GameObject.Find("Avatar Colour Palette(Clone)"));
        }

        // ---------------------------------------------------------------- Oculus avatar packets

        [Fact]
        public void LocalAvatarPacketsGoToTheRoomAndTheRoomsPacketsDriveTheRemoteAvatar()
        {
            OvrAvatar local = null;
            // A headset is reported present before the bootstrap starts.
            OVRManager.isHmdPresent = true;
            Start(setup: boot =>
            {
                // The local avatar stays with the controller's object from scene to scene.
                local = Make<OvrAvatar>("Local Avatar", null, boot.transform);
                local.gameObject.AddComponent<OvrAvatarLocalDriver>();
                // forceOVRAvatar is set on the bootstrap's object; the remote avatar prefab is a
                // bridge whose remoteAvatarPrefab is the driver prefab.
                boot.gameObject.AddComponent<MSOVRAvatarLocal>().forceOVRAvatar = true;
                var bridge = EngineHost.CreatePrefab("Remote Avatar Bridge");
                var driver = EngineHost.CreatePrefab("Remote Avatar");
                driver.AddComponent<OvrAvatar>();
                bridge.AddComponent<MSOVRAvatarBridge>().remoteAvatarPrefab = driver.AddComponent<OvrAvatarRemoteDriver>();
                boot.remoteOVRAvatarPrefab = bridge.GetComponent<MSOVRAvatarBridge>();
            });
            // Oculus id 77 is the id the remote avatar made for this peer must carry.
            var peer = Join("Ann", oculus: 77);

            local.transform.position = new Vector3(1, 0, 0);
            // One recorded packet goes into the controller's OVR packet buffer.
            local.RecordPacket();
            Assert.Single(MSNetwork.ovrPacketBuffer);
            // The avatar records a packet each frame; the peer gets them with the new position.
            peer.Next("ovr", m => OvrAvatarPacket.Read(new MemoryStream(Convert.FromBase64String((string)m["data"]), 4, 88)).RootPosition == new Vector3(1, 0, 0));

            // Single fails unless exactly one remote driver exists, the one made for the peer.
            var remote = UnityEngine.Object.FindObjectsOfType<OvrAvatarRemoteDriver>().Single();
            Assert.Equal(77ul, remote.GetComponent<OvrAvatar>().oculusUserID);
            var packet = new MemoryStream();
            // The room's packet is a 4-byte int sequence number, here 5, followed by the packet;
            // the local packets read above skip the same 4 bytes.
            packet.Write(BitConverter.GetBytes(5));
            new OvrAvatarPacket { RootPosition = new Vector3(0, 0, 9) }.Write(packet);
            peer.Send(new JsonObject { ["t"] = "ovr", ["data"] = Convert.ToBase64String(packet.ToArray()), ["oculus"] = 77 });
            // The remote driver records the sequence it applied, so 5 shows this packet was used,
            // and its root position becomes the avatar's position.
            StepUntil(() => remote.LastAppliedSequence == 5, "the peer's packet applied");
            Assert.Equal(new Vector3(0, 0, 9), remote.transform.position);
        }

        /// <summary>A toggle state as another user's program serializes it (another sender id).</summary>
        static string FromOtherUser(ItemState state) =>
            Regex.Replace(new StateContainer(state).Serialize(), "\"sender\":\"[^\"]*\"", "\"sender\":\"" + Guid.NewGuid() + "\"");

        static GameObject Networked<T>(string name, string id) where T : Component
        {
            // The object stays inactive until its id, designator and component are all on it, so
            // the component starts with its scene id in place.
            var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.name = name;
            go.SetActive(false);
            WithId(go, id);
            go.AddComponent<MSNetworkDesignator>();
            go.AddComponent<T>();
            go.SetActive(true);
            return go;
        }

        // ---------------------------------------------------------------- item states over data channels

        [Fact]
        public void ItemStateChangesTravelOnDataChannelsAndTheRoomsChannelsAreApplied()
        {
            GameObject lamp = null;
            Start(() =>
            {
                // The channel name below is built from the start of this id.
                lamp = WithId(GameObject.CreatePrimitive(PrimitiveType.Cube), "0123456789abcdef-lamp");
                KeyAction(KeyCode.T, Toggle(lamp));
                // The networked communicator that carries item states for the room.
                Networked<ICNetworkItemStateCommunicator>("Item Sync", "item-sync");
            });
            var peer = Join();

            Press(KeyCode.T);
            var chan = peer.Next("chan");
            Assert.Equal("item-sync", (string)chan["obj"]);
            // The channel name is T plus the first fifteen characters of the lamp's id: T followed
            // by 0123456789abcde.
            Assert.Equal("T0123456789abcde", (string)chan["ch"]);
            Assert.Contains("0123456789abcdef-lamp", (string)chan["items"][0]);

            // The peer sends a switched-on state on the same object and channel.
            peer.Send(new JsonObject { ["t"] = "chan", ["obj"] = "item-sync", ["ch"] = "T0123456789abcde", ["items"] = new JsonArray(FromOtherUser(new ToggleState(lamp, true))) });
            StepUntil(() => lamp.activeSelf, "the lamp switched on through the channel");

            // A custom object whose definition is blank is dropped; the states after it still apply.
            peer.Send(new JsonObject { ["t"] = "custom", ["sid"] = "blank-1", ["def"] = "" });
            peer.Send(new JsonObject { ["t"] = "chan", ["obj"] = "item-sync", ["ch"] = "T0123456789abcde", ["items"] = new JsonArray(FromOtherUser(new ToggleState(lamp, false))) });
            StepUntil(() => !lamp.activeSelf, "the lamp switched off after a blank custom object");
        }

        // ---------------------------------------------------------------- networked transform ownership

        [Fact]
        public void ANetworkedTransformFollowsTheRoomUntilItTakesControlThenSendsItsOwn()
        {
            GameObject box = null;
            // A networked cube with id box-1 is created in the tour; with a peer in the room, it
            // goes under remote control.
            Start(() => box = Networked<ICNetworkedTransform>("Box", "box-1"));
            var peer = Join();
            var net = box.GetComponent<ICNetworkedTransform>();
            StepUntil(() => net.controlState == ICNetworkedObject.ControlState.Remote, "the box under remote control");

            // In floats for this object the first three values are the scale and the next three
            // the local position, so (2, 2, 2) and (0, 1, 0).
            peer.Send(new JsonObject { ["t"] = "floats", ["obj"] = "box-1", ["v"] = new JsonArray(2f, 2f, 2f, 0f, 1f, 0f) });
            StepUntil(() => box.transform.localScale == new Vector3(2, 2, 2), "the room's scale");
            Assert.Equal(new Vector3(0, 1, 0), box.transform.localPosition);

            // Taking control sends an owner message naming the local user's id, after which local
            // moves are sent.
            net.TakeControl();
            StepUntil(() => net.controlState == ICNetworkedObject.ControlState.Local, "control taken");
            Assert.Equal(MSNetwork.LocalAvatar.UserId, (int)peer.Next("owner", m => (string)m["obj"] == "box-1")["id"]);
            box.transform.localPosition = new Vector3(5, 0, 0);
            // v[3] is the position's x, so moving the box to x = 5 must show up as 5 in that slot.
            peer.Next("floats", m => (string)m["obj"] == "box-1" && (float)m["v"][3] == 5f);
        }

        // ---------------------------------------------------------------- demo networked cube

        [Fact]
        public void TheDemoCubeTakesControlThenSharesItsScaleAndTakesTheRoomsColour()
        {
            GameObject cube = null;
            Start(() => cube = Networked<SimpleNetworkCube>("Network Cube", "cube-1"));
            var peer = Join();
            // The cube logs its control state; False comes first, since nobody here holds it yet.
            StepUntil(() => Log.Contains("LOCAL CONTROL False"), "the cube held by nobody here");

            // O asks for control, and once it is granted KeypadPlus doubles the cube from scale 1
            // to 2, which the room sees as 2 in the first float.
            Press(KeyCode.O);
            StepUntil(() => Log.Contains("LOCAL CONTROL True"), "control of the cube");
            Press(KeyCode.KeypadPlus);
            Assert.Equal(new Vector3(2, 2, 2), cube.transform.localScale);
            peer.Next("floats", m => (float)m["v"][0] == 2f);

            // The colour travels as a Color's text form on the cube's color channel; this one is
            // green.
            peer.Send(new JsonObject { ["t"] = "chan", ["obj"] = "cube-1", ["ch"] = "color", ["items"] = new JsonArray("RGBA(0.000, 1.000, 0.000, 1.000)") });
            StepUntil(() => cube.GetComponent<Renderer>().material.color == Color.green, "the room's colour");
        }

        [Fact]
        public void TheCubesTestObjectCopyCarriesItsSceneIdSoItsDestroyReachesTheRoom()
        {
            Start(() => Make<SimpleNetworkCube>("Network Cube", c =>
            {
                // Spawning by prefab; Y makes the test object and U destroys it.
                c.instantiateMethod = SimpleNetworkCube.InstantiateMethod.PREFAB;
                c.testObjectPrefab = EngineHost.CreatePrefab("Test Object");
                c.instantiateTestObject = KeyCode.Y;
                c.destroyTestObject = KeyCode.U;
            }));
            var peer = Join();

            Press(KeyCode.Y);
            // The spawn's sid must come back unchanged in the destroyed message, which shows the
            // copy kept its scene id.
            string sid = (string)peer.Next("spawn")["sid"];
            EngineHost.Step(60);
            Press(KeyCode.U);
            Assert.Equal(sid, (string)peer.Next("destroyed")["sid"]);
        }

        // ---------------------------------------------------------------- room saves

        [Fact]
        public void SavesGoToTheRoomAndTheRoomsSaveListAndAutoloadReachTheSaver()
        {
            Jalvirel.Widgets.JalvirelConfigurationSaverWidget saver = null;
            Start(() =>
            {
                // The saver UI gets separate roots for local and room save buttons; the room-data
                // client is in the tour scene before the peer joins.
                var ui = Make<ConfigurationSaverUI>("Saver UI", u =>
                {
                    u.loadFileButtonsRoot = new GameObject("Local Saves").transform;
                    u.loadFileButtonsRoot_Online = new GameObject("Room Saves").transform;
                });
                saver = Make<Jalvirel.Widgets.JalvirelConfigurationSaverWidget>("Saver", w => w.saverUI = ui.gameObject);
                new GameObject("Room Data Client").AddComponent<ICRoomDataClient>();
            });
            var peer = Join();
            // With a peer in the room, the saver reports being online.
            Assert.True(saver.IC_Online);

            // Saving online sends the room a saves list that holds the default save name, and the
            // room's list then comes back to the saver.
            saver.SaveFile(true);
            Assert.Contains("Scene Configuration.ims", J.Strings(peer.Next("saves")["names"]));
            StepUntil(() => saver.OnlineSavedConfigurations.Contains("Scene Configuration.ims"), "the room's save list in the saver");

            // An autoload for a named save arrives with data from the saver's own SerializeScene,
            // and the client logs receiving it.
            peer.Send(new JsonObject { ["t"] = "autoload", ["name"] = "Temp~~~Configuration", ["data"] = saver.SerializeScene() });
            StepUntil(() => Log.Contains("Received autoload data for named save: Temp~~~Configuration"), "the room's autoload");
        }

        static class J
        {
            /// <summary>
            /// Reads a JSON array of strings into a list.
            /// </summary>
            public static List<string> Strings(JsonNode n) => n.AsArray().Select(x => (string)x).ToList();
        }

        // ---------------------------------------------------------------- asset-bundle catalogue

        [Fact]
        public void TheCatalogueComesFromTheServerAfterLogin()
        {
            ICAssetBundleManager bundles = null;
            List<AssetBundleAssortment> updated = null;
            Start(() =>
            {
                bundles = new GameObject("Asset Bundles").AddComponent<ICAssetBundleManager>();
                bundles.OnUpdatedAssetBundleAssortments += list => updated = list;
            });

            // The asset-bundle manager raises its update event once the catalogue arrives after
            // login.
            StepUntil(() => updated != null, "the catalogue");
            // These names, manifest and URL come from the catalogue.json the server was built from
            // in Start.
            Assert.Equal(new[] { "Furniture", "Lighting" }, bundles.AssetBundleAssortments.Select(a => a.name));
            Assert.Equal(new[] { "Windows" }, bundles.PlatformManifestNames);
            Assert.Equal("http://127.0.0.1:8080/AssetBundles/chairs", bundles.GetURLFromUniqueID("furniture-chairs"));
            Assert.Equal("lamps", bundles.GetAssetBundleNameFromUniqueID("lighting-lamps"));
        }

        // ---------------------------------------------------------------- room passcode keypad

        static PasscodeEntry Keypad()
        {
            // Built inactive, with a canvas child holding the code and status texts; the code
            // starts empty.
            var go = new GameObject("Passcode Entry");
            go.SetActive(false);
            var canvas = new GameObject("Keypad").AddComponent<Canvas>();
            canvas.transform.SetParent(go.transform, false);
            var keypad = go.AddComponent<PasscodeEntry>();
            keypad.passcode = new GameObject("Code").AddComponent<Text>();
            keypad.passcode.text = "";
            keypad.statusText = new GameObject("Status").AddComponent<Text>();
            keypad.passcode.transform.SetParent(canvas.transform, false);
            keypad.statusText.transform.SetParent(canvas.transform, false);
            go.SetActive(true);
            return keypad;
        }

        static void Enter(PasscodeEntry keypad, string digits)
        {
            // Clears the code, enters each digit as a one-character string, then submits.
            keypad.ResetPasscode();
            foreach (char d in digits) keypad.NumberEntry(d.ToString());
            keypad.SubmitPasscode();
        }

        static void Request(Peer peer, string msg, params string[] args)
        {
            // Sends a request as the peer; each call reuses request id 1 and waits for the next
            // reply without checking its content.
            peer.Send(new JsonObject { ["t"] = "req", ["rid"] = 1, ["msg"] = msg, ["args"] = new JsonArray(args.Select(a => (JsonNode)a).ToArray()) });
            peer.Next("reply");
        }

        [Fact]
        public void ARoomWithAPasscodeShowsTheKeypadAndTheRightCodeFadesIntoTheRoom()
        {
            PasscodeEntry keypad = null;
            Start(() => keypad = Keypad());
            EngineHost.RegisterScene("Vault", () => MainCamera());
            var peer = Join();
            // The peer logs in as admin with 1234 and gives the Vault room the passcode 42.
            Request(peer, "validate_passcode", "1234", "--admin--");
            Request(peer, "modify_passcode", "42", "Vault");
            // Keypad() left its object active; by now it is inactive.
            Assert.False(keypad.gameObject.activeSelf);

            // Asking for a room with a passcode shows the keypad's canvas.
            keypad.PasscodeForRoom("Vault");
            var canvas = keypad.GetComponentInChildren<Canvas>();
            StepUntil(() => canvas.enabled, "the keypad shown");
            // A wrong code is refused with a status message, and the entered code is cleared.
            Enter(keypad, "41123456789");
            StepUntil(() => keypad.statusText.text == "Invalid passcode, please try again", "the wrong code refused");
            Assert.Equal("", keypad.passcode.text);

            // The right code goes to the room as room_passcode, and the room's scene then loads.
            Enter(keypad, "42");
            Assert.Equal("42", (string)peer.Next("room_passcode")["code"]);
            StepUntil(() => SceneManager.GetActiveScene().name == "Vault", "the room loaded");
        }

        [Fact]
        public void ARoomWithoutAPasscodeFadesIntoTheRoomAtOnce()
        {
            PasscodeEntry keypad = null;
            Start(() => keypad = Keypad());
            EngineHost.RegisterScene("Gallery", () => MainCamera());

            // Gallery has no passcode here, so asking for it loads the scene without the keypad.
            keypad.PasscodeForRoom("Gallery");
            StepUntil(() => SceneManager.GetActiveScene().name == "Gallery", "the open room loaded");
        }

        [Fact]
        public void AfterAFailedPasscodeChangeTheAdminCodeStillGivesAdminRights()
        {
            PasscodeEntry keypad = null;
            Start(() => keypad = Keypad());

            // Changing a passcode as a guest fails with a status message.
            keypad.ModifyPasscodeForRoom("Vault");
            Enter(keypad, "42");
            StepUntil(() => keypad.statusText.text == "Passcode modify failed", "the change refused to a guest");

            // The --admin-- room shows the keypad at once, with no frame run before the check, and
            // 1234 gives admin rights and closes the keypad.
            keypad.PasscodeForRoom("--admin--");
            Assert.True(keypad.GetComponentInChildren<Canvas>().enabled);
            Enter(keypad, "1234");
            StepUntil(() => !keypad.gameObject.activeSelf, "the keypad closed");
            Assert.True(Controller.UserIsAdmin());
        }

        [Fact]
        public void TheAdminSetsTheCreatorRoomsPasscodeWithTheTourPanelsButtons()
        {
            Start(Host.TourScene.Build);
            // L opens the tour panel, and thirty frames let it appear before the clicks.
            Press(KeyCode.L);
            EngineHost.Step(30);
            // Admin, 1 2 3 4, Submit; then Set room passcode, Reset, 5 6 7, Submit (the places listed in TourScene.cs).
            foreach (var (x, y) in new[] { (1160, 540), (810, 340), (860, 340), (910, 340), (960, 340), (860, 290) }) ClickAt(x, y);
            // Admin rights must come first, since the second round of clicks sets a passcode,
            // which a guest is refused.
            StepUntil(() => Controller.UserIsAdmin(), "admin rights");
            foreach (var (x, y) in new[] { (960, 740), (960, 290), (1010, 340), (1060, 340), (1110, 340), (860, 290) }) ClickAt(x, y);
            // The log names the new passcode once the room accepts it.
            StepUntil(() => Log.Contains("Passcode modified to 567"), "the creator room's passcode set");
        }

        static void ClickAt(float x, float y)
        {
            // Moves the mouse, then holds the left button for one frame and releases it on the
            // next, so the input module sees a full click.
            EngineHost.SetMousePosition(new Vector3(x, y, 0));
            EngineHost.SetMouseButton(0, true);
            EngineHost.Step();
            EngineHost.SetMouseButton(0, false);
            EngineHost.Step();
        }

        // ---------------------------------------------------------------- tour panel and room toggle

        [Fact]
        public void TheTourKeyShowsThePanelWithNoControllerLoaded()
        {
            // No Start here, so there is no bootstrap and no controller; the dispatcher alone must
            // open the panel on L.
            var panel = new GameObject("Tour Panel");
            Make<TourDispatcher>("Tour Dispatcher", t => { t.tourPanel = panel; t.toggleableLoadSceneButtons = new TourDispatcher.ButtonToSceneMap[0]; });
            Press(KeyCode.L);
            EngineHost.Step(30);
            Assert.True(panel.activeSelf);
        }

        [Fact]
        public void TheTourKeyShowsAndHidesThePanelAndTheRoomToggleReachesTheRoom()
        {
            GameObject panel = null;
            Button roomButton = null;
            TourDispatcher tour = null;
            Start(() =>
            {
                // A plain UI button, mapped in the dispatcher as a load-scene button.
                roomButton = UIButton(null, "Creator room");
                tour = Make<TourDispatcher>("Tour Dispatcher", t =>
                {
                    panel = new GameObject("Tour Panel");
                    panel.transform.SetParent(t.transform);
                    t.tourPanel = panel;
                    t.toggleableLoadSceneButtons = new[] { new TourDispatcher.ButtonToSceneMap { buttonGO = roomButton.gameObject } };
                });
            });
            // In the room, the controller gives the load-scene buttons back.
            Assert.True(roomButton.enabled);
            // The label keeps the button's name, Creator room.
            Assert.Equal("Creator room", roomButton.GetComponentInChildren<Text>().text);

            // The first L doesn't show the panel at once; it shows after thirty frames. An L right
            // after that leaves it shown, and an L sixty frames later hides it at once.
            Press(KeyCode.L);
            Assert.False(panel.activeSelf);
            EngineHost.Step(30);
            Assert.True(panel.activeSelf);
            Press(KeyCode.L);
            Assert.True(panel.activeSelf);
            EngineHost.Step(60);
            Press(KeyCode.L);
            Assert.False(panel.activeSelf);

            var peer = Join();
            // Toggling the room's state sends a room message with open false, and the controller
            // then reports the room closed.
            tour.ToggleCurrentRoomState();
            Assert.False((bool)peer.Next("room")["open"]);
            StepUntil(() => !Controller.GetRoomStatus(), "the room closed");
        }

        // ---------------------------------------------------------------- laser pointer

        [Fact]
        public void TheLaserEndsWhereItsRayHitsAndARemoteLaserDrawsTheEndsItIsGiven()
        {
            // A unit cube centred at (0, 1, 5) in front of the laser at (0, 1, 0): its near face
            // is at z = 4.5, which is where the laser's ray ends.
            GameObject.CreatePrimitive(PrimitiveType.Cube).transform.position = new Vector3(0, 1, 5);
            var laser = Make<LaserPoint>("Laser", l => l.transform.position = new Vector3(0, 1, 0));
            var line = laser.GetComponent<LineRenderer>();
            EngineHost.Step();
            // The end point is both kept in endPoints and drawn as the line's second position.
            Assert.Equal(new Vector3(0, 1, 4.5f), laser.endPoints[1]);
            Assert.Equal(new Vector3(0, 1, 4.5f), line.GetPosition(1));

            // A remote laser draws the end points it is given instead of casting its own ray.
            laser.Remote = true;
            laser.endPoints = new[] { new Vector3(1, 1, 1), new Vector3(2, 2, 2) };
            EngineHost.Step();
            Assert.Equal(new Vector3(2, 2, 2), line.GetPosition(1));
        }

        // ---------------------------------------------------------------- rig selection and headset-off screen

        [Fact]
        public void TheRigFollowsTheDeviceThenTheDesktopSwitchAndTheHeadsetOffScreenFollowTheHeadset()
        {
            // With the Oculus runtime on, the chooser brings up the Oculus rig.
            UnityEngine.VR.VRSettings.LoadDeviceByName("Oculus");
            // With the Oculus device loaded and VR on, the chooser activates the Oculus rig and
            // leaves the other rig off.
            UnityEngine.VR.VRSettings.enabled = true;
            var rift = new GameObject("Rift");
            var vive = new GameObject("Vive");
            rift.SetActive(false);
            vive.SetActive(false);
            Make<PlatformChooser>("Chooser", c =>
            {
                c.OVRCameraRig = rift;
                c.CameraRig = vive;
            });
            Assert.True(rift.activeSelf);
            Assert.False(vive.activeSelf);

            var modules = new GameObject("VR Input");
            modules.SetActive(false);
            var switcher = Make<PlatformSwitcher>("Platform Switcher", p =>
            {
                p.FPC = new GameObject("FPC");
                p.FPC.SetActive(false);
                p.RIFT = rift;
                p.VIVE = vive;
                p.NonVRMenu = new GameObject("Desktop Menu");
                p.NonVRMenu.SetActive(false);
                p.PlatformChooser = new GameObject("Platform Chooser");
                p.standalone = modules.AddComponent<StandaloneInputModule>();
                p.standalone.enabled = false;
                p.VRModule = modules.AddComponent<Jalvirel.VR.JalvirelVirtualButtonInputModule>();
                p.ControllerModule = modules.AddComponent<Jalvirel.VR.JalvirelVRControllerInputModule>();
            });
            var offline = Make<OfflineCanvasController>("Offline", o => o.offlineCanvas = new GameObject("Offline Canvas"));

            // Switching to FPC turns on the desktop player, the desktop menu and the standalone
            // input module, and turns off both rigs, the chooser and the two VR input modules.
            switcher.SwitchToFPC();
            Assert.True(switcher.FPC.activeSelf && switcher.NonVRMenu.activeSelf && switcher.standalone.enabled);
            Assert.False(switcher.RIFT.activeSelf || switcher.VIVE.activeSelf || switcher.PlatformChooser.activeSelf);
            Assert.False(switcher.VRModule.enabled || switcher.ControllerModule.enabled);
            Assert.Equal(PlatformSwitcher.PlatformMode.NonVR, switcher.platformMode);

            // The asserts follow the flag changes with no frame in between: a headset coming on
            // hides the offline canvas and turns VR back on, and the headset going away shows the
            // canvas again.
            UnityEngine.VR.VRSettings.enabled = false;
            OVRManager.isHmdPresent = true;
            Assert.False(offline.offlineCanvas.activeSelf);
            Assert.True(UnityEngine.VR.VRSettings.enabled);
            OVRManager.isHmdPresent = false;
            Assert.True(offline.offlineCanvas.activeSelf);
        }

        // ---------------------------------------------------------------- keyboard station jumps

        [Fact]
        public void StationKeysJumpThePlayerFirstToTheFourthStationThenOnAndBack()
        {
            var player = MainCamera();
            // Five stations along x at 0, 5, 10, 15 and 20, each at z = 10.
            var stations = Enumerable.Range(0, 5).Select(i => new GameObject("Station " + i).transform).ToArray();
            for (int i = 0; i < stations.Length; i++) stations[i].position = new Vector3(5 * i, 0, 10);
            var jumps = Make<ManualStationJumpController>("Stations", j =>
            {
                j.FPC = player.gameObject;
                j.StationTeleportPositions = stations;
                j.NextStation = new[] { KeyCode.PageDown };
                j.PreviousStation = new[] { KeyCode.PageUp };
            });

            // The first PageDown goes to station index 3, the fourth, at (15, 0, 10); PageUp then
            // goes back one to index 2, at (10, 0, 10). Sixty frames after each press let the jump
            // finish.
            Press(KeyCode.PageDown);
            EngineHost.Step(60);
            Assert.Equal(3, jumps.CurrentStation);
            Assert.Equal(new Vector3(15, 0, 10), player.transform.position);
            Press(KeyCode.PageUp);
            EngineHost.Step(60);
            Assert.Equal(new Vector3(10, 0, 10), player.transform.position);
        }

        // ---------------------------------------------------------------- secret key combination

        [Fact]
        public void TheSecretCombinationRunsItsActionOnceASecond()
        {
            var target = new GameObject("Target");
            var runner = Make<JalvirelStandaloneAction>("Secret Action", a =>
            {
                a.runAutomatically = false;
                a.actions = new JalvirelActionCollection { Toggle(target) };
            });
            Make<SecretMenu>("Secret Menu", m => m.action = runner);

            // Ctrl and U alone leave the target as it was; only with F1 held too does the action
            // run.
            EngineHost.SetKey(KeyCode.LeftControl, true);
            EngineHost.SetKey(KeyCode.U, true);
            EngineHost.Step();
            Assert.True(target.activeSelf);
            // Holding all three toggles the target off within 30 frames, and keeping them held
            // toggles it back on within the next 40.
            EngineHost.SetKey(KeyCode.F1, true);
            EngineHost.Step(30);
            Assert.False(target.activeSelf);
            EngineHost.Step(40);
            Assert.True(target.activeSelf);
        }

        // ---------------------------------------------------------------- loading screen

        [Fact]
        public void TheLoadingScreenReplacesTheSceneWithTheCreator()
        {
            EngineHost.RegisterScene("JalvirelCreator", () => new GameObject("Creator"));
            // The loading object loads the creator scene with nothing else started by the test;
            // the progress bar is an Image on the same object.
            Make<LoadSceneAdditive>("Loading", l => l.progressBar = l.gameObject.AddComponent<Image>());

            // Once the creator scene is active, its object exists and the loading object is gone.
            StepUntil(() => SceneManager.GetActiveScene().name == "JalvirelCreator", "the creator scene");
            Assert.NotNull(GameObject.Find("Creator"));
            Assert.Null(GameObject.Find("Loading"));
        }

        [Fact]
        public void TheSecretCombinationTakesOnlyThePresserToTheCreator()
        {
            EngineHost.RegisterScene("JalvirelCreator", () => new GameObject("Creator"));
            Start(Host.TourScene.Build);
            Join(); // another visitor, who stays in the tour
            // Holding Ctrl, U and F1 in the tour takes this user to the creator scene.
            foreach (var key in new[] { KeyCode.LeftControl, KeyCode.U, KeyCode.F1 }) EngineHost.SetKey(key, true);
            StepUntil(() => SceneManager.GetActiveScene().name == "JalvirelCreator", "the creator scene");
            // A visitor joining the tour now gets the room's scene changes: the presser's loading screen is none of them.
            Assert.Empty(new Peer(server, "late", 0, "tour").Joined["scene"].AsArray());
        }

        // ---------------------------------------------------------------- video tour sequence

        static JalvirelActionSequence Sequence(string name, params JalvirelAction[] actions) => Make<JalvirelActionSequence>(name, q =>
        {
            // Each instruction continues at once, so every action of a sequence runs in one go.
            foreach (var a in actions)
                q.actionInstructions.Add(new JalvirelActionSequence.ActionInstruction { action = a, waitType = JalvirelActionSequence.ActionInstruction.WaitBehaviour.ContinueImmediately });
        });

        static Animator Animator(string name, params string[] states)
        {
            var animator = new GameObject(name).AddComponent<Animator>();
            foreach (var st in states) animator.AddState(st, 100);
            return animator;
        }

        [Fact]
        public void TheVideoTourPausesWhenThePlayerLooksAwayAndStopsWhenTheyWalkAway()
        {
            var player = MainCamera();
            var pauseMarker = new GameObject("Pause Marker");
            var outro = new GameObject("Outro");
            outro.SetActive(false);
            // The video animator has a base state, a playing state and a Reset trigger that
            // returns it to the base state.
            var videoAnimator = Animator("Video Animation", "Base State", "Playing");
            videoAnimator.AddParameter("Reset", AnimatorControllerParameterType.Trigger);
            videoAnimator.AddTransition(null, "Base State", "Reset");
            var video = new MovieTexture(60);
            var root = new GameObject("Video Stuff");
            var controller = Make<Briralio.VideoController>("Video Controller", v =>
            {
                v.MainTourAnimationSequence = Animator("Tour Animation", "Waiting at Beginning");
                v.VideoAnimationSequence = videoAnimator;
                // The video sequence toggles A and B and then sets the outro on, which the
                // walk-away check finds active.
                v.VideoActionSequence = Sequence("Video Sequence", Toggle(new GameObject("A")), Toggle(new GameObject("B")),
                    new JalvirelAction(new JalvirelAction.ToggleObject { targetType = JalvirelAction.TargetType.SingleObject, visibilityObject = outro, toggleType = JalvirelAction.ToggleType.SetOn }));
                v.PauseActionSequence = Sequence("Pause Sequence", Toggle(pauseMarker));
                v.Video = video;
                v.VideoStuffRoot = root;
                v.VideoScreen = new GameObject("Screen").transform;
                v.VideoScreen.position = new Vector3(0, 0, 5);
            });
            // The video animation and the video are playing before the first frames run.
            videoAnimator.Play("Playing");
            video.Play();
            EngineHost.Step(2);
            // The pause sequence toggles the pause marker; while the player faces the screen at z
            // = 5 the marker stays active.
            Assert.True(pauseMarker.activeSelf);

            // Turning round to yaw 180 toggles the marker off, turning back toggles it on, and the
            // video is still playing afterwards.
            player.transform.rotation = Quaternion.Euler(0, 180, 0);
            EngineHost.Step(2);
            Assert.False(pauseMarker.activeSelf);
            player.transform.rotation = Quaternion.identity;
            EngineHost.Step(2);
            Assert.True(pauseMarker.activeSelf);
            Assert.True(video.isPlaying);

            // Walking to 20 units behind the start stops the video, resets the animator to its
            // base state and shows the outro within three frames.
            player.transform.position = new Vector3(0, 0, -20);
            EngineHost.Step(3);
            Assert.False(video.isPlaying);
            Assert.True(videoAnimator.GetCurrentAnimatorStateInfo(0).IsName("Base State"));
            Assert.True(outro.activeSelf);

            // V hides the whole video root.
            Press(KeyCode.V);
            Assert.False(root.activeSelf);
        }

        // ---------------------------------------------------------------- localised text

        [Fact]
        public void LocalisedTextShowsTheStringOfTheLanguageAndFollowsALanguageChange()
        {
            // The localisation file is written into streaming assets with English and French
            // strings for the id welcome.
            Directory.CreateDirectory(Application.streamingAssetsPath);
            File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "Localization.json"),
                "{\"English\": {\"welcome\": \"Welcome\"}, \"French\": {\"welcome\": \"Bienvenue\"}}");
            // toUpper makes the shown text uppercase, so WELCOME rather than Welcome.
            var text = Make<FensaBex.Text.SetTextFromLocalization>("Title", t =>
            {
                t.id = "welcome";
                t.toUpper = true;
            }).GetComponent<Text>();
            Assert.Equal("WELCOME", text.text);
            // The language is held on the type, not on this object, so it goes back to English
            // even if the assert fails.
            try
            {
                FensaBex.Localization.Language = "French";
                Assert.Equal("BIENVENUE", text.text);
            }
            finally { FensaBex.Localization.Language = "English"; }
        }

        // ---------------------------------------------------------------- physics raycaster by event mask

        [Fact]
        public void ThePointerRaycastUsesOnlyTheEventMaskAndSortsNearestFirst()
        {
            var cam = MainCamera();
            // A culling mask of 0 hides every object from the camera, so any hit shows that only
            // the raycaster's event mask decides what is hit.
            cam.cullingMask = 0;
            var far = GameObject.CreatePrimitive(PrimitiveType.Cube);
            far.transform.position = new Vector3(0, 0, 6);
            var near = GameObject.CreatePrimitive(PrimitiveType.Cube);
            near.transform.position = new Vector3(0, 0, 3);
            var masked = GameObject.CreatePrimitive(PrimitiveType.Cube);
            masked.transform.position = new Vector3(0, 0, 1.5f);
            // Layer 8 is left out of the event mask, so the nearest cube is not hit.
            masked.layer = 8;
            var es = new GameObject("EventSystem").AddComponent<EventSystem>();
            cam.gameObject.AddComponent<UnityEngine.EventSystems.PhysicsRaycasterMod>().eventMask = ~(1 << 8);
            EngineHost.Step();

            var results = new List<RaycastResult>();
            es.RaycastAll(new PointerEventData(es) { position = new Vector2(Screen.width / 2f, Screen.height / 2f) }, results);
            // The ray from the screen's centre runs along +z; the two cubes on the event mask come
            // back nearest first, and the near cube's hit is its face at z = 2.5 (centre 3,
            // half-size 0.5).
            Assert.Equal(new[] { near, far }, results.Select(r => r.gameObject));
            Assert.Equal(new Vector3(0, 0, 2.5f), results[0].worldPosition);
        }

        // ---------------------------------------------------------------- asset store

        [Fact]
        public void TheStoreListsTheServersPacksAndConfirmingOneAcquiresIt()
        {
            Transform content = null;
            AssetWidgetUIConfirmPanel confirm = null;
            Start(() =>
            {
                new GameObject("Asset Bundles").AddComponent<ICAssetBundleManager>();
                new GameObject("Assets Widget").AddComponent<Jalvirel.VR.Tools.JalvirelAssetsWidget>();
                confirm = Make<AssetWidgetUIConfirmPanel>("Confirm Panel", c =>
                {
                    c.packName = new GameObject("Name").AddComponent<Text>();
                    c.price = new GameObject("Price").AddComponent<Text>();
                    c.notes = new GameObject("Notes").AddComponent<Text>();
                    c.confirmButton = UIButton(c.transform, "Confirm");
                });
                var item = EngineHost.CreatePrefab("Pack Item").AddComponent<AssetWidgetStoreBundlePackItem>();
                item.packName_Text = item.gameObject.AddComponent<Text>();
                item.packAmount_Text = new GameObject("Amount").AddComponent<Text>();
                item.price_Text = new GameObject("Price").AddComponent<Text>();
                item.packAmount_Text.transform.SetParent(item.transform);
                item.price_Text.transform.SetParent(item.transform);
                item.aquirePack_Button = UIButton(item.transform, "Get");
                content = new GameObject("Content").transform;
                var storeGo = new GameObject("Store Panel");
                var store = storeGo.AddComponent<AssetWidgetStorePanel>();
                store.ScrollViewContentRoot = content;
                store.AssetStoreBundlePackItem_Prefab = item.gameObject;
                store.ConfirmPanel = confirm;
                // The store panel is reached through the widget UI's Store_Panel field.
                Make<JalvirelAssetsWidgetUI>("Assets Widget UI", u => u.Store_Panel = storeGo.AddComponent<RectTransform>());
            });
            // The store makes one item per pack the server lists: three here.
            StepUntil(() => content.childCount == 3, "the store items");
            var items = content.GetComponentsInChildren<AssetWidgetStoreBundlePackItem>();
            Assert.Equal(new[] { "Standard", "Furniture", "Lighting" }, items.Select(i => i.packName_Text.text));
            var lighting = items[2];
            Assert.Equal("1 Assets", lighting.packAmount_Text.text);

            // Acquiring opens the confirm panel named for the pack; confirming stores Aquired
            // under the pack's name in PlayerPrefs and hides the panel.
            lighting.aquirePack_Button.onClick.Invoke();
            Assert.Equal("Lighting", confirm.packName.text);
            confirm.confirmButton.onClick.Invoke();
            Assert.Equal("Aquired", PlayerPrefs.GetString("Lighting"));
            Assert.False(confirm.gameObject.activeSelf);
        }

        // ---------------------------------------------------------------- line helpers and the networked-line test

        [Fact]
        public void TheLineKeysCreateAndDeleteRoomLinesAndTheTrackerPinsItsLine()
        {
            Start(() => new GameObject("Lines Example").AddComponent<LinesExample>());
            var peer = Join();

            Press(KeyCode.Period);
            var line = peer.Next("line");
            Assert.Equal("Test Line 0", (string)line["name"]);
            Assert.Equal(10, line["pts"].AsArray().Count);
            StepUntil(() => Log.Contains("Line added (" + (int)line["id"] + "): Test Line 0"), "the line confirmed");
            // Comma deletes it, and the room gets a line message without points.
            Press(KeyCode.Comma);
            Assert.Null(peer.Next("line")["pts"]);
            StepUntil(() => Log.Contains("Line deleted (" + (int)line["id"] + ")"), "the deletion confirmed");

            var start = new GameObject("Start").transform;
            var end = new GameObject("End").transform;
            start.position = new Vector3(1, 0, 0);
            end.position = new Vector3(0, 2, 0);
            // The tracker draws from start to end: its second position is the end point, (0, 2,
            // 0), and it draws in local space.
            var tracker = Make<LineRendererTracker>("Tracker", t =>
            {
                t.startPoint = start;
                t.endPoint = end;
                t.gameObject.AddComponent<LineRenderer>();
            });
            EngineHost.Step();
            var lr = tracker.GetComponent<LineRenderer>();
            Assert.Equal(new Vector3(0, 2, 0), lr.GetPosition(1));
            Assert.False(lr.useWorldSpace);
        }

        // ---------------------------------------------------------------- UI button to MS button-action bridge

        [Fact]
        public void AClickedBridgeButtonHidesItsMenuUntilThePanelCloses()
        {
            // The menu is built inactive with its canvas, raycaster, expanded root and a button
            // that carries the UI button and the bridge.
            var menuGo = new GameObject("Menu");
            menuGo.SetActive(false);
            menuGo.AddComponent<Canvas>();
            menuGo.AddComponent<GraphicRaycaster>();
            var menu = menuGo.AddComponent<JalvirelMenu>();
            menu.expandedUIRoot = new GameObject("Expanded");
            menu.expandedUIRoot.transform.SetParent(menuGo.transform);
            var button = new GameObject("Config Button");
            button.transform.SetParent(menuGo.transform);
            button.AddComponent<Image>();
            button.AddComponent<JalvirelUIButton>();
            var bridge = button.AddComponent<JalvirelButtonBridge>();
            menuGo.SetActive(true);
            EngineHost.Step();
            // The event system is made after the menu's first frame; the pointer event needs it
            // only to exist.
            var es = new GameObject("EventSystem").AddComponent<EventSystem>();

            // Clicking the bridge button hides the whole menu; the bridge's DestroyGameObject
            // brings it back with its expanded root shown.
            ExecuteEvents.Execute(button, new PointerEventData(es), ExecuteEvents.pointerClickHandler);
            Assert.False(menuGo.activeSelf);
            bridge.DestroyGameObject(null);
            Assert.True(menuGo.activeSelf);
            Assert.True(menu.expandedUIRoot.activeSelf);
        }
    }
}
