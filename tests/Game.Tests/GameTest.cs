using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using IXBERO.Storage;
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
            DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
            Environment.SetEnvironmentVariable("PLAY_GAMES_PATH", Path.Combine(DataPath, "play-games"));
            EngineLoop.Reset();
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
            typeof(Storage).GetField("_storages", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, new Dictionary<StorageLifecycle, Storage>());
        }

        /// <summary>Quits the player (the start saves) and starts it again from its files.</summary>
        protected CIGGameStart Restart()
        {
            EngineLoop.Quit();
            ForgetStorage();
            return Start();
        }

        protected static CIGGameStart Start()
        {
            return new GameObject("Game").AddComponent<CIGGameStart>();
        }

        public virtual void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            EngineLoop.Reset();
            try
            {
                Directory.Delete(DataPath, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
