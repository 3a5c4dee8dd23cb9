// Stand-in for the Unity engine's Debug, Application, Input and the inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Host: whether plain log lines are printed (errors always are).</summary>
        public static bool Verbose = true;
        public static void Log(object message) { if (Verbose) Console.Error.WriteLine(message); }
        /// <summary>
        /// A warning here is only a plain log with a prefix, so turning Verbose off hides warnings
        /// too, unlike Unity, which logs warnings at their own level.
        /// </summary>
        public static void LogWarning(object message) => Log("Warning: " + message);
        public static void LogError(object message)
        {
            Host.Errors.Add(message?.ToString());
            Console.Error.WriteLine("Error: " + message);
        }
        public static void LogException(Exception e)
        {
            Host.Errors.Add(e.ToString());
            Console.Error.WriteLine("Exception: " + e);
        }
    }

    public class MissingReferenceException : Exception { }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        static string dataPath;
        /// <summary>Setting GAME_DATA_PATH (or the host's value): where the player's saves live.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null)
                {
                    dataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                    if (string.IsNullOrEmpty(dataPath)) dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "match3-game");
                }
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            set { dataPath = value; }
        }
        public static int targetFrameRate = -1;
        /// <summary>
        /// This is always true here, where Unity gives false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isShowingSplashScreen => false;
        public static string productName = "Game";
        public static string identifier = "com.example.game";
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        /// <summary>Set once Quit was asked; the host stops its loop.</summary>
        public static bool quitRequested { get; private set; }
        /// <summary>URLs the game asked to open, most recent last.</summary>
        public static readonly List<string> openedUrls = new List<string>();

        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);
        /// <summary>A device without an advertising id: answers that tracking is off.</summary>
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback callback)
        {
            // The callback runs before this method returns, where Unity calls it later.
            callback("", false, "no advertising id on this device");
            return true;
        }
        public static void Quit() { quitRequested = true; Console.Error.WriteLine("Application.Quit"); }
        public static void OpenURL(string url) { openedUrls.Add(url); Console.Error.WriteLine("Open URL: " + url); }

        internal static void Reset()
        {
            targetFrameRate = -1; quitRequested = false; openedUrls.Clear();
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }
    }

    public enum KeyCode { Escape = 27 }

    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static int downFrame = -1;
        /// <summary>Host: presses a key for the next frame.</summary>
        public static void PressKey(KeyCode key) { down.Add(key); downFrame = Time.frameCount + 1; }
        public static bool GetKeyDown(KeyCode key)
        {
            if (Time.frameCount > downFrame) down.Clear();
            return down.Contains(key);
        }
        internal static void Reset() { down.Clear(); downFrame = -1; }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public abstract class PropertyAttribute : Attribute { }
    public sealed class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName, menuName;
        public int order;
    }
}
