/*
 * Exchanges in-game messages (life and road-block requests and gifts, and invite rewards) with the
 * game server through coroutines that POST JSON with AbstractConnector.headers. Server replies
 * arrive as the *Transfer types and are turned into MsgUser and InboxMessage objects, with
 * transliterated names and avatar suppliers fetched in one batch. AcceptMessages builds on
 * SendMessage and DeleteMessages: gifts are credited locally and then deleted on the server, and
 * requests are answered with a gift back and then deleted. Every method reports through a
 * callback, and some return on an HTTP error without calling it.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnidecodeSharpFork;
using LocalizationEditor;
using Facebook.Unity;
using Net;

using Object = UnityEngine.Object;
using System.Text;

public static class MessageService
{
    public enum MessageContent
    {
        LIFE,
        ROAD_BLOCK,
        INVITE_COINS,
        INVITE_PARROT,
    }

    public enum MessageType
    {
        REQUEST,
        GIFT,
    }

    /// <summary>
    /// JSON body for the recipients query; JsonUtility writes the enums as their integer values.
    /// </summary>
    [Serializable]
    public class RecipientRequest
    {
        public MessageContent content;
        public MessageType type;
        public string term;
        public int limit;
    }

    [Serializable]
    public class MsgUserTransfer
    {
        public long id;
        public string name;
        public string avatar;
        public string socialId;
        public bool sent;
        public string network;
    }

    /// <summary>
    /// Client-side user that keeps both the avatar URL and the loaded avatar supplier.
    /// </summary>
    [Serializable]
    public class MsgUser : GameUser
    {
        public long id;
        public string socialId;
        public string network;
        public string avatarUrl;
    }

    [Serializable]
    public class SendMessageTransfer
    {
        public long[] recipientIds;
        public MessageType type;
        public MessageContent content;
    }

    [Serializable]
    public class InboxMessageTransfer
    {
        public long id;
        public MsgUserTransfer sender;
        public MessageType type;
        public MessageContent content;
    }

    [Serializable]
    public class InboxMessage
    {
        public long id;
        public MessageType type;
        public MessageContent content;
        public MsgUser sender;
    }

    [Serializable]
    public class ListRequest
    {
        public string term;
        public int page;
        public uint limit;
        public MessageType[] types;
    }

    [Serializable]
    public class AppRequestResponse
    {
        public AppRequest[] data;
    }

    [Serializable]
    public class AppRequest
    {
        public string message;
        public string id;
    }

	/// <summary>
	/// All endpoints share the base path; the delete route takes REJECT or ACCEPT appended to it.
	/// </summary>
	const string BASE_URL = "https://api.gameserver.example/message/";
	const string RECIPIENT_URL = "https://api.gameserver.example/message/recipientsFor"; 
	const string SEND_MESSAGE_URL = "https://api.gameserver.example/message/create"; 
	const string MESSAGE_LIST_URL = "https://api.gameserver.example/message/list";
    const string MESSAGE_COUNT_URL = "https://api.gameserver.example/message/count";
    const string DELETE_MESSAGE_URL = "https://api.gameserver.example/message/deleteWithReason/";
    const string GIFT_FOR_INVITE_URL = "https://api.gameserver.example/message/giftForInvite";
    const string CHECK_LIMIT_URL = "https://api.gameserver.example/message/checkLimit";
    
    /// <summary>
    /// Posts the social ids as a JSON array; the callback gets true only on HTTP 200.
    /// </summary>
    public static IEnumerator SendGiftsForInvites(string[] fbIds, Action<bool> callback)
    {
        WWW w = new WWW(GIFT_FOR_INVITE_URL, Encoding.UTF8.GetBytes(fbIds.ToJson()), AbstractConnector.headers);
        yield return w;
        callback(w.GetStatusCode() == 200);
    }

	public static IEnumerator GetRecipientsFor(MessageContent content, MessageType type, string term, int limit, Action<MsgUser[]> callback)
	{
		RecipientRequest r = new RecipientRequest();
		r.content=content;
		r.type=type;
        r.limit = limit;
        r.term = term;

		WWW w = new WWW(RECIPIENT_URL, Encoding.UTF8.GetBytes(JsonUtility.ToJson(r)), AbstractConnector.headers);
		yield return w;

		// On any other status the callback is never called, so a caller waiting on it keeps
		// waiting.
		if(w.GetStatusCode() != 200) yield break;

		MsgUserTransfer[] transfers = w.text.FromJson<MsgUserTransfer>();
		MsgUser[] recipients = new MsgUser[transfers.Length];

		// One batched fetch over parallel arrays of avatar URLs and user ids; the result lines up
		// by index with transfers.
		AvatarLoader.AvatarSupplier[] avartars = AvatarLoader.Fetch(transfers.Select(i => i.avatar).ToArray(),
		transfers.Select(i => i.id).ToArray());

        for (int i = 0; i < transfers.Length; i++)
        {
        	recipients[i] = FromTransfer(transfers[i], avartars[i]);
        }

        callback(recipients);
	}

	/// <summary>
	/// Copies the wire fields and transliterates the display name; the supplier argument comes from
	/// AvatarLoader.Fetch.
	/// </summary>
	public static MsgUser FromTransfer(MsgUserTransfer transfer, AvatarLoader.AvatarSupplier avatar)
	{
		return new MsgUser() 
		{ 
			id = transfer.id, 
			socialId = transfer.socialId, 
			network = transfer.network,
			name = transfer.name.CheckAndTransliteration(),
			avatarUrl = transfer.avatar,
			avatar = avatar
		};
	}

	/// <summary>
	/// When the player is socially connected, the message goes out through the social network first
	/// and only then to the server. A failure at either step reports false and stops there.
	/// </summary>
	public static IEnumerator SendMessage(MessageContent content, MessageType type, Action<bool> callback, params MsgUser[] recipients)
	{
		SendMessageTransfer r = new SendMessageTransfer();
		r.content=content;
		r.type=type;
		r.recipientIds = recipients.Select(i => i.id).ToArray();
		string json = JsonUtility.ToJson(r);
		if(UserPrefs.socialConnected)
		{
			// GIFT with LIFE uses LifeMsg, any other GIFT uses RoadBlockMsg, REQUEST with LIFE
			// uses NeedLifeMsg, and any other REQUEST uses NeedRoadBlockMsg. This means invite
			// content gets the road-block texts.
			string msg = type == MessageType.GIFT ? content == MessageContent.LIFE ? LEManager.GetLocString("LifeMsg") :
			LEManager.GetLocString("RoadBlockMsg") : content == MessageContent.LIFE ? LEManager.GetLocString("NeedLifeMsg") : LEManager.GetLocString("NeedRoadBlockMsg");
			bool result = false;
			yield return GlobalCacheFinder.FindObjectOfType<SocialConnector>().TransmitMessage(msg, recipients, res => result = res);
			if (!result)
			{
				callback(false);
				yield break;
			}
		}
		WWW w = new WWW(SEND_MESSAGE_URL, Encoding.UTF8.GetBytes(json), AbstractConnector.headers);
		yield return w;

		if(w.GetStatusCode() != 200) 
		{
			callback(false);
			yield break;
		}
		
		// Logged as outgoing (false), marked as a gift or not, with the number of recipients.
		new OpLogConnector.MessageOpLog(content.ToString(), false, type == MessageType.GIFT, r.recipientIds.Length).Save();

		callback(true);
	}

	/// <summary>
	/// Returns the inbox filtered by the given types and term. On a non-200 status the callback is
	/// not called.
	/// </summary>
	public static IEnumerator GetMessages(uint limit, string term, Action<InboxMessage[]> callback, params MessageType[] types)
	{
		ListRequest r = new ListRequest();
		r.types=types;
        r.limit = limit;
		r.term=term;

		WWW w = new WWW(MESSAGE_LIST_URL, Encoding.UTF8.GetBytes(JsonUtility.ToJson(r)), AbstractConnector.headers);
		yield return w;

		if(w.GetStatusCode() != 200) yield break;

		InboxMessageTransfer[] transfers = w.text.FromJson<InboxMessageTransfer>();
        InboxMessage[] msgs = new InboxMessage[transfers.Length];

        // Avatars are fetched by sender, so transfers with a null sender would fail here.
        AvatarLoader.AvatarSupplier[] avartars = AvatarLoader.Fetch(transfers.Select(i => i.sender.avatar).ToArray(),
		transfers.Select(i => i.sender.id).ToArray());

        for (int i = 0; i < transfers.Length; i++)
        {
        	InboxMessageTransfer t = transfers[i];
        	InboxMessage msg = new InboxMessage();
        	msg.content=t.content;
        	msg.id=t.id;
        	msg.type=t.type;
        	MsgUser user = new MsgUser();
        	user.id = t.sender.id;
        	user.name = t.sender.name.CheckAndTransliteration();
        	user.socialId = t.sender.socialId;
        	user.network = t.sender.network;
            user.avatarUrl = t.sender.avatar;
        	user.avatar = avartars[i];
        	msg.sender=user;
        	msgs[i]=msg;
        }
        
        callback(msgs);
	}

	public static IEnumerator DeleteMessages(Action<bool> callback, bool rejected, params InboxMessage[] msgs)
	{
		long[] ids = msgs.Select(i => i.id).ToArray();
		// The message ids travel as a JSON array body. The route suffix records whether they were
		// rejected or accepted.
		WWW w = new WWW(DELETE_MESSAGE_URL + (rejected ? "REJECT" : "ACCEPT"), Encoding.UTF8.GetBytes(ids.ToJson()), AbstractConnector.headers);
		yield return w;

		if(w.GetStatusCode() != 200) 
		{
			callback(false);
			yield break;
		}

		// Sends the "MessageDeleted" broadcast only after the server confirms, so listeners can
		// refresh the inbox.
		Broadcaster.Broadcast("MessageDeleted");
        callback(true);
	}

    public static IEnumerator GetCount(Action<long> callback)
    {
        // A one-byte body makes WWW send a POST instead of a GET.
        WWW w = new WWW(MESSAGE_COUNT_URL, new byte[1], AbstractConnector.headers);
        yield return w;
        long cnt = 0;
        if (w.GetStatusCode() == 200)
        {
            // long.Parse throws if the reply body is not a whole number. Any non-200 status yields
            // 0.
            cnt = long.Parse(w.text);
        }
        callback(cnt);
    }
	
	/// <summary>
	/// Handles each content group in turn: life, invite coins, parrot and road-block gifts, then
	/// life and road-block requests. The first failed server call reports false and skips every
	/// later group, but credits already given stay. The LINQ queries are lazy, so msgs is filtered
	/// again on each use.
	/// </summary>
	public static IEnumerator AcceptMessages(Action<bool> callback, params InboxMessage[] msgs)
	{
		var gifts = msgs.Where(i => i.type == MessageType.GIFT);
		if(gifts.Any())
		{
			var healthGifts = gifts.Where(i => i.content == MessageContent.LIFE);
			if(healthGifts.Any())
			{
				// The bound is the smaller of the gift count and maxLives minus count, and it is
				// checked before each increment. Every life gift is deleted afterwards, even one
				// that gave no life.
				for (int i = 0; i < Math.Min(healthGifts.Count(), HealthPrefs.maxLives - HealthPrefs.count); i++)
	            {
	            	HealthPrefs.IncCount();
	            }
				bool result = false;
				yield return DeleteMessages(res => result = res, false, healthGifts.ToArray());
				if(!result)
				{
					callback(false);
					yield break;
				}
				new OpLogConnector.MessageOpLog(MessageContent.LIFE.ToString(), true, true, healthGifts.Count()).Save();
			}

			var coinsGifts = gifts.Where(i => i.content == MessageContent.INVITE_COINS);
			if(coinsGifts.Any())
			{
            	// Each invite-coins gift is worth 5 crystals; for example, 3 gifts add 15.
            	UserPrefs.IncCrystals((uint)(coinsGifts.Count() * 5), "FB_INVITE", "", coinsGifts.Count());
				bool result = false;
				yield return DeleteMessages(res => result = res, false, coinsGifts.ToArray());
				if(!result)
				{
					callback(false);
					yield break;
				}
				new OpLogConnector.MessageOpLog(MessageContent.INVITE_COINS.ToString(), true, true, coinsGifts.Count()).Save();
			}

			var parrotGifts = gifts.Where(i => i.content == MessageContent.INVITE_PARROT);
			if(parrotGifts.Any())
			{
				// Adds one BIRD boost per parrot gift, with "MESSAGE" as its source.
				for (int i = 0; i < parrotGifts.Count(); i++)
				{
            		new BoostPrefs(Boosts.BoostType.BIRD).IncCount("MESSAGE");
				}
				bool result = false;
				yield return DeleteMessages(res => result = res, false, parrotGifts.ToArray());
				if(!result)
				{
					callback(false);
					yield break;
				}
				new OpLogConnector.MessageOpLog(MessageContent.INVITE_PARROT.ToString(), true, true, parrotGifts.Count()).Save();
			}

			// Nothing in the game holds road blocks, so an accepted one is only taken off the server.
			var roadblockGifts = gifts.Where(i => i.content == MessageContent.ROAD_BLOCK);
			if(roadblockGifts.Any())
			{
				bool result = false;
				yield return DeleteMessages(res => result = res, false, roadblockGifts.ToArray());
				if(!result)
				{
					callback(false);
					yield break;
				}
				new OpLogConnector.MessageOpLog(MessageContent.ROAD_BLOCK.ToString(), true, true, roadblockGifts.Count()).Save();
			}
		}

		// A request is answered by gifting the same content back to its senders, and only after
		// that gift succeeds is the request deleted.
		var requests = msgs.Where(i => i.type == MessageType.REQUEST);
		if(requests.Any())
		{
			var healthRequests = requests.Where(i => i.content == MessageContent.LIFE);
			if(healthRequests.Any())
			{
				bool result = false;
				yield return SendMessage(MessageContent.LIFE, MessageType.GIFT, res => result = res, healthRequests.Select(i => i.sender).ToArray());
				if(!result)
				{
					callback(false);
					yield break;
				}
				new OpLogConnector.MessageOpLog(MessageContent.LIFE.ToString(), false, true, healthRequests.Count()).Save();
				// The result flag is reused here, and a successful send left it true.
				// DeleteMessages sets it again once the server answers.
				yield return DeleteMessages(res => result = res, false, healthRequests.ToArray());
				
				if(!result)
				{
					callback(false);
					yield break;
				}
				new OpLogConnector.MessageOpLog(MessageContent.LIFE.ToString(), true, false, healthRequests.Count()).Save();
			}

			var roadblockRequests = requests.Where(i => i.content == MessageContent.ROAD_BLOCK);
			if(roadblockRequests.Any())
			{
				bool result = false;
				yield return SendMessage(MessageContent.ROAD_BLOCK, MessageType.GIFT, res => result = res, roadblockRequests.Select(i => i.sender).ToArray());
				if(!result)
				{
					callback(false);
					yield break;
				}
				new OpLogConnector.MessageOpLog(MessageContent.ROAD_BLOCK.ToString(), false, true, roadblockRequests.Count()).Save();
				yield return DeleteMessages(res => result = res, false, roadblockRequests.ToArray());
				if(!result)
				{
					callback(false);
					yield break;
				}
				new OpLogConnector.MessageOpLog(MessageContent.ROAD_BLOCK.ToString(), true, false, roadblockRequests.Count()).Save();
			}
		}
		callback(true);		
	}
}
