/*
 * Tracks wheel spins: when the last spin happened, how many spins were made since the free spin
 * came back, and what the next spin costs. The first spin after a full day is free, and the others
 * cost a fixed number of coins.
 */
using System;
using UnityEngine;
using LocalizationEditor;

public static class WheelPref
{
    private static readonly TimeSpan REGENERATION_TIME = TimeSpan.FromDays(1);
    private const int SPIN_COST_IN_COINS = 1500;

    private const string LAST_WHEEL_KEY = "wheel.last";
    private const string WHEEL_COUNT = "wheel.count";
    private const string PUSH_IDS = "wheel.pushIDs";

    public static DateTime lastWheel
    {
        get
        {
            return UnixTimeHelper.FromUnixMillis(long.Parse(ExtPlayerPrefs.GetString(LAST_WHEEL_KEY, "0")));
        }
        set
        {
            ExtPlayerPrefs.SetString(LAST_WHEEL_KEY, UnixTimeHelper.ToUnixMillis(value).ToString());
        }
    }

    private static int count
    {
        get
        {
            return ExtPlayerPrefs.GetInt(WHEEL_COUNT, 0);
        }
        set
        {
            ExtPlayerPrefs.SetInt(WHEEL_COUNT, value);
        }
    }

    /// <summary>
    /// True once more than one day has passed since the last spin, measured in local time.
    /// </summary>
    public static bool regenerated
    {
        get
        {
            return DateTime.Now - lastWheel > REGENERATION_TIME;
        }
    }

    public static int spinCost
    {
        get
        {
            if (regenerated)
            {
                return 0;
            }

            return SPIN_COST_IN_COINS;
        }
    }

    /// <summary>
    /// Resets the count to 1 when a day has passed, otherwise adds one. The time stamp then
    /// restarts the one-day wait from this spin.
    /// </summary>
    public static void AddSpin()
    {
        if (regenerated)
        {
            count = 1;
        }
        else
        {
            count++;
        }

        lastWheel = DateTime.Now;
        CreateAddNotification();
    }

    private static void CreateAddNotification()
    {
        for (int i = 0; i < 7; i++)
        {
            // Seven reminders with ids "wheel.pushIDs0" to "wheel.pushIDs6" fire after 1 to 7 days
            // (i == 0 gives 1, the others give i + 1).
            LocalNotifier.CreateNotification(PUSH_IDS + i, LEManager.GetLocString("Free_wheel_Notifier"), (i == 0 ? 1 : i + 1) * 86400); // seconds
        }
    }
}
