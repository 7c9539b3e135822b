// Stand-in for Oculus Utilities' OVRCameraRig: the rig's tracking space, the child that the headset and controller
// anchors move in ("TrackingSpace", made in Awake if the rig has none, as the real rig does).
// Built into the program's own assembly (Program.csproj), not ThirdParty: in a Unity project Oculus Utilities compile
// into the same assembly as the scripts, and the program finds this type by name alone (Type.GetType("OVRCameraRig")).
using UnityEngine;

public class OVRCameraRig : MonoBehaviour
{
    public Transform trackingSpace { get; private set; }

    void Awake()
    {
        trackingSpace = transform.Find("TrackingSpace");
        if (trackingSpace == null)
        {
            trackingSpace = new GameObject("TrackingSpace").transform;
            trackingSpace.SetParent(transform, false);
        }
    }
}
