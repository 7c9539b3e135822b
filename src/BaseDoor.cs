using UnityEngine;

/// <summary>
/// Base for doors driven by the trigger below. Open and Close here only log and return false, so a
/// subclass must override them.
/// </summary>
public class BaseDoor : MonoBehaviour
{
    // dependencies
    public AudioClip slidingdoor; //Door Audio
    //public
    public bool autoClose = true; //should the door close by itself?

    public float autoCloseDelay = 5f; //time till door closes

    /// <summary>
    /// When false, the trigger only plays the door sound and never moves the door.
    /// </summary>
    public bool UseTriggers; //should it be automagic
    //protected
    protected bool opened = false;

    protected bool openAnimation = false;
    protected bool closeAnimation = false;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    /*
     * Public Accessors
     */

    public bool Opened
    {
        get { return this.opened; }
    }

    public bool CloseAnimation
    {
        get { return this.closeAnimation; }
    }

    public bool OpenAnimation
    {
        get { return this.openAnimation; }
    }


    /*
     * Public Methods
     * 
     * 
     * 
     * 
     * 
     * These base methods must be overridden 
     * 
     *  */
    public virtual bool Open()
    {
        Debug.Log(
            "This method needs to be overridden."
            );
        return false;
    }

    public virtual bool Close()
    {
        Debug.Log(
            "This method needs to be overridden."
            );
        return false;
    }

    /// <summary>
    /// Runs on every physics step while a collider stays inside the trigger, so the sound restarts
    /// each step. Needs an AudioSource on this object.
    /// </summary>
    void OnTriggerStay(Collider other) //player collider in range of door
    {
        GetComponent<AudioSource>().PlayOneShot(slidingdoor, 1); // door sound playback
        if (UseTriggers) //use smart triggers?
        {
            if (!this.Opened && !this.OpenAnimation) //if not opened and open animation isn't currently running open the door 
                Open();
            else
                // if autoClose isn't on, already opened and there's not a close animation in play close it.
                if (!autoClose && this.Opened && !this.CloseAnimation)
                    Close();
        }
    }
}
