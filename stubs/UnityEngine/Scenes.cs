// Stand-in for UnityEngine.SceneManagement: scenes that the host registers by name with a builder, built on load
// (single or additive), unloaded with their objects, the active scene, the scene count and the root objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal class SceneData
    {
        public string name;
        public int buildIndex = -1;
        public bool ready, loaded;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    public struct Scene
    {
        internal readonly SceneData data;
        internal Scene(SceneData d) { data = d; }
        public string name => data?.name;
        public int buildIndex => data?.buildIndex ?? -1;
        public bool isLoaded => data != null && data.loaded;
        public int handle => data?.GetHashCode() ?? 0;
        public bool IsValid() => data != null;
        public GameObject[] GetRootGameObjects() => data?.roots.Where(g => g).ToArray() ?? new GameObject[0];
        public static bool operator ==(Scene a, Scene b) => a.data == b.data;
        public static bool operator !=(Scene a, Scene b) => a.data != b.data;
        public override bool Equals(object o) => o is Scene s && s.data == data;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<string> buildOrder = new List<string>();
        static readonly List<SceneData> loaded = new List<SceneData>();
        static readonly List<Action> pending = new List<Action>();
        static SceneData active, building, dontDestroy;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        /// <summary>Host: registers a scene; the builder creates the objects that the scene holds.</summary>
        public static void Register(string name, Action build)
        {
            if (!buildOrder.Contains(name)) buildOrder.Add(name);
            builders[name] = build;
        }

        internal static void Reset()
        {
            builders.Clear(); buildOrder.Clear(); loaded.Clear(); pending.Clear();
            active = building = dontDestroy = null;
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
        }

        internal static SceneData DontDestroyScene =>
            dontDestroy ?? (dontDestroy = new SceneData { name = "DontDestroyOnLoad", ready = true, loaded = true });

        internal static SceneData SceneForNewObject()
        {
            if (building != null) return building;
            if (active != null) return active;
            active = new SceneData { name = "Untitled", ready = true, loaded = true };
            loaded.Add(active);
            return active;
        }
        internal static void AddRoot(GameObject go) { if (go.sceneData != null && !go.sceneData.roots.Contains(go)) go.sceneData.roots.Add(go); }
        internal static void RemoveRoot(GameObject go) => go.sceneData?.roots.Remove(go);
        internal static int RootIndex(GameObject go) => go.sceneData?.roots.IndexOf(go) ?? -1;
        internal static IEnumerable<GameObject> AllRoots() =>
            loaded.Concat(dontDestroy != null ? new[] { dontDestroy } : new SceneData[0]).SelectMany(s => s.roots.ToArray()).ToList();

        public static int sceneCount => loaded.Count;
        public static Scene GetActiveScene() => new Scene(active);
        public static bool SetActiveScene(Scene scene)
        {
            if (scene.data == null || !scene.data.loaded) return false;
            SetActive(scene.data);
            return true;
        }
        public static Scene GetSceneAt(int index) => new Scene(loaded[index]);
        public static Scene GetSceneByName(string name) => new Scene(loaded.FirstOrDefault(s => s.name == name));

        public static void LoadScene(string name) => LoadScene(name, LoadSceneMode.Single);
        public static void LoadScene(string name, LoadSceneMode mode) => LoadSceneAsync(name, mode);
        /// <summary>
        /// Unlike Unity, where an asynchronous load runs over several frames and can be held back
        /// through its operation, this stub queues the whole load. It is built at the next
        /// ProcessPending, in the order the loads were asked for, and its operation completes
        /// there.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode)
        {
            if (!builders.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var op = new AsyncOperation();
            pending.Add(() => { Build(name, mode); op.Complete(); });
            return op;
        }

        /// <summary>
        /// Unlike Unity, which refuses to unload the last loaded scene, this stub unloads that
        /// scene too and then leaves no active scene.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(int buildIndex) => Unload(loaded.FirstOrDefault(s => s.buildIndex == buildIndex));
        static AsyncOperation Unload(SceneData s)
        {
            if (s == null || !s.loaded) return null;
            var op = new AsyncOperation();
            pending.Add(() => { UnloadNow(s); op.Complete(); });
            return op;
        }

        /// <summary>Runs the loads and unloads asked for since the last frame.</summary>
        internal static void ProcessPending()
        {
            var now = pending.ToList();
            pending.Clear();
            foreach (var p in now) p();
        }

        static void Build(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var s in loaded.ToList()) UnloadNow(s);
            var scene = new SceneData { name = name, buildIndex = buildOrder.IndexOf(name), loaded = true };
            loaded.Add(scene);
            building = scene;
            try { builders[name](); }
            finally { building = null; }
            scene.ready = true;
            if (mode == LoadSceneMode.Single || active == null || !active.loaded) SetActive(scene);
            foreach (var root in scene.roots.ToList()) Host.ActivateTree(root);
            sceneLoaded?.Invoke(new Scene(scene), mode);
        }

        static void UnloadNow(SceneData s)
        {
            if (!s.loaded) return;
            s.loaded = false;
            loaded.Remove(s);
            // As in Unity, every object of the scene is disabled before any is destroyed.
            foreach (var root in s.roots.ToList()) Host.DeactivateTree(root);
            foreach (var root in s.roots.ToList()) Object.DestroyImmediate(root);
            if (active == s) SetActive(loaded.FirstOrDefault());
            sceneUnloaded?.Invoke(new Scene(s));
        }

        static void SetActive(SceneData s)
        {
            if (s == active) return;
            var old = active;
            active = s;
            activeSceneChanged?.Invoke(new Scene(old), new Scene(s));
        }
    }
}
