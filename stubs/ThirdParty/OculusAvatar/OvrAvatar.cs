// Stand-in for the Oculus Avatar SDK's OvrAvatar: its hands and touch controllers, packets recorded from its pose, packets applied to it.
// Hands and controllers not set are made in Awake as children (hand_left, hand_right, controller_left, controller_right).
// ApplyPacket (internal) is used by OvrAvatarRemoteDriver.
// While RecordPackets is true, each Update records a packet (root world pose, hands' poses relative to the root) and
// raises PacketRecorded. Stand-in addition: RecordPacket(), which does that once, at once.
using System;
using UnityEngine;

public class OvrAvatar : MonoBehaviour
{
    public class PacketEventArgs : EventArgs
    {
        public readonly OvrAvatarPacket Packet;

        public PacketEventArgs(OvrAvatarPacket packet)
        {
            Packet = packet;
        }
    }

    public ulong oculusUserID;
    public bool RecordPackets;
    public OvrAvatarTouchController ControllerLeft;
    public OvrAvatarTouchController ControllerRight;
    public OvrAvatarHand HandLeft;
    public OvrAvatarHand HandRight;

    [field: NonSerialized]
    public event EventHandler<PacketEventArgs> PacketRecorded;

    void Awake()
    {
        if (HandLeft == null) HandLeft = MakePart<OvrAvatarHand>("hand_left");
        if (HandRight == null) HandRight = MakePart<OvrAvatarHand>("hand_right");
        if (ControllerLeft == null) ControllerLeft = MakePart<OvrAvatarTouchController>("controller_left");
        if (ControllerRight == null) ControllerRight = MakePart<OvrAvatarTouchController>("controller_right");
    }

    void Update()
    {
        if (RecordPackets)
            RecordPacket();
    }

    public OvrAvatarPacket RecordPacket()
    {
        var packet = new OvrAvatarPacket
        {
            RootPosition = transform.position,
            RootRotation = transform.rotation,
        };
        RelativePose(HandLeft, out packet.LeftHandPosition, out packet.LeftHandRotation);
        RelativePose(HandRight, out packet.RightHandPosition, out packet.RightHandRotation);
        var handler = PacketRecorded;
        if (handler != null)
            handler(this, new PacketEventArgs(packet));
        return packet;
    }

    /// <summary>Puts the avatar at the packet's root pose and its hands and controllers at the packet's hand poses.</summary>
    internal void ApplyPacket(OvrAvatarPacket packet)
    {
        transform.position = packet.RootPosition;
        transform.rotation = packet.RootRotation;
        PlaceAt(HandLeft, packet.LeftHandPosition, packet.LeftHandRotation);
        PlaceAt(ControllerLeft, packet.LeftHandPosition, packet.LeftHandRotation);
        PlaceAt(HandRight, packet.RightHandPosition, packet.RightHandRotation);
        PlaceAt(ControllerRight, packet.RightHandPosition, packet.RightHandRotation);
    }

    private T MakePart<T>(string partName) where T : Component
    {
        var part = new GameObject(partName);
        part.transform.SetParent(transform, false);
        return part.AddComponent<T>();
    }

    private void RelativePose(Component part, out Vector3 position, out Quaternion rotation)
    {
        if (part == null)
        {
            position = Vector3.zero;
            rotation = Quaternion.identity;
            return;
        }
        position = transform.InverseTransformPoint(part.transform.position);
        rotation = Quaternion.Inverse(transform.rotation) * part.transform.rotation;
    }

    private void PlaceAt(Component part, Vector3 position, Quaternion rotation)
    {
        if (part == null)
            return;
        part.transform.position = transform.TransformPoint(position);
        part.transform.rotation = transform.rotation * rotation;
    }
}
