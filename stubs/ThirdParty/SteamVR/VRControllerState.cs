// Stand-in for OpenVR's controller state structs (Valve.VR): packet number, button masks and the axes.
namespace Valve.VR
{
    public struct VRControllerAxis_t
    {
        public float x;
        public float y;
    }

    public struct VRControllerState_t
    {
        public uint unPacketNum;
        public ulong ulButtonPressed;
        public ulong ulButtonTouched;
        public VRControllerAxis_t rAxis0;
        public VRControllerAxis_t rAxis1;
    }
}
