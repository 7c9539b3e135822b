/*
 * Exposes one public method that recenters the headset's tracked pose through OVRManager's
 * display.
 */
using UnityEngine;

public class ResetCamera : MonoBehaviour
{

    public void ForceReset()
    {
        OVRManager.display.RecenterPose();
    }
}
