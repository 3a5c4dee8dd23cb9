// Stand-in for the Facebook SDK (Facebook.Unity): a plain sign-in whose login gives a token "fb-<id>" for the user
// named by FB_USER (or FB.User), and whose graph calls answer from its own lists of friends and app requests.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
    /// <summary>
    /// Unlike the SDK's HttpMethod, this stub's has no POST, so graph calls can only read or
    /// delete.
    /// </summary>
    public enum HttpMethod { GET, DELETE }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string TokenString { get; }
        public string UserId { get; }
        internal AccessToken(string userId) { UserId = userId; TokenString = "fb-" + userId; }
    }

    public static class FB
    {
        /// <summary>The account a login signs in as; none = the login is cancelled.</summary>
        public static string User { get; set; } = Environment.GetEnvironmentVariable("FB_USER");
        /// <summary>The signed-in user's friends; those that use the app are in me/friends, the others are invitable.</summary>
        public static readonly List<Friend> Friends = new List<Friend>();
        /// <summary>App requests between users; /me/apprequests lists those sent to the signed-in user.</summary>
        public static readonly List<Request> Requests = new List<Request>();
        public class Friend { public string id, name, picture; public bool usesApp; }
        public class Request { public string id, from, to, message; }
        static int nextRequest;

        static FB() { Host.OnReset(() => { AccessToken.CurrentAccessToken = null; Requests.Clear(); Friends.Clear(); }); }

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        /// <summary>
        /// The SDK initialises asynchronously, but this stub marks itself initialised and runs
        /// onInitComplete at once; onHideUnity and authResponse are ignored.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }
        /// <summary>
        /// Both are empty in this stub, while the SDK sends these to Facebook as app events.
        /// </summary>
        public static void ActivateApp() { }
        public static void LogPurchase(float logPurchase, string currency) { }

        /// <summary>
        /// No login dialog is shown and the permissions are ignored, where the SDK asks the user to
        /// grant them.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            if (string.IsNullOrEmpty(User)) { callback?.Invoke(Result.Cancel()); return; }
            AccessToken.CurrentAccessToken = new AccessToken(User);
            callback?.Invoke(TokenResult());
        }
        public static void LogOut() => AccessToken.CurrentAccessToken = null;

        static Result TokenResult() => Result.Ok(new Dictionary<string, object>
        {
            { "access_token", AccessToken.CurrentAccessToken.TokenString }, { "user_id", AccessToken.CurrentAccessToken.UserId },
        });

        /// <summary>
        /// Always an empty result here, so Url and TargetUrl stay null; the SDK reports the link
        /// the app was opened from.
        /// </summary>
        public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback) => callback(Result.Ok(new Dictionary<string, object>()));

        /// <summary>
        /// The SDK sends the query to the Graph API over the network, but this stub answers it in
        /// memory through Graph and invokes the callback before API returns.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            var r = Graph(query, method, formData);
            callback?.Invoke(r);
        }

        static Result Graph(string query, HttpMethod method, IDictionary<string, string> formData)
        {
            var me = AccessToken.CurrentAccessToken?.UserId;
            if (me == null) return Result.Fail("An active access token must be used to query information about the current user.");
            var parts = query.TrimStart('/').Split('?', 2);
            var args = formData == null ? new Dictionary<string, string>() : new Dictionary<string, string>(formData);
            if (parts.Length > 1)
                foreach (var pair in parts[1].Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    var kv = pair.Split('=', 2);
                    args[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
                }
            string path = parts[0];
            if (method == HttpMethod.DELETE)
                return Requests.RemoveAll(r => r.id == path && r.to == me) > 0
                    ? Result.Ok(new Dictionary<string, object> { { "success", true } })
                    : Result.Fail("Unsupported delete request: " + path);
            IEnumerable<object> items;
            switch (path)
            {
                case "me/friends":
                    items = Friends.Where(f => f.usesApp).Select(f => Obj("id", f.id, "name", f.name));
                    break;
                case "me/invitable_friends":
                    var excluded = args.TryGetValue("excluded_ids", out var ex) ? ex.Split(',') : new string[0];
                    items = Friends.Where(f => !f.usesApp && !excluded.Contains(f.id)).Select(f => Obj("id", f.id, "name", f.name,
                        "picture", Obj("data", Obj("url", f.picture ?? "https://graph.facebook.com/" + f.id + "/picture"))));
                    break;
                case "me/apprequests":
                    items = Requests.Where(r => r.to == me).Select(r => Obj("id", r.id, "message", r.message,
                        "from", Obj("id", r.from, "name", Friends.FirstOrDefault(f => f.id == r.from)?.name ?? r.from)));
                    break;
                default:
                    return Result.Fail("Unknown path components: /" + path);
            }
            // Paging cursors here are plain item offsets, where Facebook's cursors are opaque
            // strings.
            int.TryParse(args.TryGetValue("after", out var a) ? a : "", out int offset);
            int limit = int.TryParse(args.TryGetValue("limit", out var l) ? l : "", out int n) && n > 0 ? n : 25;
            var page = items.Skip(offset).Take(limit).ToList();
            var answer = new Dictionary<string, object> { { "data", page } };
            if (page.Count > 0)
                answer["paging"] = Obj("cursors", Obj("before", offset.ToString(), "after", (offset + page.Count).ToString()));
            return Result.Ok(answer);
        }

        static Dictionary<string, object> Obj(params object[] kv)
        {
            var d = new Dictionary<string, object>();
            for (int i = 0; i < kv.Length; i += 2) d[(string)kv[i]] = kv[i + 1];
            return d;
        }

        /// <summary>
        /// No dialog is shown: the request goes straight to the ids in to, and filters, excludeIds,
        /// maxRecipients, data and title are ignored.
        /// </summary>
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
            IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            var me = AccessToken.CurrentAccessToken?.UserId;
            var recipients = to?.ToList() ?? new List<string>();
            if (me == null || recipients.Count == 0) { callback?.Invoke(Result.Fail(me == null ? "Not logged in" : "No recipients")); return; }
            string request = (++nextRequest).ToString();
            foreach (var id in recipients) Requests.Add(new Request { id = request + "_" + id, from = me, to = id, message = message });
            callback?.Invoke(Result.Ok(new Dictionary<string, object> { { "request", request }, { "to", recipients.Cast<object>().ToList() } }));
        }

        /// <summary>
        /// No share dialog is shown, and every call succeeds with a made-up postId.
        /// </summary>
        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null,
            FacebookDelegate<IShareResult> callback = null)
        {
            callback?.Invoke(Result.Ok(new Dictionary<string, object> { { "postId", Guid.NewGuid().ToString("N") } }));
        }

        public static class Mobile
        {
            /// <summary>
            /// This returns the current token unchanged instead of fetching a refreshed one as the
            /// SDK does.
            /// </summary>
            public static void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback = null) =>
                callback?.Invoke(IsLoggedIn ? TokenResult() : Result.Fail("No current access token"));
            public static void FetchDeferredAppLinkData(FacebookDelegate<IAppLinkResult> callback = null) =>
                callback?.Invoke(Result.Ok(new Dictionary<string, object>()));
        }

        public static class Canvas
        {
            /// <summary>A billing path: the payment dialog is always closed unpaid.</summary>
            public static void Pay(string product, string action = "purchaseitem", int quantity = 1, int? quantityMin = null,
                int? quantityMax = null, string requestId = null, string pricepointId = null, string testCurrency = null,
                FacebookDelegate<IPayResult> callback = null) => callback?.Invoke(Result.Cancel());
        }
    }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }
    public interface IGraphResult : IResult { }
    public interface ILoginResult : IResult { }
    public interface IShareResult : IResult { }
    public interface IAppRequestResult : IResult { }
    public interface IPayResult : IResult { }
    public interface IAccessTokenRefreshResult : IResult { }
    public interface IAppLinkResult : IResult
    {
        string Url { get; }
        string TargetUrl { get; }
    }

    class Result : IGraphResult, ILoginResult, IShareResult, IAppRequestResult, IPayResult, IAccessTokenRefreshResult, IAppLinkResult
    {
        public string Error { get; private set; }
        public bool Cancelled { get; private set; }
        public string RawResult { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; private set; }
        public string Url { get; }
        public string TargetUrl { get; }

        internal static Result Ok(Dictionary<string, object> d) =>
            new Result { ResultDictionary = d, RawResult = JsonConvert.SerializeObject(d) };
        internal static Result Cancel() => new Result { Cancelled = true, ResultDictionary = new Dictionary<string, object> { { "cancelled", true } }, RawResult = "{\"cancelled\":true}" };
        internal static Result Fail(string error) => new Result { Error = error, ResultDictionary = new Dictionary<string, object>(), RawResult = "" };
    }
}
