// Stand-in's own additions, not Unity API: how the host (Host/) and the tests drive the engine stand-in.
//
// EngineHost is used only by Host/ and the tests, never by the program's code. It:
//  - sets the data folder (Application.dataPath; persistentDataPath = <DataPath>/PersistentData, where PlayerPrefs.json lives;
//    streamingAssetsPath = <DataPath>/StreamingAssets);
//  - registers scenes: RegisterScene(name, build) - SceneManager.LoadScene(name) runs `build`, whose new GameObjects form the
//    scene; their Awake/OnEnable run after `build` returns, as when Unity loads a scene. Build index = registration order.
//    SceneManager.LoadScene called outside Step (by the host) loads at once; called by scripts during a frame, at the start of
//    the next frame (as Unity does);
//  - steps frames: each Step(1) runs one frame of FrameDelta game seconds: input edges, pending scene loads, Time, Start,
//    FixedUpdate, Physics.Simulate(Time.fixedDeltaTime) and WaitForFixedUpdate coroutines once for each fixedDeltaTime of game
//    time gone by (none, one or more a frame, as in Unity), Start, Update, coroutines, Invoke timers,
//    LateUpdate, layout groups, OnGUI, WaitForEndOfFrame coroutines, end-of-frame Destroy;
//  - feeds device input: what is held is set here; Input reads a snapshot taken at the start of each frame, so a key set
//    between two Steps is "down" in the next frame and "up" in the frame after it is released. Scroll is a one-frame delta;
//  - Reset(): destroys every object now (with OnDisable/OnDestroy), forgets scenes (registrations included), scene events,
//    time (FrameDelta back to 1/60 s; Time.frameCount only goes up, as in Unity), input, screen size, cursor and the in-memory PlayerPrefs (re-read from disk on next use);
//  - CreatePrefab(name) (addition beyond the contract): a GameObject in no scene, as a prefab asset is in Unity.
using System;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        static string s_DataPath;

        public static string DataPath
        {
            get => s_DataPath ??= Path.Combine(AppContext.BaseDirectory, "Data");
            set { s_DataPath = value; PlayerPrefs.Unload(); }
        }

        public static float FrameDelta { get; set; } = 1f / 60f;

        // "host:port" on this machine that http(s) requests of WWW/UnityWebRequest are sent to (path and query kept).
        public static string HttpRedirect { get; set; } = "127.0.0.1:8080";

        public static void RegisterScene(string name, Action build) => SceneManager.Register(name, build);

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Native.Frame();
        }

        public static void Reset()
        {
            FrameDelta = 1f / 60f;
            Native.ResetAll();
        }

        public static void SetKey(KeyCode key, bool held) => Input.SetKey(key, held);
        public static void SetMouseButton(int button, bool held) => Input.SetKey(KeyCode.Mouse0 + button, held);
        public static void SetMousePosition(Vector3 position) => Input.SetMousePosition(position);
        public static void SetScroll(Vector2 delta) => Input.AddScroll(delta);
        public static void SetAxis(string name, float value) => Input.SetAxis(name, value);
        public static void SetButton(string name, bool held) => Input.SetButton(name, held);

        public static void SetScreenSize(int width, int height)
        {
            Screen.s_Width = width;
            Screen.s_Height = height;
        }

        // A prefab asset: in no scene (scene.name is null), gets no messages, is not found by Find/FindObjectsOfType, survives
        // scene loads; Instantiate copies it into the active scene. Children parented under it become part of the asset
        // (parent them before adding components, or their Awake runs as scene objects first).
        public static GameObject CreatePrefab(string name)
        {
            var go = new GameObject(name);
            go.m_Scene = 0;
            return go;
        }
    }
}
