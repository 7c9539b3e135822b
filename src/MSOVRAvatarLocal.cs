/*
 * Sends the local avatar's recorded packets to the network when forceOVRAvatar is set. Start waits
 * for the controller interface and tells it to force the OVR avatar when a headset is present.
 * SetupAvatar, which also runs after each level load, then turns on packet recording and
 * subscribes. Each packet goes to MSNetwork.AddOVRAvatarPacket with a sequence number in front.
 */
using UnityEngine;
using MS_Interfaces;
using System.Collections;

public class MSOVRAvatarLocal : MonoBehaviour
{
    public bool forceOVRAvatar = false;
    [HideInInspector]
    public OvrAvatarLocalDriver localAvatar;

    int packetSequence = 0;

	// Use this for initialization
	IEnumerator Start ()
    {
        if(forceOVRAvatar)
        {
            MSControllerInterface cont = gameObject.GetComponent<MSControllerInterface>();
            float startTime = Time.time;
            // Checks once per frame and gives up after 15 seconds of Time.time.
            while(cont == null && (Time.time - startTime) < 15.0f)
            {
                yield return 0;
                cont = gameObject.GetComponent<MSControllerInterface>();
            }

            if(cont == null || !OVRManager.isHmdPresent)
            {
                enabled = false;
            }
            else
            {
                cont.ForceOVRAvatar(true);
            }
        }
        else
        {
            enabled = false;
        }

        SetupAvatar(localAvatar);
    }

    void OnLevelWasLoaded(int level)
    {
        SetupAvatar(localAvatar);
    }

    void SetupAvatar(OvrAvatarLocalDriver ad)
    {
        Debug.LogWarning("SETUP local OVR Avatar packet streaming");
        // Falls back to the first driver found in the scene when none is assigned.
        if(localAvatar == null)
        {
            localAvatar = FindObjectOfType<OvrAvatarLocalDriver>();
        }

        if(forceOVRAvatar == false || localAvatar == null)
        {
            Debug.Log("Not forcing local OVR Avatar, or avatar driver not found");
            this.enabled = false;
            return;
        }

        // Numbering restarts at 0 on every setup, so receivers see it restart after each load.
        packetSequence = 0;
        OvrAvatar avatar = localAvatar.GetComponent<OvrAvatar>();
        avatar.RecordPackets = true;
        // Detached first, so a driver that survives a load keeps a single subscription.
        avatar.PacketRecorded -= OnLocalAvatarPacketRecorded;
        avatar.PacketRecorded += OnLocalAvatarPacketRecorded;
    }

    void OnLocalAvatarPacketRecorded(object sender, OvrAvatar.PacketEventArgs args)
    {
        using (var stream = new System.IO.MemoryStream())
        {
            var writer = new System.IO.BinaryWriter(stream);
            // Post-increment writes the current number and then advances it: the first packet
            // carries 0, the next 1.
            writer.Write(packetSequence++);
            args.Packet.Write(stream);

            MSNetwork.AddOVRAvatarPacket(stream.ToArray());
        }
    }
}
