/*
 * Tracks the player's lives: the stored count, the maximum, the start of the current recovery
 * period and an infinite-lives expiry, all in ExtPlayerPrefs. CheckRecovery turns elapsed time
 * into whole lives; death, IncCount, full and IncMax change the count through its setter, which
 * clamps the value, resets the recovery clock when leaving full, reschedules the full and
 * first-life notifications and sends HealthChanged. Each change also writes a health op-log entry.
 */
using System;
using UnityEngine;
using Net;

// notification
using LocalizationEditor;

public static class HealthPrefs
{
    private const string HEALTH              = "health";
    private const string HEALTH_RECOVERY     = "health.recovery";
    private const string PUSH_ID_FULL_HEALTH = "health.pushIDFullHealth";
    private const string PUSH_ID_FIRST_LIVE  = "health.pushIDFirstLive";
    private const string ADS_COUNT_USE       = "health.adsCountUse";
    private const string ADS_LAST_TIME_USE   = "health.adsLastTimeUse";

    /// <summary>
    /// Seconds per regenerated life.
    /// </summary>
    public const int PERIOD_HEALTH_RECOVERY = 30 * 60; // 1800
    public const int MAX_COUNT_HEALTH = 5;

    private const string NOTIFICATION_PLACEMENT_FIRST = "health_first";
    private const string NOTIFICATION_PLACEMENT_FULL = "health_full";

    private const string MAX_LIVES_KEY      = "health.max";
    private const string INFINITE_LIVES_KEY = "health.infinite";

    public static uint maxLives
    {
        get
        {
            return (uint)ExtPlayerPrefs.GetInt(MAX_LIVES_KEY, MAX_COUNT_HEALTH);
        }
        set
        {
            ExtPlayerPrefs.SetInt( MAX_LIVES_KEY, ( int )value );
        }
    }

    public static DateTime infinite
    {
        get
        {
            // Stored as a Unix-millisecond string; the "0" default is the epoch, so infinite lives
            // start inactive.
            return UnixTimeHelper.FromUnixMillis(long.Parse(ExtPlayerPrefs.GetString(INFINITE_LIVES_KEY, "0")));
        }
        set
        {
            ExtPlayerPrefs.SetString(INFINITE_LIVES_KEY, UnixTimeHelper.ToUnixMillis(value).ToString(), true);
        }
    }

    public static uint count
    {
        get
        {
            // While infinite lives last, the stored value is ignored and the maximum is reported.
            if ( infinite > DateTime.Now )
            { // infinite heart
                return maxLives;
            }
            else
            { // not infinite heart
                if (!ExtPlayerPrefs.HasKey(HEALTH))
                {
                    // First read seeds a full count and logs it as INITIAL.
                    ExtPlayerPrefs.SetInt(HEALTH, (int)maxLives);
                    new Net.OpLogConnector.HealthOpLog("INITIAL", (int)maxLives, 0, null).Save(true, true);
                }
                return ( uint )ExtPlayerPrefs.GetInt( HEALTH, 0 );
            }
        }
        set
        {
            // Compared with the effective count, so during infinite lives setting maxLives changes
            // nothing.
            if ( count == value )
                return;
            // Out-of-range values are clamped, e.g. 7 with a maximum of 5 stores 5.
            int v = Mathf.Clamp( ( int )value, 0, ( int )maxLives );
            // Leaving a full count starts the recovery period now, so the first life returns one
            // full period later.
            if (count == maxLives && v < maxLives)
                    recovery = DateTime.Now;

            LocalNotifier.CancelNotification (NOTIFICATION_PLACEMENT_FULL);
            // Uses the new count. For example, count 2 of 5 with 600 s gone: 1200 + 1800*2 = 4800
            // s until full.
            if (v < maxLives)
            {
                // Seconds left until the next life.
                int restDelta = PERIOD_HEALTH_RECOVERY - System.Convert.ToInt32(deltaTimeHealth);
                // Добавим оставшихся сердечек по будущему тику
                int extraDelta = PERIOD_HEALTH_RECOVERY * ((int)(maxLives - v) - 1);
                int deltaMax = restDelta + extraDelta;
                LocalNotifier.CreateNotification (
                    NOTIFICATION_PLACEMENT_FULL,
                    LEManager.GetLocString ("Health_rechange_Notifier_full"),
                    deltaMax
                );

            }
            LocalNotifier.CancelNotification (NOTIFICATION_PLACEMENT_FIRST);
            // The first-life notice is only scheduled when no lives remain, for the end of the
            // current period.
            if (v == 0) {
                LocalNotifier.CreateNotification (
                    NOTIFICATION_PLACEMENT_FIRST,
                    LEManager.GetLocString ("Health_rechange_Notifier_first"),
                    PERIOD_HEALTH_RECOVERY - System.Convert.ToInt32(deltaTimeHealth)
                );
            }

				ExtPlayerPrefs.SetInt (HEALTH, v);

            Broadcaster.SendEvent( "HealthChanged", null );
        }
    }

    /// <summary>
    /// Also true throughout infinite lives, since count then reports the maximum.
    /// </summary>
    public static bool IsFull
    {
        get
        {
            return count >= maxLives;
        }
    }

    public static void IncCount()
    {
        // Goes through the setter, so it is clamped at the maximum and can reset recovery and
        // notifications.
        count++;
        new Net.OpLogConnector.HealthOpLog("HELP", 1, 0, recovery).Save(true, true);
    }

    public static double deltaTimeHealth
    {
        get
        {
            // Negative when recovery lies in the future, e.g. after the device clock moved back.
            return ( DateTime.Now - recovery ).TotalSeconds;
        }
    }

    public static DateTime recovery
    {
        get
        {
            // An unset key gives the epoch, so elapsed time is very large until recovery is first
            // written.
            return UnixTimeHelper.FromUnixMillis(long.Parse(ExtPlayerPrefs.GetString(HEALTH_RECOVERY, "0")));
        }
        set
        {
            ExtPlayerPrefs.SetString(HEALTH_RECOVERY, UnixTimeHelper.ToUnixMillis(value) + string.Empty, true);
        }
    }

    public static void CheckRecovery()
    {
        // A recovery time in the future is pulled back to now before the division below.
        if ( deltaTimeHealth < 0 )
        {
            recovery = DateTime.Now;
        }
        if ( deltaTimeHealth >= PERIOD_HEALTH_RECOVERY )
        {
            // Whole periods only: 4000 s elapsed gives 2 lives and recovery moves 3600 s forward,
            // carrying 400 s into the next period.
            uint val  = ( uint )Mathf.FloorToInt( ( float )deltaTimeHealth / PERIOD_HEALTH_RECOVERY );
            if (val > 0)
            {
                // Lives above the maximum are dropped by the setter, but recovery still advances
                // by every counted period.
                count       += val;
                recovery   += TimeSpan.FromSeconds( val * PERIOD_HEALTH_RECOVERY );
                new Net.OpLogConnector.HealthOpLog("RECOVERY", (int)val, 0, recovery).Save(true, true);
            }
        }
    }

    public static void death()
    {
        if ( count == 0 )
            return;
        // During infinite lives a death costs nothing and is not logged.
        if (infinite < DateTime.Now)
        {
            count--;
            new Net.OpLogConnector.HealthOpLog("DEATH", -1, 0, recovery).Save(true, true);
        }
    }
#region HealthPacks

#region infinite

    public static void full()
    {
       // If the count changes, the setter cancels both notifications and, the count being full,
       // schedules neither.
       count = maxLives;
       new Net.OpLogConnector.HealthOpLog("BUY", (int)maxLives, BuyHealth.PRICE_HEALTH, recovery).Save(true, true);
    }

    public static void IncInfiniteHours( int hours )
    {
        // Extends from the later of now and the current expiry.
        DateTime newDT = DateTime.Now;
        if ( infinite > newDT )
        {
            newDT = infinite;
        }
        infinite = newDT + TimeSpan.FromHours( hours );
        new Net.OpLogConnector.HealthOpLog("INFINITE", hours, BuyHealth.PRICE_INFINITE, recovery).Save(false, true);
        Broadcaster.SendEvent( "HealthChanged", null );
    }

#endregion

    public static void IncMax( uint cnt = 1 )
    {
            // The maximum is raised first so the count increase is not clamped: max 5 and count 5
            // with cnt 1 give 6 and 6.
            maxLives += cnt;
			count += cnt;
			new Net.OpLogConnector.HealthOpLog ("MAX", (int)cnt, BuyHealth.maxPrice, recovery).Save (false, true);
			Broadcaster.SendEvent ("HealthChanged", null);
    }

    /// Special method for BuyHealth only
    public static void plusOneAds()
    {
        uint cnt = count + 1;
        if (cnt > maxLives)
            cnt = maxLives;

        // Writes the stored value directly, so unlike the count setter it neither resets recovery
        // nor reschedules notifications; it is capped at the maximum.
        ExtPlayerPrefs.SetInt(HEALTH, (int) cnt);
        new Net.OpLogConnector.HealthOpLog("ADS", 1, 0, recovery).Save(false, true);
        Broadcaster.SendEvent("HealthChanged", null);
    }
#endregion
}
