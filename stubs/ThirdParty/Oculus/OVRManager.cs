// Stand-in for Oculus Utilities' OVRManager: headset presence and its mount events, and the display.
// Stand-in addition: isHmdPresent has a setter; a change raises HMDMounted (false→true) or HMDUnmounted (true→false).
using System;
using UnityEngine;

public class OVRManager : MonoBehaviour
{
    private static bool hmdPresent;
    private static OVRDisplay displayInstance;

    public static event Action HMDMounted;
    public static event Action HMDUnmounted;

    /// <summary>False until a host says a headset is on.</summary>
    public static bool isHmdPresent
    {
        get { return hmdPresent; }
        set
        {
            if (hmdPresent == value)
                return;
            hmdPresent = value;
            var handler = value ? HMDMounted : HMDUnmounted;
            if (handler != null)
                handler();
        }
    }

    public static OVRDisplay display
    {
        get { return displayInstance ?? (displayInstance = new OVRDisplay()); }
    }
}
