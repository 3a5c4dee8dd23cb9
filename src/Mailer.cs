using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LocalizationEditor;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The mailbox: a page of the player's messages as MessageInMailer rows (each row accepts or refuses its own
/// message), and a page of friends who can be sent a life.
/// </summary>
public class Mailer : ShadeWindow
{
    const uint LIMIT = 100;

    /// <summary>
    /// Height of a message row; rows stand this far apart and the ones below close the gap of a removed row.
    /// </summary>
    public static float heightMail;

    [SerializeField] GameObject messagesPage;
    [SerializeField] RectTransform messages;
    [SerializeField] MessageInMailer messagePrefab;
    [SerializeField] GameObject friendsPage;
    [SerializeField] RectTransform friends;
    [SerializeField] Toggle friendPrefab;
    [SerializeField] Button send;
    [SerializeField] Text status;

    readonly Dictionary<Toggle, MessageService.MsgUser> recipients = new Dictionary<Toggle, MessageService.MsgUser>();
    Coroutine loading;

    protected override void Awake()
    {
        base.Awake();
        heightMail = messagePrefab.GetComponent<RectTransform>().rect.height;
        Broadcaster.Subscribe(gameObject, nameof(MessageDeleted));
    }

    public override void Show()
    {
        base.Show();
        OpenMessages();
    }

    public void OpenMessages()
    {
        Load(LoadingMessages(), true);
    }

    public void OpenFriends()
    {
        Load(LoadingFriends(), false);
    }

    public void SendLives()
    {
        var chosen = recipients.Where(r => r.Key.isOn).Select(r => r.Value).ToList();
        if (chosen.Count > 0)
            Load(Sending(chosen), false);
    }

    /// <summary>
    /// One load at a time; the window's own show and overflow coroutines keep running.
    /// </summary>
    void Load(IEnumerator routine, bool mail)
    {
        messagesPage.SetActive(mail);
        friendsPage.SetActive(!mail);
        if (loading != null)
            StopCoroutine(loading);
        loading = StartCoroutine(routine);
    }

    IEnumerator LoadingMessages()
    {
        Clear(messages);
        SetStatus("Mailer/loading");
        MessageService.InboxMessage[] list = null;
        yield return MessageService.GetMessages(LIMIT, string.Empty, r => list = r,
            MessageService.MessageType.REQUEST, MessageService.MessageType.GIFT);
        if (list == null)
        {
            SetStatus("Mailer/failed");
            yield break;
        }
        for (int i = 0; i < list.Length; i++)
        {
            var row = Instantiate(messagePrefab, messages, false);
            row.msg = list[i];
            row.transform.localPosition = new Vector3(0, -i * heightMail, 0);
        }
        Layout();
    }

    /// <summary>
    /// A refused row is destroyed at the end of the frame that reports the deletion.
    /// </summary>
    IEnumerator MessageDeleted()
    {
        yield return null;
        if (messagesPage.activeSelf)
            Layout();
    }

    void Layout()
    {
        messages.sizeDelta = new Vector2(messages.sizeDelta.x, messages.childCount * heightMail);
        SetStatus(messages.childCount == 0 ? "Mailer/empty" : null);
    }

    IEnumerator LoadingFriends()
    {
        Clear(friends);
        send.interactable = false;
        SetStatus("Mailer/loading");
        MessageService.MsgUser[] users = null;
        yield return HealthGiftingService.GetAvailableUsers(string.Empty, r => users = r);
        if (users == null)
        {
            SetStatus("Mailer/failed");
            yield break;
        }
        var height = friendPrefab.GetComponent<RectTransform>().rect.height;
        for (int i = 0; i < users.Length; i++)
        {
            var row = Instantiate(friendPrefab, friends, false);
            row.transform.localPosition = new Vector3(0, -i * height, 0);
            row.transform.Find("name").GetComponent<Text>().text = users[i].name;
            var avatar = row.transform.Find("avatar").GetComponent<Image>();
            users[i].avatar.SetSpriteSetup(t => { avatar.sprite = t.MkSprite(); });
            row.isOn = true;
            recipients[row] = users[i];
        }
        friends.sizeDelta = new Vector2(friends.sizeDelta.x, users.Length * height);
        send.interactable = users.Length > 0;
        SetStatus(users.Length == 0 ? "Mailer/noFriends" : null);
    }

    /// <summary>
    /// The list is asked for again afterwards, as the server has it after the gifts.
    /// </summary>
    IEnumerator Sending(List<MessageService.MsgUser> chosen)
    {
        send.interactable = false;
        SetStatus("Mailer/sending");
        yield return HealthGiftingService.SendHealth(chosen);
        yield return LoadingFriends();
    }

    void Clear(Transform content)
    {
        foreach (Transform row in content)
            Destroy(row.gameObject);
        if (content == friends)
            recipients.Clear();
    }

    void SetStatus(string key)
    {
        status.gameObject.SetActive(key != null);
        if (key != null)
            status.text = LEManager.GetLocString(key);
    }
}
