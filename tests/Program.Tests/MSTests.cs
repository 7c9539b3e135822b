// Area 1, the shared-tour client: ms J1-J24, top J1, J21, J22. As the host does it: a bootstrap scene with MSBootstrap,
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
    public class MSTests : EngineTest
    {
        const string Boot = "Boot", Tour = "Tour";
        RoomServer server;
        readonly List<Peer> peers = new List<Peer>();

        static Func<string> logNow;

        public MSTests()
        {
            ResetStatics();
            logNow = () => Log;
        }

        public override void Dispose()
        {
            foreach (var p in peers) p.Client.Disconnect();
            server?.Stop();
            base.Dispose();
            ResetStatics();
            GamePad.ResetState();
            OVRManager.isHmdPresent = false;
            Environment.SetEnvironmentVariable("MS_SERVER", null);
        }

        /// <summary>The static hooks the controller and the program keep between scenes, as a fresh run has them.</summary>
        static void ResetStatics()
        {
            foreach (var t in new[] { typeof(MSNetwork), typeof(MSNetworkDesignator), typeof(TourDispatcher), typeof(MSClientConfiguration), typeof(MSBootstrap), typeof(RoomData) })
                foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsLiteral) continue;
                    var v = f.GetValue(null);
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
            string plugins = Path.Combine(DataPath, "Jalvirel", "Jalvirel Collaborative", "Plugins");
            Directory.CreateDirectory(plugins);
            string built = typeof(MSTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "MSPluginDir").Value;
            foreach (var ext in new[] { ".bytes", ".pdb" })
                File.Copy(Path.Combine(built, "MS_ClassLibrary" + ext), Path.Combine(plugins, "MS_ClassLibrary" + ext));

            EngineHost.RegisterScene(Tour, () => { MainCamera(); tour?.Invoke(); });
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
                setup?.Invoke(boot);
                root.SetActive(true);
            });
            SceneManager.LoadScene(Boot);
            StepUntil(() => SceneManager.GetActiveScene().name == Tour && MSNetwork.avatarList != null, "in the tour's room");
            EngineHost.Step(2);
        }

        static Camera MainCamera()
        {
            var go = new GameObject("Main Camera");
            go.tag = "MainCamera";
            return go.AddComponent<Camera>();
        }

        static MSControllerInterface Controller => MSNetwork.ControllerInterface;

        /// <summary>Runs frames (the controller's network I/O is on its own threads) until the condition holds.</summary>
        static void StepUntil(Func<bool> done, string what, int ms = 5000)
        {
            var until = DateTime.UtcNow.AddMilliseconds(ms);
            while (!done() && DateTime.UtcNow < until)
            {
                EngineHost.Step();
                Thread.Sleep(1);
            }
            Assert.True(done(), "not reached: " + what + "\n" + logNow());
        }

        static void Press(KeyCode key)
        {
            EngineHost.SetKey(key, true);
            EngineHost.Step();
            EngineHost.SetKey(key, false);
            EngineHost.Step();
        }

        static T Make<T>(string name, Action<T> set = null, Transform parent = null) where T : Component
        {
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
            go.AddComponent<UniqueId>().Setup(id);
            return go;
        }

        static JalvirelStandaloneAction KeyAction(KeyCode key, JalvirelAction action) => Make<JalvirelStandaloneAction>(key + " action", s =>
        {
            s.runAutomatically = false;
            s.activationType = JalvirelStandaloneAction.ActivationType.KeyCode;
            s.activationKeycode = key;
            s.actions = new JalvirelActionCollection { action };
        });

        static JalvirelAction Toggle(GameObject target) =>
            new JalvirelAction(new JalvirelAction.ToggleObject { targetType = JalvirelAction.TargetType.SingleObject, visibilityObject = target });

        static Button UIButton(Transform parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.AddComponent<Image>();
            new GameObject("Label").AddComponent<Text>().transform.SetParent(go.transform, false);
            go.GetComponentInChildren<Text>().text = name;
            return go.AddComponent<Button>();
        }

        /// <summary>Another user of the room: a client of the room server.</summary>
        sealed class Peer
        {
            public RoomServer.Client Client;
            public int Id;
            readonly ConcurrentQueue<JsonObject> inbox = new ConcurrentQueue<JsonObject>();

            public Peer(RoomServer server, string name, ulong oculus, string room)
            {
                Client = server.Connect(line => inbox.Enqueue(JsonNode.Parse(line).AsObject()));
                Send(new JsonObject { ["t"] = "hello", ["name"] = name, ["oculus"] = oculus });
                Id = (int)Next("welcome")["id"];
                Send(new JsonObject { ["t"] = "join", ["room"] = room, ["scene"] = Tour });
                Next("joined");
            }

            public void Send(JsonObject m) => Client.Receive(m.ToJsonString());

            /// <summary>The next message of this type (others are passed over), running frames meanwhile.</summary>
            public JsonObject Next(string type, Func<JsonObject, bool> match = null)
            {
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
            var p = new Peer(server, name, oculus, room);
            peers.Add(p);
            StepUntil(() => MSNetwork.avatarList?.Count == peers.Count + 1, "the peer in the avatar list");
            return p;
        }

        // ---------------------------------------------------------------- ms J1 bootstrap and loading the controller

        [Fact]
        public void BootstrapLoadsTheControllerFromThePluginFileAndGoesToTheSceneAfterLogin()
        {
            Start();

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
        public void BootstrapWithAnUnregisteredSceneAfterLoginStopsBeforeLoadingTheController()
        {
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
            EngineHost.Step(30);

            Assert.Contains("MSBootstrap configuration is invalid", Log);
            Assert.Null(MSBootstrap.instance);
            Assert.Null(Controller);
        }

        // ---------------------------------------------------------------- ms J2 input source for the controller

        [Fact]
        public void GamepadButtonsReachTheControllerAndTheMenuButtonGoesToHudModeOnAFlatScreen()
        {
            JalvirelSceneButton toggle = null;
            Start(() =>
            {
                var menu = new GameObject("Jalvirel Menu");
                toggle = SceneButton("Toggle Button", menu.transform);
            }, online: false);

            Assert.True(toggle.IsHUD);
            int colour = MSNetwork.LocalAvatar.ColorIndex;
            // The pad's B button is the A request, which the controller takes as the next avatar colour.
            GamePad.SetState(PlayerIndex.One, new GamePadState { Buttons = new GamePadButtons { B = XInputDotNetPure.ButtonState.Pressed } });
            EngineHost.Step(2);
            Assert.True(Controller.GetInputButton(Buttons.IncAvatarColor));
            Assert.Equal(colour + 1, MSNetwork.LocalAvatar.ColorIndex);
        }

        // ---------------------------------------------------------------- ms J3 scene-state sync and the scene_exit hook

        [Fact]
        public void JalvirelSceneChangesGoToTheRoomAndTheRoomsComeBack()
        {
            GameObject lamp = null;
            Start(() =>
            {
                lamp = WithId(GameObject.CreatePrimitive(PrimitiveType.Cube), "tour-lamp");
                KeyAction(KeyCode.T, Toggle(lamp));
            });
            var peer = Join();

            Press(KeyCode.T);
            Assert.False(lamp.activeSelf);
            string data = (string)peer.Next("scene")["data"];
            Assert.Contains("tour-lamp", data);

            // The other user switches the lamp on again.
            string on = new StateContainer(new ToggleState(lamp, true)).Serialize();
            on = Regex.Replace(on, "\"sender\":\"[^\"]*\"", "\"sender\":\"" + Guid.NewGuid() + "\"");
            peer.Send(new JsonObject { ["t"] = "scene", ["id"] = "tour-lamp", ["data"] = on });
            StepUntil(() => lamp.activeSelf, "the lamp switched on by the room");
        }

        [Fact]
        public void SceneButtonsThatLoadAScenePutTheSceneExitCallOnTheTourDispatcher()
        {
            JalvirelSceneButton button = null;
            Start(() =>
            {
                Make<TourDispatcher>("Tour Dispatcher", t => t.toggleableLoadSceneButtons = new TourDispatcher.ButtonToSceneMap[0]);
                button = SceneButton("Scene Button", null, new JalvirelAction(new JalvirelAction.JumpToTarget
                {
                    jumpType = JalvirelAction.JumpToTarget.JumpType.LoadScene, sceneNameTarget = "Nowhere",
                }));
            }, online: false);

            var exit = button.actionCollection.Last();
            Assert.True(exit.IsType<JalvirelAction.CallMethod>());
            exit.PerformAction();
            Assert.Contains("tour scene exit", Log);
        }

        // ---------------------------------------------------------------- ms J4 fade relay and fade-then-load

        [Fact]
        public void TheBridgeFadesThenLoadsTheSceneAndTheRoomFollows()
        {
            Start();
            EngineHost.RegisterScene("Gallery", () => MainCamera());

            GameObject.Find("MSBridge").SendMessage("FadeAndLoadScene", "Gallery");
            EngineHost.Step(30);
            Assert.True(JalvirelScreenFadeManager.isFading);
            Assert.Equal(Tour, SceneManager.GetActiveScene().name);
            StepUntil(() => SceneManager.GetActiveScene().name == "Gallery", "the scene loaded after the fade");
            var peer = Join(room: "Gallery");
            Assert.Equal("peer", MSNetwork.avatarList.Last().UserName);
        }

        // ---------------------------------------------------------------- ms J5 networked objects

        [Fact]
        public void NetworkInstantiateKeepsTheSceneIdAndTheRoomsSpawnsAppearHere()
        {
            Start();
            var prefab = EngineHost.CreatePrefab("Ball");
            prefab.AddComponent<MSNetworkDesignator>();
            MSNetwork.RegisterPrefab(prefab, "Ball");
            var peer = Join();

            var ball = MSNetwork.Instantiate("Ball", new Vector3(1, 2, 3), Quaternion.identity, "ball-1");
            Assert.Equal("ball-1", ball.sceneId);
            Assert.Equal(new Vector3(1, 2, 3), ball.transform.position);
            Assert.Equal("ball-1", (string)peer.Next("spawn")["sid"]);

            peer.Send(new JsonObject { ["t"] = "spawn", ["alias"] = "Ball", ["sid"] = "ball-2", ["pos"] = new JsonArray(4f, 0f, 0f), ["rot"] = new JsonArray(0f, 0f, 0f, 1f) });
            StepUntil(() => MSNetworkDesignator.activeDesignators.Any(d => d.sceneId == "ball-2"), "the room's ball");
            Assert.Equal(new Vector3(4, 0, 0), MSNetworkDesignator.activeDesignators.First(d => d.sceneId == "ball-2").transform.position);
        }

        // ---------------------------------------------------------------- ms J6 networked lines

        [Fact]
        public void LinesOfTheRoomReachTheLineListenerAndDeletesComeBackWithoutPoints()
        {
            Start();
            var got = new List<(int id, string name, Vector3[] points)>();
            MSNetwork.RegisterForLineUpdates((id, name, points, color) => got.Add((id, name, points)));
            var peer = Join();

            peer.Send(new JsonObject { ["t"] = "line_add", ["name"] = "Path", ["pts"] = new JsonArray(new JsonArray(0f, 0f, 0f), new JsonArray(0f, 1f, 0f)), ["color"] = new JsonArray(1f, 0f, 0f, 1f) });
            StepUntil(() => got.Count == 1, "the peer's line");
            Assert.Equal("Path", got[0].name);
            Assert.Equal(new Vector3(0, 1, 0), got[0].points[1]);

            Assert.True(MSNetwork.DeleteLineByName("Path"));
            StepUntil(() => got.Count == 2, "the deletion");
            Assert.Equal(got[0].id, got[1].id);
            Assert.Null(got[1].points);
        }

        // ---------------------------------------------------------------- ms J7 avatar selection, mic, avatar list

        [Fact]
        public void AvatarKeysAndMicChangesReachTheOtherUser()
        {
            Start(() => new GameObject("Avatar Selector").AddComponent<AvatarTestSelector>(), setup: boot =>
            {
                var stub = EngineHost.CreatePrefab("Scene Controller").AddComponent<MSSceneControllerStub>();
                stub.avatarPrefabs = new[] { new GameObject("Body 0"), new GameObject("Body 1"), new GameObject("Body 2") };
                boot.sceneControllerPrefab = stub;
            });
            var peer = Join("Ann");
            Assert.Contains(MSNetwork.avatarList, a => a.UserName == "Ann" && !a.IsLocal);

            Press(KeyCode.Keypad4);
            Assert.Equal(2, (int)peer.Next("user", m => (int)m["user"]["model"] != 0)["user"]["model"]);

            bool? micOn = null;
            MSNetwork.SetMicStatus(MSNetwork.DesiredMicStatus.Muted, on => micOn = on);
            StepUntil(() => micOn == false, "the mic reported off");
            Assert.True((bool)peer.Next("user", m => (bool)m["user"]["muted"])["user"]["muted"]);
        }

        // ---------------------------------------------------------------- ms J8 Oculus avatar packets

        [Fact]
        public void LocalAvatarPacketsGoToTheRoomAndTheRoomsPacketsDriveTheRemoteAvatar()
        {
            OvrAvatar local = null;
            OVRManager.isHmdPresent = true;
            Start(setup: boot =>
            {
                // The local avatar stays with the controller's object from scene to scene.
                local = Make<OvrAvatar>("Local Avatar", null, boot.transform);
                local.gameObject.AddComponent<OvrAvatarLocalDriver>();
                boot.gameObject.AddComponent<MSOVRAvatarLocal>().forceOVRAvatar = true;
                var bridge = EngineHost.CreatePrefab("Remote Avatar Bridge");
                bridge.SetActive(false);
                var driver = EngineHost.CreatePrefab("Remote Avatar");
                driver.AddComponent<OvrAvatar>();
                bridge.AddComponent<MSOVRAvatarBridge>().remoteAvatarPrefab = driver.AddComponent<OvrAvatarRemoteDriver>();
                boot.remoteOVRAvatarPrefab = bridge.GetComponent<MSOVRAvatarBridge>();
            });
            var peer = Join("Ann", oculus: 77);

            local.transform.position = new Vector3(1, 0, 0);
            local.RecordPacket();
            Assert.Single(MSNetwork.ovrPacketBuffer);
            // The avatar records a packet each frame; the peer gets them with the new position.
            peer.Next("ovr", m => OvrAvatarPacket.Read(new MemoryStream(Convert.FromBase64String((string)m["data"]), 4, 88)).RootPosition == new Vector3(1, 0, 0));

            var remote = UnityEngine.Object.FindObjectsOfType<OvrAvatarRemoteDriver>().Single();
            Assert.Equal(77ul, remote.GetComponent<OvrAvatar>().oculusUserID);
            var packet = new MemoryStream();
            packet.Write(BitConverter.GetBytes(5));
            new OvrAvatarPacket { RootPosition = new Vector3(0, 0, 9) }.Write(packet);
            peer.Send(new JsonObject { ["t"] = "ovr", ["data"] = Convert.ToBase64String(packet.ToArray()), ["oculus"] = 77 });
            StepUntil(() => remote.LastAppliedSequence == 5, "the peer's packet applied");
            Assert.Equal(new Vector3(0, 0, 9), remote.transform.position);
        }
    }
}
