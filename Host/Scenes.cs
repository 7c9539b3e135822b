// The host's scenes, built in code (the scene files of the Unity project are not here): each is
// registered under the name the program loads it by.
using Jalvirel;
using Jalvirel.Serialization;
using MS_Client;
using MS_Interfaces;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Host
{
    public static class Scenes
    {
        public const string Bootstrap = "Bootstrap";
        public const string Tour = "Tour";

        public static void Register()
        {
            EngineHost.RegisterScene(Bootstrap, WithIds(BuildBootstrap));
            EngineHost.RegisterScene(Tour, WithIds(BuildTour));
            EngineHost.RegisterScene(CreatorScene.Name, WithIds(CreatorScene.Build));
        }

        /// <summary>The scene's objects get their UniqueIds before they wake, as the editor gives them when the scene is saved:
        /// the same in every run and process, made from each object's scene and place in it.</summary>
        static System.Action WithIds(System.Action build) => () =>
        {
            build();
            var seen = new System.Collections.Generic.Dictionary<string, int>();
            foreach (var go in Resources.FindObjectsOfTypeAll<GameObject>())
            {
                if (go.IsPrefab() || go.GetComponent<UniqueId>() != null) continue;
                string place = go.name;
                for (var parent = go.transform.parent; parent != null; parent = parent.parent) place = parent.name + "/" + place;
                place = go.scene.name + "/" + place;
                seen[place] = seen.TryGetValue(place, out int count) ? count + 1 : 0;
                var hash = System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(place + "#" + seen[place]));
                go.AddComponent<UniqueId>().Setup(new System.Guid(hash).ToString());
            }
            Jalvirel.JalvirelSerializationManager.CheckUniqueIdsOnAllObjectsInScene();
        };

        /// <summary>A root object with MSBootstrap and its scene definitions, set before it wakes.</summary>
        static void BuildBootstrap()
        {
            var root = new GameObject("MSBootstrap");
            root.SetActive(false);
            var tour = Definition(root, Tour, "tour");
            var boot = root.AddComponent<MSBootstrap>();
            boot.customerId = "host";
            boot.sceneDefinitions = new[] { tour };
            boot.sceneToLoadAfterLogin = tour;
            boot.sceneControllerPrefab = TourScene.SceneController();
            SceneParts.Core(es => es.AddComponent<StandaloneInputModule>());
            MainCamera();
            root.SetActive(true);
        }

        static void BuildTour()
        {
            MainCamera();
            // The shared-tour objects; the loading screen to the creator scene starts on LeftControl+U+F1 (TourScene.cs).
            TourScene.Build();
        }

        static MSSceneConfiguration Definition(GameObject parent, string scene, string chatroom)
        {
            var go = new GameObject(scene + " definition");
            go.transform.SetParent(parent.transform);
            var def = go.AddComponent<MSSceneConfiguration>();
            def.sceneName = scene;
            def.chatroomName = chatroom;
            return def;
        }

        static Camera MainCamera()
        {
            var go = new GameObject("Main Camera");
            go.tag = "MainCamera";
            return go.AddComponent<Camera>();
        }
    }
}
