/*
 * Acts as a scene singleton that finds or builds the framework's manager components and keeps
 * references to them. Instance triggers CheckToSetup on first use. CheckToSetup reuses an existing
 * component if one is found. Otherwise it attaches itself to the scene manager's GameObject, or to
 * a new GameObject. It then fills each missing manager reference with an existing instance or a
 * new child object. Start invokes the registered startup callbacks, and Update checks for a
 * raycaster every frame.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Jalvirel;

namespace Jalvirel
{
  public class JalvirelCoreSystems : JalvirelComponent, ICoreSystem
  {
    private static JalvirelCoreSystems instance = null;

    public JalvirelProjectManager ProjectManager;
    public JalvirelSceneManager SceneManager;
    public JalvirelInputManager InputManager;
    public JalvirelPlayerManager PlayerManager;
    public JalvirelModuleManager ModuleManager;
    public JalvirelSerializationManager SerializationManager;
    public GameObject EventSystem;

    public ImprovedEvent orderedOnStartCallbacks = new ImprovedEvent();

    protected void Awake()
    {
    }

    void Start()
    {
      orderedOnStartCallbacks.Invoke();
    }

    void Update()
    {
      JalvirelPlayerManager.CheckForRaycaster();
    }

    public static JalvirelCoreSystems Instance
    {
      get
      {
        if (instance == null)
          CheckToSetup();

        return instance;
      }
    }

    private static bool CheckForInstance()
    {
      // Equals(null) catches a Unity object that has been destroyed but whose C# reference is
      // still set.
      if(instance != null && !instance.Equals(null))
        return true;

      // The assignment stores the search result, and Unity's implicit bool conversion tests
      // whether one was found.
      if (instance = FindObjectOfType<JalvirelCoreSystems>())
        return true;

      return false;
    }

    public static void CheckToSetup()
    {
      if (instance != null)
        return;
      if (CheckForInstance())
        return;

      // Create the instance if this is on export
      if (JalvirelSceneManager.CheckForInstance())
      {
        var go = JalvirelSceneManager.Instance.gameObject;
        // When a scene manager already exists, the core component and a JalvirelFinder are added
        // to that same GameObject instead of a new one.
        instance = go.AddComponent<JalvirelCoreSystems>();
        go.AddComponent<JalvirelFinder>();
      }
      else
      {
        ShowSetupMessage();
        var go = new GameObject("Jalvirel Core Systems");
        instance = go.AddComponent<JalvirelCoreSystems>();
        go.AddComponent<JalvirelFinder>();
      }

      // Required for Jalvirel to work
      if (instance.ProjectManager == null)
      {
        // Each manager follows the same pattern: reuse a found instance, or create a child and
        // store it both here and in that manager's static Instance.
        if (JalvirelProjectManager.CheckForInstance())
          instance.ProjectManager = JalvirelProjectManager.Instance;
        else
          JalvirelProjectManager.Instance = instance.ProjectManager = createManager<JalvirelProjectManager>("Project Settings");
      }
      
      if (instance.SceneManager == null)
      {
        if (JalvirelSceneManager.CheckForInstance())
          instance.SceneManager = JalvirelSceneManager.Instance;
        else
          JalvirelSceneManager.Instance =instance.SceneManager = createManager<JalvirelSceneManager>("Scene Settings");
      }

      if (instance.PlayerManager == null)
      {
        if (JalvirelPlayerManager.CheckForInstance())
          instance.PlayerManager = JalvirelPlayerManager.Instance;
        else
          JalvirelPlayerManager.Instance = instance.PlayerManager = createManager<JalvirelPlayerManager>("Player Settings");
      }

      if (instance.ModuleManager == null)
      {
        if (JalvirelModuleManager.CheckForInstance())
          instance.ModuleManager = JalvirelModuleManager.Instance;
        else
        {
          // No Instance setter is used here, so CheckForInstance is called afterwards to fill the
          // manager's static reference from the newly created component.
          instance.ModuleManager = createManager<JalvirelModuleManager>("Module Settings");
          JalvirelModuleManager.CheckForInstance();
        }
      }

      if (instance.SerializationManager == null)
      {
        if (JalvirelSerializationManager.CheckForInstance())
          instance.SerializationManager = JalvirelSerializationManager.Instance;
        else
          JalvirelSerializationManager.Instance = instance.SerializationManager = createManager<JalvirelSerializationManager>("Serialization Settings");
      }

      if (instance.EventSystem == null || instance.EventSystem.Equals(null))
      {
        EventSystem eventSystem;

        // An EventSystem found in the scene is renamed and moved under the core object instead of
        // creating a second one.
        if ((eventSystem = FindObjectOfType<EventSystem>()) != null)
        {
          eventSystem.name = "Input Settings";
          eventSystem.transform.parent = instance.transform;
        }
        else
        {
          eventSystem = createManager<EventSystem>("Input Settings");
          if (eventSystem.GetComponent<StandaloneInputModule>() == null)
            eventSystem.gameObject.AddComponent<StandaloneInputModule>();
        }

        instance.EventSystem = eventSystem.gameObject;
      }

      // This must run after the EventSystem block, because a new input manager is added to the
      // EventSystem's GameObject.
      if (instance.InputManager == null)
      {
        if (JalvirelInputManager.CheckForInstance())
          instance.InputManager = JalvirelInputManager.Instance;
        else
        {
          instance.InputManager = instance.EventSystem.AddComponent<JalvirelInputManager>();
          JalvirelInputManager.CheckForInstance();
        }
      }
    }

    /// <summary>
    /// This requires instance to be set already, since every manager is parented under the core
    /// object's transform.
    /// </summary>
    private static T createManager<T>(string name) where T : MonoBehaviour
    {
      var go = new GameObject(name);
      go.transform.parent = instance.transform;

      return go.AddComponent<T>();
    }

    private static void ShowSetupMessage()
    {
      JalvirelDebug.Log("Setting up the core systems for the Jalvirel components in this scene");

      // Setup during play mode still creates the objects, but it also logs errors asking for setup
      // before entering play.
      if (Application.isPlaying)
      {
        JalvirelDebug.LogError("Warning: The core systems can't be properly created while the scene is running.  Please stop the scene and ensure that the core systems are created before you hit play.");
        JalvirelDebug.LogError("Clicking on any Jalvirel component in the hierarchy will automatically create and set up the core systems for you.");
      }
    }
  }
}
