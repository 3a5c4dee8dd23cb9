// Stand-in for the game's back-end servers (profile, op-log, patches, pricing, friends, social link,
// messages, country lookup): answers on 127.0.0.1 by URL path only, keeps everything in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer
{
    public class Server
    {
        // The profile as the client's ProfileResponse reads it; [JsonIgnore] fields are server-side only.
        public class Account
        {
            public long id;
            public string password = "", name = "", email = "", avatar = "";
            public long updated;
            public string socialId = "", socialName = "", socialAvatar = "";
            public long socialUpdated;
            public bool isFirstConnect;
            public long crystalCount, coinCount, healthCount = 5, healthRecovery;
            public bool depositor;
            public long lastSpin;
            public int offerLvl;
            public long offerActivation, offerTill;
            public string offerName = "";
            public int dailyNumber;
            public long dailyClaim;
            public int eventState, eventNumber, eventLvl;
            public long eventExpires;
            public int maxLives = 5;
            public long infiniteLives;
            public string testGroup = "";
            public bool push = true;
            public int lastLevel = 1, lastMainGiftLvl;
            public List<Furniture> furniture = new List<Furniture>();
            public List<Dress> dresses = new List<Dress>();
            public List<Cat> cats = new List<Cat>();
            public List<Boost> boosts = new List<Boost>();
            [JsonIgnore] public List<string> friends = new List<string>();
            [JsonIgnore] public List<string> opLog = new List<string>();
            [JsonIgnore] public Dictionary<string, int> acked = new Dictionary<string, int>();
            [JsonIgnore] public HashSet<string> seen = new HashSet<string>();
        }

        public class Furniture { public string FurnitureName = ""; public bool Placed; }
        public class Dress { public string CatName = "", DressName = ""; }
        public class Cat { public string CatName = "", RoomSlotName = ""; }
        public class Boost { public int num; public long count, infinite; }
        public class Patch { public int lvl, evt; public string version, patch; }
        public class Message { public long id, from, to; public int type, content; }

        public const int GIFT = 1;
        public const int LIFE = 0, INVITE_COINS = 2;

        public string Country = "US", City = "";

        static readonly JsonSerializerOptions JsonOpts = new JsonSerializerOptions
        {
            IncludeFields = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        readonly object gate = new object();
        readonly Dictionary<long, Account> accounts = new Dictionary<long, Account>();
        readonly List<Patch> patches = new List<Patch>();
        string pricing;
        readonly List<Message> messages = new List<Message>();
        readonly HashSet<string> everLinked = new HashSet<string>(), invitesRewarded = new HashSet<string>();
        readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        long nextAccount = 1, nextMessage = 1;
        HttpListener listener;
        int inHand;

        public int Port { get; private set; }

        public static void Main(string[] args)
        {
            var server = new Server();
            server.Start(args.Length > 0 ? int.Parse(args[0]) : 5080);
            // Level patches from a folder: "<lvl>.txt" or "<lvl>_<evt>.txt", the version on the first line, the level after it.
            foreach (var f in args.Length > 1 ? Directory.GetFiles(args[1], "*.txt") : new string[0])
            {
                var n = Path.GetFileNameWithoutExtension(f).Split('_');
                var lines = File.ReadAllText(f).Split('\n', 2);
                server.AddPatch(int.Parse(n[0]), n.Length > 1 ? int.Parse(n[1]) : 0, lines[0].Trim(), lines.Length > 1 ? lines[1] : "");
            }
            Console.WriteLine("Game server stand-in on http://127.0.0.1:" + server.Port + "/ (Ctrl+C stops); usage: GameServer [port] [patch folder]");
            var done = new ManualResetEventSlim();
            Console.CancelKeyPress += (o, e) => { e.Cancel = true; done.Set(); };
            done.Wait();
            server.Stop();
        }

        /// <summary>Port 0 picks a free loopback port (see Port).</summary>
        public void Start(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            if (StateFile != null) lock (gate) Load();
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var l = listener;
            Task.Run(async () =>
            {
                while (l.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await l.GetContextAsync(); }
                    catch { break; }
                    Interlocked.Increment(ref inHand);
                    _ = Task.Run(() => { try { Handle(ctx); } finally { Interlocked.Decrement(ref inHand); } });
                }
            });
        }

        public void Stop()
        {
            if (listener == null) return;
            SpinWait.SpinUntil(() => Volatile.Read(ref inHand) == 0); // the requests in hand finish and are saved
            listener.Stop();
            listener.Close();
            listener = null;
        }

        // ---- host and test side ----

        /// <summary>When set, the accounts and messages are kept in this file: read at Start, written after each request,
        /// so a server started again goes on where it stopped (as the real one would).</summary>
        public string StateFile;
        class State { public List<Account> accounts; public List<Message> messages; public long nextAccount, nextMessage; public HashSet<string> everLinked = new HashSet<string>(), invitesRewarded = new HashSet<string>(); }

        // Written beside and moved into place, so a quit while writing leaves the last whole file.
        void Save()
        {
            File.WriteAllText(StateFile + ".tmp", JsonSerializer.Serialize(new State { accounts = accounts.Values.ToList(), messages = messages, nextAccount = nextAccount, nextMessage = nextMessage, everLinked = everLinked, invitesRewarded = invitesRewarded }, JsonOpts));
            File.Move(StateFile + ".tmp", StateFile, true);
        }

        void Load()
        {
            if (!File.Exists(StateFile)) return;
            var state = JsonSerializer.Deserialize<State>(File.ReadAllText(StateFile), JsonOpts);
            foreach (var a in state.accounts) accounts[a.id] = a;
            messages.AddRange(state.messages);
            nextAccount = state.nextAccount;
            nextMessage = state.nextMessage;
            everLinked.UnionWith(state.everLinked);
            invitesRewarded.UnionWith(state.invitesRewarded);
        }

        public Account Register()
        {
            lock (gate)
            {
                var a = new Account { id = nextAccount++, password = Guid.NewGuid().ToString("N"), updated = Now };
                accounts[a.id] = a;
                return a;
            }
        }

        public Account Find(long id)
        {
            lock (gate) return accounts.TryGetValue(id, out var a) ? a : null;
        }

        /// <summary>version is the 10-character date the client compares with its levelVersion.</summary>
        public void AddPatch(int lvl, int evt, string version, string patch)
        {
            if (version == null || version.Length != 10) throw new ArgumentException("version must have 10 characters");
            lock (gate) patches.Add(new Patch { lvl = lvl, evt = evt, version = version, patch = patch });
        }

        public void ClearPatches()
        {
            lock (gate) patches.Clear();
        }

        /// <summary>Pricing JSON in the client's PricingTransfer shape, for every country.</summary>
        public void SetPricing(string json)
        {
            lock (gate) pricing = json;
        }

        public long AddMessage(long from, long to, int type, int content)
        {
            lock (gate)
            {
                var m = new Message { id = nextMessage++, from = from, to = to, type = type, content = content };
                messages.Add(m);
                return m.id;
            }
        }

        public List<Message> MessagesTo(long to)
        {
            lock (gate) return messages.Where(m => m.to == to).ToList();
        }

        /// <summary>A file served on GET of its path, e.g. an avatar image.</summary>
        public void SetFile(string path, byte[] data)
        {
            lock (gate) files["/" + path.TrimStart('/')] = data;
        }

        // ---- HTTP ----

        static long Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        void Handle(HttpListenerContext ctx)
        {
            int status;
            byte[] output;
            var type = "application/json;charset=utf-8";
            try
            {
                string text;
                using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) text = r.ReadToEnd().Trim('\0', ' ', '\t', '\r', '\n');
                var path = ctx.Request.Url.AbsolutePath;
                lock (gate)
                {
                    if (files.TryGetValue(path, out var data))
                    {
                        status = 200;
                        output = data;
                        type = "application/octet-stream";
                    }
                    else
                    {
                        string body;
                        (status, body) = Route(path, text, ctx.Request.Headers["Authorization"], ctx.Request.RemoteEndPoint?.Address.ToString());
                        output = Encoding.UTF8.GetBytes(body ?? "");
                        if (StateFile != null) Save();
                    }
                }
            }
            catch (Exception e)
            {
                status = 400;
                output = Encoding.UTF8.GetBytes(e.Message);
            }
            try
            {
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = type;
                ctx.Response.ContentLength64 = output.Length;
                ctx.Response.OutputStream.Write(output, 0, output.Length);
                ctx.Response.Close();
            }
            catch
            {
                // the client went away
            }
        }

        static string Json(object o) => JsonSerializer.Serialize(o, o.GetType(), JsonOpts);

        (int, string) Route(string path, string text, string auth, string ip)
        {
            var p = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            var key = p.Length == 0 ? "" : p[0] == "pricing" || p.Length == 1 ? p[0] : p[0] + "/" + p[1];
            if (key == "json")
                return (200, Json(new { status = "success", countryCode = Country, city = City, query = ip }));
            if (key == "profile/register")
                return (200, Json(Register()));

            var me = Authorize(auth);
            if (key == "profile/currentWithout401")
                return (200, me == null ? "null" : Json(me));
            if (!Routes.Contains(key))
                return (404, "");
            // Level patches are the same for everyone: the client asks for them before it has an account.
            if (me == null && key != "patch3/list")
                return (401, "");

            var req = text.StartsWith("{") || text.StartsWith("[") ? JsonNode.Parse(NoNaN(text)) : null;
            switch (key)
            {
                case "profile/update2":
                {
                    var email = S(req, "email").Trim().ToLowerInvariant();
                    if (email != "" && accounts.Values.Any(a => a != me && a.email == email)) return (409, "IN_USE");
                    me.name = S(req, "name");
                    me.password = S(req, "password");
                    me.email = email;
                    me.avatar = S(req, "avatar");
                    me.updated = Now;
                    return (200, Json(me));
                }
                case "profile/unregister":
                    accounts.Remove(me.id);
                    messages.RemoveAll(m => m.to == me.id || m.from == me.id);
                    return (200, "");
                case "profile/checkEmail":
                {
                    var email = text.Trim('"').Trim().ToLowerInvariant();
                    if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) return (200, "INVALID");
                    return (200, accounts.Values.Any(a => a != me && a.email == email) ? "IN_USE" : "VALID");
                }
                case "profile/emailLogin":
                {
                    var email = S(req, "email").Trim().ToLowerInvariant();
                    var a = accounts.Values.FirstOrDefault(x => email != "" && x.email == email && x.password == S(req, "password"));
                    return a == null ? (403, "") : (200, Json(a));
                }
                case "oplog/upload":
                {
                    var cid = p.Length > 3 ? p[3] : "";
                    var records = List(req).OfType<JsonObject>().ToList();
                    foreach (var r in records)
                    {
                        if (me.seen.Add(cid + "|" + S(r, "sid") + "|" + L(r, "num") + "|" + L(r, "created")))
                        {
                            me.opLog.Add(r.ToJsonString());
                            Apply(me, r);
                        }
                    }
                    if (records.Count > 0) me.acked[cid] = records.Max(r => (int)L(r, "num"));
                    return (200, me.acked.GetValueOrDefault(cid).ToString());
                }
                case "patch3/list":
                    return (200, Json(patches.Where(x => string.CompareOrdinal(x.version, text.Trim('"')) > 0)
                        .GroupBy(x => (x.lvl, x.evt)).Select(g => g.OrderBy(x => x.version, StringComparer.Ordinal).Last()).ToList()));
                case "pricing":
                {
                    if (pricing != null) return (200, pricing);
                    return (200, Json(new
                    {
                        regularOffers = new object[0], storeItems = new object[0], coolTime = 0f,
                        eventTriggers = new object[0], probabilityTriggers = new object[0], inGamePrices = new object[0],
                    }));
                }
                case "friend/map":
                {
                    long level = L(req, "level"), count = L(req, "count");
                    return (200, Json(Friends(me).Where(f => f.lastLevel >= level && f.lastLevel < level + count).Take((int)count)
                        .Select(f => new { id = f.id, name = NameOf(f), avatar = AvatarOf(f), level = f.lastLevel }).ToList()));
                }
                case "friend/update2":
                    me.friends = List(req).Select(n => n?.ToString() ?? "").Distinct().ToList();
                    return (200, "");
                case "facebook/connect":
                {
                    if (!text.StartsWith("fb-") || text.Length <= 3) return (403, "");
                    var sid = text.Substring(3);
                    var owner = accounts.Values.FirstOrDefault(a => a.socialId == sid);
                    if (owner != null && owner != me) return (200, Json(owner));
                    me.socialId = sid;
                    me.socialName = me.socialAvatar = "";
                    me.socialUpdated = me.updated = Now;
                    me.isFirstConnect = everLinked.Add(sid);
                    var answer = Json(me);
                    me.isFirstConnect = false;
                    return (200, answer);
                }
                case "facebook/disconnect":
                    me.socialId = me.socialName = me.socialAvatar = "";
                    me.socialUpdated = me.updated = Now;
                    return (200, Json(me));
                case "message/count":
                    return (200, messages.Count(m => m.to == me.id).ToString());
                case "message/list":
                {
                    var types = List(req?["types"]).Select(n => (int)L(n)).ToList();
                    var term = S(req, "term");
                    long page = L(req, "page"), limit = L(req, "limit");
                    var found = messages.Where(m => m.to == me.id && (types.Count == 0 || types.Contains(m.type)))
                        .Select(m => (m, from: accounts.GetValueOrDefault(m.from)))
                        .Where(x => x.from != null && NameOf(x.from).Contains(term, StringComparison.OrdinalIgnoreCase))
                        .Skip((int)(page * limit)).Take(limit > 0 ? (int)limit : int.MaxValue);
                    return (200, Json(found.Select(x => new { id = x.m.id, type = x.m.type, content = x.m.content, sender = User(x.from, false) }).ToList()));
                }
                case "message/recipientsFor":
                {
                    int type = (int)L(req, "type"), content = (int)L(req, "content");
                    var term = S(req, "term");
                    var limit = L(req, "limit");
                    return (200, Json(Friends(me).Where(f => NameOf(f).Contains(term, StringComparison.OrdinalIgnoreCase))
                        .Take(limit > 0 ? (int)limit : int.MaxValue)
                        .Select(f => User(f, messages.Any(m => m.from == me.id && m.to == f.id && m.type == type && m.content == content))).ToList()));
                }
                case "message/create":
                {
                    int type = (int)L(req, "type"), content = (int)L(req, "content");
                    foreach (var to in List(req?["recipientIds"]).Select(n => L(n)).Distinct())
                        if (to != me.id && accounts.ContainsKey(to)) AddMessage(me.id, to, type, content);
                    return (200, "");
                }
                case "message/deleteWithReason":
                {
                    var ids = List(req).Select(n => L(n)).ToHashSet();
                    messages.RemoveAll(m => m.to == me.id && ids.Contains(m.id));
                    return (200, "");
                }
                case "message/giftForInvite":
                {
                    var fbIds = List(req).Select(n => n?.ToString()).ToHashSet();
                    foreach (var a in accounts.Values.Where(a => a != me && a.socialId != "" && fbIds.Contains(a.socialId)).ToList())
                        if (invitesRewarded.Add(me.id + ">" + a.id)) AddMessage(me.id, a.id, GIFT, INVITE_COINS);
                    return (200, "");
                }
            }
            return (404, "");
        }

        static readonly HashSet<string> Routes = new HashSet<string>
        {
            "profile/update2", "profile/unregister", "profile/checkEmail", "profile/emailLogin", "oplog/upload", "patch3/list",
            "pricing", "friend/map", "friend/update2", "facebook/connect", "facebook/disconnect", "message/count", "message/list",
            "message/recipientsFor", "message/create", "message/deleteWithReason", "message/giftForInvite",
        };

        Account Authorize(string header)
        {
            if (header == null || !header.StartsWith("Basic ")) return null;
            string s;
            try { s = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())); }
            catch { return null; }
            var i = s.IndexOf(':');
            if (i < 0 || !long.TryParse(s.Substring(0, i), out var id)) return null;
            return accounts.TryGetValue(id, out var a) && a.password == s.Substring(i + 1) ? a : null;
        }

        // Friends: accounts whose social id the caller uploaded, or that uploaded the caller's social id.
        IEnumerable<Account> Friends(Account me) => accounts.Values.Where(a => a != me && a.socialId != ""
            && (me.friends.Contains(a.socialId) || (me.socialId != "" && a.friends.Contains(me.socialId))));

        static string NameOf(Account a) => a.socialName != "" ? a.socialName : a.name != "" ? a.name : "User" + (1000000L + a.id);
        static string AvatarOf(Account a) => a.socialAvatar != "" ? a.socialAvatar : a.avatar;

        static object User(Account a, bool sent) => new
        {
            id = a.id, name = NameOf(a), avatar = AvatarOf(a), socialId = a.socialId, sent, network = a.socialId != "" ? "FACEBOOK" : "",
        };

        // ---- op-log records: what each one means for the stored profile ----

        static void Apply(Account a, JsonObject r)
        {
            var reason = S(r, "reason");
            var delta = L(r, "delta");
            var created = L(r, "created");
            switch (S(r, "cls"))
            {
                case ".CrystalOpLog":
                    a.crystalCount = Math.Max(0, a.crystalCount + delta);
                    break;
                case ".BoostOpLog":
                {
                    var num = (int)L(r, "booster");
                    var b = a.boosts.FirstOrDefault(x => x.num == num);
                    if (b == null) a.boosts.Add(b = new Boost { num = num });
                    if (B(r, "infinite")) b.infinite = Math.Max(b.infinite, created) + delta * 3600000L;
                    else b.count = Math.Max(0, b.count + delta);
                    break;
                }
                case ".HealthOpLog":
                    if (reason == "INITIAL" || reason == "BUY") a.healthCount = Math.Min(delta, a.maxLives);
                    else if (reason == "INFINITE") a.infiniteLives = Math.Max(a.infiniteLives, created) + delta * 3600000L;
                    else if (reason == "MAX")
                    {
                        a.maxLives += (int)delta;
                        a.healthCount = Math.Min(a.healthCount + delta, a.maxLives);
                    }
                    else a.healthCount = Math.Clamp(a.healthCount + delta, 0, a.maxLives);
                    if (L(r, "recovery") > 0) a.healthRecovery = L(r, "recovery");
                    break;
                case ".CatOpLog":
                    Put(a.cats, x => x.CatName == S(r, "name"), new Cat { CatName = S(r, "name"), RoomSlotName = S(r, "roomSlotName") }, reason == "OFF");
                    break;
                case ".DressOpLog":
                    Put(a.dresses, x => x.DressName == S(r, "name"), new Dress { DressName = S(r, "name"), CatName = S(r, "catName") }, reason == "OFF");
                    break;
                case ".FurnitureOpLog":
                    Put(a.furniture, x => x.FurnitureName == S(r, "name"), new Furniture { FurnitureName = S(r, "name"), Placed = B(r, "placed") }, reason == "OFF");
                    break;
                case ".WheelOpLog":
                    a.lastSpin = L(r, "lastSpin");
                    break;
                case ".MainGiftOpLog":
                    a.lastMainGiftLvl = (int)L(r, "mainGiftLvl");
                    break;
                case ".DepositOpLog":
                    a.depositor = true;
                    break;
                case ".LevelOpLog":
                    if (reason == "COMPLETE" && L(r, "evt") == 0) a.lastLevel = Math.Max(a.lastLevel, (int)L(r, "lvl") + 1);
                    break;
                case ".DailyOpLog":
                    a.dailyClaim = L(r, "claim");
                    a.dailyNumber = (int)L(r, "number");
                    break;
                case ".OfferOpLog":
                    a.offerActivation = L(r, "activation");
                    a.offerTill = L(r, "till");
                    a.offerLvl = (int)L(r, "activationLvl");
                    a.offerName = S(r, "offerName");
                    break;
                case ".EventOpLog":
                    a.eventExpires = L(r, "expires");
                    a.eventLvl = (int)L(r, "evtLvl");
                    a.eventNumber = (int)L(r, "number");
                    a.eventState = (int)L(r, "state");
                    break;
                case ".ConfigOpLog":
                    if (reason == "PUSH") a.push = B(r, "state");
                    break;
                default:
                    return;
            }
            a.updated = Now;
        }

        // Like the client's prefs: a taken-off item keeps its place, anything else moves to the front.
        static void Put<T>(List<T> list, Predicate<T> same, T item, bool inPlace)
        {
            var i = list.FindIndex(same);
            if (inPlace && i >= 0)
            {
                list[i] = item;
                return;
            }
            if (i >= 0) list.RemoveAt(i);
            list.Insert(0, item);
        }

        // ---- JSON reading, tolerant of missing fields ----

        // Bare NaN/Infinity (FPS values) are not JSON; they read as 0.
        static string NoNaN(string s) => Regex.Replace(s, @"(?<=[:,\[]\s*)-?(NaN|Infinity)(?=\s*[,}\]])", "0");

        static IEnumerable<JsonNode> List(JsonNode n) =>
            n as JsonArray ?? (n as JsonObject)?["content"] as JsonArray ?? new JsonArray();

        static string S(JsonNode n, string k) =>
            n?[k] is JsonValue v && v.TryGetValue(out string s) ? s : "";

        static long L(JsonNode n, string k) => L(n?[k]);

        static long L(JsonNode n)
        {
            if (n is not JsonValue v) return 0;
            if (v.TryGetValue(out long l)) return l;
            if (v.TryGetValue(out double d)) return double.IsFinite(d) ? (long)d : 0;
            if (v.TryGetValue(out string s) && long.TryParse(s, out l)) return l;
            return 0;
        }

        static bool B(JsonNode n, string k) => n?[k] is JsonValue v && v.TryGetValue(out bool b) && b;
    }
}
