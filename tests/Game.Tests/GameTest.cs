/*
 * Gives each xUnit test a game of its own to drive frame by frame. The constructor points the data
 * paths at a new temporary folder, resets the engine loop, drops cached storage and collects error
 * and exception logs into Errors. Restart and StartDevice quit the loop before dropping storage,
 * so the next start reads the files. Other helpers reach popups, views and the balance through the
 * game's singletons. Test parallelization is off because the environment variables, static storage
 * and singletons are shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using IXBERO.Storage;
using LanvoRix;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Each test runs in a fresh player: an empty data folder, no objects, a new clock.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string DataPath;
        protected readonly List<string> Errors = new List<string>();

        protected GameTest()
        {
            // The "N" format gives 32 hex digits without dashes, so each test instance gets its
            // own folder under the temp path's game-tests folder.
            DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
            // Kept under DataPath so the recursive delete in Dispose removes it too.
            Environment.SetEnvironmentVariable("PLAY_GAMES_PATH", Path.Combine(DataPath, "play-games"));
            EngineLoop.Reset();
            // Without this, the first Storage.Get could hand back instances cached during an
            // earlier test.
            ForgetStorage();
            Application.logMessageReceived += OnLog;
        }

        private void OnLog(string text, string stack, LogType type)
        {
            if (type == LogType.Error || type == LogType.Exception)
            {
                Errors.Add(text);
            }
        }

        /// <summary>What a new process sees: storage is read again from its files.</summary>
        protected static void ForgetStorage()
        {
            // Replaces the private static cache of storages, keyed by lifecycle, with an empty one
            // through reflection; if the field is renamed, GetField returns null and the SetValue
            // call throws.
            typeof(Storage).GetField("_storages", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, new Dictionary<StorageLifecycle, Storage>());
        }

        /// <summary>Quits the player (the start saves) and starts it again from its files.</summary>
        protected CIGGameStart Restart()
        {
            // The quit comes first so the game saves before the cache is dropped, and the new
            // start then reads those files.
            EngineLoop.Quit();
            ForgetStorage();
            return Start();
        }

        protected static CIGGameStart Start()
        {
            return new GameObject("Game").AddComponent<CIGGameStart>();
        }

        /// <summary>Quits the player and starts it on another device: its own data folder.</summary>
        protected CIGGameStart StartDevice(string device)
        {
            EngineLoop.Quit();
            // PLAY_GAMES_PATH is left as it was, so every device shares one play-games folder; the
            // device folder sits under DataPath and is deleted with it.
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(DataPath, device));
            ForgetStorage();
            return Start();
        }

        /// <summary>Runs frames, at about real pace, until done holds; fails past the seconds given.</summary>
        protected static void RunUntil(Func<bool> done, double seconds = 20)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                // Checked before each frame: if done already holds, no frame runs; past the limit
                // the assertion throws with this message.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(seconds), "the game did not get there in time");
                EngineLoop.RunFrame();
                Thread.Sleep(1);
            }
        }

        protected static T Open<T>() where T : State
        {
            // Stays null unless RequestFirstPopup calls the callback before it returns.
            T opened = null;
            PopupManager.Instance.RequestFirstPopup<T>(s => opened = (T)s);
            return opened;
        }

        protected static T Get<T>() where T : State
        {
            // Matching the exact type leaves out subclasses; Single throws when there is no such
            // state or several, inactive ones included.
            return PopupManager.Instance.GetComponentsInChildren<T>(true).Single(s => s.GetType() == typeof(T));
        }

        protected static void Tap(PopupBaseState state, string handler)
        {
            // Unity's SendMessage calls the named method on each component of the view's object
            // and, by default, logs an error when none has it, which then lands in Errors.
            state.View.gameObject.SendMessage(handler);
        }

        protected static decimal Balance(string currency)
        {
            return ((Currencies)CIGGameState.Instance.GetValue(CIGGameState.BalanceKey)).GetValue(currency);
        }

        /// <summary>The pages the action opens through Application.OpenURL.</summary>
        protected static List<string> UrlsOpenedBy(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            // Substring(9) drops the nine-character "OpenURL: " prefix and Trim removes a trailing
            // carriage return, so the line "OpenURL: page" yields "page".
            return output.ToString().Split('\n').Where(l => l.StartsWith("OpenURL: ")).Select(l => l.Substring(9).Trim()).ToList();
        }

        public virtual void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            EngineLoop.Reset();
            try
            {
                // A folder that cannot be deleted, for example with a file still open, is left in
                // the temp path instead of failing the test.
                Directory.Delete(DataPath, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
