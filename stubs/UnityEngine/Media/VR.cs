// Stand-in for Unity's pre-2017.2 UnityEngine.VR API (VRSettings, VRDevice, InputTracking): plain state, no headset.
// The host says which device is loaded with VRSettings.LoadDeviceByName (Unity's own API; immediate here, "" or "None" =
// no device); VRDevice.isPresent is true while a device is loaded, and VRSettings.enabled can only be true then.
// Stand-in addition: InputTracking.recenterCount (how many times Recenter was called; settable to reset it).
namespace UnityEngine.VR
{
    public static class VRSettings
    {
        static bool s_Enabled;
        static string s_Device = "";

        public static bool enabled
        {
            get => s_Enabled && s_Device != "";
            set => s_Enabled = value;
        }

        public static string loadedDeviceName => s_Device;

        public static void LoadDeviceByName(string deviceName)
        {
            s_Device = string.IsNullOrEmpty(deviceName) || deviceName == "None" ? "" : deviceName;
            if (s_Device == "") s_Enabled = false;
        }
    }

    public static class VRDevice
    {
        public static bool isPresent => VRSettings.loadedDeviceName != "";
    }

    public static class InputTracking
    {
        public static int recenterCount { get; set; }

        public static void Recenter() => recenterCount++;
    }
}
