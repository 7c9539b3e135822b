/*
 * Networked object for a plain transform, with no extra setup or channel handling; taking control
 * waits for designator registration, marks the draggable as locally controlled, then requests
 * control.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using Jalvirel;
using Jalvirel.Serialization;
using Jalvirel.VR;

public class ICNetworkedTransform : ICNetworkedObject
{
    public override void Init()
    {
    }

    protected override void DataChannelUpdate(string channel, List<string> data)
    {
    }

    protected override IEnumerator TakeControlWhenNDRegistered()
    {
        yield return new WaitUntil(() => HasBeenRegistered);

        if (draggableObject != null)
        {
            draggableObject.IsRemotelyControlled = false;
        }
        netDesignator.RequestControl();
    }
}
