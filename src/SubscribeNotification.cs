/*
 * Window asking the player to subscribe to notifications, entered through ShowAndCallback, which
 * either stores the callback for later or runs it at once. Showing is gated by needShow and by the
 * level: level 5 or a multiple of 10, and only above the last level stored under LAST_SHOWED_KEY.
 * Confirm and Close log the outcome and invoke the stored callback.
 */
using System;
using static Net.OpLogConnector;
using UnityEngine;
using UnityEngine.UI;

public class SubscribeNotification : ShadeWindow
{
    private const string NOTIFICATION_REQUEST_KEY = "notification_request.confirmed";
    private const string LAST_SHOWED_KEY = "notification_request.lastshow";

    private Action callback;
    public Text text;

    bool needShow
    {
        set
        {
            // Stored as 1 or 0 under NOTIFICATION_REQUEST_KEY.
            ExtPlayerPrefs.SetInt(NOTIFICATION_REQUEST_KEY, value ? 1 : 0);
        }
        get
        {
            return false;
        }
    }

    int lstShowLvl
    {
        get { return ExtPlayerPrefs.GetInt(LAST_SHOWED_KEY, 0); }
        set { ExtPlayerPrefs.SetInt(LAST_SHOWED_KEY, value); }
    }

    protected override void Awake()
    {
        base.Awake();
        text.text = string.Format(LocalizationEditor.LEManager.Get("NotificationSubscribe/Content"), ("\n" + Application.productName));
    }

    public void ShowAndCallback(Action callback)
    {
        if (needShow)
        {
            this.callback = callback;
            Confirm();
            gameObject.SetActive(false);
            return;
        }

        // The level number comes from the scene's LevelManager descriptor.
        var curLvl = (int)GlobalCacheFinder.FindObjectOfType<LevelManager>().descriptor.number;

        if (needShow)
        {
            // For example, levels 5, 10 and 20 qualify, while 15 does not, because 15 % 10 is 5.
            if (curLvl == 5 || curLvl % 10 == 0)
            {
                // Keeps the highest level shown, so replaying that level or an earlier one does
                // not show the window again.
                if (lstShowLvl < curLvl)
                {
                    lstShowLvl = curLvl;
                    Show();
                    this.callback = callback;
                    new ImpressionOpLog("SUBSCRIBE", "SHOW").Save(false, true);
                    return;
                }
            }
        }

        // When nothing is shown, the window is hidden and the callback runs at once; callback is
        // invoked without a null check.
        gameObject.SetActive(false);
        callback();
    }

    public void Confirm()
    {
        new ImpressionOpLog("SUBSCRIBE", "OK").Save(false, true);
        needShow = false;
        callback();
    }

    public override void Close()
    {
        new ImpressionOpLog("SUBSCRIBE", "CANCEL").Save(false, true);
        Broadcaster.Broadcast("PlayOneShot", "btnClick");
        // The callback runs before the hide animation starts.
        callback();
        base.Close();
    }
}
