using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Event bus: an event is a method name, called SendMessage-style (private methods and coroutines too)
/// on the objects subscribed to it, on a root's whole hierarchy, or on given objects.
/// </summary>
public static class Broadcaster
{
    static readonly Dictionary<string, List<GameObject>> subscribers = new Dictionary<string, List<GameObject>>();

    public static void Subscribe(GameObject go, params string[] events)
    {
        foreach (var e in events)
        {
            List<GameObject> list;
            if (!subscribers.TryGetValue(e, out list)) subscribers[e] = list = new List<GameObject>();
            if (!list.Contains(go)) list.Add(go);
        }
    }

    /// <summary>With a root, only that root's hierarchy hears the event; otherwise its subscribers do.</summary>
    public static void Broadcast(string name, object arg = null, GameObject root = null)
    {
        if (root != null)
            root.BroadcastMessage(name, arg, SendMessageOptions.DontRequireReceiver);
        else
            Deliver(name, arg);
    }

    /// <summary>The subscribers hear the event, and so do the given objects.</summary>
    public static void SendEvent(string name, object arg = null, GameObject[] targets = null)
    {
        Deliver(name, arg);
        if (targets == null) return;
        foreach (var t in targets.Where(t => t != null))
            t.SendMessage(name, arg, SendMessageOptions.DontRequireReceiver);
    }

    static void Deliver(string name, object arg)
    {
        List<GameObject> list;
        if (!subscribers.TryGetValue(name, out list)) return;
        // Destroyed subscribers are dropped; the copy lets handlers subscribe or destroy while it runs.
        list.RemoveAll(go => go == null);
        foreach (var go in list.ToArray())
            if (go != null) go.SendMessage(name, arg, SendMessageOptions.DontRequireReceiver);
    }
}
