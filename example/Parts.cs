// The scenes and prefabs come in parts, one per area of the game: every static method named
// Build<Scene>Part(Transform canvas) adds its objects to that scene, and every RegisterAssets() its prefabs.
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Example
{
    public static class Parts
    {
        static MethodInfo[] Methods(string name) =>
            typeof(Parts).Assembly.GetTypes().Where(t => t != typeof(Parts)).OrderBy(t => t.Name)
                .Select(t => t.GetMethod(name, BindingFlags.Public | BindingFlags.Static))
                .Where(m => m != null).ToArray();

        public static void Build(string scene, Transform canvas)
        {
            foreach (var m in Methods("Build" + scene + "Part")) m.Invoke(null, new object[] { canvas });
        }

        public static void RegisterAssets()
        {
            foreach (var m in Methods("RegisterAssets")) m.Invoke(null, null);
        }
    }
}
