// Stand-in for the collaboration controller plugin, its small parts: the links to the room server, the avatars (MSAvatarInterface), room saves (RoomData), the tour's scene_exit receiver, the button-action receiver, JSON helpers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using MS_Interfaces;
using MSServer;
using UnityEngine;

namespace JalvirelCollaborative
{
    abstract class Link
    {
        public abstract void Send(string line);
        public abstract void Close();

        internal static JsonObject Parse(string line)
        {
            try { return JsonNode.Parse(line) as JsonObject; }
            catch (JsonException) { return null; }
        }
    }

    /// <summary>Newline-delimited JSON over TCP to 127.0.0.1; a reader and a writer thread, received messages go to the inbox.</summary>
    sealed class TcpLink : Link
    {
        readonly TcpClient tcp;
        readonly ConcurrentQueue<JsonObject> inbox;
        readonly BlockingCollection<string> outgoing = new BlockingCollection<string>();

        public TcpLink(TcpClient tcp, ConcurrentQueue<JsonObject> inbox) { this.tcp = tcp; this.inbox = inbox; }

        public void Begin()
        {
            var stream = tcp.GetStream();
            new Thread(() =>
            {
                try
                {
                    var w = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n" };
                    foreach (var line in outgoing.GetConsumingEnumerable()) { w.WriteLine(line); w.Flush(); }
                }
                catch (Exception) { }
            }) { IsBackground = true, Name = "MSController write" }.Start();
            new Thread(() =>
            {
                try
                {
                    var r = new StreamReader(stream, new UTF8Encoding(false));
                    string line;
                    while ((line = r.ReadLine()) != null)
                    {
                        var m = Parse(line);
                        if (m != null) inbox.Enqueue(m);
                    }
                }
                catch (Exception) { }
                inbox.Enqueue(new JsonObject { ["t"] = "_closed" });
            }) { IsBackground = true, Name = "MSController read" }.Start();
        }

        public override void Send(string line)
        {
            try { outgoing.Add(line); } catch (InvalidOperationException) { }
        }

        public override void Close()
        {
            try { outgoing.CompleteAdding(); tcp.Close(); } catch (Exception) { }
        }
    }

    /// <summary>The offline room: the server's own code in this process, with this controller as its one client.</summary>
    sealed class LocalLink : Link
    {
        readonly RoomServer.Client client;

        public LocalLink(ConcurrentQueue<JsonObject> inbox)
        {
            client = new RoomServer().Connect(line => { var m = Parse(line); if (m != null) inbox.Enqueue(m); });
        }

        public override void Send(string line) => client.Receive(line);
        public override void Close() => client.Disconnect();
    }

    /// <summary>A user in the room. Indexes wrap around the options there are; the local one's changes go to the room.</summary>
    sealed class NetAvatar : MSAvatarInterface
    {
        readonly MSController owner;
        int model, color, finish;
        bool muted;

        public NetAvatar(MSController owner, bool local) { this.owner = owner; IsLocal = local; }

        public int UserId { get; set; }
        public string UserName { get; set; } = "";
        public bool IsLocal { get; }
        public bool IsAdmin { get; set; }
        public ulong OculusId { get; set; }

        public int ModelIndex { get { return model; } set { model = Wrap(value, owner.BodyCount); Changed(); } }
        public int ColorIndex { get { return color; } set { color = Wrap(value, owner.ColorCount); Changed(); } }
        public int FinishIndex { get { return finish; } set { finish = Wrap(value, owner.FinishCount); Changed(); } }

        /// <summary>For the local user, the microphone; for another user, muting them here.</summary>
        public bool Muted
        {
            get { return muted; }
            set
            {
                if (muted == value) return;
                muted = value;
                Changed();
                if (IsLocal) owner.MicChanged();
            }
        }

        public void Kick(MSAvatarInterface requestor) => owner.Kick(this, requestor);

        internal void Set(int model, int color, int finish, bool muted)
        {
            this.model = model; this.color = color; this.finish = finish; this.muted = muted;
        }

        void Changed()
        {
            if (IsLocal) owner.SendUser();
        }

        static int Wrap(int v, int n) => n <= 0 ? 0 : ((v % n) + n) % n;

        public override string ToString() => UserName + " (" + UserId + ")";
    }

    /// <summary>Room saves kept by the room server; its callbacks run on the main thread in a later Update, never inside a call.</summary>
    sealed class NetRoomData : RoomData
    {
        readonly MSController c;
        List<string> names = new List<string>();
        SaveListUpdate saveListReceiver;
        SaveDataUpdate autoloadReceiver;
        bool namesDirty;
        string autoloadName, autoloadData;
        bool autoloadPending;

        public NetRoomData(MSController c) { this.c = c; }

        public override List<string> GetSaveNames() => new List<string>(names);
        public override void SaveRoomData(string savename, string data, bool autoload) =>
            c.Send(MSController.Msg("save", ("name", savename), ("data", data), ("autoload", autoload)));
        public override void UpdateRoomResetData(string data) => c.Send(MSController.Msg("reset_set", ("data", data)));
        public override void RemoveAutoLoad() => c.Send(MSController.Msg("autoload_remove"));
        public override void DeleteRoomData(string savename) => c.Send(MSController.Msg("delete", ("name", savename)));
        public override void DeleteResetData() => c.Send(MSController.Msg("reset_delete"));
        public override void BroadcastAutoLoadToRoom(string savename, string data = null) =>
            c.Send(MSController.Msg("autoload", ("name", savename), ("data", data)));

        public override void RequestSaveData(string savename, SaveDataUpdate receiver) =>
            c.Request("save_data", new[] { savename }, a => receiver?.Invoke(At(a, 0), At(a, 1)));

        public override void RequestResetData(SaveDataUpdate receiver) =>
            c.Request("reset_data", null, a => receiver?.Invoke(At(a, 0), At(a, 1)));

        public override void RegisterForSaveNameUpdates(SaveListUpdate receiver)
        {
            saveListReceiver = receiver;
            namesDirty = true;
        }

        public override void RegisterForAutoload(SaveDataUpdate receiver) { autoloadReceiver = receiver; }

        internal void SetNames(List<string> list)
        {
            names = list ?? new List<string>();
            namesDirty = true;
        }

        internal void SetAutoload(string name, string data)
        {
            autoloadName = name;
            autoloadData = data;
            autoloadPending = true;
        }

        /// <summary>Called each Update: hands what came to receivers that are still alive (a destroyed scene's are not).</summary>
        internal void Deliver()
        {
            if (namesDirty && Alive(saveListReceiver))
            {
                namesDirty = false;
                var list = new List<string>(names);
                MSController.Safe(() => saveListReceiver(list), "save list update");
            }
            if (autoloadPending && Alive(autoloadReceiver))
            {
                autoloadPending = false;
                MSController.Safe(() => autoloadReceiver(autoloadName, autoloadData), "autoload");
            }
        }

        static bool Alive(Delegate d) => d != null && !(d.Target is UnityEngine.Object o && o == null);
        static string At(string[] a, int i) => a != null && i < a.Length ? a[i] : null;
    }

    /// <summary>Receiver of the "scene_exit" message that MSBootstrap's scene buttons send to the TourDispatcher's object.</summary>
    public class MSTourSceneExit : MonoBehaviour
    {
        void scene_exit()
        {
            Debug.Log("MSController: tour scene exit");
        }
    }

    /// <summary>Receiver of the messages JalvirelButtonBridge sends to its own object: ButtonClicked does the MSButtonActionsStub's action.</summary>
    public class MSButtonActions : MonoBehaviour
    {
        internal MSController controller;
        internal MSButtonActions opener;   // for a button on a panel: the button that opened the panel
        internal GameObject panel;         // the panel this button opened, until it closes

        void ButtonClicked() => controller.ButtonAction(this, GetComponent<MSButtonActionsStub>());

        void PanelClosed()
        {
            if (panel != null) Destroy(panel);
            panel = null;
        }
    }

    static class J
    {
        public static string S(JsonNode n) => n is JsonValue v && v.TryGetValue(out string s) ? s : n?.ToJsonString();
        public static string S(JsonObject m, string key) => m[key] == null ? null : S(m[key]);
        public static int I(JsonNode n) => n is JsonValue v && v.TryGetValue(out int i) ? i : 0;
        public static int I(JsonObject m, string key) => I(m[key]);
        public static bool B(JsonObject m, string key) => m[key] is JsonValue v && v.TryGetValue(out bool b) && b;
        public static ulong U(JsonObject m, string key) => m[key] is JsonValue v && v.TryGetValue(out ulong u) ? u : 0;

        public static float F(JsonNode n)
        {
            if (n is JsonValue v)
            {
                if (v.TryGetValue(out float f)) return f;
                if (v.TryGetValue(out string s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) return f;
            }
            return 0f;
        }

        public static List<string> Strings(JsonNode n) => (n as JsonArray ?? new JsonArray()).Select(x => x == null ? null : S(x)).ToList();
        public static float[] FloatArray(JsonNode n) => (n as JsonArray ?? new JsonArray()).Select(F).ToArray();
        public static JsonArray Floats(params float[] v) => new JsonArray(v.Select(f => (JsonNode)f).ToArray());
        public static JsonArray Vec(Vector3 v) => Floats(v.x, v.y, v.z);
        public static JsonArray Quat(Quaternion q) => Floats(q.x, q.y, q.z, q.w);
        public static JsonArray Col(Color c) => Floats(c.r, c.g, c.b, c.a);

        public static Vector3 ToVec(JsonNode n)
        {
            var a = FloatArray(n);
            return a.Length >= 3 ? new Vector3(a[0], a[1], a[2]) : Vector3.zero;
        }

        public static Quaternion ToQuat(JsonNode n)
        {
            var a = FloatArray(n);
            return a.Length >= 4 ? new Quaternion(a[0], a[1], a[2], a[3]) : Quaternion.identity;
        }

        public static Color ToCol(JsonNode n)
        {
            var a = FloatArray(n);
            return a.Length >= 4 ? new Color(a[0], a[1], a[2], a[3]) : new Color(1f, 1f, 1f, 1f);
        }
    }
}
