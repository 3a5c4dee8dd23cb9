using System;
using Net;

/// <summary>
/// Daily bonus rules, in local calendar days: one claim a day, for the day after the last one
/// claimed. Each day skipped since the last claim is a missed day; the streak goes on only after
/// paying to restore the missed days, or starts over from day 1 after Reset.
/// </summary>
public static class EveryBonusService
{
    private const string RESTORE_PRICE = "DAILY_RESTORE";

    private static int daysSinceClaim
    {
        get { return (DateTime.Now.Date - EveryBonusPrefs.lastClaim.Date).Days; }
    }

    public static bool needClaim
    {
        get { return daysSinceClaim > 0; }
    }

    /// <summary>
    /// With no streak (day 0) there is nothing to restore.
    /// </summary>
    public static int missDays
    {
        get { return EveryBonusPrefs.number > 0 ? Math.Max(0, daysSinceClaim - 1) : 0; }
    }

    /// <summary>
    /// Crystals to restore the missed days: the DAILY_RESTORE price for each.
    /// </summary>
    public static int price
    {
        get { return missDays * PricingConnector.GetInGamePricing(RESTORE_PRICE).entries[0].cost; }
    }

    /// <summary>
    /// The last day the list shows: it shows the streak in blocks as long as the reward table,
    /// the block holding the day claimable now (or claimed today).
    /// </summary>
    public static int needShow
    {
        get
        {
            var len = EveryBonusRegistry.count;
            var day = Math.Max(1, needClaim ? EveryBonusPrefs.number + 1 : EveryBonusPrefs.number);
            return ((day - 1) / len + 1) * len;
        }
    }

    /// <summary>
    /// Grants the next day's reward; refused (nothing happens) when today's claim is already
    /// made. The restore price is the caller's to charge first.
    /// </summary>
    public static void Claim()
    {
        if (!needClaim) return;
        var reason = price > 0 ? "RESTORE" : "FREE";
        var number = EveryBonusPrefs.number + 1;
        EveryBonusPrefs.number = number;
        EveryBonusPrefs.lastClaim = DateTime.Now;
        new OpLogConnector.DailyOpLog(EveryBonusPrefs.lastClaim, number, reason).Save();

        var reward = EveryBonusRegistry.GetReward(number);
        foreach (var boost in reward.boosts)
        {
            new BoostPrefs(boost).IncCount("DAILY_BONUS", 1, number.ToString());
        }
        if (reward.crystal > 0)
        {
            UserPrefs.IncCrystals((uint)reward.crystal, "DAILY_BONUS", number.ToString());
        }
    }

    /// <summary>
    /// Gives up the streak: the claim still due is then day 1, for free.
    /// </summary>
    public static void Reset()
    {
        EveryBonusPrefs.number = 0;
        new OpLogConnector.DailyOpLog(EveryBonusPrefs.lastClaim, 0, "RESET").Save();
    }
}
