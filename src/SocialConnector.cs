using System;
using System.Collections;
using System.Collections.Generic;
using Net;

/// <summary>
/// A social network account linked to the profile: connect and disconnect, friends to invite,
/// messages and shares sent through the network. FacebookConnector is the one in the game.
/// </summary>
public abstract class SocialConnector : AbstractConnector
{
    public abstract IEnumerator Connect();

    public abstract IEnumerator Disconnect(Action<bool> cb);

    public abstract IEnumerator Unregister(Action<bool> cb);

    public abstract IEnumerator GetAvailableUsers(Action<InviteConnector.InviteUser[]> cb, string term = "", uint limit = 50);

    public abstract IEnumerator SendInvite(string inviteMessage, List<InviteConnector.InviteUser> users, Action<bool> cb);

    public abstract IEnumerator TransmitMessage(string msg, IEnumerable<MessageService.MsgUser> users, Action<bool> callback);

    public abstract IEnumerator Share(string message, Action<bool> cb);
}
