using System.Collections.Generic;
using Jalvirel;
using UnityEngine;

/// <summary>
/// Behaviour for Jalvirel Creator Containers
/// </summary>
public class JalvirelCreatorContainer : MonoBehaviour, IActionOriginator
{		
	/// <summary>
	/// the container number
	/// </summary>
    public int ContainerNumber;

    /// <summary>
    /// the unqiue id for the container
    /// </summary>
    public string ContainerId;
	
	/// <summary>
	/// Event that Fires when this container has taken control over the editing of objects 
	/// This is the trigger to unequip any active Creator priority window objects
	/// </summary>
    public event ControlTakenEventHandler OnControlTaken;
    /// <summary>
    /// The action and its data are reused on every GetActions call; only the target is replaced
    /// each time.
    /// </summary>
    private JalvirelAction moveRotateScaleAction;
    private JalvirelAction.MoveRotateScale moveActionData = new JalvirelAction.MoveRotateScale();
    
    /// <summary>
    /// Init move rotate scale action
    /// </summary>
    void Start()
    {
        // These flags are fixed once here, so every action this container emits sets position,
        // rotation and scale directly on a single object.
        moveActionData.targetType = JalvirelAction.TargetType.SingleObject;
        moveActionData.changeType = JalvirelAction.MoveRotateScale.ChangeType.SetDirectly;
        moveActionData.changePosition = true;
        moveActionData.changeRotation = true;
        moveActionData.changeScale = true;
    }
    
    /// <summary>
    /// Tell Jalvirel Creator that this Widget is taking control, need to tell all other Creator Widgets to unequip
    /// </summary>
    public void TakeControl()
    {
        // Does nothing when no handler is subscribed.
        if(OnControlTaken != null) OnControlTaken();
    }
    
    /// <summary>
    /// Fulfilment of the Interface IActionOriginator to Pass on Jalvirel Actions
    /// </summary>
    /// <returns>a list of JalvirelActions to be performed</returns>
    public IEnumerable<JalvirelAction> GetActions()
    {
        // The target is rebuilt on each call so the action always points at this container's
        // current transform.
        moveActionData.MoveRotateScaleTargets = new TransformCollection{SingleObject = transform};
        moveRotateScaleAction = new JalvirelAction(moveActionData);
        return new []{moveRotateScaleAction};
    }
}
