using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Moves an item toward a target transform over time, then parents it there; can also jump to a
/// target after a delay instead.
/// </summary>
public class LerpableObject : MonoBehaviour
{

    public bool matchRotation, matchScale;
    public bool matchPosition = true;
    public float power = 0.8f;

    [Serializable]
    public class TeleportEvent : UnityEvent { }

    private bool isLerping, isTeleporting;
    /// <summary>
    /// Overwritten on every lerp start as distance divided by initialSpeed, so the default is only
    /// used before the first lerp.
    /// </summary>
    private float timeTakenDuringLerp = 1.5f;
    public float initialSpeed = 1.0f;
    public float teleportDelay = 2.0f;

    private Vector3 startPosition;
    private Vector3 startRotation; 
    private Vector3 startScale; 
    private float timeStartedLerping;
    private Transform currTarget;

    public TeleportEvent OnTeleport;

    // Sets the position of the object to a lerped position toward the target
    public void LerpTowardsAndParent(Transform target)
    {

        isLerping = true;
        timeStartedLerping = Time.time;

        // Unparent the object when starting a lerp
        if (matchPosition)
            this.gameObject.transform.SetParent(null);

        // We set the starting transform values since this is when we start lerping
        startPosition = this.transform.position;
        // Euler angles are lerped component by component, so a turn from 350 to 10 degrees goes
        // the long way round through 180.
        startRotation = this.transform.eulerAngles;
        // Lossy scale is the world scale; on finishing, localScale is set to one, which keeps that
        // world scale only if the target's parents are unscaled.
        startScale = this.transform.lossyScale;

        currTarget = target;
        float distance = Vector3.Distance(startPosition, currTarget.position);

        // Example: 3 units at initialSpeed 1.5 gives 2 seconds. A zero distance gives 0 seconds,
        // so the next step divides by zero, gets infinity or NaN, and never reaches the finish
        // check.
        timeTakenDuringLerp = distance / initialSpeed;

    }

    private void OnDisable()
    {
        isLerping = false;
        isTeleporting = false;
        ResetTransform();
    }

    void FixedUpdate()
    {
        if (isLerping)
        {
            // When we start a lerp, we set the time, and use this to calculate percentage over time
            float timeSinceStarted = Time.time - timeStartedLerping;
            // Above 1.0 when running late; Vector3.Lerp clamps its factor, so position and scale
            // do not overshoot.
            float percentageComplete = timeSinceStarted / timeTakenDuringLerp;

            // We use it to the power of an adjustable number to determine how steep the lerp approaches the target.
            percentageComplete = Mathf.Pow(percentageComplete, power);

            // We Lerp a separate transform to match our target
            if (matchPosition)
                this.gameObject.transform.position = Vector3.Lerp(startPosition, currTarget.transform.position, percentageComplete);
            if (matchRotation)
                this.transform.eulerAngles = Vector3.Lerp(startRotation, currTarget.transform.eulerAngles, percentageComplete);
            if (matchScale)
                this.transform.localScale = Vector3.Lerp(startScale, currTarget.transform.lossyScale, percentageComplete);

            // The finish check uses the value after the power curve. For any positive power it
            // crosses 1.0 at the same moment as the linear value.
            if (percentageComplete >= 1.0f)
            {
                isLerping = false;
                // When we finish the lerp, we parent ourselves to the new target and reset rotation and scale
                if (matchPosition)
                {
                    // Parenting keeps the world position, which is already the target's position
                    // at this point, so the local offset ends up near zero.
                    this.gameObject.transform.SetParent(currTarget);
                }
                if (matchRotation)
                    this.transform.localEulerAngles = new Vector3(0, 0, 0);
                if (matchScale)
                    this.transform.localScale = new Vector3(1, 1, 1);
            }
        }
    }

    public void WaitThenTeleport(Transform target)
    {
        isTeleporting = true;
        StartCoroutine(TeleportAfterDelay(teleportDelay, target));
    }

    private IEnumerator TeleportAfterDelay(float delay, Transform target)
    {
        Rigidbody rb = this.gameObject.GetComponent<Rigidbody>();

        // Setting isLerping false stops any lerp already running, so FixedUpdate does not fight
        // the teleport.
        currTarget = target;
        isLerping = false;

        yield return new WaitForSeconds(delay);
        // Invoke method defined for the teleport event
        OnTeleport.Invoke();

        // Waits a frame for OnTeleport
        yield return new WaitForEndOfFrame();

        if (rb != null)
        {
            // Disables the gameobject's rigidbody to avoid problems with parenting
            rb.isKinematic = true;
            rb.useGravity = false;
            // Waits another frame for rb to become kinematic
            yield return new WaitForEndOfFrame();
        }

        // Parents the gameobject to the parent and
        // resets the localPosition, localScale, and localRotation
        if (matchPosition)
        {
            // The object is parented before its local values are zeroed; zeroing first would place
            // it relative to the old parent.
            this.gameObject.transform.SetParent(currTarget);
            yield return new WaitForEndOfFrame();
            this.gameObject.transform.localPosition = new Vector3(0, 0, 0);
        }

        if (matchRotation)
            this.transform.localEulerAngles = new Vector3(0, 0, 0);
        if (matchScale)
            this.transform.localScale = new Vector3(1, 1, 1);

        if (matchPosition)
        {
            // Waits yet another frame before
            // setting the localPosition to 0 again
            // (Done to avoid some odd rotation issues with parenting)
            yield return new WaitForEndOfFrame();
            this.gameObject.transform.localPosition = new Vector3(0, 0, 0);
        }

        // While this is true, ResetTransform does nothing, so a reset mid-teleport does not
        // override it.
        isTeleporting = false;
    }

    public void ResetTransform()
    {
        // These resets were added to handle the following:
        //  When an object becomes active, the local position/scale may not be 0. 
        //  If the object is dropped while inactive (while being held), the resulting position is not as expected.
        //  rigidbody.isKinematic check - if the object has gravity and is currently falling, we want to keep it as is

        Rigidbody rb = this.gameObject.GetComponent<Rigidbody>();

        // Resets only a kinematic body that is not moving under its own logic; a falling,
        // non-kinematic body keeps its pose.
        if (rb != null && rb.isKinematic && !isLerping && !isTeleporting)
        {
            this.gameObject.transform.localEulerAngles = Vector3.zero;
            this.gameObject.transform.localPosition = Vector3.zero;
            this.gameObject.transform.localScale = Vector3.one;
        }
    }
}
