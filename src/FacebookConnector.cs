/*
 * Connects the game's social layer to Facebook through the Facebook Unity SDK and the game's own
 * server. Awake asks the SDK to initialise once per process and starts three coroutines: one turns
 * incoming invite app requests into gifts, one deletes the other app requests, and one uploads the
 * friend list whenever the linked social id changes. The overridden coroutines wait for
 * FB.IsInitialized, call the SDK, and poll a flag that the SDK callback sets. Server calls use WWW
 * with the inherited headers, and profile responses reach UserPrefs through ProfileConnector's
 * sync methods.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Facebook.Unity;
using Facebook.Unity.Settings;
using Net;
using UnidecodeSharpFork;
using UnityEngine;
using UnityEngine.SceneManagement;

[SuppressMessage("ReSharper", "InconsistentNaming")]
public class FacebookConnector : SocialConnector
{
    private const string BASE_URL = "https://api.game.example/facebook/";
    private const string CONNECT_URL = BASE_URL + "connect";
    private const string DISCONNECT_URL = BASE_URL + "disconnect";
    private const string FRIENDS_UPDATE_URL = "https://api.game.example/friend/update2";
    
    private const string IMG_URL = "https://cdn.studio.example/cats-life-story/fbSharing.png";
    private static readonly string[] FACEBOOK_PERMISSIONS = {"public_profile", "user_friends"};
    
    /// <summary>
    /// Built from FacebookSettings.AppId on every read; Share uses it as the base of the shared
    /// link.
    /// </summary>
    private static string APP_URL => "https://apps.facebook.com/" + FacebookSettings.AppId + "/";

    private ProfileConnector profileConnector;

    /// <summary>
    /// Ids that invites were sent to. SendInvite adds to it, and GetAvailableUsers both sends it as
    /// excluded_ids and filters the cached list with it.
    /// </summary>
    private List<string> excludedIds = new List<string>();
    /// <summary>
    /// Cache of invitable friends, filled by the first GetAvailableUsers call that gets any
    /// results. While it stays empty, every call fetches again.
    /// </summary>
    private List<InternalInvite> allInvites = new List<InternalInvite>();
    
    private class InternalInvite
    {
        public string id;
        public string name;
        public string avatar;
    }

    /// <summary>
    /// Static, so that another instance of this component does not call FB.Init again. It is set
    /// right after Init is requested, not when initialisation finishes.
    /// </summary>
    public static bool fbInitUsed = false;

    private void Awake()
    {
        profileConnector = GlobalCacheFinder.FindObjectOfType<ProfileConnector>();
        if (!fbInitUsed) {
            FB.Init(() =>
            {
                FB.ActivateApp();
            }, (bool a) => { }, null);
            fbInitUsed = true;
        }
        
        // These coroutines belong to this component, so they stop if it is destroyed.
        // ProcessInvites and SyncFriends loop for its whole life, while CleanRequests runs once.
        StartCoroutine(ProcessInvites());
        StartCoroutine(CleanRequests());
        StartCoroutine(SyncFriends());
    }

    protected override IEnumerator Sync()
    {
        // Deep links are logged before any login work, so they are recorded even for users who are
        // not connected.
        yield return new WaitUntil(() => FB.IsInitialized);
        SendDeepLink();
        if (FB.IsLoggedIn) {
            bool completed = false;
            // The callback result is ignored; the flag only lets the coroutine wait for the
            // refresh to finish.
            FB.Mobile.RefreshCurrentAccessToken(v => completed = true);
            yield return new WaitUntil(() => (completed == true));
        }
        
        // IsLoggedIn is read again after the refresh, so SocialConnect runs only if the session
        // still counts as logged in.
        if (FB.IsLoggedIn) {
            yield return profileConnector.SocialConnect("init", true);
        }
    }

    /// <summary>
    /// For both the launch link and the deferred link, Url is preferred over TargetUrl and nothing
    /// is logged if both are empty. Deferred links pass true as the second argument.
    /// </summary>
    private void SendDeepLink()
    {
        // A throw from GetAppLink is swallowed so that the deferred fetch below still runs.
        try {
            FB.GetAppLink(r =>
            {
                if (!string.IsNullOrEmpty(r.Url))
                    new OpLogConnector.LinkOpLog(r.Url).Save();
                else if (!string.IsNullOrEmpty(r.TargetUrl))
                    new OpLogConnector.LinkOpLog(r.TargetUrl).Save();
            });
        } catch {}
        FB.Mobile.FetchDeferredAppLinkData(r =>
        {
            if (!string.IsNullOrEmpty(r.Url))
                new OpLogConnector.LinkOpLog(r.Url, true).Save();
            else if (!string.IsNullOrEmpty(r.TargetUrl))
                new OpLogConnector.LinkOpLog(r.TargetUrl, true).Save();
        });
    }

    /// <summary>
    /// Unity passes false when the app resumes, so a link that reopened the app is logged again.
    /// </summary>
    public void OnApplicationPause(bool state)
    {
        if(!state && FB.IsInitialized)
            SendDeepLink();
    }

    public override IEnumerator Connect()
    {
        yield return new WaitUntil(() => FB.IsInitialized);
        new OpLogConnector.LoginOpLog("TRY_FB", ProfileConnector.socialConnectPlace).Save();
        yield return new WaitUntil(() => FB.IsInitialized);
        if(!FB.IsLoggedIn) {
            bool complete = false;
            // The wait also ends on IsLoggedIn. A cancelled or failed login leaves the user logged
            // out, and the next check ends the coroutine.
            FB.LogInWithReadPermissions(FACEBOOK_PERMISSIONS, res => { complete = true; });
            yield return new WaitUntil(() => complete || FB.IsLoggedIn);
        }

        if (!FB.IsLoggedIn) yield break;

        // The current access token string is posted as the raw UTF-8 body.
        WWW req = new WWW(CONNECT_URL, System.Text.Encoding.UTF8.GetBytes(AccessToken.CurrentAccessToken.TokenString), headers);
        yield return req;
        // A 401 ends the coroutine but keeps the Facebook session. Any other non-200 status also
        // logs out of Facebook.
        if (req.GetStatusCode() == 401) yield break;
        if(req.GetStatusCode() != 200) {
            FB.LogOut();
            yield break;
        }

        ProfileConnector.ProfileResponse p = JsonUtility.FromJson<ProfileConnector.ProfileResponse>(req.text);
        // The old social id is read before SyncPrefs, so the "FB" login event is logged only when
        // the sync changes the linked account.
        string fbid = UserPrefs.socialId;
        ProfileConnector.SyncPrefs(p);
        if(fbid != UserPrefs.socialId)
            new OpLogConnector.LoginOpLog("FB", ProfileConnector.socialConnectPlace).Save();

        #region RefreshToken
        // Fire-and-forget refresh; any exception it throws is ignored.
        try {
            FB.Mobile.RefreshCurrentAccessToken((IAccessTokenRefreshResult r) => {});
        } catch {}
        #endregion
        
        // The first-connect flag from the server decides the one-time reward of 15 crystals.
        if(p.isFirstConnect)
            UserPrefs.IncCrystals(15, "FB_CONNECT");
    }

    public override IEnumerator Disconnect(System.Action<bool> cb)
    {
        yield return new WaitUntil(() => FB.IsInitialized);

        // The request carries a single zero byte as its body.
        WWW req = new WWW(DISCONNECT_URL, new []{(byte)0x00}, headers);
        System.DateTime started = System.DateTime.Now;
        // Waits at most 10 seconds. The callback cb runs only on success; a timeout or a non-200
        // status ends the coroutine without calling it.
        yield return new WaitWhile(() => !req.isDone && (System.DateTime.Now - started).TotalSeconds < 10);
        if(!req.isDone) {
            req.Dispose();
            yield break;
        }
        if(req.GetStatusCode() != 200) yield break;

        ProfileConnector.ProfileResponse p = JsonUtility.FromJson<ProfileConnector.ProfileResponse>(req.text);
        ProfileConnector.SyncSocial(p);

        if(FB.IsLoggedIn) FB.LogOut();
        
        cb(true);
    }

    /// <summary>
    /// Only logs out of the SDK locally, with no server call, and always reports true.
    /// </summary>
    public override IEnumerator Unregister(System.Action<bool> cb)
    {
        if(FB.IsLoggedIn) {
            FB.LogOut();
        }
        cb(true);
        yield break;
    }

    /// <summary>
    /// cur holds the social id last processed. Starting from "" means the first connected account
    /// is processed, and after that only a change of account starts a new pass.
    /// </summary>
    private IEnumerator ProcessInvites()
    {
        yield return new WaitUntil(() => FB.IsInitialized);

        string cur = "";

        while(true) {

            yield return new WaitUntil(() => FB.IsInitialized && FB.IsLoggedIn && cur != UserPrefs.socialId && UserPrefs.socialConnected);

            List<string> fbIds = new List<string>();
            List<string> requestsToRemove = new List<string>();

            bool completed = false;
            string next = null;

            do {
                // Each page waits while the "level" scene is active.
                yield return new WaitUntil(() => !SceneManager.GetActiveScene().name.Equals("level"));
                completed = false;
                FB.API("/me/apprequests", HttpMethod.GET, (IGraphResult result) => {
                    completed = true;
                    next = null;
                    // Only requests whose message equals InviteConnector.inviteMessage count.
                    // Sender ids and request ids are de-duplicated across pages.
                    if(!result.Cancelled && string.IsNullOrEmpty(result.Error) && ((List<object>) result.ResultDictionary["data"]).Count > 0) {
                        var entries = (List<object>) result.ResultDictionary["data"];
                        var data = entries
                            .OfType<Dictionary<string, object>>()
                            .Where(i => InviteConnector.inviteMessage.Equals(i["message"]));
                        foreach(var res in data) {
                            string requestId = (string)res["id"];
                            string fbId = (string)((Dictionary<string, object>)res["from"])["id"];
                            if (!fbIds.Contains(fbId)) {
                                fbIds.Add(fbId);
                            }
                            if (!requestsToRemove.Contains(requestId)) requestsToRemove.Add(requestId);
                        }
                        // next is cleared at the top of the callback, so an error or an empty page
                        // ends paging. Otherwise paging continues with the "after" cursor.
                        next = ((Dictionary<string, object>)((Dictionary<string, object>)result.ResultDictionary["paging"])["cursors"])["after"] as string;
                    }
                }, new Dictionary<string, string> {{"after", next == null ? "" : next},{"limit", "500" }});
                yield return new WaitUntil(() => completed);
            } while(next != null);
            
            if(fbIds.Count > 0) {
                new OpLogConnector.InviteOpLog("IN", fbIds.Count).Save();
                bool sent = false;
                // Requests are deleted only when MessageService reports the gifts as sent;
                // otherwise they stay on Facebook.
                yield return MessageService.SendGiftsForInvites(fbIds.ToArray(), r => { sent = r; });
                if(sent) {
                    foreach(string requestId in requestsToRemove) {
                        // Deletes are not awaited; a null callback is passed.
                        FB.API("/" + requestId, HttpMethod.DELETE, null);
                    }
                }
            }
            
            // Recorded after the pass whatever the gift result, so this account is not processed
            // again until the social id changes.
            cur = UserPrefs.socialId;
        }
    }

    public override IEnumerator GetAvailableUsers(System.Action<InviteConnector.InviteUser[]> cb, string term = "", uint limit = 50)
    {   
        // Reconnects only when the preferences say the account is linked but the SDK has no
        // session.
        if(!FB.IsLoggedIn && UserPrefs.socialConnected)
            yield return GlobalCacheFinder.FindObjectOfType<ProfileConnector>().SocialConnect("invite", false);

        term = term.ToLower();

        if (allInvites.Count == 0)
        {
            bool completed;
            string after = "";
            Dictionary<string, string> args = new Dictionary<string, string>();
            args.Add("limit", "500");
            do
            {
                completed = false;
                // The same args dictionary serves every page: "after" is set once a cursor exists,
                // and excluded_ids is rebuilt from the current list.
                if (!string.IsNullOrEmpty(after)) args["after"] = after;
                if (excludedIds.Count > 0) args["excluded_ids"] = string.Join(",", excludedIds.ToArray());
                
                FB.API("me/invitable_friends", HttpMethod.GET, (IGraphResult result) =>
                {
                    completed = true;
                    // Cleared first, so an error or a missing "paging" or "cursors" entry ends the
                    // loop.
                    after = "";

                    if (!string.IsNullOrEmpty(result.Error)) return;
                    
                    List<object> data = result.ResultDictionary["data"] as List<object>;
                    foreach (object d in data)
                    {
                        Dictionary<string, object> entry = d as Dictionary<string, object>;
                        // Names are transliterated with Unidecoder before caching, so the search
                        // below matches against the transliterated text. The avatar comes from
                        // picture.data.url.
                        allInvites.Add(new InternalInvite()
                        {
                            name = Unidecoder.CheckAndTransliteration(entry["name"].ToString()),
                            avatar = ((entry["picture"] as Dictionary<string, object>)["data"] as Dictionary<string, object>)["url"].ToString(),
                            id = entry["id"].ToString()
                        });
                    }
                    
                    if (!result.ResultDictionary.ContainsKey("paging")) return;
                    Dictionary<string, object> paging = result.ResultDictionary["paging"] as Dictionary<string, object>;
                    Dictionary<string, object> cursors = paging["cursors"] as Dictionary<string, object>;
                    if (cursors == null) return;
                    after = cursors["after"].ToString();
                }, args);

                yield return new WaitUntil(() => completed);
            } while (!string.IsNullOrEmpty(after));
        }
        
        // The cached entries are filtered by local exclusions and by whether the lowercased
        // transliterated name contains the lowercased term. An empty term matches everyone.
        cb(allInvites
            .Where(i => !excludedIds.Contains(i.id))
            .Where(i => {
                return i.name.ToLower().Contains(term);
            })
            .Select(i => new InviteConnector.InviteUser()
            {
                id = i.id,
                name = i.name,
                avatar = AvatarLoader.Fetch(i.avatar, Mathf.Abs(i.avatar.GetHashCode()) )
            })
            .ToArray()
        );
    }

    public override IEnumerator SendInvite(string inviteMessage, List<InviteConnector.InviteUser> users, System.Action<bool> cb)
    {
        if(!FB.IsLoggedIn) {
            yield return GlobalCacheFinder.FindObjectOfType<ProfileConnector>().SocialConnect("invite", false);
        }
        // If SocialConnect did not produce a session, the coroutine ends without calling cb.
        if(!FB.IsLoggedIn) yield break;
        
        bool ok = false;
        bool completed = false;
        FB.AppRequest(inviteMessage, users.Select(u => u.id), null, null, null, "", "", res => {
            ok = string.IsNullOrEmpty(res.Error) && !res.Cancelled;
            // The ids are excluded even when the request failed or was cancelled, so these users
            // drop out of later GetAvailableUsers results.
            excludedIds.AddRange(users.Select(u => u.id));
            completed = true;
        });
        yield return new WaitUntil(() => completed);
        // "OUT" is logged with the number of selected users only when the dialog succeeded.
        if (ok) new OpLogConnector.InviteOpLog("OUT", users.Count).Save();
        cb?.Invoke(ok);
    }
    
    public override IEnumerator TransmitMessage(string msg, IEnumerable<MessageService.MsgUser> users, System.Action<bool> callback)
    {
        if(!FB.IsLoggedIn) {
            yield return GlobalCacheFinder.FindObjectOfType<ProfileConnector>().SocialConnect("transmit", false);
        }
        
        if (!FB.IsLoggedIn) {
            callback(false);
            yield break;
        }

        bool completed = false;
        bool result = true;
        // Only users on the "FACEBOOK" network with a non-empty social id are addressed. If none
        // qualify, no request is made and result stays true.
        var ids = users.Where(u => !string.IsNullOrEmpty(u.socialId) && u.network == "FACEBOOK").Select(u => u.socialId).ToArray();
        if (ids.Length > 0) {
            FB.AppRequest(msg, ids, null, null, null, "", "", res => {
                completed = true;
                result = !res.Cancelled && string.IsNullOrEmpty(res.Error);
            });
            yield return new WaitUntil(() => completed);
        }
        // Each send triggers a fresh cleanup pass over pending app requests.
        StartCoroutine(CleanRequests());
        callback(result);
    }

    /// <summary>
    /// Uses the opposite filter to ProcessInvites: it gathers every request whose message is not
    /// the invite message. Invite requests are therefore left for ProcessInvites to turn into
    /// gifts.
    /// </summary>
    private static IEnumerator CleanRequests()
    {
        yield return new WaitUntil(() => FB.IsInitialized && FB.IsLoggedIn);
        
        bool completed = false;
        string next = null;
        List<string> requestsToRemove = new List<string>();
        do {
            yield return new WaitUntil(() => !SceneManager.GetActiveScene().name.Equals("level"));
            completed = false;
            FB.API("/me/apprequests", HttpMethod.GET, (IGraphResult result) => {
                completed = true;
                next = null;
                if(!result.Cancelled && string.IsNullOrEmpty(result.Error) && ((List<object>) result.ResultDictionary["data"]).Count > 0) {
                    var entries = (List<object>) result.ResultDictionary["data"];
                    var data = entries
                        .OfType<Dictionary<string, object>>()
                        .Where(i => !InviteConnector.inviteMessage.Equals(i["message"] as string))
                        .Select(i => i["id"] as string)
                        .Distinct()
                        .Where(i => !requestsToRemove.Contains(i))
                        .ToArray();
                    requestsToRemove.AddRange(data);
                    next = ((Dictionary<string, object>)((Dictionary<string, object>)result.ResultDictionary["paging"])["cursors"])["after"] as string;
                }
            }, new Dictionary<string, string> {{"after", next == null ? "" : next},{"limit", "500" }});
            yield return new WaitUntil(() => completed);
        } while(next != null);
                        
        // Deletes run one at a time. Each waits for its callback and pauses while the "level"
        // scene is active.
        foreach(string id in requestsToRemove) {
            yield return new WaitUntil(() => !SceneManager.GetActiveScene().name.Equals("level"));
            completed = false;
            FB.API("/" + id, HttpMethod.DELETE, r => completed = true);
            yield return new WaitUntil(() => completed);
        }
    }
    
    private IEnumerator SyncFriends()
    {
        string fbid = "";
        while (true)
        {
            // fbid holds the last synced social id. A sync needs a connected Facebook session, a
            // server user id above 0, and an account that differs from the last one synced.
            yield return new WaitUntil(() => FB.IsInitialized && fbid != UserPrefs.socialId && FB.IsLoggedIn && UserPrefs.id > 0 && UserPrefs.socialConnected);
            
            fbid = UserPrefs.socialId;
            
            List<string> ids = new List<string>();
            string after = "";

            bool fetching = true;
            while (fetching)
            {
                yield return new WaitUntil(() => !SceneManager.GetActiveScene().name.Equals("level"));

                bool completed = false;
                bool error = false;
                
                // The cursor is put into the query string; the first page uses an empty "after".
                FB.API("me/friends?limit=500&after=" + after, HttpMethod.GET, (IGraphResult result) => {
                    completed = true;
                    if (!string.IsNullOrEmpty(result.Error)) { error = true; return; }
                    List<object> data = result.ResultDictionary["data"] as List<object>;
                    // An empty or missing data list marks the last page.
                    fetching = !(data == null || data.Count() == 0);
                    foreach (object d in data)
                    {
                        Dictionary<string, object> entry = d as Dictionary<string, object>;
                        string id = entry["id"].ToString();
                        ids.Add(id);
                    }
    
                    if (!result.ResultDictionary.ContainsKey("paging")) { fetching = false; return; }
                    Dictionary<string, object> paging = result.ResultDictionary["paging"] as Dictionary<string, object>;
                    Dictionary<string, object> cursors = paging["cursors"] as Dictionary<string, object>;
                    if (cursors == null) return;
                    after = cursors["after"].ToString();
                });

                yield return new WaitUntil(() => completed);
                // After a failed page, the ids collected so far are dropped and paging starts
                // again from the first page after 10 seconds.
                if (error)
                {
                    ids.Clear();
                    after = "";
                    yield return new WaitForSeconds(10);
                }
            }

            bool sending = true;
            // The upload is retried every 10 seconds until it returns 200, and is abandoned if the
            // linked social id changes in the meantime.
            while (sending && fbid == UserPrefs.socialId)
            {
                yield return new WaitUntil(() => !SceneManager.GetActiveScene().name.Equals("level"));
                // Duplicate ids are removed before the list is serialised as a JSON array.
                WWW r = new WWW(FRIENDS_UPDATE_URL, System.Text.Encoding.UTF8.GetBytes(JsonArrayUtility.ToJson(ids.Distinct().ToArray())), headers);
                yield return r;
                if (r.GetStatusCode() == 200)
                {
                    sending = false;
                    // "FriendsUpdated" is broadcast only after the server accepts the list.
                    Broadcaster.Broadcast("FriendsUpdated");
                }
                else
                {
                    yield return new WaitForSeconds(10);
                }
            }
        }
    }

    public override IEnumerator Share(string message, System.Action<bool> cb)
    {
        bool ret = true;
        bool completed = false;
        // The shared link is APP_URL with tag=shareScore, titled with the product name and shown
        // with the IMG_URL picture.
        FB.ShareLink(new System.Uri(APP_URL + "?tag=shareScore"), UnityEngine.Application.productName, message, new System.Uri(IMG_URL),
            (IShareResult result) =>
            {
                completed = true;
                // A cancelled or failed share reports false. Only a successful share logs
                // "SHARE_SCORE".
                if(result.Cancelled || !string.IsNullOrEmpty(result.Error))
                    ret = false;
                else
                {
                    ret = true;
                    new OpLogConnector.InviteOpLog("SHARE_SCORE", 1).Save();
                }
            });
        yield return new WaitUntil(() => completed);
        cb(ret);
    }
}
