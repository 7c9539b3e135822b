// Stand-in for the collaboration controller plugin (JalvirelCollaborative.MSController, which MSClientConfiguration loads from MS_ClassLibrary.bytes).
//
// Settings (environment variables):
//   MS_SERVER      the room server (stubs/MSServer): "127.0.0.1:7350", "localhost:7350" or just "7350"; "off" never connects.
//                  Default 127.0.0.1:7350. Only 127.0.0.1 is ever contacted: another host name is refused with a warning.
//   MS_USER        the user name the others see (default: the login name).
//   MS_ADMIN_CODE  the admin passcode of the offline room (the server reads the same variable; default 1234).
// With no server the controller logs once that it is offline and serves itself from an in-process room (the server's
// own RoomServer code, with this one client): IsOnline and IsAuthenticated stay false and the program runs on.
// Network I/O runs on background threads; what arrives is queued and handled on the main thread in Update.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;
using MS_Interfaces;
using MSServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static MS_Interfaces.MSInterfaceTypes;

namespace JalvirelCollaborative
{
    public partial class MSController : MonoBehaviour, MSControllerInterface
    {
        readonly ConcurrentQueue<JsonObject> inbox = new ConcurrentQueue<JsonObject>();
        readonly List<string> pendingOut = new List<string>();   // sent before the connection attempt was decided
        Link link;
        volatile TcpLink connectedLink;
        bool tcp, offlineLogged;
        string address = "127.0.0.1:" + RoomServer.DefaultPort;
        int myId, lastRid;
        readonly Dictionary<int, Action<string[]>> replies = new Dictionary<int, Action<string[]>>();

        // What MSBootstrap hands over.
        StringDelegate remoteSceneChanged;
        InputAxisDelegate axisDelegate;
        InputButtonDelegate buttonDelegate;
        VoidDelegate recenterDelegate, twoDDelegate;
        string customerId = "";
        VoiceMode voiceMode;
        MSSceneControllerStub sceneController;
        GameObject ovrRemotePrefab, vrCameraPrefab;
        ulong myOculusId;
        bool vrEnabled, vrWarning, forceOvrAvatar, dashboardActive, fading;
        Transform leftHand, rightHand;

        // Scenes and rooms.
        readonly Dictionary<string, string> chatrooms = new Dictionary<string, string>();   // scene name -> chatroom
        string currentScene, currentRoom, jumpScene;
        bool jumpPending, sceneDirty, inRoom, roomOpen = true, need2D;
        int ignoreDestroysUntilFrame = -1;
        NetRoomData roomData;

        public AssetBundle AssetsBundle { get; set; }
        public bool IsOnline => tcp && myId != 0;
        public bool IsAuthenticated => IsOnline;
        public bool RoomScale { get; set; }
        bool useVRControllers;
        public bool UseVRControllers
        {
            get { return useVRControllers; }
            set { useVRControllers = value; TourDispatcher.attachToHandController = value; }
        }

        void Awake()
        {
            MSNetwork.ControllerInterface = this;
            TourDispatcher.SetController(this);
            RoomData.Instance = roomData = new NetRoomData(this);
            DontDestroyOnLoad(gameObject);
            ReadSceneDefinitions();
            SetupObjectHooks();
            SetupAvatars();
            SceneManager.activeSceneChanged += OnActiveSceneChanged;
            StartConnecting();
        }

        void OnDestroy()
        {
            SceneManager.activeSceneChanged -= OnActiveSceneChanged;
            link?.Close();
            connectedLink?.Close();
            if (MSNetwork.ControllerInterface == (MSControllerInterface)this) MSNetwork.ControllerInterface = null;
            if (TourDispatcher.controller == (MSControllerInterface)this) TourDispatcher.controller = null;
            if (RoomData.Instance == roomData) RoomData.Instance = null;
            ClearObjectHooks();
        }

        void OnApplicationQuit()
        {
            link?.Close();
        }

        // ---------------------------------------------------------------- connection

        void StartConnecting()
        {
            string setting = Environment.GetEnvironmentVariable("MS_SERVER")?.Trim();
            if (setting == "off" || setting == "none" || setting == "offline")
            {
                address = "(off)";
                inbox.Enqueue(new JsonObject { ["t"] = "_offline" });
                return;
            }
            int port = RoomServer.PortOf(setting);
            string host = setting != null && setting.Contains(':') ? setting.Substring(0, setting.LastIndexOf(':')).Trim() : "";
            if (host != "" && host != "127.0.0.1" && host != "localhost")
                Debug.LogWarning("MSController: MS_SERVER names " + host + "; only 127.0.0.1 is contacted");
            address = "127.0.0.1:" + port;
            new Thread(() =>
            {
                var client = new TcpClient();
                try
                {
                    if (client.ConnectAsync(IPAddress.Loopback, port).Wait(2000))
                    {
                        client.NoDelay = true;
                        var l = new TcpLink(client, inbox);
                        connectedLink = l;
                        inbox.Enqueue(new JsonObject { ["t"] = "_connected" });
                        l.Begin();
                        return;
                    }
                }
                catch (Exception) { }
                client.Dispose();
                inbox.Enqueue(new JsonObject { ["t"] = "_offline" });
            }) { IsBackground = true, Name = "MSController connect" }.Start();
        }

        void GoOffline(string why)
        {
            if (!offlineLogged)
            {
                offlineLogged = true;
                Debug.LogWarning("MSController: " + why + "; running offline (MS_SERVER sets the room server address)");
            }
            link = new LocalLink(inbox);
            tcp = false;
            Hello();
        }

        /// <summary>First message on a new link: who we are, then the room of the current scene, then what waited.</summary>
        void Hello()
        {
            myId = 0;
            inRoom = false;
            string name = Environment.GetEnvironmentVariable("MS_USER");
            if (string.IsNullOrEmpty(name)) name = Environment.UserName;
            localAvatar.UserName = name;
            link.Send(Msg("hello", ("name", name), ("customer", customerId), ("oculus", myOculusId)).ToJsonString(RoomServer.JsonOptions));
            if (currentRoom != null) SendJoin();
            foreach (var line in pendingOut) link.Send(line);
            pendingOut.Clear();
        }

        internal void Send(JsonObject m)
        {
            string line = m.ToJsonString(RoomServer.JsonOptions);
            if (link == null) pendingOut.Add(line);
            else link.Send(line);
        }

        internal void Request(string msg, string[] args, Action<string[]> onReply)
        {
            int rid = ++lastRid;
            if (onReply != null) replies[rid] = onReply;
            Send(Msg("req", ("rid", rid), ("msg", msg), ("args", new JsonArray((args ?? new string[0]).Select(s => (JsonNode)s).ToArray()))));
        }

        void SendJoin()
        {
            inRoom = false;
            MSNetwork.avatarList = null;   // set again from the room's users
            Send(Msg("join", ("room", currentRoom), ("scene", currentScene)));
        }

        internal void SendUser()
        {
            Send(Msg("user", ("name", localAvatar.UserName), ("model", localAvatar.ModelIndex), ("color", localAvatar.ColorIndex),
                ("finish", localAvatar.FinishIndex), ("muted", localAvatar.Muted), ("oculus", myOculusId)));
        }

        // ---------------------------------------------------------------- frame

        void Update()
        {
            while (inbox.TryDequeue(out var m)) Handle(m);

            if (jumpPending && link != null && myId != 0)
            {
                jumpPending = false;
                LoadJumpScene();
            }
            if (sceneDirty)
            {
                sceneDirty = false;
                SceneChanged();
            }
            if (need2D && twoDDelegate != null)
            {
                need2D = false;
                Safe(() => twoDDelegate(), "2D mode");
            }
            SyncObjects();
            PollInput();
            Walk();
            ButtonActionsUpdate();
            DeliverAvatarOptions();
            roomData.Deliver();
        }

        void Handle(JsonObject m)
        {
            string t = J.S(m, "t");
            switch (t)
            {
                case "_connected":
                    link = connectedLink;
                    tcp = true;
                    Debug.Log("MSController: connected to the room server at " + address);
                    Hello();
                    break;
                case "_offline":
                    GoOffline(address == "(off)" ? "MS_SERVER is off" : "no room server at " + address);
                    break;
                case "_closed":
                    if (!tcp) break;
                    link.Close();
                    offlineLogged = false;
                    ForgetRoom();
                    GoOffline("the connection to the room server at " + address + " was lost");
                    break;
                case "welcome":
                    myId = J.I(m, "id");
                    localAvatar.UserId = myId;
                    break;
                case "joined":
                    Joined(m);
                    break;
                case "user":
                    UserUpdate(m["user"] as JsonObject);
                    break;
                case "left":
                    UserLeft(J.I(m, "id"));
                    break;
                case "reply":
                    if (replies.Remove(J.I(m, "rid"), out var cb))
                    {
                        var args = (m["args"] as JsonArray ?? new JsonArray()).Select(n => n == null ? null : J.S(n)).ToArray();
                        Safe(() => cb(args), "reply");
                    }
                    break;
                case "scene":
                    Safe(() => remoteSceneChanged?.Invoke(J.S(m, "data")), "remote scene change");
                    break;
                case "room":
                    roomOpen = J.B(m, "open");
                    break;
                case "room_passcode":
                    Debug.Log("MSController: user " + J.I(m, "from") + " entered the room with passcode " + J.S(m, "code"));
                    break;
                case "kicked":
                    Debug.LogWarning("MSController: removed from the room by " + J.S(m, "by"));
                    ForgetRoom();
                    break;
                case "saves":
                    roomData.SetNames(J.Strings(m["names"]));
                    break;
                case "autoload":
                    roomData.SetAutoload(J.S(m, "name"), J.S(m, "data"));
                    break;
                default:
                    HandleObjectMessage(t, m);
                    break;
            }
        }

        void Joined(JsonObject m)
        {
            inRoom = true;
            roomOpen = J.B(m, "open");
            Debug.Log("MSController: in room '" + J.S(m, "room") + "'" + (IsOnline ? "" : " (offline)"));
            remoteAvatars.Clear();
            foreach (var u in (m["users"] as JsonArray ?? new JsonArray()).OfType<JsonObject>()) UserUpdate(u);
            MSNetwork.avatarList = avatars;
            RebuildAvatarList();
            JoinedObjects(m);
            // The changes made in the room before this user came, taken as the others' changes are.
            foreach (var data in J.Strings(m["scene"])) Safe(() => remoteSceneChanged?.Invoke(data), "remote scene change");
            roomData.SetNames(J.Strings(m["saves"]));
            if (m["autoload"] is JsonObject a) roomData.SetAutoload(J.S(a, "name"), J.S(a, "data"));
            SendUser();
            PrepareTourDispatchers();
            PrepareButtonActions(null, null);
        }

        void ForgetRoom()
        {
            inRoom = false;
            owners.Clear();
            remoteAvatars.Clear();
            RebuildAvatarList();
        }

        internal static void Safe(Action a, string what)
        {
            try { a(); }
            catch (Exception e) { Debug.LogError("MSController: " + what + " failed: " + e); }
        }

        internal static JsonObject Msg(string t, params (string key, JsonNode value)[] fields)
        {
            var m = new JsonObject { ["t"] = t };
            foreach (var f in fields) m[f.key] = f.value;
            return m;
        }

        // ---------------------------------------------------------------- scenes

        void ReadSceneDefinitions()
        {
            foreach (var d in MSClientConfiguration.sceneDefinitions ?? new MSSceneConfiguration[0])
                if ((object)d != null && d.sceneName != null) chatrooms[d.sceneName] = d.chatroomName;
        }

        string RoomFor(string scene)
        {
            if (scene == null) return null;
            return chatrooms.TryGetValue(scene, out var room) && !string.IsNullOrEmpty(room) ? room : scene;
        }

        void OnActiveSceneChanged(Scene previous, Scene next)
        {
            if (!string.IsNullOrEmpty(next.name)) currentScene = next.name;
            sceneDirty = true;
        }

        void OnLevelWasLoaded(int level)
        {
            sceneDirty = true;
        }

        void LoadJumpScene()
        {
            if (jumpScene == null) return;
            if (jumpScene == currentScene) return;
            if (!Application.CanStreamedLevelBeLoaded(jumpScene))
            {
                Debug.LogError("MSController: the scene to load after login, '" + jumpScene + "', is not registered");
                return;
            }
            Debug.Log("MSController: logged in, loading '" + jumpScene + "'");
            SceneManager.LoadScene(jumpScene);   // the room follows with activeSceneChanged / OnLevelWasLoaded
        }

        /// <summary>A new scene: objects of the old one are gone, join the room of the new one.</summary>
        void SceneChanged()
        {
            MSNetwork.recentlyDestroyedSceneIds.Clear();
            ignoreDestroysUntilFrame = Time.frameCount + 1;
            need2D = true;
            foreach (var st in states.Values) st.told = null;
            string room = RoomFor(currentScene);
            if (room == null) return;
            currentRoom = room;
            if (link != null) SendJoin();
        }

        void PrepareTourDispatchers()
        {
            foreach (var td in FindObjectsOfType<TourDispatcher>())
            {
                if (td.GetComponent<MSTourSceneExit>() == null) td.gameObject.AddComponent<MSTourSceneExit>();
                foreach (var map in td.toggleableLoadSceneButtons ?? new TourDispatcher.ButtonToSceneMap[0])
                {
                    if (map == null) continue;
                    if (map.button != null) map.button.enabled = true;
                    if (map.text != null && map.originalButtonText != null) map.text.text = map.originalButtonText;
                }
            }
        }

        // ---------------------------------------------------------------- button actions (JalvirelButtonBridge's ButtonClicked, PanelClosed)

        readonly List<MSButtonActions> handBack = new List<MSButtonActions>();
        Text fpsText, pingText;
        float nextPing;

        /// <summary>Gives each object holding an MSButtonActionsStub (in the scene, or on a panel that opener opened) its receiver.</summary>
        void PrepareButtonActions(GameObject panel, MSButtonActions opener)
        {
            var stubs = panel == null ? FindObjectsOfType<MSButtonActionsStub>() : panel.GetComponentsInChildren<MSButtonActionsStub>(true);
            foreach (var stub in stubs)
                if (stub.GetComponent<MSButtonActions>() == null)
                {
                    var receiver = stub.gameObject.AddComponent<MSButtonActions>();
                    receiver.controller = this;
                    receiver.opener = opener;
                }
        }

        /// <summary>
        /// A click: the panels come from the prefabs the scene controller names; a panel's close button (CLOSE_PARENT_PANEL)
        /// closes it, and so does an action done on it.
        /// </summary>
        internal void ButtonAction(MSButtonActions receiver, MSButtonActionsStub stub)
        {
            switch (stub.buttonAction)
            {
                case MSButtonActionsStub.Actions.GeneralConfigPanel:
                    OpenPanel(receiver, s => s.configPanelPrefab);
                    break;
                case MSButtonActionsStub.Actions.VoiceConfigPanel:
                    OpenPanel(receiver, s => s.voiceConfigPrefab);
                    break;
                case MSButtonActionsStub.Actions.AvatarColorPicker:
                    OpenPanel(receiver, s => s.avatarColorPalettePrefab);
                    break;
                case MSButtonActionsStub.Actions.FPSToggle:
                case MSButtonActionsStub.Actions.PingToggle:
                    // The stats HUD shows the frame rate or the round trip to the room server until it is closed.
                    OpenPanel(receiver, s => s.statsHUDPrefab);
                    var text = receiver.panel != null ? receiver.panel.GetComponentInChildren<Text>(true) : null;
                    if (stub.buttonAction == MSButtonActionsStub.Actions.FPSToggle) fpsText = text;
                    else pingText = text;
                    break;
                case MSButtonActionsStub.Actions.ChooseAvatarColor:
                    // The colour of the button's place among the palette's colour buttons (OpenPanel gave them the colours).
                    localAvatar.ColorIndex = Array.IndexOf(ColorChoices(receiver.opener != null ? receiver.opener.panel : receiver.transform.parent.gameObject), stub);
                    Done(receiver);
                    break;
                case MSButtonActionsStub.Actions.InstantiateRemoteObject:
                    // The networked prefab registered under the button's name, in front of the player.
                    var player = Camera.main != null ? Camera.main.transform : receiver.transform;
                    MSNetwork.Instantiate(receiver.name, player.position + Vector3.ProjectOnPlane(player.forward, Vector3.up).normalized * 2f, Quaternion.identity);
                    Done(receiver);
                    break;
                case MSButtonActionsStub.Actions.CLOSE_PARENT_PANEL:
                    if (receiver.opener != null) Done(receiver);
                    break;
            }
        }

        void OpenPanel(MSButtonActions opener, Func<MSSceneControllerStub, GameObject> prefabOf)
        {
            var prefab = sceneController != null ? prefabOf(sceneController) : null;
            if (prefab == null)
            {
                Debug.LogWarning("MSController: the scene controller has no panel for " + opener.GetComponent<MSButtonActionsStub>().buttonAction);
                Done(opener);
                return;
            }
            if (opener.panel == null) opener.panel = Instantiate(prefab);
            PrepareButtonActions(opener.panel, opener);
            var choices = ColorChoices(opener.panel);
            for (int i = 0; i < choices.Length; i++)
                if (choices[i].GetComponent<Graphic>() != null) choices[i].GetComponent<Graphic>().color = palette[i % palette.Length];
        }

        static MSButtonActionsStub[] ColorChoices(GameObject root) =>
            root.GetComponentsInChildren<MSButtonActionsStub>(true).Where(s => s.buttonAction == MSButtonActionsStub.Actions.ChooseAvatarColor).ToArray();

        /// <summary>
        /// An action done: on a panel, closes it (the opener's bridge, in DestroyGameObject, gives back the menu it hid and sends
        /// PanelClosed, whose receiver destroys the panel); off a panel, gives back the menu the bridge hides after the click.
        /// </summary>
        void Done(MSButtonActions receiver)
        {
            if (receiver.opener != null) Bridge(receiver.opener)?.DestroyGameObject(receiver.opener.panel);
            else handBack.Add(receiver);
        }

        static JalvirelButtonBridge Bridge(MSButtonActions receiver) => receiver.GetComponent<MSButtonActionsStub>() as JalvirelButtonBridge;

        /// <summary>Each frame: the menus of actions done at once come back (a frame after the bridge hid them); the stats HUD's figures.</summary>
        void ButtonActionsUpdate()
        {
            foreach (var receiver in handBack)
                if (receiver != null) Bridge(receiver)?.DestroyGameObject(null);
            handBack.Clear();
            if (fpsText != null) fpsText.text = "FPS " + Mathf.RoundToInt(1f / Time.smoothDeltaTime);
            if (pingText == null || Time.unscaledTime < nextPing) return;
            nextPing = Time.unscaledTime + 1f;
            var sent = DateTime.UtcNow;
            Request("ping", null, _ => { if (pingText != null) pingText.text = "Ping " + (int)(DateTime.UtcNow - sent).TotalMilliseconds + " ms"; });
        }

        // ---------------------------------------------------------------- messages sent by MSBootstrap

        public void SetVREnabled(bool on)
        {
            vrEnabled = on;
            Debug.Log("MSController: VR " + (on ? "enabled" : "disabled"));
        }

        public void SetVRWarningDisplaying(bool on)
        {
            vrWarning = on;
            Debug.Log("MSController: VR warning " + (on ? "shown" : "dismissable"));
        }

        // ---------------------------------------------------------------- MSControllerInterface

        public void SetRemoteSceneChangedCallback(StringDelegate del) { remoteSceneChanged = del; }

        public void SendRemoteSceneChange(string id, string serialized)
        {
            Send(Msg("scene", ("id", id), ("data", serialized)));
        }

        public void SetCustomerId(string id) { customerId = id ?? ""; }
        public void SetVoiceMode(VoiceMode vm) { voiceMode = vm; }
        public void SetRecenterDelegate(VoidDelegate del) { recenterDelegate = del; }
        public void SetInputAxisDelegate(InputAxisDelegate del) { axisDelegate = del; }
        public void SetInputButtonDelegate(InputButtonDelegate del) { buttonDelegate = del; }
        public bool GetInputButton(Buttons button) { return buttonDelegate != null && buttonDelegate(button); }

        public void Set2DModeDelegate(VoidDelegate del)
        {
            twoDDelegate = del;
            need2D = true;
        }

        public void ToggleRoomButtonEvent() { Send(Msg("room_toggle")); }
        public bool GetRoomStatus() { return roomOpen; }
        public bool UserIsAdmin() { return localAvatar.IsAdmin; }
        public bool UserIsGuest() { return false; }

        public void JumpToSceneOnLogin(MSSceneConfiguration conf)
        {
            ReadSceneDefinitions();
            if ((object)conf == null || string.IsNullOrEmpty(conf.sceneName))
            {
                Debug.Log("MSController: no scene to load after login");
                var first = (MSClientConfiguration.sceneDefinitions ?? new MSSceneConfiguration[0]).FirstOrDefault(d => (object)d != null);
                if (currentScene == null && first != null)
                {
                    currentScene = first.sceneName;
                    sceneDirty = true;
                }
                return;
            }
            if (!string.IsNullOrEmpty(conf.chatroomName)) chatrooms[conf.sceneName] = conf.chatroomName;
            jumpScene = conf.sceneName;
            jumpPending = true;
        }

        public void SteamVRDashboardActive(bool act) { dashboardActive = act; }
        public void SetOVRRemoteAvatarPrefab(GameObject prefab) { ovrRemotePrefab = prefab; }

        public void SetMyOculusUserId(ulong id)
        {
            myOculusId = id;
            localAvatar.OculusId = id;
            SendUser();
        }

        public void ForceOVRAvatar(bool f) { forceOvrAvatar = f; }
        public void SetVRCameraPrefab(GameObject p) { vrCameraPrefab = p; }

        public void SetHandControllerTransform(Transform t)
        {
            leftHand = t;
            TourDispatcher.handController = t;
        }

        public void SetHandControllerTransformRight(Transform t) { rightHand = t; }

        public void RelayMessage(string message, string[] args, StringArrayDelegate response)
        {
            switch (message)
            {
                case "fade_started":
                case "fade_stopped":
                    fading = message == "fade_started";
                    return;
                case "inc_avatar":
                    localAvatar.ModelIndex++;
                    return;
                case "dec_avatar":
                    localAvatar.ModelIndex--;
                    return;
                case "set_room_passcode":
                    Request(message, args, null);
                    return;
                default:
                    Request(message, args, response == null ? (Action<string[]>)null : a => response(a));
                    return;
            }
        }

        public void SetSceneController(MSSceneControllerStub stub)
        {
            sceneController = stub;
            sentBodies = null;
        }

        public void RequestAssetBundleDetails(Action<string> bundleDetailsCallback)
        {
            Request("asset_bundles", null, a => bundleDetailsCallback?.Invoke(a.Length > 0 ? a[0] : "[]"));
        }
    }
}
