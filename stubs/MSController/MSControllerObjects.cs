// Stand-in for the collaboration controller plugin, its networked-object part: MSNetwork/MSNetworkDesignator hooks, control, custom floats, data channels, lines, avatars, OVR packets, device input and flat-screen walking.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Jalvirel.Serialization;
using MS_Interfaces;
using UnityEngine;
using static MS_Interfaces.MSInterfaceTypes;

namespace JalvirelCollaborative
{
    public partial class MSController
    {
        sealed class DesignatorState
        {
            public bool? told;                 // what LocalToggleCallback was last told
            public float[] lastFloats;         // customFloats as last sent or received
            public readonly Dictionary<string, int> sent = new Dictionary<string, int>();   // channel -> items already sent
        }

        readonly Dictionary<MSNetworkDesignator, DesignatorState> states = new Dictionary<MSNetworkDesignator, DesignatorState>(ReferenceEqualityComparer.Instance);
        readonly Dictionary<string, int> owners = new Dictionary<string, int>();                  // sceneId -> user id
        readonly Dictionary<string, float[]> remoteFloats = new Dictionary<string, float[]>();
        readonly Dictionary<string, List<(string ch, List<string> items)>> pendingChannels = new Dictionary<string, List<(string, List<string>)>>();
        readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        readonly HashSet<string> networkSpawned = new HashSet<string>(), remotelyDestroyed = new HashSet<string>();
        int spawnCount;

        void SetupObjectHooks()
        {
            MSNetwork.registerPrefab = (go, alias) => { if (go != null) prefabs[alias ?? go.name] = go; };
            MSNetwork.instantiate = InstantiatePrefab;
            MSNetwork.createLine = (name, points, color) =>
                Send(Msg("line_add", ("name", name), ("pts", new JsonArray((points ?? new Vector3[0]).Select(p => (JsonNode)J.Vec(p)).ToArray())), ("color", J.Col(color))));
            MSNetwork.deleteLine = id => Send(Msg("line_del", ("id", id)));
            MSNetwork.deleteLineByName = name => Send(Msg("line_del", ("name", name)));
        }

        void ClearObjectHooks()
        {
            MSNetwork.registerPrefab = null;
            MSNetwork.instantiate = null;
            MSNetwork.createLine = null;
            MSNetwork.deleteLine = null;
            MSNetwork.deleteLineByName = null;
        }

        MSNetworkDesignator InstantiatePrefab(string alias, Vector3 pos, Quaternion rot, string sceneId)
        {
            if (alias == null || !prefabs.TryGetValue(alias, out var prefab) || prefab == null)
            {
                Debug.LogWarning("MSController: no networked prefab registered as '" + alias + "'");
                return null;
            }
            string sid = string.IsNullOrEmpty(sceneId) ? alias + "-" + myId + "-" + (++spawnCount) : sceneId;
            networkSpawned.Add(sid);
            Send(Msg("spawn", ("alias", alias), ("pos", J.Vec(pos)), ("rot", J.Quat(rot)), ("sid", sid)));
            return Spawn(prefab, alias, pos, rot, sid);
        }

        static MSNetworkDesignator Spawn(GameObject prefab, string alias, Vector3 pos, Quaternion rot, string sid)
        {
            var go = Instantiate(prefab, pos, rot);
            // The copy's UniqueId carries the scene id, the same in every client (SimpleNetworkCube takes its sceneId from it).
            var id = go.GetComponent<UniqueId>();
            if (id == null) id = go.AddComponent<UniqueId>();
            id.Setup(sid);
            var des = go.GetComponent<MSNetworkDesignator>();
            if (des == null) des = go.AddComponent<MSNetworkDesignator>();
            des.PrefabAlias = alias;
            des.sceneId = sid;
            return des;
        }

        DesignatorState StateOf(MSNetworkDesignator des)
        {
            if (!states.TryGetValue(des, out var st))
            {
                states[des] = st = new DesignatorState();
                des.RequestToggle = on => RequestControlOf(des, on);
            }
            return st;
        }

        /// <summary>RequestToggle of a designator: asks the room; the answer comes back through LocalToggleCallback in a later Update.</summary>
        void RequestControlOf(MSNetworkDesignator des, bool on)
        {
            if (des == null || string.IsNullOrEmpty(des.sceneId))
            {
                Debug.LogWarning("MSController: control request for a network designator without a scene id");
                return;
            }
            Send(Msg("control", ("obj", des.sceneId), ("on", on)));
        }

        bool Mine(string sid) => owners.TryGetValue(sid, out int o) && o == myId;

        /// <summary>Held by this user; an object nobody holds counts as local only when offline (nobody else is there).</summary>
        bool Local(string sid) => owners.TryGetValue(sid, out int o) ? o == myId : !tcp;

        IEnumerable<MSNetworkDesignator> DesignatorsOf(string sid) =>
            MSNetworkDesignator.activeDesignators.Where(d => d != null && d.sceneId == sid).ToList();

        void SyncObjects()
        {
            foreach (var r in MSNetwork.RegistrationQueue)
                if (r != null && r.go != null) prefabs[r.alias ?? r.go.name] = r.go;
            MSNetwork.RegistrationQueue.Clear();

            bool ignore = !inRoom || Time.frameCount <= ignoreDestroysUntilFrame;   // between rooms, or the scene just unloaded
            foreach (var sid in MSNetwork.recentlyDestroyedSceneIds)
            {
                if (ignore || sid == null || remotelyDestroyed.Remove(sid)) continue;
                owners.Remove(sid);
                remoteFloats.Remove(sid);
                Send(Msg("destroyed", ("sid", sid)));
            }
            MSNetwork.recentlyDestroyedSceneIds.Clear();
            if (!inRoom) return;

            foreach (var d in MSNetwork.NewObjectQueue)
                if (d != null) StateOf(d);
            MSNetwork.NewObjectQueue.Clear();

            foreach (var c in MSNetwork.NewCustomObjectQueue)
            {
                if (c == null) continue;
                if (c.sceneId != null) networkSpawned.Add(c.sceneId);
                Send(Msg("custom", ("def", c.definition), ("pos", J.Vec(c.position)), ("rot", J.Quat(c.rotation)), ("sid", c.sceneId), ("prio", (int)c.updatePriority)));
            }
            MSNetwork.NewCustomObjectQueue.Clear();

            foreach (var dead in states.Keys.Where(k => k == null).ToList()) states.Remove(dead);
            foreach (var des in MSNetworkDesignator.activeDesignators.ToArray())
                if (des != null) StateOf(des);

            foreach (var kv in states.ToList())
            {
                var des = kv.Key;
                var st = kv.Value;
                string sid = des.sceneId;
                if (string.IsNullOrEmpty(sid)) continue;

                if (st.lastFloats == null && remoteFloats.TryGetValue(sid, out var rf) && !Mine(sid)) ApplyFloats(des, st, rf);
                if (des.updateDataChannel != null && pendingChannels.TryGetValue(sid, out var waiting))
                {
                    pendingChannels.Remove(sid);
                    foreach (var (ch, items) in waiting) DeliverChannel(des, st, ch, items);
                }

                TellControl(des, st);

                if (des.customFloats != null && !SameFloats(des.customFloats, st.lastFloats) && (!owners.TryGetValue(sid, out int o) || o == myId))
                {
                    st.lastFloats = (float[])des.customFloats.Clone();
                    Send(Msg("floats", ("obj", sid), ("v", J.Floats(st.lastFloats))));
                }
                foreach (var ch in des.dataChannels.Keys.ToList()) FlushChannel(des, st, ch);
            }

            SendOvrPackets();
        }

        /// <summary>Tells the designator's LocalToggleCallback whether this user holds it now, once for each change.</summary>
        void TellControl(MSNetworkDesignator des, DesignatorState st)
        {
            bool local = Local(des.sceneId);
            if (des.LocalToggleCallback == null || st.told == local) return;
            st.told = local;
            Safe(() => des.LocalToggleCallback(local), "control callback");
        }

        void FlushChannel(MSNetworkDesignator des, DesignatorState st, string ch)
        {
            if (!des.dataChannels.TryGetValue(ch, out var list)) return;
            st.sent.TryGetValue(ch, out int sent);
            if (list.Count <= sent) return;
            Send(Msg("chan", ("obj", des.sceneId), ("ch", ch), ("items", new JsonArray(list.Skip(sent).Select(s => (JsonNode)s).ToArray()))));
            st.sent[ch] = list.Count;
        }

        /// <summary>Remote channel items: added to the designator's channel (not sent back) and handed to updateDataChannel.</summary>
        void DeliverChannel(MSNetworkDesignator des, DesignatorState st, string ch, List<string> items)
        {
            if (inRoom) FlushChannel(des, st, ch);
            des.AddDataToChannel(ch, items);
            st.sent[ch] = des.dataChannels[ch].Count;
            Safe(() => des.updateDataChannel?.Invoke(ch, new List<string>(items)), "data channel update");
        }

        void ReceiveChannel(string sid, string ch, List<string> items)
        {
            bool delivered = false;
            foreach (var des in DesignatorsOf(sid))
            {
                if (des.updateDataChannel == null) continue;
                DeliverChannel(des, StateOf(des), ch, items);
                delivered = true;
            }
            if (delivered) return;
            if (!pendingChannels.TryGetValue(sid, out var waiting)) pendingChannels[sid] = waiting = new List<(string, List<string>)>();
            waiting.Add((ch, items));
        }

        static void ApplyFloats(MSNetworkDesignator des, DesignatorState st, float[] v)
        {
            if (des.customFloats != null && des.customFloats.Length == v.Length) Array.Copy(v, des.customFloats, v.Length);
            else des.customFloats = (float[])v.Clone();
            st.lastFloats = (float[])v.Clone();
        }

        static bool SameFloats(float[] a, float[] b) => b != null && a.Length == b.Length && a.SequenceEqual(b);

        void JoinedObjects(JsonObject m)
        {
            owners.Clear();
            foreach (var kv in m["owners"] as JsonObject ?? new JsonObject()) owners[kv.Key] = J.I(kv.Value);
            remoteFloats.Clear();
            pendingChannels.Clear();
            foreach (var kv in m["floats"] as JsonObject ?? new JsonObject()) ReceiveFloats(kv.Key, J.FloatArray(kv.Value));
            foreach (var kv in m["channels"] as JsonObject ?? new JsonObject())
                foreach (var ch in kv.Value as JsonObject ?? new JsonObject()) ReceiveChannel(kv.Key, ch.Key, J.Strings(ch.Value));
            foreach (var line in (m["lines"] as JsonArray ?? new JsonArray()).OfType<JsonObject>()) ReceiveLine(line);
        }

        void ReceiveFloats(string sid, float[] v)
        {
            remoteFloats[sid] = v;
            if (Mine(sid)) return;
            foreach (var des in DesignatorsOf(sid)) ApplyFloats(des, StateOf(des), v);
        }

        void ReceiveLine(JsonObject m)
        {
            Vector3[] points = m["pts"] is JsonArray a ? a.Select(J.ToVec).ToArray() : null;
            Color color = J.ToCol(m["color"]);
            Safe(() => MSNetwork.NotifyLineAdded(J.I(m, "id"), J.S(m, "name"), points, color), "line update");
        }

        void HandleObjectMessage(string t, JsonObject m)
        {
            string sid = J.S(m, "obj") ?? J.S(m, "sid");
            switch (t)
            {
                case "owner":
                    int id = J.I(m, "id");
                    if (id == 0) owners.Remove(sid);
                    else owners[sid] = id;
                    foreach (var des in DesignatorsOf(sid)) TellControl(des, StateOf(des));   // each change of hands, as it comes
                    break;
                case "floats":
                    ReceiveFloats(sid, J.FloatArray(m["v"]));
                    break;
                case "chan":
                    ReceiveChannel(sid, J.S(m, "ch"), J.Strings(m["items"]));
                    break;
                case "custom":
                    networkSpawned.Add(sid);
                    var prio = (MSNetworkDesignator.TickUpdatePriority)J.I(m, "prio");
                    Safe(() => MSNetwork.CustomInstantiate(J.S(m, "def"), J.ToVec(m["pos"]), J.ToQuat(m["rot"]), sid, J.I(m, "nid"), prio), "custom instantiate");
                    break;
                case "spawn":
                    string alias = J.S(m, "alias");
                    if (alias != null && prefabs.TryGetValue(alias, out var prefab) && prefab != null)
                    {
                        networkSpawned.Add(sid);
                        Safe(() => Spawn(prefab, alias, J.ToVec(m["pos"]), J.ToQuat(m["rot"]), sid), "spawn");
                    }
                    else Debug.LogWarning("MSController: no networked prefab registered as '" + alias + "'");
                    break;
                case "destroyed":
                    owners.Remove(sid);
                    remoteFloats.Remove(sid);
                    if (!networkSpawned.Remove(sid)) break;
                    foreach (var des in DesignatorsOf(sid))
                    {
                        remotelyDestroyed.Add(sid);
                        Destroy(des.gameObject);
                    }
                    break;
                case "line":
                    ReceiveLine(m);
                    break;
                case "ovr":
                    byte[] data;
                    try { data = Convert.FromBase64String(J.S(m, "data") ?? ""); }
                    catch (FormatException) { break; }
                    ulong oculus = J.U(m, "oculus");
                    Safe(() => MSNetwork.OVRPacketDataReceived(data, oculus), "OVR packet");
                    break;
                default:
                    Debug.LogWarning("MSController: unknown message '" + t + "'");
                    break;
            }
        }

        // ---------------------------------------------------------------- avatars

        static readonly Color[] palette =
        {
            new Color(0.9f, 0.2f, 0.2f, 1f), new Color(0.2f, 0.4f, 0.9f, 1f), new Color(0.2f, 0.8f, 0.3f, 1f), new Color(0.95f, 0.85f, 0.2f, 1f),
            new Color(0.6f, 0.3f, 0.8f, 1f), new Color(1f, 0.55f, 0.1f, 1f), new Color(0.2f, 0.8f, 0.8f, 1f), new Color(0.95f, 0.95f, 0.95f, 1f),
        };

        NetAvatar localAvatar;
        Material[] finishes;   // the avatar finishes: blank placeholder materials (the plugin's art is not here)
        readonly List<MSAvatarInterface> avatars = new List<MSAvatarInterface>();
        readonly Dictionary<int, NetAvatar> remoteAvatars = new Dictionary<int, NetAvatar>();
        readonly Dictionary<int, GameObject> ovrAvatars = new Dictionary<int, GameObject>();
        object sentBodies, sentColors, sentMaterials, sentMic;
        readonly HashSet<Buttons> held = new HashSet<Buttons>();
        readonly LaserPoint[] lasers = new LaserPoint[2];

        internal int BodyCount => sceneController != null && sceneController.avatarPrefabs != null ? sceneController.avatarPrefabs.Length : 0;
        internal int ColorCount => palette.Length;
        internal int FinishCount => finishes.Length;

        void SetupAvatars()
        {
            finishes = Enumerable.Range(0, 3).Select(i => new Material(Shader.Find("Standard")) { name = "Finish " + i }).ToArray();
            localAvatar = new NetAvatar(this, true);
            avatars.Clear();
            avatars.Add(localAvatar);
            MSNetwork.SetLocalAvatar(localAvatar);
            MSNetwork.avatarList = null;   // set when the first room is joined
        }

        void RebuildAvatarList()
        {
            avatars.Clear();
            avatars.Add(localAvatar);
            avatars.AddRange(remoteAvatars.Values);
            foreach (var id in ovrAvatars.Keys.Where(k => !remoteAvatars.ContainsKey(k)).ToList())
            {
                if (ovrAvatars[id] != null) Destroy(ovrAvatars[id]);
                ovrAvatars.Remove(id);
            }
            if (ovrRemotePrefab == null) return;
            foreach (var a in remoteAvatars.Values)
            {
                if (a.OculusId == 0 || (ovrAvatars.TryGetValue(a.UserId, out var go) && go != null)) continue;
                var parent = new GameObject("Remote OVR Avatar " + a.UserId);
                ovrAvatars[a.UserId] = parent;
                ulong oculus = a.OculusId;
                Safe(() => Instantiate(ovrRemotePrefab, parent.transform).SendMessage("SetOculusUserId", oculus), "remote OVR avatar");
            }
        }

        void UserUpdate(JsonObject u)
        {
            if (u == null) return;
            int id = J.I(u, "id");
            if (id == myId)
            {
                localAvatar.IsAdmin = J.B(u, "admin");
                return;
            }
            if (!remoteAvatars.TryGetValue(id, out var a)) remoteAvatars[id] = a = new NetAvatar(this, false) { UserId = id };
            a.UserName = J.S(u, "name");
            a.Set(J.I(u, "model"), J.I(u, "color"), J.I(u, "finish"), J.B(u, "muted"));
            a.IsAdmin = J.B(u, "admin");
            a.OculusId = J.U(u, "oculus");
            Debug.Log("MSController: user " + a + ": body " + a.ModelIndex + ", colour " + a.ColorIndex + ", finish " + a.FinishIndex + (a.Muted ? ", muted" : ""));
            if (inRoom) RebuildAvatarList();
        }

        void UserLeft(int id)
        {
            if (remoteAvatars.Remove(id)) RebuildAvatarList();
            foreach (var sid in owners.Where(o => o.Value == id).Select(o => o.Key).ToList()) owners.Remove(sid);
        }

        internal void Kick(NetAvatar target, MSAvatarInterface requestor)
        {
            if (requestor == null || !requestor.IsAdmin || target.IsLocal)
            {
                Debug.LogWarning("MSController: only an admin can remove another user");
                return;
            }
            Send(Msg("kick", ("id", target.UserId)));
        }

        /// <summary>Hands the avatar options to whoever asked (MSNetwork.Request*), once per request.</summary>
        void DeliverAvatarOptions()
        {
            if (MSNetwork.micShouldBeMuted != MSNetwork.DesiredMicStatus.DontCare)
            {
                localAvatar.Muted = MSNetwork.micShouldBeMuted == MSNetwork.DesiredMicStatus.Muted;
                MSNetwork.micShouldBeMuted = MSNetwork.DesiredMicStatus.DontCare;
                sentMic = null;
            }
            var bodies = MSNetwork.DeliverAvatarBodies;
            if (bodies != null && !ReferenceEquals(bodies, sentBodies))
            {
                sentBodies = bodies;
                var list = sceneController != null && sceneController.avatarPrefabs != null ? sceneController.avatarPrefabs : new GameObject[0];
                Safe(() => bodies(list, localAvatar.ModelIndex), "avatar bodies");
            }
            var colors = MSNetwork.DeliverColorChoices;
            if (colors != null && !ReferenceEquals(colors, sentColors))
            {
                sentColors = colors;
                Safe(() => colors((Color[])palette.Clone(), localAvatar.ColorIndex), "avatar colours");
            }
            var materials = MSNetwork.DeliverMaterialChoices;
            if (materials != null && !ReferenceEquals(materials, sentMaterials))
            {
                sentMaterials = materials;
                Safe(() => materials((Material[])finishes.Clone(), localAvatar.FinishIndex), "avatar finishes");
            }
            var mic = MSNetwork.DeliverMicStatus;
            if (mic != null && !ReferenceEquals(mic, sentMic))
            {
                sentMic = mic;
                Safe(() => mic(!localAvatar.Muted), "mic status");
            }
        }

        internal void MicChanged() { sentMic = null; }

        // ---------------------------------------------------------------- OVR packets

        void SendOvrPackets()
        {
            if (MSNetwork.ovrPacketBuffer.Count == 0) return;
            foreach (var p in MSNetwork.ovrPacketBuffer)
                if (p != null) Send(Msg("ovr", ("data", Convert.ToBase64String(p)), ("oculus", myOculusId)));
            MSNetwork.ovrPacketBuffer.Clear();
        }

        // ---------------------------------------------------------------- device input (through MSBootstrap's delegates)

        bool Pressed(Buttons b)
        {
            bool now = buttonDelegate(b);
            bool was = held.Contains(b);
            if (now) held.Add(b); else held.Remove(b);
            return now && !was;
        }

        /// <summary>Auxiliary is left to TourDispatcher, which polls it itself.</summary>
        void PollInput()
        {
            if (buttonDelegate == null) return;
            try
            {
                if (Pressed(Buttons.IncAvatarColor)) localAvatar.ColorIndex++;
                if (Pressed(Buttons.DecAvatarColor)) localAvatar.ColorIndex--;
                if (Pressed(Buttons.RecenterView)) recenterDelegate?.Invoke();
                if (Pressed(Buttons.LaserToggle)) ToggleLaser(0, leftHand);
                if (Pressed(Buttons.LaserToggleRight)) ToggleLaser(1, rightHand);
                bool ptt = Pressed(Buttons.PTT), pttHeld = held.Contains(Buttons.PTT);
                if (voiceMode == VoiceMode.PushToToggle && ptt) localAvatar.Muted = !localAvatar.Muted;
                else if (voiceMode == VoiceMode.PushToTalk && localAvatar.Muted == pttHeld) localAvatar.Muted = !pttHeld;
                else if (voiceMode == VoiceMode.PushToMute && localAvatar.Muted != pttHeld) localAvatar.Muted = pttHeld;
            }
            catch (Exception e)
            {
                Debug.LogError("MSController: input failed: " + e);
                buttonDelegate = null;
            }
        }

        const float WalkSpeed = 1.5f, TurnSpeed = 90f;   // metres and degrees a second at full stick

        /// <summary>
        /// Flat-screen mode (MSBootstrap's Set2DModeDelegate): the traditional first-person controller. The left stick (W/S)
        /// walks the player, the main camera, along the ground where it looks; the right stick (A/D) turns it.
        /// </summary>
        void Walk()
        {
            var player = Camera.main;
            if (twoDDelegate == null || axisDelegate == null || player == null) return;
            var t = player.transform;
            t.position += Vector3.ProjectOnPlane(t.forward, Vector3.up).normalized * axisDelegate(Axes.LeftStickY) * WalkSpeed * Time.deltaTime;
            t.rotation = Quaternion.AngleAxis(axisDelegate(Axes.RightStickX) * TurnSpeed * Time.deltaTime, Vector3.up) * t.rotation;
        }

        void ToggleLaser(int i, Transform hand)
        {
            var prefab = sceneController != null ? sceneController.laserPrefab : null;
            if (hand == null || prefab == null) return;
            if (lasers[i] == null)
            {
                lasers[i] = Instantiate(prefab, hand);
                lasers[i].color = i == 0 ? palette[0] : palette[1];
            }
            else lasers[i].gameObject.SetActive(!lasers[i].gameObject.activeSelf);
        }
    }
}
