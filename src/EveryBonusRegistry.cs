using System;
using UnityEngine;

/// <summary>
/// Daily bonus rewards by day, from Resources "everyBonus" (JSON); after its last day the table
/// starts over, so day 8 of a 7-day table gives day 1's reward.
/// </summary>
public static class EveryBonusRegistry
{
    [Serializable]
    public class Reward
    {
        public Boosts.BoostType[] boosts;
        public int crystal;
    }

    [Serializable]
    private class Table
    {
        public Reward[] days;
    }

    private static Reward[] days;

    private static Reward[] Days
    {
        get
        {
            if (days == null) days = JsonUtility.FromJson<Table>(Resources.Load<TextAsset>("everyBonus").text).days;
            return days;
        }
    }

    /// <summary>
    /// Days in the table, which is also how many days the list shows at once.
    /// </summary>
    public static int count
    {
        get { return Days.Length; }
    }

    public static Reward GetReward(int number)
    {
        return Days[(Math.Max(number, 1) - 1) % Days.Length];
    }
}
