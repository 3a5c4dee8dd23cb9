// The start: does the host's part (what Unity's player and the scenes would do) and no more. It starts the game
// server stand-in, registers the scenes and prefabs, loads the splash scene and runs frames, while typed commands on
// standard input stand in for the touch screen and keys.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var server = Game.StartServer();
            SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("scene loaded: " + scene.name);
            SceneManager.sceneUnloaded += scene => Console.WriteLine("scene unloaded: " + scene.name);
            SceneManager.activeSceneChanged += (old, now) => { if (now.IsValid()) Console.WriteLine("active scene: " + now.name); };
            Game.Setup();
            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();
            var clock = Stopwatch.StartNew();
            int baseFrame = 0;
            var commands = new Commands(Console.Out);
            while (!Application.quitRequested)
            {
                if (lines.TryTake(out var line))
                {
                    if (!commands.Run(line)) break;
                    clock.Restart();
                    baseFrame = Time.frameCount;
                    continue;
                }
                if (lines.IsCompleted) break;
                // Idle: frames follow the clock while the player thinks.
                var due = TimeSpan.FromSeconds((Time.frameCount - baseFrame) * Host.FrameStep) - clock.Elapsed;
                if (due > TimeSpan.Zero) Thread.Sleep(due < TimeSpan.FromMilliseconds(20) ? due : TimeSpan.FromMilliseconds(20));
                else Host.Frame();
            }
            server?.Stop();
            return 0;
        }
    }
}
