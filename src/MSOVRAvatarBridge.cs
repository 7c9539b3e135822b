/*
 * Spawns a hidden remote avatar from the prefab at the parent's pose under the root, shows it once
 * SetOculusUserId assigns a user, and queues network packets into it. Each payload is a 4-byte
 * sequence number followed by an avatar packet, and packets from other user IDs are dropped.
 */
using UnityEngine;
using MS_Interfaces;

public class MSOVRAvatarBridge : MonoBehaviour
{
    public OvrAvatarRemoteDriver remoteAvatarPrefab;
    OvrAvatarRemoteDriver remoteAvatar;
    /// <summary>
    /// Zero until SetOculusUserId runs; only packets whose sender ID equals it are queued.
    /// </summary>
    ulong userId = 0;

    void Awake()
    {
        Debug.Log("Instantiate and connect OVR Avatar, parent to "+transform.parent.name, transform.parent);
        remoteAvatar = Instantiate(remoteAvatarPrefab, transform.parent.position, transform.parent.rotation);
        remoteAvatar.transform.SetParent(transform.root);
        MSNetwork.ovrPacketDataReceived += ReceivePacketData;
        remoteAvatar.gameObject.SetActive(false);
    }

    void SetOculusUserId(ulong id)
    {
        Debug.Log("Setting oculus user ID for remote: " + id);
        remoteAvatar.GetComponent<OvrAvatar>().oculusUserID = userId = id;
        remoteAvatar.gameObject.SetActive(true);
    }

    void ReceivePacketData(byte[] data, ulong oculusId)
    {
        if(userId != oculusId)
        {
            return;
        }

        if (remoteAvatar != null)
        {
            using (var stream = new System.IO.MemoryStream(data))
            {
                var reader = new System.IO.BinaryReader(stream);
                // The read order matches MSOVRAvatarLocal, which writes the sequence number before
                // the packet.
                int sequence = reader.ReadInt32();
                var packet = OvrAvatarPacket.Read(stream);

                remoteAvatar.QueuePacket(sequence, packet);
            }
        }
        else
        {
            Debug.LogWarning("Received packets for non-existent remote OVRAvatar...");
        }
    }
}
