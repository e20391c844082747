using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using IXBERO.Promo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The server stand-in on a free loopback port, for the promotion service.</summary>
    public class PromoServer : IDisposable
    {
        public readonly string Url;
        private readonly Process process;

        public PromoServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs", "Server")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }
            string dll = Directory.GetFiles(Path.Combine(root, "stubs", "Server", "bin"), "Server.dll", SearchOption.AllDirectories).First();
            var start = new ProcessStartInfo("dotnet", "\"" + dll + "\" --urls " + Url) { RedirectStandardOutput = true, RedirectStandardError = true };
            start.Environment["CLOUD_SERVER_STATE"] = Path.Combine(Path.GetTempPath(), "game-tests", "promo-server-" + Guid.NewGuid().ToString("N") + ".json");
            process = Process.Start(start);
            while (!process.StandardOutput.ReadLine().Contains("listening"))
            {
            }
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    public class PromoTests : GameTest, IClassFixture<PromoServer>
    {
        private static readonly HashSet<string> Installed = new HashSet<string>();
        private static readonly List<string> StorePages = new List<string>();

        public PromoTests(PromoServer server)
        {
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.Url);
            Installed.Clear();
            StorePages.Clear();
        }

        private static void RunUntil(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done() && clock.Elapsed.TotalSeconds < 10)
            {
                EngineLoop.RunFrame();
                System.Threading.Thread.Sleep(5);
            }
            Assert.True(done());
        }

        [Fact]
        public void TheGamesListComesWithIconsAndInstalledGamesGreyed()
        {
            Installed.Add("com.quanotro.farmvalley");
            var games = new GameObject("MoreGames").AddComponent<QuanoTroGames>();
            games.Initialise("island-city", StorePages.Add, Installed.Contains, 720);
            QuanoTroGame[] list = null;

            games.GetMoreGamesList(true, items => list = items, true);
            RunUntil(() => list != null);

            Assert.Equal(new[] { "Harbour Town", "Farm Valley", "Sky Racer" }, list.Select(g => g.DisplayName));
            Assert.All(list, g => Assert.Equal(128, g.AppIcon.width));
            Assert.Equal(new[] { false, true, false }, list.Select(g => g.IsInstalled));
        }
    }
}
