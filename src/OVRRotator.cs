/// <summary>
/// Turns the assigned OVR object 15 degrees about its own Y axis: positive for right, negative for
/// left.
/// </summary>
public class OVRRotator : UnityEngine.MonoBehaviour
{
    public UnityEngine.GameObject OVR;

    public void RotateRight()
    {
        OVR.transform.Rotate(0f, 15f, 0f);     
    }

    public void RotateLeft()
    {
        OVR.transform.Rotate(0f, -15f, 0f);        
    }
}
