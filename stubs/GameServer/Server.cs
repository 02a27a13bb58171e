// Stand-in for the game's own server (and the billing server's receipt validator), plain: an
// HttpListener on 127.0.0.1 that keeps everything in memory and answers the JSON POSTs that
// BackendManager makes (one path per call) from what clients sent it. Challenges: Challenges.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
    public partial class Server
    {
        /// <summary>"http://127.0.0.1:port/".</summary>
        public string Url;
        /// <summary>Lowest game version (dotted numbers) that /version accepts.</summary>
        public string MinVersion = "0";
        /// <summary>Network version sent with the game data (settings_netVersion).</summary>
        public int NetVersion = 0;
        /// <summary>Seconds added to the real clock (tests move the server's time).</summary>
        public long ClockOffset = 0;

        static readonly int[] WeeklyPrizes = { 500, 300, 200, 150, 120, 100, 90, 80, 70, 60, 50, 45, 40, 35, 30, 25, 20, 15, 10, 5 };
        static readonly int[] DailyPrizes = { 100, 80, 60, 50, 40, 35, 30, 25, 20, 18, 16, 14, 12, 10, 9, 8, 7, 6, 5, 4 };

        class User
        {
            public string Id, Device = "", FbId = "", First = "", Last = "", Gender = "", Locale = "", Birthday = "", Email = "", Token = "";
            public string Location = "unknown";
            public int Level = 1, Cash;
            public bool Bot, FbPrized;
            public JsonNode Save;
            public HashSet<string> Transactions = new HashSet<string>();
        }

        class Score { public float Time; public string Custom = ""; }
        class Week { public float[] Times = new float[3]; public string Custom = ""; }

        readonly HttpListener listener = new HttpListener();
        readonly object gate = new object();
        readonly Random random = new Random();
        readonly Dictionary<string, User> users = new Dictionary<string, User>();
        readonly Dictionary<string, Dictionary<string, Score>> scores = new Dictionary<string, Dictionary<string, Score>>();
        readonly Dictionary<int, Dictionary<string, Week>> weeks = new Dictionary<int, Dictionary<string, Week>>();
        readonly Dictionary<int, Dictionary<string, float>> days = new Dictionary<int, Dictionary<string, float>>();
        int nextUserId = 1000;

        public static Server Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            var server = new Server { Url = "http://127.0.0.1:" + port + "/" };
            server.listener.Prefixes.Add(server.Url);
            server.listener.Start();
            new Thread(server.Loop) { IsBackground = true, Name = "GameServer" }.Start();
            return server;
        }

        public void Stop()
        {
            try { listener.Stop(); listener.Close(); } catch (Exception) { }
        }

        void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath.Trim('/');
            int status = 200;
            JsonObject answer;
            try
            {
                string text = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                JsonNode body = string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text);
                if (path.StartsWith("product/IAP/"))
                {
                    // The billing server's stand-in refuses every receipt.
                    context.Response.AddHeader("HMAC", "none");
                    answer = new JsonObject { ["status"] = path.EndsWith("validator.php") ? "21002" : "NOT_VALID" };
                }
                else
                {
                    lock (gate) answer = Route(path, body);
                    if (answer == null) { status = 404; answer = Error("unknown path " + path); }
                    else if (answer["result"] == null) answer["result"] = "ok";
                }
            }
            catch (Exception e)
            {
                status = 400;
                answer = Error(e.Message);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer.ToJsonString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            try { context.Response.OutputStream.Write(bytes, 0, bytes.Length); context.Response.Close(); } catch (Exception) { }
        }

        JsonObject Route(string path, JsonNode body)
        {
            switch (path)
            {
                case "version": return CheckVersion(Str(body, "version"));
                case "time": return new JsonObject { ["timestamp"] = Now() };
                case "gamedata": return GameData();
                case "login": return Login(body);
                case "score": return SendScore(body);
                case "leaderboard": return Leaderboard(body);
                case "tournament/results": return TournamentResults(body);
                case "challenges/refresh": return RefreshChallenges(body);
                case "challenges/new": return NewChallenge(body);
                case "challenges/direct": return DirectChallenge(body);
                case "challenges/update": return UpdateChallenge(body);
                case "challenges/close": return CloseChallenge(body, false);
                case "challenges/decline": return CloseChallenge(body, true);
            }
            return null;
        }

        #region Version, time, game data

        JsonObject CheckVersion(string version)
        {
            int[] have = Parts(version), min = Parts(MinVersion);
            int cmp = 0;
            for (int i = 0; i < Math.Max(have.Length, min.Length) && cmp == 0; i++)
                cmp = (i < have.Length ? have[i] : 0).CompareTo(i < min.Length ? min[i] : 0);
            return new JsonObject { ["accepted"] = have.Length > 0 && cmp >= 0, ["min_version"] = MinVersion };
        }

        static int[] Parts(string version)
        {
            var parts = new List<int>();
            foreach (string p in (version ?? "").Split('.'))
            {
                int n;
                if (!int.TryParse(p, out n)) return new int[0];
                parts.Add(n);
            }
            return parts.ToArray();
        }

        long Now() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds() + ClockOffset; }

        /// <summary>Weeks start on Monday 00:00 UTC; the id counts weeks since the one of 1970-01-01.</summary>
        static int WeekId(long time) { return (int)((time + 3 * 86400) / 604800); }
        static long WeekStart(int id) { return (long)id * 604800 - 3 * 86400; }
        static int DayId(long time) { return DateTimeOffset.FromUnixTimeSeconds(time).UtcDateTime.DayOfYear; }

        JsonObject GameData()
        {
            int id = WeekId(Now());
            var tour = new JsonObject
            {
                ["id"] = id,
                ["title"] = "Weekly Cup",
                ["color"] = 1 + id % 12,
                ["start"] = WeekStart(id),
                ["end"] = WeekStart(id + 1) - 1,
                ["tracks"] = new JsonArray(101 + id % 10 + "", 201 + (id + 3) % 10 + "", 301 + (id + 6) % 10 + ""),
                ["palettes"] = new JsonArray(1 + id % 4, 1 + (id + 1) % 4, 1 + (id + 2) % 4),
            };
            return new JsonObject
            {
                ["net_version"] = NetVersion,
                ["tournaments"] = new JsonArray(tour),
                ["weekly_prizes"] = new JsonArray(WeeklyPrizes.Select(p => (JsonNode)p).ToArray()),
                ["daily_prizes"] = new JsonArray(DailyPrizes.Select(p => (JsonNode)p).ToArray()),
            };
        }

        #endregion

        #region Login

        JsonObject Login(JsonNode body)
        {
            User user = Find(Str(body, "id_login"));
            JsonNode fb = body["fb"];
            string fbId = Str(fb, "id_fb");
            bool other = false;
            if (fbId != "")
            {
                User owner = users.Values.FirstOrDefault(u => u.FbId == fbId);
                if (owner != null && owner != user) { user = owner; other = true; }
            }
            string device = Str(body, "device");
            if (user == null && !Bool(body, "new_account") && device != "")
            {
                user = users.Values.LastOrDefault(u => u.Device == device);
                other = user != null;
            }
            JsonArray transactions = body["transactions"] as JsonArray ?? new JsonArray();
            bool created = user == null;
            if (created)
            {
                user = new User { Id = (nextUserId++).ToString(), Cash = (int)Num(body["save"], "cash") };
                users[user.Id] = user;
            }
            user.Device = device;
            user.Level = Math.Max(1, (int)Num(body, "level"));
            if (Str(body, "country") != "") user.Location = Str(body, "country");
            int fbPrize = 0;
            if (fbId != "")
            {
                user.FbId = fbId;
                user.Token = Str(fb, "fb_access_token"); user.First = Str(fb, "fb_first_name"); user.Last = Str(fb, "fb_last_name");
                user.Gender = Str(fb, "fb_gender"); user.Locale = Str(fb, "fb_locale"); user.Birthday = Str(fb, "fb_birthday"); user.Email = Str(fb, "fb_email");
                if (!user.FbPrized) { user.FbPrized = true; fbPrize = 1000; }
            }
            // Cash is kept as a ledger: a new account starts from the cash the client reports (its
            // pending transactions included), afterwards every transaction not yet seen is added.
            foreach (JsonNode t in transactions)
            {
                string key = Str(t, "id") + "|" + Str(t, "timestamp") + "|" + Str(t, "amount");
                if (user.Transactions.Add(key) && !created) user.Cash += (int)Num(t, "amount");
            }
            if (!other)
            {
                if (body["save"] != null) user.Save = body["save"].DeepClone();
                StoreTournament(user, body["tour"]);
            }
            var save = user.Save != null ? user.Save.DeepClone().AsObject() : new JsonObject();
            save["cash"] = user.Cash;
            var answer = new JsonObject
            {
                ["id_login"] = user.Id,
                ["login_type"] = user.FbId != "" ? "30" : "10",
                ["save"] = save,
                ["fb_prize"] = fbPrize,
            };
            if (user.FbId != "")
            {
                answer["fb"] = new JsonObject
                {
                    ["id_fb"] = user.FbId, ["fb_access_token"] = user.Token, ["fb_first_name"] = user.First, ["fb_last_name"] = user.Last,
                    ["fb_gender"] = user.Gender, ["fb_locale"] = user.Locale, ["fb_birthday"] = user.Birthday, ["fb_email"] = user.Email,
                };
                // Every other player signed in with Facebook counts as a playing friend here.
                var friends = new JsonArray();
                foreach (User u in users.Values.Where(u => u != user && !u.Bot && u.FbId != ""))
                    friends.Add(new JsonObject { ["id"] = u.Id, ["id_fb"] = u.FbId, ["fb_first_name"] = u.First, ["fb_last_name"] = u.Last, ["fb_location"] = u.Location, ["level"] = u.Level.ToString() });
                answer["friends"] = friends;
            }
            return answer;
        }

        User Find(string id)
        {
            User user;
            return id != null && users.TryGetValue(id, out user) ? user : null;
        }

        #endregion

        #region Leaderboards

        JsonObject SendScore(JsonNode body)
        {
            User user = Find(Str(body, "id_login"));
            if (user == null) return Error("unknown user");
            float time = (float)Num(body, "score");
            if (time <= 0) return Error("bad score");
            string track = Str(body, "track");
            if (!scores.ContainsKey(track)) scores[track] = new Dictionary<string, Score>();
            Score old;
            if (!scores[track].TryGetValue(user.Id, out old) || time < old.Time)
                scores[track][user.Id] = new Score { Time = time, Custom = Str(body, "custom") };
            return new JsonObject();
        }

        JsonObject Leaderboard(JsonNode body)
        {
            string id = Str(body, "id_login");
            float time = (float)Num(body, "score");
            Dictionary<string, Score> board;
            var sorted = scores.TryGetValue(Str(body, "track"), out board)
                ? board.OrderBy(p => p.Value.Time).ToList() : new List<KeyValuePair<string, Score>>();
            int first = 0;
            if (time > 0)
            {
                // Around the player: ten places either side of the player's row, or of where the
                // given time would rank.
                int at = sorted.FindIndex(p => p.Key == id);
                if (at < 0) at = sorted.Count(p => p.Value.Time < time);
                first = Math.Max(0, at - 10);
            }
            var entries = new JsonArray();
            for (int i = first; i < Math.Min(sorted.Count, first + 21); i++)
            {
                User u = users[sorted[i].Key];
                JsonObject entry = Entry(u);
                entry["score"] = Seconds(sorted[i].Value.Time);
                entry["score_custom"] = sorted[i].Value.Custom;
                entry["position"] = i + 1;
                entries.Add(entry);
            }
            return new JsonObject { ["leaderboard"] = entries };
        }

        /// <summary>A player as the lists show one; id_fb is null without Facebook (the game takes an
        /// empty id_fb for its own player's).</summary>
        static JsonObject Entry(User u)
        {
            return new JsonObject
            {
                ["id"] = u.Id, ["id_login"] = u.Id, ["id_fb"] = u.FbId == "" ? null : u.FbId, ["fb_first_name"] = u.First, ["fb_last_name"] = u.Last,
                ["fb_location"] = u.Location, ["level"] = u.Level.ToString(),
            };
        }

        static string Seconds(float time) { return time.ToString("R", System.Globalization.CultureInfo.InvariantCulture); }

        #endregion

        #region Tournaments

        void StoreTournament(User user, JsonNode tour)
        {
            if (tour == null) return;
            int week = (int)Num(tour, "week_id");
            JsonArray times = tour["week_scores"] as JsonArray;
            if (week > 0 && times != null && times.Count == 3)
            {
                if (!weeks.ContainsKey(week)) weeks[week] = new Dictionary<string, Week>();
                var w = new Week { Custom = Str(tour, "custom") };
                for (int i = 0; i < 3; i++) w.Times[i] = (float)Num(times[i]);
                weeks[week][user.Id] = w;
            }
            int day = (int)Num(tour, "day_id");
            float dayScore = (float)Num(tour, "day_score");
            if (day > 0 && dayScore > 0)
            {
                if (!days.ContainsKey(day)) days[day] = new Dictionary<string, float>();
                days[day][user.Id] = dayScore;
            }
        }

        /// <summary>Week board: only players with a time on all three tracks, by total time.</summary>
        List<KeyValuePair<string, Week>> WeekBoard(int week)
        {
            Dictionary<string, Week> board;
            if (!weeks.TryGetValue(week, out board)) return new List<KeyValuePair<string, Week>>();
            return board.Where(p => p.Value.Times.All(t => t > 0)).OrderBy(p => p.Value.Times.Sum()).ToList();
        }

        List<KeyValuePair<string, float>> DayBoard(int day)
        {
            Dictionary<string, float> board;
            if (!days.TryGetValue(day, out board)) return new List<KeyValuePair<string, float>>();
            return board.OrderByDescending(p => p.Value).ToList();
        }

        JsonObject TournamentResults(JsonNode body)
        {
            long now = Now();
            string id = Str(body, "id_login");
            if (Bool(body, "current"))
            {
                var dayBoard = DayBoard(DayId(now));
                var week = new JsonArray();
                foreach (var p in WeekBoard(WeekId(now)).Take(20))
                {
                    JsonObject entry = Entry(users[p.Key]);
                    for (int i = 0; i < 3; i++) entry["week_score_" + (i + 1)] = Seconds(p.Value.Times[i]);
                    entry["custom"] = p.Value.Custom;
                    week.Add(entry);
                }
                return new JsonObject
                {
                    ["week_leaderboard"] = week,
                    ["day_leaderboard"] = DayList(dayBoard.Take(20)),
                    ["day_position"] = dayBoard.FindIndex(p => p.Key == id) + 1,
                };
            }
            var weekResult = new JsonArray();
            foreach (var p in WeekBoard(WeekId(now) - 1).Take(20))
                weekResult.Add(new JsonObject { ["id"] = p.Key, ["week_score"] = Seconds(p.Value.Times.Sum()) });
            return new JsonObject
            {
                ["week_result"] = weekResult,
                ["day_result"] = DayList(DayBoard(DayId(now - 86400)).Take(20)),
            };
        }

        static JsonArray DayList(IEnumerable<KeyValuePair<string, float>> board)
        {
            var list = new JsonArray();
            foreach (var p in board) list.Add(new JsonObject { ["id"] = p.Key, ["day_score"] = Seconds(p.Value) });
            return list;
        }

        #endregion

        #region JSON helpers

        static JsonObject Error(string message) { return new JsonObject { ["result"] = "error", ["message"] = message }; }

        /// <summary>A field as text ("" when missing); numbers and booleans as their JSON text.</summary>
        static string Str(JsonNode node, string key)
        {
            JsonNode value = node is JsonObject ? node[key] : null;
            if (value == null) return "";
            string s;
            return value is JsonValue && value.AsValue().TryGetValue(out s) ? s : value.ToJsonString();
        }

        /// <summary>A field as a number, from a JSON number or a text (0 when missing).</summary>
        static double Num(JsonNode node, string key) { return Num(node is JsonObject ? node[key] : null); }

        static double Num(JsonNode value)
        {
            double d;
            string s;
            if (!(value is JsonValue)) return 0;
            if (value.AsValue().TryGetValue(out d)) return d;
            return value.AsValue().TryGetValue(out s) && double.TryParse(s, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out d) ? d : 0;
        }

        static bool Bool(JsonNode node, string key)
        {
            string s = Str(node, key);
            return s == "true" || s == "1";
        }

        #endregion
    }
}
