/// <summary>
/// Shows offlineCanvas while the headset is off, and hides it and enables VR when the headset is
/// put on. Handlers are attached in OnEnable and detached in OnDisable, so a disabled component
/// receives no headset events.
/// </summary>
public class OfflineCanvasController : UnityEngine.MonoBehaviour {

    public UnityEngine.GameObject offlineCanvas;

    void OnEnable()
    {
        OVRManager.HMDMounted += HMDOn;
        OVRManager.HMDUnmounted += HMDOff;


    }

    void OnDisable()
    {
        OVRManager.HMDMounted -= HMDOn;
        OVRManager.HMDUnmounted -= HMDOff;

    }

    void HMDOn()
    {
        UnityEngine.Debug.Log("HMD on : HMD was just put on");
        UnityEngine.VR.VRSettings.enabled = true;
        offlineCanvas.SetActive(false);
    }

    void HMDOff()
    {
        UnityEngine.Debug.Log("HMD off : HMD was just taken off");
        offlineCanvas.SetActive(true);
        
    }
}
