/*
 * Tracks gift progress by the last claimed gift level and logs each claim.
 */
using static Net.OpLogConnector;
using UnityEngine;

public static class MainGiftService
{
    public static MainGiftConfig NextGift
    {
        get
        {
            // Takes the first config above lastMainGiftLvl: with levels 5, 10 and 15 and
            // lastMainGiftLvl 5 this gives 10, and past 15 it gives null.
            MainGiftConfig r = null;
            foreach (var i in MainGiftConfig.Configs)
            {
                if (i.lvl > UserPrefs.lastMainGiftLvl)
                {
                    r = i;
                    break;
                }
            }
            return r;
        }
    }

    public static bool CanClaim
    {
        // A gift becomes claimable only once lastLevel exceeds its level; for example, level 10
        // needs lastLevel 11 or more.
        get { return NextGift != null && NextGift.lvl < UserPrefs.lastLevel; }
    }

    public static void GiftClaimed()
    {
        UserPrefs.lastMainGiftLvl = NextGift.lvl;
        new MainGiftOpLog("CLAIM", UserPrefs.lastMainGiftLvl).Save(false, true);
    }

    public class MainGiftOpLog : TransferOplog
    {
        public int mainGiftLvl;

        public MainGiftOpLog(string reason, int lvl)
            : base(".MainGiftOpLog", reason)
        {
            mainGiftLvl = lvl;
        }

        protected override ModGroup modifying
        {
            get { return ModGroup.PROFILE; }
        }
    }
}
