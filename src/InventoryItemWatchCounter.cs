/*
 * Keeps per-item counters in player prefs, keyed by prefix, config type name and StrVal. For
 * example, a CatConf with StrVal X uses watched.CatConf.X. Missing keys read as zero.
 */
using UnityEngine;

public static class InventoryItemWatchCounter
{
    const string WATCHED_PREFIX = "watched.";

    public static int GetWatchedCount(this InventoryItemConf cfg)
    {
        return ExtPlayerPrefs.GetInt(WATCHED_PREFIX
            + cfg.GetType().Name + "." + cfg.StrVal, 0);
    }

    public static void IncWatchedCount(this InventoryItemConf cfg)
    {
        ExtPlayerPrefs.SetInt(WATCHED_PREFIX
                    + cfg.GetType().Name + "." + cfg.StrVal, cfg.GetWatchedCount() + 1);
    }
}
