/// <summary>
/// In Awake, if VR is enabled, activates OVRCameraRig when the loaded device is Oculus and
/// CameraRig for any other device. Then, if boot is set, it sets boot's VR-controller flag before
/// activating boot's GameObject. With VR disabled, nothing is activated.
/// </summary>
public class PlatformChooser : UnityEngine.MonoBehaviour
{
    public UnityEngine.GameObject OVRCameraRig;
    public UnityEngine.GameObject CameraRig;
    public MS_Client.MSBootstrap boot;

    private void Awake()
    {
        UnityEngine.Debug.Log("Loaded Device=" + UnityEngine.VR.VRSettings.loadedDeviceName);
        if (UnityEngine.VR.VRSettings.enabled)
        {
            if (UnityEngine.VR.VRSettings.loadedDeviceName == "Oculus")
            {
                OVRCameraRig.gameObject.SetActive(true);
            }
            else
            {
                CameraRig.gameObject.SetActive(true);
            }


            if(boot != null)
            {
                boot.useVRControllers = true;
                boot.gameObject.SetActive(true);
            }
            
        }
        
    }
}
