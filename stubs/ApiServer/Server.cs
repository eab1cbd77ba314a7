// Stand-in for the game's API and file server (https://api.story.example, which the client's host map sends here).
// Plain HTTP on loopback: POST /api takes a MessagePack array of call maps ({"id": "050001", ...}) and answers one map
// keyed by those ids; GET /files/<path> serves the drama files of data/ (the manifest filled with the files' MD5 hashes).
// One user (the client's calls after login carry no account): status, saves, nicknames live in memory, seeded from data/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace ApiServer
{
    /// <summary>The user's state; tests may read and set it (lock on the server while the server runs).</summary>
    public sealed class UserState
    {
        public string AccountId = "", Email = "", Identifier = "";
        public int Point, Ticket, Ruby, Lang = 1;
        public long FreeTicketTimeStamp;                       // unix s when the next free ticket is due; 0 = at max
        public readonly Dictionary<(int drama, int episode, int slot), Save> Saves = new();
        public readonly Dictionary<int, string> Nicknames = new();
        public readonly HashSet<(int drama, int episode, int chapter)> Finished = new();
        public readonly Dictionary<int, int> LocalProducts = new();   // local product id -> owned count
        public readonly HashSet<string> Transactions = new();
        public string LastLoginBonusDay = "";
    }

    public sealed class Save
    {
        public int DramaId, EpisodeId, StoryId, ChapterId, CommandId, SaveSlot, Point, Serial = 1, MaxChapter;
        public string Data, LastPlayedAt = "";
    }

    public sealed class Server : IDisposable
    {
        public const string Host = "https://api.story.example";
        public string DataDir { get; }
        public int Port { get; private set; }
        public string BaseUrl => "http://127.0.0.1:" + Port;
        public UserState User { get; } = new();
        /// <summary>Added to the real clock: tests move the server's time (chapter release, ticket refill, login bonus).</summary>
        public TimeSpan ClockOffset { get; set; }
        public DateTimeOffset Now => DateTimeOffset.UtcNow + ClockOffset;
        /// <summary>Unix seconds of the server's start; chapter release times count from it.</summary>
        public long StartedAt { get; } = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        /// <summary>Every call received, in order (log for tests).</summary>
        public List<Dictionary<string, object>> Calls { get; } = new();

        readonly int requestedPort;
        readonly Dictionary<string, object> master;
        readonly Dictionary<string, object> rules;
        readonly List<Drama> dramas = new();
        readonly Dictionary<string, string> urlByHash = new();          // asset MD5 -> absolute URL
        readonly Dictionary<string, byte[]> generated = new();          // /files/<path> -> bytes (filled manifests)
        TcpListener listener;
        CancellationTokenSource cts;

        sealed class Drama
        {
            public int Id; public string Package, Title, Description;
            public List<Episode> Episodes = new();
            public Dictionary<string, object> Wire;
            public List<Dictionary<string, object>> Manifests = new();
        }
        sealed class Episode { public int Id, StoryId; public List<Chapter> Chapters = new(); }
        sealed class Chapter { public int Id, ReadAheadRuby; public long ReleaseAfter, ReadAheadAfter; }

        public Server(string dataDir = null, int port = 0)
        {
            DataDir = Path.GetFullPath(dataDir ?? Path.Combine(AppContext.BaseDirectory, "ApiServerData"));
            requestedPort = port;
            master = (Dictionary<string, object>)Json(File.ReadAllText(Path.Combine(DataDir, "master.json")));
            rules = (Dictionary<string, object>)master["rules"];
            var seed = (Dictionary<string, object>)Json(File.ReadAllText(Path.Combine(DataDir, "user.json")));
            User.Point = I(seed, "point"); User.Ticket = I(seed, "ticket"); User.Ruby = I(seed, "ruby"); User.Lang = I(seed, "lang");
            User.Email = S(seed, "email"); User.Identifier = S(seed, "identifier");
            foreach (Dictionary<string, object> d in (List<object>)master["dramas"]) dramas.Add(LoadDrama(d));
            Normalize();
        }

        // ---------------------------------------------------------------- data
        static object Json(string text) => FromJson(JsonDocument.Parse(text, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }).RootElement);
        static object FromJson(JsonElement e) => e.ValueKind switch
        {
            JsonValueKind.Object => e.EnumerateObject().ToDictionary(p => p.Name, p => FromJson(p.Value)),
            JsonValueKind.Array => e.EnumerateArray().Select(FromJson).ToList(),
            JsonValueKind.String => e.GetString(),
            JsonValueKind.Number => e.TryGetInt64(out var l) ? (object)l : e.GetDouble(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            _ => null,
        };

        static string Md5(byte[] bytes) => Convert.ToHexString(MD5.HashData(bytes)).ToLowerInvariant();
        static string FileUrl(string rel) => Host + "/files/" + rel.Replace('\\', '/');

        Dictionary<string, object> Thumbs(Dictionary<string, object> src) =>
            src.TryGetValue("thumbnails", out var t) && t is Dictionary<string, object> m
                ? m.ToDictionary(kv => kv.Key, kv => (object)FileUrl((string)kv.Value)) : new Dictionary<string, object>();

        Drama LoadDrama(Dictionary<string, object> d)
        {
            var drama = new Drama { Id = I(d, "drama_id"), Package = S(d, "package_name"), Title = S(d, "title"), Description = S(d, "description") };
            var episodes = new List<object>();
            int story = 0;
            foreach (Dictionary<string, object> e in (List<object>)d["episodes"])
            {
                var ep = new Episode { Id = I(e, "episode_id"), StoryId = ++story };
                foreach (Dictionary<string, object> c in (List<object>)e["chapters"])
                    ep.Chapters.Add(new Chapter { Id = I(c, "chapter_id"), ReleaseAfter = L(c, "release_after"), ReadAheadAfter = L(c, "read_ahead_after"), ReadAheadRuby = I(c, "read_ahead_ruby") });
                drama.Episodes.Add(ep);
                episodes.Add(new Dictionary<string, object>
                {
                    ["episode_id"] = ep.Id, ["drama_id"] = drama.Id, ["episode_type_id"] = I(e, "episode_type_id"),
                    ["chapter_num"] = ep.Chapters.Count, ["title"] = S(e, "title"), ["description"] = S(e, "description"), ["thumbnail_urls"] = Thumbs(e),
                });
            }
            foreach (Dictionary<string, object> m in (List<object>)d["manifests"])
            {
                var rel = S(m, "file");
                var xml = FillManifest(rel);
                generated["/files/" + rel] = xml;
                drama.Manifests.Add(new Dictionary<string, object>
                {
                    ["drama_id"] = drama.Id, ["serial"] = I(m, "serial"), ["hash"] = Md5(xml), ["url"] = FileUrl(rel), ["encryption_key"] = S(m, "encryption_key"),
                });
            }
            drama.Wire = new Dictionary<string, object>
            {
                ["drama_id"] = drama.Id, ["package_name"] = drama.Package, ["title"] = drama.Title, ["description"] = drama.Description,
                ["prologue_episode_id"] = I(d, "prologue_episode_id"), ["thumbnail_urls"] = Thumbs(d),
                ["episode_list"] = episodes, ["manifest_list"] = drama.Manifests.Cast<object>().ToList(),
            };
            return drama;
        }

        /// <summary>Reads a manifest template (asset paths relative to its folder) and fills every hash from the files.</summary>
        byte[] FillManifest(string rel)
        {
            var dir = Path.GetDirectoryName(rel.Replace('/', Path.DirectorySeparatorChar)) ?? "";
            var doc = XDocument.Load(Path.Combine(DataDir, rel));
            string HashOf(string path)
            {
                var relPath = Path.Combine(dir, path.Replace('/', Path.DirectorySeparatorChar));
                var hash = Md5(File.ReadAllBytes(Path.Combine(DataDir, relPath)));
                urlByHash[hash] = FileUrl(relPath);
                return hash;
            }
            foreach (var a in doc.Descendants("asset")) a.SetAttributeValue("hash", HashOf((string)a.Attribute("path")));
            foreach (var c in doc.Descendants("chapter")) c.SetAttributeValue("hash", HashOf((string)c.Attribute("path")));
            return new UTF8Encoding(false).GetBytes(doc.Declaration + "\n" + doc.Root);
        }

        // ---------------------------------------------------------------- HTTP
        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, requestedPort);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            cts = new CancellationTokenSource();
            var token = cts.Token;
            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    TcpClient client;
                    try { client = await listener.AcceptTcpClientAsync(token); } catch { break; }
                    _ = Task.Run(() => Serve(client));
                }
            });
        }

        public void Stop()
        {
            cts?.Cancel();
            try { listener?.Stop(); } catch { }
            listener = null;
        }

        public void Dispose() => Stop();

        async Task Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    var (method, target, body) = await ReadRequest(stream);
                    if (method == null) return;
                    int status = 200; string type = "application/octet-stream"; byte[] data;
                    try { (status, type, data) = Route(method, target, body); }
                    catch (Exception e) { status = 500; type = "text/plain"; data = Encoding.UTF8.GetBytes(e.ToString()); Console.Error.WriteLine("ApiServer: " + e); }
                    var head = $"HTTP/1.1 {status} {(status == 200 ? "OK" : "Error")}\r\nContent-Type: {type}\r\nContent-Length: {data.Length}\r\nConnection: close\r\n\r\n";
                    await stream.WriteAsync(Encoding.ASCII.GetBytes(head));
                    if (method != "HEAD") await stream.WriteAsync(data);
                    await stream.FlushAsync();
                }
                catch (IOException) { }
                catch (SocketException) { }
            }
        }

        static async Task<(string, string, byte[])> ReadRequest(NetworkStream s)
        {
            var buf = new MemoryStream();
            var chunk = new byte[8192];
            int headerEnd;
            while ((headerEnd = IndexOf(buf, "\r\n\r\n"u8)) < 0)
            {
                int n = await s.ReadAsync(chunk);
                if (n == 0 || buf.Length > 1 << 20) return (null, null, null);
                buf.Write(chunk, 0, n);
            }
            var all = buf.ToArray();
            var lines = Encoding.ASCII.GetString(all, 0, headerEnd).Split("\r\n");
            var first = lines[0].Split(' ');
            var headers = lines.Skip(1).Where(l => l.Contains(':'))
                .ToDictionary(l => l[..l.IndexOf(':')].Trim().ToLowerInvariant(), l => l[(l.IndexOf(':') + 1)..].Trim());
            var body = new MemoryStream();
            body.Write(all, headerEnd + 4, all.Length - headerEnd - 4);
            if (headers.TryGetValue("transfer-encoding", out var te) && te.Contains("chunked"))
            {
                while (IndexOf(body, "0\r\n\r\n"u8) < 0) { int n = await s.ReadAsync(chunk); if (n == 0) break; body.Write(chunk, 0, n); }
                body = Dechunk(body.ToArray());
            }
            else if (headers.TryGetValue("content-length", out var cl))
            {
                long len = long.Parse(cl);
                while (body.Length < len) { int n = await s.ReadAsync(chunk); if (n == 0) break; body.Write(chunk, 0, n); }
            }
            return (first[0].ToUpperInvariant(), first.Length > 1 ? first[1] : "/", body.ToArray());
        }

        static int IndexOf(MemoryStream ms, ReadOnlySpan<byte> pattern) => ms.GetBuffer().AsSpan(0, (int)ms.Length).IndexOf(pattern);

        static MemoryStream Dechunk(byte[] raw)
        {
            var o = new MemoryStream(); int p = 0;
            while (p < raw.Length)
            {
                int eol = raw.AsSpan(p).IndexOf("\r\n"u8); if (eol < 0) break;
                var sizeText = Encoding.ASCII.GetString(raw, p, eol).Split(';')[0];
                int size = Convert.ToInt32(sizeText.Trim(), 16); p += eol + 2;
                if (size == 0) break;
                o.Write(raw, p, Math.Min(size, raw.Length - p)); p += size + 2;
            }
            return o;
        }

        (int, string, byte[]) Route(string method, string target, byte[] body)
        {
            if (target.StartsWith("http")) target = new Uri(target).PathAndQuery;
            var path = Uri.UnescapeDataString(target.Split('?')[0]);
            if (method == "POST" && path == "/api")
            {
                var answer = Api(body);
                // a drama master asked for a drama the server doesn't have: refused as a bad request
                if (answer.TryGetValue("020001", out var drama) && drama == null) return (404, "text/plain", Encoding.UTF8.GetBytes("no such drama"));
                return (200, "application/x-msgpack", MsgPackIO.Write(answer));
            }
            if ((method == "GET" || method == "HEAD") && path.StartsWith("/files/"))
            {
                if (generated.TryGetValue(path, out var made)) return (200, "application/xml", made);
                var file = Path.GetFullPath(Path.Combine(DataDir, path["/files/".Length..]));
                if (file.StartsWith(DataDir + Path.DirectorySeparatorChar) && File.Exists(file)) return (200, MimeOf(file), File.ReadAllBytes(file));
                return (404, "text/plain", Encoding.UTF8.GetBytes("not found: " + path));
            }
            if (method == "GET" && path == "/") return (200, "text/plain", Encoding.UTF8.GetBytes("QuavoTo API stand-in\n"));
            return (404, "text/plain", Encoding.UTF8.GetBytes("no route: " + method + " " + path));
        }

        static string MimeOf(string f) => Path.GetExtension(f).ToLowerInvariant() switch
        {
            ".png" => "image/png", ".wav" => "audio/wav", ".xml" => "application/xml", ".txt" => "text/plain; charset=utf-8", _ => "application/octet-stream",
        };

        // ---------------------------------------------------------------- API
        /// <summary>Answers one batch: the calls run in order, each answer is stored under its id.</summary>
        public Dictionary<string, object> Api(byte[] body)
        {
            var root = MsgPackIO.Read(body);
            var calls = root is List<object> l ? l.OfType<Dictionary<string, object>>().ToList()
                      : root is Dictionary<string, object> one ? new List<Dictionary<string, object>> { one } : new();
            var answer = new Dictionary<string, object>();
            lock (this)
            {
                foreach (var call in calls)
                {
                    var id = S(call, "id");
                    Calls.Add(call);
                    answer[id] = Call(id, call);
                    Normalize();
                }
            }
            return answer;
        }

        object Call(string id, Dictionary<string, object> p) => id switch
        {
            "010001" => Login(p),
            "010002" => true,                                   // push-event subscribe (key, token, remote_regist): logged in Calls
            "010003" => new Dictionary<string, object> { ["url"] = S(master, "store_url") },
            "011001" or "011002" or "011003" => true,           // choice log, analytics, survey: logged in Calls
            "012001" => DebugInitFlags(),
            "012002" => DebugInitAssets(),
            "012003" => false,                                  // debug asset grant: refused
            "020001" => FindDrama(p)?.Wire,
            "020002" => Resources(p),
            "020004" => new Dictionary<string, object> { ["drama_group"] = master["drama_groups"], ["dmd_list"] = dramas.Select(d => (object)d.Wire).ToList() },
            "020005" => Search(p),
            "020007" => dramas.Where(d => d.Id == I(p, "drama_id")).SelectMany(d => d.Manifests).Where(m => (int)m["serial"] == I(p, "serial")).Cast<object>().ToList(),
            "050001" => Status(),
            "050004" => StoreSave(p),
            "050005" => SaveList(p),
            "050006" => User.Saves.Remove((I(p, "drama_id"), I(p, "episode_id"), I(p, "save_slot"))),
            "050007" => SelectLanguage(I(p, "language_id")),
            "050008" => Open(p),
            "050009" => Restart(p),
            "050010" => true,                                   // timestamps: logged in Calls
            "050011" => Refill(),
            "050012" => Email(S(p, "email")),
            "050013" => EpisodeStart(p),
            "050014" => DramaSaves(p),
            "050015" => SetNickname(p),
            "050016" => DebugOpen(p),
            "050017" => ChapterEnd(p),
            "060001" => master["shop_products"],
            "060002" => master["exchange_products"],
            "060003" => false,                                  // dummy purchase: refused
            "060004" => Exchange(p),
            "060005" or "060006" => Purchase(S(p, "receipt")),
            "070001" => master["languages"],
            "070002" => I18n(I(p, "language_id")),
            "080001" => LocalProducts(p),
            "080002" => LocalPurchase(p),
            _ => null,
        };

        // ---- parameters: the client sends most values as strings, some as ints or bools
        static string S(Dictionary<string, object> m, string k) => m.TryGetValue(k, out var v) && v != null ? Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) : "";
        static long L(Dictionary<string, object> m, string k)
        {
            if (!m.TryGetValue(k, out var v) || v == null) return 0;
            if (v is long l) return l;
            if (v is bool b) return b ? 1 : 0;
            if (v is double d) return (long)d;
            return long.TryParse(v.ToString(), out var r) ? r : 0;
        }
        static int I(Dictionary<string, object> m, string k) => (int)L(m, k);
        long NowSec => Now.ToUnixTimeSeconds();
        int Rule(string k) => I(rules, k);
        string Stamp() => Now.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss");

        Drama FindDrama(Dictionary<string, object> p) => p.ContainsKey("package_name") && !p.ContainsKey("drama_id")
            ? dramas.FirstOrDefault(d => d.Package == S(p, "package_name"))
            : dramas.FirstOrDefault(d => d.Id == I(p, "drama_id"));
        Episode FindEpisode(Dictionary<string, object> p) => FindDrama(p)?.Episodes.FirstOrDefault(e => e.Id == I(p, "episode_id"));
        bool Released(Chapter c) => NowSec >= StartedAt + c.ReleaseAfter;
        bool ReadAheadOpen(Chapter c) => c.ReadAheadRuby > 0 && NowSec >= StartedAt + c.ReadAheadAfter;

        /// <summary>Ticket timer: while below the max a free ticket is due at FreeTicketTimeStamp; at the max no timer runs.</summary>
        void Normalize()
        {
            if (User.Ticket >= Rule("ticket_max")) User.FreeTicketTimeStamp = 0;
            else if (User.FreeTicketTimeStamp == 0) User.FreeTicketTimeStamp = NowSec + Rule("ticket_refill_seconds");
        }

        object Refill()
        {
            if (User.Ticket >= Rule("ticket_max") || User.FreeTicketTimeStamp == 0 || NowSec < User.FreeTicketTimeStamp) return false;
            User.Ticket++;
            User.FreeTicketTimeStamp = User.Ticket < Rule("ticket_max") ? NowSec + Rule("ticket_refill_seconds") : 0;
            return true;
        }

        Dictionary<string, object> Status() => new()
        {
            ["point"] = User.Point, ["ticket"] = User.Ticket, ["ruby"] = User.Ruby, ["lang"] = User.Lang,
            ["free_ticket_time_stamp"] = (int)User.FreeTicketTimeStamp, ["email"] = User.Email, ["identifier"] = User.Identifier,
        };

        static List<object> Reward(int group, int num) => num > 0
            ? new List<object> { new Dictionary<string, object> { ["asset_group_id"] = group, ["num"] = num } } : new List<object>();

        object Login(Dictionary<string, object> p)
        {
            if (User.AccountId == "") User.AccountId = S(p, "account_id");
            var day = Now.UtcDateTime.ToString("yyyy-MM-dd");
            int bonus = 0;
            if (User.LastLoginBonusDay != day) { User.LastLoginBonusDay = day; bonus = Rule("login_bonus_point"); User.Point += bonus; }
            var recommend = ((List<object>)master["recommend"]).Select(id => dramas.First(d => d.Id == Convert.ToInt32(id)))
                .Select(d => (object)new Dictionary<string, object> { ["drama_id"] = d.Id, ["title"] = d.Title }).ToList();
            return new Dictionary<string, object> { ["drama_list"] = recommend, ["login_bonus"] = Reward(4, bonus) };
        }

        object DebugInitFlags()
        {
            User.Saves.Clear(); User.Nicknames.Clear(); User.Finished.Clear(); User.LastLoginBonusDay = "";
            return true;
        }

        object DebugInitAssets()
        {
            User.Point = User.Ticket = User.Ruby = 0; User.LocalProducts.Clear(); User.FreeTicketTimeStamp = 0;
            return true;
        }

        object Resources(Dictionary<string, object> p)
        {
            var hashes = p.TryGetValue("hash_list", out var v) && v is List<object> l ? l.Select(Convert.ToString) : S(p, "hash_list").Split(',');
            return hashes.Where(h => !string.IsNullOrEmpty(h) && urlByHash.ContainsKey(h)).Distinct()
                .Select(h => (object)new Dictionary<string, object> { ["hash"] = h, ["url"] = urlByHash[h], ["encryption_key"] = "" }).ToList();
        }

        object Search(Dictionary<string, object> p)
        {
            var word = S(p, "keyword");
            var found = dramas.Where(d => word == "" || d.Title.Contains(word, StringComparison.OrdinalIgnoreCase) || d.Description.Contains(word, StringComparison.OrdinalIgnoreCase))
                .Select(d => (object)new Dictionary<string, object>
                {
                    ["drama_id"] = d.Id, ["package_name"] = d.Package, ["title"] = d.Title, ["description"] = d.Description, ["thumbnail_urls"] = d.Wire["thumbnail_urls"],
                }).ToList();
            return new List<object> { found, new List<object>() };
        }

        Dictionary<string, object> SaveWire(Save s)
        {
            var m = new Dictionary<string, object>
            {
                ["drama_id"] = s.DramaId, ["episode_id"] = s.EpisodeId, ["story_id"] = s.StoryId, ["language_id"] = User.Lang,
                ["chapter_id"] = s.ChapterId, ["command_id"] = s.CommandId, ["save_slot"] = s.SaveSlot, ["point"] = s.Point,
                ["serial"] = s.Serial, ["last_played_at"] = s.LastPlayedAt, ["version"] = "1",
            };
            if (s.Data != null) m["data"] = s.Data;
            return m;
        }

        object SaveList(Dictionary<string, object> p)
        {
            var drama = FindDrama(p);
            int episode = I(p, "episode_id");
            return User.Saves.Values.Where(s => drama != null && s.DramaId == drama.Id && (episode == 0 || s.EpisodeId == episode))
                .OrderBy(s => s.EpisodeId).ThenBy(s => s.SaveSlot).Select(s => (object)SaveWire(s)).ToList();
        }

        Save GetOrCreateSave(Drama d, Episode e, int slot)
        {
            if (!User.Saves.TryGetValue((d.Id, e.Id, slot), out var s))
                User.Saves[(d.Id, e.Id, slot)] = s = new Save { DramaId = d.Id, EpisodeId = e.Id, StoryId = e.StoryId, SaveSlot = slot, ChapterId = 1, CommandId = 1, MaxChapter = 1, LastPlayedAt = Stamp() };
            return s;
        }

        Save FindSave(Dictionary<string, object> p) =>
            User.Saves.TryGetValue((I(p, "drama_id"), I(p, "episode_id"), I(p, "save_slot")), out var s) ? s : null;

        void MoveTo(Save s, int chapter, int command)
        {
            s.ChapterId = chapter; s.CommandId = command; s.Point = chapter - 1; s.MaxChapter = Math.Max(s.MaxChapter, chapter); s.LastPlayedAt = Stamp();
        }

        /// <summary>050013: creates the episode's save at chapter 1 if missing (free) and answers the schedule of the chapter after the saved one.</summary>
        object EpisodeStart(Dictionary<string, object> p)
        {
            var drama = FindDrama(p); var ep = FindEpisode(p);
            if (ep == null) return null;
            var save = GetOrCreateSave(drama, ep, I(p, "save_slot"));
            var next = save.ChapterId < ep.Chapters.Count ? ep.Chapters[save.ChapterId] : null;
            bool available = next == null || Released(next);
            return new Dictionary<string, object>
            {
                ["available"] = available,
                ["ruby"] = !available && ReadAheadOpen(next) ? next.ReadAheadRuby : 0,
                ["next_timestamp"] = available ? 0L : StartedAt + next.ReleaseAfter,
            };
        }

        /// <summary>050008: opens a chapter (at most one past the furthest opened) for one ticket; an unreleased one also costs its read-ahead rubies.</summary>
        object Open(Dictionary<string, object> p)
        {
            var drama = FindDrama(p); var ep = FindEpisode(p); int c = I(p, "chapter_id");
            if (ep == null || c < 1 || c > ep.Chapters.Count || User.Ticket < 1) return false;
            var save = FindSave(p);
            if (c > (save?.MaxChapter ?? 0) + 1) return false;
            var ch = ep.Chapters[c - 1];
            int cost = 0;
            if (!Released(ch)) { if (!ReadAheadOpen(ch) || User.Ruby < ch.ReadAheadRuby) return false; cost = ch.ReadAheadRuby; }
            User.Ticket--; User.Ruby -= cost;
            MoveTo(save ?? GetOrCreateSave(drama, ep, I(p, "save_slot")), c, 1);
            return true;
        }

        /// <summary>050009: restarts an opened chapter from its start (command_id 0); chapter 1 is free, later ones cost a ticket.</summary>
        object Restart(Dictionary<string, object> p)
        {
            var save = FindSave(p); int c = I(p, "chapter_id");
            if (save == null || c < 1 || c > save.MaxChapter) return false;
            if (c > 1) { if (User.Ticket < 1) return false; User.Ticket--; }
            MoveTo(save, c, 0);
            return true;
        }

        /// <summary>050016: debug jump, only to a chapter already opened (no unlock).</summary>
        object DebugOpen(Dictionary<string, object> p)
        {
            var save = FindSave(p); int c = I(p, "chapter_id");
            if (save == null || c < 1 || c > save.MaxChapter) return false;
            MoveTo(save, c, 1);
            return true;
        }

        /// <summary>050004: stores the client's progress for a chapter it has opened.</summary>
        object StoreSave(Dictionary<string, object> p)
        {
            var drama = FindDrama(p); var ep = FindEpisode(p); int c = I(p, "chapter_id");
            if (ep == null) return false;
            var save = FindSave(p);
            if (c < 1 || c > Math.Max(save?.MaxChapter ?? 1, 1)) return false;
            save ??= GetOrCreateSave(drama, ep, I(p, "save_slot"));
            save.StoryId = I(p, "story_id") > 0 ? I(p, "story_id") : ep.StoryId;
            save.ChapterId = c; save.CommandId = I(p, "command_id"); save.Point = I(p, "point"); save.LastPlayedAt = Stamp();
            if (p.ContainsKey("data")) save.Data = S(p, "data");
            return true;
        }

        /// <summary>050017: chapter finished; the first finish of each chapter gives the chapter-end points.</summary>
        object ChapterEnd(Dictionary<string, object> p)
        {
            var key = (I(p, "drama_id"), I(p, "episode_id"), I(p, "chapter_id"));
            bool opened = User.Saves.Values.Any(s => s.DramaId == key.Item1 && s.EpisodeId == key.Item2 && key.Item3 >= 1 && key.Item3 <= s.MaxChapter);
            int bonus = opened && User.Finished.Add(key) ? Rule("chapter_end_point") : 0;
            User.Point += bonus;
            return new Dictionary<string, object> { ["bonus"] = Reward(4, bonus) };
        }

        object DramaSaves(Dictionary<string, object> p)
        {
            var drama = FindDrama(p);
            return User.Nicknames.Where(n => drama != null && n.Key == drama.Id)
                .Select(n => (object)new Dictionary<string, object> { ["drama_id"] = n.Key, ["nickname"] = n.Value, ["version"] = "1" }).ToList();
        }

        object SetNickname(Dictionary<string, object> p)
        {
            if (FindDrama(p) == null) return false;
            User.Nicknames[I(p, "drama_id")] = S(p, "nickname");
            return true;
        }

        object SelectLanguage(int id)
        {
            if (!((List<object>)master["languages"]).Cast<Dictionary<string, object>>().Any(l => I(l, "language_id") == id)) return false;
            User.Lang = id;
            return true;
        }

        object I18n(int id)
        {
            var lang = ((List<object>)master["languages"]).Cast<Dictionary<string, object>>().FirstOrDefault(l => I(l, "language_id") == id);
            var texts = ((Dictionary<string, object>)master["i18n"]).TryGetValue(id.ToString(), out var t) ? (Dictionary<string, object>)t : new();
            return new Dictionary<string, object>
            {
                ["language_id"] = id, ["version"] = lang == null ? "0" : S(lang, "version"),
                ["i18n"] = texts.Select(kv => (object)new Dictionary<string, object> { ["i18n_key"] = kv.Key, ["i18n_value"] = kv.Value }).ToList(),
            };
        }

        static readonly Regex EmailPattern = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        object Email(string email)
        {
            if (!EmailPattern.IsMatch(email ?? "")) return new List<object> { false, "Invalid e-mail address." };
            User.Email = email;
            return new List<object> { true, "" };
        }

        // ---- assets: 2 = ruby, 3 = ticket, 4 = point
        int Balance(int group) => group switch { 2 => User.Ruby, 3 => User.Ticket, 4 => User.Point, _ => 0 };
        void Add(int group, int n)
        {
            if (group == 2) User.Ruby += n; else if (group == 3) User.Ticket += n; else if (group == 4) User.Point += n;
        }

        /// <summary>060004: exchange as an exchange product says (never into rubies: those come only from a paid purchase).</summary>
        object Exchange(Dictionary<string, object> p)
        {
            var product = ((List<object>)master["exchange_products"]).Cast<Dictionary<string, object>>().FirstOrDefault(e =>
                I(e, "asset_id") == I(p, "asset_id") && I(e, "asset_num") == I(p, "asset_num") &&
                I(e, "exchange_asset_group_id") == I(p, "exchange_asset_group_id") && I(e, "exchange_asset_num") == I(p, "exchange_asset_num"));
            if (product == null || I(product, "asset_group_id") == 2) return false;
            int payGroup = I(product, "exchange_asset_group_id"), price = I(product, "exchange_asset_num");
            if (Balance(payGroup) < price) return false;
            Add(payGroup, -price);
            Add(I(product, "asset_group_id"), I(product, "asset_num"));
            return true;
        }

        /// <summary>060006/060005: a receipt of the IAP stand-in's paid purchase grants its product once; anything else grants nothing.</summary>
        object Purchase(string receipt)
        {
            var done = new List<object>();
            try
            {
                if (Json(receipt) is not Dictionary<string, object> r || S(r, "Store") != "StandIn") return done;
                var tx = S(r, "TransactionID");
                var product = ((List<object>)master["shop_products"]).Cast<Dictionary<string, object>>().FirstOrDefault(s => S(s, "sku") == S(r, "Payload"));
                if (tx == "" || product == null) return done;
                if (User.Transactions.Add(tx)) Add(I(product, "asset_group_id"), I(product, "num") + I(product, "bonus"));
                done.Add(tx);
            }
            catch (JsonException) { }
            return done;
        }

        IEnumerable<Dictionary<string, object>> LocalProductList => ((List<object>)master["local_products"]).Cast<Dictionary<string, object>>();

        /// <summary>080001: positional arrays [id, drama_id, episode_id, chapter_id, key, title, price (rubies), type_id, owned].</summary>
        object LocalProducts(Dictionary<string, object> p) => LocalProductList
            .Where(l => I(l, "drama_id") == I(p, "drama_id") && (I(p, "episode_id") == 0 || I(l, "episode_id") == I(p, "episode_id")))
            .Select(l => (object)new List<object>
            {
                I(l, "id"), I(l, "drama_id"), I(l, "episode_id"), I(l, "chapter_id"), S(l, "key"), S(l, "title"), I(l, "price"), I(l, "type_id"),
                User.LocalProducts.GetValueOrDefault(I(l, "id")),
            }).ToList();

        /// <summary>080002: buys product_num of a local product for its price in rubies.</summary>
        object LocalPurchase(Dictionary<string, object> p)
        {
            var product = LocalProductList.FirstOrDefault(l => S(l, "key") == S(p, "product_key") && I(l, "drama_id") == I(p, "drama_id") && I(l, "episode_id") == I(p, "episode_id"));
            int num = Math.Max(1, I(p, "product_num"));
            if (product == null || User.Ruby < I(product, "price") * num) return false;
            User.Ruby -= I(product, "price") * num;
            User.LocalProducts[I(product, "id")] = User.LocalProducts.GetValueOrDefault(I(product, "id")) + num;
            return true;
        }
    }
}
