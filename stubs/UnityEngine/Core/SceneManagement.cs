// Stand-in for Unity's SceneManagement: a scene is built by the code the host registered under its name; a Single load destroys what DontDestroyOnLoad did not keep.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }

        SceneManager.Info Info => SceneManager.Get(m_Handle);

        public int handle => m_Handle;
        public string name => Info?.name;
        /// <summary>
        /// This stub builds the path from the scene name under a fixed Assets/Scenes folder, unlike
        /// Unity, which returns the actual project path of the scene asset.
        /// </summary>
        public string path => Info == null ? null : Info.buildIndex < 0 ? "" : "Assets/Scenes/" + Info.name + ".unity";
        public int buildIndex => Info?.buildIndex ?? -1;
        public bool isLoaded => Info?.loaded ?? false;
        public int rootCount => GetRootGameObjects().Length;
        public bool IsValid() => Info != null;

        public GameObject[] GetRootGameObjects()
        {
            int h = m_Handle;
            return Native.SceneGameObjects().Where(g => g.m_Scene == h && g.m_Transform.m_Parent == null).ToArray();
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            rootGameObjects.AddRange(GetRootGameObjects());
        }

        public static bool operator ==(Scene lhs, Scene rhs) => lhs.m_Handle == rhs.m_Handle;
        public static bool operator !=(Scene lhs, Scene rhs) => lhs.m_Handle != rhs.m_Handle;
        public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
    }

    public class SceneManager
    {
        internal sealed class Info { public string name; public int buildIndex; public bool loaded; }

        internal const int DontDestroyHandle = 1;
        static readonly Dictionary<int, Info> s_Scenes = new Dictionary<int, Info>();
        static readonly List<(string name, Action build)> s_Registered = new List<(string, Action)>();
        static readonly List<(int index, LoadSceneMode mode, AsyncOperation op)> s_Pending = new List<(int, LoadSceneMode, AsyncOperation)>();
        static int s_Active, s_Creation, s_NextHandle;

        static SceneManager() => ResetScenes();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static Info Get(int handle) => s_Scenes.TryGetValue(handle, out var i) ? i : null;

        // The scene new GameObjects go to: the one being built, else the active one.
        internal static int CreationHandle => s_Creation != 0 ? s_Creation : s_Active;

        internal static void ResetScenes()
        {
            s_Scenes.Clear();
            s_Registered.Clear();
            s_Pending.Clear();
            s_Scenes[DontDestroyHandle] = new Info { name = "DontDestroyOnLoad", buildIndex = -1, loaded = true };
            s_Scenes[2] = new Info { name = "", buildIndex = -1, loaded = true };
            s_Active = 2;
            s_Creation = 0;
            s_NextHandle = 3;
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }

        internal static void Register(string name, Action build)
        {
            int i = s_Registered.FindIndex(r => r.name == name);
            if (i >= 0) s_Registered[i] = (name, build);
            else s_Registered.Add((name, build));
        }

        // By name, or by a path such as "Assets/Scenes/Name.unity".
        internal static int IndexOf(string sceneName)
        {
            if (string.IsNullOrEmpty(sceneName)) return -1;
            int i = s_Registered.FindIndex(r => r.name == sceneName);
            if (i < 0) i = s_Registered.FindIndex(r => r.name == Path.GetFileNameWithoutExtension(sceneName));
            if (i < 0) i = s_Registered.FindIndex(r => string.Equals(r.name, sceneName, StringComparison.OrdinalIgnoreCase));
            return i;
        }

        static IEnumerable<int> LoadedHandles() => s_Scenes.Where(kv => kv.Value.loaded && kv.Key != DontDestroyHandle).Select(kv => kv.Key).OrderBy(h => h);

        public static int sceneCount => LoadedHandles().Count();
        public static int sceneCountInBuildSettings => s_Registered.Count;
        public static Scene GetActiveScene() => new Scene(s_Active);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded || scene.m_Handle == DontDestroyHandle) return false;
            var old = GetActiveScene();
            s_Active = scene.m_Handle;
            if (old != scene) Raise(activeSceneChanged, h => h(old, scene));
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            var hs = LoadedHandles().ToList();
            if (index < 0 || index >= hs.Count) throw new ArgumentException("Invalid scene index " + index);
            return new Scene(hs[index]);
        }

        public static Scene GetSceneByName(string name) => new Scene(LoadedHandles().FirstOrDefault(h => s_Scenes[h].name == name));
        public static Scene GetSceneByBuildIndex(int buildIndex) => new Scene(LoadedHandles().FirstOrDefault(h => s_Scenes[h].buildIndex == buildIndex));

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Request(IndexOf(sceneName), sceneName, mode, null);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Request(sceneBuildIndex, "#" + sceneBuildIndex, mode, null);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Request(IndexOf(sceneName), sceneName, mode, new AsyncOperation());
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Request(sceneBuildIndex, "#" + sceneBuildIndex, mode, new AsyncOperation());

        // From the host (outside a frame) a LoadScene happens at once; from scripts, and always for LoadSceneAsync, at the start of the next frame.
        static AsyncOperation Request(int index, string label, LoadSceneMode mode, AsyncOperation op)
        {
            if (index < 0 || index >= s_Registered.Count)
            {
                Debug.LogError("Scene '" + label + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.\nTo add a scene to the build settings use the menu File->Build Settings...");
                return null;
            }
            if (op == null && !Native.s_InFrame) DoLoad(index, mode);
            else s_Pending.Add((index, mode, op));
            return op;
        }

        internal static void ProcessPendingLoads()
        {
            while (s_Pending.Count > 0)
            {
                var (index, mode, op) = s_Pending[0];
                if (op != null && !op.allowSceneActivation) { op.m_Progress = 0.9f; return; }
                s_Pending.RemoveAt(0);
                DoLoad(index, mode);
                op?.Complete();
            }
        }

        static void DoLoad(int index, LoadSceneMode mode)
        {
            var (name, build) = s_Registered[index];
            int handle = s_NextHandle++;
            var info = new Info { name = name, buildIndex = index, loaded = true };
            var old = GetActiveScene();
            if (mode == LoadSceneMode.Single)
            {
                foreach (var h in LoadedHandles().ToList())
                {
                    foreach (var go in new Scene(h).GetRootGameObjects()) Native.DestroyNow(go);
                    var gone = new Scene(h);
                    Raise(sceneUnloaded, u => u(gone));
                    s_Scenes.Remove(h);
                }
            }
            s_Scenes[handle] = info;
            if (mode == LoadSceneMode.Single) s_Active = handle;
            int prevCreation = s_Creation;
            s_Creation = handle;
            Native.s_Suspend++;
            try { build?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally
            {
                Native.s_Suspend--;
                s_Creation = prevCreation;
            }
            Native.RefreshAll();
            var scene = new Scene(handle);
            if (mode == LoadSceneMode.Single)
            {
                Time.s_LevelLoadTime = Time.s_Time;
                Raise(activeSceneChanged, h => h(old, scene));
                // As in Unity, not for the first scene the player starts with (it replaces the untitled scene 2).
                if (old.m_Handle != 2) Native.SendToAll("OnLevelWasLoaded", true, index);
            }
            Raise(sceneLoaded, h => h(scene, mode));
        }

        static void Raise<T>(T handlers, Action<T> call) where T : Delegate
        {
            if (handlers == null) return;
            foreach (T h in handlers.GetInvocationList())
            {
                try { call(h); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
