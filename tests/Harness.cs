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
        static string dataPath;

        /// <summary>A clean engine, empty prefs and the server stand-in.</summary>
        public static void Fresh()
        {
            Host.Reset();
            Debug.Verbose = false;
            // The saves' log stays open in one folder for the whole process, as on a device: a fresh folder
            // for the run, and the prefs emptied for each test.
            if (dataPath == null) Application.persistentDataPath = dataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
            CustomPrefs.RmAll();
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
