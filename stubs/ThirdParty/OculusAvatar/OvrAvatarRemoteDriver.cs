// Stand-in for the Oculus Avatar SDK's OvrAvatarRemoteDriver: queues received packets and applies them in sequence order on Update.
// They go to the OvrAvatar on its object (or, without one, the root pose to its own transform).
// Stand-in additions: QueuedPacketCount and LastAppliedSequence (-1 before any).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class OvrAvatarRemoteDriver : MonoBehaviour
{
    [NonSerialized]
    private List<KeyValuePair<int, OvrAvatarPacket>> queue;

    [NonSerialized]
    private int lastAppliedSequence = -1;

    public int QueuedPacketCount { get { return queue == null ? 0 : queue.Count; } }

    public int LastAppliedSequence { get { return lastAppliedSequence; } }

    public void QueuePacket(int sequence, OvrAvatarPacket packet)
    {
        if (packet == null)
            return;
        if (queue == null)
            queue = new List<KeyValuePair<int, OvrAvatarPacket>>();
        queue.Add(new KeyValuePair<int, OvrAvatarPacket>(sequence, packet));
    }

    void Update()
    {
        if (queue == null || queue.Count == 0)
            return;
        var avatar = GetComponent<OvrAvatar>();
        foreach (var entry in queue.OrderBy(e => e.Key).ToList())
        {
            if (avatar != null)
            {
                avatar.ApplyPacket(entry.Value);
            }
            else
            {
                transform.position = entry.Value.RootPosition;
                transform.rotation = entry.Value.RootRotation;
            }
            lastAppliedSequence = entry.Key;
        }
        queue.Clear();
    }
}
