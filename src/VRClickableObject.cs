using UnityEngine;

/// <summary>
/// Fires click events when a chosen hand is inside the trigger and presses a grab button. Each hand
/// can only begin one click at a time.
/// </summary>
public class VRClickableObject : MonoBehaviour
{
    public enum ClickableState { LeftOnly, RightOnly, Both };
    public ClickableState clickState = ClickableState.Both;

    /// <summary>
    /// Both flags are read only in Start, so changing them later has no effect.
    /// </summary>
    public bool leftController;
    public bool rightController;

    public ClickableEvent OnBeginClick, OnReleaseClick;

    private bool rightIsEntered, leftIsEntered;
    private bool rightIsGrabbed, leftIsGrabbed;
    private Transform originalParent;

    Jalvirel.VR.VirtualButton leftButton;
    Jalvirel.VR.VirtualButton rightButton;
    Jalvirel.VR.VirtualButton leftButton2;
    Jalvirel.VR.VirtualButton rightButton2;

    void Start()
    {
        // As the name states, Jalvirel.JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance gives you an instance of
        // the input module. From there, you can find the virtual button you need by
        // calling GetVirtualButtonByName. 
        leftButton = Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVirtualButtonInputModule>.Instance.GetVirtualButtonByName("LeftGrab");
        // Any of these buttons may be null; each one is registered only if it is found.
        rightButton = Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVirtualButtonInputModule>.Instance.GetVirtualButtonByName("RightGrab");
        leftButton2 = Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVirtualButtonInputModule>.Instance.GetVirtualButtonByName("LeftGrab2");
        rightButton2 = Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVirtualButtonInputModule>.Instance.GetVirtualButtonByName("RightGrab2");

        // Once you have the virtual button, you can call GetCallbackEventForButtonState to get a CallbackEvent.
        // Similar to UnityEvent, a CallbackEvent has a Register function that allows you to register a method to get
        // invoked when the desired event occurs.

        if (rightButton != null && rightController)
        {
            // Both grab buttons of a hand share one handler. Pressing the second button while the
            // first is held is ignored, because rightIsGrabbed is already set.
            rightButton.GetCallbackEventForButtonState(Jalvirel.VR.VirtualButton.ButtonState.OnPress).Register(RightPressed);
            rightButton.GetCallbackEventForButtonState(Jalvirel.VR.VirtualButton.ButtonState.OnRelease).Register(RightReleased);
        }      
        if (leftButton != null && leftController)
        {
            leftButton.GetCallbackEventForButtonState(Jalvirel.VR.VirtualButton.ButtonState.OnPress).Register(LeftPressed);
            leftButton.GetCallbackEventForButtonState(Jalvirel.VR.VirtualButton.ButtonState.OnRelease).Register(LeftReleased);
        }        
        if (rightButton2 != null && rightController)
        {
            rightButton2.GetCallbackEventForButtonState(Jalvirel.VR.VirtualButton.ButtonState.OnPress).Register(RightPressed);
            rightButton2.GetCallbackEventForButtonState(Jalvirel.VR.VirtualButton.ButtonState.OnRelease).Register(RightReleased);
        }        
        if (leftButton2 != null && leftController)
        {
            leftButton2.GetCallbackEventForButtonState(Jalvirel.VR.VirtualButton.ButtonState.OnPress).Register(LeftPressed);
            leftButton2.GetCallbackEventForButtonState(Jalvirel.VR.VirtualButton.ButtonState.OnRelease).Register(LeftReleased);
        }
    }

    // Unity Event system allows you to call event handlers for events
    // that take place in Unity, such as entering a trigger
    void OnTriggerEnter(Collider col)
    {
        Debug.Log("TriggerCollision from: " + col.gameObject.name);

        // The right hand is checked first, so one object that is both hand controllers counts as
        // right only.
        if (IsRightController(col.gameObject))
            rightIsEntered = true;
        else if (IsLeftController(col.gameObject))
            leftIsEntered = true;
    }

    // Same for OnTriggerExit
    void OnTriggerExit(Collider col)
    {
        if (IsRightController(col.gameObject))
            rightIsEntered = false;
        else if (IsLeftController(col.gameObject))
            leftIsEntered = false;
    }

    // Called when Right Button is pressed
    private void RightPressed()
    {
        if (rightIsEntered && !rightIsGrabbed)
        {
            if (clickState == ClickableState.Both || clickState == ClickableState.RightOnly)
            {
                // Disabled components still receive registered callbacks, so this check is what
                // lets the menu controllers turn clicking off.
                if (this.enabled)
                {
                    rightIsGrabbed = true;
                    OnBeginClick.Invoke();
                }
            }
        }
    }

    // Called when Left Button is pressed
    private void LeftPressed()
    {
        if (leftIsEntered && !leftIsGrabbed)
        {
            if (clickState == ClickableState.Both || clickState == ClickableState.LeftOnly)
            {
                if (this.enabled)
                {
                    leftIsGrabbed = true;
                    OnBeginClick.Invoke();
                }
            }
        }
    }

    // Called when Right Button is released
    private void RightReleased()
    {
        // Releasing does not check this.enabled, so a click that started before the component was
        // disabled can still end.
        if (rightIsGrabbed)
        {
            if (clickState == ClickableState.Both || clickState == ClickableState.RightOnly)
            {
                rightIsGrabbed = false;
                OnReleaseClick.Invoke();
            }
        }
    }

    // Called when Left Button is released
    private void LeftReleased()
    {
        if (leftIsGrabbed)
        {
            if (clickState == ClickableState.Both || clickState == ClickableState.LeftOnly)
            {
                leftIsGrabbed = false;
                OnReleaseClick.Invoke();
            }
        }
    }

    // Whenever the behavior is disabled, release all inputs
    void OnDisable()
    {
        // With the hand flags cleared, a later press cannot begin a click until the hand re-enters
        // the trigger.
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

    // Optional function to attach the VR Clickable object to the controller
    // Can be used to allow the object to retain gravity or other desired attributes.
    // (Ex. micrphone).
    public void attachToController(bool isRight)
    {
        // Handling Transform
        originalParent = this.gameObject.transform.parent;

        // The parent is replaced without a grabbed flag, so a second call overwrites
        // originalParent with the controller itself.
        if (isRight)
            this.gameObject.transform.SetParent(Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVRControllerInputModule>.Instance.RightHandController.Transform);
        else
            this.gameObject.transform.SetParent(Jalvirel.JalvirelInputModule<Jalvirel.VR.JalvirelVRControllerInputModule>.Instance.LeftHandController.Transform);
    }

    
    // This is for testing
    public void textTest(string text)
    {
        Debug.Log(text);
    }

    [System.Serializable]
    public class ClickableEvent : UnityEngine.Events.UnityEvent { }
}
