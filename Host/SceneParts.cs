// Parts the host's scenes share: children made under their parent, the core systems as JalvirelCoreSystems sets
// them up in the editor, and the Materials Database asset the host loads at start.
using System;
using System.Reflection;
using Jalvirel;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Host
{
    public static class SceneParts
    {
        /// <summary>A child made under its parent before any component is added (so a prefab's child stays part of the asset).</summary>
        public static GameObject Child(Transform parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>The core systems with their managers; addInput puts the scene's input modules on the EventSystem before it wakes.</summary>
        public static JalvirelCoreSystems Core(Action<GameObject> addInput)
        {
            var core = new GameObject("Jalvirel Core Systems");
            var cs = core.AddComponent<JalvirelCoreSystems>();
            core.AddComponent<JalvirelFinder>();
            cs.ProjectManager = Child(core.transform, "Project Settings").AddComponent<JalvirelProjectManager>();
            cs.SceneManager = Child(core.transform, "Scene Settings").AddComponent<JalvirelSceneManager>();
            cs.PlayerManager = Child(core.transform, "Player Settings").AddComponent<JalvirelPlayerManager>();
            cs.ModuleManager = Child(core.transform, "Module Settings").AddComponent<JalvirelModuleManager>();
            cs.SerializationManager = Child(core.transform, "Serialization Settings").AddComponent<JalvirelSerializationManager>();
            var es = Child(core.transform, "Input Settings");
            es.SetActive(false);
            es.AddComponent<EventSystem>();
            cs.InputManager = es.AddComponent<JalvirelInputManager>();
            addInput(es);
            es.SetActive(true);
            cs.EventSystem = es;
            return cs;
        }

        /// <summary>The "Materials Database" asset that Resources.Load finds in every scene: its serialized table (the data
        /// folder's Resources/Materials Database.json) set and handed to its own deserialization, as Unity loads the asset.</summary>
        public static void MaterialsDatabase()
        {
            var db = ScriptableObject.CreateInstance<Jalvirel.Serialization.MaterialsDatabase>();
            db.name = "Materials Database";
            db.GetType().GetField("serializedDict", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(db, Resources.Load<TextAsset>("Materials Database").text);
            db.OnAfterDeserialize();
        }
    }
}
