// Stand-in for the device's local notifications: keeps what the game schedules in memory and prints each one
// scheduled and cancelled. While Allowed says no (the game points it at the player's setting), nothing is scheduled.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class LocalNotifier
{
    public class Notification
    {
        public string id, text;
        public DateTime at;
    }

    /// <summary>Whether notifications may be scheduled; the game points it at the player's setting.</summary>
    public static Func<bool> Allowed = () => true;
    static readonly List<Notification> asked = new List<Notification>();
    static readonly List<Notification> scheduled = new List<Notification>();
    /// <summary>The notifications scheduled on the device now.</summary>
    public static IReadOnlyList<Notification> Scheduled => scheduled;

    static LocalNotifier() { Host.OnReset(() => { asked.Clear(); scheduled.Clear(); }); }

    public static void CreateNotification(string id, string text, int delaySec)
    {
        asked.RemoveAll(n => n.id == id);
        scheduled.RemoveAll(n => n.id == id);
        var note = new Notification { id = id, text = text, at = DateTime.Now.AddSeconds(delaySec) };
        asked.Add(note);
        if (Allowed()) Schedule(note);
    }

    public static void CancelNotification(string id)
    {
        asked.RemoveAll(n => n.id == id);
        Unschedule(id);
    }

    /// <summary>Schedules again what the game asked for and is still due, or cancels all when not allowed.</summary>
    public static void Reload()
    {
        foreach (var n in scheduled.ToList()) Unschedule(n.id);
        asked.RemoveAll(n => n.at <= DateTime.Now);
        if (Allowed())
            foreach (var n in asked.ToList()) Schedule(n);
    }

    static void Unschedule(string id)
    {
        if (scheduled.RemoveAll(n => n.id == id) > 0) Console.WriteLine("notification cancelled: " + id);
    }

    static void Schedule(Notification n)
    {
        scheduled.Add(n);
        Console.WriteLine("notification scheduled: " + n.id + " in " + Mathf.RoundToInt((float)(n.at - DateTime.Now).TotalSeconds) + " s: " + n.text);
    }
}
