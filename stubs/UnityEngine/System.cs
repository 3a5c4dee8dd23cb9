// Stand-in for the Unity engine's device and system information (SystemInfo, read from the machine this runs on),
// and the namespaces UnityEngine.iOS and UnityEngine.Assertions that the game imports.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public const string unsupportedIdentifier = "n/a";
        public static string deviceModel => Read("/sys/devices/virtual/dmi/id/product_name") ?? unsupportedIdentifier;
        // No graphics device: what Unity reports when it runs without graphics.
        public static string graphicsDeviceName => "Null Device";
        public static string graphicsDeviceVendor => "";
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static int processorCount => Environment.ProcessorCount;
        /// <summary>MHz, 0 when unknown.</summary>
        public static int processorFrequency => (int)double.Parse(Cpu("cpu MHz") ?? "0", System.Globalization.CultureInfo.InvariantCulture);
        public static string processorType => Cpu("model name") ?? RuntimeInformation.ProcessArchitecture.ToString();
        /// <summary>MB.</summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);

        static string Read(string path)
        {
            try { return File.Exists(path) ? File.ReadAllText(path).Trim() : null; } catch (IOException) { return null; } catch (UnauthorizedAccessException) { return null; }
        }
        static string Cpu(string key) => Read("/proc/cpuinfo")?.Split('\n')
            .Where(l => l.StartsWith(key)).Select(l => l.Substring(l.IndexOf(':') + 1).Trim()).FirstOrDefault();
    }
}

namespace UnityEngine.iOS
{
    // The game imports this namespace but calls nothing in it.
    public static class Device { }
}

namespace UnityEngine.Assertions
{
    // The game imports this namespace but calls nothing in it.
    public static class Assert { }
}
