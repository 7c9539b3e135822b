using UnityEngine;

/// <summary>
/// Raises OnEnter and OnExit when either hand controller enters or leaves the trigger. Each hand
/// raises its own events, with no count of how many hands are inside.
/// </summary>
public class VRTriggerZoneObject : MonoBehaviour
{

    private bool rightIsEntered, leftIsEntered;
    private Transform originalParent;

    // TRIGGER FUNCTIONS
    // detects if a vr controller has entered the gameObject attached to this script by unity colliders
    // interacts with OnEnter and OnExit Events of the vr objects in unity inspector

    // Unity Event system allows you to call event handlers for events
    // that take place in Unity, such as entering a trigger
    void OnTriggerEnter(Collider col)
    {
        Debug.Log("TriggerCollision from: " + col.gameObject.name);

        if (IsRightController(col.gameObject))
        {
            rightIsEntered = true;
            // Both hands invoke the same event, so two hands entering raise OnEnter twice.
            OnEnter.Invoke();
        }
            
        else if (IsLeftController(col.gameObject))
        {
            leftIsEntered = true;
            OnEnter.Invoke();
        }
            
    }

    // Same for OnTriggerExit
    void OnTriggerExit(Collider col)
    {
        Debug.Log("TriggerExit from: " + col.gameObject.name);

        if (IsRightController(col.gameObject))
        {
            rightIsEntered = false;
            OnExit.Invoke();
        }
            
        else if (IsLeftController(col.gameObject))
        {
            leftIsEntered = false;
            // OnExit fires when one hand leaves, even if the other hand is still inside.
            OnExit.Invoke();
        }
            
    }

    // Whenever the behavior is disabled, release all inputs
    void OnDisable()
    {
        leftIsEntered = rightIsEntered = false;
        // Fires OnExit even if no hand was inside, so listeners must tolerate an extra exit.
        OnExit.Invoke();
    }

    // Checks if the right controller is the gameObject attached to Jalvirel VR Controller Input
    private bool IsRightController(GameObject go)
    {
        return go == Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVRControllerInputModule>.Instance.RightHandController.GameObject;
    }

    // Checks if the left controller is the gameObject attached to Jalvirel VR Controller Input
    private bool IsLeftController(GameObject go)
    {
        return go == Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVRControllerInputModule>.Instance.LeftHandController.GameObject;
    }


    // This is for testing
    public void textTest(string text)
    {
        Debug.Log(text);
    }

    [System.Serializable]
    public class TriggerZoneEvent : UnityEngine.Events.UnityEvent { }
    public TriggerZoneEvent OnEnter, OnExit;
}
