// Stand-in for the room server of the collaboration service: rooms, relays, object control, passcodes, room saves, asset catalogue.
//
// Protocol: one JSON object per line (UTF-8, '\n'), over TCP on 127.0.0.1, or in-process through Connect().
// Every message has "t" (its type). Client -> server:
//   hello {name, customer, oculus}            -> welcome {id}
//   join {room, scene} / leave {}             -> joined {room, open, users[], owners{}, floats{}, channels{}, lines[], scene[], saves[], autoload}
//   user {name, model, color, finish, muted, oculus}           (others get user {user})
//   scene {id, data}, ovr {data, oculus}, spawn {...}          (relayed to the others in the room, with "from"; scene data kept for
//                                                               later joiners while anyone is in the room)
//   control {obj, on}                          -> owner {obj, id} to the room (id 0: nobody); "on" moves control to the asker
//   floats {obj, v[]}, chan {obj, ch, items[]} (relayed to the others; kept for later joiners)
//   custom {def, pos, rot, sid, prio}          -> custom {..., nid, from} to everyone in the room, sender included
//   destroyed {sid}                            (state of the object dropped; relayed to the others)
//   line_add {name, pts, color}, line_del {id | name} -> line {id, name, pts (null when deleted), color} to the room
//   room_toggle {}                             -> room {open} to the room
//   kick {id}                                  (admins only: the target gets kicked {by} and is dropped)
//   save {name, data, autoload}, delete {name} -> saves {names} to the room
//   autoload {name, data}                      -> autoload {name, data}: to the others when data is given, else to everyone
//   reset_set {data}, reset_delete {}, autoload_remove {}
//   req {rid, msg, args[]}                     -> reply {rid, args[]} (see Request)
// Server -> client besides: left {id}, room_passcode {code, from}.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading;

namespace MSServer
{
    public sealed class RoomServer
    {
        public const int DefaultPort = 7350;
        public const string AdminScene = "--admin--";
        public const string TempSlot = "Temp~~~Configuration";

        /// <summary>The passcode that makes a client an admin ("--admin--" entry); MS_ADMIN_CODE, default 1234.</summary>
        public string AdminCode { get; set; } = Environment.GetEnvironmentVariable("MS_ADMIN_CODE") ?? "1234";
        /// <summary>The asset-bundle catalogue, a JSON array [{name, notes, assets:[{name, notes, id, url}]}].</summary>
        public string CatalogueJson { get; set; } = "[]";
        public Action<string> Log { get; set; } = _ => { };
        public int Port { get; private set; }

        internal static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals };

        readonly object gate = new object();
        readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        readonly Dictionary<string, string> passcodes = new Dictionary<string, string>();   // scene -> code
        readonly List<Client> clients = new List<Client>();
        int lastClientId, lastLineId, lastNetId;
        TcpListener listener;

        public RoomServer(string cataloguePath = null)
        {
            if (cataloguePath != null && File.Exists(cataloguePath))
            {
                string text = File.ReadAllText(cataloguePath);
                JsonNode.Parse(text).AsArray();   // must be an array
                CatalogueJson = text;
            }
        }

        /// <summary>catalogue.json beside the running program (the server ships it in its output folder).</summary>
        public static string DefaultCataloguePath => Path.Combine(AppContext.BaseDirectory, "catalogue.json");

        /// <summary>The port of a setting such as "127.0.0.1:7350" or "7350"; the default port when there is none.</summary>
        public static int PortOf(string setting)
        {
            if (string.IsNullOrWhiteSpace(setting)) return DefaultPort;
            string p = setting.Contains(':') ? setting.Substring(setting.LastIndexOf(':') + 1) : setting;
            return int.TryParse(p.Trim(), out int port) ? port : DefaultPort;
        }

        // ---------------------------------------------------------------- TCP

        /// <summary>Listens on 127.0.0.1:port (0: a free port) and returns the port.</summary>
        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "MSServer accept" }.Start();
            Log("listening on 127.0.0.1:" + Port);
            return Port;
        }

        public void Stop()
        {
            listener?.Stop();
            listener = null;
            Client[] all;
            lock (gate) all = clients.ToArray();
            foreach (var c in all) c.Close();
        }

        void AcceptLoop()
        {
            var l = listener;
            try
            {
                while (true) Serve(l.AcceptTcpClient());
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException) { }
        }

        void Serve(TcpClient tcp)
        {
            tcp.NoDelay = true;
            var stream = tcp.GetStream();
            var outgoing = new BlockingCollection<string>();
            Client c = Connect(line => { try { outgoing.Add(line); } catch (InvalidOperationException) { } }, () => outgoing.CompleteAdding());
            new Thread(() =>
            {
                try
                {
                    var w = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n" };
                    foreach (var line in outgoing.GetConsumingEnumerable()) { w.WriteLine(line); w.Flush(); }
                }
                catch (Exception) { }
                tcp.Close();
            }) { IsBackground = true, Name = "MSServer write " + c.Id }.Start();
            new Thread(() =>
            {
                try
                {
                    var r = new StreamReader(stream, new UTF8Encoding(false));
                    string line;
                    while ((line = r.ReadLine()) != null) c.Receive(line);
                }
                catch (Exception) { }
                c.Disconnect();
                outgoing.CompleteAdding();
            }) { IsBackground = true, Name = "MSServer read " + c.Id }.Start();
        }

        // ---------------------------------------------------------------- clients and rooms

        /// <summary>An in-process connection: send gets each line for the client, close is called when the server drops it.</summary>
        public Client Connect(Action<string> send, Action close = null)
        {
            lock (gate)
            {
                var c = new Client(this, ++lastClientId, send, close);
                clients.Add(c);
                return c;
            }
        }

        public sealed class Client
        {
            public int Id { get; }
            internal readonly RoomServer server;
            internal readonly Action<string> send;
            internal readonly Action close;
            internal Room room;
            internal string name = "", scene;
            internal int model, color, finish;
            internal bool muted, admin, gone;
            internal ulong oculus;
            internal readonly HashSet<string> validated = new HashSet<string>();

            internal Client(RoomServer s, int id, Action<string> send, Action close) { server = s; Id = id; this.send = send; this.close = close; }
            /// <summary>Handles one line from this client.</summary>
            public void Receive(string line) => server.Handle(this, line);
            /// <summary>The client went away: leaves its room and releases its objects.</summary>
            public void Disconnect() => server.Drop(this);
            internal void Close() { Disconnect(); close?.Invoke(); }
        }

        internal sealed class Room
        {
            public string Name;
            public bool Open = true;
            public readonly List<Client> Members = new List<Client>();
            public readonly Dictionary<string, int> Owners = new Dictionary<string, int>();
            public readonly Dictionary<string, JsonNode> Floats = new Dictionary<string, JsonNode>();
            public readonly Dictionary<string, Dictionary<string, List<string>>> Channels = new Dictionary<string, Dictionary<string, List<string>>>();
            public readonly SortedDictionary<int, JsonObject> Lines = new SortedDictionary<int, JsonObject>();
            public readonly List<string> Scene = new List<string>();   // the scene changes made in the room, in order
            public readonly Dictionary<string, string> Saves = new Dictionary<string, string>();
            public string Autoload, ResetData;
        }

        void Drop(Client c)
        {
            lock (gate)
            {
                if (c.gone) return;
                c.gone = true;
                Leave(c);
                clients.Remove(c);
            }
        }

        void Leave(Client c)
        {
            var room = c.room;
            if (room == null) return;
            room.Members.Remove(c);
            c.room = null;
            foreach (var obj in room.Owners.Where(o => o.Value == c.Id).Select(o => o.Key).ToList())
            {
                room.Owners.Remove(obj);
                ToRoom(room, new JsonObject { ["t"] = "owner", ["obj"] = obj, ["id"] = 0 });
            }
            ToRoom(room, new JsonObject { ["t"] = "left", ["id"] = c.Id });
            // The scene lives in its users' programs: who enters an empty room builds it anew (JalvirelCreator adds its container).
            if (room.Members.Count == 0) room.Scene.Clear();
            Log($"client {c.Id} left room '{room.Name}'");
        }

        static void Send(Client c, JsonObject m) => c.send(m.ToJsonString(JsonOptions));

        static void ToRoom(Room room, JsonObject m, Client except = null)
        {
            string line = m.ToJsonString(JsonOptions);
            foreach (var o in room.Members.ToArray())
                if (o != except) o.send(line);
        }

        static JsonObject User(Client c) => new JsonObject
        {
            ["id"] = c.Id, ["name"] = c.name, ["model"] = c.model, ["color"] = c.color, ["finish"] = c.finish,
            ["muted"] = c.muted, ["admin"] = c.admin, ["oculus"] = c.oculus,
        };

        static JsonObject Saves(Room room) => new JsonObject { ["t"] = "saves", ["names"] = new JsonArray(room.Saves.Keys.Select(k => (JsonNode)k).ToArray()) };

        static string S(JsonObject m, string key) => m[key] is JsonValue v && v.TryGetValue(out string s) ? s : m[key]?.ToJsonString();
        static int I(JsonObject m, string key) => m[key] is JsonValue v && v.TryGetValue(out int i) ? i : 0;
        static bool B(JsonObject m, string key) => m[key] is JsonValue v && v.TryGetValue(out bool b) && b;
        static ulong U(JsonObject m, string key) => m[key] is JsonValue v && v.TryGetValue(out ulong u) ? u : 0;

        // ---------------------------------------------------------------- messages

        void Handle(Client c, string line)
        {
            JsonObject m;
            try { m = JsonNode.Parse(line) as JsonObject; }
            catch (JsonException) { Log($"client {c.Id}: not JSON: {line}"); return; }
            if (m == null) return;
            lock (gate)
            {
                if (c.gone) return;
                try { Dispatch(c, m); }
                catch (Exception e) { Log($"client {c.Id}: {S(m, "t")} failed: {e.Message}"); }
            }
        }

        void Dispatch(Client c, JsonObject m)
        {
            string t = S(m, "t");
            var room = c.room;
            if (t == "hello")
            {
                c.name = S(m, "name") ?? "User " + c.Id;
                c.oculus = U(m, "oculus");
                Send(c, new JsonObject { ["t"] = "welcome", ["id"] = c.Id });
                Log($"client {c.Id} '{c.name}' connected");
                return;
            }
            if (t == "join") { Join(c, S(m, "room") ?? "", S(m, "scene")); return; }
            if (t == "leave") { Leave(c); return; }
            if (t == "user")
            {
                c.name = S(m, "name") ?? c.name;
                c.model = I(m, "model"); c.color = I(m, "color"); c.finish = I(m, "finish");
                c.muted = B(m, "muted"); c.oculus = U(m, "oculus");
                if (room != null) ToRoom(room, new JsonObject { ["t"] = "user", ["user"] = User(c) }, c);
                return;
            }
            if (t == "req") { Request(c, m); return; }
            if (room == null) { Log($"client {c.Id}: '{t}' outside a room ignored"); return; }

            m["from"] = c.Id;
            string obj = S(m, "obj");
            switch (t)
            {
                case "scene":
                    room.Scene.Add(S(m, "data"));
                    ToRoom(room, m, c);
                    break;
                case "ovr":
                case "spawn":
                    ToRoom(room, m, c);
                    break;
                case "control":
                    // One holder per object; a request moves control to the asker (the previous holder is told through "owner").
                    bool has = room.Owners.TryGetValue(obj, out int owner);
                    if (B(m, "on"))
                    {
                        room.Owners[obj] = c.Id;
                        ToRoom(room, new JsonObject { ["t"] = "owner", ["obj"] = obj, ["id"] = c.Id });
                    }
                    else if (has && owner == c.Id)
                    {
                        room.Owners.Remove(obj);
                        ToRoom(room, new JsonObject { ["t"] = "owner", ["obj"] = obj, ["id"] = 0 });
                    }
                    break;
                case "floats":
                    if (room.Owners.TryGetValue(obj, out int o) && o != c.Id) break;   // only the holder of control writes
                    room.Floats[obj] = m["v"]?.DeepClone();
                    ToRoom(room, m, c);
                    break;
                case "chan":
                    string ch = S(m, "ch") ?? "";
                    if (!room.Channels.TryGetValue(obj, out var chans)) room.Channels[obj] = chans = new Dictionary<string, List<string>>();
                    if (!chans.TryGetValue(ch, out var items)) chans[ch] = items = new List<string>();
                    items.AddRange((m["items"] as JsonArray ?? new JsonArray()).Select(n => n?.GetValue<string>()));
                    ToRoom(room, m, c);
                    break;
                case "custom":
                    m["nid"] = ++lastNetId;
                    ToRoom(room, m);
                    break;
                case "destroyed":
                    string sid = S(m, "sid") ?? "";
                    room.Owners.Remove(sid); room.Floats.Remove(sid); room.Channels.Remove(sid);
                    ToRoom(room, m, c);
                    break;
                case "line_add":
                    var lineMsg = new JsonObject { ["t"] = "line", ["id"] = ++lastLineId, ["name"] = S(m, "name"), ["pts"] = m["pts"]?.DeepClone(), ["color"] = m["color"]?.DeepClone() };
                    room.Lines[lastLineId] = lineMsg;
                    ToRoom(room, lineMsg);
                    break;
                case "line_del":
                    bool byName = m.ContainsKey("name");
                    foreach (var kv in room.Lines.Where(kv => byName ? S(kv.Value, "name") == S(m, "name") : kv.Key == I(m, "id")).ToList())
                    {
                        room.Lines.Remove(kv.Key);
                        var gone = (JsonObject)kv.Value.DeepClone();
                        gone["pts"] = null;
                        ToRoom(room, gone);
                    }
                    break;
                case "room_toggle":
                    room.Open = !room.Open;
                    ToRoom(room, new JsonObject { ["t"] = "room", ["open"] = room.Open });
                    break;
                case "kick":
                    var target = room.Members.FirstOrDefault(x => x.Id == I(m, "id"));
                    if (!c.admin || target == null || target == c) { Log($"client {c.Id}: kick refused"); break; }
                    Send(target, new JsonObject { ["t"] = "kicked", ["by"] = c.name });
                    Drop(target);
                    target.close?.Invoke();
                    break;
                case "save":
                    room.Saves[S(m, "name") ?? ""] = S(m, "data");
                    if (B(m, "autoload")) room.Autoload = S(m, "name");
                    ToRoom(room, Saves(room));
                    break;
                case "delete":
                    room.Saves.Remove(S(m, "name") ?? "");
                    if (room.Autoload == S(m, "name")) room.Autoload = null;
                    ToRoom(room, Saves(room));
                    break;
                case "reset_set": room.ResetData = S(m, "data"); break;
                case "reset_delete": room.ResetData = null; break;
                case "autoload_remove": room.Autoload = null; break;
                case "autoload":
                    string name = S(m, "name") ?? "", data = S(m, "data");
                    if (data != null)
                    {
                        bool added = !room.Saves.ContainsKey(name);
                        room.Saves[name] = data;
                        room.Autoload = name;
                        if (added) ToRoom(room, Saves(room));
                        ToRoom(room, new JsonObject { ["t"] = "autoload", ["name"] = name, ["data"] = data }, c);
                    }
                    else if (room.Saves.TryGetValue(name, out data))
                    {
                        room.Autoload = name;
                        ToRoom(room, new JsonObject { ["t"] = "autoload", ["name"] = name, ["data"] = data });
                    }
                    else Log($"client {c.Id}: no save '{name}' to autoload");
                    break;
                default:
                    Log($"client {c.Id}: unknown message '{t}'");
                    break;
            }
        }

        void Join(Client c, string name, string scene)
        {
            Leave(c);
            if (!rooms.TryGetValue(name, out var room)) rooms[name] = room = new Room { Name = name };
            ToRoom(room, new JsonObject { ["t"] = "user", ["user"] = User(c) });
            room.Members.Add(c);
            c.room = room;
            c.scene = scene;
            var channels = new JsonObject();
            foreach (var kv in room.Channels)
                channels[kv.Key] = new JsonObject(kv.Value.Select(ch => KeyValuePair.Create(ch.Key, (JsonNode)new JsonArray(ch.Value.Select(s => (JsonNode)s).ToArray()))));
            Send(c, new JsonObject
            {
                ["t"] = "joined", ["room"] = name, ["open"] = room.Open,
                ["users"] = new JsonArray(room.Members.Select(x => (JsonNode)User(x)).ToArray()),
                ["owners"] = new JsonObject(room.Owners.Select(kv => KeyValuePair.Create(kv.Key, (JsonNode)kv.Value))),
                ["floats"] = new JsonObject(room.Floats.Select(kv => KeyValuePair.Create(kv.Key, kv.Value?.DeepClone()))),
                ["channels"] = channels,
                ["lines"] = new JsonArray(room.Lines.Values.Select(l => l.DeepClone()).ToArray()),
                ["scene"] = new JsonArray(room.Scene.Select(d => (JsonNode)d).ToArray()),
                ["saves"] = Saves(room)["names"].DeepClone(),
                ["autoload"] = room.Autoload != null && room.Saves.TryGetValue(room.Autoload, out string data)
                    ? new JsonObject { ["name"] = room.Autoload, ["data"] = data } : null,
            });
            Log($"client {c.Id} joined room '{name}' ({room.Members.Count} in it)");
        }

        /// <summary>
        /// Relayed requests with a reply (args as sent by the program):
        ///   verify_passcode_required [scene]      -> ["valid", scene] (no passcode, admin, or already validated) | ["passcode_required", scene]
        ///   validate_passcode [code, scene]       -> ["valid", scene] | ["invalid"]; scene "--admin--": ["valid"] and admin rights
        ///   modify_passcode [code, scene]         -> ["passcode_modified", code or null (empty code removes it)] | ["modify_failed"] (not admin)
        ///   set_room_passcode [code]              -> no reply; the others in the room get room_passcode {code}
        ///   asset_bundles []                      -> [catalogue JSON]
        ///   save_data [name]                      -> [name, data or null]
        ///   reset_data []                         -> ["NewFile", reset data or null]
        ///   ping []                               -> [] (the stats HUD's round trip)
        /// </summary>
        void Request(Client c, JsonObject m)
        {
            string msg = S(m, "msg");
            var args = (m["args"] as JsonArray ?? new JsonArray()).Select(n => n is JsonValue v && v.TryGetValue(out string s) ? s : null).ToArray();
            string A(int i) => i < args.Length ? args[i] : null;
            string[] reply;
            switch (msg)
            {
                case "verify_passcode_required":
                    reply = !passcodes.TryGetValue(A(0) ?? "", out _) || c.admin || c.validated.Contains(A(0))
                        ? new[] { "valid", A(0) } : new[] { "passcode_required", A(0) };
                    break;
                case "validate_passcode":
                    if (A(1) == AdminScene)
                    {
                        c.admin = A(0) == AdminCode;
                        reply = c.admin ? new[] { "valid" } : new[] { "invalid" };
                        if (c.admin && c.room != null) ToRoom(c.room, new JsonObject { ["t"] = "user", ["user"] = User(c) });
                    }
                    else if (!passcodes.TryGetValue(A(1) ?? "", out string code) || code == A(0) || c.admin)
                    {
                        c.validated.Add(A(1) ?? "");
                        reply = new[] { "valid", A(1) };
                    }
                    else reply = new[] { "invalid" };
                    break;
                case "modify_passcode":
                    string scene = A(1) ?? c.scene ?? "";
                    if (!c.admin) reply = new[] { "modify_failed" };
                    else if (string.IsNullOrEmpty(A(0))) { passcodes.Remove(scene); reply = new[] { "passcode_modified", null }; }
                    else { passcodes[scene] = A(0); reply = new[] { "passcode_modified", A(0) }; }
                    break;
                case "set_room_passcode":
                    if (c.room != null) ToRoom(c.room, new JsonObject { ["t"] = "room_passcode", ["code"] = A(0), ["from"] = c.Id }, c);
                    return;
                case "asset_bundles":
                    reply = new[] { CatalogueJson };
                    break;
                case "save_data":
                    reply = new[] { A(0), c.room != null && c.room.Saves.TryGetValue(A(0) ?? "", out string d) ? d : null };
                    break;
                case "reset_data":
                    reply = new[] { "NewFile", c.room?.ResetData };
                    break;
                case "ping":
                    reply = new string[0];
                    break;
                default:
                    Log($"client {c.Id}: unknown request '{msg}'");
                    reply = new[] { "unknown_message", msg };
                    break;
            }
            Send(c, new JsonObject { ["t"] = "reply", ["rid"] = m["rid"]?.DeepClone(), ["args"] = new JsonArray(reply.Select(s => (JsonNode)s).ToArray()) });
        }
    }
}
