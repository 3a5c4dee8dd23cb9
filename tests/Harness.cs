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

        /// <summary>A clean engine, a new save folder with empty prefs, and the server stand-in.</summary>
        public static void Fresh()
        {
            Host.Reset();
            Debug.Verbose = false;
            // The same draws on every run: the engine's Random, seeded as Unity's can be, and the piece factory's own.
            UnityEngine.Random.InitState(17);
            typeof(ItemFactory).GetField("random", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new System.Random(17));
            // A fresh save folder for each test: the saves' log, which the game opens once per launch, is closed and
            // opened again there, as a new install would.
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
            var log = typeof(CustomPrefs).GetField("log", BindingFlags.NonPublic | BindingFlags.Static);
            ((TextWriter)log.GetValue(null)).Dispose();
            log.SetValue(null, new StreamWriter(Application.persistentDataPath + "/customPrefsLog.txt", true));
            typeof(CustomPrefs).GetField("cache", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new System.Collections.Generic.Dictionary<string, object>());
            typeof(SceneSwitch).GetField("loading", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            // The catalogues (cats, outfits, furniture, main gifts) keep the prefabs of the engine they were loaded in.
            foreach (var (type, field) in new[] { (typeof(CatConf), "configs"), (typeof(DressConf), "dressName2Config"),
                (typeof(FurnitureConf), "configs"), (typeof(MainGiftConfig), "configs") })
                type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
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

        /// <summary>Runs frames until the condition holds; a millisecond of real time passes each frame, so answers
        /// from the server stand-in arrive as the game's waits expect.</summary>
        public static void RunUntil(Func<bool> condition, float seconds = 30f)
        {
            float end = Time.time + seconds;
            while (!condition())
            {
                Assert.True(Time.time < end, "timed out; errors: " + string.Join("\n", Host.Errors));
                Host.Frame();
                System.Threading.Thread.Sleep(1);
            }
        }
    }
}
