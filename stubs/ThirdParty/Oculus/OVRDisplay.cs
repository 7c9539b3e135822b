// Stand-in for Oculus Utilities' OVRDisplay: RecenterPose only counts its calls.
// Stand-in addition: RecenterCount, the number of RecenterPose calls (settable, e.g. to 0 between tests).
public class OVRDisplay
{
    public int RecenterCount { get; set; }

    public void RecenterPose()
    {
        RecenterCount++;
    }
}
