/// <summary>
/// Keyboard test harness for networked lines. Start registers LineUpdate with MSNetwork, and the
/// ids reported there are the only source of lineIds. Update's key presses send create and delete
/// requests whose effects come back later through that callback. Both delete keys do nothing until
/// at least one line has been reported.
/// </summary>
public class LinesExample : UnityEngine.MonoBehaviour
{
    public UnityEngine.KeyCode createLinesKey = UnityEngine.KeyCode.Period;
    public UnityEngine.KeyCode deleteLineKey = UnityEngine.KeyCode.Comma;
    public UnityEngine.KeyCode deleteLineByName = UnityEngine.KeyCode.M;
    System.Collections.Generic.List<int> lineIds = new System.Collections.Generic.List<int>();

    void Start()
    {
        MSNetwork.RegisterForLineUpdates(LineUpdate);
    }

    void Update()
    {
        if (UnityEngine.Input.GetKeyDown(createLinesKey))
        {
            System.Collections.Generic.List<UnityEngine.Vector3> points = new System.Collections.Generic.List<UnityEngine.Vector3>();
            // Builds ten points from (3, 0, 3) to (3, 9, 3), forming a vertical line with one unit
            // per step.
            for (int i = 0; i < 10; i++)
            {
                UnityEngine.Vector3 p = new UnityEngine.Vector3(3f, i, 3f);
                points.Add(p);
            }

            string name = "Test Line " + lineIds.Count;
            UnityEngine.Debug.Log("Submit line create request: " + name);
            MSNetwork.CreateLine(name, points.ToArray(), UnityEngine.Color.red);
        }

        if (UnityEngine.Input.GetKeyDown(deleteLineKey))
        {
            if (lineIds.Count > 0)
            {
                int lastlineId = lineIds[lineIds.Count - 1];
                UnityEngine.Debug.Log("Submit request to delete line id " + lastlineId);
                MSNetwork.DeleteLine(lastlineId);
            }
        }

        if (UnityEngine.Input.GetKeyDown(deleteLineByName))
        {
            if (lineIds.Count > 0)
            {
                MSNetwork.DeleteLineByName("Test Line 0");
            }
        }
    }

    void LineUpdate(int lineId, string lineName, UnityEngine.Vector3[] allPoints, UnityEngine.Color color)
    {
        // Null points signal a deletion. Any other array is treated as a new line, and its id is
        // appended.
        if (allPoints == null)
        {
            UnityEngine.Debug.LogWarning("Line deleted (" + lineId + "): " + lineName);
            lineIds.Remove(lineId);
        }
        else
        {
            UnityEngine.Debug.Log("Line added (" + lineId + "): " + lineName);
            lineIds.Add(lineId);
        }
    }
}
