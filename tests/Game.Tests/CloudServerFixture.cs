/*
 * Starts the server build from the stubs/Server folder as a separate dotnet process on a free
 * loopback port, with a state file in a folder of its own, and waits for its ready line before
 * publishing the URL through GAME_SERVER_URL. As an xUnit class fixture one instance serves every
 * test of a class, and Dispose clears the variable, kills the process and deletes the state
 * folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Game.Tests
{
    /// <summary>
    /// Runs the server stand-in (built beside the tests) on a free loopback port with a fresh
    /// state file, points GAME_SERVER_URL at it, and stops it at the end.
    /// </summary>
    public sealed class CloudServerFixture : IDisposable
    {
        public readonly string Url;
        private readonly Process _server;
        /// <summary>
        /// A GUID folder per fixture keeps separate runs from sharing server state; the server
        /// creates state.json inside it.
        /// </summary>
        private readonly string _state = Path.Combine(Path.GetTempPath(), "game-tests", "server-" + Guid.NewGuid().ToString("N"));

        public CloudServerFixture()
        {
            // Binding port 0 lets the OS pick a free port, which is read back and then released so
            // the server process can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // With the trailing separator trimmed, bin.Name is the last folder of the test output
            // path and bin.Parent.Name the one above; both are reused to find the server build
            // under the same two folder names.
            var bin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var root = bin;
            // Walks upward from the output folder until one holds stubs/Server; if none does, root
            // eventually becomes null and the loop throws.
            while (!Directory.Exists(Path.Combine(root.FullName, "stubs", "Server")))
            {
                root = root.Parent;
            }
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            // Arguments are added one by one, so paths with spaces need no quoting.
            start.ArgumentList.Add(Path.Combine(root.FullName, "stubs", "Server", "bin", bin.Parent.Name, bin.Name, "Server.dll"));
            start.ArgumentList.Add("--urls");
            start.ArgumentList.Add(Url);
            start.Environment["CLOUD_SERVER_STATE"] = Path.Combine(_state, "state.json");
            _server = Process.Start(start);
            var ready = new TaskCompletionSource<bool>();
            // The background reader drains standard output; ready becomes true at the listening
            // line and false if the output ends first, and TrySetResult ignores every later call.
            Task.Run(() =>
            {
                string line;
                while ((line = _server.StandardOutput.ReadLine()) != null)
                {
                    if (line.StartsWith("Cloud server stand-in listening"))
                    {
                        ready.TrySetResult(true);
                    }
                }
                ready.TrySetResult(false);
            });
            // Both a 60 second timeout and an exit before the ready line kill the process and fail
            // the fixture.
            if (!ready.Task.Wait(TimeSpan.FromSeconds(60)) || !ready.Task.Result)
            {
                Dispose();
                throw new InvalidOperationException("The server stand-in did not get ready.");
            }
            // The URL is published only once the server answers, so no test reaches a port nothing
            // listens on.
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", Url);
        }

        public void Dispose()
        {
            // The variable is cleared before the process is killed so later game starts do not
            // pick up a dead URL.
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", null);
            _server.Kill();
            _server.WaitForExit();
            _server.Dispose();
            if (Directory.Exists(_state))
            {
                Directory.Delete(_state, true);
            }
        }
    }
}
