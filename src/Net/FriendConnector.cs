/*
 * Fetches players near a given map level from the server and, when the server returns too few,
 * adds bots that are the same for a given pair of levels; it also passes invite listing and
 * sending on to the scene's SocialConnector. FetchMapFriends posts a JSON MapRequest, parses the
 * array reply with JsonArrayUtility and loads all avatars in one batch. Its callback is always
 * called once, and gets an empty array on a non-200 status when no bots are added.
 */
using LocalizationEditor;
using Facebook.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
namespace Net
{
	public class FriendConnector : AbstractConnector
	{
		private const string BASE_URL = "https://server.example/friend/";
		private const string FRIENDS_MAP_URL = "https://server.example/friend/map";
		private const string FRIENDS_UPDATE_URL = "https://server.example/friend/update";

		public static IEnumerator FetchMapFriends( uint level, uint count, System.Action<MapFriend[]> callback )
		{
            MapRequest req = new MapRequest();
            req.level = level;
            req.count = count;

            WWW r = new WWW(FRIENDS_MAP_URL, Encoding.UTF8.GetBytes(JsonUtility.ToJson(req)), headers);
			yield return r;

            List<MapFriend> users = new List<MapFriend>();
            if (r.GetStatusCode() == 200)
            {
                var content = JsonArrayUtility.FromJson<FriendResponse>(r.text);
                // Avatars are requested for all entries at once; j pairs each response entry with
                // the avatar at the same position.
                var avatars = AvatarLoader.Fetch(content.Select(i => i.avatar).ToArray(), content.Select(i => i.id).ToArray());
                int j = 0;
                foreach (var i in content)
                {
                    users.Add(new MapFriend
                    {
                        name = i.name,
                        level = i.level,
                        id = i.id,
                        avatar = avatars[j++]
                    });
                }
            }
            // Bots are considered only when fewer than half the requested count came back; e.g.
            // count 10 and 3 users gives a target of 5, so up to 2 bots.
            if (users.Count < count / 2)
            {
                // Seeding with the player's current level before shuffling makes the bot order the
                // same on every call made at that level.
                UnityEngine.Random.seed = (int)UserPrefs.currentLevel;
                var pseudoRandomBots = BotList.bots.Shuffle();
                // Reseeding with both levels makes the level picks below the same each time for
                // this pair of levels.
                UnityEngine.Random.seed = (int)(UserPrefs.currentLevel + level);
                // advance is half the gap between the requested level and the player's level; e.g.
                // level 26 with current level 20 gives 3. Bots are added only when it lies from 1
                // to 9.
                var advance = (int)(level - UserPrefs.currentLevel) / 2;
                if (advance > 0 && advance < 10)
                {
                    // From the first ten shuffled bots, skips advance of them and keeps only
                    // enough to reach half of count.
                    pseudoRandomBots = pseudoRandomBots.Take(10).Skip(advance).Take((int)count / 2 - users.Count).ToList();
                    foreach (var bot in pseudoRandomBots)
                    {
                        MapFriend friend = new MapFriend();
                        friend.name = bot.name;
                        friend.avatar = bot.avatar;
                        do
                        {
                            // Range over floats truncated to uint gives a level from level up to
                            // below level + count; the loop draws again while more than one
                            // existing user already has that level.
                            friend.level = (uint)UnityEngine.Random.Range((float)level, (float)(level + count));
                        } while (users.Where(i => i.level == friend.level).Count() > 1);
                        users.Add(friend);
                    }
                }
                // Seeds from the clock so later Random use in the game is not repeated.
                UnityEngine.Random.seed = (int)DateTime.Now.Ticks;
            }
		    callback(users.ToArray());
		}

		public class MapFriend : GameUser
		{
			public long id;
			public uint level;
		}

        [Serializable]
        public class MapRequest
        {
            public uint level;
            public uint count;
        }

        [Serializable]
        public class FriendResponse
        {
            public long id;
            public string name;
            public string avatar;
            public uint level;
        }
	}

	public class InviteConnector
	{
        public static string inviteMessage
        {
            get
            {
                return LEManager.GetLocString("InviteMsg");
            }
        }
        public class InviteUser : GameUser
        {
            public string id;
        }

        public static IEnumerator GetAvailableUsers(System.Action<InviteUser[]> cb, string term = "", uint limit = 50)
        {
            // Waits for the SocialConnector's own coroutine, so cb is called by that connector.
            yield return GlobalCacheFinder.FindObjectOfType<SocialConnector>().GetAvailableUsers(cb, term, limit);
        }

        public static IEnumerator SendInvite(List<InviteUser> users, System.Action<bool> cb = null)
        {
            yield return GlobalCacheFinder.FindObjectOfType<SocialConnector>().SendInvite(inviteMessage, users, cb);
        }

    }
}
