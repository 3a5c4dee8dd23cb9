/*
 * Persists the current offer and its timing: last show, notification value, level, last check,
 * active-until time and the offer itself as JSON. isRun combines the active-until time with the
 * parsed offer's valid flag.
 */
using System;
using Net;
using UnityEngine;
using UnityEngine.UI;

public static class OfferPrefs
{
    public const int startLevel = 15;

    private const string OFFER_LAST_SHOW = "offer.last.show";
    private const string OFFER_NOTIFICATION = "offer.notification";
    private const string OFFER_LAST_CHECK = "offer.lastCheck";
    private const string OFFER_LAST_LEVEL = "offer.level";
    private const string OFFER_ACTIVE_TILL = "offer.activeTill";
    private const string OFFER_OFFER = "offer.offer";

    public static DateTime lastShow
    {
        // Unset reads as the epoch.
        get { return UnixTimeHelper.FromUnixMillis(long.Parse(ExtPlayerPrefs.GetString(OFFER_LAST_SHOW, "0"))); }
        set { ExtPlayerPrefs.SetString(OFFER_LAST_SHOW, UnixTimeHelper.ToUnixMillis(value).ToString(), true); }
    }

    public static long notification
    {
        get { return long.Parse(ExtPlayerPrefs.GetString(OFFER_NOTIFICATION, "0")); }
        set { ExtPlayerPrefs.SetString(OFFER_NOTIFICATION, value.ToString(), true); }
    }

    public static int level
    {
        get { return ExtPlayerPrefs.GetInt(OFFER_LAST_LEVEL); }
        set { ExtPlayerPrefs.SetInt(OFFER_LAST_LEVEL, value); }
    }

    public static DateTime lastCheck
    {
        get
        {
            var val = long.Parse(ExtPlayerPrefs.GetString(OFFER_LAST_CHECK, "0"));
            // Unset (0) reads as the current time, unlike lastShow.
            return val == 0 ? DateTime.Now : UnixTimeHelper.FromUnixMillis(val);
        }
        set { ExtPlayerPrefs.SetString(OFFER_LAST_CHECK, UnixTimeHelper.ToUnixMillis(value).ToString(), true); }
    }

    public static DateTime activeTill
    {
        get
        {
            var val = long.Parse( ExtPlayerPrefs.GetString( OFFER_ACTIVE_TILL, "0" ) );
            // Unset reads as now, so isRun is false: its own later DateTime.Now is not earlier
            // than this one.
            return val == 0
                ? DateTime.Now
                : UnixTimeHelper.FromUnixMillis( val );
        }
        set { ExtPlayerPrefs.SetString( OFFER_ACTIVE_TILL, UnixTimeHelper.ToUnixMillis( value ).ToString(), true ); }
    }

    public static PricingConnector.OfferTransfer offer
    {
        get
        {
            try
            {
                // A missing key yields an empty string; any exception from parsing is turned into
                // null.
                return
                    JsonUtility.FromJson<PricingConnector.OfferTransfer>(ExtPlayerPrefs.GetString(OFFER_OFFER, string.Empty));
            }
            catch
            {
                return null;
            }
        }
        set { ExtPlayerPrefs.SetString(OFFER_OFFER, JsonUtility.ToJson(value), true); }
    }

    public static bool isRun
    {
        // Each offer access parses the stored JSON again, and a null offer stops the check before
        // valid is read.
        get { return activeTill > DateTime.Now && offer != null && offer.valid; }
    }
}
