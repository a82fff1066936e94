using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using GarvoRia;
using UnityEngine;
using UnityEngine.StandIn;

namespace GarvoRia.Tests
{
    /// <summary>
    /// Starts the League and bridge stand-ins (stubs/league, stubs/bridge) on free local ports and
    /// stops them on Dispose. Use as IClassFixture&lt;Serwery&gt;; <see cref="BezLigi"/> starts a bridge
    /// whose League address has nothing listening.
    /// </summary>
    public sealed class Serwery : IDisposable
    {
        static readonly object BuildLock = new object();
        /// <summary>Each stand-in is built once per test run, so an edited stand-in is never run stale.</summary>
        static readonly System.Collections.Generic.HashSet<string> Zbudowane = new System.Collections.Generic.HashSet<string>();
        Process league, bridge;

        /// <summary>http://127.0.0.1:PORT of the League stand-in (null without one); set STANDIN_HOSTS league.example to it.</summary>
        public string LeagueUrl { get; }
        /// <summary>ws://127.0.0.1:PORT of the bridge stand-in.</summary>
        public string BridgeUrl { get; }

        public Serwery() : this(true, null) { }

        Serwery(bool liga, string daneLigi, params string[] bridgeArgs)
        {
            string leagueArg;
            if (liga)
            {
                league = Start("league", "League", "--port 0" + (daneLigi != null ? " --data \"" + daneLigi + "\"" : ""));
                LeagueUrl = Czytaj(league, "league listening on ");
                leagueArg = LeagueUrl;
            }
            else
            {
                var wolny = new TcpListener(IPAddress.Loopback, 0);
                wolny.Start();
                leagueArg = "http://127.0.0.1:" + ((IPEndPoint)wolny.LocalEndpoint).Port;
                wolny.Stop();
            }
            bridge = Start("bridge", "Bridge", "--port 0 --league " + leagueArg + " " + string.Join(" ", bridgeArgs));
            BridgeUrl = Czytaj(bridge, "bridge listening on ");
        }

        /// <summary>A bridge alone: League calls through it get code 0.</summary>
        public static Serwery BezLigi() => new Serwery(false, null);

        /// <summary>Both stand-ins; extra bridge flags such as "--run" or "--course-m 500".</summary>
        public static Serwery Z(params string[] bridgeArgs) => new Serwery(true, null, bridgeArgs);

        /// <summary>Both stand-ins, the League serving from the given data folder (e.g. a temporary one); extra bridge flags.</summary>
        public static Serwery ZDanymiLigi(string folder, params string[] bridgeArgs) => new Serwery(true, folder, bridgeArgs);

        /// <summary>A BridgeClient on a new GameObject, pointed at this bridge.</summary>
        public BridgeClient Klient()
        {
            BridgeClient c = new GameObject("BridgeClient").AddComponent<BridgeClient>();
            c.url = BridgeUrl;
            return c;
        }

        /// <summary>Runs frames (real time passes between them) until the condition holds; false after the timeout.</summary>
        public static bool Czekaj(Func<bool> warunek, float sekundy = 15f)
        {
            var zegar = Stopwatch.StartNew();
            while (!warunek())
            {
                if (zegar.Elapsed.TotalSeconds > sekundy) return false;
                Thread.Sleep(15);
                Player.Frame();
            }
            return true;
        }

        static Process Start(string folder, string name, string args)
        {
            string project = Path.Combine(RepoRoot(), "stubs", folder, name + ".csproj");
            string dll = Path.Combine(Path.GetDirectoryName(project), "bin", Configuration(), "net10.0", name + ".dll");
            lock (BuildLock)
            {
                if (Zbudowane.Add(project))
                {
                    using Process b = Process.Start(new ProcessStartInfo("dotnet", $"build \"{project}\" -c {Configuration()} -v q") { UseShellExecute = false });
                    b.WaitForExit();
                }
            }
            var psi = new ProcessStartInfo("dotnet", $"\"{dll}\" {args}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Path.GetDirectoryName(dll),
            };
            return Process.Start(psi);
        }

        /// <summary>Waits for the "listening on" line and returns the address after it.</summary>
        static string Czytaj(Process p, string prefix)
        {
            Task<string> linia = Task.Run(() =>
            {
                string l;
                while ((l = p.StandardOutput.ReadLine()) != null)
                    if (l.StartsWith(prefix)) return l.Substring(prefix.Length).Trim();
                return null;
            });
            if (!linia.Wait(TimeSpan.FromSeconds(60)) || linia.Result == null)
                throw new InvalidOperationException("stand-in did not start: " + prefix);
            // Dalsze wiersze są czytane w tle, żeby pełny potok nie zatrzymał serwera.
            Task.Run(() => { while (p.StandardOutput.ReadLine() != null) { } });
            return linia.Result;
        }

        static string RepoRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "stubs", "bridge", "Bridge.csproj"))) dir = dir.Parent;
            return dir?.FullName ?? throw new DirectoryNotFoundException("repository root not found above " + AppContext.BaseDirectory);
        }

        /// <summary>Debug or Release, the same as this test build (…/bin/CONFIG/net10.0/).</summary>
        static string Configuration() => new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;

        public void Dispose()
        {
            foreach (Process p in new[] { bridge, league })
            {
                if (p == null) continue;
                if (!p.HasExited) p.Kill(true);
                p.WaitForExit(5000);
                p.Dispose();
            }
        }
    }
}
