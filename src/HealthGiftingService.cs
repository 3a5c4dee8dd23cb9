/*
 * Wraps MessageService for gifting lives: one coroutine asks for LIFE gift recipients that match a
 * search term and hands them to a callback, and the other sends a LIFE gift to a chosen list of
 * users. Both must be run as coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class HealthGiftingService
{
    public static IEnumerator GetAvailableUsers(string term, Action<MessageService.MsgUser[]> cb)
    {
        // The value 50 is passed straight through as the count argument of GetRecipientsFor, and
        // the callback forwards the array unchanged.
        yield return MessageService.GetRecipientsFor(MessageService.MessageContent.LIFE,
        MessageService.MessageType.GIFT, term, 50, users =>
        {
            cb(users);
        });
    }


    public static IEnumerator SendHealth(List<MessageService.MsgUser> users)
    {
        // The send result goes to an empty callback and is discarded, so this coroutine only
        // signals that SendMessage has finished.
        yield return MessageService.SendMessage(MessageService.MessageContent.LIFE,
                            MessageService.MessageType.GIFT, (res) =>
                            {

                            }, users.ToArray());
    }
}
