/*
 * Lets subclasses supply a coroutine sequence. PlayAnimations stops the run it last started before
 * starting a fresh OnSelected, so repeated calls restart the sequence rather than overlap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class TeleportCollideRoot : MonoBehaviour {

    private Coroutine task;

    public abstract IEnumerator OnSelected();

    public void PlayAnimations()
    {
        if (task != null)
        {
            StopCoroutine(task);
        }
        task = StartCoroutine(OnSelected());
    }

}
