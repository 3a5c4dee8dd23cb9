/*
 * Static lookups that remember Unity component and scene-object searches in three dictionaries,
 * keyed by GameObject and type, by type alone, and by name. Per-object lookups keep whatever
 * GetComponent returned and never check it again. A type lookup searches again when its cached
 * component is null or destroyed. A name lookup searches again when its cached object is null.
 * Clean empties all three dictionaries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// ReSharper disable once CheckNamespace
internal static class GlobalCacheFinder
{
    private static readonly Dictionary<Type, Component> cache = new Dictionary<Type, Component>();

    private static readonly Dictionary<GameObject, Dictionary<Type, Component>> componentCache =
        new Dictionary<GameObject, Dictionary<Type, Component>>();

    public static T GetComponentCached<T>(this Component c) where T : Component
    {
        return GetComponentCached<T>(c.gameObject);
    }

    public static T GetComponentCached<T>(this GameObject g) where T : Component
    {
        Dictionary<Type, Component> dict;
        if (componentCache.ContainsKey(g))
            dict = componentCache[g];
        else
        {
            dict = new Dictionary<Type, Component>();
            componentCache[g] = dict;
        }

        var type = typeof(T);
        // A missing component is stored as null, so a component added to the same object later is
        // not found until Clean runs.
        if (!dict.ContainsKey(type))
            dict[type] = g.GetComponent<T>();

        return (T) dict[type];
    }

    public static T FindObjectOfType<T>() where T : Component
    {
        return (T) FindObjectOfType(typeof(T));
    }

    public static Component FindObjectOfType(Type t)
    {
        if (!cache.ContainsKey(t) || cache[t] == null || IsDestroyed(cache[t]))
        {
            // If nothing is found, this falls back to Resources.FindObjectsOfTypeAll. When that
            // returns an empty array, indexing it throws, the catch swallows the error, and the
            // entry stays null.
            cache[t] = (Component) UnityEngine.Object.FindObjectOfType(t);
            if (cache[t] == null)
                try
                {
                    cache[t] = (Component) Resources.FindObjectsOfTypeAll(t)[0];
                }
                catch
                {
                }

            if (cache.ContainsKey(t))
                if (cache[t] == null || cache[t].gameObject == null)
                {
                    // A failed lookup is removed rather than cached, so the next call searches
                    // again.
                    cache.Remove(t);
                    return null;
                }
        }

        return cache[t];
    }

    private static readonly Dictionary<string, GameObject> named = new Dictionary<string, GameObject>();

    /// <summary>
    /// A scene object by name, cached; with create, a missing one is made as a new root object.
    /// </summary>
    public static GameObject Find(string name, bool create)
    {
        GameObject go;
        // The null check uses Unity's overloaded equality, so a destroyed object also triggers a
        // fresh GameObject.Find.
        if (!named.TryGetValue(name, out go) || go == null)
        {
            go = GameObject.Find(name);
            if (go == null && create) go = new GameObject(name);
            named[name] = go;
        }
        return go;
    }

    public static bool IsDestroyed(UnityEngine.Object obj)
    {
        if (obj == null)
            return true;

        try
        {
            // Only MonoBehaviours get the gameObject check here. Other objects rely on the
            // overloaded null check above.
            if (obj is MonoBehaviour)
                return (obj as MonoBehaviour).gameObject == null;
        }
        catch (MissingReferenceException)
        {
            return true;
        }
        return false;
    }

    public static void Clean()
    {
        cache.Clear();
        componentCache.Clear();
        named.Clear();
    }
}
