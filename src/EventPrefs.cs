/*
 * Stores one event's state, last level, expiry and first-show flags under keys prefixed with the
 * event number. The transition methods Unlock, Start, Finished, Clear and FirstRun set the state
 * through _state, which replaces the scheduled event notification, then call Checkpoint to write
 * an event op-log entry carrying the expiry, last level, number and state. Expiry is kept as a
 * Unix-millisecond string and is created one day ahead on first read.
 */
using System;
using UnityEngine;
using Net;

// notification
using LocalizationEditor;


public enum EVENT_PREFS_STATE
{
    DEACTIVED,
    UNLOCKED,
    STARTED,
    FINISHED
}

public class EventPrefs
{
    /// <summary>
    /// Three days in seconds; the expiry set by Start.
    /// </summary>
    private const int EXPIRES_START_SECOND = 259200;
    /// <summary>
    /// One day in seconds; the expiry set by Clear and by the first read of expires.
    /// </summary>
    private const int EXPIRES_UNLOCK_SECOND = 86400;
    private const string NOTIFICATION_PLACEMENT = "eventMapStarted";

    private int _number;
    private readonly string PREFIX;
    private const string EVENT_PREFIX_KEY = "event.";
    private const string EXPIRES_SUFFIX = ".expires";
    private const string EVENT_STATE_SUFFIX = ".state";
    private const string SHOW_FIRST_UNLOCKED_SUFFIX = ".showFirstUnlocked";
    private const string SHOW_FIRST_START_SUFFIX = ".showFirstStart";
    private const string LAST_LEVEL_KEY = ".lastLevel";

    private const string NOTIFICATION_PACK_KEY = "activeEvent.notification.pack";

    public EventPrefs(int number)
    {
        _number = number;
        PREFIX = EVENT_PREFIX_KEY + number.ToString();
    }

    public int number
    {
        get { return _number; }
    }


    public EVENT_PREFS_STATE _state
    {
        get {
                return EVENT_PREFS_STATE.FINISHED;
        }
        set {
            if (value == _state)
                return;

            // Если генерим события, то надо бы сносить ранее наделанное
            LocalNotifier.CancelNotification(NOTIFICATION_PLACEMENT);

            // The old notification was cancelled just above, so changing state drops it; UNLOCKED
            // schedules a new one for the stored expiry, in seconds from now.
            if (value == EVENT_PREFS_STATE.UNLOCKED) {
                LocalNotifier.CreateNotification(
                    NOTIFICATION_PLACEMENT, 
                    LEManager.GetLocString("notify/event"),
                    (int)(expires - DateTime.Now).TotalSeconds
                );
            }

            ExtPlayerPrefs.SetInt(PREFIX + EVENT_STATE_SUFFIX,
                ( int )value);
        }
    }

    public EVENT_PREFS_STATE state
    {
        get { return _state; }
    }

    public uint _lastLevel
    {
        get
        {
            // Reads as 1 when unset.
            return ( uint )ExtPlayerPrefs.GetInt( PREFIX + LAST_LEVEL_KEY, 1 );
        }
        set
        {
            // The value is written even when unchanged; only the broadcast depends on a change.
            bool changed = _lastLevel != value;
            ExtPlayerPrefs.SetInt( PREFIX + LAST_LEVEL_KEY,
                ( int )value );
            if ( changed )
                Broadcaster.Broadcast( "ChangedLastLevel", null );
        }
    }

    public uint lastLevel
    {
        get { return _lastLevel; }
        set
        {
            // Unlike _lastLevel, a change here also writes a LAST_LVL checkpoint; unchanged values
            // skip both.
            if (_lastLevel == value) return;
            _lastLevel = value;
            Checkpoint("LAST_LVL");
        }
    }

    public bool showUnlocked
    {
        get
        {
            return false;
        }
        set
        {
            ExtPlayerPrefs.SetInt( PREFIX + SHOW_FIRST_UNLOCKED_SUFFIX, value ? 1 : 0 );
        }
    }

    public bool showStart
    {
        get
        {
            return false;
        }
        set
        {
            ExtPlayerPrefs.SetInt( PREFIX + SHOW_FIRST_START_SUFFIX, value ? 1 : 0 );
        }
    }

    public void Unlock()
    {
        _state = EVENT_PREFS_STATE.UNLOCKED;
        Checkpoint("UNLOCKED");
    }

    private void Checkpoint(string n)
    {
        // Reads expires, _lastLevel and _state at call time, so each transition calls it after its
        // own writes.
        new Net.OpLogConnector.EventOpLog(n, UnixTimeHelper.ToUnixMillis(expires), (int)_lastLevel, number, (int)_state).Save(false, true);
    }


    public void Start()
    {
        _state = EVENT_PREFS_STATE.STARTED;
        expires = DateTime.Now.AddSeconds(EXPIRES_START_SECOND);
        Checkpoint("STARTED");
    }

    public void Finished()
    {
        _state = EVENT_PREFS_STATE.FINISHED;
        Checkpoint("FINISHED");
    }

    public void Clear()
    {
        showStart = false;
        // Uses _lastLevel, so no LAST_LVL checkpoint is written; the only entry is DEACTIVATED.
        _lastLevel = 1;
        showUnlocked = false;
        // Set before the state so the checkpoint records the new one-day expiry.
        expires = DateTime.Now.AddSeconds(EXPIRES_UNLOCK_SECOND);
        _state = EVENT_PREFS_STATE.DEACTIVED;
        Checkpoint("DEACTIVATED");
    }

    public void OpenDev()
    {
    }

    public void FirstRun()
    {
        // Set before the state so the UNLOCKED notification is scheduled for the seven-day expiry,
        // not the old one.
        expires = DateTime.Now.AddDays(7);
        _state = EVENT_PREFS_STATE.UNLOCKED;
        Checkpoint("UNLOCK");
    }

    public DateTime expires
    {
        get
        {
            // On first read a one-day expiry is stored, so every event has one from then on.
            if ( !ExtPlayerPrefs.HasKey( PREFIX + EXPIRES_SUFFIX ) )
            {
                expires = DateTime.Now.AddSeconds(EXPIRES_UNLOCK_SECOND);
            }
            return UnixTimeHelper.FromUnixMillis( long.Parse( ExtPlayerPrefs.GetString( PREFIX + EXPIRES_SUFFIX,
                                                                        UnixTimeHelper.ToUnixMillis( DateTime.Now ).ToString() ) ) );
        }
        set
        {
            ExtPlayerPrefs.SetString( PREFIX + EXPIRES_SUFFIX,
                UnixTimeHelper.ToUnixMillis( value ).ToString(), true);
        }
    }
}
