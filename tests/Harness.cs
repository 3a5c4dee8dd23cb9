// Test helpers: a fresh engine, save folder and prefs for each test, the example's setup, and the server stand-in.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public static class Harness
    {
        static GameServer.Server server;

        /// <summary>A clean engine, a new save folder, empty prefs and the server stand-in.</summary>
        public static void Fresh()
        {
            Host.Reset();
            Debug.Verbose = false;
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
            CustomPrefs.RmAll();
            typeof(SceneSwitch).GetField("loading", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            if (server == null)
            {
                server = new GameServer.Server();
                server.Start(0);
            }
            WWW.ServerOverride = "http://127.0.0.1:" + server.Port;
        }

        public static GameServer.Server Server { get { return server; } }

        /// <summary>The example's start: prefabs, scenes, the splash scene loaded.</summary>
        public static void Start()
        {
            Fresh();
            Example.Game.Setup();
        }

        public static void RunUntil(Func<bool> condition, float seconds = 30f) =>
            Assert.True(Host.RunUntil(condition, seconds), "timed out; errors: " + string.Join("\n", Host.Errors));
    }
}
