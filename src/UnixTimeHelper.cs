using System;

/// <summary>
/// Epoch milliseconds, as the server and the saved prefs keep times, to and from local DateTime.
/// </summary>
public static class UnixTimeHelper
{
    static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static long ToUnixMillis(DateTime time)
    {
        return (long)(time.ToUniversalTime() - Epoch).TotalMilliseconds;
    }

    public static DateTime FromUnixMillis(long millis)
    {
        return Epoch.AddMilliseconds(millis).ToLocalTime();
    }
}
