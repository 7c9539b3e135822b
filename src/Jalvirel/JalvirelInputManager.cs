using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Jalvirel
{
  /// <summary>
  /// Handles escape and scroll input and forwards input-module events to registered listeners.
  /// </summary>
  public class JalvirelInputManager : JalvirelComponent, ICoreSystem
  {
    private static JalvirelInputManager instance = null;
    private static EventSystem _eventSystem = null;
    
    [SerializeField]
    private bool isVRSetUpThisScene;

    /// <summary>
    /// Used as a stack: index 0 is the top and runs on the next Escape press.
    /// </summary>
    private List<GenericDelegate> escapeHandlers = new List<GenericDelegate>();
    private Dictionary<Type, GenericDelegate<JalvirelEventData>> inputEventCallbacks =
      new Dictionary<Type, GenericDelegate<JalvirelEventData>>();
    
    public static JalvirelInputManager Instance
    {
      get
      {
        // Make sure the instance is there (used to catch "Play" after adding in all these scenes)
        if (instance == null || instance.Equals(null))
          instance = JalvirelCoreSystems.Instance.InputManager;

        return instance;
      }
      set
      {
        instance = value;
      }
    }

    public static EventSystem eventSystem
    {
      get
      {
        JalvirelDebug.Assert(() => Instance != null, "Jalvirel core systems failed to load.");
        if (_eventSystem == null)
        {
          _eventSystem = FindObjectOfType<EventSystem>();
          if (_eventSystem == null)
          {
            try
            {
              // Includes inactive children; if there are none the index throws, the exception is
              // logged and the result stays null.
              _eventSystem = Instance.GetComponentsInChildren<EventSystem>(true)[0];
            }
            catch (Exception exception)
            {
              JalvirelDebug.LogException(exception, "Couldn't find any event system for Jalvirel when an event system should be set up.");
            }
          }
        }

        return _eventSystem;
      }
    }

    public static bool IsInstantiated
    {
      get
      {
        return instance != null && !instance.Equals(null);
      }
    }

    public static bool CheckForInstance()
    {
      if (instance != null && !instance.Equals(null))
        return true;

      // Assignment inside the condition caches the found object.
      if (instance = FindObjectOfType<JalvirelInputManager>())
        return true;

      return false;
    }

    void Awake()
    {
      instance = this;
      // Quit is the bottom handler, so Escape quits once every pushed handler has been used.
      PushEscapeHandler(Application.Quit);
      
      SceneManager.activeSceneChanged += OnLevelChanged;
    }

    public static void PushEscapeHandler(GenericDelegate fn)
    {
      Instance.escapeHandlers.Insert(0, fn);
    }

    public static void PopEscapeHandler(GenericDelegate fn)
    {
      // Removes the topmost occurrence of fn; does nothing if Escape has already used it.
      Instance.escapeHandlers.Remove(fn);
    }

    private void ProcessEscapeHandlers()
    {
      if (escapeHandlers.Count > 0)
      {
        // Each handler runs once and is then removed.
        escapeHandlers[0]();
        escapeHandlers.RemoveAt(0);
      }
    }

    //Usage: use this function to register a receiver for specific Input Module events
    public void RegisterForInputEvent<T>(GenericDelegate<JalvirelEventData> callback)
      where T : IEventSystemHandler
    {
      var handlerType = typeof(T);
      if (!inputEventCallbacks.ContainsKey(handlerType))
        inputEventCallbacks.Add(handlerType, callback);
      else
      {
        // Removing before adding keeps one copy of the callback, so registering twice does not
        // call it twice.
        inputEventCallbacks[handlerType] -= callback;
        inputEventCallbacks[handlerType] += callback;
      }
    }

    //Called by a custom Input Module (such as Jalvirel gaze) to send an event to registered listeners
    public void SendInputEventToListeners<T>(JalvirelEventData pointerEventData)
      where T : IEventSystemHandler
    {
      // A throwing listener is logged and skips the listeners after it in the delegate chain, but
      // does not stop the caller.
      try
      {
        var handlerType = typeof(T);
        if (inputEventCallbacks.ContainsKey(handlerType) && inputEventCallbacks[handlerType] != null)
          inputEventCallbacks[handlerType](pointerEventData);
      }
      catch (Exception exception)
      {
        JalvirelDebug.LogException(exception, "Error when trying to call input change callback (" + typeof(T).Name + ")");
      }
    }

    // Wrapper for an event system layer on top of Unity's ExecuteHierarchy to allow event calls back to listeners
    public static GameObject ExecuteHierarchyAndSendInputEventToListeners<T>(GameObject root,
      JalvirelEventData eventData, ExecuteEvents.EventFunction<T> callbackFunction)
      where T : IEventSystemHandler
    {
      // Listeners are told before the hierarchy handles the event.
      Instance.SendInputEventToListeners<T>(eventData);

      return ExecuteEvents.ExecuteHierarchy(root, eventData, callbackFunction);
    }

    //Unregister a listener
    public void UnregisterForInputEvent<T>(GenericDelegate<JalvirelEventData> callback) where T : IEventSystemHandler
    {
      var handlerType = typeof(T);
      if (!inputEventCallbacks.ContainsKey(handlerType))
        return;

      inputEventCallbacks[handlerType] -= callback;
    }

    void Update()
    {
      // Check for an escape key press to support handling on all platforms
      if (Input.GetKeyDown(KeyCode.Escape))
        ProcessEscapeHandlers();
      

      // Track cumulative speed variables - square root of values means additive scrolling to infinity is a bad idea
      var rawScrollDelta = Input.GetAxis("Mouse ScrollWheel") * 10f;
      // Square root with sign kept compresses large scroll values: a raw 4 becomes 2 and -0.25
      // becomes -0.5.
      rawScrollDelta = Mathf.Sqrt(Mathf.Abs(rawScrollDelta))*Mathf.Sign(rawScrollDelta);
      // Add then remove keeps exactly five samples, index 4 newest.
      previousScrollDeltas.Add(rawScrollDelta);
      previousScrollDeltas.RemoveAt(0);
    }

    // Constant readings of scroll inputs without an edit/touch in Unity editor/iOS device - non-smoothed so may appear snappy
    private static List<float> previousScrollDeltas = new List<float>(){0f,0f,0f,0f,0f};
    public static float latestSmoothedScrollDelta
    {
      get { return previousScrollDeltas[4]; }
    }

    // Smooth the zoom - smooth = 0..1
    public static float smoothedScrollDelta(float smoothAmount = 0.5f)
    {
      // The older samples are weighted 0.5, 0.25, 0.125, 0.125, summing to 1.
      var historyScroll =
          previousScrollDeltas[3]*0.5f +
          previousScrollDeltas[2]*0.25f +
          previousScrollDeltas[1]*0.125f +
          previousScrollDeltas[0]*0.125f;

       // smoothAmount 1 returns the latest sample and 0 only the history; for example 0.5 averages
       // the two equally.
       return previousScrollDeltas[4] * smoothAmount + historyScroll * (1f - smoothAmount);
    }

    public bool IsVRSetUpThisScene
    {
      get
      {
        return isVRSetUpThisScene;
      }
      set
      {
        // Logging happens only when the value really changes.
        if (isVRSetUpThisScene != value)
        {
          JalvirelDebug.Log("Jalvirel VR has detected that you changed the VR mode in another scene");
          JalvirelDebug.Log("VR Mode is project-wide, so this scene will be updated to the new VR mode");
          JalvirelDebug.Log("VR Mode was " + isVRSetUpThisScene + "; now " + value);
          JalvirelDebug.LogWarning("This change will not be saved until you save this scene.");

          isVRSetUpThisScene = value;
        }
      }
    }

    /// <summary>
    /// Sets the flag without the logging that the property setter does.
    /// </summary>
    public void MarkVRSetUpThisScene(bool state)
    {
      isVRSetUpThisScene = state;
    }

    void OnLevelChanged(Scene oldScene, Scene newScene)
    {
    }
    
    public static void SetCursorPositionFromLookData(Transform cursorToSet, JalvirelEventData eventData)
    {
      // No current raycast collision means no cursor to deal with
      if (eventData.pointerEnter == null)
      {
        cursorToSet.gameObject.SetActive(false);
        return;
      }

      // Don't use the canvas of the hit object - this is distracting as it disguises the intended eventual stopping place for the gaze point, e.g. on top of the button rather than its center
      var targetTransform = eventData.pointerEnter.transform;
      // UI targets are hit on the rectangle's plane and the cursor takes its rotation; other
      // targets use the raycast point and face the camera.
      if (targetTransform is RectTransform)
      {
        Vector3 cursorScreenPosition;
        var p = targetTransform as RectTransform;
        var success = RectTransformUtility.ScreenPointToWorldPointInRectangle(p, eventData.position,
          eventData.enterEventCamera, out cursorScreenPosition);

        if (success)
        {
          cursorToSet.gameObject.SetActive(true);
          cursorToSet.position = cursorScreenPosition;
          cursorToSet.rotation = targetTransform.rotation;
        }
        else
          cursorToSet.gameObject.SetActive(false);
      }
      else
      {
        cursorToSet.gameObject.SetActive(true);
        cursorToSet.position = eventData.pointerCurrentRaycast.worldPosition;
        cursorToSet.rotation = Quaternion.LookRotation(JalvirelPlayerManager.MainCameraTrans.position - cursorToSet.position);
      }
    }

    /// <summary>
    /// Returns null and logs if instantiation fails; the cursor starts inactive.
    /// </summary>
    public static RectTransform CreateCursor(GameObject cursorPrefab, Transform parent, string name)
    {
      try
      {
        var cursorObject = Instantiate(cursorPrefab);
        cursorObject.transform.SetParent(parent);
        cursorObject.SetActive(false);
        cursorObject.name = name;

        return cursorObject.GetComponent<RectTransform>();
      }
      catch (Exception exception)
      {
        JalvirelDebug.LogException(exception, "Couldn't create the default Gaze cursor", parent);
        return null;
      }
    }
  }
}
