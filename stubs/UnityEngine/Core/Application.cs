// Stand-in for Unity's Application, Screen and Cursor: paths under EngineHost.DataPath, Quit sending OnApplicationQuit, screen size and cursor state kept as set.
using System;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Application
    {
        internal static bool s_QuitRequested;

        public static string dataPath => EngineHost.DataPath;
        public static string persistentDataPath => Path.Combine(EngineHost.DataPath, "PersistentData");
        public static string streamingAssetsPath => Path.Combine(EngineHost.DataPath, "StreamingAssets");
        public static string temporaryCachePath => Path.Combine(EngineHost.DataPath, "Temp");
        /// <summary>
        /// Fixed values here: Unity reports isEditor as true inside the Editor, and isPlaying as
        /// false there outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isEditor => false;

        public static bool CanStreamedLevelBeLoaded(string levelName) => SceneManager.IndexOf(levelName) >= 0;
        public static bool CanStreamedLevelBeLoaded(int levelIndex) => levelIndex >= 0 && levelIndex < SceneManager.sceneCountInBuildSettings;

        public static event Action quitting;

        // Sends OnApplicationQuit to the behaviours, raises quitting and saves changed PlayerPrefs; the host ends the program.
        public static void Quit()
        {
            if (s_QuitRequested) return;
            s_QuitRequested = true;
            Native.SendToAll("OnApplicationQuit");
            try { quitting?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            PlayerPrefs.SaveIfChanged();
        }
    }

    public sealed class Screen
    {
        internal static int s_Width = 1920, s_Height = 1080;

        public static int width => s_Width;
        public static int height => s_Height;
        /// <summary>
        /// Fixed at 96, where Unity reports the display's DPI, or 0 if it is unknown.
        /// </summary>
        public static float dpi => 96f;

        [Obsolete("Property lockCursor has been deprecated. Use Cursor.lockState and Cursor.visible instead.")]
        public static bool lockCursor
        {
            get => Cursor.lockState == CursorLockMode.Locked;
            set { Cursor.lockState = value ? CursorLockMode.Locked : CursorLockMode.None; Cursor.visible = !value; }
        }
    }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }
    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
        /// <summary>
        /// Empty body: unlike Unity, the cursor image never changes.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }
}
