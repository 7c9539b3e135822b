// The shared-tour part of the "Tour" scene (the scene MSBootstrap loads after login), built in code as the Unity scene
// would hold it, and the scene-controller prefab the bootstrap hands to the collaboration controller. Typed input:
//   T                 toggles the lamp (a Jalvirel scene change, shared with the room)
//   O, KeypadPlus/Minus, K   the networked cube: take/give control, its synced scale, its colour channel
//   Y, U              the cube's test object: network-instantiate one, destroy it (for everyone in the room)
//   Period, Comma, M  networked lines: create, delete the last, delete "Test Line 0"
//   Keypad4/6         previous/next avatar body
//   L                 the tour panel (after 0.5 s the first time); its buttons, clicked with the mouse (screen pixels):
//                     "Room open/closed" (760,540), "Admin" (1160,540), "Set room passcode" (960,740) (the screen centre
//                     holds the Jalvirel menu's toggle button); beside them the room button "Creator room" (960,640), which
//                     asks for the room's passcode if it has one
//   the passcode keypad (shown when asked): digits 0-9 at (760+50*d, 340), Submit (860,290), Reset (960,290)
//   the collaboration menu (its actions are the collaboration controller's), clicked with the mouse: "Settings" (710,840),
//                     "Voice" (810,840), "FPS" (910,840), "Ping" (1010,840), "Colour" (1110,840), "TestObject" (1210,840: network-
//                     instantiates the cube's test object); a panel they open has "Close" at (1210,740), the palette its colours at
//                     (760+100*i, 740)
//   PageDown/PageUp   the next/previous station (the first jump goes to the fourth)
//   LeftControl+U+F1  (held together) the loading screen, which takes the visitor on to "JalvirelCreator"
using Jalvirel;
using MS_Client;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Host.SceneParts;

namespace Host
{
    public static class TourScene
    {
        public static void Build()
        {
            SceneParts.Core(es => es.AddComponent<StandaloneInputModule>());

            // The Jalvirel menu's toggle button, which the bootstrap makes a HUD button on a flat screen.
            var toggle = new GameObject("Toggle Button");
            toggle.SetActive(false);
            toggle.transform.SetParent(new GameObject("Jalvirel Menu").transform, false);
            toggle.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            toggle.AddComponent<GraphicRaycaster>();
            new GameObject("Image").AddComponent<Image>().transform.SetParent(toggle.transform, false);
            new GameObject("Text").AddComponent<Text>().transform.SetParent(toggle.transform, false);
            toggle.AddComponent<JalvirelSceneButton>();
            toggle.SetActive(true);

            // A lamp the T key toggles; its fixed id makes it the same object in every client.
            var lamp = GameObject.CreatePrimitive(PrimitiveType.Cube);
            lamp.name = "Lamp";
            lamp.AddComponent<Jalvirel.Serialization.UniqueId>().Setup("tour-lamp");
            KeyAction(KeyCode.T, new JalvirelAction(new JalvirelAction.ToggleObject { targetType = JalvirelAction.TargetType.SingleObject, visibilityObject = lamp }));

            // The networked demo cube, with a fixed scene id.
            var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            cube.name = "Network Cube";
            cube.SetActive(false);
            cube.transform.position = new Vector3(0, 0, 4);
            cube.AddComponent<Jalvirel.Serialization.UniqueId>().Setup("tour-cube");
            cube.AddComponent<MSNetworkDesignator>();
            var cubeScript = cube.AddComponent<SimpleNetworkCube>();
            cubeScript.changeColor = KeyCode.K;
            // Its test object, network-instantiated from a prefab (Y) and destroyed (U).
            cubeScript.instantiateMethod = SimpleNetworkCube.InstantiateMethod.PREFAB;
            cubeScript.testObjectPrefab = EngineHost.CreatePrefab("Test Object");
            cubeScript.instantiateTestObject = KeyCode.Y;
            cubeScript.destroyTestObject = KeyCode.U;
            cube.SetActive(true);

            new GameObject("Lines Example").AddComponent<LinesExample>();
            new GameObject("Avatar Selector").AddComponent<AvatarTestSelector>();

            // The tour panel and the passcode keypad, on screen-space canvases.
            var keypadGo = new GameObject("Passcode Entry");
            keypadGo.SetActive(false);
            var keypadCanvas = Canvas(keypadGo.transform, "Keypad");
            var passcode = keypadGo.AddComponent<PasscodeEntry>();
            passcode.passcode = Label(keypadCanvas.transform, "Passcode", new Vector2(0, -100), "");
            passcode.statusText = Label(keypadCanvas.transform, "Status", new Vector2(0, -150), "");
            for (int d = 0; d < 10; d++)
            {
                string digit = d.ToString();
                Button(keypadCanvas.transform, "Digit " + digit, new Vector2(-200 + 50 * d, -200), () => passcode.NumberEntry(digit));
            }
            Button(keypadCanvas.transform, "Submit", new Vector2(-100, -250), passcode.SubmitPasscode);
            Button(keypadCanvas.transform, "Reset", new Vector2(0, -250), passcode.ResetPasscode);
            keypadGo.SetActive(true);

            var tourGo = new GameObject("Tour Dispatcher");
            tourGo.SetActive(false);
            var panel = Canvas(tourGo.transform, "Tour Panel");
            var tour = tourGo.AddComponent<TourDispatcher>();
            tour.tourPanel = panel;
            tour.toggleCurrentRoomButton = Button(panel.transform, "Room open/closed", new Vector2(-200, 0), tour.ToggleCurrentRoomState);
            Button(panel.transform, "Admin", new Vector2(200, 0), () => passcode.PasscodeForRoom("--admin--"));
            Button(panel.transform, "Set room passcode", new Vector2(0, 200), () => passcode.ModifyPasscodeForRoom(CreatorScene.Name));
            // The room's load-scene button stands outside the panel (the panel starts hidden).
            var creatorButton = Button(Canvas(tourGo.transform, "Room Buttons").transform, "Creator room", new Vector2(0, 100), () => passcode.PasscodeForRoom(CreatorScene.Name));
            var creatorConfig = tourGo.AddComponent<MS_Interfaces.MSSceneConfiguration>();
            creatorConfig.sceneName = CreatorScene.Name;
            creatorConfig.chatroomName = "creator";
            tour.toggleableLoadSceneButtons = new[] { new TourDispatcher.ButtonToSceneMap { buttonGO = creatorButton.gameObject, sceneConfig = creatorConfig } };
            tourGo.SetActive(true);

            // The collaboration menu: JalvirelButtonBridge buttons, whose clicks the collaboration controller takes.
            var collaboration = Menu(null, "Collaboration Menu");
            var names = new[] { "Settings", "Voice", "FPS", "Ping", "Colour", "TestObject" };
            var actions = new[] { MSButtonActionsStub.Actions.GeneralConfigPanel, MSButtonActionsStub.Actions.VoiceConfigPanel, MSButtonActionsStub.Actions.FPSToggle,
                MSButtonActionsStub.Actions.PingToggle, MSButtonActionsStub.Actions.AvatarColorPicker, MSButtonActionsStub.Actions.InstantiateRemoteObject };
            for (int i = 0; i < names.Length; i++) ActionButton(collaboration, names[i], new Vector2(-250 + 100 * i, 300), actions[i]);

            // Stations along the tour, which the jumps move the player to.
            var stationsGo = new GameObject("Stations");
            var stations = new Transform[5];
            for (int i = 0; i < stations.Length; i++)
            {
                stations[i] = new GameObject("Station " + i).transform;
                stations[i].SetParent(stationsGo.transform);
                stations[i].position = new Vector3(5 * i, 0, 10);
            }
            var jumps = stationsGo.AddComponent<ManualStationJumpController>();
            jumps.FPC = Camera.main.gameObject;   // the player is the main camera
            jumps.StationTeleportPositions = stations;
            jumps.NextStation = new[] { KeyCode.PageDown };
            jumps.PreviousStation = new[] { KeyCode.PageUp };

            // The loading screen, started by the secret combination.
            var loader = new GameObject("Loading");
            loader.SetActive(false);
            loader.AddComponent<LoadSceneAdditive>().progressBar = loader.AddComponent<Image>();
            var secret = new GameObject("Secret Menu");
            secret.SetActive(false);
            secret.AddComponent<SecretMenu>().action = Standalone(secret, new JalvirelAction(new JalvirelAction.ToggleObject
            {
                targetType = JalvirelAction.TargetType.SingleObject, visibilityObject = loader, toggleType = JalvirelAction.ToggleType.SetOn,
                IsSerialized = false, // the presser's own loading screen: not a scene change, so not sent to the room
            }));
            secret.SetActive(true);
        }

        /// <summary>The scene-controller prefab the bootstrap hands on: avatar bodies, the laser pointer and the collaboration menu's panels.</summary>
        public static MSSceneControllerStub SceneController()
        {
            var root = EngineHost.CreatePrefab("Scene Controller");
            var stub = root.AddComponent<MSSceneControllerStub>();
            stub.avatarPrefabs = new GameObject[3];
            for (int i = 0; i < stub.avatarPrefabs.Length; i++)
            {
                stub.avatarPrefabs[i] = new GameObject("Avatar Body " + i);
                stub.avatarPrefabs[i].transform.SetParent(root.transform);
            }
            var laser = new GameObject("Laser");
            laser.transform.SetParent(root.transform);
            stub.laserPrefab = laser.AddComponent<LaserPoint>();
            stub.configPanelPrefab = Panel(root.transform, "General Config Panel");
            stub.voiceConfigPrefab = Panel(root.transform, "Voice Config Panel");
            stub.statsHUDPrefab = Panel(root.transform, "Stats HUD", p => Label(p, "Stats", new Vector2(0, 200), ""));
            stub.avatarColorPalettePrefab = Panel(root.transform, "Avatar Colour Palette", p =>
            {
                for (int i = 0; i < 4; i++) ActionButton(p, "Colour " + i, new Vector2(-200 + 100 * i, 200), MSButtonActionsStub.Actions.ChooseAvatarColor);
            });
            return stub;
        }

        /// <summary>A panel prefab of the collaboration controller: a menu with its content and the button that closes it.</summary>
        static GameObject Panel(Transform prefabs, string name, System.Action<Transform> content = null)
        {
            var panel = Menu(prefabs, name);
            content?.Invoke(panel);
            ActionButton(panel, "Close", new Vector2(250, 200), MSButtonActionsStub.Actions.CLOSE_PARENT_PANEL);
            return panel.parent.gameObject;
        }

        /// <summary>A JalvirelMenu on a screen canvas; its buttons go on the expanded root it returns.</summary>
        static Transform Menu(Transform parent, string name)
        {
            var canvas = Canvas(parent, name);
            var expanded = Child(canvas.transform, "Expanded");
            expanded.AddComponent<RectTransform>();
            canvas.AddComponent<JalvirelMenu>().expandedUIRoot = expanded;
            return expanded.transform;
        }

        /// <summary>A Jalvirel UI button whose bridge hands its clicks (and its action) to the collaboration controller.</summary>
        static void ActionButton(Transform parent, string name, Vector2 position, MSButtonActionsStub.Actions action) =>
            Button<JalvirelUIButton>(parent, name, position).gameObject.AddComponent<JalvirelButtonBridge>().buttonAction = action;

        static void KeyAction(KeyCode key, JalvirelAction action)
        {
            var go = new GameObject(key + " Action");
            go.SetActive(false);
            var standalone = Standalone(go, action);
            standalone.activationType = JalvirelStandaloneAction.ActivationType.KeyCode;
            standalone.activationKeycode = key;
            go.SetActive(true);
        }

        static JalvirelStandaloneAction Standalone(GameObject go, JalvirelAction action)
        {
            var standalone = go.AddComponent<JalvirelStandaloneAction>();
            standalone.runAutomatically = false;
            standalone.activationType = JalvirelStandaloneAction.ActivationType.None;
            standalone.actions = new JalvirelActionCollection { action };
            return standalone;
        }

        static GameObject Canvas(Transform parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.AddComponent<RectTransform>();
            go.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            go.AddComponent<GraphicRaycaster>();
            return go;
        }

        static Text Label(Transform parent, string name, Vector2 position, string text)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.AddComponent<RectTransform>().anchoredPosition = position;
            var t = go.AddComponent<Text>();
            t.text = text;
            t.raycastTarget = false;
            return t;
        }

        static Button Button(Transform parent, string name, Vector2 position, UnityAction onClick)
        {
            var b = Button<Button>(parent, name, position);
            b.onClick.AddListener(onClick);
            return b;
        }

        static T Button<T>(Transform parent, string name, Vector2 position) where T : Button
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var rt = go.AddComponent<RectTransform>();
            rt.sizeDelta = new Vector2(40, 40);
            rt.anchoredPosition = position;
            go.AddComponent<Image>();
            var b = go.AddComponent<T>();
            Label(go.transform, "Label", Vector2.zero, name);
            return b;
        }
    }
}
