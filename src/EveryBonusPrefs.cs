using System;

/// <summary>
/// Daily bonus state: the last day of the streak that was claimed (0 = none) and when. The
/// profile sync writes both from the server; claims reach the server as a DailyOpLog.
/// </summary>
public static class EveryBonusPrefs
{
    private const string NUMBER_KEY = "daily.number";
    private const string LAST_CLAIM_KEY = "daily.lastClaim";

    public static int number
    {
        get { return ExtPlayerPrefs.GetInt(NUMBER_KEY, 0); }
        set { ExtPlayerPrefs.SetInt(NUMBER_KEY, value); }
    }

    public static DateTime lastClaim
    {
        get { return ExtPlayerPrefs.GetTime(LAST_CLAIM_KEY, UnixTimeHelper.FromUnixMillis(0)); }
        set { ExtPlayerPrefs.SetTime(LAST_CLAIM_KEY, value); }
    }
}
