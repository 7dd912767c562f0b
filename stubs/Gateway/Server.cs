// Stand-in for the game's web gateway: answers the scripts' HTTP commands in process from accounts kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gateway
{
    public static class Server
    {
        class Item { public int eid, seq; public int? mounted_in; }
        class Account { public string name; public int gold, gem, seq; public long freebox_time; public List<Item> items = new List<Item>(); }
        class Eq { public int id, stars; public string size, type; }
        class Ctx { public Account a; public IDictionary<string, string> f; public Dictionary<string, object> r = new Dictionary<string, object>(); public Dictionary<string, string> h; }
        class Fail : Exception { public int no; public Fail(int no, string msg) : base(msg) { this.no = no; } }

        // errno: 1000 login required, 2001 balance too low, 2002 free box not ready, 2003 bad request, 2004 no such equipment, 404 unknown URL.
        static readonly string[] Sizes = { "S", "M", "L" }, Types = { "ARMOR", "RELOADER", "SUSPENSION", "TURRET", "PROMOTER" };
        static readonly int[] Bonuses = { 0, 10, 20, 30, 50, 100 };
        static readonly object Gate = new object();
        // Unix seconds for the free box and the ranking days; tests may replace it.
        public static Func<long> Now = () => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        static JObject cfg;
        static List<Eq> table;
        static Random rng;
        static Dictionary<string, Account> accounts, sessions;
        static List<(DateTime day, JObject item)> results;

        static readonly Dictionary<string, Action<Ctx>> Commands = new Dictionary<string, Action<Ctx>>
        {
            ["/user/login_android.php"] = c => Login(c, F(c, "userId"), F(c, "userName")),
            ["/user/login_ios.php"] = c => Login(c, F(c, "player_id"), F(c, "USERNAME")),
            ["/user/gacha.php"] = Gacha,
            ["/user/equip.php"] = c => { Mount(c.a, Find(c, I(c, "seq")), I(c, "unitId")); Inventory(c); },
            ["/user/upgrade.php"] = Upgrade,
            ["/user/sell.php"] = Sell,
            ["/user/promote.php"] = Promote,
            ["/user/buy_gold.php"] = BuyGold,
            ["/user/result.php"] = Result,
            ["/ranking.php"] = Ranking,
        };

        // Reloads settings and equipment table; forgets accounts, sessions and results.
        public static void Reset()
        {
            lock (Gate)
            {
                cfg = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Gateway", "gateway.json")));
                string equip = Path.Combine(AppContext.BaseDirectory, "Resources", "data", "equip.json");
                table = !File.Exists(equip) ? new List<Eq>() : JObject.Parse(File.ReadAllText(equip))["equip"].Select(e => new Eq
                {
                    id = (int)e["id"], stars = (int?)e["stars"] ?? 0, size = Name(e["size"], Sizes), type = Name(e["type"], Types)
                }).ToList();
                rng = new Random((int)cfg["seed"]);
                accounts = new Dictionary<string, Account>();
                sessions = new Dictionary<string, Account>();
                results = new List<(DateTime, JObject)>();
            }
        }

        public static string Handle(string url, IDictionary<string, string> fields, IDictionary<string, string> requestHeaders, out Dictionary<string, string> responseHeaders)
        {
            lock (Gate)
            {
                if (cfg == null) Reset();
                responseHeaders = new Dictionary<string, string>();
                string path = url.Contains("://") ? new Uri(url).AbsolutePath : url.Split('?')[0];
                if (path == "/servers.php") return cfg["servers"].ToString(Formatting.None);
                var c = new Ctx { f = fields ?? new Dictionary<string, string>(), h = responseHeaders };
                try
                {
                    if (!Commands.TryGetValue(path, out var command)) throw new Fail(404, "not found: " + path);
                    if (!path.Contains("/login_")) c.a = Session(requestHeaders);
                    command(c);
                    c.r["errno"] = 0;
                }
                catch (Fail e)
                {
                    c.r = new Dictionary<string, object> { ["errno"] = e.no, ["errmsg"] = e.Message };
                }
                return JsonConvert.SerializeObject(c.r);
            }
        }

        static string Name(JToken t, string[] names) => t.Type == JTokenType.Integer ? names[(int)t] : (string)t;
        static string F(Ctx c, string key) => c.f.TryGetValue(key, out var v) ? v : null;
        static int I(Ctx c, string key) => int.TryParse(F(c, key), out int n) ? n : throw new Fail(2003, "bad or missing field " + key);
        static int C(string key) => (int)cfg["const"][key];
        static Eq E(int eid) => table.FirstOrDefault(e => e.id == eid);
        static Eq Next(Eq e, string type, int stars) => table.FirstOrDefault(n => n.size == e.size && n.type == type && n.stars == stars);
        static string TypeOf(Item i) => E(i.eid)?.type;
        static DateTime Day(long unix) => DateTimeOffset.FromUnixTimeSeconds(unix).ToLocalTime().Date;

        static Account Session(IDictionary<string, string> headers)
        {
            string cookie = null;
            headers?.TryGetValue("Cookie", out cookie);
            string token = (cookie ?? "").Split(';').Select(s => s.Trim()).FirstOrDefault(s => s.StartsWith("session="));
            if (token != null && sessions.TryGetValue(token.Substring(8), out var a)) return a;
            throw new Fail(1000, "login required");
        }

        static void Login(Ctx c, string id, string name)
        {
            id = id ?? "guest";
            if (!accounts.TryGetValue(id, out var a))
                accounts[id] = a = new Account { gold = (int)cfg["start_gold"], gem = (int)cfg["start_gem"] };
            a.name = name ?? a.name ?? id;
            string token = Guid.NewGuid().ToString("N");
            sessions[token] = c.a = a;
            c.h["Set-Cookie"] = "session=" + token + "; path=/";
            c.r["CONST"] = cfg["const"];
            Resource(c);
            Inventory(c);
        }

        static void Resource(Ctx c) => c.r["RESOURCE"] = new { gold_balance = c.a.gold, gem_balance = c.a.gem, c.a.freebox_time };
        static void Inventory(Ctx c) => c.r["INVENTORY"] = c.a.items;

        static void Pay(Account a, int gold, int gem)
        {
            if (a.gold < gold || a.gem < gem) throw new Fail(2001, a.gold < gold ? "not enough gold" : "not enough gems");
            a.gold -= gold;
            a.gem -= gem;
        }

        static Item Add(Account a, int eid, int? unit = null)
        {
            var item = new Item { eid = eid, seq = ++a.seq };
            a.items.Add(item);
            if (unit != null) Mount(a, item, unit.Value);
            return item;
        }

        static Item Find(Ctx c, int seq) => c.a.items.FirstOrDefault(i => i.seq == seq) ?? throw new Fail(2004, "no equipment " + seq);

        // Unmounts what the unit holds of the same type.
        static void Mount(Account a, Item item, int unit)
        {
            foreach (var other in a.items.Where(i => i.mounted_in == unit && TypeOf(i) == TypeOf(item))) other.mounted_in = null;
            item.mounted_in = unit;
        }

        static int Pick(JToken weights)
        {
            int r = rng.Next(weights.Sum(w => (int)w));
            for (int i = 0; ; i++) if ((r -= (int)weights[i]) < 0) return i;
        }

        static void Gacha(Ctx c)
        {
            string currency = F(c, "currency_type");
            int count = I(c, "count");
            var weights = cfg["gacha_star_weights"][currency ?? ""];
            var drawable = table.Where(e => e.type != "PROMOTER").ToList();
            if (weights == null || count < 1 || count > 10 || drawable.Count == 0) throw new Fail(2003, "bad gacha request");
            long now = Now();
            if (currency == "FREE")
            {
                if (now < c.a.freebox_time + C("FREEBOX_INTERVAL")) throw new Fail(2002, "free box is not ready");
                count = 1;
            }
            Pay(c.a, currency == "GOLD" ? count * C("GACHA_GOLD") : 0, currency == "GEM" ? count * C("GACHA_GEM") : 0);
            if (currency == "FREE") c.a.freebox_time = now;
            var got = new List<Item>();
            for (int i = 0; i < count; i++)
            {
                int stars = Pick(weights);
                var pool = drawable.Where(e => e.stars == stars).ToList();
                if (pool.Count == 0) pool = drawable;
                got.Add(Add(c.a, pool[rng.Next(pool.Count)].id));
            }
            c.r["EQUIPS"] = got;
            Resource(c);
        }

        // Five spare copies of an equipment become one of the next star, mounted in unitId when given.
        static void Upgrade(Ctx c)
        {
            int id = I(c, "id");
            int? unit = c.f.ContainsKey("unitId") ? I(c, "unitId") : (int?)null;
            var source = E(id) ?? throw new Fail(2004, "no equipment id " + id);
            var next = Next(source, source.type, source.stars + 1) ?? throw new Fail(2003, "no next star");
            var spare = c.a.items.Where(i => i.eid == id && i.mounted_in == null).Take(5).ToList();
            if (spare.Count < 5) throw new Fail(2003, "five spare copies needed");
            Pay(c.a, (1 << source.stars) * C("UPGRADE_GOLD"), 0);
            c.a.items.RemoveAll(spare.Contains);
            Add(c.a, next.id, unit);
            Inventory(c);
            Resource(c);
        }

        static void Sell(Ctx c)
        {
            var item = Find(c, I(c, "seq"));
            var prices = cfg["sell_gold"];
            c.a.items.Remove(item);
            c.a.gold += (int)prices[Math.Min(E(item.eid)?.stars ?? 0, prices.Count() - 1)];
            Inventory(c);
            Resource(c);
        }

        // Needs the four mounted types at the current level; the new PROMOTER replaces the old one.
        static void Promote(Ctx c)
        {
            int unit = I(c, "unit"), level = I(c, "promote_level");
            var mounted = c.a.items.Where(i => i.mounted_in == unit).ToList();
            int current = mounted.Where(i => TypeOf(i) == "PROMOTER").Select(i => E(i.eid).stars).FirstOrDefault();
            if (level != current + 1) throw new Fail(2003, "promote level must be " + (current + 1));
            var parts = Types.Take(4).Select(t => mounted.FirstOrDefault(i => TypeOf(i) == t && E(i.eid).stars == current)).ToList();
            if (parts.Contains(null)) throw new Fail(2003, "four mounted equipment of " + current + " stars needed");
            var promoter = Next(E(parts[0].eid), "PROMOTER", level) ?? throw new Fail(2003, "no promoter for level " + level);
            Pay(c.a, (1 << current) * C("PROMOTE_GOLD"), 0);
            c.a.items.RemoveAll(i => i.mounted_in == unit && TypeOf(i) == "PROMOTER");
            Add(c.a, promoter.id, unit);
            Inventory(c);
            Resource(c);
        }

        static void BuyGold(Ctx c)
        {
            int amount = I(c, "buy_amount");
            var gems = cfg["gold_packs"][amount.ToString()] ?? throw new Fail(2003, "no gold pack of " + amount);
            Pay(c.a, 0, (int)gems);
            c.a.gold += amount;
            Resource(c);
        }

        // The one posted field: a JSON object (score, unitname, stars, nickname, country, region) or a bare score.
        static void Result(Ctx c)
        {
            string info = (c.f.Values.FirstOrDefault() ?? "").Trim();
            var o = info.StartsWith("{") ? JObject.Parse(info) : new JObject { ["score"] = int.TryParse(info, out int s) ? s : 0 };
            int score = (int?)o["score"] ?? 0, gain = score * (int)cfg["gold_per_score"], bonus = Bonuses[Pick(cfg["bonus_weights"])];
            int final = gain + gain * bonus / 100;
            c.a.gold += final;
            results.Add((Day(Now()), new JObject
            {
                ["nickname"] = o["nickname"] ?? c.a.name, ["score"] = score, ["unitname"] = o["unitname"] ?? "",
                ["stars"] = o["stars"], ["country"] = o["country"] ?? cfg["country"], ["region"] = o["region"] ?? cfg["region"]
            }));
            c.r["RESULT"] = new { GAINGOLD = gain, FINALGOLD = final, BONUS = bonus };
            Resource(c);
        }

        // The results posted on the local day `day` days back, with the settings' entries, best first.
        static void Ranking(Ctx c)
        {
            var day = Day(Now()).AddDays(-(c.f.ContainsKey("day") ? I(c, "day") : 0));
            c.r["RANKING"] = results.Where(r => r.day == day).Select(r => r.item).Concat(cfg["ranking"].Cast<JObject>())
                .OrderByDescending(r => (int)r["score"]).Take((int)cfg["ranking_size"]).ToList();
        }
    }
}
