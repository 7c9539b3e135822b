using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// This script turns off the gameobject after a set delay
public class TurnOffAfterTime : MonoBehaviour
{
    /// <summary>
    /// Stored only once, so after the first enable the object always returns to that same parent.
    /// </summary>
    private Transform originalParent;

    public float delay = 1.0f;

    private void OnEnable()
    {
        // remember the original parent
        if (originalParent == null)
            originalParent = this.transform.parent;

        // reset transform to parent's transform in case it was static when it was disabled
        this.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
        // Zeroed while still parented, so the effect starts at the parent's position and rotation
        // before being unparented.
        this.transform.localEulerAngles = new Vector3(0, 0, 0);

        // unparent object to prevent scaling issues
        this.transform.SetParent(null);

        // Coroutines stop when the object is disabled, so each enable starts a fresh timer.
        StartCoroutine(WaitThenDisable());
    }

    // waits for delay seconds then sets parent back to original parent
    // and the gameobject active to false for object pooling
    IEnumerator WaitThenDisable()
    {
        yield return new WaitForSeconds(delay);

        // The parent is restored before deactivation, so the pooled object is back under its owner
        // when inactive.
        this.transform.SetParent(originalParent);
        this.gameObject.SetActive(false);
    }

}
