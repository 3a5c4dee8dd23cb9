/*
 * Gives a PlayerPrefs-like static API over CustomPrefs, each call forwarding to Get, Set, Rm or
 * HasKey. Times are stored as Unix milliseconds; needSave is ignored and Save does nothing, as
 * CustomPrefs appends each write to its log itself.
 */
using UnityEngine;
using System;

public class ExtPlayerPrefs
{
    public static int GetInt(string k, int v = 0)
    {
        return CustomPrefs.Get(k, v);
    }

    public static void SetInt(string k, int v)
    {
        CustomPrefs.Set(k, v);
    }

    public static string GetString(string k, string v = "")
    {
        return CustomPrefs.Get(k, v);
    }

    public static void SetString(string k, string v,bool needSave = true)
    {
        CustomPrefs.Set(k, v);
    }

    public static void SetTime(string k, DateTime time)
    {
        CustomPrefs.Set(k, UnixTimeHelper.ToUnixMillis(time));
    }

    public static DateTime GetTime(string k, DateTime def)
    {
        // The default is converted to milliseconds so Get can return it when the key is missing.
        return UnixTimeHelper.FromUnixMillis(CustomPrefs.Get(k, UnixTimeHelper.ToUnixMillis(def)));
    }

    public static float GetFloat(string k, float v = 0.0F)
    {
        return CustomPrefs.Get(k, v);
    }

    public static void SetFloat(string k, float v)
    {
        CustomPrefs.Set(k, v);
    }

    public static void DeleteKey(string k)
    {
        CustomPrefs.Rm(k);
    }

    public static bool HasKey(string k)
    {
        return CustomPrefs.HasKey(k);
    }

    public static void DeleteAll()
    {
        CustomPrefs.RmAll();
        // Sent after every key is removed.
        Broadcaster.Broadcast("DeleteAll", null);
    }

    public static void Save()
    {
    }
}
