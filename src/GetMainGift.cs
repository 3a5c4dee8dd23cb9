/*
 * A generic claim window: callers pass one callback that fills the icon slot and info text and
 * another that grants the gift. OnEnable clears the slot and reruns the setup callback each time
 * the window appears, and Close runs the grant callback after closing.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GetMainGift : ShadeWindow
{
    public Transform iconSlot;
    public Text info;
    public GetMainGiftDefaultIcon defaultIcon;

    Action<Transform, Text> setupIconAction;
    Action getGiftAction;

    public GetMainGiftDefaultIcon CreateDefaultIcon()
    {
        return defaultIcon.PoolGetOrCreate<GetMainGiftDefaultIcon>();
    }

    public void Show(Action<Transform, Text> setupIconAction, Action getGiftAction)
    {
        this.setupIconAction = setupIconAction;
        this.getGiftAction = getGiftAction;
        Show();
    }

    protected override void OnEnable()
    {
        foreach (Transform i in iconSlot.OfType<Transform>())
        {
            // Destroy is deferred to the end of the frame, so the children stay in place while the
            // loop runs.
            Destroy(i.gameObject);
        }
        if (setupIconAction != null)
        {
            setupIconAction(iconSlot, info);
        }
        base.OnEnable();
    }

    public override void Close()
    {
        base.Close();
        if (getGiftAction != null)
        {
            getGiftAction();
        }
    }
}
