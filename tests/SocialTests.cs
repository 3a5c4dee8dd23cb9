/*
 * Drives the social features end to end against the in-process game server: connecting and
 * disconnecting, invites that become gifts, mailbox gifts and refusals, sending lives to ticked
 * friends, avatar fetching, name transliteration, invite search paging and map friends padded with
 * bots. Most tests begin with Returning, which registers a server account and stores its id and
 * password locally before the game starts, so the game loads as that account and lands in the
 * room. Friend registers more accounts with random social ids. The tests add those ids to
 * FB.Friends, FB.Requests or the account's friend list, act through clicks or connector
 * coroutines, and then wait on both server account fields and local prefs.
 */
using System;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GameServer.Server;

namespace Tests
{
    public class SocialTests
    {
        /// <summary>A returning player whose saved account is on the server, landing in the room.</summary>
        static Account Returning(Action<Account> before = null)
        {
            // Fresh comes first so the FB state and prefs set below apply to a clean harness;
            // Setup reads all of them, so it has to come last.
            Harness.Fresh();
            FB.User = null;
            FB.Friends.Clear();
            var me = Harness.Server.Register();
            me.lastLevel = 4;
            // The stored id and remotePassword make the game start as this existing account
            // instead of registering a new one, as the second install in SyncTests also relies on.
            Net.AbstractConnector.id = me.id;
            ExtPlayerPrefs.SetString("remotePassword", me.password);
            // A local lastLevel above 1 sends startup to the room rather than the level (see
            // StartTests); the server copy is given the same value.
            UserPrefs.lastLevel = 4;
            // The hook runs after the account exists and before Setup, so seeded messages or lost
            // lives are already present when the game first loads.
            before?.Invoke(me);
            Example.Game.Setup();
            // The test acts only after the Mailbox object exists, which means the room has loaded.
            Harness.RunUntil(() => GameObject.Find("Mailbox") != null);
            return me;
        }

        static Account Friend(string name)
        {
            var a = Harness.Server.Register();
            // Format "N" gives 32 hex digits with no dashes, so each friend gets a distinct social
            // id.
            a.socialId = Guid.NewGuid().ToString("N");
            a.socialName = name;
            return a;
        }

        /// <summary>
        /// Calls the button's onClick listeners directly instead of sending pointer input, so the
        /// button needs only to exist under that path.
        /// </summary>
        static void Click(string path) => Example.Commands.Find(path).GetComponent<Button>().onClick.Invoke();
        /// <summary>
        /// Returns the empty string when the Count object is missing or its Text is disabled, so an
        /// empty mailbox reads as "".
        /// </summary>
        static string Badge() => GameObject.Find("Canvas/Mailbox/Badge/Count") is GameObject c && c.GetComponent<Text>().enabled ? c.GetComponent<Text>().text : "";
        /// <summary>
        /// Only toggles that have a child named "name" count as friend rows; other toggles in the
        /// scene are skipped.
        /// </summary>
        static Toggle[] Friends() => UnityEngine.Object.FindObjectsOfType<Toggle>().Where(t => t.transform.Find("name") != null).ToArray();
        static string[] Names() => Rows().Select(r => r.transform.Find("Name").GetComponent<Text>().text).ToArray();
        /// <summary>
        /// Rows are sorted top first. Lower rows sit at lower local y: with rows at 0 and
        /// -heightMail, the row at 0 comes first.
        /// </summary>
        static MessageInMailer[] Rows() => UnityEngine.Object.FindObjectsOfType<MessageInMailer>().OrderByDescending(r => r.transform.localPosition.y).ToArray();

        [Fact]
        public void ConnectGivesCrystalsOnceAndDisconnectClearsTheLink()
        {
            var me = Returning();
            FB.User = Guid.NewGuid().ToString("N");
            var friend = Friend("Ann");
            FB.Friends.Add(new FB.Friend { id = friend.socialId, name = "Ann", usesApp = true });
            var map = UnityEngine.Object.FindObjectOfType<UIControllerMap>();
            map.OpenFBConnect();
            // Connecting must link the social id to FB.User, bring the server count to 15 crystals
            // and import the friend who uses the app.
            Harness.RunUntil(() => me.socialId == FB.User && me.crystalCount == 15 && me.friends.Contains(friend.socialId));
            Assert.Equal(15u, UserPrefs.crystals);
            map.OpenDisconnect();
            // Disconnect has to clear three things: the local flag, the server social id (set to
            // "") and the login.
            Harness.RunUntil(() => !UserPrefs.socialConnected && me.socialId == "" && !FB.IsLoggedIn);
            map.OpenFBConnect();
            Harness.RunUntil(() => me.socialId == FB.User);
            // The extra two seconds give a second grant time to arrive. The counts stay at 15 on
            // both sides, so the crystals are given only once per account.
            Host.Run(2);
            Assert.Equal(15, me.crystalCount);
            Assert.Equal(15u, UserPrefs.crystals);
        }

        [Fact]
        public void InviteFromAFriendTurnsIntoTheirGift()
        {
            var me = Returning();
            var inviter = Friend("Bob");
            FB.User = Guid.NewGuid().ToString("N");
            // Only r1 carries the localized invite text; r2 is an ordinary request from the same
            // sender.
            FB.Requests.Add(new FB.Request { id = "r1", from = inviter.socialId, to = FB.User, message = LocalizationEditor.LEManager.GetLocString("InviteMsg") });
            FB.Requests.Add(new FB.Request { id = "r2", from = inviter.socialId, to = FB.User, message = "Could you send me a life?" });
            UnityEngine.Object.FindObjectOfType<UIControllerMap>().OpenFBConnect();
            // The wait ends when both requests are consumed and a message from this player has
            // reached the inviter.
            Harness.RunUntil(() => Harness.Server.MessagesTo(inviter.id).Any(m => m.from == me.id) && FB.Requests.Count == 0);
            // Single shows that exactly one message went out, worth INVITE_COINS, so r2 was
            // consumed without producing a gift.
            Assert.Equal(INVITE_COINS, Harness.Server.MessagesTo(inviter.id).Single().content);
        }

        [Fact]
        public void GiftOfLivesShowsInBadgeAndAddsOneLife()
        {
            var me = Returning(a =>
            {
                // Two deaths before startup take the lives from 5 to 3; the server's healthCount
                // of 3 later shows that the loss was pushed.
                HealthPrefs.death();
                HealthPrefs.death();
                Harness.Server.AddMessage(Friend("Иван Петров").id, a.id, GIFT, LIFE);
                Harness.Server.AddMessage(Friend("Olga").id, a.id, GIFT, LIFE);
            });
            Harness.RunUntil(() => Badge() == "2" && me.healthCount == 3);
            Click("Mailbox");
            // The Cyrillic sender name is expected in Latin letters, and the rows appear in the
            // order the messages were added.
            Harness.RunUntil(() => Names().SequenceEqual(new[] { "Ivan Petrov", "Olga" }));
            Click("Canvas/Mailer/MessagesPage/Content/Message(Clone)/LifeGift/Accept");
            // Accepting one life gift brings the badge from 2 to 1 and the lives from 3 to 4,
            // first locally and then on the server, which keeps one message.
            Harness.RunUntil(() => Badge() == "1");
            Assert.Equal(4u, HealthPrefs.count);
            Harness.RunUntil(() => me.healthCount == 4);
            Assert.Single(Harness.Server.MessagesTo(me.id));
        }

        [Fact]
        public void AcceptedRoadBlockGiftLeavesTheMailbox()
        {
            var me = Returning(a => Harness.Server.AddMessage(Friend("Ann").id, a.id, GIFT, (int)MessageService.MessageContent.ROAD_BLOCK));
            Click("Mailbox");
            Harness.RunUntil(() => Names().SequenceEqual(new[] { "Ann" }));
            Click("Canvas/Mailer/MessagesPage/Content/Message(Clone)/RoadBlockGift/Accept");
            // An accepted road block gift removes the message from the server, and the badge goes
            // back to "".
            Harness.RunUntil(() => Harness.Server.MessagesTo(me.id).Count == 0 && Badge() == "");
        }

        [Fact]
        public void RefusedMessageGoesAndTheRowsBelowMoveUp()
        {
            var me = Returning();
            foreach (var name in new[] { "A", "B", "C" }) Harness.Server.AddMessage(Friend(name).id, me.id, GIFT, LIFE);
            Click("Mailbox");
            Harness.RunUntil(() => Names().SequenceEqual(new[] { "A", "B", "C" }));
            var rows = Rows();
            // Refuses the middle row, B.
            rows[1].transform.Find("Refuse").GetComponent<Button>().onClick.Invoke();
            Harness.RunUntil(() => Rows().Length == 2);
            // C moves up into B's slot: the remaining rows sit at 0 and -heightMail. The server
            // keeps 2 messages, and no life is added, so the count stays at 5.
            Assert.Equal(new[] { 0f, -Mailer.heightMail }, Rows().Select(r => r.transform.localPosition.y));
            Assert.Equal(new[] { "A", "C" }, Names());
            Assert.Equal(2, Harness.Server.MessagesTo(me.id).Count);
            Assert.Equal(5u, HealthPrefs.count);
        }

        [Fact]
        public void FriendsPageSendsLivesToTheTickedFriends()
        {
            var me = Returning();
            Account ann = Friend("Ann"), bob = Friend("Bob");
            // The friendship is set only on the server account; the friends page has to fetch it.
            me.friends.AddRange(new[] { ann.socialId, bob.socialId });
            Click("Mailbox");
            Click("Canvas/Mailer/Friends");
            Harness.RunUntil(() => Friends().Length == 2);
            // Both rows start ticked; unticking Bob leaves Ann as the only recipient.
            Friends().First(t => t.transform.Find("name").GetComponent<Text>().text == "Bob").isOn = false;
            Click("Canvas/Mailer/FriendsPage/SendLives");
            Harness.RunUntil(() => Harness.Server.MessagesTo(ann.id).Count == 1);
            // The extra second gives a wrong send to Bob time to arrive before the assertion that
            // none did.
            Host.Run(1);
            Assert.Empty(Harness.Server.MessagesTo(bob.id));
            Assert.Equal((GIFT, LIFE), Harness.Server.MessagesTo(ann.id).Select(m => (m.type, m.content)).Single());
        }

        [Fact]
        public void AvatarDownloadsOrStaysTheDefault()
        {
            Harness.Fresh();
            var picture = System.IO.File.ReadAllBytes(System.IO.Path.Combine(Resources.Root, "avatars/0.png"));
            picture[19] = 32;
            // A random file name, so the cached texture checked at the end can only come from this
            // test's fetch.
            var served = "https://cdn.example/" + Guid.NewGuid().ToString("N") + ".png";
            // Serves a copy of the default avatar with one byte changed. The URL ending in
            // none.png has no file on the server.
            Harness.Server.SetFile(new Uri(served).AbsolutePath, picture);
            Texture2D got = null, missing = null, local = null;
            AvatarLoader.Fetch("https://cdn.example/none.png", 8).SetSpriteSetup(t => missing = t);
            AvatarLoader.Fetch(served, 7).SetSpriteSetup(t => got = t);
            // The callback runs at once with a placeholder named "1", before any download; the
            // loop below then watches got.width on that texture.
            Assert.Equal("1", got.name);
            AvatarLoader.Fetch(AvatarLoader.LOCAL_PREFIX + "4", 9).SetSpriteSetup(t => local = t);
            // The queue fetches one at a time, the missing one first; frames run in real time, as the downloads do.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (got.width != 32 && clock.Elapsed.TotalSeconds < 20)
            {
                Host.Frame();
                System.Threading.Thread.Sleep(5);
            }
            Assert.Equal(32, got.width);
            // The failed download leaves the placeholder named "2", and the local-prefix fetch
            // resolves to "4" without a download.
            Assert.Equal("2", missing.name);
            Assert.Equal("4", local.name);
            Texture2D again = null;
            AvatarLoader.Fetch(served, 3).SetSpriteSetup(t => again = t);
            // A second fetch of the same URL returns the very same Texture2D object, so the
            // texture is not downloaded again.
            Assert.Same(got, again);
        }

        [Fact]
        public void NamesOutsideTheFontAreTransliterated()
        {
            var user = new GameUser();
            foreach (var lang in new[] { "kr", "en" })
            {
                Harness.Fresh();
                // The name result depends on the loaded set, so each pass restarts the game and
                // waits for a LoaderCmap object before setting the name.
                LocalizationEditor.LEManager.CurrentLocSet = lang;
                Example.Game.Setup();
                Harness.RunUntil(() => UnityEngine.Object.FindObjectOfType<LoaderCmap>() != null);
                user.name = "김민수";
                // With kr the Hangul name is kept; with en it becomes "GimMinSu".
                Assert.Equal(lang == "kr" ? "김민수" : "GimMinSu", user.name);
            }
            // The en set is still current after the loop. The accent is dropped only when another
            // part of the name needs transliteration: "José" alone stays as it is.
            user.name = "José Иванов";
            Assert.Equal("Jose Ivanov", user.name);
            user.name = "José";
            Assert.Equal("José", user.name);
        }

        [Fact]
        public void InviteSearchIgnoresCaseAndAFailedLaterPageEndsTheList()
        {
            Returning();
            FB.User = Guid.NewGuid().ToString("N");
            // 501 friends is one more than a page of 500, so the search needs a second page. "AN"
            // matches only "Ann", ignoring case, since "Friend n" has no "an".
            for (int i = 0; i < 501; i++) FB.Friends.Add(new FB.Friend { id = "f" + i, name = i == 0 ? "Ann" : "Friend " + i });
            var map = UnityEngine.Object.FindObjectOfType<UIControllerMap>();
            map.OpenFBConnect();
            Harness.RunUntil(() => UserPrefs.socialConnected);
            Net.InviteConnector.InviteUser[] got = null;
            map.StartCoroutine(Net.InviteConnector.GetAvailableUsers(r => got = r, "AN"));
            // The first page of 500 is in; the session ends before the second.
            FB.LogOut();
            Harness.RunUntil(() => got != null);
            // Although the second page fails, the callback still delivers the single match from
            // the first page instead of nothing.
            Assert.Equal("Ann", got.Single().name);
        }

        [Fact]
        public void MapFriendsAreFilledWithBots()
        {
            var me = Returning();
            var ann = Friend("Ann");
            // The only real friend is at level 15.
            ann.lastLevel = 15;
            me.friends.Add(ann.socialId);
            UserPrefs.currentLevel = 10;
            Net.FriendConnector.MapFriend[] got = null;
            // The test expects three entries, all with levels 14 to 19 (six levels starting at
            // 14): the real friend first, then two bots from BotList.
            UnityEngine.Object.FindObjectOfType<UIControllerMap>().StartCoroutine(Net.FriendConnector.FetchMapFriends(14, 6, r => got = r));
            Harness.RunUntil(() => got != null);
            Assert.Equal("Ann", got[0].name);
            Assert.Equal(3, got.Length);
            Assert.All(got.Skip(1), b => Assert.Contains(b.name, BotList.bots.Select(x => x.name)));
            Assert.All(got, f => Assert.InRange(f.level, 14u, 19u));
        }
    }
}
