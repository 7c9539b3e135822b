/*
 * Networked object for a creator container. Init subscribes TakeControl to the container's
 * OnControlTaken. Taking control waits for designator registration, requests control, marks the
 * container Local, and asks each child's ICNetworkedTransform to take control too.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using Jalvirel;
using Jalvirel.Serialization;
using Jalvirel.VR;

public class ICNetworkedContainer : ICNetworkedObject
{
    JalvirelCreatorContainer container;

    public override void Init()
    {
        container = GetComponent<JalvirelCreatorContainer>();

        if (container != null)
        {
            container.OnControlTaken += this.TakeControl;
        }
    }

    protected override IEnumerator TakeControlWhenNDRegistered()
    {
        yield return new WaitUntil(() => HasBeenRegistered);
        netDesignator.RequestControl();
        controlState = ControlState.Local;

        // Only direct children are visited, because enumerating a Transform does not recurse.
        foreach (Transform child in transform)
        {
            var icNetTransform = child.GetComponent<ICNetworkedTransform>();
            if(icNetTransform != null)
                icNetTransform.TakeControl();
            else 
                Debug.Log("Child does not have ICNetworkTransformObject.");
        }
    }

    protected override void DataChannelUpdate(string channel, List<string> data)
    {
        
    }
}
