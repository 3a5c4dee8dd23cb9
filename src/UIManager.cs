using System.Linq;
using UnityEngine;

/// <summary>
/// The one window of each type: found in the loaded scenes (open or not), or made from its prefab
/// (Resources "windows/TypeName") under a window canvas when there is none.
/// </summary>
public static class UIManager
{
    const string PREFAB_PATH = "windows/";

    public static T UI<T>() where T : Component
    {
        var window = Find<T>();
        if (window != null) return window;
        var prefab = Resources.Load<T>(PREFAB_PATH + typeof(T).Name);
        if (prefab == null)
        {
            Debug.LogError("No window prefab " + PREFAB_PATH + typeof(T).Name);
            return null;
        }
        return Object.Instantiate(prefab, WindowsRoot());
    }

    public static bool Active<T>() where T : Component
    {
        var window = Find<T>();
        return window != null && window.gameObject.activeInHierarchy;
    }

    static T Find<T>() where T : Component
    {
        var all = Resources.FindObjectsOfTypeAll<T>().Where(w => w.gameObject.scene.isLoaded).ToList();
        var active = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
        return all.FirstOrDefault(w => w.gameObject.scene == active) ?? all.FirstOrDefault();
    }

    /// <summary>
    /// The window canvas of the active scene, else of the level or room being loaded beside it.
    /// </summary>
    static Transform WindowsRoot()
    {
        var active = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
        var controllers = Object.FindObjectsOfType<UIControllerLevel>().Cast<Component>().Concat(Object.FindObjectsOfType<UIControllerMap>()).ToList();
        Component root = controllers.FirstOrDefault(c => c.gameObject.scene == active) ?? controllers.FirstOrDefault();
        if (root == null) root = Object.FindObjectsOfType<Canvas>().FirstOrDefault(c => c.gameObject.scene == active && c.transform.parent == null);
        return root != null ? root.transform : null;
    }
}
