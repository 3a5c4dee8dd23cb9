/*
 * Inbox row for one message, held in msg, which Start reads once to turn on the single view that
 * matches the message's type and content and to fill in the sender's name and avatar. Accept and
 * Remove are coroutines that call the message service and get a success flag back through a
 * callback. On success, Accept hides the action buttons, and Remove broadcasts the row's vertical
 * position and destroys the row. RemovedMessage then shifts the rows below it up into the freed
 * space.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MessageInMailer : MonoBehaviour
{
    /// <summary>
    /// Must be assigned before Start runs, since the view is chosen only there.
    /// </summary>
    [ReadOnly] public MessageService.InboxMessage msg;

    [SerializeField]
    private GameObject acceptLife;

    [SerializeField]
    private GameObject helpLive;

    [SerializeField]
    private GameObject acceptRoadBlock;

    [SerializeField]
    private GameObject helpRoadBlock;

    [SerializeField]
    private GameObject coinsForInvite;

    [SerializeField]
    private GameObject boostForInvite;

    [SerializeField]
    private Text nickname;

    [SerializeField]
    private Image avatar;

    private void Start()
    {
        // Requests show a help entry: life content gets the life view, any other content the road
        // block view.
        if (msg.type == MessageService.MessageType.REQUEST)
        {
            if (msg.content == MessageService.MessageContent.LIFE)
            {
                helpLive.SetActive(true);
            }
            else
            {
                helpRoadBlock.SetActive(true);
            }
        }
        else if (msg.content == MessageService.MessageContent.LIFE)
        {
            acceptLife.SetActive(true);
        }
        else if (msg.content == MessageService.MessageContent.ROAD_BLOCK)
        {
            acceptRoadBlock.SetActive(true);
        }
        else if (msg.content == MessageService.MessageContent.INVITE_COINS)
        {
            coinsForInvite.SetActive(true);
        }
        else if (msg.content == MessageService.MessageContent.INVITE_PARROT)
        {
            boostForInvite.SetActive(true);
        }

        nickname.text = msg.sender.name;
        // The sprite is assigned inside a callback, so the avatar can appear after Start has
        // returned.
        msg.sender.avatar.SetSpriteSetup((t) => { avatar.sprite = t.MkSprite(); });
    }

    /// <summary>
    /// Hides the first child Button found under each of the six views so the row can no longer be
    /// acted on; a view without a Button is skipped.
    /// </summary>
    void RemoveButton()
    {
        if (acceptLife.GetComponentInChildren<Button>())
        {
            acceptLife.GetComponentInChildren<Button>().gameObject.SetActive(false);
        }

        if (helpLive.GetComponentInChildren<Button>())
        {
            helpLive.GetComponentInChildren<Button>().gameObject.SetActive(false);
        }

        if (acceptRoadBlock.GetComponentInChildren<Button>())
        {
            acceptRoadBlock.GetComponentInChildren<Button>().gameObject.SetActive(false);
        }

        if (helpRoadBlock.GetComponentInChildren<Button>())
        {
            helpRoadBlock.GetComponentInChildren<Button>().gameObject.SetActive(false);
        }

        if (coinsForInvite.GetComponentInChildren<Button>())
        {
            coinsForInvite.GetComponentInChildren<Button>().gameObject.SetActive(false);
        }

        if (boostForInvite.GetComponentInChildren<Button>())
        {
            boostForInvite.GetComponentInChildren<Button>().gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hides the buttons only, without calling the message service.
    /// </summary>
    public void AccepredMessages()
    {
        RemoveButton();
    }

    IEnumerator Accept()
    {
        bool result = false;
        // result stays false unless the service's callback reports true.
        yield return MessageService.AcceptMessages((res) => { result = res; }, msg);
        if (result == true)
        {
            RemoveButton();
        }
        else
        {
            // On failure the buttons remain, so the action can be tried again.
            PlatformDialog.Show("AcceptMessages error", PlatformDialog.Type.SubmitOnly,
                () => { },
                null);
        }
    }

    IEnumerator Remove()
    {
        bool result = false;
        yield return MessageService.DeleteMessages((res) => { result = res; }, true, msg);
        if (result == true)
        {
            // Sends this row's local y together with the parent object before the row is
            // destroyed; sibling rows compare against that y in RemovedMessage.
            Broadcaster.Broadcast("RemovedMessage", transform.localPosition.y, transform.parent.gameObject);
            Destroy(gameObject);
        }
        else
        {
            UIManager.UI<Confirmation>().Message("Error", "DeleteMessages error", null);
        }
    }

    public void RemovedMessage(float y)
    {
        // Only rows below the removed one move, each up by Mailer.heightMail: with rows at y 0,
        // -100 and -200 and a height of 100, removing the row at -100 moves the row at -200 to
        // -100.
        if (transform.localPosition.y < y)
        {
            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y + Mailer.heightMail, transform.localPosition.z);
        }
    }
}
