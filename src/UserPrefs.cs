/*
 * Static front over ExtPlayerPrefs for player-level persistent data: level progress, audio
 * toggles, crystals, profile and social identity, timestamps, test group and onlooker status.
 * Every property reads or writes its own key on each access with no caching; booleans are stored
 * as 0/1 ints and dates as Unix-millisecond strings. Some setters have side effects: they mark the
 * profile modified, write op-log entries, reload local notifications or broadcast events. Several
 * values only move one way: depositor never goes back to false, lastLevel never decreases, and the
 * onlooker state, once left, is never regained.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Net;

public static class UserPrefs
{
    private const string CURRENT_LEVEL_KEY = "currentLevel";
    private const string LAST_LEVEL_KEY = "lastLevel";
    private const string ACTIVE_MUSIC = "activeMusic";
    private const string ACTIVE_SOUND = "activeSound";
    private const string DRY_RUN_KEY = "dryRun";
    private const string CRYSTALS = "crystals";
    private const string NAME_KEY = "name";
    private const string AVATAR_KEY = "avatar";
    private const string MODIFIED_KEY = "modified";
    private const string PASSWORD_KEY = "password";
    private const string EMAIL_KEY = "email";
    private const string RATE_APP_COUNT = "rateAppCount";
    private const string RATED_APP = "ratedApp";
    private const string NOTIFICATIONS_KEY = "notifications.enabled";
    private const string COUNTER_FB_CONNECT_PRESENT = "counter.fb.connect.present";
    private const string DEPOSITOR_KEY = "depositor";
    private const string INSTALL_DATE_TIMESTAMP = "install.date";

    private const string SOCIAL_ID_KEY = "social.id";
    private const string SOCIAL_NAME_KEY = "social.name";
    private const string SOCIAL_AVATAR_KEY = "social.avatar";

    private const string LAST_GAME_DATE = "lastGameDate";
    private const string LAST_SOCIAL_INVITE_SHOW = "social.invite";

    private const string TEST_GROUP_KEY = "test_group";

    private const string LAST_MAIN_GIFT_LVL_KEY = "last_main_gift_lvl";

    private const string ONLOOKER_KEY = "onlooker";
    private const string ONLOOKER_SESSION_KEY = "onlooker.session";

    /// <summary>
    /// Kept in memory only, so it starts as true on every run.
    /// </summary>
    public static bool inviteSocialShow = true;

    /// <summary>
    /// Defaults to enabled. The setter returns early when nothing changes, so LocalNotifier.Reload
    /// runs only on a real toggle.
    /// </summary>
    public static bool notifications
    {
        get
        {
            return ExtPlayerPrefs.GetInt(NOTIFICATIONS_KEY, 1) == 1;
        }
        set
        {
            if (notifications == value)
            {
                return;
            }
            ExtPlayerPrefs.SetInt(NOTIFICATIONS_KEY, value ? 1 : 0);
            LocalNotifier.Reload();
        }
    }

    /// <summary>
    /// Read-only here; a missing key parses as 0 milliseconds.
    /// </summary>
    public static DateTime installDate
    {
        get
        {
            return UnixTimeHelper.FromUnixMillis(long.Parse(ExtPlayerPrefs.GetString(INSTALL_DATE_TIMESTAMP, "0")));
        }
    }

    /// <summary>
    /// Stored under the "lastGameDate" key.
    /// </summary>
    public static DateTime lastShowDisableAds
    {
        get
        {
            return UnixTimeHelper.FromUnixMillis(long.Parse(ExtPlayerPrefs.GetString(LAST_GAME_DATE, "0")));
        }
        set
        {
            ExtPlayerPrefs.SetString(LAST_GAME_DATE, UnixTimeHelper.ToUnixMillis(value).ToString());
        }
    }

    public static bool ratedApp
    {
        get
        {
            return ExtPlayerPrefs.GetInt(RATED_APP, 0) == 1;
        }
        set
        {
            ExtPlayerPrefs.SetInt(RATED_APP, value ? 1 : 0);
        }
    }

    /// <summary>
    /// Defaults to 1, not 0.
    /// </summary>
    public static int ratedAppCount
    {
        get
        {
            return ExtPlayerPrefs.GetInt(RATE_APP_COUNT, 1);
        }
        set
        {
            ExtPlayerPrefs.SetInt(RATE_APP_COUNT, value);
        }
    }

    /// <summary>
    /// The setter ORs the new value with the stored one. Example: once it is true, assigning false
    /// writes 1 again.
    /// </summary>
    public static bool depositor
    {
        get
        {
            return ExtPlayerPrefs.GetInt(DEPOSITOR_KEY, 0) == 1;
        }

        set
        {
            ExtPlayerPrefs.SetInt(DEPOSITOR_KEY, depositor || value ? 1 : 0);
        }
    }

    /// <summary>
    /// Stored as int and cast to uint; defaults to level 1.
    /// </summary>
    public static uint currentLevel
    {
        get
        {
            return (uint)ExtPlayerPrefs.GetInt(CURRENT_LEVEL_KEY, 1);
        }
        set
        {
            ExtPlayerPrefs.SetInt(CURRENT_LEVEL_KEY, (int)value);
        }
    }

    /// <summary>
    /// Builds the id from the same stored current level, with 0 as the second argument.
    /// </summary>
    public static LevelDescriptor.LevelID currentLevelId
    {
        get
        {
            return new LevelDescriptor.LevelID((uint)ExtPlayerPrefs.GetInt(CURRENT_LEVEL_KEY, 1), 0);
        }
    }


    /// <summary>
    /// Logs the change to the op log before storing it; defaults to on.
    /// </summary>
    public static bool activeMusic
    {
        get
        {
            return ExtPlayerPrefs.GetInt(ACTIVE_MUSIC, 1) == 1;
        }
        set
        {
            new OpLogConnector.ConfigOpLog("MUSIC", value).Save();
            ExtPlayerPrefs.SetInt(ACTIVE_MUSIC, value ? 1 : 0);
        }
    }

    /// <summary>
    /// Same pattern as activeMusic: an op-log entry is written first, and the default is on.
    /// </summary>
    public static bool activeSound
    {
        get
        {
            return ExtPlayerPrefs.GetInt(ACTIVE_SOUND, 1) == 1;
        }
        set
        {
            new OpLogConnector.ConfigOpLog("SOUND", value).Save();
            ExtPlayerPrefs.SetInt(ACTIVE_SOUND, value ? 1 : 0);
        }
    }

    /// <summary>
    /// Only raises the stored value. Example: with 5 stored, assigning 3 keeps 5 and broadcasts
    /// nothing, while assigning 7 stores 7 and broadcasts "ChangedLastLevel". changed must be
    /// computed before the write, because the getter returns the new value afterwards.
    /// </summary>
    public static uint lastLevel
    {
        get
        {
            return (uint)ExtPlayerPrefs.GetInt(LAST_LEVEL_KEY, 1);
        }
        set
        {
            var changed = lastLevel < value;
            ExtPlayerPrefs.SetInt(LAST_LEVEL_KEY, Mathf.Max((int)value, (int)lastLevel));

            if (changed)
            {
                Broadcaster.Broadcast("ChangedLastLevel");
            }
        }
    }

    public static bool dryRun
    {
        get
        {
            return ExtPlayerPrefs.GetInt(DRY_RUN_KEY, 0) == 1;
        }
        set
        {
            ExtPlayerPrefs.SetInt(DRY_RUN_KEY, value ? 1 : 0);
        }
    }

    /// <summary>
    /// Stored as int and read back as uint; every assignment broadcasts "CrystalsChanged".
    /// </summary>
    public static uint crystals
    {
        get
        {
            return (uint)ExtPlayerPrefs.GetInt(CRYSTALS, 0);
        }
        set
        {
            ExtPlayerPrefs.SetInt(CRYSTALS, (int)value);
            Broadcaster.SendEvent("CrystalsChanged");
        }
    }

    /// <summary>
    /// Adds first, then saves an op-log entry with the positive amount; reasonCnt defaults to 1.
    /// </summary>
    public static void IncCrystals(uint cnt, string reason, string subType = null, int reasonCnt = 1)
    {
        crystals += cnt;
        new OpLogConnector.CrystalOpLog(reason, subType, reasonCnt, (int)cnt).Save(true, true);
    }

    /// <summary>
    /// Mirrors IncCrystals, but logs the amount as a negative count.
    /// </summary>
    public static void DecCrystals(uint cnt, string reason, string subType = null, int reasonCnt = 1)
    {
        crystals -= cnt;
        new OpLogConnector.CrystalOpLog(reason, subType, reasonCnt, -(int)cnt).Save(true, true);
    }

    /// <summary>
    /// The setter returns early on an equal value, so modified is set only on a real change.
    /// </summary>
    public static string name
    {
        get
        {
            return ExtPlayerPrefs.GetString(NAME_KEY, string.Empty);
        }
        set
        {
            if (name != null && name.Equals(value) || name == value)
            {
                return;
            }
            ExtPlayerPrefs.SetString(NAME_KEY, value);
            modified = true;
        }
    }

    /// <summary>
    /// Marks the profile modified on change, but broadcasts "AvatarChanged" only when no social
    /// avatar is set, because currentAvatar prefers the social one.
    /// </summary>
    public static string avatar
    {
        get
        {
            return ExtPlayerPrefs.GetString(AVATAR_KEY, string.Empty);
        }
        set
        {
            if (avatar != null && avatar.Equals(value) || avatar == value)
            {
                return;
            }
            ExtPlayerPrefs.SetString(AVATAR_KEY, value);
            modified = true;
            if (string.IsNullOrEmpty(socialAvatar))
            {
                Broadcaster.SendEvent("AvatarChanged");
            }
        }
    }

    /// <summary>
    /// No equality check here, so every assignment, even of the same value, marks the profile
    /// modified.
    /// </summary>
    public static string password
    {
        get
        {
            return ExtPlayerPrefs.GetString(PASSWORD_KEY, string.Empty);
        }
        set
        {
            ExtPlayerPrefs.SetString(PASSWORD_KEY, value);
            modified = true;
        }
    }

    /// <summary>
    /// Like password, every assignment marks the profile modified.
    /// </summary>
    public static string email
    {
        get
        {
            return ExtPlayerPrefs.GetString(EMAIL_KEY, string.Empty);
        }
        set
        {
            ExtPlayerPrefs.SetString(EMAIL_KEY, value);
            modified = true;
        }
    }

    /// <summary>
    /// Set by the name, avatar, password and email setters.
    /// </summary>
    public static bool modified
    {
        get
        {
            return ExtPlayerPrefs.GetInt(MODIFIED_KEY, 0) == 1;
        }
        set
        {
            ExtPlayerPrefs.SetInt(MODIFIED_KEY, value ? 1 : 0);
        }
    }

    public static string socialId
    {
        get
        {
            return ExtPlayerPrefs.GetString(SOCIAL_ID_KEY, string.Empty);
        }
        set
        {
            ExtPlayerPrefs.SetString(SOCIAL_ID_KEY, value);
        }
    }

    /// <summary>
    /// True whenever a non-empty social id is stored.
    /// </summary>
    public static bool socialConnected
    {
        get
        {
            return !string.IsNullOrEmpty(socialId);
        }
    }

    public static string socialName
    {
        get
        {
            return ExtPlayerPrefs.GetString(SOCIAL_NAME_KEY, string.Empty);
        }
        set
        {
            ExtPlayerPrefs.SetString(SOCIAL_NAME_KEY, value);
        }
    }

    /// <summary>
    /// Skips equal values; each real change broadcasts "AvatarChanged".
    /// </summary>
    public static string socialAvatar
    {
        get
        {
            return ExtPlayerPrefs.GetString(SOCIAL_AVATAR_KEY, string.Empty);
        }
        set
        {
            if (socialAvatar != null && socialAvatar.Equals(value))
            {
                return;
            }
            ExtPlayerPrefs.SetString(SOCIAL_AVATAR_KEY, value);
            Broadcaster.SendEvent("AvatarChanged");
        }
    }

    public static long id
    {
        get
        {
            return AbstractConnector.id;
        }
    }

    public static string currentAvatar
    {
        get
        {
            return string.IsNullOrEmpty(UserPrefs.socialAvatar) ? UserPrefs.avatar : UserPrefs.socialAvatar;
        }
    }

    public static string currentName
    {
        get
        {
            // Prefers the social name, then the stored name, then a generated one. Example: with
            // both names empty and id 42, the result is "User1000042".
            return string.IsNullOrEmpty(UserPrefs.socialName) ? (string.IsNullOrEmpty(UserPrefs.name) ? ("User" + (1000000L + AbstractConnector.id)) : UserPrefs.name) : UserPrefs.socialName;
        }
    }

    /// <summary>
    /// Stored under the "social.invite" key, as a Unix-millisecond string.
    /// </summary>
    public static DateTime lastFbInviteShow
    {
        get
        {
            return UnixTimeHelper.FromUnixMillis(long.Parse(ExtPlayerPrefs.GetString(LAST_SOCIAL_INVITE_SHOW, "0")));
        }
        set
        {
            ExtPlayerPrefs.SetString(LAST_SOCIAL_INVITE_SHOW, UnixTimeHelper.ToUnixMillis(value).ToString());
        }
    }

    public static string testGroup
    {
        get
        {
            return ExtPlayerPrefs.GetString(TEST_GROUP_KEY, string.Empty);
        }
        set
        {
            ExtPlayerPrefs.SetString(TEST_GROUP_KEY, value);
        }
    }

    public static int lastMainGiftLvl
    {
        get
        {
            return ExtPlayerPrefs.GetInt(LAST_MAIN_GIFT_LVL_KEY, 0);
        }
        set
        {
            ExtPlayerPrefs.SetInt(LAST_MAIN_GIFT_LVL_KEY, value);
        }
    }

    /// <summary>
    /// When it equals the current OpLogConnector.sid, Onlooker ends the onlooker state.
    /// </summary>
    public static string looseSessionId = null;
    
    /// <summary>
    /// The first read stores the current session id; every later read returns that first stored id.
    /// </summary>
    private static string OnlookerSid
    {
        get
        {
            var sid = ExtPlayerPrefs.GetString(ONLOOKER_SESSION_KEY, string.Empty);
            if (string.IsNullOrEmpty(sid))
            {
                sid = OpLogConnector.sid;
                ExtPlayerPrefs.SetString(ONLOOKER_SESSION_KEY, sid);
            }

            return sid;
        }
    }

    /// <summary>
    /// The getter has a side effect. It returns true only while the app is still in the first
    /// recorded session, the active scene is not "level", and looseSessionId is not the current
    /// session. As soon as any of these fails, it persists 1, and from then on it returns false.
    /// Example: the first launch in session A returns true on the menu; a launch in session B sees
    /// a different sid and ends the state for good.
    /// </summary>
    public static bool Onlooker
    {
        get
        {
            // once the user has left the onlooker state, it stays that way
            int onlooker = ExtPlayerPrefs.GetInt(ONLOOKER_KEY, 0);

            if (onlooker > 0)
            {
                return false;
            }

            if (SceneManager.GetActiveScene().name == "level" ||
                OnlookerSid != OpLogConnector.sid ||
                looseSessionId == OpLogConnector.sid)
            {
                ExtPlayerPrefs.SetInt(ONLOOKER_KEY, 1);
                return false;
            }
            
            return onlooker == 0;
        }
    }
}
