// Stand-in for the game's own server, challenges part: bets between two players over three rounds.
// A random challenge joins another player's open one of the same bet, else it waits; once its
// creator has raced round 1 (or retired) with nobody joined, a stand-in opponent takes the other
// side and races every round right after the player, in a time drawn near the player's.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        const int Searching = 0, Request = 1, Refused = 2, Running = 3, Finished = 4, Retired = 5, Expired = 6;
        /// <summary>Seconds a player has for a round after the challenge last moved.</summary>
        const int Window = 86400;
        static readonly int[] Bets = { 50, 200, 1000, 5000, 10000, 20000, 100000, 200000, 1000000, 5000000 };
        static readonly string[] BotFirst = { "Luca", "Anna", "Marco", "Sofia", "Max", "Emma", "Leo", "Mia", "Tom", "Lena" };
        static readonly string[] BotLast = { "Rossi", "Smith", "Mueller", "Martin", "Garcia", "Tanaka", "Silva", "Brown", "Weber", "Costa" };
        static readonly string[] BotCountries = { "IT", "US", "DE", "FR", "ES", "JP", "BR", "GB" };

        class Round { public string Track; public float[] Time = new float[3]; public string[] Ghost = { "", "", "" }; }

        class Match
        {
            /// <summary>AtFault: the side that retired, or let the time run out (else the loser).</summary>
            public int Id, Type, Status, Winner, AtFault, Obstacle, Current = 1;
            public string P1, P2 = "", System = "0";
            public bool Random, P2Paid;
            public long Expire, Update;
            public List<Round> Rounds = new List<Round>();
            public bool[] Closed = new bool[3], Paid = new bool[3];
            public Round Now { get { return Rounds[Current - 1]; } }
        }

        readonly List<Match> matches = new List<Match>();
        int nextMatchId = 1;

        JsonObject RefreshChallenges(JsonNode body)
        {
            User user = Find(Str(body, "id_login"));
            if (user == null) return Error("unknown user");
            var list = new JsonArray();
            foreach (Match m in matches.Where(m => Side(m, user) > 0 && !m.Closed[Side(m, user)]).OrderByDescending(m => m.Update))
            {
                Tick(m);
                list.Add(View(m, user));
            }
            return new JsonObject { ["challenges"] = list };
        }

        JsonObject NewChallenge(JsonNode body)
        {
            User user = Find(Str(body, "id_login"));
            int type = (int)Num(body, "type");
            if (user == null || type < 1 || type > Bets.Length) return Error("bad challenge");
            long now = Now();
            Match m = matches.FirstOrDefault(x => x.Random && x.Type == type && x.Status == Searching && x.P2 == "" && x.P1 != user.Id && x.Expire >= now);
            if (m != null)
            {
                m.P2 = user.Id;
                m.P2Paid = true;
                m.Status = Running;
                Moved(m);
            }
            else
            {
                m = Create(user, type);
                m.Random = true;
            }
            return new JsonObject { ["challenge"] = View(m, user) };
        }

        JsonObject DirectChallenge(JsonNode body)
        {
            User user = Find(Str(body, "id_login"));
            User bot = Find(Str(body, "id_system"));
            User other = bot != null && bot.Bot ? bot : Find(Str(body, "opponent"));
            int type = (int)Num(body, "type");
            if (user == null || other == null || other == user || type < 1 || type > Bets.Length) return Error("bad challenge");
            Match m = Create(user, type);
            m.P2 = other.Id;
            if (other.Bot)
            {
                // A stand-in opponent accepts at once.
                m.System = other.Id;
                m.P2Paid = true;
                m.Status = Running;
            }
            else m.Status = Request;
            return new JsonObject { ["challenge"] = View(m, user) };
        }

        JsonObject UpdateChallenge(JsonNode body)
        {
            User user = Find(Str(body, "id_login"));
            Match m = matches.FirstOrDefault(x => x.Id.ToString() == Str(body, "id"));
            int side = m == null || user == null ? 0 : Side(m, user);
            float time = (float)Num(body, "time");
            if (side == 0 || time <= 0) return Error("bad challenge");
            Tick(m);
            if (m.Status == Request && side == 2)
            {
                m.Status = Running;
                m.P2Paid = true;
            }
            bool open = m.Status == Running || (m.Status == Searching && side == 1);
            if (open && (int)Num(body, "round") == m.Current && m.Now.Time[side] == 0)
            {
                m.Now.Time[side] = time;
                m.Now.Ghost[side] = Str(body, "ghost");
                if (m.Status == Searching) JoinBot(m, user);
                Moved(m);
                Tick(m);
            }
            return new JsonObject { ["challenge"] = View(m, user) };
        }

        /// <summary>Close hides a challenge from the player's list; both close and decline retire from
        /// a running one and refuse (or withdraw) a request.</summary>
        JsonObject CloseChallenge(JsonNode body, bool decline)
        {
            User user = Find(Str(body, "id_login"));
            Match m = matches.FirstOrDefault(x => x.Id.ToString() == Str(body, "id"));
            int side = m == null || user == null ? 0 : Side(m, user);
            if (side == 0) return Error("bad challenge");
            Tick(m);
            if (m.Status == Running || m.Status == Searching)
            {
                if (m.Status == Searching) JoinBot(m, user);
                m.Status = Retired;
                m.AtFault = side;
                m.Winner = 3 - side;
                Moved(m);
            }
            else if (m.Status == Request)
            {
                m.Status = Refused;
                Moved(m);
            }
            if (!decline) m.Closed[side] = true;
            return new JsonObject { ["challenge"] = View(m, user) };
        }

        Match Create(User user, int type)
        {
            var m = new Match { Id = nextMatchId++, P1 = user.Id, Type = type, Obstacle = random.Next(4) };
            while (m.Rounds.Count < 3)
            {
                string track = (100 * (1 + random.Next(3)) + 1 + random.Next(10)).ToString();
                if (!m.Rounds.Any(r => r.Track == track)) m.Rounds.Add(new Round { Track = track });
            }
            Moved(m);
            matches.Add(m);
            return m;
        }

        void JoinBot(Match m, User player)
        {
            int n = random.Next(1000);
            var bot = new User
            {
                Id = "b" + (nextUserId++), Bot = true, First = BotFirst[n % 10], Last = BotLast[n / 10 % 10],
                Location = BotCountries[n % BotCountries.Length], Level = Math.Max(1, player.Level + random.Next(-2, 3)),
            };
            users[bot.Id] = bot;
            m.P2 = bot.Id;
            m.System = bot.Id;
            m.P2Paid = true;
            m.Status = Running;
        }

        static int Side(Match m, User user) { return m.P1 == user.Id ? 1 : (m.P2 == user.Id ? 2 : 0); }

        void Moved(Match m)
        {
            m.Update = Now();
            m.Expire = m.Update + Window;
        }

        /// <summary>Lets a stand-in opponent race, moves finished rounds on and expires late ones.</summary>
        void Tick(Match m)
        {
            User bot = Find(m.P2);
            if (m.Status == Running && bot != null && bot.Bot && m.Now.Time[1] > 0 && m.Now.Time[2] == 0)
                m.Now.Time[2] = m.Now.Time[1] * (0.95f + 0.1f * (float)random.NextDouble());
            while (m.Status == Running && m.Now.Time[1] > 0 && m.Now.Time[2] > 0)
            {
                if (m.Current < m.Rounds.Count)
                {
                    m.Current++;
                    Moved(m);
                }
                else
                {
                    m.Status = Finished;
                    m.Winner = Leader(m, m.Rounds.Count);
                }
            }
            if (m.Expire >= Now()) return;
            if (m.Status == Request) m.Status = Refused;
            else if (m.Status == Searching || m.Status == Running)
            {
                // Whoever still owes the round loses; if both or nobody owe it, the rounds so far decide.
                bool owes1 = m.Now.Time[1] == 0, owes2 = m.P2 == "" || m.Now.Time[2] == 0;
                m.Winner = m.P2 == "" ? 0 : (owes1 != owes2 ? (owes1 ? 2 : 1) : Leader(m, m.Current - 1));
                m.AtFault = m.Winner == 0 ? (m.P2 == "" ? 1 : 0) : 3 - m.Winner;
                m.Status = Expired;
            }
        }

        /// <summary>The side that won more of the first rounds raced by both; 0 is a draw.</summary>
        static int Leader(Match m, int rounds)
        {
            var done = m.Rounds.Take(rounds).Where(r => r.Time[1] > 0 && r.Time[2] > 0).ToList();
            int wins = done.Count(r => r.Time[1] < r.Time[2]) - done.Count(r => r.Time[2] < r.Time[1]);
            return wins == 0 ? 0 : (wins > 0 ? 1 : 2);
        }

        /// <summary>Coins owed to a side once the challenge is over: the pot to the winner, the bet back
        /// on a draw, an expired search or a refused request.</summary>
        static int Prize(Match m, int side)
        {
            int bet = Bets[m.Type - 1];
            bool paidIn = side == 1 || m.P2Paid;
            switch (m.Status)
            {
                case Finished: case Expired: return m.Winner == side ? 2 * bet : (m.Winner == 0 && paidIn ? bet : 0);
                case Retired: return m.Winner == side ? 2 * bet : 0;
                case Refused: return side == 1 ? bet : 0;
            }
            return 0;
        }

        JsonObject View(Match m, User user)
        {
            int side = Side(m, user);
            int prize = 0;
            if (!m.Paid[side] && m.Status != Searching && m.Status != Request && m.Status != Running)
            {
                m.Paid[side] = true;
                prize = Prize(m, side);
            }
            var rounds = new JsonArray();
            foreach (Round r in m.Rounds)
                rounds.Add(new JsonObject { ["track"] = r.Track, ["time_player1"] = r.Time[1], ["time_player2"] = r.Time[2], ["ghost_player1"] = r.Ghost[1], ["ghost_player2"] = r.Ghost[2] });
            User other = Find(side == 1 ? m.P2 : m.P1);
            JsonObject opponent = other == null ? new JsonObject() : Entry(other);
            opponent["fake"] = other != null && other.Bot;
            return new JsonObject
            {
                ["id"] = m.Id.ToString(), ["id_player1"] = m.P1, ["id_player2"] = m.P2, ["id_system"] = m.System,
                ["type"] = m.Type, ["current_round"] = m.Current, ["total_rounds"] = m.Rounds.Count, ["status"] = m.Status,
                ["winner"] = m.Winner, ["at_fault"] = m.AtFault, ["expire"] = m.Expire, ["update"] = m.Update,
                ["obstacle"] = m.Obstacle, ["random"] = m.Random, ["rounds"] = rounds, ["opponent"] = opponent, ["prize"] = prize,
            };
        }
    }
}
