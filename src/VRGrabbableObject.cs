using UnityEngine;

/// <summary>
/// Parents the object to a hand while that hand's click button is held, and hides that hand's
/// avatar model during the grab.
/// </summary>
public class VRGrabbableObject : MonoBehaviour
{
    private bool rightIsEntered, leftIsEntered;
    private bool rightIsGrabbed, leftIsGrabbed;
    private Transform originalParent;

    void Start()
    {
        // Registers press and release callbacks on both controllers' click buttons
        Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVRControllerInputModule>.Instance.RightClickEventButton.GetCallbackEventForButtonState(Jalvirel.VR.VirtualButton.ButtonState.OnPress).Register(RightPressed);
        // Callbacks are registered in Start and nothing here unregisters them, so they keep firing
        // while the component is disabled.
        Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVRControllerInputModule>.Instance.LeftClickEventButton.GetCallbackEventForButtonState(Jalvirel.VR.VirtualButton.ButtonState.OnPress).Register(LeftPressed);

        Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVRControllerInputModule>.Instance.RightClickEventButton.GetCallbackEventForButtonState(Jalvirel.VR.VirtualButton.ButtonState.OnRelease).Register(RightReleased);
        Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVRControllerInputModule>.Instance.LeftClickEventButton.GetCallbackEventForButtonState(Jalvirel.VR.VirtualButton.ButtonState.OnRelease).Register(LeftReleased);
    }

    // Unity Event system allows you to call event handlers for events
    // that take place in Unity, such as entering a trigger
    void OnTriggerEnter(Collider col)
    {
        Debug.Log("TriggerCollision from: " + col.gameObject.name);

        if (IsRightController(col.gameObject))
            rightIsEntered = true;
        else if (IsLeftController(col.gameObject))
            leftIsEntered = true;
    }

    // Same for OnTriggerExit
    void OnTriggerExit(Collider col)
    {
        Debug.Log("TriggerExit from: " + col.gameObject.name);

        if (IsRightController(col.gameObject))
            rightIsEntered = false;
        else if (IsLeftController(col.gameObject))
            leftIsEntered = false;
    }

    // Called when Right Button is pressed
    private void RightPressed()
    {
        Debug.Log("Right is Pressed: " + rightIsEntered + rightIsGrabbed);

        if (rightIsEntered && !rightIsGrabbed && isActiveAndEnabled)
        {
            // The object is attached before the flag is set and the event fires, so listeners see
            // it already parented to the hand.
            attachToController(true);
            rightIsGrabbed = true;
            OnBeginGrab.Invoke();

            Transform t = Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVRControllerInputModule>.Instance.RightHandController.OVRAvatarHandTransform;
            // Hides the avatar hand so it does not show through the held object; it is shown again
            // on release.
            if (t != null) t.gameObject.SetActive(false);
        }
    }

    // Called when Left Button is pressed
    private void LeftPressed()
    {
        Debug.Log("Left is pressed: " + leftIsEntered + leftIsGrabbed);

        if (leftIsEntered && !leftIsGrabbed && isActiveAndEnabled)
        {
            attachToController(false);
            leftIsGrabbed = true;
            OnBeginGrab.Invoke();

            Transform t = Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVRControllerInputModule>.Instance.LeftHandController.OVRAvatarHandTransform;
            if (t != null) t.gameObject.SetActive(false);
        }
    }

    // Called when Right Button is released
    private void RightReleased()
    {
        Debug.Log("Right is released: " + rightIsEntered + rightIsGrabbed);

        if (rightIsGrabbed)
        {
            // Restores the parent saved at grab time. If both hands grabbed, the parent saved by
            // the first grab is kept.
            this.gameObject.transform.SetParent(originalParent);

            rightIsGrabbed = false;

            Transform t = Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVRControllerInputModule>.Instance.RightHandController.OVRAvatarHandTransform;
            if (t != null) t.gameObject.SetActive(true);
            // The release event fires after the object is unparented and the hand is shown again.
            OnReleaseGrab.Invoke();
        }
    }

    // Called when Left Button is released
    private void LeftReleased()
    {
        Debug.Log("Left is released: " + leftIsEntered + leftIsGrabbed);

        if (leftIsGrabbed)
        {
            this.gameObject.transform.SetParent(originalParent);

            leftIsGrabbed = false;

            Transform t = Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVRControllerInputModule>.Instance.LeftHandController.OVRAvatarHandTransform;
            if (t != null) t.gameObject.SetActive(true);
            OnReleaseGrab.Invoke();
        }
    }

    // Whenever the behavior is disabled, release all inputs
    void OnDisable()
    {
        // Ends any grab in progress so the object is not left attached to a hand while disabled.
        LeftReleased();
        RightReleased();

        leftIsEntered = rightIsEntered = false;
    }

    // Checks the gameobject entering the trigger
    private bool IsRightController(GameObject go)
    {
        return go == Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVRControllerInputModule>.Instance.RightHandController.GameObject;
    }

    // Checks the gameobject entering the trigger
    private bool IsLeftController(GameObject go)
    {
        return go == Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVRControllerInputModule>.Instance.LeftHandController.GameObject;
    }

    // Parents the object with the controller they are interacting with
    public void attachToController(bool isRight)
    {
        // Handling Transform
        if (!rightIsGrabbed && !leftIsGrabbed)
            originalParent = this.gameObject.transform.parent;

        if (isRight)
            this.gameObject.transform.SetParent(Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVRControllerInputModule>.Instance.RightHandController.Transform);
        else
            this.gameObject.transform.SetParent(Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVRControllerInputModule>.Instance.LeftHandController.Transform);
    }

    public void textTest(string text)
    {
        Debug.Log(text);
    }

    // Calls an event object that allows for dynamic modification
    [System.Serializable]
    public class GrabbableEvent : UnityEngine.Events.UnityEvent { }
    public GrabbableEvent OnBeginGrab, OnReleaseGrab;
}
