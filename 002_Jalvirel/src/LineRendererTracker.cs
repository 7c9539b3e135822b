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
    // Changing to world space, setting the position, then setting back to local space
    private void MatchTransform()
    {
        // SetPosition reads world or local space depending on this flag. Turning it back off
        // afterwards makes the stored points local, so they follow this transform from then on.
        line.useWorldSpace = true;
        line.SetPosition(0, startPoint.transform.position);
        line.SetPosition(1, endPoint.transform.position);
        line.useWorldSpace = false;
    }
}
