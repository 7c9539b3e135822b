// Stand-in for the SteamVR plugin's SteamVR_Controller: a Device per tracked-device index, whose state a host or test sets.
// Stand-in additions: SetState(int index, VRControllerState_t) (unPacketNum is replaced by a new, increasing number, as a
// real device does on each change) and ResetState(). A device never set reads as the all-zero state.
using System.Collections.Generic;
using Valve.VR;

public class SteamVR_Controller
{
    public class Device
    {
        private readonly int deviceIndex;

        internal Device(int deviceIndex)
        {
            this.deviceIndex = deviceIndex;
        }

        public VRControllerState_t GetState()
        {
            VRControllerState_t state;
            states.TryGetValue(deviceIndex, out state);
            return state;
        }
    }

    private static readonly Dictionary<int, Device> devices = new Dictionary<int, Device>();
    private static readonly Dictionary<int, VRControllerState_t> states = new Dictionary<int, VRControllerState_t>();
    private static uint packetCounter;

    public static Device Input(int deviceIndex)
    {
        Device device;
        if (!devices.TryGetValue(deviceIndex, out device))
            devices[deviceIndex] = device = new Device(deviceIndex);
        return device;
    }

    public static void SetState(int deviceIndex, VRControllerState_t state)
    {
        state.unPacketNum = ++packetCounter;
        states[deviceIndex] = state;
    }

    public static void ResetState()
    {
        states.Clear();
    }
}
