/*
 * Base behaviour that syncs an object's local scale and position through an MSNetworkDesignator's
 * customFloats array and tracks who controls the object. Start makes sure a designator and a
 * draggable object exist, seeds customFloats from the transform, subscribes to the designator's
 * data channel and control toggle, and then calls the subclass Init. The toggle callback marks the
 * object registered and switches between two states: Local copies transform values into
 * customFloats each frame, and Remote copies customFloats into the transform. TakeControl runs the
 * subclass coroutine, which waits for that first toggle before requesting control.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using Jalvirel;
using Jalvirel.Serialization;
using Jalvirel.VR;

public abstract class ICNetworkedObject : MonoBehaviour
{
    protected MSNetworkDesignator netDesignator;
    protected JalvirelVRDraggableObject draggableObject;

    public enum ControlState
    {
        Local,
        Remote,
        None
    }
    /// <summary>
    /// Starts as None, in which Update does nothing; the first ToggleControlState call moves it to
    /// Local or Remote.
    /// </summary>
    public ControlState controlState = ControlState.None;
    /// <summary>
    /// Set true by the first ToggleControlState call; the TakeControl coroutines wait on it.
    /// </summary>
    public bool HasBeenRegistered = false;

    protected abstract IEnumerator TakeControlWhenNDRegistered();

    protected abstract void DataChannelUpdate(string channel, List<string> data);

    public abstract void Init();
    
    public void TakeControl()
    {
        new Task(TakeControlWhenNDRegistered());
    }

    protected void Start()
    {
        //Scale and Position Handled by MSNetwork Designator

        netDesignator = GetComponent<MSNetworkDesignator>();
        if (netDesignator == null)
        {
            netDesignator = this.gameObject.AddComponent<MSNetworkDesignator>();
        }
        if (netDesignator != null)
        {
            // Layout of customFloats: indices 0-2 hold local scale x, y, z and indices 3-5 hold
            // local position x, y, z; a non-empty array is kept as is.
            if (Utils.IsNullOrEmpty(netDesignator.customFloats))
            {
                netDesignator.customFloats = new float[6];
                netDesignator.customFloats[0] = transform.localScale.x;
                netDesignator.customFloats[1] = transform.localScale.y;
                netDesignator.customFloats[2] = transform.localScale.z;
                netDesignator.customFloats[3] = transform.localPosition.x;
                netDesignator.customFloats[4] = transform.localPosition.y;
                netDesignator.customFloats[5] = transform.localPosition.z;
            }
          
            netDesignator.updateDataChannel += this.DataChannelUpdate;
            netDesignator.RegisterLocalToggle(this.ToggleControlState);
            netDesignator.tickRate = MSNetworkDesignator.TickUpdatePriority.Max;
            var id = GetComponent<Jalvirel.Serialization.UniqueId>();
                if (id != null)
                    netDesignator.sceneId = id.GUID;
        }

        draggableObject = GetComponent<JalvirelVRDraggableObject>();
        if (draggableObject == null)
        {
            draggableObject = this.gameObject.AddComponent<JalvirelVRDraggableObject>();
        }
        if (draggableObject != null)
        {
            //This doesn't seem to be proper.  Not sure why multiple registrations are occurring.
            draggableObject.OnTakeControl -= this.TakeControl;
            // Removing before adding leaves at most one TakeControl subscription from this
            // instance, since removing a handler that is absent does nothing.
            draggableObject.OnTakeControl += this.TakeControl;
        }

        this.Init();
    }

    protected void Update()
    {
        if (controlState == ControlState.Remote)
        {
            // Remote values are applied only where they differ: with customFloats[3..5] at (1, 0,
            // 2) and localPosition at (1, 0, 0), the position is rewritten and the scale is left
            // alone.
            if (!Utils.IsNullOrEmpty(netDesignator.customFloats))
            {
                if (ScaleHasChanged())
                {
                    transform.localScale = new Vector3(netDesignator.customFloats[0], netDesignator.customFloats[1], netDesignator.customFloats[2]);
                }
                if (PositionHasChanged())
                {
                    transform.localPosition = new Vector3(netDesignator.customFloats[3], netDesignator.customFloats[4], netDesignator.customFloats[5]);
                }
            }
        }
        else if (controlState == ControlState.Local)
        {
            // This branch indexes customFloats without an empty check and needs the six entries
            // allocated by Start or ToggleControlState.
            if (ScaleHasChanged())
            {
                netDesignator.customFloats[0] = transform.localScale.x;
                netDesignator.customFloats[1] = transform.localScale.y;
                netDesignator.customFloats[2] = transform.localScale.z;
            }
            if (PositionHasChanged())
            {
                netDesignator.customFloats[3] = transform.localPosition.x;
                netDesignator.customFloats[4] = transform.localPosition.y;
                netDesignator.customFloats[5] = transform.localPosition.z;
            }
        }
        else if (controlState == ControlState.None)
        {
        }
    }

    protected bool ScaleHasChanged()
    {
        // Uses exact float equality, so a difference in any single component counts as a change.
        return !(netDesignator.customFloats[0] == transform.localScale.x && 
            netDesignator.customFloats[1] == transform.localScale.y && 
            netDesignator.customFloats[2] == transform.localScale.z);
    }

    protected bool PositionHasChanged()
    {
        return !(netDesignator.customFloats[3] == transform.localPosition.x 
            && netDesignator.customFloats[4] == transform.localPosition.y 
            && netDesignator.customFloats[5] == transform.localPosition.z);
    }
    
    protected void ToggleControlState(bool local)
    {
        if (!HasBeenRegistered)
        {
            HasBeenRegistered = true;
        }

        if (local)
        {
            // Coming from None, a zeroed array replaces the seeded values; the next Update then
            // sees a change, unless the transform is all zero, and copies the current transform
            // in.
            if (controlState == ControlState.None)
            {
                //Take control of ND custom floats
                netDesignator.customFloats = new float[6];
            }
            
            controlState = ControlState.Local;
            if (draggableObject != null)
            {
                draggableObject.IsRemotelyControlled = false;
            }
        }
        else
        {
            // From here on, Update pulls values from customFloats into the transform.
            controlState = ControlState.Remote;
            if (draggableObject != null)
            {
                draggableObject.IsRemotelyControlled = true;
            }
            netDesignator.ResignControl();
        }
    }

    /// <summary>
    /// Passes the data straight to the designator's channel; this only works after Start has
    /// assigned netDesignator.
    /// </summary>
    public void AddDataToChannel(string channel, List<string> data)
    {
        netDesignator.AddDataToChannel(channel, data);
    }
}
