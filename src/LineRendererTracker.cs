using UnityEngine;

// This script is added to any line renderer with a start
// and end transform or empty object.
// This allows the line render to operate just as any other transform
// It also allows for parenting the line to the parent transform.
public class LineRendererTracker : MonoBehaviour
{

    /// <summary>
    /// The line must have at least two positions, because index 0 and index 1 are written.
    /// </summary>
    public LineRenderer line;
    public Transform startPoint, endPoint;

    // Start is called before the first frame update
    void Start()
    {
        // Gets a LineRender if there isn't one already assigned
        if (line == null)
            line = this.gameObject.GetComponent<LineRenderer>();

        MatchTransform();
    }

    // Match Local Position of the Start and End Points
    // Converting the world positions into the line's local space before setting them
    private void MatchTransform()
    {
        // SetPosition reads world or local space depending on this flag. The points are stored
        // in local space, so they follow this transform from then on.
        line.useWorldSpace = false;
        line.SetPosition(0, line.transform.InverseTransformPoint(startPoint.transform.position));
        line.SetPosition(1, line.transform.InverseTransformPoint(endPoint.transform.position));
    }
}
