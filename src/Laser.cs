/*
 * Draws a laser with a LineRenderer. Setup caches the renderer, sizes its positions and a matching
 * point array, and sets the enabled state. The point properties then write to both the array and
 * the renderer, and Update scrolls the texture.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class Laser : MonoBehaviour {

    /// <summary> Only call in tested, required situations, e.g. adding Laser script to a blank gameobject at runttime </summary>
    public void _refreshLineRef()
    {
        line = GetComponent<LineRenderer>();
    }


    protected LineRenderer line;
    [SerializeField]
    protected Color laserColor;
    public float laserMovementSpeed = .1f;

    public bool Remote { get; set; }

    public Color color
    {
        get
        {
            return laserColor;
        }
        set
        {
            this.laserColor = value;
            // Before Setup has cached the renderer, only the stored color changes.
            if(line!= null)
            {
                line.startColor = line.endColor = value;
            }
        }
    }

    protected virtual void Start()
    {
        Setup();
    }

    public virtual void Setup()
    {
        Setup(true, 2);
    }
    public virtual void Setup(bool startsActive)
    {
        Setup(startsActive, 2);
    }

    public virtual void Setup(bool startsActive, int vertexCount)
    {
        _refreshLineRef();
        line.numPositions = vertexCount;
        linePoints = new Vector3[vertexCount];
        enabled = startsActive;
        // Assigning enabled fires OnEnable or OnDisable only when the value changes, so the
        // matching handler is called directly to keep the renderer in step.
        if (this.enabled)
            OnEnable();
        else
            OnDisable();
    }

    protected Vector3[] linePoints;
    public Vector3 StartPoint
    {
        get
        {
            return linePoints[0];
        }
        set
        {
            linePoints[0] = value;
            line.SetPosition(0, value);
        }
    }
    public Vector3 EndPoint
    {
        get
        {
            // The last slot is the end point: with the default two vertices that is index 1.
            return linePoints[linePoints.Length - 1];
        }
        set
        {
            linePoints[linePoints.Length - 1] = value;
            line.SetPosition(linePoints.Length - 1, value);
        }
    }

    public Vector3[] LinePoints
    {
        get
        {
            return linePoints;
        }
        set
        {
            // The given array is kept by reference, so later edits to it show in StartPoint and
            // EndPoint but not on the renderer until it is set again.
            this.linePoints = value;
            line.SetPositions(value);
        }
    }

    protected virtual void Update()
    {
        // At the default speed of 0.1, the texture offset moves 0.1 units along x per second.
        if (laserMovementSpeed != 0)
            line.material.mainTextureOffset += Vector2.right * laserMovementSpeed * Time.deltaTime;
    }

    protected virtual void OnEnable()
    {
        if(line != null)
            line.enabled = true;
    }

    protected virtual void OnDisable()
    {
        if(line!= null)
            line.enabled = false;
    }
}
