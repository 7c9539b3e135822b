// Stand-in for the Oculus Avatar SDK's OvrAvatarPacket: one recorded avatar pose, written to and read from a stream.
// Stand-in additions: the pose it holds: the avatar root's world pose and each hand's pose relative to the root.
// Binary layout (little-endian, via BinaryWriter): "OVRP", then 21 floats: root position xyz, rotation xyzw,
// left hand position xyz, rotation xyzw, right hand position xyz, rotation xyzw.
using System.IO;
using System.Text;
using UnityEngine;

public class OvrAvatarPacket
{
    private static readonly byte[] Magic = { (byte)'O', (byte)'V', (byte)'R', (byte)'P' };

    public Vector3 RootPosition;
    public Quaternion RootRotation = Quaternion.identity;
    public Vector3 LeftHandPosition;
    public Quaternion LeftHandRotation = Quaternion.identity;
    public Vector3 RightHandPosition;
    public Quaternion RightHandRotation = Quaternion.identity;

    public void Write(Stream stream)
    {
        using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
        {
            writer.Write(Magic);
            WritePose(writer, RootPosition, RootRotation);
            WritePose(writer, LeftHandPosition, LeftHandRotation);
            WritePose(writer, RightHandPosition, RightHandRotation);
        }
    }

    /// <summary>Reads one packet from the stream's current position (as Write left it); throws InvalidDataException on other data.</summary>
    public static OvrAvatarPacket Read(Stream stream)
    {
        using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
        {
            var magic = reader.ReadBytes(Magic.Length);
            if (magic.Length != Magic.Length || magic[0] != Magic[0] || magic[1] != Magic[1] || magic[2] != Magic[2] || magic[3] != Magic[3])
                throw new InvalidDataException("Not an avatar packet.");
            var packet = new OvrAvatarPacket();
            ReadPose(reader, out packet.RootPosition, out packet.RootRotation);
            ReadPose(reader, out packet.LeftHandPosition, out packet.LeftHandRotation);
            ReadPose(reader, out packet.RightHandPosition, out packet.RightHandRotation);
            return packet;
        }
    }

    private static void WritePose(BinaryWriter writer, Vector3 position, Quaternion rotation)
    {
        writer.Write(position.x); writer.Write(position.y); writer.Write(position.z);
        writer.Write(rotation.x); writer.Write(rotation.y); writer.Write(rotation.z); writer.Write(rotation.w);
    }

    private static void ReadPose(BinaryReader reader, out Vector3 position, out Quaternion rotation)
    {
        position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        rotation = new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
    }
}
