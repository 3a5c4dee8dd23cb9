/*
 * Keeps one boost type's count, infinite-use expiry and active flag in ExtPlayerPrefs under keys
 * built from the type name. Reads of count combine the stored number with the unlock check against
 * the boost config and with the infinite expiry, so callers see the usable amount. DecCount and
 * IncCount also write a boost op-log entry, and LastLevelChanged gifts one boost of each type
 * whose unlock level was just passed.
 */
using System;
using Net;
using UnityEngine;
using System.Linq;

public class BoostPrefs
{
    public Boosts.BoostType type;

    private readonly string PREFIX;
    private const string PREFIX_BOOST = "boost.";
    private const string COUNT_SUFFIX = ".count";
    private const string UNLOCKED_SUFFIX = ".unlocked";
    private const string LOCKING_TIME = ".recovery";
    private const string LAST_SYNC_SUFFIX = ".lastSync";
    private const string MODIFIED_KEY = "boostsModified";
    private const string MODIFIED_SUFFIX = ".boostModified";
    private const string INFINITE_SUFFIX = ".infinite";
    private const string ACTIVED = ".actived";

    public BoostPrefs(Boosts.BoostType type)
    {
        this.type = type;
        // Every key is this prefix plus a suffix, so each boost type keeps separate values.
        PREFIX = PREFIX_BOOST + type.ToString();
    }

    private static Boosts.BoostsConfig bootsConfig
    {
        get { return Boosts.BoostsConfig.Instance; }
    }

    public uint count
    {
        get
        {
            // The first read seeds the stored count with 0.
            if ( !ExtPlayerPrefs.HasKey( PREFIX + COUNT_SUFFIX ) )
            {
                ExtPlayerPrefs.SetInt( PREFIX + COUNT_SUFFIX, 0 );
            }
            uint cnt = ( uint )ExtPlayerPrefs.GetInt( PREFIX + COUNT_SUFFIX, 0 );

            // A locked boost reads as 0 whatever is stored.
            if (!unlocked)
                return 0;

            // While infinite is in the future the count reads as at least 1: stored 0 gives 1,
            // stored 3 stays 3.
            if (infinite > DateTime.Now)
                return (uint)Mathf.Max((int) cnt, 1);

            return cnt;
        }
        set
        {
            // Compared with the effective count, not the stored one.
            if ( count == value )
            {
                return;
            }
            ExtPlayerPrefs.SetInt( PREFIX + COUNT_SUFFIX, ( int )value );
            Broadcaster.SendEvent( "ChangedCountBoost", null );
        }
    }

    public bool unlocked
    {
        get
        {
            // FirstOrDefault gives 0 when the config has no entry for this type.
            int minBoostLevel = bootsConfig.boostConfigList.Where(i => i.type == type).Select(i => i.unlockedLevel).FirstOrDefault();
            // Strict comparison: unlock level 5 unlocks once lastLevel reaches 6.
            return minBoostLevel < UserPrefs.lastLevel;
        }
    }

    public bool isInfinite
    {
        get { return infinite > DateTime.Now; }
    }

    public DateTime infinite
    {
        get
        {
            // The default of Unix time 0 lies in the past, so no infinite period is active until
            // one is set.
            return ExtPlayerPrefs.GetTime(PREFIX + INFINITE_SUFFIX, UnixTimeHelper.FromUnixMillis(0));
        }
        set
        {
            ExtPlayerPrefs.SetTime(PREFIX + INFINITE_SUFFIX, value);
        }
    }

    public bool actived
    {
        get { return ExtPlayerPrefs.GetInt( PREFIX + ACTIVED, 0) == 1; }
        set { ExtPlayerPrefs.SetInt( PREFIX + ACTIVED, value ? 1 : 0 ); }
    }


    public void DecCount( string reason = "IN_LVL", string subReason = null )
    {
        // During an infinite period nothing is consumed or logged.
        if (infinite > DateTime.Now)
            return;

        if ( count > 0 )
        {
            count--;
        }
        new Net.OpLogConnector.BoostOpLog( type, reason, -1, subReason ).Save(true, true );
    }
    public void IncCount(string reason, int cnt = 1, string subReason = null, int crystals = 0, int coins = 0)
    {
        // Adds to the stored count, not to the one read during infinite or while locked.
        ExtPlayerPrefs.SetInt( PREFIX + COUNT_SUFFIX, ExtPlayerPrefs.GetInt( PREFIX + COUNT_SUFFIX, 0 ) + cnt );
        Broadcaster.SendEvent( "ChangedCountBoost", null );
        new Net.OpLogConnector.BoostOpLog( type, reason, cnt, subReason, crystals, coins ).Save(true, true);
    }

    public void IncInfinite(string reason, int hours, string subReason, int crystals, int coins)
    {
        DateTime newDT = infinite;
        // Extends from the later of the current expiry and now: 2 hours left plus 3 gives 5 hours
        // from now, an expired one gives 3.
        if ( infinite < DateTime.Now )
        {
            newDT = DateTime.Now;
        }
        newDT = newDT.Add( TimeSpan.FromHours( hours ) );
        infinite = newDT;
        new Net.OpLogConnector.BoostOpLog( type, reason, hours, subReason, crystals, coins, true ).Save(true, true);
    }

    public static void LastLevelChanged()
    {
        foreach (var i in Boosts.BoostsConfig.Instance.boostConfigList)
        {
            // Matches boosts unlocked by the level just reached, e.g. unlock level 5 when
            // lastLevel becomes 6.
            if (i.unlockedLevel == UserPrefs.lastLevel - 1 )
            {
                BoostPrefs bp = new BoostPrefs(i.type);
                // The effective count is checked, so a boost that already reads above zero,
                // including during an infinite period, gets no gift.
                if (bp.count == 0)
                    bp.IncCount("GIFT_STARTER", 1, "INIT", 0, 0);
            }
        }
    }
}
