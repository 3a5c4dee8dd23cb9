// The host's setup: the game server stand-in, the player settings, the prefabs and the four scenes.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    public static class Game
    {
        /// <summary>Starts the game server stand-in on a free loopback port and points every request at it,
        /// unless the setting GAME_SERVER_URL already names a server. Its accounts are kept beside the saves, so a
        /// restart finds the player's account again.</summary>
        public static GameServer.Server StartServer()
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_SERVER_URL"))) return null;
            var server = new GameServer.Server { StateFile = System.IO.Path.Combine(Application.persistentDataPath, "server-stand-in.json") };
            server.Start(0);
            server.SetPricing(Shop.PricingJson);
            WWW.ServerOverride = "http://127.0.0.1:" + server.Port;
            return server;
        }

        /// <summary>Registers the prefabs and scenes and loads the splash scene, as the player does at launch.</summary>
        public static void Setup()
        {
            Application.targetFrameRate = Mathf.RoundToInt(1 / Host.FrameStep);
            Parts.RegisterAssets();
            SceneManager.Register("splash", SplashScenes.BuildSplash);
            SceneManager.Register("levelSplash", SplashScenes.BuildLevelSplash);
            SceneManager.Register("room", RoomScene.Build);
            SceneManager.Register("level", LevelScene.Build);
            SceneManager.LoadScene("splash");
        }
    }
}
