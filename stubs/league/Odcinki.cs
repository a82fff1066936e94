// Stand-in for the League's segments: each route's segments with their records and leaderboards,
// and the timing of a saved ride's efforts on them. Data from data/odcinki.json; new efforts kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace League
{
    /// <summary>Segments per route with the efforts held on each (rider, ms, average W).</summary>
    public sealed class Odcinki
    {
        sealed class Seg
        {
            public string id, name, type;
            public double start, len, grade;
            public List<(string who, int ms, int w)> efforts = new List<(string, int, int)>();
        }

        readonly Dictionary<string, (double loop, List<Seg> segs)> routes = new Dictionary<string, (double, List<Seg>)>();

        public Odcinki(string file)
        {
            if (!File.Exists(file)) return;
            foreach (var (id, r) in JsonNode.Parse(File.ReadAllText(file)).AsObject())
                routes[id] = ((double)r["loop_m"], r["segments"].AsArray().Select(s => new Seg
                {
                    id = (string)s["id"], name = (string)s["name"], type = (string)s["type"],
                    start = (double)s["start_m"], len = (double)s["len_m"], grade = (double)s["grade"],
                    efforts = s["efforts"].AsArray().Select(e => ((string)e[0], (int)e[1], (int)e[2])).ToList(),
                }).ToList());
        }

        /// <summary>Best effort per rider, fastest first.</summary>
        static List<(string who, int ms, int w)> Board(Seg s) =>
            s.efforts.GroupBy(e => e.who).Select(g => g.OrderBy(e => e.ms).First()).OrderBy(e => e.ms).ToList();

        /// <summary>{segments, logged}: record, my best and (boards) the leaderboard; names only for a signed-in rider.</summary>
        public string Route(string route, bool boards, string user)
        {
            bool logged = user != "";
            var list = new JsonArray();
            lock (this)
                if (routes.TryGetValue(route, out var r))
                    foreach (Seg s in r.segs)
                    {
                        var b = Board(s);
                        var o = new JsonObject
                        {
                            ["id"] = s.id, ["name"] = s.name, ["type"] = s.type, ["start_m"] = s.start, ["len_m"] = s.len, ["grade"] = s.grade,
                            ["pb_ms"] = logged ? b.Where(e => e.who == user).Select(e => e.ms).FirstOrDefault() : 0,
                            ["kom"] = b.Count == 0 ? null : new JsonObject { ["me"] = logged && b[0].who == user, ["time_ms"] = b[0].ms, ["name"] = logged ? b[0].who : "" },
                        };
                        if (boards)
                            o["board"] = new JsonArray(b.Select((e, i) => (JsonNode)new JsonObject
                            {
                                ["rank"] = i + 1, ["name"] = logged ? e.who : "", ["time_ms"] = e.ms,
                                ["w"] = logged && e.who == user ? e.w : 0, ["me"] = logged && e.who == user,
                            }).ToArray());
                        list.Add(o);
                    }
            return new JsonObject { ["segments"] = list, ["logged"] = logged }.ToJsonString();
        }

        /// <summary>
        /// Times a saved ride's efforts (not a run's: the boards are trainer rides) from its samples [t, d, W, paused]: from the start line to the
        /// finish line (interpolated), each lap of a loop, skipping a line behind the ride's start
        /// (more than 0.5 m) and efforts with a pause. Each is ranked against the held efforts and kept;
        /// pb = faster than the rider's earlier best.
        /// </summary>
        public string Ride(string route, string sport, string user, double[][] p)
        {
            var items = new JsonArray();
            lock (this)
                if (sport != "run" && routes.TryGetValue(route, out var r) && p.Length > 0)
                    foreach (Seg s in r.segs)
                        for (int pass = 0; pass == 0 || r.loop > 0; pass++)
                        {
                            double a = s.start + pass * r.loop, z = a + s.len;
                            if (a > p[^1][1]) break;
                            double ta = Cross(p, a), tz = Cross(p, z);
                            if (double.IsNaN(ta) || double.IsNaN(tz) || p.Any(x => x[3] > 0 && x[0] > ta && x[0] < tz)) continue;
                            int ms = (int)Math.Round((tz - ta) * 1000);
                            var mine = p.Where(x => x[0] > ta && x[0] <= tz).Select(x => x[2]).DefaultIfEmpty(0).Average();
                            var prev = s.efforts.Where(e => e.who == user).Select(e => e.ms).DefaultIfEmpty(0).Min();
                            s.efforts.Add((user, ms, (int)Math.Round(mine)));
                            var b = Board(s);
                            items.Add(new JsonObject
                            {
                                ["seg_id"] = s.id, ["name"] = s.name, ["time_ms"] = ms, ["pass"] = pass,
                                ["rank"] = 1 + b.Count(e => e.who != user && e.ms < ms), ["riders"] = b.Count, ["kom_ms"] = b[0].ms,
                                ["pb"] = prev > 0 && ms < prev, ["first"] = prev == 0,
                            });
                        }
            return new JsonObject { ["ok"] = true, ["items"] = items }.ToJsonString();
        }

        /// <summary>Time the samples pass x (from at or before it to past it), the ride coming from 0.5 m before its start; NaN if never.</summary>
        static double Cross(double[][] p, double x)
        {
            double pt = p[0][0], pd = p[0][1] - 0.5;
            foreach (double[] s in p)
            {
                if (pd <= x && s[1] > x) return pt + (s[0] - pt) * (x - pd) / (s[1] - pd);
                pt = s[0];
                pd = s[1];
            }
            return double.NaN;
        }
    }
}
