/*
 * Keeps the player's account in step with the backend profile service. One long-running coroutine
 * drives registration, social link and unlink, unregistering and e-mail login. The public
 * SocialConnect, SocialDisconnect, Unregister and EmailLogin methods only set request fields. Sync
 * picks these up in a fixed order while connected, runs the matching process and clears the field,
 * which ends the caller's wait. Otherwise Sync fetches the current profile and registers a new
 * account on 401 or a missing id. It then either pushes local edits when UserPrefs.modified is
 * set, or copies the server profile into the local preference stores through SyncPrefs.
 */
using UnityEngine.SceneManagement;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using System.Linq;

using LocalizationEditor;
using UnityEngine.Advertisements;
using System.Security.Cryptography;

namespace Net 
{
    /// <summary>
    /// Get user profile, register it each time by client request. Firstly register a new user in case if server has no saved user profile
    /// (new installment or data cleanup). Send 2 sync request: check user profile and synchronization of user profile
    /// this class also resolve that is user registered with fb account or not 
    /// </summary>
    public class ProfileConnector : AbstractConnector
    {
        /// <summary>
        /// Keys for the social and profile update stamps, stored as decimal strings in
        /// ExtPlayerPrefs.
        /// </summary>
        const string FACEBOOK_UPDATED_KEY = "facebook.updated";
        const string LAST_SYNC_TIME_KEY = "lastSync";


        /// <summary>
        /// Request flags set by the public methods and cleared by Sync after the matching process
        /// runs, so UI coroutines can wait on the work without doing it themselves.
        /// </summary>
        private bool needSocialConnect = false;
        private bool needSocialDisconnect = false;
        private bool needUnregister = false;

        /// <summary>
        /// Set after a successful register or profile fetch and cleared by Reset; connected also
        /// needs a positive id and a reachable network.
        /// </summary>
        private static bool _connected = false;

        public static bool connected
        {
            get
            {
                return id > 0 && _connected && Application.internetReachability != NetworkReachability.NotReachable;
            }
        }

        const string BASE_URL = "https://game-backend.example/profile/";

        const string CURRENT_URL = BASE_URL + "currentWithout401";

        const string REGISTER_URL = BASE_URL + "register";

        const string UNREGISTER_URL = BASE_URL + "unregister";

        const string UPDATE_URL = BASE_URL + "update2";

        const string CHECK_EMAIL_URL = BASE_URL + "checkEmail";

        const string EMAIL_LOGIN_URL = BASE_URL + "emailLogin";

        [Serializable]
        public class ProfileRequest
        {
            public string name;
            public string password;
            public string email;
            public string avatar;
        }

        /// <summary>
        /// Server profile snapshot. Time fields are Unix milliseconds, which SyncPrefs converts
        /// through UnixTimeHelper.FromUnixMillis.
        /// </summary>
        [Serializable]
        public class ProfileResponse : ProfileRequest
        {
            public long id;

            public long updated;

            public string socialId;
            public string socialName;
            public string socialAvatar;
            public long socialUpdated;

            public bool isFirstConnect;
            public uint crystalCount;
            public uint coinCount;
            public uint healthCount;
            public long healthRecovery;
            
            public bool depositor;
            public long lastSpin;

            public int offerLvl;
            public long offerActivation;
            public long offerTill;
            public string offerName;

            public int dailyNumber;
            public long dailyClaim;

            public int eventState;
            public int eventNumber;
            public int eventLvl;
            public long eventExpires;

            public int maxLives;
            public long infiniteLives;

            public string testGroup;

            public bool push;

            public int lastLevel;
            public int lastMainGiftLvl;

            public FurniturePrefs[] furniture;

            public DressPrefs[] dresses;

            public CatPrefs[] cats;

            public BoostTransfer[] boosts;
        }

            /// <summary>
            /// One entry per boost: num is cast to Boosts.BoostType, and infinite is a
            /// Unix-millisecond time.
            /// </summary>
            [Serializable]
            public class BoostTransfer
            {
                public uint num;
                public uint count;
                public long infinite;
            }

        private static long updated
        {
            get
            {
                // The default "0" means an install that has never synced reads 0.
                return long.Parse(ExtPlayerPrefs.GetString(LAST_SYNC_TIME_KEY, "0"));
            }
            set
            {
                ExtPlayerPrefs.SetString(LAST_SYNC_TIME_KEY, value + string.Empty, true);
            }
        }

        private static long facebookUpdated
        {
            get
            {
                return long.Parse(ExtPlayerPrefs.GetString(FACEBOOK_UPDATED_KEY, "0"));
            }
            set
            {
                ExtPlayerPrefs.SetString(FACEBOOK_UPDATED_KEY, value + string.Empty, true);
            }
        }

        private SocialConnector socialConnector;

        /// <summary>
        /// Finds the SocialConnector that carries out the actual link, unlink and social unregister
        /// calls.
        /// </summary>
        private void Awake()
        {
            socialConnector = GlobalCacheFinder.FindObjectOfType<SocialConnector>();
        }

        protected override IEnumerator Sync()
        {
            while (true)
            {
                // Wakes when outside the level scene with the op log allowing a profile sync, when
                // any request is pending, or when the connection is lost.
                yield return new WaitUntil(() =>
                    (!SceneManager.GetActiveScene().name.Equals("level") 
                    && OpLogConnector.CanSync(OpLogConnector.ModGroup.PROFILE))
                    || needSocialConnect || needSocialDisconnect || needUnregister || !connected || !string.IsNullOrEmpty(emailLogin));

                // Only one pending request is handled per pass, in the order unregister, connect,
                // disconnect, e-mail login, and only while connected. Without a connection the
                // flags stay set and the profile check below runs first.
                if (needUnregister && connected)
                {
                    var res = false;
                    // The social unregister must succeed before the server account is dropped and
                    // local data wiped. Either way the flag is cleared afterwards, so a failed
                    // request is not retried.
                    yield return socialConnector.Unregister(r => res = r);
                    if (res)
                    {
                        yield return new WWW(UNREGISTER_URL, new byte[1], headers);
                        Reset();
                        Reload();
                    }
                    needUnregister = false;
                    continue;
                }
                else if (needSocialConnect && connected)
                {
                    yield return SocialConnectProcess();
                    needSocialConnect = false;
                    continue;
                }
                else if (needSocialDisconnect && connected)
                {
                    yield return SocialDisconnectProcess();
                    needSocialDisconnect = false;
                    continue;
                }
                else if (!string.IsNullOrEmpty(emailLogin) && connected)
                {
                    yield return EmailLoginProcess();
                    emailLogin = null;
                    continue;
                }

                yield return new WaitUntil(() => 
                    !connected || OpLogConnector.CanSync(OpLogConnector.ModGroup.PROFILE) 
                    || (connected && (needSocialConnect || needSocialDisconnect || !string.IsNullOrEmpty(emailLogin))) || needUnregister);

                // A request that arrives during the wait is dealt with before any profile sync,
                // once connected.
                if (connected && (needSocialConnect || needSocialDisconnect || !string.IsNullOrEmpty(emailLogin) || needUnregister)) continue;

                var status = 0;
                WWW request = null;

                // Op-log position taken before contacting the server, or 0 when a profile sync is
                // not allowed. If the log moves past it during the request (say 5 becomes 6), the
                // response is treated as stale and the loop waits 10 s and starts over.
                var lastModifyingRecord = (OpLogConnector.CanSync(OpLogConnector.ModGroup.PROFILE)) ? OpLogConnector.getLastModifyingRecord(OpLogConnector.ModGroup.PROFILE) : 0;

                if (UserPrefs.id > 0)
                {
                    yield return new WaitWhile(() => (Application.internetReachability == NetworkReachability.NotReachable));

                    request = new WWW(CURRENT_URL, new byte[1], headers);
                    yield return request;
                    status = request.GetStatusCode();
                    if (status == 200)
                    {
                        // A body of null means the server holds no session; it is treated like a
                        // 401, so a fresh account gets registered.
                        if (request.text == "null")
                        {
                            status = 401;
                            lastModifyingRecord = 0;
                        }
                        else
                        {
                            _connected = true;
                            if (lastModifyingRecord < OpLogConnector.getLastModifyingRecord(OpLogConnector.ModGroup.PROFILE))
                            {
                                yield return new WaitForSeconds(10f);
                                continue;
                            }
                        }
                    }
                }
                else
                {
                    lastModifyingRecord = 0;
                    status = 401;
                }

                if (status == 401)
                {
                    yield return Register();
                }
                else if (status == 200)
                {
                    var resp = JsonUtility.FromJson<ProfileResponse>(request.text);
                    // Social fields are copied only when the server's social stamp is newer than
                    // the stored one.
                    if (facebookUpdated < resp.socialUpdated)
                    {
                        SyncSocial(resp);
                    }
                    // Local edits win: they are pushed first and server values are not applied.
                    // After a failed push the loop pauses 60 s before trying again.
                    if (UserPrefs.modified)
                    {
                        yield return SyncProfile();
                        if (UserPrefs.modified) yield return new WaitForSeconds(60f);

                    }
                    else
                    {
                        // Server values are applied only when no local edit is pending, and then
                        // the loop idles until a newer profile record, a local edit, a request, a
                        // lost connection or the level scene.
                        SyncPrefs(resp);
                        // Waits until something needs attention, a newer local profile change is
                        // logged, or a local edit (name, e-mail, password, avatar) waits to be pushed.
                        yield return new WaitUntil(() => 
                            !(connected && !needSocialConnect && !needSocialDisconnect && !needUnregister && string.IsNullOrEmpty(emailLogin) && !SceneManager.GetActiveScene().name.Equals("level"))
                            || lastModifyingRecord < OpLogConnector.getLastModifyingRecord(OpLogConnector.ModGroup.PROFILE) || UserPrefs.modified);
                    }
                }
                else
                {
                    yield return new WaitForSeconds(CONNECTION_CHECK_PERIOD);
                }
            }
        }

        /// <summary>
        /// Any existing account is wiped and the scene reloaded before registering. Status 200–209
        /// counts as success: 201/10*10 is 200, but 210 stays 210. Setting modified makes the next
        /// pass push the local name, e-mail and avatar with the new password.
        /// </summary>
        public static IEnumerator Register()
        {
            if (id != 0)
            {
                Reset();
                Reload();
            }

            var request = new WWW(REGISTER_URL, new byte[1]);
            yield return request;
            if (request.GetStatusCode() / 10 * 10 == 200)
            {
                var resp = JsonUtility.FromJson<ProfileResponse>(request.text);
                id = resp.id;
                password = resp.password;
                UserPrefs.password = resp.password;
                UserPrefs.modified = true;
                _connected = true;
            }
        }

        /// <summary>
        /// Deletes every ExtPlayerPrefs key, including both sync stamps, so the next fetch
        /// reapplies everything; listeners learn of it through the ProfileReset broadcast.
        /// </summary>
        public static void Reset()
        {
            ExtPlayerPrefs.DeleteAll();
            _connected = false;
            Broadcaster.Broadcast("ProfileReset");
        }

        /// <summary>
        /// Returns to the splash flow unless the splash scene is already active.
        /// </summary>
        private static void Reload()
        {
            if (SceneManager.GetActiveScene().name != "splash")
            {
                SceneSwitch.SwitchWithSplashAndUnload("levelSplash", "splash");
            }
        }

        public static void SyncSocial(ProfileResponse resp)
        {
            UserPrefs.socialId = resp.socialId;
            UserPrefs.socialAvatar = resp.socialAvatar;
            UserPrefs.socialName = resp.socialName;
            facebookUpdated = resp.socialUpdated;
            Broadcaster.SendEvent("ProfileSync");
        }

        /// <summary>
        /// If the server id differs from a positive local id, local data is reset first and the
        /// scene reloaded only after the new values are written. Time fields are applied only when
        /// positive and already past; a lastSpin in the future leaves WheelPref.lastWheel
        /// unchanged.
        /// </summary>
        public static void SyncPrefs(ProfileResponse resp)
        {
            var needReload = id != resp.id && id > 0;
            if (needReload)
            {
                Reset();
            }
            id = resp.id;
            password = resp.password;

            UserPrefs.name = resp.name;
            UserPrefs.password = resp.password;
            UserPrefs.email = resp.email;
            UserPrefs.avatar = resp.avatar;
            UserPrefs.crystals = resp.crystalCount;
            updated = resp.updated;
            
            UserPrefs.depositor = resp.depositor;

            UserPrefs.modified = false;

            if (resp.lastSpin > 0)
            {
                var dt = UnixTimeHelper.FromUnixMillis(resp.lastSpin);
                if (DateTime.Now > dt)
                    WheelPref.lastWheel = dt;
            }

            if (resp.offerActivation > 0)
            {
                var dt = UnixTimeHelper.FromUnixMillis(resp.offerActivation);
                if (DateTime.Now > dt)
                {
                    OfferPrefs.lastShow = dt;
                    OfferPrefs.lastCheck = dt;
                    OfferPrefs.level = resp.offerLvl;
                    OfferPrefs.activeTill = UnixTimeHelper.FromUnixMillis(resp.offerTill);
                    // The offer object is looked up again by name only when the name changed and
                    // pricing is loaded. FirstOrDefault gives null if no offer has that name.
                    if (OfferPrefs.offer == null || OfferPrefs.offer.name != resp.offerName)
                    {
                        if (PricingConnector.pricing != null)
                        {
                            OfferPrefs.offer = PricingConnector.pricing.allOffers.FirstOrDefault(i => i.name == resp.offerName);
                        }
                    }
                }
            }

            if (resp.dailyClaim > 0 && resp.dailyNumber > 0)
            {
                var dt = UnixTimeHelper.FromUnixMillis(resp.dailyClaim);
                if (DateTime.Now > dt)
                {
                    EveryBonusPrefs.lastClaim = dt;
                    EveryBonusPrefs.number = resp.dailyNumber;
                }
            }

            if (resp.infiniteLives > 0)
            {
                HealthPrefs.infinite = UnixTimeHelper.FromUnixMillis(resp.infiniteLives);
            }
            // The max lives count is only raised by a sync, never lowered.
            if (resp.maxLives > HealthPrefs.maxLives)
            {
                HealthPrefs.maxLives = (uint)resp.maxLives;
            }
            HealthPrefs.count = resp.healthCount;
            if (resp.healthRecovery > 0)
            {
                var dt = UnixTimeHelper.FromUnixMillis(resp.healthRecovery);
                if (DateTime.Now > dt)
                {
                    HealthPrefs.recovery = dt;
                }
            }

            CatPrefs.Cats = resp.cats;
            FurniturePrefs.Furniture = resp.furniture;
            DressPrefs.Dresses = resp.dresses;
            UserPrefs.testGroup = resp.testGroup;
            SyncSocial(resp);

            // Each boost entry writes count and infinite onto a BoostPrefs for its boost type.
            foreach (var b in resp.boosts)
            {
                var p = new BoostPrefs((Boosts.BoostType)b.num);
                p.count = b.count;
                p.infinite = UnixTimeHelper.FromUnixMillis(b.infinite);
            }
            

            UserPrefs.lastLevel = (uint)resp.lastLevel;
            UserPrefs.lastMainGiftLvl = resp.lastMainGiftLvl;

            if (needReload)
            {
                Reload();
            }
        }

        /// <summary>
        /// Sends only name, password, e-mail and avatar. On a non-200 reply modified stays true, so
        /// Sync tries again. On success the password, crystals and sync stamp are taken from the
        /// reply.
        /// </summary>
        private IEnumerator SyncProfile()
        {
            var prof = new ProfileRequest();
            prof.name = UserPrefs.name;
            prof.password = UserPrefs.password;
            prof.email = UserPrefs.email;
            prof.avatar = UserPrefs.avatar;

            var req = new WWW(UPDATE_URL, Encoding.UTF8.GetBytes(JsonUtility.ToJson(prof)), headers);
            yield return req;

            if (req.GetStatusCode() != 200)
            {
                UserPrefs.modified = true;
            }
            else
            {
                password = prof.password;

                var resp = JsonUtility.FromJson<ProfileResponse>(req.text);
                UserPrefs.crystals = resp.crystalCount;
                UserPrefs.modified = false;
                updated = resp.updated;
            }
        }

        [Flags]
        public enum CheckEmailResult
        {
            NETWORK_PROBLEM = 0,
            INVALID,
            IN_USE,
            VALID
        }

        public static IEnumerator CheckEmail(string email, System.Action<CheckEmailResult> res)
        {
            var req = new WWW(CHECK_EMAIL_URL, Encoding.UTF8.GetBytes(email), headers);
            yield return req;
            if (req.GetStatusCode() != 200)
            {
                res(CheckEmailResult.NETWORK_PROBLEM);
            }
            else
            {
                // The server answers with a quoted word; the quotes are stripped, and any text
                // that is not one of the three words counts as NETWORK_PROBLEM.
                switch (req.text.Replace("\"", string.Empty))
                {
                    case "INVALID":
                        res(CheckEmailResult.INVALID);
                        yield break;
                    case "IN_USE":
                        res(CheckEmailResult.IN_USE);
                        yield break;
                    case "VALID":
                        res(CheckEmailResult.VALID);
                        yield break;
                    default:
                        res(CheckEmailResult.NETWORK_PROBLEM);
                        yield break;
                }
            }
        }

        [Serializable]
        public class EmailLoginRequest
        {
            public string email;
            public string password;
        }

        /// <summary>
        /// Hands the credentials to Sync through fields and waits until Sync clears emailLogin.
        /// Success means the lower-cased input equals the e-mail SyncPrefs stored, so a failed
        /// request reports false unless that e-mail was already the current one.
        /// </summary>
        public IEnumerator EmailLogin(string email, string password, Action<bool> callback)
        {

            emailLogin = email;
            emailPasssword = password;

            
            yield return new WaitUntil (() => string.IsNullOrEmpty(emailLogin));

            callback(string.Equals(email.ToLower(), UserPrefs.email));
        }

        private string emailLogin;
        private string emailPasssword;

        /// <summary>
        /// Clears emailLogin itself on failure; on success Sync clears it after this returns.
        /// </summary>
        public IEnumerator EmailLoginProcess()
        {
            var email = emailLogin;
            var password = emailPasssword;

            var request = new EmailLoginRequest();
            request.email = email;
            request.password = password;

            var req = new WWW(EMAIL_LOGIN_URL, Encoding.UTF8.GetBytes(JsonUtility.ToJson(request)), headers);

            yield return req;

            if (req.GetStatusCode() != 200)
            {
                emailLogin = null;
                yield break;
            }

            var p = JsonUtility.FromJson<ProfileResponse>(req.text);
            if (p == null)
            {
                emailLogin = null;
                yield break;
            }

            // An id change from another account is handled inside SyncPrefs, which also reloads the
            // scene; here Reset runs only when the current id is 0.
            if (id != p.id && id <= 0)
            {
                Reset();
            }

            SyncPrefs(p);

           // Records the login through OpLogConnector once the server profile has been applied.
           new OpLogConnector.LoginOpLog("LORVINO", "settings").Save(true, true);
        }

        /// <summary>
        /// Holds the place passed to the latest SocialConnect call.
        /// </summary>
        public static string socialConnectPlace { get; private set; }

        private IEnumerator SocialConnectProcess()
        {
            yield return socialConnector.Connect();
        }

        /// <summary>
        /// With silent set, the method returns right after queuing the request. Otherwise music is
        /// muted while a 5 s waiting panel shows. A false result from the panel's callback sets
        /// showConfirm, and the message then uses success or failure text based on
        /// UserPrefs.socialConnected.
        /// </summary>
        public IEnumerator SocialConnect(string place, bool silent = false)
        {
            socialConnectPlace = place;
            needSocialConnect = true;
            if (silent) yield break;
            GlobalCacheFinder.FindObjectOfType<BackgroundMusic>().GetComponent<AudioSource>().mute = true;
            bool showConfirm = false;
            UIManager.UI<Waiting>().Show("Waiting/Social", 5f, new WaitUntil(() => !needSocialConnect), (bool res) => showConfirm = !res);
            yield return new WaitWhile(() => needSocialConnect);
            GlobalCacheFinder.FindObjectOfType<BackgroundMusic>().GetComponent<AudioSource>().mute = false;

            if (showConfirm)
            {
                var failed = !UserPrefs.socialConnected;
                Confirmation.ShowMessage(
                    LEManager.GetLocString(failed ? "fbConnectResult/failed/desc" :
                        "fbConnectResult/succ/desc"),
                    LEManager.GetLocString(failed ? "fbConnectResult/failed/title" :
                        "fbConnectResult/succ/title"));
            }
        }

        /// <summary>
        /// Queues the unlink and holds the caller until Sync has run it.
        /// </summary>
        public IEnumerator SocialDisconnect()
        {
            needSocialDisconnect = true;
            UIManager.UI<Waiting>().Show("Waiting/Social", 5f, new WaitUntil(() => !needSocialDisconnect));
            yield return new WaitWhile(() => needSocialDisconnect);
        }

        private IEnumerator SocialDisconnectProcess()
        {
            // The disconnect result is ignored; the flag is cleared by Sync regardless.
            yield return socialConnector.Disconnect(r => {});
        }

        public override IEnumerator ProfileReset()
        {
            yield break;
        }

        /// <summary>
        /// Does not wait: the waiting panel closes once Sync clears needUnregister.
        /// </summary>
        public void Unregister()
        {
            needUnregister = true;
            UIManager.UI<Waiting>().Show("Waiting/Server", 5f, new WaitUntil(() => !needUnregister));
        }
    }
}
