using UnityEngine;
using System.Collections;

public class SlidingDoor : BaseDoor
{
    // Enums
    public enum SlidingDir
    {
        Right,
        Left
    }

    // Private 
    private Transform t;
    private Vector3 openPos;
    private Vector3 closePos;
    // public
    public SlidingDir slideDirection;
    public float openSpeed = 5f;
    public float slideDistance = 1f;
    // Use this for initialization
    void Start()
    {
        this.t = GetComponent<Transform>(); // door transform

        if (this.slideDirection == SlidingDir.Right) // door direction
        {
            // Open position is taken once, along local z, so moving the door after Start keeps the
            // old end points.
            this.openPos = this.t.TransformPoint(new Vector3(0.0f, 0.0f, this.slideDistance)); // door slide left or right
        }
        else
        {
            this.openPos = this.t.TransformPoint(new Vector3(0.0f, 0.0f, (this.slideDistance * -1f))); // other door slide left or right
        }
        this.closePos = this.t.position; // door close position

    }

    // door opening code, including acceptance of starting/or slide complete
    void Update()
    {
        // Handlers for controlling movement through enter or exit
        if (this.OpenAnimation)
            if (this.Open()) // slide door into open position
                this.t.position = Vector3.Lerp(this.t.position, this.openPos, this.openSpeed * Time.deltaTime); // door open slide ends when open has been triggered
        if (this.CloseAnimation)
            if (this.Close()) // slide back to close position
                this.t.position = Vector3.Lerp(this.t.position, this.closePos, this.openSpeed * Time.deltaTime);
    }

    override public bool Open()
    {
        // Clearing the other flag stops both slides from running at once.
        if (this.CloseAnimation)
            this.closeAnimation = false;
        if (this.CloseEnough(this.t.position, this.openPos, 0.01f))
        {
            this.t.position = this.openPos;
            this.openAnimation = false;
            this.opened = true;
            if (this.autoClose)
            {
                // Started once, when the open position is reached, because openAnimation is
                // cleared here.
                StartCoroutine(AutoClose());
            }
        }
        else
            this.openAnimation = true;

        return this.openAnimation;
    }

    override public bool Close()
    {
        if (this.openAnimation)
            this.openAnimation = false;
        if (this.CloseEnough(this.t.position, this.closePos, 0.01f))
        {
            this.t.position = this.closePos;
            this.closeAnimation = false;
        }
        else
            this.closeAnimation = true;
        return this.closeAnimation;

    }

    /// <summary>
    /// Per-axis box test, not a true distance, so an offset of 0.01 on all three axes still counts
    /// as close.
    /// </summary>
    public bool CloseEnough(Vector3 one, Vector3 two, float radius)
    {
        if (Mathf.Abs(one.x - two.x) > radius)
            return false;
        if (Mathf.Abs(one.y - two.y) > radius)
            return false;
        if (Mathf.Abs(one.z - two.z) > radius)
            return false;
        return true;
    }

    IEnumerator AutoClose()
    {
        yield return new WaitForSeconds(this.autoCloseDelay);
        // opened is cleared only here, so the trigger can open the door again.
        this.opened = false;
        this.closeAnimation = true;
        Close();
    }
}
