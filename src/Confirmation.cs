using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A message (Ok only) or a yes/no question. Texts come already localised. The callback runs once, after the
/// window starts hiding: true for Ok, false for Cancel, Back, or when another message replaces this one.
/// </summary>
public class Confirmation : ShadeWindow
{
    [SerializeField]
    private Text title;

    [SerializeField]
    private Text message;

    [SerializeField]
    private GameObject cancel;

    private Action<bool> callback;

    public static void ShowMessage(string text, string title = "")
    {
        UIManager.UI<Confirmation>().Message(title, text);
    }

    public static void ShowConfirm(string title, string message, Action<bool> callback)
    {
        UIManager.UI<Confirmation>().Open(title, message, true, callback);
    }

    public void Message(string title, string text, Action callback = null)
    {
        Open(title, text, false, callback == null ? (Action<bool>)null : res => callback());
    }

    private void Open(string title, string text, bool ask, Action<bool> callback)
    {
        Answer(false);
        this.callback = callback;
        this.title.text = title;
        this.title.gameObject.SetActive(!string.IsNullOrEmpty(title));
        message.text = text;
        cancel.SetActive(ask);
        Show();
    }

    public void Ok()
    {
        base.Close();
        Answer(true);
    }

    public override void Close()
    {
        base.Close();
        Answer(false);
    }

    private void Answer(bool res)
    {
        var cb = callback;
        callback = null;
        cb?.Invoke(res);
    }
}
